// Stand-in for TextMesh Pro: a text component that holds its text.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_Text : Graphic
	{
		public string text = "";
		public float fontSize = 14f;
		public void SetText(string value) { text = value; }
	}

	public class TextMeshProUGUI : TMP_Text { }
	public class TextMeshPro : TMP_Text { }
}

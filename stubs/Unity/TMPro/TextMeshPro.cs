// Stand-in for TextMesh Pro: a text component that holds its text.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	/// <summary>
	/// A plain field here; in TextMesh Pro, text is a property whose setter marks the text for
	/// redraw.
	/// </summary>
	public class TMP_Text : Graphic
	{
		public string text = "";
	}

	public class TextMeshProUGUI : TMP_Text { }
}

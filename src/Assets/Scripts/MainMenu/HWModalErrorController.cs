/*
 * A single modal that shows a title and a message text; callers set both texts and then call Show.
 */
using UnityEngine;
using UnityEngine.UI;

public class HWModalErrorController : MonoBehaviour {

	public Text title;
	public Text info;

	// Use this for initialization
	void Start() {
		
	}

	public void Show() {
		gameObject.GetComponent<Visible> ().SetVisible (true);
	}

	public void Hide() {
		gameObject.GetComponent<Visible> ().SetVisible (false);
	}

	public void SetTitle(string t) {
		title.text = t;
	}

	public void SetInfo(string info) {
		this.info.text = info;
	}
}

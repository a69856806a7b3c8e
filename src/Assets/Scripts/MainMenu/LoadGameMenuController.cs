/*
 * Cancel hides this panel and shows the main menu panel again; Init does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

using LitJson;

public class LoadGameMenuController : MonoBehaviour {

	public GameObject mainMenuPanel;

	public void Init () {
		
	}
		
	public void Cancel() {
		gameObject.GetComponent<Visible> ().SetVisible (false);
		mainMenuPanel.GetComponent<Visible> ().SetVisible (true);
	}
}

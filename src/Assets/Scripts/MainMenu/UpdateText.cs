/*
 * Writes a float's string form into this object's Text; for example, 75 shows as 75.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpdateText : MonoBehaviour {

	public void SetText(float val) {
		Text textComponent = gameObject.GetComponent<Text>();
		textComponent.text = val.ToString ();
	}
}

/*
 * A loading overlay with a progress slider. It is hidden at Start, and Init resets the slider to 0
 * and shows it for scene-loading coroutines to update.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingController : MonoBehaviour {

	public Slider loadingSlider;

	//-----------------------------
	public void Start() {
		gameObject.GetComponent<Visible> ().SetVisible (false);
	}

	public void Init() {
		loadingSlider.value = 0;
		gameObject.GetComponent<Visible> ().SetVisible (true);
	}

	public void Hide() {
		gameObject.GetComponent<Visible> ().SetVisible (false);
	}
}

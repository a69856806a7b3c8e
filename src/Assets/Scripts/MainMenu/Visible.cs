using UnityEngine;

// Shows or hides a menu panel through its CanvasGroup; the panel stays active so its coroutines keep running
[RequireComponent(typeof(CanvasGroup))]
public class Visible : MonoBehaviour {

	/// <summary>
	/// Alpha 0 alone would still let the panel take clicks, so raycasts and interaction are turned
	/// off too.
	/// </summary>
	public void SetVisible(bool visible) {
		CanvasGroup canvasGroup = gameObject.GetComponent<CanvasGroup> ();
		canvasGroup.alpha = visible ? 1f : 0f;
		canvasGroup.interactable = visible;
		canvasGroup.blocksRaycasts = visible;
	}
}

// Stand-in for UniWebView: a web view that holds its address and whether it is shown.
using UnityEngine;

public enum UniWebViewTransitionEdge { None, Top, Left, Bottom, Right }

public class UniWebView : MonoBehaviour
{
	public string url;
	public string loadedUrl { get; private set; }
	public bool isShown { get; private set; }

	public void Load() { loadedUrl = url; }
	public void Load(string address) { url = address; Load(); }
	public bool Show(bool fade, UniWebViewTransitionEdge edge, float duration, System.Action completionHandler) { isShown = true; if (completionHandler != null) completionHandler(); return true; }
	public bool Hide(bool fade, UniWebViewTransitionEdge edge, float duration, System.Action completionHandler) { isShown = false; if (completionHandler != null) completionHandler(); return true; }
}

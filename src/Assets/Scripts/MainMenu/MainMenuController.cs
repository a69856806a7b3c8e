/*
 * Drives the main menu. Each button method calls Init on the target panel's controller, hides this
 * menu and shows that panel through its Visible component. Awake sets a global flag marking the
 * main menu scene as loaded. The game manual opens in an embedded web view, and ExitGame quits the
 * application.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class MainMenuController : MonoBehaviour {

	public CanvasScaler canvasScaler;

	public GameObject settingsPanel;
	public GameObject mobileSettingsPanel;

	public GameObject loadGamePanel;
	public GameObject newGamePanel;
	public GameObject multiplayerPanel;

	public GameObject gameManual;
	public GameObject creditsPanel;

	public RectTransform mainMenuPanelRectTransform;

	public GameObject exitButton;

	public GameObject desktopBrowser;
	public GameObject mobileBrowser;

    public void Awake() {
		// The flag is set in Awake, not Start, so it is already true before any Start in the scene
		// runs.
		GameState.mainMenuSceneLoaded = true;
    }

	public void Start() {
		gameObject.GetComponent<Visible> ().SetVisible (true);
	}

	//-----------------------------
	public void Hide() {
		gameObject.GetComponent<Visible> ().SetVisible (false);
	}
		
	//-----------------------------
	public void NewGame() {
		// Init runs before the visibility switch, so the target panel is prepared before it
		// appears.
		newGamePanel.GetComponent<NewGameMenuController>().Init();

		gameObject.GetComponent<Visible> ().SetVisible (false);
		newGamePanel.GetComponent<Visible> ().SetVisible (true);
	}
		
	//-----------------------------
	public void LoadGame() {
		loadGamePanel.GetComponent<LoadGameMenuController>().Init();

		gameObject.GetComponent<Visible> ().SetVisible (false);
		loadGamePanel.GetComponent<Visible> ().SetVisible (true);
	}

	//-----------------------------
    public void Settings() {
		// Opens mobileSettingsPanel, whose Init reloads the stored settings into its controls
		// before the panel is shown.
		mobileSettingsPanel.GetComponent<SettingsMenuController> ().Init ();

		gameObject.GetComponent<Visible> ().SetVisible (false);
		mobileSettingsPanel.GetComponent<Visible> ().SetVisible (true);
    }

	//---------------------------
	public void Multiplayer() {
		multiplayerPanel.GetComponent<MultiplayerMenuController> ().Init ();

		gameObject.GetComponent<Visible> ().SetVisible (false);
		multiplayerPanel.GetComponent<Visible> ().SetVisible (true);
	}

	//-----------------------------
	public void ShowGameManual() {
		// Both objects are activated before the web view loads and shows the page. HideGameManual
		// reverses this order, hiding the view before deactivating them.
		mobileBrowser.SetActive (true);
		gameManual.SetActive (true);
		UniWebView browser = mobileBrowser.GetComponent<UniWebView> ();
		// This loads a page from the Android asset folder, not the streaming-assets address kept
		// in NewGameParams.externalManualURL.
		browser.url = "file:///android_asset/index.html";
		browser.Load ();
		browser.Show (false, UniWebViewTransitionEdge.None, 0.4f, null);
	}

	public void HideGameManual() {
		UniWebView browser = mobileBrowser.GetComponent<UniWebView> ();
		browser.Hide (false, UniWebViewTransitionEdge.None, 0.4f, null);
		mobileBrowser.SetActive (false);
		gameManual.SetActive (false);
	}

	//-----------------------------
	public void Credits() {
		creditsPanel.GetComponent<CreditsController> ().Init ();

		gameObject.GetComponent<Visible> ().SetVisible (false);
		creditsPanel.GetComponent<Visible> ().SetVisible (true);
	}

	//-----------------------------
	public void ExitGame() {
		// Application.Quit has no effect when running inside the Unity editor.
		Application.Quit ();
	}
}

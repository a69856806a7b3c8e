/*
 * Logs a user in to the multiplayer service and offers a forgotten-password request. Show prefills
 * the fields from PlayerPrefs. Login stores or clears those prefs, locks the panel and posts the
 * credentials. LoginCallback unlocks the panel and, on success, stores the returned id and key in
 * NetworkData, records the username on the multiplayer manager and opens the game list panel.
 */
using UnityEngine;
using UnityEngine.UI;

using LitJson;

public class HWLoginPanelController : MonoBehaviour {

	private HWMultiplayerManager multiplayerManager;

	public InputField usernameInput;
	public InputField passwordInput;
	public Toggle rememberMeToggle;

	// Use this for initialization
	void Start() {
		multiplayerManager = GameObject.Find ("HexWarMP").GetComponent<HWMultiplayerManager>();
	}

	public void Show() {
		gameObject.GetComponent<Visible> ().SetVisible (true);

		if (PlayerPrefs.HasKey ("HexWarMP_username")) {
			usernameInput.text = PlayerPrefs.GetString ("HexWarMP_username");
		}
		if (PlayerPrefs.HasKey ("HexWarMP_password")) {
			passwordInput.text = PlayerPrefs.GetString ("HexWarMP_password");
		}
	}

	public void Hide() {
		gameObject.GetComponent<Visible> ().SetVisible (false);
	}

	public void Login() {
		gameObject.GetComponent<CanvasGroup> ().interactable = false;

		// Set and unset login prefs
		if (rememberMeToggle.isOn) {
			PlayerPrefs.SetString ("HexWarMP_username", usernameInput.text);
			PlayerPrefs.SetString ("HexWarMP_password", string.Empty);
		} else {
			PlayerPrefs.SetString ("HexWarMP_username", string.Empty);
			PlayerPrefs.SetString ("HexWarMP_password", string.Empty);
		}

		WWWForm form = new WWWForm();

		form.AddField("username", usernameInput.text);
		form.AddField("password", passwordInput.text);
			
		StartCoroutine(NetworkController.Send("login", form, LoginCallback));
	}

	public void LoginCallback(JsonData jsonResult) {
		gameObject.GetComponent<CanvasGroup> ().interactable = true;

		if((int) jsonResult["success"] != 1) {
			multiplayerManager.ShowError (jsonResult ["error"].ToString ());
		} else {
			// The game list compares these static values against CurrentPlayerID and the player
			// ids.
			NetworkData.id = (int) jsonResult ["id"];
			NetworkData.key = jsonResult ["key"].ToString ();

			Hide ();

			// The username is read from the field when the callback runs. It matches what was
			// sent, because the panel was non-interactable during the request.
			multiplayerManager.username = usernameInput.text;
			multiplayerManager.gameListPanel.Show ();
		}
	}

	public void ForgotPassword () {
		gameObject.GetComponent<CanvasGroup> ().interactable = false;

		WWWForm form = new WWWForm();

		// Only the username is sent, and on success the server's msg text is shown.
		form.AddField("username", usernameInput.text);

		StartCoroutine(NetworkController.Send("login/forgotten", form, ForgotPasswordCallback));
	}

	public void ForgotPasswordCallback(JsonData jsonResult) {
		gameObject.GetComponent<CanvasGroup> ().interactable = true;

		if((int) jsonResult["success"] != 1) {
			multiplayerManager.ShowError (jsonResult ["error"].ToString ());
		} else {
			multiplayerManager.ShowInfo (jsonResult ["msg"].ToString ());
		}
	}
}

/*
 * Lists the logged-in player's current multiplayer games and lets them open or cancel one. Show
 * fills the header and calls FetchActiveGameList, which locks the panel, clears old rows and posts
 * to games/current. FetchActiveGameListCallback then unlocks the panel and builds one row per
 * game. PlayGame asks games/info about one game, and its callback writes the result into the
 * shared NewGameParams object before loading the Game scene. CancelGame posts games/cancel and
 * fetches the list again on success. Start must run before any of these, since it finds the
 * manager and params objects they use.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using System.Collections;
using LitJson;

public class HWGameListPanelController : MonoBehaviour {

	private HWMultiplayerManager multiplayerManager;
	private NewGameParams newGameParams;

	public Text loggedInAsText;
	public GameObject gameList;
	public GameObject activeGameRowPrefab;
	public GameObject spinner;

	public SaveGameController saveGameController;

	public LoadingController loadingPanel;

	// Use this for initialization
	void Start() {
		// Both objects are found by name in the scene. If either is missing, GetComponent is
		// called on null and Start throws, so the later calls have no references to use.
		multiplayerManager = GameObject.Find ("HexWarMP").GetComponent<HWMultiplayerManager> ();
		newGameParams = GameObject.Find (NewGameParams.gameObjectName).GetComponent<NewGameParams> ();
	}

	public void Show() {
		SetLoggedInAs (multiplayerManager.username);
		FetchActiveGameList ();

		gameObject.GetComponent<Visible> ().SetVisible (true);
	}

	public void Hide() {
		gameObject.GetComponent<Visible> ().SetVisible (false);
	}

	public void SetLoggedInAs(string username) {
		loggedInAsText.text = "Logged in as: " + multiplayerManager.username;
	}

	public void FetchActiveGameList() {
		// The panel stays non-interactable and the spinner stays up until the callback runs, so no
		// row button can fire while the list is being rebuilt.
		gameObject.GetComponent<CanvasGroup> ().interactable = false;
		spinner.SetActive (true);

		// Clear gamelist
		foreach (Transform child in gameList.transform) {
			Destroy(child.gameObject);
		}

		WWWForm form = new WWWForm();

		StartCoroutine (NetworkController.Send("games/current", form, FetchActiveGameListCallback));
	}

	public void FetchActiveGameListCallback(JsonData jsonResult) {
		spinner.SetActive (false);
		gameObject.GetComponent<CanvasGroup> ().interactable = true;

		// The panel is unlocked above on both paths, so the user can retry after an error. The
		// list stays empty because it was cleared before the request.
		if((int) jsonResult["success"] != 1) {
			multiplayerManager.ShowError (jsonResult ["error"].ToString ());
		} else {
			if (jsonResult ["gamelist"] != null) {
				JsonData gameArray = jsonResult ["gamelist"];
				for(int i = 0; i < gameArray.Count; i++) {
					JsonData gameData = gameArray [i];

					GameObject gameRow = Utils.Instantiate2D (activeGameRowPrefab, gameList);
					Transform rowTrans = gameRow.transform;

					// The game id is stored on each row's HWActiveGameData component, which is how
					// a row's game is identified later.
					gameRow.GetComponent<HWActiveGameData> ().gameId = (int)gameData ["ID"];

					// NetworkData.id is the id stored by the login callback, so this checks
					// whether the local user is the game's current player.
					bool isPlayersTurn = (int)gameData ["CurrentPlayerID"] == NetworkData.id;
                    int gameState = (int) gameData["State"];

					// GameTypeID is used directly as an index into Scenario.scenarioList, so it
					// must fall within that list.
					rowTrans.FindChild ("Scenario").GetComponent<Text> ().text = Scenario.scenarioList [(int) gameData ["GameTypeID"]];

					rowTrans.FindChild ("Ranked").GetComponent<Text> ().text = ((int)gameData ["Ranked"]) == 1 ? "Yes" : "No";

                    // Any State other than 0 falls into the in-progress branch below, which leaves
                    // the Play button shown.
                    if (gameState == 0) {
                        // Waiting for opponent
                        rowTrans.FindChild("Opponent").GetComponent<Text>().text = "-";
                        rowTrans.FindChild("Round").GetComponent<Text>().text = "-";
                        rowTrans.FindChild("Status").GetComponent<Text>().text = "Waiting";
                        rowTrans.FindChild("ButtonContainer/PlayButton").gameObject.SetActive(false);
                        rowTrans.FindChild("ButtonContainer/CancelButton").gameObject.SetActive(true);
                    } else {
                        // The opponent is whichever player is not the local user. If Player1ID
                        // equals NetworkData.id, Player2DisplayName is shown; otherwise
                        // Player1DisplayName is shown.
                        rowTrans.FindChild("Opponent").GetComponent<Text>().text = ((int)gameData["Player1ID"] == NetworkData.id) ? gameData["Player2DisplayName"].ToString() : gameData["Player1DisplayName"].ToString();
                        rowTrans.FindChild("Round").GetComponent<Text>().text = ((int)gameData["Turn"]).ToString();
                        // For example, game ID 42 on the local user's turn reads "Your Turn #42".
                        // Play is clickable only on the user's own turn.
                        rowTrans.FindChild("Status").GetComponent<Text>().text = (isPlayersTurn ? "Your Turn" : "Their Turn") + " #" + ((int)gameData["ID"]);
                        rowTrans.FindChild("ButtonContainer/PlayButton").GetComponent<Button>().interactable = isPlayersTurn;
                    }
                }
			}
		}
	}

	public void PlayGame(int gameId) {
		// The panel stays locked until PlayGameCallback. It is unlocked there only on failure,
		// because success leaves the menu scene.
		gameObject.GetComponent<CanvasGroup> ().interactable = false;

		WWWForm form = new WWWForm ();
		form.AddField ("gameid", gameId);

		StartCoroutine(NetworkController.Send("games/info", form, PlayGameCallback));
	}

	public void PlayGameCallback(JsonData jsonResult) {
        if ((int)jsonResult["success"] != 1) {
			gameObject.GetComponent<CanvasGroup> ().interactable = true;
			multiplayerManager.ShowError (jsonResult ["error"].ToString ());
		} else {
			int gameId = (int) jsonResult ["gameid"];
			Defines.Side side = (Defines.Side) (int) jsonResult ["side"];
			// The value is parsed from its string form instead of cast, so a GameTypeID sent as a
			// JSON number or as a numeric string is accepted; 3 and "3" both give 3.
			int scenarioId = int.Parse(jsonResult ["GameTypeID"].ToString());

			HWTurnData gameData = null;
			// An empty gamedata string leaves mpTurnData null instead of deserializing it.
			if (jsonResult ["gamedata"].ToString ().Length > 0) {
				gameData = HWTurnData.Deserialize (jsonResult ["gamedata"].ToString ());
			}

			// These fields live on the NewGameParams object, which persists across scene loads, so
			// the Game scene can read them after LoadGameScene. A loadSaveId of -1 matches what a
			// fresh single-player start sets.
			newGameParams.loadSaveId = -1;
			newGameParams.isMultiplayer = true;
			newGameParams.mpGameId = gameId;
			newGameParams.mpSide = side;
			newGameParams.mpScenarioId = scenarioId;
			newGameParams.mpTurnData = gameData;

			StartCoroutine(LoadGameScene());
		}
	}

	public void CancelGame(int gameId) {
		WWWForm form = new WWWForm ();
		form.AddField ("gameid", gameId);

		StartCoroutine(NetworkController.Send("games/cancel", form, CancelGameCallback));
	}

	public void CancelGameCallback(JsonData jsonResult) {
		gameObject.GetComponent<CanvasGroup> ().interactable = true;

		if((int) jsonResult["success"] != 1) {
			multiplayerManager.ShowError (jsonResult ["error"].ToString ());
		} else {
			// On success the list is fetched again, which clears and rebuilds every row from the
			// server's answer.
			multiplayerManager.ShowInfo ("Game Cancelled");

			FetchActiveGameList ();
		}
	}

	/// <summary>
	/// Hides this panel and shows the loading panel, then waits one frame so that panel gets drawn.
	/// It then loads the Game scene asynchronously and copies the load progress into the loading
	/// slider each frame until the load is done.
	/// </summary>
	public IEnumerator LoadGameScene() {
		gameObject.GetComponent<Visible>().SetVisible(false);
		loadingPanel.Init();

		yield return null;

		AsyncOperation async = SceneManager.LoadSceneAsync("Game");
		while(!async.isDone) {
			loadingPanel.loadingSlider.value = async.progress;
			yield return null;
		}
	}
}

/*
 * Lists open games created by other players and lets the user join one. Show calls
 * FetchJoinGameList, which locks the panel, clears old rows and posts to games/open. The callback
 * unlocks the panel and adds one row per game, storing each game's id and its creator's side on
 * HWJoinGameData. JoinGame posts the chosen game with the opposite side. On success the panel
 * hides and the multiplayer manager's game list panel is shown.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using LitJson;

public class HWJoinGamePanelController : MonoBehaviour {

	private HWMultiplayerManager multiplayerManager;

	public GameObject gameList;
	public GameObject joinGameRowPrefab;
	public GameObject spinner;

	// Use this for initialization
	void Start() {
		multiplayerManager = GameObject.Find ("HexWarMP").GetComponent<HWMultiplayerManager> ();
	}

	public void Show() {
		FetchJoinGameList ();

		gameObject.GetComponent<Visible> ().SetVisible (true);
	}

	public void Hide() {
		gameObject.GetComponent<Visible> ().SetVisible (false);
	}

	public void FetchJoinGameList() {
		gameObject.GetComponent<CanvasGroup> ().interactable = false;
		spinner.SetActive (true);

		// Clear gamelist
		foreach (Transform child in gameList.transform) {
			Destroy(child.gameObject);
		}

		WWWForm form = new WWWForm();

		StartCoroutine (NetworkController.Send("games/open", form, FetchJoinGameListCallback));
	}

	public void FetchJoinGameListCallback(JsonData jsonResult) {
		spinner.SetActive (false);
		gameObject.GetComponent<CanvasGroup> ().interactable = true;

		if((int) jsonResult["success"] != 1) {
			multiplayerManager.ShowError (jsonResult ["error"].ToString ());
		} else {
			JsonData gameArray = jsonResult ["gamelist"];
			for(int i = 0; i < gameArray.Count; i++) {
				JsonData gameData = gameArray [i];

				GameObject gameRow = Utils.Instantiate2D (joinGameRowPrefab, gameList);
                Transform rowTrans = gameRow.transform;

				gameRow.GetComponent<HWJoinGameData> ().gameId = (int)gameData ["ID"];
				// Player1Side is the creator's side, kept so that JoinGame can request the other
				// one.
				gameRow.GetComponent<HWJoinGameData> ().opponentSide = (int)gameData ["Player1Side"];

                rowTrans.FindChild("Scenario").GetComponent<Text>().text = Scenario.scenarioList[(int) gameData["GameTypeID"]];
                rowTrans.FindChild("Opponent").GetComponent<Text>().text = gameData["Player1DisplayName"].ToString();
            }
		}
	}

	public void JoinGame(int gameId, int opponentSide) {
		gameObject.GetComponent<CanvasGroup> ().interactable = false;

		WWWForm form = new WWWForm ();
		form.AddField ("gameid", gameId);
		// The joiner takes the other side: an opponentSide of 1 sends 0, and any other value, such
		// as 0, sends 1.
		form.AddField ("side", (opponentSide == 1) ? 0 : 1);
		// The integer overload of Range excludes its upper bound, so startside is 0 or 1.
		form.AddField ("startside", UnityEngine.Random.Range (0,2));

		StartCoroutine (NetworkController.Send("games/join", form, JoinGameCallback));
	}

	public void JoinGameCallback(JsonData jsonResult) {
		gameObject.GetComponent<CanvasGroup> ().interactable = true;

		if((int) jsonResult["success"] != 1) {
			multiplayerManager.ShowError (jsonResult ["error"].ToString ());
		} else {
			Hide();

			multiplayerManager.ShowInfo ("Game Joined Successfully!");
			// The game list panel's Show fetches the current games again, so its rows are rebuilt
			// after the join.
			multiplayerManager.gameListPanel.Show();
		}
	}
}

/*
 * Builds a create-game request from the scenario and side toggles, posts it to games/create and
 * handles the JSON reply. The panel's CanvasGroup stays non-interactable until the callback
 * re-enables it. On success the panel hides, a confirmation is shown and the game list reappears.
 * Otherwise the server's error text is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using LitJson;

public class HWCreateGamePanelController : MonoBehaviour
{
	private HWMultiplayerManager multiplayerManager;
    public Toggle scenario1775;
    public Toggle scenario1775Short;
    public Toggle scenarioQuebec;
    public Toggle sideAmerican;
    public Toggle sideBritish;
    public Toggle ranked;

    public InputField joinPasswordInput;



    void Start(){
        multiplayerManager = GameObject.Find("HexWarMP").GetComponent<HWMultiplayerManager>();
    }

    public void Show()
    {
        gameObject.GetComponent<Visible>().SetVisible(true);
    }

    public void Hide()
    {
        gameObject.GetComponent<Visible>().SetVisible(false);
    }

    public void CreateGame() {
        gameObject.GetComponent<CanvasGroup>().interactable = false;
        // The ID stays 0 unless a later toggle is on. Quebec is checked last, so it wins: with
        // both the short 1775 and Quebec toggles on, the ID is 2.
        int scenarioID = 0;
        if(scenario1775Short.isOn)
            scenarioID = 1;
        if(scenarioQuebec.isOn)
            scenarioID = 2;

        WWWForm form = new WWWForm();
        form.AddField("gametypeid", scenarioID);
        // The side is sent as 1 when the American toggle is on and 0 otherwise.
        int side = sideAmerican.isOn ? 1 : 0;
        form.AddField("side", side);
        StartCoroutine(NetworkController.Send("games/create", form, new NetworkCallback(CreateGameCallback)));

    }

    public void CreateGameCallback(JsonData jsonResult) {
        gameObject.GetComponent<CanvasGroup>().interactable = true;
        if((int)jsonResult["success"] != 1)
        {
            multiplayerManager.ShowError(jsonResult["error"].ToString());
            return;
        }
        Hide();
        multiplayerManager.ShowInfo("Game Created Successfully!");
        multiplayerManager.gameListPanel.Show();
    }

}

/*
 * Collects sign-up details, posts them as a form to the login/register endpoint and handles the
 * JSON reply. The panel's CanvasGroup stays non-interactable until the callback runs, and the
 * callback re-enables it first, so a failure also leaves the panel usable. On success the returned
 * id and key go into NetworkData, the username goes to the multiplayer manager and the game list
 * is shown. On failure the server's error text is shown instead.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using LitJson;

public class HWCreateAccountPanelController : MonoBehaviour
{
	private HWMultiplayerManager multiplayerManager;
    public InputField usernameInput;
    public InputField passwordInput;
    public InputField displayNameInput;
    public InputField emailInput;
    public Toggle mailinglistToggle;

    void Start()
    {
        // Needs a scene object named HexWarMP with an HWMultiplayerManager, because the callback
        // reports through it.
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

    public void CreateAccount()
    {
        gameObject.GetComponent<CanvasGroup>().interactable = false;
        WWWForm form = new WWWForm();
        form.AddField("username", usernameInput.text);
        form.AddField("password", passwordInput.text);
        form.AddField("displayname", displayNameInput.text);
        form.AddField("email", emailInput.text);
        // The toggle is sent as the number 1 or 0.
        form.AddField("joinlist", mailinglistToggle.isOn ? 1 : 0);

        StartCoroutine(NetworkController.Send("login/register", form, new NetworkCallback(CreateAccountCallback)));
    }

    public void CreateAccountCallback(JsonData jsonResult)
    {
        gameObject.GetComponent<CanvasGroup>().interactable = true;
        if((int)jsonResult["success"] != 1)
        {
            multiplayerManager.ShowError(jsonResult["error"].ToString());
            return;
        }
        NetworkData.id = (int)jsonResult["id"];
        NetworkData.key = jsonResult["key"].ToString();
        Hide();
        multiplayerManager.username = usernameInput.text;
        multiplayerManager.gameListPanel.Show();
    }

}

/*
 * Sends the entered username to login/forgotten and handles the JSON reply. The CanvasGroup is
 * disabled during the request and re-enabled first in the callback, so the panel is usable again
 * whatever the result. On success the server's msg text is shown as info, this panel hides and the
 * login panel opens. Otherwise the error text is shown and the panel stays.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using LitJson;

public class HWForgotPasswordController : MonoBehaviour
{
	private HWMultiplayerManager multiplayerManager;
    public InputField usernameInput;
    private UnityEngine.EventSystems.EventSystem system;

    void Start()
    {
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

    public void ForgotPassword()
    {
        gameObject.GetComponent<CanvasGroup>().interactable = false;
        WWWForm form = new WWWForm();
        form.AddField("username", usernameInput.text);

        StartCoroutine(NetworkController.Send("login/forgotten", form, new NetworkCallback(ForgotPasswordCallback)));
    }

    public void ForgotPasswordCallback(JsonData jsonResult)
    {
        gameObject.GetComponent<CanvasGroup>().interactable = true;
        if((int)jsonResult["success"] != 1)
        {
            multiplayerManager.ShowError(jsonResult["error"].ToString());
            return;
        }
        multiplayerManager.ShowInfo(jsonResult["msg"].ToString());
        Hide();
        multiplayerManager.loginPanel.Show();
    }

}

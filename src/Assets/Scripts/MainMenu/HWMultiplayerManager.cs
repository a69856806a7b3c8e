/*
 * Holds the multiplayer menu's shared parts: the login, game list and modal panels, plus the
 * logged-in username. Init starts at the login panel. ShowError and ShowInfo reuse the one modal
 * and differ only in its title.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


using LitJson;

public class HWMultiplayerManager : MonoBehaviour {

	public static int clientId = 1;
	public static int clientVersion = 1;

	public HWLoginPanelController loginPanel;
	public HWModalErrorController modalError;
	public HWGameListPanelController gameListPanel;

	public string username;

	public void Init() {
		loginPanel.Show ();
	}

	public void ShowError(string errorMessage) {
		modalError.SetTitle ("Error");
		modalError.SetInfo (errorMessage);
		modalError.Show ();
	}

	public void ShowInfo(string infoMessage) {
		modalError.SetTitle ("Information");
		modalError.SetInfo (infoMessage);
		modalError.Show ();
	}
}

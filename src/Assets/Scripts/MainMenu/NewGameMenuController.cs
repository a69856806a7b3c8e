/*
 * Collects new single-player game choices and starts the game. StartGame writes the chosen
 * scenario and each army's AI difficulty into the shared NewGameParams and resets loadSaveId. It
 * then loads the Game scene while a loading panel shows progress. Cancel returns to the main menu.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;

public class NewGameMenuController : MonoBehaviour {

    public LoadingController loadingPanel;

	public GameObject mainMenuPanel;
	public NewGameParams newGameParams;

	public Toggle scenario1775;
	public Toggle scenario1775Short;
	public Toggle scenarioQuebec;

	public Slider armyContinentalArmy;
	public Slider armyPatriotMilitia;
	public Slider armyBritishRegulars;
	public Slider armyLoyalistMilitia;

	public void Init() {}
		
	//--------------
	#region Actions
	//--------------

	public void StartGame() {
		// The toggles are checked in this order and the first one that is on wins. If none is on,
		// scenario keeps its earlier value.
		if (scenario1775.isOn) {
			newGameParams.scenario = "1775Full";
		} else if (scenario1775Short.isOn) {
			newGameParams.scenario = "1775Short";
		} else if (scenarioQuebec.isOn) {
			newGameParams.scenario = "Quebec";
		}

		// Slider values are truncated to int and cast to AIDifficulty. The slots are 0 British
		// Regulars, 1 Loyalist Militia, 2 Continental Army and 3 Patriot Militia.
		newGameParams.playerType[2] = (Defines.AIDifficulty) (int) armyContinentalArmy.value;
		newGameParams.playerType[3] = (Defines.AIDifficulty) (int) armyPatriotMilitia.value;
		newGameParams.playerType[0] = (Defines.AIDifficulty) (int) armyBritishRegulars.value;
		newGameParams.playerType[1] = (Defines.AIDifficulty) (int) armyLoyalistMilitia.value;

		// -1 is the field's initial value. Setting it again keeps a value left from an earlier
		// choice from carrying into this start.
		newGameParams.loadSaveId = -1;

        StartCoroutine(LoadGameScene());
	}

    public IEnumerator LoadGameScene() {
        gameObject.GetComponent<Visible>().SetVisible(false);
        loadingPanel.Init();

        // Waits one frame so the loading panel is drawn before the load begins.
        yield return null;

        AsyncOperation async = SceneManager.LoadSceneAsync("Game");
        while (!async.isDone) {
            loadingPanel.loadingSlider.value = async.progress;
            yield return null;
        }
    }

    public void Cancel() {
        gameObject.GetComponent<Visible>().SetVisible(false);
        mainMenuPanel.GetComponent<Visible>().SetVisible(true);
    }
}
#endregion

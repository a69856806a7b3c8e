/*
 * Fills the scenario name, history and victory-condition texts and shows the panel. Closing hides
 * it and also calls EndGameRound on the current game state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ScenarioInfoPanelController : MonoBehaviour
{
    public TextMeshProUGUI scenarioName;
    public TextMeshProUGUI history;
    public TextMeshProUGUI victoryConditions;

    public void Show(string scenarioName, string history, string victoryConditions) {
        this.scenarioName.text = scenarioName;
        this.history.text = history;
        this.victoryConditions.text = victoryConditions;
    	gameObject.GetComponent<Visible>().SetVisible(true);

    }

    public void OnClose() {
        gameObject.GetComponent<Visible>().SetVisible(false);
        GameState.currentGameState.EndGameRound();
    }
}

/*
 * Disables the end-phase button before asking the current phase to end, so a second click cannot
 * reach EndPhase until something re-enables the button.
 */
using UnityEngine;
using UnityEngine.UI;

public class EndPhaseButtonController : MonoBehaviour {

    public void EndPhase() {
        GameState gs = GameState.currentGameState;
        gs.gc.endPhaseButton.interactable = false;
        gs.phaseLookup[gs.currentPhase].EndPhase();
    }
}

/*
 * Cancel button that sends a click to the current phase's OnCancel handler.
 */
using UnityEngine;

public class	CancelButtonController : MonoBehaviour {

    public void OnClick() {
        GameState gs = GameState.currentGameState;
        gs.phaseLookup[gs.currentPhase].OnCancel();
    }
}

/*
 * Panel for creating an army. Slider controllers keep totalUnitsMoving current and call
 * UpdateMovementLimit, which enables Create only for a positive total that is within any limit.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreateArmyPanelController : MonoBehaviour {

    public Text mapAreaText;
    public GameObject factionPanelContainer;
    public Text specialText;
    public Button createButton;

    /// <summary>
    /// Sum of the units chosen across all sliders; CreateArmySliderController writes it.
    /// </summary>
    public int totalUnitsMoving;

    public void OnCreateClick() {
        GameState.currentGameState.phaseLookup[GameState.currentGameState.currentPhase].CreateArmy();
    }

    public void UpdateMovementLimit(int limit) {
        
        // If we are not at a limit stop here
        if(limit == 0) {
            if (this.totalUnitsMoving <= 0)
                createButton.interactable = false;
            else
                createButton.interactable = true;
            
            specialText.text = string.Empty;
            return;
        }

        this.specialText.text = "Unit Limit: " + this.totalUnitsMoving + " / " + limit;
        // Example: limit 3 with 4 units moving shows "Unit Limit: 4 / 3" and disables Create.
        if(totalUnitsMoving > limit || totalUnitsMoving <= 0)
            createButton.interactable = false;
        else
            createButton.interactable = true;
    }
}

/*
 * Slider for one unit group in the create-army panel. Each change adds its delta to the panel's
 * running total, updates the staying and moving labels, and rechecks the movement limit.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreateArmySliderController : MonoBehaviour {

    public CreateArmyPanelController createArmyPanelController;
    public int startingUnitsOnArea;
    public int startingUnitsToMove;
    public Text unitsOnArea;
    public Text unitsToMove;

    /// <summary>
    /// Last whole slider value, used to compute the delta; it must start equal to the slider's
    /// initial value or the panel total drifts.
    /// </summary>
    public int previousValue;

    public void OnValueChanged(float v) {
        Slider slider = base.gameObject.GetComponent<Slider>();

        int newValue = (int)v;
        // Example: moving from 2 to 5 adds 3 to the total; moving back to 1 subtracts 4.
        int diff = newValue - this.previousValue;
        this.createArmyPanelController.totalUnitsMoving += diff;
        this.previousValue = newValue;

        unitsOnArea.text = (slider.maxValue - slider.value).ToString();
        unitsToMove.text = (slider.value).ToString();

        // selectedCard is read only while the current phase is Movement, because &&
        // short-circuits; the boat limit applies only to a boat movement card, and otherwise 0
        // means no limit.
        MovementPhase mp = (MovementPhase)GameState.currentGameState.phaseLookup[Defines.Phase.Movement];
        if(GameState.currentGameState.currentPhase == Defines.Phase.Movement && mp.selectedCard.subType == Defines.CardSubType.BoatMovement)
            this.createArmyPanelController.UpdateMovementLimit(MovementPhase.boatUnitLimit);
        else
            this.createArmyPanelController.UpdateMovementLimit(0);
    }
}

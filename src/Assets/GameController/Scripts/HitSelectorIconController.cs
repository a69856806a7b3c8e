/*
 * Battle button for one side's unit type. Init tints it with that unit type's colour, and a click
 * passes the side and type to the battle phase.
 */
using UnityEngine;
using UnityEngine.UI;

public class HitSelectorIconController : MonoBehaviour {

    public Image buttonImage;
    
    private Defines.Side side;
    private Defines.UnitType unitType;

    public void Init(Defines.Side side, Defines.UnitType unitType) {
        this.side = side;
        this.unitType = unitType;
        this.buttonImage.color = GameController.colorByUnitType[unitType];
    }

    public void OnClick() {
        // Looks up the Battle phase directly instead of the current phase.
        BattlePhase bp = (BattlePhase)GameState.currentGameState.phaseLookup[Defines.Phase.Battle];
        bp.OnBattleUnitClick(this.side, this.unitType);
    }
}

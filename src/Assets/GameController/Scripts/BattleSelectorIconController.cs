/*
 * Icon for one battle area. Init stores the area and its tooltip text, and a click passes that
 * area to the current phase's map-area click handler.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleSelectorIconController : MonoBehaviour {

    public Tooltip tooltip;
    
    private MapArea battleMapArea;

    public void Init(MapArea battleMapArea, string tooltip) {
        this.battleMapArea = battleMapArea;
        this.tooltip.tip = tooltip;
    }

    public void OnClick() {
        GameState gs = GameState.currentGameState;
        gs.phaseLookup[gs.currentPhase].OnMapAreaClick(this.battleMapArea);
    }
}

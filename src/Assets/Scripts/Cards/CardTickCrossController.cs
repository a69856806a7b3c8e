/*
 * Button handlers for an active card's tick and cross. The tick passes the current player's
 * selected card, if any, to the current phase's OnCardUse, and the cross deselects it.
 */
using UnityEngine;

public class CardTickCrossController : MonoBehaviour
{
    public void OnTickClick()
    {
        GameState gs = GameState.currentGameState;
        Player player = gs.GetCurrentPlayer();
        GameObject cardObject = player.selectedCard;
        if (cardObject != null)
        {
            gs.phaseLookup[gs.currentPhase].OnCardUse(cardObject);
        }
    }

    public void OnCrossClick()
    {
        GameState gs = GameState.currentGameState;
        Player player = gs.GetCurrentPlayer();
        player.DeselectCard();
    }
}

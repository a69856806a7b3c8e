/*
 * Resets every turn slot to the empty sprite, or marks one slot with a faction sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class TurnCounterController : MonoBehaviour
{
    public Sprite emptyTurnSprite;
    public Sprite[] factionTurnSprites = new Sprite[4];
    public Image[] turnImage = new Image[4];
    public void Clear() {
    	for (var i = 0; i < turnImage.Length; i++) {
    		turnImage[i].sprite = emptyTurnSprite;
    	}
    }

    public void SetTurnImage(int turn, Defines.Faction faction) {
    	// The faction's enum value indexes the sprite array, and turn indexes the image array.
    	turnImage[turn].sprite = factionTurnSprites[(int)faction];
    }
}

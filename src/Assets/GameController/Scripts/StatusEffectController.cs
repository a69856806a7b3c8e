/*
 * Help panel for status effects. statusEffectName and statusEffectInfo are parallel arrays, so
 * index i gives an effect's title and its rule text. The instance fields hold the panel, icon and
 * text elements that display them.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatusEffectController : MonoBehaviour {

    /// <summary>
    /// Both arrays have five entries and must stay the same length and order.
    /// </summary>
    public static string[] statusEffectName = new string[] { "Movement Ignores Enemies", "Free Attack Roll", 
        "Allow Move After Battle", "Patriots Ignore Flee", "Fleeing Loyalists Become Patriots" };
    public static string[] statusEffectInfo = new string[] {  
        "All armies do not need to stop when moving into enemy and Independent Native American areas this turn. This card cannot be played with Warship Movement.", 
        "1 free attack roll before each battle this turn. Execute only Hit results for this roll.",
        "An army in 1 area that won a battle may move to an adjacent area. This may result in another battle.", 
        "During all battles this turn, Patriots ignore Flee results.", 
        "All Loyalists that flee in all battles this turn are replaced with Patriots, which stay in the battle."
    };

    public GameObject helpPanel;
    public Image iconImage;
    public Text nameText;
    public Text infoText;
}

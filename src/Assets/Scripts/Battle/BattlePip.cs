/*
 * Shows one die face. Start sets a starting sprite and clears the overflow text. ShowSide stores
 * the unit type and face, swaps in the face sprite indexed by the DiceSide value, then scales the
 * pip up over 0.2 s and waits that long.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class BattlePip : MonoBehaviour
{
    public Sprite[] diceSideSprites;
    public Image icon;
    public TextMeshProUGUI overflowText;

    private Defines.UnitType unitType;
    private Defines.DiceSide diceSide;
    private bool isShowingSide = false;

    // Start is called before the first frame update
    void Start()
    {
        icon.sprite = diceSideSprites[2];
        overflowText.text = string.Empty;
    }

    public IEnumerator ShowSide(Defines.UnitType unitType, Defines.DiceSide diceSide)
    {
        this.diceSide = diceSide;
        this.unitType = unitType;

        // overrideSprite leaves the sprite set in Start in place underneath.
        icon.overrideSprite = diceSideSprites[(int)diceSide];
        isShowingSide = true;

        gameObject.GetComponent<RectTransform>().DOScale(1, 0.2f);
        yield return new WaitForSeconds(0.2f);
    }

    public bool IsShowingSide()
    {
        return isShowingSide;
    }

    public Defines.UnitType GetUnitType()
    {
        return unitType;
    }

    public Defines.DiceSide GetDiceSide()
    {
        return diceSide;
    }
}

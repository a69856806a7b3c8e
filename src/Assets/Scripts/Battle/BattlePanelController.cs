/*
 * Drives the battle screen. Init sets the battle title and builds one side panel per side. Most
 * other public methods look up the panel for a given side in panelBySide and forward the call to
 * it. Coroutine forwards are started on this component and yielded, so the caller waits until the
 * panel's own coroutine ends. Start fills the fled counter lookup, and the two button handlers
 * fetch the battle phase from the current game state and call into it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BattlePanelController : MonoBehaviour
{
    public GameObject rollDiceButton;
    public GameObject commandDecisionDoneButton;
    public GameObject attackerContainer;
    public GameObject defenderContainer;
    public Image battleSideImage;
    public Defines.Side attackingSide;

    public TextMeshProUGUI battleName;
    public GameObject battleUnitPrefab;
    [Header("New Battle Panel UI")]
    public GameObject attackerAnchor;
    public GameObject defenderAnchor;
    public GameObject americanPanelPrefab;
    public GameObject britishPanelPrefab;
    public GameObject hitSelector;
    public GameObject hitSelectorContainer;
    public GameObject hitSelectorPrefab;
    public TextMeshProUGUI helpText;

    [Header("Fled Counters")]
    public RectTransform fledCounterContinentalArmy;
    public RectTransform fledCounterPatriotMilitia;
    public RectTransform fledCounterNativeAmericans;
    public RectTransform fledCounterLoyalistMilitia;
    public RectTransform fledCounterHessians;

    /// <summary>
    /// Filled only by Init, and every forwarding method indexes it directly, so a call made before
    /// Init, or for a side without a panel, throws KeyNotFoundException.
    /// </summary>
    public Dictionary<Defines.Side, BattleSidePanel> panelBySide = new Dictionary<Defines.Side, BattleSidePanel>();
    public Dictionary<Defines.UnitType, RectTransform> fledCounterRectTransformLookup = new Dictionary<Defines.UnitType, RectTransform>();
    public Dictionary<Defines.UnitType, RectTransform> battlePanelUnitRectTransformLookup = new Dictionary<Defines.UnitType, RectTransform>();

    //Battle Panel
    void Start()
    {
        //Init Fled Counters by unit
        fledCounterRectTransformLookup.Add(Defines.UnitType.ContinentalArmy, fledCounterContinentalArmy);
        // Dictionary.Add throws on a repeated key, so this setup relies on Unity calling Start
        // only once per component; only these five unit types get fled counters.
        fledCounterRectTransformLookup.Add(Defines.UnitType.PatriotMilitia, fledCounterPatriotMilitia);
        fledCounterRectTransformLookup.Add(Defines.UnitType.NativeAmericans, fledCounterNativeAmericans);
        fledCounterRectTransformLookup.Add(Defines.UnitType.LoyalistMilitia, fledCounterLoyalistMilitia);
        fledCounterRectTransformLookup.Add(Defines.UnitType.Hessians, fledCounterHessians);
    }

    public void Init(MapArea mapArea, Defines.Side attackingSide)
    {
        // A map area with a city gets a siege title built from its city name; any other area gets
        // a battle title from its colony value passed through ToWords.
        if (mapArea.hasCity)
            battleName.text = "Siege of " + mapArea.cityName;
        else
            battleName.text = "Battle of " + mapArea.colony.ToString().ToWords();

        panelBySide.Clear();

        // Placement follows side alone: the American panel goes under attackerAnchor and the
        // British panel under defenderAnchor.
        panelBySide[Defines.Side.American] = Utils.Instantiate2D(americanPanelPrefab, attackerAnchor).GetComponent<BattleSidePanel>();
        panelBySide[Defines.Side.British] = Utils.Instantiate2D(britishPanelPrefab, defenderAnchor).GetComponent<BattleSidePanel>();

        panelBySide[Defines.Side.American].Init(this, Defines.Side.American);
        panelBySide[Defines.Side.British].Init(this, Defines.Side.British);

        hitSelector.SetActive(false);
    }

    public void ShowHitSelector(Defines.Side oppositeSide)
    {
        // Old entries in the container are removed before the panel of the side taking hits fills
        // it again.
        foreach (Transform child in hitSelectorContainer.transform)
            Destroy(child.gameObject);

        panelBySide[oppositeSide].ShowHitSelector();

        hitSelector.SetActive(true);
    }

    public void SetHelpText(string text)
    {
        helpText.text = text;
    }

    public void SetRollDiceButtonActive(bool state)
    {
        rollDiceButton.SetActive(state);
    }

    public IEnumerator PrepareBattle(Defines.Side currentSide)
    {
        yield return StartCoroutine(panelBySide[currentSide].PrepareDice());

        // Gave the last coroutions a chanse to complete the animation
        yield return new WaitForSeconds(BattleSidePanel.diceMoveTimePerBattlePip * 3);
    }

    public void SpinDice(Defines.Side currentSide)
    {
        panelBySide[currentSide].SpinDice();
    }

    public IEnumerator ShowDiceResults(Defines.Side currentSide, List<DiceResult> diceResult)
    {
        yield return StartCoroutine(panelBySide[currentSide].ShowDiceResults(diceResult));
    }

    public IEnumerator ProcessFleeResults(MapArea selectedMapArea, Defines.Side currentSide, Defines.Side oppositeSide)
    {
        yield return StartCoroutine(panelBySide[currentSide].ProcessFleeResults(selectedMapArea, currentSide, oppositeSide));
    }

    /// <summary>
    /// unitType may be null and replace defaults to true; both reach the panel unchanged.
    /// </summary>
    public IEnumerator RemoveBattlePip(Defines.Side currentSide, Defines.DiceSide diceSide, Defines.UnitType? unitType, bool replace = true)
    {
        yield return StartCoroutine(panelBySide[currentSide].RemoveBattlePip(currentSide, diceSide, unitType, replace));
    }

    /// <summary>
    /// Add and Remove choose the panel by the unit's own side, not by the side whose turn it is.
    /// </summary>
    public IEnumerator Add(MapUnit m)
    {
        yield return StartCoroutine(panelBySide[m.side].Add(m));
    }

    public IEnumerator Remove(MapUnit m)
    {
        yield return StartCoroutine(panelBySide[m.side].Remove(m));
    }

    public void OnRollDiceClick()
    {
        // The hard cast throws InvalidCastException unless the phase stored under Battle is a
        // BattlePhase.
        BattlePhase battlePhase = ((BattlePhase)GameState.currentGameState.phaseLookup[Defines.Phase.Battle]);
        battlePhase.RollDice();
    }

    public void OnCommandDecisionsDoneClick()
    {
        BattlePhase battlePhase = ((BattlePhase)GameState.currentGameState.phaseLookup[Defines.Phase.Battle]);

        // The coroutine is started on this controller, so it stops if this object is disabled or
        // destroyed before it ends.
        StartCoroutine(battlePhase.CommandDecisionsDone());
    }
}

/*
 * Drives one battle side's dice pips. Each unit type has a stack of reserve pips, and some of them
 * move into a battle container to be rolled. Init must run first to create the per-type lists and
 * counts. PrepareDice moves pips into battle and ReplaceReserves refills the stack, SpinDice spins
 * the active pips, ShowDiceResults reveals the results, and ProcessFleeResults and RemoveBattlePip
 * act on the revealed pips. reserveCountByUnitType holds the real unit count, while at most
 * maxReserves pips are drawn and the excess appears as "+N" on the last pip. CachedScale records
 * an object's local scale when it wakes.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BattleSidePanel : MonoBehaviour
{
	/// <summary>
	/// Shared tuning values for every panel: animation durations in seconds, the visible reserve
	/// cap, and anchored offsets and spacings in UI units.
	/// </summary>
	public static float reserveBattlePipMoveTime = 0.2f;
	public static float diceClearTime = 1f;
	public static float diceMoveTimePerBattlePip = 0.2f;
	public static int maxReserves = 10;
	public static float reserveXOffset;
	public static float reserveScale = 0.5f;
	public static float spawnYOffset = -180f;
	public static float reserveYSpacing = -18f;
	public static float battleYOffset = -15f;
	public static float battleYSpacing = -30f;
	/// <summary>
	/// Both arrays are indexed by the integer value of Defines.UnitType.
	/// </summary>
	public GameObject[] battleDiceContainerByUnitType;
	public GameObject[] reserveContainerByUnitType;

	[Header("Prefabs")]
	public GameObject battlePipPrefab;

	/// <summary>
	/// Holds the reserve pips actually drawn, in stack order from the top, so index 0 is the next
	/// pip sent into battle.
	/// </summary>
	private Dictionary<Defines.UnitType, List<BattlePip>> reservePipsByUnitType = new Dictionary<Defines.UnitType, List<BattlePip>>();
	/// <summary>
	/// Holds the true number of reserve units, which can exceed the drawn pips when more than
	/// maxReserves are present.
	/// </summary>
	private Dictionary<Defines.UnitType, int> reserveCountByUnitType = new Dictionary<Defines.UnitType, int>();
	private Dictionary<Defines.UnitType, List<BattlePip>> battlePipsByUnitType = new Dictionary<Defines.UnitType, List<BattlePip>>();
	/// <summary>
	/// Holds the pips rolled this round across all types. RemoveBattlePip removes entries from this
	/// list.
	/// </summary>
	private List<BattlePip> activePips = new List<BattlePip>();
	private List<Sequence> activePipsSequences = new List<Sequence>();
	private BattlePanelController battlePanelController;
	private GameObject fledEffectPrefab;
	private Defines.Side side;

	void Start()
	{
		// Loaded once here and used by the plain flee branch of ProcessFleeResults.
		fledEffectPrefab = Resources.Load("Prefabs/Particles/FledParticle") as GameObject;
	}

	/// <summary>
	/// Clears any old reserve pip objects and creates empty lists and zero counts per type. The
	/// counts are added with Dictionary.Add, so a second Init on the same instance would throw on
	/// duplicate keys. reserveContainerByUnitType is indexed with the same i, so it needs at least
	/// as many entries as battleDiceContainerByUnitType.
	/// </summary>
	public void Init(BattlePanelController battlePanelController, Defines.Side side)
	{
		this.battlePanelController = battlePanelController;
		this.side = side;
		for (int i = 0; i < battleDiceContainerByUnitType.Length; i++)
		{
			if (reserveContainerByUnitType[i] != null)
			{
				foreach (Transform child in reserveContainerByUnitType[i].transform)
				{
					Destroy(child.gameObject);
				}
			}
			reservePipsByUnitType[(Defines.UnitType)i] = new List<BattlePip>();
			battlePipsByUnitType[(Defines.UnitType)i] = new List<BattlePip>();
			reserveCountByUnitType.Add((Defines.UnitType)i, 0);
		}
	}

	/// <summary>
	/// Spawns one hit-selector icon for each unit type that still has reserve units, tagged with
	/// this side and that type.
	/// </summary>
	public void ShowHitSelector()
	{
		foreach (KeyValuePair<Defines.UnitType, int> kvp in reserveCountByUnitType)
		{
			if (kvp.Value > 0)
			{
				GameObject hitSelectorIcon = Utils.Instantiate2D(battlePanelController.hitSelectorPrefab, battlePanelController.hitSelectorContainer);
				hitSelectorIcon.GetComponent<HitSelectorIconController>().Init(side, kvp.Key);
			}
		}
	}

	/// <summary>
	/// For each type, moves up to Dice.maxDiceByUnitType pips from the top of the reserve into
	/// battle, one every diceMoveTimePerBattlePip seconds. For example, with a cap of 3 and 5
	/// reserves, 3 pips land at y -15, -45 and -75, the count drops by 3, and ReplaceReserves
	/// restacks the remaining 2 pips.
	/// </summary>
	public IEnumerator PrepareDice()
	{
		activePips.Clear();
		for (int i = 0; i < battleDiceContainerByUnitType.Length; i++)
		{
			Defines.UnitType unitType = (Defines.UnitType)i;
			int pipsToMove = Mathf.Min(Dice.maxDiceByUnitType[unitType], reservePipsByUnitType[unitType].Count);
			for (int j = 0; j < pipsToMove; j++)
			{
				BattlePip battlePip = reservePipsByUnitType[unitType][0];
				reservePipsByUnitType[unitType].Remove(battlePip);
				// The true flag keeps the pip's world position, so the tweens animate it from
				// where it sat in the reserve.
				battlePip.transform.SetParent(battleDiceContainerByUnitType[i].transform, true);
				RectTransform rectTransform = battlePip.gameObject.GetComponent<RectTransform>();
				rectTransform.DOPivotY(0.5f, BattleSidePanel.diceMoveTimePerBattlePip);
				rectTransform.DOAnchorPosY(BattleSidePanel.battleYOffset + BattleSidePanel.battleYSpacing * j, BattleSidePanel.diceMoveTimePerBattlePip);
				yield return new WaitForSeconds(BattleSidePanel.diceMoveTimePerBattlePip);
				activePips.Add(battlePip);
				battlePipsByUnitType[unitType].Add(battlePip);
			}
			reserveCountByUnitType[unitType] -= pipsToMove;
			yield return StartCoroutine(ReplaceReserves(unitType, pipsToMove));
		}
	}

	/// <summary>
	/// Gives every active pip an endless loop of four 0.1-second quarter turns. The sequences are
	/// stored so ShowDiceResults can stop them.
	/// </summary>
	public void SpinDice()
	{
		activePipsSequences.Clear();
		for (int i = 0; i < activePips.Count; i++)
		{
			Sequence battlePipUnitSequence = DOTween.Sequence();
			battlePipUnitSequence.SetLoops(-1).SetEase(Ease.Linear);
			battlePipUnitSequence.Append(activePips[i].GetComponent<RectTransform>().DORotate(new Vector3(0, 0, 90), 0.1f));
			battlePipUnitSequence.Append(activePips[i].GetComponent<RectTransform>().DORotate(new Vector3(0, 0, 180), 0.1f));
			battlePipUnitSequence.Append(activePips[i].GetComponent<RectTransform>().DORotate(new Vector3(0, 0, 270), 0.1f));
			battlePipUnitSequence.Append(activePips[i].GetComponent<RectTransform>().DORotate(new Vector3(0, 0, 0), 0.1f));
			battlePipUnitSequence.Play();
			activePipsSequences.Add(battlePipUnitSequence);
		}
	}

	/// <summary>
	/// Kill(false) stops the spin wherever it is without completing it, so each pip is turned back
	/// to 0 over 0.1 seconds before any faces are shown.
	/// </summary>
	public IEnumerator ShowDiceResults(List<DiceResult> diceResult)
	{
		foreach (Sequence fightSequence in activePipsSequences)
		{
			fightSequence.Kill(false);
		}
		for (int i = 0; i < activePips.Count; i++)
		{
			activePips[i].GetComponent<RectTransform>().DORotate(new Vector3(0, 0, 0), 0.1f);
		}
		yield return new WaitForSeconds(0.1f);
		// Each result goes to the first pip of its unit type that is not yet showing a side, and
		// is revealed one at a time. If every pip of that type is already showing a side, the
		// result is not displayed.
		for (int i = 0; i < diceResult.Count; i++)
		{
			Defines.UnitType unitType = diceResult[i].unitType;
			List<BattlePip> battlePips = battlePipsByUnitType[unitType];
			for (int j = 0; j < battlePips.Count; j++)
			{
				BattlePip battlePip = battlePips[j];
				if (!battlePip.IsShowingSide())
				{
					yield return StartCoroutine(battlePip.ShowSide(unitType, diceResult[i].diceSide));
					break;
				}
			}
		}
	}

	/// <summary>
	/// Handles each active pip that shows Flee. The first one found triggers the fled-units
	/// tutorial, and every flee pip shrinks away and is destroyed after its branch runs. activePips
	/// itself is left unchanged here.
	/// </summary>
	public IEnumerator ProcessFleeResults(MapArea selectedMapArea, Defines.Side currentSide, Defines.Side oppositeSide)
	{
		GameState gs = GameState.currentGameState;
		Player currentPlayer = gs.GetCurrentPlayer();

		bool isFirstFleeDice = true;

		for (int i = 0; i < activePips.Count; i++)
		{
			BattlePip battlePip = activePips[i];
			if (battlePip.GetDiceSide() != Defines.DiceSide.Flee)
			{
				continue;
			}
			if (isFirstFleeDice)
			{
				TutorialController.Instance.Show(Tutorial.TutorialFlags.FledUnits);
				yield return new WaitForSeconds(0.11f);
				isFirstFleeDice = false;
			}
			battlePip.GetComponent<RectTransform>().DOScale(0f, 0.5f);

			Defines.UnitType unitType = battlePip.GetUnitType();

			// Under this effect a fleeing patriot is not lost and is put back into this side's
			// reserve.
			if (gs.activeStatusEffects.Contains(Defines.StatusEffect.PatriotsIgnoreFlee) && unitType == Defines.UnitType.PatriotMilitia)
			{
				battlePanelController.SetHelpText("Patriot ignores the flee!");
				yield return new WaitForSeconds(1f);
				gs.AddEvent(new BattleIgnoredFleeEvent(currentPlayer.faction, oppositeSide, unitType, selectedMapArea));
				yield return StartCoroutine(Add(new MapUnit(currentSide, unitType, 1)));
			}
			else if (gs.activeStatusEffects.Contains(Defines.StatusEffect.FleeingLoyalistsBecomePatriots) && unitType == Defines.UnitType.LoyalistMilitia)
			{
				battlePanelController.SetHelpText("Fleeing Loyalist has become a Patriot!");
				yield return new WaitForSeconds(1f);
				// Under this effect the loyalist is taken off the map area and an American patriot
				// militia is added in its place. The new unit also goes onto the opposite side's
				// panel.
				MapUnit newMapUnit = new MapUnit(currentSide, unitType, 1);
				selectedMapArea.RemoveMapUnit(newMapUnit);
				newMapUnit = new MapUnit(Defines.Side.American, Defines.UnitType.PatriotMilitia, 1);
				selectedMapArea.AddMapUnit(newMapUnit);
				yield return StartCoroutine(battlePanelController.panelBySide[oppositeSide].Add(newMapUnit));
				gs.AddEvent(new BattleFleeingUnitReplacedEvent(currentPlayer.faction, unitType, newMapUnit.type, selectedMapArea));
				selectedMapArea.UpdateMapUnits();
			}
			else
			{
				// Plain flee branch: a temporary map unit is spawned on the unit's side of the
				// area, and the sign depends on whether it is the defending side. It walks 4 units
				// backwards while a colored effect flies from the pip to the fled counter, and
				// then the unit joins the fled pool.
				MapUnit m = new MapUnit(currentSide, unitType, 1);
				string prefabName = gs.gc.unitStyle == Defines.UnitStyle.Models ? MapUnit.modelPrefabs[(int)m.type] : MapUnit.cubePrefabs[(int)m.type];
				GameObject newMapUnit = Utils.Instantiate(Resources.Load("Prefabs/MapUnits/" + prefabName) as GameObject, GameObject.Find("MapUnits").gameObject);
				selectedMapArea.RemoveMapUnit(m);
				Destroy(selectedMapArea.currentUnitAttackingSymbolOverlay);

				newMapUnit.transform.position = selectedMapArea.GetPositionByUnitType(m.type, selectedMapArea.currentAnimatedDefendingSide == m.side ? -1 : 1);
				newMapUnit.transform.rotation = selectedMapArea.GetRotationPositionType(selectedMapArea.currentAnimatedDefendingSide == m.side ? -1 : 1);

				if (!gs.gc.skipAnimations)
					newMapUnit.GetComponent<UnitData>().SetWalking(true);

				float movementSpeed = 0.15f;
				// transform.forward is a unit vector, so the path is exactly 4 long, which gives
				// 0.15 × 4 = 0.6 seconds of walking.
				Vector3 targetPosition = newMapUnit.transform.position + newMapUnit.transform.forward * -4f;

				List<Vector3> pointList = new List<Vector3>();
				pointList.Add(newMapUnit.transform.position);

				float distance = 0f;
				pointList.Add(targetPosition);
				for (int pointIndex = 1; pointIndex < pointList.Count; pointIndex++)
				{
					distance += Vector3.Distance(pointList[pointIndex - 1], pointList[pointIndex]);
				}

				float thisUnitMoveTime = movementSpeed * distance;
				newMapUnit.transform.DOPath(pointList.ToArray(), gs.gc.skipAnimations ? 0 : thisUnitMoveTime, PathType.CatmullRom, PathMode.Full3D).SetLookAt(0.01f).SetEase(Ease.Linear);

				GameObject fledEffect = Utils.Instantiate2D(fledEffectPrefab, GameObject.Find("Canvas"));
				fledEffect.GetComponent<RectTransform>().position = battlePip.GetComponent<RectTransform>().position;
				fledEffect.GetComponent<Image>().color = GameController.colorByUnitType[unitType];
				DOTween.To(() => fledEffect.GetComponent<RectTransform>().position, x => fledEffect.GetComponent<RectTransform>().position = x, battlePanelController.fledCounterRectTransformLookup[unitType].position, 1f);

				// The wait is raised to at least 1 second so the fled effect's 1-second flight
				// finishes before it fades. In the example above, the 0.6-second walk becomes a
				// 1-second wait.
				if (thisUnitMoveTime < 1f)
				{
					thisUnitMoveTime = 1f;
				}
				yield return new WaitForSeconds(thisUnitMoveTime);
				fledEffect.GetComponent<Image>().DOFade(0f, (gs.gc.skipAnimations ? 0f : BattlePhase.unitFadeTime));

				Destroy(fledEffect, 1f);
				Destroy(newMapUnit);
				// Native American units go into the fled pool as Neutral rather than keeping the
				// side they fought for.
				if (m.type == Defines.UnitType.NativeAmericans)
				{
					m.side = Defines.Side.Neutral;
				}
				gs.gc.fled.AddMapUnit(m);
				gs.AddEvent(new BattleFleeEvent(currentPlayer.faction, currentSide, m.type, selectedMapArea));
			}
			Destroy(battlePip.gameObject);
			yield return new WaitForSeconds(0.5f);
		}
	}

	/// <summary>
	/// Removes only the first active pip whose face matches diceSide. If unitType is given, the pip
	/// must also be that type; a null unitType matches any type. With replace set, the same unit
	/// type is first added back to this side's reserve.
	/// </summary>
	public IEnumerator RemoveBattlePip(Defines.Side currentSide, Defines.DiceSide diceSide, Defines.UnitType? unitType, bool replace)
	{
		for (int i = 0; i < activePips.Count; i++)
		{
			BattlePip battlePip = activePips[i];
			if (battlePip.GetDiceSide() != diceSide || (unitType.HasValue && unitType.Value != battlePip.GetUnitType()))
			{
				continue;
			}
			if (replace)
			{
				yield return StartCoroutine(Add(new MapUnit(currentSide, battlePip.GetUnitType(), 1)));
			}
			battlePip.GetComponent<RectTransform>().DOScale(0f, 0.5f);
			Destroy(battlePip.gameObject, 0.5f);
			activePips.Remove(battlePip);
			yield return new WaitForSeconds(0.5f);
			break;
		}
	}

	/// <summary>
	/// Restacks the reserve after pips have left it. The old overflow label is cleared, each
	/// remaining pip slides to reserveYSpacing × index, and new pips rise from spawnYOffset until
	/// min(count, maxReserves) pips are drawn. For example, with a count of 13 and 7 pips left, 3
	/// pips spawn at indices 7 to 9 and the last one reads "+3".
	/// </summary>
	public IEnumerator ReplaceReserves(Defines.UnitType unitType, int amountRemoved)
	{
		int moved = 0;
		if (reservePipsByUnitType[unitType].Count > 0)
		{
			reservePipsByUnitType[unitType][reservePipsByUnitType[unitType].Count - 1].overflowText.text = string.Empty;
		}
		for (int i = 0; i < reservePipsByUnitType[unitType].Count; i++)
		{
			BattlePip battlePip = reservePipsByUnitType[unitType][i];
			RectTransform rectTransform = battlePip.gameObject.GetComponent<RectTransform>();
			rectTransform.DOAnchorPosY(BattleSidePanel.reserveYSpacing * i, BattleSidePanel.reserveBattlePipMoveTime, false);
			yield return new WaitForSeconds(BattleSidePanel.reserveBattlePipMoveTime);
			moved++;
		}
		for (int i = moved; i < reserveCountByUnitType[unitType] && i < BattleSidePanel.maxReserves; i++)
		{
			BattlePip battlePip = Utils.Instantiate2D(battlePipPrefab, reserveContainerByUnitType[(int)unitType]).GetComponent<BattlePip>();
			battlePip.GetComponent<Image>().color = GameController.colorByUnitType[unitType];
			RectTransform rectTransform = battlePip.gameObject.GetComponent<RectTransform>();
			rectTransform.localScale = new Vector2(BattleSidePanel.reserveScale, BattleSidePanel.reserveScale);
			rectTransform.anchoredPosition = new Vector2(BattleSidePanel.reserveXOffset, BattleSidePanel.spawnYOffset);
			rectTransform.DOAnchorPosY(BattleSidePanel.reserveYSpacing * i, BattleSidePanel.reserveBattlePipMoveTime, false);
			yield return new WaitForSeconds(BattleSidePanel.reserveBattlePipMoveTime);
			reservePipsByUnitType[unitType].Add(battlePip);
		}
		if (reserveCountByUnitType[unitType] > BattleSidePanel.maxReserves)
		{
			reservePipsByUnitType[unitType][reservePipsByUnitType[unitType].Count - 1].overflowText.text = "+" + (reserveCountByUnitType[unitType] - BattleSidePanel.maxReserves);
		}
	}

	/// <summary>
	/// Adds m.count units one at a time. Below maxReserves a new pip is spawned at the next stack
	/// slot. Otherwise the last pip's label is updated, with +1 because the count is incremented
	/// after the label is set. With 10 drawn pips and a count of 10, one more unit shows "+1" and
	/// the count becomes 11.
	/// </summary>
	public IEnumerator Add(MapUnit m)
	{
		int unitType = (int)m.type;
		int battlePipCount = reservePipsByUnitType[m.type].Count;
		for (int i = 0; i < m.count; i++)
		{
			if (battlePipCount < BattleSidePanel.maxReserves)
			{
				BattlePip battlePip = Utils.Instantiate2D(battlePipPrefab, reserveContainerByUnitType[unitType]).GetComponent<BattlePip>();
				battlePip.GetComponent<Image>().color = GameController.colorByUnitType[m.type];
				RectTransform rectTransform = battlePip.gameObject.GetComponent<RectTransform>();
				rectTransform.localScale = new Vector2(BattleSidePanel.reserveScale, BattleSidePanel.reserveScale);
				rectTransform.anchoredPosition = new Vector2(BattleSidePanel.reserveXOffset, BattleSidePanel.spawnYOffset);
				rectTransform.DOAnchorPosY(BattleSidePanel.reserveYSpacing * battlePipCount, 0.4f, false);
				yield return new WaitForSeconds(0.1f);
				reservePipsByUnitType[m.type].Add(battlePip);
			}
			else
			{
				yield return new WaitForSeconds(0.1f);
				reservePipsByUnitType[m.type][reservePipsByUnitType[m.type].Count - 1].overflowText.text = "+" + (reserveCountByUnitType[m.type] - BattleSidePanel.maxReserves + 1);
			}
			reserveCountByUnitType[m.type]++;
			battlePipCount++;
		}
	}

	/// <summary>
	/// Shrinks and removes pips from the top of the reserve, at most as many as are drawn. Each
	/// removal decrements the true count and restacks the reserve through ReplaceReserves.
	/// </summary>
	public IEnumerator Remove(MapUnit m)
	{
		int battlePipCount = reservePipsByUnitType[m.type].Count;
		int amountToRemove = Mathf.Min(battlePipCount, m.count);
		for (int i = 0; i < amountToRemove; i++)
		{
			BattlePip battlePip = reservePipsByUnitType[m.type][0];
			RectTransform rectTransform = battlePip.gameObject.GetComponent<RectTransform>();
			rectTransform.DOScale(0f, 0.2f);
			yield return new WaitForSeconds(0.2f);
			reservePipsByUnitType[m.type].Remove(battlePip);
			reserveCountByUnitType[m.type]--;
			yield return StartCoroutine(ReplaceReserves(m.type, 1));
		}
	}
}
/// <summary>
/// Captures the local scale in Awake, so the value is recorded before any Start method runs and
/// before any tween changes it.
/// </summary>
public class CachedScale : MonoBehaviour
{
	public Vector3 scale;
	void Awake()
	{
		scale = gameObject.transform.localScale;
	}
}

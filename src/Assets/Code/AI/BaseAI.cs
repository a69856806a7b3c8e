using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

public class BaseAI
{
    // The default speed the AI will play at
    public float aiDelay = 0.2f;
    // How long to show a Card outside the player's hand for
    public float cardShowTime = 5.0f;

    protected GameState gs;
    protected GameController gc;
    protected Player player;
    protected Defines.AIDifficulty difficulty;
    // This will be set every turn for the AI
    public Defines.AICamera aiCameraStyle;
    public CameraController cameraController;

    // These unit weights are used when calculating the combat odds of the AI player when deciding
    // to attack or not (and where to attack)
    public static Dictionary<Defines.UnitType, double> unitWeights = new Dictionary<Defines.UnitType, double>();
    // The Native Americans are always hit first, generally speaking.
    public static Dictionary<Defines.Side, List<Defines.UnitType>> unitKillOrderBySide = new Dictionary<Defines.Side, List<Defines.UnitType>>();
    public static Dictionary<AISpeed, float> aiSpeeds = new Dictionary<AISpeed, float>();

    static BaseAI()
    {
        unitWeights.Add(Defines.UnitType.ContinentalArmy, 2.75);
        unitWeights.Add(Defines.UnitType.PatriotMilitia, 2.00);
        unitWeights.Add(Defines.UnitType.French, 3.00);
        unitWeights.Add(Defines.UnitType.BritishRegulars, 3.00);
        unitWeights.Add(Defines.UnitType.LoyalistMilitia, 2.00);
        unitWeights.Add(Defines.UnitType.Hessians, 2.75);
        unitWeights.Add(Defines.UnitType.NativeAmericans, 1.75);

        // Only American and British have kill orders, so looking up any other side throws
        // KeyNotFoundException.
        unitKillOrderBySide[Defines.Side.American] = new List<Defines.UnitType>();
        unitKillOrderBySide[Defines.Side.American].Add(Defines.UnitType.NativeAmericans);
        unitKillOrderBySide[Defines.Side.American].Add(Defines.UnitType.PatriotMilitia);
        unitKillOrderBySide[Defines.Side.American].Add(Defines.UnitType.French);
        unitKillOrderBySide[Defines.Side.American].Add(Defines.UnitType.ContinentalArmy);

        unitKillOrderBySide[Defines.Side.British] = new List<Defines.UnitType>();
        unitKillOrderBySide[Defines.Side.British].Add(Defines.UnitType.NativeAmericans);
        unitKillOrderBySide[Defines.Side.British].Add(Defines.UnitType.LoyalistMilitia);
        unitKillOrderBySide[Defines.Side.British].Add(Defines.UnitType.Hessians);
        unitKillOrderBySide[Defines.Side.British].Add(Defines.UnitType.BritishRegulars);


        // These are delays in seconds, so a smaller value means the AI plays faster.
        aiSpeeds[AISpeed.Slowest] = 0.9f;
        aiSpeeds[AISpeed.Slower] = 0.7f;
        aiSpeeds[AISpeed.Normal] = 0.5f;
        aiSpeeds[AISpeed.Faster] = 0.3f;
        aiSpeeds[AISpeed.Fastest] = 0.1f;
    }

    public BaseAI(GameState gameState, Defines.AIDifficulty difficulty)
    {
        gs = gameState;
        gc = gs.gc;
        cameraController = gc.cameraController;
        this.difficulty = difficulty;
        // The stored setting must name an AISpeed value, or Enum.Parse throws. With no setting
        // stored it reads "Normal", which is a delay of 0.5. This always replaces the 0.2 default.
        this.aiDelay = BaseAI.aiSpeeds[(AISpeed)Enum.Parse(typeof(AISpeed), PlayerPrefs.GetString(Defines.Setting.AISpeed.ToString(), "Normal"))];
        this.aiCameraStyle = (Defines.AICamera)Enum.Parse(typeof(Defines.AICamera), PlayerPrefs.GetString(Defines.Setting.AICamera.ToString(), Defines.AICamera.FarZoom.ToString()));
    }

    public void SetPlayer(Player player)
    {
        // player stays unset until this is called, and the hand and weighting methods all read
        // from it.
        this.player = player;
    }

    public Defines.AIDifficulty GetDifficulty()
    {
        return difficulty;
    }

    public virtual void InitAdditionalUnitsPhase() { }
    /// <summary>
    /// The base phase hooks do nothing, and each Process coroutine ends at once.
    /// </summary>
    public virtual IEnumerator ProcessAdditionalUnitsPhase()
    {
        yield break;
    }

    public virtual void InitReinforcementsPhase() { }
    public virtual IEnumerator ProcessReinforcementsPhase()
    {
        yield break;
    }

    public virtual void InitMovementPhase() { }
    public virtual IEnumerator ProcessMovementPhase()
    {
        yield break;
    }

    public virtual void InitBattlePhase() { }
    public virtual IEnumerator ProcessBattlePhase()
    {
        yield break;
    }

    public GameObject ShowCard(Card card)
    {
        // The copy is parented to gc.uiCenter and clicking on it is disabled. The caller must
        // destroy the returned object.
        GameObject cardObj = Utils.Instantiate2D(gc.GetCardController(card.uid).gameObject, gc.uiCenter);
        RectTransform cardTransform = cardObj.GetComponent<RectTransform>();
        cardTransform.localScale = new Vector3(0.42f, 0.42f, 1.0f);
        cardTransform.localPosition = new Vector2(0, 0);
        CardController cardController = cardObj.GetComponent<CardController>();
        cardController.disableClick = true;
        return cardObj;
    }

    /*
	 * Creates a list of Movement type Cards from the Player's hand
	 */
    public List<Card> GetMovementCardList()
    {
        List<Card> movementHandCardList = new List<Card>();
        for (int i = 0; i < player.cardsInHand.Count; i++)
        {
            Card card = player.cardsInHand[i];
            // A card is only listed when both its phase and its type are Movement.
            if (card.phase == Defines.Phase.Movement && card.type == Defines.CardType.Movement)
            {
                movementHandCardList.Add(card);
            }
        }
        return movementHandCardList;
    }
    /*
	 * Creates a list of Event cards matching the phase parameter from the Player's hand
	 */
    public List<Card> GetEventCardList(Defines.Phase phase)
    {
        List<Card> eventHandCardList = new List<Card>();
        for (int i = 0; i < player.cardsInHand.Count; i++)
        {
            Card card = player.cardsInHand[i];
            if (card.phase == phase && card.type == Defines.CardType.Event)
            {
                eventHandCardList.Add(card);
            }
        }
        return eventHandCardList;
    }

    /*
	 * Does a simulated internal combat of notional units provided by startingUnitList.
	 * The func will run for each iteration provided and return a double representing the
	 * percetange chance that attackingSide will win combat with these units
	 */
    public double GetSimulatedCombatSuccessChance(Defines.Side attackingSide, List<MapUnit> startingUnitList, int iterations)
    {
        double successCount = 0;
        List<MapUnit> combatUnitList = ObjectCopier.Clone<List<MapUnit>>(startingUnitList);

        // Hits from one type of Native American is the same as a Native American of the opposite side
        MapUnit americanNA = combatUnitList.Find(x => x.side == Defines.Side.American && x.type == Defines.UnitType.NativeAmericans);
        MapUnit britishNA = combatUnitList.Find(x => x.side == Defines.Side.British && x.type == Defines.UnitType.NativeAmericans);
        if (americanNA != null && britishNA != null)
        {
            // The two Native American stacks cancel out before any dice are rolled. For example,
            // American 3 and British 2 leaves American 1, and the British entry is removed. When
            // both reach 0, only the American entry is removed, and the British entry stays with
            // count 0.
            int removeCount = Mathf.Min(americanNA.count, britishNA.count);
            americanNA.count -= removeCount;
            britishNA.count -= removeCount;
            if (americanNA.count == 0)
            {
                combatUnitList.Remove(americanNA);
            }
            else
            {
                combatUnitList.Remove(britishNA);
            }
        }

        for (int j = 0; j < iterations; j++)
        {
            List<MapUnit> iterationUnitList = ObjectCopier.Clone<List<MapUnit>>(combatUnitList);
            // The defending side (the one opposite attackingSide) fires first, and its hits land
            // on attackingSide. The two sides swap roles at the end of each round.
            Defines.Side side = attackingSide == Defines.Side.American ? Defines.Side.British : Defines.Side.American;
            Defines.Side hitSide = attackingSide;
            // Rounds go on until one side has no units left. Entries whose count drops to zero
            // stay in the list and simply add nothing to GetSideUnitCount.
            while (GetSideUnitCount(Defines.Side.British, iterationUnitList) > 0 && GetSideUnitCount(Defines.Side.American, iterationUnitList) > 0)
            {
                for (int i = 0; i < iterationUnitList.Count; i++)
                {
                    MapUnit mapUnit = iterationUnitList[i];
                    if (mapUnit.side == side)
                    {
                        // A unit rolls one die per unit it holds, capped at
                        // Dice.maxDiceByUnitType. For example, 5 units with a cap of 3 roll 3
                        // dice.
                        int max = mapUnit.count;
                        int maxDice = Dice.maxDiceByUnitType[mapUnit.type];
                        if(max > maxDice)
                        {
                            max = maxDice;
                        }
                        for (int k = 0; k < max; k++)
                        {
                            // Random.Range with ints excludes the upper bound, so each face of the
                            // unit type's dice table has an equal chance of being rolled.
                            Defines.DiceSide dice = Dice.diceValueLookupByUnitType[mapUnit.type][UnityEngine.Random.Range(0, Dice.diceValueLookupByUnitType[mapUnit.type].Length)];
                            if (dice == Defines.DiceSide.Flee)
                            {
                                // A Flee result costs the rolling unit one of its own units. A Hit
                                // result takes one unit from the other side instead.
                                if (mapUnit.count > 0)
                                {
                                    mapUnit.count--;
                                }
                            }
                            else if (dice == Defines.DiceSide.Hit)
                            {
                                // A hit goes to the first type in the target side's kill order
                                // that still has units left. If none is left, the hit is lost.
                                for (int j2 = 0; j2 < unitKillOrderBySide[hitSide].Count; j2++)
                                {
                                    Defines.UnitType type = unitKillOrderBySide[hitSide][j2];
                                    MapUnit removeUnit = iterationUnitList.Find(x => x.type == type && x.side == hitSide);
                                    if (removeUnit != null && removeUnit.count > 0)
                                    {
                                        removeUnit.count--;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                // Swap
                hitSide = side;
                side = side == Defines.Side.American ? Defines.Side.British : Defines.Side.American;
            }

            // A draw cannot count as a win, because the loop only ends once one side is empty.
            if (GetSideUnitCount(attackingSide, iterationUnitList) > 0)
            {
                successCount++;
            }
        }

        // The result is the fraction of iterations that attackingSide survived. For example, 9
        // wins out of 15 gives 0.6. With zero wins, or zero iterations, it returns 0 without
        // dividing.
        if (successCount > 0)
        {
            successCount = successCount / iterations;
        }
        return successCount;
    }

    /*
	 * Helper func to get the unit count of a given Side within a given unitList
	 */
    public int GetSideUnitCount(Defines.Side s, List<MapUnit> unitList)
    {
        int count = 0;
        for (int i = 0; i < unitList.Count; i++)
        {
            if (unitList[i].side == s)
            {
                count += unitList[i].count;
            }
        }

        return count;
    }

    /*
	 * Gets the weakest Colony in a group of coloniesToCheck by checking the Colony's
	 * neighbour's weight and selecting the weakest based on the result.
	 */
    public Defines.Colony GetWeakestColonyVsNeighbours(Defines.Side side, List<Defines.Colony> coloniesToCheck)
    {
        ColonyData choosenColonyData = null;
        double maxWeight = 0;

        for (int i = 0; i < coloniesToCheck.Count; i++)
        {
            Defines.Colony colony = coloniesToCheck[i];
            ColonyData colonyData = gc.colonyData[colony];
            double colonyWeight = colonyData.GetWeight(player.side);
            double neighbourWeight = 0;

            for (int j = 0; j < colonyData.landNeighbours.Count; j++)
            {
                ColonyData tempColonyData = gc.colonyData[colonyData.landNeighbours[j]];
                neighbourWeight += tempColonyData.GetWeight(side == Defines.Side.American ? Defines.Side.British : Defines.Side.American);
            }

            double weight = neighbourWeight - colonyWeight;
            // The first colony is always chosen, even when its weight is negative. After that, a
            // colony only replaces it with a strictly higher weight. For example, neighbours of 5
            // + 3 against an own weight of 2 gives 6.
            if (choosenColonyData == null || weight > maxWeight)
            {
                choosenColonyData = colonyData;
                maxWeight = weight;
            }
        }

        // An empty coloniesToCheck leaves choosenColonyData null, so this line throws.
        return choosenColonyData.colony;
    }

    public MapArea GetWeakestVictoryPoint(Defines.Side side, List<MapArea> mapAreas)
    {
        MapArea choosenMapArea = null;

        Defines.Side targetSide = side == Defines.Side.American ? Defines.Side.British : Defines.Side.American;
        double maxWeight = 0.0f;

        for (int i = 0; i < mapAreas.Count; i++)
        {
            MapArea mapArea = mapAreas[i];
            // Areas without victory points are never chosen. If none has any, or the list is
            // empty, the method returns null.
            if (mapArea.victoryPoints <= 0)
            {
                continue;
            }

            double neighborWeight = 0.0f;

            for (int j = 0; j < mapArea.landNeighbours.Count; j++)
            {
                MapArea tempMapArea = mapArea.landNeighbours[j].GetComponent<MapArea>();
                double tempWeight = tempMapArea.GetWeight(targetSide);
                neighborWeight += tempWeight;
            }

            double weight = neighborWeight - mapArea.GetWeight(side);
            if (choosenMapArea == null || weight > maxWeight)
            {
                choosenMapArea = mapArea;
                maxWeight = weight;
            }
        }

        return choosenMapArea;
    }

    /*
	 * Creates and returns a "weighted army" (essentially an army w/ valid units to move 
	 * and with a percentage chance to hopefully win the battle if the army is moved.
	 */
    public Army GetWeightedArmy(Card card, MapArea sourceMapArea, MapArea targetMapArea)
    {
        Army tempArmy = null;

        ColonyData targetColonyData = gc.colonyData[targetMapArea.colony];

        // Always try to leave a single unit to defend a MapArea if possible.
        List<MapUnit> armyUnits = ObjectCopier.Clone<List<MapUnit>>(sourceMapArea.mapUnits);
        Defines.Side side = player.side == Defines.Side.American ? Defines.Side.British : Defines.Side.American;

        tempArmy = new Army();
        tempArmy.sourceMapArea = sourceMapArea;
        tempArmy.targetMapArea = targetMapArea;

        int targetUnitCount = targetMapArea.GetAdjustedUnitTypeCount(side);
        // If the target colony is not controlled by the player, add a lot of weight
        if (gs.scenario.victoryType == Defines.VictoryType.ColonyControl)
        {
            if (gs.colonyControl[targetMapArea.colony] != player.side)
            {
                tempArmy.weight += 10;

                int colonyMapAreaOccupiedCount = targetColonyData.GetOccupiedMapAreaCount(side);
                colonyMapAreaOccupiedCount = colonyMapAreaOccupiedCount + targetColonyData.GetOccupiedMapAreaCount(Defines.Side.Neutral);

                // An extra +10 is added when only one area in the colony is held by the enemy or
                // neutral side.
                if (colonyMapAreaOccupiedCount == 1)
                {
                    tempArmy.weight += 10;
                }
                tempArmy.weight += sourceMapArea.GetAdjustedUnitTypeCount(player.side);
            }
        }
        // If there are victory points, add some weight
        else if (gs.scenario.victoryType == Defines.VictoryType.VictoryPoints)
        {
            if (targetMapArea.victoryPoints > 0)
            {
                tempArmy.weight += targetMapArea.victoryPoints;
                if (targetMapArea.GetAdjustedUnitTypeCount(player.side) <= 0)
                {
                    // An area where the player has no units is worth six times its victory points
                    // in total.
                    tempArmy.weight += targetMapArea.victoryPoints * 5;
                }
            }
        }

        if (targetMapArea.GetAdjustedUnitTypeCount(player.side) > 0)
        {
            // Moving into an area the player already occupies is pushed down by 20, whatever the
            // victory type.
            tempArmy.weight = tempArmy.weight - 20;
        }

        if (targetUnitCount > 0)
        {
            // Always leave one unit behind when attacking if possible
            for (int i = 0; i < armyUnits.Count; i++)
            {
                // Only the first entry with more than one unit gives one up. If every entry holds
                // a single unit, the whole stack goes.
                if (armyUnits[i].count > 1)
                {
                    armyUnits[i].count--;
                    break;
                }
            }

            // AP units are restricted to only 3 units per movement
            if (card != null && card.subType == Defines.CardSubType.BoatMovement)
            {
                int armyUnitCount = 0;
                for (int i = 0; i < armyUnits.Count; i++)
                {
                    armyUnitCount += armyUnits[i].count;
                }

                if (armyUnitCount > 3)
                {
                    int armyUnitsIndex = 0;
                    // The army is trimmed one unit at a time, going round the entries, until at
                    // most 3 units remain. An entry is dropped from the list when its count
                    // reaches 0.
                    while (armyUnitCount > 3)
                    {
                        // UnitType and player.faction are compared by their int values, so the two
                        // enums must keep matching numbers.
                        if ((int)armyUnits[armyUnitsIndex].type == (int)player.faction)
                        {
                            // Don't remove this faction when we are only limited by significant number
                            if (armyUnits[armyUnitsIndex].count <= 1)
                            {
                                armyUnitsIndex++;
                                if (armyUnitsIndex >= armyUnits.Count)
                                {
                                    armyUnitsIndex = 0;
                                }
                            }
                        }

                        armyUnits[armyUnitsIndex].count -= 1;
                        armyUnitCount -= 1;
                        if (armyUnits[armyUnitsIndex].count <= 0)
                        {
                            armyUnits.RemoveAt(armyUnitsIndex);
                        }
                        else
                        {
                            armyUnitsIndex++;
                        }
                        if (armyUnitsIndex >= armyUnits.Count)
                        {
                            armyUnitsIndex = 0;
                        }
                    }
                }
            }

            tempArmy.units.AddRange(armyUnits);
            List<MapUnit> combatUnitList = ObjectCopier.Clone<List<MapUnit>>(armyUnits);
            combatUnitList.AddRange(ObjectCopier.Clone<List<MapUnit>>(targetMapArea.mapUnits));

            tempArmy.successChance = GetSimulatedCombatSuccessChance(player.side, combatUnitList, 15);

            // The success chance must be above 0.6, so 9 wins out of 15 simulated battles is not
            // enough. Example: 2 defenders in a colony of 3 map areas adds 4 + 2 + (10 - 3) = 13.
            if (tempArmy.successChance > 0.6)
            {
                tempArmy.weight += 4 + targetUnitCount;
                tempArmy.weight += (10 - targetColonyData.GetMapAreaCount());

                // De-weight MapAreas that have a lot of units already
                if (targetMapArea.movingUnits.Count > 0)
                {
                    tempArmy.weight -= targetMapArea.movingUnits.Count * 2;
                }
            }
        }
        else
        {
            tempArmy.weight += 1;

            if (targetMapArea.GetUnitTypeCount(Defines.Side.Neutral) > 0)
            {
                tempArmy.weight += 2;
            }

            // AP units are restricted to only 3 units per movement
            if (card != null && card.subType == Defines.CardSubType.BoatMovement)
            {
                AddUnitRange(tempArmy, 0.1f, 0.5f, 3);
            }
            else
            {
                AddUnitRange(tempArmy, 0.1f, 0.5f, null);
            }
        }

        // Null means no units could be picked, so callers must check for it.
        if (tempArmy.units.Count <= 0)
        {
            return null;
        }

        return tempArmy;
    }

    /*
	 * This function was determined to either be too inaccurate to rely upon every time (especially with more complicated
	 * battle situations with more units) and also was too slow to justify using it every time an army was moved.
	 * It is left here for historical purposes and might be used in the future for a more complicated AI difficulty setting
	 * 
	 * The goal of the func is to take an Army and retreat and redeploy units, finding the best possible combination of units
	 * to move within Army.units with the minimum forces it needs.
	 */
    public Army OptimizeArmy(Army army)
    {
        #region OptimizeArmy
        bool done = false;
        while (done == false)
        {
            // Units are only removed while the chance is above 0.8. Each removal is kept only if
            // the new chance stays above 0.75.
            if (army.successChance <= 0.8)
            {
                done = true;
            }
            else
            {
                Army tempArmy = new Army();
                tempArmy.sourceMapArea = army.sourceMapArea;
                tempArmy.targetMapArea = army.targetMapArea;
                tempArmy.units = ObjectCopier.Clone<List<MapUnit>>(army.units);
                int armyUnitsIndex = 0;
                for (int i = 0; i < tempArmy.units.Count; i++)
                {
                    // Skip a unit if it is the player side and we only have one of them
                    if ((int)tempArmy.units[armyUnitsIndex].type == (int)player.faction)
                    {
                        if (tempArmy.units[armyUnitsIndex].count <= 1)
                        {
                            armyUnitsIndex++;
                            if (armyUnitsIndex >= tempArmy.units.Count)
                            {
                                armyUnitsIndex = 0;
                            }

                            // If we only have a single MapUnit in the army and it is of player type we are done
                            if (tempArmy.units.Count <= 1)
                            {
                                done = true;
                                break;
                            }
                        }
                    }
                    tempArmy.units[armyUnitsIndex].count -= 1;
                    if (tempArmy.units[armyUnitsIndex].count <= 0)
                    {
                        tempArmy.units.RemoveAt(armyUnitsIndex);
                    }
                    else
                    {
                        armyUnitsIndex++;
                    }
                    if (armyUnitsIndex >= tempArmy.units.Count)
                    {
                        armyUnitsIndex = 0;
                    }

                    List<MapUnit> combatUnitList = ObjectCopier.Clone<List<MapUnit>>(tempArmy.units);
                    combatUnitList.AddRange(ObjectCopier.Clone<List<MapUnit>>(tempArmy.targetMapArea.mapUnits));
                    double tempChance = GetSimulatedCombatSuccessChance(player.side, combatUnitList, 15);
                    if (tempChance > 0.75)
                    {
                        army.units = ObjectCopier.Clone<List<MapUnit>>(tempArmy.units);
                        army.successChance = tempChance;
                    }
                    else
                    {
                        done = true;
                        break;
                    }
                }
            }
        }
        #endregion

        return army;
    }

    /*
	 * Adds the units within the Army.sourceMapArea into army.units if they exist. This is particularly helpful in the case
	 * where we are moving with AP in an Expedition. The hope is that fleeing or poor odds will still allow us to win where
	 * we would normally not have any units to rely on
	 */
    public void AddUnitRange(Army army, float minPercentage, float maxPercentage, int? maxUnits = null)
    {
        #region AddUnitRange
        int totalUnitCount = 0;
        for (int i = 0; i < army.sourceMapArea.mapUnits.Count; i++)
        {
            MapUnit mapUnit = army.sourceMapArea.mapUnits[i];
            if ((int)mapUnit.type == (int)player.faction)
            {
                // Random.Range with ints excludes its maximum, so the +1 makes floor(count *
                // maxPercentage) reachable, and Math.Min(4, ...) caps the draw at 3. For example,
                // a count of 10 with 0.1 and 0.5 gives Range(1, 4), which is 1 to 3 units. At
                // least 1 of the faction unit is always taken.
                int count = UnityEngine.Random.Range(Math.Max(1, (int)Math.Floor(mapUnit.count * minPercentage)), Math.Min(4, (int)Math.Floor(mapUnit.count * maxPercentage) + 1));
                if (maxUnits != null)
                {
                    if (count >= maxUnits)
                    {
                        count = (int)maxUnits;
                    }
                }
                army.units.Add(new MapUnit(mapUnit.side, mapUnit.type, count));
                totalUnitCount += count;
                // Only the first unit entry matching the player's faction is taken.
                break;
            }

        }

        for (int i = 0; i < army.sourceMapArea.mapUnits.Count; i++)
        {
            MapUnit mapUnit = army.sourceMapArea.mapUnits[i];
            if ((int)mapUnit.type != (int)player.faction)
            {
                int count = 0;
                if (maxUnits != null)
                {
                    int maximum = (int)maxUnits - totalUnitCount;
                    // The draw is bounded by the units left under maxUnits. For example, maxUnits
                    // 3 with 2 already taken leaves at most 1 more.
                    count = UnityEngine.Random.Range(Math.Min(maximum, (int)Math.Floor(mapUnit.count * minPercentage)), (int)Math.Min(maximum + 1, Math.Floor(mapUnit.count * maxPercentage) + 1));
                }
                else
                {
                    // Without maxUnits, other unit types may draw 0, and are then left out of the
                    // army.
                    count = UnityEngine.Random.Range(Math.Max(0, (int)Math.Floor(mapUnit.count * minPercentage)), (int)Math.Floor(mapUnit.count * maxPercentage) + 1);
                }

                if (count > 0)
                {
                    army.units.Add(new MapUnit(mapUnit.side, mapUnit.type, count));
                    totalUnitCount += count;
                }

                if (maxUnits != null)
                {
                    if (totalUnitCount >= maxUnits)
                    {
                        return;
                    }
                }
            }
        }
        #endregion
    }

    /*
	 * Weights a movement card from a player's hand. This helps the AI decide whether it should save a card for an
	 * eventCard or hold it and play it later.
	 */
    public int GetMovementCardWeight(MovementPhase phase, Card card, Card eventCard)
    {
        int weight = 0;
        // This sets selectedCard, currentArmy and the highlighted area lists on the given phase,
        // and leaves them set to the last area checked.
        phase.HighlightCreateArmyMapAreas(card, gc.mapColorClear);
        phase.selectedCard = card;

        for (int i = 0; i < phase.validArmyCreateMapAreaList.Count; i++)
        {
            MapArea createMapArea = phase.validArmyCreateMapAreaList[i];

            Army army = new Army();
            army.sourceMapArea = createMapArea;
            phase.currentArmy = army;
            if (eventCard != null)
            {
                phase.HighlightMoveArmyMapAreas(card.movementCount + eventCard.movementBonus);
            }
            else
            {
                phase.HighlightMoveArmyMapAreas(card.movementCount);
            }

            for (int j = 0; j < phase.validArmyMoveMapAreaList.Count; j++)
            {
                MapArea moveMapArea = phase.validArmyMoveMapAreaList[j];

                if (moveMapArea.GetUnitTypeCount(player.side == Defines.Side.American ? Defines.Side.British : Defines.Side.American) > 0)
                {
                    List<MapUnit> combatUnitList = ObjectCopier.Clone<List<MapUnit>>(createMapArea.mapUnits);
                    combatUnitList.AddRange(ObjectCopier.Clone<List<MapUnit>>(moveMapArea.mapUnits));

                    double tempChance = GetSimulatedCombatSuccessChance(player.side, combatUnitList, 10);


                    if (tempChance > 0.8)
                    {
                        weight += 2;
                    }
                }

                if (gs.scenario.victoryType == Defines.VictoryType.VictoryPoints)
                {
                    if (moveMapArea.victoryPoints > 0)
                    {
                        weight += moveMapArea.victoryPoints;
                        if (moveMapArea.GetAdjustedUnitTypeCount(player.side) <= 0)
                        {
                            weight += moveMapArea.victoryPoints * 5;
                        }
                    }
                }
            }
        }

        // Bonuses compound and are truncated to int. Example: weight 8 with movementArmies 2 gives
        // 8 + 4 = 12. Then armyBonus 1 gives 12 + 3 = 15, and armyMultiplier 2 gives 15 + 3 = 18.
        weight += (int)(weight * ((float)card.movementArmies * .25f));
        if (eventCard != null)
        {
            weight += (int)((float)weight * ((float)eventCard.armyBonus * .25f));
            if (eventCard.armyMultiplier > 1)
            {
                weight += (int)(weight * (((float)eventCard.armyMultiplier - 1) * .25f));
            }
        }


        return weight;
    }

    /*
	 * Lets the AI find which unit type to assign a hit to within battle.
	 */
    public IEnumerator AssignHitToUnit(Defines.Side targetSide)
    {
        BattlePhase phase = (BattlePhase)gs.phaseLookup[gs.currentPhase];

        for (int i = 0; i < unitKillOrderBySide[targetSide].Count; i++)
        {
            Defines.UnitType thisUnitType = unitKillOrderBySide[targetSide][i];
            // A type holding more units than its dice cap is hit first, because losing one of them
            // does not cost a die.
            if (phase.selectedMapArea.GetUnitTypeCount(thisUnitType, targetSide) > Dice.maxDiceByUnitType[thisUnitType])
            {
                yield return phase.StartCoroutine(phase.AssignHitToUnit(targetSide, thisUnitType, false));
                yield break;
            }
        }

        // Assign to lowest unit
        for (int i = 0; i < unitKillOrderBySide[targetSide].Count; i++)
        {
            // If no unit on targetSide is left, no hit is assigned.
            Defines.UnitType thisUnitType = unitKillOrderBySide[targetSide][i];
            if (phase.selectedMapArea.GetUnitTypeCount(thisUnitType, targetSide) > 0)
            {
                yield return phase.StartCoroutine(phase.AssignHitToUnit(targetSide, thisUnitType, false));
                yield break;
            }
        }
    }

    /*
	 * Enlarges the passed Card menu in the middle of the screen, uses it and then destroys the menu.
	 */
    public IEnumerator ShowAndUseCard(BasePhase phase, Card card, bool updatePhase)
    {
        yield return new WaitForSeconds(aiDelay);
        GameObject eventCardObj = ShowCard(card);
        CardController cardController = eventCardObj.GetComponent<CardController>();
        cardController.card = card;
        cardController.disableClick = true;

        float timeElapsed = 0;
        // The card stays up for cardShowTime seconds, or until the player skips the wait. yield
        // return 0 waits one frame.
        while (timeElapsed <= cardShowTime && !cardController.IsWaitSkipped())
        {
            timeElapsed += UnityEngine.Time.deltaTime;
            yield return 0;
        }

        // The card leaves the hand before UseCard runs. The shown copy is destroyed only after
        // UseCard finishes.
        player.cardsInHand.Remove(card);
        yield return phase.StartCoroutine(phase.UseCard(cardController, updatePhase));
        UnityEngine.GameObject.Destroy(eventCardObj);
    }
}

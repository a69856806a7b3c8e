/*
 * Runs a computer-controlled player through the additional units, reinforcements, movement and
 * battle phases. Each Init method saves the camera position and resets the plan state for its
 * phase. The matching Process coroutine is then run once per step: one placement, one spawn, one
 * army or one battle choice. Each step moves the camera, highlights the area, pauses by aiDelay
 * and hands control back through UpdatePhase, EndPhase or a stage change. Where a choice is made,
 * a roll of 0–99 takes the weighted choice on Hard below 95 and on Normal below 60; any other case
 * picks at random.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
public class FullAI : BaseAI
{
    protected Defines.Colony targetColony;
    protected double targetColonyWeight;
    /// <summary>
    /// Camera position saved by each Init method and lerped back to when the phase runs out of
    /// work, unless the AI camera style is Static.
    /// </summary>
    protected Vector3 lastCameraPosition;
    /// <summary>
    /// Cursor into placementMapAreaList, advanced once per ProcessAdditionalUnitsPhase call.
    /// </summary>
    protected int placementIndex;
    /// <summary>
    /// Set once the reinforcement plan has been built, because
    /// ProcessReinforcementsPhasePlaceReinforcements is entered again for every single unit and
    /// must not rebuild the plan each time.
    /// </summary>
    protected bool reinforcementsCalculated;
    /// <summary>
    /// Cursor into reinforcementMapAreaList, advanced once per placed reinforcement.
    /// </summary>
    protected int reinforcementIndex;
    /// <summary>
    /// True after the first lerp to the camera's default position in a phase, so that lerp happens
    /// only on the first step.
    /// </summary>
    public bool cameraReset;
    /// <summary>
    /// Planned target of each additional unit, built in full by InitAdditionalUnitsPhase and then
    /// consumed one entry per Process call.
    /// </summary>
    protected List<MapArea> placementMapAreaList = new List<MapArea>();
    protected List<Defines.Colony> controlledColonyList = new List<Defines.Colony>();
    /// <summary>
    /// Planned target of each reinforcement or fled unit, built on the first placement call of the
    /// phase.
    /// </summary>
    protected List<MapArea> reinforcementMapAreaList = new List<MapArea>();


    public FullAI(GameState gameState, Defines.AIDifficulty difficulty) : base(gameState, difficulty)
    {
    }

    /// <summary>
    /// Plans every additional unit before any is shown, so the Process coroutine only replays the
    /// plan. Each planned unit is also added to its area as an adjusted unit, recording the plan on
    /// the map before the real placement.
    /// </summary>
    public override void InitAdditionalUnitsPhase()
    {
        AdditionalUnitsPhase p = (AdditionalUnitsPhase) gs.phaseLookup[gs.currentPhase];
        controlledColonyList.Clear();
        // The controlled colonies are looked up by faction here, while the reinforcements phase
        // looks them up by side.
        controlledColonyList = gc.GetControlledColoniesByFaction(gs, player.faction);

        lastCameraPosition = cameraController.transform.position;

        placementMapAreaList.Clear();
        MapArea placementMapArea = null;

        for (int i = 0; i < p.unitsToPlace; i++)
        {
            // The weakest colony is looked up again for every unit, after the adjusted unit from
            // the previous pass has been added.
            Defines.Colony bestColony = GetWeakestColonyVsNeighbours(player.side, controlledColonyList);
            ColonyData colonyData = gc.colonyData[bestColony];

            // Random.Range with int bounds returns 0 to 99. With 100 possible values, Hard takes
            // the weighted branch 95 times in 100 and Normal 60 times in 100.
            int difficultyRoll = UnityEngine.Random.Range(0, 100);
            if ((difficultyRoll < 95 && difficulty == Defines.AIDifficulty.Hard) ||
                (difficultyRoll < 60 && difficulty == Defines.AIDifficulty.Normal))
            {
                // Candidates are the areas of the chosen colony that already hold a unit of this
                // side, counting adjusted units. One of them is taken at random.
                List<MapArea> possibleMapAreaList = new List<MapArea>();
                for (int j = 0; j < colonyData.mapAreas.Count; j++)
                {
                    MapArea mapArea = colonyData.mapAreas[j];
                    if (mapArea.GetAdjustedUnitTypeCount(player.side) > 0)
                    {
                        possibleMapAreaList.Add(mapArea);
                    }
                }

                placementMapArea = possibleMapAreaList[UnityEngine.Random.Range(0, possibleMapAreaList.Count)];
            }
            else
            {
                // Make a completely random decision by picking a random valid area out of the entire map
                placementMapArea = p.validPlacementList[UnityEngine.Random.Range(0, p.validPlacementList.Count)];
            }

            placementMapAreaList.Add(placementMapArea);
            // The adjusted unit belongs to the player whose turn it is, with a count of 1.
            placementMapArea.AddAdjustedUnit(new MapUnit(gs.playerOrder[gs.playerOrderIndex], 1));
        }

        // Sorting by MapArea's own comparison places repeated picks of one area next to each
        // other. The camera then stays put between them, because ProcessAdditionalUnitsPhase skips
        // the lerp when lastMapAreaMovedTo is already that area.
        placementMapAreaList.Sort();
        placementIndex = 0;
        cameraReset = false;
    }

    /// <summary>
    /// Shows and places one planned unit per call, or ends the phase once unitsToPlace reaches
    /// zero. It relies on the plan having one entry per unit to place, so placementIndex keeps pace
    /// with unitsToPlace.
    /// </summary>
    public override IEnumerator ProcessAdditionalUnitsPhase()
    {
        AdditionalUnitsPhase p = (AdditionalUnitsPhase) gs.phaseLookup[gs.currentPhase];

        if (!cameraReset && aiCameraStyle != Defines.AICamera.Static)
        {
            gc.cameraController.LerpToPosition(cameraController.defaultPosition);
            yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
            cameraReset = true;
        }

        // The shown number counts up as unitsToPlace falls. With totalUnits 3 and unitsToPlace 3
        // the text reads "Placing unit 1 of 3". At unitsToPlace 0 the number would be 4, so the
        // text is cleared instead.
        if ((p.totalUnits - p.unitsToPlace + 1) <= p.totalUnits) {
            gc.SetHelpSubText("Placing unit " + (p.totalUnits - p.unitsToPlace + 1) + " of " + p.totalUnits);
        } else {
            gc.SetHelpSubText(string.Empty);
        }

        if (p.unitsToPlace == 0)
        {
            // The camera goes back to where it was when the phase began, before the phase is
            // ended.
            if (aiCameraStyle != Defines.AICamera.Static) {
                cameraController.LerpToPosition(lastCameraPosition);
                yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
            }
            
            p.EndPhase();
        }
        else
        {
            MapArea placementMapArea = placementMapAreaList[placementIndex++];

            if (cameraController.lastMapAreaMovedTo != placementMapArea && aiCameraStyle != Defines.AICamera.Static) {
                cameraController.LerpToMapArea(placementMapArea, aiCameraStyle);
                yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
            }
            
            // The area is highlighted, the unit placed and the highlight removed, with an aiDelay
            // pause on each side of the placement so the move can be followed.
            placementMapArea.SetHighlighted(true, gc.mapColorAIHighlight);
            yield return new WaitForSeconds(aiDelay);
            p.PlaceUnit(placementMapArea);
            yield return new WaitForSeconds(aiDelay);
            placementMapArea.SetHighlighted(false, gc.mapColorClear);

            // UpdatePhase is called after each single placement, so the phase calls this coroutine
            // again for the next unit.
            p.UpdatePhase();
        }
    }

    /// <summary>
    /// Prepares a reinforcements phase. The plan itself is built later, on the first placement
    /// call.
    /// </summary>
    public override void InitReinforcementsPhase()
    {
        // The controlled colonies are looked up by side here.
        controlledColonyList = gc.GetControlledColonies(gs, player.side);
        lastCameraPosition = cameraController.transform.position;
        reinforcementsCalculated = false;

        // Every area's adjusted units are cleared so that plans from an earlier phase do not weigh
        // on the new one.
        List<MapArea> mapAreaList = gc.GetMapAreas();
        for (int i = 0; i < mapAreaList.Count; i++)
        {
            mapAreaList[i].ClearAdjustedUnits();
        }

        cameraReset = false;
    }

    /// <summary>
    /// Places one reinforcement or fled unit per call. On the first call of the phase it plans
    /// every unit at once, the same way InitAdditionalUnitsPhase does.
    /// </summary>
    public virtual IEnumerator ProcessReinforcementsPhasePlaceReinforcements()
    {
        ReinforcementsPhase p = (ReinforcementsPhase) gs.phaseLookup[gs.currentPhase];

        if (!cameraReset && aiCameraStyle != Defines.AICamera.Static)
        {
            cameraController.LerpToPosition(cameraController.defaultPosition);
            yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
            cameraReset = true;
        }

        MapArea reinforcementMapArea = null;

        if (!reinforcementsCalculated) {
            reinforcementMapAreaList.Clear();

            // Reinforcements and fled units are planned together as one batch. For example, 2
            // reinforcements and 1 fled unit give 3 planned areas.
            int totalUnitsToReinforce = p.reinforcementsToPlace + p.fledUnitsToPlace;

            int difficultyRoll = UnityEngine.Random.Range(0, 100);
            if ((difficultyRoll < 95 && difficulty == Defines.AIDifficulty.Hard) ||
                (difficultyRoll < 60 && difficulty == Defines.AIDifficulty.Normal))
            {
                for (int i = 0; i < totalUnitsToReinforce; i++)
                {
                    // With a weighted roll, each unit goes to the currently weakest controlled
                    // colony. The target is a random area of that colony that has a city.
                    Defines.Colony bestColony = GetWeakestColonyVsNeighbours(player.side, controlledColonyList);
                    ColonyData bestColonyData = gc.colonyData[bestColony];

                    if (bestColonyData == null) {
                        continue;
                    }

                    reinforcementMapArea = bestColonyData.mapAreasWithCities[UnityEngine.Random.Range(0, bestColonyData.mapAreasWithCities.Count)];
                    reinforcementMapAreaList.Add(reinforcementMapArea);
                    reinforcementMapArea.AddAdjustedUnit(new MapUnit(gs.playerOrder[gs.playerOrderIndex], 1));
                }
            }
            else
            {
                // Make a completely random decision by picking a random valid area out of the entire map
                if (p.validPlacementList.Count > 0)
                {
                    // With a random roll, each unit goes to any valid placement area on the map.
                    // If there are none, the plan stays empty.
                    for (int i = 0; i < totalUnitsToReinforce; i++)
                    {
                        reinforcementMapArea = p.validPlacementList[UnityEngine.Random.Range(0, p.validPlacementList.Count)];
                        reinforcementMapAreaList.Add(reinforcementMapArea);
                        reinforcementMapArea.AddAdjustedUnit(new MapUnit(gs.playerOrder[gs.playerOrderIndex], 1));
                    }
                }
            }

            // Sorted so that repeated target areas sit next to each other, which lets the camera
            // skip lerps between them.
            reinforcementMapAreaList.Sort();
            reinforcementIndex = 0;
            reinforcementsCalculated = true;
        }

        // When the plan is empty nothing is placed, and the call goes straight to UpdatePhase.
        if (reinforcementMapAreaList.Count > 0)
        {
            // Reinforcements are counted out before fled units. With totalReinforcements 4 and
            // reinforcementsToPlace 1 the text reads "Placing reinforcement 4 of 4".
            if (p.reinforcementsToPlace > 0)
            {
                gc.SetHelpSubText("Placing reinforcement " + (p.totalReinforcements - p.reinforcementsToPlace + 1) + " of " + p.totalReinforcements);
            }
            else if (p.fledUnitsToPlace > 0)
            {
                gc.SetHelpSubText("Placing fled unit " + (p.totalFledUnits - p.fledUnitsToPlace + 1) + " of " + p.totalFledUnits);
            }

            reinforcementMapArea = reinforcementMapAreaList[reinforcementIndex++];

            if (cameraController.lastMapAreaMovedTo != reinforcementMapArea && aiCameraStyle != Defines.AICamera.Static) {
                cameraController.LerpToMapArea(reinforcementMapArea, aiCameraStyle);
                yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
            }
            
            // The phase's record of the previous placement is cleared before this placement is
            // made.
            p.lastMapUnitPlaced.Clear();
            p.lastUnitPlacedEvent.Clear();
            reinforcementMapArea.SetHighlighted(true, gc.mapColorAIHighlight);
            yield return new WaitForSeconds(aiDelay);
            p.PlaceUnit(reinforcementMapArea);
            yield return new WaitForSeconds(aiDelay);
            reinforcementMapArea.SetHighlighted(false, gc.mapColorClear);
        }

        p.UpdatePhase();
    }

    /// <summary>
    /// Runs one step of the reinforcements phase according to p.stage. PlaceReinforcements may
    /// first play a Spawn or Redistribute event card, which moves the phase to the Spawn or
    /// RedistributeCreateArmy stage. Both of those stages return to PlaceReinforcements when they
    /// finish.
    /// </summary>
    public override IEnumerator ProcessReinforcementsPhase()
    {
        ReinforcementsPhase p = (ReinforcementsPhase) gs.phaseLookup[gs.currentPhase];

        if (p.stage == Defines.ReinforcementsPhaseStage.PlaceReinforcements)
        {
            List<Card> reinforcementEventCards = GetEventCardList(Defines.Phase.Reinforcements);
            // A copy of the normal placement list is kept here because the spawn pre-check below
            // rewrites p.validPlacementList.
            List<MapArea> reinforcementPlacementList = new List<MapArea>(p.validPlacementList);

            for (int i = 0; i < reinforcementEventCards.Count; i++)
            {
                Card eventCard = reinforcementEventCards[i];

                // A Spawn card is played only if the pre-check finds somewhere to spawn. The call
                // then stops, and the card's units are placed by later calls in the Spawn stage.
                if (eventCard.subType == Defines.CardSubType.Spawn)
                {
                    // pre-check to see available MapAreas
                    p.UpdateValidEventCardPlacements(eventCard);
                    if (p.validPlacementList.Count > 0) {
                        yield return p.StartCoroutine(ShowAndUseCard(p, eventCard, true));
                        yield break;
                    }
                    // Reaching this line means the pre-check left the list empty, so adding the
                    // copy brings back the normal placement areas.
                    p.validPlacementList.AddRange(reinforcementPlacementList);
                }
                else if (eventCard.subType == Defines.CardSubType.Redistribute)
                {
                    // Highlighting fills p.validRedistributeMapAreaList. The card is played only
                    // when that list has entries.
                    p.HighlightRedistributeCreateMapAreas(Color.white);
                    if (p.validRedistributeMapAreaList.Count > 0) {
                       yield return p.StartCoroutine(ShowAndUseCard(p, eventCard, true));
                       yield break;
                    }
                }
            }

            // The phase ends when there is nowhere to place or nothing left to place. Otherwise
            // one unit is placed through the plan.
            if (p.validPlacementList.Count == 0 ||
                (p.reinforcementsToPlace == 0 && p.fledUnitsToPlace == 0)) {
                p.EndPhase();
            } else {
                yield return p.StartCoroutine(ProcessReinforcementsPhasePlaceReinforcements());
            }
        }
        else if (p.stage == Defines.ReinforcementsPhaseStage.Spawn)
        {
            // The spawn area is picked at random from the placements that the event card allowed.
            MapArea mapArea = p.validPlacementList[UnityEngine.Random.Range(0, p.validPlacementList.Count)];

            // With allowAnyOccupiedCity, every remaining spawn entry goes into this one area with
            // its full count in a single call. After that the stage returns to
            // PlaceReinforcements.
            if (p.eventCard.allowAnyOccupiedCity)
            {
                UnitSpawn unitSpawn;

                while (p.spawnUnitListIndex < p.spawnUnitList.Count)
                {
                    unitSpawn = p.spawnUnitList[p.spawnUnitListIndex];

                    if (cameraController.lastMapAreaMovedTo != mapArea && aiCameraStyle != Defines.AICamera.Static) {
                        cameraController.LerpToMapArea(mapArea, aiCameraStyle);
                        yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
                    }
                    
                    mapArea.SetHighlighted(true, gc.mapColorAIHighlight);
                    yield return new WaitForSeconds(aiDelay);
                    mapArea.AddMapUnit(new MapUnit(unitSpawn.mapUnit.side, unitSpawn.mapUnit.type, unitSpawn.mapUnit.count));
                    yield return new WaitForSeconds(aiDelay);
                    mapArea.SetHighlighted(false, gc.mapColorClear);

                    p.spawnUnitListIndex++;
                }
                p.stage = Defines.ReinforcementsPhaseStage.PlaceReinforcements;
            }
            else
            {
                // Otherwise a single unit of the current spawn entry is placed per call. Each call
                // draws a new random area, so an entry with count 2 may land in two different
                // areas over two calls.
                UnitSpawn unitSpawn = p.spawnUnitList[p.spawnUnitListIndex];

                if (cameraController.lastMapAreaMovedTo != mapArea && aiCameraStyle != Defines.AICamera.Static) {
                    cameraController.LerpToMapArea(mapArea, aiCameraStyle);
                    yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
                }

                mapArea.SetHighlighted(true, gc.mapColorAIHighlight);
                yield return new WaitForSeconds(aiDelay);
                mapArea.AddMapUnit(new MapUnit(unitSpawn.mapUnit.side, unitSpawn.mapUnit.type, 1));
                yield return new WaitForSeconds(aiDelay);
                mapArea.SetHighlighted(false, gc.mapColorClear);
                // The entry's count tracks how many units are left. At zero the index moves to the
                // next entry, and after the last entry the stage returns to PlaceReinforcements.
                unitSpawn.mapUnit.count--;

                if (unitSpawn.mapUnit.count <= 0)
                {
                    p.spawnUnitListIndex++;

                    if (p.spawnUnitListIndex >= p.spawnUnitList.Count)
                    {
                        p.stage = Defines.ReinforcementsPhaseStage.PlaceReinforcements;
                    }
                }
            }

            p.UpdatePhase();
        }
        else if (p.stage == Defines.ReinforcementsPhaseStage.RedistributeCreateArmy)
        {
            // For each colony of this faction, the player's own units there are dealt out again at
            // random across the colony's areas. The excess in each area is then marched to the
            // areas whose new share is not yet met.
            List<Defines.Colony> redistributeColonyList = gc.GetControlledColoniesByFaction(gs, player.faction);

            for (int i = 0; i < redistributeColonyList.Count; i++)
            {
                Defines.Colony colony = redistributeColonyList[i];
                ColonyData colonyData = gc.colonyData[colony];

                // Create a map of all units in all map areas
                Dictionary<Defines.UnitType, int> colonyUnits = new Dictionary<Defines.UnitType, int>();
                // Tallies this side's units in the colony by type. For example, stacks of 2 and 3
                // of one type in two areas total 5.
                for (int j = 0; j < colonyData.mapAreas.Count; j++)
                {
                    MapArea mapArea = colonyData.mapAreas[j];

                    for (int k = 0; k < mapArea.mapUnits.Count; k++)
                    {
                        MapUnit mapUnit = mapArea.mapUnits[k];

                        if (mapUnit.side != player.side) {
                            continue;
                        }

                        if (colonyUnits.ContainsKey(mapUnit.type)) {
                            colonyUnits[mapUnit.type] += mapUnit.count;
                        } else {
                            colonyUnits[mapUnit.type] = mapUnit.count;
                        }
                    }
                }

                // Try not to assign units which do not want to be in the area
                Dictionary<MapArea, Dictionary<Defines.UnitType, int>> newUnitsByMapArea = new Dictionary<MapArea, Dictionary<Defines.UnitType, int>>();
                // The random deal is repeated until it is accepted.
                bool placementsValid = false;

                while (!placementsValid)
                {
                    // The deal is cleared at the start of every try, so a rejected deal leaves
                    // nothing behind.
                    newUnitsByMapArea.Clear();

                    for (int j = 0; j < colonyData.mapAreas.Count; j++)
                    {
                        MapArea mapArea = colonyData.mapAreas[j];
                        newUnitsByMapArea[mapArea] = new Dictionary<Defines.UnitType, int>();
                    }

                    // go through each unit type and assign each unit to a random map area
                    foreach(KeyValuePair<Defines.UnitType,int> entry in colonyUnits) {
                        for (int k = 0; k < entry.Value; k++) {
                            // Each unit picks an area on its own, with equal odds for every area
                            // of the colony.
                            int mapAreaIndex = UnityEngine.Random.Range(0, colonyData.mapAreas.Count);
                            MapArea mapArea = colonyData.mapAreas[mapAreaIndex];

                            if (!newUnitsByMapArea[mapArea].ContainsKey(entry.Key)) {
                                newUnitsByMapArea[mapArea][entry.Key] = 1;
                            } else {
                                newUnitsByMapArea[mapArea][entry.Key] += 1;
                            }
                        }
                    }

                    placementsValid = true;

                    for (int j = 0; j < colonyData.mapAreas.Count; j++)
                    {
                        MapArea mapArea = colonyData.mapAreas[j];
                        Dictionary<Defines.UnitType, int> targetUnitMap = newUnitsByMapArea[mapArea];

                        // A deal is rejected when any area would receive NativeAmericans and no
                        // other unit type. The whole deal is then drawn again.
                        if (targetUnitMap.ContainsKey(Defines.UnitType.NativeAmericans) &&
                            targetUnitMap.Keys.Count == 1) {
                                placementsValid = false;
                                break;
                        }
                    }
                }
                // go through map areas where we don't want a unit of a certain type and reduce the excess
                // with excess backlog
                for (int j = 0; j < colonyData.mapAreas.Count; j++)
                {
                    MapArea mapArea = colonyData.mapAreas[j];
                    Dictionary<Defines.UnitType, int> targetUnitMap = newUnitsByMapArea[mapArea];
                    Dictionary<Defines.UnitType, int> excessUnits = new Dictionary<Defines.UnitType, int>();

                    int totalExcessUnits = 0;
                    // The excess in an area is whatever this side has there beyond the area's new
                    // share. A type the area receives none of counts in full. Having 3 of a type
                    // with a share of 1 gives an excess of 2.
                    for (int k = 0; k < mapArea.mapUnits.Count; k++)
                    {
                        MapUnit mapUnit = mapArea.mapUnits[k];
                        if (mapUnit.side != player.side) {
                            continue;
                        }
                        if (!targetUnitMap.ContainsKey(mapUnit.type)) {
                            // Unit does not want to be here, all of it is excess
                            if (!excessUnits.ContainsKey(mapUnit.type)) {
                                excessUnits[mapUnit.type] = mapUnit.count;
                            } else {
                                excessUnits[mapUnit.type] += mapUnit.count;
                            }
                            totalExcessUnits += mapUnit.count;
                        } else {
                            int diff = mapUnit.count - targetUnitMap[mapUnit.type];
                            if (diff > 0) {
                                // Unit does not want to be here in all it's quantity, some of it is excess
                                if (!excessUnits.ContainsKey(mapUnit.type)) {
                                    excessUnits[mapUnit.type] = diff;
                                } else {
                                    excessUnits[mapUnit.type] += diff;
                                }
                                totalExcessUnits += diff;
                            }
                        }
                    }

                    int remainingExcessUnits = totalExcessUnits;

                    // Try to fill up each new area with as many units it wants, taking
                    // from the active area, until we are out of excess units left.
                    for (int k = 0; k < colonyData.mapAreas.Count; k++)
                    {
                        if (k == j) {
                            continue;
                        }

                        MapArea targetMapArea = colonyData.mapAreas[k];
                        // A temporary army from the area being emptied (j) to another area (k)
                        // collects the units to move.
                        Army tempArmy = new Army();
                        tempArmy.sourceMapArea = mapArea;
                        tempArmy.targetMapArea = targetMapArea;

                        // Once every excess unit has been handed out, no further target areas are
                        // checked.
                        if (remainingExcessUnits <= 0) {
                            break;
                        }

                        targetUnitMap = newUnitsByMapArea[targetMapArea];
                        foreach(KeyValuePair<Defines.UnitType,int> targetUnitEntry in targetUnitMap) {
                            // How many excess units do we only have
                            if (!excessUnits.ContainsKey(targetUnitEntry.Key)) {
                                continue;
                            }

                            if (excessUnits[targetUnitEntry.Key] <= 0) {
                                continue;
                            }

                            // How many units do we actually have
                            int foundUnits = 0;
                            // The units already present are read from the first stack of that type
                            // in the target area.
                            for (int l = 0; l < targetMapArea.mapUnits.Count; l++) {
                                if (targetMapArea.mapUnits[l].type == targetUnitEntry.Key) {
                                    foundUnits = targetMapArea.mapUnits[l].count;
                                    break;
                                }
                            }

                            // How many units do we actually want
                            int diff = 0;
                            // The shortfall is the target's share minus what is already there. A
                            // share of 3 with 1 present gives 2, and with none present it is the
                            // whole share.
                            if (foundUnits > 0) {
                                diff = targetUnitEntry.Value - foundUnits;
                            } else {
                                diff = targetUnitEntry.Value;
                            }

                            if (diff > 0) {
                                // we have excess units, and we want more units
                                // use the lowest amount out of the two
                                int amountToTake = Math.Min(diff, excessUnits[targetUnitEntry.Key]);
                                excessUnits[targetUnitEntry.Key] -= amountToTake;
                                remainingExcessUnits -= amountToTake;
                                tempArmy.units.Add(new MapUnit(player.side, targetUnitEntry.Key, amountToTake));
                            }
                        }

                        if (tempArmy.units.Count > 0) {
                            // The move is animated through the game controller's movement routine
                            // with the phase's redistribute callback. The moved units are then
                            // added to the target area and removed from its moving units.
                            yield return p.StartCoroutine(gc.ProcessMovement(player.side, Defines.CardSubType.LandMovement, tempArmy, p.MoveRedistributedUnitsCallback));
                            for (int l = 0; l < tempArmy.units.Count; l++) {
                                MapUnit unit = tempArmy.units[l];
                                tempArmy.targetMapArea.AddMapUnit(unit);
                                tempArmy.targetMapArea.RemoveMovingUnit(unit);
                            }
                        }
                    }
                }
            }
            
            // All colonies are handled within one call, after which the stage goes back to placing
            // reinforcements.
            p.stage = Defines.ReinforcementsPhaseStage.PlaceReinforcements;
            p.UpdatePhase();
            yield break;
        }
    }
        
    /// <summary>
    /// Saves the camera position and clears every area's adjusted units before movement planning.
    /// </summary>
    public override void InitMovementPhase()
    {
        lastCameraPosition = cameraController.transform.position;

        List<MapArea> mapAreaList = gc.GetMapAreas();
        for (int i = 0; i < mapAreaList.Count; i++)
        {
            mapAreaList[i].ClearAdjustedUnits();
        }
    }

    /// <summary>
    /// Runs one step of the movement phase according to p.stage. The stages are picking and playing
    /// a movement card with an optional event card, choosing an army and its target, and moving
    /// that army.
    /// </summary>
    public override IEnumerator ProcessMovementPhase()
    {
        MovementPhase p = (MovementPhase) gs.phaseLookup[gs.currentPhase];

        if (p.stage == Defines.MovementPhaseStage.PickingMovementCard)
        {
            int difficultyRoll = UnityEngine.Random.Range(0, 100);
            List<Card> movementCardList = GetMovementCardList();

            gc.SetHelpSubText("Picking movement card");

            Card selectedCard = null;
            Card fixedMovementEvent = null;
			List<Card> movementEventCards = GetEventCardList(Defines.Phase.Movement);

            // When only one movement card is in hand it is taken without a roll.
            if (movementCardList.Count == 1) {
                selectedCard = movementCardList[0];
            }
            else if ((difficultyRoll < 95 && difficulty == Defines.AIDifficulty.Hard) ||
                     (difficultyRoll < 60 && difficulty == Defines.AIDifficulty.Normal))
            {
                // Starting at -1 makes the first card with weight 0 or more win. Because the
                // comparison is strict, a later card with an equal weight does not replace an
                // earlier one.
                int bestWeight = -1;
                for (int i = 0; i < movementCardList.Count; i++)
                {
                    Card card = movementCardList[i];
                    int weight = GetMovementCardWeight(p, card, null);
                    if (weight > bestWeight) {
						selectedCard = card;
						fixedMovementEvent = null;
                        bestWeight = weight;
					}

					for (int j = 0; j < movementEventCards.Count; j++) {
						Card eventCard = movementEventCards[j];
						// Only land movement cards are also weighed together with each
						// MovementBonus or ArmyBonus event card. A pairing wins only if it beats
						// every weight seen so far, and it then fixes that event card to be
						// played.
						if ((card.subType != Defines.CardSubType.BoatMovement && card.subType != Defines.CardSubType.WarshipMovement)) {
							if ((eventCard.subType == Defines.CardSubType.MovementBonus) || eventCard.subType == Defines.CardSubType.ArmyBonus) {
								weight = GetMovementCardWeight(p, card, eventCard);
								if (weight > bestWeight) {
									selectedCard = card;
									fixedMovementEvent = eventCard;
									bestWeight = weight;
								}
							}
						}
					}
                }
            }
            else
            {
                selectedCard = movementCardList[UnityEngine.Random.Range(0, movementCardList.Count)];
            }

            yield return new WaitForSeconds(aiDelay);

            // The chosen card is shown for 2.5 seconds and removed from the hand. It is then used
            // through a CardController with clicks disabled, and the display object is destroyed
            // afterwards.
            GameObject cardObj = ShowCard(selectedCard);
            yield return new WaitForSeconds(2.5f);
            player.cardsInHand.Remove(selectedCard);
            CardController controller = cardObj.GetComponent<CardController>();
            controller.card = selectedCard;
            controller.disableClick = true;
            yield return p.StartCoroutine(p.UseCard(controller, false));
            UnityEngine.Object.Destroy(cardObj);
            p.movementCardPicked = true;

			// An event card fixed by the weighting is played at once and ends this call.
			if (fixedMovementEvent != null) {
                yield return p.StartCoroutine(ShowAndUseCard(p, fixedMovementEvent, true));
                yield break;
			}

			// Without a fixed pairing, the first event card in hand that suits the chosen movement
			// card is played, and the call stops there. Cards ruled out by the checks below are
			// skipped.
			for (int i = 0; i < movementEventCards.Count; i++) {
				Card eventCard = movementEventCards[i];

				// MovementBonus can't be used for boat movement
				if (eventCard.subType == Defines.CardSubType.MovementBonus && selectedCard.subType == Defines.CardSubType.BoatMovement) {
					continue;
				}

                if (eventCard.subType == Defines.CardSubType.ArmyBonus) {
                    // Army adds can't be used on warship movement
                    if (eventCard.armyBonus > 0 && selectedCard.subType == Defines.CardSubType.WarshipMovement) {
                        continue;
                    }

                    // Multiply can't be used on boat movement
                    if (eventCard.armyMultiplier > 0 && (selectedCard.subType == Defines.CardSubType.BoatMovement)) {
                        continue;
                    }
                }

				if (eventCard.subType == Defines.CardSubType.StatusEffect) {
					// SkipBattle can't be used for Warship movement
					if (eventCard.statusEffect == Defines.StatusEffect.MovementIgnoreEnemies && selectedCard.subType == Defines.CardSubType.WarshipMovement) {
						continue;
					}
				}

                if (eventCard.subType == Defines.CardSubType.MovementBonus || eventCard.subType == Defines.CardSubType.ArmyBonus) {
                    yield return p.StartCoroutine(ShowAndUseCard(p, eventCard, true));
                    yield break;
				} else if (eventCard.subType == Defines.CardSubType.StatusEffect) {
					// Skipping battles is played only for non-warship cards that allow more than
					// one move.
					if (eventCard.statusEffect == Defines.StatusEffect.MovementIgnoreEnemies && selectedCard.subType != Defines.CardSubType.WarshipMovement && selectedCard.movementCount > 1) {
                        yield return p.StartCoroutine(ShowAndUseCard(p, eventCard, true));
	                    yield break;
					}
                } else if (eventCard.subType == Defines.CardSubType.Flee) {
                    // A Flee card is played only if some area of its colony holds more than one
                    // unit of the fleeing type.
                    ColonyData colonyData = gc.colonyData[eventCard.unitFlee.colony];
                    List<MapArea> mapAreas = colonyData.mapAreas;
                    int areasWithMoreThanOneUnit = 0;

                    for (int j = 0; j < mapAreas.Count; j++) {
                        MapArea mapArea = mapAreas[j];
                        int unitsInMapArea = mapArea.GetUnitTypeCount(eventCard.unitFlee.unitType);
                        if (unitsInMapArea > 1) {
                            areasWithMoreThanOneUnit++;
                        }
                    }

                    if (areasWithMoreThanOneUnit >= 1) {
                        yield return p.StartCoroutine(ShowAndUseCard(p, eventCard, true));
	                    yield break;
                    }
                }
			}

            // UpdatePhase is reached only when no event card was played in this call.
            p.UpdatePhase();
        }
        else if (p.stage == Defines.MovementPhaseStage.CreateArmy)
        {
            // Builds one army per call until no armies or source areas remain, then hands the army
            // to the phase through CreateArmyDone.
            Army currentArmy = new Army();
            int difficultyRoll = UnityEngine.Random.Range(0, 100);

            gc.SetHelpSubText("Moving armies (Armies remaining = " + p.movementArmies + ")");

            // The phase ends, with the camera restored, when no armies are left to move or no area
            // can supply one.
            if (p.movementArmies <= 0 || p.validArmyCreateMapAreaList.Count <= 0) {

                if (aiCameraStyle != Defines.AICamera.Static) {
                    cameraController.LerpToPosition(lastCameraPosition);
                    yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
                }
                
                p.EndPhase();
                yield break;
            }

            Debug.Log("AI Debug: MovementPhaseStage.CreateArmy [" + difficultyRoll + "]");

            if ((difficultyRoll < 95 && difficulty == Defines.AIDifficulty.Hard) ||
                (difficultyRoll < 60 && difficulty == Defines.AIDifficulty.Normal))
            {
                Army bestArmy = null;
                
                for (int i = 0; i < p.validArmyCreateMapAreaList.Count; i++)
                {
                    MapArea sourceMapArea = p.validArmyCreateMapAreaList[i];

                    // A boat card with a fixed target weighs each source only against that target.
                    if (p.selectedCard.subType == Defines.CardSubType.BoatMovement && p.fixedTargetMapArea) {
                        // Need to skip to fixed area - don't go through all paths
                        Army fixedArmy = GetWeightedArmy(p.selectedCard, sourceMapArea, p.fixedTargetMapArea);
                        if (fixedArmy != null && (bestArmy == null || fixedArmy.weight > bestArmy.weight)) {
                            bestArmy = fixedArmy;
                        }
                    } else {
                        // Calculate a good army for every direction it might be able to go
						Army tempArmy = new Army();
						tempArmy.sourceMapArea = sourceMapArea;
						p.currentArmy = tempArmy;
						p.HighlightMoveArmyMapAreas(p.movementCount);

						for (int j = 0; j < p.validArmyMoveMapAreaList.Count; j++)
						{
							tempArmy = GetWeightedArmy(p.selectedCard, sourceMapArea, p.validArmyMoveMapAreaList[j]);

							if (tempArmy != null) {
								// An equal weight replaces the current best on a 50 in 100 roll,
								// so ties are broken at random. After this check, the >= below
								// only matters for a strictly greater weight.
								if (bestArmy != null &&
									tempArmy.weight == bestArmy.weight) {
									if (UnityEngine.Random.Range(0, 100) < 50) {
										bestArmy = tempArmy;
									}
								} else if (bestArmy == null ||
									tempArmy.weight >= bestArmy.weight) {
									
									bestArmy = tempArmy;
								}
							}
						}
					}
                }

				currentArmy = bestArmy;
				// If no source produced an army, the phase ends here without moving anything.
				if (currentArmy == null) {
					p.EndPhase();
					yield break;
				}
				Debug.Log("currentArmy.successChance = " + currentArmy.successChance);
                // The army is passed through OptimizeArmy only when its success chance is above
                // zero.
                if (currentArmy.successChance > 0) {
                    // Optimize the odds some more
                    currentArmy = OptimizeArmy(currentArmy);
                }
            }
            else
            {
                Debug.Log("Randomly picking source location");

                // The random branch takes a random source and adds units between the 0.1 and 0.75
                // fractions. Boat movement passes an extra argument of 3.
                MapArea mapArea = p.validArmyCreateMapAreaList[UnityEngine.Random.Range(0, p.validArmyCreateMapAreaList.Count)];

                currentArmy.sourceMapArea = mapArea;

                if (p.selectedCard.subType == Defines.CardSubType.BoatMovement) {
                    AddUnitRange(currentArmy, 0.1f, 0.75f, 3);
                } else {
                    AddUnitRange(currentArmy, 0.1f, 0.75f);
                }

                p.currentArmy = currentArmy;
                // Highlighting from this army fills the list of reachable areas. The target is
                // drawn at random from that list, and the phase ends if the list is empty.
                p.HighlightMoveArmyMapAreas(p.selectedCard.movementCount);
                if (p.validArmyMoveMapAreaList.Count == 0) {
                    p.EndPhase();
                    yield break;
                }

                currentArmy.targetMapArea = p.validArmyMoveMapAreaList[UnityEngine.Random.Range(0, p.validArmyMoveMapAreaList.Count)];
            }

            p.currentArmy = currentArmy;

            // The camera moves to the source area and the source is highlighted before the army is
            // handed on.
            if (cameraController.lastMapAreaMovedTo != p.currentArmy.sourceMapArea && aiCameraStyle != Defines.AICamera.Static) {
                cameraController.LerpToMapArea(p.currentArmy.sourceMapArea, aiCameraStyle);
                yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
            }

            yield return new WaitForSeconds(aiDelay);
            p.currentArmy.sourceMapArea.SetHighlighted(true, gc.mapColorAIHighlight);
            yield return new WaitForSeconds(aiDelay);
            p.CreateArmyDone();
        }
        else if (p.stage == Defines.MovementPhaseStage.MoveArmy)
        {
            // Moves the chosen army into its target area, moving the camera there first if needed.
            if (cameraController.lastMapAreaMovedTo != p.currentArmy.targetMapArea && aiCameraStyle != Defines.AICamera.Static) {
                cameraController.LerpToMapArea(p.currentArmy.targetMapArea, aiCameraStyle);
                yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
            }

            // Add army to target map area so that the strength can be recalculated
            MapArea targetMapArea = p.currentArmy.targetMapArea;
            for (int i = 0; i < p.currentArmy.units.Count; i++)
            {
                targetMapArea.AddAdjustedUnit(p.currentArmy.units[i]);
            }

            yield return new WaitForSeconds(aiDelay);
            p.currentArmy.targetMapArea.SetHighlighted(true, gc.mapColorAIHighlight);
            yield return new WaitForSeconds(aiDelay);
            p.MoveCurrentArmyToMapArea(p.currentArmy.targetMapArea);
            yield return new WaitForSeconds(aiDelay);
        }
    }

    /// <summary>
    /// Saves the camera so it can be restored when the last battle is resolved.
    /// </summary>
    public override void InitBattlePhase()
    {
        lastCameraPosition = cameraController.transform.position;
    }

    /// <summary>
    /// Runs one step of the battle phase according to p.stage. The steps are picking a battle,
    /// assigning hits, deciding on a retreat, and an optional follow-up move after a battle.
    /// </summary>
    public override IEnumerator ProcessBattlePhase()
    {
        BattlePhase p = (BattlePhase) gs.phaseLookup[gs.currentPhase];

        if (p.stage == Defines.BattlePhaseStage.Pick)
        {
            if (p.battlesRemaining == 0)
            {
                if (aiCameraStyle != Defines.AICamera.Static) {
                    cameraController.LerpToPosition(lastCameraPosition);
                    yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
                }
                
                yield return new WaitForSeconds(aiDelay);
                p.EndPhase();
            }
            else
            {
                // Battle event cards are considered only before the first battle of the phase.
                if (p.battlesCompleted == 0)
                {
                    List<Card> battleEventCards = GetEventCardList(Defines.Phase.Battle);

                    for (int i = 0; i < battleEventCards.Count; i++)
                    {
                        Card eventCard = battleEventCards[i];

                        if (eventCard.subType == Defines.CardSubType.StatusEffect)
                        {
                            if (eventCard.statusEffect == Defines.StatusEffect.FleeingLoyalistsBecomePatriots) {
                                // This card is played when at least two battles are pending and
                                // any of them holds LoyalistMilitia. The scan of event cards stops
                                // once the card has left the hand.
                                if (p.battleMapAreaList.Count >= 2) {
                                    for (int j = 0; j < p.battleMapAreaList.Count; j++) {
                                        if (p.battleMapAreaList[j].GetUnitTypeCount(Defines.UnitType.LoyalistMilitia) > 0) {
                                            yield return p.StartCoroutine(ShowAndUseCard(p, eventCard, false));
                                            break;
                                        }
                                    }
                                    if (!player.cardsInHand.Contains(eventCard)) {
                                        break;
                                    }
                                }
                            } else if (eventCard.statusEffect == Defines.StatusEffect.FreeAttackRoll) {
                                // A free attack roll is played when at least three battles are
                                // pending, and the scan stops there.
                                if (p.battleMapAreaList.Count >= 3) {
                                    yield return p.StartCoroutine(ShowAndUseCard(p, eventCard, false));
                                    break;
                                }
                            } else if (eventCard.statusEffect == Defines.StatusEffect.PatriotsIgnoreFlee) {
                                // This card is played when at least two battles are pending and
                                // they hold 5 or more PatriotMilitia in total. For example, 3 and
                                // 2 across two battles qualify.
                                if (p.battleMapAreaList.Count >= 2) {
                                    int totalPatriots = 0;
                                    for (int j = 0; j < p.battleMapAreaList.Count; j++) {
                                        totalPatriots += p.battleMapAreaList[j].GetUnitTypeCount(Defines.UnitType.PatriotMilitia);
                                    }
                                    if (totalPatriots >= 5) {
                                        yield return p.StartCoroutine(ShowAndUseCard(p, eventCard, false));
                                        break;
                                    }
                                }
                            } else if (eventCard.statusEffect == Defines.StatusEffect.AllowMoveAfterBattle) {
                                // Moving after battle is played as soon as any battle is pending.
                                if (p.battleMapAreaList.Count >= 1) {
                                    yield return p.StartCoroutine(ShowAndUseCard(p, eventCard, false));
                                    break;
                                }
							}
						}
					}
				}

                // With 1 battle completed and 2 remaining, the text reads "Resolving battle 2 of
                // 3".
                gc.SetHelpSubText("Resolving battle " + (p.battlesCompleted + 1) + " of " + (p.battlesCompleted + p.battlesRemaining));

                // The next battle is picked at random. The camera lerp here always uses FarZoom
                // and does not check aiCameraStyle.
                MapArea selectedMapArea = p.battleMapAreaList[UnityEngine.Random.Range(0, p.battleMapAreaList.Count)];

                if (cameraController.lastMapAreaMovedTo != selectedMapArea) {
                    cameraController.LerpToMapArea(selectedMapArea, Defines.AICamera.FarZoom);
                    yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
                }

                selectedMapArea.SetHighlighted(true, gc.mapColorCombat);
                yield return new WaitForSeconds(aiDelay);
                yield return p.StartCoroutine(p.SelectBattle(selectedMapArea));
            }
        }
        else if (p.stage == Defines.BattlePhaseStage.AssignHits)
        {
            // Hits are given to the side that is not currently acting, and the number is capped at
            // that side's units in the battle area. For example, 4 hits against 2 units assign
            // only 2.
            Defines.Side oppositeSide = (p.currentSide == p.defenderSide) ? p.attackerSide : p.defenderSide;
            int friendlyUnitCount = p.selectedMapArea.GetUnitTypeCount(oppositeSide);
            int hitsToAssign = p.hitsToAssign;

            // Hits to assign cannot be higher than friendly units in combat
            if (hitsToAssign > friendlyUnitCount) {
                hitsToAssign = friendlyUnitCount;
            }

            for (int i = 0; i < hitsToAssign; i++)
            {
                yield return new WaitForSeconds(aiDelay);
                yield return p.StartCoroutine(AssignHitToUnit((oppositeSide == Defines.Side.American) ? Defines.Side.American : Defines.Side.British));
            }

            p.UpdatePhase();
        }
        else if (p.stage == Defines.BattlePhaseStage.CommandDecision)
        {
            if (p.commandDecisionMapAreaList.Count > 0
            ) {
                // The success chance is simulated from the units in the battle area, with 15
                // passed to the simulation.
                List<MapUnit> combatUnitList = ObjectCopier.Clone(p.selectedMapArea.mapUnits);
                double combatSuccessChance = GetSimulatedCombatSuccessChance(player.side, combatUnitList, 15);

                // At a success chance of 0.4 or less, one unit is moved with a command decision.
                // Otherwise the command decisions are closed at once.
                if (combatSuccessChance <= 0.4) {
                    // force a retreat
                    MapArea bestMapArea = null;
                    // The last listed area in the battle's own colony wins, or else the first
                    // area. For the list [other colony, own colony, own colony], the third entry
                    // is taken.
                    for (int i = 0; i < p.commandDecisionMapAreaList.Count; i++) {
                        if (bestMapArea == null || p.commandDecisionMapAreaList[i].colony == p.selectedMapArea.colony) {
                            bestMapArea = p.commandDecisionMapAreaList[i];
                        }
                    }

                    bestMapArea.SetHighlighted(true, gc.mapColorAIHighlight);
                    yield return new WaitForSeconds(aiDelay);
                    bestMapArea.SetHighlighted(false, gc.mapColorClear);
                    yield return p.StartCoroutine(p.MoveCurrentUnitWithCommandDecision(bestMapArea));
                } else {
                    yield return p.StartCoroutine(p.CommandDecisionsDone());
                    yield break;
                }
            } else {
                yield return p.StartCoroutine(p.CommandDecisionsDone());
                yield break;
            }
        }
        else if (p.stage == Defines.BattlePhaseStage.FollowUpCreateArmy)
        {
            // The unit type is read by casting the current player's faction. With none of those
            // units left in the battle area, the phase returns to picking a battle.
            int currentFactionUnitCount = p.selectedMapArea.GetUnitTypeCount((Defines.UnitType) gs.GetCurrentPlayer().faction);

            if (currentFactionUnitCount == 0) {
                p.stage = Defines.BattlePhaseStage.Pick;
                p.UpdatePhase();
                yield break;
            }

            // Simple logic for the moment, move the best weighted army from the selected map area
            // to an adjacent land area.
            List<MapArea> validMapAreas = new List<MapArea>();

            // Every land neighbour of the battle area is a possible follow-up target.
            for (int i = 0; i < p.selectedMapArea.landNeighbours.Count; ++i) {
                MapArea neighbour = p.selectedMapArea.landNeighbours[i].GetComponent<MapArea>();
                validMapAreas.Add(neighbour);
            }

            if (validMapAreas.Count == 0) {
                p.stage = Defines.BattlePhaseStage.Pick;
                p.UpdatePhase();
                yield break;
            }

            MapArea sourceMapArea = p.selectedMapArea;
            Army bestArmy = null;
            Army tempArmy = new Army();

            tempArmy.sourceMapArea = sourceMapArea;
            p.currentArmy = tempArmy;

            for (int j = 0; j < validMapAreas.Count; j++)
            {
                // Armies are weighted with no movement card. Ties between equal weights are broken
                // by a 50 in 100 roll, as in the movement phase.
                tempArmy = GetWeightedArmy(null, sourceMapArea, validMapAreas[j]);
                if (tempArmy != null) {
                    if (bestArmy != null &&
                        tempArmy.weight == bestArmy.weight) {

                        if (UnityEngine.Random.Range(0, 100) < 50) {
                            bestArmy = tempArmy;
                        }
                    } else if (bestArmy == null ||
                        tempArmy.weight >= bestArmy.weight) {

                        bestArmy = tempArmy;
                    }
                }
            }

            // With no weighted army the follow-up is skipped and the phase returns to picking a
            // battle.
            if (bestArmy == null) {
                p.stage = Defines.BattlePhaseStage.Pick;
                p.UpdatePhase();
                yield break;
            }

            p.currentArmy = bestArmy;

            // The best army's target is passed to the phase, which moves the follow-up units
            // there.
            yield return p.StartCoroutine(p.MoveFollowUpUnits(bestArmy.targetMapArea));
        }
    }
}

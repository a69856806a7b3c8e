/*
 * Plans unit placement for the additional units and reinforcement phases ahead of time, then plays
 * the plan back. Each planning loop picks one map area per unit, either the area
 * GetWeakestVictoryPoint returns or a random valid one, depending on a difficulty roll. It marks
 * each pick with an adjusted unit and then sorts the plan. Reinforcements are placed one per call
 * to ProcessReinforcementsPhasePlaceReinforcements, which reuses the plan until
 * InitReinforcementsPhase resets the flag and the adjusted units.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class QuebecAI : FullAI
{
    public QuebecAI(GameState gameState, Defines.AIDifficulty difficulty) : base(gameState, difficulty) {}

    public override void InitAdditionalUnitsPhase()
    {
        AdditionalUnitsPhase phase = ((AdditionalUnitsPhase)gs.phaseLookup[gs.currentPhase]);
        lastCameraPosition = cameraController.transform.position;

        placementMapAreaList.Clear();

        MapArea mapArea = null;
        List<MapArea> validPlacementList =  phase.validPlacementList;

        for (int i = 0; i < phase.unitsToPlace; i++)
        {
            // The roll runs from 0 to 99, so Hard takes the weakest area 90% of the time and
            // Normal 60%; any other difficulty always picks at random. A roll of 75 picks the
            // weakest area on Hard but a random one on Normal.
            int difficultyRoll = Random.Range(0, 100);

            if ((difficultyRoll < 90 && difficulty == Defines.AIDifficulty.Hard) || (difficultyRoll < 60 && difficulty == Defines.AIDifficulty.Normal))
            {
                mapArea = GetWeakestVictoryPoint(player.side, validPlacementList);
            }
            else
            {
                mapArea = validPlacementList[Random.Range(0, validPlacementList.Count)];
            }

            placementMapAreaList.Add(mapArea);

            // The adjusted unit records the plan on the area before the next pick, one unit for
            // the player whose turn it is.
            mapArea.AddAdjustedUnit(new MapUnit(gs.playerOrder[gs.playerOrderIndex], 1));
        }

        placementMapAreaList.Sort();
        placementIndex = 0;
    }

    public override void InitReinforcementsPhase()
    {
        lastCameraPosition = cameraController.transform.position;

        reinforcementsCalculated = false;
        List<MapArea> mapAreas = gc.GetMapAreas();

        // Clearing every area drops adjusted units left over from earlier planning before a new
        // plan is made.
        for (int i = 0; i < mapAreas.Count; i++)
            mapAreas[i].ClearAdjustedUnits();
    }

    public override IEnumerator ProcessReinforcementsPhasePlaceReinforcements()
    {
        ReinforcementsPhase phase = ((ReinforcementsPhase)gs.phaseLookup[gs.currentPhase]);

        MapArea mapArea = null;

        if (!reinforcementsCalculated)
        {
            reinforcementMapAreaList.Clear();

            int totalUnitsToReinforce = phase.reinforcementsToPlace + phase.fledUnitsToPlace;
            List<MapArea> validPlacementList = phase.validPlacementList;

            // With no valid area the plan stays empty, and each later call skips placement and
            // only calls UpdatePhase.
            if (validPlacementList.Count > 0)
            {
                for (int i = 0; i < totalUnitsToReinforce; i++)
                {
                    int difficultyRoll = Random.Range(0, 100);

                    if ((difficultyRoll < 90 && difficulty == Defines.AIDifficulty.Hard) || (difficultyRoll < 60 && difficulty == Defines.AIDifficulty.Normal))
                    {
                        mapArea = GetWeakestVictoryPoint(player.side, validPlacementList);
                    }
                    else
                    {
                        mapArea = phase.validPlacementList[Random.Range(0, validPlacementList.Count )];
                    }

                    reinforcementMapAreaList.Add(mapArea);

                    mapArea.AddAdjustedUnit(new MapUnit(gs.playerOrder[gs.playerOrderIndex], 1));
                }
            }

            reinforcementMapAreaList.Sort();
            reinforcementIndex = 0;
            reinforcementsCalculated = true;
        }

        if (reinforcementMapAreaList.Count > 0)
        {

            // Regular reinforcements are counted first, then fled units; with 5 reinforcements and
            // 2 still to place, the text reads 4 of 5.
            if (phase.reinforcementsToPlace > 0)
                gc.SetHelpSubText("Placing reinforcement " + (phase.totalReinforcements - phase.reinforcementsToPlace + 1) + " of " + phase.totalReinforcements);
            else if (phase.fledUnitsToPlace > 0)
                gc.SetHelpSubText("Placing fled unit " + (phase.totalFledUnits - phase.fledUnitsToPlace + 1) + " of " + phase.totalFledUnits);

            mapArea = reinforcementMapAreaList[reinforcementIndex++];

            // The camera moves only to a new area and only when the style is not Static, and the
            // wait lasts the lerp time.
            if (cameraController.lastMapAreaMovedTo != mapArea && aiCameraStyle != Defines.AICamera.Static)
            {
                cameraController.LerpToMapArea(mapArea, aiCameraStyle);
                yield return new WaitForSeconds(cameraController.lerpSpeedInSeconds);
            }

            phase.lastMapUnitPlaced.Clear();
            phase.lastUnitPlacedEvent.Clear();
            mapArea.SetHighlighted(true, gc.mapColorAIHighlight);

            yield return new WaitForSeconds(aiDelay);

            phase.PlaceUnit(mapArea);

            yield return new WaitForSeconds(aiDelay);

            mapArea.SetHighlighted(false, gc.mapColorClear);
        }

        phase.UpdatePhase();
    }
}

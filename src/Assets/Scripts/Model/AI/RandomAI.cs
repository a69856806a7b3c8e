/*
 * Plays each phase by picking uniformly at random from the lists the phase exposes. Each coroutine
 * handles one step per call: it highlights its choice, pauses for aiDelay, acts through the phase,
 * and hands control back with UpdatePhase, EndPhase or CreateArmyDone. Movement and battle branch
 * on the phase's current stage. Hit assignment follows a fixed order of unit types instead of
 * chance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RandomAI : BaseAI
{
    public RandomAI(GameState gameState, Defines.AIDifficulty difficulty) : base(gameState, difficulty) {}

    public override IEnumerator ProcessAdditionalUnitsPhase()
    {
        AdditionalUnitsPhase phase = ((AdditionalUnitsPhase)gs.phaseLookup[gs.currentPhase]);

        // The text is set before the empty check: with 4 units in total and 1 still to place, it
        // reads 4 of 4.
        gc.SetHelpSubText("Placing unit " + (phase.totalUnits - phase.unitsToPlace + 1) + " of " + phase.totalUnits);

        // With nothing left to place, the phase ends and no area is touched.
        if (phase.unitsToPlace == 0)
        {
            phase.EndPhase();
            yield break;
        }

        // The integer Random.Range excludes its upper bound, so here and in each pick below every
        // index from 0 to Count minus 1 can come up.
        MapArea currentMapArea = phase.validPlacementList[Random.Range(0, phase.validPlacementList.Count)];

        currentMapArea.SetHighlighted(true, gc.mapColorAIHighlight);

        yield return new WaitForSeconds(aiDelay);

        phase.PlaceUnit(currentMapArea);

        yield return new WaitForSeconds(aiDelay);

        currentMapArea.SetHighlighted(false, gc.mapColorClear);

        // One unit is placed per call, and UpdatePhase follows each placement.
        phase.UpdatePhase();

        yield break;
    }

    public override IEnumerator ProcessReinforcementsPhase()
    {
        ReinforcementsPhase phase = ((ReinforcementsPhase)gs.phaseLookup[gs.currentPhase]);

        // Ends when no area can take a unit or when neither reinforcements nor fled units remain.
        if (phase.validPlacementList.Count == 0
            || (phase.reinforcementsToPlace == 0 && phase.fledUnitsToPlace == 0))
        {
            phase.EndPhase();
            yield break;
        }

        // Regular reinforcements are reported before fled units.
        if (phase.reinforcementsToPlace > 0)
            gc.SetHelpSubText("Placing reinforcement " + (phase.totalReinforcements - phase.reinforcementsToPlace + 1) + " of " + phase.totalReinforcements);
        else if (phase.fledUnitsToPlace > 0)
            gc.SetHelpSubText("Placing fled unit " + (phase.totalFledUnits - phase.fledUnitsToPlace + 1) + " of " + phase.totalFledUnits);

        MapArea mapArea = phase.validPlacementList[Random.Range(0, phase.validPlacementList.Count)];
        mapArea.SetHighlighted(true, gc.mapColorAIHighlight);

        yield return new WaitForSeconds(aiDelay);

        phase.PlaceUnit(mapArea);

        yield return new WaitForSeconds(aiDelay);

        mapArea.SetHighlighted(false, gc.mapColorClear);

        phase.UpdatePhase();
    }

    public override IEnumerator ProcessMovementPhase()
    {
        MovementPhase phase = ((MovementPhase)gs.phaseLookup[gs.currentPhase]);

        if (phase.stage == Defines.MovementPhaseStage.PickingMovementCard)
        {
            List<Card> movementCardList = GetMovementCardList();

            gc.SetHelpSubText("Picking movement card");

            Card selectedCard = movementCardList[Random.Range(0, movementCardList.Count)];

            yield return new WaitForSeconds(aiDelay);

            // A copy of the chosen card's controller object is shown under uiCenter at 0.3 scale,
            // 50 units below centre, while the card is played.
            GameObject cardObj = Utils.Instantiate2D(gc.GetCardController(selectedCard.uid).gameObject, gc.uiCenter);

            RectTransform rt = cardObj.GetComponent<RectTransform>();
            rt.localScale = new Vector3(0.3f, 0.3f, 0.3f);
            rt.localPosition = new Vector2(0, -50);

            yield return new WaitForSeconds(aiDelay);

            // The card leaves the hand before it is played, and the displayed copy is given the
            // card so that UseCard works on it.
            player.cardsInHand.Remove(selectedCard);

            CardController cardController = cardObj.GetComponent<CardController>();

            cardController.card = selectedCard;

            // Waits for UseCard to finish before the copy is destroyed and the stage moves on.
            yield return phase.StartCoroutine(phase.UseCard(cardController));

            Object.Destroy(cardObj);

            phase.movementCardPicked = true;
            phase.UpdatePhase();
        }
        else if (phase.stage == Defines.MovementPhaseStage.CreateArmy)
        {
            gc.SetHelpSubText("Moving armies (Armies remaining = " + phase.movementArmies + ")");

            // The phase ends once no armies are left to move or no area can start one.
            if (phase.movementArmies <= 0
                || phase.validArmyCreateMapAreaList.Count == 0)
            {
                phase.EndPhase();
                yield break;
            }

            MapArea sourceMapArea = phase.validArmyCreateMapAreaList[Random.Range(0, phase.validArmyCreateMapAreaList.Count)];

            sourceMapArea.SetHighlighted(true, gc.mapColorAIHighlight);

            yield return new WaitForSeconds(aiDelay);

            Army currentArmy = new Army();

            currentArmy.sourceMapArea = sourceMapArea;

            // Units of the player's own faction always send at least one, so a stack of 3 sends 1,
            // 2 or 3. Other units in the area send anywhere from 0 up to their count and are left
            // out when the roll is 0.
            for (int i = 0; i < sourceMapArea.mapUnits.Count; i++)
            {
                MapUnit mapUnit = sourceMapArea.mapUnits[i];

                if (mapUnit.faction == player.faction)
                {
                    currentArmy.units.Add(new MapUnit(mapUnit.side, mapUnit.type, Random.Range(1, mapUnit.count + 1)));
                }
                else
                {
                    int count = Random.Range(0, mapUnit.count + 1);

                    if (count > 0)
                        currentArmy.units.Add(new MapUnit(mapUnit.side, mapUnit.type, count));
                }
            }

            phase.currentArmy = currentArmy;

            phase.CreateArmyDone();
        }
        else if (phase.stage == Defines.MovementPhaseStage.MoveArmy)
        {
            // A random reachable area is highlighted and the current army is sent there; this
            // stage makes no UpdatePhase call of its own.
            MapArea targetMapArea = phase.validArmyMoveMapAreaList[Random.Range(0, phase.validArmyMoveMapAreaList.Count)];

            targetMapArea.SetHighlighted(true, gc.mapColorSelectable);

            yield return new WaitForSeconds(aiDelay);

            phase.MoveCurrentArmyToMapArea(targetMapArea);

            yield return new WaitForSeconds(aiDelay);
        }
    }

    public override IEnumerator ProcessBattlePhase()
    {
        BattlePhase phase = ((BattlePhase)gs.phaseLookup[gs.currentPhase]);

        // With no battles left, the phase ends after one pause.
        if (phase.battlesRemaining == 0)
        {
            yield return new WaitForSeconds(aiDelay);
            phase.EndPhase();
            yield break;
        }

        if (phase.stage == Defines.BattlePhaseStage.Pick)
        {
            // With 1 battle done and 2 remaining, the text reads 2 of 3.
            gc.SetHelpSubText("Resolving battle " + (phase.battlesCompleted + 1) + " of " + (phase.battlesCompleted + phase.battlesRemaining));

            MapArea selectedMapArea = phase.battleMapAreaList[Random.Range(0, phase.battleMapAreaList.Count)];

            selectedMapArea.SetHighlighted(true, gc.mapColorCombat);

            yield return new WaitForSeconds(aiDelay);

            // SelectBattle runs as a coroutine on the phase and is waited on before this step
            // returns.
            yield return phase.StartCoroutine(phase.SelectBattle(selectedMapArea));
        }
        else if (phase.stage == Defines.BattlePhaseStage.AssignHits)
        {
            // Hits go to the side that is not currently rolling: if the current side is defending,
            // the attacker takes them, otherwise the defender does.
            Defines.Side oppositeSide = (phase.currentSide == phase.defenderSide ? phase.attackerSide : phase.defenderSide);

            int friendlyUnitCount = phase.selectedMapArea.GetUnitTypeCount(oppositeSide);
            int hitsToAssign = phase.hitsToAssign;

            // Hits are capped at the count GetUnitTypeCount gives for that side, so 5 hits against
            // a count of 3 make 3 assignments.
            if (hitsToAssign > friendlyUnitCount)
                hitsToAssign = friendlyUnitCount;

            for (int i = 0; i < hitsToAssign; i++)
            {
                yield return new WaitForSeconds(aiDelay);

                // Each hit goes to the first type the side still has, checked again for every hit.
                // British order: British Regulars, Hessians, Loyalist Militia, Native Americans.
                // American order: Continental Army, French, Patriot Militia, Native Americans. If
                // none of the four is present, that hit assigns nothing.
                if (oppositeSide == Defines.Side.British)
                {
                    if (phase.selectedMapArea.GetUnitTypeCount(Defines.UnitType.BritishRegulars, Defines.Side.British) > 0)
                    {
                        yield return phase.StartCoroutine(phase.AssignHitToUnit(Defines.Side.British, Defines.UnitType.BritishRegulars));
                    }
                    else if (phase.selectedMapArea.GetUnitTypeCount(Defines.UnitType.Hessians, Defines.Side.British) > 0)
                    {
                        yield return phase.StartCoroutine(phase.AssignHitToUnit(Defines.Side.British, Defines.UnitType.Hessians));
                    }
                    else if (phase.selectedMapArea.GetUnitTypeCount(Defines.UnitType.LoyalistMilitia, Defines.Side.British) > 0)
                    {
                        yield return phase.StartCoroutine(phase.AssignHitToUnit(Defines.Side.British, Defines.UnitType.LoyalistMilitia));
                    }
                    else if (phase.selectedMapArea.GetUnitTypeCount(Defines.UnitType.NativeAmericans, Defines.Side.British) > 0)
                    {
                        yield return phase.StartCoroutine(phase.AssignHitToUnit(Defines.Side.British, Defines.UnitType.NativeAmericans));
                    }
                }
                else
                {
                    if (phase.selectedMapArea.GetUnitTypeCount(Defines.UnitType.ContinentalArmy, Defines.Side.American) > 0)
                    {
                        yield return phase.StartCoroutine(phase.AssignHitToUnit(Defines.Side.American, Defines.UnitType.ContinentalArmy));
                    }
                    else if (phase.selectedMapArea.GetUnitTypeCount(Defines.UnitType.French, Defines.Side.American) > 0)
                    {
                        yield return phase.StartCoroutine(phase.AssignHitToUnit(Defines.Side.American, Defines.UnitType.French));
                    }
                    else if (phase.selectedMapArea.GetUnitTypeCount(Defines.UnitType.PatriotMilitia, Defines.Side.American) > 0)
                    {
                        yield return phase.StartCoroutine(phase.AssignHitToUnit(Defines.Side.American, Defines.UnitType.PatriotMilitia));
                    }
                    else if (phase.selectedMapArea.GetUnitTypeCount(Defines.UnitType.NativeAmericans, Defines.Side.American) > 0)
                    {
                        yield return phase.StartCoroutine(phase.AssignHitToUnit(Defines.Side.American, Defines.UnitType.NativeAmericans));
                    }
                }
            }

            // UpdatePhase runs once, after every hit is assigned.
            phase.UpdatePhase();
        }
        else if (phase.stage == Defines.BattlePhaseStage.CommandDecision)
        {
            // After a move, the coroutine exits through yield break, so UpdatePhase is reached
            // only when no target exists and the remaining decisions have been cleared.
            if (phase.commandDecisionMapAreaList.Count > 0)
            {
                MapArea commandDecisionTargetMapArea = phase.commandDecisionMapAreaList[Random.Range(0, phase.commandDecisionMapAreaList.Count)];

                commandDecisionTargetMapArea.SetHighlighted(true, gc.mapColorAIHighlight);

                yield return new WaitForSeconds(aiDelay);

                yield return phase.StartCoroutine(phase.MoveCurrentUnitWithCommandDecision(commandDecisionTargetMapArea));

                yield return new WaitForSeconds(aiDelay);

                commandDecisionTargetMapArea.SetHighlighted(false, gc.mapColorClear);
                yield break;
            }
            else
            {
                //Remove all remaining command decisions since there are no valid targets anywhere
                phase.commandDecisions.Clear();
            }

            phase.UpdatePhase();
        }
    }
}

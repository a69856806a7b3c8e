/*
 * Runs the battle phase of a turn as a stage machine. UpdatePhase reads the current stage and then
 * does one of three things: it prompts a human, hands control to an AI routine, or advances the
 * stage and calls itself again. A battle starts when SelectBattle fixes the attacker, the defender
 * and who rolls first. Each round then passes through RollDice, AssignHits and CommandDecision
 * before the other side rolls. CheckResolved ends the battle once one side has no countable units
 * and no command decisions remain, and sends the phase back to Pick or into the follow-up move
 * stages. Fields such as selectedMapArea, currentSide, hitsToAssign and commandDecisions carry
 * state between these coroutines, so each step must finish before the next stage runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Drives battles for the current player. The stage field selects which branch of UpdatePhase runs,
/// and most handlers change stage and then call UpdatePhase.
/// </summary>
public class BattlePhase : BasePhase {
    /// <summary>
    /// Length of time it takes for unit animations to fade
    /// </summary>
    public static float unitFadeTime = 1.0f;

    /// <summary>
    /// Current stage of the phase
    /// </summary>
    public Defines.BattlePhaseStage stage;

    /// <summary>
    /// Map area currently being resolved
    /// </summary>
    public MapArea selectedMapArea;

    /// <summary>
    /// Army currently being used for follow up movement
    /// </summary>
    public Army currentArmy;


    /// <summary>
    /// Total battles to resolve
    /// </summary>
    public int battlesRemaining;

    /// <summary>
    /// Total battles resolved
    /// </summary>
    public int battlesCompleted;

    /// <summary>
    /// Total hits to assign in the battle
    /// </summary>
    public int hitsToAssign;

    /// <summary>
    /// The particular commmand decisions available
    /// </summary>
    public Dictionary<Defines.UnitType, int> commandDecisions = new Dictionary<Defines.UnitType, int>();

    /// <summary>
    /// Which attacking side is attacking
    /// </summary>
    public Defines.Side attackerSide;

    /// <summary>
    /// Which defending side is defending
    /// </summary>
    public Defines.Side defenderSide;

    /// <summary>
    /// Which side is currently selected to resolve combat
    /// </summary>
    public Defines.Side currentSide;

    /// <summary>
    /// The current round of combat
    /// </summary>
    int round;

    /// <summary>
    /// The unit type that will be able to move with a command decision
    /// </summary>
    public Defines.UnitType? commandDecisionUnitType;

    /// <summary>
    /// The diec prefab that is currently being rolled
    /// </summary>
    GameObject activeDice;

    /// <summary>
    /// Time it takes for each dice to shrink away at the end of a round
    /// </summary>
    float diceShrinkTime = 0.5f;

    /// <summary>
    /// The scale of each dice
    /// </summary>
    float diceScale = 0.04f;

    /// <summary>
    /// The list of dice in play
    /// </summary>
    public List<GameObject> diceList = new List<GameObject>();

    /// <summary>
    /// List of map areas that are battle sites
    /// </summary>
    public List<MapArea> battleMapAreaList = new List<MapArea>();

    /// <summary>
    /// List of map areas that are valid to move in with a command decision
    /// </summary>
    public List<MapArea> commandDecisionMapAreaList = new List<MapArea>();

    /// <summary>
    /// List of valid follow up map areas
    /// </summary>
    public List<MapArea> validFollowUpMapAreaList = new List<MapArea>();

    /// <summary>
    /// Whether this roll is free
    /// </summary>
    bool isFreeAttackRoll;

    /// <summary>
    /// Whether the redistribution target map area has been selected
    /// </summary>
    bool followUpAreaSelected;

    /// <summary>
    /// Found in Init by the scene object name Main Camera; used to pan to a battle area when a
    /// human picks it.
    /// </summary>
    CameraController cameraController;
    /// <summary>
    /// Set while AssignHitToUnit runs; OnBattleUnitClick ignores clicks while it is true, so a
    /// second click during the hit animation cannot spend another hit.
    /// </summary>
    bool assigningHit;

    /// <summary>
    /// Last side to use the command decision
    /// </summary>
    Defines.Side lastCommandDecisionSide;

    /// <summary>
    /// Number of consecutive battles won by the current player
    /// </summary>
    int victories;

    /// <summary>
    /// Unit game objects to destroy at the end of the phase
    /// </summary>
    List<GameObject> movedUnitsToRemove = new List<GameObject>();

    /// <summary>
    /// Last card used
    /// </summary>
    Card lastCardUsed;

    /// <summary>
    /// Caches the camera controller once; OnMapAreaClick uses it, so Init must run before any map
    /// click in this phase.
    /// </summary>
    public override void Init(GameState gameState) {
        base.Init(gameState);

        cameraController = GameObject.Find("Main Camera").GetComponent<CameraController>();
    }

    /// <summary>
    /// Setup the current phase
    /// </summary>
    /// <param name="updatePhase">Whether to call UpdatePhase() when done</param>
    public override void SetupPhase(bool updatePhase) {
        // Resets per-phase counters so a new turn starts at Pick with no battle selected;
        // victories is reset only here, so it counts human wins across the whole phase.
        Player p = gs.GetCurrentPlayer();

        gc.endPhaseButtonGlow.SetActive(false);
        stage = Defines.BattlePhaseStage.Pick;
        battlesCompleted = 0;
        selectedMapArea = null;
        battlesRemaining = 0;
        victories = 0;
        movedUnitsToRemove.Clear();

        if (p.isAI) {
            p.ai.InitBattlePhase();
        }

        if (!p.isAI) {
            // Autosaves into slot 0 only for human players, before any battle changes the board.
            gc.saveGameController.Save(0, true);
        }

        // Undo stays disabled until a card is played; UseCard re-enables it.
        gc.UndoEnabled(false);

        if (updatePhase) {
            UpdatePhase();
        }
    }

    /// <summary>
    /// Find the game object that represents a dice
    /// </summary>
    /// <param name="diceResult">DiceResult object</param>
    /// <returns>Game object</returns>
    public GameObject FindDice(DiceResult diceResult) {
        // Scans every die and overwrites die on each match, so the last matching die in diceList
        // is returned; null when nothing matches or the list is empty.
        GameObject die = null;

        for (int i = 0; i < diceList.Count; i++) {
            DiceController dc = diceList[i].GetComponent<DiceController>();

            if (dc.unitType == diceResult.unitType && dc.GetValue() == diceResult.diceSide) {
                die = dc.gameObject;
            }
        }

        return die;
    }


    /// <summary>
    /// Find the game object that represents a dice
    /// </summary>
    /// <param name="side">Which side was used to roll this dice</param>
    /// <param name="diceSide">Which side of the dice to find</param>
    /// <returns>Game object</returns>
    public GameObject FindDice(Defines.Side side, Defines.DiceSide diceSide) {
        GameObject die = null;

        for (int i = 0; i < diceList.Count; i++) {
            DiceController dc = diceList[i].GetComponent<DiceController>();

            // A die carries a unit type but no side, so it matches when its type is in the given
            // side's unit type list.
            if (GameController.unitTypeListBySide[side].Contains(dc.unitType) && dc.GetValue() == diceSide) {
                die = dc.gameObject;
            }
        }

        return die;
    }

    /// <summary>
    /// Update the current phase
    /// </summary>
    public override void UpdatePhase() {
        Debug.Log("BattlePhase :: UpdatePhase() Called");

        Player p = gs.GetCurrentPlayer();

        // Save and ally cards start enabled and are switched off below, for AI turns and for every
        // stage past Pick.
        gc.SaveEnabled(true);
        gc.AllyCardsEnabled(true);

        gc.battleSelector.gameObject.SetActive(false);
        gc.SetHelpText("Select a battle to resolve", string.Empty);

        if (p.isAI) {
            gc.SaveEnabled(false);
            gc.AllyCardsEnabled(false);
            gc.SetHelpText("Computer is playing...", string.Empty);
        }

        GameObject battlePanel = gc.battlePanel;
        BattlePanelController bpc = battlePanel.GetComponent<BattlePanelController>();

        // Card highlighting depends on stage and battlesCompleted, so it is refreshed on every
        // call.
        if (!p.isAI) {
            HighlightValidCards();
        }

        if (this.stage == Defines.BattlePhaseStage.Pick) {
            this.gc.UpdateMapControlColors();
            MapArea.ClearAllHighlights();

            // Rebuilds battleMapAreaList and the red highlights from current unit positions, so
            // the count stays correct after follow-up or command decision moves.
            battlesRemaining = HighlightBattleMapAreas();

            if (!p.isAI) {
                if (battlesRemaining == 0) {
                    gc.SetHelpText("All battles resolved", string.Empty);
                } else {
                    // Cards are offered only before the first battle, which matches
                    // HighlightValidCards: it highlights Battle-phase cards only while
                    // battlesCompleted is 0.
                    if (battlesCompleted == 0) {
                        gc.SetHelpText("Use a card or select a battle to resolve [" + battlesRemaining + " remaining]", "Choose to battle in any territory highlighted red.");
                        p.ShowCards();
                    } else {
                        gc.SetHelpText("Select a battle to resolve [" + battlesRemaining + " remaining]", "Choose to battle in any territory highlighted red.");
                        p.HideCards();
                    }

                    BattleSelectorController bsc = gc.battleSelector.GetComponent<BattleSelectorController>();
                    bsc.Clear();

                    for (int i = 0; i < battleMapAreaList.Count; i++) {
                        bsc.AddBattle(battleMapAreaList[i]);
                    }

                    bsc.gameObject.SetActive(true);
                }

                // The end phase button becomes usable only once no contested areas remain.
                gc.endPhaseButton.interactable = battlesRemaining == 0;

                if (gc.endPhaseButton.interactable) {
                    gc.endPhaseButtonGlow.SetActive(true);
                }
            } else {
                // The AI routine picks battles instead of the selector UI.
                this.StartCoroutine(p.ai.ProcessBattlePhase());
            }
        } else if (stage == Defines.BattlePhaseStage.RollDice) {
            gc.SaveEnabled(false);

            // Resolution is checked at the start of each roll, so a battle emptied by command
            // decision moves ends here. CheckResolved sets the next stage (Pick or
            // FollowUpCreateArmy) before this recursive call.
            if (CheckResolved()) {
                UpdatePhase();
                return;
            }

            if (!p.isAI) {
                p.HideCards();
            }

            string message = "Rolling dice for: " + currentSide;

            if (isFreeAttackRoll) {
                message = "Free attack roll for: " + currentSide;
            }

            gc.SetHelpText("Resolving combat in: " + selectedMapArea.colony.ToString().ToWords(), message);

            // The side icon is loaded from Resources by the side's integer value.
            Texture2D tex = (Texture2D) Resources.Load("Sprites/Sides/" + (int) currentSide);
            Sprite sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            bpc.battleSideImage.sprite = sprite;

            MapArea.ClearAllHighlights();

            selectedMapArea.SetHighlighted(true, gc.mapColorSelected, false);

            // PrepareBattle either rolls at once for a fully AI-controlled side or shows the roll
            // button.
            this.StartCoroutine(PrepareBattle(currentSide));
        } else if (stage == Defines.BattlePhaseStage.AssignHits) {
            gc.SaveEnabled(false);

            if (CheckResolved()) {
                UpdatePhase();
                return;
            }

            // Having no hits to spend and having no enemy units to remove both skip straight to
            // command decisions.
            if (hitsToAssign <= 0) {
                stage = Defines.BattlePhaseStage.CommandDecision;
                UpdatePhase();
                return;
            }

            // Hits land on the side that did not roll.
            Defines.Side assignSide = currentSide == defenderSide ? attackerSide : defenderSide;

            if (selectedMapArea.GetUnitTypeCount(assignSide) <= 0) {
                stage = Defines.BattlePhaseStage.CommandDecision;
                UpdatePhase();
                return;
            }

            if (!p.isAI) {
                p.HideCards();
            }

            gc.SetHelpText("Resolving combat in: " + this.selectedMapArea.colony, "Choose " + this.hitsToAssign + " " + assignSide + " unit(s) to remove.");
            bpc.SetHelpText("Assign Hits");

            gc.endPhaseButton.interactable = false;
            gc.endPhaseButtonGlow.SetActive(false);

            if (gs.IsSideAIControlled(assignSide)) {
                this.StartCoroutine(gs.GetAIBySide(assignSide).ProcessBattlePhase());
            } else {
                TutorialController.Instance.Show(Tutorial.TutorialFlags.Hits);
                // Checks whether every unit of assignSide has the same type; if it does, the
                // player has no real choice to make.
                bool allSameUnitType = true;
                Defines.UnitType? unitType = null;

                for (int i = 0; i < selectedMapArea.mapUnits.Count; i++) {
                    MapUnit mapUnit = selectedMapArea.mapUnits[i];

                    if (mapUnit.side != assignSide) continue;

                    if (unitType != null) {
                        if (mapUnit.type != unitType) {
                            allSameUnitType = false;
                            break;
                        }
                    }

                    if (unitType == null) {
                        unitType = mapUnit.type;
                    }
                }

                // Assigns the hit automatically when the choice cannot matter: either every unit
                // dies anyway (3 hits against 2 units) or all units share one type. The hit goes
                // to the first unit of that side. Because OnBattleUnitClick passes updatePhase
                // true, AssignHitToUnit calls UpdatePhase again. This repeats once per hit until
                // hitsToAssign reaches 0 or the side has no units.
                if (hitsToAssign >= selectedMapArea.GetUnitTypeCount(assignSide) || allSameUnitType) {
                    MapUnit mu = null;

                    for (int i = 0; i < selectedMapArea.mapUnits.Count; i++) {
                        if (selectedMapArea.mapUnits[i].side == assignSide) {
                            mu = selectedMapArea.mapUnits[i];
                            break;
                        }
                    }

                    this.OnBattleUnitClick(assignSide, mu.type);
                } else {
                    bpc.ShowHitSelector(assignSide);
                }
            }
        } else if (stage == Defines.BattlePhaseStage.CommandDecision) {
            gc.SaveEnabled(false);

            // Once every command decision is spent, units moved during the round are merged from
            // each area's moving list into its regular units. The round then advances and the
            // other side rolls next.
            if (this.commandDecisions.Keys.Count <= 0) {
                List<MapArea> mapAreaList = gc.GetMapAreas();

                foreach (MapArea mapArea in mapAreaList) {
                    // Always takes index 0 and relies on RemoveMovingUnit shrinking the list; the
                    // loop ends when the list is empty.
                    while (mapArea.movingUnits.Count > 0) {
                        mapArea.AddMapUnit(mapArea.movingUnits[0]);
                        mapArea.RemoveMovingUnit(mapArea.movingUnits[0]);
                    }
                }

                this.round++;
                currentSide = currentSide == defenderSide ? attackerSide : defenderSide;
                stage = Defines.BattlePhaseStage.RollDice;

                bpc.commandDecisionDoneButton.SetActive(false);
                UpdatePhase();
                return;
            }

            if (CheckResolved()) {
                UpdatePhase();
                return;
            }

            commandDecisionUnitType = null;
            int commandDecisionCount = 0;

            // Only the first dictionary entry is handled per call. When it is used up,
            // CommandDecisionsDone removes it and UpdatePhase comes back here for the next one.
            foreach (KeyValuePair<Defines.UnitType, int> decision in commandDecisions) {
                commandDecisionUnitType = decision.Key;
                commandDecisionCount = decision.Value;
                break;
            }

            int currentSideAvailableCommandDecisions = 0;

            // Decisions are capped by the number of units of that type in the area, counted by
            // type only. Example: 3 decisions for a type with 1 unit present leaves 1. With 0
            // units the entry is cleared through CommandDecisionsDone.
            if (commandDecisionUnitType != null) {
                currentSideAvailableCommandDecisions = selectedMapArea.GetUnitTypeCount(commandDecisionUnitType.Value);
            }

            if (currentSideAvailableCommandDecisions < commandDecisionCount) {
                this.commandDecisions[commandDecisionUnitType.Value] = currentSideAvailableCommandDecisions;
                commandDecisionCount = this.commandDecisions[commandDecisionUnitType.Value];

                if (commandDecisionCount <= 0) {
                    this.StartCoroutine(this.CommandDecisionsDone());
                    return;
                }
            }

            // If no neighbour can receive a unit, this type's decisions are discarded through
            // CommandDecisionsDone.
            if (this.HighlightCommandDecisionMapAreas() <= 0) {
                this.StartCoroutine(this.CommandDecisionsDone());
                return;
            }

            bpc.SetHelpText("Use command decision for " + commandDecisionUnitType.ToString().ToWords() + " [" + commandDecisionCount + " available]");

            // A human picks a highlighted area, handled by OnMapAreaClick, or uses the done
            // button. An AI side works from commandDecisionMapAreaList, which
            // HighlightCommandDecisionMapAreas filled.
            if (!gs.IsSideAIControlled(currentSide)) {
                TutorialController.Instance.Show(Tutorial.TutorialFlags.CommandDecisions);
                bpc.commandDecisionDoneButton.SetActive(true);

                string message = commandDecisionUnitType.ToString().ToWords() + " command decision (Move up to " + commandDecisionCount + " unit(s))";

                gc.SetHelpText("Resolving combat in: " + this.selectedMapArea, message);

                gc.endPhaseButton.interactable = false;
                gc.endPhaseButtonGlow.SetActive(false);
            } else {
                StartCoroutine(gs.GetAIBySide(currentSide).ProcessBattlePhase());
            }
        } else if (stage == Defines.BattlePhaseStage.FollowUpMoveArmy) {
            gc.SaveEnabled(false);

            // Shows the army built in CreateArmy; the battle area's land neighbours become the
            // possible destinations.
            gc.ShowCurrentArmyPanel(currentArmy);

            if (!p.isAI) {
                p.HideCards();
                gc.HideCancelButton();
                gc.endPhaseButton.interactable = false;
                gc.endPhaseButtonGlow.SetActive(false);

                gc.SetHelpText("Select redistribution destination", string.Empty);
            }

            HighlightMapAreaNeighbours(selectedMapArea);

            if (p.isAI) {
                StartCoroutine(p.ai.ProcessBattlePhase());
            }
        } else if (stage == Defines.BattlePhaseStage.FollowUpCreateArmy) {
            gc.SaveEnabled(false);

            // The first pass highlights only the battle area so the player can confirm the
            // follow-up. Clicking it sets followUpAreaSelected, and the second pass opens the army
            // creation dialog for that area.
            if (!followUpAreaSelected) {
                MapArea.ClearAllHighlights();
                selectedMapArea.SetHighlighted(true, gc.mapColorSelectable, true);

                if (!p.isAI) {
                    p.HideCards();
                    gc.ShowCancelButton("Done");
                    gc.SetHelpText("Resolving combat in: " + selectedMapArea, "Optional follow up move");
                    gc.endPhaseButton.interactable = false;
                    gc.endPhaseButtonGlow.SetActive(false);
                } else {
                    StartCoroutine(gs.GetAIBySide(p.side).ProcessBattlePhase());
                }
            } else {
                MapArea.ClearAllHighlights();

                if (!p.isAI) {
                    p.HideCards();
                    gc.ShowCancelButton("Cancel");
                    gc.SetHelpText("Resolving combat in: " + this.selectedMapArea, "Select units to follow up (optional)");
                    gc.endPhaseButton.interactable = false;
                    gc.endPhaseButtonGlow.SetActive(false);

                    gc.ShowArmyCreateDialog(this.selectedMapArea, 0, true);
                } else {
                    StartCoroutine(gs.GetAIBySide(p.side).ProcessBattlePhase());
                }
            }
        }
    }

    /// <summary>
    /// Check whether combat is done
    /// </summary>
    /// <returns>True when the battle is over</returns>
    public bool CheckResolved() {
        Player p = gs.GetCurrentPlayer();

        int americanCount = selectedMapArea.GetUnitTypeCount(Defines.Side.American);
        int britishCount = selectedMapArea.GetUnitTypeCount(Defines.Side.British);

        int americanNativeAmericans = selectedMapArea.GetUnitTypeCount(Defines.UnitType.NativeAmericans, Defines.Side.American);
        int britishNativeAmericans = selectedMapArea.GetUnitTypeCount(Defines.UnitType.NativeAmericans, Defines.Side.British);

        // Remove all native american count on each side since they don't count for winning
        americanCount -= americanNativeAmericans;
        britishCount -= britishNativeAmericans;

        // The battle continues while both sides have countable units. Example: 2 American units (1
        // of them Native Americans) against 1 British Native Americans unit gives 1 against 0, so
        // the battle is resolved.
        if (britishCount > 0 && americanCount > 0) {
            return false;
        }

        // Pending command decisions keep the battle open even when one side is gone, so they can
        // still be spent.
        if (commandDecisions.Count > 0) {
            return false;
        }

        // From here the battle is over: the panel closes, the dice are cleared and the completed
        // counter advances.
        GameObject battlePanel = gc.battlePanel;
        battlePanel.SetActive(false);

        ClearDice();

        ++battlesCompleted;

        // If neither side has countable units left, the win goes to the last side that used a
        // command decision.
        Defines.Side winningSide = lastCommandDecisionSide;

        if (americanCount > 0) {
            winningSide = Defines.Side.American;
        } else if (britishCount > 0) {
            winningSide = Defines.Side.British;
        }

        // Only wins by a human current player count. Once three are reached in this phase, the
        // achievement unlock is attempted on this and every later resolved battle.
        if (p.isAI == false && p.side == winningSide) {
            victories++;
        } 

        if (victories >= 3) {
            AchievementManager.Unlock(AchievementManager.decimate);
        }

        gs.AdjustStat(winningSide, Defines.Stat.BattlesWon, 1);
        gs.AddEvent(new BattleResultEvent(p.faction, winningSide, selectedMapArea));

        // Native Americans join the side left holding the area
        for (int i = 0; i < selectedMapArea.mapUnits.Count; i++) {
            MapUnit mu = selectedMapArea.mapUnits[i];

            if (mu.type == Defines.UnitType.NativeAmericans) {
                if (americanCount > 0) {
                    mu.side = Defines.Side.American;
                } else if (britishCount > 0) {
                    mu.side = Defines.Side.British;
                } else {
                    mu.side = Defines.Side.Neutral;
                }
            }
        }

        // Moves the winner's unit models back to the area centre in a separate coroutine; the
        // stage below is set without waiting for it.
        this.StartCoroutine(gc.MoveWinningUnitsBackToCenter(gs, selectedMapArea, winningSide));

        // A follow-up move is offered only if AllowMoveAfterBattle is active and the current
        // player still has units here of the type cast from its faction, on its side.
        if (gs.activeStatusEffects.Contains(Defines.StatusEffect.AllowMoveAfterBattle) && selectedMapArea.GetUnitTypeCount((Defines.UnitType) p.faction, p.side) > 0) {
            this.stage = Defines.BattlePhaseStage.FollowUpCreateArmy;
        } else {
            this.stage = Defines.BattlePhaseStage.Pick;
        }

        return true;
    }

    /// <summary>
    /// Triggers the shoot animation on every unit model of the rolling side, then waits one shared
    /// animation length however many units shot.
    /// </summary>
    public IEnumerator PlayShootingAnimation() {
        // Play attack animation
        for (int i = 0; i < selectedMapArea.mapUnitModelList.Count; i++) {
            GameObject mapUnit = selectedMapArea.mapUnitModelList[i];

            if (mapUnit.GetComponent<UnitData>().side != currentSide) {
                continue;
            }

            UnitData ud = mapUnit.GetComponent<UnitData>();
            ud.Shoot();
        }

        yield return new WaitForSeconds(UnitData.shootAnimationLength);
    }

    /// <summary>
    /// Highlight valid combat cards that can be used in a battle
    /// </summary>
    public void HighlightValidCards() {
        Player p = gs.GetCurrentPlayer();

        for (int i = 0; i < p.activeCardObjects.Count; i++) {
            CardController cc = p.activeCardObjects[i].GetComponent<CardController>();
            Card c = cc.card;

            cc.Highlight(false);

            // Highlights only Battle-phase cards, only in Pick, and only before any battle has
            // finished; OnCardUse ignores cards that are not highlighted.
            if (this.stage == Defines.BattlePhaseStage.Pick && this.battlesCompleted == 0 && c.phase == Defines.Phase.Battle) {
                cc.Highlight(true);
            }
        }

        p.UpdateCards();
    }

    /// <summary>
    /// Highlight map areas where there is a battle that needs to be resolved
    /// </summary>
    /// <returns>The total number of battles</returns>
    public int HighlightBattleMapAreas() {
        // An area is a battle site when both raw side counts are positive, without the Native
        // Americans adjustment that CheckResolved applies.
        int battleCount = 0;
        battleMapAreaList.Clear();
        MapArea.ClearAllHighlights();

        List<MapArea> mapAreaList = gc.GetMapAreas();

        for (int i = 0; i < mapAreaList.Count; i++) {
            MapArea mapArea = mapAreaList[i];

            int americanCount = mapArea.GetUnitTypeCount(Defines.Side.American);
            int britishCount = mapArea.GetUnitTypeCount(Defines.Side.British);

            if (americanCount > 0 && britishCount > 0) {
                battleMapAreaList.Add(mapArea);
                mapArea.SetHighlighted(true, gc.mapColorCombat, true);
                ++battleCount;
            }
        }

        return battleCount;
    }

    /// <summary>
    /// Highlight all valid command decision neighbouring map areas
    /// </summary>
    /// <returns>The number of valid map areas</returns>
    public int HighlightCommandDecisionMapAreas() {
        int total = 0;
        MapArea.ClearAllHighlights();

        // For an AI side the areas are collected into commandDecisionMapAreaList instead of being
        // highlighted; the list is cleared only for AI sides.
        if (gs.IsSideAIControlled(currentSide)) {
            commandDecisionMapAreaList.Clear();
        }

        for (int i = 0; i < selectedMapArea.landNeighbours.Count; i++) {
            MapArea mapArea = selectedMapArea.landNeighbours[i].gameObject.GetComponent<MapArea>();
            int currentSideCount = mapArea.GetUnitTypeCount(currentSide);
            int opposingSideCount = mapArea.GetUnitTypeCount(currentSide == Defines.Side.American ? Defines.Side.British : Defines.Side.American);

            // Because && binds tighter than ||, an area qualifies when the current side already
            // has units there, or when it holds no units of either side and isUsed is set.
            if ((currentSideCount > 0) || (currentSideCount == 0 && opposingSideCount == 0) && mapArea.isUsed) {
                if (gs.IsSideAIControlled(currentSide)) {
                    commandDecisionMapAreaList.Add(mapArea);
                } else {
                    mapArea.SetHighlighted(true, gc.mapColorSelectable, true);
                }

                ++total;
            }
        }

        return total;
    }

    /// <summary>
    /// Clear out the dice
    /// </summary>
    public void ClearDice() {
        // Destroys every child object under the dice holder; diceList is emptied separately in
        // RollDice.
        DiceContainerController dcc = gc.diceContainer.GetComponent<DiceContainerController>();

        foreach (Transform child in dcc.diceHolder.transform) {
            GameObject.Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Roll the dice
    /// </summary>
    public void RollDice() {
        GameObject battlePanel = gc.battlePanel;
        BattlePanelController bpc = battlePanel.GetComponent<BattlePanelController>();

        // Both the list and the holder are emptied, so FindDice sees only this roll's dice.
        diceList.Clear();
        ClearDice();

        bpc.SetHelpText("Rolling Dice");
        bpc.rollDiceButton.SetActive(false);
        bpc.SpinDice(currentSide);

        List<DiceResult> diceResults = new List<DiceResult>();

        // Spawn each die
        for (int i = 0; i < selectedMapArea.mapUnits.Count; i++) {
            MapUnit mu = selectedMapArea.mapUnits[i];

            if (mu.side != currentSide) {
                continue;
            }

            // Each unit rolls one die, capped per unit type by Dice.maxDiceByUnitType; for
            // example, 5 units with a cap of 3 roll 3 dice.
            int mapUnitCount = mu.count;

            if (mapUnitCount >= Dice.maxDiceByUnitType[mu.type]) {
                mapUnitCount = Dice.maxDiceByUnitType[mu.type];
            }

            for (int j = 0; j < mapUnitCount; j++) {
                // With skipDiceRolling, faces are picked at random from the type's face table and
                // no die objects are created, so diceList stays empty.
                if (gc.skipDiceRolling) {
                    Defines.DiceSide[] diceSides = Dice.diceValueLookupByUnitType[mu.type];
                    diceResults.Add(new DiceResult(mu.type, diceSides[UnityEngine.Random.Range(0, diceSides.Length)]));
                } else {
                    // Die prefabs are loaded by the unit type's integer value and parented under
                    // the DiceHolder child of the dice container.
                    GameObject die = Utils.Instantiate(Resources.Load("Prefabs/Dice/" + (int) mu.type) as GameObject, gc.diceContainer.transform.Find("DiceHolder").gameObject);
                    die.transform.localScale = new Vector3(diceScale, diceScale, diceScale);
                    diceList.Add(die);
                }
            }
        }

        this.StartCoroutine(PlayShootingAnimation());

        // In skip mode the results go straight to RollDiceDone; otherwise the dice container runs
        // the rolling dice.
        if (gc.skipDiceRolling) {
            this.StartCoroutine(RollDiceDone(diceResults));
        } else {
            gc.diceContainer.GetComponent<DiceContainerController>().RollDice();
        }
    }

    /// <summary>
    /// Process the results of rolling the dice
    /// </summary>
    /// <param name="diceResults">List of DiceResult objects</param>
    public IEnumerator RollDiceDone(List<DiceResult> diceResults) {
        Player p = gs.GetCurrentPlayer();

        yield return new WaitForSeconds(0.5f);

        // Both tallies are rebuilt from this roll only.
        hitsToAssign = 0;
        commandDecisions.Clear();

        GameObject battlePanel = gc.battlePanel;
        BattlePanelController bpc = battlePanel.GetComponent<BattlePanelController>();

        bpc.SetHelpText("Checking Dice Results...");

        yield return StartCoroutine(bpc.ShowDiceResults(currentSide, diceResults));

        bpc.SetHelpText("Checking for Fled Units...");

        gs.AddEvent(new BattleDiceResultEvent(p.faction, currentSide, diceResults));
        yield return new WaitForSeconds(gc.skipAnimations ? 0f : 1f);

        // Dice shrink with a DOTween scale tween and are destroyed after the same delay; with
        // skipAnimations both happen at once.
        for (int i = 0; i < diceList.Count; i++) {
            diceList[i].transform.DOScale(0, gc.skipAnimations ? 0f : diceShrinkTime);
            GameObject.Destroy(diceList[i], gc.skipAnimations ? 0f : diceShrinkTime);
        }

        yield return new WaitForSeconds(gc.skipAnimations ? 0f : diceShrinkTime);
        Defines.Side oppositeSide = currentSide == defenderSide ? attackerSide : defenderSide;

        // Remove fled units
        if (!isFreeAttackRoll) {
            yield return StartCoroutine(bpc.ProcessFleeResults(selectedMapArea, currentSide, oppositeSide));
        } else {
            bpc.SetHelpText("Removing non-hits for Free Attack Roll");
        }

        // Each Hit face adds one hit, and each CommandDecision face adds one to its unit type's
        // entry. Example: faces Hit, Hit and CommandDecision give hitsToAssign 2 and one decision
        // for that type.
        for (int i = 0; i < diceResults.Count; i++) {
            DiceResult diceResult = diceResults[i];

            if (diceResult.diceSide == Defines.DiceSide.Hit) {
                ++hitsToAssign;
            } else if (diceResult.diceSide == Defines.DiceSide.CommandDecision) {
                if (isFreeAttackRoll) {
                    yield return StartCoroutine(bpc.RemoveBattlePip(currentSide, diceResult.diceSide, diceResult.unitType));
                } else if (commandDecisions.ContainsKey(diceResult.unitType)) {
                    commandDecisions[diceResult.unitType]++;
                } else {
                    commandDecisions.Add(diceResult.unitType, 1);
                }
            } else if (isFreeAttackRoll) {
                yield return StartCoroutine(bpc.RemoveBattlePip(currentSide, diceResult.diceSide, diceResult.unitType));
            }
        }

        // Cleared after one roll, so only the first roll of a battle can be free.
        this.isFreeAttackRoll = false;

        stage = Defines.BattlePhaseStage.AssignHits;

        UpdatePhase();
    }

    /// <summary>
    /// Handle unit click
    /// </summary>
    /// <param name="side">Side of unit</param>
    /// <param name="unitType">Unit type of unit</param>
    public void OnBattleUnitClick(Defines.Side side, Defines.UnitType unitType) {
        // Accepts a click only while assigning hits, only on the non-rolling side, only for a
        // human-controlled side, and not while another hit is animating.
        if (stage == Defines.BattlePhaseStage.AssignHits && side != currentSide && !gs.IsSideAIControlled(side) && !assigningHit) {
            StartCoroutine(AssignHitToUnit(side, unitType, true));
        }
    }

    /// <summary>
    /// Play a hit effect and remove that unit
    /// </summary>
    /// <param name="side">Which side is taking the hit</param>
    /// <param name="unitType">Which unit is taking the hit</param>
    /// <param name="updatePhase">Whether to update the phase when done</param>
    public IEnumerator AssignHitToUnit(Defines.Side side, Defines.UnitType unitType, bool updatePhase = false) {
        this.assigningHit = true;

        GameObject battlePanel = gc.battlePanel;
        BattlePanelController bpc = battlePanel.GetComponent<BattlePanelController>();

        // Describes one unit of the clicked side and type; this unit is removed from the area and
        // then sent to reinforcements.
        MapUnit mu = new MapUnit(side, unitType);

        yield return StartCoroutine(bpc.RemoveBattlePip(currentSide, Defines.DiceSide.Hit, null));
        yield return StartCoroutine(bpc.Remove(new MapUnit(side, unitType)));

        for (int i = 0; i < selectedMapArea.mapUnitModelList.Count; i++) {
            GameObject unitGameObject = selectedMapArea.mapUnitModelList[i];

            // Animates the first model of that type: a death if only one unit of that type remains
            // in the area (any side), otherwise a hit.
            if (unitGameObject.GetComponent<UnitData>().type == unitType) {
                if (selectedMapArea.GetUnitTypeCount(unitType) == 1) {
                    unitGameObject.GetComponent<UnitData>().Death();
                    yield return new WaitForSeconds(UnitData.deathAnimationLength);
                } else {
                    unitGameObject.GetComponent<UnitData>().Hit();
                    yield return new WaitForSeconds(UnitData.hitAnimationLength);
                }

                break;
            }
        }

        Player p = gs.GetCurrentPlayer();

        gs.AddEvent(new BattleHitEvent(p.faction, mu.side, mu.type, selectedMapArea));
        // The defeated-unit stat is credited to the rolling side.
        gs.AdjustStat(currentSide, Defines.Stat.UnitsDefeated, 1);

        // Removal happens before the Native Americans side change below, so it matches the unit's
        // original side.
        this.selectedMapArea.RemoveMapUnit(mu);

        // Native Americans become neutral when hit
        if (mu.type == Defines.UnitType.NativeAmericans) {
            mu.side = Defines.Side.Neutral;
        }

        gc.reinforcements.AddMapUnit(mu);
        // Each call spends exactly one hit; UpdatePhase then repeats AssignHits until none remain.
        --this.hitsToAssign;

        this.assigningHit = false;
        bpc.hitSelector.SetActive(false);

        if (updatePhase) {
            UpdatePhase();
        }
    }

    /// <summary>
    /// Routine to clean up after all command decisions are done
    /// </summary>
    public IEnumerator CommandDecisionsDone() {
        GameObject battlePanel = gc.battlePanel;
        BattlePanelController bpc = battlePanel.GetComponent<BattlePanelController>();
        bpc.commandDecisionDoneButton.SetActive(false);

        // Removes one command decision pip for each remaining decision of this type, then drops
        // the entry. UpdatePhase then handles the next type or ends the round.
        for (int i = 0; i < commandDecisions[commandDecisionUnitType.Value]; i++) {
            yield return StartCoroutine(bpc.RemoveBattlePip(currentSide, Defines.DiceSide.CommandDecision, commandDecisionUnitType.Value));
        }

        this.commandDecisions.Remove(commandDecisionUnitType.Value);

        this.UpdatePhase();
    }

    /// <summary>
    /// Lists every land neighbour as a follow-up destination for AI players, or highlights it for
    /// humans, without checking which units are there.
    /// </summary>
    public void HighlightMapAreaNeighbours(MapArea mapArea) {
        Player p = gs.GetCurrentPlayer();

        validFollowUpMapAreaList.Clear();

        for (int i = 0; i < mapArea.landNeighbours.Count; i++) {
            MapArea neighbour = mapArea.landNeighbours[i].GetComponent<MapArea>();

            if (p.isAI) {
                validFollowUpMapAreaList.Add(neighbour);
            } else {
                neighbour.SetHighlighted(true, gc.mapColorSelectable, true);
            }
        }
    }

    /// <summary>
    /// Create an army
    /// </summary>
    public override void CreateArmy() {
        // Builds the follow-up army for the battle area from the create-army panel, then moves on
        // to choosing its destination.
        currentArmy = gc.CreateArmyFromPanel(selectedMapArea);
        gc.createArmyPanel.gameObject.SetActive(false);
        stage = Defines.BattlePhaseStage.FollowUpMoveArmy;

        UpdatePhase();
    }


    /// <summary>
    /// End the phase
    /// </summary>
    public override void EndPhase() {
        gs.GetCurrentPlayer().HideCards();

        Player p = gs.GetCurrentPlayer();

        // Refills the hand up to 3 cards from the front of the deck, stopping early if the deck
        // runs out.
        while (p.cardsInHand.Count < 3 && p.cardDeck.cards.Count > 0) {
            Card drawnCard = p.cardDeck.Remove(0);
            p.cardsInHand.Add(drawnCard);
        }

        p.CheckCards();

        gs.playerOrderIndex++;

        gc.HideAllyCardsPanel();
        gc.HideObjectivesPanel();

        // Unit objects collected by the movement callbacks are destroyed only now, at phase end.
        for (int i = 0; i < movedUnitsToRemove.Count; i++) {
            GameObject.Destroy(movedUnitsToRemove[i]);
        }

        // After the last player in order the game round ends; otherwise the next player starts at
        // Reinforcements.
        if (gs.playerOrderIndex > (gs.players.Length - 1)) {
            gs.EndGameRound();
        } else {
            this.gs.currentPhase = Defines.Phase.Reinforcements;
            this.gs.SetupCurrentPhase(true);
        }
    }

    /// <summary>
    /// Choose a map area to battle
    /// </summary>
    public IEnumerator SelectBattle(MapArea mapArea) {
        Player p = gs.GetCurrentPlayer();

        gc.UndoEnabled(false);

        GameObject battlePanel = gc.battlePanel;
        BattlePanelController bpc = battlePanel.GetComponent<BattlePanelController>();

        selectedMapArea = mapArea;
        stage = Defines.BattlePhaseStage.RollDice;
        // round restarts at 0 for each battle; the CommandDecision stage increments it when the
        // turn passes to the other side.
        round = 0;

        Destroy(mapArea.currentUnitAttackingSymbolOverlay);

        // Determine the attacker and defender first, and set the current side to defender to roll first
        this.attackerSide = p.side;
        this.defenderSide = p.side == Defines.Side.American ? Defines.Side.British : Defines.Side.American;
        this.currentSide = this.defenderSide;

        bpc.Init(selectedMapArea, attackerSide);

        // With FreeAttackRoll active, the attacker rolls first and that roll is marked free.
        if (gs.activeStatusEffects.Contains(Defines.StatusEffect.FreeAttackRoll)) {
            isFreeAttackRoll = true;
            this.currentSide = attackerSide;
        }

        battlePanel.SetActive(true);
        bpc.SetRollDiceButtonActive(false);
        bpc.commandDecisionDoneButton.SetActive(false);

        // Native Americans on opposing sides cancel each other out
        int americanNativeAmericans = selectedMapArea.GetUnitTypeCount(Defines.UnitType.NativeAmericans, Defines.Side.American);
        int britishNativeAmericans = selectedMapArea.GetUnitTypeCount(Defines.UnitType.NativeAmericans, Defines.Side.British);

        int amountToRemove = 0;

        // Example: 3 American and 2 British Native Americans remove 2 from each side, leaving 1
        // American, and 4 neutral Native Americans go to the fled pool.
        if (americanNativeAmericans > 0 && britishNativeAmericans > 0) {
            amountToRemove = Mathf.Min(americanNativeAmericans, britishNativeAmericans);
        }

        if (amountToRemove > 0) {
            selectedMapArea.RemoveMapUnit(new MapUnit(Defines.Side.American, Defines.UnitType.NativeAmericans, amountToRemove));
            selectedMapArea.RemoveMapUnit(new MapUnit(Defines.Side.British, Defines.UnitType.NativeAmericans, amountToRemove));
            gc.fled.AddMapUnit(new MapUnit(Defines.Side.Neutral, Defines.UnitType.NativeAmericans, amountToRemove * 2));

            Destroy(selectedMapArea.currentUnitAttackingSymbolOverlay);
        }

        // Send the units out of the map area to the battle panel
        for (int i = 0; i < selectedMapArea.mapUnits.Count; i++) {
            MapUnit mapUnit = selectedMapArea.mapUnits[i];
            yield return StartCoroutine(bpc.Add(mapUnit));
        }

        yield return new WaitForSeconds(BattleSidePanel.reserveBattlePipMoveTime);

        gs.AddEvent(new BattleEvent(p.faction, attackerSide, defenderSide, mapArea));

        if (isFreeAttackRoll) {
            gs.AddEvent(new BattleFreeAttackEvent(p.faction, currentSide, mapArea));
        }

        // Dice are placed at the battle area's position.
        gc.diceContainer.transform.position = mapArea.transform.position;
        UpdatePhase();
    }

    /// <summary>
    /// Prepare the battle by showing a list of contending units
    /// </summary>
    /// <param name="currentSide">The current side available in the battle</param>
    public IEnumerator PrepareBattle(Defines.Side currentSide) {
        Player p = gs.GetCurrentPlayer();
        GameObject battlePanel = gc.battlePanel;
        BattlePanelController bpc = battlePanel.GetComponent<BattlePanelController>();

        bpc.SetHelpText("Preparing battle...");

        yield return StartCoroutine(bpc.PrepareBattle(currentSide));

        bpc.SetHelpText("Roll the dice...");

        // A side with no human control rolls at once; otherwise the player must press the roll
        // button.
        if (gs.IsSideFullyAIControlled(currentSide)) {
            this.RollDice();
        } else {
            bpc.SetRollDiceButtonActive(true);
            TutorialController.Instance.Show(Tutorial.TutorialFlags.RollDiceButton);
        }

        if (!p.isAI) {
            gc.endPhaseButton.interactable = false;
            gc.endPhaseButtonGlow.SetActive(false);
        }
    }

    /// <summary>
    /// Spends one command decision to move a single unit of the decision's type from the battle
    /// area to mapArea. It then lowers the count and reruns the CommandDecision stage.
    /// </summary>
    public IEnumerator MoveCurrentUnitWithCommandDecision(MapArea mapArea) {
        Player p = gs.GetCurrentPlayer();
        GameObject battlePanel = gc.battlePanel;
        BattlePanelController bpc = battlePanel.GetComponent<BattlePanelController>();

        // Recorded so CheckResolved can name this side the winner if the move leaves neither side
        // with countable units.
        lastCommandDecisionSide = currentSide;

        MapArea.ClearAllHighlights();

        MapUnit mu = new MapUnit(currentSide, commandDecisionUnitType.Value);

        Army army = new Army();
        army.sourceMapArea = selectedMapArea;
        army.targetMapArea = mapArea;
        army.units.Add(mu);

        yield return StartCoroutine(bpc.RemoveBattlePip(currentSide, Defines.DiceSide.CommandDecision, commandDecisionUnitType.Value, false));
        yield return StartCoroutine(gc.ProcessMovement(currentSide, Defines.CardSubType.LandMovement, army, this.ProcessMovementCommandDecisionCallback));

        Defines.UnitType commandDecision = commandDecisionUnitType.Value;

        // Waits until the entry exists before decrementing, so the decrement never indexes a
        // missing key.
        yield return new WaitUntil(() => {
            return commandDecisions.ContainsKey(commandDecision);
        });

        commandDecisions[commandDecision]--;

        // An entry that reaches 0 is removed, so the next UpdatePhase moves on to the next type or
        // ends the round.
        if (commandDecisions[commandDecision] <= 0) {
            commandDecisions.Remove(commandDecision);
        }

        gs.AddEvent(new BattleCommandDecisionEvent(p.faction, currentSide, mu.type, selectedMapArea, mapArea));

        this.UpdatePhase();
    }

    /// <summary>
    /// Collects unit objects from the movement so EndPhase can destroy them.
    /// </summary>
    public void ProcessMovementCommandDecisionCallback(List<GameObject> movedUnitsToRemove) {
        this.movedUnitsToRemove.AddRange(movedUnitsToRemove);
    }

    /// <summary>
    /// Handle map area clicks
    /// </summary>
    /// <param name="mapArea">Which map area clicked</param>
    public override void OnMapAreaClick(MapArea mapArea) {
        Player p = gs.GetCurrentPlayer();

        // Only highlighted areas react; highlighting marks valid battles, command decision targets
        // and follow-up destinations.
        if (mapArea.highlighted) {
            gc.SaveEnabled(false);

            if (stage == Defines.BattlePhaseStage.Pick && !p.isAI) {
                // Pans the camera only if it is not already at this area.
                if (cameraController.lastMapAreaMovedTo != mapArea) {
                    cameraController.LerpToMapArea(mapArea, Defines.AICamera.FarZoom);
                }

                StartCoroutine(this.SelectBattle(mapArea));
            } else if (stage == Defines.BattlePhaseStage.CommandDecision && !gs.IsSideAIControlled(currentSide)) {
                StartCoroutine(this.MoveCurrentUnitWithCommandDecision(mapArea));
            } else if (stage == Defines.BattlePhaseStage.FollowUpCreateArmy && mapArea.highlighted) {
                followUpAreaSelected = true;
                UpdatePhase();
            } else if (stage == Defines.BattlePhaseStage.FollowUpMoveArmy && mapArea.highlighted) {
                StartCoroutine(this.MoveFollowUpUnits(mapArea));
            }
        }
    }

    /// <summary>
    /// Moves the follow-up army, then adds its units to the target area's regular units and removes
    /// them from that area's moving list.
    /// </summary>
    public IEnumerator MoveFollowUpUnits(MapArea targetMapArea) {
        Player p = gs.GetCurrentPlayer();
        MapArea.ClearAllHighlights();

        currentArmy.targetMapArea = targetMapArea;

        yield return StartCoroutine(gc.ProcessMovement(p.side, Defines.CardSubType.LandMovement, currentArmy, this.MoveFollowUpUnitsCallback));

        for (int i = 0; i < currentArmy.units.Count; i++) {
            MapUnit unit = currentArmy.units[i];
            currentArmy.targetMapArea.AddMapUnit(unit);
            currentArmy.targetMapArea.RemoveMovingUnit(unit);
        }

        targetMapArea.UpdateMapUnits();
        gs.AddEvent(new MoveArmyEvent(p.faction, currentArmy));

        currentArmy = null;

        if (!p.isAI) {
            gc.HideCancelButton();
            gc.currentArmyPanel.SetActive(false);
        }

        followUpAreaSelected = false;
        stage = Defines.BattlePhaseStage.Pick;
        // One follow-up move consumes the effect, so later battles this phase go straight back to
        // Pick.
        gs.activeStatusEffects.Remove(Defines.StatusEffect.AllowMoveAfterBattle);
        gs.UpdateStatusEffects();
        UpdatePhase();

        yield break;
    }

    public void MoveFollowUpUnitsCallback(List<GameObject> movedUnitsToRemove) {
        this.movedUnitsToRemove.AddRange(movedUnitsToRemove);
    }

    public override void OnCardSelect(GameObject cardObject) {
        
    }

    public override void OnCardDeselect(GameObject cardObject) {
        
    }

    /// <summary>
    /// Handle a card click
    /// </summary>
    /// <param name="cardObject">The card object that was clicked</param>
    public override void OnCardUse(GameObject cardObject) {
        CardController cc = cardObject.GetComponent<CardController>();

        // Only highlighted cards can be used; the card leaves the hand and the active card objects
        // before UseCard runs.
        if (cc.highlighted) {
            Player p = gs.GetCurrentPlayer();
            p.cardsInHand.Remove(cc.card);
            p.activeCardObjects.Remove(cardObject);

            StartCoroutine(this.UseCard(cc, true));
        }
    }

    /// <summary>
    /// Use a card
    /// </summary>
    /// <param name="cardController">Card to use</param>
    /// <param name="updatePhase">Whether to update the phase when complete</param>
    public override IEnumerator UseCard(CardController cardController, bool updatePhase) {
        Player p = gs.GetCurrentPlayer();
        gs.AddEvent(new UseCardEvent(p.faction, cardController.card));
        yield return StartCoroutine(cardController.Use());

        // Remembered so Undo can give the card back; Undo is enabled from this point.
        this.lastCardUsed = cardController.card;

        gc.UndoEnabled(true);
        GameObject.Destroy(cardController.gameObject);

        if (updatePhase) {
            UpdatePhase();
        }
    }

    /// <summary>
    /// Handle a cancel press
    /// </summary>
    public override void OnCancel() {
        // In FollowUpCreateArmy the button skips the follow-up and returns to Pick. In
        // FollowUpMoveArmy it drops the army and returns to the first follow-up step.
        if (stage == Defines.BattlePhaseStage.FollowUpCreateArmy) {
            gc.HideCancelButton();
            stage = Defines.BattlePhaseStage.Pick;
            UpdatePhase();
        } else if (stage == Defines.BattlePhaseStage.FollowUpMoveArmy) {
            gc.HideCancelButton();
            gc.currentArmyPanel.SetActive(false);
            currentArmy = null;
            stage = Defines.BattlePhaseStage.FollowUpCreateArmy;
            this.followUpAreaSelected = false;
            UpdatePhase();
        }
    }

    /// <summary>
    /// Undo a card play
    /// </summary>
    public override void Undo() {
        Player p = gs.GetCurrentPlayer();

        // Removes the most recent event and the card's status effect, then returns the card to the
        // hand and redraws the cards.
        if (lastCardUsed != null) {
            gs.RemoveEvents(1);
            gs.activeStatusEffects.Remove(lastCardUsed.statusEffect);

            p.cardsInHand.Add(lastCardUsed);
            lastCardUsed = null;
            p.HideCards();
            p.ShowCards();
        }

        gs.UpdateStatusEffects();

        gc.UndoEnabled(false);
        UpdatePhase();
    }

    /// <summary>
    /// Save the current phase
    /// </summary>
    /// <param name="writer">ES2 writer object to write to</param>
    public override void Save(ES2Writer writer) {
        // The stage and the two battle counters are written under fixed keys; Load reads the
        // counters back by the same keys.
        writer.Write(stage, "battlePhase_stage");
        writer.Write(battlesRemaining, "battlePhase_battlesRemaining");
        writer.Write(battlesCompleted, "battlePhase_battlesCompleted");
    }

    /// <summary>
    /// Load the phase
    /// </summary>
    /// <param name="reader">ES2 reader object to read from</param>
    public override void Load(ES2Reader reader) {
        battlesRemaining = reader.Read<int>("battlePhase_battlesRemaining");
        battlesCompleted = reader.Read<int>("battlePhase_battlesCompleted");
    }
}

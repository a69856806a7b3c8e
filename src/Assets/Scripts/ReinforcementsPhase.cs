/*
 * Runs the reinforcements phase for the current player: placing reinforcement and fled units,
 * placing units granted by a Spawn event card, and moving units between areas of one colony under
 * a Redistribute card. SetupPhase takes this turn's units out of the reinforcement pool and the
 * Fled area into counters. UpdatePhase is a state machine keyed on `stage` that refreshes
 * highlights, help text and the end button, and hands control to the AI coroutine when the player
 * is computer-run. Clicks, card use, cancel and undo change `stage` or the counters and then call
 * UpdatePhase again. EndPhase returns unplaced units to their pools and moves on to Movement.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ReinforcementsPhase : BasePhase {
	/// <summary>
	/// Units granted by the active Spawn card, consumed in order from spawnUnitListIndex.
	/// </summary>
	public List<UnitSpawn> spawnUnitList = new List<UnitSpawn>();
	/// <summary>
	/// Reinforcements still to place this turn. PlaceUnit spends these before any fled units.
	/// </summary>
	public int reinforcementsToPlace;
	public int totalReinforcements;
	public int fledUnitsToPlace;
	public int totalFledUnits;
	public bool mapAreasHighlighted;
	public Defines.ReinforcementsPhaseStage stage;
	public Card eventCard;
	public int spawnUnitListIndex;
	public MapArea selectedMapArea;
	public Army currentArmy;
	/// <summary>
	/// Which action Undo will reverse. Null after a redistribution move, so no undo is offered
	/// then.
	/// </summary>
	public ReinforcementsUndoType? undoType;
	/// <summary>
	/// Number of extra events Undo removes when reversing a Spawn card, on top of the card's own
	/// UseCardEvent.
	/// </summary>
	public int undoEventCount;
	/// <summary>
	/// Set once a Redistribute card has been used. OnCancel then logs redistribution events against
	/// the snapshot taken in UseCard.
	/// </summary>
	private bool isRedistributing;

	/// <summary>
	/// Areas that take normal reinforcements this turn. Built in SetupPhase and saved by name.
	/// </summary>
	private List<MapArea> validReinforcementMapAreaList = new List<MapArea>();
	private bool requiresControl = true;
	/// <summary>
	/// Placement targets listed for the AI. Human players get highlights instead, except in the
	/// Spawn stage, where both are filled.
	/// </summary>
	public List<MapArea> validPlacementList = new List<MapArea>();
	public List<MapArea> validRedistributeMapAreaList = new List<MapArea>();
	/// <summary>
	/// These three lists hold the last undoable placement, indexed together: entry i records area
	/// i, unit i and event i.
	/// </summary>
	public List<MapArea> lastPlacementMapArea = new List<MapArea>();
	public List<MapUnit> lastMapUnitPlaced = new List<MapUnit>();
	public List<UnitPlacedEvent> lastUnitPlacedEvent = new List<UnitPlacedEvent>();
	/// <summary>
	/// spawnUnitListIndex as it was before the last spawn click. Undo compares against it to tell
	/// whether that click advanced the index.
	/// </summary>
	public int lastSpawnIndex = -1;

	/// <summary>
	/// Fled units added per unit type for a Spawn card. Undo reads an entry for each addFled spawn,
	/// and the indexer throws if the type is missing.
	/// </summary>
	public Dictionary<Defines.UnitType, int> spawnUndoFledAdded = new Dictionary<Defines.UnitType, int>();
	/// <summary>
	/// Unit objects left over from redistribution moves. They are collected through
	/// MoveRedistributedUnitsCallback and destroyed in EndPhase.
	/// </summary>
	private List<GameObject> movedUnitsToRemove = new List<GameObject>();

	public ReinforcementsPhase() {
	}

	public override void Init (GameState gameState) {
		base.Init(gameState);
	}
	
	/// <summary>
	/// Resets the phase for the current faction, reserves its units, and then refreshes the display
	/// only when updatePhase is true.
	/// </summary>
	public override void SetupPhase (bool updatePhase) {
		gc.endPhaseButtonGlow.SetActive(false);
		movedUnitsToRemove.Clear();
		Player currentPlayer = gs.GetCurrentPlayer();
		mapAreasHighlighted = false;
		stage = Defines.ReinforcementsPhaseStage.PlaceReinforcements;
		gs.activeStatusEffects.Clear();
		gs.UpdateStatusEffects();

		// Check player to ensure current player is displayed on top.
		if (!currentPlayer.isAI) {
			gs.GetCurrentPlayer().ShowCards();
		}

		validReinforcementMapAreaList.Clear();
		// Uses only the first scenario entry matching the current faction, because of the break
		// below. If no entry matches, reinforcementsToPlace keeps its previous value.
		for (int i = 0; i < gs.scenario.reinforcements.Count; i++) {
			if (gs.scenario.reinforcements[i].faction == gs.playerOrder[gs.playerOrderIndex]) {
				reinforcementsToPlace = gs.scenario.reinforcements[i].count;
				requiresControl = gs.scenario.reinforcements[i].requiresControl;
				List<string> validSpawnMapAreas = gs.scenario.reinforcements[i].validSpawnMapAreas;
				if (validSpawnMapAreas.Count > 0) {
					for (int j = 0; j < validSpawnMapAreas.Count; j++) {
						MapArea mapArea = gc.GetMapArea(validSpawnMapAreas[j]);
						// An area is skipped when it is not controlled by the player and either
						// control is required or enemy units are present. Without requiresControl,
						// an area with no enemy units qualifies whoever controls it. The enemy
						// side is British for American players and American for every other side.
						if (requiresControl || mapArea.GetUnitTypeCount(currentPlayer.side == Defines.Side.American ? Defines.Side.British : Defines.Side.American) != 0) {
							if (mapArea.controlledBy != currentPlayer.side) {
								continue;
							}
						}
						validReinforcementMapAreaList.Add(mapArea);
					}
				}
				else {
					// With no listed spawn areas, every city area in a colony the player controls
					// is valid.
					List<MapArea> mapAreas = gc.GetMapAreas();
					foreach (MapArea mapArea in mapAreas) {
						if (mapArea.hasCity && gs.colonyControl[mapArea.colony] == currentPlayer.side) {
							validReinforcementMapAreaList.Add(mapArea);
						}
					}
				}
				break;
			}
		}

		// Caps the count at what the pool holds. For example, a scenario count of 5 with 3 units
		// in the pool gives 3. Those units are then removed from the pool until they are placed or
		// returned in EndPhase.
		int mapUnitTypeCount = gc.reinforcements.GetUnitTypeCount((Defines.UnitType)gs.playerOrder[gs.playerOrderIndex]);
		if (mapUnitTypeCount < reinforcementsToPlace) {
			reinforcementsToPlace = mapUnitTypeCount;
		}
		totalReinforcements = reinforcementsToPlace;
		gc.reinforcements.RemoveMapUnit(new MapUnit(gs.playerOrder[gs.playerOrderIndex], reinforcementsToPlace));

		fledUnitsToPlace = 0;
		// All of the faction's fled units come back this turn. They are removed from the Fled area
		// now and returned by EndPhase if they are not placed.
		MapArea fledMapArea = GameObject.Find("Fled").GetComponent<MapArea>();
		int fledUnitCount = fledMapArea.GetUnitTypeCount((Defines.UnitType)gs.playerOrder[gs.playerOrderIndex]);
		if (fledUnitCount > 0) {
			fledUnitsToPlace = fledUnitCount;
			fledMapArea.RemoveMapUnit(new MapUnit(gs.playerOrder[gs.playerOrderIndex], fledUnitCount));
		}	
		totalFledUnits = fledUnitsToPlace;

		if (currentPlayer.isAI) {
			currentPlayer.ai.InitReinforcementsPhase();
		}
		spawnUnitList = new List<UnitSpawn>();
		if (!currentPlayer.isAI) {
			// Only human turns are auto-saved, and the save is taken before any placement.
			gc.saveGameController.Save(0, true);
		}
		gc.UndoEnabled(false);
		lastPlacementMapArea.Clear();

		if (updatePhase) {
			UpdatePhase();
		}
	}

	/// <summary>
	/// Refreshes UI and valid targets for the current stage. Each branch ends either waiting for a
	/// human click or by starting the AI coroutine, which acts and re-enters through the same
	/// handlers.
	/// </summary>
	public override void UpdatePhase () {
		gc.UpdateMapControlColors();
		Player currentPlayer = gs.GetCurrentPlayer();
		gc.SaveEnabled(true);
		gc.AllyCardsEnabled(true);
		if (currentPlayer.isAI) {
			gc.SetHelpText("Computer is playing...", "");
			gc.SaveEnabled(false);
			gc.AllyCardsEnabled(false);
		} else {
			TutorialController.Instance.Show(Tutorial.TutorialFlags.PlaceReinforcements);
		}
		if (!currentPlayer.isAI) {
			HighlightValidCards();
		}

		if (stage == Defines.ReinforcementsPhaseStage.PlaceReinforcements) {
			if (!currentPlayer.isAI) {
				// Make sure the current player is displayed on top.
				currentPlayer.ShowCards();
			}

			// End phase if out of units.
			if (reinforcementsToPlace == 0 && fledUnitsToPlace == 0) {
				MapArea.ClearAllHighlights();
				if (currentPlayer.isAI) {
					StartCoroutine(currentPlayer.ai.ProcessReinforcementsPhase());
				} else {
					// These thresholds add up, so round 3 shows the victory-type, manual and
					// ally-card tutorials (each presumably shown once by TutorialController).
					if (gs.round >= 1) {
						if (gs.scenario.victoryType == Defines.VictoryType.ColonyControl) {
							TutorialController.Instance.Show(Tutorial.TutorialFlags.VictoryTypeColonyControl);
						}
						else if (gs.scenario.victoryType == Defines.VictoryType.VictoryPoints) {
							TutorialController.Instance.Show(Tutorial.TutorialFlags.VictoryTypeVictoryPoints);
						}
					}
					if (gs.round >= 2) {
						TutorialController.Instance.Show(Tutorial.TutorialFlags.GameManual);
					}
					if (gs.round >= 3) {
						TutorialController.Instance.Show(Tutorial.TutorialFlags.AllyCards);
					}
					gc.SetHelpText("All reinforcements and fled units placed", "");
					TutorialController.Instance.Show(Tutorial.TutorialFlags.EndTurn);
					gc.endPhaseButton.interactable = true;
					gc.endPhaseButtonGlow.SetActive(true);
				}
				return;
			}
			if (!currentPlayer.isAI) {
				int unitCount = reinforcementsToPlace+fledUnitsToPlace;
				if (unitCount > 0) {
					gc.SetHelpText(unitCount+ " units available. ("+reinforcementsToPlace+" reinforcements, "+fledUnitsToPlace+" fled units)", "Place reinforcement in any controlled area highlighted green.");
				}
			}
			MapArea.ClearAllHighlights();
			validPlacementList.Clear();

			// Highlight valid places to put reinforcements.
			if (currentPlayer.isAI) {
				validPlacementList.AddRange(validReinforcementMapAreaList);
			} else {
				for (int i = 0; i < validReinforcementMapAreaList.Count; i++) {
					validReinforcementMapAreaList[i].SetHighlighted(true, gc.mapColorSelectable);
				}
			}
			// With no valid area the units cannot be placed, so the end button is enabled anyway
			// and EndPhase returns them to their pools.
			if (!currentPlayer.isAI && validReinforcementMapAreaList.Count <= 0) {
				gc.SetHelpText("No valid locations to add reinforcements", "");
				gc.endPhaseButton.interactable = true;
				gc.endPhaseButtonGlow.SetActive(true);
			}
			mapAreasHighlighted = true;
			if (currentPlayer.isAI) {
				StartCoroutine(currentPlayer.ai.ProcessReinforcementsPhase());
			}
		}
		else if (stage == Defines.ReinforcementsPhaseStage.Spawn) {
			if (!currentPlayer.isAI) {
				gc.endPhaseButton.interactable = false;
				gc.endPhaseButtonGlow.SetActive(false);
				if (eventCard.allowAnyOccupiedCity) {
					// Reads spawnUnitList[spawnUnitListIndex], so this stage needs the index to be
					// in range. OnMapAreaClick leaves the stage as soon as the list is used up.
					gc.SetHelpText("Add "+spawnUnitList[spawnUnitListIndex].mapUnit.count+" "+spawnUnitList[spawnUnitListIndex].mapUnit.type+" reinforcements to any one City", "");
				}
				else {
					gc.SetHelpText("Add "+spawnUnitList[spawnUnitListIndex].mapUnit.count+" "+spawnUnitList[spawnUnitListIndex].mapUnit.type+" reinforcements", "");
				}
			}
			UpdateValidEventCardPlacements(eventCard);
			if (!currentPlayer.isAI && validPlacementList.Count <= 0) {
				gc.SetHelpText("No valid locations to add reinforcements", "");
				gc.endPhaseButton.interactable = true;
				gc.endPhaseButtonGlow.SetActive(true);
			}
			if (currentPlayer.isAI) {
				StartCoroutine(currentPlayer.ai.ProcessReinforcementsPhase());
			}
		}
		else if (stage == Defines.ReinforcementsPhaseStage.RedistributeMoveArmy) {
			// Shows the army formed from the create panel; its destinations are areas in the same
			// colony as its source.
			gc.ShowCurrentArmyPanel(currentArmy);
			if (!currentPlayer.isAI) {
				currentPlayer.HideCards();
				HighlightMoveArmyMapAreas();
				gc.HideCancelButton();
				gc.SetHelpText("Select redistribution destination", "");
			} else {
				StartCoroutine(gs.GetAIBySide(currentPlayer.side).ProcessReinforcementsPhase());
			}
		}
		else if (stage == Defines.ReinforcementsPhaseStage.RedistributeCreateArmy) {
			// The redistribute create stage has two steps. With no area selected, the player picks
			// a source area. Once an area is chosen, the army create dialog opens for it.
			if (selectedMapArea == null) {
				HighlightRedistributeCreateMapAreas(gc.mapColorSelectable);
				if (!currentPlayer.isAI) {
					currentPlayer.HideCards();
					gc.ShowCancelButton("Cancel");
					gc.SetHelpText("Select a map area to redistribute units", "");
					gc.endPhaseButton.interactable = false;
					gc.endPhaseButtonGlow.SetActive(false);
				} else {
					StartCoroutine(gs.GetAIBySide(currentPlayer.side).ProcessReinforcementsPhase());
				}
			} else {
				if (!currentPlayer.isAI) {
					MapArea.ClearAllHighlights();
					currentPlayer.HideCards();
					gc.ShowCancelButton("Cancel");
					gc.SetHelpText("Select units to redistribute", "");
					gc.endPhaseButton.interactable = false;
					gc.endPhaseButtonGlow.SetActive(false);
					gc.ShowArmyCreateDialog(selectedMapArea, 0, false);
				} else {
					StartCoroutine(gs.GetAIBySide(currentPlayer.side).ProcessReinforcementsPhase());
				}
			}
		}
	}

	/// <summary>
	/// Fills validPlacementList with city areas that can take spawned units and highlights them for
	/// humans. A null card is treated as one that does not allow any occupied city.
	/// </summary>
	public void UpdateValidEventCardPlacements (Card eventCard) {
		Player currentPlayer = gs.GetCurrentPlayer();
		validPlacementList.Clear();
		MapArea.ClearAllHighlights();

		List<MapArea> mapAreas = gc.GetMapAreas();
		foreach (MapArea mapArea in mapAreas) {
			if (mapArea.hasCity) {
				// Any-city cards accept any city holding units of the player's side, whatever its
				// colony's control.
				if (eventCard != null && eventCard.allowAnyOccupiedCity) {
					if (mapArea.GetUnitTypeCount(currentPlayer.side) > 0) {
						validPlacementList.Add(mapArea);
						if (!currentPlayer.isAI) {
							mapArea.SetHighlighted(true, gc.mapColorSelectable);
						}
					}
				}
				else {
					// Otherwise the rule follows the victory type: ColonyControl needs a city in a
					// colony the player controls, and VictoryPoints needs an occupied city. Any
					// other victory type yields no targets.
					if (gs.scenario.victoryType == Defines.VictoryType.ColonyControl) {
						if (gs.colonyControl[mapArea.colony] == currentPlayer.side) {
							validPlacementList.Add(mapArea);
							if (!currentPlayer.isAI) {
								mapArea.SetHighlighted(true, gc.mapColorSelectable);
							}
						}
					}
					else if (gs.scenario.victoryType == Defines.VictoryType.VictoryPoints) {
						if (mapArea.GetUnitTypeCount(currentPlayer.side) > 0) {
							validPlacementList.Add(mapArea);
							if (!currentPlayer.isAI) {
								mapArea.SetHighlighted(true, gc.mapColorSelectable);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Clears every card highlight, then highlights only Reinforcements-phase cards, and only in
	/// the PlaceReinforcements stage. OnCardUse accepts only highlighted cards.
	/// </summary>
	public void HighlightValidCards () {
		Player player = gs.GetCurrentPlayer();
		for (int i = 0; i < player.activeCardObjects.Count; i++) {
			GameObject cardObject = player.activeCardObjects[i];
			CardController cardController = cardObject.GetComponent<CardController>();
			Card card = cardController.card;
			cardController.Highlight(false);
			if (card.phase == Defines.Phase.Reinforcements && stage == Defines.ReinforcementsPhaseStage.PlaceReinforcements) {
				cardController.Highlight(true);
			}
		}
		player.UpdateCards();
	}

	/// <summary>
	/// Marks source areas for redistribution: areas in a colony the player controls that hold the
	/// faction's units. The AI gets them in validRedistributeMapAreaList, humans get highlights.
	/// </summary>
	public void HighlightRedistributeCreateMapAreas (Color color) {
		Player player = gs.GetCurrentPlayer();
		MapArea.ClearAllHighlights();
		validRedistributeMapAreaList.Clear();
		List<MapArea> mapAreas = gc.GetMapAreas();
		foreach (MapArea mapArea in mapAreas) {
			if (gs.colonyControl[mapArea.colony] == player.side && mapArea.GetUnitTypeCount((Defines.UnitType)gs.playerOrder[gs.playerOrderIndex]) > 0) {
				int countInColony = 0;
				// Scans the colony for any of the player's faction units and stops at the first
				// area with a positive total.
				foreach (MapArea ma in mapAreas) {
					if (ma.colony == mapArea.colony) {
						countInColony += ma.GetUnitTypeCount((Defines.UnitType)player.faction);
						if (countInColony > 0) {
							break;
						}
					}
				}
				if (countInColony > 0) {
					if (player.isAI) {
						validRedistributeMapAreaList.Add(mapArea);
					} else {
						mapArea.SetHighlighted(true, color);
					}
				}
			}
		}
	}

	/// <summary>
	/// Called once the create panel is confirmed. It turns the panel selection into currentArmy and
	/// moves on to choosing a destination.
	/// </summary>
	public override void CreateArmy () {
		currentArmy = gc.CreateArmyFromPanel(selectedMapArea);
		gc.createArmyPanel.gameObject.SetActive(false);
		selectedMapArea = null;
		stage = Defines.ReinforcementsPhaseStage.RedistributeMoveArmy;
		UpdatePhase();
	}

	/// <summary>
	/// Destinations are every other area in the source area's colony. For humans the source is
	/// highlighted as selected and the destinations as selectable.
	/// </summary>
	public void HighlightMoveArmyMapAreas () {
		Player player = gs.GetCurrentPlayer();
		validRedistributeMapAreaList.Clear();
		if (!player.isAI) {
			MapArea.ClearAllHighlights();
			currentArmy.sourceMapArea.SetHighlighted(true, gc.mapColorSelected, false);
		}
		List<MapArea> mapAreas = gc.GetMapAreas();
		foreach (MapArea mapArea in mapAreas) {
			if (currentArmy.sourceMapArea.colony == mapArea.colony && mapArea != currentArmy.sourceMapArea) {
				if (player.isAI) {
					validRedistributeMapAreaList.Add(mapArea);
				} else {
					mapArea.SetHighlighted(true, gc.mapColorSelectable);
				}
			}
		}
	}

	/// <summary>
	/// Unplaced units go back where SetupPhase took them from, so none are lost when the turn ends
	/// early.
	/// </summary>
	public override void EndPhase () {
		if (fledUnitsToPlace > 0) {
			gc.fled.AddMapUnit(new MapUnit(gs.playerOrder[gs.playerOrderIndex], fledUnitsToPlace));
		}
		if (reinforcementsToPlace > 0) {
			gc.reinforcements.AddMapUnit(new MapUnit(gs.playerOrder[gs.playerOrderIndex], reinforcementsToPlace));
		}

		for (int i = 0; i < movedUnitsToRemove.Count; i++) {
			GameObject.Destroy(movedUnitsToRemove[i]);
		}
		spawnUnitList.Clear();
		gc.SetHelpText("", "");
		gs.currentPhase = Defines.Phase.Movement;
		gs.SetupCurrentPhase(true);
	}

	/// <summary>
	/// Places one unit, spending reinforcements before fled units. It reads index 0 of the
	/// last-placed lists, so those lists must be empty beforehand, as OnMapAreaClick ensures for
	/// human clicks.
	/// </summary>
	public void PlaceUnit (MapArea mapArea) {
		Player player = gs.GetCurrentPlayer();
		if (reinforcementsToPlace > 0) {
			reinforcementsToPlace--;
		} else {
			fledUnitsToPlace--;
		}
		lastMapUnitPlaced.Add(new MapUnit(gs.playerOrder[gs.playerOrderIndex], 1));
		mapArea.AddMapUnit(lastMapUnitPlaced[0]);
		lastUnitPlacedEvent.Add(new UnitPlacedEvent(player.faction, lastMapUnitPlaced[0].type, 1, mapArea));
		gs.AddEvent(lastUnitPlacedEvent[0]);
	}

	public override void OnMapAreaClick (MapArea mapArea) {
		Player player = gs.GetCurrentPlayer();
		if (stage == Defines.ReinforcementsPhaseStage.PlaceReinforcements) {
			if (!player.isAI) {
				// Undo covers only the latest placement, so the previous record is dropped.
				// undoType is decided before PlaceUnit changes the counters.
				lastPlacementMapArea.Clear();
				lastMapUnitPlaced.Clear();
				lastUnitPlacedEvent.Clear();
				gc.UndoEnabled(true);
				lastPlacementMapArea.Add(mapArea);
				if (reinforcementsToPlace > 0) {
					undoType = ReinforcementsUndoType.ReinforcementPlace;
				} else {
					undoType = ReinforcementsUndoType.FledPlace;
				}
				PlaceUnit(mapArea);
				UpdatePhase();
			}
		} else if (stage == Defines.ReinforcementsPhaseStage.Spawn) {
			lastPlacementMapArea.Clear();
			lastMapUnitPlaced.Clear();
			lastUnitPlacedEvent.Clear();
			undoType = ReinforcementsUndoType.SpawnPlacement;
			gc.UndoEnabled(true);
			// Any-city cards place every remaining spawn entry in the clicked area at once.
			// Otherwise each click places one unit of the current entry.
			lastSpawnIndex = spawnUnitListIndex;
			if (eventCard.allowAnyOccupiedCity) {
				while (spawnUnitListIndex < spawnUnitList.Count) {
					UnitSpawn unitSpawn = spawnUnitList[spawnUnitListIndex];
					lastPlacementMapArea.Add(mapArea);
					MapUnit mapUnitToAdd = new MapUnit(unitSpawn.mapUnit.side, unitSpawn.mapUnit.type, unitSpawn.mapUnit.count);
					mapArea.AddMapUnit(mapUnitToAdd);
					lastMapUnitPlaced.Add(mapUnitToAdd);
					UnitPlacedEvent unitPlacedEvent = new UnitPlacedEvent(player.faction, unitSpawn.mapUnit.type, unitSpawn.mapUnit.count, mapArea);
					lastUnitPlacedEvent.Add(unitPlacedEvent);
					gs.AddEvent(unitPlacedEvent);
					spawnUnitListIndex++;
				}
				stage = Defines.ReinforcementsPhaseStage.PlaceReinforcements;
			} else {
				UnitSpawn unitSpawn = spawnUnitList[spawnUnitListIndex];
				lastPlacementMapArea.Add(mapArea);
				MapUnit mapUnitToAdd = new MapUnit(unitSpawn.mapUnit.side, unitSpawn.mapUnit.type, 1);
				mapArea.AddMapUnit(mapUnitToAdd);
				lastMapUnitPlaced.Add(mapUnitToAdd);
				UnitPlacedEvent unitPlacedEvent = new UnitPlacedEvent(player.faction, unitSpawn.mapUnit.type, 1, mapArea);
				lastUnitPlacedEvent.Add(unitPlacedEvent);
				gs.AddEvent(unitPlacedEvent);
				// Worked example: with entries of 3 and 1 units, clicks 1 to 3 bring the first
				// count to 0 and move the index to 1. Click 4 moves it to 2, which equals the list
				// size, so placement resumes.
				unitSpawn.mapUnit.count--;
				if (unitSpawn.mapUnit.count <= 0) {
					spawnUnitListIndex++;
					if (spawnUnitListIndex >= spawnUnitList.Count) {
						stage = Defines.ReinforcementsPhaseStage.PlaceReinforcements;
					}
				}
			}
			UpdatePhase();
		} else if (stage == Defines.ReinforcementsPhaseStage.RedistributeCreateArmy && mapArea.highlighted) {
			selectedMapArea = mapArea;
			UpdatePhase();
		} else if (stage == Defines.ReinforcementsPhaseStage.RedistributeMoveArmy && mapArea.highlighted && mapArea != selectedMapArea) {
			// Redistribution moves cannot be undone, so undo is switched off before the move
			// starts.
			gc.UndoEnabled(false);
			undoType = null;
			StartCoroutine(MoveRedistributedUnits(mapArea));
		}
	}

	/// <summary>
	/// Animates the army through ProcessMovement, then commits each unit to the target by adding it
	/// as a regular unit and clearing its moving copy. Afterwards it returns to choosing another
	/// source area.
	/// </summary>
	public IEnumerator MoveRedistributedUnits (MapArea targetMapArea) {
		Player currentPlayer = gs.GetCurrentPlayer();
		MapArea.ClearAllHighlights();
		currentArmy.targetMapArea = targetMapArea;

		yield return StartCoroutine(gc.ProcessMovement(currentPlayer.side, Defines.CardSubType.LandMovement, currentArmy, MoveRedistributedUnitsCallback));

		for (int i = 0; i < currentArmy.units.Count; i++) {
			MapUnit unit = currentArmy.units[i];
			currentArmy.targetMapArea.AddMapUnit(unit);
			currentArmy.targetMapArea.RemoveMovingUnit(unit);
		}

		currentArmy = null;
		if (!currentPlayer.isAI) {
			gc.HideCancelButton();
			gc.currentArmyPanel.SetActive(false);
		}
		stage = Defines.ReinforcementsPhaseStage.RedistributeCreateArmy;
		UpdatePhase();
	}

	public void MoveRedistributedUnitsCallback (List<GameObject> movedUnitsToRemove) {
		this.movedUnitsToRemove.AddRange(movedUnitsToRemove);
	}

	public override void OnCardSelect (GameObject cardObject) {
	}
	
	public override void OnCardDeselect (GameObject cardObject) {
	}
	
	/// <summary>
	/// Only cards highlighted by HighlightValidCards can be used. All highlights are cleared and
	/// the card leaves the hand before its effect runs.
	/// </summary>
	public override void OnCardUse (GameObject cardObject) {
		CardController cardController = cardObject.GetComponent<CardController>();
		if (cardController.highlighted) {
			Player player = gs.GetCurrentPlayer();
			for (int i = 0; i < player.activeCardObjects.Count; i++) {
				GameObject activeCardObject = player.activeCardObjects[i];
				CardController activeCardController = activeCardObject.GetComponent<CardController>();
				activeCardController.Highlight(false);
			}
			player.cardsInHand.Remove(cardController.card);
			player.activeCardObjects.Remove(cardObject);
			StartCoroutine(UseCard(cardController, true));
		}
	}

	public override IEnumerator UseCard (CardController cardController, bool updatePhase) {
		Player player = gs.GetCurrentPlayer();
		// The UseCardEvent is logged before the card's effect. Undo of a card removes this one
		// event, plus undoEventCount more for Spawn cards.
		gs.AddEvent(new UseCardEvent(player.faction, cardController.card));

		yield return StartCoroutine(cardController.Use());

		// remove card from player
		GameObject.Destroy(cardController.gameObject);

		// Snapshots every area's units into tempMapUnits as clones. OnCancel diffs the current
		// units against this snapshot to log what the redistribution changed.
		if (cardController.card.subType == Defines.CardSubType.Redistribute) {
			isRedistributing = true;
			List<MapArea> mapAreas = gc.GetMapAreas();
			foreach (MapArea mapArea in mapAreas) {
				mapArea.tempMapUnits.Clear();
				for (int i = 0; i < mapArea.mapUnits.Count; i++) {
					mapArea.tempMapUnits.Add(ObjectCopier.Clone(mapArea.mapUnits[i]));
				}
			}
		}

		undoType = ReinforcementsUndoType.CardUsed;
		gc.UndoEnabled(true);

		if (updatePhase) {
			UpdatePhase();
		}
	}

	/// <summary>
	/// In the create stage with no area selected, cancel ends redistribution and returns to
	/// placement. With an area selected, it only closes the panel. In the move stage, it drops the
	/// army and goes back to picking a source.
	/// </summary>
	public override void OnCancel () {
		if (stage == Defines.ReinforcementsPhaseStage.RedistributeCreateArmy) {
			gc.HideCancelButton();
			if (selectedMapArea == null) {
				if (isRedistributing) {
					Player player = gs.GetCurrentPlayer();
					List<MapArea> mapAreas = gc.GetMapAreas();
					// First pass: for each unit group now present, it logs the change from the
					// snapshot, matched by side and type, or the whole count if the group is new.
					// For example, 3 in the snapshot and 5 now logs +2.
					foreach (MapArea mapArea in mapAreas) {
						for (int j = 0; j < mapArea.mapUnits.Count; j++) {
							MapUnit mapUnit1 = mapArea.mapUnits[j];
							bool found = false;
							for (int i = 0; i < mapArea.tempMapUnits.Count; i++) {
								MapUnit mapUnit2 = mapArea.tempMapUnits[i];
								if (mapUnit2.side == mapUnit1.side && mapUnit2.type == mapUnit1.type) {
									found = true;
									int countDiff = mapUnit1.count - mapUnit2.count;
									if (countDiff != 0) {
										gs.AddEvent(new RedistributeEvent(player.faction, mapUnit1.type, countDiff, mapArea));
									}
								}
							}
							if (!found) {
								gs.AddEvent(new RedistributeEvent(player.faction, mapUnit1.type, mapUnit1.count, mapArea));
							}
						}
					}
					// Second pass: groups in the snapshot that are now gone are logged as
					// negative. For example, 2 regulars in the snapshot and none now logs -2.
					foreach (MapArea mapArea in mapAreas) {
						for (int i = 0; i < mapArea.tempMapUnits.Count; i++) {
							bool found = false;
							MapUnit mapUnit1 = mapArea.tempMapUnits[i];
							for (int j = 0; j < mapArea.mapUnits.Count; j++) {
								MapUnit mapUnit2 = mapArea.mapUnits[j];
								if (mapUnit2.side == mapUnit1.side && mapUnit2.type == mapUnit1.type) {
									found = true;
									break;
								}
							}
							if (!found) {
								gs.AddEvent(new RedistributeEvent(player.faction, mapUnit1.type, -mapUnit1.count, mapArea));
							}
						}
					}
				}
				stage = Defines.ReinforcementsPhaseStage.PlaceReinforcements;
			} else {
				selectedMapArea = null;
				gc.createArmyPanel.gameObject.SetActive(false);
			}
			UpdatePhase();
		} else if (stage == Defines.ReinforcementsPhaseStage.RedistributeMoveArmy) {
			gc.HideCancelButton();
			gc.currentArmyPanel.SetActive(false);
			currentArmy = null;
			stage = Defines.ReinforcementsPhaseStage.RedistributeCreateArmy;
			UpdatePhase();
		}
	}

	/// <summary>
	/// Reverses the action recorded in undoType. Undo is switched off first, so only one step can
	/// be undone.
	/// </summary>
	public override void Undo () {
		gc.UndoEnabled(false);
		if (undoType == ReinforcementsUndoType.ReinforcementPlace || undoType == ReinforcementsUndoType.FledPlace) {
			if (undoType == ReinforcementsUndoType.ReinforcementPlace) {
				reinforcementsToPlace++;
			} else if  (undoType == ReinforcementsUndoType.FledPlace) {
				fledUnitsToPlace++;
			}
			lastPlacementMapArea[0].RemoveMapUnit(lastMapUnitPlaced[0]);
			gs.RemoveEvent(lastUnitPlacedEvent[0]);
		} else if (undoType == ReinforcementsUndoType.SpawnPlacement) {
			stage = Defines.ReinforcementsPhaseStage.Spawn;
			// In one-at-a-time mode, lastMapUnitPlaced holds one unit, so the index steps back one
			// only if the click advanced it. In any-city mode, it steps back by the number of
			// entries placed, for example from 2 back to 0.
			if (lastSpawnIndex != spawnUnitListIndex) {
				spawnUnitListIndex -= lastMapUnitPlaced.Count;
			}
			if (!eventCard.allowAnyOccupiedCity) {
				// In one-at-a-time mode, the single unit goes back to the entry's remaining count.
				spawnUnitList[spawnUnitListIndex].mapUnit.count++;
			}
			for (int i = lastMapUnitPlaced.Count - 1; i >= 0; i--) {
				lastPlacementMapArea[i].RemoveMapUnit(lastMapUnitPlaced[i]);
				gs.RemoveEvent(lastUnitPlacedEvent[i]);
			}
		} else if (undoType == ReinforcementsUndoType.CardUsed) {
			Player player = gs.GetCurrentPlayer();
			gs.RemoveEvents(1);
			// The branch follows eventCard.subType, so eventCard must be the card that was just
			// used.
			switch (eventCard.subType) {
				case Defines.CardSubType.Redistribute:
					isRedistributing = false;
					gc.HideCancelButton();
					break;
				case Defines.CardSubType.Spawn:
					gs.RemoveEvents(undoEventCount);
					if (eventCard.allowAnyOccupiedCity) {
						spawnUnitList.Clear();
					} else {
						UnitSpawn unitSpawn = null;
						// Rebuilds each spawn from a fresh clone of the card's list. Units that
						// came from Fled go back there, and only the rest are removed from the
						// target area. For example, 4 spawned with 1 from Fled returns 1 to Fled
						// and removes 3.
						for (int i = 0; i < eventCard.unitSpawnList.Length; i++) {
							unitSpawn = ObjectCopier.Clone(eventCard.unitSpawnList[i]);
							if (unitSpawn.addFled) {
								// The leading slash limits Find to a root-level object named Fled.
								MapArea fledMapArea = GameObject.Find("/Fled").GetComponent<MapArea>();
								int fledAmount = spawnUndoFledAdded[unitSpawn.mapUnit.type];
								fledMapArea.AddMapUnit(new MapUnit(player.side, unitSpawn.mapUnit.type, fledAmount));
								unitSpawn.mapUnit.count -= fledAmount;
							}
							
							MapArea mapAreaToChange = null;
							// Spawns aimed at Reinforcements were queued in spawnUnitList rather
							// than put on the map, so clearing the list undoes them.
							if (unitSpawn.mapArea == "Reinforcements") {
								spawnUnitList.Clear();
							} else {
								mapAreaToChange = gc.GetMapArea(unitSpawn.mapArea);
								mapAreaToChange.RemoveMapUnit(unitSpawn.mapUnit);
								mapAreaToChange.UpdateMapUnits();
								if (mapAreaToChange.defendersMoved) {
									StartCoroutine(gc.MoveWinningUnitsBackToCenter(gs, mapAreaToChange, mapAreaToChange.defendingSide));
								}
							}
						}
					}
					break;
			}
			stage = Defines.ReinforcementsPhaseStage.PlaceReinforcements;
			// The card goes back into the hand, and the cards are hidden and reshown to rebuild
			// their display.
			player.cardsInHand.Add(eventCard);
			player.HideCards();
			player.ShowCards();
		}
		UpdatePhase();
	}

	/// <summary>
	/// Optional parts are written with a has-flag. Map areas are stored by name, and Load resolves
	/// them again through gc.GetMapArea.
	/// </summary>
	public override void Save (ES2Writer writer) {
		writer.Write(reinforcementsToPlace, "reinforcementsPhase_reinforcementsToPlace");
		writer.Write(totalReinforcements, "reinforcementsPhase_totalReinforcements");
		writer.Write(fledUnitsToPlace, "reinforcementsPhase_fledUnitsToPlace");
		writer.Write(totalFledUnits, "reinforcementsPhase_totalFledUnits");
		writer.Write(mapAreasHighlighted, "reinforcementsPhase_mapAreasHighlighted");
		writer.Write(stage, "reinforcementsPhase_stage");
		bool hasEventCard = false;
		if (eventCard != null) {
			hasEventCard = true;
			writer.Write(eventCard, "reinforcementsPhase_eventCard");
		}
		writer.Write(hasEventCard, "reinforcementsPhase_hasEventCard");

		writer.Write(spawnUnitList, "reinforcementsPhase_spawnUnitList");
		writer.Write(spawnUnitListIndex, "reinforcementsPhase_spawnUnitListIndex");

		bool hasSelectedMapArea = false;
		if (selectedMapArea != null) {
			hasSelectedMapArea = true;
			writer.Write(selectedMapArea.name, "reinforcementsPhase_selectedMapArea");
		}
		writer.Write(hasSelectedMapArea, "reinforcementsPhase_hasSelectedMapArea");

		bool hasCurrentArmy = false;
		if (currentArmy != null) {
			hasCurrentArmy = true;
			writer.Write(currentArmy, "reinforcementsPhase_currentArmy");
		}
		writer.Write(hasCurrentArmy, "reinforcementsPhase_hasCurrentArmy");

		List<string> validReinforcementMapAreaNameList = new List<string>();
		for (int i = 0; i < validReinforcementMapAreaList.Count; i++) {
			validReinforcementMapAreaNameList.Add(validReinforcementMapAreaList[i].name);
		}
		writer.Write(validReinforcementMapAreaNameList, "reinforcementsPhase_validReinforcementMapAreaNameList");

		writer.Write(requiresControl, "reinforcementsPhase_requiresControl");
	}

	public override void Load (ES2Reader reader) {
		// SetupPhase took this turn's reinforcements from the pool again; the saved pool had them taken already
		if (totalReinforcements > 0)
			gc.reinforcements.AddMapUnit(new MapUnit(gs.playerOrder[gs.playerOrderIndex], totalReinforcements));
		reinforcementsToPlace = reader.Read<int>("reinforcementsPhase_reinforcementsToPlace");
		totalReinforcements = reader.Read<int>("reinforcementsPhase_totalReinforcements");
		fledUnitsToPlace = reader.Read<int>("reinforcementsPhase_fledUnitsToPlace");
		totalFledUnits = reader.Read<int>("reinforcementsPhase_totalFledUnits");
		mapAreasHighlighted = reader.Read<bool>("reinforcementsPhase_mapAreasHighlighted");
		stage = reader.Read<Defines.ReinforcementsPhaseStage>("reinforcementsPhase_stage");
		bool hasEventCard = reader.Read<bool>("reinforcementsPhase_hasEventCard");
		if (hasEventCard == true) {
			eventCard = reader.Read<Card>("reinforcementsPhase_eventCard");
			// Swaps the deserialized card for the deck's own instance with the same uid.
			eventCard = CardDeck.fullCardDeck.GetCardByUID(eventCard.uid);
		}
		spawnUnitList = reader.ReadList<UnitSpawn>("reinforcementsPhase_spawnUnitList");
		spawnUnitListIndex = reader.Read<int>("reinforcementsPhase_spawnUnitListIndex");
		bool hasSelectedMapArea = reader.Read<bool>("reinforcementsPhase_hasSelectedMapArea");
		if (hasSelectedMapArea == true) {
			string selectedMapAreaName = reader.Read<string>("reinforcementsPhase_selectedMapArea");
			selectedMapArea = gc.GetMapArea(selectedMapAreaName);
		}
		bool hasCurrentArmy = reader.Read<bool>("reinforcementsPhase_hasCurrentArmy");
		if (hasCurrentArmy == true) {
			currentArmy = reader.Read<Army>("reinforcementsPhase_currentArmy");
		}
		validReinforcementMapAreaList.Clear();
		List<string> validReinforcementMapAreaNameList = reader.ReadList<string>("reinforcementsPhase_validReinforcementMapAreaNameList");
		for (int i = 0; i < validReinforcementMapAreaNameList.Count; i++) {
			Debug.Log(gc.GetMapArea(validReinforcementMapAreaNameList[i]));
			validReinforcementMapAreaList.Add(gc.GetMapArea(validReinforcementMapAreaNameList[i]));
		}
		requiresControl = reader.Read<bool>("reinforcementsPhase_requiresControl");
	}

	
	/// <summary>
	/// The kinds of action that Undo can reverse, stored in undoType.
	/// </summary>
	public enum ReinforcementsUndoType {
		ReinforcementPlace,
		FledPlace,
		SpawnPlacement,
		CardUsed
	}
}

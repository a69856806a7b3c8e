using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MovementPhase : BasePhase
{
	public Card selectedCard;
	public MapArea selectedMapArea;
	public MapArea fixedTargetMapArea;
	public int totalMovementArmies;
	public int movementArmies;
	public int movementCount;
	public Defines.MovementPhaseStage stage;
	public Army currentArmy;
	public Card eventCard;
	public bool movementCardPicked;
	public List<Army> movedArmies = new List<Army>();
	public List<MapArea> validArmyCreateMapAreaList = new List<MapArea>();
	public List<MapArea> validArmyMoveMapAreaList = new List<MapArea>();
	private List<GameObject> movedUnitsToRemove = new List<GameObject>();
	private Army movingArmy = null;
	/// <summary>
	/// The value is null when nothing is undoable; otherwise it names what Undo reverts.
	/// </summary>
	public MovementUndoType? undoType;

	public enum MovementUndoType
	{
		Movement,
		CardUsed,
	}

	/// <summary>
	/// This is the most units a single boat army may carry, whatever the boat card says.
	/// </summary>
	public static int boatUnitLimit = 3;

	private MoveArmyEvent lastMoveArmyEvent;

	public override void Init(GameState gameState)
	{
		base.Init(gameState);
	}
	
	public override void SetupPhase(bool updatePhase)
	{
		gc.endPhaseButtonGlow.SetActive(false);

		Player player = gs.GetCurrentPlayer();
		
		selectedCard = null;
		selectedMapArea = null;
		stage = Defines.MovementPhaseStage.PickingMovementCard;
		totalMovementArmies = 0;
		movementArmies = 0;
		movementCount = 0;
		currentArmy = null;
		movedArmies.Clear();
		movementCardPicked = false;
		eventCard = null;
		movedUnitsToRemove.Clear();

		//If it's an AI player, tell the ai to init their phase
		if (player.isAI)
		{
			player.ai.InitMovementPhase();
		}

		//Save the game
		if (!player.isAI)
		{
			gc.saveGameController.Save(0, true);
		}
		gc.UndoEnabled(false);

		if (updatePhase)
		{
			this.UpdatePhase();
		}
	}
	
	public override void UpdatePhase()
	{
		gc.UpdateMapControlColors();
		
		Player player = gs.GetCurrentPlayer();

		//Always enable save button at start of phase
		gc.SaveEnabled(true);
		gc.AllyCardsEnabled(true);

		// The save button is enabled first and then turned off again for AI turns.
		if (player.isAI) {
			gc.SaveEnabled(false);
			gc.AllyCardsEnabled(false);
			gc.SetHelpText("Computer is playing...", string.Empty);
		}

		if (!player.isAI) {
			gc.endPhaseButton.interactable = false;
			gc.endPhaseButtonGlow.SetActive(false);
		}

		switch (stage) {
		case Defines.MovementPhaseStage.PickingMovementCard:
			MapArea.ClearAllHighlights();
			if (player.isAI) {
				StartCoroutine(player.ai.ProcessMovementPhase());
			} else {
				player.ShowCards();
				HighlightValidCards();
				gc.SetHelpText("Select a movement card", string.Empty);
				TutorialController.Instance.Show(Tutorial.TutorialFlags.PlayACard);
			}
			break;
		case Defines.MovementPhaseStage.MoveArmy:

			//Clear Any Highlighted Areas
			MapArea.ClearAllHighlights();

			if (!player.isAI) {
				player.HideCards();
			}

			//Highlight the valid areas to move the army to
			HighlightMoveArmyMapAreas(movementCount);

			if (!player.isAI) {
				gc.ShowCurrentArmyPanel(currentArmy);
				gc.SetHelpText("Select army destination", "Tap any of the highlighted green map areas.");
			} else {
				StartCoroutine(player.ai.ProcessMovementPhase());
			}
			// Each stage runs for both humans and AI. AI players act through ProcessMovementPhase
			// instead of highlights.
			break;
		case Defines.MovementPhaseStage.CreateArmy:
			if (selectedMapArea == null) {

				 if (gs.scenario.victoryType == Defines.VictoryType.VictoryPoints) {
				 	gs.CheckVictoryPointNeutral();
				 }
				
				if (!player.isAI) {
					player.ShowCards();
				
					HighlightValidCards();

					gc.endPhaseButton.interactable = true;
				}

				//Clear the valid map areas list as the map areas are no longer clickable
				validArmyCreateMapAreaList.Clear();
				
				//If we have moved all the armies, we can no longer click anywhere
				if (movementArmies <= 0) {
					
					//Clear any highlighted areas
					MapArea.ClearAllHighlights();
					
					if (!player.isAI) {
						gc.SetHelpText("All armies moved!", string.Empty);
						
						gc.endPhaseButtonGlow.SetActive(true);
					}
				} else {
					gc.endPhaseButtonGlow.SetActive(false);
					
					//Enable some/all of the map areas
					HighlightCreateArmyMapAreas(selectedCard, gc.mapColorSelectable);
					
					if (!player.isAI) {
						gc.SetHelpText("Select a green highlighted map area to create an army", "Armies to move: " + movementArmies + " (" + movementCount + " x " + selectedCard.subType.ToString().ToWords() + ")");
					}
				}
				
				if (player.isAI) {
					StartCoroutine(player.ai.ProcessMovementPhase());
				}
			} else {
				//Show army create panel and don't show cards thus eliminating any click event limiters
				if (!player.isAI) {
					player.HideCards();
				}

				if (!player.isAI) {
					gc.endPhaseButton.interactable = false;
					gc.endPhaseButtonGlow.SetActive(false);
					
					gc.ShowCancelButton("Cancel");
					gc.SetHelpText("Select army composition", "Drag sliders to the right to add units to the army.");
				}

				// The value stays 0 for land and warship cards. Only boat cards pass a cap,
				// boatUnitLimit, whatever boat number the card carries.
				int sliderLimit = 0;

				if (selectedCard.subType == Defines.CardSubType.BoatMovement) {
					//Regardless of the boat number of the card, we can only limit it to 3 boxes
					sliderLimit = boatUnitLimit;
				}

				if (!player.isAI) {
					gc.ShowArmyCreateDialog(selectedMapArea, sliderLimit, true);
				}
			}
			break;
		case Defines.MovementPhaseStage.Replace:
			player.HideCards();
			gc.ShowCancelButton("Cancel");
			// Builds text such as "Replace 2 A with 1 B and 1 C with 2 D", with one clause per
			// entry in unitReplaceList.
			string message = "Replace ";
			UnitReplace ur = null;

			for (int i = 0; i < eventCard.unitReplaceList.Length; i++) {
				if (i > 0) {
					message += " and ";
				}
				ur = eventCard.unitReplaceList[i];
				message += ur.oldUnit.count.ToString() + " " + ur.oldUnit.type;
				message += " with " + ur.newUnit.count.ToString() + " " + ur.newUnit.type;
			}

			gc.SetHelpText("Select a green highlighted map area to replace the army.", message);
			
			HighlightReplaceArmyMapAreas();
			break;	
		}
	}
	
	//Called when a movement card is selected
	public void HighlightValidCards()
	{
		Player player = gs.GetCurrentPlayer();
		
		//For each player card object
		for (int i = 0; i < player.activeCardObjects.Count; i++) {
			CardController cardController = player.activeCardObjects[i].GetComponent<CardController>();
			Card card = cardController.card;
			
			//Start by setting it false so when we update later all cards will be disabled
			cardController.Highlight(false);
			
			//If we haven't selected a card, we're in picking movement card mode
			if (selectedCard == null) {
				//If this card is a movement card...
				if (card.phase == Defines.Phase.Movement && card.type == Defines.CardType.Movement) {
					cardController.Highlight(true);
				} else {
					//This card is NOT a movement card, skip it
				}
			} else {
				//If we have already picked an event card just return out as we don't need to check for more valid ones
				if (eventCard != null) {
					continue;
				}
				
				if (card.phase == Defines.Phase.Movement && card.type == Defines.CardType.Event) {
					//If this is a movement bonus card and you're playing a boat card, skip it
					if (card.subType == Defines.CardSubType.MovementBonus && selectedCard.subType == Defines.CardSubType.BoatMovement) {
						continue;
					}
					
					//If this is an army bonus (not boat multiplier) card and your playing a warship movement, skip it
					if (card.subType == Defines.CardSubType.ArmyBonus && card.armyBonus > 0 && selectedCard.subType == Defines.CardSubType.WarshipMovement) {
						continue;
					}
					
					//If this is an ArmyBonus "multiplier" card and you're playing a boat movement
					if (card.subType == Defines.CardSubType.ArmyBonus && card.armyMultiplier > 0 && selectedCard.subType == Defines.CardSubType.BoatMovement) {
						continue;
					}
					
					//There is only one status bonus movement card and it is not valid for warship movements
					if (card.subType == Defines.CardSubType.StatusEffect && card.statusEffect == Defines.StatusEffect.MovementIgnoreEnemies && selectedCard.subType == Defines.CardSubType.WarshipMovement) {
						continue;
					}
					
					cardController.Highlight(true);
				}
			}
		}
		
		//Update the cards to move disabled ones into correct position
		player.UpdateCards();
	}
	
	//Call this method to highlight the map area from which you will move units from
	//The card will determine whether it's land, water or boat
	public void HighlightCreateArmyMapAreas(Card card, Color color)
	{
		Player player = gs.GetCurrentPlayer();

		validArmyCreateMapAreaList.Clear();

		//Clear all map area highlights
		MapArea.ClearAllHighlights();

		List<MapArea> mapAreas = gc.GetMapAreas();
		for (int i = 0; i < mapAreas.Count; i++) {			
			MapArea mapArea = mapAreas[i];

			//Land type move
			if (card.subType == Defines.CardSubType.LandMovement) {
				// AI players get no highlights; they read validArmyCreateMapAreaList instead.
				if (mapArea.GetUnitTypeCount((Defines.UnitType)gs.playerOrder[gs.playerOrderIndex]) > 0) {
					if (!player.isAI) {
						mapArea.SetHighlighted(true, color, true);
					} else {
						validArmyCreateMapAreaList.Add(mapArea);
					}
				}
			} else if (card.subType == Defines.CardSubType.WarshipMovement || card.subType == Defines.CardSubType.BoatMovement) {
				//If we have a fixed target mapArea, skip that area and don't allow it to be targetted
				if (fixedTargetMapArea == mapArea) continue;

				//Water type move
				//Also has to have water neighbours. Don't want to allow warships to be pushed into a small lake.
				if (mapArea.waterNeighbours.Count > 0 && mapArea.GetUnitTypeCount((Defines.UnitType)gs.playerOrder[gs.playerOrderIndex]) > 0) {
					if (!player.isAI) {
						mapArea.SetHighlighted(true, color, true);
					} else {
						validArmyCreateMapAreaList.Add(mapArea);
					}
				}

				//Note for boat type, we treat it the same as Water we just limit the quantity of units later
			} else {
				//Undefined card type
			}
		}
	}
	
	//Highlights valid areas to move a currently created army to
	//movementType is the current type of movement, as water/land can be mixed (eg. land, then water, or land, water, land)
	//mapArea is the current map area being highlighted or checked for its neighbours
	//movesRemaining is the recursive number of remaining moves. Will continue to call same function until this is 0
	public void HighlightMoveArmyMapAreas(int moves)
	{
		Player player = gs.GetCurrentPlayer();

		//Clear all map area highlights
		if (!player.isAI) {
			MapArea.ClearAllHighlights();
		}

		validArmyMoveMapAreaList.Clear();

		//Highlight this area
		if (!player.isAI) {
			currentArmy.sourceMapArea.SetHighlighted(true, gc.mapColorSelected, false);
		}

		if (selectedCard.subType == Defines.CardSubType.LandMovement) {
			// The same area is passed as both the current and the source area. This marks the
			// starting call, which does not count as a step.
			HighlightMovementMapAreaAndCheckNeighbours(Defines.MovementType.Land, currentArmy.sourceMapArea, currentArmy.sourceMapArea, moves);
		} else if (selectedCard.subType == Defines.CardSubType.WarshipMovement) {
			HighlightMovementMapAreaAndCheckNeighbours(Defines.MovementType.Water, currentArmy.sourceMapArea, currentArmy.sourceMapArea, moves);
		} else if (selectedCard.subType == Defines.CardSubType.BoatMovement) {
			//We're doing a boat movement, do the first move to water, check if fixed target has been set, otherwise highlight up to number of neighbours (1 or 2)
			if (fixedTargetMapArea != null) {
				if (!player.isAI) {
					fixedTargetMapArea.SetHighlighted(true, gc.mapColorSelectable, true);
				} else {
					validArmyMoveMapAreaList.Add(fixedTargetMapArea);
				}
			} else {
				HighlightMovementMapAreaAndCheckNeighbours(Defines.MovementType.Water, currentArmy.sourceMapArea, currentArmy.sourceMapArea, moves);
			}
		} else {
			//Undefined card type
		}
	}

	/// <summary>
	/// Recursive search that expands one step per call until movesRemaining reaches 0. For humans
	/// it highlights reachable areas; for AI it fills validArmyMoveMapAreaList.
	/// </summary>
	public void HighlightMovementMapAreaAndCheckNeighbours(Defines.MovementType movementType, MapArea mapArea, MapArea sourceMapArea, int movesRemaining)
	{
		Player player = gs.GetCurrentPlayer();
		bool hasEnemyUnits = false;

		//If this is the same mapArea as the source, don't increment moves remaining. Basically this is the first time only.
		if (mapArea == sourceMapArea) {
			//If we're an AI player, no need to highlight, we know what is legal immediately
			if (!player.isAI) {
				//Highlight this area
				if (!mapArea.highlighted) {
					mapArea.SetHighlighted(true, gc.mapColorSelected, false);
				}
			}
		} else if (mapArea.isUsed) {
			//Highlight this area ---- but only if it's in use
			//If we're an AI player, no need to highlight, we know what is legal immediately
			if (player.isAI) {
				if (!validArmyMoveMapAreaList.Contains(mapArea)) {
					validArmyMoveMapAreaList.Add(mapArea);
				}
			} else {
				//Highlight this area
				if (!mapArea.highlighted) {
					mapArea.SetHighlighted(true, gc.mapColorSelectable, true);
				}
			}
			
			if (!gs.activeStatusEffects.Contains(Defines.StatusEffect.MovementIgnoreEnemies)) {
				//If this area has enemy units, dont' check its neighbours
				for (int i = 0; i < mapArea.mapUnits.Count; i++) {
					// Neutral units always block further expansion, even when the current player's
					// side is Neutral.
					if (mapArea.mapUnits[i].side != player.side || mapArea.mapUnits[i].side == Defines.Side.Neutral) {
						hasEnemyUnits = true;
					}
				}
			}
		}
		
		//Check its neighbours
		if (movesRemaining > 0 && !hasEnemyUnits) {
			
			//Land movement
			if (movementType == Defines.MovementType.Land) {
				//Check land neighbours
				for (int i = 0; i < mapArea.landNeighbours.Count; i++) {
					//When we drill down and check further neighbours, always pass through sourceMapArea
					HighlightMovementMapAreaAndCheckNeighbours(movementType, mapArea.landNeighbours[i].GetComponent<MapArea>(), sourceMapArea, movesRemaining - 1);
				}
			}
			
			//Water movement
			if (movementType == Defines.MovementType.Water) {
				//Check water neighbours
				for (int i = 0; i < mapArea.waterNeighbours.Count; i++) {
					//When we drill down and check further neighbours, always pass through sourceMapArea
					HighlightMovementMapAreaAndCheckNeighbours(movementType, mapArea.waterNeighbours[i].GetComponent<MapArea>(), sourceMapArea, movesRemaining - 1);
				}
			}
		}
	}

	public void HighlightReplaceArmyMapAreas()
	{
		//Clear all map area highlights
		MapArea.ClearAllHighlights();

		List<MapArea> mapAreas = gc.GetMapAreas();
		for (int i = 0; i < mapAreas.Count; i++) {
			MapArea mapArea = mapAreas[i];

			bool highlight = true;
			
			for (int j = 0; j < eventCard.unitReplaceList.Length; j++) {
				UnitReplace ur = eventCard.unitReplaceList[j];

				//As soon as we find one of the unit replacements types has fewer than the old unit count, we set to false if we weren't already
				if (mapArea.GetUnitTypeCount(ur.oldUnit.type) < ur.oldUnit.count) {
					highlight = false;
				}
			}
			
			if (highlight) {
				mapArea.SetHighlighted(true, gc.mapColorSelectable, true);
			}
		}
	}

	//Called when all movements are complete and we want to move on to the next phase. This is called from new game, load game and end phase button routines
	public override void EndPhase()
	{
		//Move all the armies that have been moved
		for (int i = 0; i < movedArmies.Count; i++) {
			Army army = movedArmies[i];
			for (int j = 0; j < army.units.Count; j++) {
				MapUnit mapUnit = army.units[j];
				// Moved units stay in the target's moving list until the phase ends, which lets
				// Undo send them back. Here they become real units of the target.
				army.targetMapArea.AddMapUnit(mapUnit);
				army.targetMapArea.RemoveMovingUnit(mapUnit);
			}
		}
		movedArmies.Clear();

		//Remove all the moved units as we're done animating them
		for (int i = 0; i < movedUnitsToRemove.Count; i++) {
			// movedUnitsToRemove is not cleared here; SetupPhase clears it at the start of the
			// next movement phase.
			GameObject.Destroy(movedUnitsToRemove[i]);
		}

		MapArea.ClearAllHighlights();
		
		//Set the next phase
		gc.SetHelpText(string.Empty, string.Empty);
		gs.currentPhase = Defines.Phase.Battle;
		gs.SetupCurrentPhase(true);
	}
	
	//Called from OnArmyCreateFinish button
	public override void CreateArmy()
	{
		currentArmy = gc.CreateArmyFromPanel(selectedMapArea);
		
		//Hide the creator panel
		gc.createArmyPanel.gameObject.SetActive(false);
		
		CreateArmyDone();
	}
	
	//Called when an army has been created and you want to move back to the Create Army part of the Movement Phase
	public void CreateArmyDone()
	{
		selectedMapArea = null;
		
		stage = Defines.MovementPhaseStage.MoveArmy;
		UpdatePhase();
	}
	
	//Moves armies from one map area to another, either as part of normal movement or that of a card bonus move
	public void MoveCurrentArmyToMapArea(MapArea mapArea)
	{
		Player player = gs.GetCurrentPlayer();
		
		//Disable the undo button
		gc.UndoEnabled(false);
		
		currentArmy.targetMapArea = mapArea;
		
		gc.SetHelpText("Moving Army...", string.Empty);

		//If this is the first boat movement, this is the fixed target from now for all the remaining boats
		if (selectedCard.subType == Defines.CardSubType.BoatMovement) {
			fixedTargetMapArea = mapArea;
		}
		
		//Add this army to the list of moved armies and we'll process them all when the movement phase is ended
		movedArmies.Add(currentArmy);
		
		//Create a copy of the army as the SetupMoveArmy() method will animate removing the units from the map area, we still want the amry to animate their movement to the destination
		movingArmy = new Army();
		movingArmy.sourceMapArea = currentArmy.sourceMapArea;
		movingArmy.targetMapArea = currentArmy.targetMapArea;
		movingArmy.units = ObjectCopier.Clone(currentArmy.units);
		
		//Log the move event! Add this immediately so it doesn't matter what the AI is up while this coroutine is running
		lastMoveArmyEvent = new MoveArmyEvent(player.faction, currentArmy);
		gs.AddEvent(lastMoveArmyEvent);
		
		//Set the undo type
		undoType = MovementUndoType.Movement;
	
		//Clear the current army
		currentArmy = null;
		// The stage is set before the coroutine starts, so the UpdatePhase call in
		// ProcessMovementCallback returns to army creation.
		stage = Defines.MovementPhaseStage.CreateArmy;
		
		//Decrease the number of armies left
		movementArmies--;

		//Unlock achievements
		if (!player.isAI) {
			if (selectedCard.subType == Defines.CardSubType.WarshipMovement) {
				AchievementManager.Unlock (AchievementManager.highSeas);
			} else if (selectedCard.subType == Defines.CardSubType.BoatMovement) {
				AchievementManager.Unlock (AchievementManager.goneFishing);
			}
		}
		
		//Start movement, which also handles battle at the same time
		StartCoroutine(gc.ProcessMovement(player.side, selectedCard.subType, movingArmy, ProcessMovementCallback));
	}

	/// <summary>
	/// Collects the animation objects from one move so Undo or EndPhase can destroy them, then
	/// refreshes the phase.
	/// </summary>
	public void ProcessMovementCallback(List<GameObject> movedUnitsToRemove)
	{
		this.movedUnitsToRemove.AddRange(movedUnitsToRemove);
		UpdatePhase();
	}
	
	public override void OnMapAreaClick(MapArea mapArea)
	{
		Player player = gs.GetCurrentPlayer();
		
		// Only highlighted areas react, and never during an AI turn.
		if (mapArea.highlighted && !player.isAI) {
			if (stage == Defines.MovementPhaseStage.CreateArmy) {
				//Clear all map area highlights
				MapArea.ClearAllHighlights();
				
				//Shows the army creation panel
				selectedMapArea = mapArea;
				UpdatePhase();
			} else if (stage == Defines.MovementPhaseStage.MoveArmy && mapArea != currentArmy.sourceMapArea) {
				//Clear all map area highlights
				MapArea.ClearAllHighlights();
				
				//Hide the cancel button for the duration of this movement as we cannot cancel a movement
				gc.HideCancelButton();

				//Hide the current army panel
				gc.currentArmyPanel.SetActive(false);
				
				//No saving while an army is moving, it breaks things
				gc.SaveEnabled(false);
				
				//Perform the move
				MoveCurrentArmyToMapArea(mapArea);
			} else if (stage == Defines.MovementPhaseStage.Replace) {
				// Each replacement removes the old units, adds the new ones and logs one event.
				// undoType is then cleared, so the replacement cannot be undone.
				for (int i = 0; i < eventCard.unitReplaceList.Length; i++) {
					UnitReplace ur = eventCard.unitReplaceList[i];
					mapArea.RemoveMapUnit(ur.oldUnit);
					mapArea.AddMapUnit(ur.newUnit);
					gs.AddEvent(new UnitReplacedEvent(player.faction, ur.oldUnit.type, ur.newUnit.type, mapArea));
				}
				
				eventCard = null;
				undoType = null;
				
				stage = Defines.MovementPhaseStage.CreateArmy;
				
				gc.UndoEnabled(false);
				gc.HideCancelButton();
				
				UpdatePhase();
			}
		}
	}
	
	public override void OnCardSelect(GameObject cardObject)
	{
		CardController cardController = cardObject.GetComponent<CardController>();
		if (stage == Defines.MovementPhaseStage.PickingMovementCard && cardController.highlighted) {
			HighlightCreateArmyMapAreas(cardController.card, gc.mapColorSelected);
		}
	}

	public override void OnCardDeselect(GameObject cardObject)
	{
		CardController cardController = cardObject.GetComponent<CardController>();
		if (stage == Defines.MovementPhaseStage.PickingMovementCard && cardController.highlighted) {
			MapArea.ClearAllHighlights();
		}
	}
	
	public override void OnCardUse(GameObject cardObject)
	{
		CardController cardController = cardObject.GetComponent<CardController>();
		
		if (cardController.highlighted) {
			Player player = gs.GetCurrentPlayer();

			// Every card is unhighlighted before the coroutine starts, so no other card can be
			// used while this one resolves.
			for (int i = 0; i < player.activeCardObjects.Count; i++) {
				CardController activeCardController = player.activeCardObjects[i].GetComponent<CardController>();
				activeCardController.Highlight(false);
			}

			// The card leaves the hand here. Undo and cancel are the places that add it back.
			player.cardsInHand.Remove(cardController.card);
			player.activeCardObjects.Remove(cardObject);

			//Fire the card use logic coroutine
			StartCoroutine(UseCard(cardController, true));
		}
	}

	public override IEnumerator UseCard(CardController cardController, bool updatePhase = false)
	{
		Player player = gs.GetCurrentPlayer();

		//Log the card usage
		gs.AddEvent(new UseCardEvent(player.faction, cardController.card));
		
		yield return	StartCoroutine(cardController.Use());
		
		if (cardController.card.isTruce) {
			gs.UpdateTruceIndicators();
		}
		
		Destroy(cardController.gameObject);
		
		// Undo is offered only to human players, and only for the latest card used.
		if (!player.isAI) {
			gc.UndoEnabled(true);
			undoType = MovementUndoType.CardUsed;
		}
		
		if (updatePhase) {
			this.UpdatePhase();
		}
	}
	
	public override void OnCancel()
	{
		Player player = gs.GetCurrentPlayer();
		
		//The only valid Click event not on the map is the cancel button
		//Revert the "Move" state and wait for the next click event(s)
		if (stage == Defines.MovementPhaseStage.Replace) {
			gc.HideCancelButton();

			// Cancelling a replace returns the event card to the hand without touching any units.
			player.cardsInHand.Add(eventCard);
			eventCard = null;
			
			stage = Defines.MovementPhaseStage.CreateArmy;
			
			UpdatePhase();
		} else if (stage == Defines.MovementPhaseStage.CreateArmy) {
			gc.HideCancelButton();
			
			gc.createArmyPanel.gameObject.SetActive(false);
			selectedMapArea = null;
			
			UpdatePhase();
		} else if (stage == Defines.MovementPhaseStage.MoveArmy) {
			gc.HideCancelButton();
			//Hide the current army panel
			gc.currentArmyPanel.SetActive(false);
			
			// Dropping currentArmy discards the army before any move is made; its units were never
			// added to movedArmies.
			currentArmy = null;
			stage = Defines.MovementPhaseStage.CreateArmy;
			
			UpdatePhase();
		}
	}

	public override void Undo()
	{
		Player player = gs.GetCurrentPlayer();

		// A null undoType means there is nothing to undo, which is why a resolved replace clears
		// it.
		if (undoType == MovementUndoType.Movement) {			
			//Move the army back to where it's from
			Army army = movedArmies[movedArmies.Count - 1];
			movedArmies.RemoveAt(movedArmies.Count - 1);

			//If this is the last boat territory, we need to reset the fixedTargetMapArea
			if (selectedCard.subType == Defines.CardSubType.BoatMovement && movedArmies.Count == 0) {
				fixedTargetMapArea = null;
			}

			for (int i = 0; i < army.units.Count; i++) {
				army.targetMapArea.RemoveMovingUnit(army.units[i]);
				army.sourceMapArea.AddMapUnit(army.units[i]);
				
				// Pops one animation object from the tail for each unit in the army. This relies
				// on the latest callback having appended exactly one object per unit of this army.
				Destroy (movedUnitsToRemove[movedUnitsToRemove.Count - 1]);

				movedUnitsToRemove.RemoveAt(movedUnitsToRemove.Count - 1);
			}

			//Update the map units since we have removed array elements
			//If the targetMapArea is empty now, reset the defenders moved flag
			if (army.targetMapArea.GetUnitTypeCount(player.side) <= 0 && army.targetMapArea.movingUnits.Count <= 0) {
				army.targetMapArea.defendersMoved = false;
			}

			army.targetMapArea.UpdateMapUnits();

			movementArmies += 1;
			gs.RemoveEvent(lastMoveArmyEvent);
		} else if (undoType == MovementUndoType.CardUsed) {			
			// Drops the most recent event, which is the UseCardEvent that UseCard logged for this
			// card.
			gs.RemoveEvents(1);

			//This next operation isn't really buggy so much as it is unpredictable. Certain cards can be played 
			//before others. If undo is used after each card usage it gets messy figuring out how many armies
			//each card gave to you, then only remove to the number of armies that card gave when undo is clicked.
			//For example, two card are played, armies go from 5 to 8, undo is clicked, armies go to 5, then the second
			//card usage is undone removing those three from 5 to 2. 
			if (eventCard != null) {
				//When undoing a card, only undo the necessary quantity of armies for the event card type.
				//For example if you're undoing a card that had a movement bonus, but moved 5 armies with it, undo will leave those five armies
				switch (eventCard.subType) {
					case Defines.CardSubType.ArmyBonus:
						if (eventCard.armyBonus > 0) {
							//Normal army bonus contains an extra number of armies you get each time
							movementArmies -= eventCard.armyBonus;
						} else if (eventCard.armyMultiplier > 0) {
							// A multiplier card scaled the card's base armies, so undo removes
							// only the added share. For example, with totalMovementArmies 3 and a
							// multiplier of 2, armies went from 3 to 6, and undo removes (2 - 1) *
							// 3 = 3.
							movementArmies -= (eventCard.armyMultiplier - 1) * totalMovementArmies;
						}
						break;
					case Defines.CardSubType.MovementBonus:
						if (eventCard.movementBonus > 0) {
							movementCount -= eventCard.movementBonus;
						}
					break;
					case Defines.CardSubType.Replace:
						stage = Defines.MovementPhaseStage.CreateArmy;
						gc.HideCancelButton();
						break;
				}
				
				player.cardsInHand.Add(eventCard);
				
				stage = Defines.MovementPhaseStage.CreateArmy;
				eventCard = null;
			} else if (selectedCard != null) {
				switch (selectedCard.subType) {
				case Defines.CardSubType.LandMovement:
				case Defines.CardSubType.BoatMovement:
				case Defines.CardSubType.WarshipMovement:
						// Undoing the movement card itself zeroes every count derived from it,
						// whatever event cards added afterwards.
						movementArmies = 0;		//Don't want to have given them any armies
						totalMovementArmies = 0;
						movementCount = 0;		//Don't want to have moved
						movementCardPicked = true;	//Done for restoring the stage variable
					break;
				} 

				//Add the card back to the players hand
				player.cardsInHand.Add(selectedCard);
				
				stage = Defines.MovementPhaseStage.PickingMovementCard;
				selectedCard = null;
			}
			
			//Always do this part. All cards will come back from all situations above
			player.HideCards();
			player.ShowCards();
		}

		//Disable the undo button
		gc.UndoEnabled(false);
		
		//We must call this after manipulating the undo type clears
		UpdatePhase();
	}

	public override void Save(ES2Writer writer)
	{
		// Optional values are written only when present, with a flag saying whether they exist.
		// Load reads the flag first and skips the value when it is absent.
		bool hasSelectedCard = false;
		if (selectedCard != null) {
			hasSelectedCard = true;
			writer.Write<Card>(selectedCard, "movementPhase_selectedCard");
		}
		writer.Write<bool>(hasSelectedCard, "movementPhase_hasSelectedCard");
		
		bool hasMapArea = false;
		if (selectedMapArea != null) {
			hasMapArea = true;
			// Map areas are stored by name and looked up again on load.
			writer.Write<string>(selectedMapArea.name, "movementPhase_selectedMapArea");
		}
		writer.Write<bool>(hasMapArea, "movementPhase_hasSelectedMapArea");
		
		bool hasFixedTargetMapArea = false;
		if (fixedTargetMapArea != null) {
			hasFixedTargetMapArea = true;
			writer.Write<string>(fixedTargetMapArea.name, "movementPhase_fixedTargetMapArea");
		}
		writer.Write<bool>(hasFixedTargetMapArea, "movementPhase_hasFixedTargetMapArea");
		
		writer.Write<int>(totalMovementArmies, "movementPhase_totalMovementArmies");
		writer.Write<int>(movementArmies, "movementPhase_movementArmies");
		writer.Write<int>(movementCount, "movementPhase_movementCount");
		writer.Write<Defines.MovementPhaseStage>(stage, "movementPhase_stage");
		
		bool hasCurrentArmy = false;
		if (currentArmy != null) {
			hasCurrentArmy = true;
			writer.Write<Army>(currentArmy, "movementPhase_currentArmy");
		}
		writer.Write<bool>(hasCurrentArmy, "movementPhase_hasCurrentArmy");
		
		bool hasEventCard = false;
		if (eventCard != null) {
			hasEventCard = true;
			writer.Write<Card>(eventCard, "movementPhase_eventCard");
		}
		writer.Write<bool>(hasEventCard, "movementPhase_hasEventCard");
		
		//validArmyCreateMapAreaList and validArmyMoveMapAreaList don't need saving, will get updated on load.
		
		writer.Write<Army>(movedArmies, "movementPhase_movedArmies");
	}

	public override void Load(ES2Reader reader)
	{
		//Read in dynamic data now
		bool hasSelectedCard = reader.Read<bool>("movementPhase_hasSelectedCard");
		if (hasSelectedCard) {
			selectedCard = reader.Read<Card>("movementPhase_selectedCard");
			// The deserialized card is swapped for the deck's own instance with the same uid, so
			// identity checks against deck cards keep working.
			selectedCard = CardDeck.fullCardDeck.GetCardByUID(selectedCard.uid);
		}
		
		bool hasSelectedMapArea = reader.Read<bool>("movementPhase_hasSelectedMapArea");
		if (hasSelectedMapArea) {
			string mapAreaName = reader.Read<string>("movementPhase_selectedMapArea");
			selectedMapArea = gc.GetMapArea(mapAreaName);
		}
		
		bool hasFixedTargetMapArea = reader.Read<bool>("movementPhase_hasFixedTargetMapArea");
		if (hasFixedTargetMapArea) {
			string mapAreaName = reader.Read<string>("movementPhase_fixedTargetMapArea");
			fixedTargetMapArea = gc.GetMapArea(mapAreaName);
		}
		
		totalMovementArmies = reader.Read<int>("movementPhase_totalMovementArmies");
		movementArmies = reader.Read<int>("movementPhase_movementArmies");
		movementCount = reader.Read<int>("movementPhase_movementCount");
		stage = reader.Read<Defines.MovementPhaseStage>("movementPhase_stage");
		
		bool hasCurrentArmy = reader.Read<bool>("movementPhase_hasCurrentArmy");
		if (hasCurrentArmy) {
			currentArmy = reader.Read<Army>("movementPhase_currentArmy");
		}
		
		bool hasEventCard = reader.Read<bool>("movementPhase_hasEventCard");
		if (hasEventCard) {
			eventCard = reader.Read<Card>("movementPhase_eventCard");
			eventCard = CardDeck.fullCardDeck.GetCardByUID(eventCard.uid);
		}
		
		// Only the fields written in Save survive a load. undoType, lastMoveArmyEvent and the
		// animation objects are not restored here.
		movedArmies = reader.ReadList<Army>("movementPhase_movedArmies");
	}
}

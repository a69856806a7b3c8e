/*
 * Runs a phase in which each player, in turn order, places a scenario-set number of extra units
 * into map areas their side already holds. SetupPhase reads the current faction's count, collects
 * the occupied areas and saves the game for human players. UpdatePhase then either highlights
 * those areas for a human or starts the AI coroutine, and it enables ending the phase once the
 * count reaches zero. Each click places one unit and allows a single-step undo. After the last
 * player, EndPhase builds the reinforcement stockpile from the units not on the map and ends the
 * round.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AdditionalUnitsPhase : BasePhase
{
	/// <summary>
	/// PlaceUnit lowers this and Undo raises it. UpdatePhase treats zero as the end of placement.
	/// </summary>
	public int unitsToPlace;
	public int totalUnits;
	/// <summary>
	/// Stops UpdatePhase from redrawing highlights after every placement. Undo clears it so the
	/// highlights are drawn again.
	/// </summary>
	public bool mapAreasHighlighted;
	public List<MapArea> validPlacementList = new List<MapArea>();
	/// <summary>
	/// Holds only the latest placement, so Undo can revert one unit. It is null when there is
	/// nothing to undo.
	/// </summary>
	public MapArea lastPlacementMapArea;
	public UnitPlacedEvent lastUnitPlacedEvent;

	public override void Init (GameState gameState)
	{
		base.Init (gameState);
	}

	public override void SetupPhase (bool updatePhase)
	{
		gc.endPhaseButtonGlow.SetActive (false);

		Player player = gs.GetCurrentPlayer ();
		mapAreasHighlighted = false;
		
		// set # of units available to place
		for (int i = 0; i < gs.scenario.additionalUnits.Count; i++) {
			if (gs.scenario.additionalUnits [i].faction == gs.playerOrder [gs.playerOrderIndex]) {
				unitsToPlace = gs.scenario.additionalUnits [i].count;
				break;
			}
		}
		totalUnits = unitsToPlace;
		
		validPlacementList.Clear ();
		List<MapArea> mapAreas = gc.GetMapAreas ();
		for (int i = 0; i < mapAreas.Count; i++) {
			MapArea mapArea = mapAreas [i];
			// The list is built once per turn from areas holding units of the player's side.
			if (mapArea.GetUnitTypeCount (player.side) > 0) {
				validPlacementList.Add (mapArea);
			}
		}

		if (player.isAI) {
			player.ai.InitAdditionalUnitsPhase ();
		}

		if (!player.isAI) {
			// Human turns are saved here, before any unit is placed.
			gc.saveGameController.Save (0, true);
		}

		gc.UndoEnabled (false);
		lastPlacementMapArea = null;

		if (updatePhase) {
			UpdatePhase ();
		}	
	}

	public override void UpdatePhase ()
	{
		gc.UpdateMapControlColors ();

		Player player = gs.GetCurrentPlayer ();

		gc.SaveEnabled (true);
		gc.AllyCardsEnabled (true);

		if (player.isAI) {
			gc.SetHelpText ("Computer is playing...", String.Empty);
			gc.SaveEnabled (false);
			gc.AllyCardsEnabled (false);
		} else {
			TutorialController.Instance.Show(Tutorial.TutorialFlags.AdditionalUnits);
		}

		// This branch covers both a finished placement and a faction that started with nothing to
		// place.
		if (unitsToPlace == 0) {
			MapArea.ClearAllHighlights ();
			if (player.isAI) {
				StartCoroutine (player.ai.ProcessAdditionalUnitsPhase ());
			} else {
				gc.SetHelpText ("All additional units placed", string.Empty);
				TutorialController.Instance.Show (Tutorial.TutorialFlags.EndTurn);
				gc.endPhaseButton.interactable = true;
				gc.endPhaseButtonGlow.SetActive(true);
			}
			return;
		}
		
		gc.endPhaseButton.interactable = false;
		gc.endPhaseButtonGlow.SetActive (false);

		if (!player.isAI) {
			gc.SetHelpText (unitsToPlace + " additional units available.", 
		                "Place units in any occupied map area highlighted green.");
		}
		
		// Highlights are drawn once per turn, or again after an undo.
		if (!player.isAI && !mapAreasHighlighted) {
			MapArea.ClearAllHighlights ();
			foreach (MapArea mapArea in validPlacementList) {
				mapArea.SetHighlighted (true, gc.mapColorSelectable, true);
			}
			mapAreasHighlighted = true;
		} 
		
		if (player.isAI) {
			StartCoroutine (player.ai.ProcessAdditionalUnitsPhase ());
		}
	}

	public override void EndPhase ()
	{
		gc.SetHelpText (string.Empty, string.Empty);
		gs.playerOrderIndex++;
		// With three factions in playerOrder, indexes 0, 1 and 2 each get a turn. Reaching 3
		// closes the phase.
		if (gs.playerOrderIndex >= gs.playerOrder.Count) {
			// end of additional units phase, build reinforcements and end the round
			CreateReinforcementStockpile ();
			gs.EndGameRound ();
		} else {
			// go to next player's additional units phase
			gs.SetupCurrentPhase (true);
		}
	}
	
	public override void OnMapAreaClick (MapArea mapArea)
	{
		Player player = gs.GetCurrentPlayer ();
		if (!player.isAI) {
			PlaceUnit (mapArea);
			lastPlacementMapArea = mapArea;
			gc.UndoEnabled (true);
			UpdatePhase ();
		}
	}
	
	public override void OnCardSelect (GameObject cardObject)
	{
	}

	public override void OnCardDeselect (GameObject cardObject)
	{
	}
	
	public override void OnCardUse (GameObject cardObject)
	{
	}

	public override void OnCancel ()
	{
	}
	
	public override void CreateArmy ()
	{
	}

	public void PlaceUnit (MapArea mapArea)
	{
		Player player = gs.GetCurrentPlayer ();
		unitsToPlace--;
		mapArea.AddMapUnit (new MapUnit (gs.playerOrder [gs.playerOrderIndex], 1));
		// The faction value is cast directly to a unit type, matching the unit added on the line
		// above.
		lastUnitPlacedEvent = new UnitPlacedEvent (player.faction, (Defines.UnitType)player.faction, 1, mapArea);
		gs.AddEvent (lastUnitPlacedEvent);

	}

	public void CreateReinforcementStockpile ()
	{
		List<MapArea> mapAreas = gc.GetMapAreas ();
		// Starts from the per-type table in MapUnit.max and subtracts map totals from it. For
		// example, a type with 20 in the table and 14 on the map leaves 6 as reinforcements.
		Dictionary<Defines.UnitType, int> reinforcementsToAssign = ObjectCopier.Clone (MapUnit.max);

		// remove total unit counts of each type on the map, to get the reinforcement pool
		for (int i = 0; i < mapAreas.Count; i++) {
			// Faction indexes are used as unit types, the same pairing PlaceUnit uses.
			for (int j = 0; j < Enum.GetNames (typeof(Defines.Faction)).Length; j++) {
				int unitCount = mapAreas [i].GetUnitTypeCount ((Defines.UnitType)j);
				if (unitCount > 0) {
					reinforcementsToAssign [(Defines.UnitType)j] -= unitCount;
				}
			}
		}
		
		// assign reinforcements, based on remaining types
		for (int faction = 0; faction < Enum.GetNames (typeof(Defines.Faction)).Length; faction++) {
			gc.reinforcements.AddMapUnit (new MapUnit ((Defines.Faction)faction, reinforcementsToAssign [(Defines.UnitType)faction]));
		}
	}
	
	public override void Undo ()
	{
		unitsToPlace++;
		// Removes the single unit that PlaceUnit added to the last clicked area.
		lastPlacementMapArea.RemoveMapUnit (new MapUnit (gs.playerOrder [gs.playerOrderIndex], 1));
		lastPlacementMapArea = null;
		gs.RemoveEvent (lastUnitPlacedEvent);
		
		gc.UndoEnabled (false);
		// Forces a redraw, since the highlights were cleared when the count reached zero.
		mapAreasHighlighted = false;
		UpdatePhase ();
	}
	
	public override void Save (ES2Writer writer)
	{
		// Load reads back the same two keys, so the key names must match in both methods.
		writer.Write (unitsToPlace, "additionalUnitsPhase_unitsToPlace");
		writer.Write (totalUnits, "additionalUnitsPhase_totalUnits");
	}
	
	public override void Load (ES2Reader reader)
	{
		unitsToPlace = reader.Read<int> ("additionalUnitsPhase_unitsToPlace");
		totalUnits = reader.Read<int> ("additionalUnitsPhase_totalUnits");
	}
}

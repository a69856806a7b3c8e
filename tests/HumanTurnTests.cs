/*
 * Drives a human player's turn through GameRun by sending the same input lines a user types, each
 * naming a scene object and a handler, then checking three things: what the host prints for named
 * objects, the live MapArea components, and the static GameState with its phase objects and event
 * history. Each test builds its run inside a using block, and the GameRun constructor clears
 * GameState.currentGameState, so the helpers below only read the game of the run that is currently
 * open. The assembly turns off test parallelization, so runs never overlap on that shared static
 * state. Several tests open two or three runs one after another, each with its own seed. The seed
 * fixes the dealt cards and the dice, so the unit counts in the assertions hold only for the seed
 * each test names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// A human player's turn through the host's input lines: each phase, the cards of each kind, battles, cancel and
// undo. Most games are 1775 (Short) with all four factions human, so that the seed alone decides the turn order
// and the hands; the seed's first faction and its cards are named where the game starts.
public class HumanTurnTests
{
	/// <summary>
	/// Opens a new game on the 1775 Short scenario and sets every Army value to 0, which leaves all
	/// four factions human (the first test sets 1 for the AI factions). It then starts the game,
	/// closes the scenario info and clicks the faction button, so the first faction is ready to act
	/// in its first phase.
	/// </summary>
	static readonly string[] shortGame = {
		"MainMenu NewGame", "set NewGamePanel/Scenario1775Short true",
		"set ArmyBritishRegulars 0", "set ArmyLoyalistMilitia 0", "set ArmyContinentalArmy 0", "set ArmyPatriotMilitia 0",
		"NewGamePanel StartGame", "ScenarioInfoPanel OnClose", "click FactionChangeButton" };

	/// <summary>
	/// Unless the caller passes its own prefs, the run starts as for a player who has seen every
	/// tutorial panel. The caller owns the returned run and must dispose it.
	/// </summary>
	static GameRun ShortGame(int seed, Dictionary<string, int> prefs = null)
	{
		GameRun run = new GameRun(seed, null, prefs ?? GameRun.TutorialsSeen());
		run.Run(shortGame);
		return run;
	}

	/// <summary>
	/// Reads the static current game, so it is only meaningful after a run has started a game and
	/// before the next GameRun resets it to null.
	/// </summary>
	static GameState Game { get { return GameState.currentGameState; } }

	/// <summary>
	/// Looks up a map area by its game object name, such as Boston. The panels show the colony
	/// instead, so Boston appears as "Massachusetts" in CreateArmyPanel.
	/// </summary>
	static MapArea Area(string name) { return GameRun.Find<MapArea>(name); }

	static int Units(string area, Defines.UnitType type) { return Area(area).GetUnitTypeCount(type); }

	/// <summary>
	/// Counts units of one type that are moving into the area for a side. After a move, these units
	/// show here while the area's plain count stays unchanged. They join the plain count only when
	/// the movement phase ends (Providence 0 moving and 5 placed after EndPhaseButton).
	/// </summary>
	static int Moving(string area, Defines.UnitType type, Defines.Side side) { return Area(area).GetUnitTypeMovingCount(type, side); }

	/// <summary>
	/// Sorted by name so it compares directly with the ordered arrays in the assertions. It is
	/// empty when no area is highlighted.
	/// </summary>
	static string[] Highlighted() { return Game.gc.GetMapAreas().Where(a => a.highlighted).Select(a => a.name).OrderBy(n => n).ToArray(); }

	/// <summary>
	/// Uses activeInHierarchy, so an object under an inactive parent also counts as inactive. Names
	/// can be paths such as "BR09(Clone)/Tick(Clone)".
	/// </summary>
	static bool Active(string name) { return HexWar.Host.Host.Find(name).activeInHierarchy; }

	/// <summary>
	/// A direct cast of the current phase's object, so asking for the wrong phase type throws
	/// instead of returning null.
	/// </summary>
	static T Phase<T>() where T : BasePhase { return (T)Game.phaseLookup[Game.currentPhase]; }

	/// <summary>
	/// Keeps the history's order. An undone step drops its event, which is why MoveArmyEvent is
	/// empty after the undone move.
	/// </summary>
	static List<T> Events<T>() where T : BaseEvent { return Game.events.OfType<T>().ToList(); }

	// Plays the open battle as its users would: rolls when the roll button shows, declines command decisions and
	// takes the first unit offered on the hit selector, until the battle panel closes.
	static void FightBattle(GameRun run)
	{
		// The loop is capped at 100 steps, so a battle that never closes fails the final assertion
		// instead of hanging. The buttons are checked in a fixed order (roll, then command
		// decision, then hit selector), and the first one showing is pressed.
		BattlePanelController panel = GameRun.Find<BattlePanelController>("BattlePanel");
		for (int i = 0; i < 100 && panel.gameObject.activeInHierarchy; i++)
		{
			// A name without a "#n" suffix picks the first object of that name, so the hit
			// selector always takes its first icon; "#2" elsewhere picks the second.
			if (panel.rollDiceButton.activeInHierarchy) run.Run("BattlePanel OnRollDiceClick");
			else if (panel.commandDecisionDoneButton.activeInHierarchy) run.Run("BattlePanel OnCommandDecisionsDoneClick");
			else if (panel.hitSelector.activeInHierarchy) run.Run("HitSelectorIcon(Clone) OnClick");
			else Assert.Fail("the battle waits on no button: " + Game.gc.helpText2.text);
		}
		Assert.False(panel.gameObject.activeInHierarchy);
	}

	// ---------------------------------------------------------------------------------------------------------------
	// The jobs

	[Fact]
	public void AdditionalUnitsArePlacedOnHighlightedAreasOneClickAtATime()
	{
		// 1775, seed 6: British Regulars (human) place first, then Loyalist Militia (AI), then Continental Army (human).
		using (GameRun run = new GameRun(6, null, GameRun.TutorialsSeen()))
		{
			// Seed 6 with no scenario line, and Loyalist Militia and Patriot Militia set to 1 so
			// that they play as AI.
			run.Run("MainMenu NewGame", "set ArmyBritishRegulars 0", "set ArmyLoyalistMilitia 1", "set ArmyContinentalArmy 0",
				"set ArmyPatriotMilitia 1", "NewGamePanel StartGame", "ScenarioInfoPanel OnClose");
			Assert.Contains("FactionNameText: \"British Regulars\"", run.Show("FactionChangeButton"));
			run.Run("click FactionChangeButton");
			// Clicking the faction button hides it and begins the placement. The highlights are
			// every area holding a unit of the British side.
			Assert.False(Active("FactionChangeButton"));
			Assert.Contains("2 additional units available.", run.Show("GameController"));
			Assert.Equal(Game.gc.GetMapAreas().Where(a => a.GetUnitTypeCount(Defines.Side.British) > 0).Select(a => a.name).OrderBy(n => n), Highlighted());

			// Each click on a highlighted area adds one British Regular and lowers the count:
			// Boston goes from 5 to 6 and 2 available becomes 1. Undo brings Boston back to 5.
			// With nothing left to undo, the undo button is no longer interactable.
			run.Run("click Boston");
			Assert.Contains("units British 6 x British Regulars", run.Show("Boston"));
			Assert.Contains("1 additional units available.", run.Show("GameController"));
			run.Run("UndoButton Click");
			Assert.Contains("units British 5 x British Regulars", run.Show("Boston"));
			Assert.Contains("not interactable", run.Show("UndoButton"));

			// Worcester holds no British unit and is not highlighted, so that click places
			// nothing. The two units go to Boston (5 to 6) and Quebec (3 to 4), after which no
			// area stays highlighted.
			run.Run("click Worcester", "click Boston", "click Quebec", "click Boston");
			Assert.Equal(0, Units("Worcester", Defines.UnitType.BritishRegulars));
			Assert.Equal(6, Units("Boston", Defines.UnitType.BritishRegulars));
			Assert.Equal(4, Units("Quebec", Defines.UnitType.BritishRegulars));
			Assert.Contains("All additional units placed", run.Show("GameController"));
			Assert.Empty(Highlighted());

			// Ending the phase passes over the AI Loyalist Militia to the next human faction,
			// Continental Army. The game is still in the AdditionalUnits phase, and the British
			// placements stay.
			run.Run("EndPhaseButton Click");
			Assert.Contains("FactionText: \"Continental Army\"", run.Show("GameController"));
			Assert.Contains("FactionNameText: \"Continental Army\"", run.Show("FactionChangeButton"));
			Assert.Equal(Defines.Phase.AdditionalUnits, Game.currentPhase);
			Assert.Equal(6, Units("Boston", Defines.UnitType.BritishRegulars));
		}
	}

	[Fact]
	public void ReinforcementsArePlacedAndASpawnCardIsPlayedAndUndone()
	{
		// Seed 26: British Regulars first, holding BR09 (2 British Regulars into Quebec) and BR10 (3 Hessians).
		using (GameRun run = ShortGame(26))
		{
			// Three units come from the reinforcement pool and none from the fled pool. They may
			// go only on the four highlighted areas.
			Assert.Contains("3 units available. (3 reinforcements, 0 fled units)", run.Show("GameController"));
			Assert.Equal(new[] { "Halifax", "Montreal", "Quebec", "Savannah" }, Highlighted());
			run.Run("click Quebec");
			Assert.Equal(4, Units("Quebec", Defines.UnitType.BritishRegulars));
			run.Run("UndoButton Click");
			Assert.Equal(3, Units("Quebec", Defines.UnitType.BritishRegulars));

			// Clicking the card selects it and shows its glow and tick. The tick plays it: Quebec
			// goes from 3 to 5, and the card leaves players[0]'s hand. Undo restores both the
			// units and the card.
			run.Run("BR09(Clone) OnClick");
			Assert.True(GameRun.Find<CardController>("CardHand/BR09(Clone)").highlighted);
			Assert.True(Active("BR09(Clone)/CardGlowPrefab(Clone)"));
			Assert.True(Active("BR09(Clone)/Tick(Clone)"));
			run.Run("Tick(Clone) OnTickClick");
			Assert.Equal(5, Units("Quebec", Defines.UnitType.BritishRegulars));
			Assert.DoesNotContain(Game.players[0].cardsInHand, c => c.uid == "BR09");
			run.Run("UndoButton Click");
			Assert.Equal(3, Units("Quebec", Defines.UnitType.BritishRegulars));
			Assert.Contains("BR09(Clone)", run.Show("CardHand"));

			// The cross drops the selection without playing the card. Played afterwards, BR10 asks
			// first for its 3 Hessians, which go on the same highlighted areas (2 on Halifax, 1 on
			// Savannah).
			run.Run("BR10(Clone) OnClick", "Cross(Clone) OnCrossClick");
			Assert.False(Game.players[0].selectedCard != null);
			run.Run("BR10(Clone) OnClick", "Tick(Clone) OnTickClick");
			Assert.Contains("Add 3 Hessians reinforcements", run.Show("GameController"));
			run.Run("click Halifax", "click Halifax", "click Savannah");
			Assert.Equal(2, Units("Halifax", Defines.UnitType.Hessians));
			Assert.Equal(1, Units("Savannah", Defines.UnitType.Hessians));
			// The phase's own 3 reinforcements come only after the card's units, taking Quebec
			// from 3 to 6.
			run.Run("click Quebec", "click Quebec", "click Quebec");
			Assert.Equal(6, Units("Quebec", Defines.UnitType.BritishRegulars));
			Assert.Contains("All reinforcements and fled units placed", run.Show("GameController"));

			run.Run("EndPhaseButton Click");
			Assert.Equal(Defines.Phase.Movement, Game.currentPhase);
			Assert.Contains("Select a movement card", run.Show("GameController"));
		}
	}

	[Fact]
	public void ArmiesMoveUpToTheCardsCountAndIntoEnemiesWithCancelAndUndo()
	{
		// Seed 2: British Regulars first, holding BR03 (3 armies, 1 land area each).
		using (GameRun run = ShortGame(2))
		{
			// Puts the 3 reinforcements on Quebec to reach the movement phase. Selecting BR03
			// already highlights Boston before the tick plays it.
			run.Run("click Quebec", "click Quebec", "click Quebec", "EndPhaseButton Click");
			run.Run("BR03(Clone) OnClick");
			Assert.Contains("Boston", Highlighted());
			run.Run("Tick(Clone) OnTickClick");
			Assert.Contains("Armies to move: 3 (1 x Land Movement)", run.Show("GameController"));

			// Cancel closes the army panel and keeps Boston selectable. The slider starts at 1,
			// and the panel names the colony.
			run.Run("click Boston", "CancelButton OnClick");
			Assert.False(Active("CreateArmyPanel"));
			Assert.Contains("Boston", Highlighted());
			run.Run("click Boston");
			string panel = run.Show("CreateArmyPanel");
			Assert.Contains("MapAreaText: \"Massachusetts\"", panel);
			Assert.Contains("Slider: slider 1", panel);
			// Creating a 5-unit army highlights the areas it may enter, Boston included.
			// Cancelling the army at this point uses none of the card's 3 armies.
			run.Run("set CreateArmyFactionPanel(Clone)/Slider 5", "CreateButton Click");
			Assert.Equal(new[] { "Boston", "Portsmouth", "Providence", "Worcester" }, Highlighted());
			Assert.Contains("Count: \"5\"", run.Show("CurrentArmyPanel"));
			run.Run("CancelButton OnClick");
			Assert.False(Active("CurrentArmyPanel"));
			Assert.Contains("Armies to move: 3", run.Show("GameController"));

			// The move leaves Boston empty, shows the 5 as moving into Providence, and uses one
			// army (3 to 2). Undo returns all of it and drops the MoveArmyEvent.
			run.Run("click Boston", "set CreateArmyFactionPanel(Clone)/Slider 5", "CreateButton Click", "click Providence");
			Assert.Equal(0, Units("Boston", Defines.UnitType.BritishRegulars));
			Assert.Equal(5, Moving("Providence", Defines.UnitType.BritishRegulars, Defines.Side.British));
			Assert.Contains("Armies to move: 2", run.Show("GameController"));
			run.Run("UndoButton Click");
			Assert.Equal(5, Units("Boston", Defines.UnitType.BritishRegulars));
			Assert.Equal(0, Moving("Providence", Defines.UnitType.BritishRegulars, Defines.Side.British));
			Assert.Contains("Armies to move: 3", run.Show("GameController"));
			Assert.Empty(Events<MoveArmyEvent>());

			run.Run("click Boston", "set CreateArmyFactionPanel(Clone)/Slider 5", "CreateButton Click", "click Providence");
			// In NewYork the regulars slider is fixed at 1 and not interactable, so Create takes
			// that one regular. NewYork's 3 Loyalist Militia stay, as asserted below.
			run.Run("click NewYork");
			UnityEngine.UI.Slider regulars = GameRun.Find<UnityEngine.UI.Slider>("CreateArmyFactionPanel(Clone)/Slider");
			Assert.Equal(1f, regulars.value);
			Assert.False(regulars.interactable);
			run.Run("CreateButton Click", "click NewHaven");
			// The third army moves 2 regulars from Quebec to Montreal. Montreal ends with 3, so
			// one was there already.
			run.Run("click Quebec", "set CreateArmyFactionPanel(Clone)/Slider 2", "CreateButton Click", "click Montreal");
			Assert.Contains("All armies moved!", run.Show("GameController"));
			Assert.Empty(Highlighted());
			Assert.Equal(0, Units("NewYork", Defines.UnitType.BritishRegulars));
			Assert.Equal(3, Units("NewYork", Defines.UnitType.LoyalistMilitia));

			// Ending movement settles the moving units in place. Only the two areas where a battle
			// follows stay highlighted; Montreal is not one of them.
			run.Run("EndPhaseButton Click");
			Assert.Equal(Defines.Phase.Battle, Game.currentPhase);
			Assert.Equal(5, Units("Providence", Defines.UnitType.BritishRegulars));
			Assert.Equal(3, Units("Montreal", Defines.UnitType.BritishRegulars));
			Assert.Equal(new[] { "NewHaven", "Providence" }, Highlighted());
		}
	}

	[Fact]
	public void ABattleIsPickedFoughtWithDiceAndHitsAndEndsWithItsResult()
	{
		// Seed 2: British Regulars move 5 regulars from Boston into Worcester (2 Continental Army, 4 Patriot Militia)
		// and 1 from NewYork into NewHaven (1 Patriot Militia); every faction is human, so both sides roll.
		using (GameRun run = ShortGame(2))
		{
			// Same moves as above, except the Boston army goes into Worcester. Each battle's
			// selector icon shows the colony, Massachusetts for Worcester and Connecticut for
			// NewHaven. End Phase stays blocked while battles remain.
			run.Run("click Quebec", "click Quebec", "click Quebec", "EndPhaseButton Click", "BR03(Clone) OnClick", "Tick(Clone) OnTickClick",
				"click Boston", "set CreateArmyFactionPanel(Clone)/Slider 5", "CreateButton Click", "click Worcester",
				"click NewYork", "CreateButton Click", "click NewHaven", "EndPhaseButton Click");
			string selector = run.Show("BattleSelector");
			Assert.Contains("tooltip \"Massachusetts\"", selector);
			Assert.Contains("tooltip \"Connecticut\"", selector);
			Assert.False(GameRun.Find<UnityEngine.UI.Button>("EndPhaseButton").interactable);

			// The first selector icon opens the Massachusetts battle. It shows one pip per unit: 6
			// American (2 Continental Army and 4 Patriot Militia) and 5 British.
			run.Run("BattleSelectorIcon(Clone) OnClick");
			string panel = run.Show("BattlePanel");
			Assert.Contains("BattleName: \"Battle of Massachusetts\"", panel);
			Assert.Contains("Rolling dice for: American", run.Show("GameController"));
			BattleSidePanel american = GameRun.Find<BattleSidePanel>("AttackerAnchor/AmericanBattleSidePanel(Clone)");
			BattleSidePanel british = GameRun.Find<BattleSidePanel>("DefenderAnchor/BritishBattleSidePanel(Clone)");
			Assert.Equal(6, american.GetComponentsInChildren<BattlePip>().Length);
			Assert.Equal(5, british.GetComponentsInChildren<BattlePip>().Length);

			// The defender rolls first: a die per unit, at most Dice.maxDiceByUnitType of a type.
			run.Run("BattlePanel OnRollDiceClick");
			// Six American units give 5 dice: 2 for the Continental Army and 3 for the 4 Patriot
			// Militia, because Patriot Militia are capped at 3.
			Assert.Equal(5, Phase<BattlePhase>().diceList.Count);
			BattleDiceResultEvent roll = Events<BattleDiceResultEvent>().Single();
			Assert.Equal(Defines.Side.American, roll.sourceSide);
			Assert.Equal(2, roll.diceResults.Count(d => d.unitType == Defines.UnitType.ContinentalArmy));
			Assert.Equal(3, roll.diceResults.Count(d => d.unitType == Defines.UnitType.PatriotMilitia));
			// Each result is a face of its unit type's die. Flee results move their units to the
			// fled pool at once.
			Assert.All(roll.diceResults, d => Assert.Contains(d.diceSide, Dice.diceValueLookupByUnitType[d.unitType]));
			foreach (Defines.UnitType type in new[] { Defines.UnitType.ContinentalArmy, Defines.UnitType.PatriotMilitia })
				Assert.Equal(roll.diceResults.Count(d => d.unitType == type && d.diceSide == Defines.DiceSide.Flee), Game.gc.fled.GetUnitTypeCount(type));
			// Each Hit removes one British regular at once. With 2 hits, Worcester keeps 5 - 2 =
			// 3.
			Assert.Equal(5 - roll.diceResults.Count(d => d.diceSide == Defines.DiceSide.Hit), Units("Worcester", Defines.UnitType.BritishRegulars));

			// The loser is wiped from Worcester, and the winner gets one BattlesWon. Together with
			// the hit selector test, these asserts show that a BattleHitEvent's sourceSide is the
			// side that lost the unit: each side's UnitsDefeated equals the hit events whose
			// sourceSide is the other side.
			FightBattle(run);
			BattleResultEvent result = Events<BattleResultEvent>().Single();
			Assert.Equal(Area("Worcester"), result.mapArea);
			Defines.Side loser = result.winningSide == Defines.Side.British ? Defines.Side.American : Defines.Side.British;
			Assert.Equal(0, Area("Worcester").GetUnitTypeCount(loser));
			Assert.True(Area("Worcester").GetUnitTypeCount(result.winningSide) > 0);
			Assert.Equal(1, Game.stats[result.winningSide][Defines.Stat.BattlesWon]);
			foreach (Defines.Side side in new[] { Defines.Side.American, Defines.Side.British })
			{
				int hits = Events<BattleHitEvent>().Count(h => h.sourceSide != side);
				// TryGetValue leaves defeated at 0 when a side has no UnitsDefeated entry, which
				// matches a count of 0 hits.
				int defeated;
				Game.stats[side].TryGetValue(Defines.Stat.UnitsDefeated, out defeated);
				Assert.Equal(hits, defeated);
			}
			// With one battle done, the selector keeps only Connecticut and the prompt counts 1
			// remaining.
			Assert.Contains("Select a battle to resolve [1 remaining]", run.Show("GameController"));
			Assert.Contains("tooltip \"Connecticut\"", run.Show("BattleSelector"));
			Assert.DoesNotContain("Massachusetts", run.Show("BattleSelector"));
		}
	}

	[Fact]
	public void EndingEachPhaseLeadsToTheNextAndToTheNextHumanFaction()
	{
		// Seed 23: Loyalist Militia first, holding LM15 (Truce, 2 armies up to 2 areas); British Regulars next.
		using (GameRun run = ShortGame(23))
		{
			// Seed 23 again. The Truce indicator stays off until a Truce card is played, and
			// Loyalist Militia place their 2 reinforcements on Savannah.
			Assert.False(Active("TruceIndicator1"));
			run.Run("click Savannah", "click Savannah", "EndPhaseButton Click");
			Assert.Equal(Defines.Phase.Movement, Game.currentPhase);
			Assert.Contains("Select a movement card", run.Show("GameController"));

			// Playing LM15 marks the Loyalist player's truce and turns on TruceIndicator1 only.
			// After the Truce card alone, End Phase is already usable.
			run.Run("LM15(Clone) OnClick", "Tick(Clone) OnTickClick");
			Assert.True(Game.players[(int)Defines.Faction.LoyalistMilitia].truceCardPlayed);
			Assert.True(Active("TruceIndicator1"));
			Assert.False(Active("TruceIndicator0"));
			Assert.True(GameRun.Find<UnityEngine.UI.Button>("EndPhaseButton").interactable);

			// With no army moved, the battle phase has nothing to fight. Ending it refills the
			// Loyalist hand to 3 cards and hands the Reinforcements phase to British Regulars. The
			// truce indicator stays on into their turn.
			run.Run("EndPhaseButton Click");
			Assert.Equal(Defines.Phase.Battle, Game.currentPhase);
			Assert.Contains("All battles resolved", run.Show("GameController"));
			run.Run("EndPhaseButton Click");
			Assert.Equal(3, Game.players[(int)Defines.Faction.LoyalistMilitia].cardsInHand.Count);
			Assert.Equal(Defines.Phase.Reinforcements, Game.currentPhase);
			Assert.Contains("FactionText: \"British Regulars\"", run.Show("GameController"));
			Assert.Contains("FactionNameText: \"British Regulars\"", run.Show("FactionChangeButton"));
			Assert.Contains("BR15(Clone)", run.Show("CardHand"));
			run.Run("click FactionChangeButton");
			Assert.False(Active("FactionChangeButton"));
			Assert.True(Active("TruceIndicator1"));

			// With no movement card left in hand or deck, drawing stops at the cards there are.
			Player loyalists = Game.players[(int)Defines.Faction.LoyalistMilitia];
			// Emptying movement cards from both the hand and the deck leaves CheckCards nothing to
			// draw. The 5-second wait fails the test if that call never returns.
			loyalists.cardsInHand.RemoveAll(c => c.type == Defines.CardType.Movement);
			loyalists.cardDeck.cards.RemoveAll(c => c.type == Defines.CardType.Movement);
			Assert.True(System.Threading.Tasks.Task.Run(loyalists.CheckCards).Wait(5000));
		}
	}

	// ---------------------------------------------------------------------------------------------------------------
	// The rules and branches the jobs rest on

	[Fact]
	public void SpawnCardsFillReinforcementsOrAnyOccupiedCityAndUndoCleanly()
	{
		// Seed 26: British Regulars hold BR10 (3 Hessians to the Reinforcements); played and undone, the phase still ends.
		using (GameRun run = ShortGame(26))
		{
			// BR10 moves the reinforcements phase into its Spawn stage and offers the same four
			// areas. End Phase is blocked until the Hessians are placed.
			run.Run("BR10(Clone) OnClick", "Tick(Clone) OnTickClick");
			Assert.Equal(Defines.ReinforcementsPhaseStage.Spawn, Phase<ReinforcementsPhase>().stage);
			Assert.Equal(new[] { "Halifax", "Montreal", "Quebec", "Savannah" }, Highlighted());
			Assert.False(GameRun.Find<UnityEngine.UI.Button>("EndPhaseButton").interactable);
			// Undo empties the spawn list and returns the card. The phase then takes its 3
			// reinforcements and ends with no Hessian anywhere on the map.
			run.Run("UndoButton Click");
			Assert.Empty(Phase<ReinforcementsPhase>().spawnUnitList);
			Assert.Contains("BR10(Clone)", run.Show("CardHand"));
			run.Run("click Quebec", "click Quebec", "click Quebec", "EndPhaseButton Click");
			Assert.Equal(Defines.Phase.Movement, Game.currentPhase);
			Assert.Equal(0, Game.gc.GetMapAreas().Sum(a => a.GetUnitTypeCount(Defines.UnitType.Hessians)));
		}
		// Seed 28: Patriot Militia hold PM10 (3 Patriot Militia to any one city that the side occupies): one click
		// places all three; undo takes them back and asks again.
		using (GameRun run = ShortGame(28))
		{
			// PM10 offers only cities holding an American unit. One click places all 3 (Providence
			// 2 to 5) and returns the stage to PlaceReinforcements.
			run.Run("PM10(Clone) OnClick", "Tick(Clone) OnTickClick");
			Assert.Contains("Add 3 PatriotMilitia reinforcements to any one City", run.Show("GameController"));
			Assert.Equal(Game.gc.GetMapAreas().Where(a => a.hasCity && a.GetUnitTypeCount(Defines.Side.American) > 0).Select(a => a.name).OrderBy(n => n), Highlighted());
			run.Run("click Providence");
			Assert.Equal(5, Units("Providence", Defines.UnitType.PatriotMilitia));
			Assert.Equal(Defines.ReinforcementsPhaseStage.PlaceReinforcements, Phase<ReinforcementsPhase>().stage);
			// Undo takes the 3 back and returns to Spawn. After Trenton takes them instead (2 to
			// 5), the placement events add up to 3 because the undone Providence event is gone.
			run.Run("UndoButton Click");
			Assert.Equal(2, Units("Providence", Defines.UnitType.PatriotMilitia));
			Assert.Equal(Defines.ReinforcementsPhaseStage.Spawn, Phase<ReinforcementsPhase>().stage);
			run.Run("click Trenton");
			Assert.Equal(5, Units("Trenton", Defines.UnitType.PatriotMilitia));
			Assert.Equal(3, Events<UnitPlacedEvent>().Sum(e => e.count));
		}
		// Seed 70: Loyalist Militia hold LM12 (2 Loyalist Militia and the fled ones to the Reinforcements); undone,
		// the card goes back to the hand and the phase places reinforcements again.
		using (GameRun run = ShortGame(70))
		{
			// Undo of LM12 goes from Spawn back to PlaceReinforcements, with the card in hand and
			// an empty spawn list.
			run.Run("LM12(Clone) OnClick", "Tick(Clone) OnTickClick");
			Assert.Equal(Defines.ReinforcementsPhaseStage.Spawn, Phase<ReinforcementsPhase>().stage);
			run.Run("UndoButton Click");
			Assert.Equal(Defines.ReinforcementsPhaseStage.PlaceReinforcements, Phase<ReinforcementsPhase>().stage);
			Assert.Contains("LM12(Clone)", run.Show("CardHand"));
			Assert.Empty(Phase<ReinforcementsPhase>().spawnUnitList);
		}
	}

	[Fact]
	public void ReinforcementsLeftWithNoValidAreaGoBackToThePoolAtTheEndOfThePhase()
	{
		// Seed 3, Quebec, the British holding Ticonderoga: Patriot Militia, first in round 1, control no area to reinforce.
		using (GameRun run = new GameRun(3, null, GameRun.TutorialsSeen()))
		{
			// Seed 3 on the Quebec scenario with all factions human. Ticonderoga is overwritten
			// with 3 British regulars under British control before anyone moves.
			run.Run("MainMenu NewGame", "set ScenarioQuebec true", "set ArmyBritishRegulars 0", "set ArmyLoyalistMilitia 0",
				"set ArmyContinentalArmy 0", "set ArmyPatriotMilitia 0", "NewGamePanel StartGame", "ScenarioInfoPanel OnClose");
			Area("Ticonderoga").mapUnits = new List<MapUnit> { new MapUnit(Defines.Side.British, Defines.UnitType.BritishRegulars, 3) };
			Area("Ticonderoga").controlledBy = Defines.Side.British;
			// Each faction of round 0 opens its turn, places on Albany for the American side or
			// Quebec for the British side, and ends the phase, until the round counter leaves 0.
			while (Game.round == 0)
				run.Run("click FactionChangeButton", "click " + (Game.GetCurrentPlayer().side == Defines.Side.American ? "Albany" : "Quebec"), "EndPhaseButton Click");
			run.Run("click FactionChangeButton");
			// The pool is read before the phase ends so the comparison below can show the 2
			// unplaced units coming back.
			Assert.Contains("No valid locations to add reinforcements", run.Show("GameController"));
			int pool = Game.gc.reinforcements.GetUnitTypeCount(Defines.UnitType.PatriotMilitia);
			run.Run("EndPhaseButton Click");
			Assert.Equal(Defines.Phase.Movement, Game.currentPhase);
			// The two reinforcements that the phase took at its start are back.
			Assert.Equal(pool + 2, Game.gc.reinforcements.GetUnitTypeCount(Defines.UnitType.PatriotMilitia));
		}
	}

	[Fact]
	public void RedistributionMovesUnitsWithinAControlledColonyUntilCancelled()
	{
		// Seed 23: Loyalist Militia first, holding LM10 (redistribute within each colony the side controls).
		using (GameRun run = ShortGame(23))
		{
			// LM10 highlights five areas, and while no units are picked up the cancel button reads
			// "Cancel".
			run.Run("LM10(Clone) OnClick", "Tick(Clone) OnTickClick");
			Assert.Equal(new[] { "Cumberland", "Halifax", "Montreal", "Quebec", "Savannah" }, Highlighted());
			Assert.Contains("CancelButtonText: \"Cancel\"", run.Show("CancelButton"));

			// Unlike the movement panel, no slider here starts at 1. Cancelling after moving a
			// slider leaves Halifax's single Loyalist Militia in place.
			run.Run("click Halifax");
			string panel = run.Show("CreateArmyPanel");
			Assert.Contains("MapAreaText: \"NovaScotia\"", panel);
			Assert.DoesNotContain("slider 1", panel);
			run.Run("set CreateArmyFactionPanel(Clone)/Slider 1", "CancelButton OnClick");
			Assert.False(Active("CreateArmyPanel"));
			Assert.Equal(1, Units("Halifax", Defines.UnitType.LoyalistMilitia));

			// "Slider#2" is the second slider of that name, here the one whose 2 units leave
			// Quebec's regulars. The targets are the areas within the same colony, and cancel is
			// hidden while units are picked up.
			run.Run("click Quebec", "set CreateArmyFactionPanel(Clone)/Slider#2 2", "CreateButton Click");
			Assert.Equal(new[] { "Montreal", "Quebec", "SaintJean" }, Highlighted());
			Assert.False(Active("CancelButton"));
			// Dropping the 2 on Montreal takes it from 1 to 3 and Quebec from 3 to 1. The phase
			// then asks for another area to redistribute.
			run.Run("click Montreal");
			Assert.Equal(3, Units("Montreal", Defines.UnitType.BritishRegulars));
			Assert.Equal(1, Units("Quebec", Defines.UnitType.BritishRegulars));
			Assert.Contains("Select a map area to redistribute units", run.Show("GameController"));

			// Cancel ends redistribution and returns to placing. The move is recorded as two
			// events, +2 on Montreal and -2 on Quebec, and the 2 reinforcements are still to
			// place.
			run.Run("CancelButton OnClick");
			Assert.Equal(Defines.ReinforcementsPhaseStage.PlaceReinforcements, Phase<ReinforcementsPhase>().stage);
			List<RedistributeEvent> moves = Events<RedistributeEvent>();
			Assert.Equal(2, moves.Count);
			Assert.Contains(moves, e => e.mapArea.name == "Montreal" && e.count == 2);
			Assert.Contains(moves, e => e.mapArea.name == "Quebec" && e.count == -2);
			Assert.Contains("2 units available.", run.Show("GameController"));
		}
	}

	[Fact]
	public void FleeAndReplaceCardsFollowTheirRulesAndFledUnitsComeBack()
	{
		// Seed 5: British Regulars hold BR04 (land), BR11 (flee Patriot Militia in New York but 1 an area) and BR12
		// (replace 1 Loyalist Militia with 1 British Regulars); Patriot Militia play next.
		using (GameRun run = ShortGame(5))
		{
			run.Run("click Quebec", "click Quebec", "click Quebec", "EndPhaseButton Click");
			run.Run("BR11(Clone) OnClick");
			// With BR11 selected before any movement card, a Cross and a Tick are not both offered
			// beside it. The cross then drops the selection, and BR04 is played first.
			Assert.False(Active("Cross(Clone)") && HexWar.Host.Host.Find("Cross(Clone)").transform.parent.Find("Tick(Clone)") != null);
			run.Run("Cross(Clone) OnCrossClick", "BR04(Clone) OnClick", "Tick(Clone) OnTickClick");

			// After BR11 the three areas asserted hold 1 Patriot Militia each, and 1 unit is in
			// the fled pool, also shown by FledCounter.
			run.Run("BR11(Clone) OnClick", "Tick(Clone) OnTickClick");
			Assert.Equal(1, Units("Albany", Defines.UnitType.PatriotMilitia));
			Assert.Equal(1, Units("Ticonderoga", Defines.UnitType.PatriotMilitia));
			Assert.Equal(1, Units("NewHaven", Defines.UnitType.PatriotMilitia));
			Assert.Equal(1, Game.gc.fled.GetUnitTypeCount(Defines.UnitType.PatriotMilitia));
			Assert.Contains("PM: \"1\"", run.Show("FledCounter"));

			// BR12 offers every area holding at least one Loyalist Militia. In NewYork one
			// Loyalist Militia becomes a British Regular, recorded as a single UnitReplacedEvent.
			run.Run("BR12(Clone) OnClick", "Tick(Clone) OnTickClick");
			Assert.Equal(Game.gc.GetMapAreas().Where(a => a.GetUnitTypeCount(Defines.UnitType.LoyalistMilitia) >= 1).Select(a => a.name).OrderBy(n => n), Highlighted());
			run.Run("click NewYork");
			Assert.Equal(2, Units("NewYork", Defines.UnitType.LoyalistMilitia));
			Assert.Equal(2, Units("NewYork", Defines.UnitType.BritishRegulars));
			UnitReplacedEvent replaced = Events<UnitReplacedEvent>().Single();
			Assert.Equal(Defines.UnitType.LoyalistMilitia, replaced.sourceUnitType);
			Assert.Equal(Defines.UnitType.BritishRegulars, replaced.targetUnitType);
			Assert.False(Active("CancelButton"));

			// Ending movement and battle gives the turn to Patriot Militia. Their 3 units are the
			// 2 reinforcements plus the 1 fled unit, and the fled pool is emptied when the phase
			// takes them.
			run.Run("EndPhaseButton Click", "EndPhaseButton Click", "click FactionChangeButton");
			Assert.Contains("3 units available. (2 reinforcements, 1 fled units)", run.Show("GameController"));
			Assert.Equal(0, Game.gc.fled.GetUnitTypeCount(Defines.UnitType.PatriotMilitia));
			run.Run("click Trenton", "click Trenton", "click Trenton");
			Assert.Equal(5, Units("Trenton", Defines.UnitType.PatriotMilitia));
			// Trenton goes from 2 to 5. Undo of the third placement counts it back as a fled unit,
			// so of 2 + 1 the fled one is placed last.
			run.Run("UndoButton Click");
			Assert.Contains("1 units available. (0 reinforcements, 1 fled units)", run.Show("GameController"));
			// The history holds each placement once, with its faction; undo took back the last one.
			Assert.Equal(new[] { "BritishRegulars Quebec", "BritishRegulars Quebec", "BritishRegulars Quebec", "PatriotMilitia Trenton", "PatriotMilitia Trenton" },
				Events<UnitPlacedEvent>().Select(e => e.sourceFaction + " " + e.mapArea.name));
		}
	}

	[Fact]
	public void BoatAndWarshipArmiesKeepToTheirLimitsAndWaters()
	{
		// Seed 28: Patriot Militia hold PM05 (2 armies by fishing boat, at most 3 units each, all to one area).
		using (GameRun run = ShortGame(28))
		{
			// PM05 offers only areas with water neighbours and Patriot Militia. A 4-unit army
			// shows "4 / 3" and Create keeps the panel open, because the limit is 3 units.
			run.Run("click Providence", "click Providence", "EndPhaseButton Click", "PM05(Clone) OnClick", "Tick(Clone) OnTickClick");
			Assert.Equal(Game.gc.GetMapAreas().Where(a => a.waterNeighbours.Count > 0 && a.GetUnitTypeCount(Defines.UnitType.PatriotMilitia) > 0).Select(a => a.name).OrderBy(n => n), Highlighted());
			run.Run("click Providence");
			Assert.Contains("Unit Limit: 1 / 3", run.Show("CreateArmyPanel"));
			run.Run("set CreateArmyFactionPanel(Clone)/Slider 4", "CreateButton Click");
			Assert.Contains("Unit Limit: 4 / 3", run.Show("CreateArmyPanel"));
			Assert.True(Active("CreateArmyPanel"));
			run.Run("set CreateArmyFactionPanel(Clone)/Slider 3", "CreateButton Click");
			// The 3-unit army goes to Boston. The next army's targets are only Boston and its own
			// area Newport, so the first destination fixes where the second may go.
			Assert.Equal(new[] { "Boston", "NewLondon", "Newport", "Providence" }, Highlighted());
			run.Run("click Boston");
			Assert.Equal(3, Moving("Boston", Defines.UnitType.PatriotMilitia, Defines.Side.American));
			Assert.DoesNotContain("Boston", Highlighted());
			// Create with the slider untouched moves 1 unit, which takes Boston's moving Patriot
			// Militia from 3 to 4 and uses the card's second army.
			run.Run("click Newport", "CreateButton Click");
			Assert.Equal(new[] { "Boston", "Newport" }, Highlighted());
			run.Run("click Boston");
			Assert.Equal(4, Moving("Boston", Defines.UnitType.PatriotMilitia, Defines.Side.American));
			Assert.Contains("All armies moved!", run.Show("GameController"));
		}
		// Seed 19: Loyalist Militia hold LM06 (1 army by warship, up to 3 water areas); enemy waters stop it.
		using (GameRun run = ShortGame(19))
		{
			// Seed 19: LM06 with 3 Loyalist Militia from NewYork. Norfolk is not among the water
			// targets, so clicking it leaves the phase waiting in MoveArmy.
			run.Run("click Savannah", "click Savannah", "EndPhaseButton Click", "LM06(Clone) OnClick", "Tick(Clone) OnTickClick", "click NewYork");
			run.Run("set CreateArmyFactionPanel(Clone)/Slider 3", "CreateButton Click");
			Assert.Equal(new[] { "Elizabethtown", "NewHaven", "NewYork", "Wilmington" }, Highlighted());
			run.Run("click Norfolk");
			Assert.Equal(Defines.MovementPhaseStage.MoveArmy, Phase<MovementPhase>().stage);
			// The 3 arrive moving in Wilmington, and NewYork's one British Regular stays behind.
			run.Run("click Wilmington");
			Assert.Equal(3, Moving("Wilmington", Defines.UnitType.LoyalistMilitia, Defines.Side.British));
			Assert.Equal(1, Units("NewYork", Defines.UnitType.BritishRegulars));
		}
	}

	[Fact]
	public void MovementEventCardsChangeHowFarAndHowManyArmiesMove()
	{
		// Seed 76: Loyalist Militia hold LM01 (1 army, 3 areas), LM07 (+1 movement) and LM11 (ignore enemies).
		using (GameRun run = ShortGame(76))
		{
			// LM07 cannot be selected until a movement card is played, and after LM01 it lights
			// up. Playing it raises land movement from 3 to 4, and LM11 is not selectable at that
			// point.
			run.Run("click Savannah", "click Savannah", "EndPhaseButton Click");
			run.Run("LM07(Clone) OnClick");
			Assert.False(GameRun.Find<CardController>("CardHand/LM07(Clone)").highlighted);
			run.Run("LM01(Clone) OnClick", "Tick(Clone) OnTickClick");
			Assert.True(GameRun.Find<CardController>("CardHand/LM07(Clone)").highlighted);
			run.Run("LM07(Clone) OnClick", "Tick(Clone) OnTickClick");
			Assert.Contains("Armies to move: 1 (4 x Land Movement)", run.Show("GameController"));
			Assert.False(GameRun.Find<CardController>("CardHand/LM11(Clone)").highlighted);
			// With 4 moves from Hillsborough, Philadelphia is reachable but Norfolk is not. Cancel
			// and undo take back LM07's extra move, returning to 3.
			run.Run("click Hillsborough", "CreateButton Click");
			Assert.Contains("Philadelphia", Highlighted());
			Assert.DoesNotContain("Norfolk", Highlighted());
			run.Run("CancelButton OnClick", "UndoButton Click");
			Assert.Contains("Armies to move: 1 (3 x Land Movement)", run.Show("GameController"));

			// With LM11 active and 3 moves, Norfolk becomes reachable while Philadelphia, which
			// needed the fourth move, drops out.
			run.Run("LM11(Clone) OnClick", "Tick(Clone) OnTickClick");
			Assert.Contains("NameText: \"Movement Ignores Enemies\"", run.Show("StatusEffectPanel"));
			run.Run("click Hillsborough", "CreateButton Click");
			Assert.Contains("Norfolk", Highlighted());
			Assert.DoesNotContain("Philadelphia", Highlighted());
		}
		// Seed 46: Patriot Militia hold PM06 (1 army) and PM08 (2 armies more).
		using (GameRun run = ShortGame(46))
		{
			// PM06 gives 1 army and PM08 adds 2, making 3. Undo removes only PM08's 2.
			run.Run("click Providence", "click Providence", "EndPhaseButton Click", "PM06(Clone) OnClick", "Tick(Clone) OnTickClick",
				"PM08(Clone) OnClick", "Tick(Clone) OnTickClick");
			Assert.Contains("Armies to move: 3 (2 x Land Movement)", run.Show("GameController"));
			run.Run("UndoButton Click");
			Assert.Contains("Armies to move: 1 (2 x Land Movement)", run.Show("GameController"));
		}
	}

	// Seed 2: British Regulars move 5 regulars from Boston into the named area with BR03, and open its battle.
	static GameRun BritishAttack(string target, Dictionary<string, int> prefs = null, params string[] battleLines)
	{
		// The battleLines run after movement ends and before the battle opens, so battle cards are
		// played first. The caller owns and disposes the returned run.
		GameRun run = ShortGame(2, prefs);
		run.Run("click Quebec", "click Quebec", "click Quebec", "EndPhaseButton Click", "BR03(Clone) OnClick", "Tick(Clone) OnTickClick",
			"click Boston", "set CreateArmyFactionPanel(Clone)/Slider 5", "CreateButton Click", "click " + target, "EndPhaseButton Click");
		run.Run(battleLines);
		run.Run("BattleSelectorIcon(Clone) OnClick");
		return run;
	}

	[Fact]
	public void HitsGoOnTheHitSelectorWhenTheyLeaveAChoiceAndOtherwiseInUnitOrder()
	{
		// With BR08's free roll the British roll first, so all American units wait in reserve.
		using (GameRun run = BritishAttack("Worcester", null, "BR08(Clone) OnClick", "Tick(Clone) OnTickClick"))
		{
			// British hits on 2 Continental Army and 4 Patriot Militia: one hit leaves a choice.
			int reserve = Game.gc.reinforcements.GetUnitTypeCount(Defines.UnitType.PatriotMilitia);
			// Sets the battle's side, hit count and stage by hand, then lets the host run its
			// pending work so the panel updates. The pool is read first to show where the hit unit
			// goes.
			BattlePhase battle = Phase<BattlePhase>();
			battle.currentSide = Defines.Side.British;
			battle.hitsToAssign = 1;
			battle.stage = Defines.BattlePhaseStage.AssignHits;
			battle.UpdatePhase();
			run.host.RunUntilIdle();
			Assert.Contains("Choose 1 American unit(s) to remove.", run.Show("GameController"));
			// One icon per American unit type present, in Continental Army then Patriot Militia
			// order. "#2" picks the Patriot Militia.
			HitSelectorIconController[] icons = GameRun.Find<BattlePanelController>("BattlePanel").hitSelectorContainer.GetComponentsInChildren<HitSelectorIconController>();
			Assert.Equal(new Color[] { GameController.colorByUnitType[Defines.UnitType.ContinentalArmy], GameController.colorByUnitType[Defines.UnitType.PatriotMilitia] },
				icons.Select(i => i.buttonImage.color));
			run.Run("HitSelectorIcon(Clone)#2 OnClick");
			// That choice takes Worcester's Patriot Militia from 4 to 3, returns the unit to the
			// reinforcement pool, and counts one UnitsDefeated for the British.
			Assert.Equal(3, Units("Worcester", Defines.UnitType.PatriotMilitia));
			Assert.Equal(2, Units("Worcester", Defines.UnitType.ContinentalArmy));
			Assert.Equal(reserve + 1, Game.gc.reinforcements.GetUnitTypeCount(Defines.UnitType.PatriotMilitia));
			Assert.Equal(1, Game.stats[Defines.Side.British][Defines.Stat.UnitsDefeated]);
			Assert.False(Active("BattlePanel/HitSelector"));
			Assert.True(Active("BattlePanel/RollDiceButton"));

			// As many hits as units: no choice, they fall in unit order and the battle is won.
			battle.currentSide = Defines.Side.British;
			// Five hits on the 5 American units left (2 Continental Army and 3 Patriot Militia)
			// leave no choice. They fall as Continental Army first, then Patriot Militia, after
			// the earlier chosen Patriot Militia in the history.
			battle.hitsToAssign = 5;
			battle.stage = Defines.BattlePhaseStage.AssignHits;
			battle.UpdatePhase();
			run.host.RunUntilIdle();
			Assert.Equal(new[] { Defines.UnitType.PatriotMilitia, Defines.UnitType.ContinentalArmy, Defines.UnitType.ContinentalArmy,
				Defines.UnitType.PatriotMilitia, Defines.UnitType.PatriotMilitia, Defines.UnitType.PatriotMilitia }, Events<BattleHitEvent>().Select(h => h.unitType));
			Assert.Equal(0, Area("Worcester").GetUnitTypeCount(Defines.Side.American));
			Assert.Equal(Defines.Side.British, Events<BattleResultEvent>().Single().winningSide);
			Assert.False(Active("BattlePanel"));
		}
	}

	[Fact]
	public void BattleCardsChangeWhatTheDiceDo()
	{
		// BR08: the attacker's free roll before the battle counts its hits only.
		using (GameRun run = BritishAttack("Providence", null, "BR08(Clone) OnClick", "Tick(Clone) OnTickClick"))
		{
			// BR08 makes the British roll first, before the battle proper.
			Assert.Contains("Free attack roll for: British", run.Show("GameController"));
			FightBattle(run);
			Assert.Single(Events<BattleFreeAttackEvent>());
			// The events from the free attack on run: its British dice result, then only hit
			// events, at most 2 in this battle, then the American roll.
			List<BaseEvent> battle = Game.events.SkipWhile(e => !(e is BattleFreeAttackEvent)).ToList();
			BattleDiceResultEvent free = (BattleDiceResultEvent)battle[1];
			Assert.Equal(Defines.Side.British, free.sourceSide);
			List<BaseEvent> afterFree = battle.Skip(2).TakeWhile(e => !(e is BattleDiceResultEvent)).ToList();
			Assert.All(afterFree, e => Assert.IsType<BattleHitEvent>(e));
			Assert.Equal(Math.Min(2, free.diceResults.Count(d => d.diceSide == Defines.DiceSide.Hit)), afterFree.Count);
			Assert.Equal(Defines.Side.American, ((BattleDiceResultEvent)battle[2 + afterFree.Count]).sourceSide);
		}
		// PM07, seed 46: Patriot Militia attack Boston with 10 militia; their Flee results are ignored.
		using (GameRun run = ShortGame(46))
		{
			// Seed 46: 4 from Worcester, 4 from Providence and 2 from Portsmouth make 10 militia
			// in Boston. PM07 is played before the battle opens.
			run.Run("click Providence", "click Providence", "EndPhaseButton Click", "PM06(Clone) OnClick", "Tick(Clone) OnTickClick",
				"PM08(Clone) OnClick", "Tick(Clone) OnTickClick",
				"click Worcester", "set CreateArmyFactionPanel(Clone)/Slider 4", "CreateButton Click", "click Boston",
				"click Providence", "set CreateArmyFactionPanel(Clone)/Slider 4", "CreateButton Click", "click Boston",
				"click Portsmouth", "set CreateArmyFactionPanel(Clone)/Slider 2", "CreateButton Click", "click Boston",
				"EndPhaseButton Click", "PM07(Clone) OnClick", "Tick(Clone) OnTickClick", "BattleSelectorIcon(Clone) OnClick");
			FightBattle(run);
			// Every American Flee result becomes an ignored-flee event instead of a flee, so no
			// Patriot Militia reaches the fled pool. The seed makes sure there is at least one.
			int flees = Events<BattleDiceResultEvent>().Where(r => r.sourceSide == Defines.Side.American)
				.Sum(r => r.diceResults.Count(d => d.diceSide == Defines.DiceSide.Flee));
			Assert.True(flees > 0);
			Assert.Equal(flees, Events<BattleIgnoredFleeEvent>().Count);
			Assert.DoesNotContain(Events<BattleFleeEvent>(), f => f.unitType == Defines.UnitType.PatriotMilitia);
			Assert.Equal(0, Game.gc.fled.GetUnitTypeCount(Defines.UnitType.PatriotMilitia));
		}
		// CA08, seed 27: Continental Army attack 2 Loyalist Militia in Camden; a fleeing loyalist turns patriot.
		using (GameRun run = ShortGame(27))
		{
			// Seed 27: after 3 reinforcements on Philadelphia, CA03 moves 2 from Charleston (the
			// second slider) into Camden. CA08 is played before the battle opens.
			run.Run("click Philadelphia", "click Philadelphia", "click Philadelphia", "EndPhaseButton Click", "CA03(Clone) OnClick", "Tick(Clone) OnTickClick",
				"click Charleston", "set CreateArmyFactionPanel(Clone)/Slider#2 2", "CreateButton Click", "click Camden",
				"EndPhaseButton Click", "CA08(Clone) OnClick", "Tick(Clone) OnTickClick", "BattleSelectorIcon(Clone) OnClick");
			FightBattle(run);
			// Each Loyalist Militia Flee result is replaced by a Patriot Militia, with no flee
			// event and an empty Loyalist fled pool.
			int flees = Events<BattleDiceResultEvent>().Where(r => r.sourceSide == Defines.Side.British)
				.Sum(r => r.diceResults.Count(d => d.unitType == Defines.UnitType.LoyalistMilitia && d.diceSide == Defines.DiceSide.Flee));
			Assert.True(flees > 0);
			Assert.Equal(flees, Events<BattleFleeingUnitReplacedEvent>().Count(e => e.targetUnitType == Defines.UnitType.PatriotMilitia));
			Assert.DoesNotContain(Events<BattleFleeEvent>(), f => f.unitType == Defines.UnitType.LoyalistMilitia);
			Assert.Equal(0, Game.gc.fled.GetUnitTypeCount(Defines.UnitType.LoyalistMilitia));
		}
	}

	[Fact]
	public void AWinnerMayFollowUpIntoANeighbourAfterPursuit()
	{
		// Seed 19: Loyalist Militia move 3 militia and a regular from NewYork into NewHaven and play LM08.
		using (GameRun run = ShortGame(19))
		{
			// Seed 19: LM03 moves 3 militia (first slider) and 1 regular (second slider) from
			// NewYork into NewHaven. LM08 adds the status effect.
			run.Run("click Savannah", "click Savannah", "EndPhaseButton Click", "LM03(Clone) OnClick", "Tick(Clone) OnTickClick",
				"click NewYork", "set CreateArmyFactionPanel(Clone)/Slider 3", "set CreateArmyFactionPanel(Clone)/Slider#2 1", "CreateButton Click",
				"click NewHaven", "EndPhaseButton Click", "LM08(Clone) OnClick", "Tick(Clone) OnTickClick");
			Assert.Contains("NameText: \"Allow Move After Battle\"", run.Show("StatusEffectPanel"));
			run.Run("BattleSelectorIcon(Clone) OnClick");
			FightBattle(run);
			// After the British win, the follow-up move waits with a "Done" button, and only the
			// won area, NewHaven, is offered.
			Assert.Equal(Defines.Side.British, Events<BattleResultEvent>().Single().winningSide);
			Assert.Contains("Optional follow up move", run.Show("GameController"));
			Assert.Contains("CancelButtonText: \"Done\"", run.Show("CancelButton"));
			Assert.Equal(new[] { "NewHaven" }, Highlighted());

			// Moving every surviving militia to Hartford uses up the status effect. Hartford stays
			// highlighted, and the selector shows a Connecticut battle again.
			int militia = Units("NewHaven", Defines.UnitType.LoyalistMilitia);
			run.Run("click NewHaven", "set CreateArmyFactionPanel(Clone)/Slider " + militia, "CreateButton Click");
			Assert.Equal(new[] { "Hartford", "NewLondon", "NewYork" }, Highlighted());
			run.Run("click Hartford");
			Assert.Equal(militia, Units("Hartford", Defines.UnitType.LoyalistMilitia));
			Assert.Equal(0, Units("NewHaven", Defines.UnitType.LoyalistMilitia));
			Assert.DoesNotContain(Defines.StatusEffect.AllowMoveAfterBattle, Game.activeStatusEffects);
			Assert.Equal(new[] { "Hartford" }, Highlighted());
			Assert.Contains("tooltip \"Connecticut\"", run.Show("BattleSelector"));
		}
	}

	[Fact]
	public void ACommandDecisionMovesAUnitOutAndSkippingDiceRollsWithoutThem()
	{
		// No card is played. The first roll stops for a Patriot Militia command decision offering
		// three neighbours.
		using (GameRun run = BritishAttack("Providence"))
		{
			run.Run("BattlePanel OnRollDiceClick");
			Assert.Contains("Patriot Militia command decision (Move up to 1 unit(s))", run.Show("GameController"));
			Assert.True(Active("BattlePanel/CommandDecisionDoneButton"));
			Assert.Equal(new[] { "NewLondon", "Newport", "Worcester" }, Highlighted());
			// Moving the unit to Newport records the decision and brings Newport's Patriot Militia
			// to 2. The battle then ends at once as a British win, and End Phase becomes usable.
			run.Run("click Newport");
			BattleCommandDecisionEvent decision = Events<BattleCommandDecisionEvent>().Single();
			Assert.Equal("Newport", decision.targetMapArea.name);
			Assert.Equal(2, Units("Newport", Defines.UnitType.PatriotMilitia));
			Assert.Equal(Defines.Side.British, Events<BattleResultEvent>().Single().winningSide);
			Assert.Contains("All battles resolved", run.Show("GameController"));
			Assert.True(GameRun.Find<UnityEngine.UI.Button>("EndPhaseButton").interactable);
		}
		// A SkipDiceRolling pref of 1 leaves the phase's dice list empty, while the dice results
		// are still recorded and the battle still ends with one result.
		Dictionary<string, int> prefs = GameRun.TutorialsSeen();
		prefs[Defines.Setting.SkipDiceRolling.ToString()] = 1;
		using (GameRun run = BritishAttack("Providence", prefs))
		{
			FightBattle(run);
			Assert.Empty(Phase<BattlePhase>().diceList);
			Assert.NotEmpty(Events<BattleDiceResultEvent>());
			Assert.Single(Events<BattleResultEvent>());
		}
	}
}

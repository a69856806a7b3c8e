/*
 * Plays whole games and checks single rules through a GameRun host. The host takes text input
 * lines such as "MainMenu NewGame", "set <name> <value>" and "click <area>", prints what happens,
 * and shows a panel's tree on request. Results are read from GameState.currentGameState and its
 * event history. A game is set up by the lines from NewGame and starts playing only on
 * "ScenarioInfoPanel OnClose"; when every faction is an AI, that one call plays on to the game
 * over panel. Rule checks change the state directly between those steps, then call the game method
 * under test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class AIGameTests
{
	/// <summary>
	/// AIPhase picks an entry by the faction's number, so this order has to follow Defines.Faction;
	/// each name is the slider that sets that faction's player (0 human, 1 Normal, 2 Hard).
	/// </summary>
	static readonly string[] Armies = { "ArmyBritishRegulars", "ArmyLoyalistMilitia", "ArmyContinentalArmy", "ArmyPatriotMilitia" };
	/// <summary>
	/// Only the two fighting sides, so loops over stats, colony counts and points leave Neutral
	/// out.
	/// </summary>
	static readonly Defines.Side[] Sides = { Defines.Side.American, Defines.Side.British };
	/// <summary>
	/// AssertPhasesPlayed treats these types as American and every other type except
	/// NativeAmericans as British; natives are left out because they can stand with either side or
	/// with none.
	/// </summary>
	static readonly Defines.UnitType[] AmericanTypes = { Defines.UnitType.ContinentalArmy, Defines.UnitType.PatriotMilitia, Defines.UnitType.French };

	// The input lines of a new game of a scenario with every faction at one slider value (0 human, 1 Normal, 2 Hard).
	static string[] NewGame(string scenarioToggle, int level)
	{
		// The scenario toggle and then the army sliders are set, all before StartGame, so the game
		// begins with these choices.
		List<string> lines = new List<string> { "MainMenu NewGame", "set " + scenarioToggle + " true" };
		foreach (string army in Armies) lines.Add("set " + army + " " + level);
		// Callers insert extra "set" lines at Count - 1, so StartGame has to stay the last line; a
		// later set of the same slider replaces the level set here.
		lines.Add("NewGamePanel StartGame");
		return lines.ToArray();
	}

	/// <summary>
	/// Filters the current game's event history by type and keeps the order in which events were
	/// recorded, so Last() is the latest event of that type.
	/// </summary>
	static List<T> Events<T>() where T : BaseEvent { return GameState.currentGameState.events.OfType<T>().ToList(); }

	// The game over panel shows the two counts, the result that they give and each side's stat rows; a GameResultEvent
	// with the same counts closes the history.
	static void AssertGameOver(GameRun run, int american, int british)
	{
		GameState gs = GameState.currentGameState;
		string panel = run.Show("GameOverPanel");
		Assert.Contains("GameOverPanel: active, visible", panel);
		Assert.Contains("AmericanColonyCount: \"" + american + "\"", panel);
		Assert.Contains("BritishColonyCount: \"" + british + "\"", panel);
		// Example: 7 against 5 gives "American Victory!", 5 against 7 gives "British Victory!",
		// and 6 against 6 gives "Draw!".
		string result = american > british ? "American Victory!" : british > american ? "British Victory!" : "Draw!";
		Assert.Contains("ResultText: \"" + result + "\"", panel);
		foreach (Defines.Side side in Sides)
		{
			// Keeps only the panel lines of this side's stat rows, in the order Show printed them.
			string rows = string.Join("\n", panel.Split('\n').Where(l => l.Contains(side + "StatsContainer/StatRow(Clone)/")));
			// Every Stat member must have a row, in enum order, with its name split into words by
			// ToWords and a value of 0 for a stat the side never recorded; the two leading spaces
			// are part of each printed row line.
			string expected = string.Join("\n", Enum.GetValues(typeof(Defines.Stat)).Cast<Defines.Stat>().SelectMany(stat => new[] {
				"  " + side + "StatsContainer/StatRow(Clone)/StatName: \"" + stat.ToString().ToWords() + "\"",
				"  " + side + "StatsContainer/StatRow(Clone)/StatValue: \"" + (gs.stats[side].ContainsKey(stat) ? gs.stats[side][stat] : 0) + "\"" }));
			Assert.Equal(expected, rows);
		}
		// The result event has to be the final event and the only one, so nothing is recorded
		// after the game ends and the end is not reported twice.
		GameResultEvent last = Assert.IsType<GameResultEvent>(gs.events.Last());
		Assert.Equal(american, last.americanScore);
		Assert.Equal(british, last.britishScore);
		Assert.Single(Events<GameResultEvent>());
	}

	/// <summary>
	/// Counts the colonies that colonyControl gives to the side; the 1775 games are checked against
	/// this count.
	/// </summary>
	static int Colonies(Defines.Side side)
	{
		return GameState.currentGameState.colonyControl.Count(c => c.Value == side);
	}

	/// <summary>
	/// Sums the points of the map areas a side controls; the Quebec game is checked against this
	/// sum instead of colonies.
	/// </summary>
	static int VictoryPoints(Defines.Side side)
	{
		return GameState.currentGameState.gc.GetMapAreas().Where(a => a.controlledBy == side).Sum(a => a.victoryPoints);
	}

	// What every whole game goes through: cards, moves, battles with dice that read faces of their unit's die, hits,
	// flees and results, units that stay on their faction's side, and fled units placed again by their faction's
	// reinforcements.
	static void AssertPhasesPlayed(string output)
	{
		// The host's printed output is searched, so an exception or error logged during play fails
		// the case even if play went on.
		Assert.DoesNotContain("Exception", output);
		Assert.DoesNotContain("error:", output);
		Assert.NotEmpty(Events<UseCardEvent>());
		Assert.NotEmpty(Events<MoveArmyEvent>());
		Assert.NotEmpty(Events<UnitPlacedEvent>());
		Assert.NotEmpty(Events<BattleEvent>());
		Assert.NotEmpty(Events<BattleHitEvent>());
		Assert.NotEmpty(Events<BattleResultEvent>());
		// Collects every die from all rolls, since one BattleDiceResultEvent carries a whole roll.
		List<DiceResult> dice = Events<BattleDiceResultEvent>().SelectMany(e => e.diceResults).ToList();
		Assert.NotEmpty(dice);
		// Each die has to show one of the faces that Dice lists for its own unit type.
		Assert.All(dice, d => Assert.Contains(d.diceSide, Dice.diceValueLookupByUnitType[d.unitType]));
		// Every non-native unit left on the map must stand on the side its type belongs to.
		Assert.All(GameState.currentGameState.gc.GetMapAreas().SelectMany(a => a.mapUnits).Where(u => u.type != Defines.UnitType.NativeAmericans),
			u => Assert.Equal(AmericanTypes.Contains(u.type) ? Defines.Side.American : Defines.Side.British, u.side));
		// Fleeing natives are left out here and in the sum below.
		List<BattleFleeEvent> flees = Events<BattleFleeEvent>().Where(e => e.unitType != Defines.UnitType.NativeAmericans).ToList();
		Assert.NotEmpty(flees);
		// Fewer non-native units may wait among the fled than fled in all: with 6 flee events of
		// one unit each, at most 5 can still be there, so at least one was placed again.
		Assert.True(GameState.currentGameState.gc.fled.mapUnits.Where(u => u.type != Defines.UnitType.NativeAmericans).Sum(u => u.count) < flees.Count);
	}

	[Fact]
	public void HardAIsPlayA1775ShortGameWithPhysicsDiceToTheGameOverPanel()
	{
		// Every faction is a Hard AI, and in this scenario each one must be a FullAI.
		using (GameRun run = new GameRun(6, null, GameRun.TutorialsSeen()))
		{
			run.Run(NewGame("Scenario1775Short", 2));
			GameState gs = GameState.currentGameState;
			Assert.All(gs.players, p => Assert.Equal(Defines.AIDifficulty.Hard, Assert.IsType<FullAI>(p.ai).GetDifficulty()));
			// Physics dice are rolled because the SkipDiceRolling setting is not given.
			Assert.False(gs.gc.skipDiceRolling);

			// With no human player, closing the info panel plays the whole game, so the output of
			// this one call covers every phase.
			string output = run.Run("ScenarioInfoPanel OnClose");
			AssertPhasesPlayed(output);
			// The game must stop in the scenario's end round and not later.
			Assert.Equal(gs.scenario.gameEndTurn, gs.round);
			AssertGameOver(run, Colonies(Defines.Side.American), Colonies(Defines.Side.British));
		}
	}

	[Fact]
	public void NormalAIsPlayAQuebecGameWithSkippedDiceRollingToItsVictoryPoints()
	{
		Dictionary<string, int> prefs = GameRun.TutorialsSeen();
		// Settings are read from the prefs handed to GameRun as whole numbers; 1 turns dice
		// skipping on, as the assertion below confirms.
		prefs[Defines.Setting.SkipDiceRolling.ToString()] = 1;
		using (GameRun run = new GameRun(5, null, prefs))
		{
			run.Run(NewGame("ScenarioQuebec", 1));
			GameState gs = GameState.currentGameState;
			// The Quebec scenario gives each player a QuebecAI rather than a FullAI.
			Assert.All(gs.players, p => Assert.Equal(Defines.AIDifficulty.Normal, Assert.IsType<QuebecAI>(p.ai).GetDifficulty()));
			Assert.True(gs.gc.skipDiceRolling);

			string output = run.Run("ScenarioInfoPanel OnClose");
			AssertPhasesPlayed(output);
			// Both American factions played their truce card: the game ended after the end round, before the last.
			Assert.True(gs.players.Where(p => p.side == Defines.Side.American).All(p => p.truceCardPlayed));
			Assert.Contains(Events<UseCardEvent>(), e => e.card.isTruce);
			// A truce ending falls between the end round and the round before the maximum, so a
			// game that ran to the round limit fails here.
			Assert.InRange(gs.round, gs.scenario.gameEndTurn, gs.scenario.gameMaxTurn - 1);
			AssertGameOver(run, VictoryPoints(Defines.Side.American), VictoryPoints(Defines.Side.British));
		}
	}

	[Fact]
	public void PlayersGivenRandomAIPlayA1775ShortGameToTheEnd()
	{
		using (GameRun run = new GameRun(2, null, GameRun.TutorialsSeen()))
		{
			run.Run(NewGame("Scenario1775Short", 1));
			GameState gs = GameState.currentGameState;
			foreach (Player p in gs.players)
			{
				// Each AI is replaced before play starts and keeps its difficulty; SetPlayer ties
				// the new AI to its player.
				p.ai = new RandomAI(gs, p.ai.GetDifficulty());
				p.ai.SetPlayer(p);
			}

			string output = run.Run("ScenarioInfoPanel OnClose");
			Assert.DoesNotContain("Exception", output);
			// The replacements must still be in place after the whole game.
			Assert.All(gs.players, p => Assert.IsType<RandomAI>(p.ai));
			Assert.NotEmpty(Events<UseCardEvent>());
			Assert.NotEmpty(Events<UnitPlacedEvent>());
			Assert.NotEmpty(Events<MoveArmyEvent>());
			Assert.NotEmpty(Events<BattleHitEvent>());
			// Unlike AssertPhasesPlayed, this case also requires a command decision, and it does
			// not check flees or dice faces.
			Assert.NotEmpty(Events<BattleCommandDecisionEvent>());
			Assert.NotEmpty(Events<BattleResultEvent>());
			Assert.Equal(gs.scenario.gameEndTurn, gs.round);
			AssertGameOver(run, Colonies(Defines.Side.American), Colonies(Defines.Side.British));
		}
	}

	// A human game of 1775 whose last faction ends its battle phase in the given round.
	static void EndRound(GameRun run, int round)
	{
		// The round is forced, and the last player in turn order is put into its battle phase, so
		// ending that phase ends the round.
		GameState gs = GameState.currentGameState;
		gs.round = round;
		gs.playerOrderIndex = gs.players.Length - 1;
		gs.currentPhase = Defines.Phase.Battle;
		// SetupCurrentPhase runs after the round, player and phase are set, so it prepares that
		// player's battle phase.
		gs.SetupCurrentPhase(true);
		run.Run("EndPhaseButton EndPhase");
	}

	[Fact]
	public void AfterItsEndRoundAGameEndsWhenBothFactionsOfASideHavePlayedTheirTruce()
	{
		using (GameRun run = new GameRun(1, null, GameRun.TutorialsSeen()))
		{
			// Level 0 makes all four factions human, so nothing plays by itself and rounds advance
			// only through EndRound.
			run.Run(NewGame("Scenario1775", 0));
			run.Run("ScenarioInfoPanel OnClose");
			GameState gs = GameState.currentGameState;
			// The truce rule checked below applies to scenarios that end the Normal way.
			Assert.Equal(Defines.GameEndType.Normal, gs.scenario.gameEndType);

			// One truce of each side: the next round begins.
			gs.players[(int)Defines.Faction.ContinentalArmy].truceCardPlayed = true;
			// Continental Army and Loyalist Militia now have a truce each, so neither side has
			// both of its factions' truces.
			gs.players[(int)Defines.Faction.LoyalistMilitia].truceCardPlayed = true;
			EndRound(run, gs.scenario.gameEndTurn);
			// The round moved past the end round and play went on to the Reinforcements phase,
			// with no game over and no result event.
			Assert.Equal(gs.scenario.gameEndTurn + 1, gs.round);
			Assert.Equal(Defines.Phase.Reinforcements, gs.currentPhase);
			Assert.Contains("GameOverPanel: inactive", run.Show("GameOverPanel"));
			Assert.Empty(Events<GameResultEvent>());

			// Both American factions: the game ends at that round with the colonies that each side controls.
			gs.players[(int)Defines.Faction.PatriotMilitia].truceCardPlayed = true;
			// Patriot Militia joins Continental Army, so both American factions have played their
			// truce.
			EndRound(run, gs.scenario.gameEndTurn + 1);
			// The round stays at the one just ended, because the game ends instead of starting
			// another round.
			Assert.Equal(gs.scenario.gameEndTurn + 1, gs.round);
			AssertGameOver(run, Colonies(Defines.Side.American), Colonies(Defines.Side.British));
			// Both sides hold a colony, so neither count in the game over check is zero.
			Assert.Contains(gs.colonyControl.Values, side => side == Defines.Side.American);
			Assert.Contains(gs.colonyControl.Values, side => side == Defines.Side.British);
		}
	}

	[Fact]
	public void AISpeedAndCameraSettingsPaceTheAIsTurns()
	{
		using (GameRun run = new GameRun(1, null, GameRun.TutorialsSeen()))
		{
			// Settings are chosen with the dropdowns and saved before the new game, so the AIs
			// created at StartGame take them up.
			run.Run("MainMenu Settings", "set AiSpeedDropdown Fastest", "set AiCameraDropdown Static", "SettingsPanel Save");
			List<string> lines = NewGame("Scenario1775", 1).ToList();
			// A second set of the British Regulars slider, placed before StartGame, makes that
			// faction human while the other three stay Normal AIs.
			lines.Insert(lines.Count - 1, "set ArmyBritishRegulars 0");
			run.Run(lines.ToArray());
			GameState gs = GameState.currentGameState;
			// Game time is read before play so that the time the AIs' turns take can be measured.
			float start = Time.time;
			run.Run("ScenarioInfoPanel OnClose");

			// The AIs placed their units before the human's turn, each waiting the fastest delay and never moving the camera.
			Assert.Equal(Defines.Faction.BritishRegulars, gs.GetCurrentPlayer().faction);
			List<UnitPlacedEvent> placed = Events<UnitPlacedEvent>();
			Assert.NotEmpty(placed);
			Assert.All(placed, e => Assert.NotEqual(Defines.Faction.BritishRegulars, e.sourceFaction));
			Assert.All(gs.players.Where(p => p.isAI), p => Assert.Equal(BaseAI.aiSpeeds[AISpeed.Fastest], p.ai.aiDelay));
			Assert.All(gs.players.Where(p => p.isAI), p => Assert.Equal(Defines.AICamera.Static, p.ai.aiCameraStyle));
			// The elapsed time must stay below one Normal delay per placement: with 10 placements,
			// below 10 Normal delays.
			Assert.True(Time.time - start < placed.Count * BaseAI.aiSpeeds[AISpeed.Normal]);
			// A lerpStartTime still at 0 means the camera never started a move.
			Assert.Equal(0f, gs.gc.cameraController.lerpStartTime);
		}
		// Without zoom the camera keeps its height and goes to a point before the area.
		using (GameRun run = new GameRun(1, null, GameRun.TutorialsSeen()))
		{
			run.Run(NewGame("Scenario1775", 0));
			CameraController camera = GameState.currentGameState.gc.cameraController;
			camera.LerpToMapArea(GameState.currentGameState.gc.GetMapArea("Boston"), Defines.AICamera.NoZoom);
			Assert.Equal(new Vector3(9, camera.transform.position.y, 4), camera.lerpEndPosition);
		}
	}

	[Fact]
	public void VictoryConditionsEndTheGameAtTheRoundLimitAtAFixedRoundOrAfterTwoTrucesOfOneSide()
	{
		using (GameRun run = new GameRun(1, null, GameRun.TutorialsSeen()))
		{
			run.Run(NewGame("Scenario1775", 0));
			GameState gs = GameState.currentGameState;
			Scenario scenario = gs.scenario;
			// Each call treats the given round as the one just played and asks
			// CheckVictoryConditions whether the game ends there; each true answer also records a
			// GameResultEvent.
			Func<int, bool> endsAfterRound = round => { gs.round = round; return gs.CheckVictoryConditions(); };
			// Sets the truce flag of each faction, in the order British Regulars, Loyalist
			// Militia, Continental Army, Patriot Militia.
			Action<bool, bool, bool, bool> truces = (br, lm, ca, pm) =>
			{
				gs.players[(int)Defines.Faction.BritishRegulars].truceCardPlayed = br;
				gs.players[(int)Defines.Faction.LoyalistMilitia].truceCardPlayed = lm;
				gs.players[(int)Defines.Faction.ContinentalArmy].truceCardPlayed = ca;
				gs.players[(int)Defines.Faction.PatriotMilitia].truceCardPlayed = pm;
			};

			// Fixed: the game ends only at the end turn (4) and the max turn (6); rounds 3 and 5
			// go on even with all four truces played.
			scenario.gameEndType = Defines.GameEndType.Fixed;
			scenario.gameEndTurn = 4;
			scenario.gameMaxTurn = 6;
			truces(true, true, true, true);
			Assert.False(endsAfterRound(3));
			Assert.True(endsAfterRound(4));
			Assert.False(endsAfterRound(5));
			Assert.True(endsAfterRound(6));

			// Normal: round 3, before the end turn, goes on even though all four truces are still
			// set.
			scenario.gameEndType = Defines.GameEndType.Normal;
			Assert.False(endsAfterRound(3));
			// One truce per side (British Regulars, Continental Army) is not enough at round 5.
			// Adding Patriot Militia gives the Americans both truces and ends the game at round 4.
			// Both British truces end it at round 5. With no truces, only round 6, the maximum,
			// ends it.
			truces(true, false, true, false);
			Assert.False(endsAfterRound(5));
			truces(true, false, true, true);
			Assert.True(endsAfterRound(4));
			truces(true, true, false, false);
			Assert.True(endsAfterRound(5));
			truces(false, false, false, false);
			Assert.False(endsAfterRound(5));
			Assert.True(endsAfterRound(6));

			// One result event for each of the five true answers above.
			Assert.Equal(5, Events<GameResultEvent>().Count);
			Assert.Contains("GameOverPanel: active, visible", run.Show("GameOverPanel"));
		}
	}

	/// <summary>
	/// Replaces the whole unit list, so calling it with no units empties the area.
	/// </summary>
	static void SetUnits(MapArea area, params MapUnit[] units) { area.mapUnits = units.ToList(); }

	[Fact]
	public void AColonyGoesToTheSideAloneInItAndHostileNativesAloneInAnAreaKeepItNeutral()
	{
		using (GameRun run = new GameRun(1, null, GameRun.TutorialsSeen()))
		{
			run.Run(NewGame("Scenario1775", 0));
			GameState gs = GameState.currentGameState;
			List<MapArea> areas = gs.gc.colonyData[Defines.Colony.Massachusetts].mapAreas;
			// The three areas of Massachusetts in this order, so areas[0] is Boston and areas[2]
			// is Springfield.
			Assert.Equal(new[] { "Boston", "Worcester", "Springfield" }, areas.Select(a => a.name));
			// Recomputes control and checks that each side's stored count and shown text agree
			// with colonyControl, then returns the owner of Massachusetts.
			Func<Defines.Side> control = () =>
			{
				gs.UpdateColonyControl();
				foreach (Defines.Side side in Sides)
				{
					Assert.Equal(Colonies(side), gs.colonyCountValue[(int)side]);
					Assert.Equal(Colonies(side).ToString(), GameState.colonyCountText[(int)side].text);
				}
				return gs.colonyControl[Defines.Colony.Massachusetts];
			};

			// Trace: all areas empty gives Neutral. Continental Army with American natives in
			// Boston gives American. A Loyalist in Springfield as well gives Neutral, since both
			// sides are present. With Boston emptied it is British. Neutral natives alone in
			// Worcester give Neutral. The same natives with a Hessian give British.
			foreach (MapArea area in areas) SetUnits(area);
			Assert.Equal(Defines.Side.Neutral, control());
			SetUnits(areas[0], new MapUnit(Defines.Side.American, Defines.UnitType.ContinentalArmy, 2), new MapUnit(Defines.Side.American, Defines.UnitType.NativeAmericans, 1));
			Assert.Equal(Defines.Side.American, control());
			SetUnits(areas[2], new MapUnit(Defines.Side.British, Defines.UnitType.LoyalistMilitia, 1));
			Assert.Equal(Defines.Side.Neutral, control());
			SetUnits(areas[0]);
			Assert.Equal(Defines.Side.British, control());
			SetUnits(areas[1], new MapUnit(Defines.Side.Neutral, Defines.UnitType.NativeAmericans, 2));
			Assert.Equal(Defines.Side.Neutral, control());
			SetUnits(areas[1], new MapUnit(Defines.Side.Neutral, Defines.UnitType.NativeAmericans, 2), new MapUnit(Defines.Side.British, Defines.UnitType.Hessians, 1));
			Assert.Equal(Defines.Side.British, control());
		}
	}

	[Fact]
	public void AVictoryPointAreaGoesToTheFirstFactionInItAndBackToNeutralWhenOnlyTheEnemyHoldsIt()
	{
		using (GameRun run = new GameRun(1, null, GameRun.TutorialsSeen()))
		{
			run.Run(NewGame("ScenarioQuebec", 0));
			GameState gs = GameState.currentGameState;
			MapArea montreal = gs.gc.GetMapArea("Montreal");
			// Two points, so each side's shown total changes by 2 when Montreal changes hands.
			Assert.Equal(2, montreal.victoryPoints);
			// Checks each side's stored score and shown text against the points of the areas it
			// controls.
			Action assertPoints = () =>
			{
				foreach (Defines.Side side in Sides)
				{
					Assert.Equal(VictoryPoints(side), gs.colonyCountValue[(int)side]);
					Assert.Equal(VictoryPoints(side).ToString(), GameState.colonyCountText[(int)side].text);
				}
			};

			montreal.controlledBy = Defines.Side.Neutral;
			SetUnits(montreal, new MapUnit(Defines.Side.American, Defines.UnitType.ContinentalArmy, 1));
			// Capture goes by faction, not by side: Montreal holds only Continental Army units, so
			// neither British Regulars nor Patriot Militia take it, and Continental Army does.
			gs.CheckVictoryPointCapture(Defines.Faction.BritishRegulars);
			Assert.Equal(Defines.Side.Neutral, montreal.controlledBy);
			gs.CheckVictoryPointCapture(Defines.Faction.PatriotMilitia);
			Assert.Equal(Defines.Side.Neutral, montreal.controlledBy);
			gs.CheckVictoryPointCapture(Defines.Faction.ContinentalArmy);
			Assert.Equal(Defines.Side.American, montreal.controlledBy);
			assertPoints();

			// Taken, it stays with its side while that side has units in it.
			SetUnits(montreal, new MapUnit(Defines.Side.American, Defines.UnitType.ContinentalArmy, 1), new MapUnit(Defines.Side.British, Defines.UnitType.BritishRegulars, 2));
			// With units of both sides present, the British capture fails and the neutral check
			// leaves the holder unchanged.
			gs.CheckVictoryPointCapture(Defines.Faction.BritishRegulars);
			gs.CheckVictoryPointNeutral();
			Assert.Equal(Defines.Side.American, montreal.controlledBy);
			SetUnits(montreal, new MapUnit(Defines.Side.British, Defines.UnitType.BritishRegulars, 2));
			// Once only the enemy has units there, the neutral check returns it to Neutral first,
			// and a later capture gives it to the British.
			gs.CheckVictoryPointNeutral();
			Assert.Equal(Defines.Side.Neutral, montreal.controlledBy);
			gs.CheckVictoryPointCapture(Defines.Faction.BritishRegulars);
			Assert.Equal(Defines.Side.British, montreal.controlledBy);
			assertPoints();
			// Map colours are recomputed after highlights are cleared, and Montreal must then show
			// the British control colour, printed as a Color32.
			MapArea.ClearAllHighlights();
			gs.gc.UpdateMapControlColors();
			Assert.Contains("colour " + (Color32)gs.gc.mapColorBritishControl, run.Show("Montreal"));
		}
	}

	[Fact]
	public void ARollOfPhysicsDiceHitsFleesAndMakesCommandDecisionsAsItsFacesSay()
	{
		// With seed 7, the defender's roll has one hit, one flee and one command decision.
		using (GameRun run = new GameRun(7, null, GameRun.TutorialsSeen()))
		{
			run.Run(NewGame("Scenario1775", 0));
			run.Run("ScenarioInfoPanel OnClose");
			GameState gs = GameState.currentGameState;
			GameController gc = gs.gc;
			Assert.False(gc.skipDiceRolling);
			Player player = gs.GetCurrentPlayer();
			Defines.Side attacker = player.side;
			Defines.Side defender = attacker == Defines.Side.British ? Defines.Side.American : Defines.Side.British;
			// The faction's number is cast to its unit type, so the attacker fights with its own
			// faction's units.
			Defines.UnitType attackerType = (Defines.UnitType)player.faction;
			Defines.UnitType defenderType = defender == Defines.Side.American ? Defines.UnitType.PatriotMilitia : Defines.UnitType.LoyalistMilitia;
			MapArea worcester = gc.GetMapArea("Worcester");
			// Worcester gets 4 attacking and 3 defending units, and the counts below start from
			// these.
			SetUnits(worcester, new MapUnit(attacker, attackerType, 4), new MapUnit(defender, defenderType, 3));
			// The reinforcement count is taken before the battle, since each hit adds an attacker
			// to it.
			int reinforcements = gc.reinforcements.GetUnitTypeCount(attackerType);

			// The human attacker picks the battle; the defender rolls first.
			gs.currentPhase = Defines.Phase.Battle;
			gs.SetupCurrentPhase(true);
			// Clicking the contested area starts its battle at the RollDice stage, with the
			// defender to roll.
			run.Run("click Worcester");
			BattlePhase phase = (BattlePhase)gs.phaseLookup[Defines.Phase.Battle];
			Assert.Equal(Defines.BattlePhaseStage.RollDice, phase.stage);
			Assert.Equal(defender, phase.currentSide);
			run.Run("BattlePanel OnRollDiceClick");

			// One die a unit up to the type's most, each reading one of the faces of its type's table.
			List<DiceResult> dice = Assert.Single(Events<BattleDiceResultEvent>()).diceResults;
			// The roll has as many dice as the type's maximum, and the phase holds the same dice.
			Assert.Equal(Dice.maxDiceByUnitType[defenderType], dice.Count);
			Assert.Equal(dice.Count, phase.diceList.Count);
			Assert.All(dice, d => Assert.Equal(defenderType, d.unitType));
			Assert.All(dice, d => Assert.Contains(d.diceSide, Dice.diceValueLookupByUnitType[defenderType]));
			int hits = dice.Count(d => d.diceSide == Defines.DiceSide.Hit);
			int flees = dice.Count(d => d.diceSide == Defines.DiceSide.Flee);
			int decisions = dice.Count(d => d.diceSide == Defines.DiceSide.CommandDecision);
			// One die of each kind: 3 defenders become 2 and 4 attackers become 3.
			Assert.Equal(new[] { 1, 1, 1 }, new[] { hits, flees, decisions });

			// Each flee sends a defender to the fled units, each hit takes an attacker to the reinforcements, and the
			// command decision waits for the defender to use it.
			Assert.Equal(3 - flees, worcester.GetUnitTypeCount(defenderType, defender));
			Assert.Equal(flees, gc.fled.GetUnitTypeCount(defenderType, defender));
			Assert.Equal(flees, Events<BattleFleeEvent>().Count);
			Assert.Equal(4 - hits, worcester.GetUnitTypeCount(attackerType, attacker));
			Assert.Equal(reinforcements + hits, gc.reinforcements.GetUnitTypeCount(attackerType));
			Assert.Equal(hits, Events<BattleHitEvent>().Count);
			// The defender's hits are counted as units defeated in the defender's stats.
			Assert.Equal(hits, gs.stats[defender][Defines.Stat.UnitsDefeated]);
			Assert.Equal(Defines.BattlePhaseStage.CommandDecision, phase.stage);
			// The stage now waits on the defender, with one command decision stored for its type
			// for each such face.
			Assert.Equal(decisions, phase.commandDecisions[defenderType]);
		}
		// Seed 1: the British defend with 14 loyalists and 2 regulars, listed loyalists first, and roll LM hit, CD, CD,
		// BR CD, hit. The panel takes each die back to its own type's reserve, whose overflow counts the units past ten.
		using (GameRun run = new GameRun(1, null, GameRun.TutorialsSeen()))
		{
			run.Run(NewGame("Scenario1775", 0));
			run.Run("ScenarioInfoPanel OnClose");
			GameState gs = GameState.currentGameState;
			Player player = gs.GetCurrentPlayer();
			SetUnits(gs.gc.GetMapArea("Worcester"), new MapUnit(player.side, (Defines.UnitType)player.faction, 4),
				new MapUnit(Defines.Side.British, Defines.UnitType.LoyalistMilitia, 14), new MapUnit(Defines.Side.British, Defines.UnitType.BritishRegulars, 2));
			gs.currentPhase = Defines.Phase.Battle;
			gs.SetupCurrentPhase(true);
			run.Run("click Worcester", "BattlePanel OnRollDiceClick");
			// The dice are listed loyalists first: three for Loyalist Militia, then two for
			// British Regulars.
			Assert.Equal(new[] { Defines.DiceSide.Hit, Defines.DiceSide.CommandDecision, Defines.DiceSide.CommandDecision, Defines.DiceSide.CommandDecision, Defines.DiceSide.Hit },
				Assert.Single(Events<BattleDiceResultEvent>()).diceResults.Select(d => d.diceSide));
			// The hit die is back and the two command decision dice are still out, so 14 - 2 = 12
			// loyalists are in reserve: ten pips and "+2".
			Assert.Contains("LoyalistMilitiaReserve/BattlePip(Clone)/OverflowText: \"+2\"", run.Show("BattlePanel"));

			// Declining the loyalists' command decisions takes back their two dice and leaves the regulars' one.
			run.Run("BattlePanel OnCommandDecisionsDoneClick");
			// After declining, both dice return and all 14 are in reserve, "+4"; only the
			// regulars' command decision die is still shown, and no loyalist dice.
			string panel = run.Show("BattlePanel");
			Assert.Contains("LoyalistMilitiaReserve/BattlePip(Clone)/OverflowText: \"+4\"", panel);
			Assert.Contains("BritishRegularsDice/BattlePip(Clone)/Icon: image CommandDecision, shows CommandDecision", panel);
			Assert.DoesNotContain("LoyalistMilitiaDice/", panel);
		}
	}

	// The AI's odds and armies, reached on a game of 1775 with Hard AIs that has not started yet.
	[Fact]
	public void TheAIsSimulatedBattleHitsTheEnemyAndNotTheFiringSidesOwnNativeAmericans()
	{
		using (GameRun run = new GameRun(1, null, GameRun.TutorialsSeen()))
		{
			run.Run(NewGame("Scenario1775", 2));
			// The Continental Army's AI computes the chance for the American side.
			BaseAI ai = GameState.currentGameState.players[(int)Defines.Faction.ContinentalArmy].ai;
			List<MapUnit> units = new List<MapUnit> {
				new MapUnit(Defines.Side.American, Defines.UnitType.NativeAmericans, 4), new MapUnit(Defines.Side.British, Defines.UnitType.BritishRegulars, 1) };
			// Four American natives against one British regular over 100 simulated battles: the
			// Americans must win more than half, which requires their hits to land on the enemy
			// and not on their own natives.
			Assert.True(ai.GetSimulatedCombatSuccessChance(Defines.Side.American, units, 100) > 0.5);
		}
	}

	[Fact]
	public void ABoatArmyOfTheAITakesNoMoreUnitsThanItsSourceHolds()
	{
		using (GameRun run = new GameRun(1, null, GameRun.TutorialsSeen()))
		{
			run.Run(NewGame("Scenario1775", 2));
			GameState gs = GameState.currentGameState;
			MapArea boston = gs.gc.GetMapArea("Boston");
			// Boston holds one regular and one Hessian, so no unit group can take more than one
			// unit.
			SetUnits(boston, new MapUnit(Defines.Side.British, Defines.UnitType.BritishRegulars, 1), new MapUnit(Defines.Side.British, Defines.UnitType.Hessians, 1));
			Army army = new Army();
			army.sourceMapArea = boston;
			gs.players[(int)Defines.Faction.BritishRegulars].ai.AddUnitRange(army, 0.1f, 0.5f, 3);
			// Each unit group in the army must have at least one unit and no more than Boston has
			// of that type.
			Assert.All(army.units, u => Assert.InRange(u.count, 1, boston.GetUnitTypeCount(u.type)));
		}
	}

	// A game of 1775 with the given faction a Hard AI and the others human, waiting at a human's turn; the AI's turn is
	// then set at the given phase, left for the case to set up and start.
	static T AIPhase<T>(GameRun run, Defines.Faction faction, Defines.Phase phase) where T : BasePhase
	{
		// All factions start as human; the inserted line, placed before StartGame, sets the given
		// faction's slider to Hard.
		List<string> lines = NewGame("Scenario1775", 0).ToList();
		lines.Insert(lines.Count - 1, "set " + Armies[(int)faction] + " 2");
		run.Run(lines.ToArray());
		run.Run("ScenarioInfoPanel OnClose");
		GameState gs = GameState.currentGameState;
		// The turn goes to the faction's place in the turn order and the phase is set but not set
		// up; the caller calls SetupPhase after arranging the board.
		gs.playerOrderIndex = gs.playerOrder.IndexOf(faction);
		gs.currentPhase = phase;
		return (T)gs.phaseLookup[phase];
	}

	[Fact]
	public void AnAIWhoseSpawnCardHasNowhereToGoStillPlacesItsReinforcements()
	{
		using (GameRun run = new GameRun(1, null, GameRun.TutorialsSeen()))
		{
			ReinforcementsPhase p = AIPhase<ReinforcementsPhase>(run, Defines.Faction.PatriotMilitia, Defines.Phase.Reinforcements);
			GameState gs = GameState.currentGameState;
			// Declaration of Independence goes to a city with American units: there is none, but colonies are held.
			List<Card> hand = gs.players[(int)Defines.Faction.PatriotMilitia].cardsInHand;
			// All reinforcements cards are taken from the hand and PM10 is added, so it is the
			// only such card the AI holds.
			hand.RemoveAll(c => c.phase == Defines.Phase.Reinforcements);
			hand.Add(CardDeck.fullCardDeck.GetCardByUID("PM10"));
			// American units leave every city while colonies stay American, so the card has no
			// city to go to.
			foreach (MapArea area in gs.gc.GetMapAreas().Where(a => a.hasCity)) area.mapUnits.RemoveAll(u => u.side == Defines.Side.American);
			gs.UpdateColonyControl();
			Assert.Contains(Defines.Side.American, gs.colonyControl.Values);
			// Two Patriot Militia units wait in the reinforcements pool for the AI to place.
			gs.gc.reinforcements.AddMapUnit(new MapUnit(Defines.Faction.PatriotMilitia, 2));
			// Placements made before this point are skipped in the final count.
			int placed = Events<UnitPlacedEvent>().Count;

			p.SetupPhase(false);
			// The total is read after SetupPhase has computed it.
			int reinforcements = p.totalReinforcements;
			p.UpdatePhase();
			// RunUntilIdle lets every pending step of the AI run before the placements are
			// counted.
			run.host.RunUntilIdle();
			// Patriot Militia must still place every reinforcement of this phase, even though the
			// card found no city.
			Assert.Equal(reinforcements, Events<UnitPlacedEvent>().Skip(placed).Count(e => e.sourceFaction == Defines.Faction.PatriotMilitia));
		}
	}

	// The British Regulars' AI, its units only in the given areas (6 in the first, 1 in the next), creates its one army
	// with the movement card given; returns what the host printed meanwhile.
	static string MoveBritishRegulars(GameRun run, MovementPhase p, string uid, MapArea fixedTarget, params MapArea[] sources)
	{
		// British Regulars are removed from the whole map, so the AI can use only the sources
		// given.
		foreach (MapArea area in GameState.currentGameState.gc.GetMapAreas()) area.mapUnits.RemoveAll(u => u.type == Defines.UnitType.BritishRegulars);
		for (int i = 0; i < sources.Length; i++) SetUnits(sources[i], new MapUnit(Defines.Side.British, Defines.UnitType.BritishRegulars, i == 0 ? 6 : 1));
		p.SetupPhase(false);
		// After SetupPhase, the phase is given one army, the card's movement count, the target and
		// a picked card, and the stage is set to CreateArmy, so UpdatePhase starts with army
		// creation.
		p.selectedCard = CardDeck.fullCardDeck.GetCardByUID(uid);
		p.movementArmies = p.totalMovementArmies = 1;
		p.movementCount = p.selectedCard.movementCount;
		p.fixedTargetMapArea = fixedTarget;
		p.movementCardPicked = true;
		p.stage = Defines.MovementPhaseStage.CreateArmy;
		// The output length is noted before the move, so only text printed during the move is
		// returned.
		int start = run.output.GetStringBuilder().Length;
		p.UpdatePhase();
		run.host.RunUntilIdle();
		return run.output.ToString().Substring(start);
	}

	[Fact]
	public void AnAIWhoseArmiesCanGoNowhereEndsItsMovement()
	{
		using (GameRun run = new GameRun(1, null, GameRun.TutorialsSeen()))
		{
			MovementPhase p = AIPhase<MovementPhase>(run, Defines.Faction.BritishRegulars, Defines.Phase.Movement);
			GameController gc = GameState.currentGameState.gc;
			// Halifax's one land neighbour is out of the game, and the card moves one area.
			gc.GetMapArea("Cumberland").SetUsed(false);
			string output = MoveBritishRegulars(run, p, "BR03", null, gc.GetMapArea("Halifax"));
			Assert.DoesNotContain("Exception", output);
			// The phase must have ended instead of waiting on an army that cannot move.
			Assert.NotEqual(Defines.Phase.Movement, GameState.currentGameState.currentPhase);
		}
	}

	[Fact]
	public void AnAIsBoatArmiesToAFixedTargetComeFromTheSourceThatWeighsMost()
	{
		using (GameRun run = new GameRun(1, null, GameRun.TutorialsSeen()))
		{
			MovementPhase p = AIPhase<MovementPhase>(run, Defines.Faction.BritishRegulars, Defines.Phase.Movement);
			GameController gc = GameState.currentGameState.gc;
			MapArea newport = gc.GetMapArea("Newport");
			// Newport is emptied before it becomes the fixed target.
			SetUnits(newport);
			string output = MoveBritishRegulars(run, p, "BR05", newport, gc.GetMapArea("Halifax"), gc.GetMapArea("Boston"));
			Assert.DoesNotContain("Exception", output);
			// Halifax with 6 units outweighs Boston with 1, so the latest move must come from
			// Halifax.
			Assert.Equal("Halifax", Events<MoveArmyEvent>().Last().army.sourceMapArea.name);
		}
	}
}

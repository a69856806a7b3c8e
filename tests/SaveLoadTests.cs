/*
 * Compares a game before saving and after loading by two text dumps: State, built with Text and
 * PlayerText from the game state, the map areas and the current phase's saved fields, and Shown,
 * the text of the main on-screen objects. Saves are made in one GameRun, whose data folder is
 * kept, and loaded in later runs on that folder, so everything compared must come back from the
 * save files. Other tests cover the overwrite prompt, multiplayer, a save of an older version,
 * play after loading, and an in-memory ES2 round trip of the game state and the phases' types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using LitJson;
using UnityEngine;
using Xunit;

// Save slots and loading a saved game: saves from the in-game panel, loads from the main menu in a new run of
// the host on the same data folder, and the ES2 round trips that the save rests on.
public class SaveLoadTests
{
	// 1775 with the Continental Army human and the British Regulars a Hard AI; with seed 8 the Continental Army
	// places its additional units first and opens round 1 with its reinforcements.
	static readonly string[] NewGame = { "MainMenu NewGame", "set ArmyBritishRegulars 2", "NewGamePanel StartGame", "ScenarioInfoPanel OnClose" };

	// The main menu's Load button: the load panel, showing the slots for loading
	static readonly string[] LoadPanel = { "MainMenu LoadGame", "LoadGamePanel Show true" };

	// The user waits a moment, as for a card to slide into the middle of the screen.
	static void Wait(GameRun run)
	{
		for (int i = 0; i < 20; i++) Engine.RunFrame();
		run.host.RunUntilIdle();
	}

	// The fields that each phase's Save writes
	static readonly Dictionary<Defines.Phase, string[]> savedPhaseFields = new Dictionary<Defines.Phase, string[]> {
		{ Defines.Phase.AdditionalUnits, new[] { "unitsToPlace", "totalUnits" } },
		{ Defines.Phase.Reinforcements, new[] { "reinforcementsToPlace", "totalReinforcements", "fledUnitsToPlace", "totalFledUnits", "mapAreasHighlighted", "stage", "eventCard",
			"spawnUnitList", "spawnUnitListIndex", "selectedMapArea", "currentArmy", "validReinforcementMapAreaList", "requiresControl" } },
		{ Defines.Phase.Movement, new[] { "selectedCard", "selectedMapArea", "fixedTargetMapArea", "totalMovementArmies", "movementArmies", "movementCount", "stage",
			"currentArmy", "eventCard", "movedArmies" } },
		{ Defines.Phase.Battle, new[] { "battlesRemaining", "battlesCompleted" } },
	};

	/// <summary>
	/// Turns values into comparable text, recursing into their members, with null printed as "-".
	/// The order of checks matters: string and IDictionary come before IEnumerable, because a
	/// string would otherwise print as a list of characters and a dictionary as its key/value
	/// pairs' ToString.
	/// </summary>
	static string Text(object v)
	{
		if (v == null) return "-";
		if (v is string s) return s;
		if (v is MapArea area) return area.name;
		if (v is Card card) return card.uid;
		// A unit that needs no control is marked " anywhere", and its list of valid spawn areas
		// follows.
		if (v is MapUnit u) return u.side + " " + u.type + " " + u.count + (u.requiresControl ? "" : " anywhere") + Text(u.validSpawnMapAreas);
		if (v is IDictionary d) return "{" + string.Join(",", d.Keys.Cast<object>().Select(k => Text(k) + ":" + Text(d[k]))) + "}";
		if (v is IEnumerable e) return "[" + string.Join(",", e.Cast<object>().Select(Text)) + "]";
		if (v is Army a) return "army " + Text(a.units) + " " + Text(a.sourceMapArea) + ">" + Text(a.targetMapArea) + " " + a.weight + " " + a.successChance;
		// For the spawn built in the round-trip test this gives "spawn " + "American French 3
		// anywhere[Newport]" + " Newport" + " True", the text that test expects inside brackets.
		if (v is UnitSpawn spawn) return "spawn " + Text(spawn.mapUnit) + " " + spawn.mapArea + " " + spawn.addFled;
		if (v is DiceResult die) return die.unitType + ":" + die.diceSide;
		// An event prints its class name and every public field's value through Text, so a field
		// that loads differently changes the text.
		if (v is BaseEvent ev) return ev.GetType().Name + "(" + string.Join(",", ev.GetType().GetFields().Select(f => Text(f.GetValue(ev)))) + ")";
		return v.ToString();
	}

	static string PlayerText(Player p)
	{
		// The card deck and hand print as lists of card UIDs.
		return p.faction + " " + p.side + " ai " + p.isAI + " truce " + p.truceCardPlayed + " deck " + Text(p.cardDeck.cards) + " hand " + Text(p.cardsInHand);
	}

	// What a save holds and the loader works out again, as text
	static string State()
	{
		GameState gs = GameState.currentGameState;
		GameController gc = gs.gc;
		StringBuilder s = new StringBuilder();
		s.AppendLine(gs.scenarioXMLName + " " + gs.scenario.name + " round " + gs.round + " " + gs.currentPhase + " " + Text(gs.playerOrder) + " " + gs.playerOrderIndex);
		foreach (Player p in gs.players)
			s.AppendLine(PlayerText(p) + (p.isAI ? " " + p.ai.GetType().Name + " " + p.ai.GetDifficulty() : "") + " indicator " + gc.truceIndicators[(int)p.faction].activeSelf);
		// The fled and reinforcements areas are dumped with the map areas, since units are held
		// there too.
		foreach (MapArea a in gc.GetMapAreas().Concat(new[] { gc.GetMapAreaFled(), gc.GetMapAreaReinforcements() }))
			s.AppendLine(a.name + " " + Text(a.mapUnits) + " moving " + Text(a.movingUnits) + " " + a.controlledBy + " " + a.victoryPoints + " " + a.isUsed);
		s.AppendLine("colonies " + Text(gs.colonyControl) + " " + Text(gs.colonyCountValue) + " stats " + Text(gs.stats));
		foreach (BaseEvent e in gs.events)
			s.AppendLine(Text(e));
		// The current phase must be a key of savedPhaseFields; its listed fields are read by
		// reflection, private ones included, and printed by name.
		BasePhase phase = gs.phaseLookup[gs.currentPhase];
		foreach (string name in savedPhaseFields[gs.currentPhase])
			s.AppendLine(name + " " + Text(phase.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(phase)));
		return s.ToString();
	}

	// What the user sees of the game
	static string Shown(GameRun run)
	{
		return string.Join("", new[] { "GameController", "CardHand", "AmericanColonyCount", "BritishColonyCount", "FledCounter", "EndPhaseButton", "SaveGameButton" }.Select(run.Show));
	}

	[Fact]
	public void SavingWritesAnEmptySlotAtOnceAsksBeforeOverwritingAndIsOffInMultiplayer()
	{
		// Once the new game starts, slot 0, the autosave slot, already holds a save, while slot 1
		// is empty.
		using (GameRun run = new GameRun(8, null, GameRun.TutorialsSeen()))
		{
			string slot1 = Path.Combine(run.folder, "1.save");
			run.Run(NewGame);
			run.Run("SaveGameButton Click");
			string panel = run.Show("SaveGamePanel");
			Assert.Contains("SaveGamePanel: active, visible", panel);
			Assert.Contains("SaveSlot0/Save/ScenarioName: \"1775 Campaign Scenario\"", panel);
			Assert.Contains("SaveSlot1/NoSave: \"No Save\"", panel);

			// A click on an empty slot saves at once, with no confirm panel, and the slot then
			// shows the scenario and the round.
			run.Run("SaveGamePanel/SaveSlot1 Click");
			panel = run.Show("SaveGamePanel");
			Assert.Contains("SaveSlot1/Save/ScenarioName: \"1775 Campaign Scenario\"", panel);
			Assert.Contains("SaveSlot1/Save/Round: \"Round: 0\"", panel);
			Assert.Contains("SaveSlot2/NoSave: \"No Save\"", panel);
			// The file's bytes are kept to prove that neither the prompt nor a cancel changes it.
			byte[] saved = File.ReadAllBytes(slot1);

			// After one more unit is placed, a click on the filled slot only asks for
			// confirmation.
			run.Run("click Worcester", "SaveGamePanel/SaveSlot1 Click");
			string confirm = run.Show("SaveConfirmPanel");
			Assert.Contains("SaveConfirmPanel: active, visible", confirm);
			Assert.Contains("\"Are you sure you want to overwrite 'Save 1'\"", confirm);
			Assert.Equal(saved, File.ReadAllBytes(slot1));

			run.Run("SaveConfirmPanel OnCancelButton");
			// Cancel hides the confirm panel without deactivating it, and the file stays as it
			// was.
			Assert.Contains("SaveConfirmPanel: active, hidden", run.Show("SaveConfirmPanel"));
			Assert.Equal(saved, File.ReadAllBytes(slot1));

			run.Run("SaveGamePanel/SaveSlot1 Click", "SaveConfirmPanel OnConfirmButton");
			Assert.Contains("SaveConfirmPanel: active, hidden", run.Show("SaveConfirmPanel"));
			// Only the confirmed overwrite stores the new state, with one of the two additional
			// units still to place.
			using (ES2Reader reader = ES2Reader.Create("1.save"))
				Assert.Equal(1, reader.Read<int>("additionalUnitsPhase_unitsToPlace"));
		}

		// A new game of two players: the game list starts it with the server's answer to games/info
		using (GameRun run = new GameRun(8, null, GameRun.TutorialsSeen()))
		{
			GameRun.Find<HWGameListPanelController>("HWGameListPanel").PlayGameCallback(
				JsonMapper.ToObject("{\"success\": 1, \"gameid\": 7, \"side\": 1, \"GameTypeID\": \"0\", \"gamedata\": \"\"}"));
			// The callback starts the game, and RunUntilIdle lets the host finish starting it
			// before the scripted commands run.
			run.host.RunUntilIdle();
			// Save 1 is called on the panel directly, without the button that multiplayer turns
			// off.
			run.Run("ScenarioInfoPanel OnClose", "SaveGameButton Click", "SaveGamePanel Save 1");
			Assert.True(GameState.currentGameState.isMultiplayer);
			Assert.Contains("not interactable", run.Show("SaveGameButton"));
			Assert.Contains("SaveGamePanel: active, hidden", run.Show("SaveGamePanel"));
			// No save file is written at all, not even into the autosave slot.
			Assert.Empty(Directory.GetFiles(run.folder, "*.save"));
		}
	}

	[Fact]
	public void LoadingASlotGoesOnWhereTheGameWasSavedInEachPhase()
	{
		string folder;
		// Each slot's state dump and shown text are recorded right after it is saved, keyed by
		// slot number, to compare with the same slot after loading.
		Dictionary<int, string> states = new Dictionary<int, string>();
		Dictionary<int, string> shown = new Dictionary<int, string>();
		using (GameRun run = new GameRun(8, null, GameRun.TutorialsSeen()))
		{
			folder = run.folder;
			run.Run(NewGame);

			// Additional units: one of two placed
			run.Run("click Worcester", "SaveGameButton Click", "SaveGamePanel/SaveSlot1 Click");
			states[1] = State();
			shown[1] = Shown(run);

			// Reinforcements: one of three placed
			run.Run("click Worcester", "EndPhaseButton EndPhase", "click Hartford", "SaveGamePanel/SaveSlot2 Click");
			states[2] = State();
			shown[2] = Shown(run);
			// The help text's counts confirm that the save was made partway through the
			// reinforcements.
			Assert.Contains("HelpText: \"2 units available. (2 reinforcements, 0 fled units)\"", shown[2]);

			// Movement: an army moved from Worcester into Boston
			run.Run("click Hartford", "click Philadelphia", "EndPhaseButton EndPhase", "CA01(Clone) OnClick");
			// Wait lets the card finish sliding in before its tick is clicked.
			Wait(run);
			run.Run("CA01(Clone)/Tick(Clone) OnTickClick", "click Worcester", "set CreateArmyFactionPanel(Clone)/Slider 3", "CreateArmyPanel OnCreateClick",
				"click Boston", "SaveGamePanel/SaveSlot3 Click");
			states[3] = State();
			shown[3] = Shown(run);
			Assert.Contains("HelpText: \"All armies moved!\"", shown[3]);

			// Battle: the battle of Boston resolved, into the autosave slot
			run.Run("EndPhaseButton EndPhase", "click Boston", "BattlePanel OnRollDiceClick", "BattlePanel OnCommandDecisionsDoneClick", "BattlePanel OnRollDiceClick",
				"SaveGamePanel/SaveSlot0 Click", "SaveConfirmPanel OnConfirmButton");
			states[0] = State();
			shown[0] = Shown(run);
			Assert.Contains("HelpText: \"All battles resolved\"", shown[0]);
			// A completed battle and a Loyalist militia unit in the fled area make this save
			// differ from the earlier phases' saves.
			Assert.DoesNotContain("battlesCompleted 0", states[0]);
			Assert.Contains("Fled [British LoyalistMilitia 1[]]", states[0]);
		}

		// Loading a human's phase saves it into the autosave slot, so that one goes first
		foreach (int slot in new[] { 0, 1, 2, 3 })
			using (GameRun run = new GameRun(slot, folder, null))
			{
				run.Run(LoadPanel);
				Assert.Contains("SaveSlot" + slot + "/Save/Round", run.Show("LoadGamePanel"));
				run.Run("LoadGamePanel/SaveSlot" + slot + " Click");
				// Both the state dump and the shown text must match what was recorded when this
				// slot was saved.
				Assert.Equal(states[slot], State());
				Assert.Equal(shown[slot], Shown(run));
			}
	}

	[Fact]
	public void ASaveOfAnotherVersionIsDeletedAndTheIncompatiblePanelShows()
	{
		// A fresh folder holds one save written by hand, with saveVersion one below the current
		// one and only the header fields that the load panel lists.
		string folder = Directory.CreateTempSubdirectory("hexwar").FullName;
		Application.persistentDataPath = folder;
		using (ES2Writer writer = ES2Writer.Create("2.save"))
		{
			writer.Write<int>(NewGameParams.saveVersion - 1, "saveVersion");
			writer.Write<string>("10:00 1/1/2020", "time");
			writer.Write<string>("1775 Campaign Scenario", "scenarioName");
			writer.Write<string>("1775Full", "scenarioXMLName");
			writer.Write<int>(3, "round");
			writer.Save();
		}
		using (GameRun run = new GameRun(1, folder, GameRun.TutorialsSeen()))
		{
			run.Run(LoadPanel);
			// The panel still lists the slot from its header fields.
			Assert.Contains("SaveSlot2/Save/Round: \"Round: 3\"", run.Show("LoadGamePanel"));

			// Loading it deletes the file, empties the slot and opens the incompatible panel,
			// without creating a game state.
			run.Run("LoadGamePanel/SaveSlot2 Click");
			Assert.False(File.Exists(Path.Combine(folder, "2.save")));
			string panel = run.Show("LoadGamePanel");
			Assert.Contains("SaveSlot2/NoSave: \"No Save\"", panel);
			Assert.Contains("SaveIncompatiblePanel/Info: \"Save incompatible\"", panel);
			Assert.Null(GameState.currentGameState);
		}
	}

	[Fact]
	public void AfterLoadingTheHumanPlaysOnAndTheAIsTakeTheirTurns()
	{
		string folder;
		using (GameRun run = new GameRun(8, null, GameRun.TutorialsSeen()))
		{
			folder = run.folder;
			run.Run(NewGame);
			// Saved with one of the two additional units placed.
			run.Run("click Worcester", "SaveGamePanel/SaveSlot1 Click");
		}
		using (GameRun run = new GameRun(8, folder, null))
		{
			run.Run(LoadPanel);
			run.Run("LoadGamePanel/SaveSlot1 Click");
			GameState gs = GameState.currentGameState;
			// Placing the second unit completes the phase's placements and brings Worcester to 4
			// Continental Army.
			run.Run("click Worcester");
			Assert.Contains("HelpText: \"All additional units placed\"", run.Show("GameController"));
			Assert.Equal(4, gs.gc.GetMapArea("Worcester").GetUnitTypeCount(Defines.UnitType.ContinentalArmy));

			// Events are counted first, so that only those added by the end of the phase are
			// looked at.
			int events = gs.events.Count;
			run.Run("EndPhaseButton EndPhase");
			// Distinct keeps first-seen order, so the list gives the order in which the computer
			// factions placed their units, after which the round moves to 1.
			List<Defines.Faction> placed = gs.events.Skip(events).OfType<UnitPlacedEvent>().Select(e => e.sourceFaction).Distinct().ToList();
			Assert.Equal(new[] { Defines.Faction.PatriotMilitia, Defines.Faction.BritishRegulars, Defines.Faction.LoyalistMilitia }, placed);
			Assert.Equal(1, gs.round);
		}
	}

	[Fact]
	public void TheGameStateWithEveryKindOfEventAndThePhasesUserTypesRoundTrip()
	{
		using (GameRun run = new GameRun(8, null, GameRun.TutorialsSeen()))
		{
			run.Run(NewGame);
			GameState gs = GameState.currentGameState;
			GameController gc = gs.gc;
			MapArea boston = gc.GetMapArea("Boston"), worcester = gc.GetMapArea("Worcester");
			Defines.Faction ca = Defines.Faction.ContinentalArmy;
			Defines.Side american = Defines.Side.American, british = Defines.Side.British;
			// Every event class is built once with set values, so that each field's round trip can
			// be compared through Text.
			Army army = new Army { sourceMapArea = worcester, targetMapArea = boston, weight = 4, successChance = 0.75 };
			army.units.Add(new MapUnit(american, Defines.UnitType.ContinentalArmy, 3));
			gs.events.AddRange(new BaseEvent[] {
				new UseCardEvent(ca, CardDeck.fullCardDeck.GetCardByUID("CA07")),
				new MoveArmyEvent(ca, army),
				new UnitPlacedEvent(ca, Defines.UnitType.ContinentalArmy, 2, worcester),
				new UnitReplacedEvent(ca, Defines.UnitType.PatriotMilitia, Defines.UnitType.ContinentalArmy, worcester),
				new BattleEvent(ca, american, british, boston),
				new BattleDiceResultEvent(ca, american, new List<DiceResult> { new DiceResult(Defines.UnitType.ContinentalArmy, Defines.DiceSide.Hit), new DiceResult(Defines.UnitType.PatriotMilitia, Defines.DiceSide.Flee) }),
				new BattleCommandDecisionEvent(Defines.Faction.BritishRegulars, british, Defines.UnitType.BritishRegulars, boston, worcester),
				new BattleHitEvent(ca, american, Defines.UnitType.BritishRegulars, boston),
				new BattleFleeEvent(ca, american, Defines.UnitType.PatriotMilitia, boston),
				new BattleResultEvent(ca, british, boston),
				new RedistributeEvent(Defines.Faction.PatriotMilitia, Defines.UnitType.PatriotMilitia, 2, worcester),
				new BattleFleeingUnitReplacedEvent(ca, Defines.UnitType.LoyalistMilitia, Defines.UnitType.PatriotMilitia, boston),
				new BattleIgnoredFleeEvent(ca, american, Defines.UnitType.PatriotMilitia, boston),
				new BattleFreeAttackEvent(ca, american, boston),
				new GameResultEvent(ca, 9, 4),
			});
			// A played truce card and a stat change make the players and stats differ from a fresh
			// game's.
			gs.players[(int)Defines.Faction.BritishRegulars].truceCardPlayed = true;
			gs.AdjustStat(american, Defines.Stat.CardsPlayed, 3);
			// The spawn's unit needs no control and has a spawn list, so every field that Text
			// prints for UnitSpawn and MapUnit is covered.
			UnitSpawn spawn = new UnitSpawn { mapArea = "Newport", addFled = true, mapUnit = new MapUnit(american, Defines.UnitType.French, 3) { requiresControl = false } };
			spawn.mapUnit.validSpawnMapAreas.Add("Newport");

			ES2Settings settings = new ES2Settings();
			// Bytes keeps the save in memory, so no file is written, and the reader takes the
			// bytes with the same settings.
			settings.saveLocation = ES2Settings.SaveLocation.Bytes;
			byte[] bytes;
			using (ES2Writer writer = ES2Writer.Create(settings))
			{
				writer.Write(gs, "gameState");
				writer.Write(new List<UnitSpawn> { spawn }, "spawns");
				writer.Write(new List<Army> { army }, "armies");
				writer.Save();
				bytes = writer.stream.ReadAllBytes();
			}
			using (ES2Reader reader = ES2Reader.Create(bytes, settings))
			{
				GameState read = reader.Read<GameState>("gameState");
				Assert.Equal(Text(gs.events), Text(read.events));
				// Fifteen kinds of event were added, and the read list holds exactly fifteen
				// distinct types, so each came back as its own class.
				Assert.Equal(15, read.events.Select(e => e.GetType()).Distinct().Count());
				Assert.Equal(gs.players.Select(PlayerText), read.players.Select(PlayerText));
				// NewGame made the British Regulars a Hard AI, and its aiType and aiDifficulty
				// must read back as FullAI and Hard.
				Assert.Equal("FullAI", read.players[(int)Defines.Faction.BritishRegulars].aiType);
				Assert.Equal(Defines.AIDifficulty.Hard, read.players[(int)Defines.Faction.BritishRegulars].aiDifficulty);
				Assert.Equal(Text(gs.playerOrder) + gs.playerOrderIndex + gs.lastPlayerOrderIndex + gs.currentPhase + gs.round + Text(gs.colonyCountValue) + Text(gs.stats),
					Text(read.playerOrder) + read.playerOrderIndex + read.lastPlayerOrderIndex + read.currentPhase + read.round + Text(read.colonyCountValue) + Text(read.stats));
				Assert.Equal(gs.scenario.name + Text(gs.scenario.cards) + Text(gs.scenario.disabledMapAreas) + gs.scenario.gameEndTurn + gs.scenario.gameMaxTurn,
					read.scenario.name + Text(read.scenario.cards) + Text(read.scenario.disabledMapAreas) + read.scenario.gameEndTurn + read.scenario.gameMaxTurn);
				Assert.Equal("[spawn American French 3 anywhere[Newport] Newport True]", Text(reader.ReadList<UnitSpawn>("spawns")));
				// The army list comes back with the same units, areas, weight and success chance.
				Assert.Equal("[" + Text(army) + "]", Text(reader.ReadList<Army>("armies")));
			}
		}
	}
}

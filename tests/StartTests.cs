using System.Linq;
using Xunit;

/// <summary>
/// Each test builds its own GameRun in a using block, so a run is disposed before the next test
/// starts and no scene state carries over.
/// </summary>
public class StartTests
{
	[Fact]
	public void StartsAtTheMainMenuWithTheSettingsInTheMixer()
	{
		using (GameRun run = new GameRun())
		{
			string menu = run.Show("MainMenu");
			Assert.Contains("MainMenu: active, visible", menu);
			Assert.Contains("VersionText: \"v1.7.1\"", menu);
			// The settings panel shows the mixer levels, so this checks that the stored volume
			// settings reached the mixer at startup.
			Assert.Contains("mixer MasterVolume=0 MusicVolume=-20 EffectsVolume=0", run.Show("SettingsPanel"));
			Assert.NotNull(UnityEngine.GameObject.Find(NewGameParams.gameObjectName));
		}
	}

	[Fact]
	public void NewGameCancelReturnsToTheMainMenu()
	{
		using (GameRun run = new GameRun())
		{
			run.Run("MainMenu NewGame");
			Assert.Contains("NewGamePanel: active, visible", run.Show("NewGamePanel"));
			// Opening the new-game panel hides the main menu but leaves it active, which is why
			// Cancel can show it again.
			Assert.Contains("MainMenu: active, hidden", run.Show("MainMenu"));
			run.Run("NewGamePanel Cancel");
			Assert.Contains("MainMenu: active, visible", run.Show("MainMenu"));
			Assert.Contains("NewGamePanel: active, hidden", run.Show("NewGamePanel"));
		}
	}

	[Theory]
	[InlineData("Scenario1775", "1775Full", "1775 Campaign Scenario", "FullAI")]
	[InlineData("Scenario1775Short", "1775Short", "1775 Short Scenario", "FullAI")]
	[InlineData("ScenarioQuebec", "Quebec", "Siege of Quebec", "QuebecAI")]
	public void ANewGameReachesItsFirstTurn(string toggle, string xml, string name, string aiType)
	{
		using (GameRun run = new GameRun(prefs: GameRun.TutorialsSeen()))
		{
			// Commands run in order, so the slider values are set before StartGame reads them. By
			// the asserts below, 0 leaves BritishRegulars human and 2 makes ContinentalArmy a Hard
			// AI.
			run.Run("MainMenu NewGame", "set " + toggle + " true", "set ArmyBritishRegulars 0", "set ArmyLoyalistMilitia 1",
				"set ArmyContinentalArmy 2", "set ArmyPatriotMilitia 1", "NewGamePanel StartGame");

			GameState gs = GameState.currentGameState;
			Assert.Equal(xml, gs.scenarioXMLName);
			string info = run.Show("ScenarioInfoPanel");
			Assert.Contains("ScenarioInfoPanel: active, visible", info);
			Assert.Contains("ScenarioName: \"" + name + "\"", info);
			// History and victory text come from the loaded scenario rather than literals, so
			// editing the scenario XML does not break this test.
			Assert.Contains("History: \"" + gs.scenario.history + "\"", info);
			Assert.Contains("VictoryConditions: \"" + gs.scenario.victoryConditions + "\"", info);

			// Players as the sliders say, each with a hand that holds a movement card; units where the scenario puts them.
			Assert.False(gs.players[(int)Defines.Faction.BritishRegulars].isAI);
			// The sequence comparison needs exactly three AI players, all of the scenario's AI
			// class.
			Assert.Equal(new[] { aiType, aiType, aiType }, gs.players.Where(p => p.isAI).Select(p => p.ai.GetType().Name));
			Assert.Equal(Defines.AIDifficulty.Hard, gs.players[(int)Defines.Faction.ContinentalArmy].ai.GetDifficulty());
			Assert.All(gs.players, p => Assert.Contains(p.cardsInHand, c => c.type == Defines.CardType.Movement));
			// Uses >= because other placements may also put units of the same type in an area.
			foreach (UnitPlacement placement in gs.scenario.unitPlacements)
				foreach (MapUnit unit in placement.mapUnits)
					Assert.True(gs.gc.GetMapArea(placement.mapArea).GetUnitTypeCount(unit.type) >= unit.count);

			run.Run("ScenarioInfoPanel OnClose");
			string turn = run.Show("GameController");
			// The expected text is built from the game state, so the check holds whatever round
			// and faction the AI turns end on.
			Assert.Contains("RoundText: \"Round: " + gs.round + "\"", turn);
			Assert.Contains("FactionText: \"" + gs.GetCurrentPlayer().faction.ToString().ToWords() + "\"", turn);
			Assert.Contains("ScenarioInfoPanel: active, hidden", run.Show("ScenarioInfoPanel"));
			// The AI factions have played until the game waits for the human player.
			Assert.NotEmpty(gs.events);
		}
	}

	[Fact]
	public void TheScenariosNameOnlyAreasOfTheMap()
	{
		using (GameRun run = new GameRun(prefs: GameRun.TutorialsSeen()))
		{
			// A default game is started only to get a GameController with the map loaded; every
			// scenario file is then checked against that one map.
			run.Run("MainMenu NewGame", "NewGamePanel StartGame");
			GameController gc = GameState.currentGameState.gc;
			foreach (string xml in Scenario.scenarioXML)
			{
				Scenario s = Scenario.Load("Scenarios/" + xml);
				var names = s.unitPlacements.Select(p => p.mapArea)
					.Concat(s.victoryPoints.Select(v => v.mapArea))
					.Concat(s.disabledMapAreas)
					.Concat(s.flags.Where(f => f.type == Defines.FlagType.MapArea).Select(f => f.target))
					.Concat(s.reinforcements.SelectMany(r => r.validSpawnMapAreas));
				Assert.All(names, n => Assert.NotNull(gc.GetMapArea(n)));
				// Each flag's spawnName must match an object already present in the scene.
				Assert.All(s.flags, f => Assert.NotNull(UnityEngine.GameObject.Find(f.spawnName)));
			}
			// Every colony has its areas and a city; ColonyData finds them with their neighbours.
			foreach (Defines.Colony colony in System.Enum.GetValues(typeof(Defines.Colony)))
			{
				// None is not a real colony and has no entry in colonyData, so it is skipped.
				if (colony == Defines.Colony.None) continue;
				ColonyData data = gc.colonyData[colony];
				Assert.NotEmpty(data.mapAreas);
				Assert.NotEmpty(data.mapAreasWithCities);
				Assert.NotEmpty(data.landNeighbours.Concat(data.waterNeighbours));
			}
		}
	}
}

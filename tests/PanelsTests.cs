/*
 * Drives whole games through GameRun's text commands and checks the in-game panels by searching
 * the text that run.Show prints for a named object: its active state, child texts, images, colours
 * and interactability. Each test starts a fresh GameRun and plays scripted command lines such as
 * britishGame and britishAdditionalUnits to reach a phase. It then compares the shown text against
 * GameState.currentGameState. Lines joins scripts where a test needs a longer one, and Count
 * tallies repeated entries such as card clones so they can be matched against list sizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PanelsTests
{
	// A new game of 1775 with the British Regulars played by the user and the other factions by the computer.
	static readonly string[] britishGame = { "MainMenu NewGame", "set ArmyContinentalArmy 1", "set ArmyBritishRegulars 0", "NewGamePanel StartGame", "ScenarioInfoPanel OnClose" };

	// The user's two additional units of round 0, then the end of the phase: the computer plays on until the user is needed.
	static readonly string[] britishAdditionalUnits = { "click", "click Boston", "click Halifax", "EndPhaseButton EndPhase" };

	/// <summary>
	/// Joins the scripts in argument order, so Lines(britishGame, britishAdditionalUnits) plays the
	/// new game and then the user's placements and the end of the first phase.
	/// </summary>
	static string[] Lines(params string[][] parts) { return parts.SelectMany(p => p).ToArray(); }

	/// <summary>
	/// Counts non-overlapping occurrences of part, because splitting on it yields one more piece
	/// than there are matches: Count("a/UID: x/UID: y", "/UID: ") splits into 3 pieces and gives 3
	/// - 1 = 2, and text without part gives 1 - 1 = 0.
	/// </summary>
	static int Count(string text, string part) { return text.Split(new[] { part }, StringSplitOptions.None).Length - 1; }

	[Fact]
	public void EventHistoryListsTheNewestEventsInTheirOwnWordsWhileOpen()
	{
		// Most tests pass GameRun.TutorialsSeen(); the one test started without it sees tutorial
		// panels appear and set Time.timeScale to 0 in the middle of the script.
		using (GameRun run = new GameRun(1, null, GameRun.TutorialsSeen()))
		{
			// Opened before the computer players start: it stays open while they play the Siege of Quebec out.
			run.Run("MainMenu NewGame", "set ScenarioQuebec true", "set ArmyContinentalArmy 1", "NewGamePanel StartGame", "GameController ToggleEventHistoryPanel");
			Assert.Contains("EventHistoryPanel: active", run.Show("EventHistoryPanel"));
			run.Run("ScenarioInfoPanel OnClose");

			List<BaseEvent> events = GameState.currentGameState.events;
			// The history must hold more events than eventHistoryLimit, or the comparison below
			// could not show that older events are cut off.
			Assert.True(events.Count > GameController.eventHistoryLimit);
			// TrimEnd removes trailing newlines so that Split adds no empty entries, which would
			// break the element-by-element comparison.
			string[] lines = GameRun.Find<Text>("EventHistoryText").text.TrimEnd('\n').Split('\n');
			// The expected lines are the events newest first, at most eventHistoryLimit of them,
			// each in its own ToString wording.
			Assert.Equal(events.AsEnumerable().Reverse().Take(GameController.eventHistoryLimit).Select(e => e.ToString()), lines);
			// The newest event is the final score, so the computer players played the scenario to
			// its end while the panel stayed open.
			Assert.StartsWith("Final score was ", lines[0]);

			string shown = run.Show("EventHistoryPanel");
			// Each phrase belongs to a different kind of event, so the panel must show placements,
			// card use, moves, battles, dice, hits, fleeing and victories.
			foreach (string words in new[] { " placed ", " used Movement card ", " moved ", " inititated a battle in ", " rolled ", " applied hit to ", " fled from ", " side were victorious in " })
				Assert.Contains(words, shown);
			// Rich-text colour tags show that event wording is coloured in the panel.
			Assert.Contains("<color=#", shown);

			run.Run("GameController ToggleEventHistoryPanel");
			Assert.Contains("EventHistoryPanel: inactive", run.Show("EventHistoryPanel"));
		}
	}

	[Fact]
	public void ObjectivesListTheColoniesOrVictoryPointAreasOfEachSide()
	{
		using (GameRun run = new GameRun(1, null, GameRun.TutorialsSeen()))
		{
			// In the default scenario the objectives are colonies, each listed under the container
			// named after the side that controls it.
			run.Run("MainMenu NewGame", "NewGamePanel StartGame", "ScenarioInfoPanel OnClose", "GameController ToggleObjectivesPanel");
			GameState gs = GameState.currentGameState;
			string shown = run.Show("ObjectivesPanel");
			Assert.Contains("ObjectiveText: \"" + gs.scenario.victoryConditions + "\"", shown);
			// Colony.None is skipped; every other colony's enum name is turned into words by
			// ToWords, as the Nova Scotia check below shows.
			foreach (KeyValuePair<Defines.Colony, Defines.Side> p in gs.colonyControl.Where(p => p.Key != Defines.Colony.None))
				Assert.Contains(p.Value + "ColonyContainer/Colony(Clone)/Text: \"" + p.Key.ToString().ToWords() + "\"", shown);
			Assert.Contains("BritishColonyContainer/Colony(Clone)/Text: \"Nova Scotia\"", shown);
			Assert.Contains("AmericanColonyContainer/Colony(Clone)/Text: \"Maryland\"", shown);

			run.Run("GameController ToggleObjectivesPanel");
			Assert.Contains("ObjectivesPanel: inactive", run.Show("ObjectivesPanel"));

		}
		using (GameRun run = new GameRun(1, null, GameRun.TutorialsSeen()))
		{
			// In the Quebec scenario the objectives are victory point areas instead, listed by
			// city name under the container of the side that controls them.
			run.Run("MainMenu NewGame", "set ScenarioQuebec true", "NewGamePanel StartGame", "ScenarioInfoPanel OnClose", "GameController ToggleObjectivesPanel");
			GameState gs = GameState.currentGameState;
			string shown = run.Show("ObjectivesPanel");
			Assert.Contains("Victory points: Quebec 3", shown);
			List<MapArea> objectives = gs.gc.GetMapAreas().Where(a => a.victoryPoints > 0).ToList();
			// Exactly four areas carry victory points, and exactly four Colony entries are shown,
			// so no colony names are listed beside them.
			Assert.Equal(4, objectives.Count);
			foreach (MapArea a in objectives)
				Assert.Contains(a.controlledBy + "ColonyContainer/Colony(Clone)/Text: \"" + a.cityName + "\"", shown);
			Assert.Equal(4, Count(shown, "/Colony(Clone)/Text: \""));
			Assert.Contains("\"Fort Saint-Jean\"", shown);
		}
	}

	[Fact]
	public void AllyCardsShowTheAllysHandOnlyWhereThePhaseAllows()
	{
		using (GameRun run = new GameRun(1, null, GameRun.TutorialsSeen()))
		{
			// The user's British Regulars hold the turn, so the ally button is interactable.
			run.Run(britishGame);
			GameState gs = GameState.currentGameState;
			Assert.Equal(Defines.Faction.BritishRegulars, gs.GetCurrentPlayer().faction);
			Assert.DoesNotContain("not interactable", run.Show("AllyCardsButton"));

			run.Run("AllyCardsButton Click");
			// The ally shown for the British Regulars is the Loyalist Militia, whose hand the
			// panel must list card by card, each under a clone named by the card's UID.
			List<Card> hand = gs.players[(int)Defines.Faction.LoyalistMilitia].cardsInHand;
			string shown = run.Show("AllyCardsPanel");
			Assert.Contains("AllyCardsPanel: active", shown);
			Assert.Equal(hand.Count, Count(shown, "/UID: "));
			foreach (Card card in hand) Assert.Contains(card.uid + "(Clone)/UID: \"" + card.uid + "\"", shown);

			// A click on an ally's card does nothing: no card taken up, the panel stays.
			run.Run(hand[0].uid + "(Clone) OnClick");
			Assert.Null(gs.GetCurrentPlayer().selectedCard);
			Assert.Contains("AllyCardsPanel: active", run.Show("AllyCardsPanel"));
			run.Run("AllyCardsButton Click");
			Assert.Contains("AllyCardsPanel: inactive", run.Show("AllyCardsPanel"));

			// The Loyalist computer player's battle waits on the user's hits: the button is off and the panel closed.
			run.Run("AllyCardsButton Click");
			// The panel was reopened just before this, so finding it inactive below shows that it
			// closed when the turn passed to the computer, and that the click on the disabled
			// button did not reopen it.
			run.Run(britishAdditionalUnits);
			Assert.True(gs.GetCurrentPlayer().isAI);
			Assert.Contains("not interactable", run.Show("AllyCardsButton"));
			run.Run("AllyCardsButton Click");
			Assert.Contains("AllyCardsPanel: inactive", run.Show("AllyCardsPanel"));
		}
	}

	[Fact]
	public void CityNamesCardsAndColonyViewToggle()
	{
		using (GameRun run = new GameRun(6, null, GameRun.TutorialsSeen()))
		{
			// The user's reinforcements phase of round 1, with the cards in hand.
			run.Run(Lines(britishGame, britishAdditionalUnits));
			GameState gs = GameState.currentGameState;
			Assert.Equal(Defines.Phase.Reinforcements, gs.currentPhase);
			Player player = gs.GetCurrentPlayer();
			Assert.False(player.isAI);

			// The hand is recorded as shown, so hiding it and showing it again can be checked to
			// restore identical text.
			string shown = run.Show("CardHandContainer");
			Assert.Equal(player.cardsInHand.Count, Count(shown, "/UID: "));
			foreach (Card card in player.cardsInHand) Assert.Contains("UID: \"" + card.uid + "\"", shown);
			run.Run("GameController ToggleCards");
			Assert.Contains("CardHandContainer: inactive", run.Show("CardHandContainer"));
			// While the hand is hidden, the toggle button's image switches to ToggleCardsOff.
			Assert.Contains("image ToggleCardsOff", run.Show("ToggleCardsButtonImage"));
			run.Run("GameController ToggleCards");
			Assert.Equal(shown, run.Show("CardHandContainer"));

			// City names start hidden: the first toggle shows them with the CityNamesOn image, and
			// the second hides them again.
			run.Run("GameController ToggleCityNames");
			Assert.Contains("CityNames: active", run.Show("CityNames"));
			Assert.Contains("image CityNamesOn", run.Show("CityNamesButtonImage"));
			run.Run("GameController ToggleCityNames");
			Assert.Contains("CityNames: inactive", run.Show("CityNames"));

			// Baltimore, Maryland: an American colony, not highlighted in the British phase.
			Assert.Equal(Defines.Side.American, gs.colonyControl[Defines.Colony.Maryland]);
			Assert.False(gs.gc.GetMapArea("Baltimore").highlighted);
			// The normal view colours an area by the side that controls it; the Color is cast to
			// Color32 so that its text matches the colour that Show prints.
			Assert.Contains("colour " + (Color32)gs.gc.mapColorAmericanControl, run.Show("Baltimore"));
			// Colony view recolours areas by colony instead, so Cumberland takes Nova Scotia's
			// colour; a second click returns to side colours.
			run.Run("ColonyViewButton Click");
			Assert.Contains("colour " + ColonyData.colonyColors[Defines.Colony.Maryland], run.Show("Baltimore"));
			Assert.Contains("colour " + ColonyData.colonyColors[Defines.Colony.NovaScotia], run.Show("Cumberland"));
			run.Run("ColonyViewButton Click");
			Assert.Contains("colour " + (Color32)gs.gc.mapColorAmericanControl, run.Show("Baltimore"));
		}
	}

	[Fact]
	public void StatusEffectsFledAndTurnCountersFollowTheGame()
	{
		using (GameRun run = new GameRun(43, null, GameRun.TutorialsSeen()))
		{
			run.Run(britishGame);
			GameState gs = GameState.currentGameState;
			// The turn counter is checked against the player order both at the start and after the
			// computer players have moved on.
			AssertTurnCounter(run, gs);
			Assert.Empty(gs.activeStatusEffects);
			Assert.DoesNotContain("StatusEffect(Clone)", run.Show("StatusEffectPanel"));

			// The Loyalist computer player has played a status effect card, and a battle waits on the user's hits.
			run.Run(britishAdditionalUnits);
			Assert.Equal(1, gs.round);
			AssertTurnCounter(run, gs);
			Assert.NotEmpty(gs.activeStatusEffects);
			string shown = run.Show("StatusEffectPanel");
			// There is one StatusEffect clone per active effect, each showing the icon, name and
			// info indexed by the effect's enum value.
			Assert.Equal(gs.activeStatusEffects.Count, Count(shown, "StatusEffect(Clone)/NameText: "));
			foreach (Defines.StatusEffect effect in gs.activeStatusEffects)
			{
				Assert.Contains("IconImage: image Textures/StatusEffects/" + (int)effect, shown);
				Assert.Contains("NameText: \"" + StatusEffectController.statusEffectName[(int)effect] + "\"", shown);
				Assert.Contains("InfoText: \"" + StatusEffectController.statusEffectInfo[(int)effect] + "\"", shown);
			}

			// The battle left units in the fled area, so the counter has non-zero values to
			// compare.
			MapArea fled = gs.gc.GetMapAreaFled();
			Assert.True(fled.mapUnits.Sum(u => u.count) > 0);
			shown = run.Show("FledCounter");
			// Each counter label is paired with the unit type whose fled count it must show.
			foreach (KeyValuePair<string, Defines.UnitType> c in new Dictionary<string, Defines.UnitType> {
				{ "CA", Defines.UnitType.ContinentalArmy }, { "PM", Defines.UnitType.PatriotMilitia }, { "NA", Defines.UnitType.NativeAmericans },
				{ "LM", Defines.UnitType.LoyalistMilitia }, { "Hessians", Defines.UnitType.Hessians } })
				Assert.Contains(c.Key + ": \"" + fled.GetUnitTypeCount(c.Value) + "\"", shown);
		}
	}

	// The round's factions that have had their turn so far, in order; empty places for the rest.
	static void AssertTurnCounter(GameRun run, GameState gs)
	{
		string shown = run.Show("TurnCounterController");
		// Four slots are checked, and slot i shows the sprite of playerOrder[i] once i <=
		// playerOrderIndex: with playerOrderIndex 1, slots 0 and 1 show faction sprites and slots
		// 2 and 3 stay empty.
		for (int i = 0; i < 4; i++)
			Assert.Contains("TurnImage" + i + ": image " + (i <= gs.playerOrderIndex ? "FactionTurnSprites" + (int)gs.playerOrder[i] : "EmptyTurnSprite"), shown);
	}

	[Fact]
	public void TutorialPanelsShowOnceStopTimeAndAreRemembered()
	{
		string folder;
		// Started without TutorialsSeen, so each tutorial panel appears when its moment comes.
		using (GameRun run = new GameRun(14))
		{
			run.Run(britishGame);
			Assert.Contains("TutorialAdditionalUnits: active", run.Show("TutorialAdditionalUnits"));
			// An open tutorial sets Time.timeScale to 0; closing it takes both hiding the panel
			// and setting the time scale back to 1.
			Assert.Equal(0f, Time.timeScale);
			run.Run("TutorialAdditionalUnits SetActive false", "GameController SetTimeScale 1");
			Assert.Contains("TutorialAdditionalUnits: inactive", run.Show("TutorialAdditionalUnits"));
			Assert.Equal(1f, Time.timeScale);

			run.Run("click", "click Boston");
			// The end-turn tutorial waits until both additional units are placed: it is still
			// inactive after Boston and appears after Halifax.
			Assert.Contains("TutorialEndTurn: inactive", run.Show("TutorialEndTurn"));
			run.Run("click Halifax");
			Assert.Contains("TutorialEndTurn: active", run.Show("TutorialEndTurn"));
			Assert.Equal(0f, Time.timeScale);
			run.Run("TutorialEndTurn SetActive false", "GameController SetTimeScale 1");

			// The Loyalist computer player's battle: the user assigns the hits.
			run.Run("EndPhaseButton EndPhase");
			Assert.Contains("TutorialHits: active", run.Show("TutorialHits"));
			Assert.Equal(0f, Time.timeScale);
			run.Run("TutorialHits SetActive false", "GameController SetTimeScale 1");

			Tutorial.TutorialFlags seen = Tutorial.TutorialFlags.AdditionalUnits | Tutorial.TutorialFlags.EndTurn | Tutorial.TutorialFlags.Hits;
			// The Tutorial setting in PlayerPrefs holds, as an int, the OR of the flags of every
			// tutorial seen.
			Assert.Equal((int)seen, PlayerPrefs.GetInt(Defines.Setting.Tutorial.ToString()));

			// The data folder is kept so the next run reads the same PlayerPrefs.
			folder = run.folder;
			Application.Quit();
		}
		// The next game, started anew on the same settings, shows none of them again.
		using (GameRun run = new GameRun(1, folder))
		{
			run.Run(britishGame);
			Assert.Contains("TutorialAdditionalUnits: inactive", run.Show("TutorialAdditionalUnits"));
			Assert.Equal(1f, Time.timeScale);
			run.Run("click", "click Boston", "click Halifax");
			Assert.Contains("TutorialEndTurn: inactive", run.Show("TutorialEndTurn"));
			Assert.Equal(1f, Time.timeScale);
			// With the tutorial no longer shown, the ordinary help text tells the user that the
			// placements are done.
			Assert.Contains("All additional units placed", run.Show("HelpText"));
		}
	}

	[Fact]
	public void TheUKeyHidesTheInterfaceAndTheManualOpensInTheWebView()
	{
		using (GameRun run = new GameRun(1, null, GameRun.TutorialsSeen()))
		{
			run.Run("MainMenu NewGame", "NewGamePanel StartGame", "ScenarioInfoPanel OnClose");
			// Pressing U hides both the canvas and the map overlays; pressing it again shows both.
			run.Run("key U");
			Assert.Contains("Canvas: inactive", run.Show("Canvas"));
			Assert.Contains("MapOverlays: inactive", run.Show("MapOverlays"));
			run.Run("key U");
			Assert.Contains("Canvas: active", run.Show("Canvas"));
			Assert.Contains("MapOverlays: active", run.Show("MapOverlays"));

			run.Run("GameController ShowGameManual");
			// The manual is a local file opened in the UniWebView; hiding it deactivates
			// GameManual, and the web view reports that it is no longer shown.
			Assert.Contains("MobileBrowser: web view shown file:///android_asset/index.html", run.Show("GameManual"));
			run.Run("GameController HideGameManual");
			Assert.Contains("GameManual: inactive", run.Show("GameManual"));
			Assert.False(GameRun.Find<UniWebView>("MobileBrowser").isShown);
		}
	}
}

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
	static readonly string[] shortGame = {
		"MainMenu NewGame", "set NewGamePanel/Scenario1775Short true",
		"set ArmyBritishRegulars 0", "set ArmyLoyalistMilitia 0", "set ArmyContinentalArmy 0", "set ArmyPatriotMilitia 0",
		"NewGamePanel StartGame", "ScenarioInfoPanel OnClose", "click" };

	static GameRun ShortGame(int seed, Dictionary<string, int> prefs = null)
	{
		GameRun run = new GameRun(seed, null, prefs ?? GameRun.TutorialsSeen());
		run.Run(shortGame);
		return run;
	}

	static GameState Game { get { return GameState.currentGameState; } }

	static MapArea Area(string name) { return GameRun.Find<MapArea>(name); }

	static int Units(string area, Defines.UnitType type) { return Area(area).GetUnitTypeCount(type); }

	static int Moving(string area, Defines.UnitType type, Defines.Side side) { return Area(area).GetUnitTypeMovingCount(type, side); }

	static string[] Highlighted() { return Game.gc.GetMapAreas().Where(a => a.highlighted).Select(a => a.name).OrderBy(n => n).ToArray(); }

	static bool Active(string name) { return HexWar.Host.Host.Find(name).activeInHierarchy; }

	static T Phase<T>() where T : BasePhase { return (T)Game.phaseLookup[Game.currentPhase]; }

	static List<T> Events<T>() where T : BaseEvent { return Game.events.OfType<T>().ToList(); }

	// Plays the open battle as its users would: rolls when the roll button shows, declines command decisions and
	// takes the first unit offered on the hit selector, until the battle panel closes.
	static void FightBattle(GameRun run)
	{
		BattlePanelController panel = GameRun.Find<BattlePanelController>("BattlePanel");
		for (int i = 0; i < 100 && panel.gameObject.activeInHierarchy; i++)
		{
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
			run.Run("MainMenu NewGame", "set ArmyBritishRegulars 0", "set ArmyLoyalistMilitia 1", "set ArmyContinentalArmy 0",
				"set ArmyPatriotMilitia 1", "NewGamePanel StartGame", "ScenarioInfoPanel OnClose");
			Assert.Contains("FactionNameText: \"British Regulars\"", run.Show("FactionChangeButton"));
			run.Run("click");
			Assert.False(Active("FactionChangeButton"));
			Assert.Contains("2 additional units available.", run.Show("GameController"));
			Assert.Equal(Game.gc.GetMapAreas().Where(a => a.GetUnitTypeCount(Defines.Side.British) > 0).Select(a => a.name).OrderBy(n => n), Highlighted());

			run.Run("click Boston");
			Assert.Contains("units British 6 x British Regulars", run.Show("Boston"));
			Assert.Contains("1 additional units available.", run.Show("GameController"));
			run.Run("UndoButton Click");
			Assert.Contains("units British 5 x British Regulars", run.Show("Boston"));
			Assert.Contains("not interactable", run.Show("UndoButton"));

			run.Run("click Worcester", "click Boston", "click Quebec", "click Boston");
			Assert.Equal(0, Units("Worcester", Defines.UnitType.BritishRegulars));
			Assert.Equal(6, Units("Boston", Defines.UnitType.BritishRegulars));
			Assert.Equal(4, Units("Quebec", Defines.UnitType.BritishRegulars));
			Assert.Contains("All additional units placed", run.Show("GameController"));
			Assert.Empty(Highlighted());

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
			Assert.Contains("3 units available. (3 reinforcements, 0 fled units)", run.Show("GameController"));
			Assert.Equal(new[] { "Halifax", "Montreal", "Quebec", "Savannah" }, Highlighted());
			run.Run("click Quebec");
			Assert.Equal(4, Units("Quebec", Defines.UnitType.BritishRegulars));
			run.Run("UndoButton Click");
			Assert.Equal(3, Units("Quebec", Defines.UnitType.BritishRegulars));

			run.Run("BR09(Clone) OnClick");
			Assert.True(GameRun.Find<CardController>("CardHand/BR09(Clone)").highlighted);
			Assert.True(Active("BR09(Clone)/Tick(Clone)"));
			run.Run("Tick(Clone) OnTickClick");
			Assert.Equal(5, Units("Quebec", Defines.UnitType.BritishRegulars));
			Assert.DoesNotContain(Game.players[0].cardsInHand, c => c.uid == "BR09");
			run.Run("UndoButton Click");
			Assert.Equal(3, Units("Quebec", Defines.UnitType.BritishRegulars));
			Assert.Contains("BR09(Clone)", run.Show("CardHand"));

			run.Run("BR10(Clone) OnClick", "Cross(Clone) OnCrossClick");
			Assert.False(Game.players[0].selectedCard != null);
			run.Run("BR10(Clone) OnClick", "Tick(Clone) OnTickClick");
			Assert.Contains("Add 3 Hessians reinforcements", run.Show("GameController"));
			run.Run("click Halifax", "click Halifax", "click Savannah");
			Assert.Equal(2, Units("Halifax", Defines.UnitType.Hessians));
			Assert.Equal(1, Units("Savannah", Defines.UnitType.Hessians));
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
			run.Run("click Quebec", "click Quebec", "click Quebec", "EndPhaseButton Click");
			run.Run("BR03(Clone) OnClick");
			Assert.Contains("Boston", Highlighted());
			run.Run("Tick(Clone) OnTickClick");
			Assert.Contains("Armies to move: 3 (1 x Land Movement)", run.Show("GameController"));

			run.Run("click Boston");
			string panel = run.Show("CreateArmyPanel");
			Assert.Contains("MapAreaText: \"Massachusetts\"", panel);
			Assert.Contains("Slider: slider 1", panel);
			run.Run("set CreateArmyFactionPanel(Clone)/Slider 5", "CreateButton Click");
			Assert.Equal(new[] { "Boston", "Portsmouth", "Providence", "Worcester" }, Highlighted());
			Assert.Contains("Count: \"5\"", run.Show("CurrentArmyPanel"));
			run.Run("CancelButton OnClick");
			Assert.False(Active("CurrentArmyPanel"));
			Assert.Contains("Armies to move: 3", run.Show("GameController"));

			run.Run("click Boston", "set CreateArmyFactionPanel(Clone)/Slider 5", "CreateButton Click", "click Providence");
			Assert.Equal(0, Units("Boston", Defines.UnitType.BritishRegulars));
			Assert.Equal(5, Moving("Providence", Defines.UnitType.BritishRegulars, Defines.Side.British));
			Assert.Contains("Armies to move: 2", run.Show("GameController"));
			run.Run("UndoButton Click");
			Assert.Equal(5, Units("Boston", Defines.UnitType.BritishRegulars));
			Assert.Equal(0, Moving("Providence", Defines.UnitType.BritishRegulars, Defines.Side.British));
			Assert.Contains("Armies to move: 3", run.Show("GameController"));

			run.Run("click Boston", "set CreateArmyFactionPanel(Clone)/Slider 5", "CreateButton Click", "click Providence");
			run.Run("click NewYork", "CreateButton Click", "click NewHaven");
			run.Run("click Quebec", "set CreateArmyFactionPanel(Clone)/Slider 2", "CreateButton Click", "click Montreal");
			Assert.Contains("All armies moved!", run.Show("GameController"));
			Assert.Empty(Highlighted());
			Assert.Equal(0, Units("NewYork", Defines.UnitType.BritishRegulars));
			Assert.Equal(3, Units("NewYork", Defines.UnitType.LoyalistMilitia));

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
			run.Run("click Quebec", "click Quebec", "click Quebec", "EndPhaseButton Click", "BR03(Clone) OnClick", "Tick(Clone) OnTickClick",
				"click Boston", "set CreateArmyFactionPanel(Clone)/Slider 5", "CreateButton Click", "click Worcester",
				"click NewYork", "CreateButton Click", "click NewHaven", "EndPhaseButton Click");
			string selector = run.Show("BattleSelector");
			Assert.Contains("tooltip \"Massachusetts\"", selector);
			Assert.Contains("tooltip \"Connecticut\"", selector);
			Assert.False(GameRun.Find<UnityEngine.UI.Button>("EndPhaseButton").interactable);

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
			Assert.Equal(5, Phase<BattlePhase>().diceList.Count);
			BattleDiceResultEvent roll = Events<BattleDiceResultEvent>().Single();
			Assert.Equal(Defines.Side.American, roll.sourceSide);
			Assert.Equal(2, roll.diceResults.Count(d => d.unitType == Defines.UnitType.ContinentalArmy));
			Assert.Equal(3, roll.diceResults.Count(d => d.unitType == Defines.UnitType.PatriotMilitia));
			Assert.All(roll.diceResults, d => Assert.Contains(d.diceSide, Dice.diceValueLookupByUnitType[d.unitType]));
			foreach (Defines.UnitType type in new[] { Defines.UnitType.ContinentalArmy, Defines.UnitType.PatriotMilitia })
				Assert.Equal(roll.diceResults.Count(d => d.unitType == type && d.diceSide == Defines.DiceSide.Flee), Game.gc.fled.GetUnitTypeCount(type));
			Assert.Equal(5 - roll.diceResults.Count(d => d.diceSide == Defines.DiceSide.Hit), Units("Worcester", Defines.UnitType.BritishRegulars));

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
				int defeated;
				Game.stats[side].TryGetValue(Defines.Stat.UnitsDefeated, out defeated);
				Assert.Equal(hits, defeated);
			}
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
			Assert.False(Active("TruceIndicator1"));
			run.Run("click Savannah", "click Savannah", "EndPhaseButton Click");
			Assert.Equal(Defines.Phase.Movement, Game.currentPhase);
			Assert.Contains("Select a movement card", run.Show("GameController"));

			run.Run("LM15(Clone) OnClick", "Tick(Clone) OnTickClick");
			Assert.True(Game.players[(int)Defines.Faction.LoyalistMilitia].truceCardPlayed);
			Assert.True(Active("TruceIndicator1"));
			Assert.False(Active("TruceIndicator0"));
			Assert.True(GameRun.Find<UnityEngine.UI.Button>("EndPhaseButton").interactable);

			run.Run("EndPhaseButton Click");
			Assert.Equal(Defines.Phase.Battle, Game.currentPhase);
			Assert.Contains("All battles resolved", run.Show("GameController"));
			run.Run("EndPhaseButton Click");
			Assert.Equal(3, Game.players[(int)Defines.Faction.LoyalistMilitia].cardsInHand.Count);
			Assert.Equal(Defines.Phase.Reinforcements, Game.currentPhase);
			Assert.Contains("FactionText: \"British Regulars\"", run.Show("GameController"));
			Assert.Contains("FactionNameText: \"British Regulars\"", run.Show("FactionChangeButton"));
			Assert.Contains("BR15(Clone)", run.Show("CardHand"));
			run.Run("click");
			Assert.False(Active("FactionChangeButton"));
			Assert.True(Active("TruceIndicator1"));
		}
	}
}

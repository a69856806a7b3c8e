/*
 * A scenario definition that Load reads from an XML resource with XmlSerializer and Setup applies
 * to a new game. Setup works in a fixed order: colony data, starting units, victory points, map
 * areas reset to neutral and enabled or disabled, flags, LOD refresh, automatic capture checks,
 * one player per faction with human or AI control, card assignment and shuffling, first draws,
 * multiplayer state, and finally the start panel with the scenario text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Plain fields map to XML elements with the same name; list fields use the array and item names
/// given below.
/// </summary>
[XmlRoot("scenario")]
public class Scenario {

    public string name;
    public string history;
    public string victoryConditions;
    public Defines.GameEndType gameEndType;
    public int gameEndTurn;
    public int gameMaxTurn;
    public Defines.VictoryType victoryType;

    [XmlArray("flags"), XmlArrayItem("flag")]
    public List<Flag> flags = new List<Flag>();

    [XmlArray("unitPlacements"), XmlArrayItem("unitPlacement")]
    public List<UnitPlacement> unitPlacements = new List<UnitPlacement>();

    [XmlArray("additionalUnits"), XmlArrayItem("unit")]
    public List<MapUnit> additionalUnits = new List<MapUnit>();

    [XmlArray("reinforcements"), XmlArrayItem("unit")]
    public List<MapUnit> reinforcements = new List<MapUnit>();

    [XmlArray("victoryPoints"), XmlArrayItem("victoryPoint")]
    public List<VictoryPoint> victoryPoints = new List<VictoryPoint>();

    [XmlArray("cards"), XmlArrayItem("card")]
    public List<string> cards = new List<string>();

    /// <summary>
    /// Entries are matched against each map area's name in Setup.
    /// </summary>
    public List<string> disabledMapAreas = new List<string>();

    /// <summary>
    /// Parallel arrays: index i in the display names matches index i in the resource names.
    /// </summary>
    public static string[] scenarioList = new string[] { "1775", "1775 (Short)", "Siege of Quebec"};
    public static string[] scenarioXML = new string[] { "1775Full", "1775Short", "Quebec" };

    /// <summary>
    /// resourcePath is relative to a Resources folder and has no file extension, as Resources.Load
    /// expects.
    /// </summary>
    public static Scenario Load(string resourcePath) {
        TextAsset _xml = Resources.Load(resourcePath, typeof(TextAsset)) as TextAsset;
        if (_xml == null) {
            Debug.LogError("Could not load text asset " + resourcePath);
        }

        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;
        xmlDoc.Load(new StringReader(_xml.text));

        XmlSerializer serializer = new XmlSerializer(typeof(Scenario));
        StringReader reader = new StringReader(_xml.ToString());
        XmlTextReader xmlReader = new XmlTextReader(reader);
        // With a null resolver, external references inside the XML are not resolved.
        xmlReader.XmlResolver = null;
        Scenario sr = serializer.Deserialize(xmlReader) as Scenario;
        xmlReader.Close();
        reader.Close();
        return sr;
    }

    public void Setup(GameState gs, NewGameParams newGameParams) {
        GameController gc = gs.gc;
        Debug.Log("# Scenario Setup: Colonies");
        // Colony data is created for every Colony enum value, not only for the colonies this
        // scenario uses.
        Defines.Colony[] colonies = (Defines.Colony[])Enum.GetValues(typeof(Defines.Colony));
        for (int i = 0; i < colonies.Length; i++)
            gc.colonyData[colonies[i]] = new ColonyData(gs, colonies[i]);
        
        Debug.Log("# Scenario Setup: Adding Initial Units");
        for (int i = 0; i < unitPlacements.Count; i++) {
            UnitPlacement unitPlacement = this.unitPlacements[i];
            // Map areas are looked up by name; one placement can add several units to the same
            // area.
            MapArea mapArea = gc.GetMapArea(unitPlacement.mapArea);
            for (int j = 0; j < unitPlacement.mapUnits.Count; j++) {
                mapArea.AddMapUnit(unitPlacement.mapUnits[j]);
            }
        }

        // Set victory points per map area
        Debug.Log("# Scenario Setup: Setting Victory Points");
        for (int i = 0; i < this.victoryPoints.Count; i++) {
            VictoryPoint victoryPoint = this.victoryPoints[i];
            MapArea mapArea = gc.GetMapArea(victoryPoint.mapArea);
            // Areas that are not listed keep whatever victoryPoints they already had.
            mapArea.victoryPoints = victoryPoint.value;
        }

        // Set disabled map areas
        Debug.Log("# Scenario Setup: Enabling Map Areas");
        List<MapArea> mapAreas = gc.GetMapAreas();
        for (int i = 0; i < mapAreas.Count; i++) {
            MapArea ma = mapAreas[i];
            // Every area is reset to neutral before the flags below are initialised.
            ma.controlledBy = Defines.Side.Neutral;
            if (this.disabledMapAreas.Contains(ma.name))
                ma.SetUsed(false);
            else
                ma.SetUsed(true);
        }

        Debug.Log("# Scenario Setup: Setting Up Flags");
        for (int i = 0; i < this.flags.Count; i++)
            this.flags[i].Init(gs);

        GameState.currentGameState.gc.cameraController.GetCameraLOD().UpdateLodObjects();

        // Check control for colonies where there are no units to cause automatic capture
        if (this.victoryType == Defines.VictoryType.VictoryPoints) {
            // Capture checks run once per faction, British factions first.
            gs.CheckVictoryPointCapture(Defines.Faction.BritishRegulars);
            gs.CheckVictoryPointCapture(Defines.Faction.LoyalistMilitia);
            gs.CheckVictoryPointCapture(Defines.Faction.ContinentalArmy);
            gs.CheckVictoryPointCapture(Defines.Faction.PatriotMilitia);
        }

        Debug.Log("# Scenario Setup: Preparing Card Decks");
        // Player slots are indexed by the Faction enum's integer value, so the enum values must
        // run from 0 to count-1.
        int factionCount = Enum.GetNames(typeof(Defines.Faction)).Length;
        gs.players = new Player[factionCount];
        for (int i = 0; i < factionCount; i++) {
            Defines.Faction faction = (Defines.Faction)i;
            Defines.Side side;
            
            // Only BritishRegulars and LoyalistMilitia are British; every other faction is
            // American.
            if(faction == Defines.Faction.BritishRegulars || faction == Defines.Faction.LoyalistMilitia) {
                side = Defines.Side.British;
            }
            else {
                side = Defines.Side.American;
            }

            // Without new-game parameters, every faction gets a Hard FullAI.
            if(newGameParams == null) {
                gs.players[i] = new Player(gc, side, faction, new FullAI(gs, Defines.AIDifficulty.Hard));
            }
            else {
                // A faction is human when it is marked Human, or in multiplayer when it is on the
                // parameters' multiplayer side.
                if(newGameParams.playerType[i] == Defines.AIDifficulty.Human || (newGameParams.isMultiplayer && side == newGameParams.mpSide)){
                    gs.players[i] = new Player(gc, side, faction, null);
                }
                else {
                    // Reads gs.scenario, not this instance: ColonyControl uses FullAI, and any
                    // other victory type uses QuebecAI.
                    if(gs.scenario.victoryType == Defines.VictoryType.ColonyControl) {
                        gs.players[i] = new Player(gc, side, faction, new FullAI(gs, newGameParams.playerType[i]));
                    }
                    else {
                        gs.players[i] = new Player(gc, side, faction, new QuebecAI(gs, newGameParams.playerType[i]));
                    }
                }
            }
        }

        Debug.Log("# Scenario Setup: Assigning Cards");
        for (int i = 0; i < cards.Count; i++) {
            Card card = CardDeck.fullCardDeck.GetCardByUID(cards[i]);
            // Each card goes into the deck of the faction it belongs to; every uid must exist in
            // the full deck.
            gs.players[(int)card.faction].cardDeck.Add(card);
        }

        // Shuffle each faction's cards
        Debug.Log("# Scenario Setup: Shuffling Cards");
        for (int i = 0; i < factionCount; i++)
            gs.players[i].cardDeck.cards.Shuffle();

        // Draw cards for the first time
        Debug.Log("# Scenario Setup: Drawing Cards");
        // Hands start empty, so CheckCards draws three cards for each faction that has a movement
        // card somewhere, and keeps redrawing until one is in hand.
        for (int i = 0; i < gs.players.Length; i++)
            gs.players[i].CheckCards();

        // Multiplayer
        gs.isMultiplayer = newGameParams != null && newGameParams.isMultiplayer;
        if (gs.isMultiplayer) {
            // The side from the parameters both starts the game and is the current side.
            gs.mpFirstSide = newGameParams.mpSide;
            gs.mpCurrentSide = gs.mpFirstSide;
        }

        Debug.Log("# Showing Game Start Panel");
        ScenarioInfoPanelController cip = gs.gc.scenarioInfoPanel;
        cip.Show(name, history, victoryConditions);
    }
}

/*
 * Runs the game scene. A static constructor fills the faction, side, unit-type and color lookup
 * tables. Start caches each active MapArea under mapAreaContainer by name, then LoadGameData loads
 * textures, the card deck and preferences before starting a fresh scenario, joining a multiplayer
 * game or loading a save slot. Game rules live in the static GameState.currentGameState, which
 * nearly every method reads. Loading rebuilds that state, re-attaches AI objects, restores each
 * area's units from ES2 entries keyed by area name, and then recomputes control, victory points
 * and the current phase. SendMultiplayerTurn writes the same keys that LoadMultiplayer reads, and
 * the remaining methods drive UI panels and run coroutines that animate armies moving, defenders
 * stepping aside and winners returning.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using DG.Tweening;

public class GameController : MonoBehaviour {

    public static readonly string
    gameObjectName = "GameController";

    /// <summary>
    /// Caps how many of the newest events RefreshEventHistoryPanel writes into eventHistoryText.
    /// Older entries stay in GameState.events and are simply not shown.
    /// </summary>
    public static readonly int
    eventHistoryLimit = 50;

    // Camera

    [Header("Camera")]
    public CameraController cameraController;

    // Canvases

    [Header("UI")]
    public CanvasScaler canvasScaler;

    public GameObject
    uiCenter;

    public Text
    factionChangeButtonText;

    /// <summary>
    /// Start overwrites its sizeDelta with 50 x 540, so a size set on it in the inspector does not
    /// survive entering play.
    /// </summary>
    public RectTransform
    buttonLayoutController;

    // Card Stuff

    [Header("Cards")]
    public GameObject
    cardHand,
    cardsContainer;

    // UI Stuff

    [Header("General")]
    public LoadingController loadingPanel;
    public GameObject playerInfoPanel;
    public GameObject factionChangeButton;
    public GameObject statusEffectPanel;
    public Button endPhaseButton;
    public GameObject endPhaseButtonGlow;
    public TurnCounterController turnCounterController;
    /// <summary>
    /// SendMultiplayerTurn shows this while the turn upload is in flight. SendGameTurnCallback
    /// hides it only when the game has ended; otherwise the MainMenu scene is loaded.
    /// </summary>
    public GameObject multiplayerSendingPanel;
    public ScenarioInfoPanelController scenarioInfoPanel;
    public BattleSelectorController battleSelector;
    public CreateArmyPanelController createArmyPanel;
    public GameObject currentArmyPanel;
    public GameObject gameOverPanel;
    public GameObject battlePanel;
    public GameObject allyCardsPanel;
    public GameObject cancelButton;
    public Text cancelButtonText;
    public GameObject diceContainer;
    public GameObject mapAreaContainer;
    public GameObject sliderDivider;
    public Image phaseImage;
    public Text factionText;
    public Text roundText;
    public Text helpText;
    public Text helpText2;
    /// <summary>
    /// Off-board areas that the per-area save and load loops do not cover. Their units are stored
    /// under the fixed keys mapArea_reinforcements_mapUnits and mapArea_fled_mapUnits, and for
    /// these two areas only the mapUnits list is written and read, not movingUnits.
    /// </summary>
    public MapArea reinforcements;
    public MapArea fled;
    public Button undoButton;
    public Button allyCardsButton;
    public Image factionCube;

    // Objectives Panel

    public ObjectivesPanelController objectivesPanel;
    public Image objectivesButtonImage;
    public Sprite objectivesOn;
    public Sprite objectivesOff;

    // Event History Panel
    public GameObject eventHistoryPanel;
    public Image eventHistoryButtonImage;
    public Sprite eventHistoryOn;
    public Sprite eventHistoryOff;
    public Text eventHistoryText;
    public ScrollRect eventHistoryScrollRect;

    // Ally Cards Panel

    public Image allyCardsButtonImage;
    public GameObject allyCardsContainer;
    public Sprite allyCardsOn;
    public Sprite allyCardsOff;

    // City Names
    public Image cityNamesButtonImage;
    public GameObject cityNamesContainer;
    public Sprite cityNamesOn;
    public Sprite cityNamesOff;

    // Toggle Cards
    public Image toggleCardsButtonImage;
    public GameObject cardHandContainer;
    public Sprite toggleCardsOn;
    public Sprite toggleCardsOff;

    public Image toggleColonyViewButtonImage;
    public Sprite toggleColonyViewOn;
    public Sprite toggleColonyViewOff;
    /// <summary>
    /// When true, UpdateMapControlColors tints every colony's areas in that colony's own color
    /// instead of the color of the side controlling it. ToggleColonyView flips it.
    /// </summary>
    public bool colonyViewEnabled = false;

    /// <summary>
    /// LoadScenario and the turn-data branch of LoadMultiplayer rebuild one entry per Colony value.
    /// UpdateMapControlColors and GetControlledColoniesByFaction index it directly, so a colony
    /// without an entry makes them throw KeyNotFoundException.
    /// </summary>
    public Dictionary<Defines.Colony, ColonyData> colonyData = new Dictionary<Defines.Colony, ColonyData>();

    public GameObject[] truceIndicators = new GameObject[4];

    public Sprite[] phaseImages = new Sprite[4];

    public Button saveGameButton;
    public SaveGameController saveGameController;

    /// <summary>
    /// LoadGameData looks this up by GameObject name. It stays null when no such object is found,
    /// and LoadGameData then starts the 1775Full scenario and hands that null on to Scenario.Setup.
    /// </summary>
    public NewGameParams newGameParams;

    /// <summary>
    /// Unit types a faction may put into an army, filled in the static constructor. The faction's
    /// own type comes first, then the other types of its side, with NativeAmericans last.
    /// ShowArmyCreateDialog and CreateArmyFromPanel walk this list in the same order.
    /// </summary>
    public static Dictionary<Defines.Faction, List<Defines.UnitType>> armyBuildByFaction = new Dictionary<Defines.Faction, List<Defines.UnitType>>();
    public static Dictionary<Defines.UnitType, Texture> unitTypeLogoLookup = new Dictionary<Defines.UnitType, Texture>();
    /// <summary>
    /// ShowArmyCreateDialog rebuilds this with one slider per unit type present in the selected
    /// area, and CreateArmyFromPanel reads it back. Both filter on the same unit counts, so they
    /// must be called for the same area and faction, or the lookup misses a key.
    /// </summary>
    public static Dictionary<Defines.UnitType, Slider> armyCreateSliderLookup = new Dictionary<Defines.UnitType, Slider>();
    public static Dictionary<Defines.Side, List<Defines.UnitType>> unitTypeListBySide = new Dictionary<Defines.Side, List<Defines.UnitType>>();
    public static Dictionary<Defines.UnitType, Color> colorByUnitType = new Dictionary<Defines.UnitType, Color>();
    /// <summary>
    /// Matches colorByUnitType except for ContinentalArmy, whose glow uses a lighter blue (87, 167,
    /// 251) than its unit color.
    /// </summary>
    public static Dictionary<Defines.Faction, Color> cardGlowColorByFaction = new Dictionary<Defines.Faction, Color>();
    /// <summary>
    /// Maps each of the four factions to its side. GetControlledColoniesByFaction uses it to turn a
    /// faction into the side whose colony control is checked.
    /// </summary>
    public static Dictionary<Defines.Faction, Defines.Side> sideByFaction = new Dictionary<Defines.Faction, Defines.Side>();

    /// <summary>
    /// Keyed by the MapArea GameObject name. The same name forms the save keys
    /// mapArea_&lt;name&gt;_mapUnits and mapArea_&lt;name&gt;_movingUnits, so renaming an area
    /// breaks existing saves and turn data.
    /// </summary>
    private Dictionary<string, MapArea> mapAreaCache = new Dictionary<string, MapArea>();
    /// <summary>
    /// A single list built once in Start from the cache values. GetMapAreas hands out this same
    /// instance, so a caller that edits it changes what every later caller sees.
    /// </summary>
    private List<MapArea> mapAreaCacheList;

    private List<CardController> cardControllerCacheList = new List<CardController>();
    /// <summary>
    /// Built in LoadGameData and keyed by card uid. GetCardController and ShowAllyCardsPanel use it
    /// to find the scene object for a Card held in a player's hand.
    /// </summary>
    private Dictionary<string, CardController> cardControllerCache = new Dictionary<string, CardController>();

    public AudioSource buttonClickSound;
    public AudioSource infantryMoveSound;
    public AudioSource infantryFireSound;
    public GameObject shootSmoke;

    public Shader multiplyShader;
    public Shader pulseShader;

    // ==========================================================================
    // Web View
    // ==========================================================================
    [Header("Web View")]
    public GameObject
    desktopBrowser,
    mobileBrowser;

    // ==========================================================================
    // Map Colors
    // ==========================================================================
    [Header("Map Colors")]
    public Color32 
    mapColorClear,
    mapColorSelected,
    mapColorSelectable,
    mapColorCombat,
    mapColorAIHighlight,
    mapColorDisabled,
    mapColorAmericanControl,
    mapColorBritishControl;

    // ==========================================================================
    // Event Log Colors
    // ==========================================================================
    [Header("Event Log Colors")]
    public Color32[]
    sideHistoryColors;
    
    public Color32[]
    factionHistoryColors;

    public Color32[]
    unitTypeHistoryColors;

    // ==========================================================================
    // Prefabs
    // ==========================================================================
    [Header("Prefabs")]
    public GameObject
    flagContainer,
    flagPrefab;

    private HWMultiplayerManager 
    multiplayerManager;

    public Canvas
    canvas;

    public GameObject
    mapOverlays,
    gameManual;

    /// <summary>
    /// Toggled by the U key in Update. The canvas and the map overlays are hidden and shown
    /// together.
    /// </summary>
    private bool
    uiHidden;

    public bool 
    skipAnimations, 
    skipDiceRolling;

    /// <summary>
    /// Read from PlayerPrefs in LoadGameData. ProcessMovement uses it to pick either the model
    /// prefab or the cube prefab for each temporary moving unit.
    /// </summary>
    public Defines.UnitStyle
    unitStyle;

    /// <summary>
    /// Fills the static lookup tables once, before the class is first used. Being static, they
    /// outlive scene reloads. LoadGameData assigns unitTypeLogoLookup through the indexer, so
    /// running it again overwrites entries instead of throwing.
    /// </summary>
    static GameController() {
        armyBuildByFaction[Defines.Faction.BritishRegulars] = new List<Defines.UnitType>();
        armyBuildByFaction[Defines.Faction.BritishRegulars].Add(Defines.UnitType.BritishRegulars);
        armyBuildByFaction[Defines.Faction.BritishRegulars].Add(Defines.UnitType.LoyalistMilitia);
        armyBuildByFaction[Defines.Faction.BritishRegulars].Add(Defines.UnitType.Hessians);
        armyBuildByFaction[Defines.Faction.BritishRegulars].Add(Defines.UnitType.NativeAmericans);

        armyBuildByFaction[Defines.Faction.LoyalistMilitia] = new List<Defines.UnitType>();
        armyBuildByFaction[Defines.Faction.LoyalistMilitia].Add(Defines.UnitType.LoyalistMilitia);
        armyBuildByFaction[Defines.Faction.LoyalistMilitia].Add(Defines.UnitType.BritishRegulars);
        armyBuildByFaction[Defines.Faction.LoyalistMilitia].Add(Defines.UnitType.Hessians);
        armyBuildByFaction[Defines.Faction.LoyalistMilitia].Add(Defines.UnitType.NativeAmericans);

        armyBuildByFaction[Defines.Faction.ContinentalArmy] = new List<Defines.UnitType>();
        armyBuildByFaction[Defines.Faction.ContinentalArmy].Add(Defines.UnitType.ContinentalArmy);
        armyBuildByFaction[Defines.Faction.ContinentalArmy].Add(Defines.UnitType.PatriotMilitia);
        armyBuildByFaction[Defines.Faction.ContinentalArmy].Add(Defines.UnitType.French);
        armyBuildByFaction[Defines.Faction.ContinentalArmy].Add(Defines.UnitType.NativeAmericans);

        armyBuildByFaction[Defines.Faction.PatriotMilitia] = new List<Defines.UnitType>();
        armyBuildByFaction[Defines.Faction.PatriotMilitia].Add(Defines.UnitType.PatriotMilitia);
        armyBuildByFaction[Defines.Faction.PatriotMilitia].Add(Defines.UnitType.ContinentalArmy);
        armyBuildByFaction[Defines.Faction.PatriotMilitia].Add(Defines.UnitType.French);
        armyBuildByFaction[Defines.Faction.PatriotMilitia].Add(Defines.UnitType.NativeAmericans);

        unitTypeListBySide[Defines.Side.American] = new List<Defines.UnitType>();
        unitTypeListBySide[Defines.Side.American].Add(Defines.UnitType.ContinentalArmy);
        unitTypeListBySide[Defines.Side.American].Add(Defines.UnitType.PatriotMilitia);
        unitTypeListBySide[Defines.Side.American].Add(Defines.UnitType.French);
        unitTypeListBySide[Defines.Side.American].Add(Defines.UnitType.NativeAmericans);

        unitTypeListBySide[Defines.Side.British] = new List<Defines.UnitType>();
        unitTypeListBySide[Defines.Side.British].Add(Defines.UnitType.BritishRegulars);
        unitTypeListBySide[Defines.Side.British].Add(Defines.UnitType.LoyalistMilitia);
        unitTypeListBySide[Defines.Side.British].Add(Defines.UnitType.Hessians);
        unitTypeListBySide[Defines.Side.British].Add(Defines.UnitType.NativeAmericans);

        // The color and side tables use Add, which throws on a repeated key, so each key may
        // appear only once in this constructor.
        colorByUnitType.Add(Defines.UnitType.BritishRegulars, new Color32(211, 23, 27, 255));
        colorByUnitType.Add(Defines.UnitType.LoyalistMilitia, new Color32(246, 198, 0, 255));
        colorByUnitType.Add(Defines.UnitType.ContinentalArmy, new Color32(25, 91, 153, 255));
        colorByUnitType.Add(Defines.UnitType.PatriotMilitia, new Color32(255, 255, 255, 255));
        colorByUnitType.Add(Defines.UnitType.Hessians, new Color32(248, 116, 23, 255));
        colorByUnitType.Add(Defines.UnitType.French, new Color32(122, 9, 153, 255));
        colorByUnitType.Add(Defines.UnitType.NativeAmericans, new Color32(48, 145, 21, 255));

        cardGlowColorByFaction.Add(Defines.Faction.BritishRegulars, new Color32(211, 23, 27, 255));
        cardGlowColorByFaction.Add(Defines.Faction.LoyalistMilitia, new Color32(246, 198, 0, 255));
        cardGlowColorByFaction.Add(Defines.Faction.ContinentalArmy, new Color32(87, 167, 251, 255));
        cardGlowColorByFaction.Add(Defines.Faction.PatriotMilitia, new Color32(255, 255, 255, 255));

        sideByFaction.Add(Defines.Faction.BritishRegulars, Defines.Side.British);
        sideByFaction.Add(Defines.Faction.LoyalistMilitia, Defines.Side.British);
        sideByFaction.Add(Defines.Faction.ContinentalArmy, Defines.Side.American);
        sideByFaction.Add(Defines.Faction.PatriotMilitia, Defines.Side.American);
    }

    /// <summary>
    /// Sets the initial button text and layout size, initialises MapUnit data, and fills the map
    /// area name cache. The cache is built before LoadGameData because every load path looks areas
    /// up by name.
    /// </summary>
    void Start() {

        factionChangeButtonText.text = "Tap to start your turn...";

        buttonLayoutController.sizeDelta = new Vector2(50, 540);

        Debug.Log("# Initialising MapUnit Data");
        MapUnit.Init();

        Debug.Log("# Caching MapUnit Data");
        mapAreaCache.Clear();
        // GetComponentsInChildren without an argument skips inactive objects, so an area that is
        // inactive at Start never enters the cache and is neither saved nor loaded.
        MapArea[] allMapAreas = mapAreaContainer.transform.GetComponentsInChildren<MapArea>();
        foreach (MapArea mapArea in allMapAreas) {
            // Add throws ArgumentException if two areas share a GameObject name; names must be
            // unique because they double as save keys.
            mapAreaCache.Add(mapArea.name, mapArea);
        }
        mapAreaCacheList = new List<MapArea>(mapAreaCache.Values);

        Debug.Log("# Starting LoadGameData");
        LoadGameData();
    }

    /// <summary>
    /// Returns the shared cached list itself, not a copy.
    /// </summary>
    public List<MapArea> GetMapAreas() {
        return mapAreaCacheList;
    }

    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException for a name not cached in Start, for
    /// example a scenario victory point naming an area that does not exist.
    /// </summary>
    public MapArea GetMapArea(string name) {
        return mapAreaCache[name];
    }

    public MapArea GetMapAreaFled() {
        return fled;
    }

    public MapArea GetMapAreaReinforcements() {
        return reinforcements;
    }

    public List<CardController> GetCardControllers() {
        return cardControllerCacheList;
    }

    /// <summary>
    /// Throws KeyNotFoundException when no CardController with that uid was found under
    /// cardsContainer.
    /// </summary>
    public CardController GetCardController(string cardUid) {
        return cardControllerCache[cardUid];
    }

    /// <summary>
    /// Loads the unit logos, builds the card deck and the card controller cache, reads the player
    /// settings, and then chooses how to start the game from NewGameParams. The settings are read
    /// before any game starts, so the loaders and coroutines already see skipAnimations and
    /// unitStyle.
    /// </summary>
    public void LoadGameData() {
        Debug.Log("# Loading Textures");

        // Map UnitType To Logo Texture
        unitTypeLogoLookup[Defines.UnitType.BritishRegulars] = (Texture)Resources.Load("Textures/UnitTypes/0");
        unitTypeLogoLookup[Defines.UnitType.LoyalistMilitia] = (Texture)Resources.Load("Textures/UnitTypes/1");
        unitTypeLogoLookup[Defines.UnitType.ContinentalArmy] = (Texture)Resources.Load("Textures/UnitTypes/2");
        unitTypeLogoLookup[Defines.UnitType.PatriotMilitia] = (Texture)Resources.Load("Textures/UnitTypes/3");
        unitTypeLogoLookup[Defines.UnitType.Hessians] = (Texture)Resources.Load("Textures/UnitTypes/4");
        unitTypeLogoLookup[Defines.UnitType.French] = (Texture)Resources.Load("Textures/UnitTypes/5");
        unitTypeLogoLookup[Defines.UnitType.NativeAmericans] = (Texture)Resources.Load("Textures/UnitTypes/6");

        Debug.Log("# Loading CardDeck");
        CardDeck.Load(this, "CardDeck");

        // The card controllers are gathered after CardDeck.Load has run. Each card uid must be
        // unique, or Add throws.
        cardControllerCacheList = new List<CardController>(cardsContainer.GetComponentsInChildren<CardController>());
        for (int i = 0; i < cardControllerCacheList.Count; i++) {
            CardController cardController = cardControllerCacheList[i];
            cardControllerCache.Add(cardController.card.uid, cardController);
        }

        Debug.Log("# Fetching Preferences");
        // Settings are stored as ints, and only a stored value of exactly 1 counts as on. A
        // missing key falls back to 0, which is off.
        skipAnimations = PlayerPrefs.GetInt(Defines.Setting.SkipAnimations.ToString(), 0) == 1;
        skipDiceRolling = PlayerPrefs.GetInt(Defines.Setting.SkipDiceRolling.ToString(), 0) == 1;
        // The stored string must be a UnitStyle name, or Enum.Parse throws ArgumentException. A
        // missing key defaults to Models.
        unitStyle = (Defines.UnitStyle)Enum.Parse(typeof(Defines.UnitStyle), PlayerPrefs.GetString(Defines.Setting.UnitStyle.ToString(), Defines.UnitStyle.Models.ToString()));
        Debug.Log("Unit Style is: " + unitStyle.ToString());

        Debug.Log("# Getting NewGameParams");
        // GameObject.Find returns null when no active object has this name, which is the case when
        // the scene is opened without going through the menu.
        GameObject go = GameObject.Find(NewGameParams.gameObjectName);
        if (go != null) {
            newGameParams = go.GetComponent<NewGameParams>();
        }

        // Chooses the start path. No params starts the 1775Full scenario. A loadSaveId of -1 means
        // no save slot: a multiplayer game is loaded, or else a fresh scenario is started. Any
        // other value loads that slot; for example, 3 reads 3.save.
        if (newGameParams == null) {
            StartScenario("1775Full");
        } else if (newGameParams.loadSaveId == -1) {
            if (newGameParams.isMultiplayer) {
                LoadMultiplayer();
            } else {
                StartScenario(newGameParams.scenario);
            }
        }else {
            LoadScenario(newGameParams.loadSaveId);
        }
    }

    /// <summary>
    /// Each frame, a right mouse click deselects the current player's card once a game state
    /// exists, and U toggles the whole UI.
    /// </summary>
    void Update() {
        if (GameState.currentGameState != null) {
            GameState gs = GameState.currentGameState;
            Player currentPlayer = gs.GetCurrentPlayer();

            if (currentPlayer != null) {
                // Checked only when a current game state and a current player exist, so a right
                // click during loading does nothing.
                if (Input.GetMouseButtonDown(1)) {
                    currentPlayer.DeselectCard();
                }
            }
        }

        if (Input.GetKeyDown(KeyCode.U)) {
            uiHidden = !uiHidden;
            canvas.gameObject.SetActive(!uiHidden);
            mapOverlays.SetActive(!uiHidden);
        }
    }

    /// <summary>
    /// Replaces any existing game state with a fresh one and lets the named scenario set the board
    /// up. The XML name is stored on the state so that saves and turn data can reload the same
    /// scenario later.
    /// </summary>
    public void StartScenario(string scenarioXML) {
        Debug.Log("# Starting Scenario: " + scenarioXML);
        GameState.currentGameState = new GameState();
        GameState.currentGameState.Init();

        GameState gameState = GameState.currentGameState;
        gameState.scenarioXMLName = scenarioXML;

        Debug.Log("# Loading Scenario: " + scenarioXML);
        gameState.scenario = Scenario.Load("Scenarios/" + scenarioXML);
        // newGameParams is null here when the default scenario was started without menu
        // parameters, so Setup receives null in that case.
        gameState.scenario.Setup(gameState, newGameParams);
    }

    /// <summary>
    /// Restores a saved single-player game. The GameState is deserialised, AI objects are rebuilt,
    /// the scenario is reloaded from its XML, area units are restored from per-name keys, and then
    /// derived values are recomputed before the current phase reads its own saved data. Everything
    /// runs inside the using block, because the phase reads from the same reader.
    /// </summary>
    public void LoadScenario(int saveSlotId) {
        // The slot number is the file name, for example slot 2 reads 2.save.
        string filePath = saveSlotId + ".save";

        using (ES2Reader reader = ES2Reader.Create(filePath)) {

            // The display name is read and discarded; only the XML name is needed to reload the
            // scenario.
            reader.Read<string>("scenarioName");

            string scenarioXMLName = reader.Read<string>("scenarioXMLName");

            GameState.currentGameState = reader.Read<GameState>("gameState");

            GameState gs = GameState.currentGameState;
            gs.Init();
            // The AI objects are rebuilt from the saved aiType string. Only "FullAI" and
            // "QuebecAI" are recognised, and each AI is bound to its player with SetPlayer.
            for (int i = 0; i < gs.players.Length; i++) {
                if (gs.players[i].isAI) {
                    if (gs.players[i].aiType == "FullAI") {
                        gs.players[i].ai = new FullAI(gs, gs.players[i].aiDifficulty);
                    } else if (gs.players[i].aiType == "QuebecAI") {
                        gs.players[i].ai = new QuebecAI(gs, gs.players[i].aiDifficulty);
                    }
                    gs.players[i].ai.SetPlayer(gs.players[i]);
                }
            }

            // The scenario is loaded again from its XML by name instead of being read from the
            // save, so flags, victory points and disabled areas come from the current scenario
            // file.
            gs.scenario = Scenario.Load("Scenarios/" + scenarioXMLName);
            gs.scenarioXMLName = scenarioXMLName;

            // The scenario flags are given the restored game state.
            for (int i = 0; i < gs.scenario.flags.Count; i++) {
                gs.scenario.flags[i].Init(gs);
            }

            cameraController.GetCameraLOD().UpdateLodObjects();

            // Colony control is computed once here, before the turn counter and units are
            // restored, and again after the units are placed.
            if (gs.scenario.victoryType == Defines.VictoryType.ColonyControl) {
                gs.UpdateColonyControl();
            }

            turnCounterController.Clear();
            gs.UpdateTruceIndicators();

            // Sets turn images from the current order index down to 0. For example, an index of 2
            // sets slots 2, 1 and 0 from playerOrder[2], [1] and [0].
            for (int i = gs.playerOrderIndex; i >= 0; i--) {
                turnCounterController.SetTurnImage(i, gs.playerOrder[i]);
            }

            roundText.text = "Round: " + gs.round;

            // Rebuilds the colony data for every Colony value from the restored state.
            Defines.Colony[] colonies = (Defines.Colony[])Enum.GetValues(typeof(Defines.Colony));
            for (int i = 0; i < colonies.Length; i++) {
                colonyData[colonies[i]] = new ColonyData(gs, colonies[i]);
            }

            // Restores each cached area's stationary and moving units from keys built from the
            // area name; an area named X uses mapArea_X_mapUnits and mapArea_X_movingUnits. These
            // must match the keys SendMultiplayerTurn writes.
            List<MapArea> list = GetMapAreas();
            for (int i = 0; i < list.Count; i++) {
                MapArea ma = list[i];

                List<MapUnit> mapUnits = reader.ReadList<MapUnit>("mapArea_" + ma.name + "_mapUnits");
                for (int j = 0; j < mapUnits.Count; j++) {
                    ma.AddMapUnit(mapUnits[j]);
                }

                List<MapUnit> movingUnits = reader.ReadList<MapUnit>("mapArea_" + ma.name + "_movingUnits");
                for (int j = 0; j < movingUnits.Count; j++) {
                    ma.AddMovingUnit(movingUnits[j]);
                }
            }

            // The fled and reinforcement pools are restored from their own fixed keys.
            List<MapUnit> fledUnits = reader.ReadList<MapUnit>("mapArea_fled_mapUnits");
            for (int i = 0; i < fledUnits.Count; i++) {
                fled.AddMapUnit(fledUnits[i]);
            }

            List<MapUnit> reinforcementUnits = reader.ReadList<MapUnit>("mapArea_reinforcements_mapUnits");
            for (int i = 0; i < reinforcementUnits.Count; i++) {
                reinforcements.AddMapUnit(reinforcementUnits[i]);
            }

            // Victory point values come from the scenario and are pushed onto areas by name.
            // GetMapArea throws if the scenario names an area that is not cached.
            for (int i = 0; i < gs.scenario.victoryPoints.Count; i++) {
                VictoryPoint vp = gs.scenario.victoryPoints[i];
                MapArea ma = GetMapArea(vp.mapArea);
                ma.victoryPoints = vp.value;
            }

            // Control is reset to Neutral everywhere. In VictoryPoints scenarios,
            // CheckVictoryPointCapture is then run for all four factions so that control is
            // derived from the restored units.
            for (int i = 0; i < list.Count; i++) {
                list[i].controlledBy = Defines.Side.Neutral;
            }

            // Areas listed in the scenario's disabledMapAreas are marked unused, and every other
            // area is marked used.
            for (int i = 0; i < list.Count; i++) {
                if (gs.scenario.disabledMapAreas.Contains(list[i].name)) {
                    list[i].SetUsed(false);
                }else {
                    list[i].SetUsed(true);
                }
            }

            if (gs.scenario.victoryType == Defines.VictoryType.VictoryPoints) {
                gs.CheckVictoryPointCapture(Defines.Faction.BritishRegulars);
                gs.CheckVictoryPointCapture(Defines.Faction.LoyalistMilitia);
                gs.CheckVictoryPointCapture(Defines.Faction.ContinentalArmy);
                gs.CheckVictoryPointCapture(Defines.Faction.PatriotMilitia);
            }

            // Here the phase is set up before it loads its own state; LoadMultiplayer loads the
            // phase state first and sets the phase up afterwards.
            gs.SetupCurrentPhase(false);

            if (gs.scenario.victoryType == Defines.VictoryType.ColonyControl) {
                gs.UpdateColonyControl();
            } else {
                gs.UpdateVictoryPoints();
            }

            gs.UpdateStatusEffects();
            gs.UpdateTruceIndicators();

            // The current phase reads its own entries from the same reader, then UpdatePhase
            // resumes play.
            gs.phaseLookup[gs.currentPhase].Load(reader);
            gs.phaseLookup[gs.currentPhase].UpdatePhase();
        }
    }

    /// <summary>
    /// Starts or resumes a multiplayer game. Without turn data a new game is set up for the chosen
    /// scenario. With turn data the received bytes are deserialised and restored like a save, with
    /// AI objects standing in for the players who are not on the stored current side.
    /// </summary>
    public void LoadMultiplayer() {
        // mpScenarioId indexes Scenario.scenarioXML, so it must be a valid index into that array.
        string scenarioXMLName = Scenario.scenarioXML[newGameParams.mpScenarioId];

        // No turn data means a new game: the scenario is set up fresh and the local side comes
        // from the params.
        if (newGameParams.mpTurnData == null) {
            GameState.currentGameState = new GameState();
            GameState.currentGameState.Init();

            GameState gameState = GameState.currentGameState;
            gameState.scenarioXMLName = scenarioXMLName;

            gameState.scenario = Scenario.Load("Scenarios/" + scenarioXMLName);
            gameState.scenario.Setup(gameState, newGameParams);
            gameState.mpCurrentSide = newGameParams.mpSide;
        } else {
            // SaveLocation.Bytes makes ES2 read the turn from the byte array in memory instead of
            // from a file.
            ES2Settings settings = new ES2Settings();
            settings.saveLocation = ES2Settings.SaveLocation.Bytes;

            using (ES2Reader reader = ES2Reader.Create(newGameParams.mpTurnData.bytes, settings)) {

                GameState.currentGameState = reader.Read<GameState>("gameState");

                GameState gs = GameState.currentGameState;
                gs.Init();

                // Unless the game has ended, every player whose side differs from the stored
                // mpCurrentSide gets an AI, FullAI in ColonyControl scenarios and QuebecAI
                // otherwise, and is flagged isAI. Players on that side, and every player once the
                // game has ended, are flagged human.
                for (int i = 0; i < gs.players.Length; i++) {
                    if (gs.players[i].side != gs.mpCurrentSide && !gs.mpGameEnded) {
                        if (gs.scenario.victoryType == Defines.VictoryType.ColonyControl) {
                            gs.players[i].ai = new FullAI(gs, gs.players[i].aiDifficulty);
                        } else {
                            gs.players[i].ai = new QuebecAI(gs, gs.players[i].aiDifficulty);
                        }
                        gs.players[i].ai.SetPlayer(gs.players[i]);
                        gs.players[i].isAI = true;
                    } else {
                        gs.players[i].isAI = false;
                    }
                }

                // As in LoadScenario, the scenario is reloaded from XML by name rather than taken
                // from the turn data.
                gs.scenarioXMLName = scenarioXMLName;
                gs.scenario = Scenario.Load("Scenarios/" + scenarioXMLName);

                for (int i = 0; i < gs.scenario.flags.Count; i++) {
                    gs.scenario.flags[i].Init(gs);
                }

                cameraController.GetCameraLOD().UpdateLodObjects();

                if (gs.scenario.victoryType == Defines.VictoryType.ColonyControl) {
                    gs.UpdateColonyControl();
                }

                turnCounterController.Clear();

                gs.UpdateTruceIndicators();

                // Clamps the order index so the turn-image loop starts no higher than the last
                // player. With 4 players, an index of 4 becomes 3.
                if (gs.playerOrderIndex >= gs.players.Length) {
                    gs.playerOrderIndex = gs.players.Length - 1;
                }

                for (int i = gs.playerOrderIndex; i >= 0; i--) {
                    turnCounterController.SetTurnImage(i, gs.playerOrder[i]);
                }

                roundText.text = "Round: " + gs.round;

                Defines.Colony[] colonies = (Defines.Colony[])Enum.GetValues(typeof(Defines.Colony));
                for (int i = 0; i < colonies.Length; i++) {
                    colonyData[colonies[i]] = new ColonyData(gs, colonies[i]);
                }

                List<MapArea> list = GetMapAreas();
                for (int i = 0; i < list.Count; i++) {
                    MapArea ma = list[i];

                    List<MapUnit> mapUnits = reader.ReadList<MapUnit>("mapArea_" + ma.name + "_mapUnits");
                    for (int j = 0; j < mapUnits.Count; j++) {
                        ma.AddMapUnit(mapUnits[j]);
                    }

                    List<MapUnit> movingUnits = reader.ReadList<MapUnit>("mapArea_" + ma.name + "_movingUnits");
                    for (int j = 0; j < movingUnits.Count; j++) {
                        ma.AddMovingUnit(movingUnits[j]);
                    }
                }

                List<MapUnit> fledUnits = reader.ReadList<MapUnit>("mapArea_fled_mapUnits");
                for (int i = 0; i < fledUnits.Count; i++) {
                    fled.AddMapUnit(fledUnits[i]);
                }

                List<MapUnit> reinforcementUnits = reader.ReadList<MapUnit>("mapArea_reinforcements_mapUnits");
                for (int i = 0; i < reinforcementUnits.Count; i++) {
                    reinforcements.AddMapUnit(reinforcementUnits[i]);
                }

                for (int i = 0; i < gs.scenario.victoryPoints.Count; i++) {
                    VictoryPoint vp = gs.scenario.victoryPoints[i];
                    MapArea ma = GetMapArea(vp.mapArea);
                    ma.victoryPoints = vp.value;
                }

                for (int i = 0; i < list.Count; i++) {
                    list[i].controlledBy = Defines.Side.Neutral;
                }

                for (int i = 0; i < list.Count; i++) {
                    if (gs.scenario.disabledMapAreas.Contains(list[i].name)) {
                        list[i].SetUsed(false);
                    } else {
                        list[i].SetUsed(true);
                    }
                }

                if (gs.scenario.victoryType == Defines.VictoryType.VictoryPoints) {
                    gs.CheckVictoryPointCapture(Defines.Faction.BritishRegulars);
                    gs.CheckVictoryPointCapture(Defines.Faction.LoyalistMilitia);
                    gs.CheckVictoryPointCapture(Defines.Faction.ContinentalArmy);
                    gs.CheckVictoryPointCapture(Defines.Faction.PatriotMilitia);
                }

                if (gs.scenario.victoryType == Defines.VictoryType.ColonyControl) {
                    gs.UpdateColonyControl();
                } else {
                    gs.UpdateVictoryPoints();
                }

                gs.UpdateStatusEffects();
                gs.UpdateTruceIndicators();

                // The stored side is replaced with the side from the params only now, after the AI
                // assignment above has used the stored value.
                gs.mpCurrentSide = newGameParams.mpSide;

                // The phase state is loaded before the phase is set up. UpdatePhase is skipped for
                // an ended game, so play does not resume.
                gs.phaseLookup[gs.currentPhase].Load(reader);
                gs.SetupCurrentPhase(false);
                if (!gs.mpGameEnded) {
                    gs.phaseLookup[gs.currentPhase].UpdatePhase();
                }
            }
        }
    }

    /// <summary>
    /// Sets the label before showing the button, so it never appears with stale text.
    /// </summary>
    public void ShowCancelButton(string buttonText) {
        cancelButtonText.text = buttonText;
        cancelButton.SetActive(true);
    }

    public void HideCancelButton() {
        cancelButton.SetActive(false);
    }

    /// <summary>
    /// An empty second text hides the second help line; a null second text throws when Length is
    /// read, so pass string.Empty to hide it.
    /// </summary>
    public void SetHelpText(string helpText, string helpText2) {
        this.helpText.text = helpText;

        if (helpText2.Length == 0) {
            this.helpText2.gameObject.SetActive(false);
        } else {
            this.helpText2.gameObject.SetActive(true);
            this.helpText2.text = helpText2;
        }
    }

    /// <summary>
    /// Changes only the text of the second line; it does not show a line that SetHelpText has
    /// hidden.
    /// </summary>
    public void SetHelpSubText(string helpText2) {
        this.helpText2.text = helpText2;
    }

    /// <summary>
    /// Builds one slider panel per unit type of the current faction that has units in the area.
    /// Each slider runs from 0 to the unit count, and the slider's value is how many units of that
    /// type leave. The sliders are stored in armyCreateSliderLookup so that CreateArmyFromPanel can
    /// read the choice back.
    /// </summary>
    public void ShowArmyCreateDialog(MapArea selectedMapArea, int movementLimit, bool requireOwnFaction) {
        GameState gameState = GameState.currentGameState;
        Player currentPlayer = gameState.GetCurrentPlayer();

        createArmyPanel.gameObject.SetActive(true);
        createArmyPanel.mapAreaText.text = selectedMapArea.colony.ToString();

        GameObject g = createArmyPanel.factionPanelContainer;
        foreach (Transform child in g.transform) {
            // Destroy takes effect at the end of the frame, so the old panels are still children
            // until then.
            GameObject.Destroy(child.gameObject);
        }

        List<Defines.UnitType> unitTypes = armyBuildByFaction[currentPlayer.faction];
        CreateArmyPanelController createArmyPanelController = createArmyPanel.GetComponent<CreateArmyPanelController>();
        // Resets the panel's running total before the new sliders are attached.
        createArmyPanelController.totalUnitsMoving = 0;

        armyCreateSliderLookup.Clear();

        for (int i = 0; i < unitTypes.Count; i++) {
            int unitCount = selectedMapArea.GetUnitTypeCount(unitTypes[i]);

            if (unitCount > 0) {
                GameObject factionPanel = Utils.Instantiate2D((GameObject)Resources.Load("Prefabs/UI/CreateArmyFactionPanel"), g);
                factionPanel.transform.FindChild("FactionImage").gameObject.GetComponent<RawImage>().texture = unitTypeLogoLookup[unitTypes[i]];

                // One divider per gap between steps, for example 4 units give 3 dividers on the
                // slider background.
                Transform dividerContainer = factionPanel.transform.FindChild("Slider/Background");
                for (int j = 0; j < unitCount - 1; j++) {
                    Utils.Instantiate2D(sliderDivider, dividerContainer.gameObject);
                }

                Slider slider = factionPanel.transform.GetComponentInChildren<Slider>();
                CreateArmySliderController sliderController = slider.GetComponent<CreateArmySliderController>();
                sliderController.createArmyPanelController = createArmyPanelController;
                slider.minValue = 0;

                // When requireOwnFaction is set, at least one unit of the player's own type must
                // move. The match compares the numeric values of UnitType and Faction, so the two
                // enums must share values for the four factions.
                if (requireOwnFaction && (int)unitTypes[i] == (int)currentPlayer.faction) {
                    slider.minValue = 1;
                }

                slider.maxValue = unitCount;

                // If the forced minimum of 1 equals a count of 1, the slider is reset to a 0 to 1
                // range and disabled. A Slider clamps its value when minValue is set, so the value
                // stays at 1, and that single unit is locked into the army.
                if (slider.minValue == slider.maxValue) {
                    slider.minValue = 0;
                    slider.interactable = false;
                }

                // The starting counts are split around the slider's current value. For example, a
                // required own type with 3 units has its value clamped to 1, giving 2 on the area
                // and 1 to move.
                sliderController.startingUnitsOnArea = (int)(unitCount - slider.value);
                sliderController.startingUnitsToMove = (int)slider.value;

                factionPanel.transform.FindChild("UnitsOnArea").GetComponent<Text>().text = sliderController.startingUnitsOnArea.ToString();
                factionPanel.transform.FindChild("UnitsToMove").GetComponent<Text>().text = sliderController.startingUnitsToMove.ToString();

                armyCreateSliderLookup.Add(unitTypes[i], slider);
            }
        }
        // The movement limit is applied only after every slider exists, so it can act on the full
        // set.
        createArmyPanelController.UpdateMovementLimit(movementLimit);

        TutorialController.Instance.Show(Tutorial.TutorialFlags.CreatingArmies);
    }

    /// <summary>
    /// Shows the panel and a Cancel button, then lists one icon with its count for each unit in the
    /// army, replacing the previous list.
    /// </summary>
    public void ShowCurrentArmyPanel(Army currentArmy) {
        currentArmyPanel.SetActive(true);

        ShowCancelButton("Cancel");

        // GameObject.Find only finds active objects, so the panel is activated before the
        // container is searched for.
        GameObject g = GameObject.Find("CurrentArmyUnitContainer").gameObject;
        foreach (Transform child in g.transform) {
            GameObject.Destroy(child.gameObject);
        }

        for (int i = 0; i < currentArmy.units.Count; i++) {
            MapUnit mapUnit = currentArmy.units[i];

            GameObject currentArmyUnit = Utils.Instantiate2D((GameObject)Resources.Load("Prefabs/UI/CurrentArmyUnit"), g);
            currentArmyUnit.GetComponent<RawImage>().texture = unitTypeLogoLookup[mapUnit.type];
            currentArmyUnit.GetComponentInChildren<Text>().text = mapUnit.count.ToString();
        }
    }

    /// <summary>
    /// Turns the slider choices into a new Army for the area. Only types with a non-zero slider are
    /// added, each as a new MapUnit on the current player's side. Units are not removed from the
    /// area here; ProcessMovement does that.
    /// </summary>
    public Army CreateArmyFromPanel(MapArea selectedMapArea) {
        GameState gameState = GameState.currentGameState;

        Army army = new Army();
        army.sourceMapArea = selectedMapArea;

        Player currentPlayer = gameState.GetCurrentPlayer();

        List<Defines.UnitType> unitTypes = armyBuildByFaction[currentPlayer.faction];

        int totalUnits = 0;
        for (int i = 0; i < unitTypes.Count; i++) {
            int unitCount = selectedMapArea.GetUnitTypeCount(unitTypes[i]);

            // Uses the same unit-count test as ShowArmyCreateDialog, so a slider is only looked up
            // for types that received one.
            if (unitCount > 0) {
                Slider slider = armyCreateSliderLookup[unitTypes[i]];
                int sliderValue = (int)slider.value;
                if (sliderValue > 0) {
                    // For example, sliders at 2 for BritishRegulars and 0 for Hessians give an
                    // army with one MapUnit of 2 BritishRegulars.
                    army.units.Add(new MapUnit(currentPlayer.side, unitTypes[i], sliderValue));
                    totalUnits += sliderValue;
                }
            }
        }

        return army;
    }

    public void ToggleObjectivesPanel() {
        if (!objectivesPanel.gameObject.activeSelf) {
            ShowObjectivesPanel();
        } else {
            HideObjectivesPanel();
        }
    }

    public void ShowObjectivesPanel() {
        objectivesButtonImage.sprite = objectivesOn;
        objectivesPanel.Show();
    }

    public void HideObjectivesPanel() {
        objectivesButtonImage.sprite = objectivesOff;
        objectivesPanel.Hide();
    }

    public void ToggleEventHistoryPanel() {
        if (!eventHistoryPanel.activeSelf) {
            ShowEventHistoryPanel();
        } else {
            HideEventHistoryPanel();
        }
    }

    /// <summary>
    /// Refreshes the text before showing the panel, so it never opens on stale contents.
    /// </summary>
    public void ShowEventHistoryPanel() {
        eventHistoryButtonImage.sprite = eventHistoryOn;
        RefreshEventHistoryPanel();
        eventHistoryPanel.SetActive(true);
        // A normalised position of one puts the scroll view at the top, where the newest event is
        // written.
        eventHistoryScrollRect.normalizedPosition = Vector2.one;
    }

    /// <summary>
    /// Writes the events newest first and stops at eventHistoryLimit. For example, with 120 events
    /// it shows indices 119 down to 70.
    /// </summary>
    public void RefreshEventHistoryPanel() {
        GameState gs = GameState.currentGameState;
        eventHistoryText.text = string.Empty;

        int eventCount = 0;
        for (int i = gs.events.Count - 1; i >= 0; i--) {
            eventHistoryText.text += gs.events[i] + "\n";
            eventCount++;
            if (eventCount >= eventHistoryLimit) {
                break;
            }
        }
    }

    public void HideEventHistoryPanel() {
        eventHistoryButtonImage.sprite = eventHistoryOff;
        eventHistoryPanel.SetActive(false);
    }

    public void ToggleAllyCardsPanel() {
        if (!allyCardsPanel.activeSelf) {
            ShowAllyCardsPanel();
        } else {
            HideAllyCardsPanel();
        }
    }

    /// <summary>
    /// Shows read-only copies of the allied faction's hand. Any selected card is dropped first.
    /// Each card's scene object is cloned into the container at its hand slot, scaled to three
    /// times the hand scale, and made unclickable.
    /// </summary>
    public void ShowAllyCardsPanel() {
        GameState gameState = GameState.currentGameState;

        allyCardsButtonImage.sprite = allyCardsOn;

        Player currentPlayer = gameState.GetCurrentPlayer();
        // BritishRegulars and LoyalistMilitia map to each other, and PatriotMilitia maps to
        // ContinentalArmy. Any other faction, which is ContinentalArmy, falls through to the
        // PatriotMilitia default.
        Defines.Faction faction = Defines.Faction.PatriotMilitia;
        if (currentPlayer.faction == Defines.Faction.BritishRegulars) {
            faction = Defines.Faction.LoyalistMilitia;
        } else if (currentPlayer.faction == Defines.Faction.LoyalistMilitia) {
            faction = Defines.Faction.BritishRegulars;
        } else if (currentPlayer.faction == Defines.Faction.PatriotMilitia) {
            faction = Defines.Faction.ContinentalArmy;
        }

        currentPlayer.DeselectCard();

        foreach (Transform child in allyCardsContainer.transform) {
            UnityEngine.Object.Destroy(child.gameObject);
        }

        // The players array is indexed by the Faction value, so its order must follow the Faction
        // enum.
        Player allyPlayer = gameState.players[(int)faction];
        for (int i = 0; i < allyPlayer.cardsInHand.Count; i++) {
            Card card = allyPlayer.cardsInHand[i];
            CardController cardController = gameState.gc.GetCardController(card.uid);

            GameObject cardObject = Utils.Instantiate2D(cardController.gameObject, allyCardsContainer);
            RectTransform cardRect = cardObject.GetComponent<RectTransform>();
            // cardAllyHandOffsets must hold at least as many slots as the ally has cards, or
            // indexing throws.
            cardRect.anchoredPosition = CardController.cardAllyHandOffsets[i];
            cardRect.localScale = CardController.cardHandScale * 3;

            CardController cc = cardObject.GetComponent<CardController>();
            cc.disableClick = true;
        }

        allyCardsPanel.SetActive(true);
    }

    public void HideAllyCardsPanel() {
        allyCardsButtonImage.sprite = allyCardsOff;
        allyCardsPanel.SetActive(false);
    }

    public void ToggleCityNames() {
        if (!cityNamesContainer.activeSelf) {
            cityNamesButtonImage.sprite = cityNamesOn;
            cityNamesContainer.SetActive(true);
        } else {
            cityNamesButtonImage.sprite = cityNamesOff;
            cityNamesContainer.SetActive(false);
        }
    }

    public void ToggleCards() {
        if (!cardHandContainer.activeSelf) {
            toggleCardsButtonImage.sprite = toggleCardsOn;
            cardHandContainer.SetActive(true);
        } else {
            toggleCardsButtonImage.sprite = toggleCardsOff;
            cardHandContainer.SetActive(false);
        }
    }

    /// <summary>
    /// The sprite is chosen from the old flag value before the flag flips, and then the map colors
    /// are redrawn for the new mode.
    /// </summary>
    public void ToggleColonyView() {
        if (!colonyViewEnabled) {
            toggleColonyViewButtonImage.sprite = toggleColonyViewOn;
        } else {
            toggleColonyViewButtonImage.sprite = toggleColonyViewOff;
        }
        colonyViewEnabled = !colonyViewEnabled;
        UpdateMapControlColors();
    }

    /// <summary>
    /// Repaints the map's clear colors. ColonyControl scenarios tint every colony's areas with
    /// either the colony color or the controlling side's color. VictoryPoints scenarios tint only
    /// the areas worth points, by their controlling side. Other victory types change nothing.
    /// </summary>
    public void UpdateMapControlColors() {
        GameState gameState = GameState.currentGameState;

        if (gameState.scenario.victoryType == Defines.VictoryType.ColonyControl) {

            if (colonyViewEnabled) {
                // Casts each index to a Colony, which assumes the Colony values run 0 to n-1
                // without gaps.
                for (int i = 0; i < Enum.GetNames(typeof(Defines.Colony)).Length; i++) {
                    Defines.Colony colony = (Defines.Colony)i;

                    List<MapArea> mapAreas = colonyData[colony].mapAreas;

                    for (int j = 0; j < mapAreas.Count; j++) {
                        MapArea mapArea = mapAreas[j];
                        mapArea.currentClearColor = ColonyData.colonyColors[colony];
                        mapArea.UpdateMaterial();
                    }
                }
            } else {
                for (int i = 0; i < Enum.GetNames(typeof(Defines.Colony)).Length; i++) {
                    Defines.Colony colony = (Defines.Colony)i;

                    Defines.Side side = gameState.colonyControl[colony];
                    List<MapArea> mapAreas = colonyData[colony].mapAreas;

                    for (int j = 0; j < mapAreas.Count; j++) {
                        MapArea mapArea = mapAreas[j];

                        switch (side) {
                            case Defines.Side.Neutral:
                                // A null clear color removes the override, so neutral areas show
                                // their default color.
                                mapArea.currentClearColor = null;
                                break;
                            case Defines.Side.American:
                                mapArea.currentClearColor = mapColorAmericanControl;
                                break;
                            case Defines.Side.British:
                                mapArea.currentClearColor = mapColorBritishControl;
                                break;
                        }

                        mapArea.UpdateMaterial();
                    }
                }
            }
        }else if (gameState.scenario.victoryType == Defines.VictoryType.VictoryPoints) {
            List<MapArea> mapAreas = GetMapAreas();
            for (int i = 0; i < mapAreas.Count; i++) {
                MapArea mapArea = mapAreas[i];

                // Areas worth no victory points keep whatever color they already had.
                if (mapArea.victoryPoints > 0) {
                    switch (mapArea.controlledBy) {
                        case Defines.Side.Neutral:
                            mapArea.currentClearColor = null;
                            break;
                        case Defines.Side.American:
                            mapArea.currentClearColor = mapColorAmericanControl;
                            break;
                        case Defines.Side.British:
                            mapArea.currentClearColor = mapColorBritishControl;
                            break;
                    }
                    mapArea.UpdateMaterial();
                }
            }
        }
    }

    /// <summary>
    /// Multiplayer games always disable saving, whatever the caller asks for.
    /// </summary>
    public void SaveEnabled(bool enabled) {
        GameState gs = GameState.currentGameState;
        if (gs.isMultiplayer) {
            enabled = false;
        }
        saveGameButton.interactable = enabled;
    }

    public void UndoEnabled(bool enabled) {
        undoButton.interactable = enabled;
    }

    /// <summary>
    /// Hides the ally panel on every call, whether the button is being enabled or disabled.
    /// </summary>
    public void AllyCardsEnabled(bool enabled) {
        allyCardsButton.interactable = enabled;
        HideAllyCardsPanel();
    }

    /// <summary>
    /// Undo is handled entirely by the current phase's own Undo.
    /// </summary>
    public void OnUndo() {
        GameState gs = GameState.currentGameState;
        gs.phaseLookup[gs.currentPhase].Undo();
    }

    /// <summary>
    /// Serialises the full turn into memory and uploads it. The game state, each area's unit lists
    /// under their name keys, the fled and reinforcement pools, and the current phase's own data
    /// are written with the same keys LoadMultiplayer reads.
    /// </summary>
    public void SendMultiplayerTurn(bool gameEnded) {
        multiplayerSendingPanel.SetActive(true);

        ES2Settings settings = new ES2Settings();
        settings.saveLocation = ES2Settings.SaveLocation.Bytes;

        GameState gs = GameState.currentGameState;

        using (ES2Writer writer = ES2Writer.Create(settings)) {

            writer.Write(gs, "gameState");

            List<MapArea> list = GetMapAreas();
            for (int i = 0; i < list.Count; i++) {
                MapArea ma = list[i];
                // Same key pattern that LoadScenario and LoadMultiplayer read back.
                writer.Write(ma.mapUnits, "mapArea_" + ma.name + "_mapUnits");
                writer.Write(ma.movingUnits, "mapArea_" + ma.name + "_movingUnits");
            }

            writer.Write(fled.mapUnits, "mapArea_fled_mapUnits");
            writer.Write(reinforcements.mapUnits, "mapArea_reinforcements_mapUnits");

            // The current phase writes its own state into the same writer.
            gs.phaseLookup[gs.currentPhase].Save(writer);

            // Save finalises the writer's data before its stream is read into the byte array.
            writer.Save();

            byte[] data = writer.stream.ReadAllBytes();

            HWTurnData turnData = new HWTurnData();
            turnData.bytes = data;

            // The current round is sent as the turn number.
            SendGameTurn(newGameParams.mpGameId, gs.round, turnData, gameEnded);
        }
    }

    /// <summary>
    /// Posts the turn to the games/update endpoint as a form, with the turn data serialised into
    /// the gamedata field, and handles the response in SendGameTurnCallback.
    /// </summary>
    public void SendGameTurn(int gameId, int turn, HWTurnData turnData, bool isFinalTurn) {
        WWWForm form = new WWWForm();
        form.AddField("gameid", gameId);
        form.AddField("turn", turn);
        // The final-turn flag is sent as 1 or 0.
        form.AddField("completing", isFinalTurn ? 1 : 0);
        form.AddField("gamedata", turnData.Serialize());

        StartCoroutine(NetworkController.Send("games/update", form, SendGameTurnCallback));
    }

    /// <summary>
    /// The response content is not inspected. An ended game stays in this scene with the sending
    /// panel hidden; otherwise the player is returned to MainMenu.
    /// </summary>
    public void SendGameTurnCallback(JsonData jsonResult) {
        GameState gs = GameState.currentGameState;
        if (gs.mpGameEnded) {
            multiplayerSendingPanel.SetActive(false);
        } else {
            SceneManager.LoadScene("MainMenu");
        }
    }

    /// <summary>
    /// Returns the colonies controlled by the faction's side in which at least one area holds units
    /// of the faction's own type. For example, if the side controls colonies A and B but the
    /// faction only has units in B, the result is [B].
    /// </summary>
    public List<Defines.Colony> GetControlledColoniesByFaction(GameState gs, Defines.Faction faction) {
        List<Defines.Colony> controlledColoniesByFaction = new List<Defines.Colony>();

        List<Defines.Colony> controlledColonies = GetControlledColonies(gs, sideByFaction[faction]);
        for (int i = 0; i < controlledColonies.Count; i++) {
            ColonyData cd = colonyData[controlledColonies[i]];

            bool containsFactionUnits = false;
            for (int j = 0; j < cd.mapAreas.Count; j++) {
                // Casts the Faction to a UnitType, relying on the two enums sharing values for the
                // four factions.
                if (cd.mapAreas[j].GetUnitTypeCount((Defines.UnitType)faction) > 0) {
                    containsFactionUnits = true;
                    break;
                }
            }

            if (containsFactionUnits) {
                controlledColoniesByFaction.Add(cd.colony);
            }
        }

        return controlledColoniesByFaction;
    }

    /// <summary>
    /// Filters every Colony by its entry in colonyControl. Passing Neutral returns the colonies
    /// nobody controls. colonyControl must have an entry for each colony.
    /// </summary>
    public List<Defines.Colony> GetControlledColonies(GameState gs, Defines.Side s) {
        List<Defines.Colony> controlledColonies = new List<Defines.Colony>();

        Defines.Colony[] colonies = (Defines.Colony[])Enum.GetValues(typeof(Defines.Colony));
        for (int i = 0; i < colonies.Length; i++) {
            if (gs.colonyControl[colonies[i]] == s) {
                controlledColonies.Add(colonies[i]);
            }
        }

        return controlledColonies;
    }

    /// <summary>
    /// Enum.GetValues builds a new array on every call.
    /// </summary>
    public Defines.Colony[] GetAllColonies() {
        return (Defines.Colony[])Enum.GetValues(typeof(Defines.Colony));
    }

    /// <summary>
    /// Coroutine that animates an army's move and updates the area unit data as it goes. Temporary
    /// models are spawned at the source. Defenders in a hostile target step back. The units then
    /// walk a land path, or board a boat that sails the two areas' boat paths, and finally turn to
    /// face their end direction. The callback receives every temporary model created.
    /// </summary>
    public IEnumerator ProcessMovement(Defines.Side side, Defines.CardSubType cardSubType, Army movingArmy, Action<List<GameObject>> callback) {
        GameState gameState = GameState.currentGameState;
        Player currentPlayer = gameState.GetCurrentPlayer();

        List<GameObject>
        movedUnitsToRemove = new List<GameObject>();

        List<GameObject>
        tempMovingUnitList = new List<GameObject>();

        List<Defines.UnitType>
        tempUnitTypeList = new List<Defines.UnitType>();

        List<GameObject>
        unitsToRemoveAtEndOfMovement = new List<GameObject>();

        MapArea sourceMapArea = movingArmy.sourceMapArea;
        MapArea targetMapArea = movingArmy.targetMapArea;

        // Times are speed multiplied by size: 0.002 s per degree of turn and 0.15 s per world unit
        // walked.
        float rotationSpeed = 0.002f;
        float totalUnitRotationTime = 0;

        float movementSpeed = 0.15f;
        float totalUnitMoveTime = 0;

        // Move military units that are going to attack or flee to temporary container.
        // Move the unit to "moving" inside the target map area.
        for (int i = 0; i < movingArmy.units.Count; i++) {
            MapUnit currentMapUnit = movingArmy.units[i];

            // unitStyle chooses between the model and the cube prefab for the unit type.
            GameObject newMapUnit = Utils.Instantiate(
                (GameObject)Resources.Load("Prefabs/MapUnits/" + (unitStyle == Defines.UnitStyle.Models ? MapUnit.modelPrefabs[(int)currentMapUnit.type] : MapUnit.cubePrefabs[(int)currentMapUnit.type])),
                GameObject.Find("MapUnits").gameObject
            );
            // Each temporary model starts at the unit's slot in the source area, facing 180
            // degrees about Y.
            newMapUnit.transform.position = sourceMapArea.GetPositionByUnitType(currentMapUnit.type);
            newMapUnit.transform.rotation = Quaternion.Euler(0, 180, 0);

            tempMovingUnitList.Add(newMapUnit);
            tempUnitTypeList.Add(currentMapUnit.type);
            movedUnitsToRemove.Add(newMapUnit);

            // The unit leaves the source area's data at once and becomes a moving unit of the
            // target, before any animation runs.
            sourceMapArea.RemoveMapUnit(currentMapUnit);

            // Checked before the unit is added as moving, so a model is marked for destruction at
            // the end only when the target already holds, or is already receiving, that type for
            // the same side.
            if (targetMapArea.GetUnitTypeCount(currentMapUnit.type, currentMapUnit.side) > 0 ||
                targetMapArea.GetUnitTypeMovingCount(currentMapUnit.type, currentMapUnit.side) > 0) {
                unitsToRemoveAtEndOfMovement.Add(newMapUnit);
            }

            targetMapArea.AddMovingUnit(currentMapUnit);
        }

        // Any unit of the opposite side in the target counts as an enemy presence.
        bool targetHasEnemies = targetMapArea.GetUnitTypeCount((side == Defines.Side.American ? Defines.Side.British : Defines.Side.American)) > 0;

        // Defenders turn toward their combat rotation and step back only once per area;
        // defendersMoved stops a second army into the same area from repeating it.
        if (targetHasEnemies && !targetMapArea.defendersMoved) {
            targetMapArea.currentAnimatedDefendingSide = (side == Defines.Side.American ? Defines.Side.British : Defines.Side.American);

            for (int i = 0; i < targetMapArea.mapUnitModelList.Count; i++) {
                GameObject defendingMapUnit = targetMapArea.mapUnitModelList[i];

                if (!skipAnimations) { 
                    defendingMapUnit.GetComponent<UnitData>().SetWalking(true);
                }

                Vector3 targetRotation = targetMapArea.GetRotationPositionType().eulerAngles;
                Vector3 defendingUnitRotation = defendingMapUnit.transform.rotation.eulerAngles;

                // Uses the shorter way round. For example, headings of 350 and 10 differ by 340,
                // which becomes 20 degrees, or 0.04 s.
                float angle = Mathf.Abs(defendingUnitRotation.y - targetRotation.y);
                if (angle > 180) {
                    angle = 360 - angle;
                }

                float thisUnitRotationTime = rotationSpeed * angle;
                if (thisUnitRotationTime > totalUnitRotationTime) {
                    totalUnitRotationTime = thisUnitRotationTime;
                }

                // When skipping animations the rotation still gets 0.001 s rather than 0.
                defendingMapUnit.transform.DORotate(targetRotation, (skipAnimations ? 0.001f : thisUnitRotationTime));
            }

            if (!skipAnimations) {
                yield return new WaitForSeconds(totalUnitRotationTime);
            } else {
                yield return 0;
            }

            // The defender runs away from the attacker
            for (int i = 0; i < targetMapArea.mapUnitModelList.Count; i++) {
                GameObject defendingMapUnit = targetMapArea.mapUnitModelList[i];

                List<Vector3> pointList = new List<Vector3>();
                pointList.Add(defendingMapUnit.transform.position);

                // Each defender moves 2 units against its new facing over 0.5 s, or jumps there at
                // once when skipping.
                Vector3 defendingPosition = defendingMapUnit.transform.position - defendingMapUnit.transform.forward * 2;
                pointList.Add(defendingPosition);

                if (skipAnimations) {
                    defendingMapUnit.transform.position = defendingPosition;
                } else {
                    defendingMapUnit.transform.DOPath(
                        pointList.ToArray(),
                        0.5f,
                        DG.Tweening.PathType.Linear
                    ).SetEase(Ease.Linear);
                }
            }

            // MoveWinningUnitsBackToCenter clears this flag again.
            targetMapArea.defendersMoved = true;

            if (!skipAnimations) {
                yield return new WaitForSeconds(0.5f);
            } else {
                yield return 0;
            }

            for (int i = 0; i < targetMapArea.mapUnitModelList.Count; i++) {
                GameObject defendingMapUnit = targetMapArea.mapUnitModelList[i];
                defendingMapUnit.GetComponent<UnitData>().SetWalking(false);
            }
        }

        for (int i = 0; i < tempMovingUnitList.Count; i++) {
            GameObject tempMovingUnit = tempMovingUnitList[i];

            if (!skipAnimations) {
                tempMovingUnit.GetComponent<UnitData>().SetWalking(true);
            }
        }

        // fall back to land movement when a boat path is missing
        bool landMovementOverride = false;
        // A sea move falls back to a walked path when either area has no boat path.
        if (cardSubType != Defines.CardSubType.LandMovement) {
            if (sourceMapArea.boatPath == null || targetMapArea.boatPath == null) {
                landMovementOverride = true;
            }
        }

        if (cardSubType == Defines.CardSubType.LandMovement || landMovementOverride) {
            List<MapArea> allMapAreas = GetMapAreas();

            // The fallback asks pathfinding for Water movement, while a plain land card asks for
            // Land.
            List<MapArea> mapAreaPath = Pathfinding.Find(
                sourceMapArea, 
                targetMapArea, 
                (landMovementOverride ? Defines.MovementType.Water : Defines.MovementType.Land),
                allMapAreas.ToArray(), 
                side
            );

            for (int i = 0; i < tempMovingUnitList.Count; i++) {
                // Slot 1 is used when the target holds enemies and slot 0 otherwise.
                Vector3 targetPosition = targetMapArea.GetPositionByUnitType(tempUnitTypeList[i], (targetHasEnemies ? 1 : 0));

                List<Vector3> pointList = new List<Vector3>();
                pointList.Add(tempMovingUnitList[i].transform.position);
                float distance = 0;

                if (mapAreaPath != null) {
                    // Walks through each path area's slot except the last entry, whose point is
                    // replaced by the target slot. With a null path the unit goes straight to the
                    // target.
                    for (int j = 0; j < mapAreaPath.Count - 1; j++) {
                        Vector3 p = mapAreaPath[j].GetPositionByUnitType(tempUnitTypeList[i]);
                        pointList.Add(p);
                    }
                }

                pointList.Add(targetPosition);

                for (int j = 1; j < pointList.Count; j++) {
                    distance += Vector3.Distance(pointList[j - 1], pointList[j]);
                }

                // For example, a 20 unit walk takes 0.15 × 20 = 3 s. The coroutine waits for the
                // longest walk.
                float thisUnitMoveTime = movementSpeed * distance;
                if (thisUnitMoveTime > totalUnitMoveTime) {
                    totalUnitMoveTime = thisUnitMoveTime;
                }

                tempMovingUnitList[i].transform.DOPath(
                    pointList.ToArray(), 
                    (skipAnimations ? 0 : thisUnitMoveTime), 
                    DG.Tweening.PathType.CatmullRom
                ).SetLookAt(0.01f).SetEase(Ease.Linear);
            }

            if (!skipAnimations) {
                yield return new WaitForSeconds(totalUnitMoveTime);
            } else {
                yield return 0;
            }
        } else {
            string shipPrefab = null;

            // The prefab depends on the card subtype and on the moving player's side.
            if (cardSubType == Defines.CardSubType.WarshipMovement) {
                shipPrefab = currentPlayer.side == Defines.Side.American ? "Prefabs/MapUnits/AmericanWarshipPrefab" : "Prefabs/MapUnits/BritishWarshipPrefab";
            } else if (cardSubType == Defines.CardSubType.BoatMovement) {
                shipPrefab = currentPlayer.side == Defines.Side.American ? "Prefabs/MapUnits/AmericanFishingBoatPrefab" : "Prefabs/MapUnits/BritishFishingBoatPrefab";
            }

            GameObject boatUnit = Utils.Instantiate((GameObject)Resources.Load(shipPrefab));
            boatUnit.transform.localScale = new Vector3(8, 8, 8);

            // Places the boat at the start of the source boat path, oriented along that path.
            LTSpline ps = new LTSpline(sourceMapArea.boatPath.vec3);
            ps.orientToPath = true;
            ps.place(boatUnit.transform, 0);

            for (int i = 0; i < tempMovingUnitList.Count; i++) {
                List<Vector3> pointList = new List<Vector3>();
                pointList.Add(tempMovingUnitList[i].transform.position);
                float distance = 0;

                // Each unit first walks straight to the first point of the source boat path.
                pointList.Add(sourceMapArea.boatPath.vec3[0]);

                for (int j = 1; j < pointList.Count; j++) {
                    distance += Vector3.Distance(pointList[j - 1], pointList[j]);
                }

                float thisUnitMoveTime = movementSpeed * distance;
                if (thisUnitMoveTime > totalUnitMoveTime) {
                    totalUnitMoveTime = thisUnitMoveTime;
                }

                tempMovingUnitList[i].transform.DOPath(
                    pointList.ToArray(), 
                    (skipAnimations ? 0 : thisUnitMoveTime), 
                    DG.Tweening.PathType.Linear
                ).SetLookAt(0.001f).SetEase(Ease.Linear);
            }

            if (!skipAnimations) {
                yield return new WaitForSeconds(totalUnitMoveTime);
            } else {
                yield return 0;
            }

            // The units are hidden while they are aboard.
            for (int i = 0; i < tempMovingUnitList.Count; i++) {
                tempMovingUnitList[i].SetActive(false);
            }

            float boatMoveSpeed = 0.08f;
            // Joins the source path without its end points to the target path reversed without its
            // end points. For example, 5 and 4 points give 3 + 2 = 5 = 5 + 4 - 4 points.
            int pathSize = sourceMapArea.boatPath.vec3.Length + targetMapArea.boatPath.vec3.Length - 4;
            Vector3[] boatPathPoints = new Vector3[pathSize];
            int index = 0;
            for (int i = 1; i < sourceMapArea.boatPath.vec3.Length - 1; i++) {
                boatPathPoints[index++] = sourceMapArea.boatPath.vec3[i];
            }
            for (int i = targetMapArea.boatPath.vec3.Length - 2; i > 0; i--) {
                boatPathPoints[index++] = targetMapArea.boatPath.vec3[i];
            }
            float boatDistance = 0f;
            for (int i = 1; i < boatPathPoints.Length; i++) {
                boatDistance += Vector3.Distance(boatPathPoints[i - 1], boatPathPoints[i]);
            }

            // The camera follows the boat unless the mover is an AI whose camera style is Static.
            if (!currentPlayer.isAI || (currentPlayer.isAI && currentPlayer.ai.aiCameraStyle != Defines.AICamera.Static)) {
                cameraController.SetFollowObject(boatUnit);
            }

            float boatMoveTime = boatMoveSpeed * boatDistance;
            var boatTween = boatUnit.transform.DOPath(
                    boatPathPoints,
                    skipAnimations ? 0 : boatMoveTime,
                    PathType.CatmullRom
                ).SetLookAt(0.001f).SetEase(Ease.Linear);

            if (!skipAnimations) {
                // The coroutine waits on the tween itself rather than on a computed time.
                yield return boatTween.WaitForCompletion();
            } else {
                yield return 0;
            }

            cameraController.SetFollowObject(null);

            // The units reappear at the boat's final x and z, at height 2.1.
            for (int i = 0; i < tempMovingUnitList.Count; i++) {
                tempMovingUnitList[i].transform.position = new Vector3(
                    boatUnit.transform.position.x,
                    2.1f,
                    boatUnit.transform.position.z
                );
                tempMovingUnitList[i].SetActive(true);
            }

            totalUnitMoveTime = 0;
            for (int i = 0; i < tempMovingUnitList.Count; i++) {
                GameObject tempMovingUnit = tempMovingUnitList[i];

                if (!skipAnimations) {
                    tempMovingUnit.GetComponent<UnitData>().SetWalking(true);
                }

                // The units walk from the landing point straight to their target slot, using slot
                // 1 when there are enemies.
                Vector3 targetPosition = targetMapArea.GetPositionByUnitType(tempUnitTypeList[i], (targetHasEnemies ? 1 : 0));

                List<Vector3> pointList = new List<Vector3>();
                pointList.Add(tempMovingUnit.transform.position);
                pointList.Add(targetPosition);

                float distance = 0;
                for (int j = 1; j < pointList.Count; j++) {
                    distance += Vector3.Distance(pointList[j - 1], pointList[j]);
                }

                float thisUnitMoveTime = movementSpeed * distance;
                if (thisUnitMoveTime > totalUnitMoveTime) {
                    totalUnitMoveTime = thisUnitMoveTime;
                }

                tempMovingUnit.transform.DOPath(
                    pointList.ToArray(), 
                    (skipAnimations ? 0 : thisUnitMoveTime), 
                    DG.Tweening.PathType.Linear
                ).SetLookAt(0.001f).SetEase(Ease.Linear);
            }

            if (!skipAnimations) {
                yield return new WaitForSeconds(totalUnitMoveTime);
            } else {
                yield return 0;
            }

            // The boat is removed only after the units have walked to the target.
            Destroy(boatUnit);
        }

        rotationSpeed = 0.002f;
        totalUnitRotationTime = 0;
        // Units face 180 degrees, or the area's slot 1 combat rotation when enemies are present.
        for (int i = 0; i < tempMovingUnitList.Count; i++) {
            Vector3 targetRotation = new Vector3(0, 180, 0);
            if (targetHasEnemies) {
                targetRotation = targetMapArea.GetRotationPositionType(1).eulerAngles;
            }

            float angle = Mathf.Abs(tempMovingUnitList[i].transform.rotation.eulerAngles.y - targetRotation.y);
            if (angle > 180) {
                angle = 360 - angle;
            }

            float thisUnitRotationTime = rotationSpeed * angle;
            if (thisUnitRotationTime > totalUnitRotationTime) {
                totalUnitRotationTime = thisUnitRotationTime;
            }

            // Each tween uses the longest rotation time seen so far, not its own.
            tempMovingUnitList[i].transform.DORotate(targetRotation, (skipAnimations ? 0 : totalUnitRotationTime));
        }

        if (!skipAnimations) {
            yield return new WaitForSeconds(totalUnitRotationTime);
        } else {
            yield return 0;
        }

        for (int i = 0; i < tempMovingUnitList.Count; i++) {
            GameObject newMapUnit = tempMovingUnitList[i];
            newMapUnit.GetComponent<UnitData>().SetWalking(false);
        }

        // These temporary models are destroyed at the end of the move.
        for (int i = 0; i < unitsToRemoveAtEndOfMovement.Count; i++) {
            UnityEngine.Object.Destroy(unitsToRemoveAtEndOfMovement[i]);
        }

        // Undo is enabled only for human players.
        if (!currentPlayer.isAI) {
            UndoEnabled(true);
        }

        // Hands over every temporary model created, including any destroyed above, which Unity
        // then reports as null.
        callback(movedUnitsToRemove);
    }

    /// <summary>
    /// Reverses the defenders' step back after combat. Each model moves 2 units forward, the area's
    /// defending flags are reset, every model turns to 180 degrees, and then the area's defending
    /// side is set and its units are redrawn.
    /// </summary>
    public IEnumerator MoveWinningUnitsBackToCenter(GameState gs, MapArea selectedMapArea, Defines.Side defendingSide) {
        for (int i = 0; i < selectedMapArea.mapUnitModelList.Count; i++) {
            GameObject mapUnit = selectedMapArea.mapUnitModelList[i];

            if (!skipAnimations) {
                mapUnit.GetComponent<UnitData>().SetWalking(true);
            }

            List<Vector3> pointList = new List<Vector3>();
            pointList.Add(mapUnit.transform.position);

            // Moves 2 units along each model's current facing, which undoes the earlier 2 unit
            // step back.
            Vector3 normalPosition = mapUnit.transform.position + mapUnit.transform.forward * 2;
            pointList.Add(normalPosition);

            mapUnit.transform.DOPath(
                pointList.ToArray(), 
                skipAnimations ? 0 : 0.5f, 
                DG.Tweening.PathType.Linear
            ).SetEase(Ease.Linear);
        }

        // Clearing these lets the next attack on this area animate its defenders again.
        selectedMapArea.defendersMoved = false;
        selectedMapArea.currentAnimatedDefendingSide = Defines.Side.Neutral;

        // This wait is 0.5 s even when animations are skipped.
        yield return new WaitForSeconds(0.5f);

        for (int i = 0; i < selectedMapArea.mapUnitModelList.Count; i++) {
            GameObject mapUnit = selectedMapArea.mapUnitModelList[i];
            mapUnit.GetComponent<UnitData>().SetWalking(false);
        }

        float rotationSpeed = 0.002f;
        float totalUnitRotationTime = 0;

        for (int i = 0; i < selectedMapArea.mapUnitModelList.Count; i++) {
            Vector3 targetRotation = new Vector3(0, 180, 0);

            float angle = Mathf.Abs(selectedMapArea.mapUnitModelList[i].transform.rotation.eulerAngles.y - targetRotation.y);
            if (angle > 180) {
                angle = 360 - angle;
            }

            float thisUnitRotationTime = rotationSpeed * angle;
            if (thisUnitRotationTime > totalUnitRotationTime) {
                totalUnitRotationTime = thisUnitRotationTime;
            }

            // Skipping animations zeroes both the rotation time and the final wait.
            if (skipAnimations) {
                totalUnitRotationTime = 0;
            }

            selectedMapArea.mapUnitModelList[i].transform.DORotate(targetRotation, (skipAnimations ? 0 : totalUnitRotationTime));
        }

        yield return new WaitForSeconds(totalUnitRotationTime);

        // The defending side is stored and the area's units are redrawn only after the animation
        // finishes.
        selectedMapArea.defendingSide = defendingSide;
        selectedMapArea.UpdateMapUnits();
    }

    /// <summary>
    /// Shows the manual page in the mobile web view with a 0.4 s show call.
    /// </summary>
    public void ShowGameManual() {
        mobileBrowser.SetActive(true);
        gameManual.SetActive(true);
        UniWebView browser = mobileBrowser.GetComponent<UniWebView>();
        // The android_asset scheme only resolves to bundled assets on Android builds.
        browser.url = "file:///android_asset/index.html";
        browser.Load();
        browser.Show(false, UniWebViewTransitionEdge.None, 0.4f, null);
    }

    /// <summary>
    /// Hides the web view before deactivating its objects.
    /// </summary>
    public void HideGameManual() {
        UniWebView browser = mobileBrowser.GetComponent<UniWebView>();
        browser.Hide(false, UniWebViewTransitionEdge.None, 0.4f, null);
        mobileBrowser.SetActive(false);
        gameManual.SetActive(false);
    }

    /// <summary>
    /// WaitForSeconds and DOTween's default tweens run on scaled time, so this speeds up or slows
    /// down every animation above, and 0 pauses them.
    /// </summary>
    public void SetTimeScale(float timeScale) {
        Time.timeScale = timeScale;
    }
}

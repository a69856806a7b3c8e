// The content of the "Game" scene: the camera, the map (built from Map.xml), the phases, the interface
// panels and the GameController. The map areas come before the GameController so that each MapArea's
// Start takes its material before the scenario is set up.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static HexWar.Host.SceneKit;

namespace HexWar.Host
{
	public static class GameScene
	{
		/// <summary>
		/// Build creates every object of the scene in one pass and wires fields by hand. Later
		/// steps rely on earlier ones: the controllers are given the camera, canvas and map built
		/// above them, the panels are hung under the canvas, and the FillFields calls run only
		/// after all three trees exist.
		/// </summary>
		public static void Build()
		{
			GameObject cameraObject = Obj("Main Camera");
			cameraObject.tag = "MainCamera";
			cameraObject.transform.position = new Vector3(50, 80, 50);
			Camera camera = cameraObject.AddComponent<Camera>();
			CameraController cameraController = cameraObject.AddComponent<CameraController>();
			// The camera object carries its own CameraController and CameraLOD, and the controller
			// gets both by reference, not through a lookup. The same controller is later handed to
			// the GameController and to the in-game settings.
			cameraController.mainCamera = camera;
			cameraController.cameraLOD = cameraObject.AddComponent<CameraLOD>();

			GameObject map = Obj("Map");
			// Every mapArea element under the root is read once into an array, which the passes
			// below filter. A missing Map.xml makes XDocument.Load throw, and nothing of the map
			// is built.
			XElement[] areas = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Map.xml")).Root.Elements("mapArea").ToArray();
			// The first pass creates all ordinary areas under Map before any neighbour is
			// resolved. Neighbours looks names up with map.transform.Find, so a neighbour declared
			// later in the file must already exist when that pass runs.
			foreach (XElement area in areas.Where(a => !Special(a))) MapArea(area, map);
			// The second pass replaces the empty neighbour lists that MapArea set up with the real
			// ones. If the two passes were folded into one, a reference to a later area would make
			// Find return null and throw.
			foreach (XElement area in areas.Where(a => !Special(a))) Neighbours(area, map);
			// Fled and Reinforcements are fetched by name, whatever their special flag, and built
			// with a null parent, so Neighbours cannot find them under Map. If either element is
			// absent, First throws InvalidOperationException.
			MapArea fled = MapArea(areas.First(a => (string)a.Attribute("name") == "Fled"), null);
			MapArea reinforcements = MapArea(areas.First(a => (string)a.Attribute("name") == "Reinforcements"), null);

			Obj("MapUnits");
			GameObject mapOverlays = Obj("MapOverlays");
			GameObject spriteManager = Obj("SpriteManager");
			spriteManager.AddComponent<SpriteManager>();
			GameObject unitTypes = Obj("UnitTypes", spriteManager);
			// One UnitCount object per UnitType name, numbered from 0 in declaration order, each
			// with a TextMeshProUGUI child called Count. With three unit types that gives
			// UnitCount0 to UnitCount2.
			for (int i = 0; i < Enum.GetNames(typeof(Defines.UnitType)).Length; i++)
				Add<TextMeshProUGUI>("Count", Obj("UnitCount" + i, unitTypes));
			Obj("UnitMovingSymbol", spriteManager);
			Obj("UnitAttackingSymbol", spriteManager);
			GameObject cards = Obj("Cards", spriteManager);
			// Each faction gets an Image named after it, holding a Sprite of the same name.
			// Host.Describe reports that name as "image <faction>".
			foreach (string faction in Enum.GetNames(typeof(Defines.Faction)))
				Add<Image>(faction, cards).sprite = new Sprite { name = faction };

			GameObject phases = Obj("Phases");
			// The four phases are components on a single Phases object.
			phases.AddComponent<AdditionalUnitsPhase>();
			phases.AddComponent<ReinforcementsPhase>();
			phases.AddComponent<MovementPhase>();
			phases.AddComponent<BattlePhase>();

			GameObject canvasObject = Obj("Canvas");
			Canvas canvas = canvasObject.AddComponent<Canvas>();
			Label("AmericanColonyCount", canvasObject);
			Label("BritishColonyCount", canvasObject);

			// The GameController object is created only after the map areas exist, and every
			// colour and reference below is assigned right after AddComponent.
			GameObject gameObject = new GameObject(GameController.gameObjectName);
			GameController gc = gameObject.AddComponent<GameController>();
			gc.cameraController = cameraController;
			gc.canvas = canvas;
			gc.mapAreaContainer = map;
			gc.mapOverlays = mapOverlays;
			gc.fled = fled;
			gc.reinforcements = reinforcements;
			gc.mapColorClear = new Color32(255, 255, 255, 255);
			gc.mapColorSelected = new Color32(255, 255, 0, 255);
			gc.mapColorSelectable = new Color32(0, 255, 0, 255);
			gc.mapColorCombat = new Color32(255, 128, 0, 255);
			gc.mapColorAIHighlight = new Color32(0, 255, 255, 255);
			gc.mapColorDisabled = new Color32(96, 96, 96, 255);
			gc.mapColorAmericanControl = new Color32(25, 91, 153, 255);
			gc.mapColorBritishControl = new Color32(211, 23, 27, 255);
			// Four fixed side colours, indexed by position; no enum here fixes their order.
			gc.sideHistoryColors = new Color32[] { new Color32(211, 23, 27, 255), new Color32(87, 167, 251, 255), new Color32(160, 160, 160, 255), new Color32(255, 255, 255, 255) };
			// Both arrays follow enum declaration order, so entry k belongs to the k-th Faction or
			// UnitType. A value missing from the GameController dictionary throws
			// KeyNotFoundException.
			gc.factionHistoryColors = Enum.GetValues(typeof(Defines.Faction)).Cast<Defines.Faction>().Select(f => (Color32)GameController.cardGlowColorByFaction[f]).ToArray();
			gc.unitTypeHistoryColors = Enum.GetValues(typeof(Defines.UnitType)).Cast<Defines.UnitType>().Select(t => (Color32)GameController.colorByUnitType[t]).ToArray();

			// Panels built with visible false get no Visible component, so they are shown and
			// hidden some other way than through Visible.
			gc.factionChangeButton = Panel("FactionChangeButton", canvasObject, false);
			gc.factionChangeButton.AddComponent<FactionChangeButtonController>();
			Label("FactionNameText", gc.factionChangeButton);
			// This panel gets Visible because visible is true, then is hidden at once with
			// SetVisible(false). It stays active but starts out unseen.
			gc.scenarioInfoPanel = Panel("ScenarioInfoPanel", canvasObject, true).AddComponent<ScenarioInfoPanelController>();
			gc.scenarioInfoPanel.GetComponent<Visible>().SetVisible(false);
			gc.loadingPanel = Panel("LoadingPanel", canvasObject, true).AddComponent<LoadingController>();
			gc.battleSelector = Panel("BattleSelector", canvasObject, true).AddComponent<BattleSelectorController>();
			gc.battleSelector.battleSelectorIconPrefab = Prefabs.BattleSelectorIcon;
			gc.createArmyPanel = Panel("CreateArmyPanel", canvasObject, false).AddComponent<CreateArmyPanelController>();
			gc.currentArmyPanel = Panel("CurrentArmyPanel", canvasObject, false);
			Obj("CurrentArmyUnitContainer", gc.currentArmyPanel);
			gc.gameOverPanel = Panel("GameOverPanel", canvasObject, false);
			gc.gameOverPanel.AddComponent<GameOverPanelController>().statRowPrefab = Prefabs.StatRow;
			gc.battlePanel = Panel("BattlePanel", canvasObject, false);
			BattlePanelController battlePanel = gc.battlePanel.AddComponent<BattlePanelController>();
			battlePanel.americanPanelPrefab = Prefabs.AmericanBattleSidePanel;
			battlePanel.britishPanelPrefab = Prefabs.BritishBattleSidePanel;
			battlePanel.hitSelectorPrefab = Prefabs.HitSelectorIcon;
			gc.allyCardsPanel = Panel("AllyCardsPanel", canvasObject, false);
			gc.allyCardsContainer = Obj("AllyCardsContainer", gc.allyCardsPanel);
			gc.eventHistoryPanel = Panel("EventHistoryPanel", canvasObject, false);
			gc.eventHistoryText = Label("EventHistoryText", gc.eventHistoryPanel);
			gc.objectivesPanel = Panel("ObjectivesPanel", canvasObject, false).AddComponent<ObjectivesPanelController>();
			gc.objectivesPanel.colonyPrefab = Prefabs.ObjectivesColony;
			gc.cancelButton = Panel("CancelButton", canvasObject, false);
			gc.cancelButton.AddComponent<CancelButtonController>();
			gc.cancelButtonText = Label("CancelButtonText", gc.cancelButton);
			gc.endPhaseButton = Add<Button>("EndPhaseButton", canvasObject);
			// The EndPhaseButtonController lives on the button's own object, and its EndPhase is
			// the click listener.
			gc.endPhaseButton.onClick.AddListener(gc.endPhaseButton.gameObject.AddComponent<EndPhaseButtonController>().EndPhase);
			gc.undoButton = Add<Button>("UndoButton", canvasObject);
			gc.undoButton.onClick.AddListener(gc.OnUndo);
			gc.allyCardsButton = Add<Button>("AllyCardsButton", canvasObject);
			gc.allyCardsButton.onClick.AddListener(gc.ToggleAllyCardsPanel);
			gc.saveGameButton = Add<Button>("SaveGameButton", canvasObject);
			Button colonyViewButton = Add<Button>("ColonyViewButton", canvasObject);
			colonyViewButton.onClick.AddListener(gc.ToggleColonyView);
			gc.toggleColonyViewButtonImage = Add<Image>("Image", colonyViewButton.gameObject);
			gc.diceContainer = Obj("DiceContainer");
			gc.diceContainer.AddComponent<DiceContainerController>().diceHolder = Obj("DiceHolder", gc.diceContainer);
			gc.cardHandContainer = Obj("CardHandContainer", canvasObject);
			gc.cardHand = Obj("CardHand", gc.cardHandContainer);
			gc.cardsContainer = Obj("CardsContainer", canvasObject);
			gc.cityNamesContainer = Obj("CityNames", canvasObject, false);
			gc.statusEffectPanel = Obj("StatusEffectPanel", canvasObject);
			gc.gameManual = Obj("GameManual", canvasObject, false);
			gc.mobileBrowser = Obj("MobileBrowser", gc.gameManual, false);
			gc.mobileBrowser.AddComponent<UniWebView>();
			gc.flagContainer = Obj("Flags");
			gc.flagPrefab = Prefabs.Flag;
			gc.sliderDivider = Prefabs.SliderDivider;
			// Exactly four truce indicators and four phase sprites, named TruceIndicator0 to
			// TruceIndicator3 and Phase0 to Phase3.
			gc.truceIndicators = Enumerable.Range(0, 4).Select(i => Obj("TruceIndicator" + i, canvasObject, false)).ToArray();
			gc.phaseImages = Enumerable.Range(0, 4).Select(i => new Sprite { name = "Phase" + i }).ToArray();

			GameObject fledCounter = Obj("FledCounter", canvasObject);
			// Five labels, each starting at "0", are created before FledCounterController is added
			// to the same object.
			foreach (string n in new[] { "CA", "PM", "NA", "LM", "Hessians" }) Label(n, fledCounter, "0");
			fledCounter.AddComponent<FledCounterController>();

			GameObject tutorial = Obj("Tutorial", canvasObject);
			TutorialController tutorialController = tutorial.AddComponent<TutorialController>();
			// Reflection builds one hidden panel for every public GameObject field of
			// TutorialController. Each panel is named after the field with its first letter
			// upper-cased, so a field welcome would get a panel named Welcome, and is assigned
			// straight into that field.
			foreach (var f in typeof(TutorialController).GetFields().Where(f => f.FieldType == typeof(GameObject)))
				f.SetValue(tutorialController, Panel(char.ToUpperInvariant(f.Name[0]) + f.Name.Substring(1), tutorial, false));

			SaveGameController saveGame = Panel("SaveGamePanel", canvasObject, true).AddComponent<SaveGameController>();
			saveGame.GetComponent<Visible>().SetVisible(false);
			gc.saveGameController = saveGame;
			// The save button opens the save panel with Show(false).
			gc.saveGameButton.onClick.AddListener(() => saveGame.Show(false));
			// Each slot's lambda captures its own Select index i, so slot 3 calls Save(3). The
			// slot count comes from MainMenuScene.SaveSlots, so both scenes show the same number
			// of slots.
			saveGame.saveSlots = Enumerable.Range(0, MainMenuScene.SaveSlots).Select(i => SaveSlot("SaveSlot" + i, saveGame.gameObject, () => saveGame.Save(i))).ToArray();
			saveGame.saveConfirmController = Panel("SaveConfirmPanel", canvasObject, true).AddComponent<SaveConfirmController>();
			saveGame.saveConfirmController.GetComponent<Visible>().SetVisible(false);
			saveGame.saveConfirmController.saveGameController = saveGame;
			saveGame.saveIncompatiblePanel = Obj("SaveIncompatiblePanel", canvasObject, false);

			InGameSettingsController settings = Panel("InGameSettingsPanel", canvasObject, true).AddComponent<InGameSettingsController>();
			settings.GetComponent<Visible>().SetVisible(false);
			settings.cameraController = cameraController;
			settings.settingsButton = Add<Button>("SettingsButton", canvasObject);
			// The arguments read as minimum, maximum and start value: the volumes run 0 to 100 and
			// start at 100, while pan and zoom speed run 1 to 10 and start at 5.
			settings.masterVolumeSlider = Slider("MasterVolumeSlider", settings.gameObject, 0, 100, 100);
			settings.musicVolumeSlider = Slider("MusicVolumeSlider", settings.gameObject, 0, 100, 100);
			settings.effectVolumeSlider = Slider("EffectVolumeSlider", settings.gameObject, 0, 100, 100);
			settings.panSpeedSlider = Slider("PanSpeedSlider", settings.gameObject, 1, 10, 5);
			settings.zoomSpeedSlider = Slider("ZoomSpeedSlider", settings.gameObject, 1, 10, 5);
			settings.cameraStyleDropdown = Add<Dropdown>("CameraStyleDropdown", settings.gameObject);
			// The options are listed in CameraStyle declaration order, so option index k is the
			// k-th style name.
			settings.cameraStyleDropdown.AddOptions(Enum.GetNames(typeof(Defines.CameraStyle)).ToList());
			// Each volume slider gets two listeners in turn: the settings callback first, then the
			// UpdateText on its value label. The labels are created first because the second
			// listener needs their objects.
			settings.masterVolumeSlider.onValueChanged.AddListener(settings.MasterVolumeChanged);
			settings.musicVolumeSlider.onValueChanged.AddListener(settings.MusicVolumeChanged);
			settings.effectVolumeSlider.onValueChanged.AddListener(settings.EffectsVolumeChanged);
			settings.masterVolumeValueText = Label("MasterVolumeValueText", settings.gameObject);
			settings.musicVolumeValueText = Label("MusicVolumeValueText", settings.gameObject);
			settings.effectVolumeValueText = Label("EffectVolumeValueText", settings.gameObject);
			settings.masterVolumeSlider.onValueChanged.AddListener(settings.masterVolumeValueText.gameObject.AddComponent<UpdateText>().SetText);
			settings.musicVolumeSlider.onValueChanged.AddListener(settings.musicVolumeValueText.gameObject.AddComponent<UpdateText>().SetText);
			settings.effectVolumeSlider.onValueChanged.AddListener(settings.effectVolumeValueText.gameObject.AddComponent<UpdateText>().SetText);

			// FillFields runs last, once every object under the GameController, canvas and camera
			// roots exists.
			FillFields(gameObject);
			FillFields(canvasObject);
			FillFields(cameraObject);
			// This listener is added after the FillFields calls; no line above assigns
			// createButton.
			gc.createArmyPanel.createButton.onClick.AddListener(gc.createArmyPanel.OnCreateClick);
		}

		// A panel of the interface; Visible panels stay active and show or hide through their CanvasGroup.
		static GameObject Panel(string name, GameObject parent, bool visible)
		{
			GameObject panel = Obj(name, parent, visible);
			if (visible) panel.AddComponent<Visible>();
			return panel;
		}

		/// <summary>
		/// Parses "x, y, z" with the invariant culture, so "1.5, 0, -2" gives (1.5, 0, -2). A null
		/// or empty text gives Vector3.zero, fewer than three parts throw IndexOutOfRangeException,
		/// and any parts past the third are ignored.
		/// </summary>
		static Vector3 Vector(string text)
		{
			if (string.IsNullOrEmpty(text)) return Vector3.zero;
			float[] v = text.Split(',').Select(s => float.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToArray();
			return new Vector3(v[0], v[1], v[2]);
		}

		/// <summary>
		/// A missing specialMapArea attribute counts as false; a value that is not a valid XML
		/// boolean throws FormatException.
		/// </summary>
		static bool Special(XElement e) { return (bool?)e.Attribute("specialMapArea") ?? false; }

		// A map area: its mesh and collider (a click on it is a ray that hits the collider), colony, city and tray.
		static MapArea MapArea(XElement e, GameObject map)
		{
			GameObject go = Obj((string)e.Attribute("name"), map);
			go.transform.position = Vector((string)e.Attribute("position"));
			go.AddComponent<MeshRenderer>();
			// The collider is sized 3 by 1 by 3 around the area's position.
			go.AddComponent<MeshCollider>().size = new Vector3(3, 1, 3);
			MapArea area = go.AddComponent<MapArea>();
			area.colony = (Defines.Colony)Enum.Parse(typeof(Defines.Colony), (string)e.Attribute("colony"));
			area.hasCity = (bool?)e.Attribute("hasCity") ?? false;
			area.cityName = (string)e.Attribute("cityName");
			area.specialMapArea = Special(e);
			area.unitTrayOffset = Vector((string)e.Attribute("unitTrayOffset"));
			// Missing tray values fall back to a zero offset and a zero rotation.
			area.unitTrayRotation = (float?)e.Attribute("unitTrayRotation") ?? 0f;
			// Both neighbour lists start empty, so areas that Neighbours never visits, such as the
			// two special ones, still hold empty lists.
			area.landNeighbours = new List<GameObject>();
			area.waterNeighbours = new List<GameObject>();
			// boatPath is a semicolon-separated list of vectors: "0,0,0;4,0,2" gives a two-point
			// path. Only areas that have the attribute get a LeanTweenPath; the others leave
			// boatPath unset.
			string path = (string)e.Attribute("boatPath");
			if (!string.IsNullOrEmpty(path))
			{
				area.boatPath = go.AddComponent<LeanTweenPath>();
				area.boatPath.vec3 = path.Split(';').Select(Vector).ToArray();
			}
			return area;
		}

		/// <summary>
		/// Finds the area and each neighbour as a direct child of map by name. An unknown or
		/// special name makes Find return null, and .gameObject or GetComponent then throws.
		/// </summary>
		static void Neighbours(XElement e, GameObject map)
		{
			MapArea area = map.transform.Find((string)e.Attribute("name")).GetComponent<MapArea>();
			area.landNeighbours = Names((string)e.Attribute("landNeighbours")).Select(n => map.transform.Find(n).gameObject).ToList();
			area.waterNeighbours = Names((string)e.Attribute("waterNeighbours")).Select(n => map.transform.Find(n).gameObject).ToList();
		}

		/// <summary>
		/// Splits on semicolons and trims each entry, so "Boston; Salem" gives ["Boston", "Salem"].
		/// A null or empty list gives an empty array.
		/// </summary>
		static string[] Names(string list)
		{
			return string.IsNullOrEmpty(list) ? new string[0] : list.Split(';').Select(s => s.Trim()).ToArray();
		}
	}
}

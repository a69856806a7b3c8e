// The content of the "MainMenu" scene: the main menu and its panels (new game, settings, load, credits,
// multiplayer, loading), the game manual's web view, NewGameParams and the music player. Panels are shown and
// hidden through Visible; the ones that start hidden are set so as Visible.SetVisible(false) leaves them.
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace HexWar.Host
{
	public static class MainMenuScene
	{
		/// <summary>
		/// Both this scene's load panel and GameScene's save panel build this many slots, named
		/// SaveSlot0 upward.
		/// </summary>
		public const int SaveSlots = 5;
		/// <summary>
		/// Length in seconds of each generated music clip.
		/// </summary>
		public const float MusicLength = 30f;

		/// <summary>
		/// Builds the menu under one canvas, sets up the shared NewGameParams and loading panel
		/// before the panels that take them, and calls FillFields on the canvas last.
		/// </summary>
		public static void Build()
		{
			GameObject canvas = SceneKit.Obj("Canvas");
			canvas.AddComponent<Canvas>();
			CanvasScaler canvasScaler = canvas.AddComponent<CanvasScaler>();

			NewGameParams newGameParams = SceneKit.Add<NewGameParams>("NewGameParams");

			// Main menu
			GameObject mainMenu = Panel("MainMenu", canvas, true);
			// MainMenu is the only panel here built visible; every other panel starts hidden
			// through SetVisible(false).
			MainMenuController mainMenuController = mainMenu.AddComponent<MainMenuController>();
			mainMenuController.canvasScaler = canvasScaler;
			mainMenuController.mainMenuPanelRectTransform = (RectTransform)mainMenu.transform;
			newGameParams.versionText = SceneKit.Add<TextMeshProUGUI>("VersionText", mainMenu);

			// Loading panel
			GameObject loadingPanel = Panel("LoadingPanel", canvas, false);
			// This single LoadingController is shared by the new-game panel, the load panel and
			// the multiplayer game list.
			LoadingController loading = loadingPanel.AddComponent<LoadingController>();

			// New game
			GameObject newGamePanel = Panel("NewGamePanel", canvas, false);
			NewGameMenuController newGame = newGamePanel.AddComponent<NewGameMenuController>();
			newGame.mainMenuPanel = mainMenu;
			newGame.newGameParams = newGameParams;
			newGame.loadingPanel = loading;
			ToggleGroup scenarios = SceneKit.Add<ToggleGroup>("ScenarioGroup", newGamePanel);
			// The three scenario toggles share one ToggleGroup, with 1775 on at the start.
			newGame.scenario1775 = Toggle("Scenario1775", newGamePanel, scenarios, true);
			newGame.scenario1775Short = Toggle("Scenario1775Short", newGamePanel, scenarios, false);
			newGame.scenarioQuebec = Toggle("ScenarioQuebec", newGamePanel, scenarios, false);
			// The top index of AIDifficulty, so each army slider runs from 0 to the number of
			// difficulty values minus one; with four values it runs 0 to 3.
			int hardest = Enum.GetValues(typeof(Defines.AIDifficulty)).Length - 1;
			// The Continental Army starts as Human and the other three armies start at Normal,
			// each stored as the enum's int value.
			newGame.armyContinentalArmy = SceneKit.Slider("ArmyContinentalArmy", newGamePanel, 0, hardest, (int)Defines.AIDifficulty.Human);
			newGame.armyPatriotMilitia = SceneKit.Slider("ArmyPatriotMilitia", newGamePanel, 0, hardest, (int)Defines.AIDifficulty.Normal);
			newGame.armyBritishRegulars = SceneKit.Slider("ArmyBritishRegulars", newGamePanel, 0, hardest, (int)Defines.AIDifficulty.Normal);
			newGame.armyLoyalistMilitia = SceneKit.Slider("ArmyLoyalistMilitia", newGamePanel, 0, hardest, (int)Defines.AIDifficulty.Normal);

			// Settings: the volume sliders set the mixer and their value texts as they move
			GameObject settingsPanel = Panel("SettingsPanel", canvas, false);
			SettingsMenuController settings = settingsPanel.AddComponent<SettingsMenuController>();
			settings.mainMenuPanel = mainMenu;
			settings.audioMixer = Scenes.audioMixer;
			// The value labels come before the sliders, because VolumeSlider adds an UpdateText
			// component to each label's object.
			settings.masterVolumeValueText = SceneKit.Label("MasterVolumeValueText", settingsPanel);
			settings.musicVolumeValueText = SceneKit.Label("MusicVolumeValueText", settingsPanel);
			settings.effectVolumeValueText = SceneKit.Label("EffectVolumeValueText", settingsPanel);
			settings.masterVolumeSlider = VolumeSlider("MasterVolumeSlider", settingsPanel, settings.masterVolumeValueText, settings.MasterVolumeChanged);
			settings.musicVolumeSlider = VolumeSlider("MusicVolumeSlider", settingsPanel, settings.musicVolumeValueText, settings.MusicVolumeChanged);
			settings.effectVolumeSlider = VolumeSlider("EffectVolumeSlider", settingsPanel, settings.effectVolumeValueText, settings.EffectsVolumeChanged);

			// Load game: the save slots, each a button that loads it
			GameObject loadGamePanel = Panel("LoadGamePanel", canvas, false);
			loadGamePanel.AddComponent<LoadGameMenuController>().mainMenuPanel = mainMenu;
			// The load panel carries both a LoadGameMenuController and the SaveGameController that
			// loads the slots.
			SaveGameController saveGame = loadGamePanel.AddComponent<SaveGameController>();
			saveGame.newGameParams = newGameParams;
			saveGame.loadingPanel = loading;
			// Each slot's lambda captures its own index, so SaveSlot2 calls Load(2).
			saveGame.saveSlots = Enumerable.Range(0, SaveSlots).Select(i => SceneKit.SaveSlot("SaveSlot" + i, loadGamePanel, () => saveGame.Load(i))).ToArray();
			GameObject saveIncompatiblePanel = SceneKit.Obj("SaveIncompatiblePanel", loadGamePanel, false);
			SceneKit.Label("Info", saveIncompatiblePanel, "Save incompatible");
			// The OK button hides the incompatible-save panel by deactivating it.
			SceneKit.Add<Button>("OkButton", saveIncompatiblePanel).onClick.AddListener(() => saveIncompatiblePanel.SetActive(false));
			saveGame.saveIncompatiblePanel = saveIncompatiblePanel;

			// Credits
			GameObject creditsPanel = Panel("CreditsPanel", canvas, false);
			creditsPanel.AddComponent<CreditsController>().mainMenuPanel = mainMenu;

			// Multiplayer: the manager "HexWarMP" and its panels
			GameObject multiplayerPanel = Panel("MultiplayerPanel", canvas, false);
			multiplayerPanel.AddComponent<MultiplayerMenuController>();
			HWMultiplayerManager manager = SceneKit.Add<HWMultiplayerManager>("HexWarMP", multiplayerPanel);
			manager.loginPanel = Panel("HWLoginPanel", multiplayerPanel, false).AddComponent<HWLoginPanelController>();
			// These two panels get controllers, but no reference to them is kept here.
			Panel("HWCreateAccountPanel", multiplayerPanel, false).AddComponent<HWCreateAccountPanelController>();
			Panel("HWForgotPasswordPanel", multiplayerPanel, false).AddComponent<HWForgotPasswordController>();

			GameObject createGamePanel = Panel("HWCreateGamePanel", multiplayerPanel, false);
			HWCreateGamePanelController createGame = createGamePanel.AddComponent<HWCreateGamePanelController>();
			ToggleGroup mpScenarios = SceneKit.Add<ToggleGroup>("ScenarioGroup", createGamePanel);
			createGame.scenario1775 = Toggle("Scenario1775", createGamePanel, mpScenarios, true);
			createGame.scenario1775Short = Toggle("Scenario1775Short", createGamePanel, mpScenarios, false);
			createGame.scenarioQuebec = Toggle("ScenarioQuebec", createGamePanel, mpScenarios, false);
			// The side toggles use a group of their own, so choosing a side leaves the scenario
			// choice alone.
			ToggleGroup sides = SceneKit.Add<ToggleGroup>("SideGroup", createGamePanel);
			createGame.sideAmerican = Toggle("SideAmerican", createGamePanel, sides, true);
			createGame.sideBritish = Toggle("SideBritish", createGamePanel, sides, false);

			GameObject joinGamePanel = Panel("HWJoinGamePanel", multiplayerPanel, false);
			HWJoinGamePanelController joinGame = joinGamePanel.AddComponent<HWJoinGamePanelController>();
			joinGame.spinner = SceneKit.Obj("Spinner", joinGamePanel, false);
			// The join row comes from GameRow with active false: labels and an HWJoinGameData
			// only, without buttons.
			joinGame.joinGameRowPrefab = Engine.CreateAsset(() => GameRow("JoinGameRow", false));

			GameObject gameListPanel = Panel("HWGameListPanel", multiplayerPanel, false);
			HWGameListPanelController gameList = gameListPanel.AddComponent<HWGameListPanelController>();
			gameList.spinner = SceneKit.Obj("Spinner", gameListPanel, false);
			gameList.activeGameRowPrefab = Engine.CreateAsset(() => GameRow("ActiveGameRow", true));
			gameList.loadingPanel = loading;
			gameList.saveGameController = saveGame;
			manager.gameListPanel = gameList;

			manager.modalError = Panel("HWModalErrorPanel", multiplayerPanel, false).AddComponent<HWModalErrorController>();

			// Game manual: the web views, shown by MainMenuController.ShowGameManual
			GameObject gameManual = SceneKit.Obj("GameManual", canvas, false);
			mainMenuController.desktopBrowser = SceneKit.Obj("DesktopBrowser", gameManual, false);
			mainMenuController.mobileBrowser = SceneKit.Obj("MobileBrowser", gameManual, false);
			mainMenuController.mobileBrowser.AddComponent<UniWebView>();
			mainMenuController.gameManual = gameManual;

			mainMenuController.newGamePanel = newGamePanel;
			mainMenuController.settingsPanel = settingsPanel;
			// The same panel fills both the desktop and the mobile settings fields.
			mainMenuController.mobileSettingsPanel = settingsPanel;
			mainMenuController.loadGamePanel = loadGamePanel;
			mainMenuController.creditsPanel = creditsPanel;
			mainMenuController.multiplayerPanel = multiplayerPanel;
			Button exitButton = SceneKit.Add<Button>("ExitButton", mainMenu);
			exitButton.onClick.AddListener(mainMenuController.ExitGame);
			mainMenuController.exitButton = exitButton.gameObject;

			// Music: placeholder clips of a length, so that the player moves on when one ends
			GameObject music = SceneKit.Obj("Music");
			MusicController musicController = music.AddComponent<MusicController>();
			musicController.audioSource = music.AddComponent<AudioSource>();
			// Three clips, Music1 to Music3, each mono at 1000 Hz with MusicLength × 1000 samples,
			// which is 30000 samples or 30 seconds.
			musicController.musicList = new AudioClip[3];
			for (int i = 0; i < musicController.musicList.Length; i++)
				musicController.musicList[i] = AudioClip.Create("Music" + (i + 1), (int)(MusicLength * 1000), 1, 1000, false);

			// Only the canvas tree is passed to FillFields.
			SceneKit.FillFields(canvas);
		}

		// A menu panel, shown or hidden as Visible.SetVisible leaves it
		static GameObject Panel(string name, GameObject parent, bool visible)
		{
			GameObject go = SceneKit.Obj(name, parent);
			go.AddComponent<Visible>().SetVisible(visible);
			return go;
		}

		static Toggle Toggle(string name, GameObject parent, ToggleGroup group, bool on)
		{
			Toggle t = SceneKit.Add<Toggle>(name, parent);
			// The group is set before isOn, so turning this toggle on through the group turns the
			// others in it off.
			t.group = group;
			t.isOn = on;
			return t;
		}

		// A volume slider 0..100 that calls the settings' callback and writes its value text as it moves
		static Slider VolumeSlider(string name, GameObject parent, Text valueText, Action<float> changed)
		{
			Slider s = SceneKit.Slider(name, parent, 0, 100, 100);
			s.onValueChanged.AddListener(changed);
			s.onValueChanged.AddListener(valueText.gameObject.AddComponent<UpdateText>().SetText);
			return s;
		}

		// A row of the multiplayer game lists (an asset that the list panels instantiate)
		static GameObject GameRow(string name, bool active)
		{
			GameObject row = SceneKit.Obj(name);
			SceneKit.Label("Scenario", row);
			SceneKit.Label("Opponent", row);
			if (!active)
			{
				row.AddComponent<HWJoinGameData>();
				return row;
			}
			HWActiveGameData data = row.AddComponent<HWActiveGameData>();
			SceneKit.Label("Ranked", row);
			SceneKit.Label("Round", row);
			SceneKit.Label("Status", row);
			GameObject buttons = SceneKit.Obj("ButtonContainer", row);
			SceneKit.Label("PlayButton", buttons, "Play").gameObject.AddComponent<Button>().onClick.AddListener(data.PlayGame);
			Button cancel = SceneKit.Label("CancelButton", buttons, "Cancel").gameObject.AddComponent<Button>();
			cancel.onClick.AddListener(data.CancelGame);
			cancel.gameObject.SetActive(false);
			return row;
		}
	}
}

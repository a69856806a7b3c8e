/*
 * Drives the main menu through a GameRun host with text commands ("Panel Method" calls a method on
 * a panel, "set Widget value" changes a control). Each test then checks the result through the
 * text that run.Show renders, the audio mixer, PlayerPrefs and the PlayerPrefs.txt file written
 * into the run's folder. Settings are seeded through the prefs dictionary passed to GameRun.
 * Persistence is tested by reusing one run's folder for a second run. Each run is disposed by its
 * using block before the next starts.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HexWar.Host;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

public class MainMenuTests
{
	/// <summary>
	/// Reads an exposed mixer parameter from the first settings controller on the named object,
	/// whichever of the two kinds it is; First throws if neither is present. GetFloat must succeed,
	/// so a wrong parameter name fails the test. The value is rounded to one decimal so it can be
	/// compared exactly with dB literals.
	/// </summary>
	static float Mixer(string component, string name)
	{
		MonoBehaviour c = Host.Find(component).GetComponents<MonoBehaviour>().First(m => m is SettingsMenuController || m is InGameSettingsController);
		AudioMixer mixer = c is SettingsMenuController ? ((SettingsMenuController)c).audioMixer : ((InGameSettingsController)c).audioMixer;
		float value;
		Assert.True(mixer.GetFloat(name, out value));
		return (float)System.Math.Round(value, 1);
	}

	static bool Shown(string name) { return Host.Visible(Host.Find(name)); }

	[Fact]
	public void SettingsShowStoredValuesMoveTheMixerAtOnceAndCancelPutsVolumesBack()
	{
		// The expected mixer values in these tests fit -80 + 0.8 × slider: 50 gives -40, 75 gives
		// -20, 30 gives -56 and 0 gives -80.
		Dictionary<string, int> prefs = new Dictionary<string, int> { { "MasterVolume", 50 }, { "MusicVolume", 40 }, { "EffectVolume", 30 }, { "SkipDiceRolling", 1 }, { "Tutorial", -1 } };
		using (GameRun run = new GameRun(1, null, prefs))
		{
			run.Run("MainMenu Settings");
			string shown = run.Show("SettingsPanel");
			foreach (string line in new[] { "MasterVolumeSlider: slider 50", "MusicVolumeSlider: slider 40", "EffectVolumeSlider: slider 30",
				"MasterVolumeValueText: \"50\"", "MusicVolumeValueText: \"40\"", "EffectVolumeValueText: \"30\"", "AiSpeedDropdown: dropdown Normal",
				"AiCameraDropdown: dropdown Far Zoom", "UnitStyleDropdown: dropdown Models", "SkipAnimationsToggle: toggle off", "SkipDiceRollingToggle: toggle on" })
				Assert.Contains(line, shown);
			Assert.DoesNotContain("TutorialResetButton", shown);
			// The settings panel replaces the main menu instead of opening over it.
			Assert.False(Shown("MainMenu"));
			Assert.Equal(-40f, Mixer("SettingsPanel", "MasterVolume"));

			// Slider changes reach the mixer at once, before any Save. The mixer parameter is
			// "EffectsVolume" while the slider and pref use "EffectVolume".
			run.Run("set MasterVolumeSlider 75", "set EffectVolumeSlider 0");
			Assert.Equal(-20f, Mixer("SettingsPanel", "MasterVolume"));
			Assert.Equal(-80f, Mixer("SettingsPanel", "EffectsVolume"));
			Assert.Contains("MasterVolumeValueText: \"75\"", run.Show("SettingsPanel"));

			run.Run("SettingsPanel ResetTutorial");
			Assert.Contains("TutorialResetButton: not interactable", run.Show("SettingsPanel"));
			// ResetTutorial writes the pref straight away instead of waiting for Save; this is why
			// Cancel below does not undo it.
			Assert.Equal(0, PlayerPrefs.GetInt("Tutorial"));

			// Cancel puts the mixer back to the stored 50 and 30 (-40 and -56 dB) and leaves the
			// MasterVolume pref at 50, because the slider moves were never saved.
			run.Run("SettingsPanel Cancel");
			Assert.Equal(-40f, Mixer("SettingsPanel", "MasterVolume"));
			Assert.Equal(-56f, Mixer("SettingsPanel", "EffectsVolume"));
			Assert.Equal(50, PlayerPrefs.GetInt("MasterVolume"));
			Assert.True(Shown("MainMenu"));
			Assert.False(Shown("SettingsPanel"));
		}
	}

	[Fact]
	public void SavedSettingsAreReadByTheNextRunAndUsedByANewGame()
	{
		string folder;
		using (GameRun run = new GameRun(1, null, GameRun.TutorialsSeen()))
		{
			folder = run.folder;
			run.Run("MainMenu Settings", "set MasterVolumeSlider 20", "set MusicVolumeSlider 30", "set EffectVolumeSlider 40",
				"set AiSpeedDropdown Fastest", "set AiCameraDropdown Static", "set UnitStyleDropdown Cubes",
				"set SkipAnimationsToggle true", "set SkipDiceRollingToggle true", "SettingsPanel Save");
			Assert.True(Shown("MainMenu"));
			Assert.False(Shown("SettingsPanel"));
		}
		// No prefs dictionary is passed here, so the second run only has what the first run saved
		// into the same folder.
		using (GameRun run = new GameRun(1, folder))
		{
			// The mixer already holds the saved master volume (20 gives -64 dB) before the
			// settings panel is opened, so stored volumes are applied at startup.
			Assert.Equal(-64f, Mixer("SettingsPanel", "MasterVolume"));
			run.Run("MainMenu Settings");
			string shown = run.Show("SettingsPanel");
			foreach (string line in new[] { "MasterVolumeSlider: slider 20", "MusicVolumeSlider: slider 30", "EffectVolumeSlider: slider 40",
				"AiSpeedDropdown: dropdown Fastest", "AiCameraDropdown: dropdown Static", "UnitStyleDropdown: dropdown Cubes",
				"SkipAnimationsToggle: toggle on", "SkipDiceRollingToggle: toggle on" })
				Assert.Contains(line, shown);

			run.Run("SettingsPanel Cancel", "MainMenu NewGame", "NewGamePanel StartGame", "ScenarioInfoPanel OnClose");
			GameController gc = GameRun.Find<GameController>(GameController.gameObjectName);
			Assert.True(gc.skipAnimations);
			Assert.True(gc.skipDiceRolling);
			List<BaseAI> ais = GameState.currentGameState.players.Where(p => p.isAI).Select(p => p.ai).ToList();
			Assert.NotEmpty(ais);
			// Every AI player must get the delay for the saved speed and the saved camera style.
			// NotEmpty above keeps Assert.All from passing on an empty list.
			Assert.All(ais, ai => Assert.Equal(BaseAI.aiSpeeds[AISpeed.Fastest], ai.aiDelay));
			Assert.All(ais, ai => Assert.Equal(Defines.AICamera.Static, ai.aiCameraStyle));
			// GetComponentsInChildren also returns the root's own Transform, so "MapUnits" itself
			// is filtered out. The remaining names must all start with "Cube" because of the saved
			// unit style.
			List<string> units = Host.Find("MapUnits").GetComponentsInChildren<Transform>().Select(t => t.name).Where(n => n != "MapUnits").ToList();
			Assert.NotEmpty(units);
			Assert.All(units, n => Assert.StartsWith("Cube", n));
		}
	}

	[Fact]
	public void InGameSettingsShowSaveApplyTheCameraStyleAndQuitToTheMainMenu()
	{
		Dictionary<string, int> prefs = GameRun.TutorialsSeen();
		prefs["MusicVolume"] = 60;
		using (GameRun run = new GameRun(1, null, prefs))
		{
			run.Run("MainMenu NewGame", "NewGamePanel StartGame", "ScenarioInfoPanel OnClose");
			// The game's one mixer keeps the volumes that the main menu set from the settings.
			Assert.Equal(-32f, Mixer("InGameSettingsPanel", "MusicVolume"));
			run.Run("InGameSettingsPanel Show");
			Assert.True(Shown("InGameSettingsPanel"));
			string shown = run.Show("InGameSettingsPanel");
			foreach (string line in new[] { "MasterVolumeSlider: slider 100", "MusicVolumeSlider: slider 60", "MusicVolumeValueText: \"60\"", "CameraStyleDropdown: dropdown Angled" })
				Assert.Contains(line, shown);
			// The in-game settings button is disabled while the panel is open. After SaveAndHide
			// it is enabled again.
			Assert.Contains("not interactable", run.Show("SettingsButton"));

			run.Run("set MasterVolumeSlider 20", "set CameraStyleDropdown TopDown");
			Assert.Equal(-64f, Mixer("InGameSettingsPanel", "MasterVolume"));

			run.Run("InGameSettingsPanel SaveAndHide");
			Assert.False(Shown("InGameSettingsPanel"));
			Assert.DoesNotContain("not interactable", run.Show("SettingsButton"));
			CameraController camera = GameRun.Find<CameraController>("Main Camera");
			Assert.Equal(Defines.CameraStyle.TopDown, camera.cameraStyle);
			// TopDown pitches the camera straight down (90 degrees about x), checked within 0.1.
			Assert.Equal(90.0, camera.transform.eulerAngles.x, 0.1);
			// PlayerPrefs.txt holds one key, tab and value per line. The TopDown style is stored
			// as 1.
			string saved = File.ReadAllText(Path.Combine(run.folder, "PlayerPrefs.txt"));
			Assert.Contains("MasterVolume\t20", saved);
			Assert.Contains("CameraStyle\t1", saved);

			NewGameParams old = GameRun.Find<NewGameParams>(NewGameParams.gameObjectName);
			string output = run.Run("InGameSettingsPanel QuitToMainMenu");
			Assert.DoesNotContain("Exception", output);
			// Unity's overloaded == reports a destroyed object as null. Assert.Null would not use
			// it, so this checks that quitting destroyed the old NewGameParams, while the main
			// menu then creates a fresh one.
			Assert.True(old == null);
			Assert.True(Shown("MainMenu"));
			Assert.NotNull(GameRun.Find<NewGameParams>(NewGameParams.gameObjectName));
		}
	}

	[Fact]
	public void CreditsAndTheLoadPanelReturnToTheMainMenu()
	{
		using (GameRun run = new GameRun())
		{
			run.Run("MainMenu Credits");
			Assert.True(Shown("CreditsPanel"));
			Assert.False(Shown("MainMenu"));
			run.Run("CreditsPanel Back");
			Assert.False(Shown("CreditsPanel"));
			Assert.True(Shown("MainMenu"));

			run.Run("MainMenu LoadGame");
			Assert.True(Shown("LoadGamePanel"));
			Assert.False(Shown("MainMenu"));
			run.Run("LoadGamePanel Cancel");
			Assert.False(Shown("LoadGamePanel"));
			Assert.True(Shown("MainMenu"));
		}
	}

	[Fact]
	public void TheGameManualShowsAndHidesItsWebView()
	{
		using (GameRun run = new GameRun())
		{
			run.Run("MainMenu ShowGameManual");
			Assert.Contains("MobileBrowser: web view shown file:///android_asset/index.html", run.Show("GameManual"));
			run.Run("MainMenu HideGameManual");
			Assert.False(Shown("GameManual"));
			Assert.False(GameRun.Find<UniWebView>("MobileBrowser").isShown);
		}
	}

	[Fact]
	public void TheMusicMovesToTheNextClipWhenOneEnds()
	{
		using (GameRun run = new GameRun())
		{
			MusicController music = GameRun.Find<MusicController>("Music");
			int first = System.Array.IndexOf(music.musicList, music.audioSource.clip);
			Assert.Contains("audio " + music.audioSource.clip.name + " playing", run.Show("Music"));

			// The clip ends after its length in simulated time.
			for (int i = 0; i <= MainMenuScene.MusicLength / Engine.FrameTime; i++) Engine.RunFrame();
			// The modulo wraps the index, so when the last clip in musicList ends, the first one
			// plays next.
			Assert.Equal(music.musicList[(first + 1) % music.musicList.Length], music.audioSource.clip);
			Assert.True(music.audioSource.isPlaying);
		}
	}

	[Fact]
	public void ExitGameEndsTheHostAndWritesTheSettings()
	{
		using (GameRun run = new GameRun(1, null, GameRun.TutorialsSeen()))
		{
			// The tutorial reset survives the Cancel. ExitGame sets the host's Quit flag, and the
			// file must already contain Tutorial 0 at that point.
			run.Run("MainMenu Settings", "SettingsPanel ResetTutorial", "SettingsPanel Cancel", "MainMenu ExitGame");
			Assert.True(run.host.Quit);
			Assert.Contains("Tutorial\t0", File.ReadAllText(Path.Combine(run.folder, "PlayerPrefs.txt")));
		}
	}
}

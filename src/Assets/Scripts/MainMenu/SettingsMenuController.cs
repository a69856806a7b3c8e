/*
 * Manages audio, gameplay and vsync settings that are stored in PlayerPrefs and applied to an
 * AudioMixer. Start applies the stored vsync count and volumes when the scene starts. Init loads
 * the stored values into the sliders, dropdowns and toggles and records the starting volumes. The
 * volume callbacks change the mixer live while the panel is open. Cancel restores the mixer to the
 * starting volumes without writing anything, while Save writes every setting and applies the
 * volumes; both then return to the main menu.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;

using System;
using System.Collections.Generic;
using System.Linq;

using LitJson;

public class SettingsMenuController : MonoBehaviour {

	public static readonly string vsyncPlayerPref = "vsyncEnabled";

	public GameObject mainMenuPanel;

	//------------------------------
	//audio
	//------------------------------
	public Slider masterVolumeSlider;
	public Slider musicVolumeSlider;
	public Slider effectVolumeSlider;

	public Text masterVolumeValueText;
	public Text musicVolumeValueText;
	public Text effectVolumeValueText;

	//------------------------------
	//video
	//------------------------------
	public Dropdown resolutionDropdown;
	public Dropdown qualityDropdown;

	public Toggle windowedModeToggle;
	public Toggle vsyncToggle;

	public List<string> qualityOptions;
	public List<Resolution> resolutionOptions;

	//------------------------------
	//gameplay
	//------------------------------
	public Dropdown aiSpeedDropdown;
	public Dropdown aiCameraDropdown;
	public Dropdown unitStyleDropdown;
	public Toggle skipAnimationsToggle;
	public Toggle skipDiceRollingToggle;
	public Button tutorialResetButton;

	public AudioMixer audioMixer;

	//------------------------------
	//state tracker
	//------------------------------
	private int masterVolumeStart;
	private int musicVolumeStart;
	private int effectVolumeStart;

	public void Start() {
		// Defaults to 1 when nothing is stored.
		QualitySettings.vSyncCount = PlayerPrefs.GetInt (vsyncPlayerPref, 1);

		// Volumes are stored as 0 to 100 and mapped linearly onto 0 to -80 on the mixer. For
		// example, the music default of 75 gives (1 - 0.75) * -80 = -20, 100 gives 0 and 0 gives
		// -80.
		audioMixer.SetFloat ("MasterVolume", (1f - (float) PlayerPrefs.GetInt(Defines.Setting.MasterVolume.ToString(), 100) / 100f) * -80f);
		audioMixer.SetFloat ("MusicVolume", (1f - (float) PlayerPrefs.GetInt(Defines.Setting.MusicVolume.ToString(), 75) / 100f) * -80f);
		audioMixer.SetFloat ("EffectsVolume", (1f - (float) PlayerPrefs.GetInt(Defines.Setting.EffectVolume.ToString(), 100) / 100f) * -80f);
	}

	//--------------
	#region Callbacks
	//---------------

	public void MasterVolumeChanged(float volume) {
		// This changes only the mixer and stores nothing until Save, which is why Cancel can undo
		// it with the starting values.
		audioMixer.SetFloat ("MasterVolume", (1f - (volume / 100f)) * -80f);
	}

	public void MusicVolumeChanged(float volume) {
		audioMixer.SetFloat ("MusicVolume", (1f - (volume / 100f)) * -80f);
	}

	public void EffectsVolumeChanged(float volume) {
		audioMixer.SetFloat ("EffectsVolume", (1f - (volume / 100f)) * -80f);
	}

	#endregion

	public void Init() {
		masterVolumeSlider.value = PlayerPrefs.GetInt (Defines.Setting.MasterVolume.ToString (), 100);
		musicVolumeSlider.value = PlayerPrefs.GetInt (Defines.Setting.MusicVolume.ToString (), 75);
		effectVolumeSlider.value = PlayerPrefs.GetInt (Defines.Setting.EffectVolume.ToString (), 100);

		masterVolumeValueText.text = masterVolumeSlider.value.ToString ();
		musicVolumeValueText.text = musicVolumeSlider.value.ToString ();
		effectVolumeValueText.text = effectVolumeSlider.value.ToString ();

		aiSpeedDropdown.ClearOptions ();
		// Options come from the enum's names. The stored name is parsed back to the enum's
		// integer, which is used as the dropdown index; this works when the enum's values run 0,
		// 1, 2 in declaration order. A stored name that is not in the enum makes Enum.Parse throw.
		aiSpeedDropdown.AddOptions (Enum.GetNames (typeof(AISpeed)).ToList());
		aiSpeedDropdown.value = (int) Enum.Parse (typeof(AISpeed), PlayerPrefs.GetString(Defines.Setting.AISpeed.ToString(), AISpeed.Normal.ToString()));

		aiCameraDropdown.ClearOptions ();
		List<string> aiCamNames = Enum.GetNames (typeof(Defines.AICamera)).ToList ();
		for (int i = 0; i < aiCamNames.Count; i++) {
			// Only the displayed labels go through ToWords. Selection still maps by position to
			// the enum value, so Save stores the raw enum name.
			aiCamNames [i] = aiCamNames [i].ToWords ();
		}
		aiCameraDropdown.AddOptions (aiCamNames);
		aiCameraDropdown.value = (int) Enum.Parse (typeof(Defines.AICamera), PlayerPrefs.GetString(Defines.Setting.AICamera.ToString(), Defines.AICamera.FarZoom.ToString()));

		unitStyleDropdown.ClearOptions ();
		unitStyleDropdown.AddOptions (Enum.GetNames (typeof(Defines.UnitStyle)).ToList());
		unitStyleDropdown.value = (int) Enum.Parse (typeof(Defines.UnitStyle), PlayerPrefs.GetString(Defines.Setting.UnitStyle.ToString(), Defines.UnitStyle.Models.ToString()));

		// A stored 1 means on; any other stored value reads as off.
		skipAnimationsToggle.isOn = (PlayerPrefs.GetInt (Defines.Setting.SkipAnimations.ToString (), 0) == 1);
		skipDiceRollingToggle.isOn = (PlayerPrefs.GetInt (Defines.Setting.SkipDiceRolling.ToString (), 0) == 1);

		// The reset button is enabled only when the Tutorial pref holds a nonzero value.
		tutorialResetButton.interactable = PlayerPrefs.GetInt (Defines.Setting.Tutorial.ToString (), 0) != 0;

		//save state
		masterVolumeStart = (int) masterVolumeSlider.value;
		musicVolumeStart = (int) musicVolumeSlider.value;
		effectVolumeStart= (int) effectVolumeSlider.value;
	}

	public void ResetTutorial() {
		// This takes effect at once and is not undone by Cancel, which reverts only the volumes.
		PlayerPrefs.SetInt (Defines.Setting.Tutorial.ToString (), 0);
		tutorialResetButton.interactable = false;
	}

	//--------------
	#region Actions
	//--------------
	public void Cancel() {
		//revert changes
		audioMixer.SetFloat ("MasterVolume", (1f - ((float)masterVolumeStart / 100f)) * -80f);
		audioMixer.SetFloat ("MusicVolume", (1f - ((float)musicVolumeStart / 100f)) * -80f);
		audioMixer.SetFloat ("EffectsVolume", (1f - ((float)effectVolumeStart / 100f)) * -80f);

		gameObject.GetComponent<Visible> ().SetVisible (false);
		mainMenuPanel.GetComponent<Visible> ().SetVisible (true);
	}

	public void Save() {
		// The int cast drops any fraction, so 74.6 is stored as 74, while the mixer below gets the
		// unrounded slider value.
		PlayerPrefs.SetInt (Defines.Setting.MasterVolume.ToString (), (int) masterVolumeSlider.value);
		PlayerPrefs.SetInt (Defines.Setting.MusicVolume.ToString (), (int) musicVolumeSlider.value);
		PlayerPrefs.SetInt (Defines.Setting.EffectVolume.ToString (), (int) effectVolumeSlider.value);

		audioMixer.SetFloat ("MasterVolume", (1f - (masterVolumeSlider.value / 100f)) * -80f);
		audioMixer.SetFloat ("MusicVolume", (1f - (musicVolumeSlider.value / 100f)) * -80f);
		audioMixer.SetFloat ("EffectsVolume", (1f - (effectVolumeSlider.value / 100f)) * -80f);

		// Dropdown indices are cast back to the enum and stored by name, the form that Init
		// parses.
		PlayerPrefs.SetString (Defines.Setting.AISpeed.ToString(), ((AISpeed) aiSpeedDropdown.value).ToString());
		PlayerPrefs.SetString (Defines.Setting.AICamera.ToString(), ((Defines.AICamera) aiCameraDropdown.value).ToString());
		PlayerPrefs.SetString (Defines.Setting.UnitStyle.ToString(), ((Defines.UnitStyle) unitStyleDropdown.value).ToString());
		PlayerPrefs.SetInt (Defines.Setting.SkipAnimations.ToString (), skipAnimationsToggle.isOn ? 1 : 0);
		PlayerPrefs.SetInt (Defines.Setting.SkipDiceRolling.ToString (), skipDiceRollingToggle.isOn ? 1 : 0);

		// Writes all the PlayerPrefs changes above to storage, including a ResetTutorial change
		// made earlier.
		PlayerPrefs.Save ();

		gameObject.GetComponent<Visible> ().SetVisible (false);
		mainMenuPanel.GetComponent<Visible> ().SetVisible (true);
	}
	#endregion
}

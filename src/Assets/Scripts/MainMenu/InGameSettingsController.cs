/*
 * Loads volume, camera-speed and camera-style settings from PlayerPrefs into the panel's controls.
 * It plays volume changes into an AudioMixer as the sliders move, and writes every value back on
 * save. Show makes the settings button non-interactable and SaveAndHide restores it. Volumes use a
 * 0–100 slider scale mapped to mixer decibels. Pan and zoom speeds are only stored, while the
 * camera style is also applied to the camera controller at once.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;

public class InGameSettingsController : MonoBehaviour
{
    public Button settingsButton;
    public CameraController cameraController;
    public Slider masterVolumeSlider;
    public Slider musicVolumeSlider;
    public Slider effectVolumeSlider;
    public Slider panSpeedSlider;
    public Slider zoomSpeedSlider;
    public Dropdown cameraStyleDropdown;
    public Text masterVolumeValueText;
    public Text musicVolumeValueText;
    public Text effectVolumeValueText;

    public AudioMixer audioMixer;

    public void Show()
    {
        // Defaults apply only to keys never saved: master 100, music 75, effects 100, pan and zoom
        // 5, camera style 0.
        masterVolumeSlider.value = PlayerPrefs.GetInt(Defines.Setting.MasterVolume.ToString(), 100);
        musicVolumeSlider.value = PlayerPrefs.GetInt(Defines.Setting.MusicVolume.ToString(), 75);
        effectVolumeSlider.value = PlayerPrefs.GetInt(Defines.Setting.EffectVolume.ToString(), 100);
        panSpeedSlider.value = PlayerPrefs.GetInt(Defines.Setting.PanSpeed.ToString(), 5);
        zoomSpeedSlider.value = PlayerPrefs.GetInt(Defines.Setting.ZoomSpeed.ToString(), 5);
        cameraStyleDropdown.value = PlayerPrefs.GetInt(Defines.Setting.CameraStyle.ToString(), 0);

        masterVolumeValueText.text = masterVolumeSlider.value.ToString();
        musicVolumeValueText.text = musicVolumeSlider.value.ToString();
        effectVolumeValueText.text = effectVolumeSlider.value.ToString();

        settingsButton.interactable = false;
        gameObject.GetComponent<Visible>().SetVisible(true);
    }

    public void MasterVolumeChanged(float volume)
    {    	
    	// Maps 0–100 onto -80..0 dB: 100 gives 0, 50 gives -40, 0 gives -80. The change is heard
    	// at once but is not stored until SaveAndHide.
    	audioMixer.SetFloat("MasterVolume", (1-(volume / 100f)) * -80f);
    }

    public void MusicVolumeChanged(float volume)
    {
    	audioMixer.SetFloat("MusicVolume", (1-(volume / 100f)) * -80f);
    }
    public void EffectsVolumeChanged(float volume)
    {
    	audioMixer.SetFloat("EffectsVolume", (1-(volume / 100f)) * -80f);
    }

    public void SaveAndHide() {
    	PlayerPrefs.SetInt(Defines.Setting.MasterVolume.ToString(), (int)masterVolumeSlider.value);
        PlayerPrefs.SetInt(Defines.Setting.MusicVolume.ToString(), (int)musicVolumeSlider.value);
        PlayerPrefs.SetInt(Defines.Setting.EffectVolume.ToString(), (int)effectVolumeSlider.value);
        // Reapplies the mixer levels from the final slider values, using the same mapping as the
        // change handlers.
        audioMixer.SetFloat("MasterVolume", (1 - (masterVolumeSlider.value / 100f)) * -80f);
        audioMixer.SetFloat("MusicVolume", (1 - (musicVolumeSlider.value / 100f)) * -80f);
        audioMixer.SetFloat("EffectsVolume", (1 - (effectVolumeSlider.value / 100f)) * -80f);

        PlayerPrefs.SetInt(Defines.Setting.PanSpeed.ToString(), (int)panSpeedSlider.value);
        PlayerPrefs.SetInt(Defines.Setting.ZoomSpeed.ToString(), (int)zoomSpeedSlider.value);
        PlayerPrefs.SetInt(Defines.Setting.CameraStyle.ToString(), cameraStyleDropdown.value);

        PlayerPrefs.Save();

        // Change imediately
        cameraController.SetCameraStyle((Defines.CameraStyle)cameraStyleDropdown.value);

        gameObject.GetComponent<Visible>().SetVisible(false);
        settingsButton.interactable = true;
    }

    public void QuitToMainMenu() {
        Destroy(GameObject.Find("NewGameParams"));
        SceneManager.LoadScene("MainMenu");
    }
}

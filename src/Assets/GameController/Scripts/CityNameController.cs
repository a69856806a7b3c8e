/*
 * Toggles the city-name overlay on or off and swaps the button sprite to match.
 */
using UnityEngine;
using UnityEngine.UI;

public class CityNameController : MonoBehaviour {

    public GameObject cityNames;
    public Image buttonImage;
    public CameraController cameraController;
    public Sprite cityOn;
    public Sprite cityOff;

    public void Toggle() {
        if (!cityNames.activeSelf) {
            cityNames.SetActive(true);
            buttonImage.sprite = cityOn;
            // Zoom scaling is refreshed only when the overlay becomes visible; hiding it leaves
            // the scaling untouched.
            cameraController.UpdateCityNameOverlayZoom();
        }
        else {
            cityNames.SetActive(false);
            buttonImage.sprite = cityOff;
        }
    }
}

/*
 * Hides the credits panel and brings the main menu panel back, both through their Visible
 * components; Init does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class CreditsController : MonoBehaviour
{
    public GameObject mainMenuPanel;

    public void Init() {

    }

    public void Back() {
        gameObject.GetComponent<Visible>().SetVisible(false);
        mainMenuPanel.GetComponent<Visible>().SetVisible(true);
    }
}

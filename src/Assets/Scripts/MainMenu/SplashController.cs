/*
 * Loads the MainMenu scene as soon as Start runs, and requires an AudioSource on the same object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(AudioSource))]
public class SplashController : MonoBehaviour {

	private void Start() {
		SceneManager.LoadScene ("MainMenu");
	}
}

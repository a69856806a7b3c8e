/*
 * Starts a random track from musicList and, whenever playback stops, plays the next track,
 * wrapping back to the first after the last.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class MusicController : MonoBehaviour {
	public AudioSource audioSource;

	public AudioClip[] musicList;
	int index;

	void Start () {
		// Pick a random song to start
		index = UnityEngine.Random.Range(0, musicList.Length);

		audioSource.clip = musicList[index];
		audioSource.Play();
	}

	void Update () {
		if (audioSource.isPlaying == false){
			index++;
			if (index >= musicList.Length){
				index = 0;
			}

			audioSource.clip = musicList[index];
			audioSource.Play();	
		}
	}	
}

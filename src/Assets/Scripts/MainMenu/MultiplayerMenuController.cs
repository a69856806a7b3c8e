/*
 * Init hands off to the HWMultiplayerManager on the object named "HexWarMP".
 */
using UnityEngine;

public class MultiplayerMenuController : MonoBehaviour {

	public void Init() {
		GameObject.Find ("HexWarMP").GetComponent<HWMultiplayerManager> ().Init ();
	}
}

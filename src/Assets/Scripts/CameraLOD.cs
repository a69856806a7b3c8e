using System.Collections.Generic;
using UnityEngine;

// Shows the detailed map objects (tagged "LOD") only while the camera is close to the map
public class CameraLOD : MonoBehaviour {
	public float lodHeight = 60f;

	private List<Renderer> lodRenderers = new List<Renderer>();

	// Collects the LOD objects again, after the scenario has placed its flags
	public void UpdateLodObjects() {
		lodRenderers.Clear();
		foreach (GameObject lodObject in GameObject.FindGameObjectsWithTag("LOD")) {
			lodRenderers.AddRange(lodObject.GetComponentsInChildren<Renderer>());
		}
	}

	void Update() {
		bool showDetail = transform.position.y <= lodHeight;
		for (int i = 0; i < lodRenderers.Count; i++) {
			if (lodRenderers[i] != null) {
				lodRenderers[i].enabled = showDetail;
			}
		}
	}
}

/*
 * Moves a top-down map camera from touch input, keeping it inside map and zoom bounds, and tilts
 * it according to its height when the Angled style is on. Update reads pinch and drag gestures and
 * applies them per frame. FixedUpdate instead runs timed glides started by LerpToMapArea or
 * LerpToPosition. Touch input is ignored while a glide or a follow target is active. Every change
 * of height also rescales the tagged map and city-name overlays, whose lists Start collects and
 * callers may extend.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CameraController : MonoBehaviour {
	public Camera mainCamera;
	public CameraLOD cameraLOD;
	public Defines.CameraStyle cameraStyle;
	public float mapMinX;
	public float mapMaxX;
	public float mapMinZ;
	public float mapMaxZ;
	public float panAngleMin; 
	public float panAngleMax; 
	public float dragSpeed;
	public float zoomSpeed;
	public float zoomMin;
	public float zoomMax;
	/// <summary>
	/// True while FixedUpdate is gliding from lerpStartPosition to lerpEndPosition; Update ignores
	/// touch input during that time.
	/// </summary>
	public bool lerpingToMapArea;
	public float lerpStartTime;
	public float lerpSpeedInSeconds;
	public MapArea targetMapArea;
	public float targetDistance;
	public Vector3 lerpStartPosition;
	public Vector3 lerpEndPosition;
	/// <summary>
	/// The area of the last LerpToMapArea call, cleared by any manual move or by LerpToPosition.
	/// </summary>
	public MapArea lastMapAreaMovedTo;
	public Vector3 defaultPosition;

	private GameObject followObject;
	private Camera cameraObject;
	private List<GameObject> mapOverlayList;
	private List<GameObject> cityNameOverlayList;
	/// <summary>
	/// Scales the ZoomSpeed setting; with the default setting of 5 this gives a factor of 1.
	/// </summary>
	private float zoomMultiplier = 0.2f;
	private float dragMultiplier = 1f;

	void Start() {
		SetFromAspectRatio();

		lerpingToMapArea = false;
		lastMapAreaMovedTo = null;
		lerpSpeedInSeconds = 0.8f;
		// A missing setting falls back to Angled; SetCameraStyle then sets the first rotation.
		cameraStyle = (Defines.CameraStyle) PlayerPrefs.GetInt(Defines.Setting.CameraStyle.ToString(), (int) Defines.CameraStyle.Angled);

		SetCameraStyle(cameraStyle);

		cameraObject = GetComponent<Camera>();

		// Only overlays already tagged when Start runs are gathered; later ones must be registered
		// through the Add methods.
		mapOverlayList = new List<GameObject>(GameObject.FindGameObjectsWithTag("MapOverlay"));
		cityNameOverlayList = new List<GameObject>(GameObject.FindGameObjectsWithTag("CityNameOverlay"));
	}

	void Update() {
		Vector3 deltaPosition = Vector3.zero;

		if (!lerpingToMapArea && followObject == null) {
			if (Input.touchCount == 2) {
				Touch zeroth = Input.GetTouch(0);
				Touch first = Input.GetTouch(1);

				if (!EventSystem.current.IsPointerOverGameObject(zeroth.fingerId) && !EventSystem.current.IsPointerOverGameObject(first.fingerId)) {
					// A pinch moves the camera along y by the change in finger distance. With the
					// default setting the factor is 1, so fingers going from 300 to 280 pixels
					// apart give +20 on y. Fingers moving together raise the camera.
					float zoomSpeedFactor = PlayerPrefs.GetInt(Defines.Setting.ZoomSpeed.ToString(), 5) * zoomMultiplier;
					Vector2 firstPrevPos = zeroth.position - zeroth.deltaPosition;
					Vector2 secondPrevPos = first.position - first.deltaPosition;
					float prevTouchDeltaMag = (firstPrevPos - secondPrevPos).magnitude;
					float touchDeltaMag = (zeroth.position - first.position).magnitude;
					float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;

					deltaPosition += new Vector3(0, deltaMagnitudeDiff * zoomSpeedFactor, 0);
				}
			}
			else if (Input.touchCount == 1) {
				Touch zeroth = Input.GetTouch(0);

				// Touches over UI elements are skipped so that dragging on panels does not pan the
				// map.
				if (zeroth.phase == TouchPhase.Moved && !EventSystem.current.IsPointerOverGameObject(zeroth.fingerId)) { 
					float panSpeedFactor = PlayerPrefs.GetInt(Defines.Setting.PanSpeed.ToString(), 5) * dragMultiplier;

					Vector2 deltaMove = zeroth.deltaPosition * 1.5f * panSpeedFactor;
					// The move is subtracted so the map follows the finger. With the default pan
					// setting, a 10-pixel swipe to the right moves the camera 75 units to the
					// left.
					deltaPosition -= new Vector3(deltaMove.x, 0, deltaMove.y);
				}
			}
			
		}

		Vector3 actualPosition = gameObject.transform.position + deltaPosition;

		// An axis whose result would fall outside the bounds loses its whole step instead of being
		// clamped to the edge. The other axes still move.
		if (actualPosition.x < mapMinX || actualPosition.x > mapMaxX) {
			deltaPosition.x = 0;
		}

		if (actualPosition.y < zoomMin || actualPosition.y > zoomMax) {
			deltaPosition.y = 0;
		}

		if (actualPosition.z < mapMinZ || actualPosition.z > mapMaxZ) {
			deltaPosition.z = 0;
		}

		if (deltaPosition.magnitude > 0) {
			lastMapAreaMovedTo = null;
			cameraObject.transform.position += deltaPosition;

			// Overlay scale depends only on height, so panning alone does not rescale the
			// overlays.
			if (deltaPosition.y != 0) {
				UpdateMapOverlayZoom();
                UpdateCityNameOverlayZoom();
			}
		}

		// Runs every frame so the tilt tracks the height however the height was reached.
		UpdatePanning(cameraObject.transform.position.y);

		if (followObject != null) {
			// Subtracting (0, -40, 5) puts the camera 40 units above the target and 5 units behind
			// it on z.
			gameObject.transform.position = followObject.transform.position - new Vector3(0, -40f, 5);
		}
	}

	public Camera GetCamera() {
		return mainCamera;
	}

	public CameraLOD GetCameraLOD() {
		return cameraLOD;
	}

	public void AddMapOverlay(GameObject mapOverlay) {
		mapOverlayList.Add(mapOverlay);
	}

	public void RemoveMapOverlay(GameObject mapOverlay) {
		mapOverlayList.Remove(mapOverlay);
	}

	public void AddCityNamepOverlay(GameObject cityNameOverlay) {
		cityNameOverlayList.Add(cityNameOverlay);
	}

	public void RemoveCityNameOverlay(GameObject cityNameOverlay) {
		cityNameOverlayList.Remove(cityNameOverlay);
	}

	/// <summary>
	/// Gives 0 at zoomMin and 1 at zoomMax. The result is not clamped, so heights outside the range
	/// give values below 0 or above 1.
	/// </summary>
	public float GetZoomPercentage() {
		float zoomPercentage = (cameraObject.transform.position.y - zoomMin) / (zoomMax - zoomMin);
		return zoomPercentage;
	}

	public void UpdatePanning(float y) {
		if (cameraStyle == Defines.CameraStyle.Angled) {
			float panAngle = panAngleMax;
			float panThresholdMult = 3f;
			// Division binds first, so with zoomMin 20 and zoomMax 90 the threshold is 20 + 30 =
			// 50. At y = 25 the angle lies halfway between panAngleMin and panAngleMax. At 50 or
			// above the camera uses panAngleMax.
			float panThreshold = zoomMin + zoomMax / panThresholdMult;

			if (y < panThreshold) {
				float percentage = y / panThreshold;
				panAngle = panAngleMin + (percentage * (panAngleMax - panAngleMin));
			}

			panAngle = Mathf.Clamp(panAngle, panAngleMin, panAngleMax);

			cameraObject.transform.eulerAngles = new Vector3(panAngle, 0, 0);
		}
	}

	public void UpdateMapOverlayZoom() {
		float zoomPercentage = GetZoomPercentage();

		for(int i = 0; i < mapOverlayList.Count; i++) {
			// Width and height grow from 1 to 1.8 across the zoom range, while z stays 1.
			float scaleFactor = 1f + (zoomPercentage * 0.8f);
			mapOverlayList[i].transform.localScale = new Vector3(scaleFactor, scaleFactor, 1);
		}
	}

	public void UpdateCityNameOverlayZoom() {
		float zoomPercentage = GetZoomPercentage();

		for(int i = 0; i < cityNameOverlayList.Count; i++) {
			GameObject cityNameOverlay = cityNameOverlayList[i];
			// Each city-name overlay needs a CachedScale component, because its base scale is read
			// from there and not from its current scale.
			Vector3 cachedScale = cityNameOverlay.GetComponent<CachedScale>().scale;

			float scaleFactor = 1f + (zoomPercentage * 1.5f);
			cityNameOverlay.transform.localScale = new Vector3(cachedScale.x * scaleFactor, cachedScale.y * scaleFactor, cachedScale.z);
		}
	}

	public void FixedUpdate() {
		if (lerpingToMapArea) {
			// Vector3.Lerp clamps t to 0–1, so a late FixedUpdate lands exactly on lerpEndPosition
			// before the flag is cleared. Glide positions are not checked against the map bounds.
			float elapsedTime = Time.time - lerpStartTime;
			float percentTime = elapsedTime / lerpSpeedInSeconds;
			transform.position = Vector3.Lerp(lerpStartPosition, lerpEndPosition, percentTime);

			// Uses the same tilt formula as UpdatePanning, applied to the glide's current height.
			if (cameraStyle == Defines.CameraStyle.Angled) {
				float panAngle = panAngleMax;
				float panThresholdMult = 3f;
				float panThreshold = zoomMin + zoomMax / panThresholdMult;

				if (transform.position.y < panThreshold) {
					float percentage = transform.position.y / panThreshold;
					panAngle = panAngleMin + (percentage * (panAngleMax - panAngleMin));
				}

				panAngle = Mathf.Clamp(panAngle, panAngleMin, panAngleMax);

				cameraObject.transform.eulerAngles = new Vector3(panAngle, 0, 0);
			}

			UpdateMapOverlayZoom();
            UpdateCityNameOverlayZoom();

			if (percentTime >= 1) {
				lerpingToMapArea = false;
			}
		}
	}

	public void ResetPosition() {
		gameObject.transform.position = defaultPosition;
		UpdatePanning(gameObject.transform.position.y);
		UpdateMapOverlayZoom();
        UpdateCityNameOverlayZoom();
	}

	public void SetFollowObject(GameObject followObject) {
		this.followObject = followObject;
	}

	public void SetFromAspectRatio() {
		float aspectRatio = (float) Screen.width / (float) Screen.height;

		// A 4:3 screen (1.33) starts at height 90, 3:2 (1.5) at 80, and 16:9 (1.78) at 70. The
		// lower wide-screen height suits the wider view.
		if (aspectRatio < 1.5) {
			gameObject.transform.position = new Vector3(2.5f, 90, -15);
		}
		else if (aspectRatio >= 1.5 && aspectRatio <= 1.7) {
			gameObject.transform.position = new Vector3(2.5f, 80, -15);
		}
		else {
			gameObject.transform.position = new Vector3(2.5f, 70, -15);
		}

		// Saved so that ResetPosition can return to this starting point.
		defaultPosition = gameObject.transform.position;
	}

	public void LerpToMapArea(MapArea mapArea, Defines.AICamera aiCameraStyle) {
		lerpingToMapArea = true;
		lerpStartTime = Time.time;
		lerpStartPosition = transform.position;

		if (aiCameraStyle == Defines.AICamera.Normal) {
			// Normal ends 40 units above the area and 10 behind it on z, and FarZoom ends 55 above
			// and 15 behind. NoZoom keeps the current height and offsets z by 20.
			lerpEndPosition = mapArea.transform.position - new Vector3(0, -40f, 10);
		}
		else if (aiCameraStyle == Defines.AICamera.FarZoom) {
			lerpEndPosition = mapArea.transform.position - new Vector3(0, -55f, 15);
		}
		else if (aiCameraStyle == Defines.AICamera.NoZoom) {
			lerpEndPosition = new Vector3(mapArea.transform.position.x, transform.position.y, mapArea.transform.position.z - 20f);
		}

		lastMapAreaMovedTo = mapArea;
	}

	public void LerpToPosition(Vector3 targetPosition) {
		lerpingToMapArea = true;
		lerpStartTime = Time.time;
		lerpStartPosition = transform.position;
		lerpEndPosition = targetPosition;
		lastMapAreaMovedTo = null;
	}

	public void SetCameraStyle(Defines.CameraStyle cameraStyle) {
		this.cameraStyle = cameraStyle;

		if (cameraStyle == Defines.CameraStyle.Angled) {
			float panAngle = panAngleMax;
			float panThresholdMult = 3f;
			float panThreshold = zoomMin + zoomMax / panThresholdMult;

			if (transform.position.y < panThreshold) {
				float percentage = transform.position.y / panThreshold;
				panAngle = panAngleMin + (percentage * (panAngleMax - panAngleMin));
			}

			panAngle = Mathf.Clamp(panAngle, panAngleMin, panAngleMax);

			gameObject.transform.eulerAngles = new Vector3(panAngle, 0, 0);
		}
		else if (cameraStyle == Defines.CameraStyle.TopDown) {
            // TopDown looks straight down. UpdatePanning only changes the rotation in Angled
            // style, so this rotation stays.
            gameObject.transform.eulerAngles = new Vector3(90, 0, 0);
        }
	}
}

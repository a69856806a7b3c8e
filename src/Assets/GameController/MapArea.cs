/*
 * Makes one map region clickable and keeps track of the unit stacks on it. Update casts a ray from
 * the mouse against the area's own mesh and texture, and passes a finished click to the current
 * game phase. SetHighlighted, UpdateMaterial and SetUsed recolour the area's material. Units live
 * in three lists: stationed, moving and adjusted. The add and remove methods merge stacks by side
 * and type, keep defendingSide consistent, raise events, and, unless specialMapArea is set, call
 * UpdateMapUnits to rebuild the 3D models and the counter overlay. Pathfinding reads the count
 * queries, GetF and IsPassable, and writes parent and moveCount here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using TMPro;
using DG.Tweening;

/*
 * This component should be attached to ever clickable map area in the game
 */
public class MapArea : MonoBehaviour, IComparable {
    public delegate void OnMapUnitAddedEvent(MapUnit mapUnit);
	public event OnMapUnitAddedEvent OnMapUnitAdded;

	public delegate void OnMapUnitRemovedEvent(MapUnit mapUnit);
	public event OnMapUnitRemovedEvent OnMapUnitRemoved;

	/// <summary>
	/// Placement offsets inside the unit tray, indexed by (int)UnitType and filled by the static
	/// constructor; GetPositionByUnitType reads only x and z. Types of opposite sides share a row,
	/// e.g. British Regulars and Continental Army both sit at z 0.75.
	/// </summary>
	public static Vector3[] offsetByUnitType = new Vector3[7];

	public Defines.Colony colony = Defines.Colony.None;

	public bool hasCity;
	public string cityName;
	public List<GameObject> landNeighbours;
	public List<GameObject> waterNeighbours;

	public List<MapUnit> mapUnits = new List<MapUnit>();
	public List<MapUnit> movingUnits = new List<MapUnit>();
	/// <summary>
	/// AddMapUnit sets this from the first new stack on an empty area. RemoveMapUnit hands it to
	/// the other side, or to Neutral, when the defenders run out. UpdateMapUnits puts this side's
	/// counters in the defending panel.
	/// </summary>
	public Defines.Side defendingSide = Defines.Side.Neutral;
	/// <summary>
	/// When false, SetHighlighted returns at once, so the highlight state stays as it was; SetUsed
	/// also paints the area with mapColorDisabled.
	/// </summary>
	public bool isUsed = true;
	public Defines.Side controlledBy = Defines.Side.Neutral;

	public bool highlighted;
	
	public List<GameObject> mapUnitModelList = new List<GameObject>();
	public Material defaultMaterial;

	/// <summary>
	/// When set, AddMapUnit skips its defendingSide and neutral-side updates, and every add and
	/// remove method skips its final UpdateMapUnits call.
	/// </summary>
	public bool specialMapArea;
	public GameObject mapExtension;

	public GameObject currentUnitAttackingSymbolOverlay;

	public int victoryPoints;

	private bool clicked;
	private Vector3 mouseClickPosition;
	
	private Transform mapOverlayContainer;
	private GameObject mapOverlay;
	
	private Material material;
	/// <summary>
	/// Optional resting colour for this area; when null, clearing a highlight falls back to
	/// gc.mapColorClear.
	/// </summary>
	public Color32? currentClearColor;
	private Color32 currentHighlightColor;

	private GameController gc;

	/// <summary>
	/// Read only when defendersMoved is true: stacks of this side are drawn on one side of the tray
	/// and all other stacks on the opposite side.
	/// </summary>
	public Defines.Side currentAnimatedDefendingSide = Defines.Side.Neutral;

	/// <summary>
	/// Search state written by Pathfinding: parent links back along the best route found so far,
	/// and moveCount is the step count from the source. Pathfinding.Find resets both on every area
	/// before each search.
	/// </summary>
	public MapArea parent = null;
	public int moveCount = 0;

	public List<MapUnit> tempMapUnits = new List<MapUnit>();

	/// <summary>
	/// Extra stacks that only GetAdjustedUnitTypeCount, and through it GetWeight, add on top of
	/// mapUnits; changing them triggers no redraw and no event.
	/// </summary>
	public List<MapUnit> adjustedUnits = new List<MapUnit>();

	/// <summary>
	/// Position of this area's unit tray; models sit 2.1 above it, and the overlay panel sits 2
	/// higher and 2 further back in z.
	/// </summary>
	public Vector3 unitTrayOffset;
	public float unitTrayRotation;

	public LeanTweenPath boatPath;
	public bool defendersMoved = false;

	/// <summary>
	/// Slots are indexed by UnitType value, so the array length 7 must cover every unit type
	/// assigned here.
	/// </summary>
	static MapArea() {

		offsetByUnitType[(int)Defines.UnitType.BritishRegulars] = new Vector3(0, 0, 0.75f);
		offsetByUnitType[(int)Defines.UnitType.ContinentalArmy] = new Vector3(0, 0, 0.75f);

		offsetByUnitType[(int)Defines.UnitType.LoyalistMilitia] = new Vector3(0, 0, -0.75f);
		offsetByUnitType[(int)Defines.UnitType.PatriotMilitia] = new Vector3(0, 0, -0.75f);

		offsetByUnitType[(int)Defines.UnitType.Hessians] = new Vector3(0, 0, -2.25f);
		offsetByUnitType[(int)Defines.UnitType.French] = new Vector3(0, 0, -2.25f);

		offsetByUnitType[(int)Defines.UnitType.NativeAmericans] = new Vector3(0, 0, 2.25f);
	}
	
	void Start() {
		gc = GameObject.Find(GameController.gameObjectName).GetComponent<GameController>();

		mapOverlayContainer = GameObject.Find("MapOverlays").transform;
		mapOverlay = null;
		
		// Renderer.material gives this renderer its own material instance, so shader and colour
		// changes below affect only this area.
		material = GetComponent<Renderer>().material;
	}

	void Update() {
		GameState gameState = GameState.currentGameState;

		// Clicks are tracked only while the area is highlighted and the pointer is not over a UI
		// element; anything else cancels a pending press.
		if (highlighted && !EventSystem.current.IsPointerOverGameObject()) {
			RaycastHit hit;
			Ray ray = gc.cameraController.GetCamera().ScreenPointToRay(Input.mousePosition);

			// The ray is tested only against this area's collider, up to 100 units. The texture is
			// then sampled at the hit UV, and a texel whose red channel is not 255 cancels the
			// press.
			if (gameObject.GetComponent<MeshCollider>().Raycast(ray, out hit, 100.0f)) {
				Texture2D texture = gameObject.GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
				Color32 pixel = (Color32)texture.GetPixelBilinear(hit.textureCoord.x,hit.textureCoord.y);

				if (pixel.r == 255) {
					if (Input.GetMouseButtonDown(0)) {
						clicked = true;
						mouseClickPosition = Input.mousePosition;
					}

					// A click fires on release only if the press was also accepted and the mouse
					// moved less than 15 pixels. Example: press at (100,100) and release at
					// (110,108) gives about 12.8, so the current phase's OnMapAreaClick receives
					// this area.
					if (clicked && Input.GetMouseButtonUp(0)) {
						clicked = false;

						float distance = Vector3.Distance(mouseClickPosition, Input.mousePosition);

						if (distance < 15) {
							gameState.phaseLookup[gameState.currentPhase].OnMapAreaClick(this);
						}
					}
				} else {
					clicked = false;
				}
			}
		} else {
			clicked = false;
		}
	}
	
	/*
		Resets all highlights to default clear color
	*/
	public static void ClearAllHighlights() {
		GameController gc = GameState.currentGameState.gc;

		List<MapArea> mapAreaList = gc.GetMapAreas();

		foreach (MapArea mapArea in mapAreaList) {
			// The colour argument is ignored when highlight is false: each area returns to its
			// currentClearColor or to mapColorClear, and unused areas are left as they are.
			mapArea.SetHighlighted(false, gc.mapColorClear, false);
		}
	}

	/// <summary>
	/// Highlighting switches to the pulse or multiply shader and remembers the colour for
	/// UpdateMaterial. Clearing always goes back to the multiply shader and the resting colour.
	/// </summary>
	public void SetHighlighted(bool highlight, Color highlightColor, bool pulse = false) {
		if (!isUsed) {
			return;
		}

		GameController gc = GameState.currentGameState.gc;

		if (highlight) {
			if (pulse) {
				material.shader = gc.pulseShader;

				material.SetColor("_MainColor", highlightColor);
			} else {
				material.shader = gc.multiplyShader;

				material.SetColor("_MainColor", highlightColor);
			}

			this.currentHighlightColor = (Color32)highlightColor;
		} else {
			material.shader = gc.multiplyShader;

			if (currentClearColor == null) {
				material.SetColor("_MainColor", gc.mapColorClear);
			} else {
				material.SetColor("_MainColor", (Color32)this.currentClearColor);
			}
		} 
		
		this.highlighted = highlight;
	}
	
	/// <summary>
	/// Reapplies the stored colours; the highlighted branch leaves the shader alone, so a pulsing
	/// highlight keeps pulsing.
	/// </summary>
	public void UpdateMaterial() {
		GameController gc = GameState.currentGameState.gc;

		if (highlighted) {
			material.SetColor("_MainColor", currentHighlightColor);
		} else {
			material.shader = gc.multiplyShader;

			if (currentClearColor == null) {
				material.SetColor("_MainColor", gc.mapColorClear);
			} else {
				material.SetColor("_MainColor", (Color32)this.currentClearColor);
			}
		}
	}

	/// <summary>
	/// Changes only the colour; the shader and the highlighted flag stay untouched.
	/// </summary>
	public void SetUsed(bool isUsed) {
		GameController gc = GameState.currentGameState.gc;

		this.isUsed = isUsed;

		if (isUsed) {
			material.SetColor("_MainColor", gc.mapColorClear);
		} else {
			material.SetColor("_MainColor", gc.mapColorDisabled);
		}
	}

	/// <summary>
	/// Merges m into the first stack of the same type whose side equals m's, or where either side
	/// is Neutral; the merged stack keeps its own side. Example: adding 2 British Native Americans
	/// to a Neutral stack of 3 leaves one Neutral stack of 5. Without a match, ObjectCopier.Clone's
	/// result for m is stored as a new stack. OnMapUnitAdded receives m itself in both cases.
	/// </summary>
	public void AddMapUnit(MapUnit m) {
		bool mapUnitExists = false;
		for (int i = 0; i < mapUnits.Count; i++) {
			MapUnit mapUnit = mapUnits[i];

			if ((mapUnit.side == m.side || mapUnit.side == Defines.Side.Neutral || m.side == Defines.Side.Neutral) && mapUnit.type == m.type) {
				mapUnit.count += m.count;
	
				mapUnitExists = true;
				break;
			}
		}
		
		if (!mapUnitExists) {
			mapUnits.Add((MapUnit)ObjectCopier.Clone(m));

			// Only a new stack can claim an empty area's defence; a merge never changes
			// defendingSide.
			if (!specialMapArea && this.defendingSide == Defines.Side.Neutral) {
				this.defendingSide = m.side;
			}

			// Neutral stacks join the side that is the only one present. Example: Neutral natives
			// plus new British Regulars and no American units turns the natives British. When both
			// sides or neither are present, Neutral stacks stay Neutral.
			if (!specialMapArea) {
				if (GetUnitTypeCount(Defines.Side.British) > 0 && GetUnitTypeCount(Defines.Side.American) <= 0) {
					for (int i = 0; i < mapUnits.Count; i++) {
						if (mapUnits[i].side == Defines.Side.Neutral) {
							mapUnits[i].side = Defines.Side.British;
						}
					}
				} else if (GetUnitTypeCount(Defines.Side.American) > 0 && GetUnitTypeCount(Defines.Side.British) <= 0) {
					for (int i = 0; i < mapUnits.Count; i++) {
						if (mapUnits[i].side == Defines.Side.Neutral) {
							mapUnits[i].side = Defines.Side.American;
						}
					}
				}
			}
		}
		
		if (OnMapUnitAdded != null) {
			OnMapUnitAdded(m);
		}

		if (!specialMapArea) {
			UpdateMapUnits();
		}
	}
	
	/// <summary>
	/// Subtracts m.count from the first stack with the same side and type, or from a Neutral Native
	/// American stack when m is Native Americans of any side, and drops a stack that reaches zero
	/// or below. Without a match nothing is subtracted, but the side checks, the event and the
	/// redraw below still run.
	/// </summary>
	public void RemoveMapUnit(MapUnit m) {
		for (int i = 0; i < mapUnits.Count; i++) {
			MapUnit mapUnit = mapUnits[i];

			if (mapUnit.side == m.side && mapUnit.type == m.type) {
				mapUnit.count -= m.count;

				if (mapUnit.count <= 0) {
					mapUnits.Remove(mapUnit);
				}
				
				break;
			} else if (mapUnit.type == Defines.UnitType.NativeAmericans && mapUnit.side == Defines.Side.Neutral && m.type == mapUnit.type) {
				mapUnit.count -= m.count;

				if (mapUnit.count <= 0) {
					mapUnits.Remove(mapUnit);
				}

				break;
			}
		}

		// If the current defenders are gone, the other side takes over when it has units;
		// otherwise the area turns Neutral.
		if (defendingSide != Defines.Side.Neutral) {
			int defenderCount = GetUnitTypeCount(this.defendingSide);

			if (defenderCount <= 0) {
				Defines.Side oppositeSide = (this.defendingSide == Defines.Side.American ? Defines.Side.British : Defines.Side.American);

				if (GetUnitTypeCount(oppositeSide) > 0) {
					this.defendingSide = oppositeSide;
				} else {
					this.defendingSide = Defines.Side.Neutral;
				}
			}
		}

		// If only natives are left
		int unitCount = 0;
		for (int i = 0; i < mapUnits.Count; i++) {
			if (mapUnits[i].type != Defines.UnitType.NativeAmericans) {
				unitCount++;
			}
		}

		// An empty list also passes this check. Example: removing the last 2 British Regulars from
		// an area that also holds 3 British-side Native Americans turns the natives and
		// defendingSide Neutral.
		if (unitCount == 0) {
			for (int i = 0; i < mapUnits.Count; i++) {
				if (mapUnits[i].type == Defines.UnitType.NativeAmericans) {
					mapUnits[i].side = Defines.Side.Neutral;
				}
			}

			this.defendingSide = Defines.Side.Neutral;
		}
		
		if (OnMapUnitRemoved != null) {
			OnMapUnitRemoved(m);
		}

		if (!specialMapArea) {
			UpdateMapUnits();
		}
	}

	/// <summary>
	/// Moving stacks merge only on an exact side and type match, raise no events and never touch
	/// defendingSide; they appear only as overlay counters, never as models.
	/// </summary>
	public void AddMovingUnit(MapUnit m) {
		bool mapUnitExists = false;

		for (int i = 0; i < movingUnits.Count; i++) {
			MapUnit mapUnit = movingUnits[i];

			if (mapUnit.side == m.side && mapUnit.type == m.type) {
				mapUnit.count += m.count;
	
				mapUnitExists = true;
				break;
			}
		}
		
		if (!mapUnitExists) {
			movingUnits.Add((MapUnit)ObjectCopier.Clone(m));
		}

		if (!specialMapArea) {
			UpdateMapUnits();
		}
	}

	public void RemoveMovingUnit(MapUnit m) {
		for (int i = 0; i < movingUnits.Count; i++) {
			MapUnit mapUnit = movingUnits[i];

			if (mapUnit.side == m.side && mapUnit.type == m.type) {
				mapUnit.count -= m.count;

				if (mapUnit.count <= 0) {
					movingUnits.Remove(mapUnit);
				}
				
				break;
			}
		}

		if (!specialMapArea) {
			UpdateMapUnits();
		}
	}

	public void ClearAdjustedUnits() {
		adjustedUnits.Clear();
	}

	/// <summary>
	/// Uses the same exact side-and-type merge as moving units, without any redraw.
	/// </summary>
	public void AddAdjustedUnit(MapUnit m) {
		bool mapUnitExists = false;

		for (int i = 0; i < adjustedUnits.Count; i++) {
			MapUnit mapUnit = adjustedUnits[i];

			if (mapUnit.side == m.side && mapUnit.type == m.type) {
				mapUnit.count += m.count;
	
				mapUnitExists = true;
				break;
			}
		}
		
		if (!mapUnitExists) {
			adjustedUnits.Add((MapUnit)ObjectCopier.Clone(m));
		}
	}

	public void RemoveAdjustedUnit(MapUnit m) {
		for (int i = 0; i < adjustedUnits.Count; i++) {
			MapUnit mapUnit = adjustedUnits[i];

			if (mapUnit.side == m.side && mapUnit.type == m.type) {
				mapUnit.count -= m.count;

				if (mapUnit.count <= 0) {
					adjustedUnits.Remove(mapUnit);
				}
				
				break;
			}
		}
	}

	/// <summary>
	/// Rebuilds the visuals from scratch. Models are created under the scene's MapUnits object, not
	/// under this transform, so they are destroyed through mapUnitModelList. The old overlay is
	/// unregistered from the camera controller before it is destroyed.
	/// </summary>
	public void UpdateMapUnits() {
		for (int i = 0; i < transform.childCount; i++) {
			Destroy(transform.GetChild(i).gameObject);
		}

		for (int i = 0; i < mapUnitModelList.Count; i++) {
			Destroy(mapUnitModelList[i]);
		}

		if (mapOverlay != null) {
			gc.cameraController.RemoveMapOverlay(mapOverlay);

			Destroy(mapOverlay);
		}
		
		mapUnitModelList.Clear();
		
		// MapUnit.CompareTo orders stacks by side and then by type, so each side's stacks are
		// handled together.
		mapUnits.Sort();
		
		float yOffset = 0; // Starting height
		int modelType = -1;
		int side = -1;
		int unitOverlayPosition = 0;
		bool hasAnyUnits = false; // This determines whether to build the unit overlay

		List<GameObject> defendingUnitsCount = new List<GameObject>();
		List<GameObject> pendingUnitsCount = new List<GameObject>();
		List<GameObject> movingUnitsCount = new List<GameObject>();
		
		// Collocate units
		foreach (MapUnit mapUnit in mapUnits) {
			if (modelType != -1 && modelType != (int)mapUnit.type) {
				yOffset += 0.5f; 
				unitOverlayPosition += 12;
			} 

			if (side != -1 && side != (int)mapUnit.side) {
				yOffset = 0;
				unitOverlayPosition = 0;
			}
			
			modelType = (int)mapUnit.type;
			side = (int)mapUnit.side;

			GameObject unit;
			// One model is made per stack, not per unit; gc.unitStyle picks either the model
			// prefab or the coloured cube for the type.
			if (gc.unitStyle == Defines.UnitStyle.Models) {
				unit = Utils.Instantiate(Resources.Load("Prefabs/MapUnits/" + MapUnit.modelPrefabs[(int)mapUnit.type]) as GameObject, GameObject.Find("MapUnits").gameObject);
			} else {
				unit = Utils.Instantiate(Resources.Load("Prefabs/MapUnits/" + MapUnit.cubePrefabs[(int)mapUnit.type]) as GameObject, GameObject.Find("MapUnits").gameObject);
			}
			
			int offset = 0;
			// With defendersMoved, stacks of currentAnimatedDefendingSide get position type -1 and
			// face tray rotation + 90, and every other stack gets +1 and faces + 270. Otherwise
			// all stacks stay on the tray centre line facing 180 degrees.
			if (defendersMoved) {
				if (mapUnit.side == this.currentAnimatedDefendingSide) {
					offset = -1;
				} else {
					offset = 1;
				}
			}
			
			unit.transform.position = GetPositionByUnitType(mapUnit.type, offset);
			if (offset != 0) {
				unit.transform.rotation = GetRotationPositionType(offset);
			} else {
				unit.transform.rotation = Quaternion.Euler(new Vector3(0, 180, 0));
			}
			unit.GetComponent<UnitData>().side = mapUnit.side;
			
			mapUnitModelList.Add(unit);

			// Build overlay counter
			GameObject mapOverlayCount = Utils.Instantiate2D(MapUnit.unitCountOverlay[(int)mapUnit.type]);
			mapOverlayCount.GetComponentInChildren<TextMeshProUGUI>().text = mapUnit.count.ToString();

			// Counters of the defending side go to the defending panel and all other counters to
			// the pending panel; moving units' counters also go to the pending panel.
			if (mapUnit.side == this.defendingSide) {
				defendingUnitsCount.Add(mapOverlayCount);
			} else {
				pendingUnitsCount.Add(mapOverlayCount);
			}

			hasAnyUnits = true;
		}

		// Moving units
		foreach (MapUnit mapUnit in movingUnits) {
			// Build overlay counter
			GameObject mapOverlayCount = Utils.Instantiate2D(MapUnit.unitCountOverlay[(int)mapUnit.type]);
			mapOverlayCount.GetComponentInChildren<TextMeshProUGUI>().text = mapUnit.count.ToString();

			movingUnitsCount.Add(mapOverlayCount);

			hasAnyUnits = true;
		}

		// Building unit overlay panel
		if (hasAnyUnits) {
			// The overlay is built only when at least one stationed or moving stack exists; with
			// none, the map extension is hidden instead.
			GameObject mapOverlay = Utils.Instantiate2D(Resources.Load("Prefabs/UI/MapAreaOverlay") as GameObject, mapOverlayContainer.gameObject);
			mapOverlay.transform.localPosition = new Vector3(this.unitTrayOffset.x, this.unitTrayOffset.y + 2, this.unitTrayOffset.z - 2);
			this.mapOverlay = mapOverlay;

			gc.cameraController.AddMapOverlay(this.mapOverlay);

			GameObject defendingUnitsPanel = mapOverlay.transform.Find("DefendingUnitsPanel").gameObject;
			for (int i = 0; i < defendingUnitsCount.Count; i++) {
				GameObject unit = defendingUnitsCount[i];

				unit.transform.SetParent(defendingUnitsPanel.transform);

				unit.transform.localScale = Vector3.one;
				unit.transform.localPosition = Vector3.zero;
			}

			GameObject pendingUnitsPanel = mapOverlay.transform.Find("PendingUnitsPanel").gameObject;

			bool hasPending = false;
			for (int i = 0; i < pendingUnitsCount.Count; i++) {
				GameObject unit = pendingUnitsCount[i];

				unit.transform.SetParent(pendingUnitsPanel.transform);

				unit.transform.localScale = Vector3.one;
				unit.transform.localPosition = Vector3.zero;
				
				hasPending = true;
			}

			bool hasMoving = false;
			for (int i = 0; i < movingUnitsCount.Count; i++) {
				GameObject unit = movingUnitsCount[i];

				unit.transform.SetParent(pendingUnitsPanel.transform);

				unit.transform.localScale = Vector3.one;
				unit.transform.localPosition = Vector3.zero;

				hasMoving = true;
			}

			GameObject symbolPanel = mapOverlay.transform.Find("SymbolPanel").gameObject;

			// The attacking symbol appears when a stationed stack is not on the defending side,
			// and is kept in currentUnitAttackingSymbolOverlay. The moving symbol appears when
			// movingUnits is not empty.
			if (hasPending) {
				currentUnitAttackingSymbolOverlay = Utils.Instantiate(MapUnit.unitAttackingSymbolOverlay, symbolPanel);
			}

			if (hasMoving) {
				Utils.Instantiate(MapUnit.unitMovingSymbolOverlay, symbolPanel);
			}

			if (mapExtension != null) {
				mapExtension.SetActive(true);
			}

			// The overlay grows with zoom: scale is 1 plus 0.8 times the zoom percentage, so a
			// zoom percentage of 0.5 gives 1.4.
			float scale = 1 + (gc.cameraController.GetZoomPercentage() * 0.8f);

			mapOverlay.transform.localScale = new Vector3(scale, scale, 1);
		} else {
			if (mapExtension != null) {
				mapExtension.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Returns the first matching moving stack's count, or 0; AddMovingUnit keeps at most one stack
	/// per side and type.
	/// </summary>
	public int GetUnitTypeMovingCount(Defines.UnitType ut, Defines.Side s) {
		for (int i = 0; i < movingUnits.Count; i++) {
			if (movingUnits[i].side == s && movingUnits[i].type == ut) {
				return movingUnits[i].count;
			}
		}

		return 0;
	}

	public int GetUnitTypeCount(Defines.UnitType ut, Defines.Side s) {
		for (int i = 0; i < mapUnits.Count; i++) {
			if (mapUnits[i].side == s && mapUnits[i].type == ut) {
				return mapUnits[i].count;
			}
		}

		return 0;
	}

	/// <summary>
	/// Ignores side and returns the first stack of this type in current list order, not a total;
	/// GetAdjustedUnitTypeCount sums across stacks instead.
	/// </summary>
	public int GetUnitTypeCount(Defines.UnitType ut) {
		for (int i = 0; i < mapUnits.Count; i++) {
			if (mapUnits[i].type == ut) {
				return mapUnits[i].count;
			}
		}

		return 0;
	}

	public int GetUnitTypeCount(Defines.Side s) {
        int unitCount = 0;

		for (int i = 0; i < mapUnits.Count; i++) {
			if (mapUnits[i].side == s) {
				unitCount += mapUnits[i].count;
			}
		}

		return unitCount;
	}

	/// <summary>
	/// Sums stationed and adjusted stacks of the type across every side.
	/// </summary>
	public int GetAdjustedUnitTypeCount(Defines.UnitType ut) {
		int count = 0;

		for (int i = 0; i < mapUnits.Count; i++) {
			if (mapUnits[i].type == ut) {
				count += mapUnits[i].count;;
			}
		}

		for (int i = 0; i < adjustedUnits.Count; i++) {
			if (adjustedUnits[i].type == ut) {
				count += adjustedUnits[i].count;
			}
		}

		return count;
	}

	public int GetAdjustedUnitTypeCount(Defines.Side s) {
		int count = 0;

		for (int i = 0; i < mapUnits.Count; i++) {
			if (mapUnits[i].side == s) {
				count += mapUnits[i].count;;
			}
		}

		for (int i = 0; i < adjustedUnits.Count; i++) {
			if (adjustedUnits[i].side == s) {
				count += adjustedUnits[i].count;
			}
		}

		return count;
	}
	
	public override string ToString() {
		return this.name;
	}

	/// <summary>
	/// Pathfinding ranks open areas by F = G + H. G is moveCount and H is 0, so the area with the
	/// fewest steps wins.
	/// </summary>
	public int GetF(Defines.Side movingSide) {
		return GetG() + GetH(movingSide);
	}

	public int GetG() {
		return moveCount;
	}

	public int GetH(Defines.Side movingSide) {
		return 0;
	}

	/// <summary>
	/// An area blocks movement when it holds units of the moving side's opponent or any Neutral
	/// units. Example: for a British move, an area with 1 American unit or with Neutral Native
	/// Americans is impassable; Pathfinding still lets the target itself be entered.
	/// </summary>
	public bool IsPassable(Defines.Side movingSide) {
		int side = 0;
		if (movingSide == Defines.Side.British) {
			side = (int)Defines.Side.American;
		} else if (movingSide == Defines.Side.American) {
			side = (int)Defines.Side.British;
		}

		if (GetUnitTypeCount((Defines.Side)side) > 0 || GetUnitTypeCount(Defines.Side.Neutral) > 0) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Rotates the type offset by the tray rotation, adds it to the tray offset and lifts the
	/// result by 2.1. A nonzero positionType then shifts it sideways by 2 × positionType. Example:
	/// rotation 0 and British Regulars with position type -1 give the tray offset plus (-2, 2.1,
	/// 0.75).
	/// </summary>
	public Vector3 GetPositionByUnitType(Defines.UnitType unitType, int positionType = 0) {
		Vector3 offset = new Vector3(offsetByUnitType[(int)unitType].x, 0, offsetByUnitType[(int)unitType].z);

		offset = Quaternion.Euler(0, this.unitTrayRotation, 0) * offset;

		float x = this.unitTrayOffset.x + offset.x;
		float y = this.unitTrayOffset.y + offset.y + 2.1f;
		float z = this.unitTrayOffset.z + offset.z;

		Vector3 position = new Vector3(x, y, z);

		// Side
		if (positionType != 0) {
			Vector3 sideOffset = Quaternion.Euler(0, this.unitTrayRotation + 90.0f, 0) * Vector3.forward;

			sideOffset.Scale(new Vector3(positionType * 2, 1, positionType * 2));

			position = position + sideOffset;
		}

		return position;
	}

	public Quaternion GetRotationPositionType(int positionType = 0) {
		if (positionType > 0) {
			return Quaternion.Euler(0, this.unitTrayRotation + 270.0f, 0);
		}

		return Quaternion.Euler(0, this.unitTrayRotation + 90.0f, 0);
	}

	/// <summary>
	/// Orders areas by GameObject name.
	/// </summary>
	public int CompareTo(object obj) {
        MapArea m = obj as MapArea;
		return this.name.CompareTo(m.name);
	}

	/// <summary>
	/// For each unit type listed for the side, adds the adjusted count of that type (across all
	/// sides) times BaseAI.unitWeights for the type. Example: 3 stationed plus 2 adjusted units of
	/// a type weighted 1.5 add 7.5.
	/// </summary>
	public double GetWeight(Defines.Side side) {
		double weight = 0;
		List<Defines.UnitType> unitTypes = GameController.unitTypeListBySide[side];
		for (int i = 0; i < unitTypes.Count; i++) {
			int count = GetAdjustedUnitTypeCount(unitTypes[i]);

			weight = weight + (count * BaseAI.unitWeights[unitTypes[i]]);
		}

		return weight;
	}
}

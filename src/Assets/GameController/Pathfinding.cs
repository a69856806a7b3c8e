/*
 * Finds a route between two map areas over land links, water links or both, using open and closed
 * lists in the style of A*. Find resets parent and moveCount on every area in the given list. It
 * then calls Calculate until the target is closed or no candidates remain, and finally walks the
 * parent links back from the target. The search state lives on the MapArea objects, so each new
 * search overwrites the links left by the previous one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
 
public class Pathfinding {
	public static List<MapArea> Find(MapArea source, MapArea target, Defines.MovementType movementType, MapArea[] completeMapAreaList, Defines.Side movingSide) {
		
		// Reset calculations
		for (int i = 0; i < completeMapAreaList.Length; i++) {
			MapArea m = completeMapAreaList[i];
			m.parent = null;
			m.moveCount = 0;
		}
		
		List<MapArea> openList = new List<MapArea>();
		List<MapArea> closedList = new List<MapArea>();

		openList.Add(source);

		while (openList.Count > 0 && !closedList.Contains(target)) {
			Calculate(openList, closedList, movementType, target, movingSide);
		}

		// A missing parent means the target was never reached. This also returns null when source
		// equals target, because the target is closed before any parent is set.
		bool hasPath = target.parent != null;
		
		if (!hasPath) {
			return null;
		}

		// The result starts at the first step after source and ends with the target; source itself
		// is not included.
		MapArea c = target;
		List<MapArea> finalPath = new List<MapArea>();
		while (c != source) {
			finalPath.Insert(0, c);

			c = c.parent;
		}

        return finalPath;
	} 

	public static void Calculate(List<MapArea> openList, List<MapArea> closedList, Defines.MovementType movementType, MapArea target, Defines.Side movingSide) {
		MapArea current = null;

		// Takes the open area with the lowest F; on a tie the earlier entry wins.
		for (int i = 0; i < openList.Count; i++) {
			if (current == null || openList[i].GetF(movingSide) < current.GetF(movingSide)) {
				current = openList[i];
			}
		}

		openList.Remove(current);
		closedList.Add(current);

		if (current == target) {
			return;
		}

		List<GameObject> neighbours = new List<GameObject>();
		if (movementType == Defines.MovementType.Land) {
			neighbours.AddRange(current.landNeighbours);
		} else if (movementType == Defines.MovementType.Water) {
			neighbours.AddRange(current.waterNeighbours);
		} else if (movementType == Defines.MovementType.Both) {
			neighbours.AddRange(current.landNeighbours);
			neighbours.AddRange(current.waterNeighbours);
		}

		for (int i = 0; i < neighbours.Count; i++) {
			GameObject neighbour = neighbours[i];
			MapArea neighbourMapArea = neighbour.GetComponent<MapArea>();

			// Closed areas are skipped, and so are areas IsPassable rejects unless they are the
			// target, so a route can end on an occupied area but never pass through one.
			if (closedList.Contains(neighbourMapArea) || (!neighbourMapArea.IsPassable(movingSide) && neighbourMapArea != target)) {
				continue;
			} 

			if (!openList.Contains(neighbourMapArea)) {
				neighbourMapArea.parent = current;
				neighbourMapArea.moveCount = current.moveCount + 1;

				openList.Add(neighbourMapArea);
			} else if (neighbourMapArea.moveCount > current.moveCount + 1) {
				neighbourMapArea.moveCount = current.moveCount + 1;
				neighbourMapArea.parent = current;
			}
		}
	}
}

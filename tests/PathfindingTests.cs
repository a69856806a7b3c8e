/*
 * Builds a small map of MapArea objects by hand and checks Pathfinding.Find: the returned path
 * leaves out the start, ends at the target, takes the fewest steps and goes around areas held by
 * the other side.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class PathfindingTests
{
	static MapArea[] Areas(params string[] names)
	{
		Engine.Reset();
		return names.Select(n => new GameObject(n).AddComponent<MapArea>()).ToArray();
	}

	static void Land(MapArea a, MapArea b)
	{
		// Neighbours are added in both directions, so every link can be walked either way.
		a.landNeighbours.Add(b.gameObject);
		b.landNeighbours.Add(a.gameObject);
	}

	[Fact]
	public void FindsTheShortestLandPathAroundEnemyAreas()
	{
		MapArea[] m = Areas("Boston", "Worcester", "Springfield", "Hartford", "Providence");
		foreach (MapArea a in m) { a.landNeighbours = new List<GameObject>(); a.waterNeighbours = new List<GameObject>(); }
		// Two routes reach Hartford from Boston: through Worcester in two steps, or through
		// Providence and Springfield in three.
		Land(m[0], m[1]); Land(m[1], m[3]); Land(m[0], m[4]); Land(m[4], m[2]); Land(m[2], m[3]);

		List<MapArea> path = Pathfinding.Find(m[0], m[3], Defines.MovementType.Land, m, Defines.Side.British);
		Assert.Equal(new[] { "Worcester", "Hartford" }, path.Select(a => a.name));

		// Two American militia make Worcester an enemy area for the British, so the three-step
		// route is taken instead.
		m[1].mapUnits.Add(new MapUnit(Defines.Side.American, Defines.UnitType.PatriotMilitia, 2));
		path = Pathfinding.Find(m[0], m[3], Defines.MovementType.Land, m, Defines.Side.British);
		Assert.Equal(new[] { "Providence", "Springfield", "Hartford" }, path.Select(a => a.name));

		// An enemy area is entered only as the target, and water neighbours are not land paths.
		path = Pathfinding.Find(m[0], m[1], Defines.MovementType.Land, m, Defines.Side.British);
		Assert.Equal(new[] { "Worcester" }, path.Select(a => a.name));
		// Only land neighbours were added, so a water search finds no path and returns null.
		Assert.Null(Pathfinding.Find(m[0], m[3], Defines.MovementType.Water, m, Defines.Side.British));
	}
}

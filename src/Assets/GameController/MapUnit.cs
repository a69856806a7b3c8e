/*
 * Describes one stack of units as a side, a unit type, a faction and a count, and is marked
 * Serializable. MapArea merges and splits these stacks by side and type and sorts them with
 * CompareTo, side first and then type. MapArea also looks up prefab names, counter sprites and
 * symbols in the static tables by (int)type. Init must run before any MapArea.UpdateMapUnits call,
 * because it fills those sprite references from the SpriteManager scene object.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MapUnit : System.IComparable {
	public Defines.Side side;
	public Defines.UnitType type;
	public Defines.Faction faction;
	public int count;

	public static Dictionary<Defines.UnitType, int> max = new Dictionary<Defines.UnitType, int>();

	public List<string> validSpawnMapAreas = new List<string>();

	public bool requiresControl = true;

	// Prefab indexes must line up with UnitType number
	public static string[] modelPrefabs = new string[]{
		"BritishRegularPrefab", "LoyalistMilitiaPrefab", "ContinentalArmyPrefab", "PatriotMilitiaPrefab", "HessianPrefab", "FrenchPrefab", "NativeAmericanPrefab"
	};
	/// <summary>
	/// Cube prefab names, also indexed by (int)UnitType and loaded from Prefabs/MapUnits.
	/// </summary>
	public static string[] cubePrefabs = new string[]{
		"Cubes/CubeRed", "Cubes/CubeYellow", "Cubes/CubeBlue", "Cubes/CubeWhite", "Cubes/CubeOrange", "Cubes/CubePurple", "Cubes/CubeGreen"
	};

	public static GameObject[] unitCountOverlay;
	public static GameObject unitMovingSymbolOverlay;
	public static GameObject unitAttackingSymbolOverlay;

	public MapUnit() {

	}
	
	/// <summary>
	/// Only the Continental Army and Patriot Militia factions become American; every other faction
	/// becomes British. The type is the faction's numeric value cast to UnitType, so both enums
	/// must list their entries in the same order.
	/// </summary>
	public MapUnit(Defines.Faction faction, int count) {
		if (faction == Defines.Faction.ContinentalArmy || faction == Defines.Faction.PatriotMilitia) {
			this.side = Defines.Side.American;
		} else {
			this.side = Defines.Side.British;
		}

		this.faction = faction;
		this.type = (Defines.UnitType)faction;
		this.count = count;
	}

	public MapUnit(Defines.Side side, Defines.UnitType type, int count = 1) {
		this.side = side;
		this.type = type;
		this.count = count;
	}

	public static void Init() {
		// Finds one counter sprite per UnitType name, named UnitCount0, UnitCount1 and so on.
		int length = System.Enum.GetNames(typeof(Defines.UnitType)).Length;

		unitCountOverlay = new GameObject[length];
		for (int i = 0; i < length; i++) {
			unitCountOverlay[i] = GameObject.Find("SpriteManager/UnitTypes/UnitCount" + i).gameObject;
		}

		unitMovingSymbolOverlay = GameObject.Find("SpriteManager/UnitMovingSymbol").gameObject;
		unitAttackingSymbolOverlay = GameObject.Find("SpriteManager/UnitAttackingSymbol").gameObject;
	}

	static MapUnit() {
		max.Add(Defines.UnitType.BritishRegulars, 35);
		max.Add(Defines.UnitType.LoyalistMilitia, 45);
		max.Add(Defines.UnitType.ContinentalArmy, 40);
		max.Add(Defines.UnitType.PatriotMilitia, 45);
		max.Add(Defines.UnitType.Hessians, 12);
		max.Add(Defines.UnitType.French, 10);
		max.Add(Defines.UnitType.NativeAmericans, 18);
	}

	/// <summary>
	/// Null counts as smaller and so sorts first; a non-MapUnit argument throws ArgumentException.
	/// </summary>
	public int CompareTo(object obj) {
		if (obj == null) {
			return 1;
		}

		MapUnit m = obj as MapUnit;
		if (m != null) {
			if (this.side > m.side) {
				return 1;
			}

			if (this.side < m.side) {
				return -1;
			}

			if (this.type > m.type) {
				return 1;
			}

			if (this.type < m.type) {
				return -1;
			}

			return 0;
		} else {
			throw new System.ArgumentException("Object is not a MapUnit");
		}
	}

	public override string ToString() {
        return this.count + " x " + this.type.ToString().ToWords();
    }
}

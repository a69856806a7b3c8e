// The prefabs that the game's code loads with Resources.Load (Prefabs/UI, Cards, MapUnits, Dice, Particles), and the
// prefab assets that the Game scene's components hold in fields (battle side panels, pips and icons, stat rows,
// objectives colonies, flags, slider dividers). Each holds only the objects, components and fields the code uses.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static HexWar.Host.SceneKit;

namespace HexWar.Host
{
	/// <summary>
	/// Ship prefabs are bare named objects with no components, registered under Prefabs/MapUnits/
	/// next to the unit models.
	/// </summary>
	public static class Prefabs
	{
		static readonly string[] ships = { "BritishWarshipPrefab", "AmericanWarshipPrefab", "BritishFishingBoatPrefab", "AmericanFishingBoatPrefab" };

		public static void Register()
		{
			Resources.AddPrefab("Prefabs/UI/CreateArmyFactionPanel", CreateArmyFactionPanel);
			Resources.AddPrefab("Prefabs/UI/CurrentArmyUnit", CurrentArmyUnit);
			Resources.AddPrefab("Prefabs/UI/MapAreaOverlay", MapAreaOverlay);
			Resources.AddPrefab("Prefabs/UI/Tick", () => Obj("Tick").AddComponent<CardTickCrossController>().gameObject);
			Resources.AddPrefab("Prefabs/UI/Cross", () => Obj("Cross").AddComponent<CardTickCrossController>().gameObject);
			Resources.AddPrefab("Prefabs/UI/StatusEffect", () => Filled(Obj("StatusEffect").AddComponent<StatusEffectController>().gameObject));
			// The foreach variable is new on each pass, so each lambda keeps its own card name and
			// Card builds the matching prefab.
			foreach (string card in new[] { "MovementCardPrefab", "WarshipMovementCardPrefab", "BoatMovementCardPrefab", "EventCardPrefab" })
				Resources.AddPrefab("Prefabs/Cards/" + card, () => Card(card));
			Resources.AddPrefab("Prefabs/Cards/CardGlowPrefab", () => Add<RawImage>("CardGlowPrefab").gameObject);
			// A for loop shares i across passes, so type, model and cube are copied into locals
			// first, because a lambda reading i would see its final value. cubePrefabs must be at
			// least as long as modelPrefabs.
			for (int i = 0; i < MapUnit.modelPrefabs.Length; i++)
			{
				Defines.UnitType type = (Defines.UnitType)i;
				string model = MapUnit.modelPrefabs[i], cube = MapUnit.cubePrefabs[i];
				Resources.AddPrefab("Prefabs/MapUnits/" + model, () => Unit(model, type, true));
				// The cube object is named after the text behind the last slash, so "A/B" gives
				// "B". A name without a slash is kept whole, because LastIndexOf gives -1 and the
				// substring starts at 0.
				Resources.AddPrefab("Prefabs/MapUnits/" + cube, () => Unit(cube.Substring(cube.LastIndexOf('/') + 1), type, false));
				// Dice paths use the type's number, so ContinentalArmy's die is Prefabs/Dice/2.
				Resources.AddPrefab("Prefabs/Dice/" + i, () => Die(type));
			}
			foreach (string ship in ships)
				Resources.AddPrefab("Prefabs/MapUnits/" + ship, () => Obj(ship));
			Resources.AddPrefab("Prefabs/Particles/FledParticle", () => Add<Image>("FledParticle").gameObject);
		}

		// The prefab fields of the Game scene's components.
		public static GameObject AmericanBattleSidePanel { get { return Asset("AmericanBattleSidePanel", SidePanel); } }
		/// <summary>
		/// Both side panels use SidePanel but are cached under different names, so they are two
		/// separate assets.
		/// </summary>
		public static GameObject BritishBattleSidePanel { get { return Asset("BritishBattleSidePanel", SidePanel); } }
		public static GameObject BattlePip { get { return Asset("BattlePip", BuildBattlePip); } }
		public static GameObject HitSelectorIcon { get { return Asset("HitSelectorIcon", n => Filled(Obj(n).AddComponent<HitSelectorIconController>().gameObject)); } }
		public static GameObject BattleSelectorIcon { get { return Asset("BattleSelectorIcon", BuildBattleSelectorIcon); } }
		/// <summary>
		/// Label puts a Text child named Text under the new object, and its parent, the Colony
		/// object itself, is what gets returned.
		/// </summary>
		public static GameObject ObjectivesColony { get { return Asset("Colony", n => Label("Text", Obj(n)).transform.parent.gameObject); } }
		public static GameObject StatRow { get { return Asset("StatRow", n => Filled(Obj(n).AddComponent<StatRowController>().gameObject)); } }
		public static GameObject Flag { get { return Asset("Flag", BuildFlag); } }
		public static GameObject SliderDivider { get { return Asset("SliderDivider", n => Obj(n)); } }

		/// <summary>
		/// Holds each property's asset by name, so every later read returns the same object instead
		/// of building it again.
		/// </summary>
		static readonly Dictionary<string, GameObject> assets = new Dictionary<string, GameObject>();

		static GameObject Asset(string name, Func<string, GameObject> build)
		{
			GameObject asset;
			// build receives the cache key, which the builders then use as the root object's name.
			if (!assets.TryGetValue(name, out asset)) assets[name] = asset = Engine.CreateAsset(() => build(name));
			return asset;
		}

		/// <summary>
		/// With searchScene false, FillFields looks for existing game components only under root,
		/// so a prefab's fields point into its own hierarchy rather than into the open scene.
		/// Fields that are still null get new child objects.
		/// </summary>
		static GameObject Filled(GameObject root)
		{
			FillFields(root, false);
			return root;
		}

		static GameObject CreateArmyFactionPanel()
		{
			GameObject panel = Obj("CreateArmyFactionPanel");
			Add<RawImage>("FactionImage", panel);
			Slider slider = Slider("Slider", panel, 0, 1, 0);
			Obj("Background", slider.gameObject);
			CreateArmySliderController controller = slider.gameObject.AddComponent<CreateArmySliderController>();
			slider.onValueChanged.AddListener(controller.OnValueChanged);
			controller.unitsOnArea = Label("UnitsOnArea", panel);
			controller.unitsToMove = Label("UnitsToMove", panel);
			return panel;
		}

		static GameObject CurrentArmyUnit()
		{
			GameObject unit = Add<RawImage>("CurrentArmyUnit").gameObject;
			Label("Count", unit);
			return unit;
		}

		static GameObject MapAreaOverlay()
		{
			GameObject overlay = Obj("MapAreaOverlay");
			foreach (string panel in new[] { "DefendingUnitsPanel", "PendingUnitsPanel", "SymbolPanel" }) Obj(panel, overlay);
			return overlay;
		}

		static GameObject Card(string name)
		{
			GameObject card = Obj(name);
			card.AddComponent<CanvasGroup>();
			CardController c = card.AddComponent<CardController>();
			c.uiTitle = Add<TextMeshProUGUI>("Title", card);
			c.uiPhase = Add<TextMeshProUGUI>("Phase", card);
			c.uiBackground = Add<Image>("Background", card);
			c.uiType = Add<TextMeshProUGUI>("Type", card);
			c.uiUID = Add<TextMeshProUGUI>("UID", card);
			c.uiArmies = Add<RawImage>("Armies", card);
			c.uiArmies2 = Add<RawImage>("Armies2", card);
			c.uiArmies2.gameObject.SetActive(false);
			c.uiMovementValue = Add<TextMeshProUGUI>("MovementValue", card);
			c.uiFluff = Add<TextMeshProUGUI>("Fluff", card);
			c.uiInfo = Add<TextMeshProUGUI>("Info", card);
			return card;
		}

		static GameObject Unit(string name, Defines.UnitType type, bool model)
		{
			GameObject unit = Obj(name);
			UnitData data = unit.AddComponent<UnitData>();
			data.type = type;
			// Only the two militia types count as militia. Hessians, French and the others do not.
			data.isMilitia = type == Defines.UnitType.LoyalistMilitia || type == Defines.UnitType.PatriotMilitia;
			// Only model prefabs get an Animator, so cube prefabs leave data.animator unset.
			if (model) data.animator = unit.AddComponent<Animator>();
			return unit;
		}

		// A die of the unit type: six faces at ±0.5 on each axis, each a flat collider with the side of Dice's table for
		// the type. DiceController reads the face that its upward ray from the die's centre hits.
		static GameObject Die(Defines.UnitType type)
		{
			GameObject die = Obj("Die" + (int)type);
			die.AddComponent<DiceController>().unitType = type;
			die.AddComponent<Rigidbody>();
			Vector3[] normals = { Vector3.right, -Vector3.right, Vector3.up, Vector3.down, Vector3.forward, -Vector3.forward };
			for (int i = 0; i < normals.Length; i++)
			{
				GameObject face = Obj("Face" + i, die);
				face.transform.localPosition = normals[i] * 0.5f;
				// For Vector3.up this is (1,1,1) minus (0,0.98,0), a 1 by 0.02 by 1 slab lying
				// flat on the die's top.
				face.AddComponent<BoxCollider>().size = Vector3.one - Vector3.Scale(normals[i], normals[i]) * 0.98f;
				// Face i takes entry i of the type's table, so the table must run in the normals'
				// order: right, left, up, down, forward, back.
				face.AddComponent<DiceValue>().value = Dice.diceValueLookupByUnitType[type][i];
			}
			return die;
		}

		static GameObject SidePanel(string name)
		{
			GameObject panel = Obj(name);
			global::BattleSidePanel side = panel.AddComponent<global::BattleSidePanel>();
			// Reading BattlePip here builds or reuses the one cached pip asset, so both side
			// panels point at the same prefab.
			side.battlePipPrefab = BattlePip;
			string[] types = Enum.GetNames(typeof(Defines.UnitType));
			// There is one container per UnitType name in enum order, so index 4 is HessiansDice
			// and matches UnitType.Hessians.
			side.battleDiceContainerByUnitType = Array.ConvertAll(types, t => Obj(t + "Dice", panel));
			side.reserveContainerByUnitType = Array.ConvertAll(types, t => Obj(t + "Reserve", panel));
			return panel;
		}

		static GameObject BuildBattlePip(string name)
		{
			GameObject pip = Add<Image>(name).gameObject;
			global::BattlePip battlePip = pip.AddComponent<global::BattlePip>();
			// Creates one placeholder 1 by 1 sprite per DiceSide, named Hit, Flee and
			// CommandDecision, each at the index of its enum number.
			battlePip.diceSideSprites = Array.ConvertAll(Enum.GetNames(typeof(Defines.DiceSide)), s => new Sprite { name = s, texture = new Texture2D(1, 1) });
			return Filled(pip);
		}

		static GameObject BuildBattleSelectorIcon(string name)
		{
			GameObject icon = Obj(name);
			icon.AddComponent<BattleSelectorIconController>().tooltip = icon.AddComponent<Tooltip>();
			return icon;
		}

		static GameObject BuildFlag(string name)
		{
			GameObject flag = Obj(name);
			// CameraLOD.UpdateLodObjects finds objects with this tag and switches the child
			// FlagCloth and Counter renderers on or off with camera height.
			flag.tag = "LOD";
			FlagData data = flag.AddComponent<FlagData>();
			data.animator = flag.AddComponent<Animator>();
			data.flagCloth = Add<MeshRenderer>("FlagCloth", flag).gameObject;
			data.counter = Add<MeshRenderer>("Counter", flag).gameObject;
			return Filled(flag);
		}
	}
}

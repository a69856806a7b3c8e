using System;

namespace Defines
{
	// Side indexes arrays (colony counts, history colours) and is sent to the server as 0 / 1
	public enum Side
	{
		British,
		American,
		Neutral,
		None
	}

	// Faction numbers index the players array and equal the first four unit types
	public enum Faction
	{
		BritishRegulars,
		LoyalistMilitia,
		ContinentalArmy,
		PatriotMilitia
	}

	// Unit type numbers line up with MapUnit's prefab arrays
	public enum UnitType
	{
		BritishRegulars,
		LoyalistMilitia,
		ContinentalArmy,
		PatriotMilitia,
		Hessians,
		French,
		NativeAmericans
	}

	public enum Colony
	{
		Georgia,
		SouthCarolina,
		NorthCarolina,
		Virginia,
		Maryland,
		Pennsylvania,
		Delaware,
		NewJersey,
		NewYork,
		Connecticut,
		RhodeIsland,
		Massachusetts,
		NewHampshire,
		Quebec,
		Maine,
		NovaScotia,
		None
	}

	// Phase numbers index GameController.phaseImages
	public enum Phase
	{
		AdditionalUnits,
		Reinforcements,
		Movement,
		Battle
	}

	public enum CardType
	{
		Movement,
		Event
	}

	public enum CardSubType
	{
		LandMovement,
		BoatMovement,
		WarshipMovement,
		ArmyBonus,
		MovementBonus,
		StatusEffect,
		Replace,
		Spawn,
		Flee,
		Redistribute
	}

	public enum DiceSide
	{
		Hit,
		Flee,
		CommandDecision
	}

	// Status effect numbers index StatusEffectController's names and infos
	public enum StatusEffect
	{
		MovementIgnoreEnemies,
		FreeAttackRoll,
		AllowMoveAfterBattle,
		PatriotsIgnoreFlee,
		FleeingLoyalistsBecomePatriots
	}

	public enum MovementType
	{
		Land,
		Water,
		Both
	}

	public enum VictoryType
	{
		ColonyControl,
		VictoryPoints
	}

	public enum GameEndType
	{
		Normal,
		Fixed
	}

	public enum FlagType
	{
		Colony,
		MapArea
	}

	// The new game sliders: the human player, then the computer players
	public enum AIDifficulty
	{
		Human,
		Normal,
		Hard
	}

	// Dropdown order in the settings menu
	public enum AICamera
	{
		Static,
		NoZoom,
		Normal,
		FarZoom
	}

	// Dropdown order in the in-game settings
	public enum CameraStyle
	{
		Angled,
		TopDown
	}

	// Models uses MapUnit.modelPrefabs, Cubes uses MapUnit.cubePrefabs
	public enum UnitStyle
	{
		Models,
		Cubes
	}

	// The names are the PlayerPrefs keys
	public enum Setting
	{
		MasterVolume,
		MusicVolume,
		EffectVolume,
		AISpeed,
		AICamera,
		CameraStyle,
		UnitStyle,
		PanSpeed,
		ZoomSpeed,
		SkipAnimations,
		SkipDiceRolling,
		Tutorial
	}

	public enum Stat
	{
		BattlesWon,
		UnitsDefeated,
		CardsPlayed
	}

	public enum MovementPhaseStage
	{
		PickingMovementCard,
		CreateArmy,
		MoveArmy,
		Replace
	}

	public enum ReinforcementsPhaseStage
	{
		PlaceReinforcements,
		Spawn,
		RedistributeCreateArmy,
		RedistributeMoveArmy
	}

	public enum BattlePhaseStage
	{
		Pick,
		RollDice,
		AssignHits,
		CommandDecision,
		FollowUpCreateArmy,
		FollowUpMoveArmy
	}
}

// Dropdown order in the settings menu
public enum AISpeed
{
	Slowest,
	Slower,
	Normal,
	Faster,
	Fastest
}

namespace Tutorial
{
	// Each tutorial panel is one bit of the Tutorial setting, so shown panels are kept together
	[Flags]
	public enum TutorialFlags
	{
		EventCards = 1 << 0,
		LandMovementCards = 1 << 1,
		GameManual = 1 << 2,
		VictoryTypeColonyControl = 1 << 3,
		VictoryTypeVictoryPoints = 1 << 4,
		EndTurn = 1 << 5,
		PlayACard = 1 << 6,
		CreatingArmies = 1 << 7,
		CommandDecisions = 1 << 8,
		BoatMovement = 1 << 9,
		WarshipMovement = 1 << 10,
		PlaceReinforcements = 1 << 11,
		TruceCards = 1 << 12,
		AllyCards = 1 << 13,
		RollDiceButton = 1 << 14,
		FledUnits = 1 << 15,
		Hits = 1 << 16,
		AdditionalUnits = 1 << 17
	}
}

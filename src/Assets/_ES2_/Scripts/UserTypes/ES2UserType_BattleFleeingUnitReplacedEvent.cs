/*
 * Saves and restores a record of one fleeing unit type replaced by another: faction, source unit
 * type, target unit type and map area name, in that order. Both unit types use the same enum, so
 * swapping the two reads would still load, but with the types reversed.
 */
using UnityEngine;

public class ES2UserType_BattleFleeingUnitReplacedEvent : ES2Type
{
    public ES2UserType_BattleFleeingUnitReplacedEvent() : base(typeof(BattleFleeingUnitReplacedEvent)) { }

    public override void Write(object obj, ES2Writer writer)
    {
        BattleFleeingUnitReplacedEvent instance = (BattleFleeingUnitReplacedEvent)obj;
        writer.Write(instance.sourceFaction);
        writer.Write(instance.sourceUnitType);
        writer.Write(instance.targetUnitType);
        writer.Write(instance.mapArea.name);
    }

    public override object Read(ES2Reader reader)
    {
        GameController gameController = GameObject.Find(GameController.gameObjectName).GetComponent<GameController>();
        Defines.Faction sourceFaction = reader.Read<Defines.Faction>();
        Defines.UnitType sourceUnitType = reader.Read<Defines.UnitType>();
        Defines.UnitType targetUnitType = reader.Read<Defines.UnitType>();
        string mapAreaName = reader.Read<string>();
        // The map area comes back as whatever the GameController returns for the saved name.
        MapArea mapArea = gameController.GetMapArea(mapAreaName);

        return new BattleFleeingUnitReplacedEvent(sourceFaction, sourceUnitType, targetUnitType, mapArea);
    }
}

/*
 * Saves and restores a flee event as faction, side, unit type and map area name, written and read
 * in that same order. The map area is stored by name rather than as an object, so loading looks it
 * up on the scene's GameController.
 */
using UnityEngine;

public class ES2UserType_BattleFleeEvent : ES2Type
{
    public ES2UserType_BattleFleeEvent() : base(typeof(BattleFleeEvent)) { }

    public override void Write(object obj, ES2Writer writer)
    {
        BattleFleeEvent instance = (BattleFleeEvent)obj;
        writer.Write(instance.sourceFaction);
        writer.Write(instance.sourceSide);
        writer.Write(instance.unitType);
        writer.Write(instance.mapArea.name);
    }

    public override object Read(ES2Reader reader)
    {
        // This lookup assumes the GameController object already exists in the scene while loading.
        GameController gameController = GameObject.Find(GameController.gameObjectName).GetComponent<GameController>();
        Defines.Faction sourceFaction = reader.Read<Defines.Faction>();
        Defines.Side sourceSide = reader.Read<Defines.Side>();
        Defines.UnitType unitType = reader.Read<Defines.UnitType>();
        string mapAreaName = reader.Read<string>();
        MapArea mapArea = gameController.GetMapArea(mapAreaName);

        return new BattleFleeEvent(sourceFaction, sourceSide, unitType, mapArea);
    }
}

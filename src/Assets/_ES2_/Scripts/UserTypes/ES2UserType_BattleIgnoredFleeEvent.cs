/*
 * Saves and restores an ignored-flee event with the same layout as the other flee records:
 * faction, side, unit type, then map area name. The enums are written directly, and the map area
 * is reduced to its name, which Read resolves through the GameController found by its object name.
 */
using UnityEngine;

public class ES2UserType_BattleIgnoredFleeEvent : ES2Type
{
    public ES2UserType_BattleIgnoredFleeEvent() : base(typeof(BattleIgnoredFleeEvent)) { }

    public override void Write(object obj, ES2Writer writer)
    {
        BattleIgnoredFleeEvent instance = (BattleIgnoredFleeEvent)obj;
        writer.Write(instance.sourceFaction);
        writer.Write(instance.sourceSide);
        writer.Write(instance.unitType);
        writer.Write(instance.mapArea.name);
    }

    public override object Read(ES2Reader reader)
    {
        GameController gameController = GameObject.Find(GameController.gameObjectName).GetComponent<GameController>();
        Defines.Faction sourceFaction = reader.Read<Defines.Faction>();
        Defines.Side sourceSide = reader.Read<Defines.Side>();
        Defines.UnitType unitType = reader.Read<Defines.UnitType>();
        string mapAreaName = reader.Read<string>();
        MapArea mapArea = gameController.GetMapArea(mapAreaName);

        // The event is built through its constructor from the read values rather than by filling a
        // new instance.
        return new BattleIgnoredFleeEvent(sourceFaction, sourceSide, unitType, mapArea);
    }
}

/*
 * Saves a BattleCommandDecisionEvent as its faction, side and unit type plus the names of both map
 * areas, and on load rebuilds it through its constructor. Both names are read before either
 * lookup, which keeps the read order matching the write order. They are then resolved with
 * GameController.GetMapArea, so the GameController object must be present. Unlike the army type,
 * both areas are always written.
 */
using UnityEngine;

public class ES2UserType_BattleCommandDecisionEvent : ES2Type
{
    public ES2UserType_BattleCommandDecisionEvent() : base(typeof(BattleCommandDecisionEvent)) { }

    public override void Write(object obj, ES2Writer writer)
    {
        BattleCommandDecisionEvent instance = (BattleCommandDecisionEvent)obj;
        writer.Write(instance.sourceFaction);
        writer.Write(instance.sourceSide);
        writer.Write(instance.unitType);
        writer.Write(instance.sourceMapArea.name);
        writer.Write(instance.targetMapArea.name);
    }

    public override object Read(ES2Reader reader)
    {
        GameController gameController = GameObject.Find(GameController.gameObjectName).GetComponent<GameController>();
        Defines.Faction sourceFaction = reader.Read<Defines.Faction>();
        Defines.Side sourceSide = reader.Read<Defines.Side>();
        Defines.UnitType unitType = reader.Read<Defines.UnitType>();
        string sourceMapAreaName = reader.Read<string>();
        string targetMapAreaName = reader.Read<string>();
        MapArea sourceMapArea = gameController.GetMapArea(sourceMapAreaName);
        MapArea targetMapArea = gameController.GetMapArea(targetMapAreaName);

        return new BattleCommandDecisionEvent(sourceFaction, sourceSide, unitType, sourceMapArea, targetMapArea);
    }
}

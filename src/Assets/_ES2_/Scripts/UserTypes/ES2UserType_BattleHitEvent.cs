/*
 * Saves and restores a battle hit as faction, side, unit type and map area name. Write and Read
 * keep this order, so a new field has to be added at the same position in both.
 */
using UnityEngine;

public class ES2UserType_BattleHitEvent : ES2Type
{
    public ES2UserType_BattleHitEvent() : base(typeof(BattleHitEvent)) { }

    public override void Write(object obj, ES2Writer writer)
    {
        BattleHitEvent instance = (BattleHitEvent)obj;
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
        // The area name is the only string in the record, and the next line turns it back into a
        // MapArea through the scene's GameController.
        string mapAreaName = reader.Read<string>();
        MapArea mapArea = gameController.GetMapArea(mapAreaName);

        return new BattleHitEvent(sourceFaction, sourceSide, unitType, mapArea);
    }
}

/*
 * Saves and restores a unit placement as faction, unit type, count and map area name. Read
 * rebuilds the map area from that name through the scene's GameController and builds a new event
 * from the four values.
 */
using UnityEngine;

public class ES2UserType_UnitPlacedEvent : ES2Type
{
    public ES2UserType_UnitPlacedEvent() : base(typeof(UnitPlacedEvent)) { }

    public override void Write(object obj, ES2Writer writer)
    {
        UnitPlacedEvent instance = (UnitPlacedEvent)obj;
        writer.Write(instance.sourceFaction);
        writer.Write(instance.unitType);
        writer.Write(instance.count);
        writer.Write(instance.mapArea.name);
    }

    public override object Read(ES2Reader reader)
    {
        GameController gameController = GameObject.Find(GameController.gameObjectName).GetComponent<GameController>();
        Defines.Faction sourceFaction = reader.Read<Defines.Faction>();
   	    Defines.UnitType unitType = reader.Read<Defines.UnitType>();
   	    // The third value is the unit count as an int, matching the write of instance.count.
   	    int unitCount = reader.Read<int>();
        string mapAreaName = reader.Read<string>();
        MapArea mapArea = gameController.GetMapArea(mapAreaName);
        return new UnitPlacedEvent(sourceFaction, unitType, unitCount, mapArea);
    }
}

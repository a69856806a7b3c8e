/*
 * Saves and restores a free-attack event as three values: faction, side and map area name. Read
 * consumes them in Write's order and rebuilds the map area from its name through the
 * GameController found in the scene, so the name is resolved against the areas present at load
 * time.
 */
using UnityEngine;

public class ES2UserType_BattleFreeAttackEvent : ES2Type
{
    public ES2UserType_BattleFreeAttackEvent() : base(typeof(BattleFreeAttackEvent)) { }

    public override void Write(object obj, ES2Writer writer)
    {
        BattleFreeAttackEvent instance = (BattleFreeAttackEvent)obj;
        writer.Write(instance.sourceFaction);
        writer.Write(instance.sourceSide);
        writer.Write(instance.mapArea.name);
    }

    public override object Read(ES2Reader reader)
    {
        GameController gameController = GameObject.Find(GameController.gameObjectName).GetComponent<GameController>();
        Defines.Faction sourceFaction = reader.Read<Defines.Faction>();
        Defines.Side sourceSide = reader.Read<Defines.Side>();
        string mapAreaName = reader.Read<string>();
        MapArea mapArea = gameController.GetMapArea(mapAreaName);

        return new BattleFreeAttackEvent(sourceFaction, sourceSide, mapArea);
    }
}

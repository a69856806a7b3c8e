/*
 * Saves and restores a battle event as faction, source side, target side and the map area's name,
 * in that fixed order. Read must consume the values in the order Write emits them, and it turns
 * the stored name back into a live MapArea.
 */
using UnityEngine;

public class ES2UserType_BattleEvent : ES2Type
{
    public ES2UserType_BattleEvent() : base(typeof(BattleEvent)) { }

    public override void Write(object obj, ES2Writer writer)
    {
        BattleEvent instance = (BattleEvent)obj;
        writer.Write(instance.sourceFaction);
        writer.Write(instance.sourceSide);
        writer.Write(instance.targetSide);
        writer.Write(instance.mapArea.name);
    }

    public override object Read(ES2Reader reader)
    {
        // Loading needs a GameController object in the scene, found by its object name, to resolve
        // the saved area name.
        GameController gameController = GameObject.Find(GameController.gameObjectName).GetComponent<GameController>();
        Defines.Faction sourceFaction = reader.Read<Defines.Faction>();
        Defines.Side sourceSide = reader.Read<Defines.Side>();
        Defines.Side targetSide = reader.Read<Defines.Side>();
        string mapAreaName = reader.Read<string>();
        MapArea mapArea = gameController.GetMapArea(mapAreaName);

        return new BattleEvent(sourceFaction, sourceSide, targetSide, mapArea);
    }
}

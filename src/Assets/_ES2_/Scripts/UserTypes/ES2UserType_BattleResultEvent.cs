/*
 * Saves and restores a battle result as faction, winning side and map area name. Unlike the other
 * battle records, it keeps only one side, the winner; Read resolves the area name through the
 * scene's GameController.
 */
using UnityEngine;

public class ES2UserType_BattleResultEvent : ES2Type
{
    public ES2UserType_BattleResultEvent() : base(typeof(BattleResultEvent)) { }

    public override void Write(object obj, ES2Writer writer)
    {
        BattleResultEvent instance = (BattleResultEvent)obj;
        writer.Write(instance.sourceFaction);
        writer.Write(instance.winningSide);
        writer.Write(instance.mapArea.name);
    }

    public override object Read(ES2Reader reader)
    {
        GameController gameController = GameObject.Find(GameController.gameObjectName).GetComponent<GameController>();
        Defines.Faction sourceFaction = reader.Read<Defines.Faction>();
        Defines.Side winningSide = reader.Read<Defines.Side>();
        string mapAreaName = reader.Read<string>();
        MapArea mapArea = gameController.GetMapArea(mapAreaName);

        // A new event is built from the three read values; no existing instance is filled.
        return new BattleResultEvent(sourceFaction, winningSide, mapArea);
    }
}

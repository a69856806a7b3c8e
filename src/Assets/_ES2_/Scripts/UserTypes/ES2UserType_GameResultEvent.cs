/*
 * Saves and restores the end-of-game record: faction, then the American score, then the British
 * score. No map area is stored, so Read needs no GameController.
 */
using UnityEngine;

public class ES2UserType_GameResultEvent : ES2Type
{
    public ES2UserType_GameResultEvent() : base(typeof(GameResultEvent)) { }

    public override void Write(object obj, ES2Writer writer)
    {
        GameResultEvent instance = (GameResultEvent)obj;
        writer.Write(instance.sourceFaction);
        writer.Write(instance.americanScore);
        writer.Write(instance.britishScore);
    }

    public override object Read(ES2Reader reader)
    {
        Defines.Faction sourceFaction = reader.Read<Defines.Faction>();
        // Both scores are plain ints, so swapping these two reads would exchange the sides' scores
        // without any error.
        int americanScore = reader.Read<int>();
        int britishScore = reader.Read<int>();

        return new GameResultEvent(sourceFaction, americanScore, britishScore);
    }
}

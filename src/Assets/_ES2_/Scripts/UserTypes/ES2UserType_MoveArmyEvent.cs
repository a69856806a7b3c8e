/*
 * Saves and restores an army move as the faction followed by the whole Army value, which is
 * written as a complete object rather than by name, so no map area lookup happens here.
 */
using UnityEngine;

public class ES2UserType_MoveArmyEvent : ES2Type
{
    public ES2UserType_MoveArmyEvent() : base(typeof(MoveArmyEvent)) { }

    public override void Write(object obj, ES2Writer writer)
    {
        MoveArmyEvent instance = (MoveArmyEvent)obj;
        writer.Write(instance.sourceFaction);
        writer.Write(instance.army);
    }

    public override object Read(ES2Reader reader)
    {
        Defines.Faction sourceFaction = reader.Read<Defines.Faction>();
   	    Army army = reader.Read<Army>();
        return new MoveArmyEvent(sourceFaction, army);
    }
}

/*
 * Saves a BattleDiceResultEvent as its faction, side and list of dice results. On load it reads
 * them in that order and passes them to the event's constructor, with no scene lookups.
 */
using System.Collections.Generic;

public class ES2UserType_BattleDiceResultEvent : ES2Type
{
    public ES2UserType_BattleDiceResultEvent() : base(typeof(BattleDiceResultEvent)) { }

    public override void Write(object obj, ES2Writer writer)
    {
        BattleDiceResultEvent instance = (BattleDiceResultEvent)obj;
        writer.Write(instance.sourceFaction);
        writer.Write(instance.sourceSide);
        writer.Write(instance.diceResults);
    }

    public override object Read(ES2Reader reader)
    {
        Defines.Faction sourceFaction = reader.Read<Defines.Faction>();
        Defines.Side sourceSide = reader.Read<Defines.Side>();
        List<DiceResult> diceResults = reader.ReadList<DiceResult>();

        return new BattleDiceResultEvent(sourceFaction, sourceSide, diceResults);
    }
}

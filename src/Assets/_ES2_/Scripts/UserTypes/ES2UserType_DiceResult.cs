/// <summary>
/// Persists one die result as unit type then dice side, two enums read back in the same order.
/// Unlike the event records, it needs no scene lookup.
/// </summary>
public class ES2UserType_DiceResult : ES2Type
{
    public ES2UserType_DiceResult() : base(typeof(DiceResult)){ }

    public override void Write(object obj, ES2Writer writer)
    {
        DiceResult instance = (DiceResult)obj;
        writer.Write(instance.unitType);
        writer.Write(instance.diceSide);
    }

    public override object Read(ES2Reader reader)
    {
        Defines.UnitType unitType = reader.Read<Defines.UnitType>();
        Defines.DiceSide diceSide = reader.Read<Defines.DiceSide>();

        return new DiceResult(unitType, diceSide);
    }
}

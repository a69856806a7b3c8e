/// <summary>
/// Persists a scenario's settings as name, end type, end turn, max turn, victory type, card list
/// and disabled map areas, in that order. Cards and disabled areas are kept as lists of strings
/// rather than as card or area objects. Read(reader) creates a new Scenario and fills it through
/// Read(reader, c), so both paths share the same order.
/// </summary>
public class ES2UserType_Scenario : ES2Type
{
	public ES2UserType_Scenario() : base(typeof(Scenario)){}

	public override void Write(object obj, ES2Writer writer)
	{
		Scenario instance = (Scenario)obj;
        writer.Write(instance.name);
        writer.Write(instance.gameEndType);
        writer.Write(instance.gameEndTurn);
        writer.Write(instance.gameMaxTurn);
        writer.Write(instance.victoryType);
        writer.Write(instance.cards);
        writer.Write(instance.disabledMapAreas);
    }

	public override object Read(ES2Reader reader)
	{
		Scenario instance = new Scenario();
        Read(reader, instance);
        return instance;
	}

	public override void Read(ES2Reader reader, object c) 
    {        
		Scenario instance = (Scenario)c;
		instance.name = reader.Read<string>();
		instance.gameEndType = reader.Read<Defines.GameEndType>();
		instance.gameEndTurn =reader.Read<int>();
		instance.gameMaxTurn =reader.Read<int>();
		instance.victoryType =reader.Read<Defines.VictoryType>();
		instance.cards = reader.ReadList<string>();
        instance.disabledMapAreas = reader.ReadList<string>();
	}
}

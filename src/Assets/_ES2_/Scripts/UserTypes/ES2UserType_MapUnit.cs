/// <summary>
/// Persists a map unit as side, unit type, faction, count, the names of the areas where it may
/// spawn, and a control flag, in that order. Read(reader) makes a new MapUnit and fills it through
/// Read(reader, c), so both loading paths share one field order. Spawn areas stay as name strings
/// and are not resolved to map objects here.
/// </summary>
public class ES2UserType_MapUnit : ES2Type
{
    public ES2UserType_MapUnit() : base(typeof(MapUnit)) { }

    public override void Write(object obj, ES2Writer writer)
    {
        MapUnit instance = (MapUnit)obj;
        writer.Write(instance.side);
        writer.Write(instance.type);
        writer.Write(instance.faction);
        writer.Write(instance.count);
        writer.Write(instance.validSpawnMapAreas);
        writer.Write(instance.requiresControl);
    }

    public override object Read(ES2Reader reader)
    {
        MapUnit instance = new MapUnit();
        Read(reader, instance);
        return instance;
    }

	public override void Read(ES2Reader reader, object c) 
    {        
		MapUnit instance = (MapUnit)c;
        instance.side = reader.Read<Defines.Side>();
        instance.type = reader.Read<Defines.UnitType>();
        instance.faction = reader.Read<Defines.Faction>();
        instance.count = reader.Read<int>();
        instance.validSpawnMapAreas = reader.ReadList<string>();
        instance.requiresControl = reader.Read<bool>();
    }
}

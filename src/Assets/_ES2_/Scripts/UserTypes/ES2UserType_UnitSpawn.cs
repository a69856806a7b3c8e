/// <summary>
/// Persists a unit spawn as a map area name, the addFled flag and a nested MapUnit read back as a
/// MapUnit value. The area here is a plain string, so no GameController lookup is needed.
/// </summary>
public class ES2UserType_UnitSpawn : ES2Type
{
    public ES2UserType_UnitSpawn() : base(typeof(UnitSpawn)) { }

    public override void Write(object obj, ES2Writer writer)
    {
        UnitSpawn instance = (UnitSpawn)obj;
        writer.Write(instance.mapArea);
        writer.Write(instance.addFled);
        writer.Write(instance.mapUnit);
    }

    public override object Read(ES2Reader reader)
    {
        UnitSpawn instance = new UnitSpawn();
        Read(reader, instance);
        return instance;
    }

	public override void Read(ES2Reader reader, object c) 
    {        
		UnitSpawn instance = (UnitSpawn)c;
        instance.mapArea = reader.Read<string>();
        instance.addFled = reader.Read<bool>();
        instance.mapUnit = reader.Read<MapUnit>();
    }
}

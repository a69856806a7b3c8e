// Stand-in for Easy Save 2 (ES2): ES2_float, the built-in type that writes and reads a float.
public sealed class ES2_float : ES2Type
{
	public ES2_float() : base(typeof(float)) { }

	public override void Write(object data, ES2Writer writer)
	{
		writer.writer.Write((float)data);
	}

	public override object Read(ES2Reader reader)
	{
		return reader.reader.ReadSingle();
	}
}

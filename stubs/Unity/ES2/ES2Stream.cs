// Stand-in for Easy Save 2 (ES2): ES2Stream, the saved bytes of a writer, and the layout of tagged entries in them (tag, length, payload).
using System.Collections.Generic;
using System.IO;

public class ES2Stream
{
	byte[] bytes = new byte[0];

	public byte[] ReadAllBytes()
	{
		return bytes;
	}

	internal void SetBytes(byte[] bytes)
	{
		this.bytes = bytes;
	}

	internal static OrderedDictionary<string, byte[]> ReadEntries(byte[] bytes)
	{
		OrderedDictionary<string, byte[]> entries = new OrderedDictionary<string, byte[]>();
		using (BinaryReader reader = new BinaryReader(new MemoryStream(bytes))) {
			while (reader.BaseStream.Position < reader.BaseStream.Length) {
				string tag = reader.ReadString();
				int length = reader.ReadInt32();
				entries[tag] = reader.ReadBytes(length);
			}
		}
		return entries;
	}

	internal static byte[] WriteEntries(OrderedDictionary<string, byte[]> entries)
	{
		MemoryStream memory = new MemoryStream();
		using (BinaryWriter writer = new BinaryWriter(memory)) {
			foreach (KeyValuePair<string, byte[]> entry in entries) {
				writer.Write(entry.Key);
				writer.Write(entry.Value.Length);
				writer.Write(entry.Value);
			}
		}
		return memory.ToArray();
	}
}

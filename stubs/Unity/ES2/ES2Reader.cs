// Stand-in for Easy Save 2 (ES2): ES2Reader, which reads tagged entries from a save file or from bytes that an ES2Writer saved.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class ES2Reader : IDisposable
{
	// Where the value being read comes from: the payload of the current tag
	public BinaryReader reader;

	OrderedDictionary<string, byte[]> entries;

	ES2Reader(byte[] bytes)
	{
		entries = ES2Stream.ReadEntries(bytes);
	}

	public static ES2Reader Create(string path)
	{
		return new ES2Reader(File.ReadAllBytes(ES2.GetFullPath(path)));
	}

	/// <summary>
	/// The settings are ignored here, so the bytes are always read as plain tagged entries; in Easy
	/// Save, ES2Settings options such as encryption change how the bytes are read.
	/// </summary>
	public static ES2Reader Create(byte[] bytes, ES2Settings settings)
	{
		return new ES2Reader(bytes);
	}

	public T Read<T>(string tag)
	{
		SelectTag(tag);
		return Read<T>();
	}

	public List<T> ReadList<T>(string tag)
	{
		SelectTag(tag);
		return ReadList<T>();
	}

	// Reads a value from the current tag, as user types do
	public T Read<T>()
	{
		return (T)ReadObject(typeof(T));
	}

	public List<T> ReadList<T>()
	{
		return Read<List<T>>();
	}

	public T[] ReadArray<T>()
	{
		return Read<T[]>();
	}

	public T[] ReadArray<T>(ES2Type type)
	{
		T[] array = new T[reader.ReadInt32()];
		for (int i = 0; i < array.Length; i++)
			array[i] = (T)type.Read(this);
		return array;
	}

	public Dictionary<TKey, TValue> ReadDictionary<TKey, TValue>()
	{
		return Read<Dictionary<TKey, TValue>>();
	}

	/// <summary>
	/// This does nothing here, because the constructor already read the whole file into memory;
	/// Easy Save's reader closes its underlying stream on Dispose.
	/// </summary>
	public void Dispose()
	{
	}

	void SelectTag(string tag)
	{
		byte[] payload;
		if (!entries.TryGetValue(tag, out payload))
			throw new KeyNotFoundException("ES2: the tag '" + tag + "' does not exist");
		reader = new BinaryReader(new MemoryStream(payload));
	}

	object ReadObject(Type type)
	{
		if (type == typeof(bool))
			return reader.ReadBoolean();
		if (type == typeof(byte))
			return reader.ReadByte();
		if (type == typeof(int))
			return reader.ReadInt32();
		if (type == typeof(long))
			return reader.ReadInt64();
		if (type == typeof(float))
			return reader.ReadSingle();
		if (type == typeof(double))
			return reader.ReadDouble();
		if (type == typeof(string))
			return reader.ReadString();
		if (type.IsEnum)
			return Enum.ToObject(type, reader.ReadInt64());
		if (type.IsArray) {
			Array array = Array.CreateInstance(type.GetElementType(), reader.ReadInt32());
			for (int i = 0; i < array.Length; i++)
				array.SetValue(ReadObject(type.GetElementType()), i);
			return array;
		}
		if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
			IList list = (IList)Activator.CreateInstance(type);
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
				list.Add(ReadObject(type.GetGenericArguments()[0]));
			return list;
		}
		if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>)) {
			Type[] keyValueTypes = type.GetGenericArguments();
			IDictionary dictionary = (IDictionary)Activator.CreateInstance(type);
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++) {
				object key = ReadObject(keyValueTypes[0]);
				dictionary[key] = ReadObject(keyValueTypes[1]);
			}
			return dictionary;
		}
		ES2Type es2Type = ES2Type.GetES2Type(type);
		if (es2Type == null)
			throw new NotSupportedException("ES2 cannot read the type " + type + ": no ES2Type for it");
		return es2Type.Read(this);
	}
}

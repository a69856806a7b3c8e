// Stand-in for Easy Save 2 (ES2): ES2Writer, which writes tagged entries to a save file or to bytes in memory; Save() stores them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class ES2Writer : IDisposable
{
	// Where the value being written goes: the payload of the current tag
	public BinaryWriter writer;
	public ES2Stream stream = new ES2Stream();

	ES2Settings settings;
	string path;
	OrderedDictionary<string, byte[]> entries;

	ES2Writer(ES2Settings settings, string path)
	{
		this.settings = settings;
		this.path = path;
		if (path != null && File.Exists(path))
			entries = ES2Stream.ReadEntries(File.ReadAllBytes(path));
		else
			entries = new OrderedDictionary<string, byte[]>();
	}

	public static ES2Writer Create(string path)
	{
		return new ES2Writer(new ES2Settings(), ES2.GetFullPath(path));
	}

	public static ES2Writer Create(ES2Settings settings)
	{
		return new ES2Writer(settings, null);
	}

	// Writes a value under a tag, replacing what the tag held
	public void Write<T>(T param, string tag)
	{
		MemoryStream payload = new MemoryStream();
		writer = new BinaryWriter(payload);
		WriteObject(param, typeof(T));
		writer.Flush();
		entries[tag] = payload.ToArray();
	}

	public void Write<T>(List<T> param, string tag)
	{
		Write<List<T>>(param, tag);
	}

	// Writes a value into the current tag, as user types do
	public void Write<T>(T param)
	{
		WriteObject(param, typeof(T));
	}

	public void Write<T>(T[] param)
	{
		WriteObject(param, typeof(T[]));
	}

	public void Save()
	{
		stream.SetBytes(ES2Stream.WriteEntries(entries));
		if (settings.saveLocation == ES2Settings.SaveLocation.File) {
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
			File.WriteAllBytes(path, stream.ReadAllBytes());
		}
	}

	/// <summary>
	/// This does nothing here, because no stream stays open between Write and Save; Easy Save's
	/// writer closes its underlying stream on Dispose.
	/// </summary>
	public void Dispose()
	{
	}

	void WriteObject(object value, Type declaredType)
	{
		Type type = value == null ? declaredType : value.GetType();
		if (type == typeof(bool))
			writer.Write((bool)value);
		else if (type == typeof(byte))
			writer.Write((byte)value);
		else if (type == typeof(int))
			writer.Write((int)value);
		else if (type == typeof(long))
			writer.Write((long)value);
		else if (type == typeof(float))
			writer.Write((float)value);
		else if (type == typeof(double))
			writer.Write((double)value);
		else if (type == typeof(string))
			writer.Write((string)value);
		else if (type.IsEnum)
			writer.Write(Convert.ToInt64(value));
		else if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))) {
			Type elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
			IList list = (IList)value;
			writer.Write(list.Count);
			foreach (object item in list)
				WriteObject(item, elementType);
		} else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>)) {
			Type[] keyValueTypes = type.GetGenericArguments();
			IDictionary dictionary = (IDictionary)value;
			writer.Write(dictionary.Count);
			foreach (DictionaryEntry entry in dictionary) {
				WriteObject(entry.Key, keyValueTypes[0]);
				WriteObject(entry.Value, keyValueTypes[1]);
			}
		} else {
			ES2Type es2Type = ES2Type.GetES2Type(type) ?? ES2Type.GetES2Type(declaredType);
			if (es2Type == null)
				throw new NotSupportedException("ES2 cannot write the type " + type + ": no ES2Type for it");
			es2Type.Write(value, this);
		}
	}
}

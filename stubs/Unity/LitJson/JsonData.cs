// Stand-in for LitJson: JsonData, a parsed JSON value (object, array, string, number or boolean).
using System;
using System.Collections.Generic;

namespace LitJson
{
	/// <summary>
	/// This class is read-only here and has only an int cast; LitJson's JsonData also has setters,
	/// Add, and casts to string, bool, long and double.
	/// </summary>
	public class JsonData
	{
		// string, int, long, double or bool; unused for objects and arrays
		object value;
		Dictionary<string, JsonData> objectValues;
		List<JsonData> arrayValues;

		internal JsonData(object value)
		{
			this.value = value;
		}

		internal JsonData(Dictionary<string, JsonData> objectValues)
		{
			this.objectValues = objectValues;
		}

		internal JsonData(List<JsonData> arrayValues)
		{
			this.arrayValues = arrayValues;
		}

		public int Count {
			get {
				if (objectValues != null)
					return objectValues.Count;
				if (arrayValues != null)
					return arrayValues.Count;
				throw new InvalidOperationException("Instance of JsonData is not a collection");
			}
		}

		public JsonData this[string propName] {
			get {
				if (objectValues == null)
					throw new InvalidOperationException("Instance of JsonData is not a dictionary");
				return objectValues[propName];
			}
		}

		public JsonData this[int index] {
			get {
				if (arrayValues == null)
					throw new InvalidOperationException("Instance of JsonData is not a list");
				return arrayValues[index];
			}
		}

		public static explicit operator int(JsonData data)
		{
			if (!(data.value is int))
				throw new InvalidCastException("Instance of JsonData doesn't hold an int");
			return (int)data.value;
		}

		public override string ToString()
		{
			if (objectValues != null)
				return "JsonData object";
			if (arrayValues != null)
				return "JsonData array";
			return value.ToString();
		}
	}
}

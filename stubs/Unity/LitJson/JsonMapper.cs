// Stand-in for LitJson: JsonMapper.ToObject, which parses JSON text into JsonData (over System.Text.Json).
using System.Collections.Generic;
using System.Text.Json;

namespace LitJson
{
	/// <summary>
	/// Only ToObject(string) into JsonData exists here; LitJson's JsonMapper also maps JSON to
	/// typed objects with ToObject&lt;T&gt; and writes JSON with ToJson.
	/// </summary>
	public class JsonMapper
	{
		public static JsonData ToObject(string json)
		{
			using (JsonDocument document = JsonDocument.Parse(json)) {
				return ToJsonData(document.RootElement);
			}
		}

		static JsonData ToJsonData(JsonElement element)
		{
			switch (element.ValueKind) {
			case JsonValueKind.Object:
				Dictionary<string, JsonData> objectValues = new Dictionary<string, JsonData>();
				foreach (JsonProperty property in element.EnumerateObject())
					objectValues[property.Name] = ToJsonData(property.Value);
				return new JsonData(objectValues);
			case JsonValueKind.Array:
				List<JsonData> arrayValues = new List<JsonData>();
				foreach (JsonElement item in element.EnumerateArray())
					arrayValues.Add(ToJsonData(item));
				return new JsonData(arrayValues);
			case JsonValueKind.String:
				return new JsonData(element.GetString());
			case JsonValueKind.Number:
				int intValue;
				long longValue;
				if (element.TryGetInt32(out intValue))
					return new JsonData(intValue);
				if (element.TryGetInt64(out longValue))
					return new JsonData(longValue);
				return new JsonData(element.GetDouble());
			case JsonValueKind.True:
				return new JsonData(true);
			case JsonValueKind.False:
				return new JsonData(false);
			default:
				return null;
			}
		}
	}
}

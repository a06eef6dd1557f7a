// Stands in for JsonFx.Json's JsonWriter: writes an object's public fields and properties as JSON, through Newtonsoft.Json.
using Newtonsoft.Json;

namespace JsonFx.Json
{
	public static class JsonWriter
	{
		public static string Serialize(object value)
		{
			return JsonConvert.SerializeObject(value, JsonSettings.Instance);
		}
	}
}

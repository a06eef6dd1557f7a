// Stands in for JsonFx.Json's JsonReader: reads JSON into a given type, handing the work on to Newtonsoft.Json.
using System;
using Newtonsoft.Json;

namespace JsonFx.Json
{
	public static class JsonReader
	{
		public static T Deserialize<T>(string value)
		{
			return (T)Deserialize(value, typeof(T));
		}

		public static object Deserialize(string value, Type type)
		{
			return JsonConvert.DeserializeObject(value, type, JsonSettings.Instance);
		}
	}
}

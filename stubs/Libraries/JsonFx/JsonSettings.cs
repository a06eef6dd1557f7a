// Stands in for JsonFx.Json's settings: enums by name (numbers read too), strings left as written, [JsonIgnore] honoured.
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JsonFx.Json
{
	internal static class JsonSettings
	{
		public static readonly JsonSerializerSettings Instance = new JsonSerializerSettings
		{
			ContractResolver = new JsonIgnoreContractResolver(),
			Converters = { new StringEnumConverter(), new PlainObjectConverter() },
			DateParseHandling = DateParseHandling.None,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
		};
	}
}

// Stands in for Facebook.MiniJSON's Json: reads JSON text into plain dictionaries, lists and values, through Newtonsoft.Json.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook.MiniJSON
{
	public static class Json
	{
		/// <summary>
		/// Objects become Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;, whole numbers long, other numbers
		/// double; null for text that isn't JSON.
		/// </summary>
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				JsonTextReader reader = new JsonTextReader(new StringReader(json));
				reader.DateParseHandling = DateParseHandling.None;
				return ToPlain(JToken.ReadFrom(reader));
			}
			catch (JsonReaderException)
			{
				return null;
			}
		}

		private static object ToPlain(JToken token)
		{
			switch (token.Type)
			{
			case JTokenType.Object:
				Dictionary<string, object> dict = new Dictionary<string, object>();
				foreach (JProperty property in ((JObject)token).Properties())
				{
					dict[property.Name] = ToPlain(property.Value);
				}
				return dict;
			case JTokenType.Array:
				List<object> list = new List<object>();
				foreach (JToken item in (JArray)token)
				{
					list.Add(ToPlain(item));
				}
				return list;
			case JTokenType.Integer:
				return token.ToObject<long>();
			case JTokenType.Float:
				return token.ToObject<double>();
			default:
				return ((JValue)token).Value;
			}
		}
	}
}

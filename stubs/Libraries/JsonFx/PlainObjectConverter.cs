// Stands in for JsonFx.Json's untyped values: objects as Dictionary<string, object>, arrays as object[], int/long/double.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonFx.Json
{
	internal class PlainObjectConverter : JsonConverter
	{
		public override bool CanWrite
		{
			get { return false; }
		}

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(object);
		}

		public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			return ToPlain(JToken.ReadFrom(reader));
		}

		public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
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
				JArray array = (JArray)token;
				object[] items = new object[array.Count];
				for (int i = 0; i < items.Length; i++)
				{
					items[i] = ToPlain(array[i]);
				}
				return items;
			case JTokenType.Integer:
				object number = ((JValue)token).Value;
				if (number is long && (long)number >= int.MinValue && (long)number <= int.MaxValue)
				{
					return (int)(long)number;
				}
				return number;
			case JTokenType.Null:
			case JTokenType.Undefined:
				return null;
			default:
				return ((JValue)token).Value;
			}
		}
	}
}

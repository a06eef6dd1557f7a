// Stands in for JsonFx.Json's member selection: every public field and property except those marked [JsonIgnore].
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace JsonFx.Json
{
	internal class JsonIgnoreContractResolver : DefaultContractResolver
	{
		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			JsonProperty property = base.CreateProperty(member, memberSerialization);
			if (member.IsDefined(typeof(JsonIgnoreAttribute), true))
			{
				property.Ignored = true;
			}
			return property;
		}
	}
}

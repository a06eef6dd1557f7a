// Stands in for JsonFx.Json's JsonIgnore attribute: a member marked with it is neither written nor read.
using System;

namespace JsonFx.Json
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class JsonIgnoreAttribute : Attribute
	{
	}
}

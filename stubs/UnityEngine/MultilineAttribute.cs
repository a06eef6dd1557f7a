// Stand-in for the Unity engine: MultilineAttribute.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class MultilineAttribute : Attribute
	{
	}
}

// Stand-in for the Unity engine: SelectionBaseAttribute.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class SelectionBaseAttribute : Attribute
	{
	}
}

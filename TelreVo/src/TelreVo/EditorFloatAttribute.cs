using System;

namespace TelreVo
{
	/// <summary>
	/// A float field edited in the stage editor, with its label and range.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class EditorFloatAttribute : Attribute
	{
		public string Label { get; private set; }
		public float Min { get; private set; }
		public float Max { get; private set; }

		public EditorFloatAttribute(string label, float min, float max = float.MaxValue)
		{
			Label = label;
			Min = min;
			Max = max;
		}
	}
}

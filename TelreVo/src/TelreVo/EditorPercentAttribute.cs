using System;

namespace TelreVo
{
	/// <summary>
	/// A percentage field (0 to 100) edited in the stage editor, with its label and range.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class EditorPercentAttribute : Attribute
	{
		public string Label { get; private set; }
		public float Min { get; private set; }
		public float Max { get; private set; }

		public EditorPercentAttribute(string label, float min, float max)
		{
			Label = label;
			Min = min;
			Max = max;
		}
	}
}

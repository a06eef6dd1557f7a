using System;

namespace TelreVo
{
	/// <summary>
	/// An int field edited with a slider in the stage editor, with its label and range.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class EditorIntSliderAttribute : Attribute
	{
		public string Label { get; private set; }
		public int Min { get; private set; }
		public int Max { get; private set; }

		public EditorIntSliderAttribute(string label, int min, int max)
		{
			Label = label;
			Min = min;
			Max = max;
		}
	}
}

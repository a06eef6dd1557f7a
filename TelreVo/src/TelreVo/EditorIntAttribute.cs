using System;

namespace TelreVo
{
	/// <summary>
	/// An int field edited in the stage editor, with its label and range.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class EditorIntAttribute : Attribute
	{
		public string Label { get; private set; }
		public int Min { get; private set; }
		public int Max { get; private set; }

		public EditorIntAttribute(string label, int min, int max = int.MaxValue)
		{
			Label = label;
			Min = min;
			Max = max;
		}
	}
}

// Stands in for MiscUtil.Conversion's EndianBitConverter: reads and writes numbers in a fixed byte order.
namespace MiscUtil.Conversion
{
	public abstract class EndianBitConverter
	{
		private static readonly LittleEndianBitConverter little = new LittleEndianBitConverter();

		public static LittleEndianBitConverter Little
		{
			get { return little; }
		}
	}
}

/*
 * Pairs a CurrencyCode with a Count, both kept as strings.
 */
namespace Store.Model
{
	public class StoreCurrencyInfoDto
	{
		public StoreCurrencyInfoDto()
		{
			
		}

		public string CurrencyCode { get; set; }

		public string Count { get; set; }
	}
}

/*
 * Links a ProductId to a CurrencyCode and Price, plus a ProductIdCount, all held as strings.
 */
namespace Store.Model
{
	public class StoreProductCurrencyPriceDto
	{
		public StoreProductCurrencyPriceDto()
		{
			
		}
		public string ProductId { get; set; }

		public string CurrencyCode { get; set; }

		public string Price { get; set; }

		public string ProductIdCount { get; set; }
	}
}

/*
 * Describes one purchase row with UserId, ProductId, Device, CurrencyCode and Price, so Price has
 * no numeric type.
 */
namespace Store.Model
{
	public class StoreCountryPurchaseInfoDto
	{
		public StoreCountryPurchaseInfoDto()
		{
			
		}

		public string UserId { get; set; }

		public string ProductId { get; set; }

		public string Device { get; set; }

		public string CurrencyCode { get; set; }

		public string Price { get; set; }
	}
}

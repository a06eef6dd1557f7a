// Stands in for the app store's product record: a product id with its price and currency.
namespace Billing
{
	public class BillingProduct
	{
		public string Id;
		public string Price;
		public string CurrencyCode;
	}
}

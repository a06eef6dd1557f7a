/*
 * Bundles a TransactionReceipt string with its Price and CurrencyCode, all kept as strings.
 */
namespace Store.Model
{
	public class VerifyPayment
	{
		public VerifyPayment()
		{
			
		}

		public string TransactionReceipt { get; set; }
		public string Price { get; set; }
		public string CurrencyCode { get; set; }
	}
}

/*
 * Records one purchase with user and player ids, date, product, transaction, Amount and Error, so
 * PurchaseDate and Amount stay unparsed text.
 */
namespace Store.Model
{
	public class UserPurchasesDto
	{
		public UserPurchasesDto()
		{
			
		}

		public string UserId { get; set; }

		public string PlayerId { get; set; }

		public string PurchaseDate { get; set; }

		public string ProductId { get; set; }

		public string TransactionId { get; set; }

		public string Amount { get; set; }

		public string Error { get; set; }
	}
}

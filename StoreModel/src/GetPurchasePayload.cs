/*
 * Wraps a single ProductId string, with no other fields to set.
 */
namespace Store.Model
{
	public class GetPurchasePayload
	{
		public GetPurchasePayload()
		{
			
		}

		public string ProductId { get; set; }
	}
}

/*
 * Wraps a single Payload string, with no other fields to set.
 */
namespace Store.Model
{
	public class GetPurchasePayloadResponseDto
	{
		public GetPurchasePayloadResponseDto()
		{
			
		}

		public string Payload { get; set; }
	}
}

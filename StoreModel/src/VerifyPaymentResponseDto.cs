/*
 * Reports IsValid as a boolean together with a ProductId string.
 */
namespace Store.Model
{
	public class VerifyPaymentResponseDto
	{
		public VerifyPaymentResponseDto()
		{
			
		}

		public bool IsValid { get; set; }

		public string ProductId { get; set; }
	}
}

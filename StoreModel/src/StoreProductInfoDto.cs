/*
 * Pairs a ProductId with a Count string, and Initialize resets both.
 */
namespace Store.Model
{
	public class StoreProductInfoDto
	{
		public StoreProductInfoDto()
		{
			
		}
		public string ProductId { get; set; }

		public string Count { get; set; }

		/// <summary>
		/// Sets an empty ProductId and a Count of "0", so a reset record reads as zero.
		/// </summary>
		public void Initialize()
		{
			ProductId = string.Empty;
			Count = "0";
		}
	}
}

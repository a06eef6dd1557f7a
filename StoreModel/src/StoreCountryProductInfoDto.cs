/*
 * Pairs a ProductId with a ProductCount, both kept as strings.
 */
namespace Store.Model
{
	public class StoreCountryProductInfoDto
	{
		public StoreCountryProductInfoDto()
		{
			
		}

		public string ProductId { get; set; }

		public string ProductCount { get; set; }
	}
}

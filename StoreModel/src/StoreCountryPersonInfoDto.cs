/*
 * Pairs a UserId with a PersonCount, both kept as strings.
 */
namespace Store.Model
{
	public class StoreCountryPersonInfoDto
	{
		public StoreCountryPersonInfoDto()
		{
			
		}

		public string UserId { get; set; }

		public string PersonCount { get; set; }
	}
}

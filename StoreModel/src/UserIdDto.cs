/*
 * Wraps a single UserId string, with no other fields to set.
 */
namespace Store.Model
{
	public class UserIdDto
	{
		public UserIdDto()
		{
			
		}

		public string UserId { get; set; }
	}
}

/*
 * Nested map: each outer string key leads to an inner string-to-int count dictionary.
 */
using System.Collections.Generic;

namespace Store.Model
{
	public class UserEachCountryDto : Dictionary<string, Dictionary<string, int>>
	{
		public UserEachCountryDto()
		{
			
		}

	}
}

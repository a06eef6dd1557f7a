/*
 * Wraps a single Arpu value, kept as a string rather than a number.
 */
namespace Store.Model
{
	public class ArpuDto
	{
		public ArpuDto()
		{
			
		}

		public string Arpu { get; set; }
	}
}

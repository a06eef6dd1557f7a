/*
 * Carries a referring id and a device id as strings.
 */
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
	public class ReferredByLine 
	{
		public string ReferById { get; set; }

		public string DeviceId { get; set; }
	}
}

/*
 * Carries the number of spins as a single int.
 */
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
	public class RouletteSpin 
	{
		public int SpinTimes { get; set; }
	}
}

/*
 * Empty properties, used as the fallback when no type-specific properties can be built.
 */
using TelreVo.Game.Shared;

namespace TelreVo
{
	public class GimmickProps_NULL : GimmickProperties
	{
		public GimmickProps_NULL()
		{
		}
	}
}

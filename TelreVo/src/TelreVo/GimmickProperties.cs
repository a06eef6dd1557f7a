/*
 * Resolves gimmick properties to the class GimmickProps_ plus the id, trying GimmickProps_NULL
 * with the same json when that attempt returns null.
 */
using TelreVo.Game.Shared;

namespace TelreVo
{
	public abstract class GimmickProperties : EntityProperties
	{
		protected GimmickProperties()
		{
		}

		public static GimmickProperties Create(eGimmickId gimmickId, string json = null)
		{
			return CreateByType(gimmickId, json) ?? CreateByType(eGimmickId.NULL, json);
		}

		public static GimmickProperties CreateByType(eGimmickId gimmickId, string json)
		{
			var result = EntityProperties.CreateById(string.Format ("GimmickProps_{0}", gimmickId), json);
			return ((GimmickProperties)result);
		}
	}
}

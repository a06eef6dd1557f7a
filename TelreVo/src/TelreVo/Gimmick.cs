/*
 * Base for board gimmicks. Create builds the properties from a stage resource's id and json,
 * converts its slot index to a hex coordinate, then makes an instance of the class named Gimmick_
 * plus the id by reflection. Position and properties are set before Initialize, so subclasses can
 * read them there; any failure returns null.
 */
using System;
using System.Reflection;
using TelreVo.Game.Shared;

namespace TelreVo
{
	public abstract class Gimmick
	{
		protected Gimmick()
		{
		}

		public GimmickProperties Props { get; set; }

		public HexCoord Hc { get; set; }

		public static Gimmick Create(StageGimmickResource gimmickRes)
		{
			return CreateById(gimmickRes.Id, GimmickProperties.Create(gimmickRes.Id, gimmickRes.PropsJson), HexUtils.HexCoordFromIndex(gimmickRes.SlotIndex));
		}

		public static Gimmick CreateById(eGimmickId id, GimmickProperties props, HexCoord hc)
		{
			try
			{
				// Find gimmick implementation type
				string typeName = "TelreVo.Gimmick_" + id;
				var ret = (Gimmick)Activator.CreateInstance("Assembly-CSharp", typeName, true, BindingFlags.CreateInstance, null, null, null, null).Unwrap();
				ret.Hc = hc;
				ret.Props = props;
				// Set props
				ret.Initialize();
				return ret;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public virtual void Initialize()
		{
		}
	}
}

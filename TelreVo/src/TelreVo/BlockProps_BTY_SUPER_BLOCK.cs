/*
 * Block properties holding a damage multiplier that defaults to 20 and whose editor field is
 * bounded by 1 and float.MaxValue.
 */
namespace TelreVo
{
	public class BlockProps_BTY_SUPER_BLOCK : BlockProperties
	{
		public BlockProps_BTY_SUPER_BLOCK()
			: base()
		{
			DamageMultiplier = 20f;
		}

		[EditorFloat( "Damage Multiplier", 1f, float.MaxValue )]
		public float DamageMultiplier
		{
			get;
			set;
		}
	}
}

/*
 * Carries per-hit details alongside a damage event: attack group, source, hit position, bonus
 * damage amounts and block type.
 */
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
	public class DamageMetadata
	{
		public string Id;
		public Group AttackGroup { get; set; }
		public DamageSource Source;
        public int JetDamageCount { get; set; }
        public BlockDetonator Detonator { get; set; }
        public bool EnableDamageLabel { get; set; }
        public Vector3 HitPosition { get; set; }
		public float FirstHitBonusDamage;
		public float FollowOnBonusDamage;
		public float SnipeBlockBaseDamage;
        public BlockType BlockType { get; set; }
        public bool AllClearDamage;

		/// <summary>
		/// Damage labels default to on and the block type to NULL; every other member keeps its
		/// zero or null default.
		/// </summary>
		public DamageMetadata()
		{
            EnableDamageLabel = true;
            BlockType = BlockType.NULL;
        }
	}
}

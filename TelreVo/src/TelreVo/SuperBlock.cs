/*
 * Implements a hero block that cannot attack, swap, be dragged or be selected, and acts through
 * two hooks. Initialize subscribes OnGroupMatched to the stage logic's group-matched event, and
 * OnFree unsubscribes it. When a matched group contains this block, the handler moves the block to
 * the front of the group, makes its hero the squad leader and targets the live, visible,
 * damageable monsters. OnRemoved then deals the hero's attack power times the block's multiplier
 * to each non-immune monster and adds gimmick score.
 */
using UnityEngine;
using System.Collections.Generic;

using TelreVo.Game.Shared;

namespace TelreVo
{
    public class SuperBlock : HeroBlock
    {
	    private static Vector3 HeroScale = new Vector3(1.5f, 1.5f, 1f);
	    private static DamageMetadata HeroDamageMetadata = new DamageMetadata { Source = DamageSource.HERO };
        public GameObject superSign = null;

	    public SuperBlock() : base()
	    {
		    Type = BlockType.BTY_SUPER_BLOCK;
	    }

	    public override void Initialize(BlockId id, BlockProperties props)
	    {
		    // Flagged on the caller's props before base.Initialize, so the base setup receives the
		    // modified props.
		    props.isGimmick = true;

		    base.Initialize(id, props);
		    if (Hero.face != null)
			    Hero.face.transform.localScale = HeroScale;
		    Hero.SpawnSuperBlockDamageFx = true;

            EnableAttack = false;
            CanSwap = false;
            CanDrag = false;
            CanSelect = false;
            
            Stage.Current.Logic.GroupMatchedEvent += OnGroupMatched;
	    }

        public override void OnFree()
        {
            base.OnFree();

            Stage.Current.Logic.GroupMatchedEvent -= OnGroupMatched;
        }

        public override void OnRemoved(Group group, int blockIndex, int subBlockIndex)
	    {
		    AudioUtils.FireCustomEvent("SuperBlockAttackHit");

		    // Hero is read into a local before base.OnRemoved runs, and the later lines use that
		    // local.
		    var hero = Hero;

            base.OnRemoved(group, blockIndex, subBlockIndex);

		    hero.additionalAttackAudio = "SuperBlockAttackHit";

		    // The 'as' cast gives null if Props is not the super-block type.
		    var p = Props as BlockProps_BTY_SUPER_BLOCK;
		    // For example, attackPower 10 and DamageMultiplier 3 give 30 damage to each non-immune
		    // monster.
		    var dmg = hero.LevelProps.attackPower * p.DamageMultiplier;
		    var stage = Stage.Current;
		    for (var i = 0; i < stage.Monsters.Count; i++)
		    {
			    var m = stage.Monsters[i];
			    if (m.IsImmune())
			    {
				    continue;
			    }
			    m.OnDamage(hero, dmg, Position, HeroDamageMetadata);
		    }

		    Stage.Current.AddGimmickScore(eGimmickId.BTY_GMK_SUPER_BLOCK);
	    }

        bool OnGroupMatched(Group group)
        {
            var info = group.blocks.Find(b => b.block == this);

            // The event fires for every matched group, so groups without this block are left
            // untouched.
            if (info == null) {
                return true;
            }

            AudioUtils.FireCustomEvent("SuperBlockBreak");

            group.SquadLeader = Hero;

            // Moving the entry to index 0 puts this block first in the group's list.
            group.blocks.Remove(info);
            group.blocks.Insert(0, info);

            Stage stage = Stage.Current;

            // Unsubscribing here keeps later matches from running the handler again; the second
            // removal in OnFree is then a no-op for the event.
            stage.Logic.GroupMatchedEvent -= OnGroupMatched;

            var monsters = stage.Monsters;
            // Replaces any earlier target list, sized to the monster count.
            group.Targets = new List<StageCharacter>(monsters.Count);
            for (int i = 0; i < monsters.Count; ++i)
            {
                var m = monsters[i];
                if (!m.IsDead && !m.IsCollected && m.TakeDamageEnabled && !m.IsHidden)
                {
                    group.Targets.Add(m);
                }
            }

            return true;
        }
    }
}

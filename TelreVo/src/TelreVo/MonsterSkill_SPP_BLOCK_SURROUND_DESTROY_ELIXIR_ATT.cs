/*
 * Makes the monster hop in place and, on landing, destroy the blocks in the slots around it.
 * Activate records the starting position and freezes the monster with damage off. Tick raises the
 * monster along an arc for half a second. Once t reaches 1, Tick puts the monster back on the
 * start point, restores movement and damage, and calls DestroyBlocks. Radius and time reduction
 * come from the level parameters.
 */
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    /// <summary>
    /// ELIXIR_ATT immediately
    /// BLOCK_JUMP in place on activation
    /// BLOCK_SURROUND_DESTROY when landing
    /// </summary>
    public class MonsterSkill_SPP_BLOCK_SURROUND_DESTROY_ELIXIR_ATT : MonsterSkill
    {
        private const float MaxSpeed = 2f;
        private const float MaxHeight = 200f;

        private int radius;
        private float timeReduction;
        private float t;
        private Vector3 blockPos;

        public MonsterSkill_SPP_BLOCK_SURROUND_DESTROY_ELIXIR_ATT() : base()
        {
        }

        public override void Initialize(StageMonster monster)
        {
            base.Initialize(monster);

            SkillLevelProperties levelProps = Props.LevelProps[monster.skillLevel];
            radius = levelProps.Params[0].GetInt();
            timeReduction = levelProps.Params[1].GetFloat();
        }

        public override void OnMonsterKilled(DamageMetadata meta)
        {
            base.OnMonsterKilled(meta);
            IsActive = false;
        }

        public override void Activate()
        {
            base.Activate();

            InitializeJump();
        }

        public override void Tick(float dt)
        {
            if (!IsActive)
                return;
            
            base.Tick(dt);

            // MaxSpeed 2 finishes the hop in 0.5 s. The height peaks at t = 0.5 with 200 * 4 *
            // 0.25 = 200.
            t += MaxSpeed * dt;
            if (t >= 1f)
            {
                IsActive = false;
                Monster.Position = blockPos;
                Monster.SetMovementActive(true);
                Monster.faceAnimator.enabled = !Monster.isBoss;
                Monster.ParentBlock = null;
                Monster.TakeDamageEnabled = true;
                DestroyBlocks();
            }
            else
            {
                float posY = MaxHeight * 4f * (-t * t + t);

                // Only y changes, so the monster lands exactly where it took off.
                Vector3 newPos = blockPos;
                newPos.y += posY;
                Monster.Position = newPos;
            }
        }

        private void InitializeJump()
        {
            blockPos = Monster.Position;
            t = 0f;
            Monster.SetMovementActive(false);
            Monster.faceAnimator.enabled = false;
            Monster.ParentBlock = null;
            Monster.TakeDamageEnabled = false;
        }

        private void DestroyBlocks()
        {
            // Fills the tmpSlots list shared through MonsterSkill, which the loop below reads.
            UpdateAuxSlotsWithinRadius(1, radius, false);
            // With no slots found there is no central blast or camera shake either.
            if (tmpSlots.Count == 0)
                return;

            for (int i = 0; i < tmpSlots.Count; ++i)
            {
                Slot slot = tmpSlots[i];
                DestroyBlock(slot, timeReduction);

                Vector3 pos = slot.Position;
                pos.z = UIDepthDefinition.StageElements;
                Transform fx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombSplode, pos, null, null).transform;
                fx.localScale = Vector3.one;
            }

            Vector3 monsterPos = Monster.Position;
            // The central blast uses BlockGlow depth rather than the StageElements depth of the
            // per-slot blasts.
            monsterPos.z = UIDepthDefinition.BlockGlow;
            Transform monsterFx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombSplode, monsterPos, null, null).transform;
            // The central blast grows with the radius: scale 1 at radius 1, 1.75 at radius 2, 2.5
            // at radius 3.
            monsterFx.localScale = Vector3.one * (1f + (radius - 1) * 0.75f);
            BoardVfx.Instance.cameraShake.Shake(10f, 0.5f);
        }
    }
}

/*
 * Gives the monster a chance to jump to another board slot that holds a block, and destroys that
 * block when it lands. Initialize reads the chance and time reduction from the level parameters
 * and caches the shadow's local position. Activate rolls the chance, and on success InitializeJump
 * picks the target and freezes the monster. Tick then moves the monster along an arc and, on
 * landing, restores it and calls DestroyBlock. Death during the jump stops the arc and puts the
 * shadow back.
 */
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    /// <summary>
    /// BLOCK_JUMP to another slot
    /// IN_PLACE when jumping to new slot
    /// BLOCK_DESTROY after jump
    /// </summary>
    public class MonsterSkill_SPP_BLOCK_JUMP_DESTROY : MonsterSkill
    {
        private const float MaxSpeed = 2f;
        private const float MaxHeight = 400f;

        /// <summary>
        /// Chance from 0 to 1, so a level parameter of 30 becomes 0.3. It stays 0 when the
        /// properties or the level list are missing.
        /// </summary>
        private float activateProbability;
        private float timeReduction;
        private Vector3 fromPos, toPos;
        /// <summary>
        /// Resting local position of the shadow. It is restored on landing and on death because the
        /// jump moves the shadow in world space.
        /// </summary>
        private Vector3 shadowLocalPos;
        private Transform cachedShadowTransform;
        private float t;

        public MonsterSkill_SPP_BLOCK_JUMP_DESTROY() : base()
        {
        }

        public override void Initialize(StageMonster monster)
        {
            base.Initialize(monster);

            cachedShadowTransform = monster.shadow.transform;
            shadowLocalPos = cachedShadowTransform.localPosition;

            if (Props != null && null != Props.LevelProps)
            {
                SkillLevelProperties levelProps = Props.LevelProps[monster.skillLevel];
                activateProbability = levelProps.Params[0].GetFloat() / 100f;
                timeReduction = levelProps.Params[1].GetFloat();
            }
        }

        public override void OnMonsterKilled(DamageMetadata meta)
        {
            base.OnMonsterKilled(meta);
            IsActive = false;
            cachedShadowTransform.localPosition = shadowLocalPos;
        }

        public override void Activate()
        {
            base.Activate();

            // NextDouble is in [0, 1), so with a chance of 0.3 the jump starts when the draw is at
            // most 0.3. Otherwise the skill ends at once.
            if (activateProbability >= (float)Stage.Current.Rand.Rand.NextDouble())
                InitializeJump();
            else
                IsActive = false;
        }

        public override void Tick(float dt)
        {
            if (!IsActive)
                return;
            
            base.Tick(dt);

            // With MaxSpeed 2, t goes from 0 to 1 over half a second of ticks.
            t += MaxSpeed * dt;
            if (t >= 1f)
            {
                IsActive = false;
                Monster.Position = toPos;
                cachedShadowTransform.localPosition = shadowLocalPos;
                Monster.SetMovementActive(true);
                Monster.faceAnimator.enabled = !Monster.isBoss;
                Monster.ParentBlock = null;
                Monster.TakeDamageEnabled = true;
                DestroyBlock();
            }
            else
            {
                // Parabola 4h(t - t²): it is 0 at both ends and MaxHeight at t = 0.5, for example
                // 400 * 4 * 0.25 = 400.
                float posY = MaxHeight * 4f * (-t * t + t);
                Vector3 newPos = Vector3.Lerp(fromPos, toPos, t);
                // The shadow follows the ground-level path, and only the monster gets the height
                // offset.
                Vector3 shadowPos = newPos;
                newPos.y += posY;

                Monster.Position = newPos;
                cachedShadowTransform.position = shadowPos;
            }
        }

        private void InitializeJump()
        {
            Slot slot = Stage.Current.Logic.FindAvailableElementSlot(false, false);
            // Without a target slot that holds a block there is nothing to land on or destroy, so
            // the skill ends.
            if (null == slot || null == slot.block)
            {
                IsActive = false;
                return;
            }

            fromPos = Monster.Position;
            toPos = slot.Position;
            toPos.z = Monster.Position.z;

            t = 0f;
            Monster.SetMovementActive(false);
            Monster.faceAnimator.enabled = false;
            Monster.ParentBlock = null;
            // Damage stays off for the whole flight and is turned back on at landing.
            Monster.TakeDamageEnabled = false;
        }

        private void DestroyBlock()
        {
            // Get the slot that we moved onto
            Slot slot = Stage.Current.Board.GetSlot(HexUtils.WorldToHex((Vector2)Monster.Position));
            DestroyBlock(slot, timeReduction);

            Vector3 pos = slot.Position;
            pos.z = UIDepthDefinition.StageElements;
            Transform fx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombSplode, pos, null, null).transform;
            fx.localScale = Vector3.one;

            BoardVfx.Instance.cameraShake.Shake(10f, 0.5f);
        }
    }
}

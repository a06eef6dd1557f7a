/*
 * Speeds the monster up and makes it destroy hero blocks under it, up to a per-level count.
 * Activate sets the count and triples the movement time multiplier. Each Tick keeps the movement
 * from idling and tries to destroy the block at the monster's current hex. The skill ends and the
 * multiplier returns to 1 once the count runs out, and death resets the count and multiplier as
 * well.
 */
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    /// <summary>
    /// ELIXIR_ATT immediately
    /// BLOCK_MOVE_TARGET up to a maximum number of blocks
    /// BLOCK_DESTROY each tile
    /// </summary>
    public class MonsterSkill_SPP_BLOCK_MOVE_TARGET_DESTROY_ELIXIR_ATT : MonsterSkill
    {
        private int maxBlocks;
        private float timeReduction;
        private int numBlocksLeft;

        public MonsterSkill_SPP_BLOCK_MOVE_TARGET_DESTROY_ELIXIR_ATT() : base()
        {
        }

        public override void Initialize(StageMonster monster)
        {
            base.Initialize(monster);
            SkillLevelProperties levelProps = Props.LevelProps[monster.skillLevel];

            maxBlocks = levelProps.Params[0].GetInt();
            timeReduction = levelProps.Params[1].GetFloat();
            numBlocksLeft = 0;
        }

        public override void OnMonsterKilled(DamageMetadata meta)
        {
            base.OnMonsterKilled(meta);
            IsActive = false;
            numBlocksLeft = 0;

            if (null != Monster && null != Monster.movement)
                Monster.movement.TimeMultiplier = 1f;
        }

        public override void Activate()
        {
            base.Activate();

            // Only blocks actually destroyed use up this count, so ticks spent over empty, locked
            // or non-hero slots don't reduce it.
            numBlocksLeft = maxBlocks;
            IsActive = true;

            if (null != Monster && null != Monster.movement)
                Monster.movement.TimeMultiplier = 3f;
        }

        public override void Tick(float dt)
        {
            base.Tick(dt);

            if (!IsActive)
                return;

            // Set on every active tick so the movement keeps going instead of idling while blocks
            // remain.
            if (null != Monster && null != Monster.movement)
                Monster.movement.CancelIdle = true;

            DestroyBlock();
            if (numBlocksLeft <= 0)
            {
                IsActive = false;

                if (null != Monster && null != Monster.movement)
                    Monster.movement.TimeMultiplier = 1f;
            }
        }

        private void DestroyBlock()
        {
            HexCoord hexIndex = HexUtils.WorldToHex((Vector2)Monster.Position);

            // Get the slot that the monster is now on, then we deactivate the block on that slot
            var slot = Stage.Current.Board.GetSlot(hexIndex);
            // Skips anything that can't be destroyed: a missing or locked slot, no block, a block
            // still moving into place, a non-hero block or a locked block.
            if (null == slot || slot.isLocked || null == slot.block || !slot.block.IsInPlace || slot.block.Type != BlockType.BTY_HERO || slot.block.IsLocked)
                return;

            // kill
            DestroyBlock(slot, timeReduction);
            numBlocksLeft--;

            // vfx
            Vector3 pos = slot.Position;
            pos.z = UIDepthDefinition.StageElements;
            Transform fx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombSplode, pos, null, null).transform;
            fx.localScale = Vector3.one * 1f;
            BoardVfx.Instance.cameraShake.Shake(10f, 0.5f);
        }
    }
}

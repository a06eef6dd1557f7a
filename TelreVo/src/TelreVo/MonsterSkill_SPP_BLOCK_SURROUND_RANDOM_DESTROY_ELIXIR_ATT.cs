/*
 * Pulls up to a per-level number of random blocks from around the monster, flies them to it and
 * destroys them when it lands from a short hop. Each Tick runs GrabBlock, DestroyBlocks,
 * UpdateFlyingBlocks and UpdateJump in that order. The skill stays active while blocks are in
 * flight or more can still be grabbed, and the monster is immobile and immune to damage for that
 * time. In-flight blocks live in a fixed array whose first numBlocks entries are in use. Their
 * source slots stay locked until the block is destroyed, and death destroys all of them and
 * unlocks the slots.
 */
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    /// <summary>
    /// ELIXIR_ATT immediately
    /// BLOCK_SURROUND_RANDOM_DESTROY
    /// </summary>
    public class MonsterSkill_SPP_BLOCK_SURROUND_RANDOM_DESTROY_ELIXIR_ATT : MonsterSkill
    {
        private const float JumpDuration = 0.4f;
        private const float JumpHeight = 200f;
        /// <summary>
        /// Flight speed in world units per second, so a block 400 units away arrives in 0.2 s.
        /// </summary>
        private static float Speed = 2000f;

        private class FlyingBlock
        {
            public Vector3 fromPos;
            public Block block;
            public Slot slot;
            public Timer timer;
        }

        private int maxBlockCount;
        private int blockCount;
        private int radius;
        private float timeReduction;
        private float delayTimer, maxDelay;
        private Vector3 blockPos;
        private Timer jumpTimer;
        private FlyingBlock[] blocks;
        private int numBlocks;

        public MonsterSkill_SPP_BLOCK_SURROUND_RANDOM_DESTROY_ELIXIR_ATT() : base()
        {
        }

        public override void Initialize(StageMonster monster)
        {
            base.Initialize(monster);

            SkillLevelProperties levelProps = Props.LevelProps[monster.skillLevel];
            maxBlockCount = levelProps.Params[0].GetInt();
            radius = levelProps.Params[1].GetInt();
            timeReduction = levelProps.Params[2].GetFloat();
            delayTimer = 0f;
            maxDelay = 0f;
            blockCount = 0;

            numBlocks = 0;
            // Entries are created once here and reused on every activation, so grabbing a block
            // allocates nothing.
            blocks = new FlyingBlock[maxBlockCount];
            for (int i = 0; i < maxBlockCount; ++i)
                blocks[i] = new FlyingBlock();
        }

        public override void OnMonsterKilled(DamageMetadata meta)
        {
            base.OnMonsterKilled(meta);
            IsActive = false;

            // Clear group
            for (int i = 0; i < numBlocks; ++i)
            {
                // Blocks caught in flight are still destroyed and their slots unlocked, so none
                // stay detached from the board.
                DestroyBlock(blocks[i].block, timeReduction);
                blocks[i].slot.isLocked = false;
                blocks[i].block = null;
            }
            numBlocks = 0;
        }

        public override void Activate()
        {
            base.Activate();

            blockCount = 0;
            numBlocks = 0;
            delayTimer = 0f;
        }

        public override void Tick(float dt)
        {
            if (!IsActive)
                return;

            GrabBlock(dt);
            DestroyBlocks();
            UpdateFlyingBlocks(dt);
            UpdateJump(dt);

            // Stays active until every block is grabbed and every grabbed block is destroyed.
            IsActive = numBlocks != 0 || blockCount < maxBlockCount;

            Monster.TakeDamageEnabled = !IsActive;
            Monster.SetMovementActive(!IsActive);
        }

        private void GrabBlock(float dt)
        {
            if (blockCount >= maxBlockCount)
                return;

            delayTimer -= dt;
            if (delayTimer > 0f)
                return;

            // maxDelay is 0, so one block is grabbed per Tick while slots are found.
            delayTimer = maxDelay;

            // Get a slot to grab blocks from
            Slot slot = FindAvailableSlot();
            if (null == slot)
                return;

            blockCount++;

            // Grab the block then queue it
            Block block = slot.block;
            // Detaches the block from its slot and locks the slot until the block is destroyed or
            // the monster dies.
            block.Slot = null;
            slot.block = null;
            slot.isLocked = true;
            block.SetConnections(0);
            block.EnableGlow(true);

            Vector3 pos = block.Position;
            pos.z = UIDepthDefinition.StageElements;
            FlyingBlock item = blocks[numBlocks++];
            item.fromPos = pos;
            item.block = block;
            item.slot = slot;
            // Flight time scales with distance: 600 units gives 600 / 2000 = 0.3 s.
            item.timer.Set(Vector3.Distance(Monster.Position, pos) / Speed);
        }

        private void UpdateFlyingBlocks(float dt)
        {
            // Update flying blocks
            for (int i = numBlocks - 1; i >= 0; --i)
            {
                FlyingBlock item = blocks[i];
                Block block = item.block;

                item.timer.Update(dt);

                // While a hop runs, blocks head for the take-off point rather than the raised
                // monster.
                Vector3 toPos = jumpTimer.IsFinished ? Monster.Position : blockPos;
                toPos.z = UIDepthDefinition.StageElements;

                block.Position = Vector3.Lerp(item.fromPos, toPos, item.timer.Normalized());

                if (item.timer.IsFinished == false)
                    continue;

                // Each arrival starts a hop, but InitializeJump ignores calls while one is
                // running, so several arrivals share one hop.
                InitializeJump(JumpDuration);
            }
        }

        private void DestroyBlocks()
        {
            bool played = false;
            // The loop runs backwards so it stays valid after ReleaseItem. ReleaseItem swaps the
            // last live entry into index i, and the loop has already visited that entry.
            for (int i = numBlocks - 1; i >= 0; --i)
            {
                FlyingBlock item = blocks[i];
                if (false == item.timer.IsFinished)
                    continue;

                // Arrived blocks wait until the hop lands, so they are destroyed on landing.
                if (false == jumpTimer.IsFinished)
                    continue;

                Slot slot = item.slot;
                DestroyBlock(item.block, timeReduction);
                slot.isLocked = false;
                ReleaseItem(i);
                played = true;
            }

            // One blast plays at the monster, however many blocks were destroyed this Tick.
            if (played)
            {
                Vector3 pos = Monster.Position;
                pos.z = UIDepthDefinition.StageElements;
                Transform fx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombSplode, pos, null, null).transform;
                fx.localScale = Vector3.one;
            }
        }

        private Slot FindAvailableSlot()
        {
            // Get a group of available slots nearby aux
            UpdateAuxSlotsWithinRadius(1, radius, false);
            if (tmpSlots.Count == 0)
                return null;

            int randomIndex = Stage.Current.Rand.RangeInt(0, tmpSlots.Count);
            return MonsterSkill.tmpSlots[randomIndex];
        }

        private void ReleaseItem(int index)
        {
            FlyingBlock item = blocks[index];
            // Swap-remove: with numBlocks 3, releasing index 0 moves entry 2 into index 0 and
            // parks the released entry at index 2 for reuse, leaving numBlocks at 2.
            blocks[index] = blocks[--numBlocks];
            blocks[numBlocks] = item;
        }

        private void InitializeJump(float duration)
        {
            // A running hop is never restarted or extended.
            if (jumpTimer.IsFinished == false)
                return;

            blockPos = Monster.Position;
            jumpTimer.Set(duration);
            Monster.SetMovementActive(false);
            Monster.faceAnimator.enabled = false;
            Monster.ParentBlock = null;
            Monster.TakeDamageEnabled = false;
        }

        private void UpdateJump(float dt)
        {
            if (jumpTimer.IsFinished || !jumpTimer.IsEnabled)
                return;
            
            jumpTimer.Update(dt);

            if (jumpTimer.IsFinished)
            {
                Monster.Position = blockPos;
                Monster.faceAnimator.enabled = !Monster.isBoss;
            }
            else
            {
                float t = jumpTimer.Normalized();
                // Same parabola as the other jumps: the peak is JumpHeight 200 at the middle of
                // the 0.4 s hop.
                float posY = JumpHeight * 4f * (-t * t + t);
                Vector3 newPos = blockPos;
                newPos.y += posY;
                Monster.Position = newPos;
            }
        }
    }
}

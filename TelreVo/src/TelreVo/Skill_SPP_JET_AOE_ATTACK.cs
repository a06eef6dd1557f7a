/*
 * Activate picks the target slots and resets the progress counters, and Tick then works through
 * them as a timed sequence. Each time delayTimer runs out, Tick readies the detonatable blocks
 * within radius of the next target, shows a bomb whose sprite depends on the radius, and starts a
 * circle detonation there. After the last target, delayToExit counts down and then ends the skill.
 * targetSlots, completeCount, delayTimer and delayToExit carry the sequence from one tick to the
 * next.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using TelreVo.Game.Shared;

using System.Linq;

namespace TelreVo
{
    /// <summary>
    /// Drops a bomb on several random enemies, one every half second, each blasting a hex radius.
    /// </summary>
    public class Skill_SPP_JET_AOE_ATTACK : Skill
    {
        /// <summary>
        /// Spaces the bombs apart and also sets the wait after the last one, so three targets give
        /// bombs about 0.5, 1.0 and 1.5 s apart and an exit about 0.5 s after the last.
        /// </summary>
        const float DelayBetweenBlocks = 0.5f;

        int count;
        int completeCount;
        /// <summary>
        /// Hex distance used for the neighbour lookup and the detonator, and it also picks the bomb
        /// sprite.
        /// </summary>
        int radius;
        /// <summary>
        /// While this is positive, Tick only counts it down and then deactivates, so no further
        /// bomb is placed.
        /// </summary>
        float delayToExit;
        /// <summary>
        /// The first bomb lands one delay after activation.
        /// </summary>
        float delayTimer = DelayBetweenBlocks;

        BombBlock bombTemplate;

        /// <summary>
        /// Filled by Activate, and completeCount is the index of the next slot to bomb.
        /// </summary>
        List<Slot> targetSlots = new List<Slot>();

        public Skill_SPP_JET_AOE_ATTACK(SkillProperties props, int level) : base (props, level)
        {
            bombTemplate = BlockPool.Instance.FindTemplate(BlockType.BTY_BOMB) as BombBlock;
        }

        public override void Tick(float dt)
        {
            base.Tick(dt);
            
            if (delayToExit > 0)
            {
                delayToExit -= dt;
                if (delayToExit <= 0)
                    Deactivate();

                return;
            }

            // This also covers the case where Activate found no target at all, so the exit wait
            // starts without any bomb.
            if (completeCount >= targetSlots.Count)
            {
                delayToExit = DelayBetweenBlocks;
                return;
            }

            if (delayTimer > 0)
            {
                delayTimer -= dt;
                return;
            }
            delayTimer = DelayBetweenBlocks;

            // The check above ensures a target remains at this index.
            var neighbours = HexUtils.GetNeighbours(targetSlots[completeCount].hc, radius);
            for (var n = 0; n < neighbours.Count; ++n)
            {
                var slot = Stage.Current.Board.GetSlot(neighbours[n]);

                if (null == slot || slot.isLocked)
                    continue;

                if (null == slot.block)
                    continue;

                if (null == slot.block.gameObject)
                    continue;


                if (slot.block.CanDetonate == false)
                    continue;

                // Each affected block is detached from its neighbours, drawn at the skill effect
                // depth, and shaken, with a glow parented to its sprite so the glow follows the
                // shake.
                slot.block.SetConnections((int)eHexDirection.NONE);
                slot.block.transform.position += Vector3.forward * UIDepthDefinition.SkillScreenVfx;
                slot.block.BombGlow = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombGlow, slot.block.Position + Vector3.forward * UIDepthDefinition.BombGlow, null, null);
                slot.block.BombGlow.transform.parent = slot.block.sprite.transform;
                slot.block.EnableShake(true, 5f, -1f);


            }

            var pos = targetSlots[completeCount].Position;
            pos.z += UIDepthDefinition.SkillScreenVfx;
            var vfx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombAppear, pos);
            SpriteRenderer sr = null;
            // Radius 1 uses bomb sprite 0, 2 uses 2, 3 uses 3, and anything else uses 4.
            switch (radius)
            {
                case 1:
                    sr = bombTemplate.bombs[0];
                    break;

                case 2:
                    sr = bombTemplate.bombs[2];
                    break;

                case 3:
                    sr = bombTemplate.bombs[3];
                    break;

                default:
                    sr = bombTemplate.bombs[4];
                    break;
            }

            // If the pooled effect already has a sprite renderer child, that child is re-skinned;
            // otherwise the chosen bomb object is spawned under the effect.
            var childSR = vfx.GetComponentInChildrenFast<SpriteRenderer>();
            if (childSR != null)
            {
                childSR.sprite = sr.sprite;
            }
            else
            {
                ObjectPool.Instance.SpawnObject(sr.gameObject, pos, vfx.transform);
            }

            var detonator = new BombDetonator() 
            {
                pattern = BlockDetonator.Pattern.Circle,
                radius = radius
            };
            // The blast is delayed by one interval, so it lands about when the next bomb appears.
            detonator.Detonate(targetSlots[completeCount], DelayBetweenBlocks);
            
            completeCount++;
            if (completeCount >= targetSlots.Count)
            {
                // Waits one more delay after the last bomb so its blast finishes before
                // deactivating.
                delayToExit = DelayBetweenBlocks;
            }
        }

        public override void Activate(int rank, HexCoord lastBlockHc)
        {
            // A second activation while this one runs is ignored, which keeps the current targets
            // and counters.
            if (IsActive)
                return;

            targetSlots.Clear();

            base.Activate(rank, lastBlockHc);
            count = GetParam(rank, 0).GetInt();
            radius = GetParam(rank, 1).GetInt();

            var enemies = new List<StageMonster>(Stage.Current.Monsters);
            // Picks random enemies without repeats by removing each pick; dead, unplaced or locked
            // ones are skipped.
            for (var s = enemies.Count - 1; s >= 0; --s)
            {
                // The integer Range excludes its upper bound, so idx always falls inside the
                // shrinking list, and the loop runs once per original enemy.
                var idx = UnityEngine.Random.Range(0, enemies.Count);
                var enemy = enemies[idx];

                enemies.Remove(enemy);

                if (enemy.IsDead || null == enemy.ParentBlock || null == enemy.ParentBlock.Slot || enemy.ParentBlock.Slot.isLocked)
                    continue;

                targetSlots.Add(enemy.ParentBlock.Slot);
                if (targetSlots.Count >= count)
                    break;
            }

            // Too few enemies are made up with random occupied slots; these picks are not removed,
            // so a slot can repeat.
            if (targetSlots.Count < count)
            {
                var allSlots = new List<Slot>(Stage.Current.Board.Slots);
                // The loop runs only Count times, so a board with few occupied slots can still
                // leave fewer targets than count.
                for (var s = allSlots.Count - 1; s >= 0; --s)
                {
                    var idx = UnityEngine.Random.Range(0, allSlots.Count);
                    var slot = allSlots[idx];

                    if (null == slot || slot.isLocked || null == slot.block)
                        continue;

                    targetSlots.Add(slot);
                    if (targetSlots.Count >= count)
                        break;
                }
            }

            // These are reset only after the targets are chosen, so Tick starts at the first
            // target and not in the exit phase.
            completeCount = 0;
            delayToExit = 0;
        }
    }
}

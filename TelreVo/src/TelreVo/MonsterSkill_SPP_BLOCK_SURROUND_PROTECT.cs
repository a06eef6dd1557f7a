/*
 * Keeps the monster immune to damage, shown by a half-transparent gray face, until a block next to
 * the block it sits on is removed. Initialize applies the protection and subscribes to the board's
 * block-removed event. Shutdown unsubscribes, so the two stay paired.
 */
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    /// <summary>
    /// PROTECTED until a block next to the monster's block is removed
    /// </summary>
    public class MonsterSkill_SPP_BLOCK_SURROUND_PROTECT : MonsterSkill
    {
        public MonsterSkill_SPP_BLOCK_SURROUND_PROTECT() : base()
        {
        }

        public override void Initialize(StageMonster monster)
        {
            base.Initialize(monster);
            Activate();
            Stage.Current.Logic.BlockRemovedEvent += OnBlockRemoved;
        }

        public override void Shutdown()
        {
            base.Shutdown();
            Stage.Current.Logic.BlockRemovedEvent -= OnBlockRemoved;
        }

        public override void Activate()
        {
            base.Activate();

            Monster.TakeDamageEnabled = false;
            Color color = Color.gray;
            color.a = 0.5f;
            Monster.face.color = color;
        }

        /// <summary>
        /// There is nothing to update per frame. Only OnBlockRemoved ends the protection.
        /// </summary>
        public override void Tick(float dt)
        {
        }

        private void OnBlockRemoved(Group group, Block block, DamageMetadata meta)
        {
            if (!IsActive || IsDisabled)
                return;

            bool foundNear = false;
            Block mainBlock = Monster.ParentBlock;
            // A parent block with children is checked child by child, and any one neighbour of the
            // removed block is enough.
            if (null == mainBlock.ChildBlocks)
            {
                foundNear = AreBlocksNeighbours(mainBlock, block);
            }
            else
            {
                foreach (Block childBlock in mainBlock.ChildBlocks)
                {
                    if (!AreBlocksNeighbours(childBlock, block))
                        continue;
                    
                    foundNear = true;
                    break;
                }
            }

            if (!foundNear)
                return;

            Monster.TakeDamageEnabled = true;
            Monster.face.color = Color.white;
            // Protection ends here until Activate runs again.
            IsActive = false;
        }

        private bool AreBlocksNeighbours(Block l, Block r)
        {
            // Compares squared distances, so no square root is needed.
            return (l.Position - r.Position).sqrMagnitude <= HexUtils.SqrWorldNeighbourDistance;
        }
    }
}

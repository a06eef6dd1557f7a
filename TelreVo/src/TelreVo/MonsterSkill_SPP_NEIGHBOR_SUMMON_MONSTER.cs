/*
 * Listens to the stage's block-removal event and, while active, checks whether the removed block
 * lies within neighbour distance of the monster's parent block or any of that block's children; if
 * so, it deactivates itself and calls SpawnMonster. Nothing happens while eight or more stage
 * monsters are alive or when the monster has no parent block. FindAvailableSlot returns a random
 * unlocked slot in a valid row whose block is absent or a hero block.
 */
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo {
    public class MonsterSkill_SPP_NEIGHBOR_SUMMON_MONSTER : MonsterSkill {
        private const int MaxMonsterCount = 8;

        //===========================================================================
        private static int[] slotIndices = new int[HexUtils.Columns * HexUtils.MaxRows];

        //===========================================================================

        public override void Initialize(StageMonster monster) {
            base.Initialize(monster);

            // The handler is removed in Shutdown; without that, the stage event would keep calling
            // this skill after shutdown.
            Stage.Current.Logic.BlockRemovedEvent += OnBlockRemoved;
        }

        public override void Shutdown() {
            base.Shutdown();

            Stage.Current.Logic.BlockRemovedEvent -= OnBlockRemoved;
        }

        public override void Activate() {
            base.Activate();
        }

        public override void Tick(float dt) {

        }

        private void OnBlockRemoved(Group group, Block block, DamageMetadata meta) {

            if (!IsActive || IsDisabled) {
                return;
            }

            // 최대 8기
            if (GetAliveMonsterCount() >= MaxMonsterCount) {
                return;
            }

            if (null == Monster || null == Monster.ParentBlock) {
                return;
            }

            bool isNeighbour = false;
            Block myGroup = Monster.ParentBlock;
            // A parent block without children is tested directly; otherwise a match with any one
            // child is enough.
            if (myGroup.ChildBlocks == null) {
                isNeighbour = AreBlocksNeighbours(myGroup, block);
            } else {
                foreach (Block child in myGroup.ChildBlocks) {
                    if (AreBlocksNeighbours(child, block)) {
                        isNeighbour = true;
                        break;
                    }
                }
            }

            // 몬스터 블럭 주변에서 터지지 않은 경우
            if (!isNeighbour) {
                return;
            }

            IsActive = false;
            SpawnMonster();
        }


        private bool AreBlocksNeighbours(Block l, Block r) {
            // Compares squared distances to avoid a square root, using the squared threshold from
            // HexUtils.
            return (l.Position - r.Position).sqrMagnitude <= HexUtils.SqrWorldNeighbourDistance;
        }

        private void SpawnMonster() {

            
        }

        private Slot FindAvailableSlot() {
            Board board = Stage.Current.Board;

            StageUtils.GetShuffledIndices(Stage.Current, 0, ref slotIndices);
            for (int i = 0; i < slotIndices.Length; ++i) {
                var slot = board.Slots[slotIndices[i]];
                // Slots whose row is not below NumRows for their column are skipped.
                var totalRows = HexUtils.NumRows(slot.hc.q);

                if ((slot.hc.r < totalRows && !slot.isLocked)) {

                    Block block = slot.block;
                    // 장물, 아이템, 벽돌... 으로 뚫지 못하는 것들은 제외
                    if (block != null && block.Type != BlockType.BTY_HERO) {
                        continue;
                    }
                    return slot;
                }
            }

            return null;
        }

        private int GetAliveMonsterCount() { 
            int count = 0;
            // Counts every monster in Stage.Current.Monsters that is not dead.
            foreach (StageMonster monster in Stage.Current.Monsters) {
                if (!monster.IsDead) {
                    count++;
                }
            }

            return count;
        }
    }
}

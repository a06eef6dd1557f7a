/*
 * On activation, charges for one second while the monster shakes, then throws a single block of
 * the configured type and id in an arc to a random eligible slot and deactivates. Eligible slots
 * exclude locked slots, locked or non-hero blocks, the monster's hex and its ring, and slots taken
 * by monster movement or by any monster. On landing, the projectile's ToBlock is freed and its
 * ReplacementBlock is placed in the slot.
 */
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo {
    public class MonsterSkill_SPP_SPIT_BLOCK : MonsterSkill {
        enum State {
            Charge,
            Spit,
        }

        private const float ChargeDuration = 1;
        private State state;
        private BlockType blockType;
        private BlockId blockId;
        private Timer timer;

        public override void OnCreate(StageMonster monster, SkillProperties props, int level) {
            base.OnCreate(monster, props, level);

            SkillLevelProperties skillLv = Props.LevelProps[monster.skillLevel];
            // Params[0] and Params[1] give the block type and id, with "NULL" passed to GetEnum as
            // its fallback text.
            blockType = skillLv.Params[0].GetEnum<BlockType>("NULL");
            blockId = skillLv.Params[1].GetEnum<BlockId>("NULL");
        }

        public override void Activate() {
            base.Activate();
             
            // Setting the timer on each activation gives a fresh one-second charge.
            timer.Set(ChargeDuration);
            state = State.Charge;
            AudioUtils.FireCustomEvent("LockBlockSpawn0");
            AudioUtils.FireCustomEvent("LockBlockSpawn1");
        }

        public override void Tick(float dt) {
            if (!IsActive) { return; }
            switch (state) {
                case State.Charge: TickCharge(dt); break;
                case State.Spit: TickSpit(dt); break;
                default: break;
            }
        }

        private void TickCharge(float dt) {
            timer.Update(dt);
            if (timer.IsFinished) {
                state = State.Spit;
            }
            // The shake is set on every charging tick, including the one that finishes the timer.
            Monster.shakeRange = 5f;
        }

        private void TickSpit(float dt) {

            // When no slot is eligible, the activation ends without throwing anything.
            Slot slot = FindAvailableSlot();
            if (null == slot) {
                IsActive = false;
                return;
            }

            AudioUtils.FireCustomEvent("EnemyRapidTap");
            AudioUtils.FireCustomEvent("Bubble00");
            Block block = BlockPool.Instance.Allocate(blockType, blockId, Monster.Position, null, true);
            StageMonsterProjectile.CreateBlockArc(block, Monster.Position, slot, 400f, 400f, delegate (StageMonsterProjectile projectile) {
                // Runs when the arc lands; the slot and the block are linked both ways so the
                // board and the block agree on the placement.
                BlockPool.Instance.Free(projectile.ToBlock);
                Slot toSlot = projectile.ToSlot;
                toSlot.block = projectile.ReplacementBlock;
                toSlot.block.Slot = toSlot;

                var particlePos = toSlot.Position;
                particlePos.z = UIDepthDefinition.StageElements;
                ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombAppear, particlePos);

                AudioUtils.FireCustomEvent("GachaInstallmentWink");
                AudioUtils.FireCustomEvent("BlockLoading");
                AudioUtils.FireCustomEvent("GachaInstallmentBounce");
                AudioUtils.FireCustomEvent("LockBlockSpawn2");
                AudioUtils.FireCustomEvent("LockBlockShake");

            });
            // Deactivation happens at launch, so one activation throws exactly one block, and the
            // landing callback runs after the skill is already inactive.
            IsActive = false;
        }

        private Slot FindAvailableSlot() {
            Stage stage = Stage.Current;
            Board board = stage.Board;
            // Slots are tested in shuffled order, so the first match is a random eligible slot.
            StageUtils.GetShuffledIndices(stage, 0, ref tmpIndices);
            HexCoord monsterHc = HexUtils.WorldToHex(Monster.Position);

            for (int i = 0; i < tmpIndices.Length; ++i) {
                Slot slot = board.Slots[tmpIndices[i]];
                // IsInRadius with 1 excludes the monster's own hex and its immediate neighbours.
                if (null == slot ||
                    slot.isLocked ||
                    (null != slot.block && (slot.block.IsLocked || slot.block.Type != BlockType.BTY_HERO)) ||
                    HexUtils.IsInRadius(monsterHc, 1, slot.hc) ||
                    slot.IsOccupiedByMonsterMovement ||
                    Stage.Current.Logic.FindMonsterByHexCoord(slot.hc) != null
                ) {
                    continue;
                }

                return slot;
            }

            return null;
        }
    }

}

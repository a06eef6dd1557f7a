/*
 * Lets a monster latch onto the group the player is dragging. Each tick it outlines the hexes
 * within its radius, and when the drag group's hex comes within that radius it leaps to the group
 * on a half-second parabolic arc. While attached it follows the group and drains stage time in
 * proportion to frame time. When the group is released, during the jump or after, or the monster
 * dies, Detach returns it to the grid and ends the skill. Jump state is held in jumpT, fromPos,
 * toPos and cancelJump, set by InitializeJump and read by TickJumpToBlock.
 */
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo {
    public class MonsterSkill_SPP_SURROUND_MAGNET_ELIXIR_CONSUME_MORE : MonsterSkill {
        private const float MaxJumpSpeed = 2f;
        private const float MaxJumpHeight = 300f;

        // Configurable parameters
        private int radius;
        /// <summary>
        /// Fraction of each attached second taken from stage time; the param is given in percent.
        /// </summary>
        private float elixirReducePercent;

        public GameObject blockFxPrefab;

        // Cached components
        private Transform cachedShadowTransform;
        /// <summary>
        /// The shadow's original local offset, restored by Detach after the jump moves it in world
        /// space.
        /// </summary>
        private Vector3 shadowLocalPos;

        // State
        private enum State { CheckForBlock, JumpToBlock, Attached };
        private State state;

        // Internal State Variables
        private float jumpT;
        private Vector3 fromPos;
        private Vector3 toPos;
        /// <summary>
        /// Set once the drag group goes inactive mid-jump and cleared only by InitializeJump; it
        /// freezes toPos and makes the landing detach.
        /// </summary>
        private bool cancelJump;

        private BlocksOutline radiusOutline;
        private GameObject blockFx;

        private static Color OutlineColor = new Color(0.5f, 0, 1, 1);

        public override void Initialize(StageMonster monster) {
            base.Initialize(monster);
            cachedShadowTransform = monster.shadow.transform;
            shadowLocalPos = cachedShadowTransform.localPosition;

            var skillProps = Props.LevelProps[monster.skillLevel];
            radius = skillProps.Params[0].GetInt();
            elixirReducePercent = skillProps.Params[1].GetFloat() / 100f;

            radiusOutline = new BlocksOutline();
            // Hidden until Activate; only the CheckForBlock state draws it.
            radiusOutline.Enable(false);
        }

        public override void OnMonsterKilled(DamageMetadata meta) {
            base.OnMonsterKilled(meta);
            // Detaching on death restores movement, position and shadow and releases the attached
            // effect.
            Detach();
        }

        public override void Activate() {
            base.Activate();
            radiusOutline.Enable(true);
            state = State.CheckForBlock;
        }

        public override void Tick(float dt) {
            base.Tick(dt);

            if (!IsActive) {
                return;
            }

            switch (state) {
                case State.CheckForBlock:
                    TickCheckForBlock(dt);
                    break;
                case State.JumpToBlock:
                    TickJumpToBlock(dt);
                    break;
                case State.Attached:
                    TickAttached(dt);
                    break;
                default:
                    break;
            }
        }

        private void TickCheckForBlock(float dt) {
            DrawRadiusOutline();

            // Find DragGroup.
            DragGroup dragGroup = Stage.Current.Board.dragGroup;
            if (!dragGroup.IsActive) {
                return;
            }

            // From DragGroup to self.
            HexCoord fromHc = HexUtils.WorldToHex(Monster.Position);
            HexCoord toHc = HexUtils.WorldToHex(dragGroup.Position);

            // Both positions are turned into hex coordinates, so the test counts hexes, not world
            // distance.
            if (HexUtils.IsInRadius(fromHc, radius, toHc)) {
                Monster.SetMovementActive(false);
                state = State.JumpToBlock;

                InitializeJump(dragGroup.Position);
                radiusOutline.Enable(false);
            }
        }

        private void TickJumpToBlock(float dt) {
            // Progress runs from 0 to 1 in 0.5 s.
            jumpT += 2.0f * dt;
            if (jumpT >= 1) {
                // Restore monster state.
                Monster.faceAnimator.enabled = !Monster.isBoss;
                Monster.ParentBlock = null;
                Monster.TakeDamageEnabled = true;

                // A cancelled jump lands at the last known group position and detaches instead of
                // attaching.
                if (cancelJump) {
                    Monster.Position = toPos;
                    Monster.SetMovementActive(true);

                    Detach();
                } else {
                    state = State.Attached;

                    // The effect is parented to the face with z lowered by 0.2, so it moves with
                    // the monster.
                    Vector3 offset = Monster.face.transform.position;
                    offset.z -= 0.2f;
                    blockFx = ObjectPool.Instance.SpawnObject(blockFxPrefab, offset, Monster.face.transform, null);
                }

                return;
            }

            // Update DragGroup if still reachable.
            DragGroup dragGroup = Stage.Current.Board.dragGroup;
            cancelJump |= !dragGroup.IsActive;
            if (dragGroup.IsActive && !cancelJump) {
                toPos = dragGroup.Position;
            }

            // Update this monster's position along a parabolic arc.
            float heightFactor = 1200f * (-jumpT * jumpT + jumpT);
            Vector3 groundPos = Vector3.Lerp(fromPos, toPos, jumpT);
            Vector3 pos = groundPos;
            pos.y += heightFactor;

            Monster.Position = pos;

            // Shadow is independent of the gravity transform.
            cachedShadowTransform.position = groundPos;
        }

        private void TickAttached(float dt) {
            Stage stage = Stage.Current;
            DragGroup dragGroup = stage.Board.dragGroup;

            if (!dragGroup.IsActive) {
                IsActive = false;
                Detach();
                return;
            }

            Monster.Position = dragGroup.Position;

            // Consume time when they are moved together.
            stage.Logic.AddTime(-dt * elixirReducePercent);
        }

        private void Detach() {
            IsActive = false;
            Monster.SetMovementActive(true);
            Monster.Position = Monster.GetSnapToHexWorldPosition();

            // Shadow is independent of the gravity transform.
            cachedShadowTransform.localPosition = shadowLocalPos;

            radiusOutline.Enable(false);

            ObjectPool.Instance.ReleaseObject(blockFx);
            blockFx = null;
        }

        private void InitializeJump(Vector3 jumpToPos) {
            fromPos = Monster.Position;
            toPos = jumpToPos;
            toPos.z = Monster.Position.z;
            jumpT = 0;
            cancelJump = false;

            // Stop Motion and animation.
            Monster.SetMovementActive(false);
            Monster.faceAnimator.enabled = false;

            Monster.ParentBlock = null;

            // Damage stays off during the flight; TickJumpToBlock turns it back on at landing.
            Monster.TakeDamageEnabled = false;
        }

        // Draw the outline of the slots within the radius.
        private void DrawRadiusOutline() {
            // Fills the shared MonsterSkill.tmpSlots buffer, which SetPoints reads straight after.
            UpdateAuxSlotsWithinRadius(0, radius, true);
            radiusOutline.SetPoints(MonsterSkill.tmpSlots, OutlineColor);
            radiusOutline.Draw();
        }
    }
}

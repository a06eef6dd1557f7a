/*
 * Implements a cleaner bomb that, once released, pulls nearby blocks into itself one hex ring slot
 * at a time and then removes them. OnRelease freezes board input, falling and the play timer, then
 * starts the vacuum. Tick drives the states: Vacuum pulls one block to the center, Rotate turns
 * the sprite toward the next slot, and Destroy waits for the squash scale to settle before freeing
 * the collected blocks and the cleaner. The run stops after MaxBlocks blocks or past ring 4, and
 * Destroy turns input back on.
 */
using System.Collections.Generic;
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    /// <summary>
    /// 틸트들을 빨아들이는 클리너 폭탄.
    /// </summary>
    public class CleanerBlock : Block
    {
        private static float RotateSpeed = 720f;	// degree/sec
        private static float BlockSpeed = 150f;	// units/sec

		// FX용 모드로 보드의 특정 수만큼 제거하면 없앤다.
        private static int MaxBlocks = 6;

		private enum State
        {
            Idle,
            Vacuum,
			// 다음 슬롯 회전.
            Rotate,
			// 전부 진공하면 터뜨린다.
            Destroy
        }

        private float idleTime;
        private State state;
        /// <summary>
        /// Position within the current ring and the ring radius, which starts at 1.
        /// </summary>
        private int slotIndex;
        private int currRadius;
        private float fromAngle;
        private float toAngle;
        private Vector3 prevFromPos;
        private Block currBlock;

        private float idleDuration = 0.5f;
        private int scaleDir = 1;

        /// <summary>
        /// World positions of the ring slots being walked, and every block already pulled in.
        /// Destroy frees all the pulled blocks together.
        /// </summary>
        private List<Vector3> slotPositions = new List<Vector3>(HexUtils.Columns * HexUtils.MaxRows);
		private List<Block> blocks = new List<Block>(HexUtils.Columns * HexUtils.MaxRows);

        private Vector3 fromPos;
        /// <summary>
        /// Sprite squash scale, set to 1.5 on each pull and shrunk in UpdateScale. Destroy waits
        /// until it is 1 or less.
        /// </summary>
        private float scale;

        private float t;
        private float speed;
        private Transform cachedSpriteTransform;
        private GameObject vacuumFx;

        public CleanerBlock() : base(BlockType.BTY_CLEANER)
        {}

        private static readonly Vector3 idleMinScale = new Vector3(0.85f, 0.85f, 1f);

        public override void Initialize(BlockId id, BlockProperties props)
        {
            // The id argument is ignored, and every cleaner runs as BBS_CLEANER.
            id = BlockId.BBS_CLEANER;

            base.Initialize(id, props);

            state = State.Idle;

            IsMatchingEnabled = false;

            cachedSpriteTransform = this.sprite.transform;
            blocks.Clear();
            slotIndex = 0;
            currRadius = 1;
            fromAngle = 0f;
            toAngle = 0f;
            t = 0f;
            vacuumFx = null;
        }


        public override void Tick(float dt)
        {
            base.Tick(dt);

            switch (state)
            {
                // Idle pulse: idleTime bounces between 0 and idleDuration while scale lerps from
                // 0.85 to 1. For example, idleTime 0.25 gives 0.925.
                case State.Idle:
                    idleTime += dt * scaleDir;
                    if (idleTime >= idleDuration)
                        scaleDir = -1;
                    if (idleTime <= 0f)
                        scaleDir = 1;

                    this.transform.localScale = Vector3.Lerp(idleMinScale, Vector3.one, Mathf.Clamp01(this.idleTime / this.idleDuration));

					break;
                case State.Vacuum:
                    TickVacuum(dt);
                    break;
                case State.Rotate:
                    TickRotate(dt);
                    break;
                case State.Destroy:
                    TickDestroy(dt);
                    break;
                default:
                    break;
            }

            UpdateScale(dt);
        }

        public override void OnRelease()
        {
            // Only an idle cleaner starts a run, so a second release during a run does nothing.
            if (state != State.Idle)
                return;

            // DontDrag
            CanDrag = false;
            CanSelect = false;
            CanSwap = false;
            CanDetonate = false;

            base.OnRelease();

            // Get slots to process
            InitializeSlotPositions(currRadius);
            InitializeVacuum();

            CanBeTakenByMonster = false;

            // Play vfx
            var pos = Position;
            // The cleaner moves to the skill vfx depth, and the effect sits StageElements further
            // along z. The effect is parented to the sprite, so it follows the rotation.
            pos.z = UIDepthDefinition.SkillScreenVfx;
            this.Position = pos;
            pos.z += UIDepthDefinition.StageElements;
            vacuumFx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxCleanerBomb, pos, this.cachedSpriteTransform, null);

            // Disable inputs
            EnableInput(false);
        }


        private void TickVacuum(float dt)
        {
            // Suction speed
            speed += 12f * dt;

            // Timer
            t += speed * dt;
            currBlock.Position = Vector3.Lerp(fromPos, Position, t);

            // 10 × 10 × 11 × 11 = 12100, so the pull ends once the block is within 110 units of
            // the center.
            if (Vector3.SqrMagnitude(currBlock.Position - Position) <= 10f * 10f * 11f * 11f)
            {
                // Contact with center, get rid of
                scale = 1.5f;
                currBlock.gameObject.SetActive(false);
                currBlock = null;
                t = 0f;

                AudioUtils.FireCustomEvent("CleanerBombRotate");

                // Set Rotate State
                state = State.Rotate;
                this.transform.localScale = Vector3.one;
                // Destroy follows when MaxBlocks are held or when no next slot exists within
                // radius 4.
                if (blocks.Count >= MaxBlocks || !InitializeRotateToNextSlot())
                {
                    AudioUtils.FireCustomEvent("CleanerBombDestroy");
                    state = State.Destroy;
                }
            }
        }

        private void TickRotate(float dt)
        {
            t += speed * dt;
            // As t runs from 0 to 1, the sprite turns from fromAngle to toAngle. At t of 1 the
            // next slot is tried.
            cachedSpriteTransform.localRotation = Quaternion.AngleAxis(Mathf.LerpAngle(fromAngle, toAngle, t), Vector3.forward);

            if (t >= 1f)
            {
                InitializeVacuum();
            }
        }

        private void TickDestroy(float dt)
        {
            // If no block was ever pulled, scale is still at or below 1, so this fires at once.
            if (scale <= 1f)
            {
                Destroy();
                Stage.Current.Logic.CheckBoardIsCleared();
            }
        }


        private void UpdateScale(float dt)
        {
            if (scale <= 1f)
                return;

            // Scale shrinks by 4 per second, so the 1.5 pop lasts about 0.125 seconds. The sprite
            // then snaps back to 1 and scale is parked at 0.
            scale -= 4f * dt;

            if (scale < 1f)
            {
                cachedSpriteTransform.localScale = Vector3.one;
                this.scale = 0f;
                return;
            }

            var spriteScale = Vector3.one;
            spriteScale.x = scale;
            spriteScale.y = scale;
            spriteScale.z = 1f;
            cachedSpriteTransform.localScale = spriteScale;
        }


        private Block GetBlockToVacuum()
        {
            if (slotIndex >= slotPositions.Count)
                return null;

            var hex = HexUtils.WorldToHex(slotPositions[slotIndex]);
            var slot = Stage.Current.Board.GetSlot(hex);

            // No block is taken from a missing or locked slot, from an empty one, or from one
            // whose block is not in place.
            if (slot == null || slot.isLocked || slot.block == null || !slot.block.IsInPlace)
                return null;

            return slot.block;
        }

        private void InitializeVacuum()
        {
            currBlock = GetBlockToVacuum();
            // With nothing to pull, the cleaner moves on to the next slot if there is one, or else
            // goes to Destroy.
            if (currBlock == null)
            {
                var rotate = InitializeRotateToNextSlot();
                state = rotate ? State.Rotate : State.Destroy;
                if (rotate)
                    this.transform.localScale = Vector3.one;

                AudioUtils.FireCustomEvent(rotate ? "CleanerBombRotate" : "CleanerBombDestroy");
            }
            else
            {
                blocks.Add(currBlock);
                currBlock.Position += Vector3.forward * UIDepthDefinition.SkillScreenVfx;
                fromPos = currBlock.Position;

                // The slot stays locked and emptied and the block's connections are cleared while
                // it flies in. Destroy unlocks the slot again.
                currBlock.Slot.isLocked = true;
                currBlock.SetConnections(0);
                currBlock.Slot.block = null;

                // The start speed makes t cover the distance at BlockSpeed, so a block 300 units
                // away starts at 0.5 per second and then accelerates by 12 per second.
                speed = BlockSpeed / Vector3.Distance(this.Position, fromPos);
                t = 0f;
                
                AudioUtils.FireCustomEvent("CleanerBombVacuum");

                state = State.Vacuum;
                
                this.transform.localScale = Vector3.one;
            }
        }

        private bool InitializeRotateToNextSlot()
        {
            // Running off the end of a ring moves out one radius, and reaching radius 5 ends the
            // run, so rings 1 to 4 are visited.
            prevFromPos = slotPositions[slotIndex];

            if (++slotIndex >= slotPositions.Count)
            {
                ++currRadius;
                if (currRadius >= 5)
                {
                    return false;
                }

                InitializeSlotPositions(currRadius);
                slotIndex = 0;
            }

            float angle;
            Vector3 axis;
            // Finds the angle between the last and next slot as seen from the center. toAngle
            // steps back by that angle and wraps above -360.
            Quaternion.FromToRotation(prevFromPos - Position, slotPositions[slotIndex] - Position).ToAngleAxis(out angle, out axis);

            fromAngle = toAngle;
            toAngle = fromAngle - angle;
            if (toAngle <= -360f)
                toAngle += 360f;

            t = 0f;
            // Gives 720 degrees per second. For example, a 60 degree step gives speed 12 and lasts
            // about 1/12 second.
            speed = RotateSpeed / angle;

            return true;
        }

        /// <summary>
        /// Walks the ring of the given radius. It starts at the neighbour that far away in
        /// direction 5 and steps radius times along each neighbour direction in turn, giving
        /// MaxNeighbours × radius positions.
        /// </summary>
        private void InitializeSlotPositions(int radius)
        {
            slotPositions.Clear();
            var c = HexUtils.WorldToHex(this.Position);
            var ringCoord = HexUtils.GetNeighbourRadius(c, 5, radius);
            for (int n = 0; n < HexUtils.MaxNeighbours; n++)
            {
                for (int i = 0; i < radius; i++)
                {
                    slotPositions.Add(HexUtils.HexToWorld(ref ringCoord));
                    ringCoord = HexUtils.GetNeighbour(ringCoord, (n + 1) % HexUtils.MaxNeighbours);
                }
            }
        }

        private void Destroy()
        {
            EnableInput(true);

            ObjectPool.Instance.SpawnObject(BoardVfx.Instance.secretDoorDisappear, Position, null, null);

            for (int i = 0; i < blocks.Count; ++i)
            {
                var block = blocks[i];
                // For each pulled block, the cleaner takes on that block's type before reporting
                // itself to OnBlockUnlocked. Then the block's slot is unlocked and the block is
                // freed to the pool.
                this.Type = block.Type;
                Stage.Current.Logic.OnBlockUnlocked(null, this);

                block.Slot.isLocked = false;

                BlockPool.Instance.Free(block);
            }

            ObjectPool.Instance.ReleaseObject(vacuumFx);
            vacuumFx = null;
            BlockPool.Instance.Free(this);
        }

        /// <summary>
        /// Freezes or resumes board input, block falling, the play timer and invalid-block events
        /// together, and shows the dark field while frozen.
        /// </summary>
        private void EnableInput(bool enable)
        {
            var s = Stage.Current;
            s.Board.InputEnabled = enable;
            s.Board.BlockFallingEnabled = enable;
            s.PlayTimer.Pause(!enable);
            s.Logic.DisableBlockInvalidEvent = !enable;

            Hud.Instance.darkField.gameObject.SetActive(!enable);
        }

    } // class CleanerBlock


} // namespace TelreVo

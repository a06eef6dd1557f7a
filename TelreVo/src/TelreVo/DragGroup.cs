/*
 * Tracks the blocks a player picks up and drags together, moves them as one shape, and runs the
 * hold-to-charge effect. Each DragInfo pairs a block with the slot it came from. The first entry
 * is the anchor for position, outline colour and the charge bar, so most members expect at least
 * one entry with a block. Add builds the group; Update, UpdatePosition and UpdateCharge run while
 * dragging; OnRelease or OnSwap end the drag and reset the charge, and OnFree empties the group
 * for reuse. Charge state lives in MatchHoldDuration and ChargeOn, and pooled per-block effects
 * stay in ChargeBlocksFx until ResetCharge releases them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace TelreVo
{
    /// <summary>
    /// One dragged block and the slot it was taken from.
    /// </summary>
    public class DragInfo
    {
        public Slot fromSlot;
        public Block block;
        public bool wasSwapped;
    }

    public class DragGroup
    {
        /// <summary>
        /// Seconds a hold must last before the group counts as charged.
        /// </summary>
        private const float ChargeTime = 0.8f;
        private bool triggeredTargetReticle;
        private BlocksOutline outline;
        private GameObject ChargeFx;
        /// <summary>
        /// Set once the hold passes ChargeTime; it stops the charge-complete effects firing again
        /// until ResetCharge.
        /// </summary>
        private bool ChargeOn;
        private Transform chargeFxTransform;
        /// <summary>
        /// Pooled charging effects, one per block of the candidate groups, released in ResetCharge.
        /// </summary>
        private List<GameObject> ChargeBlocksFx;
        public ChargeBar ChargeBar;

        public List<DragInfo> dragInfos = new List<DragInfo>();

        /// <summary>
        /// The charge effect and charge bar are created once here and then only toggled, so the
        /// same DragGroup serves drag after drag.
        /// </summary>
        public DragGroup()
        {
            this.outline = new BlocksOutline();
            ChargeFx = GameObject.Instantiate(BoardVfx.Instance.fxCharging,Vector3.zero,Quaternion.identity) as GameObject;
            chargeFxTransform = ChargeFx.transform;
            ChargeFx.SetActive(false);

            GameObject barChargeFx = GameObject.Instantiate(BoardVfx.Instance.fxChargeBar, Vector3.zero, Quaternion.identity) as GameObject;
            ChargeBar = barChargeFx.GetComponent<ChargeBar>();
            ChargeBar.gameObject.SetActive(false);
            ChargeBlocksFx = new List<GameObject>();
        }

        public bool IsActive { get { return dragInfos.Count != 0 && null != dragInfos[0].block; } }
        /// <summary>
        /// Requires IsActive; an empty group throws here.
        /// </summary>
        public Vector3 Position { get { return dragInfos[0].block.Position; } }
        public int MovesLeft { get; set; }
        public bool WasTapped { get; set; }
        public Game.Shared.BlockId Id { get; set; }
        public float MatchHoldDuration { get; private set; }

        public bool IsCharged
        {
            get
            {
                return this.MatchHoldDuration >= ChargeTime;
            }
        }

        public bool ContainsSlot(Slot slot)
        {
            return null != this.dragInfos.Find(i => System.Object.ReferenceEquals(i.fromSlot, slot));
        }

        public bool ContainsBlock(Block block)
        {
            if (null == block)
            {
                return false;
            }
            return null != this.dragInfos.Find(info => info.block != null && System.Object.ReferenceEquals(info.block, block));
        }

        public void ForEach(Action<DragInfo> action)
        {
            dragInfos.ForEach(i => action.Invoke(i));
        }

        /// <summary>
        /// Locks or unlocks each source slot, skipping entries whose slot is null.
        /// </summary>
        public void Lock(bool setLock)
        {
            this.dragInfos.ForEach(dragInfo =>
            {
                if (dragInfo.fromSlot != null) dragInfo.fromSlot.isLocked = setLock;
            });

        }

        public void Add(Slot fromSlot)
        {
            DragInfo dragInfo = new DragInfo();
            dragInfo.fromSlot = fromSlot;
            dragInfo.block = fromSlot.block;
            this.dragInfos.Add(dragInfo);
            // Puts the charge effect one unit along negative z and restores its scale; Update then
            // moves it with the blocks.
            this.chargeFxTransform.localPosition = -Vector3.forward;
            chargeFxTransform.localScale = Vector3.one;
            // Id follows the most recently added block, so the slot must hold a block.
            Id = fromSlot.block.Id;
            UpdateOutline();
            UpdateBlockConnections();
        }

        public void EnableOutline(bool enable)
        {
            outline.Enable(enable);
        }

        public void DrawOutline()
        {
            if (!outline.IsEnabled)
            {
                return;
            }
            UpdateOutline();
            outline.Draw();
        }

        public void TriggerTargetReticle()
        {
            if (!triggeredTargetReticle)
            {
                triggeredTargetReticle = true;
            }
        }
        public void SetClearPriority(int priority)
        {
            dragInfos.ForEach(info =>
            {
                if (info.block != null) info.block.ClearPriority = priority;
            });
        }

        // if return true, has been charged at this update.
        public bool UpdateCharge(float dt, List<Block> orphanedblocks, List<Block> allblocks, List<Group> sources)
        {
            // Called every frame while the hold continues; dt is added to the running duration.
            if (ChargeFx.activeSelf == false)
            {
                ChargeFx.SetActive(true);
            }

            // A duration of exactly zero marks the first frame after a reset, so the sound and bar
            // setup happen once per charge.
            if (0 == MatchHoldDuration)
            {
                AudioUtils.FireCustomEvent("BlockCharge");
				this.ChargeBar.Initialize (dragInfos [0].block);
			}

			MatchHoldDuration += dt;
			// The bar value is a percentage: 0.4 seconds held gives 0.4 / 0.8 * 100 = 50, and it
			// keeps rising past 100 while the hold lasts.
			this.ChargeBar.SetValue (MatchHoldDuration / ChargeTime * 100.0f);

            // Returns true only on the frame the hold first crosses ChargeTime; ChargeOn blocks
            // later frames.
            if (MatchHoldDuration >= ChargeTime && !ChargeOn)
            {
                ChargeOn = true;
                var fx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxAppendBlockGlow, chargeFxTransform.position);

                fx.particleSystem.Play(true);
                AudioUtils.FireCustomEvent("BlockChargeTail");
                SetupChargeFx(sources);
                return true;
            }
            return false;
        }
        public void SetupChargeFx(List<Group> potentialMatches)
        {
            if (!ChargeOn) return;
            // Effects are spawned once per charge; a non-empty list means this has already run.
            if (ChargeBlocksFx.Count > 0) return;
            if (null == potentialMatches) return;

            // Counts entries across all candidate groups and passes the total to the stage logic,
            // which prerolls the bomb reward that the bar then shows.
            int chargedBlocksCount = 0;
            for (int i = 0; i < potentialMatches.Count; i++)
            {
                Group g = potentialMatches[i];
                for (int j = 0; j < g.blocks.Count; j++)
                {
                    Block block = g.blocks[j].block;
                    SpawnChargedVfx(block);
                    chargedBlocksCount++;
                }
            }

            var state = Stage.Current.Logic;
            state.PrerollBombReward(chargedBlocksCount);
			this.ChargeBar.ChargeComplete (BombHelper.PreRolledBombId, BombHelper.PreRolledBombType);
        }

        private void SpawnChargedVfx(Block block)
        {
            // Offset ten units along negative z from the block.
            var globalPosition = block.Position - Vector3.forward * 10f;
            var fxLite = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxChargedLite, globalPosition);
            fxLite.particleSystem.Play(true);

            ChargeBlocksFx.Add(ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxCharging, globalPosition));
        }

        public void ReleaseCharge()
        {
            ResetCharge();
        }
        public void ResetCharge()
        {
            MatchHoldDuration = 0f;
            ChargeFx.SetActive(false);
            ChargeOn = false;
            for (int i = 0; i < ChargeBlocksFx.Count; i++)
            {
                ObjectPool.Instance.ReleaseObject(ChargeBlocksFx[i]);
            }
            ChargeBlocksFx.Clear();
            // Stops any charge sound still playing.
            AudioUtils.StopAllOfSound("SE_BLOCK_CHARGE_00");
			this.ChargeBar.Release ();
        }

        public void UpdatePosition(Vector3 worldPos)
        {
            // The offset is measured from the anchor's source slot, and each block sits at its own
            // slot plus that offset, so the shape keeps its layout: a pointer 0.5 right of the
            // anchor slot puts every block 0.5 right of its slot.
            Vector3 offset = worldPos - this.dragInfos[0].fromSlot.Position;
            for (int i = 0; i < this.dragInfos.Count; ++i)
            {
                DragInfo dragInfo = this.dragInfos[i];
                Slot fromSlot = dragInfo.fromSlot;
                Block block = dragInfo.block;
                if (null == fromSlot || null == block)
                {
                    // Stops at the first entry with no slot or block, leaving later blocks where
                    // they were.
                    break;
                }
                block.Position = fromSlot.Position + offset;
            }
        }

        public void SnapToFromSlot()
        {
            for (int i = 0; i < this.dragInfos.Count; ++i)
            {
                DragInfo dragInfo = this.dragInfos[i];
                dragInfo.block.Position = dragInfo.fromSlot.Position;
                dragInfo.block.cachedTransform.localScale = Vector3.one;
            }
        }

        public void Update(float dt)
        {
            for (int i = 0; i < this.dragInfos.Count; ++i)
            {
                DragInfo dragInfo = this.dragInfos[i];
                Block block = dragInfo.block;
                if (block != null)
                {
                    // Keeps each block bound to its source slot while dragging, before ticking it.
                    block.Slot = dragInfo.fromSlot;
                    block.Tick(dt);
                    // The charge effect follows each non-null block in turn, so after the loop it
                    // sits on the last one.
                    chargeFxTransform.position = block.cachedTransform.position;
                    chargeFxTransform.localScale = block.cachedTransform.localScale;
                }
            }
        }

        public void OnRelease()
        {
            for (int i = 0; i < this.dragInfos.Count; ++i)
            {
                DragInfo dragInfo = this.dragInfos[i];
                if (null != dragInfo.block)
                {
                    dragInfo.block.cachedTransform.localScale = Vector3.one;
                    dragInfo.block.OnRelease();
                }
            }
            // Read before OnFree, because OnFree resets the charge and clears ChargeOn.
            bool wasCharged = this.ChargeOn;
            OnFree();
            if (wasCharged)
                AudioUtils.FireCustomEvent("BlockChargeSnipe");
        }

        public void OnFree()
        {
            for (int i = 0; i < this.dragInfos.Count; ++i)
            {
                DragInfo dragInfo = this.dragInfos[i];
                dragInfo.fromSlot = null;
                dragInfo.block = null;
            }

            // After this, IsActive is false and Position must not be read.
            dragInfos.Clear();
            Id = Game.Shared.BlockId.NULL;
            this.ReleaseCharge();
            this.MatchHoldDuration = 0;
            outline.Enable(false);
        }

        public void OnSwap()
        {
            for (int i = 0; i < this.dragInfos.Count; ++i)
            {
                DragInfo dragInfo = this.dragInfos[i];
                if (null != dragInfo.block)
                {
                    dragInfo.block.OnSwap();
                }
            }
            triggeredTargetReticle = false;
            // Hides the crack on every block on the board, not only the dragged ones.
            for (int i = 0; i < Stage.Current.Board.Slots.Length; i++)
            {
                Slot slot = Stage.Current.Board.Slots[i];

                if (slot.block)
                {
                    slot.block.ShowCrack(false);
                }
            }
            ResetCharge();
        }

        public void UpdateBlockConnections()
        {
            for (int i = 0; i < this.dragInfos.Count; ++i)
            {
                DragInfo a = this.dragInfos[i];
                HexCoord ahc = a.fromSlot.hc;
                int connections = 0;
                for (int neighbourIndex = 0; neighbourIndex < HexUtils.MaxNeighbours; ++neighbourIndex)
                {
                    HexCoord hc = HexUtils.GetNeighbour(ahc, neighbourIndex);
                    // Matches by slot coordinate, so every entry must still have a slot.
                    DragInfo b = this.dragInfos.Find(s => s.fromSlot.hc == hc);
                    if (null == b)
                    {
                        continue;
                    }
                    // Sets one bit per neighbour direction that holds another member: members in
                    // directions 0 and 2 give 1 + 4 = 5. The & 31 keeps the shift within an int's
                    // 32 bits.
                    connections += (1 << (neighbourIndex & 31));
                }

                // Every entry needs a block here.
                a.block.SetConnections(connections);
                a.block.RefreshJointHintFx();
            }
        }

        public void Flash(Color color, float duration)
        {
            for (int i = 0; i < this.dragInfos.Count; ++i)
            {
                DragInfo dragInfo = this.dragInfos[i];
                dragInfo.block.AdditiveFlash(color, duration, true);
            }
        }

        public bool IsSlotNeighbour(Slot slot)
        {
            for (int i = 0; i < this.dragInfos.Count; ++i)
            {
                DragInfo dragInfo = this.dragInfos[i];
                // Compares squared distances, which avoids a square root; a slot in the group, at
                // distance zero, also counts.
                float sqrDist = (dragInfo.fromSlot.Position - slot.Position).sqrMagnitude;
                if (sqrDist <= HexUtils.SqrWorldNeighbourDistance)
                {  
                    return true;
			    }
			}
			return false;
		}

        private void UpdateOutline()
        {
            List<Block> blocks = new List<Block>();
            this.dragInfos.ForEach(info =>
            {
                blocks.Add(info.block);
            });

            // Null blocks are passed through as they are; the colour comes from the anchor block.
            outline.SetPoints(blocks, this.dragInfos[0].block.GetColor());
            outline.SetLocalTRS(Vector3.zero);
        }
    }
}

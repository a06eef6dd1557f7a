/*
 * Tints the board dark and repeatedly blows up a cross of `width` full columns and `width` full
 * rows around a target cell. In Auto mode the target is Center. In Manual mode it is the slot last
 * reported through TouchSlotEvent. TickFunction runs each cycle in two phases. First
 * SearchDetonateCoords fills detonateCoordList, and effects are spawned on every block that can
 * detonate. After delayAfterVfx, the now non-empty list triggers Detonate and is cleared. count
 * drops once per search, and at zero Deactivate unhooks the touch handler and restores the tint.
 */
using TelreVo.Game.Shared;
using UnityEngine;
using System.Collections.Generic;

namespace TelreVo
{
	public partial class Skill_SPP_JET_CROSS_STRAIGHT_LINE : Skill_DetonateGroup
	{
		private const float delayPerCount = 2.5f;
		private const float delayAfterVfx = 0.5f;  //  after we perform detonation, wait 0.5s then continue
		
		private int width;
		private float delayTimer = 0;
		
		private Mode mode;
		private float count;
		private HexCoord lastHc;
		private Block lastTouchBlock;
		private SpriteRenderer sr;
		/// <summary>
		/// Starting at 100 skips the 3-second face pause, unless ActivateFunction finds a screen
		/// vfx and resets this value to 0.
		/// </summary>
		private float hideFaceTime = 100f; //Im usign this time since 3 sceonds, so then i still shows the face with time

		public Skill_SPP_JET_CROSS_STRAIGHT_LINE(SkillProperties props, int level)
			: base(props, level)
		{
		}
		
		private enum Mode
        {
			Auto = 0,
            Manual = 1,
        }

		
		/// <summary>
		/// The centre column is half of Columns, and the centre row is half the row count of column
		/// 1.
		/// </summary>
		private static readonly HexCoord Center = new HexCoord(HexUtils.Columns / 2, HexUtils.NumRows(1) / 2);
        private static readonly Color dark = new Color(0.3f, 0.3f, 0.3f, 1f);
		
		/// <summary>
		/// Records the touched slot and block, ends the drag and turns off input, so later touches
		/// cannot move the target before this cycle's effects run.
		/// </summary>
		private void OnTouchEvent(Slot slot)
		{
			if (!IsActive) {
				return;
			}
			
			if (null == slot || null == slot.block) {
				return;
			}

			this.lastHc = slot.hc;
			this.lastTouchBlock = slot.block;
			Stage.Current.Board.EndDragInput();
			this.delayTimer = delayAfterVfx;
			Stage.Current.Board.InputEnabled = false;
		}

        protected override void ActivateFunction()
        {
			// Mode comes straight from the integer parameter: 0 is Auto and 1 is Manual.
			this.mode = (Mode)GetParam(Rank, (int)Skill_SPP_JET_CROSS_STRAIGHT_LINE.Param.Mode).GetInt();
			this.width = GetParam(Rank, (int)Skill_SPP_JET_CROSS_STRAIGHT_LINE.Param.Width).GetInt();
			this.count = GetParam(Rank, (int)Skill_SPP_JET_CROSS_STRAIGHT_LINE.Param.Time).GetInt();

			this.isManuallyDetonate = true;
			base.ActivateFunction();

			if (null != ActiveScreenVfx) {
                sr = ActiveScreenVfx.GetComponentInChildrenFast<SpriteRenderer>();
			    if (sr != null) sr.sprite = CharacterPool.Instance.GetHeroTemplate(this.SkillOwnerBlockId, CharacterRole.Main).face.sprite;
			    hideFaceTime = 0;
            }

			if (this.mode == Mode.Manual) {
				// HexCoord.Null means "no target yet". TickFunction waits while lastHc holds it.
				this.lastHc = HexCoord.Null;
				// This subscription is removed in Deactivate. Auto mode never subscribes, and the
				// removal is harmless then.
				Stage.Current.Board.TouchSlotEvent += OnTouchEvent;
			}
			TintBackground(dark);
			
			this.delayTimer = 1f; // First timer is longer to show the visual
            this.detonateCoordList.Clear();
			
			Stage.Current.Board.InputEnabled = true;
            Hud.Instance.darkField.gameObject.SetActive(false);
        }
        
		public override void TickFunction(float dt)
		{
			base.TickFunction(dt);

			if (!IsActive) {
				return;
			}

			// Holds everything for 3 seconds while the owner's face sprite is shown.
			if(hideFaceTime < 3f)
			{
				hideFaceTime += dt;
				return;
			}

			if (this.delayTimer > 0) {
				this.delayTimer -= dt;
				return;
			}

			RemoveScreenBorderVisual();
			
			switch (this.mode) {
				case Mode.Auto: {
					lastHc = Skill_SPP_JET_CROSS_STRAIGHT_LINE.Center;
					break;
				}
				
				case Mode.Manual: {
					if (lastHc == HexCoord.Null) {
						// Still waiting for target hextCoord
						return;
					}
					break;
				}
			}

			// A non-empty list means the effect phase ran last cycle, so this pass detonates.
			if(detonateCoordList.Count > 0)
			{
                //last block
                var targetSlot = Stage.Current.Board.GetSlot(lastHc);
                // In Manual mode the touched block is put back into the target slot. If it can
                // detonate and is in place, it is queued in its own one-block BlockRemover with a
                // 0.5 s clear delay, so the centre block is cleared as well.
                if (this.mode == Mode.Manual && targetSlot != null && lastTouchBlock != null)
				{
					targetSlot.block = lastTouchBlock;
					bool shouldEmitExplosion = lastTouchBlock.CanDetonate && lastTouchBlock.IsInPlace;
                    if (shouldEmitExplosion)
                    {
						List<Group> groups = new List<Group>();
						Group g = new Group();
						g.id = BlockId.NULL;
						g.blocks = new List<BlockInfo>(1);
						targetSlot.block.ClearPriority = Stage.Current.Rand.RangeInt(2, 100000);
						g.blocks.Add(new BlockInfo(targetSlot));
						g.blocks[0].clearPriority = 1;
						g.blocks[0].clearDelaySeconds = 0.5f;
						groups.Add(g);
						BlockRemover blockRemover = new BlockRemover();
						blockRemover.Initialize(groups, true, 0.2f, BlockRemover.Options.NONE);
						Stage.Current.Board.AddBlockRemover(blockRemover);
					}
                }
				Detonate(lastHc);

				// Resetting the target makes Manual mode wait for a new touch. Auto mode sets
				// Center again on the next pass.
				lastHc = HexCoord.Null;
				detonateCoordList.Clear();
				this.delayTimer = delayPerCount;
				Stage.Current.Board.InputEnabled = true;
				// count was already lowered in the effect phase. With Time 2 the searches leave 1
				// and then 0, so deactivation follows the second detonation.
				if (count <= 0) {
					Deactivate();
				}
				
				return;
            }

			// Activate cross vfx
			delayTimer = delayAfterVfx;
			// Effect phase: the cross marker is placed at the target, and each affected block gets
			// dust, a glow and a shake.
			GameObject entity = SpawnBlockVisual(Rank); // Get middle point of cross
			Vector3 pos = HexUtils.HexToWorld(ref lastHc);
			pos.z = UIDepthDefinition.SkillScreenVfx;
			entity.transform.position = pos;
			
			SearchDetonateCoords(Rank);
			for (int i = 0; i < detonateCoordList.Count; i++) {
				HexCoord hc = detonateCoordList[i];
				Slot slot = Stage.Current.Board.GetSlot(hc);
				// The target cell skips the slot and lock checks and uses lastTouchBlock in place
				// of the slot's block. In Auto mode that field is normally null, so the centre is
				// skipped.
				if (lastHc != hc)
				{
					if (null == slot || slot.isLocked)
					{
						continue;
					}
				}

				Block block = lastHc != hc ? slot.block : lastTouchBlock;
				if (null == block || !block.CanDetonate || !block.IsInPlace)
				{
					continue;
				}

				pos = HexUtils.HexToWorld(ref hc);
				pos.z = UIDepthDefinition.SkillScreenVfx;

				entity = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.circleDust3FX, Vector3.zero);
				entity.transform.position = pos;
				ParticleScaler ps = entity.GetComponent<ParticleScaler>();
				if (null == ps) {
					ps = entity.AddComponent<ParticleScaler>();
					ps.particleSystems = entity.GetComponentsInChildren<ParticleSystem>();
				}
				entity.transform.localScale = Vector3.one * 0.3f;

				entity.GetComponent<OnParticleEndDelete>().enabled = true;
				
				block.BombGlow = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombGlow, pos, block.sprite.transform);
				block.EnableShake(true, 10f, 0.5f);
			}

            AudioUtils.FireCustomEvent("GachaInstallmentBounce");
			AudioUtils.FireCustomEvent("SecretFloorClear00");
            AudioUtils.FireCustomEvent("SecretFloorClear01", 0.5f);
            if (this.mode == Mode.Manual)
			{
                AudioUtils.FireCustomEvent("BlockBreakMoreThanFour", 0.5f);
			}
			else
			{
                AudioUtils.FireCustomEvent("BombSFX", 0.5f);
			}
		}

        protected override void Deactivate ()
        {
			Stage.Current.Board.TouchSlotEvent -= OnTouchEvent;
            RemoveScreenBorderVisual();
            TintBackground(Color.white);
            base.Deactivate ();
        }

		protected override void SearchDetonateCoords(int rank)
		{
            count--;
            // The hint receives count after the decrement, so it shows the detonations still left.
            UpdateHint(rank, (int)this.mode, width, count);

			detonateCoordList.Clear();
			// The band starts floor((width-1)/2) before the target. Width 3 covers q-1 to q+1, and
			// width 2 covers q and q+1.
			int startCol = lastHc.q - Mathf.FloorToInt((width - 1) / 2f);
            int startRow = lastHc.r - Mathf.FloorToInt((width - 1) / 2f);
            for (int n = 0; n < width; n++)
            {
                int q = startCol + n;
                for (int i = 0; i < HexUtils.NumRows(q); i++)
                {
                    HexCoord hc = new HexCoord(q, i);
                    // The Contains checks stop cells where a row and a column overlap from being
                    // added twice.
                    if (detonateCoordList.Contains(hc) == false)
                        detonateCoordList.Add(hc);
                }
                int r = startRow + n;
                for (int i = 0; i < HexUtils.Columns; i++)
                {
                    HexCoord hc = new HexCoord(i, r);
                    if (detonateCoordList.Contains(hc) == false)
                        detonateCoordList.Add(hc);
                }
            }
		}
	}
}

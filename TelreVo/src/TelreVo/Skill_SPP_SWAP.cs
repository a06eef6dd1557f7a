/*
 * Lets the player touch two board blocks and swap them, repeating up to a per-rank number of swaps
 * before the skill ends. ActivateFunction reads the hint mode and the swap count, subscribes
 * OnTouchSlot, turns off ordinary dragging and freezes monsters. OnTouchSlot records the first and
 * second slot, halts input, falling and matching, and calls SwapBlock, which queues two
 * animations. TickFunction advances those animations; when the list empties, SkillProgessEnding
 * restores the board and counts the swap, and input reopens once the board is idle again. After
 * the last swap, delayToExit runs down and Deactivate undoes the setup.
 */
using UnityEngine;

using TelreVo.Game.Shared;
using System.Collections.Generic;

namespace TelreVo
{
	public class Skill_SPP_SWAP : Skill
	{
		/// <summary>
		/// Seconds TickFunction waits between its board-idle checks; delayTimer is reset to this
		/// value after each check that doesn't return early.
		/// </summary>
		const float DelayBetweenBlocks = 0.1f;

		float delayTimer = DelayBetweenBlocks;

		/// <summary>
		/// The first and second touched slots of the current pair. SkillProgessEnding clears both,
		/// so a null slot1 means the next touch starts a new pair.
		/// </summary>
		Slot slot1 = null, slot2 = null;

		/// <summary>
		/// Read from rank param 0 and only passed on to UpdateHint.
		/// </summary>
		int mode = 0;

		/// <summary>
		/// Total swaps allowed, from rank param 1. The remaining count shown is count -
		/// completeCount, so with count 3 one finished swap shows 2.
		/// </summary>
		int count = 0;

		int completeCount = 0;

		/// <summary>
		/// When positive, TickFunction counts it down only after every swap animation is finished,
		/// then calls Deactivate. SkillProgessEnding sets it to 0.5 s after the final swap.
		/// </summary>
		float delayToExit = 0f;

		/// <summary>
		/// Set at activation and after each swap, so TickFunction re-enables input, hides the dark
		/// field and re-disables dragging once the board has settled.
		/// </summary>
		bool waitForBoardIdle = false;

		 static readonly Color tint = new Color(255f / 255f, 21f / 255f, 210f / 255f);

		readonly List<BlockSwapAnimation> swapAnim = new List<BlockSwapAnimation>();

		/// <summary>
		/// Selection effects spawned by SelectSlot. They are released to the pool at the end of
		/// each swap and again in Deactivate.
		/// </summary>
		readonly List<GameObject> blockVfxList = new List<GameObject>();

		/// <summary>
		/// Created once by InitialTextObjects and reused across activations; shows the number of
		/// swaps left.
		/// </summary>
		UIGraphicNumber jetCountdown = null;

		readonly static Color jetCountdownColor = new Color(98f / 255f, 216f / 255f, 1f);

		/// <summary>
		/// Blocks whose dragging this skill switched off, so that EnableDragging(true) restores
		/// only those blocks.
		/// </summary>
		readonly List<Block> draggableList = new List<Block>();

		public Skill_SPP_SWAP(SkillProperties props, int level) : base(props, level) { }

		public override void TickFunction(float dt)
		{
			base.TickFunction(dt);

			// Runs backwards so RemoveAt doesn't skip an entry. The empty check sits inside the
			// loop, so SkillProgessEnding runs on the tick that removes the last animation, not on
			// ticks when the list was already empty.
			for(int i = swapAnim.Count - 1; i >= 0; --i)
			{
				swapAnim[i].Update(dt);
				if(swapAnim[i].IsDone)
				{
					swapAnim.RemoveAt(i);
				}

				if(swapAnim.Count == 0)
				{
					SkillProgessEnding();
				}
			}

			if(delayToExit > 0f)
			{
				// The exit countdown waits for any swap animation still in flight.
				if(swapAnim.Count > 0)
					return;

				delayToExit -= dt;
				if(delayToExit <= 0f)
				{
					Deactivate();
				}
				return;
			}

			if(delayTimer > 0f)	
			{
				delayTimer -= dt;
				return;
			}

			if(waitForBoardIdle == true && Stage.Current.Board.IsIdle)
			{
				waitForBoardIdle = false;
				Stage.Current.Board.InputEnabled = true;
				Hud.Instance.darkField.gameObject.SetActive(false);
				// Scans the board again, so any block whose CanDrag became true since the last
				// scan is also switched off and recorded.
				EnableDragging(false);
				return;
			}

			delayTimer = DelayBetweenBlocks;
		}

		bool CanChange(Block block)
		{
			if (null == block)
				return false;

			if (block.CanDetonate == false || block.IsLocked == true)
				return false;
			
			if (block.IsInPlace == false)
				return false;

			return true;
		}

		void SelectSlot(Slot slot)
		{
			var vfx = PlayBlockVisual(Rank, slot.block);
			vfx.particleSystem.Play();
			blockVfxList.Add(vfx);


			AudioUtils.FireCustomEvent("FriendBlockSelectionIce");
			
		}

		/// <summary>
		/// Swaps the references in both directions, each block's Slot and each slot's block, so the
		/// two views agree. Positions are not changed here; the queued animations move the visuals.
		/// </summary>
		void SwapBlock(Slot slotA, Slot slotB)
		{
			var blockA = slotA.block;
			var blockB = slotB.block;

			blockA.Slot = slotB;
			blockB.Slot = slotA;

			slotA.block = blockB;
			slotB.block = blockA;

			AddBlockSwapAnimation(blockA);
			AddBlockSwapAnimation(blockB);

			AudioUtils.FireCustomEvent("BlockSwap");
			AudioUtils.FireCustomEvent("GachaInstallmentCoin");
		}
		
		void AddBlockSwapAnimation(Block block)
		{
			var anim = new BlockSwapAnimation();
			// Called after the slot exchange, so block.Slot is already the destination slot.
			anim.Initialize(block.Slot);
		
			// Both ends are offset in depth by SkillScreenVfx. SkillProgessEnding later subtracts
			// the same offset from each block's position.
			anim.swapFromPos.z += UIDepthDefinition.SkillScreenVfx;
			anim.swapToPos.z = block.transform.position.z + UIDepthDefinition.SkillScreenVfx;
			anim.Speed = 3f / 1f;
		
			swapAnim.Add(anim);
			// Stays Above until SkillProgessEnding resets it to Below.
			block.ConnectionLayer = (int)ConnectionLayer.Above;
		}

		/// <summary>
		/// Runs once per finished swap. It undoes the depth offset and layer change on both blocks,
		/// returns the selection effects to the pool, re-enables falling and matching, and advances
		/// the counter. With count 2, the first call shows 1; the second sets the 0.5 s exit delay
		/// and unsubscribes touch so no third pair can start.
		/// </summary>
		void SkillProgessEnding()
		{
			slot1.block.Position -= Vector3.forward * UIDepthDefinition.SkillScreenVfx;
			slot2.block.Position -= Vector3.forward * UIDepthDefinition.SkillScreenVfx;
			slot1.block.ConnectionLayer = (int)ConnectionLayer.Below;
			slot2.block.ConnectionLayer = (int)ConnectionLayer.Below;

			ParticleSystem ps = slot1.block.GetComponentInChildren<ParticleSystem>();
			ObjectPool.Instance.ReleaseObject(ps.gameObject);
			ps = slot2.block.GetComponentInChildren<ParticleSystem>();
			ObjectPool.Instance.ReleaseObject(ps.gameObject);

			for (int i = 0; i < blockVfxList.Count; ++i)
			{
				ObjectPool.Instance.ReleaseObject(blockVfxList[i]);
			}
			blockVfxList.Clear();
			
			Hud.Instance.dragHint.Release(Hud.Instance.transform);
			
			Stage.Current.Board.BlockFallingEnabled = true;
			Stage.Current.Board.BlockDropVelocity = 5500f;
			Stage.Current.Logic.IsBlockMatchingEnabled = true;
			waitForBoardIdle = true;

			slot1 = null;
			slot2 = null;

			++completeCount;

			UpdateHint(Rank, mode, count - completeCount);

			jetCountdown.SetNumber(count - completeCount);
			if(count <= completeCount)
			{
				delayTimer = 0f;
				delayToExit = 0.5f;
				Stage.Current.Board.TouchSlotEvent -= this.OnTouchSlot;
			}
		}

		protected override void ActivateFunction()
		{
			swapAnim.Clear();
			draggableList.Clear();
			base.ActivateFunction();

			// Rank param index 0 is the hint mode and index 1 is the number of swaps.
			mode = GetParam(Rank, 0).GetInt();
			count = GetParam(Rank, 1).GetInt();
			
			// Must come after count is read, because the first creation sets the countdown number
			// from it.
			InitialTextObjects();

			completeCount = 0;

			delayToExit = 0f;

			// Makes the first idle tick enable input and disable dragging.
			waitForBoardIdle = true;

			slot1 = null;
			slot2 = null;

			TintBackground(tint);


			// play over vfx
			switch(Rank)
			{
				case 1:
					PlayScreenSideVisual(Rank, -5f, 0f, Anchor.BotCenter);
					break;
				case 2:
					PlayScreenSideVisual(Rank, -5f, 0f, Anchor.BotCenter, Anchor.TopCenter);
					break;
				case 3:
					PlayScreenSideVisual(Rank, -5f, 0f, Anchor.BotCenter, Anchor.TopCenter, Anchor.MidLeft, Anchor.MidRight);
					break;
			}

			AudioUtils.FireCustomEvent("IceWind");

			// Turns off normal drags so touches only select slots; Deactivate reverses this
			// through draggableList.
			EnableDragging(false);
			FreezeMonsters(true);

			Stage.Current.Board.BlockFallingEnabled = true;
			Stage.Current.Board.BlockDropVelocity = 5500f;
			Stage.Current.Board.TouchSlotEvent += this.OnTouchSlot;

			jetCountdown.gameObject.SetActive(true);
			jetCountdown.SetNumber(count);
		}

		/// <summary>
		/// Also reached from TickFunction after the exit delay. Removing the touch handler again
		/// there does nothing, because removing a handler that isn't subscribed has no effect on a
		/// C# event.
		/// </summary>
		protected override void Deactivate()
		{
			for (int i = 0; i < blockVfxList.Count; ++i)
			{
				ObjectPool.Instance.ReleaseObject(blockVfxList[i]);
			}
			blockVfxList.Clear();

			Stage.Current.Logic.IsBlockMatchingEnabled = true;
			Stage.Current.Board.TouchSlotEvent -= this.OnTouchSlot;

			EnableDragging(true);
			FreezeMonsters(false);

			RemoveScreenBorderVisual();
			TintBackground(Color.white);

			jetCountdown.gameObject.SetActive(false);
			base.Deactivate();
		}

		/// <summary>
		/// Ignores touches while the board is moving and on locked, empty or non-detonatable slots.
		/// Clearing the drag info and ending drag input keeps the touch from also starting a normal
		/// drag.
		/// </summary>
		private void OnTouchSlot(Slot slot)
		{
			if (!Stage.Current.Board.IsIdle)
				return;

			if (slot == null || slot.isLocked || slot.block == null || slot.block.CanDetonate == false || slot.block.IsLocked)
			{
				return;
			}
			Stage.Current.Board.dragGroup.dragInfos.Clear();
			Stage.Current.Board.EndDragInput();

			if(slot1 == null) // first selected block
			{
				slot1 = slot;
				SelectSlot(slot);
			}
			else
			{
				// ignore same slot
				if (slot1 == slot)
					return;
				slot2 = slot;
				SelectSlot(slot);
				// Stops input, falling and matching so the two blocks animate undisturbed.
				// SkillProgessEnding and the idle check in TickFunction restore them.
				Stage.Current.Board.InputEnabled = false;
				Stage.Current.Board.BlockFallingEnabled = false;
				Stage.Current.Board.BlockDropVelocity = 0f;
				Stage.Current.Logic.IsBlockMatchingEnabled = false;
				Hud.Instance.darkField.gameObject.SetActive(true);
				SwapBlock(slot1, slot2);
			}
		}

		/// <summary>
		/// With false, scans every slot and switches off swappable blocks that are draggable,
		/// recording each block once. With true, restores only the recorded blocks and skips null
		/// entries.
		/// </summary>
		void EnableDragging(bool enable)
		{
			if(enable == true)
			{
				for(int i = 0; i < draggableList.Count; ++i)
				{
					if(draggableList[i] == null)
						continue;
					
					draggableList[i].CanDrag = true;
				}
			}
			else
			{
				var slots = Stage.Current.Board.Slots;
				for(int i = 0; i < slots.Length; ++i)
				{
					if(slots[i] == null || slots[i].isLocked == true)
						continue;

					var block = slots[i].block;
					if(block == null || block.CanSwap == false)
					{
						continue;
					}

					if(block.CanDrag == true)
					{
						block.CanDrag = false;

						if(draggableList.Contains(block) == false)
						{
							draggableList.Add(block);
						}
					}
				}

			}
		}

		void FreezeMonsters(bool freeze)
		{
			for (int i = Stage.Current.Monsters.Count - 1; i >= 0; --i)
			{
				Stage.Current.Monsters[i].Freeze(freeze);
			}
		}

		/// <summary>
		/// Builds the countdown once; later calls return early. It is parented under the stage
		/// timer and given a sliced background tinted by the owner hero's element colour, then
		/// hidden until ActivateFunction shows it.
		/// </summary>
		void InitialTextObjects()
		{
			if(jetCountdown != null)
				return;
			// count down time
			jetCountdown = ((GameObject)Object.Instantiate(Resources.Load<GameObject>("UI/Stage/GraphicNumber"))).GetComponent<UIGraphicNumber>();
			jetCountdown.name = "jetCount";
			CreateTextMeshShadow("skillText", jetCountdown.transform, new Vector3(5f, -35f, 0f),
				TextAnchor.UpperLeft, 30, eLocalizationId.SKILL_GI_001_NAME);

			jetCountdown.transform.parent = Hud.Instance.stageTimer.transform;
			jetCountdown.transform.localPosition = new Vector3(15f, 10f, UIDepthDefinition.SkillScreenVfx);
			jetCountdown.transform.localScale = new Vector3(1f, 1f, 1f);
			jetCountdown.SetNumberType(UIGraphicNumber.NumberType.Load);
			jetCountdown._alignment = TextAlignment.Left;
			jetCountdown.SetNumber(count);
			jetCountdown.SetColor(jetCountdownColor);

			// JET background
			StageHero hero = CharacterPool.Instance.GetHeroTemplate(SkillOwnerBlockId, CharacterRole.Main);
			ex3DSprite bkSpr = (ex3DSprite)Object.Instantiate(Hud.Instance.darkField);
			bkSpr.name = "skillTimerBg";
			bkSpr.textureInfo = Hud.Instance.iconTreasureBox.atlas.GetTextureInfoByName("ribbon_Gray");
			bkSpr.spriteType = exSpriteType.Sliced;
			bkSpr.width = 300f;
			bkSpr.height = 170f;
			bkSpr.shader = Shader.Find("ex2D/Alpha Blended HSL");
			bkSpr.color = ElementColor.GetHSLColor(hero.ElementType);
			bkSpr.gameObject.SetActive(true);
			bkSpr.transform.parent = jetCountdown.transform;
			bkSpr.transform.localPosition = new Vector3(50f, -50f, 2f);
			bkSpr.transform.localScale = new Vector3(1.2f, 1.2f, 1f);
			jetCountdown.gameObject.SetActive(false);
		}
	}
}

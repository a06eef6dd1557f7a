/*
 * Runs a multi-round skill that cycles blocks through chosen board columns. Activation picks a
 * random column holding a detonatable block and shows a hero face and screen visuals. TickFunction
 * then steps a state machine after each delay: replay the speaker effect Rank-1 times, then gather
 * and lock blocks from lineCount columns. Next it shifts each block into the next one's slot and
 * waits for the animations and the board to settle. This repeats for count rounds. While waiting,
 * a pre-match handler widens matched groups by one ring of neighbours.
 */
using System.Collections.Generic;
using TelreVo.Game.Shared;
using UnityEngine;
using Random = UnityEngine.Random;

namespace TelreVo
{
	public class Skill_SPP_WATERFALL : Skill
	{
		private enum State
		{
			PlaySpeaker,

			SearchForBlocks,
			RotateBlocks,			
			WaitForIdle,

			End
		}

		private State state;
		/// <summary>
		/// Blocks collected this round, ordered bottom to top within each column; their slots stay
		/// locked until ReleaseBlock.
		/// </summary>
		private List<Block> toRotate = new List<Block>();
		private List<BlockSwapAnimation> swapAnim = new List<BlockSwapAnimation>();
		private int randomLine;
		private int lineCount;
		private int count;

		private float delayTimer;

		private GameObject face;

		private int speakerRepeatCount;
		private int blockCounter;

		//===============================================================
		public Skill_SPP_WATERFALL(SkillProperties props, int level) : base(props, level) {}
		
		//===============================================================
		public override void TickFunction(float dt)
		{
			base.TickFunction(dt);			
			// Every state waits until delayTimer runs out, so the 0.2 set before most transitions
			// spaces the steps apart.
			if(!TickDelay(dt))
			{
				return;
			}
			switch(state)
			{
			case State.PlaySpeaker:
				TickPlaySpeaker(dt);
				break;

			case State.SearchForBlocks:
				TickSearchForBlocks(dt);
				break;

			case State.RotateBlocks:
				TickRotateBlocks(dt);
				break;			
			
			case State.WaitForIdle:
				TickWaitForIdle(dt);
				break;

			case State.End:
				TickEnd(dt);
				break;
			}
		}

		//===============================================================
		private bool TickDelay(float dt)
		{
			if(delayTimer > 0)
			{
				delayTimer -= dt;		
				return false;
			}
			return true;
		}
		
		//===============================================================
		private bool TickPlaySpeaker(float dt)
		{
			// Waits for the first screen effect to finish so each replay starts after the previous
			// one; with Rank 3 the effects replay twice before blocks are searched.
			if(extraScreenVfx[0].animation.isPlaying)
			{
				return false;
			}

			if(speakerRepeatCount <= 0)
			{
				AudioUtils.StopAllOfSound("SE_ENEMY_RAPID_TAP_FAIL_00");

				AudioUtils.StopAllOfSound("SE_UI_TAPTAPTAP_01");
				AudioUtils.StopAllOfSound("SE_UI_TAPTAPTAP_02");

				ObjectPool.Instance.ReleaseObject(face);
				face = null;

				RemoveScreenBorderVisual();

				state = State.SearchForBlocks;
				return true;
			}

			speakerRepeatCount--;

			for(int i = 0; i < extraScreenVfx.Count; i++)
			{
				extraScreenVfx[i].animation.Play();
				extraScreenVfx[i].particleSystem.Play();
			}

			return false;
		}

		//===============================================================
		private void TickSearchForBlocks(float dt)
		{			
			SearchForBlocks();	

			// The dark field stays on through the rotation; TickWaitForIdle hides it and uses its
			// state to tell that the blocks are not yet released.
			if(!Hud.Instance.darkField.isActiveAndEnabled)
			{
				Hud.Instance.darkField.gameObject.SetActive(true);
			}

			delayTimer = 0.2f;
			state = State.RotateBlocks;
		}		

		//===============================================================
		private void TickRotateBlocks(float dt)
		{
			RotateBlocks();

			blockCounter++;
			Vector3 textPos = Vector3.zero;
			// The round counter floats at the x position of column randomLine, row 0, at
			// screen-effect depth.
			textPos.x = Stage.Current.Board.GetSlot(randomLine, 0).Position.x;
			textPos.z = UIDepthDefinition.SkillScreenVfx;

			GameObject floatingText = ObjectPool.Instance.SpawnObject(Hud.Instance.floatingText, textPos);
			floatingText.transform.localScale = new Vector3(2, 2, 1);
			floatingText.GetComponent<UIFloatingText>().OneShot(blockCounter.ToString(), Color.white, 0.5f);

			delayTimer = 0.2f;
			state = State.WaitForIdle;
			// Lets OnGroupPreMatchedEvent widen groups once for this rotation.
			allowExtendedJet = true;
		}

		//===============================================================
		private void TickWaitForIdle(float dt)
		{
			if(!TickSwapAnim(dt))
			{
				return;
			}

			// The first pass after the animations finds the dark field still on, so it hides it
			// and unlocks the blocks. Later passes wait for the board to go idle, then turn
			// matching off for the next round.
			Stage.Current.Logic.IsBlockMatchingEnabled = true;
			if(Hud.Instance.darkField.isActiveAndEnabled)
			{
				Hud.Instance.darkField.gameObject.SetActive(false);
				for(int i = 0; i < toRotate.Count; i++)
				{
					ReleaseBlock(toRotate[i]);
				}
				toRotate.Clear();				
			}
			else if(Stage.Current.Board.IsIdle)
			{
				Stage.Current.Logic.IsBlockMatchingEnabled = false;
				delayTimer = 0.2f;
				state = State.End;
			}
		}

		//===============================================================
		private void TickEnd(float dt)
		{
			// count is the number of rounds; with count 3 the search, rotate and wait cycle runs
			// three times.
			count--;
			if(count <= 0)
			{
				SkillProgessEnding();
			}
			else
			{
				state = State.SearchForBlocks;
			}
		}

		//===============================================================
		private bool TickSwapAnim(float dt)
		{
			// Iterates backwards so RemoveAt doesn't skip entries; an animation whose slot or
			// block has vanished is dropped like a finished one.
			for(int i = swapAnim.Count - 1; i >= 0; i--)
			{
				swapAnim[i].Update(dt);
				if(swapAnim[i].IsDone || swapAnim[i].swapSlot == null || swapAnim[i].swapBlock == null)
				{
					swapAnim.RemoveAt(i);
				}
			}
			return swapAnim.Count == 0;
		}

		//===============================================================
		private void SearchForBlocks()
		{
			for(int i = 0; i < toRotate.Count; i++)
			{
				ReleaseBlock(toRotate[i]);
			}
			toRotate.Clear();

			int offset = 0;
			// offset carries over between lines, so a skipped column shifts all later ones. With 7
			// columns, randomLine 5, lineCount 3 and an unusable column 6, the picks are 5, 0 and
			// 1.
			for(int i = 0; i < lineCount; i++)
			{
				int q = (randomLine + i + offset) % HexUtils.Columns;

				int iterCount = HexUtils.Columns;
				while(!HasSlotInColumn(q))
				{
					offset += 1;
					q = (randomLine + i + offset) % HexUtils.Columns;
					iterCount--;
					// After Columns shifts without finding a usable column the search stops,
					// keeping any blocks already gathered.
					if(iterCount <= 0)
					{
						return;
					}
				}

				for(int r = HexUtils.NumRows(q) - 1; r >= 0; r--)
				{
					Slot slot = Stage.Current.Board.GetSlot(q, r);
					// Locked slots are skipped and AddBlock locks each slot it takes, so a column
					// revisited after wrapping adds no block twice.
					if(slot == null || slot.isLocked || slot.block == null || slot.block.IsLocked)
					{
						continue;
					}

					// Non-detonatable bombs are taken as well as detonatable blocks, though only
					// detonatable blocks make a column usable.
					if(BombHelper.IsNonDetonateableBomb(slot.block.Type))
					{
						AddBlock(slot.block);
					}
					else if(slot.block.CanDetonate)
					{
						AddBlock(slot.block);
					}
				}
			}
		}

		//===============================================================
		private void AddBlock(Block block)
		{
			// Raises the block to screen-effect depth and the upper connection layer; ReleaseBlock
			// undoes both by zeroing local z.
			block.transform.position += Vector3.forward * UIDepthDefinition.SkillScreenVfx;
			block.ConnectionLayer = (int)ConnectionLayer.Above;
			
			block.Slot.isLocked = true;
			toRotate.Add(block);
		}

		//===============================================================
		private void ReleaseBlock(Block block)
		{
			if(block == null)
			{
				return;
			}

			Vector3 pos = block.transform.localPosition;
			pos.z = 0;
			block.transform.localPosition = pos;

			block.ConnectionLayer = (int)ConnectionLayer.Below;
			block.Slot.isLocked = false;
		}

		//===============================================================
		private void RotateBlocks()
		{
			if(toRotate.Count <= 0)
			{
				return;
			}

			int i = 0;
			Slot slot = toRotate[0].Slot;

			// Each block moves into the next block's slot and the last moves into the first's: A,
			// B, C in slots 1, 2, 3 end up in slots 2, 3, 1.
			for(i = 0; i < toRotate.Count-1; i++)
			{
				toRotate[i].Slot = toRotate[i+1].Slot;
			}
			toRotate[i].Slot = slot;

			for(i = 0; i < toRotate.Count; i++)
			{				
				toRotate[i].Slot.block = toRotate[i];
				toRotate[i].SetConnections(0);

				toRotate[i].Slot.block.wasSkillModified = true;

				BlockSwapAnimation anim = new BlockSwapAnimation();
				anim.Initialize(toRotate[i].Slot);
				// The target z is taken from the block, which AddBlock raised to screen-effect
				// depth.
				anim.swapToPos.z = toRotate[i].Slot.block.transform.position.z;
				swapAnim.Add(anim);
			}
		}

		//===============================================================
		private void SkillProgessEnding()
		{
			delayTimer = 0;
			for(int i = 0; i < toRotate.Count; i++)
			{
				ReleaseBlock(toRotate[i]);
			}
			toRotate.Clear();

			Deactivate();
		}

		//===============================================================
		protected override void Deactivate()
		{
			for(int i = 0; i < toRotate.Count; i++)
			{
				ReleaseBlock(toRotate[i]);
			}
			toRotate.Clear();

			if(face != null)
			{
				ObjectPool.Instance.ReleaseObject(face);
				face = null;
			}

			RemoveScreenBorderVisual();
			base.Deactivate();
		}

		//===============================================================
		protected override void ActivateFunction()
		{
			swapAnim.Clear();	
			base.ActivateFunction();

			// Rank selects the parameter row: entry 0 is the number of columns per round and entry
			// 1 the number of rounds.
			lineCount = GetParam(Rank, 0).GetInt();
			count = GetParam(Rank, 1).GetInt();

			int attemptCount = HexUtils.Columns;
			randomLine = Random.Range(0, HexUtils.Columns);
			// Retries random columns at most Columns times; if none has a usable block, the skill
			// deactivates without showing visuals.
			while(!HasSlotInColumn(randomLine))
			{
				randomLine = Random.Range(0, HexUtils.Columns);
				attemptCount--;
				if(attemptCount <= 0)
				{
					Deactivate();
					return;
				}
			}			

			PlayScreenSideVisual(Rank, 30, 180, new Anchor[]{Anchor.BotLeft, Anchor.TopLeft, Anchor.BotRight, Anchor.TopRight});			
			
			//character
			StageCharacter heroData = CharacterPool.Instance.heroTemplates[SkillOwnerBlockId][0];			
			face = ObjectPool.Instance.SpawnObject(CharacterPool.Instance.baseHeroTemplate.gameObject, Vector3.forward * UIDepthDefinition.SkillScreenVfx);
			face.transform.localScale = Vector3.one * 5;
			face.transform.rotation = Quaternion.identity;

			SpriteRenderer sr = face.GetComponentInChildrenFast<SpriteRenderer>();
			sr.sprite = heroData.face.sprite;
			sr.animation.Play();

			delayTimer = 1f;
			speakerRepeatCount = Rank - 1;
			blockCounter = 0;
			state = State.PlaySpeaker;

			AudioUtils.FireCustomEvent("EnemyAngerGaugeFill");
			AudioUtils.FireCustomEvent("EnemyRapidTapFail0");
			AudioUtils.FireCustomEvent("Tap1");
			AudioUtils.FireCustomEvent("Tap2");

			// Removing first keeps a single subscription across activations. The handler stays
			// attached after deactivation, and its IsActive check keeps it idle then.
			Stage.Current.Board.GroupPreMatchedEvent -= OnGroupPreMatchedEvent;
			Stage.Current.Board.GroupPreMatchedEvent += OnGroupPreMatchedEvent;
		}

		//===============================================================
		private bool HasSlotInColumn(int q)
		{
			// Counts slots that are unlocked and hold a detonatable block; any one such slot makes
			// the column usable.
			int count = 0;
			for(int r = HexUtils.NumRows(q) - 1; r >= 0; r--)
			{
				Slot slot = Stage.Current.Board.GetSlot(q, r);
				if(slot == null || slot.isLocked || slot.block == null || !slot.block.CanDetonate)
				{
					continue;
				}
				count++;
			}
			return count > 0;
		}

		//===============================================================
		private bool allowExtendedJet;

		private void OnGroupPreMatchedEvent(List<Group> groups)
		{
			if(!IsActive)
			{
				return;
			}
			if(!allowExtendedJet)
			{
				return;
			}
			if(state != State.WaitForIdle)
			{
				return;
			}
			// Cleared at once so only the first pre-match of a round is widened.
			allowExtendedJet = false;

			// Collects every coordinate already in any group, so each neighbour is added to at
			// most one group.
			List<HexCoord> existingCoords = new List<HexCoord>();
			for(int i = 0; i < groups.Count; i++)
			{
				Group fg = groups[i];
				for(int j = 0; j < fg.blocks.Count; j++)
				{
					BlockInfo info = fg.blocks[j];
					if(!existingCoords.Contains(info.hc))
					{
						existingCoords.Add(info.hc);
					}
				}
			}

			for(int i = 0; i < groups.Count; i++)
			{
				Group fg = groups[i];
				// Walks backwards from the original last entry, so neighbours appended below are
				// not expanded again and growth stays one ring deep.
				for(int j = fg.blocks.Count-1; j >= 0; j--)
				{
					BlockInfo info = fg.blocks[j];
					List<HexCoord> l = HexUtils.GetNeighbours(info.hc, 1, true);
					for(int n = 0; n < l.Count; n++)
					{
						HexCoord c = l[n];
						if(existingCoords.Contains(c))
						{
							continue;
						}
						Slot s = Stage.Current.Board.GetSlot(c);
						if(s == null || s.block == null || s.block.Type == BlockType.NULL || !s.block.CanDetonate)
						{
							continue;
						}
						existingCoords.Add(c);
						// Each added block gets a clear priority from RangeInt(2, 100000) on the
						// stage's generator.
						s.block.ClearPriority = Stage.Current.Rand.RangeInt(2, 100000);

						BlockInfo newInfo = new BlockInfo(s, 0f);
						newInfo.block = s.block;
						fg.blocks.Add(newInfo);
					}
				}
			}
		}
	}
}

/*
 * Raises the score and attack multipliers of hero character blocks one at a time, with staged
 * visuals. ActivateFunction reads the bonus percentage and calls the virtual FindBlocks to fill
 * heroBlocks, then prepares the hero face; it deactivates at once if the list is empty.
 * TickFunction waits for the face, then alternates two phases per block. The first phase applies
 * the bonus, lifts the block to the upper connection layer and shows either a bomb glow or a mark
 * effect. The second phase shows floating texts and, when DestroyBlock is set, adds the block to
 * attackGroup. After the last block, the group is queued for removal, and Deactivate lowers the
 * blocks again and unlocks their slots.
 */
using System.Collections.Generic;
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
	public class Skill_HeroBlockPowerUp : Skill {
		/// <summary>
		/// 스킬 파워업 수치
		/// </summary>
		protected float scoreBonusMultiplier;

		/// <summary>
		/// 파편이 휘감기는 블럭들
		/// </summary>
		protected List<StageCharacter> heroBlocks = new List<StageCharacter>();

		/// <summary>
		/// 블럭 터짐 형태
		/// </summary>
		protected bool DestroyBlock {get; set;}

		/// <summary>
		/// 완료된 블럭들 개수
		/// </summary>
		protected int completeCount;

		/// <summary>
		/// 블럭과 블럭 사이의 연출 시간을 기다리기 위한 계산
		/// </summary>
		private const float delayPerBlock = 0.2f;
		/// <summary>
		/// Countdown during which TickFunction returns early: 0.3 seconds after the first phase of
		/// a block and 0.2 seconds after the second.
		/// </summary>
		private float delayTimer;

		/// <summary>
		/// 블럭의 스킬파워업시 뿅 표시 비주얼
		/// </summary>
		private GameObject floatingText;

		/// <summary>
		/// 블럭 파편 외의 뿅 연출
		/// </summary>
		private bool isFirstVfx;

		/// <summary>
		/// 비주얼 연출이 끝나면 파괴됩니다.
		/// </summary>
		private Group attackGroup;

		/// <summary>
		/// 영웅 등장 연출 호출
		/// </summary>
		private float faceWaitTime;
		/// <summary>
		/// Seconds left in the 0.5 second fade of the face, which starts after faceWaitTime runs
		/// out.
		/// </summary>
		private float faceFadeOff;
		private SpriteRenderer face;

		private GameObject blockMarkVfx;

		public Skill_HeroBlockPowerUp(Game.Shared.SkillProperties props, int level)
		: base(props, level)
		{
			floatingText = Resources.Load<GameObject>("UI/Stage/FloatingTextIconSmall");
			blockMarkVfx = Resources.Load<GameObject>("Skills/Visual/SBS_SKILL00_CHAR_FOOD_HERO_052_BLOCK_RANK1");
		}

		protected override void ActivateFunction()
		{
			base.ActivateFunction();

			// The parameter is a percentage, so 25 becomes 0.25, which is added to both
			// multipliers and shown as 25%.
			scoreBonusMultiplier = GetParam(Rank, 0).GetInt() / 100f;


			heroBlocks.Clear();
			FindBlocks();

			// The face timers are set only when a screen effect exists; without one, they are not
			// reset here.
			if(null != ActiveScreenVfx)
			{
				var actor = CharacterPool.Instance.heroTemplates[SkillOwnerBlockId][0];
				face = ActiveScreenVfx.GetComponentInChildren<SpriteRenderer>();
				face.sprite = actor.face.sprite;	
				face.color = Color.white;
				faceFadeOff = 0.5f;
				faceWaitTime = 0.5f;
			}

			// With no blocks, Deactivate has nothing to restore and the skill ends immediately.
			if(0 >= heroBlocks.Count)
			{
				Deactivate();
				return;
			}

			completeCount = 0;
			delayTimer = delayPerBlock;
			isFirstVfx = true;

			attackGroup = new Group();
			attackGroup.blocks = new List<BlockInfo>();

			AudioUtils.FireCustomEvent("SecretFloorClear00");
		}
		
		protected override void Deactivate()
		{
			for(int i = 0; i < heroBlocks.Count; ++i)
			{
				if(null == heroBlocks[i])
					continue;

				// Undoes the z offset and the Above layer applied in the first phase.
				heroBlocks[i].ParentBlock.Position -= Vector3.forward * UIDepthDefinition.SkillScreenVfx;
				heroBlocks[i].ParentBlock.ConnectionLayer = (int)ConnectionLayer.Below;
				heroBlocks[i].ParentBlock.Slot.isLocked = false;
			}

			heroBlocks.Clear();
			base.Deactivate ();
		}

		/// <summary>
		/// 해당 블럭들을 찾아봅니다. 블럭과 이펙트 연출을 이 함수에서..
		/// </summary>
		protected virtual void FindBlocks()
		{
			
		}

		public override void TickFunction(float dt)
		{
			base.TickFunction(dt);

			if(false == IsActive)
				return;

			//영웅 등장 연출이 있다면...
			if(0 < faceWaitTime)
			{
				faceWaitTime -= dt;
				return; 
			}

			if(0 < faceFadeOff)
			{
				faceFadeOff -= dt;
				// The fade does not return, so the block timer counts down during it; at 0.25
				// seconds left, the color is halfway between clear and white.
				face.color = Color.Lerp(Color.clear, Color.white, faceFadeOff / 0.5f);
			}

			//연출 시간이 남아있다면..
			if(0 < delayTimer)
			{
				delayTimer -= dt;
				return;
			}

			// isFirstVfx selects which of the two phases the current block at completeCount is in;
			// completeCount advances only after the second phase.
			if(isFirstVfx)
			{
				delayTimer = 0.3f;
				PlayBlockVisual(Rank, heroBlocks[completeCount].ParentBlock);
				heroBlocks[completeCount].BaseScoreMultiplier += scoreBonusMultiplier;
				heroBlocks[completeCount].BaseAttackMultiplier += scoreBonusMultiplier;
				heroBlocks[completeCount].ParentBlock.Position += Vector3.forward * UIDepthDefinition.SkillScreenVfx;
				heroBlocks[completeCount].ParentBlock.ConnectionLayer = (int)ConnectionLayer.Above;

				if(DestroyBlock)
				{
					heroBlocks[completeCount].ParentBlock.EnableShake(true, 20f, -1f);
					// This glow is parented to the block itself and shifted one unit toward the
					// camera side.
					var localBombGlow = ObjectPool.Instance.SpawnObject(
						BoardVfx.Instance.bombGlow, heroBlocks[completeCount].transform.position 
						, heroBlocks[completeCount].ParentBlock.transform, null);
					localBombGlow.transform.position -= Vector3.forward;
				}
				else
				{
					GameObject vfx = ObjectPool.Instance.SpawnObject(blockMarkVfx, heroBlocks[completeCount].ParentBlock.Position, null, null);
					vfx.particleSystem.Play();
					vfx.transform.parent = heroBlocks[completeCount].ParentBlock.transform;
				}

				AudioUtils.FireCustomEvent("BlockCombo");						
				AudioUtils.FireCustomEvent("GachaCollectedChara01");

				isFirstVfx = false;
			}
			else
			{
				delayTimer = delayPerBlock;

				Localization localization =  GameData.Instance.Localization;
				var spawnPos = heroBlocks[completeCount].transform.position;
				// The texts are drawn at twice the screen effect depth, with the attack text 50
				// units below the score text.
				spawnPos.z = UIDepthDefinition.SkillScreenVfx * 2f;

				var go = ObjectPool.Instance.SpawnObject(floatingText, spawnPos, null, null);
				go.GetComponent<UIFloatingTextIcon>().OneShot(localization.Get(eLocalizationId.SCORE_BONUS) 
					+ "^FONTPIC_ICON_WHITE_ARROW^" + scoreBonusMultiplier * 100 + "%", Color.white, 2f);
				spawnPos.y -= 50;

				go = ObjectPool.Instance.SpawnObject(floatingText, spawnPos, null, null);
				go.GetComponent<UIFloatingTextIcon>().OneShot(localization.Get(eLocalizationId.ATTACK_BONUS)
					+ "^FONTPIC_ICON_WHITE_ARROW^" + scoreBonusMultiplier * 100 + "%", Color.white, 2f);
				

				if(DestroyBlock)
				{
					//확정적으로 터지는 블럭은 clearPriority를 줄여준다.
					heroBlocks[completeCount].ParentBlock.ClearPriority = Stage.Current.Rand.RangeInt(2, 100000);
					// Blocks are added in processing order and cleared only after the last one is
					// done.
					attackGroup.blocks.Add(new BlockInfo(heroBlocks[completeCount].ParentBlock.Slot, 0f));
				}
				isFirstVfx = true;
				++completeCount;

				// After the last block, the remover is queued only in destroy mode. Deactivation
				// happens in either mode.
				if(completeCount >= heroBlocks.Count)
				{
					if(DestroyBlock)
					{
						var remover = CreateRemover(attackGroup);
						Stage.Current.Board.AddBlockRemover(remover);
					}
					Deactivate();
				}
			}
		}

		/// <summary>
		/// 블럭들을 제거하는 부분
		/// </summary>
		private BlockRemover CreateRemover(Group group)
		{
			List<Group> groups = new List<Group>();
			groups.Add(group);

			var remover = new BlockRemover();
			remover.Initialize(groups, false, 0f, BlockRemover.Options.NO_SORT | BlockRemover.Options.NO_WAIT);

			return remover;
		}
	}
}

/*
 * Holds a main hero on the board and sends it out to attack when the block is cleared in a group.
 * Initialize asks Stage.Current for the hero, puts it under the block's anchor and sets its face,
 * plus its dead state in multiplayer. OnRemoved uses ShouldJet to pick between ejecting the hero
 * and playing a star burst, and updates scores, skill charge and experience either way.
 * Match-streak bonuses add a smaller Sub hero beside the block, which OnRemovedMatchStreak either
 * launches or hands to the group. Once a hero attacks, its field is set to null; OnFree passes
 * whatever is still held to RemoveHero.
 */
using TelreVo.Game.Shared;
using System;
using System.Linq;
using UnityEngine;

namespace TelreVo
{
	public class HeroBlock : Block
	{
		public const float SubEnterBlockSequenceDelaySeconds = 0.15f; // Sub encounter sequence delay
		/// <summary>
		/// The streak Sub sits 25 units left of the block at half scale, and the streak visual sits
		/// 25 units right.
		/// </summary>
		private static Vector3 MatchStreakSubLocalPosition = new Vector3(-25f, 0f, -1f);
		private static Vector3 MatchStreakSubLocalScale = new Vector3(0.5f, 0.5f, 1f);
		private static Vector3 MatchStreakVisualLocalPosition = new Vector3(25f, 0f, -0.5f);

		/// <summary>
		/// Stagger step for queued attacks. For example, sub index 3 starts 0.3 s after index 0.
		/// </summary>
		private static float SubAttackSequenceDelaySeconds = 0.1f;
		public static Vector3 HeroEggIdleScale = Vector3.one;
		public static Vector3 HeroFaceIdleScale = new Vector3(1.5f, 1.5f, 1f);
		public static Vector3 HeroFaceAttackScale = new Vector3(1.4f, 1.4f, 1f);
		public static Vector3 HeroFacePosition = new Vector3(0f, 0f, -2f);

		public StageHero Hero { get; set; }
		public StageHero Sub { get; set; }
		public bool IsSuperiorAttack { get; set; }
		public bool InvincibleAttackFlag { get; set; }
		/// <summary>
		/// Set in EjectHero to the group's SquadLeader whenever the group's id is not NULL.
		/// </summary>
		public StageHero mergeTarget { get; set; }

		/// <summary>
		/// Cached from Hero.ElementType during Initialize.
		/// </summary>
		private eElementTypeId elementType { get; set; }

		public bool IsHeroDead { get; private set; }
		public bool EnableAttack { get; set; }
		private LineRenderer skillGaugeFeedback;
		public SpriteRenderer CrackedIce;
		
		public HeroBlock()
			: base(BlockType.BTY_HERO)
		{
			IsSuperiorAttack = false;
			InvincibleAttackFlag = false;
		}

		protected override void Awake()
		{
			base.Awake();
		}

		public override void ShowCrack(bool show)
		{
			// The enabled check turns repeated calls with the same value into no-ops, so the crack
			// sound fires once per change to shown. The block sprite is hidden while the
			// cracked-ice sprite shows, and the reverse.
			if (CrackedIce != null && CrackedIce.enabled != show)
			{
				if (sprite != null)
					sprite.enabled = !show;
				CrackedIce.enabled = show;
				for (int i = 0; i < Connectors.Count; i++)
				{
					BlockConnector connector = Connectors[i];
					if (connector != null)
					{
						connector.ShowCrack(show);
					}
				}

				if (show)
					AudioUtils.FireCustomEvent("BlockCrack");
			}
		}

		/// <summary>
		/// A dead hero cannot attack and is tipped 90 degrees about the z axis; reviving sets the
		/// rotation back to 0.
		/// </summary>
		public void SetTransformHeroDie(bool bDie)
		{
			EnableAttack = !bDie;
			IsHeroDead = bDie;

			if (Hero != null)
			{
				if (bDie)
					Hero.transform.localRotation = Quaternion.AngleAxis(90, Vector3.forward);
				else
					Hero.transform.localRotation = Quaternion.AngleAxis(0, Vector3.forward);
			}
		}

		public override void Initialize(BlockId id, BlockProperties props)
		{
			// The id is remapped first, so the hero, base.Initialize and the face colour all use
			// the remapped id.
			id = RemapSpecialId(id);
			
			Hero = Stage.Current.AddHero(id, CharacterRole.Main);
			// If no hero comes back, the method returns before base.Initialize, and the rest of
			// the setup is skipped.
			if (Hero == null || Hero.transform == null)
				return;
			var oldPosition = Hero.transform.localPosition;
			Hero.transform.parent = anchor;
			Hero.transform.localPosition = oldPosition; // pos is reset to Vector3.zero cause of parenting..
			Hero.FaceAttackScale = HeroFaceAttackScale;

			// In multiplayer, the friend controller's dead record for this character decides
			// whether the hero starts tipped over and unable to attack.
			if (Stage.Current != null && Stage.Current.IsMultiplayer && MultiplayerStageFriendController.Instance != null)
			{
				bool bDie = MultiplayerStageFriendController.Instance.IsHeroDead(Hero.characterId);
				SetTransformHeroDie(bDie);
			}
			// The hero is tied to its slot and parent block before base.Initialize runs.
			Hero.Initialize(Slot);
			Hero.ParentBlock = this;
			base.Initialize(id, props);

			IsMatchingEnabled = true;
			CanBeTakenByMonster = false;
			if (CrackedIce != null)
			{
				CrackedIce.color = base.color;
				CrackedIce.enabled = false;
			}
			EnableAttack = true;
			elementType = Hero.ElementType;

			// While a flash is running on the whole block, the face colour is blended from the
			// flash colour toward the element face colour by the timer's progress. At 0.5 it sits
			// halfway. Otherwise the plain element face colour is used.
			Color faceColor = (flashTimer.IsFinished || flashIceOnly)
				? GameConfig.Instance.GetElementFaceColor(Id)
				: Color.Lerp(flashColor, GameConfig.Instance.GetElementFaceColor(Id), flashTimer.Normalized());
			UpdateFaceColor(faceColor);

			if (Hero.face != null)
			{
				// Rental eggs keep unit scale; other heroes show their face at 1.5x.
				Hero.face.transform.localScale = (Hero.IsRentalEgg ? HeroEggIdleScale : HeroFaceIdleScale);
				Hero.face.transform.localPosition = HeroFacePosition;
			}
		}
		public void ChangeTo(BlockId id, BlockProperties props)
		{
			// Reassigns id and props in place without spawning a new main hero. It expects sprite
			// and CrackedIce to be set, and InitializeVfx reads Hero.ElementType, so Hero must
			// also be set.
			this.Id = id;
			this.Props = props;
			ParentBlock = null;

			color = GameConfig.Instance.GetBlockIdColor(id);
			sprite.color = color;
			for (int i = 0; i < Connectors.Count; i++)
				Connectors[i].sprite.color = color;
			InitializeVfx();

			CrackedIce.color = color;

			// Only an existing Sub is rebuilt, now for the new Id.
			ReloadSub();

			// Sets the face to the block colour rather than the element face colour.
			UpdateFaceColor(color);
		}

		public override void OnSwap()
		{
			base.OnSwap();
			AudioUtils.FireCustomEvent("BlockSwap");
		}

		private void EjectHero(Group group, int blockIndex, int subBlockIndex)
		{
			// Guards run in order: attack must be enabled, the stage must be in Play, an
			// auto-match only ejects when a skill modified the group, and a hero must be present.
			if (!EnableAttack)
				return;

			if (Stage.Current.State != StageState.Play)
				return;
			if (group.isAutoMatch && !group.wasSkillModified)
				return;
			if (null == Hero)
				return;

			// Resets the hero to the anchor at unit scale so the attack starts from the block.
			Hero.transform.localPosition = Vector3.zero;
			Hero.transform.localScale = Vector3.one;

			if (group.id != BlockId.NULL)
				mergeTarget = group.SquadLeader;

			// The main eject has no stagger; sub and bonus attacks are delayed by their index.
			float delay = 0f;

			// A snipe spawn is a group that dealt jet damage with no drag-appended blocks.
			Hero.IsSnipeSpawn = group.dragAppendedBlockCount == 0 && group.DidJetDamage;
			Hero.SetAttackParameters(delay, 1f, blockIndex, subBlockIndex, group);
			Hero.Attack(group.Targets, group, false);
			group.legendSpiceBoost = Hero.legendSpiceBoost;
			// A drag-appended block records its own hero as the last hero. Otherwise the squad
			// leader is recorded, or this hero if there is no leader.
			if (group.GetBlockInfo(this).wasAppended)
				group.SetLastHero(Hero, true);
			else
				group.SetLastHero(group.SquadLeader != null ? group.SquadLeader : Hero, true);
			// Dropping the reference leaves the flying hero to the attack, so this block's OnFree
			// no longer passes it to RemoveHero.
			Hero = null;
		}

		private void ChargeSkillBar(Group group)
		{
			if (!group.DidJetDamage)
				return;

			var stage = Stage.Current;
			var multiplier = stage.LeaderAbility.GetMultiplierValue(eSkillPartId.ConvertChargeToGaugeUp);
			// Charge grows with the streak. For example, a streak of 2 and a multiplier of 1.5
			// give (1 + 2) * 1.5 = 4.5.
			stage.SkillBar.Charge((1 + MatchStreakBonus) * multiplier);
			Hud.Instance.skillBar.Shake();
		}

		public override void OnRemoved(Group group, int blockIndex, int subBlockIndex)
		{
			// The same decision drives BreakVfx and the jet path below.
			bool doJet = ShouldJet(group);

			BreakVfx = doJet;

			// Score and the main attack count are updated whether or not the hero jets.
			group.AccumulateScore(Hero, true, group.ClearedMainBlockCount); // (only for main chars..)
			UpdateScores(group);

			IncrementMainCount();

			if (!doJet)
			{
				// Small jet star burtst for match only case
				ObjectPool.Instance.SpawnObject(BoardVfx.Instance.starBurstFx, Position);

				// With no jet, experience goes to a random monster, because the group may have no
				// targets.
				IncrementAutomatchedAttackerCount(true);
				return;
			}
		
			RegisterSkill();
			ChargeSkillBar(group);

			var stage = Stage.Current;

			IncrementAttackerCount(group, true);

			if (stage.State == StageState.Play && group.HasTarget)
			{
				// Charged groups do not eject the hero; the face is scaled up just before
				// ejecting.
				var triggerEject = !group.WasCharged;

				if (triggerEject)
				{
					Hero.face.transform.localScale = HeroFaceAttackScale;
					EjectHero(group, blockIndex, subBlockIndex);
				}	
			}

			// Bonus jets by charge counter
			if (0 < group.BonusHeroCount && blockIndex >= group.blocks.Count)
			{
				// Bonus jets fire only for blocks indexed past the group's main block list, and
				// only for groups without an id, without a squad leader, or made by an auto-match.
				// The counter is then zeroed so later blocks in the same group spawn no more.
				if (group.id == BlockId.NULL || group.SquadLeader == null || group.isAutoMatch)
				{
					for (int i = 0; i < group.BonusHeroCount; i++)
					{
						SpawnBonusMainAttack(group, i);
					}

					group.BonusHeroCount = 0;
				}
			}

			base.OnRemoved(group, blockIndex, subBlockIndex);
		}

		public override void Update()
		{
			base.Update();
			// While a flash runs, the ice copies the sprite colour every frame. The face also
			// blends unless the flash is ice-only.
			if (!flashTimer.IsFinished)
			{
				CrackedIce.color = base.sprite.color;
				if (!flashIceOnly)
				{
					Color faceColor = Color.Lerp(flashColor, GameConfig.Instance.GetElementFaceColor(Id), flashTimer.Normalized());
					UpdateFaceColor(faceColor);
				}
			}
		}

		private void UpdateScores(Group group)
		{
			// Only the part not yet awarded goes into a record. For example, char base 300 with
			// 200 awarded and snipe 50 with 50 awarded records 100 and 0. The awarded totals are
			// then raised so the next block in the same group does not count it again.
			if (group.CharBaseScore == group.AwardedScoreCharBase &&
				group.SnipeBonusScore == group.AwardedScoreSnipeBonus)
				return;

			var stageScore = Stage.Current.Logic.StageScore;
			var record = stageScore.RequestRecord();
			// This sums all jets..
			record.SetJetScore(group.CharBaseScore - group.AwardedScoreCharBase, group.SnipeBonusScore - group.AwardedScoreSnipeBonus, 0);
			Stage.Current.SpawnScoreElement(record, Vector3.zero);

			group.AwardedScoreCharBase = group.CharBaseScore;
			group.AwardedScoreSnipeBonus = group.SnipeBonusScore;
		}

		public override void AddMatchStreakBonus(int bonus, bool spawnFlyingSub, bool forceAllow)
		{
			base.AddMatchStreakBonus(bonus, spawnFlyingSub, forceAllow);

			// The bonus only grows while a streak visual exists, and it is capped at
			// DEF_MAX_STREAK_COUNT.
			if (0 < bonus && null != matchStreakVisual)
			{
				MatchStreakBonus = Mathf.Min(MatchStreakBonus + bonus, (int)GameDefinitions.DEF_MAX_STREAK_COUNT);
			}

			if (0 < MatchStreakBonus)
			{
				if (null != matchStreakVisual)
				{
					matchStreakVisual.transform.localPosition = MatchStreakVisualLocalPosition;
					matchStreakVisual.SetBonus(MatchStreakBonus);
				}

				// During Play with a flying sub requested, the sub is absorbed at once. Otherwise
				// the visual is synced first.
				if (spawnFlyingSub && Stage.Current.State == StageState.Play)
				{
					OnMatchStreakSubAbsorb();
				}
				else if (null != matchStreakVisual)
				{
					matchStreakVisual.Sync();
					OnMatchStreakSubAbsorb();
				}
			}
		}

		public void ClearMatchStreakBonus()
		{
			// Resets only the counter; any Sub and the streak visual are left as they are.
			MatchStreakBonus = 0;
		}

		// Merging effect..
		public override void OnMatchStreakSubAbsorb()
		{
			base.OnMatchStreakSubAbsorb();

			// The first absorb creates the Sub, places it beside the block at half scale and shows
			// the streak visual. Every absorb then shakes, pulses the scale, syncs the visual,
			// recolours the face and plays the level-up sound.
			if (null == Sub)
			{
				InitializeSub();
				if (Sub != null)
				{
					Sub.transform.localPosition = MatchStreakSubLocalPosition;
					Sub.transform.localScale = MatchStreakSubLocalScale;
				}

				matchStreakVisual.SetActive(true);
			}
			EnableShake(true, 40, 0.5f);
			PlayScaleOneShot(-15.5f);
			matchStreakVisual.Sync();

			Color faceColor = (flashTimer.IsFinished || flashIceOnly)
				? GameConfig.Instance.GetElementFaceColor(Id)
				: Color.Lerp(flashColor, GameConfig.Instance.GetElementFaceColor(Id), flashTimer.Normalized());
			UpdateFaceColor(faceColor);

			AudioUtils.FireCustomEvent("MPSkillComboLevelUp");
		}

		private bool ShouldJet(Group group)
		{
			var stage = Stage.Current;

			// Jet damage or a skill change always jets. Otherwise the block jets only in Play and
			// not for a pure auto-match, meaning matching was enabled and nothing was
			// drag-appended. An auto-match with one appended block in Play still jets.
			if (group.DidJetDamage || group.wasSkillModified)
				return true;

			return !(group.isAutoMatch && Stage.Current.Logic.WasBlockMatchingEnabled && group.dragAppendedBlockCount == 0) && stage.State == StageState.Play;
		}

		public override void OnRemovedMatchStreak(Group group, int blockIndex, int subBlockIndex)
		{
			// Pure auto-matches add no score and no sub attack.
			if (group.isAutoMatch && group.dragAppendedBlockCount == 0)
				return;

			group.AccumulateScore(Hero, false, group.ClearedMainBlockCount);
			UpdateScores(group);

			// Charged groups score the sub but send no attack.
			if (group.WasCharged)
				return;

			IncrementSubCount();
			RegisterSkill();

			if (EnableAttack && Stage.Current.State == StageState.Play)
			{
				// Groups without an id, leader or drag spawn the Sub's own attack. Otherwise the
				// Sub is removed and the group tallies it with AddSub.
				if (group.id == BlockId.NULL || group.SquadLeader == null || group.isAutoMatch)
					SpawnSubAttack(group, blockIndex, subBlockIndex);
				else
				{
					if (Sub != null)
					{
						Stage.Current.RemoveHero(Sub);
						Sub = null;
					}
					group.AddSub();
				}
			}
		}

		private void IncrementSubCount()
		{
			var stage = Stage.Current;
			// Counts the attack under this block's element and role, and a friend block also
			// counts toward the friend totals.
			stage.IncrementElementHeroAttackCount(ElementType(), CharacterRole.Sub);
			if (Id == BlockId.BBS_FRIEND)
				stage.IncrementFriendHeroAttackCount(CharacterRole.Sub);
		}

		private void IncrementMainCount()
		{
			var stage = Stage.Current;
			stage.IncrementElementHeroAttackCount(ElementType(), CharacterRole.Main);
			if (Id == BlockId.BBS_FRIEND)
				stage.IncrementFriendHeroAttackCount(CharacterRole.Main);
		}

		private void IncrementAttackerCount(Group group, bool main)
		{
			// Rental eggs earn no experience for their attacks.
			if (main && Hero.IsRentalEgg)
				return;
			if (!main && Sub.IsRentalEgg)
				return;

			for (int i = 0; i < group.Targets.Count; i++)
			{
				StageMonster sma;
				try
				{
					// Targets that are not StageMonster throw on the cast and are skipped, so only
					// monsters get credit.
					sma = (StageMonster)group.Targets[i];
				}
				catch (Exception)
				{
					continue;
				}
				if (null == sma)
					continue;
				Stage.Current.Logic.StageExp.IncrementBlockRemoved(this, main, sma.Id);
			}
		}

		private void IncrementAutomatchedAttackerCount(bool main)
		{
			// With no monsters there is nothing to credit.
			if (Stage.Current.Monsters.Count == 0)
				return;

			var index = UnityEngine.Random.Range(0, Stage.Current.Monsters.Count);
			var smb = Stage.Current.Monsters[index];
			Stage.Current.Logic.StageExp.IncrementBlockRemoved(this, main, smb.Id);
		}

		private void SpawnMainSnipeAttack(Group group, int blockIndex, int subBlockIndex)
		{
			if (Hero != null)
			{
				// Starts the hero at the group's first block, with its delay taken from both
				// indices.
				Hero.transform.position = group.blocks[0].block.Position;
				Hero.transform.localScale = Vector3.one;
				Hero.SetAttackParameters(CalculateDelay(blockIndex, subBlockIndex), 1f, blockIndex, subBlockIndex, group);
				Hero.Attack(group.Targets, group, false);
				group.SetLastHero(Hero, true);
				Hero = null;
				InvincibleAttackFlag = false;
			}
		}

		private void SpawnSubAttack(Group group, int blockIndex, int subBlockIndex)
		{
			InitializeSub();
			if (Sub != null)
			{
				IncrementAttackerCount(group, false);
				// Subs start 80 units right of and 50 units below the block.
				Sub.transform.position = Position + new Vector3(80, -50f, 0);
				Sub.transform.localScale = Vector3.one;
				// For example, sub index 2 starts after 0.2 s.
				float delay = subBlockIndex * SubAttackSequenceDelaySeconds;
				Sub.SetAttackParameters(delay, 1f, blockIndex, subBlockIndex, group);
				Sub.Attack(group.Targets, group, true);
				group.SetLastHero(Sub, false);
				Sub = null;
				InvincibleAttackFlag = false;
			}
		}

		private void SpawnBonusMainAttack(Group group, int bonusIndex)
		{
			// Each call spawns a new main hero and stores it in Hero.
			var hero = SpawnHero();
			if (null != hero)
			{
				Hero = hero;
				IncrementAttackerCount(group, true);
				Hero.transform.position = Position + new Vector3(80, -50f, 0);
				Hero.transform.localScale = Vector3.one;
				// Bonus jets queue after the streak subs. For example, bonus 1 with a streak of 2
				// uses index 3 and starts after 0.3 s.
				bonusIndex += group.matchStreakBonus;
				float delay = bonusIndex * SubAttackSequenceDelaySeconds;
				Hero.SetAttackParameters(delay, 2f, bonusIndex, bonusIndex, group);
				Hero.Attack(group.Targets, group, true);

				group.SetLastHero(Hero, false);
				InvincibleAttackFlag = false;
			}
		}
		private float CalculateDelay(int mainBlockIndex, int subBlockIndex)
		{
			// Both indices add to the stagger. For example, main 2 and sub 1 give 0.3 s.
			return (mainBlockIndex * SubAttackSequenceDelaySeconds) + (subBlockIndex * SubAttackSequenceDelaySeconds);
		}

		private float CalculateScaleFactor(int mainBlockIndex, int subBlockIndex)
		{
			// Totals up to 4 give 1.2, and each step above adds 0.18, up to a cap of 3. For
			// example, a total of 9 gives 2.1, and the cap is reached at a total of 14.
			var total = mainBlockIndex + subBlockIndex;
			if (total <= 4)
				return 1.2f;
			return Mathf.Clamp(1.2f + (total - 4) * 1.8f / 10f, 1.2f, 3f);
		}

		public override void OnFree()
		{
			base.OnFree();
			// Releases whichever heroes are still held and clears the attack flags.
			Stage.Current.RemoveHero(Hero);
			Hero = null;
			Stage.Current.RemoveHero(Sub);
			Sub = null;

			IsSuperiorAttack = false;
			InvincibleAttackFlag = false;
		}

		private void RegisterSkill()
		{
			var stage = Stage.Current;
			if (Id == stage.MyBlockId)
			{
				if (stage.SkillBar != null)
					stage.SkillBar.Mark(this);
			}
		}

		protected override void InitializeVfx()
		{
			base.InitializeVfx();
			// Picks the break effect matching the hero's element; any other element keeps what
			// base.InitializeVfx set.
			switch (Hero.ElementType)
			{
				case eElementTypeId.ETY_FIRE:
					breakElementFxRef = BoardVfx.Instance.fxBreakFire;
					break;
				case eElementTypeId.ETY_WATER:
					breakElementFxRef = BoardVfx.Instance.fxBreakWater;
					break;
				case eElementTypeId.ETY_TREE:
					breakElementFxRef = BoardVfx.Instance.fxBreakNature;
					break;
				case eElementTypeId.ETY_DARK:
					breakElementFxRef = BoardVfx.Instance.fxBreakDark;
					break;
				case eElementTypeId.ETY_LIGHT:
					breakElementFxRef = BoardVfx.Instance.fxBreakLight;
					break;
			}
		}

		private void ReloadSub()
		{
			// Rebuilds only an existing Sub, under the current Id, and puts it back at the streak
			// position.
			if (null == Sub)
				return;
			Stage.Current.RemoveHero(Sub);
			Sub = null;
			InitializeSub();
			if (Sub != null)
			{
				Sub.transform.localPosition = MatchStreakSubLocalPosition;
				Sub.transform.localScale = MatchStreakSubLocalScale;
			}
		}

		private StageHero SpawnHero()
		{
			// Creates a main hero for the current Id under the anchor, tied to this block's slot.
			var hero = Stage.Current.AddHero(Id, CharacterRole.Main);
			if (null != hero)
			{
				hero.transform.parent = anchor;
				hero.Initialize(Slot);
				return hero;
			}
			return null;
		}

		private void InitializeSub()
		{
			// Does nothing when a Sub already exists, so repeated calls keep one Sub.
			if (Sub != null)
				return;
			Sub = Stage.Current.AddHero(Id, CharacterRole.Sub);
			if (Sub != null)
			{
				Sub.transform.parent = anchor;
				Sub.Initialize(Slot);
			}
		}
		private void UpdateFaceColor(Color faceColor)
		{
			// Does nothing when there is no hero or face.
			if (Hero != null && Hero.face != null)
			{
				Hero.face.color = faceColor;
			}
		}
	}
}

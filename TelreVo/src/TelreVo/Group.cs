/*
 * Holds one matched set of board blocks and drives what that match does in a stage: choosing
 * monster targets, ordering the blocks so they clear in waves, spawning main, sub and bonus heroes
 * that attack, applying snipe damage, and adding up score and rewards. Stage.Current supplies the
 * board, target search and hero spawning that the group relies on. OnGroupMatched is the main
 * entry: it sets the group's single-use BeginRemove flag, finds targets, then walks the blocks
 * outward from a leader hero block to set each block's clearPriority and clearDelaySeconds. Sub
 * and bonus heroes are queued by count and spawned later by the flush methods, each with a
 * staggered delay.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using TelreVo;
using TelreVo.Game.Shared;

namespace TelreVo
{
/// <summary>
/// A group of blocks that were melted (matched) together.
/// This is not just the jet block group, a drag can also make a melt so a drag must also work with the melt system (which uses the Group class).
/// </summary>
public class Group
{
	public BlockId id;
	public List<BlockInfo> blocks;
	public bool isEnabled;
	
	public int matchStreakBonus;
	public int appendedBlockCount;
	public BlockId DetonaterId;
	public bool wasSkillModified { get; set; }
	
	public Group()
	{
		CharBaseScoreMultipler = 1f;
		JetDamageTargets = new List<StageCharacter>();
		Targets = new List<StageCharacter>();
		SubBlockPendingCount = 0;
	}
	
	/// <summary>
	/// Copies only the target lists (as new lists holding the same characters) and three flags;
	/// blocks is left unset and every counter starts fresh.
	/// </summary>
	public Group(Group other)
	{
		CharBaseScoreMultipler = 1f;
		JetDamageTargets = new List<StageCharacter>(other.JetDamageTargets);
		Targets = new List<StageCharacter>(other.Targets);
		SubBlockPendingCount = 0;
		
		DidJetDamage = other.DidJetDamage;
		WasCharged = other.WasCharged;
		SnipeOnFirstHit = other.SnipeOnFirstHit;
	}

	public int TotalBlockCount { get { return blocks.Count; } }			// total blocks that were melted.
	public int ClearedBlockCount { get; set; }						// not all blocks are cleared. mechanical bonus blocks like multi-jets are not cleared.
	public int ClearedMainBlockCount { get; set; }					// not all blocks are cleared. mechanical bonus blocks like multi-jets are not cleared.
	public int AwardedScoreCharBase { get; set; }					// amount of score for block clears.
	public int AwardedScoreSnipeBonus { get; set; }					// amount of score for snipe bonus.
	public int AwardedCoins { get; set; }							// amount of coins awarded. (normal currency)
	public bool AwardedBomb { get; set; }							// amount of bombs awarded (normal currency)

	public StageHero LastHero { get; private set; }					// heroes we control.
	public StageHero SquadLeader { get; set; }						// who is the lead in our squad.
	public BlockInfo SquadLeaderBlock { get; private set; }			// what is the block the squad triggered from.
	
	public StageHero LastMainSub { get; private set; }				// heroes we control.
	public StageHero LastMainHero { get; private set; }				// heroes we control.
	
	public CharacterProperties LastMainHeroProp { get; private set; }
	public CharacterProperties LastSubHeroProp { get; private set; }
	public HexCoord SubSpawnLocation { get; set; }
	public bool BeginSubSpawn { get; set; }
	
	public int GroupAttackPower { get; private set; }				// all the damage we do.
	public int CharBaseScore { get; private set; }					// all the score we gain
	public int SnipeBonusScore { get; private set; }				// all the score we gain
	public float CharBaseScoreMultipler { get; set; }				// score multiplier

	public List<StageCharacter> Targets { get; set; }				// two sentence monster
	public List<StageCharacter> JetDamageTargets { get; set; }		// two sentence monster once it has been hit, only matters for snipes
	public int SnipeGroupIndex { get; set; }
	public int LastJetDamageCount { get; set; }
	public int LastJettedMonsterSlapCount { get; set; }
	
	public bool DidJetDamage { get; set; }							// check whether this group damaged by jet
	public bool SnipeOnFirstHit { get; set; }
	public bool IsCancelled { get; set; }							// check whether this group is canceled
	public bool EnteredClearWarningPeriod { get; set; }
	public int ReplaceBlockSpawnCount { get; set; }					// for board to spawn replace block rewards(bomb, legend bomb...)

	//used to prevent two alleys from claiming the same target.
	public bool BeginRemove { get; private set; }                   
	public bool WasCharged { get; set; }

	/// <summary>
	/// Also needs a non-null first entry, because the merge sequence and attacks use Targets[0] as
	/// the main target.
	/// </summary>
	public bool HasTarget
	{
		get
		{
			return Targets != null && Targets.Count > 0 && Targets[0] != null;
		}
	}

	// mechanical: MultiJet-related
	public int JetDamageCopiedBlockCount { get; private set; }  // how many blocks we have stolen for extra damage.
	public int MultijetCount { get; set; }
	
	#region DNA_DEPRECATED
	public int TechnicalBonusBlocks { get; set; }
	#endregion // DNA_DEPRECATED

	public int TotalMultijetBlocks { get; set; }	// Means append count
	public int TotalMultijetSubBlocks { get; set; }

	public float FirstHitDamageMultiplier { get; set; }

	public List<Slot> DetonatedSlots { get; set; }
	
	// multiple target attack feature
	public bool AllowMultipleTargetAttack { get; set; }

	public int BonusHeroCount { get; set; }

	public int BonusHeroSpawned { get; private set; }

	#region unit private function
	
	/// <summary>
	/// Number of sub heroes requested by AddSub and not yet spawned.
	/// </summary>
	private int SubBlockPendingCount = 0;
	public int lastAppendedBlockCount;
	public int dragAppendedBlockCount;
	public bool isAutoMatch;
	public int legendSpiceBoost;
	
	/// <summary>
	/// Until BeginSubSpawn is set, requests only pile up in the pending count; once it is set, each
	/// call spawns the queued subs at once with no extra delay.
	/// </summary>
	public void AddSub()
	{
		SubBlockPendingCount++;
		if(BeginSubSpawn)
		{
			FlushPendingSub(0);
		}
	}

	/// <summary>
	/// Empties the queue; the n-th sub spawned gets index n, which adds n * 0.1 seconds to its
	/// attack delay.
	/// </summary>
	public void FlushPendingSub(float delay)
	{
		int subBlockIndex = 0;
		while(SubBlockPendingCount > 0)
		{
			SubBlockPendingCount--;
			SpawnSub(subBlockIndex++, delay);
		}
	}

	/// <summary>
	/// Spawns BonusHeroCount main-role heroes and brings the count to zero. Example:
	/// matchStreakBonus 3 and delay 0.5 give 0.8, so hero i attacks after 0.8 +
	/// NormalJetIceBreakDelay + i * 0.1 seconds.
	/// </summary>
	public void FlushPendingBonusMain(float delay)
	{
		int subBlockIndex = 0;
		delay += matchStreakBonus * 0.1f;
		while(BonusHeroCount > 0)
		{
			BonusHeroCount--;
			SpawnBonusMain(subBlockIndex++, delay);
		}
	}

	private void SpawnSub(int subBlockIndex, float mainDelay)
	{
		// AddHero can return null, in which case nothing spawns but the pending count is still
		// spent.
		StageHero sub = Stage.Current.AddHero(id, CharacterRole.Sub);
		if(sub != null)
		{
			// increment the right type!
			IncrementSubSpawnCount(sub);

			sub.Initialize(null);
			sub.transform.position = HexUtils.HexToWorld(SubSpawnLocation.q, SubSpawnLocation.r);
			sub.transform.localScale = Vector3.one;
			// Same staggering as bonus heroes: base delay, ice-break delay, then 0.1 seconds per
			// index.
			sub.SetAttackParameters(mainDelay + GameConfig.Instance.NormalJetIceBreakDelay + subBlockIndex * 0.1f, 1.1f, 1, subBlockIndex, this);
			sub.Attack(Targets, this, true);
			SetLastHero(sub, false);
		}
	}

	private void SpawnBonusMain(int subBlockIndex, float mainDelay)
	{
		StageHero hero = Stage.Current.AddHero(id, CharacterRole.Main);
		if(hero != null)
		{
			// increment the right type!
			IncrementSubSpawnCount(hero);

			hero.Initialize(null);
			hero.transform.position = HexUtils.HexToWorld(SubSpawnLocation.q, SubSpawnLocation.r);
			hero.transform.localScale = Vector3.one;
			hero.SetAttackParameters(mainDelay + GameConfig.Instance.NormalJetIceBreakDelay + subBlockIndex * 0.1f, 1.1f, 1, subBlockIndex, this);
			hero.Attack(Targets, this, true);
			SetLastHero(hero, true);
		}
	}

	/// <summary>
	/// Records one sub attack per monster target in the stage experience data, except for NULL-id
	/// groups and rental-egg heroes.
	/// </summary>
	private void IncrementSubSpawnCount(StageHero sub)
	{
		// is special groupsjet block?
		if(id == BlockId.NULL)
			return;

		// is rental egg
		if(sub.IsRentalEgg)
			return;
		
		for (int i = 0; i < Targets.Count; i++) 
		{
			StageMonster target;
			// Targets that cannot be cast to StageMonster are turned into null and skipped.
			try{
				target = (StageMonster)Targets[i];
			}catch(Exception) {
				target = null;
			}
			if(target == null)
				continue;

			Stage.Current.Logic.StageExp.IncrementAttackerSub(sub.ElementType, target.Id);
		}
	}

	/// <summary>
	/// SquadLeader must already be set (by the merge walk); the new hero appears just in front of
	/// it, attacks with a 0.3 second base delay plus 0.1 per block index, and follows the leader.
	/// </summary>
	public void SpawnMain(int blockIndex)
	{
		StageHero main = Stage.Current.AddHero(id, CharacterRole.Main);
		if(main != null)
		{
			main.Initialize(null);
			main.transform.position = SquadLeader.Position + Vector3.forward;
			main.transform.localScale = Vector3.one;
			main.SetAttackParameters(0.3f + blockIndex * 0.1f, 1.1f, 1, 0, this);
			main.Attack(Targets, this, false);
			main.SyncWithLeader(SquadLeader);
			SetLastHero(main, true);
		}
	}
	
	public void ChooseTargets()
	{
		// Targets are found from the group's hex center (see GetCenter).
		Targets = Stage.Current.Logic.AcquireTargets(GetCenter());
	}
	
	/// <summary>
	/// Returns the element of the first block that has one, or NULL when no block does.
	/// </summary>
	public eElementTypeId GetFirstElementType()
	{
		for (int i = 0; i < blocks.Count; i++)
		{
			Block block = blocks[i].block;
			if(block == null)
				continue;

			eElementTypeId elementType = block.ElementType();
			if(elementType != eElementTypeId.NULL)
				return elementType;
		}

		return eElementTypeId.NULL;
	}

	/// <summary>
	/// Writes the delay into every BlockInfo in place, so earlier per-block delays are overwritten.
	/// </summary>
	private void SetBlockDelay(float delay)
	{
		for(int index = 0; index < blocks.Count; ++index)
		{
			BlockInfo bi = blocks[index];
			bi.clearDelaySeconds = delay;
		}
	}

	// for score bias
	public float GetTotalBlockDelay()
	{
		float totalSeconds = 0;
		for(int index = 0; index < blocks.Count; ++index)
		{
			totalSeconds += blocks[index].clearDelaySeconds;
		}
		return totalSeconds;
	}
	
	/// <summary>
	/// Runs at most once per group: BeginRemove is set before any other check, so a second call
	/// returns straight away even if the first one stopped early.
	/// </summary>
	public void OnGroupMatched()
	{
		if(blocks == null || blocks.Count == 0 || BeginRemove)
			return;
		BeginRemove = true;

		if(Stage.Current.State != StageState.Play)
		{
			// not spawn heroes if stage is not playing.
			// e.g. recovery mode scenerio
			return;
		}
		
		// is it a normal bomb?
		if(BombHelper.IsNormalBombBlockId(id))
		{
			// Normal bombs clear with no delay and spawn no heroes.
			SetBlockDelay(0);
			return;
		}
		
		// not a requested case?
		if(!StageLogic.IsElementBlockId(id) && id != BlockId.NULL)
		{
			return;
		}
		
		// setup true attacks here. (after this, monster can be gone)
		if(Targets == null || Targets.Count == 0 )
			ChooseTargets();
		
		if(id == BlockId.NULL)
		{
			return;
		}
		
		SetBlockDelay(0f);
		// A charged group keeps its zeroed delays and is handled elsewhere.
		if(WasCharged)
		{
			// 차지 성공! 따로 처리!
			return;
		}
		
		// An auto match that was not joined by jet damage spawns no attack sequence.
		if(!DidJetDamage && isAutoMatch)
			return;
				
		//
		// not jet or a do jet-damage
		//
		SetupAttackerMergeSequence(0);
		
		if(blocks.Count > 4)
		{
			AudioUtils.FireCustomEvent("BlockBreakMoreThanFour");
		}
	}
	
	public void SetFirstHitDamageMultiplier(float multiplier)
	{
		FirstHitDamageMultiplier = multiplier;
	}

	/// <summary>
	/// Gives each block consecutive barrage indices in list order, e.g. start 5 with three blocks
	/// gives 5, 6, 7.
	/// </summary>
	public void AssignSnipeBarrageIndex(int start)
	{
		for(int index = 0; index < blocks.Count; ++index)
		{
			BlockInfo blockInfo = blocks[index];
			blockInfo.barrageBonusIndex = start + index;
		}
	}
	
	/// <summary>
	/// Goes through JetDamageTargets from the end so that RemoveAt does not shift entries still to
	/// be visited. Each monster that can be hit is moved onto a block of this group, cycling from
	/// blocks[blockIndex - 1]: with 3 blocks and blockIndex 3 the first monster goes to blocks[2]
	/// and the next wraps to blocks[0].
	/// </summary>
	public void SnipeThrowTargets(int blockIndex, StageHero attacker)
	{
		int carrierBlockIndex = blockIndex - 1;
		DamageMetadata meta = new DamageMetadata();
		meta.Source = DamageSource.SNIPE;
		meta.AttackGroup = this;
		meta.Id = Guid.NewGuid().ToString();
		
		for(int index = JetDamageTargets.Count - 1; index >= 0; --index)
		{
			StageMonster monster = JetDamageTargets[index] as StageMonster;				// should be list of monster.
			// Damage comes only from the attacker's own calculation; the metadata bonus fields it
			// fills are set to zero.
			float dmg = CalculateAttackPower(blockIndex, 
			                                 GetBlockFromIndex(blockIndex).barrageBonusIndex, 
			                                 attacker, 
			                                 monster, 
			                                 out meta.FirstHitBonusDamage, 
			                                 out meta.FollowOnBonusDamage, 
			                                 out meta.SnipeBlockBaseDamage);						// get number of damages to make.
			                                                                                			// NOTICE: meta.SnipeBlockBaseDamage is missing from normal damage
			carrierBlockIndex %= blocks.Count;							// wrap.
			
			bool lastMonsterAlive = monster.IsDead;
			if(monster != null && !monster.IsImmune())
			{																			// there is a monster? and not immune?
				BlockInfo bi_first = blocks[carrierBlockIndex++];						// cyclic add index in blockinfo
				
				// move the target towards the block.
				monster.Teleport(bi_first.block.Position);
				monster.SpawnElementHitVfx(bi_first.block.ElementType(), 1.5f);

				// Damage is applied only when the attacker is not the squad leader. The same
				// metadata object is reused for every monster, so once the source becomes
				// SNIPEAPPEND it stays so for the rest of the loop.
				if(SquadLeader != attacker)
				{
					if(bi_first.wasAppended && dragAppendedBlockCount > 0)
						meta.Source = DamageSource.SNIPEAPPEND;

					monster.OnDamage(attacker, dmg, monster.Position, meta);				// apply damage. (match metadata)
				}
			}
			
			// A monster whose dead state changed is dropped from this list and from the jet target
			// list of every other group in the board's removers.
			if(lastMonsterAlive != monster.IsDead)
			{																				// this monster changed its dead state.
				JetDamageTargets.RemoveAt(index);
				Stage.Current.Board.removerList.ForEach((BlockRemover b) => {
					for(int i = 0; i < b.groups.Count; ++i)
					{
						if(b.groups[i] == this) continue;
						
						b.groups[i].JetDamageTargets.Remove(monster);
					}
				});																			// go over all block remover list.
			}
		}
	}

	/// <summary>
	/// The out values are always zero and the block and barrage indices are not used in the result.
	/// </summary>
	public float CalculateAttackPower(int blockIndex, int barrageIndex, StageHero attacker, StageMonster target, out float firstHitBonusDamage, out float followOnBonusDamage, out float snipeBlockBase)
	{
		firstHitBonusDamage = followOnBonusDamage = snipeBlockBase = 0f;
		return attacker.CalculateAttackPower(target);
	}

	/// <summary>
	/// Makes this group attack exactly what the other group attacks. Its sequence starts later the
	/// higher the index: other with 4 blocks, an ice-break delay of 0.1 and index 2 give 0.8
	/// seconds.
	/// </summary>
	public void CopyJetDamage(Group other, int index)
	{
		DidJetDamage = true;
		Targets.Clear();
		JetDamageTargets.Clear();
		Targets.AddRange(other.Targets);
		JetDamageTargets.AddRange(other.JetDamageTargets);

		// block should not be cleaned before has been spawned
		SetBlockDelay(0);

		if(!isAutoMatch)
		{
			SetupAttackerMergeSequence(other.blocks.Count * GameConfig.Instance.NormalJetIceBreakDelay * index);
		}

		// Set last so a later OnGroupMatched call returns at once.
		BeginRemove = true;
	}

	/// <summary>
	/// Only ever sets the flag; ReleaseCharge is the only way to clear it.
	/// </summary>
	public void TransferCharge(DragGroup dragGroup)
	{
		if(dragGroup.IsCharged)
			WasCharged = true;
	}

	public void ReleaseCharge()
	{
		WasCharged = false;
	}

	
	/// <summary>
	/// Does nothing without a target or a hero block. After the walk, blocks are sorted by
	/// clearPriority and only the first block of each priority gets a delay: the lowest priority
	/// gets initialDelay, later ones the ice-break delay, and repeats get 0. Example: priorities
	/// -2, -1, 2, 2, 3 give initialDelay, d, d, 0, d.
	/// </summary>
	private void SetupAttackerMergeSequence(float initialDelay)
	{
		float clearDelay = GameConfig.Instance.NormalJetIceBreakDelay;
		if(HasTarget)
		{
			if(!SetupAttackerSequence(Targets[0]))
				return;

			blocks.Sort(delegate(BlockInfo l, BlockInfo r) 
			{
				return l.clearPriority.CompareTo(r.clearPriority);
			});
			int zeroClearPriority = blocks[0].clearPriority;

			for(int index = blocks.Count - 1; index >= 0; index--)
			{
				BlockInfo bi = blocks[index];
				blocks[index].clearDelaySeconds = bi.clearPriority == zeroClearPriority ? initialDelay : clearDelay;
				if(index - 1 >= 0 &&
					(bi.clearPriority == blocks[index - 1].clearPriority))
					blocks[index].clearDelaySeconds = 0;
			}
		}
	}
	
	/// <summary>
	/// Among hero blocks, keeps the one with the greatest squared distance to the given character,
	/// starting from the first hero block; ties keep the earlier block.
	/// </summary>
	private bool SetupAttackerSequence(StageCharacter nearest)
	{
		int firstHeroBlockIndex = -1;
		// find first hero block.
		for(int index = 0; index < blocks.Count; ++index)
		{
			if(blocks[index].type == BlockType.BTY_HERO)
			{
				firstHeroBlockIndex = index;
				break;
			}
		}

		if(firstHeroBlockIndex == -1)
			return false;
		
		float fromDist2 = (blocks[firstHeroBlockIndex].slot.Position - nearest.Position).sqrMagnitude;
		HeroBlock chosenOne = blocks[firstHeroBlockIndex].block as HeroBlock;
		int chosenIndex = firstHeroBlockIndex;
		for(int index = firstHeroBlockIndex + 1; index < blocks.Count; ++index)
		{
			BlockInfo bi = blocks[index];
			if(bi.type != BlockType.BTY_HERO)
				continue;

			float testDist2 = (bi.block.Position - nearest.Position).sqrMagnitude;
			if(testDist2 > fromDist2)
			{
				fromDist2 = testDist2;
				chosenOne = bi.block as HeroBlock;
				chosenIndex = index;
			}
		}
		
		if(chosenOne == null || chosenOne.Hero == null)
		{
			Debug.LogWarning("[HeroBlock] Chosen one is null! Catching this error");
			return false;
		}
	
		BeginWalkMergeGroup(chosenOne, chosenIndex);
		// Sub and bonus heroes later spawn at the chosen leader's slot.
		SubSpawnLocation = chosenOne.Slot.hc;
		return true;
	}
	
	/// <summary>
	/// The leader's own block is marked walked before the walk so it is not revisited, and after
	/// the walk it gets priority -1 so it sorts ahead of every non-hero block.
	/// </summary>
	private void BeginWalkMergeGroup(HeroBlock squadLeader, int blockIndex)
	{
		SquadLeader = squadLeader.Hero;
		SquadLeader.mergeTarget = null;
		squadLeader.mergeTarget = null;
		blocks[blockIndex].sequenceWalked = true;
		WalkMergeGroup(squadLeader, squadLeader, squadLeader, 2);
		SquadLeaderBlock = blocks[blockIndex];
		SquadLeaderBlock.clearPriority = -1;
	}

	/// <summary>
	/// Unlocks the recursion flag on every block's slot.
	/// </summary>
	public void ClearRecursiveLock()
	{
		for(int index = 0; index < blocks.Count; ++index)
		{
			BlockInfo bi = blocks[index];
			bi.slot.isRecursiveLocked = false;
		}
	}

	/// <summary>
	/// Depth-first walk over blocks within one hex of parentBlock. Each reached hero block merges
	/// into the nearest hero above it in the walk and gets priority -level; other blocks get
	/// +level; level grows by one per step, starting at 2 from the leader.
	/// </summary>
	private void WalkMergeGroup(Block parentBlock, HeroBlock squadLeaderBlock, HeroBlock prevMergeTarget, int level)
	{
		for(int index = 0; index < blocks.Count; ++index)
		{
			// we assume there is only one squad per group.
			if(blocks[index].sequenceWalked)
				continue;
			
			Block testBlock = blocks[index].block;
			HeroBlock testHeroBlock = testBlock as HeroBlock;
			if(testBlock == null)
				continue;
			
			if(testBlock.Slot == null)
				continue;
			
			// Sometimes, the heroblock disappear from merge list
			if(parentBlock.Slot == null)
				continue;
			
			if (HexUtils.IsInRadius(parentBlock.Slot.hc, 1,	testBlock.Slot.hc))
			{
				blocks[index].sequenceWalked = true;
				HeroBlock newParent = parentBlock as HeroBlock;
				HeroBlock mostTopSquad = (newParent == null ? prevMergeTarget : newParent);
				if(testHeroBlock != null)
				{
					StageHero mergeTarget = mostTopSquad.Hero;

					testHeroBlock.Hero.mergeTarget = mergeTarget;
					testHeroBlock.mergeTarget = mergeTarget;
					blocks[index].clearPriority = -level;
				}
				else
				{
					blocks[index].clearPriority = level;
				}
				WalkMergeGroup(testBlock, squadLeaderBlock, mostTopSquad, 1 + level);
			}
		}
	}
	
	/// <summary>
	/// Treats the first block whose object is still active as the first untouched one and returns
	/// the hex of the block before it; if none is active, the last block; if the first block is
	/// active, false.
	/// </summary>
	public bool LastClearedPosition(ref Vector3 position)
	{
		if(ClearedBlockCount == 0)
			return false;
		
		int firstTouchedIndex = blocks.FindIndex((BlockInfo bi) => { return bi.block != null && bi.block.gameObject.activeSelf; });
		if(firstTouchedIndex == 0)
			return false;
		
		int lastClearedIndex = firstTouchedIndex == -1 ? blocks.Count - 1 : firstTouchedIndex - 1;
		position = HexUtils.HexToWorld(ref blocks[lastClearedIndex].hc);
		return true;
	}

	public void SetLastHero(StageHero hero, bool main)
	{
		if(hero != null)
		{
			LastHero = hero;
			
			if(main)
			{
				LastMainHero = hero;
				LastMainHeroProp = hero.CharProps;
			}
			else
			{
				LastMainSub = hero;
				LastSubHeroProp = hero.CharProps;
			}
		}
	}

	/// <summary>
	/// Finds the block by clearedIndex, not list position. Rental eggs score a fixed amount; others
	/// score by block id and multiplier, truncated to int and stored on the block too.
	/// </summary>
	public void AccumulateScore(StageHero hero, bool main, int index)
	{
		BlockInfo blockInfo = GetBlockFromIndex(index);
		if(blockInfo == null || blockInfo.block == null)
			return;
		float score = hero != null && hero.IsRentalEgg ? GameDefinitions.DEF_RENTAL_EGG_SCORE : StageScore.CalculateBlockScore (blockInfo.block.Id, CharBaseScoreMultipler);
		CharBaseScore += (int)score;
		
		blockInfo.baseBlockScore = (int)score;
	}
	
	/// <summary>
	/// For NULL-id groups baseAvg holds the sum of all element block scores; otherwise the score of
	/// a single block of the group id. It is scaled by the snipe bonus entry for snipeCount and
	/// truncated.
	/// </summary>
	public void AccumulateSnipeBonusScore(int snipeCount)
	{
		float baseAvg = 0f;
		if(id == BlockId.NULL)
		{
			for(int index = 0; index < blocks.Count; ++index)
			{
				BlockInfo b = blocks[index];
				if(b == null || b.block == null || !StageLogic.IsElementBlockId(b.block.Id))
					continue;
				baseAvg += StageScore.CalculateBlockScore (b.block.Id, CharBaseScoreMultipler);
			}
		}
		else
		{
			baseAvg = StageScore.CalculateBlockScore (id, CharBaseScoreMultipler);
		}

		int targetScore = (int)((float)baseAvg * GameData.Instance.SnipeBonusData.Get(snipeCount).scoreBonus);
		SnipeBonusScore += targetScore;
	}

	/// <summary>
	/// Returns null when no block has that clearedIndex or blocks is unset.
	/// </summary>
	public BlockInfo GetBlockFromIndex (int index)
	{
		if(blocks == null)
			return null;
		for(int i = 0; i < blocks.Count; ++i)
		{
			if(blocks[i].clearedIndex == index)
				return blocks[i];
		}

		return null;
	}
	#endregion

	#region util functions
	/// <summary>
	/// True when both groups share the id and at least one hex where both entries have a block.
	/// </summary>
	public bool Intersects(Group group)
	{
		if(id != group.id)
			return false;
		return null != blocks.Find((BlockInfo a) => 
		{ 
			return null != group.blocks.Find((BlockInfo b) => { return a.block != null && b.block != null && b.hc == a.hc; }); 
		});
	}
	
	/// <summary>
	/// Same id, same count and each of this group's hexes found in the other; order does not
	/// matter.
	/// </summary>
	public bool IsEqual(Group group)
	{
		if(id != group.id)
			return false;

		List<BlockInfo> compareUnit = group.blocks;
		if(blocks.Count != compareUnit.Count)
			return false;

		for(int i = 0; i < blocks.Count; ++i)
		{
			BlockInfo bi = blocks[i];
			if(null == compareUnit.Find((BlockInfo b) => { return bi.block != null && b.block != null && b.hc == bi.hc; }))
				return false;
		}
		
		return true;	
	}
	
	/// <summary>
	/// Moves every block's anchor except the touched one.
	/// </summary>
	public void SetAnchorLocalPosition(Vector3 position, Block touchBlock)
	{
		for(int i = 0; i < blocks.Count; ++i)
		{
			if(blocks[i].block == touchBlock)
				continue;
			blocks[i].block.anchor.localPosition = position;
		}
	}
	
	public void SetHighlight(bool enable)
	{
		for (int i = 0; i < blocks.Count; i++) {
			blocks[i].block.EnableGlow(enable);
		}
	}
	
	/// <summary>
	/// Adds the other group's blocks whose hex is not among this group's blocks from before the
	/// call; the ids are not compared.
	/// </summary>
	public void Merge(Group group)
	{
		int baselen = blocks.Count;
		for(int i2 = 0; i2 < group.blocks.Count; ++i2)
		{
			BlockInfo bi2 = group.blocks[i2];
			bool found = false;
			for(int i = 0; i < baselen; ++i)
			{				
				if(blocks[i].hc == bi2.hc)
				{
					found = true;
					break;
				}
			}
			if(found == false)
				blocks.Add(bi2);
		}
	}
	
	public BlockInfo GetBlockInfo(HexCoord hc)
	{
		for (int i = 0; i < blocks.Count; i++) {
			if(blocks[i].hc == hc)
				return blocks[i];
		}
		
		return null;
	}
	
	public BlockInfo GetBlockInfo(Block block)
	{
		for (int i = 0; i < blocks.Count; i++) {
			if(blocks[i].block == block)
				return blocks[i];
		}
		
		return null;
	}
	
	public bool Contains(HexCoord hc)
	{
		for (int i = 0; i < blocks.Count; i++) {
			if(blocks[i].hc == hc)
				return true;
		}
		
		return false;
	}

	/// <summary>
	/// Also counts hexes of detonated slots, so a snipe covers blasted cells outside the matched
	/// blocks.
	/// </summary>
	public bool SnipeContains(HexCoord hc)
	{
		if(!Contains(hc))
		{
			if(DetonatedSlots != null)
			{
				for(int i = 0; i < DetonatedSlots.Count; ++i)
				{
					Slot slot = DetonatedSlots[i];
					if(slot != null && slot.hc == hc)
					{
						return true;
					}
				}
			}
			return false;
		}
		return true;
	}
	
	public bool Contains(Block block)
	{
		for (int i = 0; i < blocks.Count; i++) {
			if(blocks[i].block == block)
				return true;
		}
		
		return false;
	}
	
	public bool Contains(List<Block> blocks)
	{
		for (int i = 0; i < blocks.Count; i++) {
			if(Contains(blocks[i]))
				return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// True when any slot's current block belongs to this group.
	/// </summary>
	public bool Contains(List<Slot> slots)
	{
		for (int i = 0; i < slots.Count; i++) {
			if(Contains(slots[i].block))
				return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Sums anchor positions and divides by the full block count.
	/// </summary>
	public Vector3 GetWorldCenter()
	{
		Vector3 worldCenter = Vector3.zero;
		if(blocks.Count == 0)
			return worldCenter;
		for (int i = 0; i < blocks.Count; i++) {
			if(blocks[i].block.anchor.transform == null)
				continue;
			worldCenter += blocks[i].block.anchor.transform.position;
		}
		return worldCenter / blocks.Count;
	}
	
	/// <summary>
	/// Rounds the mean q and r by adding 0.5 and truncating, then returns the block hex nearest
	/// that point by squared q/r difference. Example: q values 1, 2, 4 give 7 / 3 + 0.5 = 2.83, so
	/// cq = 2. Ties keep the earlier block.
	/// </summary>
	public HexCoord GetCenter()
	{
		if(blocks == null || blocks.Count == 0)
			return HexCoord.Null;
		
		int cq = 0, cr = 0;
		blocks.ForEach((BlockInfo bi) => {
			cq += bi.hc.q;
			cr += bi.hc.r;
		});
		float floatLength = blocks.Count;
		cq = (int)(cq / floatLength + 0.5f);
		cr = (int)(cr / floatLength + 0.5f);
		
		HexCoord nearestHc = blocks[0].hc;
		int eval = int.MaxValue;
		for(int i = 0; i < blocks.Count; ++i)
		{
			BlockInfo bi = blocks[i];
			int q = cq - bi.hc.q;
			int r = cr - bi.hc.r;
			
			int current_eval = q * q + r * r;
			if( current_eval < eval )
			{
				eval = current_eval;
				nearestHc = bi.hc;
			}
		}
		
		return nearestHc;
	}
	
	/// <summary>
	/// True when some block has an unlocked neighbouring slot holding a block with a different id
	/// than the group.
	/// </summary>
	public bool HasAvailableNeighbours()
	{
		Board board = Stage.Current.Board;
		
		for (int i = 0; i < blocks.Count; i++) 
		{
			BlockInfo bi = blocks[i];
			if(null == bi.block)
				continue;
			
			Slot slot = bi.slot;
			HexCoord slotHc = slot.hc;
			for(int dir = 0; dir < HexUtils.MaxNeighbours; ++dir)
			{
				HexCoord neighbourHc = HexUtils.GetNeighbour(slotHc.q, slotHc.r, dir);
				Slot neighbourSlot = board.GetSlot(neighbourHc);
				if(neighbourSlot == null || neighbourSlot.isLocked || neighbourSlot.block == null)
					continue;
				if(neighbourSlot.block.Id != this.id)
					return true;
			}
		}
		
		return false;
	}
	
	public void ClearPossibleConnections()
	{
		blocks.ForEach( (BlockInfo bi) => 
           {
			if(bi.block!=null)
			{
				bi.block.SetPossibleConnections(0);
			}
		});
	}
	
	/// <summary>
	/// Adds main hero template damage for each element block (indexed from 1), then sub template
	/// damage scaled by each block's MatchStreakBonus.
	/// </summary>
	public float CalculateTotalSnipeDamage(StageMonster target, out float followOnBonus)
	{
		float totalDamage  = 0f;
		followOnBonus = 0f;
		for(int i = 0; i < blocks.Count; ++i)
		{
			if(!StageLogic.IsElementBlockId(blocks[i].id)) continue;
			StageHero hero = CharacterPool.Instance.GetHeroTemplate(blocks[i].id, CharacterRole.Main);
			float firstBonus;
			float followBonus;
			float bonus;
			totalDamage += CalculateAttackPower(i + 1, blocks[i].barrageBonusIndex, hero, target, out firstBonus, out followBonus, out bonus);
			followOnBonus += followBonus;
		}
		
		totalDamage += CalculateTotalSubDamage(target);
		
		return totalDamage;
	}

	/// <summary>
	/// Sums MatchStreakBonus over blocks that still have a block.
	/// </summary>
	public int TotalSubCount()
	{
		int count = 0;
		for(int i = 0; i < blocks.Count; ++i)
		{
			if(blocks[i].block == null) continue;
			count += blocks[i].block.MatchStreakBonus;
		}

		return count;
	}

	private float CalculateTotalSubDamage(StageCharacter target)
	{
		float result = 0f;
		for(int i = 0; i < blocks.Count; ++i)
		{
			if(!StageLogic.IsElementBlockId(blocks[i].id)) continue;
			// check if it has bit.
			if(blocks[i].block.MatchStreakBonus <= 0) continue;
			StageHero hero = CharacterPool.Instance.GetHeroTemplate(blocks[i].id, CharacterRole.Sub);
			if(hero != null)
				result += hero.CalculateAttackPower(target) * blocks[i].block.MatchStreakBonus;
		}
		
		return result;
	}
	
	/// <summary>
	/// Reports the first drag block whose hex lies in this group; block is null when none does.
	/// </summary>
	public bool ContainsDragGroup(DragGroup dragGroup, ref Block block)
	{
		block = null;
		for (int di = 0; di < dragGroup.dragInfos.Count; di++) {
			DragInfo dragInfo = dragGroup.dragInfos[di];
			if(dragInfo.block == null)
				continue;
			
			if(Contains(HexUtils.WorldToHex(dragInfo.block.Position)))
			{
				block = dragInfo.block;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Counts matching block types from beginIndex to the end.
	/// </summary>
	public int CountBlockType(BlockType type, int beginIndex = 0)
	{
		int count = 0;
		for(int i = beginIndex; i < blocks.Count; ++i)
		{
			if(blocks[i].type == type)
				count++;
		}
		return count;
	}

	/// <summary>
	/// legnd is one plus, for each element block, 1 + its MatchStreakBonus. Example: 3 blocks with
	/// bonus 1 give 3 * 2 + 1 = 7. The largest threshold reached picks the bomb, and any bomb gives
	/// legnd - 6 coins; below every bomb threshold, 5 or more gives legnd - 4 coins.
	/// </summary>
	public void GetReplaceReward(ref int coin, ref BlockId block)
	{
		int legnd = 0;
		for(int i = 0; i < blocks.Count; ++i)
		{
			if(blocks[i].block == null || blocks[i].block.ElementType() == eElementTypeId.NULL)
				continue;
			legnd += 1 + blocks[i].block.MatchStreakBonus;
		}
		legnd++;

		coin = 0;
		block = BlockId.NULL;

		if(legnd >= GameDefinitions.DEF_MIN_JET_SIZE_SPAWN_LEGEND_BOMB)
		{
			block = BlockId.BBS_LEGEND_BOMB;
			coin = (legnd - 5) - 1;
		}
		else if(legnd >= GameDefinitions.DEF_MIN_JET_SIZE_SPAWN_ULTRA_BOMB)
		{
			block = BlockId.BBS_ULTRA_BOMB;
			coin = (legnd - 5) - 1;
		}
		else if(legnd >= GameDefinitions.DEF_MIN_JET_SIZE_SPAWN_CROSS_BOMB)
		{
			block = BlockId.BBS_CROSS_BOMB;
			coin = (legnd - 5) - 1;
		}
		else if(legnd >= GameDefinitions.DEF_MIN_JET_SIZE_SPAWN_SUPER_BOMB)
		{
			block = BlockId.BBS_SUPER_BOMB;
			coin = (legnd - 5) - 1;
		}
		else if(legnd >= GameDefinitions.DEF_MIN_JET_SIZE_SPAWN_BOMB)
		{
			block = BlockId.BBS_BOMB;
			coin = (legnd - 5) - 1;
		}
		else if(legnd >= 5)
		{
			coin = (legnd - 5) + 1;
		}
	}

	/// <summary>
	/// NULL-id groups report NULL; otherwise the id's element, falling back to the first block that
	/// has one.
	/// </summary>
	public eElementTypeId ElementType()
	{
		if(id == BlockId.NULL)
			return eElementTypeId.NULL;
		
		eElementTypeId result = StageLogic.GetElementFromBlockId(id);
		if(result == eElementTypeId.NULL)
		{
			for(int i = 0; i < blocks.Count; ++i)
			{
				if(blocks[i].block != null && blocks[i].block.ElementType() != eElementTypeId.NULL)
				{
					result = blocks[i].block.ElementType();
					break;
				}
			}
		}

		return result;
	}
	#endregion
}
}

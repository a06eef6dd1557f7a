/*
 * Runs the rules of one stage. Initialize resets the per-stage state and hooks this object to the
 * stage's board and fever timer through RegisterCallbacks. From then on, board callbacks for
 * matches, drags, swaps, removals and idle turn play into score, coins, bombs, fever time, snipe
 * chains and monster damage. A host calls Tick every frame to advance fever, skill charge, the
 * play timer, star sticks, UFOs, treasure and the snipe cooldown, and to check whether the board
 * is still playable. Most methods work on Stage.Current rather than a stored stage, and results
 * leave mainly through the public events, each raised only when it has a subscriber.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Multiplayer;

namespace TelreVo {

/// <summary>
/// Holds the rule state for one stage session. Initialize must run before Tick or any board
/// callback, because it creates the lists, score objects and scratch group the other methods use.
/// Shutdown detaches the handlers from the stage it is given.
/// </summary>
public class StageLogic
{
	/// <summary>
	/// Group size from which a drag that earns no bomb pays coins instead, both in UpdateJetReward
	/// and in OnBlockAppendedToGroup.
	/// </summary>
	public const int MinBlocksRemovedForCoins = 5;
	/// <summary>
	/// A cleared bomb group needs at least this many cleared blocks before
	/// CheckShouldSpawnRouletteBomb spawns a roulette bomb.
	/// </summary>
	public const int MinBombsForRouletteBomb = 4;
	public const float DefaultLastGroupClearedWaitTime = 0f;
	public const float DefaultAutomatchLastGroupClearedWaitTime = 0f;
	public const float DefaultAutomatchStartDelayTime = 0.4f;
	public const float FeverBlockRemoverTimeScale = 1f;
	public const float ComboTime = 1f;
	const float MaxTimeBetweenMatchStreak = 0.04f;
	public event ValueIntEventHandler ScoreChangedEvent;
	public event ValueIntEventHandler BlocksClearedCountChangedEvent;
	public event ValueIntEventHandler CoinsChangedEvent;
	public event ValueIntEventHandler StarStickUnlockEvent;
	public event ValueIntEventHandler CandyChangedEvent;
	public event PositionValueEventHandler BlockCountUpdatedEvent;
	public event VoidEventHandler BlocksAddedEvent;
	public event ValueIntEventHandler FeverTimeGaugeChangeEvent;
	public event VoidEventHandler FeverTimeStartedEvent;
	public event VoidEventHandler FeverTimeEndedEvent;
	public event VoidEventHandler CoinElixirTimeStartedEvent;
	public event VoidEventHandler CoinElixirTimeEndedEvent;
	public event VoidEventHandler BoardClearedEvent;
	public event BoardEventHandler BoardIdleEvent;
	public event ValueFloatEventHandler StageTimeChangedEvent;
	public event ValueIntEventHandler ComboEndedEvent;
	public event ValueBoolEventHandler EnemyWaveKilledEvent;
	public event BlockRemovedEventHandler BlockRemovedEvent;
	public event BlockUnlockedEventHandler BlockUnlockedEvent;
	public event VoidEventHandler StageStartEvent;
	public event VoidEventHandler StageEndEvent;
	public event SlotEventHandler TouchSlotEvent;
	public event SlotEventHandler EndDragBlockEvent;
	public event SlotEventHandler SwapBlocksEvent;
	public event SlotEventHandler BeginDragBlockEvent;
	public event GroupEventHandler GroupMatchedEvent;
	public event GroupEventHandler GroupRemovedEvent;
	public event GroupsEventHandler PotentialMatchesEvent;
	public event SlotEventHandler BombSpawnedEvent;
	public event BombDetonateEventHandler BombDetonateEvent;
	public event MatchStreakEventHandler MatchStreakAppliedEvent;
	public event VoidEventHandler TreasureBoxAddedEvent;
	public event VoidEventHandler StarAwardedEvent;
	public event VoidEventHandler TreasureAwardedEvent;
	public event VoidEventHandler BoardInvalidEvent;
	public event ValueIntEventHandler UnbrokenSnipePeriodEndEvent;
	public delegate void MonsterDamageEventHandler(StageMonster monster, StageCharacter attacker, float damage, DamageMetadata meta);
	public event MonsterDamageEventHandler MonsterDamagedEvent;
	public event MonsterDamageEventHandler MonsterMissedAttackEvent;
	public delegate void MonsterCollectedHandler(StageMonster monster, bool elementalAttack);
	public event MonsterCollectedHandler MonsterCollectedEvent;
	public delegate void MonsterKilledHandler(StageMonster monster, StageCharacter attacker, bool elementalAttack, DamageMetadata meta);
	public event MonsterKilledHandler MonsterKilledEvent;
	public delegate void MonsterEventHandler(StageMonster monster);
	public event MonsterEventHandler MonsterRevivedEvent;
	public event MonsterEventHandler MonsterSpawnedEvent;
	public event MonsterEventHandler TargetLastMonsterEvent;
	public event PendingBlockEventHandler OnAddPendingBlockEvent;
	public event PendingBlockEventHandler OnRemovePendingBlockEvent;
	public event ValueIntEventHandler GetCoinBombEvent;
	public event MonsterEventHandler OnAttackedByFirstHeroEvent;
	public event MonsterEventHandler OnAttackedByLastHeroEvent;
	public event GroupBlocksRemovedEventHandler GroupBlocksRemovedEvent;
	public event GroupEventHandler OnBlockAppendedToGroupEvent;
	public event BlockEventHandler OnAssignNewBlockFromQueueEvent;
	public event MonsterEventHandler MultiplayerMonsterCollectedByMe;
	public delegate void UFOEventHandler(StageUFO ufo);
	public event UFOEventHandler UFORemovedEvent;
	public event VoidEventHandler HiddenFloorRemovedEvent;
	public event SwapStageEventHandler OnSwapStageEvent;
	public event VoidEventHandler SwitchFloorChangeEvent;
	public event ValueIntEventHandler MonsterSnipeEvent;
	public event ValueIntEventHandler UnlockScoreBonusExpEvent;
	public event VoidEventHandler ChargeCompleteEvent;
	/// <summary>
	/// Base duration that CheckEnableFeverTime passes to EnableFeverTime; the leader's fever
	/// multiplier is applied on top of it there.
	/// </summary>
	public readonly float FeverDuration = GameDefinitions.DEF_FEVER_TIME_DURATION;

	/// <summary>
	/// Set when ReplaceWithExtraBlock finds no slot during fever. TickFeverTime then retries the
	/// stored type and id on every fever tick until a slot is found or DisableFeverTime clears the
	/// flag.
	/// </summary>
	bool HasPendingFeverBomb;
	BlockType PendingFeverBombType;
	BlockId PendingFeverBombId;
	/// <summary>
	/// Hex of the active drag group or of the last touched slot. UpdateJetDamage compares it with
	/// each snipe source so that a snipe starting from this cell counts as a touch hit. It is reset
	/// to HexCoord.Null whenever a group is removed.
	/// </summary>
	HexCoord JetDamageTrackLastTouchSlotHc;
	bool isBlockMatchingEnabled;
	int PendingSpawnStarStickCount;
	int ActiveStarStickCount;
	/// <summary>
	/// Element id of the last group that a drag matched or extended. OnEndDragBlock clears the
	/// remover idle state when this differs from the drag group's id, then resets it.
	/// </summary>
	BlockId lastMatchedDragBlockId;
	/// <summary>
	/// Scratch group for the flood fill in CheckMatches and CheckSlotsMatches. Its block list is
	/// cleared before each start slot, and a valid result is copied into a new Group before the
	/// list is reused.
	/// </summary>
	Group tmpGroup;
	/// <summary>
	/// Seconds of play-timer updates counted since the last drag began; OnBeginDragBlock resets it.
	/// </summary>
	float LastConsumedTime;
	/// <summary>
	/// Number of snipe hits in the current chain. IncrementUnbrokenSnipe raises it, and it returns
	/// to zero when the cooldown runs out or CancelUnbrokenSnipe ends the chain.
	/// </summary>
	int UnbrokenSnipeCount;
	/// <summary>
	/// Seconds left before the snipe chain ends. Zero or less means no countdown is running, and in
	/// that state both CancelUnbrokenSnipe and ExtendUnbrokenSnipeCooldown do nothing.
	/// </summary>
	float UnbrokenSnipeCooldownTimer;
	/// <summary>
	/// Characters hit during the current snipe chain, each held once; it is cleared together with
	/// the chain counters.
	/// </summary>
	List<StageCharacter> ActiveSnipeTargets;
	/// <summary>
	/// Set by OnTreasureBoxUnlock and consumed by CheckShouldSpawnTreasure once the stage is in
	/// Play and a treasure slot is found.
	/// </summary>
	bool ShouldSpawnTreasure;
	/// <summary>
	/// Limits charged reward bombs to one per drag; OnBeginDragBlock resets it.
	/// </summary>
	bool DidSpawnChargeReward;
	float _attackDamageModifiterBySkill = 1f;

	/// <summary>
	/// Sum of every damage value reported through OnMonsterDamaged; missed attacks are not counted.
	/// </summary>
	public float TotalDamage { get; private set; }
	/// <summary>
	/// UFO gimmicks still waiting to appear. CheckSpawnUFO removes each one once its CheckSpawn
	/// reports a spawn for the given trigger.
	/// </summary>
	public List<Gimmick_GBS_UFO_FLYER_00> Ufos { get; set; }
	public bool IsFeverTime { get { return Stage.Current.FeverTime.IsActive; } }
	public bool IsCoinElixirTime { get; set; }
	public HexCoord LastTouchedSlotHc { get; private set; }
	public List<BlockDesc> DropBlocks { get; set; }
	/// <summary>
	/// Maps each fixed-random placeholder id to a drop block picked in InitializeFixedRandomBlocks.
	/// GetFixedRandomBlock uses the dictionary indexer, so an id missing from the map throws
	/// KeyNotFoundException.
	/// </summary>
	public Dictionary<BlockId, BlockDesc> FixedRandomBlocks { get; set; }
	public float LastGroupClearedWaitTime { get; set; }
	/// <summary>
	/// Exposes ForcePlayTimerCountdown; while it is set, UpdateStageTimer advances the play timer
	/// even when the timer is paused or finished.
	/// </summary>
	public bool IsAutoPlayTimerCountdown { get { return ForcePlayTimerCountdown; } }
	public StageScore StageScore { get; private set; }
	/// <summary>
	/// Collects the snipe part of every score earned while the chain has two or more hits. It is
	/// shown through SpawnComboScoreElement when the chain ends, and OnStageDone adds it to the
	/// total if it still holds a positive score.
	/// </summary>
	public StageScore.Record SnipeComboScoreAccumulator { get; private set; }
	public StageExp StageExp { get; private set; }
	public int MaxStarStickCount { get; set; }
	public int SpawnedStarStickCount { get; set; }
	public bool HasSpawnedLeaderFlag { get; set; }
	public bool TreasureboxUnlocked { get; set; }
	/// <summary>
	/// The setter stores the old value in WasBlockMatchingEnabled before taking the new one, so
	/// readers can see the state from before the last change. OnGroupsMatch also writes that flag
	/// directly.
	/// </summary>
	public bool IsBlockMatchingEnabled {
		get { return isBlockMatchingEnabled; }
		set {
			WasBlockMatchingEnabled = isBlockMatchingEnabled;
			isBlockMatchingEnabled = value;
		}
	}
	public bool WasBlockMatchingEnabled { get; private set; }
	/// <summary>
	/// Initialize sets this to 4. ValidMatchCountForId uses it for every id that is not a normal
	/// bomb.
	/// </summary>
	public int MinMatchBlockCount { get; private set; }
	bool ForcePlayTimerCountdown { get; set; }
	public string BGMusic { get; set; }
	public int SkillRank2DiamondCost { get; set; }
	public int SkillRank3DiamondCost { get; set; }
	/// <summary>
	/// Number of drags that ended in a match since the board last went idle.
	/// </summary>
	public int CurrentPlayerActivityMeter { get { return PlayerMatchSuccessCount; } }
	public int BlockSwapCount { get; private set; }
	public float ElementAttackBoost { get; private set; }
	/// <summary>
	/// The backing field starts at 1, which leaves damage unchanged until a skill sets another
	/// value.
	/// </summary>
	public float AttackDamageModifierBySkill { get { return _attackDamageModifiterBySkill; } set { _attackDamageModifiterBySkill = value; } }
	public bool AcquireTargetByRandom { get; set; }
	public int OldTotalElixir { get; private set; }
	public bool OldProgressionAllclear { get; private set; }
	public bool OldProgressionTreasureBox { get; private set; }
	public int OldProgressionStarStickCount { get; private set; }
	public bool OldAllMonstersDefeatedFlag { get; private set; }
	public int OldScore { get; private set; }
	public int FriendBlockDropCount { get; set; }
	public bool EnableBombReplace { get; set; }
	public float CharacterXPBoost { get; set; }
	UIStageElementAnim MultiJetElement { get; set; }
	public int UnbrokenSnipeFollowOnBlockCount { get; set; }
	/// <summary>
	/// Follows UnbrokenSnipeCount whenever that count is one or more. AddScore diverts snipe score
	/// into the combo accumulator while this is above one.
	/// </summary>
	public int UnbrokenSnipeChainCount { get; private set; }
	int PlayerMatchSuccessCount { get; set; }
	public bool DisableAutoSkillCharge { get; set; }
	public bool DisableBlockInvalidEvent { get; set; }
	public bool DisableTimeReductionByGimmick { get; set; }
	/// <summary>
	/// Locks and releases enemies for each group and answers the target queries in AcquireTargets;
	/// OnBoardIdle resets it every time the board goes idle.
	/// </summary>
	TargetingManager targetingManager = new TargetingManager();
	/// <summary>
	/// Shuffle buffer passed by ref to GetShuffledIndices for the Columns times MaxRows slot
	/// indexes in FindAvailableElementSlot and FindTreasureBoxSlot.
	/// </summary>
	int[] tmpIndices = new int[256];

	/// <summary>
	/// Resets all per-stage state and wires this object to the given stage. Decoration boosts are
	/// applied first because ApplyDecorationBoosts creates the StageScore that the next lines and
	/// any score boost write into. The play timer is set from the stage properties and left paused;
	/// OnStageStart or SetPauseStageTimer starts it later.
	/// </summary>
	public void Initialize(Stage stage)
	{
		Board board = stage.Board;

		IsBlockMatchingEnabled = true;
		EnableBombReplace = false;
		CharacterXPBoost = 0f;
		ApplyDecorationBoosts();
		StageExp = new StageExp();
		DropBlocks = new List<BlockDesc>();
		FixedRandomBlocks = new Dictionary<BlockId, BlockDesc>();
		stage.PlayTimer.Set(stage.Properties.Duration, stage.Properties.StartTime);
		// The bonus-exp window is measured from the timer's start value, so this line must come
		// after PlayTimer.Set.
		StageScore.expBonusStartTime = stage.PlayTimer.CurrentTime;
		stage.PlayTimer.Pause(true);

		ForcePlayTimerCountdown = stage.ForcePlayTimerCountdown;
		lastMatchedDragBlockId = BlockId.NULL;
		MinMatchBlockCount = 4;
		SpawnedStarStickCount = 0;
		PendingSpawnStarStickCount = 0;
		ActiveStarStickCount = 0;
		{
			ProgressionStageDto progress = stage.Progression;
			// One extra star stick is allowed when the stage has been all-cleared before and its
			// treasure chest was taken. For example, StarStickCount 2 plus that award gives 3.
			// With no progression at all the sum is 0, and the clamp raises the maximum to 1.
			int starAwardCount = ( progress != null && progress.AllClearCount > 0 && progress.TreasureChest ? 1 : 0 );
			SpawnedStarStickCount = ( progress == null ? 0 : progress.StarStickCount );
			MaxStarStickCount = Mathf.Clamp(SpawnedStarStickCount + starAwardCount, 1, 3);
		}
		BlockSwapCount = 0;
		HasSpawnedLeaderFlag = false;
		LastGroupClearedWaitTime = DefaultLastGroupClearedWaitTime;

		board.InputEnabled = true;
		board.EnableOverrideTimeBetweenBlocks(true, -1.0f);

		targetingManager.Initialize();

		// Values recorded as they stood before this run; this class writes them only here.
		OldTotalElixir = PlayerHelper.GetTotalElixir(Player.Instance.UserState.Dto);
		OldProgressionAllclear = (stage.Progression == null ? false : stage.Progression.AllMonsterDefeated);
		OldProgressionTreasureBox = (stage.Progression == null ? false : stage.Progression.TreasureChest);
		OldProgressionStarStickCount = (stage.Progression == null ? 0 : stage.Progression.StarStickCount);
		Stage curStage = Stage.Current;
		// Looked up again from the player's progression for Stage.Current rather than for the
		// passed stage, so the old score and defeat flag come from the current stage's record.
		ProgressionStageDto curProgressionStage = PlayerHelper.GetStageDto(curStage.Resource.Id, Player.Instance.UserState.Progression);
		OldScore = (curProgressionStage == null ? 0 : curProgressionStage.Score);
		OldAllMonstersDefeatedFlag = (curProgressionStage == null ? false : curProgressionStage.AllMonsterDefeated);

		FriendBlockDropCount = 0;
		LastConsumedTime = 0f;
		MultiJetElement = null;
		UnbrokenSnipeCount = 0;

		RegisterCallbacks(stage);

		tmpGroup = new Group();
		tmpGroup.blocks = new List<BlockInfo>();
		Ufos = new List<Gimmick_GBS_UFO_FLYER_00>();
		ActiveSnipeTargets = new List<StageCharacter>();
		SnipeComboScoreAccumulator = new StageScore.Record();
	}

	/// <summary>
	/// Detaches only the handlers on the stage it is given. After OnSwapStage moved them, that must
	/// be the target stage of the last swap.
	/// </summary>
	public void Shutdown(Stage stage)
	{
		UnregisterCallbacks(stage);
	}

	public void EnableForcePlayTimerCountdown(bool enable)
	{
		ForcePlayTimerCountdown = enable;
	}

	/// <summary>
	/// Pausing always takes effect. Passing false calls Pause(!ForcePlayTimerCountdown), so the
	/// timer only runs again when the force flag is set; otherwise it stays paused.
	/// </summary>
	public void SetPauseStageTimer(bool enable)
	{
		if (enable) {
			Stage.Current.PlayTimer.Pause(true);
		} else {
			Stage.Current.PlayTimer.Pause(!ForcePlayTimerCountdown);
		}
	}

	/// <summary>
	/// Starts fever for duration times the leader's fever multiplier; for example, 10 seconds with
	/// a 1.5 multiplier runs for 15. The play timer is held through FeverPause, removers stop
	/// waiting, one bomb replaces a random hero block, skills are locked and cancelled, and the
	/// fever music starts.
	/// </summary>
	public void EnableFeverTime(float duration)
	{
		var leader = Stage.Current.LeaderAbility;
		float multiplier = leader.GetMultiplierValue(eSkillPartId.ATTR_ADD_FEVER_TIME);

		Stage.Current.FeverTime.Enable(duration * multiplier);
		Stage.Current.PlayTimer.FeverPause = true;

		Board board = Stage.Current.Board;
		board.SetRemoverNoWait(true);

		// Called with a null group, which only works because neighbour is false;
		// ReplaceWithExtraBlock reads the group only in neighbour mode.
		ReplaceWithExtraBlock(null, false, BlockType.BTY_BOMB, BlockId.BBS_BOMB);

		Stage.Current.SkillBar.Skill.SetSkillLock(true, Skill.SkillLockSource.Fever);
		Stage.Current.CancelAllSkills();

		if (null != FeverTimeStartedEvent) {
			FeverTimeStartedEvent();
		}

		// Play Fever Time BGM
		AudioUtils.OnlyPlaylistController.TriggerPlaylistClip("BGM_STAGE_FEVERTIME_00");
	}

	/// <summary>
	/// Fever tick handler that retries the bomb ReplaceWithExtraBlock could not place earlier;
	/// countDown is not read.
	/// </summary>
	private void TickFeverTime(float countDown)
	{
		if (HasPendingFeverBomb) {
			ReplaceWithExtraBlock(null, false, PendingFeverBombType, PendingFeverBombId);
		}
	}

	/// <summary>
	/// Reverses EnableFeverTime, drops any pending fever bomb and switches back to BGMusic.
	/// FeverTimeEndedEvent is raised before FeverTime.Reset runs.
	/// </summary>
	public void DisableFeverTime()
	{
		Board board = Stage.Current.Board;
		board.SetRemoverNoWait(false);

		Stage.Current.PlayTimer.FeverPause = false;
		Stage.Current.SkillBar.Skill.SetSkillLock(false, Skill.SkillLockSource.Fever);

		if (null != FeverTimeEndedEvent) {
			FeverTimeEndedEvent();
		}

		Stage.Current.FeverTime.Reset();
		HasPendingFeverBomb = false;
		AudioUtils.OnlyPlaylistController.TriggerPlaylistClip(BGMusic);
	}

	public void AddDropBlock(BlockType type, BlockId id)
	{
		BlockDesc desc = new BlockDesc();
		desc.Type = type;
		desc.Id = id;
		DropBlocks.Add(desc);
	}

	/// <summary>
	/// Count and PrevCount start equal. GetSpecialDropBlock spends Count, and AssignNewBlocks
	/// restores it from PrevCount when it rejects a roll.
	/// </summary>
	public void AddSpecialDropBlock(StageSlotResource slotResource)
	{
		Stage.Current.SpecialDropBlocks.Add(new DropSlotResource()
		{
			SlotResource = slotResource,
			Probability = (int)slotResource.DropChance,
			Count = slotResource.Count,
			PrevCount = slotResource.Count,
		});
	}

	/// <summary>
	/// Uniform pick over DropBlocks using the stage's seeded simulation random rather than
	/// UnityEngine.Random.
	/// </summary>
	public BlockDesc GetRandomDropBlock()
	{
		return DropBlocks[Stage.Current.Rand.RangeInt(0, DropBlocks.Count)];
	}

	public BlockDesc GetFixedRandomBlock(BlockId fixedRandomId)
	{
		return FixedRandomBlocks[fixedRandomId];
	}

	/// <summary>
	/// The friend block counts as an element block here. GetElementFromBlockId resolves its element
	/// through its hero template.
	/// </summary>
	public static bool IsElementBlockId(BlockId id)
	{
		return id == BlockId.BBS_FIRE ||
				id == BlockId.BBS_TREE ||
				id == BlockId.BBS_WATER ||
				id == BlockId.BBS_FRIEND ||
				id == BlockId.BBS_LIGHT ||
				id == BlockId.BBS_DARK;
	}

	public static BlockId GetBlockIdFromElement(eElementTypeId element)
	{
		switch (element) {
			case eElementTypeId.ETY_FIRE:
				return BlockId.BBS_FIRE;
			case eElementTypeId.ETY_LIGHT:
				return BlockId.BBS_LIGHT;
			case eElementTypeId.ETY_WATER:
				return BlockId.BBS_WATER;
			case eElementTypeId.ETY_DARK:
				return BlockId.BBS_DARK;
			case eElementTypeId.ETY_TREE:
				return BlockId.BBS_TREE;
			default:
				return BlockId.NULL;
		}
	}

	public static eElementTypeId GetElementFromBlockId(BlockId id)
	{
		switch (id) {
			case BlockId.BBS_FIRE:
				return eElementTypeId.ETY_FIRE;
			case BlockId.BBS_TREE:
				return eElementTypeId.ETY_TREE;
			case BlockId.BBS_WATER:
				return eElementTypeId.ETY_WATER;
			case BlockId.BBS_DARK:
				return eElementTypeId.ETY_DARK;
			case BlockId.BBS_LIGHT:
				return eElementTypeId.ETY_LIGHT;
			case BlockId.BBS_FRIEND:
				// Reads the first hero template registered under the friend id, so that template
				// list must hold at least one entry.
				StageCharacter hero = CharacterPool.Instance.heroTemplates[id][0];
				return hero.ElementType;
			default:
				return eElementTypeId.NULL;
		}
	}

	/// <summary>
	/// Normal bomb ids always need 4 blocks, whatever MinMatchBlockCount is; every other id needs
	/// MinMatchBlockCount.
	/// </summary>
	public int ValidMatchCountForId(BlockId id)
	{
		if (BombHelper.IsNormalBombBlockId(id)) {
			return 4;
		}
		return MinMatchBlockCount;
	}

	/// <summary>
	/// Per-frame entry point. Fever only ticks in Play, skill charge and the snipe cooldown stop
	/// while the play timer is paused, and the time-triggered UFO check runs on every call.
	/// </summary>
	public void Tick(float dt)
	{
		UpdateFeverTime(dt);
		UpdateSkillChargeTime(dt);
		UpdateStageTimer(dt);
		CheckSpawnStarBlock();
		CheckSpawnUFO(eUFOTriggerTypeId.TRIGGER_TIME);
		CheckShouldSpawnTreasure();
		CheckPlayableBoard();
		UpdateUnbrokenSnipeReset(dt);
	}

	/// <summary>
	/// Applies each boost the player chose before the stage, then turns board input back on.
	/// </summary>
	public void OnStartPlay()
	{
		List<eSkillId> pre_play_boost_ids = Player.Instance.UserState.PreStageBoostSelection;
		foreach (eSkillId id in pre_play_boost_ids) {
			StageUtils.ApplySkill(id, null);
		}
		Stage.Current.Board.InputEnabled = true;
	}

	/// <summary>
	/// Only acts in Intro. The wave index is set to -1 so that the first SpawnNextEnemyWave, which
	/// adds one, loads wave 0. Stages without waves go straight to Play and try to unpause the
	/// timer, while stages with waves move to the spawn state.
	/// </summary>
	public void OnStageStart()
	{
		if (Stage.Current.State == StageState.Intro) {
			Stage.Current.CurrentMonsterWaveIndex = -1;
			if (null != Stage.Current.MonsterWaves) {
				Stage.Current.State = StageState.SpawnEnemyWave;
			} else {
				Stage.Current.State = StageState.Play;
				SetPauseStageTimer(false);
			}
		}

		if (null != StageStartEvent) {
			StageStartEvent();
		}
	}

	public void OnGameEnded()
	{
		Stage.Current.Board.InputEnabled = false;
		InputManager.Instance.Touches.Clear();
	}

	/// <summary>
	/// An unfinished snipe combo is added to the score first, so the final stage.Score includes it.
	/// On a cleared stage, removers run with no wait and fever is shut down before the board is
	/// told the stage is done.
	/// </summary>
	public void OnStageDone()
	{
		Stage stage = Stage.Current;
		Board board = stage.Board;

		if (SnipeComboScoreAccumulator.score > 0) {
			this.StageScore.Add(SnipeComboScoreAccumulator);
			SnipeComboScoreAccumulator.Clear();
			stage.Score = this.StageScore.TotalScore;
		}

		if (stage.Rules.IsStageCleared()) {
			LastGroupClearedWaitTime = 0.0f;
			board.EnableOverrideTimeBetweenBlocks(true, 0f);
			board.SetRemoverNoWait(true);
			if (stage.FeverTime.IsActive) {
				stage.FeverTime.Reset();
				DisableFeverTime();
			}
		}

		board.OnStageDone();

		InputManager.Instance.Touches.Clear();

		if (null != StageEndEvent) {
			StageEndEvent();
		}
	}

	public void OnTreasureBoxAdded()
	{
		if (null != TreasureBoxAddedEvent) {
			TreasureBoxAddedEvent();
		}
	}

	public void OnMonsterDamaged(StageMonster monster, StageCharacter attacker, float damage, DamageMetadata meta)
	{
		TotalDamage += damage;
		if (null != MonsterDamagedEvent) {
			MonsterDamagedEvent(monster, attacker, damage, meta);
		}
	}

	public void OnMonsterMissedAttack(StageMonster monster, StageCharacter attacker, float damage, DamageMetadata meta)
	{
		if (null != MonsterMissedAttackEvent) {
			MonsterMissedAttackEvent(monster, attacker, damage, meta);
		}
	}

	public void OnAttackedByFirstHero(StageMonster monster)
	{
		if (null != OnAttackedByFirstHeroEvent) {
			OnAttackedByFirstHeroEvent(monster);
		}
	}

	public void OnAttackedByLastHero(StageMonster monster)
	{
		if (null != OnAttackedByLastHeroEvent) {
			OnAttackedByLastHeroEvent(monster);
		}
	}

	/// <summary>
	/// Gives the monster a new id from StageExp before registering it, so later calls such as
	/// OnMonsterLevelUp and IncrementAttackerMain can find it.
	/// </summary>
	public void OnMonsterSpawned(StageMonster monster)
	{
		monster.Id = StageExp.GetId();
		StageExp.OnMonsterSpawned(monster.Id, monster.characterId, monster.level);
		if (null != MonsterSpawnedEvent) {
			MonsterSpawnedEvent(monster);
		}
	}

	/// <summary>
	/// A revival is recorded as a level change on the monster's existing id; no new id is issued.
	/// </summary>
	public void OnMonsterRevived(StageMonster monster)
	{
		StageExp.OnMonsterLevelUp(monster.Id, monster.level);
		if (null != MonsterRevivedEvent) {
			MonsterRevivedEvent(monster);
		}
	}

	/// <summary>
	/// A UFO defeat can release the next UFO, so the defeat trigger is checked before listeners
	/// hear about the removal.
	/// </summary>
	public void OnUFORemoved(StageUFO ufo)
	{
		CheckSpawnUFO(eUFOTriggerTypeId.TRIGGER_UFO_DEFEAT);
		if (null != UFORemovedEvent) {
			UFORemovedEvent(ufo);
		}
	}

	public void OnHiddenFloorRemoved()
	{
		if (null != HiddenFloorRemovedEvent) {
			HiddenFloorRemovedEvent();
		}
	}

	public void OnTreasureBoxPartialConditionMet()
	{
		Hud.Instance.ScreenFlash(Color.white, 0.5f);
	}

	/// <summary>
	/// Called from Tick. The request stays set while the stage is not in Play or no slot qualifies,
	/// so it is retried every frame until FindTreasureBoxSlot returns a slot. The treasure element
	/// starts at y 1100 in the slot's column and is given the slot position as its target.
	/// </summary>
	private void CheckShouldSpawnTreasure()
	{
		if (Stage.Current.State != StageState.Play) {
			return;
		}

		if (!ShouldSpawnTreasure) {
			return;
		}

		Slot treasureSlot = FindTreasureBoxSlot();
		if (null == treasureSlot) {
			return;
		}

		ShouldSpawnTreasure = false;
		TreasureboxUnlocked = true;

		Vector3 targetPosition = treasureSlot.Position;
		targetPosition.z = UIDepthDefinition.Treasure;

		Vector3 spawnPosition = targetPosition;
		spawnPosition.y = 1100.0f;
		Stage.Current.AddElement(BlockPool.Instance.treasureTemplate, spawnPosition, new object[] { targetPosition });
		Hud.Instance.ScreenFlash(Color.white, 0.5f);
	}

	public void OnTreasureBoxUnlock()
	{
		ShouldSpawnTreasure = true;
	}

	public void OnStarAwarded()
	{
		if (null != StarAwardedEvent) {
			StarAwardedEvent();
		}
	}

	public void OnChargeComplete()
	{
		if (null != ChargeCompleteEvent) {
			ChargeCompleteEvent();
		}
	}

	public void OnTreasureAwarded()
	{
		Stage.Current.GotTreasureBox = true;

		if (null != TreasureAwardedEvent) {
			TreasureAwardedEvent();
		}
	}

	/// <summary>
	/// Coordinates off the board are ignored. The floor is placed at the slot's position with
	/// hidden-floor depth, takes the given hp, and is moved under the block container.
	/// </summary>
	public void SpawnHiddenFloor(int hp, int q, int r)
	{
		Slot slot = Stage.Current.Board.GetSlot(q, r);
		if (null == slot) {
			return;
		}

		Vector3 targetPosition = slot.Position;
		targetPosition.z = UIDepthDefinition.HiddenFloor;

		StageHiddenFloor hiddenFloor = Stage.Current.AddElement(BlockPool.Instance.hiddenFloorTemplate, targetPosition) as StageHiddenFloor;
		if (hiddenFloor != null) {
			hiddenFloor.SetHp(hp);
			hiddenFloor.gameObject.transform.parent = BlockPool.Instance.blocksParentTransform;
		}
	}

	/// <summary>
	/// Off-board coordinates are ignored. The switch floor is created at the slot's position with
	/// the same depth that hidden floors use.
	/// </summary>
	public void SpawnSwitchFloor(int q, int r, bool toggle, int state)
	{
		Slot slot = Stage.Current.Board.GetSlot(q, r);
		if (null == slot) {
			return;
		}

		Vector3 targetPosition = slot.Position;
		targetPosition.z = UIDepthDefinition.HiddenFloor;

		StageSwitchFloor.Create(targetPosition, toggle, state);
	}

	/// <summary>
	/// Off-board coordinates are ignored. The door goes to the slot with hidden-floor depth and is
	/// told whether it is a key, whether it drops a block, and which stage it leads to.
	/// </summary>
	public void SpawnHiddenDoor(bool is_key, bool drop_block, eStageId to_stage_id, int q, int r)
	{
		Slot slot = Stage.Current.Board.GetSlot(q, r);
		if (null == slot) {
			return;
		}

		Vector3 targetPosition = slot.Position;
		targetPosition.z = UIDepthDefinition.HiddenFloor;

		StageHiddenDoor hiddenDoor = Stage.Current.AddElement(BlockPool.Instance.hiddenDoorTemplate, targetPosition) as StageHiddenDoor;
		hiddenDoor.Set(is_key, drop_block, to_stage_id);
	}

	/// <summary>
	/// Walks backwards so that RemoveAt does not skip the entry after a removed one.
	/// </summary>
	public void CheckSpawnUFO(eUFOTriggerTypeId triggerType)
	{
		for (int i = Ufos.Count - 1; 0 <= i; --i) {
			if (Ufos[i].CheckSpawn(triggerType)) {
				Ufos.RemoveAt(i);
			}
		}
	}

    /// <summary>
    /// Wraps a secret score in a pooled record and sends it through AddScore, so the snipe split
    /// there also applies to it.
    /// </summary>
    public void AddScoreSecret(int score, StageScore.eScoreSource source)
    {
        StageScore.Record record = this.StageScore.RequestRecord();
        record.SetSecretScore(score, source);
        AddScore(record);
    }

    /// <summary>
    /// While the snipe chain has two or more hits and the record is not a juice bonus, the record
    /// is split. For example, a record holding 100 at breakdown index 0, 40 at index 1 and 10 at
    /// index 4 first appends a copy carrying only the 40 as snipe to the accumulator, then goes to
    /// StageScore carrying 100 and 10. The same record object is rewritten, so the order of the two
    /// SetJetScore calls matters.
    /// </summary>
    public void AddScore(StageScore.Record record)
    {
        if (UnbrokenSnipeChainCount > 1 && record.from != StageScore.eScoreSource.JuiceBonus) {
            int snipe_score = (int)record.breakdown[1];
            int char_score = (int)record.breakdown[0];
            int snipe_juice_bonus = (int)record.breakdown[4];
            record.SetJetScore(0, snipe_score, 0);
            SnipeComboScoreAccumulator.Append(record);
            record.SetJetScore(char_score, 0, snipe_juice_bonus);
            this.StageScore.AddAndInvalidate(record);
        } else {
            this.StageScore.AddAndInvalidate(record);
        }
        // Stage.Score mirrors TotalScore after every add, and ScoreChangedEvent receives that
        // total rather than the amount added.
        Stage.Current.Score = this.StageScore.TotalScore;
        if (null != ScoreChangedEvent) {
            ScoreChangedEvent(Stage.Current.Score);
        }
    }

	public void AddCoins(int deltaCoins)
	{
		Stage.Current.Coins += deltaCoins;
		if (null != CoinsChangedEvent) {
			CoinsChangedEvent(Stage.Current.Coins);
		}
	}

	/// <summary>
	/// Only candy-event stages below MaxCandy roll. CandyDropProbability works as a percent: with
	/// 30, a roll from 0 to 99 must be below 30. The roll uses UnityEngine.Random, not the stage's
	/// seeded random.
	/// </summary>
	public bool CanGetCandy()
	{
		if (Stage.Current.Resource.Type != eStageTypeId.STY_CANDY_EVENT) {
			return false;
		}

		if (Stage.Current.Candy >= Stage.Current.Resource.MaxCandy) {
			return false;
		}

		int barSize = Stage.Current.CandyDropProbability;
		int random = UnityEngine.Random.Range(0, 100);
		if (random >= barSize) {
			return false;
		}

		return true;
	}

	public void AddCandy(int increment)
	{
		Stage.Current.Candy += increment;
		if (null != CandyChangedEvent) {
			CandyChangedEvent(Stage.Current.Candy);
		}
	}

	/// <summary>
	/// Time is added by subtracting it from the timer's current value. For a positive delta, the
	/// amount reported is recomputed from the values before and after, so listeners get what was
	/// actually applied if the timer limits the change. For example, adding 5 when the value drops
	/// only from 3 to 0 reports -3.
	/// </summary>
	public void AddTime(float deltaTime)
	{
		float prev = Stage.Current.PlayTimer.CurrentTime;
		Stage.Current.PlayTimer.Add(-deltaTime);
		if (deltaTime > 0.0f) {
			float cur = Stage.Current.PlayTimer.CurrentTime;
			deltaTime = prev - cur;
		}

		if (null != StageTimeChangedEvent) {
			StageTimeChangedEvent(-deltaTime);
		}
	}

	/// <summary>
	/// Coin elixir time counts as active while the timer has coin time left; the zero change only
	/// prompts time listeners to refresh.
	/// </summary>
	public void AddCoinElixir(float deltaTime)
	{
		Stage.Current.PlayTimer.AddCoin(deltaTime);
		IsCoinElixirTime = (Stage.Current.PlayTimer.CoinLeftTime > 0);
		if (null != StageTimeChangedEvent) {
			StageTimeChangedEvent(0f);
		}
	}

	public void OnStarStickUnlocked(int starStickCount)
	{
		if (null != StarStickUnlockEvent) {
			StarStickUnlockEvent(starStickCount);
		}
	}

	/// <summary>
	/// Also returns true when there are no monsters.
	/// </summary>
	public bool AllMonstersInPlace()
	{
		List<StageMonster> monsters = Stage.Current.Monsters;
		for (int i=0; i<monsters.Count; ++i) {
			if (monsters[i].state != StageMonster.State.WaitForBoard) {
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Only monsters still waiting for the board are started; monsters in any other state are left
	/// as they are.
	/// </summary>
	public void ActivateMonsters()
	{
		List<StageMonster> monsters = Stage.Current.Monsters;
		for (int i=0; i<monsters.Count; ++i) {
			if (monsters[i].state == StageMonster.State.WaitForBoard) {
				monsters[i].OnBoardReady();
			}
		}
	}

	/// <summary>
	/// Same as ActivateMonsters, but for the monsters queued to be discarded.
	/// </summary>
	public void ActivateMonstersToDiscard()
	{
		List<StageMonster> monsters = Stage.Current.MonstersToDiscard;
		for (int i = 0; i < monsters.Count; ++i) {
			if (monsters[i].state == StageMonster.State.WaitForBoard) {
				monsters[i].OnBoardReady();
			}
		}
	}

	/// <summary>
	/// Looks only at the first monster; an empty or null list gives false.
	/// </summary>
	public bool FirstMonsterAtSpawnApex()
	{
		List<StageMonster> monsters = Stage.Current.Monsters;
		if (null == monsters || monsters.Count == 0) {
			return false;
		}

		return monsters[0].AtSpawnApex;
	}

	public bool FirstMonsterIsBoss()
	{
		if (Stage.Current.Monsters.Count == 0) {
			return false;
		}

		return Stage.Current.Monsters[0].isBoss;
	}

	public bool FirstMonsterIsMidBoss()
	{
		if (Stage.Current.Monsters.Count == 0) {
			return false;
		}

		return Stage.Current.Monsters[0].IsMidBoss;
	}

	/// <summary>
	/// A negative or out-of-range request falls back to the wave after the current one; for
	/// example, -1 with CurrentMonsterWaveIndex 2 loads wave 3. The boss music starts once if any
	/// monster in the new wave is a boss or mid-boss. A running snipe cooldown is cancelled so the
	/// chain does not carry into the new wave.
	/// </summary>
	public void SpawnNextEnemyWave(int iNextWave = -1)
	{
		Stage stage = Stage.Current;
		LastGroupClearedWaitTime = DefaultLastGroupClearedWaitTime;

		int iCurWave = iNextWave;

		if ((iCurWave < 0) || (stage.MonsterWaves.Count <= iCurWave)) {
			iCurWave = stage.CurrentMonsterWaveIndex + 1;
		}

		stage.CurrentMonsterWaveIndex = iCurWave;
		stage.SetMonsterWave(stage.CurrentMonsterWaveIndex);

		for (int i = 0; i < stage.Monsters.Count; ++i) {
			StageMonster monster = stage.Monsters[i];
			if (monster.isBoss || monster.IsMidBoss) {
				BGMusic = "BGM_STAGE_BOSS_00";
				AudioUtils.PlayInSequence(true, new string[] { "ST_STAGE_BOSS_TRANSITION_00", "BGM_STAGE_BOSS_00" });
				break;
			}
		}

		AudioUtils.FireCustomEvent("StarField");

		CancelUnbrokenSnipe();
	}

    /// <summary>
    /// Uses the same index fallback as SpawnNextEnemyWave but leaves CurrentMonsterWaveIndex
    /// unchanged.
    /// </summary>
    public void DiscardNextEnemyWave(int iNextWave, Vector3 vecStartPos)
    {
        Stage stage = Stage.Current;
        
        int iCurWave = iNextWave;

        if ((iCurWave < 0) || (stage.MonsterWaves.Count <= iCurWave)) {
            iCurWave = stage.CurrentMonsterWaveIndex + 1;
        }

	    stage.DiscardMonsterWave(iCurWave, vecStartPos);
    }

	/// <summary>
	/// A special drop is tried only when allowed and specialChance is above zero; no other use is
	/// made of the chance value. Once a special block is chosen, allowSpecialBlock is cleared so
	/// the caller gets at most one per pass. Special blocks get properties from their JSON, while
	/// ordinary drops get none.
	/// </summary>
	public Block AllocateRandomBlock(Vector3 position, float specialChance, ref bool allowSpecialBlock)
	{
		StageSlotResource specialDropBlock = (allowSpecialBlock && specialChance > 0f) ? GetSpecialDropBlock() : null;
		if (specialDropBlock != null) {
			allowSpecialBlock = false;
			return BlockPool.Instance.Allocate(specialDropBlock.BlockType, specialDropBlock.BlockId, position, BlockProperties.Create(specialDropBlock.BlockType, specialDropBlock.BlockPropsJson));
		}

		BlockDesc desc = GetRandomDropBlock();
		return BlockPool.Instance.Allocate(desc.Type, desc.Id, position, null);
	}

	/// <summary>
	/// Moves input, the timer setting and every board and fever handler from one stage to the
	/// other, and resets the drag element. The music then changes only when needed: boss music when
	/// the target stage has a boss or mid-boss and it is not already playing, and normal music when
	/// leaving boss music for a stage without one.
	/// </summary>
	public void OnSwapStage(Stage fromStage, Stage toStage)
	{
		fromStage.Board.EndDragInput();
		toStage.Board.EndDragInput();

		fromStage.Board.InputEnabled = false;
		toStage.Board.InputEnabled = true;

		EnableForcePlayTimerCountdown(toStage.ForcePlayTimerCountdown);
		toStage.PlayTimer.Pause(!ForcePlayTimerCountdown);
		lastMatchedDragBlockId = BlockId.NULL;
		UnregisterCallbacks(fromStage);
		RegisterCallbacks(toStage);

		bool foundBossOrMidBossMonster = false;
		for (int i = 0; i < toStage.Monsters.Count; ++i) {
			StageMonster monster = toStage.Monsters[i];
			if (monster.isBoss || monster.IsMidBoss) {
				foundBossOrMidBossMonster = true;
				break;
			}
		}

		if (foundBossOrMidBossMonster) {
			if (BGMusic != "BGM_STAGE_BOSS_00") {
				BGMusic = "BGM_STAGE_BOSS_00";
				AudioUtils.PlayInSequence(true, new string[] { "ST_STAGE_BOSS_TRANSITION_00", "BGM_STAGE_BOSS_00" });
			}
		} else {
			if (BGMusic == "BGM_STAGE_BOSS_00") {
				BGMusic = "BGM_STAGE_NORMAL_00";
				AudioUtils.PlayInSequence(true, new string[] { "BGM_STAGE_NORMAL_00" });
			}
		}

		if (null != OnSwapStageEvent) {
			OnSwapStageEvent(fromStage, toStage);
		}
	}

	public void OnSwitchFloorChanged()
	{
		if (null != SwitchFloorChangeEvent) {
			SwitchFloorChangeEvent();
		}
	}

	/// <summary>
	/// Starts at a random column and wraps around, so each column is tried once; with 7 columns and
	/// a start of 5 the order is 5, 6, 0, 1, 2, 3, 4. If no column is valid, the block goes back to
	/// the pool and -1 is returned.
	/// </summary>
	public int AddPendingBlockToRandomColumn(Block block)
	{
		Board board = Stage.Current.Board;

		int startColumn = Stage.Current.Rand.RangeInt(0, HexUtils.Columns);
		for (int i = startColumn; i < startColumn + HexUtils.Columns; ++i) {
			int colIndex = i % HexUtils.Columns;
			if (board.ValidColumns[colIndex]) {
				AddPendingBlockToColumn(colIndex, block);
				return colIndex;
			}
		}

		Debug.LogError("[StageLogic] Failed to add pending block to column");
		BlockPool.Instance.Free(block);
		return -1;
	}

	/// <summary>
	/// Pending blocks stay hidden until AssignNewBlocksFromQueue drops them into this column. A
	/// column index outside the board is ignored and the block is left as it is.
	/// </summary>
	public void AddPendingBlockToColumn(int column, Block block)
	{
		if (column < 0 || column >= HexUtils.Columns) {
			return;
		}

		block.gameObject.SetActive(false);
		Stage.Current.IncomingBlockQueue[column].Enqueue(block);

		if (null != OnAddPendingBlockEvent) {
			OnAddPendingBlockEvent(column, block);
		}
	}

	/// <summary>
	/// Rebuilds each column queue without the given ids, keeping the rest in their order; no
	/// pending-block event is raised.
	/// </summary>
	public void RemovePendingBlockId(params BlockId[] blockId)
	{
		for (int i = 0; i < Stage.Current.IncomingBlockQueue.Length; ++i) {
			Queue<Block> queue = Stage.Current.IncomingBlockQueue[i];

			Queue<Block> newQueue = new Queue<Block>();
			while (queue.Count > 0) {
				Block b = queue.Dequeue();

				bool found = false;
				for (int bi = 0; bi < blockId.Length; ++bi) {
					if (b.Id == blockId[bi]) {
						found = true;
						break;
					}
				}

				if (false == found) {
					newQueue.Enqueue(b);
				}
			}

			Stage.Current.IncomingBlockQueue[i] = newQueue;
		}
	}

	/// <summary>
	/// The board counts as cleared only when no remover is active and IsBoardEmpty holds. Then the
	/// all-clear counter goes up, the clear animation starts and a star stick may be queued.
	/// </summary>
	public bool CheckBoardIsCleared()
	{
		if (Stage.Current.Board.removerList.GetActiveRemoverCount() > 0) {
			return false;
		}

		if (false == IsBoardEmpty()) {
			return false;
		}

		++Stage.Current.AllBlocksClearedCount;
		PlayAllClearAnimation();
		CheckShouldSpawnStarStick();

		return true;
	}

	/// <summary>
	/// Registers the off-screen special drops, fills the board from the editor layout through
	/// FillBoard, and builds the column queues last.
	/// </summary>
	public void AddEditorBlocks()
	{
		AddSpecialDropBlocks();
		FillBoard(FillEditorBlocks);

		Stage stage = Stage.Current;
		Slot[] slots = stage.Board.Slots;

		List<StageSlotResource> list = stage.Setup.Slots;
		for (int i = 0; i < list.Count; ++i) {
			StageSlotResource slotResource = list[i];

			if ((slotResource.SlotIndex < 0) || (slotResource.SlotIndex >= slots.Length)) {
				continue;
			}

			// Every layout slot with a valid index is locked after filling, including the ones
			// skipped for a drop chance or a null type.
			slots[slotResource.SlotIndex].isLocked = true;
		}

		AddBlockQueue();
	}

	/// <summary>
	/// Frees every block except lucky and random bombs, which stay in their slots.
	/// </summary>
	public void ClearInvalidBoard()
	{
		Slot[] slots = Stage.Current.Board.Slots;
		foreach (Slot slot in slots) {
			if (null == slot || null == slot.block) {
				continue;
			}

			BlockType type = slot.block.Type;
			if (type == BlockType.BTY_LUCKY || type == BlockType.BTY_RANDOM_BOMB) {
				continue;
			}

			BlockPool.Instance.Free(slot.block);
			slot.block = null;
		}
	}

	#region Private

	/// <summary>
	/// Raises BoardInvalidEvent on every Tick while IsBoardPlayable fails, unless
	/// DisableBlockInvalidEvent is set.
	/// </summary>
	void CheckPlayableBoard()
	{
		if (IsBoardPlayable()) {
			return;
		}

		if (!DisableBlockInvalidEvent && null != BoardInvalidEvent) {
			BoardInvalidEvent();
		}
	}

	/// <summary>
	/// Returns true whenever the board cannot be judged yet: not in Play, board busy or matching
	/// off, removers pending, a skill active, a stage transition, an empty board, any bomb present,
	/// or blocks still falling. Otherwise the board is playable when some drop id, special drop id
	/// or block id on the board has at least its valid match count, or when a present, lock,
	/// own-skill or jet-lock block is on the board.
	/// </summary>
	bool IsBoardPlayable()
	{
		if (Stage.Current.State != StageState.Play || !Stage.Current.IsEnabled) {
			return true;
		}

		Board board = Stage.Current.Board;
		if (!board.IsIdle || !isBlockMatchingEnabled || !board.MatchingEnabled || !board.EnableRemovers) {
			return true;
		}

		if (board.removerList.GetRemoverCount > 0 || board.PendingBlockRemoversToAdd.Count > 0) {
			return true;
		}

		if (Stage.Current.SkillBar != null && Stage.Current.SkillBar.Skill.IsActive) {
			return true;
		}

		if (StageTransitionElement.Instance != null) {
			return true;
		}

		if (IsBoardEmpty()) {
			return true;
		}

		if (CheckBoardHasBombs()) {
			return true;
		}

		if (!board.AreAllBlocksInPlace()) {
			return true;
		}

		// These are plain counts, not adjacency checks: four fire blocks anywhere on the board
		// count as a possible move, while three do not when the minimum is 4.
		for (int i = 0; i < DropBlocks.Count; ++i) {
			BlockId id = DropBlocks[i].Id;
			if (board.GetBlockCount(id) >= ValidMatchCountForId(id)) {
				return true;
			}
		}

		List<DropSlotResource> special = Stage.Current.SpecialDropBlocks;
		for (int i = 0; i < special.Count; ++i) {
			BlockId id = special[i].SlotResource.BlockId;
			if (board.GetBlockCount(id) >= ValidMatchCountForId(id)) {
				return true;
			}
		}

		foreach (Slot slot in board.Slots) {
			if (null == slot || null == slot.block) {
				continue;
			}

			BlockType type = slot.block.Type;
			if (type == BlockType.BTY_PRESENT_BLOCK || type == BlockType.BTY_LOCK || type == BlockType.BTY_MYSKILL || type == BlockType.BTY_JET_LOCK_BLOCK)
				return true;

			BlockId id = slot.block.Id;
			if (board.GetBlockCount(id) >= ValidMatchCountForId(id)) {
				return true;
			}
		}

		return false;
	}

	bool CheckBoardHasBombs()
	{
		Stage stage = Stage.Current;
		Board board = stage.Board;
		foreach (Slot slot in board.Slots) {
			if (null != slot && null != slot.block && BombHelper.IsBomb(slot.block.Type)) {
				return true;
			}
		}
		return false;
	}

	void AddSpecialDropBlocks()
	{
		Stage stage = Stage.Current;
		List<StageSlotResource> list = stage.Setup.OffscreenBlocks;
		for (int i = 0; i < list.Count; ++i) {
			AddSpecialDropBlock(list[i]);
		}
	}

	/// <summary>
	/// Each queued entry is created hidden and added to the queue of its slot's column in list
	/// order, so AssignNewBlocksFromQueue later drops them first in, first out for each column.
	/// </summary>
	void AddBlockQueue()
	{
		Stage stage = Stage.Current;

		List<StageSlotResourceList> list = stage.Setup.BlockQueue;
		for (int i = 0; i < list.Count; ++i) {
			List<StageSlotResource> slots = list[i].Slots;
			for (int j = 0; j < slots.Count; ++j) {

				StageSlotResource slotResource = slots[j];
				if ((slotResource.SlotIndex < 0) || (slotResource.SlotIndex >= stage.Board.Slots.Length)) {
					continue;
				}

				HexCoord hc = HexUtils.HexCoordFromIndex(slotResource.SlotIndex);
				Vector3 position = HexUtils.HexToWorld(ref hc);

				Block block = BlockPool.Instance.Allocate(slotResource.BlockType, slotResource.BlockId, position, BlockProperties.Create(slotResource.BlockType, slotResource.BlockPropsJson));
				block.gameObject.SetActive(false);
				stage.EditorBlockQueue[hc.q].Enqueue(block);
			}
		}
	}

	/// <summary>
	/// Places the layout's fixed blocks into empty slots. Entries with a drop chance, a bad index
	/// or no block type are skipped, and occupied slots are kept, so repeated calls from FillBoard
	/// only refill slots that were freed.
	/// </summary>
	void FillEditorBlocks()
	{
		Stage stage = Stage.Current;
		Board board = stage.Board;
		Slot[] slots = board.Slots;
		BlockPool pool = BlockPool.Instance;

		List<StageSlotResource> list = stage.Setup.Slots;
		for (int i = 0; i < list.Count; ++i) {
			StageSlotResource slotResource = list[i];

			if (slotResource.DropChance > 0.0f) {
				continue;
			}

			if ((slotResource.SlotIndex < 0) || (slotResource.SlotIndex >= slots.Length)) {
				continue;
			}

			Slot slot = slots[slotResource.SlotIndex];
			if (slot.block != null) {
				continue;
			}

			if (slotResource.BlockType == BlockType.NULL) {
				continue;
			}
			slot.block = pool.Allocate(slotResource.BlockType, slotResource.BlockId, slot.Position, BlockProperties.Create(slotResource.BlockType, slotResource.BlockPropsJson), true, slot);
		}
	}

	/// <summary>
	/// FillBoard is assigned rather than added, so each board has a single fill handler. The other
	/// handlers are multicast, and each needs its removal in UnregisterCallbacks, or it would run
	/// again for every extra registration.
	/// </summary>
	void RegisterCallbacks(Stage stage)
	{
		Board board = stage.Board;
		board.FillBoard = OnFillBoard;
		board.IsValidMatch += IsValidMatch;
		board.AssignNewBlocksToSlots += AssignNewBlocks;
		board.GroupMatchedEvent += OnGroupMatched;
		board.GroupPreMatchedEvent += OnGroupPreMatched;
		board.GroupRemovedEvent += OnGroupRemoved;
		board.BoardIdleEvent += OnBoardIdle;
		board.BeginDragBlockEvent += OnBeginDragBlock;
		board.EndDragBlockEvent += OnEndDragBlock;
		board.BlockRemovedEvent += OnBlockRemoved;
		board.GroupBlocksRemovedEvent += OnGroupBlocksRemoved;
		board.TouchSlotEvent += OnTouchSlot;
		board.BlockAppendedToGroupEvent += OnBlockAppendedToGroup;
		board.SwapBlocksEvent += OnSwapBlocks;
		board.PotentialMatchesEvent += OnPotentialMatches;
		board.MatchGroupsJetEvent += OnGroupsMatch;
		board.DragGroupRefreshEvent += OnDragGroupRefresh;

		stage.FeverTime.FeverTick += TickFeverTime;
		stage.FeverTime.FeverEnd += OnFeverEnd;
		stage.FeverTime.FeverDecay += OnFeverDecay;
	}

	void UnregisterCallbacks(Stage stage)
	{
		Board board = stage.Board;
		board.FillBoard = null;
		board.IsValidMatch -= IsValidMatch;
		board.AssignNewBlocksToSlots -= AssignNewBlocks;
		board.GroupMatchedEvent -= OnGroupMatched;
		board.GroupPreMatchedEvent -= OnGroupPreMatched;
		board.GroupRemovedEvent -= OnGroupRemoved;
		board.BoardIdleEvent -= OnBoardIdle;
		board.BeginDragBlockEvent -= OnBeginDragBlock;
		board.EndDragBlockEvent -= OnEndDragBlock;
		board.BlockRemovedEvent -= OnBlockRemoved;
		board.GroupBlocksRemovedEvent -= OnGroupBlocksRemoved;
		board.TouchSlotEvent -= OnTouchSlot;
		board.BlockAppendedToGroupEvent -= OnBlockAppendedToGroup;
		board.SwapBlocksEvent -= OnSwapBlocks;
		board.PotentialMatchesEvent -= OnPotentialMatches;
		board.MatchGroupsJetEvent -= OnGroupsMatch;
		board.DragGroupRefreshEvent -= OnDragGroupRefresh;

		stage.FeverTime.FeverTick -= TickFeverTime;
		stage.FeverTime.FeverEnd -= OnFeverEnd;
		stage.FeverTime.FeverDecay -= OnFeverDecay;
	}

	void OnFeverEnd()
	{
		DisableFeverTime();
	}

	/// <summary>
	/// Reports the decay to listeners as -1; CheckEnableFeverTime reports each checked block as +1.
	/// </summary>
	void OnFeverDecay()
	{
		if (null != FeverTimeGaugeChangeEvent) {
			FeverTimeGaugeChangeEvent(-1);
		}
	}

	void OnFillBoard()
	{
		FillBoard(FillEmptySlots);
	}

	/// <summary>
	/// Repeats the fill, then frees every group that already matches, until a fill leaves no match,
	/// so the board starts without ready-made matches. The loop ends only when CheckMatches returns
	/// null.
	/// </summary>
	void FillBoard(Action fill)
	{
		while (true) {
			fill();

			List<Group> groups = CheckMatches();
			if (null == groups) {
				break;
			}

			FreeGroups(groups);
		}
	}

	/// <summary>
	/// Visits slots column by column through the flat layout col * MaxRows + row and fills each
	/// unlocked empty slot with a plain random drop. allowSpecial starts false, so this fill never
	/// places special drops. ClearPriority is q + r; a slot at (2, 3) gets 5.
	/// </summary>
	void FillEmptySlots()
	{
		Board board = Stage.Current.Board;
		Slot[] slots = board.Slots;

		bool allowSpecial = false;

		for (int col = 0; col < HexUtils.Columns; ++col) {
			int rows = HexUtils.NumRows(col);
			for (int row = 0; row < rows; ++row) {
				Slot slot = slots[col * HexUtils.MaxRows + row];
				if (slot.isLocked || slot.block != null) {
					continue;
				}

				Block block = AllocateRandomBlock(slot.Position, -1.0f, ref allowSpecial);
				block.ClearPriority = slot.hc.q + slot.hc.r;
				slot.block = block;
				slot.isLocked = false;
			}
		}
	}

	private bool CheckGroupContainsSlots(List<Group> groups, List<Slot> slots)
	{
		for (int i = 0; i < groups.Count; i++) {
			if (groups[i].Contains(slots)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Fills the slots that removals opened. Blocks already on the board are marked in place,
	/// queued blocks are dropped first, and the remaining empty slots get random blocks. If the new
	/// blocks form a match that Group.Contains says includes the new slots, the roll is undone and
	/// tried again. At most 21 rolls are made, and the last one is kept even if it matches.
	/// </summary>
	void AssignNewBlocks(List<Slot> slots)
	{
		Stage stage = Stage.Current;
		StageRules rules = stage.Rules;

		if (!rules.IsBlockDroppingEnabled()) {
			return;
		}

		Board board = stage.Board;

		for (int i = 0; i < board.Slots.Length; ++i) {
			Slot slot = board.Slots[i];
			if (null == slot || null == slot.block) {
				continue;
			}

			slot.block.IsInPlace = true;
		}

		// PrevCount records how many of each special drop remain, so a rejected roll can give back
		// what it used.
		List<DropSlotResource> special = Stage.Current.SpecialDropBlocks;
		for (int i = 0; i < special.Count; ++i) {
			special[i].PrevCount = special[i].Count;
		}

		AssignNewBlocksFromQueue(stage.IncomingBlockQueue, slots);
		AssignNewBlocksFromQueue(stage.EditorBlockQueue, slots);

		SimulationRandom rand = stage.Rand;

		int assignTryCount = 0;
		while (true) {
			bool allowSpecial = true;
			for (int i = 0; i < slots.Count; ++i) {
				Slot slot = slots[i];
				if (null != slot.block) {
					continue;
				}

				slot.block = AllocateRandomBlock(Vector3.zero, rand.RangeFloat(0.0f, 1.0f), ref allowSpecial);
				slot.block.IsInPlace = true;
			}

			List<Group> groups = CheckSlotsMatches(slots);
			if (null == groups || !CheckGroupContainsSlots(groups, slots)) {
				break;
			}

			if (++assignTryCount > 20) {
				break;
			}

			for (int i = 0; i < special.Count; ++i) {
				special[i].Count = special[i].PrevCount;
			}

			// FreeBlocks frees only blocks marked in place, which here are the random ones; queued
			// blocks were marked not in place and survive the rollback.
			FreeBlocks(slots);
		}

		// Counts only blocks still marked in place, meaning the random ones; queued blocks were
		// counted when they were dequeued.
		for (int i = 0; i < slots.Count; ++i) {
			Slot slot = slots[i];
			if (null == slot.block || !slot.block.IsInPlace) {
				continue;
			}

			++stage.TotalBlocksDropped;
			if (slot.block.Id == BlockId.BBS_FRIEND) {
				++FriendBlockDropCount;
			}
		}

		if (null != BlocksAddedEvent) {
			BlocksAddedEvent();
		}
	}

	/// <summary>
	/// For each column with queued blocks, walks the slot list from its last entry backwards and
	/// gives queued blocks to empty slots in that column until the queue runs out. An
	/// OnAssignNewBlockFromQueueEvent handler may swap the block or return null, and null leaves
	/// the slot empty. Dequeued blocks are marked not in place, which keeps them out of the
	/// rollback in AssignNewBlocks.
	/// </summary>
	void AssignNewBlocksFromQueue(Queue<Block>[] queue, List<Slot> slots)
	{
		Stage stage = Stage.Current;
		if (!stage.Rules.IsBlockDroppingEnabled()) {
			return;
		}

		for (int col = 0; col < queue.Length; ++col) {
			if (queue[col].Count == 0) {
				continue;
			}

			for (int i = slots.Count - 1; 0 <= i; --i) {
				Slot slot = slots[i];
				if (slot.block != null) {
					continue;
				}

				if (slot.hc.q != col) {
					continue;
				}

				slot.block = queue[col].Dequeue();

				if (null != OnAssignNewBlockFromQueueEvent) {
					slot.block = OnAssignNewBlockFromQueueEvent(slot.block);
				}

				if (null == slot.block) {
					if (queue[col].Count == 0) {
						break;
					}
					continue;
				}

				slot.block.transform.parent = BlockPool.Instance.blocksParentTransform;
				slot.block.cachedTransform.localPosition = Vector3.zero;
				slot.block.cachedTransform.localScale = Vector3.one;
				slot.block.Slot = slot;
				slot.block.IsInPlace = false;
				slot.block.gameObject.SetActive(true);

				++stage.TotalBlocksDropped;
				if (slot.block.Id == BlockId.BBS_FRIEND) {
					++FriendBlockDropCount;
				}

				if (null != OnRemovePendingBlockEvent) {
					OnRemovePendingBlockEvent(col, slot.block);
				}

				if (queue[col].Count == 0) {
					break;
				}
			}
		}
	}

	void OnGroupPreMatched(List<Group> groups)
	{

	}

	/// <summary>
	/// Board handler for a confirmed match. Listeners hear first. Then the drag element is
	/// recorded, enemies in the group are locked for targeting, and the snipe track hex is set. A
	/// player match shakes the camera, a bomb detonating during fever spawns another bomb, and jet
	/// damage runs last. Always returns true.
	/// </summary>
	bool OnGroupMatched(Group group)
	{
		if (null != GroupMatchedEvent) {
			GroupMatchedEvent(group);
		}

		if (!group.isAutoMatch && IsElementBlockId(group.id)) {
			lastMatchedDragBlockId = group.id;
		}

		targetingManager.LockEnemyInGroup(group);

		if (Stage.Current.Board.dragGroup != null && Stage.Current.Board.dragGroup.IsActive) {
			// UpdateJetDamage compares snipe sources against this hex, so it must be set before
			// that call below.
			JetDamageTrackLastTouchSlotHc = HexUtils.WorldToHex(Stage.Current.Board.dragGroup.Position);
		} else {
			JetDamageTrackLastTouchSlotHc = HexCoord.Null;
		}

		if (!group.isAutoMatch) {
			BoardVfx.Instance.cameraShake.Shake(35f, 0.3f);
		}

		if (IsFeverTime && BombHelper.IsAnyBomb(group.DetonaterId)) {
			ReplaceWithExtraBlock(group, false, BlockType.BTY_BOMB, BlockId.BBS_BOMB);
		}

		UpdateJetDamage(group);

		return true;
	}

	/// <summary>
	/// Adds to both the stage-wide cleared count and the count for the current chain, which
	/// OnBoardIdle zeroes. Groups with no id charge the skill bar by the removed count times the
	/// leader multiplier, so 6 blocks at 1.5 give 9. When the board has emptied and the removers
	/// are not all detonators, their waits are released so the clear can finish.
	/// </summary>
	void OnGroupBlocksRemoved(Group group, int removedCount)
	{
		Stage stage = Stage.Current;

		stage.TotalBlocksCleared += removedCount;
		stage.CurrentBlocksCleared += removedCount;

		if (BlockId.NULL == group.id && null != Stage.Current.SkillBar) {
			float multiplier = Stage.Current.LeaderAbility.GetMultiplierValue(eSkillPartId.ConvertChargeToGaugeUp);
			Stage.Current.SkillBar.Charge(removedCount * multiplier);
		}

		if (IsBoardEmpty() && !stage.Board.removerList.ContainsOnlyDetonators()) {
			stage.Board.removerList.ReleaseAllWaits();
		}

		// Only one of these two rewards can apply to a group: the charged reward needs WasCharged,
		// and the jet reward returns for it.
		UpdateChargedReward(group);
		UpdateJetReward(group);

		if (null != GroupBlocksRemovedEvent) {
			GroupBlocksRemovedEvent(group, removedCount);
		}
	}

	/// <summary>
	/// Stores the chain's cleared count before idle zeroes it, runs legend spice attacks, releases
	/// target locks and reports the count. The board-clear, roulette bomb and jet-count UFO checks
	/// run only in Play, SpawnEnemyWave or LastHitEnemyDeath. Auto matches pass a streak bonus to
	/// one neighbouring hero block. The touch hexes are reset last so the next group starts without
	/// them.
	/// </summary>
	bool OnGroupRemoved(Group group)
	{
		Stage stage = Stage.Current;
		stage.LastCurrentBlocksCleared = stage.CurrentBlocksCleared;

		CheckShouldSpawnLegendSpice(group);

		targetingManager.ReleaseEnemyInGroup(group);

		OnBlockCountUpdated(group);

		if (Stage.Current.State == StageState.Play ||
			Stage.Current.State == StageState.SpawnEnemyWave ||
			Stage.Current.State == StageState.LastHitEnemyDeath) {
			CheckBoardIsCleared();
			CheckShouldSpawnRouletteBomb(group);
			CheckSpawnUFO(eUFOTriggerTypeId.TRIGGER_JET_COUNT);
		}

		if (group.isAutoMatch) {
			UpdateMatchStreak(group, group.TotalBlockCount);
		}

		if (null != GroupRemovedEvent) {
			GroupRemovedEvent(group);
		}

		LastTouchedSlotHc = HexCoord.Null;
		JetDamageTrackLastTouchSlotHc = HexCoord.Null;
		return true;
	}

	/// <summary>
	/// Resets targeting and the per-chain counters when the board settles. If blocks remain, the
	/// snipe chain starts its cooldown; after an all-clear, the cooldown starts instead when the
	/// clear animation ends.
	/// </summary>
	void OnBoardIdle()
	{
		targetingManager.Reset();

		if (null != BoardIdleEvent) {
			BoardIdleEvent();
		}

		Stage.Current.CurrentBlocksCleared = 0;
		PlayerMatchSuccessCount = 0;

		Stage.Current.FeverTime.BoardIdle();

		bool didClearBoard = IsBoardEmpty();
		if (!didClearBoard) {
			BeginUnbrokenSnipeCooldown();
		}
	}

	public void OnMatchStreakApplied(int streakCount, Block block)
	{
		if (null != MatchStreakAppliedEvent) {
			MatchStreakAppliedEvent(streakCount, block);
		}
	}

	/// <summary>
	/// Each detonation gets a fresh GUID string as its damage id, so listeners can tell detonations
	/// apart.
	/// </summary>
	public void OnBombDetonate(Slot slot, BlockDetonator detonator)
	{
		if (null != BombDetonateEvent) {
			BombDetonateEvent(slot, new DamageMetadata() {
				Id = System.Guid.NewGuid().ToString(),
				Source = DamageSource.BOMB,
				Detonator = detonator,
			});
		}
	}

	/// <summary>
	/// Reads the jet score row for the chain's cleared count and, if that row rewards a coin bomb,
	/// shows the coin bomb feedback with no extra bombs.
	/// </summary>
	void RewardBlockCountBonus()
	{
		StageJetScore props = GameData.Instance.StageData.GetJetScore(Stage.Current.CurrentBlocksCleared);
		if (BombHelper.IsCoinBombBlockId(props.BlockRewardId)) {
			int moreBombCount = 0;

			BlockType type = BlockType.BTY_COIN_BOMB;
			BlockId id = props.BlockRewardId;
			BlockId extraId = BlockId.NULL;
			Stage.Current.SpawnCoinBombFeedback(type, id, Vector3.forward * UIDepthDefinition.BombHint, Stage.Current.CurrentBlocksCleared, moreBombCount, extraId);
		}
	}

	bool CheckShouldSpawnLoadBomb(int multiJetCount)
	{
		return SpawnMatchGroupReward(multiJetCount);
	}

	/// <summary>
	/// Only when EnableBombReplace is set does the id go through UpgradeSuperSeven; otherwise it
	/// comes back unchanged.
	/// </summary>
	BlockId CheckBombUpgrade(BlockId bombId)
	{
		if (!EnableBombReplace) {
			return bombId;
		}

		return BombHelper.UpgradeSuperSeven(bombId);
	}

	/// <summary>
	/// Decides the final type and id of a reward bomb. In multiplayer, a successful rescue roll
	/// swaps the id for its rescue variant, and ids outside the five mapped kinds become the basic
	/// rescue bomb. In single player, a successful lucky roll keeps the id, changes the type to
	/// lucky and counts the appearance. Without a successful roll the result is a plain bomb of the
	/// same id.
	/// </summary>
	void CheckShouldSpawnBomb(BlockId blockId, out BlockId bomb, out BlockType type)
	{
		bomb = BlockId.NULL;
		type = BlockType.NULL;


		BlockType typeFlag = BlockType.BTY_BOMB;
		BlockId idFlag = blockId;

		if (Stage.Current.IsMultiplayer) {
			BlockId replaceSeven = BlockId.BBS_RESCUE_BOMB;
			switch (idFlag) {
				case BlockId.BBS_BOMB:
					replaceSeven = BlockId.BBS_RESCUE_BOMB;
					break;
				case BlockId.BBS_CROSS_BOMB:
					replaceSeven = BlockId.BBS_RESCUE_CROSS_BOMB;
					break;
				case BlockId.BBS_SUPER_BOMB:
					replaceSeven = BlockId.BBS_RESCUE_SUPER_BOMB;
					break;
				case BlockId.BBS_ULTRA_BOMB:
					replaceSeven = BlockId.BBS_RESCUE_ULTRA_BOMB;
					break;
				case BlockId.BBS_LEGEND_BOMB:
					replaceSeven = BlockId.BBS_RESCUE_LEGEND_BOMB;
					break;
			}
			bool spawnRescueBlock = ShouldSpawnRescueBlock();
			if (spawnRescueBlock) {
				typeFlag = BlockType.BTY_RESCUE_BOMB;
				idFlag = replaceSeven;
			}
		} else {
			bool spawnLuckyBlock = ShouldSpawnLuckyBlock();
			if (spawnLuckyBlock) {
				typeFlag = BlockType.BTY_LUCKY;
				++Stage.Current.LuckyBlockAppearCount;
			}
		}

		bomb = idFlag;
		type = typeFlag;
	}
	/// <summary>
	/// Builds a present block that carries the given block with a 100 percent drop chance.
	/// </summary>
	Block SpawnPresentBlock(Group group, BlockType type, BlockId id)
	{
		BlockProps_BTY_PRESENT_BLOCK props = new BlockProps_BTY_PRESENT_BLOCK();
		PresentBoxBlockPropertiesBase.PresentBlock blocks = new PresentBoxBlockPropertiesBase.PresentBlock();
		blocks.Type = type;
		blocks.Id = id;
		blocks.PropsJson = string.Empty;
		props.Block = blocks;
		props.BlockDropPercent = 100;
		Block block = BlockPool.Instance.Allocate(BlockType.BTY_PRESENT_BLOCK, BlockId.BBS_PRESENT_BLOCK, Vector3.zero, props);
		Color c = block.sprite.color;
		block.sprite.color = c;
		block.Initialize(BlockId.BBS_PRESENT_BLOCK, props);
		return block;
	}

	/// <summary>
	/// Capped per stage by DEF_STAGE_LUCKY_BOMB_APPEAR_MAX; the chance works as a percent compared
	/// with a float roll from 0 to 100.
	/// </summary>
	bool ShouldSpawnLuckyBlock()
	{
		if (Stage.Current.LuckyBlockAppearCount >= TelreVo.Game.Shared.GameDefinitions.DEF_STAGE_LUCKY_BOMB_APPEAR_MAX) {
			return false;
		}

		return UnityEngine.Random.Range(0.0f, 100.0f) < Player.Instance.UserState.GetLuckyBlockAppearChance();
	}

	/// <summary>
	/// Outside multiplayer this is false without a roll.
	/// </summary>
	bool ShouldSpawnRescueBlock()
	{
		if (Stage.Current.IsMultiplayer) {
			return UnityEngine.Random.Range(0.0f, 100.0f) < Player.Instance.UserState.GetRescueBlockAppearChance();
		}
		return false;
	}

	/// <summary>
	/// Auto matches aim from the group's world centre; player matches aim from the last touched
	/// hex.
	/// </summary>
	public StageMonster FindNearestMonsterToGroup(Group group)
	{
		if (group.isAutoMatch)
		{
			HexCoord autoHc = HexUtils.WorldToHex(group.GetWorldCenter());
			return FindNearestMonsterByHexCoord(autoHc);
		}

		return FindNearestMonsterByHexCoord(LastTouchedSlotHc);
	}

	/// <summary>
	/// Spawns one extra main hero of the group's id at the last cleared block for each point of
	/// legendSpiceBoost. Targets come from AcquireTargets at that hex, with the nearest monster as
	/// fallback; if there is no monster at all, nothing spawns. Each hero's first attack argument
	/// grows by 0.1 and its streak argument by one, so boost 2 with streak 3 passes 0 and 3, then
	/// 0.1 and 4.
	/// </summary>
	void CheckShouldSpawnLegendSpice(Group group)
	{
		if (group.legendSpiceBoost == 0 || BlockId.NULL == group.id || group.id == BlockId.BBS_FRIEND) {
			return;
		}

		Vector3 position = Vector3.zero;
		group.LastClearedPosition(ref position);
		List<StageCharacter> targets = Stage.Current.Logic.AcquireTargets(HexUtils.WorldToHex(position));
		if (null == targets || targets.Count == 0) {
			StageMonster mon = FindNearestMonsterToGroup(group);
			if (null == mon) {
				return;
			}
			if (null == targets) {
				targets = new List<StageCharacter>();
			}
			targets.Add(mon);
		}

		for (int i = 0; i < group.legendSpiceBoost; ++i) {
			StageHero hero = Stage.Current.AddHero(group.id, CharacterRole.Main);
			hero.SwapSpiceFace();
			hero.Initialize(null);
			hero.Position = position;
			hero.SetAttackParameters(i * 0.1f, 1.0f, group.ClearedBlockCount, group.matchStreakBonus + i, group);
			hero.Attack(targets, group, false);
		}
	}

	/// <summary>
	/// A normal bomb group with at least MinBombsForRouletteBomb cleared blocks spawns one roulette
	/// bomb of the same kind; for example, 4 cleared cross bombs give a roulette cross bomb.
	/// </summary>
	void CheckShouldSpawnRouletteBomb(Group group)
	{
		if (!BombHelper.IsNormalBombBlockId(group.id)) {
			return;
		}

		int blockCount = group.ClearedBlockCount;
		if (blockCount < MinBombsForRouletteBomb) {
			return;
		}
		BlockId bombId = group.id;
		BlockId rouletteBombId = BlockId.BBS_ROULETTE_BOMB;
		if (bombId == BlockId.BBS_CROSS_BOMB) {
			rouletteBombId = BlockId.BBS_ROULETTE_CROSS_BOMB;
		} else if (bombId == BlockId.BBS_LEGEND_BOMB) {
			rouletteBombId = BlockId.BBS_ROULETTE_LEGEND_BOMB;
		} else if (bombId == BlockId.BBS_ULTRA_BOMB) {
			rouletteBombId = BlockId.BBS_ROULETTE_ULTRA_BOMB;
		} else if (bombId == BlockId.BBS_SUPER_BOMB) {
			rouletteBombId = BlockId.BBS_ROULETTE_SUPER_BOMB;
		} else if (bombId == BlockId.BBS_BOMB) {
			rouletteBombId = BlockId.BBS_ROULETTE_BOMB;
		}
		BlockId extraBombId = BlockId.NULL;
		SpawnBombEx(BlockType.BTY_ROULETTE_BOMB, rouletteBombId, group, 0, extraBombId);
	}

	/// <summary>
	/// Spawns 1 + more_bomb_count bombs of id, then one of extra_bomb_id if it is set; each uses
	/// the slot BombHelper picks for the group at that moment.
	/// </summary>
	void SpawnBombEx(BlockType type, BlockId id, Group group, int more_bomb_count, BlockId extra_bomb_id)
	{
		SpawnBomb(type, id, group);
		for (int i = 0; i < more_bomb_count; i++) {
			SpawnBomb(type, id, group);
		}
		if (extra_bomb_id != BlockId.NULL) {
			SpawnBomb(type, extra_bomb_id, group);
		}
		return;
	}

	void SpawnBomb(BlockType type, BlockId id, Group group)
	{
		Slot slot = BombHelper.GetBombSlot(Stage.Current, group);
		if (null == slot) {
			return;
		}
		SpawnBomb(type, id, slot);
	}

	/// <summary>
	/// Frees whatever block the slot held and puts a new unlocked bomb in its place.
	/// </summary>
	public void SpawnBomb(BlockType type, BlockId id, Slot slot)
	{
		BlockPool.Instance.Free(slot.block);
		var block = CreateBomb(type, id);
		block.Position = slot.Position;
		block.Slot = slot;
		slot.block = block;
		slot.isLocked = false;

		if (null != BombSpawnedEvent) {
			BombSpawnedEvent(slot);
		}
	}

	/// <summary>
	/// Creates 1 + more_bomb_count bombs plus an optional extra, queues each on a random column,
	/// and raises GetCoinBombEvent only when a column was found.
	/// </summary>
	void CreateBombEx(BlockType type, BlockId id, int more_bomb_count, BlockId extra_bomb_id)
	{
		for (int i = 0; i < more_bomb_count + 1; i++) {
			Block bomb = CreateBomb(type, id);
			if (null != bomb) {
				int col = AddPendingBlockToRandomColumn(bomb);
				if (null != GetCoinBombEvent && col > -1) {
					GetCoinBombEvent(col);
				}
			}
		}
		if (extra_bomb_id != BlockId.NULL) {
			Block extra_bomb = CreateBomb(type, extra_bomb_id);
			if (null != extra_bomb) {
				int col = AddPendingBlockToRandomColumn(extra_bomb);
				if (null != GetCoinBombEvent && col > -1) {
					GetCoinBombEvent(col);
				}
			}
		}
		return;
	}

	/// <summary>
	/// The cast needs the pool to return a bomb block class for this type; any other class throws
	/// InvalidCastException.
	/// </summary>
	public Block CreateBomb(BlockType type, BlockId id)
	{
		return (BombBlockBase)BlockPool.Instance.Allocate(type, id, Vector3.zero, null);
	}

	/// <summary>
	/// Board callback that the flood fill also uses. A group is valid only while matching is
	/// enabled and it has at least its id's valid count, so 3 fire blocks fail against a minimum of
	/// 4.
	/// </summary>
	public bool IsValidMatch(Group group)
	{
		if (!IsBlockMatchingEnabled) {
			return false;
		}

		if (group.TotalBlockCount < ValidMatchCountForId(group.id)) {
			return false;
		}

		return true;
	}

	void UpdateFeverTime(float dt)
	{
		if (Stage.Current.State == StageState.Play) {
			Stage.Current.FeverTime.Tick(dt);
		}
	}

	/// <summary>
	/// Charges so that an empty rank 0 fills in DEF_SKILL_AUTO_CHARGE_DURATION seconds of unpaused
	/// play; MaxPower 100 over 20 seconds adds 5 per second. Charging stops once rank 0 is full.
	/// </summary>
	void UpdateSkillChargeTime(float dt)
	{
		if (Stage.Current.PlayTimer.IsPaused || DisableAutoSkillCharge || null == Stage.Current.SkillBar) {
			return;
		}

		SkillRank rank0 = Stage.Current.SkillBar.Ranks[0];
		float charge = (rank0.MaxPower / GameDefinitions.DEF_SKILL_AUTO_CHARGE_DURATION) * dt;
		if (rank0.NormalizedPower < 1.0f) {
			Stage.Current.SkillBar.Charge(charge);
		}
	}

	/// <summary>
	/// Starts the countdown only when a chain exists: 2 seconds when the board is empty, 1.5
	/// seconds otherwise.
	/// </summary>
	void BeginUnbrokenSnipeCooldown()
	{
		if (UnbrokenSnipeCount > 0) {
			float duration = IsBoardEmpty() ? 2f : 1.5f;
			UnbrokenSnipeCooldownTimer = duration;
		}
	}

	/// <summary>
	/// Refreshes the countdown to 1.5 seconds, but only if one is already running.
	/// </summary>
	void ExtendUnbrokenSnipeCooldown()
	{
		if (UnbrokenSnipeCooldownTimer > 0f) {
			UnbrokenSnipeCooldownTimer = 1.5f;
		}
	}

	/// <summary>
	/// A hit stops any running countdown and lengthens the chain. The chain count follows the hit
	/// count once it is one or more, and the stage's best combo is raised when beaten.
	/// </summary>
	void IncrementUnbrokenSnipe(int amount = 1)
	{
		UnbrokenSnipeCooldownTimer = 0f;
		UnbrokenSnipeCount += amount;
		if (UnbrokenSnipeCount >= 1) {
			UnbrokenSnipeChainCount = UnbrokenSnipeCount;
		}
		if (UnbrokenSnipeCount > Stage.Current.HighestSnipeComboCount) {
			Stage.Current.HighestSnipeComboCount = UnbrokenSnipeChainCount;
		}
		if (null != MonsterSnipeEvent) {
			MonsterSnipeEvent(UnbrokenSnipeCount);
		}
	}

	/// <summary>
	/// Ends the chain early, but only while its countdown runs; a chain without a countdown is left
	/// as it is. The end steps match UpdateUnbrokenSnipeReset: report the chain, zero the counters
	/// and targets, and show the combo score.
	/// </summary>
	void CancelUnbrokenSnipe()
	{
		if (UnbrokenSnipeCooldownTimer > 0f) {
			UnbrokenSnipeCooldownTimer = 0f;
			if (null != UnbrokenSnipePeriodEndEvent) {
				UnbrokenSnipePeriodEndEvent(UnbrokenSnipeChainCount);
			}
			UnbrokenSnipeFollowOnBlockCount = UnbrokenSnipeChainCount = UnbrokenSnipeCount = 0;
			ActiveSnipeTargets.Clear();
			Stage.Current.SpawnComboScoreElement(SnipeComboScoreAccumulator);
		}
	}

	/// <summary>
	/// Counts down only while the play timer is not paused; reaching zero ends the chain the same
	/// way CancelUnbrokenSnipe does.
	/// </summary>
	void UpdateUnbrokenSnipeReset(float dt)
	{
		if (UnbrokenSnipeCooldownTimer <= 0f || Stage.Current.PlayTimer.IsPaused) {
			return;
		}

		UnbrokenSnipeCooldownTimer -= dt;

		if (UnbrokenSnipeCooldownTimer <= 0f) {
			if (null != UnbrokenSnipePeriodEndEvent) {
				UnbrokenSnipePeriodEndEvent(UnbrokenSnipeChainCount);
			}
			UnbrokenSnipeFollowOnBlockCount = UnbrokenSnipeChainCount = UnbrokenSnipeCount = 0;
			ActiveSnipeTargets.Clear();
			Stage.Current.SpawnComboScoreElement(SnipeComboScoreAccumulator);
		}
	}

	/// <summary>
	/// With ForcePlayTimerCountdown set, the timer updates even when paused or finished; otherwise
	/// either state stops it. Bonus exp is tracked only in single-player stages that are not
	/// secret. Listeners receive the frame delta.
	/// </summary>
	public void UpdateStageTimer(float dt)
	{
		Stage stage = Stage.Current;
		if (!ForcePlayTimerCountdown) {
			if (stage.PlayTimer.IsPaused || stage.PlayTimer.IsFinished) {
				return;
			}
		}

		stage.PlayTimer.Update(dt);
		LastConsumedTime += dt;

		if (!Stage.Current.IsMultiplayer && !Stage.Current.Rules.IsSecretStage()) {
			StageScore.UpdateBonusExp(stage.PlayTimer.CurrentTime);
		}

		if (null != StageTimeChangedEvent) {
			StageTimeChangedEvent(dt);
		}
	}

	/// <summary>
	/// On fever-enabled stages in Play, each removed block is offered to FeverTime.CheckTrigger.
	/// Gauge listeners get +1 for every block checked, whether or not it triggers, and fever starts
	/// only when the trigger fires.
	/// </summary>
	void CheckEnableFeverTime(Block block)
	{
		if (!Stage.Current.Rules.AllowFever()) {
			return;
		}

		if (Stage.Current.State != StageState.Play) {
			return;
		}

		bool isActive = false;
		bool triggered = Stage.Current.FeverTime.CheckTrigger(block, ref isActive);
		if (null != FeverTimeGaugeChangeEvent) {
			FeverTimeGaugeChangeEvent(1);
		}

		if (!triggered) {
			return;
		}

		EnableFeverTime(FeverDuration);
	}

	/// <summary>
	/// Decides whether a group's snipe reaches a monster and where it comes from. The hit cell is
	/// the monster's slap destination when it is slapped or tossed and the group holds the touch
	/// block; otherwise it is the monster's current hex. The source is the first block of a pure
	/// auto match, the touched block's slot for touch groups, or the monster's own hex. Returns
	/// whether the group's snipe area covers the hit cell.
	/// </summary>
	bool ShouldApplyJetDamage(bool containsTouchBlock, StageMonster target, Group group, out HexCoord source)
	{
		source = HexCoord.Null;

		if (null == target || !target.CanJetDamage(group)) {
			return false;
		}

		bool forceIntoSlap = target.state == StageMonster.State.BitchSlapped
								|| target.state == StageMonster.State.Toss;

		HexCoord hc = forceIntoSlap && containsTouchBlock
						? target.GetSlapDestination()
						: HexUtils.WorldToHex(target.Position);

		Board board = Stage.Current.Board;
		if (group.isAutoMatch && group.dragAppendedBlockCount == 0) {
			source = group.blocks[0].hc;
		} else {
			source = containsTouchBlock && board.lastTouchBlock != null && board.lastTouchBlock.Slot != null
						? board.lastTouchBlock.Slot.hc
						: HexUtils.WorldToHex(target.Position);
		}

		return group.SnipeContains(hc);
	}

	/// <summary>
	/// Gives a bonus of count plus the group's own streak bonus to the first hero block found next
	/// to the group and outside it, then stops. For example, a 5-block auto group with bonus 2 adds
	/// 7. Blocks are searched in group order, each in six directions.
	/// </summary>
	void UpdateMatchStreak(Group group, int count)
	{
		int groupBonus = group.matchStreakBonus;

		for (int i = 0; i < group.blocks.Count; ++i) {
			Slot slot = group.blocks[i].slot;
			Slot neighbour = null;

			for (int direction = 0; direction < 6; ++direction) {
				HexCoord a = HexUtils.GetNeighbour(slot.hc, direction);
				neighbour = Stage.Current.Board.GetSlot(a);

				if (group.Contains(a)) {
					continue;
				}

				// Has to be normal or charger normal block
				if (null == neighbour || neighbour.isLocked || null == neighbour.block || !neighbour.block.isActiveAndEnabled) {
					continue;
				}

				if (neighbour.block.Type != BlockType.BTY_HERO && neighbour.block.Type != BlockType.BTY_HERO) {
					continue;
				}

				neighbour.block.AddMatchStreakBonus(count + groupBonus, false, true);
				OnMatchStreakApplied(count + groupBonus, neighbour.block);

				return; // should be at most one replacement!
			}
		}
	}

	/// <summary>
	/// Unlike the group version, every hero neighbour of target gets count, without any group
	/// bonus.
	/// </summary>
	void UpdateMatchStreak(Group group, int count, Block target)
	{
		Slot slot = target.Slot;
		Slot neighbour = null;

		for (int direction = 0; direction < 6; ++direction)
		{
			HexCoord a = HexUtils.GetNeighbour(slot.hc, direction);
			neighbour = Stage.Current.Board.GetSlot(a);

			// Has to be normal or charger normal block
			if (null == neighbour || neighbour.isLocked || null == neighbour.block || !neighbour.block.isActiveAndEnabled)
			{
				continue;
			}

			if (neighbour.block.Type != BlockType.BTY_HERO && neighbour.block.Type != BlockType.BTY_HERO)
			{
				continue;
			}

			neighbour.block.AddMatchStreakBonus(count, false, true);
			OnMatchStreakApplied(count, neighbour.block);
		}
	}

	/// <summary>
	/// Checks each monster against the group's snipe. Groups with no id count as touch groups
	/// unless they were auto-matched. A hit applies jet damage, lengthens the chain for
	/// player-driven groups, spawns beam attackers for charged groups and records the target.
	/// Returns whether any monster was hit.
	/// </summary>
	bool UpdateJetDamage(Group group)
	{
		bool containsTouchBlock = group.Contains(Stage.Current.Board.lastTouchBlock);
		if (BlockId.NULL == group.id) {
			containsTouchBlock = !group.isAutoMatch;
		}

		List<StageMonster> monsters = Stage.Current.Monsters;
		bool didDamage = false;
		StageMonster fallback = null;
		int fallbackIndex = UnityEngine.Random.Range(0, monsters.Count);

		for (int i = 0; i < monsters.Count; ++i)
		{
			StageMonster target = monsters[i];
			HexCoord buff_void_sniper_hc = HexCoord.Null;

			if (ShouldApplyJetDamage(containsTouchBlock, target, group, out buff_void_sniper_hc))
			{
				// The touch flag is also true when the snipe source equals the tracked touch hex.
				target.OnJetDamage(
					containsTouchBlock || buff_void_sniper_hc == JetDamageTrackLastTouchSlotHc,
					UnbrokenSnipeChainCount,
					group,
					buff_void_sniper_hc);

				// Pure auto matches do not lengthen the chain; an auto group that a drag extended
				// does.
				if (!group.isAutoMatch || group.dragAppendedBlockCount > 0) {
					IncrementUnbrokenSnipe();
					group.AccumulateSnipeBonusScore(UnbrokenSnipeChainCount);
					Hud.Instance.RequestComboText(null, Vector3.zero, UnbrokenSnipeChainCount);
				}

				if (group.WasCharged) {
					for (int j = 0; j < group.blocks.Count; j++) {
						GameObject go = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxSnipeHitFeedbackLite, HexUtils.HexToWorld(ref group.blocks[j].hc), null, null);
						go.GetComponent<FXSnipeBlast>().ApplyColor(group.ElementType());
					}
					SpawnJetDamageAttackers(group, buff_void_sniper_hc);
				}

				group.JetDamageTargets.Add(target);
				group.Targets.Add(target);
				if (!ActiveSnipeTargets.Contains(target)) {
					ActiveSnipeTargets.Add(target);
				}

				group.LastJetDamageCount = UnbrokenSnipeCount;
				didDamage = true;
			}
			else if (null == fallback || i == fallbackIndex /* random */)
			{
				fallback = target;
			}
		}

		if (didDamage) {
			group.DidJetDamage = true;
			group.AllowMultipleTargetAttack = true; // this forces char to attack the entire group

			if (!group.SnipeOnFirstHit) {
				// Becomes true when a hit lands before any main block was cleared, and stays true
				// after that.
				group.SnipeOnFirstHit = group.ClearedMainBlockCount == 0;
			}

			BoardVfx.Instance.cameraShake.Shake(40f, 0.5f);

			return true;
		}

		return false;
	}

	/// <summary>
	/// At max skill level, the leader skill of the player's main character may replace the bomb.
	/// Its max-level params give a BlockId name and percent odds; odds 25 succeed when the 0 to 99
	/// roll is below 25. Returns true only when bombId was replaced.
	/// </summary>
	bool GetLeaderAbility(ref BlockId bombId)
	{
		eCharacterId charId = Stage.Current.MyBlockMainCharId;
		int level = Stage.Current.SkillBar.Skill.Level;
		if (level < GameDefinitions.DEF_MAX_SKILL_LEVEL) {
			return false;
		}
		bool success = false;
		CharacterProperties props = GameData.Instance.CharacterData.GetProperties(charId);
		eSkillId skillId = props.leaderSkillId;
		SkillProperties skillProps = GameData.Instance.SkillData.GetProperties(skillId);
		SkillLevelProperties levelProps = GameData.Instance.SkillData.GetLevelProperties(skillId, (int)GameDefinitions.DEF_MAX_SKILL_LEVEL);
		if ((eSkillId.NULL != skillId) && (null != skillProps)) {
			// Enum.Parse throws if the first param is not a BlockId member name, and int.Parse
			// throws if the second is not an integer.
			BlockId rewardBomb = (BlockId)Enum.Parse(typeof(BlockId), levelProps.Params[0].Value);
			int odds = int.Parse(levelProps.Params[1].Value);
			if (UnityEngine.Random.Range(0, 100) < odds)
			{
				bombId = rewardBomb;
				success = true;
			}
		}
		return success;
	}

	/// <summary>
	/// Uncharged player groups with an id earn the bomb for their block count once. If no bomb is
	/// available, five or more blocks pay coins equal to the block count at the last block.
	/// </summary>
	void UpdateJetReward(Group group)
	{
		if (group.WasCharged || BlockId.NULL == group.id || group.isAutoMatch) {
			return;
		}

		int blockCount = group.blocks.Count;

		BlockId bombReward = BombHelper.GetBombForBlockCount(group.blocks.Count);
		if (BlockId.NULL != bombReward && !group.AwardedBomb) {
			group.AwardedBomb = true;
			ReplaceWithExtraBlock(group, true, BlockType.BTY_BOMB, bombReward);
			AudioUtils.FireCustomEvent("GachaStart01");
		} else if (blockCount >= MinBlocksRemovedForCoins) {
			HexCoord hc = group.blocks[group.blocks.Count - 1].hc;
			Vector3 deadPos = HexUtils.HexToWorld(ref hc);
			Stage.Current.AddCoins(blockCount, deadPos - Vector3.forward * UIDepthDefinition.DeadMonsterCoins, 50);
		}
	}

	/// <summary>
	/// Once per drag, the main snipe group of a charged match gets a reward bomb beside it. A bomb
	/// pre-rolled by PrerollBombReward takes priority and is consumed. Otherwise the jet score row
	/// for the total multijet blocks gives the bomb, the leader ability may replace it, and the
	/// rescue or lucky roll may change it unless the leader ability fired.
	/// </summary>
	void UpdateChargedReward(Group group)
	{
		if (!group.WasCharged || DidSpawnChargeReward || group.AwardedBomb) {
			return;
		}

		// only spawn reward bomb in the main (first) snipe group.
		if (group.SnipeGroupIndex > 0)
		{
			return;
		}

		if (BlockId.NULL != BombHelper.PreRolledBombId && BlockType.NULL != BombHelper.PreRolledBombType) {
			SpawnNeighbourBomb(group, 0, BombHelper.PreRolledBombType, BombHelper.PreRolledBombId);
			BombHelper.PreRolledBombId = BlockId.NULL;
			BombHelper.PreRolledBombType = BlockType.NULL;
			DidSpawnChargeReward = true;
			return;
		}

		StageJetScore jetProps = GameData.Instance.StageData.GetJetScore(group.TotalMultijetBlocks);
		BlockId bomb = jetProps.ChargedRewardId;

		bool isActivated = GetLeaderAbility(ref bomb);

		if (BlockId.NULL != bomb) {
			bomb = CheckBombUpgrade(bomb);
			BlockType type;
			if (!isActivated) {
				CheckShouldSpawnBomb(bomb, out bomb, out type);
			} else {
				type = BombHelper.GetBlockType(bomb);
			}
			SpawnNeighbourBomb(group, 0, type, bomb);
			DidSpawnChargeReward = true;
		}
	}

	/// <summary>
	/// Makes the same choice as UpdateChargedReward in advance and stores it on BombHelper for the
	/// next charged reward. Nothing is stored when the row has no bomb.
	/// </summary>
	public void PrerollBombReward(int blockCount)
	{
		StageJetScore jetProps = GameData.Instance.StageData.GetJetScore(blockCount);
		BlockId bomb = jetProps.ChargedRewardId;

		bool isActivated = GetLeaderAbility(ref bomb);

		if (BlockId.NULL != bomb) {
			bomb = CheckBombUpgrade(bomb);
			BlockType type;
			if (!isActivated) {
				CheckShouldSpawnBomb(bomb, out bomb, out type);
			} else {
				type = BombHelper.GetBlockType(bomb);
			}
			BombHelper.PreRolledBombId = bomb;
			BombHelper.PreRolledBombType = type;
		}
	}

	/// <summary>
	/// Spawns heroes for hero blocks not yet cleared, starting after the cleared main blocks. With
	/// 8 blocks, 3 cleared and 4 hero blocks from index 3 on, the limit is min(5, 4) = 4. Uncharged
	/// groups spawn a single hero at the snipe hex; charged groups spawn one per hero block at that
	/// block's position.
	/// </summary>
	void SpawnJetDamageAttackers(Group group, HexCoord hexCoord)
	{
		int additionalBlocks = group.blocks.Count - group.ClearedBlockCount;
		int startIndex = group.ClearedMainBlockCount;
		additionalBlocks = Mathf.Min(additionalBlocks, group.CountBlockType(BlockType.BTY_HERO, startIndex));

		if (additionalBlocks == 0) {
			return;
		}

		group.SquadLeader = null;
		float baseTimer = 0.8f / additionalBlocks;
		baseTimer = Mathf.Max(baseTimer, 0.15f);

		int heroIndex = 0;
		for (int i = startIndex; i < group.blocks.Count; ++i) {
			Block e = group.blocks[i].block;
			if (e.Type != BlockType.BTY_HERO) {
				continue;
			}

			StageHero hero = Stage.Current.AddHero(e.Id, CharacterRole.Main);

			// In charged groups, the last spawned hero leads the squad. Uncharged groups stop
			// after the first hero, so they get a leader only when the limit is 1.
			if (heroIndex++ == additionalBlocks - 1) {
				group.SquadLeader = hero;
				group.SetLastHero(hero, true);
			}

			hero.transform.localPosition = Vector3.zero;
			hero.transform.localScale = Vector3.one;

			if (!group.WasCharged) {
				hero.Position = HexUtils.HexToWorld(hexCoord.q, hexCoord.r) - Vector3.forward * 100.0f;
			} else {
				hero.Position = e.Position - Vector3.forward * 100.0f;
			}
			hero.FadeIntoBeam();

			group.legendSpiceBoost = hero.legendSpiceBoost;
			group.SubSpawnLocation = hexCoord;

			if (!group.WasCharged) {
				break;
			}
		}
	}

	/// <summary>
	/// Boss stages skip this. While the clear element plays, falling and input stop, the timer
	/// pauses and skills lock. In its callback each non-immune monster takes 35 percent of its max
	/// health, so 400 becomes 140 damage, and non-boss monsters that can be sniped teleport to a
	/// random active slot. Play then resumes, the snipe cooldown starts, the board-clear score is
	/// added and BoardClearedEvent fires.
	/// </summary>
	void PlayAllClearAnimation()
	{
		if (Stage.Current.Resource.Type == eStageTypeId.STY_BOSS) {
			return;
		}

		Stage stage = Stage.Current;
		stage.Board.BlockFallingEnabled = false;
		stage.Board.InputEnabled = false;

		Vector3 position = -Vector3.forward * 100.0f;
		UIStageElementAllClear element = Stage.Current.AddElement(Resources.Load("UI/Stage/BoardClear") as GameObject, position) as UIStageElementAllClear;

		SetPauseStageTimer(true);

		DamageMetadata meta = new DamageMetadata();
		meta.AttackGroup = new Group();
		meta.AllClearDamage = true;
		meta.Source = DamageSource.ALLCLEAR;

		stage.SkillBar.Skill.SetSkillLock(true, Skill.SkillLockSource.AllClear);
		stage.CancelAllSkills();

		element.Play(string.Empty, 0.5f, delegate () {

			for (int i = 0; i < stage.Monsters.Count; ++i) {
				StageMonster monster = stage.Monsters[i];
				if (monster.IsImmune()) {
					continue;
				}
				if (!ActiveSnipeTargets.Contains(monster)) {
					ActiveSnipeTargets.Add(monster);
				}

				meta.AttackGroup.Targets.Add(monster);

				StageHero hero = CharacterPool.Instance.GetHeroTemplate(stage.MyBlockId, CharacterRole.Main);
				var slots = stage.Board.activeSlots;
				float damage = monster.maxHealth * 0.35f;
				StageExp.IncrementAttackerMain(hero.ElementType, monster.Id);
				monster.OnDamage(hero, damage, monster.Position, meta);

				if (!monster.isBoss && monster.CanJetDamage(meta.AttackGroup)) {
					Slot destSlot = slots[UnityEngine.Random.Range(0, slots.Count)];
					monster.Teleport(destSlot.Position);
				}
			}

			stage.Board.BlockFallingEnabled = true;
			stage.Board.InputEnabled = true;
			SetPauseStageTimer(false);

			BeginUnbrokenSnipeCooldown();

			// all clear bonus
			int score = StageScore.CalculateClearBoardScore(stage.Board, stage.MyBlockId);
			StageScore.Record record = StageScore.RequestRecord();
			record.SetJetScore(score, 0, 0);
			AddScore(record);

			Stage.Current.SkillBar.Skill.SetSkillLock(false, Skill.SkillLockSource.AllClear);

			if (null != BoardClearedEvent) {
				BoardClearedEvent();
			}

		});
	}

	/// <summary>
	/// Final-wave leader flag reward. It is skipped on secret stages, in multiplayer unless this
	/// player killed the boss, in single player when the stage was already fully defeated, and
	/// after the flag has landed. GotLeaderFlag is set at once, but HasSpawnedLeaderFlag only when
	/// the flight ends.
	/// </summary>
	void UpdateFlagReward()
	{
		if (Stage.Current.Rules.IsSecretStage()) {
			return;
		}

		if (Stage.Current.IsMultiplayer) {
			if (Stage.Current.MultiplayerBossKiller != MultiplayerManager.Instance.CurrentPlayer) {
				return;
			}
		} else if (Stage.Current.Progression != null && Stage.Current.Progression.AllMonsterDefeated) {
			return;
		}

		if (HasSpawnedLeaderFlag) {
			return;
		}

		Stage.Current.GotLeaderFlag = true;

		Vector3 position = Vector3.forward * UIDepthDefinition.LeaderFlag;
		position.z = UIDepthDefinition.FloatingText;
		UIFlyingStageReward flag = Stage.Current.AddElement(BoardVfx.Instance.flyingLeaderFlagNew, position) as UIFlyingStageReward;

		flag.Play(UIFlyingStageReward.eRewardType.FLAG, position, ((Hud.Instance.iconAllClear)).transform.position + Vector3.forward * UIDepthDefinition.FloatingText, EasingType.Linear, false, false, 0.8f, 0f, delegate () {

			ObjectPool.Instance.SpawnObject(BoardVfx.Instance.starBurstFx, ((Hud.Instance.iconAllClear)).transform.position);

			Hud.Instance.iconAllClear.SetState(1);

			HasSpawnedLeaderFlag = true;
		});
	}

	/// <summary>
	/// Lock blocks, jet-lock blocks, secret stairs and slots counted as empty do not make the board
	/// non-empty; any other block does. Only active slots are checked.
	/// </summary>
	public bool IsBoardEmpty()
	{
		for (int i = 0; i < Stage.Current.Board.activeSlots.Count; ++i) {
			Slot slot = Stage.Current.Board.activeSlots[i];
			if (slot != null && slot.block != null && (slot.block.Id == BlockId.BBS_LOCK || slot.block.Id == BlockId.BBS_JET_LOCK_BLOCK)) {
				continue;
			}
			if (slot != null && slot.block != null && slot.block.Type != BlockType.BTY_SECRET_STAIRS && !slot.IsCountedAsEmpty) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Reports the cleared count at the last cleared block's position; groups with nothing cleared,
	/// or without such a position, report nothing.
	/// </summary>
	void OnBlockCountUpdated(Group group)
	{
		if (group.ClearedBlockCount == 0) {
			return;
		}

		Vector3 position = Vector3.zero;
		if (!group.LastClearedPosition(ref position)) {
			return;
		}

		if (null != BlockCountUpdatedEvent) {
			BlockCountUpdatedEvent(position, group.ClearedBlockCount);
		}
	}

	/// <summary>
	/// Starts a drag: the swap count, the consumed time and the charged-reward latch reset, and
	/// both touch hexes point at the start slot.
	/// </summary>
	void OnBeginDragBlock(Slot slot)
	{
		BlockSwapCount = 0;
		LastTouchedSlotHc = JetDamageTrackLastTouchSlotHc = slot.hc;
		LastConsumedTime = 0f;
		DidSpawnChargeReward = false;

		if (null != BeginDragBlockEvent) {
			BeginDragBlockEvent(slot);
		}

		// Looks like the block was touched.
		AudioUtils.FireCustomEvent("BlockCommonTap");
	}

	void ResetMatchScoreFlag()
	{
		Stage stage = Stage.Current;
		for (int i = 0; i < stage.Board.Slots.Length; i++) {
			Slot slot = stage.Board.Slots[i];
			if (slot == null || slot.block == null) {
				continue;
			}
			slot.block.matchedScoreGiven = false;
		}
	}

	/// <summary>
	/// Clears the per-block score flags and records the end slot. Remover idle state is cleared
	/// unless the drag matched the drag group's own element, so the board must still have a drag
	/// group here. Waiting removers are released when no swap happened and blocks can fall.
	/// </summary>
	void OnEndDragBlock(Slot slot, bool didMatch, bool didDragMatch)
	{
		ResetMatchScoreFlag();

		LastTouchedSlotHc = JetDamageTrackLastTouchSlotHc = slot.hc;
		Hud.Instance.stageTimer.OnConsumeEnd();

		if (null != EndDragBlockEvent) {
			EndDragBlockEvent(slot);
		}

		Board board = Stage.Current.Board;
		if (lastMatchedDragBlockId != board.dragGroup.Id) {
			board.ClearRemoverIdle();
		}
		lastMatchedDragBlockId = BlockId.NULL;

		if (didMatch) {
			PlayerMatchSuccessCount++;
		}

		if (BlockSwapCount == 0 && board.BlockFallingEnabled) {
			board.removerList.ReleaseAllWaits();
		}

		BlockSwapCount = 0;
	}

	void OnBlockRemoved(Group group, Block block, DamageMetadata meta)
	{
		CheckEnableFeverTime(block);

		if (null != BlockRemovedEvent) {
			BlockRemovedEvent(group, block, meta);
		}
	}

	public void OnBlockUnlocked(Group group, Block block)
	{
		if (null != BlockUnlockedEvent) {
			BlockUnlockedEvent(group, block);
		}
	}

	void OnTouchSlot(Slot slot)
	{
		if (null != TouchSlotEvent) {
			TouchSlotEvent(slot);
		}
	}

	/// <summary>
	/// Runs each time a drag adds a block. Jet damage runs before target locking here, the reverse
	/// of OnGroupMatched. Once a drag has appended blocks, a group reaching
	/// DEF_MIN_JET_SIZE_SPAWN_BOMB earns its size bomb once, and a smaller group of five or more
	/// flies coins.
	/// </summary>
	bool OnBlockAppendedToGroup(Group group)
	{
		if (!group.isAutoMatch && IsElementBlockId(group.id)) {
			lastMatchedDragBlockId = group.id;
		}

		UpdateJetDamage(group);

		targetingManager.LockEnemyInGroup(group);

		UpdateBlockCountFx(group);

		if (group.dragAppendedBlockCount > 0) {
			int blockCount = group.blocks.Count;
			if (!group.AwardedBomb && blockCount >= GameDefinitions.DEF_MIN_JET_SIZE_SPAWN_BOMB) {
				BlockId bombReward = BombHelper.GetBombForBlockCount(group.blocks.Count);
				if (BlockId.NULL != bombReward) {
					group.AwardedBomb = true;
					ReplaceWithExtraBlock(group, true, BlockType.BTY_BOMB, bombReward);
					AudioUtils.FireCustomEvent("GachaStart01");
				}
			} else if (blockCount >= MinBlocksRemovedForCoins) {
				// Coins start at five per block and drop by one for each block that flies its own
				// coin; the touched block flies none. With 6 blocks, 30 minus 5 leaves 25, added
				// at the touched block.
				int coins = blockCount * 5;
				// skipping animation for last block since it'll just float and remain on screen like normal
				for (int i = 0; i < group.blocks.Count; ++i) {
					BlockInfo blockInfo = group.blocks[i];
					if (Stage.Current.Board.lastTouchBlock == blockInfo.block) {
						continue;
					}
					coins--;
					Vector3 pos = HexUtils.HexToWorld(ref blockInfo.hc) + Vector3.forward * UIDepthDefinition.CoinHint;
					UIFlyingCoin.Create(pos, pos, (Hud.Instance.coinsLabel).transform.position, 1f, 0.3f, 1, eFlyingCoinVisual.NULL);
				}
				Vector3 lastCoinPos = Stage.Current.Board.lastTouchBlock.Position;
				Stage.Current.AddCoins(coins, lastCoinPos - Vector3.forward * UIDepthDefinition.DeadMonsterCoins, 50);
			}
		}

		FlashClearedBlocks(group);

		AudioUtils.FireCustomEvent("BlockCombo");
		if (null != OnBlockAppendedToGroupEvent) {
			OnBlockAppendedToGroupEvent(group);
		}

		return true;
	}

	/// <summary>
	/// Only in Play, and only for groups with an id that hold the touch block: a glow at that block
	/// and a number showing the group size 150 units above it.
	/// </summary>
	private void UpdateBlockCountFx(Group group)
	{
		if (BlockId.NULL == group.id) {
			return;
		}

		if (Stage.Current.State == StageState.Play) {
			Block lastTouchBlock = Stage.Current.Board.lastTouchBlock;
			if (group.Contains(lastTouchBlock)) {
				GameObject go = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxAppendBlockGlow, lastTouchBlock.Position);
				go.particleSystem.Play(true);

				go = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxAppendCount, lastTouchBlock.Position + Vector3.forward * UIDepthDefinition.CountHint + Vector3.up * 150f);
				go.GetComponent<UIGraphicNumber>().SetNumber(group.blocks.Count);
			}
		}
	}

	/// <summary>
	/// While the touch block is still active, adds a glow at each group block that is already
	/// inactive.
	/// </summary>
	private void FlashClearedBlocks(Group group)
	{
		Block lastTouchBlock = Stage.Current.Board.lastTouchBlock;
		if (group.Contains(lastTouchBlock) && lastTouchBlock.isActiveAndEnabled) {
			for (int i = 0; i < group.blocks.Count; ++i) {
				BlockInfo blockInfo = group.blocks[i];
				if (blockInfo == null || blockInfo.block == null) {
					continue;
				}
				if (blockInfo.block.isActiveAndEnabled) {
					continue;
				}
				GameObject go = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxAppendBlockGlow, blockInfo.block.Position);
				go.particleSystem.Play();
			}
		}
	}

	/// <summary>
	/// Counts swaps in the current drag for OnEndDragBlock, and clears remover idle state when the
	/// active remover's id differs from the drag id.
	/// </summary>
	void OnSwapBlocks(Slot toSlot)
	{
		BlockSwapCount++;

		Stage stage = Stage.Current;
		Board board = stage.Board;
		if (board.GetActiveRemoverBlockId() != board.DragId) {
			board.ClearRemoverIdle();
		}

		if (null != SwapBlocksEvent) {
			SwapBlocksEvent(toSlot);
		}
	}

	void OnDragGroupRefresh(List<Block> blocks)
	{

	}

	void OnPotentialMatches(List<Group> groups)
	{
		if (null != PotentialMatchesEvent) {
			PotentialMatchesEvent(groups);
		}
	}

	/// <summary>
	/// Handles every group matched together. The first group that did jet damage becomes snipe
	/// group 0, and other uncharged groups copy its damage with indexes 1, 2 and so on. Barrage
	/// indexes continue across groups in list order after the blocks already counted: follow-on 4
	/// with groups of 5 and 3 gives starts 5 and 10. Charged groups other than the jet group still
	/// count toward the cleared totals but get no index. With no jet group, the chain's cooldown
	/// starts.
	/// </summary>
	void OnGroupsMatch(List<Group> groups)
	{
		WasBlockMatchingEnabled = isBlockMatchingEnabled;

		Group jetGroup = groups.Find(e => { return e.DidJetDamage == true; });
		int count = 1;
		int sniperBattalionClearedCount = 0;
		int sniperBattalionSubClearedCount = 0;
		int snipeBarrageIndex = 1 + UnbrokenSnipeFollowOnBlockCount;

		for (int i = 0; i < groups.Count; ++i) {
			Group g = groups[i];
			g.MultijetCount = groups.Count;
			sniperBattalionClearedCount += g.blocks.Count;	// total allies count including first group.
			sniperBattalionSubClearedCount += g.TotalSubCount();
			if (g == jetGroup) {
				g.SnipeGroupIndex = 0;
				g.AssignSnipeBarrageIndex(snipeBarrageIndex);
				snipeBarrageIndex += g.blocks.Count;
			} else {
				if (g.WasCharged) {
					continue;
				}
				if (jetGroup != null) {
					g.SnipeGroupIndex = count;
					g.CopyJetDamage(jetGroup, count++);
					g.AssignSnipeBarrageIndex(snipeBarrageIndex);
					snipeBarrageIndex += g.blocks.Count;
				}
			}
		}

		if (jetGroup != null) {
			List<StageCharacter> snipeTargets = jetGroup.JetDamageTargets;
			if (snipeTargets.Count > 0) {
				// display damage#
				StageMonster mon = snipeTargets[0] as StageMonster;
				Vector3 pos = mon.face.transform.position;
				pos.z = UIDepthDefinition.CountHint;
				if (!jetGroup.isAutoMatch) {
					// The hit text is marked as a weakness hit when the group's element matches
					// the first target's weakness.
					Hud.Instance.RequestDamageHitText(pos, true, GetElementFromBlockId(jetGroup.id) == mon.weakAgainstElement);
				}
			}
			// Blocks from this match move the next match's barrage start only while a chain
			// exists.
			if (UnbrokenSnipeCount > 0) {
				UnbrokenSnipeFollowOnBlockCount += sniperBattalionClearedCount;
			}
		}

		if (jetGroup == null) {
			BeginUnbrokenSnipeCooldown();
		}
	}

	/// <summary>
	/// Turns one block into the given bomb. In neighbour mode the slot comes from the unlocked
	/// neighbours of the group's blocks; otherwise up to 10 random active slots are tried. A slot
	/// qualifies when it holds a hero block, or a block with a bomb id whose type is not a bomb. If
	/// none qualifies, fever stores the bomb as pending for TickFeverTime, while outside fever it
	/// is queued on a random column and BombSpawnedEvent gets null.
	/// </summary>
	void ReplaceWithExtraBlock(Group group, bool neighbour, BlockType blockType, BlockId blockId)
	{
		// keep searching for a valid slot for 10 iterations
		int tries = 10;
		Slot slot = null;
		Board board = Stage.Current.Board;
		if (neighbour) {
			for (int i = 0; i < group.blocks.Count; ++i) {
				BlockInfo blockInfo = group.blocks[i];
				for (int direction = 0; direction < 6; ++direction) {
					HexCoord a = HexUtils.GetNeighbour(blockInfo.hc, direction);
					Slot neighbourSlot = board.GetSlot(a);
					if (neighbourSlot == null || neighbourSlot.isLocked || neighbourSlot.block == null) {
						continue;
					}
					if (neighbourSlot.block.Type != BlockType.BTY_HERO && !BombHelper.IsAnyBomb(neighbourSlot.block.Id) && neighbourSlot.block.Type != BlockType.BTY_HERO) {
						continue;
					}
					if (BombHelper.IsBomb(neighbourSlot.block.Type)) {
						continue;
					}
					slot = neighbourSlot;
					break;
				}
			}
		}

		while (tries > 0 && slot == null) {
			tries--;
			int slotIndex = UnityEngine.Random.Range(0, board.activeSlots.Count);
			Slot candidate = board.activeSlots[slotIndex];
			if (candidate == null || candidate.block == null || candidate.isLocked) {
				continue;
			}
			if (candidate.block.Type != BlockType.BTY_HERO && !BombHelper.IsAnyBomb(candidate.block.Id) && candidate.block.Type != BlockType.BTY_HERO) {
				continue;
			}
			if (BombHelper.IsBomb(candidate.block.Type)) {
				continue;
			}
			slot = candidate;
		}

		if (slot == null) {
			if (IsFeverTime) {
				HasPendingFeverBomb = true;
				PendingFeverBombType = blockType;
				PendingFeverBombId = blockId;
			} else {
				Block bomb = CreateBomb(blockType, blockId);

				if (null != BombSpawnedEvent) {
					BombSpawnedEvent(null);
				}

				AddPendingBlockToRandomColumn(bomb);
			}

			return;
		}

		// A successful placement also clears any pending fever bomb left by an earlier call.
		HasPendingFeverBomb = false;

		slot.FreeBlock();
		slot.block = CreateBomb(blockType, blockId);
		slot.block.wasFeverSpawn = IsFeverTime;
		slot.block.Position = slot.Position;
		slot.isLocked = false;

		GameObject go = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxAppendBlockGlow, slot.Position);
		go.particleSystem.Play();

		if (null != BombSpawnedEvent) {
			BombSpawnedEvent(slot);
		}
	}

	/// <summary>
	/// Puts the reward bomb on the first settled, unlocked hero block next to the group and outside
	/// it. If there is none, the bomb flies in from the group's bomb slot instead. BombSpawnedEvent
	/// gets the chosen slot, or null when the bomb flies in.
	/// </summary>
	void SpawnNeighbourBomb(Group group, int removedCount, BlockType bombType, BlockId bombReward)
	{
		if (group == null) {
			return;
		}

		Stage stage = Stage.Current;
		Slot slot = null;

		for (int i = 0; i < group.blocks.Count; ++i) {
			Slot currentSlot = group.blocks[i].slot;
			Slot neighbour = null;

			for (int direction = 0; direction < 6; ++direction) {
				HexCoord a = HexUtils.GetNeighbour(currentSlot.hc, direction);
				neighbour = stage.Board.GetSlot(a);

				if (group.Contains(a)) {
					continue;
				}

				// Has to be a normal block
				if (null == neighbour || neighbour.isLocked || null == neighbour.block || !neighbour.block.isActiveAndEnabled) {
					continue;
				}

				if (neighbour.block.Type != BlockType.BTY_HERO) {
					continue;
				}

				if (!neighbour.block.IsInPlace) {
					continue;
				}

				slot = neighbour;
				break;
			}

			if (slot) {
				break;
			}
		}

		AudioUtils.FireCustomEvent("GachaInstallmentBounce");
		AudioUtils.FireCustomEvent("GachaInstallmentWink");
		AudioUtils.FireCustomEvent("BlockLoading");

		if (slot == null) {
			Slot lastSlot = BombHelper.GetBombSlot(Stage.Current, group);
			Vector3 bombPosition = UIDepthDefinition.GetBlockDepthFromSlot(lastSlot);
			Stage.Current.SpawnMonsterFlyingItem(bombType, bombReward, bombPosition, Stage.Current.CurrentBlocksCleared, 0, BlockId.NULL);
		} else {
			Block block = CreateBomb(bombType, bombReward);
			block.Position = slot.Position;
			stage.Board.ReplaceBlock(slot.block, block);
			block.wasReplaceBlock = true;
			slot.isLocked = false;
			group.ReplaceBlockSpawnCount++;
		}

		if (null != BombSpawnedEvent) {
			BombSpawnedEvent(slot);
		}
	}

	/// <summary>
	/// Queues one load bomb for the tier unlocked at the given count on a random column; returns
	/// false when no bomb is unlocked.
	/// </summary>
	bool SpawnMatchGroupReward(int unique)
	{
		BlockId bombReward = BombHelper.GetUnlockedLoadBomb(unique);
		if (BlockId.NULL != bombReward) {
			int numBombsToSpawn = 1;
			BlockId extraReward = BlockId.NULL;
			for (int i = 0; i < numBombsToSpawn; ++i) {
				BlockId spawnBomb = bombReward;
				if (extraReward != BlockId.NULL && i == 0) {
					spawnBomb = extraReward;
				}
				int idx = AddPendingBlockToRandomColumn(CreateBomb(BlockType.BTY_BOMB, spawnBomb));
				if (null != GetCoinBombEvent) {
					GetCoinBombEvent(idx);
				}
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Notifies listeners and checks defeat-triggered UFOs, then ends the wave once every monster
	/// is collected. The last index of Setup.MonsterWaves marks the final wave, so with 3 waves
	/// index 2 reports it.
	/// </summary>
	public void OnMonsterCollected(StageMonster monster, bool elementalAttack)
	{
		if (null != MonsterCollectedEvent) {
			MonsterCollectedEvent(monster, elementalAttack);
		}

		CheckSpawnUFO(eUFOTriggerTypeId.TRIGGER_MONSTER_DEFEAT);

		Stage stage = Stage.Current;
		bool groupCollected = stage.Monsters.TrueForAll(m => m.IsCollected);
		if (stage.Monsters.Count == 0 || !groupCollected) {
			return;
		}

		int maxWave = stage.Setup.MonsterWaves.Count;
		if (maxWave == 0 || stage.CurrentMonsterWaveIndex >= maxWave) {
			return;
		}

		OnEnemyWaveKilled(stage.CurrentMonsterWaveIndex == maxWave - 1);
	}

	public void OnMonsterKilled(StageMonster monster, StageCharacter attacker, bool elementalAttack, DamageMetadata meta)
	{
		if (null != MonsterKilledEvent) {
			MonsterKilledEvent(monster, attacker, elementalAttack, meta);
		}
	}

	public void OnMultiplayerMonsterCollectedByMe(StageMonster monster)
	{
		if (null != MultiplayerMonsterCollectedByMe) {
			MultiplayerMonsterCollectedByMe(monster);
		}
	}

	public void OnTargetLastMonster(StageMonster lastMonster)
	{
		if (null != TargetLastMonsterEvent) {
			TargetLastMonsterEvent(lastMonster);
		}
	}

	/// <summary>
	/// Skills are locked for the wave intro before listeners run; only the final wave can award the
	/// leader flag.
	/// </summary>
	void OnEnemyWaveKilled(bool is_final_wave)
	{
		LastGroupClearedWaitTime = DefaultLastGroupClearedWaitTime;

		Stage.Current.SkillBar.Skill.SetSkillLock(true, Skill.SkillLockSource.WaveIntro);

		if (is_final_wave) {
			UpdateFlagReward();
		}

		if (null != EnemyWaveKilledEvent) {
			EnemyWaveKilledEvent(is_final_wave);
		}
	}

	/// <summary>
	/// Shows the group's base and snipe score minus the amounts the group has already recorded as
	/// awarded, then adds the current totals to those counters. The record is only displayed here;
	/// it is not added to StageScore.
	/// </summary>
	void UpdateScores(Group group)
	{
		StageScore.Record record = StageScore.RequestRecord();
		record.SetJetScore(group.CharBaseScore - group.AwardedScoreCharBase, group.SnipeBonusScore - group.AwardedScoreSnipeBonus, 0);
		Stage.Current.SpawnScoreElement(record, Vector3.zero);

		group.AwardedScoreCharBase += group.CharBaseScore;
		group.AwardedScoreSnipeBonus += group.SnipeBonusScore;
	}

	void MonsterAbsorbCoins(Group group, int amount)
	{
	}

	/// <summary>
	/// Accepts null and does nothing in that case.
	/// </summary>
	void FreeGroups(List<Group> groups)
	{
		if (null == groups) {
			return;
		}

		foreach (Group group in groups) {
			FreeGroup(group);
		}
	}

	/// <summary>
	/// Blocks in locked slots stay on the board; every other block is freed and its slot emptied.
	/// </summary>
	void FreeGroup(Group group)
	{
		foreach (BlockInfo bi in group.blocks) {
			if (bi.slot.isLocked) {
				continue;
			}
			bi.slot.block = null;
			BlockPool.Instance.Free(bi.block);
		}
	}

	/// <summary>
	/// Frees only blocks marked in place, which in AssignNewBlocks are the random ones, so queued
	/// blocks that are still dropping are kept.
	/// </summary>
	void FreeBlocks(List<Slot> slots)
	{
		for (int i = 0; i < slots.Count; ++i) {
			Slot slot = slots[i];
			if (null == slot.block || !slot.block.IsInPlace) {
				continue;
			}
			BlockPool.Instance.Free(slot.block);
			slot.block = null;
		}
	}

	/// <summary>
	/// Returns 0 when no more star sticks can appear in this run or the stage defines no
	/// requirement for the next one; otherwise the first requirement value of that star stick's
	/// properties.
	/// </summary>
	public int GetStarStickUnlockReq(int spawnedStarStickCount = 0)
	{
		Stage stage = Stage.Current;

		// achieved all starsticks for this iteration of the stage
		if (ActiveStarStickCount >= MaxStarStickCount) {
			return 0;
		}

		// already maxxed out on star sticks
		if (ActiveStarStickCount >= stage.Resource.Properties.Count) {
			return 0;
		}

		StageStarstickUnlockReq unlockProps = stage.Resource.GetProperties(spawnedStarStickCount).StarstickUnlock;
		if (unlockProps.ReqType == eUnlockRequireType.NULL) {
			return 0;
		}

		return unlockProps.ReqValues[0];
	}

	/// <summary>
	/// Queues a star stick when the rules allow it and spawned plus pending stay below the maximum;
	/// with a maximum of 3, 2 spawned and 1 pending, nothing is queued.
	/// </summary>
	void CheckShouldSpawnStarStick()
	{
		if (!Stage.Current.Rules.AllowStarStickSpawning()) {
			return;
		}

		if ((SpawnedStarStickCount + PendingSpawnStarStickCount) >= MaxStarStickCount) {
			return;
		}

		PendingSpawnStarStickCount++;
	}

	public void SetFixedTarget(StageCharacter target)
	{
		targetingManager.SetFixedTarget(target);
	}

	public StageCharacter GetFixedTarget()
	{
		return targetingManager.GetFixedTarget();
	}

	/// <summary>
	/// Fever targets every monster, random mode picks random ones, and otherwise monsters near hc
	/// are used. An empty result gets the nearest monster, which is null when every monster is
	/// collected. Living multiplayer friend pictures near hc are added after the monsters.
	/// </summary>
	public List<StageCharacter> AcquireTargets(HexCoord hc)
	{
		List<StageCharacter> monTargets = null;
		if (IsFeverTime) {
			monTargets = targetingManager.AllMonsters();
		} else if (AcquireTargetByRandom) {
			monTargets = targetingManager.FindRandomMonsters();
		} else {
			monTargets = targetingManager.FindMonsters(hc);
		}

		if (null == monTargets) {
			monTargets = new List<StageCharacter>();
		}

		if (monTargets.Count == 0) {
			monTargets.Add(FindNearestMonsterByHexCoord(hc));
		}

		List<StageFriendPic> midTargets = targetingManager.FindMultiplayerFriends(hc);
		midTargets.RemoveAll((s) => s.IsDead);

		List<StageCharacter> targets = new List<StageCharacter>();
		if (null != monTargets) {
			targets.AddRange(monTargets);
		}
		for (int i = 0; i < midTargets.Count; ++i) {
			StageFriendPic m = midTargets[i];
			targets.Add(m);
		}

		return targets;
	}

	/// <summary>
	/// Starts from the first uncollected monster, then keeps the closest living uncollected one by
	/// squared world distance from hc's centre. A dead starting monster is replaced by the first
	/// living candidate. If every uncollected monster is dead, the dead starting monster is
	/// returned.
	/// </summary>
	public StageMonster FindNearestMonsterByHexCoord(HexCoord hc)
	{
		Stage stage = Stage.Current;

		List<StageMonster> monsters = stage.Monsters;
		if (null == monsters || monsters.Count == 0) {
			return null;
		}

		StageMonster nearest = null;
		for (int i = 0; i < monsters.Count; ++i) {
			if (monsters[i].IsCollected) {
				continue;
			}

			nearest = monsters[i];
			break;
		}

		if (null == nearest) {
			return null;
		}

		float sqrDist = (HexUtils.HexToWorld(hc.q, hc.r) - nearest.Position).sqrMagnitude;

		for (int i = 0; i < monsters.Count; ++i) {
			StageMonster m = monsters[i];
			if (m.IsDead || m.IsCollected) {
				continue;
			}

			float candidateSqrDist = (HexUtils.HexToWorld(hc.q, hc.r) - m.Position).sqrMagnitude;
			if (nearest.IsDead || candidateSqrDist < sqrDist) {
				nearest = m;
				sqrDist = candidateSqrDist;
			}
		}

		return nearest;
	}

	/// <summary>
	/// Bosses and the excluded monster are skipped, so a boss is never returned.
	/// </summary>
	public StageMonster FindMonsterByHexCoord(HexCoord hc, StageMonster exclude = null)
	{
		Stage stage = Stage.Current;

		List<StageMonster> monsters = stage.Monsters;
		for (int i = 0; i < monsters.Count; ++i) {
			StageMonster m = monsters[i];

			if (m == exclude || m.isBoss) {
				continue;
			}

			if (m.IsAt(hc)) {
				return m;
			}
		}

		return null;
	}

	/// <summary>
	/// First boss in list order, or null.
	/// </summary>
	public StageMonster FindBoss()
	{
		Stage stage = Stage.Current;

		List<StageMonster> monsters = stage.Monsters;
		for (int i = 0; i < monsters.Count; ++i) {
			if (monsters[i].isBoss) {
				return monsters[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Spawns at most one pending star stick per Tick, only in Play, LastHitEnemyDeath or
	/// SpawnEnemyWave and never on candy events. Each element gets the index it was spawned with,
	/// so the first gets 0.
	/// </summary>
	void CheckSpawnStarBlock()
	{
		StageState state = Stage.Current.State;

		bool proceed = StageState.Play == state
						|| StageState.LastHitEnemyDeath == state
						|| StageState.SpawnEnemyWave == state;

		if (!proceed || PendingSpawnStarStickCount <= 0 || Stage.Current.IsCandyEvent) {
			return;
		}

		PendingSpawnStarStickCount--;
		Stage.Current.AddElement(BlockPool.Instance.starTemplate, Vector3.zero, new object[] { SpawnedStarStickCount });
		SpawnedStarStickCount++;
	}

	/// <summary>
	/// Any active slot, locked or not, picked with UnityEngine.Random.
	/// </summary>
	public Slot FindAnyPlayableSlot()
	{
		Board board = Stage.Current.Board;
		return board.activeSlots[UnityEngine.Random.Range(0, board.activeSlots.Count)];
	}

	/// <summary>
	/// Prefers the centre slot (middle column, middle row) when it is unlocked, filled and has no
	/// element on it. Otherwise every slot is tried in shuffled order. Slots past their column's
	/// row count are skipped, and filter_enemy also skips blocks that carry characters. Returns
	/// null when nothing fits.
	/// </summary>
	public Slot FindAvailableElementSlot(bool prefer_center = true, bool filter_enemy = false)
	{
		Board board = Stage.Current.Board;
		if (prefer_center) {
			int column = HexUtils.Columns / 2;
			int row = HexUtils.NumRows(column) / 2;
			HexCoord hc = new HexCoord(column, row);
			Slot slot = board.GetSlot(hc);
			if (null != slot && !slot.isLocked && slot.block != null && !HasElementInSlot(slot))
			{
				return slot;
			}
		}

		int totalSlots = HexUtils.Columns * HexUtils.MaxRows;

		StageUtils.GetShuffledIndices(Stage.Current, 0, totalSlots, ref tmpIndices);

		for (int i = 0; i < totalSlots; ++i) {
			Slot slot = board.Slots[tmpIndices[i]];
			int rows = HexUtils.NumRows(slot.hc.q);
			if (null == slot || slot.isLocked || null == slot.block) {
				continue;
			}

			if (slot.hc.r < rows && !(HasElementInSlot(slot))) {
				if (filter_enemy) {
					if (null == slot.block) {
						continue;
					}

					if (null == slot.block.Characters || slot.block.Characters.Count == 0) {
						return slot;
					}
				} else {
					return slot;
				}

			}
		}

		return null;
	}

	/// <summary>
	/// Same search as FindAvailableElementSlot with filter_enemy on, but the block must also be
	/// able to detonate.
	/// </summary>
	public Slot FindTreasureBoxSlot()
	{
		Board board = Stage.Current.Board;
		int column = HexUtils.Columns / 2;
		int row = HexUtils.NumRows(column) / 2;
		HexCoord hc = new HexCoord(column, row);
		Slot slot = board.GetSlot(hc);
		if (null != slot && !slot.isLocked && null != slot.block && slot.block.CanDetonate && !HasElementInSlot(slot)) {
			return slot;
		}

		int totalSlots = HexUtils.Columns * HexUtils.MaxRows;
		StageUtils.GetShuffledIndices(Stage.Current, 0, totalSlots, ref tmpIndices);

		for (int i = 0; i < totalSlots; ++i) {
			Slot tmpSlot = board.Slots[tmpIndices[i]];
			int rows = HexUtils.NumRows(tmpSlot.hc.q);
			if (null == tmpSlot || tmpSlot.isLocked || null == tmpSlot.block) {
				continue;
			}
			if (!tmpSlot.block.CanDetonate) {
				continue;
			}

			if (tmpSlot.hc.r < rows && !HasElementInSlot(tmpSlot)) {
				if (null == tmpSlot.block) {
					continue;
				}

				if (null == tmpSlot.block.Characters || tmpSlot.block.Characters.Count == 0) {
					return tmpSlot;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Looks up the slot at coord and checks it with HasElementInSlot, so coord must name a slot on
	/// the board.
	/// </summary>
	public bool HasElementInCoord(HexCoord coord, StageElement excludeEle = null)
	{
		Board board = Stage.Current.Board;
		Slot slot = board.GetSlot(coord);
		return HasElementInSlot(slot, excludeEle);
	}

	/// <summary>
	/// Linear scan of all stage elements by hex; slot must not be null, unlike in GetElementInSlot,
	/// which returns null for a null slot.
	/// </summary>
	public bool HasElementInSlot(Slot slot, StageElement excludeEle = null)
	{
		HexCoord hc = slot.hc;
		for (int i = 0; i < Stage.Current.Elements.Count; ++i) {
			StageElement ele = Stage.Current.Elements[i];
			if (null != excludeEle && ele == excludeEle) {
				continue;
			}

			if (ele.Hc == hc) {
				return true;
			}
		}
		return false;
	}

	public StageElement GetElementInSlot(Slot slot, StageElement excludeEle = null)
	{
		StageElement element = null;
		if (null == slot) {
			return element;
		}

		HexCoord hc = slot.hc;
		for (int i = 0; i < Stage.Current.Elements.Count; ++i) {
			StageElement ele = Stage.Current.Elements[i];
			if (null != excludeEle && ele == excludeEle) {
				continue;
			}

			if (ele.Hc == hc) {
				element = ele;
				break;
			}
		}
		return element;
	}

	/// <summary>
	/// Assigns up to four different drop blocks to the four fixed-random ids in order, using the
	/// stage's random and leaving out the player's own block and the friend block. With only two
	/// eligible drops, only the first two ids get an entry.
	/// </summary>
	public void InitializeFixedRandomBlocks()
	{
		Stage stage = Stage.Current;
		FixedRandomBlocks.Clear();

		List<BlockDesc> drops = new List<BlockDesc>(DropBlocks);
		drops.RemoveAll(d => d.Id == stage.MyBlockId || d.Id == BlockId.BBS_FRIEND);

		BlockId[] fixedIds = new BlockId[] { BlockId.BBS_FIXED_RANDOM_1,
												BlockId.BBS_FIXED_RANDOM_2,
												BlockId.BBS_FIXED_RANDOM_3,
												BlockId.BBS_FIXED_RANDOM_4 };

		int index = 0;
		while (drops.Count > 0 && index < fixedIds.Length) {
			int rand = Stage.Current.Rand.RangeInt(0, drops.Count);
			BlockDesc desc = drops[rand];
			drops.Remove(desc);
			FixedRandomBlocks.Add(fixedIds[index++], desc);
		}
	}

	/// <summary>
	/// Creates a fresh StageScore before the boosts, since the score boost writes into it.
	/// </summary>
	void ApplyDecorationBoosts()
	{
		StageScore = new StageScore();
		for (int i = 0; i < Player.Instance.UserState.Dto.Inventory.DecorationBoosts.Count; ++i) {
			BoostDto indexBoost = Player.Instance.UserState.Dto.Inventory.DecorationBoosts[i];
			ApplySkill(indexBoost.Id, indexBoost.Amount);
		}
	}

	/// <summary>
	/// Reads the params of level entry 1 and handles three part ids; any other boost is ignored.
	/// </summary>
	void ApplySkill(eSkillId skillId, int count)
	{
		SkillProperties skillProps = GameData.Instance.SkillData.GetProperties(skillId);
		if (null == skillProps) {
			return;
		}

		switch (skillProps.PartId) {
			case eSkillPartId.OddsPlusScore:
				ApplyBoostScore(skillProps.LevelProps[1].Params, count);
				break;
			case eSkillPartId.BonusOddsAddBlock:
				ApplyBoostElement(skillProps.LevelProps[1].Params, count);
				break;
			case eSkillPartId.BonusElementBattlePower:
				ApplyBoostElementAttackScore(skillProps.LevelProps[1].Params, count);
				break;
		}
	}

	/// <summary>
	/// For example, count 2 with a param of 5 gives 0.1.
	/// </summary>
	void ApplyBoostElementAttackScore(List<SkillParam> skillParams, int count)
	{
		ElementAttackBoost = (count * skillParams[1].GetFloat()) / 100;
	}

	/// <summary>
	/// medalBoostValue is count times the param, so 3 times 50 gives 150. The same amount,
	/// truncated to an int, is added to the score at once through the third score slot.
	/// </summary>
	void ApplyBoostScore(List<SkillParam> skillParams, int count)
	{
		StageScore.medalBoostValue = count * skillParams[1].GetFloat();
		StageScore.Record record = StageScore.RequestRecord();
		record.SetJetScore(0, 0, (int)StageScore.medalBoostValue);
		AddScore(record);
	}

	void ApplyBoostElement(List<SkillParam> skillParams, int count)
	{
	}

	/// <summary>
	/// Flood-fills from every matchable slot not yet visited, using isRecursiveLocked as the
	/// visited mark. An invalid group clears its marks at once, so its slots can start or join
	/// later fills. Valid groups keep their marks until the end, so each block lands in at most one
	/// group. Returns null rather than an empty list when nothing matches.
	/// </summary>
	List<Group> CheckMatches()
	{
		Board board = Stage.Current.Board;
		Slot[] slots = board.Slots;
		int count = slots.Length;
		List<Group> groups = null;

		for (int i = 0; i < count; ++i) {
			Slot slot = slots[i];
			if (null == slot || slot.isRecursiveLocked || null == slot.block || !slot.block.IsMatchingEnabled) {
				continue;
			}

			tmpGroup.blocks.Clear();
			tmpGroup.id = slot.block.Id;
			FindMatches(slot, tmpGroup.blocks);
			if (false == IsValidMatch(tmpGroup)) {
				tmpGroup.ClearRecursiveLock();
				tmpGroup.blocks.Clear();
				continue;
			}

			Group group = new Group();
			group.id = tmpGroup.id;
			group.blocks = new List<BlockInfo>(tmpGroup.blocks);
			if (group.blocks.Count > 0) {
				group.blocks[0].clearDelaySeconds = 0f;
			}
			tmpGroup.blocks.Clear();

			if (null == groups) {
				groups = new List<Group>();
			}
			groups.Add(group);
		}

		if (null != groups) {
			for (int i = 0; i < groups.Count; ++i) {
				groups[i].ClearRecursiveLock();
			}
		}

		return groups;
	}

	/// <summary>
	/// Same as CheckMatches, but fills start only from the given slots; the fill itself still
	/// spreads to any board slot.
	/// </summary>
	List<Group> CheckSlotsMatches(List<Slot> slots)
	{
		int count = slots.Count;
		List<Group> groups = null;

		for (int i = 0; i < count; ++i) {
			Slot slot = slots[i];
			if (null == slot || slot.isRecursiveLocked || null == slot.block || !slot.block.IsMatchingEnabled) {
				continue;
			}

			tmpGroup.blocks.Clear();
			tmpGroup.id = slot.block.Id;
			FindMatches(slot, tmpGroup.blocks);
			if (false == IsValidMatch(tmpGroup)) {
				tmpGroup.ClearRecursiveLock();
				tmpGroup.blocks.Clear();
				continue;
			}

			Group group = new Group();
			group.id = tmpGroup.id;
			group.blocks = new List<BlockInfo>(tmpGroup.blocks);
			if (group.blocks.Count > 0) {
				group.blocks[0].clearDelaySeconds = 0f;
			}
			tmpGroup.blocks.Clear();

			if (null == groups) {
				groups = new List<Group>();
			}
			groups.Add(group);
		}

		if (null != groups) {
			for (int i = 0; i < groups.Count; ++i) {
				groups[i].ClearRecursiveLock();
			}
		}

		return groups;
	}

	/// <summary>
	/// Recursive depth-first fill over the six hex neighbours, collecting every block whose IsMatch
	/// holds against this slot's block. Each slot is marked on entry, so it is added only once, and
	/// the recursion depth grows with group size.
	/// </summary>
	void FindMatches(Slot slot, List<BlockInfo> blockInfos)
	{
		slot.isRecursiveLocked = true;
		HexCoord hc = slot.hc;
		blockInfos.Add(new BlockInfo(slot, 0.2f));

		Board board = Stage.Current.Board;

		// check neighbour
		for (int i = 0; i < 6; ++i) {
			HexCoord n = HexUtils.GetNeighbour(hc.q, hc.r, i);
			Slot neighbour = board.GetSlot(n);
			if (null != neighbour && !neighbour.isRecursiveLocked && null != neighbour.block && neighbour.block.IsMatch(slot.block)) {
				FindMatches(neighbour, blockInfos);
			}
		}
	}

	Block SpawnEmptyCoinPresentBlock(int amount, BlockId element, Vector3 position)
	{
		BlockProps_BTY_EMPTY_PRESENT_BLOCK props = new BlockProps_BTY_EMPTY_PRESENT_BLOCK();
		props.CoinAmount = amount;
		props.CoinDropPercent = 100; // required!
		return BlockPool.Instance.Allocate(BlockType.BTY_EMPTY_PRESENT_BLOCK, element, position, props);
	}

	/// <summary>
	/// Every present, including the extra one, is placed in the single slot GetBombSlot picks for
	/// the group.
	/// </summary>
	void SpawnEmptyBombPresentBlockEx(BlockType type, BlockId id, Group group, int more_bomb_count, BlockId extra_bomb_id)
	{
		Slot slot = BombHelper.GetBombSlot(Stage.Current, group);
		SpawnEmptyBombPresentBlock(type, id, group, slot);
		for (int i = 0; i < more_bomb_count; i++) {
			SpawnEmptyBombPresentBlock(type, id, group, slot);
		}
		if (extra_bomb_id != BlockId.NULL) {
			SpawnEmptyBombPresentBlock(type, extra_bomb_id, group, slot);
		}
		return;
	}

	/// <summary>
	/// Builds an empty present that carries the given block with a 0 percent drop chance, under the
	/// group's id.
	/// </summary>
	Block SpawnReplacePresentEmptyBlock(Group group, BlockType type, BlockId id, Vector3 position)
	{
		BlockProps_BTY_EMPTY_PRESENT_BLOCK props = new BlockProps_BTY_EMPTY_PRESENT_BLOCK();
		PresentBoxBlockPropertiesBase.PresentBlock block = new PresentBoxBlockPropertiesBase.PresentBlock();
		block.PropsJson = string.Empty;
		block.Id = id;
		block.Type = type;
		props.Block = block;
		props.BlockDropPercent = 0;
		return BlockPool.Instance.Allocate(BlockType.BTY_EMPTY_PRESENT_BLOCK, group.id, position, props);
	}

	void SpawnEmptyBombPresentBlock(BlockType type, BlockId id, Group group, Slot slot)
	{
		BlockProps_BTY_EMPTY_PRESENT_BLOCK props = new BlockProps_BTY_EMPTY_PRESENT_BLOCK();
		PresentBoxBlockPropertiesBase.PresentBlock block = new PresentBoxBlockPropertiesBase.PresentBlock();
		block.Type = type;
		block.Id = id;
		block.PropsJson = string.Empty;
		props.Block = block;
		props.BlockDropPercent = 100; // required!
		var present = BlockPool.Instance.Allocate(BlockType.BTY_EMPTY_PRESENT_BLOCK, group.id, slot.Position, props, true, slot);
		Color c = present.sprite.color;
		present.sprite.color = c;

		slot.block = present;
		slot.block.Slot = slot;
		slot.isLocked = false;
		present.Initialize(BlockId.BBS_PRESENT_BLOCK, props);
		return;
	}

	/// <summary>
	/// Roulette over the special drops' weights plus a share for ordinary drops. Each kind is worth
	/// 100 / (specials + drops), and ordinary drops add that times their count. With one special at
	/// 10 and 4 drops, 100/5 = 20 and the sum is 10 + 80 = 90, so a roll below 10 picks the special
	/// and the rest return null. A picked special with no count left also returns null; otherwise
	/// its count drops by one.
	/// </summary>
	private StageSlotResource GetSpecialDropBlock()
	{
		List<DropSlotResource> list = Stage.Current.SpecialDropBlocks;
		if (list.Count == 0) {
			return null;
		}

		int probabilitySum = 0;

		for (int i = 0; i < list.Count; ++i) {
			probabilitySum += list[i].Probability;
		}

		float perBlockBonus = (100.0f / (list.Count + DropBlocks.Count));
		probabilitySum += (int)((float)DropBlocks.Count * perBlockBonus);

		int roulette = Stage.Current.Rand.RangeInt(0, probabilitySum);
		for (int i = 0; i < list.Count; ++i) {
			DropSlotResource element = list[i];
			if (roulette < element.Probability) {
				if (element.Count <= 0) {
					return null;
				}

				element.Count--;
				return element.SlotResource;
			}

			roulette -= element.Probability;
		}
		return null;
	}

	#endregion
}

}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo.Multiplayer;

namespace TelreVo
{
	/// <summary>
	/// A stage of the game.
	/// </summary>
	public class Stage
	{
		public Timer PlayTimer;
		public PlayerStageHistory PlayerStageHistory;
		public UnlockManager MissionManager;
		public UnlockManager GimmickManager;

		/// <summary>
		/// The current state of the game.
		/// </summary>
		public static Stage Current { get; set; }
		public static Stage PendingStage { get; set; }

		/// <summary>
		/// Contains the stage properties.
		/// </summary>
        public StagePropertiesResource Properties { get; set; }
		
		/// <summary>
		/// The setup resource object.
		/// </summary>
        public StageSetupResource Setup { get; set; }

        /// <summary>
        /// Used to determine if this is multiplayer stage or not
        /// </summary>
        public bool IsMultiplayer { get; private set; }

        /// <summary>
        /// Enables/disables the entire stage
        /// </summary>
        public bool IsEnabled { get; private set; }

        /// <summary>
        /// The stage where this stage was transitioned from.
        /// </summary>
        public Stage FromStage { get; set; }

        /// <summary>
        /// The stage where this stage will be transitioned to.
        /// </summary>
        public Stage ToStage { get; set; }

        public bool UseFromStageTimeLeft { get; set; }

		/// <summary>
		/// The score accumulated by the player in this stage.
		/// </summary>
		public int Score { get; set; }
        
        public int Coins { get; set; }

        public int HighestSnipeComboCount { get; set; }

        public int Candy { get; set; }

        /// <summary>
        /// The percentage(%) of candy result
        /// </summary>
        public int CandyMultiplierPercentage { get; set; }

        public int CandyDropProbability { get; set; }

        public bool IsCandyEvent { get; set; }

        public bool IsPreCandyEvent { get; set; }

        public int StarStickCount { get; set; }

        public UnlockManager TreasureBoxMgr { get; set; }

        public bool GotTreasureBox { get; set; }

		/// <summary>
		/// The main blockId of the player.
		/// </summary>
		public BlockId MyBlockId { get; set; }
        public eElementTypeId MyBlockElement { get; private set; }
		
		/// <summary>
		/// The main character id of the player.
		/// </summary>
		public eCharacterId MyBlockMainCharId { get; set; }

		/// <summary>
		/// The main level of the character.
		/// </summary>
		public int MyBlockMainLevel { get; set; }

        /// <summary>
        /// The max number of lucky block that can be "turned on" to randomly drop.
        /// </summary>
		public int MaxLuckyBlocks { get; set; }

		/// <summary>
		/// The max number of blocks in the board.
		/// </summary>
		public int MaxBlockCount { get; set; }

		/// <summary>
		/// Number of times all blocks in the board got cleared.
		/// </summary>
		public int AllBlocksClearedCount { get; set; }

		/// <summary>
		/// Accumulates the number of times one specific element attacked the board.
		/// </summary>
		public int[,] ElementHeroAttackCount { get; set; }

        /// <summary>
        /// Accumulates the number of times Forward/Mining is attacking the board.
        /// </summary>
        public int[] FriendHeroAttackCount { get; set; }

		/// <summary>
		/// Whether the leader flag feature has been attempted
		/// </summary>
		public bool GotLeaderFlag { get; set; }

		/// <summary>
		/// Counts how many lucky blocks have been visible on the board.
		/// </summary>
		public int LuckyBlockAppearCount { get; set; }
        public int ElixirBonus { get; set; }

		/// <summary>
		/// Number of blocks dropped since the beginning of the stage.
		/// </summary>
		public int TotalBlocksDropped { get; set; }
		
		/// <summary>
		/// Number of blocks cleared since the beginning of the stage.
		/// </summary>
		public int TotalBlocksCleared { get; set; }

		/// <summary>
		/// Number of blocks cleared by a single rule execution.
		/// </summary>
		public int CurrentBlocksCleared { get; set; }
		public int LastCurrentBlocksCleared { get; set; }
		
		/// <summary>
		/// Queue of blocks divided by column. This is necessary when a single rule execution
		/// computes a lot of incoming/dropping blocks. The order of the blocks needs to be
		/// preserved by column, i.e. blocks that fall in the same column must drop in the same
		/// order. This order can be established between columns, so blocks in column 1
		/// must be dropped before blocks in column 2.
		/// </summary>
		public Queue<Block>[] IncomingBlockQueue { get; private set; }
		public Queue<Block>[] EditorBlockQueue { get; private set; }

		/// <summary>
		/// Describes the special blocks that are dropped at certain slots. These are used to create
		/// obstacle blocks. This resource set up blocks to drop at certain kinds at certain
		/// slots.
		/// </summary>
		public List<DropSlotResource> SpecialDropBlocks { get; set; }

        public StageState State { get; set; }
		public SimulationRandom Rand { get; set; }
		public Board Board { get; set; }
        public StageLogic Logic { get; set; }

        /// <summary>
        /// Contains all custom stage rules that doesn't belong in StateLogic which pertains more
        /// to standard rules.
        /// </summary>
        public StageRules Rules { get; set; }
		public SkillBar SkillBar { get; set; }
        public Skill FriendSkill { get; set; }

        /// <summary>
        /// The instances of skill objects created from skill templates by the BlockSkillRule
        /// to make them skill bubbles.
        /// </summary>
        public List<Skill> BlockSkills { get; set; }

		/// <summary>
		/// Force countdown of play timer
		/// </summary>
		public bool ForcePlayTimerCountdown {get; set;}

        public StageResource Resource { get; set; }
		public List<StageHero> Heroes { get; set; }
		public List<StageMonster> Monsters { get; set; }
        private List<StageElement> StageSpecificElements { get; set; }
        public List<StageElement> Elements { get; set; }
        public List<StageFriendPic> MultiplayerFriends { get; set; }
        public List<StageMonster> MonstersToDiscard { get; set; }
        public int CurrentMonsterWaveIndex { get; set; }
        public List<MonsterWave> MonsterWaves { get; set; }
        public ProgressionStageDto Progression { get; set; }

        public bool Pause { get; set; }

        public bool MultiplayerBossDefeated { get; set; }
        public NetworkPlayer MultiplayerBossKiller { get; set; }
        public LeaderAbility LeaderAbility { get; set; }
        public FeverTime FeverTime { get; set; }
        public MonsterGooManager GooManager { get; set; }

        static Dictionary<eStageTypeId, Action<Stage>> initializeStage = new Dictionary<eStageTypeId, Action<Stage>>()
        {
            { eStageTypeId.STY_NORMAL, InitializeNormalStage },
            { eStageTypeId.STY_BOSS, InitializeBossStage },
            { eStageTypeId.STY_BONUS, InitializeBonusStage },
            { eStageTypeId.STY_RACE, InitializeRaceStage },
            { eStageTypeId.STY_MULTIPLAYER, InitializeMultiplayerStage },
            { eStageTypeId.STY_CANDY_EVENT, InitializeEventStage },
        };
        
        public float TimeSinceStageStart { get; private set; }

        public int SwitchFloorOnCount {get;set;}

        public int TotalSwitchFloorCount {get;set;}

		/// <summary>
		/// Determines if there is any monster in the Boss category 
		/// </summary>
		public bool HasBossMonster()
		{
			for(int i=0; i<MonsterWaves.Count; i++)
			{
				for(int j=0; j<MonsterWaves[i].Monsters.Count; j++)
				{
					if( MonsterWaves[i].Monsters[j].isBoss || MonsterWaves[i].Monsters[j].IsMidBoss  )
					{
						return true;
					}
				}
			}
			return false;
		}

        /// <summary>
        /// Determines if there is a big boss, ignoring mid bosses
        /// </summary>
        public bool HasBigBossMonster() {
            for (int i = 0; i < MonsterWaves.Count; i++) {
                for (int j = 0; j < MonsterWaves[i].Monsters.Count; j++) {
                    if (MonsterWaves[i].Monsters[j].isBoss) {
                        return true;
                    }
                }
            }
            return false;
        }

        float _dtMultiplier = 1.0f;
        public float DtMultiplier
        {
            get { return _dtMultiplier; }
            set { _dtMultiplier = value; }
        }

		/// <summary>
		/// Master tick function that delegates update code to key subprocs during a TickStage.
		/// </summary>
		/// <param name="dt">Time delta since last update.</param>
		public void Tick(float dt)
		{
            if (State == StageState.Play) {
                TimeSinceStageStart += dt;
            }

            dt *= DtMultiplier;

			TickElements(dt);

			if (Pause)
				return;

			Board.Tick(dt);
            Logic.Tick(dt);
            Rules.Tick(dt);

			if (SkillBar != null) {
				SkillBar.Tick(dt);
			}

			LeaderAbility.Tick(dt);

			// tick heroes
			for (int i = 0; i < Heroes.Count; i++)
			{
				Heroes[i].Tick(dt);
			}

			PlayTimer.MonsterDeadPause = false;
			// tick monsters
			for (int i = 0; i < Monsters.Count; i++)
			{
				Monsters[i].Tick(dt);
			}

			for (int i = 0; i < MonstersToDiscard.Count; i++)
			{
				MonstersToDiscard[i].TickMultiplayer(dt);
			}

			for ( int i = BlockSkills.Count - 1; i >= 0; --i )
			{
				Skill s = BlockSkills[i];
				if ( s.IsActive )
					s.Tick( dt );
			}
            
            for (int i = 0; i < MultiplayerFriends.Count; i++)
            {
                MultiplayerFriends[i].Tick(dt);
            }
            GooManager.Tick(dt);
		}

        /// <summary>
        /// Process all elements in the stage
        /// </summary>
        /// <param name="dt"></param>
        void TickElements(float dt)
        {
            List<StageElement> elements = Elements;
            for (int i = elements.Count - 1; i >= 0; --i)
            {
                StageElement se = elements[i];
                if (se == null) continue;
                if (se.Tick(dt))
                {
                    se.Shutdown();
                    elements.RemoveAt(i);
                    ObjectPool.Instance.ReleaseObject(se.gameObject);
                }
            }

            if (State != StageState.WaitForStageFinished || !Board.IsIdle) return;

            CleanupElements(false);
        }

        public bool TickIntroElements(float dt)
        {
            bool hasMonsterDeath = false;
            List<StageElement> elements = Elements;
            for (int i = elements.Count - 1; i >= 0; --i)
            {
                StageElement se = elements[i];
                if (se == null || !se.IsRequiredWaitToFinish()) continue;
                hasMonsterDeath = true;
                if (se.Tick(dt))
                {
                    se.Shutdown();
                    elements.RemoveAt(i);
                    ObjectPool.Instance.ReleaseObject(se.gameObject);
                }
            }

            if (!hasMonsterDeath) return true;

            for (int i = elements.Count - 1; i >= 0; --i)
            {
                StageElement se = elements[i];
                if (se == null || !se.IsRequiredWaitToFinish()) continue;
                return false;
            }
            return true;
        }

		/// <summary>
		/// When stage is done, all stage-disposable elements need to get cleaned.
		/// </summary>
		public void CleanupElements(bool clear_static)
		{
			var elements = Elements;
			for (int i = elements.Count - 1; i >= 0; --i)
			{
				var se = elements[i];

				if (se.PersistOnStageDone)
					if (!clear_static || !se.AutoRemoveByTick) continue;

				se.Shutdown();
				elements.RemoveAt(i);
				ObjectPool.Instance.ReleaseObject(se.gameObject);
			}
		}

        public void CleanupTreasureElement() {
            List<StageElement> elements = Elements;
            for (int i = elements.Count - 1; i >= 0; --i)
            {
                StageElement se = elements[i];
                if (se is StageTreasure)
                {
                    se.Shutdown();
                    elements.RemoveAt(i);
                    ObjectPool.Instance.ReleaseObject(se.gameObject);
                }
            }
        }

        public void Enable(bool enable) {
            IsEnabled = enable;
            Board.Enable(enable);
            Heroes.ForEach(c => { if (c != null) c.SetActive(enable); });
            Monsters.ForEach(c => { if (c != null) c.SetActive(enable); });
            MultiplayerFriends.ForEach(c => { if (c != null) c.SetActive(enable); });
        }

		/// <summary>
		/// Call when we are switching to a different stage.
		/// </summary>
		public void Shutdown()
		{
            State = StageState.Shutdown;

            MissionManager.ClearAllConditions();
            PlayerStageHistory.Shutdown();
            TreasureBoxMgr.ClearAllConditions();
            GimmickManager.ClearAllConditions();

            Logic.Shutdown(this);
            Board.Shutdown();

			LeaderAbility.Shutdown();
            
			BlockSkills.ForEach(s => s.Shutdown());
			BlockSkills.Clear();
			
			if (SkillBar != null) {
				SkillBar.Shutdown();
			}
            FriendSkill = null;

            for (int i = 0; i < Elements.Count; i++)
            {
                StageElement se = Elements[i];
                se.Shutdown();
            }
            GooManager.Shutdown();
            Resource = null;
            if (ToStage != null)
            {
                ToStage.Shutdown();
                ToStage = null;
            }

			for (int i = 0; i < Heroes.Count; i++)
			{
				Heroes[i].Shutdown();
				CharacterPool.Instance.FreeHero(Heroes[i]);
			}
			Heroes.Clear();

			for (int i = 0; i < Monsters.Count; i++)
			{
				Monsters[i].Shutdown();
			}
			Monsters.Clear();

			for (int i = 0; MonsterWaves != null && i < MonsterWaves.Count; i++)
			{
				List<StageMonster> monsters = MonsterWaves[i].Monsters;

				for (int j = 0; j < monsters.Count; j++)
				{
					CharacterPool.Instance.FreeMonster(monsters[j]);
				}

				monsters.Clear();
                MonsterWaves[i] = null;
			}

			if (MonsterWaves != null) MonsterWaves.Clear();
            MonsterWaves = null;

			Current = null;
			PendingStage = null;

            FlyingElixirPrefab = null;
            FlyingCoinElixirPrefab = null;
            FlyingPoisonElixirPrefab = null;
		}

        List<Slot> InvalidBitchSlapSlots;
        public bool IsValidBitchSlapSlot(Slot slot) {
            for (int i = 0; i < InvalidBitchSlapSlots.Count; ++i) {
                if (InvalidBitchSlapSlots[i] == slot) return false;
            }
            return true;
        }
        public StageFriendPic AddMultiplayerFriendPic(int q, int r, NetworkPlayer pPlayer)
        {
            StageFriendPic pMFriendPic = null;
            pMFriendPic = CharacterPool.Instance.AllocateFriendPicInstance(q, r, pPlayer);
            MultiplayerFriends.Add(pMFriendPic);
            return pMFriendPic;
        }
        public StageFriendPic GetMultiplayerFriendPicByInitialSlot(int q, int r)
        {
            StageFriendPic mFriendPic = null;
            mFriendPic = MultiplayerFriends.Find(f => (f.InitialBlockPos.q == q && f.InitialBlockPos.r == r));
            return mFriendPic;
        }
        public StageFriendPic GetMultiplayerFriendPicBySlot(int q, int r)
        {
            StageFriendPic mFriendPic = null;
            mFriendPic = MultiplayerFriends.Find(f => (f.FromBlockPos.q == q && f.FromBlockPos.r == r));
            return mFriendPic;
        }
        public StageFriendPic GetMultiplayerFriendPicByDeviceId(string szDeviceId)
        {
            StageFriendPic mFriendPic = null;
            if (szDeviceId == null || szDeviceId.Length == 0)
            {
                return mFriendPic;
            }
            mFriendPic = MultiplayerFriends.Find(f => (szDeviceId.Equals(f.Player.PlayerId)));
            return mFriendPic;
        }

        public StageHero AddHero(BlockId blockId, CharacterRole role)
        {
            StageHero hero = CharacterPool.Instance.AllocateHero(blockId, role);
            if (null == hero)
                return null;
            Heroes.Add(hero);
            return hero;
        }

        public StageHero AddStreakHero(BlockId blockId)
		{
            StageHero hero = AddHero(blockId, CharacterRole.Sub);
            if (hero == null) return null;
            
			return hero;
		}

		public bool IsTargetedByActiveGroup(StageCharacter character)
		{
			return Board.removerList.ContainsTarget(character);
		}

		public bool IsTargeted(StageCharacter character, StageCharacter exclude = null)
		{
			for (int i = 0; i < Heroes.Count; i++)
			{
                if (Heroes[i] == exclude) continue;
                if (Heroes[i].IsTargeting(character)) return true;
			}
			return false;
		}
		
		public StageDeadMonster AddDeadMonster(StageDeadMonster deadMonster, Vector3 position, StageMonster monster)
		{
            StageDeadMonster mDeadMonster = ObjectPool.Instance.SpawnObject(deadMonster.gameObject, position, null, null).GetComponent<StageDeadMonster>();
            if (null == mDeadMonster)
                return null;
            int coin = GetCoinRewardForMonster(monster);
            mDeadMonster.Initialize(coin, monster);
			Elements.Add(mDeadMonster);
			return mDeadMonster;
		}

		public int GetCoinRewardForMonster(StageMonster monster)
		{
            int min;
            int max = 0;
            if (monster.isBoss)
            {
                min = (int)GameDefinitions.DEF_COIN_ENEMY_BOSS_REWARD_MIN;
                max = (int)GameDefinitions.DEF_COIN_ENEMY_BOSS_REWARD_MAX + 1;
            } else if (monster.IsMidBoss)
            {
                min = (int)GameDefinitions.DEF_COIN_ENEMY_MIDBOSS_REWARD_MIN;
                max = (int)GameDefinitions.DEF_COIN_ENEMY_MIDBOSS_REWARD_MAX + 1;
            } else
            {
                min = (int)GameDefinitions.DEF_COIN_ENEMY_NORMAL_REWARD_MIN;
                max = (int)GameDefinitions.DEF_COIN_ENEMY_NORMAL_REWARD_MAX + 1;
            }
            return UnityEngine.Random.Range(min, max);
		}

        public void AddRescueElixir(StageFriendPic friendProfile, Group group, Vector3 from, Vector3 to) {
			from.z = UIDepthDefinition.CoinHint;

            UIStageElement e = Current.AddElement(FlyingElixirPrefab, from) as UIStageElement;
            e.Initialize();

            var points = new Vector3[] {
				from,
				from + 150 * Vector3.up - 10 * Vector3.right,
				from + 100 * Vector3.up - 25 * Vector3.right,
				from + 100 * Vector3.up - 50 * Vector3.right,
				to,
			};

			e.Play(points, EasingType.Linear, false, false, Current.Rand.RangeFloat(0.75f, 1.0f), 0.5f,
				() => {
					ObjectPool.Instance.SpawnObject(BoardVfx.Instance.starBurstFx, to);

                    if (friendProfile != null) {
                        MultiplayerManager.Instance.SendActHealFriend(friendProfile.Player.PlayerId, 1);
                    }
				});

			e.PlayBoing(0.5f, 2.0f);
		}
        
        public void SpawnAppendBonus(Vector3 from, float amount)
        {
            from.z = UIDepthDefinition.CoinHint;

            UIFlyingString eff = Current.AddElement(UnityEngine.Resources.Load("UI/Stage/FlyingElixirB") as GameObject, from) as UIFlyingString;
            eff.Initialize();
            
            eff.content.SetText(amount.ToString() + "%UP");

            var points = new Vector3[] {
				from,
				from + 100 * Vector3.up,
				from + 50 * Vector3.up,
				from + 50 * Vector3.up,
			};

            eff.Play(points, EasingType.Linear, false, false, 1f, 0.2f,
				() => {
				});
            
            eff.PlayBoing(0.5f, 1.5f);

        }

		public void AddElixir(float amount, Vector3 from)
        {
			from.z = UIDepthDefinition.CoinHint;

            UIStageElement e = Current.AddElement(amount >= 0 ? FlyingElixirPrefab : FlyingPoisonElixirPrefab, from) as UIStageElement;
            e.Initialize();
			e.PersistOnStageDone = false;
			e.AutoRemoveByTick = false;
            if (amount > 0) e.WaitBeforeGameOver = true;

			var destination = Hud.Instance.stageTimer.transform.position;
			
			var points = new Vector3[] {
				from,
				from + 150 * Vector3.up - 10 * Vector3.right,
				from + 100 * Vector3.up - 25 * Vector3.right,
				from + 100 * Vector3.up - 50 * Vector3.right,
				destination,
			};

			e.Play(points, EasingType.Linear, false, false, Current.Rand.RangeFloat(0.75f, 1.0f), 0.5f,
			() => {
                Current.Logic.AddTime(amount);

				if (amount > 0)
				{
					Hud.Instance.SpawnFloatingText("+" + amount, destination, Color.green, 1f);
				}
				else
				{
					Hud.Instance.SpawnFloatingText("" + amount, destination, Color.red, 1f, false);
					Hud.Instance.stageTimer.FlashRed();
                    AudioUtils.FireCustomEvent("LockBlockSplode");
				}
			});
			
			e.PlayBoing(0.5f, 2.0f);
			if (amount > 0) {
                AudioUtils.FireCustomEvent("ElixirRecovery");
            }
		}

        public void AddCoinElixir(float amount, Vector3 from)
        {
            from.z = UIDepthDefinition.CoinHint;

            UIStageElement e = Current.AddElement(FlyingCoinElixirPrefab, from) as UIStageElement;
            e.Initialize();

            var destination = Hud.Instance.stageTimer.transform.position;

            var points = new Vector3[] {
				from,
				from + 150 * Vector3.up - 10 * Vector3.right,
				from + 100 * Vector3.up - 25 * Vector3.right,
				from + 100 * Vector3.up - 50 * Vector3.right,
				destination,
			};

            e.Play(points, EasingType.Linear, false, false, Current.Rand.RangeFloat(0.75f, 1.0f), 0.5f,
			() => {
                Current.Logic.AddCoinElixir(amount);
            });

            e.PlayBoing(0.5f, 2.0f);
            AudioUtils.FireCustomEvent("ElixirRecovery");
        }

        static GameObject FlyingElixirPrefab;
        static GameObject FlyingCoinElixirPrefab;
        static GameObject FlyingPoisonElixirPrefab;

		public void AddCoins(int coinDelta, Vector3 from, int maxElement = 50)
		{
            from.z = UIDepthDefinition.StageElements;
            if (coinDelta <= maxElement)
            {
                UIFlyingCoin.CreateCoins(from, coinDelta, true);
            }
            else
            {
                UIFlyingCoin.CreateCoins(from, maxElement, true);
                UIFlyingCoin.CreateCoin(from, coinDelta - maxElement);
            }
        }

        public void AddMonsterAbsorbCoins(int coinDelta, Vector3 from, StageMonster target) {
            from.z = UIDepthDefinition.StageElements;
        }

        public bool HasPendingElements() {
			for (int i = 0; i < Elements.Count; i++) {
				StageElement se = Elements[i];
				if ( se.PersistOnStageDone ) continue;
				return true;
			}
			return false;
		}

        public bool HasPendingGameChanger()
        {
			for (int i = 0; i < Elements.Count; ++i) {
				StageElement se = Elements[i];
				if (se.WaitBeforeGameOver)
					return true;
			}

            for (int i = 0; i < Heroes.Count; i++)
            {
                StageHero hero = Heroes[i];
                if (!hero.IsIdle) {
                    return true;
                }
            }

			return false;
		}

		public bool HeroesAllIdle()
		{
		    for (int i = 0; i < Heroes.Count; i++)
		    {
			    if (!Heroes[i].IsIdle) return false;
		    }
			return true;
		}

		public StageElement AddElement(GameObject prefab, Vector3 position, params object[] args)
		{
            if (null == Elements) return null;
			StageElement mElement = ObjectPool.Instance.SpawnObject(prefab, position, null, null).GetComponent<StageElement>();
			if (null == mElement)
				return null;
            mElement.Initialize(args);
			Elements.Add(mElement);
			return mElement;
		}

		public Skill CreateBlockSkill(eSkillId skill_id, int lv)
		{
			for ( int i = 0; i < BlockSkills.Count; ++i )
			{
				Skill s = BlockSkills[i];
				if (s.Props.Id == skill_id && s.Level == lv)
					return s;
			}
			
			Skill skill = Skill.Create(skill_id, lv, true, true);
			BlockSkills.Add(skill);
			return skill;
		}

		public void CancelAllSkills()
		{
			if (SkillBar.Skill.IsActive) SkillBar.Skill.ForceDeactivate();
            if (FriendSkill != null && FriendSkill.IsActive) FriendSkill.ForceDeactivate();
			for ( int i = 0; i < BlockSkills.Count; ++i )
				if (BlockSkills[i].IsActive) BlockSkills[i].ForceDeactivate();
		}

        public void RemoveHero(StageHero hero) {
            if (null == hero)
                return;
            Heroes.Remove(hero);
            CharacterPool.Instance.FreeHero(hero);
        }

		public void AddMonster(Slot slot, StageMonster monster, bool addToWave = false, bool allowHudHealthbar = false)
		{
			monster.Initialize(slot);
			
			monster.SetActive(true);
            if (IsMultiplayer) {
                monster.SpawnFromPositionToPosition(MultiplayerWaveProgressBar.Instance.GetMonsterPositionAt(CurrentMonsterWaveIndex), monster.CachedTransform.position);
            } else {
                monster.Spawn(Current.Monsters.Count);
            }
            Logic.OnMonsterSpawned(monster);
            
			if (allowHudHealthbar && (monster.isBoss || monster.IsMidBoss) )
			{
				monster.healthBar.enabled = false;
				Hud.Instance.healthBar.enabled = true;
                Hud.Instance.healthBar.Initialize(monster.Health, false, 0, monster.ElementType);
				monster.HealthBarInterface = Hud.Instance.healthBar;
                Hud.Instance.healthBar.animateScale = false;
			}
			else
			{
				monster.healthBar.enabled = true;
				Hud.Instance.healthBar.enabled = false;
				monster.HealthBarInterface = monster.healthBar;
			}
            
			Monsters.Add(monster);
            if (addToWave)
            {
                int monsterWaveIndex = Mathf.Clamp(CurrentMonsterWaveIndex, 0, MonsterWaves.Count - 1);
                MonsterWave monsterWave = this.MonsterWaves[monsterWaveIndex];
                monsterWave.Monsters.Add(monster);
            }
		}

        public void DiscardMonster(StageMonster monster, Vector3 vecEndPos)
        {
            if (monster.isBoss) return;
            Slot slot = this.Board.GetSlot(HexUtils.WorldToHex(vecEndPos));
            monster.Initialize(slot);
            if(slot == null)
                monster.BlockSpawnPosition = vecEndPos;
            
            monster.SetActive(true);
            
            monster.healthBar.enabled = false;
            monster.HealthBarInterface = monster.healthBar;
            monster.SpawnDiscard(Current.Monsters.Count);
            
            Vector3 v = Hud.Instance.GetWaveLineUp().PrimeForDequeue(monster);
            monster.BlockSpawnPosition = v;
            
            MonstersToDiscard.Add(monster);
        }

		public void IncrementElementHeroAttackCount(eElementTypeId element, CharacterRole role)
		{
			ElementHeroAttackCount[(int)element, (int)role]++;
		}

        public void IncrementFriendHeroAttackCount(CharacterRole role)
        {
            FriendHeroAttackCount[(int)role]++;
        }

		public int GetAllMonsterCount()
        {
			if (Current.MonsterWaves == null) return 0;
			int count = 0;
			for (int i = 0; i < MonsterWaves.Count; i++)
			{
				var monsterWave = MonsterWaves[i];
                count += monsterWave.Monsters.Count;
			}
			return count;
		}

        public bool IsFinalWave()
        {
            return CurrentMonsterWaveIndex == MonsterWaves.Count - 1;
        }

		public int GetCollectedCount() {
			int collectedCount = 0;
			for (int i = 0; i < Monsters.Count; i++) {
				StageMonster sm = Monsters[i];
				if (sm.IsDead && sm.IsCollected) ++collectedCount;
			}
			return collectedCount;
		}

		public int GetReadyToCollectCount() {
			int readyCount = 0;
			for (int i = 0; i < Monsters.Count; i++) {
				StageMonster sm = Monsters[i];
				if (sm.IsDead && !sm.IsCollected) ++readyCount;
			}
			return readyCount;
		}

		public int GetMonsterCount(bool alive)
		{
			if (MonsterWaves == null) return 0;
			int monsterCount = 0;
			for (int i = 0; i < MonsterWaves.Count; i++)
			{
				var monsterWave = MonsterWaves[i];
				for (int j = 0; j < monsterWave.Monsters.Count; j++)
				{
					StageMonster sm = monsterWave.Monsters[j];
					if ((alive && !sm.IsDead) || (!alive && sm.IsDead))
						++monsterCount;
				}
			}
			return monsterCount;
		}
		
        public void SetMonsterWave(int waveIndex)
        {
            if (waveIndex >= MonsterWaves.Count) return;
            
            for (int i = 0; i < Monsters.Count; i++)
            {
                StageMonster toShutdown = Monsters[i];
                toShutdown.Shutdown();
            }
            Monsters.Clear();
            
            MonsterWave waveToSet = MonsterWaves[waveIndex];
            
			StageMonster tmpMonster = null;

            for (int i = 0; i < waveToSet.Monsters.Count; i++)
            {
                tmpMonster = waveToSet.Monsters[i];
                int slotIndex = waveToSet.SlotIndices[i];
                Slot slot = (slotIndex >= 0) ? this.Board.Slots[slotIndex] : null;
				AddMonster(slot, tmpMonster, false, true);
            }

			// Notify last monster added.
			if( Current.IsFinalWave() )
			{
				if (!Current.Rules.IsSecretStage() && tmpMonster.IsLeader)
					tmpMonster.BeforeActivateInBoard += () => { Logic.OnTargetLastMonster(tmpMonster); };
			}
        }

        public void DiscardMonsterWave(int iWaveIndex ,Vector3 vecEndPos)
        {
            if (iWaveIndex >= MonsterWaves.Count) return;
            
            MonsterWave waveToDiscard = MonsterWaves[iWaveIndex];
            
            StageMonster tmpMonster = null;

            for (int i = 0; i < waveToDiscard.Monsters.Count; i++)
            {
                tmpMonster = waveToDiscard.Monsters[i];
                
                DiscardMonster(tmpMonster,vecEndPos);
            }
        }

		public static void SwapStage(Stage fromStage, Stage toStage)
		{
            PendingStage = toStage;
		}

        public static void CopyStageState(Stage fromStage, Stage toStage) {
            toStage.Rand = fromStage.Rand;
            toStage.Score = fromStage.Score;
            toStage.HighestSnipeComboCount = fromStage.HighestSnipeComboCount;
            toStage.Coins = fromStage.Coins;
            toStage.StarStickCount = fromStage.StarStickCount;
            toStage.GotTreasureBox = fromStage.GotTreasureBox;
            toStage.ElementHeroAttackCount = fromStage.ElementHeroAttackCount;
            toStage.FriendHeroAttackCount = fromStage.FriendHeroAttackCount;
            toStage.AllBlocksClearedCount = fromStage.AllBlocksClearedCount;
            toStage.TotalBlocksCleared = fromStage.TotalBlocksCleared;
            toStage.TotalBlocksDropped = fromStage.TotalBlocksDropped;
            toStage.SkillBar = fromStage.SkillBar;
            toStage.BlockSkills = fromStage.BlockSkills;
            toStage.LeaderAbility = fromStage.LeaderAbility;
            toStage.Logic = fromStage.Logic;
            toStage.Logic.DropBlocks.Clear();
            toStage.Logic.AddDropBlock(BlockType.BTY_HERO, fromStage.MyBlockId);
            toStage.Logic.AddDropBlock(BlockType.BTY_HERO, BlockId.BBS_FRIEND);
            FillDropBlocks(toStage);
			toStage.Progression = fromStage.Progression;
            toStage.Properties.StarstickUnlock = fromStage.Properties.StarstickUnlock;
            toStage.UFORemovedCount = fromStage.UFORemovedCount;
            toStage.UFOSpawnedCount = fromStage.UFOSpawnedCount;
            toStage.MissionManager = fromStage.MissionManager;
            toStage.PlayerStageHistory = fromStage.PlayerStageHistory;
		}

		public static Stage Create(eStageId id)
		{
            if (null == FlyingElixirPrefab) {
                FlyingElixirPrefab = Resources.Load("UI/Stage/FlyingElixir") as GameObject;
            }

            if (null == FlyingCoinElixirPrefab)
            {
                FlyingCoinElixirPrefab = Resources.Load("UI/Stage/FlyingCoinElixir") as GameObject;
            }

            if (null == FlyingPoisonElixirPrefab)
            {
                FlyingPoisonElixirPrefab = Resources.Load("UI/Stage/FlyingPoisonElixir") as GameObject;
            }

            //Load the Custom Background Sprite for this world.
            var stageBgSpritePath = "SlotBaseTiles/" + id;
            var bgSprite = Resources.Load<Sprite>(stageBgSpritePath);
            if (bgSprite != null) {
                BoardConfig.Instance.slotTemplate.visual.bg.sprite = bgSprite;
            }

            Stage mStage = new Stage();
			Current = mStage;
            mStage.IsEnabled = true;

			mStage.Heroes = new List<StageHero>();
			mStage.Monsters = new List<StageMonster>();
            mStage.Elements = new List<StageElement>();
            mStage.StageSpecificElements = new List<StageElement>();
            mStage.MultiplayerFriends = new List<StageFriendPic>();
			mStage.MonstersToDiscard = new List<StageMonster>();
			mStage.ElementHeroAttackCount = new int[6, 2];
			mStage.FriendHeroAttackCount = new int[2];
            mStage.CurrentMonsterWaveIndex = 0;
            mStage.BlockSkills = new List<Skill>();
            mStage.MultiplayerBossDefeated = false;
            mStage.FeverTime = new FeverTime();

            mStage.Resource = GameData.Instance.StageData.FindStage(id);
			mStage.Progression = PlayerHelper.GetStageDto(mStage.Resource.Id, Player.Instance.UserState.Progression);

			mStage.Rand = new SimulationRandom();

            int starStickLevel = FindMonsterStarStickLevel(mStage.Progression);
            mStage.Setup = mStage.Resource.GetSetup(starStickLevel);
            mStage.Properties = mStage.Resource.GetProperties(starStickLevel);
			mStage.State = StageState.Intro;

            mStage.MaxBlockCount = 128;
            mStage.MaxLuckyBlocks = 1;
		    mStage.GotLeaderFlag = false;

			BoardConfig conf = BoardConfig.Instance;
			mStage.Board = new Board();
            mStage.Board.Initialize(conf.boardAnchor, conf.blocksAnchor, conf.slotsAnchor);
            
            mStage.StarStickCount = 0;

            mStage.IsMultiplayer = World.IsMultiplayer;

            initializeStage[mStage.Resource.Type](mStage);
            
            SetupSlots(mStage);

            InitTreasureBoxManager(mStage);

            mStage.PlayerStageHistory = new PlayerStageHistory();
            mStage.PlayerStageHistory.Initialize();

            mStage.MissionManager = new UnlockManager();
            MissionDto mission = Player.Instance.UserState.Dto.Mission;
            if (mission != null && mStage.Resource.Type != eStageTypeId.STY_BONUS) {
                mStage.MissionManager.AddCondition(mission.unlockReqType, mission.unlockValues);
            }

            InitGimmick(mStage);

            mStage.GooManager = new MonsterGooManager();
            mStage.GooManager.Initialize();
            
			mStage.Board.BoardIdleEvent += HandleBoardIdle;
            mStage.IsPreCandyEvent = (CandyEventManager.Instance != null) ? CandyEventManager.Instance.isPreCandyEvent : false;
            mStage.IsCandyEvent = mStage.Resource.Type == eStageTypeId.STY_CANDY_EVENT;
            mStage.CandyDropProbability = (CandyEventManager.Instance != null) ? CandyEventManager.Instance.CandyDropProbability : (int)GameDefinitions.DEF_CANDY_DROP_PROBABILITY;

            var playerDto = Player.Instance.UserState.Dto;
            mStage.Board.EnableCharge = PlayerHelper.HasUnlockedCharge(playerDto, GameData.Instance.CharacterData, GameData.Instance.SkillData);
            return mStage;
		}
        
        public static void HandleBoardIdle() {
        }

		/// <summary>
		/// Useful when we already have a normal stage created and we want to create a new
		/// stage from that current stage state.
		/// </summary>
		public static Stage CreateSecretStage(Stage fromStage, eStageId secretStageId, bool forcePlayTimerCountdown = true)
		{
            if (fromStage.ToStage != null) return fromStage.ToStage;

            fromStage.SkillBar.Skill.SetSkillLock(true, Skill.SkillLockSource.SecretStage);

			Stage toStage = new Stage();
			Current = toStage;
			fromStage.ToStage = toStage;
			toStage.FromStage = fromStage;
			toStage.ForcePlayTimerCountdown = forcePlayTimerCountdown;

			toStage.MyBlockId = fromStage.MyBlockId;
			toStage.MyBlockMainCharId = fromStage.MyBlockMainCharId;
			toStage.MyBlockMainLevel = fromStage.MyBlockMainLevel;
			toStage.MyBlockElement = fromStage.MyBlockElement;

			toStage.Board = new Board();
			toStage.Heroes = new List<StageHero>();
			toStage.Monsters = new List<StageMonster>();
			toStage.MonstersToDiscard = new List<StageMonster>();
            toStage.MultiplayerFriends = new List<StageFriendPic>();
			toStage.Elements = new List<StageElement>();
			toStage.StageSpecificElements = new List<StageElement>();
            toStage.GooManager = new MonsterGooManager();
            toStage.FeverTime = new FeverTime();

            toStage.Resource = GameData.Instance.StageData.FindStage(secretStageId);
            int starStickLevel = FindMonsterStarStickLevel(fromStage.Progression);
            toStage.Setup = toStage.Resource.GetSetup(starStickLevel);
            toStage.Properties = toStage.Resource.GetProperties(starStickLevel);
			toStage.CurrentMonsterWaveIndex = 0;
			toStage.State = StageState.Intro;
			toStage.MaxBlockCount = 128;
			toStage.MaxLuckyBlocks = 1;

			BoardConfig boardConf = BoardConfig.Instance;
			boardConf.boardAnchor2.gameObject.SetActive(false);
			BlockPool.Instance.blocksParentTransform = boardConf.blocksAnchor2;
			toStage.Board = new Board();
            toStage.Board.Initialize(boardConf.boardAnchor2, boardConf.blocksAnchor2, boardConf.slotsAnchor2);
            
            toStage.Rules = new SecretStageRules();

            CopyStageState(fromStage, toStage);
			toStage.Logic.OnSwapStage(fromStage, toStage);

            toStage.GooManager.Initialize();
            LoadMonsters(toStage);
            SetupSlots(toStage);

			InitTreasureBoxManager(toStage);
            
            InitGimmick(toStage, true);//create new

			Current = fromStage;
			BlockPool.Instance.blocksParentTransform = boardConf.blocksAnchor;

			// Toggle background sprites
			toStage.SetToSecretStageBackground(true);
			toStage.Logic.OnSwapStage(toStage, fromStage);

			return toStage;
		}

        /// <summary>
        /// Add gimmick score
        /// </summary>
        /// <param name="id"></param>
        public void AddGimmickScore(eGimmickId id)
        {
            if (Current.Resource.GetGimmickNumber(id) != default(int))
            {
                StageGimmick gimmick = null;
                if (GameData.Instance.StageData.GetGimmick(id, out gimmick))
                {
                    Logic.AddScoreSecret(gimmick.Score, StageScore.eScoreSource.GimmickGet);
                }
            }
        }

        public void OnMonsterCollected(StageMonster monster, bool elementalAttack) {
            Logic.OnMonsterCollected(monster, elementalAttack);
        }
        public void OnMonsterKilled(StageMonster monster, StageCharacter attacker, bool elementalAttack, DamageMetadata meta) {
            Logic.OnMonsterKilled(monster, attacker, elementalAttack, meta);
        }
        public void OnMonsterRevived(StageMonster monster) {
            Logic.OnMonsterRevived(monster);
        }
        public void OnUFORemoved(StageUFO ufo) {
            this.UFORemovedCount += 1;
            Logic.OnUFORemoved(ufo);
        }
        public int UFORemovedCount;
        public int UFOSpawnedCount;
        
        public int GetDyingMonstersCount() {
            int count = 0;
            for (int i = 0; i < Elements.Count; ++i) {
                if (Elements[i].IsDeadMonster()) ++count;
            }
            return count;
        }
		
		// first tick of an inactive stage is expected to perform a flip and set the stage as active
		public static void ActivatePendingStage()
		{
            if (PendingStage == null || Current.Pause) return;

			Stage fromStage = Current;
            Stage toStage = PendingStage;
            PendingStage = null;
            Current.SkillBar.Skill.SetSkillLock(toStage.Rules.IsSecretStage(), Skill.SkillLockSource.SecretStage);

            BlockPool.Instance.blocksParentTransform = toStage.Board.blocksAnchor;
			fromStage.Enable(false);

            CopyStageState(fromStage, toStage);

            fromStage.CleanupElements(true);
            fromStage.Board.OnSwapStage();
            SwapStageElements(fromStage, toStage);
            
            Current = toStage;

            // Force play timer countdown to start.
            bool isSecretStage = toStage.Rules.IsSecretStage();
            if ( isSecretStage )
            {
                toStage.PlayTimer.Set(toStage.Properties.Duration, toStage.Properties.StartTime);
            }

            // Copy remain time of from stage.
            if( toStage.UseFromStageTimeLeft )
            {
                toStage.PlayTimer.Set(fromStage.PlayTimer.Duration);
                toStage.PlayTimer.Update(fromStage.PlayTimer.Duration - fromStage.PlayTimer.TimeLeft);
            }

            toStage.Logic.OnSwapStage(fromStage, toStage);

            // Start the gameplay here, OnSwapStage() called above will not start gameplay.
            if (isSecretStage)
            {
                toStage.Logic.OnStageStart();
            }

            toStage.Enable(true);
            Hud.Instance.stageTimer.OnTimeChanged(0);
			if (fromStage.Rules.IsSecretStage())
			{
				fromStage.GooManager.Shutdown();
			}
			
			// Toggle background sprites
			toStage.SetToSecretStageBackground(toStage.Rules.IsSecretStage());

            InputManager.Instance.Enabled = true;
		}

        public void SpawnComboScoreElement(StageScore.Record accumulatedScore)
        {
            if (accumulatedScore.score == 0) return;
            
            var record = Logic.StageScore.RequestRecord();
            record.Clear();
            record.Append(accumulatedScore);
            accumulatedScore.Clear();
            
            UIFlyingScore.Create(record, Hud.Instance.ComboFeedbackShared.transform.position, Hud.Instance.scoreLabel.transform.position);
        }

		public void SpawnScoreElement(StageScore.Record record, Vector3 position, Transform parent = null)
		{
			if (record.score == 0) return;

            if (record.from == StageScore.eScoreSource.JuiceBonus)
            {
                UIFlyingScore.Create(record, position, Hud.Instance.scoreLabel.transform.position);
            }
            else
            {
                Logic.AddScore(record);
            }
        }

        public UIStageElementAnim SpawnMultijetFeedback(StageScore.Record record, Vector3 position, int multiJetCount)
        {
            UIStageElementAnim multijetElement = Current.AddElement(BoardVfx.Instance.multiJetScreenFX, position) as UIStageElementAnim;
            UIMultiColorJet multiColorJet = multijetElement.anim.GetComponent<UIMultiColorJet>();
            multiColorJet.SetValue(multiJetCount);
            multijetElement.Play(string.Empty, 0f, () =>
            {
                SpawnScoreElement(record, position);
            });
            return multijetElement;
        }

		public void SpawnMonsterFlyingItem(BlockType blockType, BlockId rewardId, Vector3 position, int blockCount, int extraBomb, BlockId extraBombId)
		{
			Block blockBomb = Logic.CreateBomb(blockType, rewardId);
			ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombAppear, position - Vector3.forward * 20);
            
            float jetDelay = 0.2f;
            
            if (blockType == BlockType.BTY_LUCKY)
            {
                ObjectPool.Instance.SpawnObject(Hud.Instance.LuckySprite, position - Vector3.forward * 10);
                jetDelay = 0.8f;
            }
            
            float height = UnityEngine.Random.Range(0f, 200f);
            UIFlyingMonsterItem.Create(position, position, Vector3.up * height, 1.5f, jetDelay, blockBomb);
			
			for (int i = 0; i < extraBomb; ++i)
			{
				blockBomb = Logic.CreateBomb(blockType, extraBombId);
				height = UnityEngine.Random.Range(0f, 200f);
				UIFlyingMonsterItem.Create(position, position, Vector3.up * height, 1.5f, jetDelay, blockBomb);
			}
        }

        public void SpawnCoinBombFeedback(BlockType blockType, BlockId rewardId, Vector3 position, int blockCount, int extraBomb, BlockId extraBombId)
        {
            if (State != StageState.Play) return;

            UIManyJet manyJet = Current.AddElement(BoardVfx.Instance.coinBombReward.gameObject, position) as UIManyJet;
            manyJet.SetValue(blockCount);
            manyJet.Play(string.Empty, 1.4f, () =>
            {
                SpawnMonsterFlyingItem(blockType, rewardId, position, blockCount, extraBomb, extraBombId);
            });
        }

        public void AbortMultijetFeedback(UIStageElementAnim multijetElement) {
            multijetElement.Terminate();
        }

        public UIFlyingLeaderFlag SpawnLeaderFlag(Vector3 from) {
            return UIFlyingLeaderFlag.Create(from);
        }
        
        public void SetToSecretStageBackground(bool isSecret)
        {
            Hud.Instance.StageBackground.SetActive(!isSecret);
		}

        public bool ContainsCoreElement(HexCoord hc) {
            for (int i = 0; i < Elements.Count; i++) {
                var e = Elements[i];
                if (e == null || e.CachedTransform == null || !e.IsStage3CoreItem()) continue;
                var ehc = HexUtils.WorldToHex(e.CachedTransform.position);
                if (ehc == hc) return true;
            }
            return false;
        }

        /// <summary>
        /// Check if the player has played and cleared the current Stage at least once.
        /// </summary>
        /// <returns>True if the player has played and cleared the current stage at least once.</returns>
        public static bool ClearedCurrentStageBefore() {
            var stageDto = PlayerHelper.GetStageDto(Current.Resource.Id, Player.Instance.UserState.Progression);
            return stageDto == null ? false : stageDto.AllClearCount > 0;
        }

        public void HideAllStageElements(bool hide) {
            for (int i = 0; i < Elements.Count; ++i) {
                Elements[i].gameObject.SetActive(!hide);
            }
        }

        public void HideAllStageMonsters(bool hide, bool filterDeadMonster) {
            for (int i = 0; i < Monsters.Count; ++i) {
                if ( filterDeadMonster && Monsters[i].IsCollected ) continue;
                Monsters[i].gameObject.SetActive(!hide);
            }
        }



        public void SetAllMonstersMoveEnabled(bool is_enabled) {
            for (int i = 0; i < Monsters.Count; ++i)
            {
                StageMonster sm = Monsters[i];
                if (sm != null && !sm.IsDead)
                {
                    sm.MovementDisabled = !is_enabled;
                    sm.SetMovementActive(is_enabled);
                }
            }
        }

        public bool CanActivateSkill() {
            if ( SkillBar.Skill != null )
            {
                if ( SkillBar.Skill.IsActive || SkillBar.Skill.IsLocked() )
                    return false;
            }

            for ( int i = 0; i < BlockSkills.Count; ++i )
            {
                Skill skill = BlockSkills[i];
                if ( skill != null && skill.IsActive )
                    return false;
            }

            if ( LeaderAbility.Skill != null && LeaderAbility.Skill.IsActive )
                return false;

            if ( !Hud.Instance.myBlockGroup.IsIdle() )
                return false;

            if (Hud.Instance.skillBar.isAnimatingProgress)
                return false;

            return true;
        }

        private static void InitializeNormalStage(Stage stage)
        {
            stage.Rules = new NormalStageRules();

            stage.ForcePlayTimerCountdown = true;

            var logicProc = new StageLogic();
            stage.Logic = logicProc;
            LoadHeroes(stage);
            logicProc.Initialize(stage);

            SetupMyBlockId(stage);
            logicProc.AddDropBlock(BlockType.BTY_HERO, stage.MyBlockId);
            logicProc.AddDropBlock(BlockType.BTY_HERO, BlockId.BBS_FRIEND);
            FillDropBlocks(stage);

            LoadMonsters(stage);
        }

        private static void SwapStageElements(Stage fromStage, Stage toStage)
        {
            fromStage.StageSpecificElements.Clear();
            for (int i = 0; i < fromStage.Elements.Count; ++i)
            {
                var e = fromStage.Elements[i];
                fromStage.StageSpecificElements.Add(e);
                e.gameObject.SetActive(false);
            }
            fromStage.Elements.Clear();

            toStage.Elements.AddRange(toStage.StageSpecificElements);
            toStage.Elements.AddRange(fromStage.Elements);
            toStage.StageSpecificElements.Clear();
        }

        private static void FillMultiplayerGameplayerBlocks(Stage stage)
        {
            StageLogic logicProc = stage.Logic;
            int fillCount = stage.Properties.MaxBlockIds - logicProc.DropBlocks.Count;
            List<NetworkPlayer> playerList = MultiplayerManager.Instance.GamePlayers;
            int fillPlayersElements = playerList.Count - 1;

            MultiplayerManager.Instance.DebugPrintNetworkPlayer(playerList);
            for (int retryCount = 30; fillCount > 0 && fillPlayersElements > 0 && retryCount > 0; retryCount--)
            {
                for (int i = 0; i < playerList.Count; i++)
                {
                    eElementTypeId elementType = GameData.Instance.CharacterData.GetCharacterElementType(playerList[i].PlayerDto.MainHero.Id);
                    var blockId = StageLogic.GetBlockIdFromElement(elementType);
                    if (blockId == BlockId.NULL)
                        continue;

                    if (logicProc.DropBlocks.Find((b) => (b.Id == blockId)) != null)
                        continue;

                    logicProc.AddDropBlock(BlockType.BTY_HERO, blockId);
                    fillCount--;
                    fillPlayersElements--;
                    break; 
                }
            }
        }

        private static void FillDropBlocks(Stage stage)
        {
            StageLogic logicProc = stage.Logic;
            int fillCount = stage.Properties.MaxBlockIds - logicProc.DropBlocks.Count;
            int i = 0;
            while (fillCount > 0)
            {
                if (i >= stage.Properties.BlockIdPriorityList.Count)
                {
                    fillCount--;
                    continue;
                }

                BlockId blockId = stage.Properties.BlockIdPriorityList[i++];
                if (logicProc.DropBlocks.Find((b) => (b.Id == blockId)) != null)
                    continue;

                logicProc.AddDropBlock(BlockType.BTY_HERO, blockId);
                fillCount--;
            }
            logicProc.InitializeFixedRandomBlocks();
        }

        private static void InitializeBossStage(Stage stage)
        {
            stage.Rules = new NormalStageRules();
            stage.ForcePlayTimerCountdown = true;

            var logicProc = new StageLogic();
            stage.Logic = logicProc;
            LoadHeroes(stage);
            logicProc.Initialize(stage);

            SetupMyBlockId(stage);
            logicProc.AddDropBlock(BlockType.BTY_HERO, stage.MyBlockId);
            logicProc.AddDropBlock(BlockType.BTY_HERO, BlockId.BBS_FRIEND);
            FillDropBlocks(stage);
            LoadMonsters(stage);
        }

        private static void InitializeBonusStage(Stage stage)
        {
            stage.ForcePlayTimerCountdown = true;
            stage.Rules = new BonusStageRules();

            StageLogic logicProc = new StageLogic();
            stage.Logic = logicProc;
            LoadHeroes(stage);
            logicProc.Initialize(stage);
            for (int i = 0; i < stage.Properties.MaxBlockIds; i++)
            {
                BlockId blockId = stage.Properties.BlockIdPriorityList[i];
                if (blockId == BlockId.BBS_FRIEND) continue;
                logicProc.AddDropBlock(BlockType.BTY_HERO, blockId);
            }
            
            stage.MyBlockId = BlockId.NULL;

            stage.LeaderAbility = new LeaderAbility();
        }

        private static void InitializeRaceStage(Stage stage)
        {
            InitializeNormalStage(stage);
        }

        private static void InitializeEventStage(Stage stage)
        {
            InitializeNormalStage(stage);
        }

        private static void InitializeMultiplayerStage(Stage stage)
        {
            stage.IsMultiplayer = true;
            stage.Rules = new MultiplayerStageRules();
            stage.ForcePlayTimerCountdown = true;

            var logicProc = new StageLogic();
            stage.Logic = logicProc;
            logicProc.Initialize(stage);
            LoadHeroesForMultiplayerStage(stage);

            SetupMyBlockId(stage);
            logicProc.AddDropBlock(BlockType.BTY_HERO, stage.MyBlockId);
            FillMultiplayerGameplayerBlocks(stage);
            FillDropBlocks(stage);

            LoadMonsters(stage);
        }

		private static void SetupMyBlockId(Stage stage)
		{
			stage.MyBlockId = BlockId.NULL;
			
			var sortedHeroes = Player.Instance.UserState.GetLunchBoxItems();
            var dominantElement = sortedHeroes[0].Element;
            stage.MyBlockElement = dominantElement;
			
			var characterTemplate = CharacterPool.Instance.GetHeroTemplate(StageUtils.elementToBlockIdMap[dominantElement], CharacterRole.Main);
			if (null == characterTemplate)
				return;

			var myBlockMainCharId = characterTemplate.characterId;
			if (myBlockMainCharId == eCharacterId.NULL)
				return;

			stage.MyBlockId = StageUtils.elementToBlockIdMap[dominantElement];
			stage.MyBlockMainCharId = characterTemplate.characterId;
			stage.MyBlockMainLevel = characterTemplate.level;

            Skill toSkill = Skill.Create(characterTemplate.CharProps.skillId, characterTemplate.skillLevel, true, false);
			stage.SkillBar = new SkillBar(toSkill);
            
			stage.LeaderAbility = new LeaderAbility();
            stage.LeaderAbility.Init(characterTemplate.CharProps.leaderSkillId, characterTemplate.skillLevel);
		}

		private static void LoadHeroesForMultiplayerStage(Stage stage)
		{
			//load blocks.

			MultiplayerManager.Instance.DebugPrintNetworkPlayer(MultiplayerManager.Instance.GamePlayers);
			
			var pool = CharacterPool.Instance;
			var lbList = Player.Instance.UserState.StageLunchBoxItems;
			
			for (var i = 0; i < lbList.Count; i++)
			{
				var lunchBoxItem = lbList[i];
				{
					//try to find the NetworkPlayer with the same element
					NetworkPlayer toUse = null;
					for (int j = 0; j < MultiplayerManager.Instance.GamePlayers.Count; j++)
					{
                        CharacterProperties charProps = GameData.Instance.CharacterData.GetProperties(MultiplayerManager.Instance.GamePlayers[j].PlayerDto.MainHero.Id);
                        if (charProps.elementType == lunchBoxItem.Element)
						{
							toUse = MultiplayerManager.Instance.GamePlayers[j];
							break;
						}
					}
					
					//if not found - fallback and use the player's.
					if (toUse == null)
					{
						pool.LoadHeroTemplate(CharacterRole.Main, lunchBoxItem.Main.Id, lunchBoxItem.Main.Dto.Level, lunchBoxItem.Main.Dto.SkillLevel);
						pool.LoadHeroTemplate(CharacterRole.Sub, lunchBoxItem.Sub.Id, lunchBoxItem.Sub.Dto.Level, lunchBoxItem.Sub.Dto.SkillLevel);
					}
					else
					{
						pool.LoadHeroTemplate(CharacterRole.Main, toUse.PlayerDto.MainHero.Id, toUse.PlayerDto.MainHero.Level, toUse.PlayerDto.MainHero.SkillLevel);
						pool.LoadHeroTemplate(CharacterRole.Sub, toUse.PlayerDto.SubHero.Id, toUse.PlayerDto.SubHero.Level, toUse.PlayerDto.SubHero.SkillLevel);
					}
				}
			}

			LoadFriendBlockTemplate(stage);
        }

        private static void LoadHeroes(Stage stage) {
			var pool = CharacterPool.Instance;
            var lbList = Player.Instance.UserState.StageLunchBoxItems;

            if (stage.Resource.Id == eStageId.SBS_AREA01_TUTORIAL_STAGE01)
            {
                lbList = LoadTutorialLunchbox();
            }
            
			for (int i = 0; i < lbList.Count; ++i) {
				var lbi = lbList[i];
				pool.LoadHeroTemplate(CharacterRole.Main, lbi.Main.Id, lbi.Main.Dto.Level, lbi.Main.Dto.SkillLevel);
                pool.LoadHeroTemplate(CharacterRole.Sub, lbi.Sub.Id, lbi.Sub.Dto.Level, lbi.Sub.Dto.SkillLevel);
            }

			LoadFriendBlockTemplate(stage);
		}

		private static void LoadMonsters(Stage stage)
		{
			stage.MonsterWaves = new List<MonsterWave>();
            List<StageMonsterWaveResource> mwList = stage.Setup.MonsterWaves;
			if( mwList.Count == 0 ) return;

			for( int i = 0; i < mwList.Count; i++ ) {
				StageMonsterWaveResource mw = mwList[i];

				MonsterWave monsterWave = new MonsterWave();
				stage.MonsterWaves.Add(monsterWave);

				for( int j = 0; j < mw.Monsters.Count; j++ ) {
					StageCharacterResource monsterResource = mw.Monsters[j];
					StageMonster monster = LoadMonster(stage, monsterResource);
                    monster.StartingWaveIndex = i;
					monsterWave.Monsters.Add(monster);
					monsterWave.SlotIndices.Add(monsterResource.SlotIndex);
				}
			}
		}

		private static StageMonster LoadMonster(Stage stage, StageCharacterResource monsterResource)
		{
			StageMonster mMonseter = CharacterPool.Instance.AllocateMonster(monsterResource.Id,
				monsterResource.Level, monsterResource.SkillLevel, monsterResource.IsBoss);
			mMonseter.StartingSlotIndex = monsterResource.SlotIndex;
            mMonseter.Radius = monsterResource.Radius;
			return mMonseter;
		}
       
        private static List<LunchBoxItem> LoadTutorialLunchbox() {
            
            List<LunchBoxItem> lbList = new List<LunchBoxItem>();
            for (int i = 0; i < 5; i++) {
                LunchBoxItem item = new LunchBoxItem();
                
                switch (i) {
                case 0:
                    item.Main = new Character( eCharacterId.CBS_CHAR_FOOD_HERO_001 );
                    break;
                case 1:
                    item.Main = new Character( eCharacterId.CBS_CHAR_FOOD_HERO_004 );
                    break;
                case 2:
                    item.Main = new Character( eCharacterId.CBS_CHAR_FOOD_HERO_010 );
                    break;
                case 3:
                    item.Main = new Character( eCharacterId.CBS_CHAR_FOOD_HERO_016 );
                    break;
                case 4:
                    item.Main = new Character( eCharacterId.CBS_CHAR_FOOD_HERO_026 );
                    break;
                }
                item.Main.Dto = new CharacterDto();
                item.Main.Dto.SkillLevel = 1;
                
                item.Sub = new Character( eCharacterId.NULL );
                item.Sub.Dto = new CharacterDto();
                
                lbList.Add( item );
            }
            return lbList;
        }

		public static int FindMonsterStarStickLevel(ProgressionStageDto progression)
		{
			if (progression == null || progression.AllClearCount <= 0 || !progression.TreasureChest)
			{
				return 0;
			}

			return progression.StarStickCount;
		}

        static void LoadFriendBlockTemplate(Stage stage)
        {
            //find out how many friends (maybe none) are equipped from the player
            eCharacterId mainFriendBlockId = Friends.DefaultMainFriendBlock.Id;
            int mainFriendBlockLevel = Friends.DefaultMainFriendBlock.Level;
            int mainFriendBlockSkillLevel = Friends.DefaultMainFriendBlock.SkillLevel;

            eCharacterId subFriendBlockId = Friends.DefaultSubFriendBlock.Id;
            int subFriendBlockLevel = Friends.DefaultSubFriendBlock.Level;
            int subFriendBlockSkillLevel = Friends.DefaultSubFriendBlock.SkillLevel;

            if (Friends.HasFriendBlock) {

                CharacterDto mainCharacterDto = Friends.SelectedFriendBlock.Dto.MainCharacter;
                CharacterDto subCharacterDto = Friends.SelectedFriendBlock.Dto.SubCharacter;

                if (mainCharacterDto != null &&
                    mainCharacterDto.Id != eCharacterId.NULL)
                {
                    mainFriendBlockId = mainCharacterDto.Id;
                    mainFriendBlockLevel = mainCharacterDto.Level;
                    mainFriendBlockSkillLevel = mainCharacterDto.SkillLevel;
                }

                if (subCharacterDto != null &&
                    subCharacterDto.Id != eCharacterId.NULL)
                {
                    subFriendBlockId = subCharacterDto.Id;
                    subFriendBlockLevel = subCharacterDto.Level;
                    subFriendBlockSkillLevel = subCharacterDto.SkillLevel;
                }
            }

            CharacterPool pool = CharacterPool.Instance;
            pool.LoadHeroTemplate(CharacterRole.Main, mainFriendBlockId, BlockId.BBS_FRIEND, mainFriendBlockLevel, mainFriendBlockSkillLevel);
            pool.LoadHeroTemplate(CharacterRole.Sub, subFriendBlockId, BlockId.BBS_FRIEND, subFriendBlockLevel, subFriendBlockSkillLevel);
            
            var characterTemplate = CharacterPool.Instance.GetHeroTemplate(BlockId.BBS_FRIEND, CharacterRole.Main);
			if (null != characterTemplate)
            {
                Skill friendBlockSkill = stage.CreateBlockSkill(characterTemplate.CharProps.skillId, characterTemplate.skillLevel);
                if (friendBlockSkill != null) 
				{
					stage.FriendSkill = friendBlockSkill;
				}
            } else {
                //somehow the friend block is not in the pool, which is unlikely. Anyway, check FriendBlockSkillRule's FriendBlockSkillDefault
#if DEVELOPMENT_BUILD
                UnityEngine.Debug.Log("Friend block skill not available!");
#endif
            }
            if (stage.FriendSkill == null) {
					// set FriendSkill to MINING in a secure way if anything fails above
                stage.FriendSkill = stage.CreateBlockSkill(eSkillId.Mining, 20);// default for Mining skill: 20
            }
        }

		private static void InitTreasureBoxManager(Stage stage)
		{
			UnlockManager m = new UnlockManager();
			stage.TreasureBoxMgr = m;
            int starStickCount = FindMonsterStarStickLevel(stage.Progression);
            if (starStickCount >= 1) return;

			StageTreasureBoxUnlockReq req = stage.Resource.TreasureBoxUnlockReq;
            UnlockCondition cond = m.AddCondition(req.ReqType, req.ReqValues);
            if (cond != null) {
                cond.UnlockEvent += stage.Logic.OnTreasureBoxUnlock;
                cond.PartialConditionMetEvent += stage.Logic.OnTreasureBoxPartialConditionMet;
            }
		}

        static void InitGimmick(Stage stage, bool isSecretStage = false)
        {
			UnlockManager m = new UnlockManager();
			stage.GimmickManager = m;
            List<StageGimmickResource> gList = stage.Setup.Gimmicks;
            if (gList.Count == 0) return;

            for (int i = 0; i < gList.Count; i++)
            {
                Gimmick.Create(gList[i]);
			}

            if (isSecretStage)
            {
                // Prevent monster animation for gimmick
                stage.StageSpecificElements.Clear();
                for (int i = 0; i < stage.Elements.Count; ++i)
                {
                    stage.StageSpecificElements.Add(stage.Elements[i]);
                }
                stage.Elements.Clear();
            }
        }

		private static void SetupSlots(Stage stage)
		{
			stage.SpecialDropBlocks = new List<DropSlotResource>();
			stage.IncomingBlockQueue = new Queue<Block>[HexUtils.Columns];
			for (int i = 0; i < HexUtils.Columns; i++) stage.IncomingBlockQueue[i] = new Queue<Block>();
			stage.EditorBlockQueue = new Queue<Block>[HexUtils.Columns];
			for (int i = 0; i < HexUtils.Columns; i++) stage.EditorBlockQueue[i] = new Queue<Block>();

			var board = stage.Board;
			var slots = board.Slots;
			board.Reset();
            stage.Logic.AddEditorBlocks();
			board.FillRandomBoard();
            
			List<StageSlotResource> slotList = stage.Setup.Slots;
			for (int i = 0; i < slotList.Count; i++) {
				StageSlotResource sr = slotList[i];
				if (sr.SlotIndex < 0 || sr.SlotIndex >= slots.Length) continue;

				var slot = slots[sr.SlotIndex];
				slot.isLocked = sr.IsLocked;
                slot.isRecursiveLocked = false;
				slot.allowFallThrough = sr.AllowFallThrough;
			}

			board.MarkValidColumns();
            
            stage.Rules.OnSetupSlots(stage);

            stage.InvalidBitchSlapSlots = new List<Slot>(HexUtils.MaxSlots);
            List<Slot> activeSlots = Current.Board.activeSlots;
            for (int i = 0; i < activeSlots.Count; ++i) {
                Slot s = activeSlots[i];
                if (StageUtils.GetConnectedSlotsCount(s) < 4) {
                    stage.InvalidBitchSlapSlots.Add(s);
                }
            }
		}

		private void LockMonsterWaveSlots(int waveIndex, bool locked, Slot[] slots)
		{
			if (MonsterWaves == null || (MonsterWaves.Count == 0)) return;
			if (waveIndex < 0 || (waveIndex >= MonsterWaves.Count)) return;

			var monsterWave = MonsterWaves[waveIndex];
			for (int i = 0; i < monsterWave.Monsters.Count; ++i)
			{
				var si = monsterWave.SlotIndices[i];
				if (si <= 0 || (si >= slots.Length)) continue;
				slots[si].isLocked = locked;
			}
		}
    }
}

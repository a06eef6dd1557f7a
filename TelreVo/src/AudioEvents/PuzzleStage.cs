/*
 * Defines a flat set of public string constants whose values are spelled exactly like their own
 * identifiers, so callers use a checked name instead of typing a literal. A misspelled name then
 * fails to compile rather than producing a silent string mismatch. The entries are mostly in
 * alphabetical order, with the final seven added after the rest. Because each member is const, its
 * value is copied into calling code at compile time, so other assemblies see a changed string only
 * after they are rebuilt.
 */
namespace AudioEvents
{
	/// <summary>
	/// Static and made only of public const strings, so it cannot be instantiated and holds no
	/// state; members are read as PuzzleStage.Name.
	/// </summary>
	public static class PuzzleStage
	{
		/// <summary>
		/// Absorb1 through Absorb8 are eight separate constants with no array or lookup behind
		/// them, so code that picks one from a number must map that number to a constant itself,
		/// and no constant exists for a number above eight.
		/// </summary>
		public const string Absorb1 = "Absorb1";
		public const string Absorb2 = "Absorb2";
		public const string Absorb3 = "Absorb3";
		public const string Absorb4 = "Absorb4";
		public const string Absorb5 = "Absorb5";
		public const string Absorb6 = "Absorb6";
		public const string Absorb7 = "Absorb7";
		public const string Absorb8 = "Absorb8";
		public const string AttackCriticalHit = "AttackCriticalHit";
		/// <summary>
		/// These values keep the lowercase first letter of their names, as gooSplat and iceBreak
		/// do, so under an ordinal comparison "attDark" is not equal to "AttDark".
		/// </summary>
		public const string attDark = "attDark";
		public const string attFire = "attFire";
		public const string attLight = "attLight";
		public const string attTree = "attTree";
		public const string attWater = "attWater";
		public const string BlockBreak = "BlockBreak";
		/// <summary>
		/// The plain BlockBreak and this MoreThanFour variant are independent strings; nothing here
		/// decides between them, so the caller has to choose one.
		/// </summary>
		public const string BlockBreakMoreThanFour = "BlockBreakMoreThanFour";
		public const string BlockCharge = "BlockCharge";
		public const string BlockChargeSnipe = "BlockChargeSnipe";
		public const string BlockChargeTail = "BlockChargeTail";
		public const string BlockCombo = "BlockCombo";
		public const string BlockCommonTap = "BlockCommonTap";
		public const string BlockConnect = "BlockConnect";
		public const string BlockCrack = "BlockCrack";
		public const string BlockFallHit = "BlockFallHit";
		public const string BlockLoading = "BlockLoading";
		public const string BlockSwap = "BlockSwap";
		/// <summary>
		/// The per-element sets (attX, BlockTapX, CriticalAttackX and others) use the same suffixes
		/// Dark, Fire, Light, Tree and Water, so code that builds a name from an element must use
		/// exactly these spellings.
		/// </summary>
		public const string BlockTapDark = "BlockTapDark";
		public const string BlockTapFire = "BlockTapFire";
		public const string BlockTapLight = "BlockTapLight";
		public const string BlockTapTree = "BlockTapTree";
		public const string BlockTapWater = "BlockTapWater";
		public const string BombBuildup = "BombBuildup";
		public const string BombSFX = "BombSFX";
		public const string BossDeathTitanOak = "BossDeathTitanOak";
		public const string CactusDigAppear = "CactusDigAppear";
		public const string CactusDigDisappear = "CactusDigDisappear";
		public const string CactusShoot00 = "CactusShoot00";
		public const string CactusShootHit = "CactusShootHit";
		/// <summary>
		/// The numbers jump from Chain03 to Chain99, and nothing in this class maps any other
		/// number onto one of these four names.
		/// </summary>
		public const string Chain01 = "Chain01";
		public const string Chain02 = "Chain02";
		public const string Chain03 = "Chain03";
		public const string Chain99 = "Chain99";
		public const string ChampagnePop00 = "ChampagnePop00";
		public const string ChampagnePop01 = "ChampagnePop01";
		public const string ChampagnePop02 = "ChampagnePop02";
		public const string CleanerBombDestroy = "CleanerBombDestroy";
		public const string CleanerBombRotate = "CleanerBombRotate";
		public const string CleanerBombVacuum = "CleanerBombVacuum";
		public const string CoinGet00 = "CoinGet00";
		public const string CriticalAttackDark = "CriticalAttackDark";
		public const string CriticalAttackFire = "CriticalAttackFire";
		public const string CriticalAttackFireLoop = "CriticalAttackFireLoop";
		public const string CriticalAttackLight = "CriticalAttackLight";
		public const string CriticalAttackLightLoop = "CriticalAttackLightLoop";
		public const string CriticalAttackTree = "CriticalAttackTree";
		public const string CriticalAttackWater = "CriticalAttackWater";
		public const string ElixirRecovery = "ElixirRecovery";
		public const string EnemyComing = "EnemyComing";
		public const string EnemyConcussed = "EnemyConcussed";
		public const string EnemyGrassGhostDisappear = "EnemyGrassGhostDisappear";
		public const string EnemyOnHit = "EnemyOnHit";
		public const string EnemyRapidTap = "EnemyRapidTap";
		/// <summary>
		/// This pair counts from 0, Absorb counts from 1, and Chain uses two digits starting at 01,
		/// so the numbering schemes differ and a name cannot be built from a shared base index.
		/// </summary>
		public const string EnemyRapidTapFail0 = "EnemyRapidTapFail0";
		public const string EnemyRapidTapFail1 = "EnemyRapidTapFail1";
		public const string EnemyRapidTapSuccess = "EnemyRapidTapSuccess";
		public const string EnemyRespawnWarning = "EnemyRespawnWarning";
		public const string EnemyRevived = "EnemyRevived";
		public const string EnemyShrink = "EnemyShrink";
		public const string EnemySnipe = "EnemySnipe";
		public const string EnemySnipe01 = "EnemySnipe01";
		public const string EnemySnipe02 = "EnemySnipe02";
		public const string EnemySpawn = "EnemySpawn";
		public const string EnemyTapDie = "EnemyTapDie";
		public const string EnemyTapDieFire = "EnemyTapDieFire";
		public const string EnemyTapDieLight = "EnemyTapDieLight";
		public const string EnemyTapDieTree = "EnemyTapDieTree";
		public const string EnemyTapDieWater = "EnemyTapDieWater";
		public const string EnemyTitanOakCriticalHit = "EnemyTitanOakCriticalHit";
		public const string EnemyTitanOakDamageShake = "EnemyTitanOakDamageShake";
		public const string EnemyTitanOakFlyOut = "EnemyTitanOakFlyOut";
		public const string EnemyTitanOakRevive = "EnemyTitanOakRevive";
		public const string Fireworks = "Fireworks";
		public const string FireworksTail = "FireworksTail";
		public const string FlyingStageReward00 = "FlyingStageReward00";
		public const string FriendRankingBeat = "FriendRankingBeat";
		public const string GachaStart01 = "GachaStart01";
		public const string gooSplat = "gooSplat";
		public const string HeroAttackStart = "HeroAttackStart";
		public const string HighScore = "HighScore";
		public const string HighScorePlatformRise = "HighScorePlatformRise";
		public const string iceBreak = "iceBreak";
		public const string IceWind = "IceWind";
		public const string LockBlockShake = "LockBlockShake";
		public const string LockBlockSpawn0 = "LockBlockSpawn0";
		public const string LockBlockSpawn1 = "LockBlockSpawn1";
		public const string LockBlockSpawn2 = "LockBlockSpawn2";
		public const string LockBlockSplode = "LockBlockSplode";
		public const string MiniBlockJoin = "MiniBlockJoin";
		/// <summary>
		/// Four two-digit variants, MPEnemySpawn00 through MPEnemySpawn03; a fifth index has no
		/// constant.
		/// </summary>
		public const string MPEnemySpawn00 = "MPEnemySpawn00";
		public const string MPEnemySpawn01 = "MPEnemySpawn01";
		public const string MPEnemySpawn02 = "MPEnemySpawn02";
		public const string MPEnemySpawn03 = "MPEnemySpawn03";
		public const string MPFriendSkillActivate = "MPFriendSkillActivate";
		public const string MPSkillComboChance = "MPSkillComboChance";
		public const string MPSkillComboChanceCountdown = "MPSkillComboChanceCountdown";
		public const string MPSkillComboSuccess = "MPSkillComboSuccess";
		/// <summary>
		/// As everywhere in this class, the string matches the identifier letter for letter, so
		/// editing one without the other makes the name and the value disagree, and anything keyed
		/// on the old string stops matching.
		/// </summary>
		public const string MPTolalScoreCount = "MPTolalScoreCount";
		public const string MultiJetDouble = "MultiJetDouble";
		public const string MultiJetQuad = "MultiJetQuad";
		public const string MultiJetQuintuple = "MultiJetQuintuple";
		public const string MultiJetSextuple = "MultiJetSextuple";
		public const string MultiJetTriple = "MultiJetTriple";
		public const string PoisonBomb = "PoisonBomb";
		public const string PoisonElixir = "PoisonElixir";
		public const string RankUp = "RankUp";
		public const string RouletteSpin = "RouletteSpin";
		public const string ScratchHint = "ScratchHint";
		public const string SecretFloorClear00 = "SecretFloorClear00";
		public const string SecretFloorClear01 = "SecretFloorClear01";
		public const string SecretStageUnlock = "SecretStageUnlock";
		public const string SecretStageUnlockFail = "SecretStageUnlockFail";
		public const string ShieldHit = "ShieldHit";
		public const string SkillActivate1 = "SkillActivate1";
		public const string SkillActivate2 = "SkillActivate2";
		public const string SkillActivate3 = "SkillActivate3";
		public const string SkillGaugeFull = "SkillGaugeFull";
		public const string SkillPikoSlash = "SkillPikoSlash";
		public const string SkillSleep = "SkillSleep";
		public const string SlotFree = "SlotFree";
		public const string SnipeMoreThanFour = "SnipeMoreThanFour";
		public const string SpawnElixirBomb = "SpawnElixirBomb";
		public const string StageAllClear = "StageAllClear";
		public const string StageBlackhole = "StageBlackhole";
		public const string StageClearBoss = "StageClearBoss";
		public const string StageClearNormal = "StageClearNormal";
		public const string StageClearSplash = "StageClearSplash";
		public const string StageClearTutorial = "StageClearTutorial";
		public const string StageContinue = "StageContinue";
		public const string StageGameOver = "StageGameOver";
		public const string StageGiftBoxOpen = "StageGiftBoxOpen";
		public const string StageHomingMissile = "StageHomingMissile";
		public const string StageSecretStageUnlock = "StageSecretStageUnlock";
		public const string StageSecretStairUnlock = "StageSecretStairUnlock";
		public const string StageStart0 = "StageStart0";
		public const string StageStart1 = "StageStart1";
		public const string StarAppear = "StarAppear";
		public const string StarField = "StarField";
		public const string SuperBlockAttackHit = "SuperBlockAttackHit";
		public const string SuperBlockBreak = "SuperBlockBreak";
		/// <summary>
		/// An unsuffixed name and a name ending in 1 are two distinct strings, the same pattern
		/// StageStart0 and StageStart1 use, so neither can be derived from the other.
		/// </summary>
		public const string TimeAlertTransition = "TimeAlertTransition";
		public const string TimeAlertTransition1 = "TimeAlertTransition1";
		public const string TreasureLost = "TreasureLost";
		public const string TutorialTextZoom = "TutorialTextZoom";
		public const string Warning = "Warning";
		public const string XpFillUp = "XpFillUp";
		
		/// <summary>
		/// Placed out of alphabetical order; the position of a const has no effect on its value, so
		/// new entries can go anywhere in the class.
		/// </summary>
		public const string TreasureAppear = "TreasureAppear";

        public const string SkillKoalaTap = "SkillKoalaTap";
        public const string SkillSlash01 = "SkillSlash01";
        /// <summary>
        /// Bubble00 and Bubble01, like SkillLockOn00 and SkillLockOn01 below, count from 00.
        /// </summary>
        public const string Bubble00 = "Bubble00";
        public const string Bubble01 = "Bubble01";
        public const string SkillLockOn00 = "SkillLockOn00";
        public const string SkillLockOn01 = "SkillLockOn01";
	}
}

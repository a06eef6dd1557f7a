/*
 * Defines the protobuf-net contracts that describe game stages. StageData is the root: it holds
 * the stage list, combo and jet score tables and gimmick definitions, and looks up entries by
 * clamped index or by stage id. Each StageResource carries per-star-count properties and setups,
 * and each setup holds slots, block queues, gimmicks and monster waves. GimmickHelper pairs a
 * StageGimmick's ordered property names with a stage's GimmickResource, so a named parameter can
 * be read for the instance chosen through SetIndex. Stamp and unlock-requirement tables sit
 * alongside as plain field-based contracts.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using TelreVo;


namespace TelreVo.Game.Shared
{
    /// <summary>
    /// Root container for stage configuration; the lookup methods below all read Stages or one of
    /// the tables, so those must be loaded before any query.
    /// </summary>
    [ProtoContract]
    public class StageData
    {
        /// <summary>
        /// Parameterless constructor for deserialization; CharData stays null on this path.
        /// </summary>
        public StageData() {
        }

        public StageData( CharacterData charData )
        {
            // CharData has no ProtoMember attribute, so serialization neither writes nor reads it;
            // it holds only what this constructor passes in.
            CharData = charData;
        }

        /// <summary>
        /// Searched linearly by FindStage and HaveStarSticks, so lookups cost one pass over the
        /// list and a null list makes them throw.
        /// </summary>
        [ProtoMember(1)]
        public List<StageResource> Stages { get; set; }

        [ProtoMember(2)]
        public StageComboBonus[] ComboBonusTable { get; set; }

        [ProtoMember(3)]
        public StageJetScore[] JetScoreTable { get; set; }

        [ProtoMember(4)]
        public Dictionary<eGimmickId, StageGimmick> Gimmicks { get; set; }

        CharacterData CharData { get; set; }

        /// <summary>
        /// For a five-entry table the bounds are 0 and 4, so a combo count of 8 reads entry 4 and a
        /// negative count reads entry 0.
        /// </summary>
        public StageComboBonus GetComboBonus(int comboCount)
        {
            // Combos past the table length reuse the last entry; the table must not be empty.
            int index = DrUtils.Clamp(comboCount, 0, ComboBonusTable.Length - 1);
            return ComboBonusTable[index];
        }

        /// <summary>
        /// With three entries the bounds are 0 and 2, so a ten-block jet reads entry 2 and a
        /// one-block jet reads entry 1.
        /// </summary>
        public StageJetScore GetJetScore(int blockCount)
        {
            // Block counts are clamped the same way, so large jets share the last entry.
            int index = DrUtils.Clamp(blockCount, 0, JetScoreTable.Length - 1);
            return JetScoreTable[index];
        }

        /// <summary>
        /// Returns true and fills gimmick when the id is present; otherwise returns false and
        /// gimmick is set to null.
        /// </summary>
        public bool GetGimmick(eGimmickId id, out StageGimmick gimmick )
        {
            // Throws if Gimmicks was never loaded, since the dictionary is not null-checked.
            return Gimmicks.TryGetValue( id, out gimmick );
        }

        /// <summary>
        /// 引数で与えられたステージがボーナスステージであるかを判定する。
        /// </summary>
        /// <param name="stage_id">ステージのID</param>
        /// <returns>ステージがボーナスステージならtrue。それ以外はfalse</returns>
        public bool IsBonusStage(eStageId stage_id)
        {
            // An unknown stage id is answered with false rather than an error, so callers cannot
            // tell a missing stage from a non-bonus one.
            StageResource stageProps = this.FindStage(stage_id);
            if (stageProps == null)
            {
                return false;
            }
            return stageProps.Type == eStageTypeId.STY_BONUS;
        }
    	
        /// <summary>
        /// 引数で与えられたステージがマルチプレイステージであるかを判定する。
        /// </summary>
        /// <param name="stage_id">ステージのID</param>
        /// <returns>ステージがマルチプレイステージならtrue。それ以外はfalse</returns>
        public bool IsMultiplayerStage(eStageId stage_id)
        {
            StageResource stage_props = this.FindStage(stage_id);
            if (stage_props == null)
            {
                return false;
            }

            return stage_props.Type == eStageTypeId.STY_MULTIPLAYER;
        }

        /// <summary>
        /// ゲーム内に存在するすべてのマルチプレイステージ情報を取得する。
        /// </summary>
        /// <returns>すべてのマルチプレイステージ情報のリスト</returns>
        public List<StageResource> GetAllMultiplayerStages( Game.ServiceModel.Dtos.ProgressionDto multiplayerDto = null)
        {
            // A new list is built on every call in the order of Stages, so callers can change it
            // without affecting Stages.
            var multi_stages = new List<StageResource>();
            for (int i = 0; i < this.Stages.Count; ++i)
            {
                // Only multiplayer stages that are also live are returned.
                if ( this.Stages[i].Type == eStageTypeId.STY_MULTIPLAYER && GameDataCommon.IsLiveMultiplayerStage( this.Stages[i].Id ) )
                {
                    multi_stages.Add(this.Stages[i]);
                }
            }

            return multi_stages;
        }

        // ボスが1つでも登場するか
        public static bool HasBossMonster( StageResource res ) {

            // Scans every setup (GetSetup indexes these by star count) and returns on the first
            // flagged monster, so a boss in any star level counts.
            var setups = res.Setups;

            for ( int i = 0; i< setups.Count; i++ ) {

                var setup = setups[i];
                var mw = setup.MonsterWaves;

                // A setup without monster waves is skipped, so later setups are still searched
                // for a boss.
                if ( mw == null || mw.Count == 0 ) continue;

                for ( int j = 0; j< mw.Count; j++ ) {

                    var wave = mw[j];
                    // Monsters is a get-only list created with its wave, so it is never null, but
                    // single entries may be, which the check below handles.
                    for ( int k = 0; k< wave.Monsters.Count; k++ ) {

                        var ch = wave.Monsters[k];
                        // Matching uses HasBossFlag, not IsBoss.
                        if ( ch != null &&  ch.HasBossFlag ) {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public StageResource FindStage(eStageId id)
        {
            // List.Find returns the first match, so with duplicate ids the earliest stage wins;
            // null is returned when no stage matches.
            return Stages.Find((StageResource s) => s.Id == id);
        }

        public bool HaveStarSticks(eStageId id)
        {
            // Performs the same lookup as FindStage, so a missing stage also yields false here.
            StageResource stage = Stages.Find((StageResource s) => s.Id == id);

            if ( stage != null )
            {
                // Every property set is checked (GetProperties indexes them by star count);
                // StarstickUnlock must be non-null on each one reached, or the loop throws.
                foreach (StagePropertiesResource prop in stage.Properties)
                {
                    // Requires at least one entry in ReqValues whenever ReqType is not None; the
                    // first value must be non-zero to count as having star sticks.
                    if (prop.StarstickUnlock.ReqType != eUnlockRequireType.NULL && prop.StarstickUnlock.ReqValues[0] != 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Working record that pairs a slot with gimmick entity ids, a child drop percent and
        /// processing flags; it has no ProtoContract attribute, so it is not serialized.
        /// </summary>
        public class GimmickSlotResource
        {
            /// <summary>
            /// Starts as a new empty slot whose block type and id are NULL, per the
            /// StageSlotResource constructor.
            /// </summary>
            public StageSlotResource slotResource = new StageSlotResource();

            public GimmickSlotResource() { }

            public string GimmickEntityId { get; set; }

            public string GimmickChildEntityId { get; set; }

            public int GimmickChildDropPercent { get; set; }

            public bool Remove { get; set; }

            public bool IsProcessed { get; set; }
        }

        /// <summary>
        /// Reads named gimmick parameters by combining the gimmick definition's property-name order
        /// with a stage's per-instance parameter storage.
        /// </summary>
        public class GimmickHelper
        {
            StageGimmick gimmick;
            GimmickResource resource;
            int index;

            public GimmickHelper( Dictionary<eGimmickId, StageGimmick> gimmicks, GimmickResource gimmickResource )
            {
                // Throws KeyNotFoundException if the stage gimmick table has no entry for this
                // resource's id.
                gimmick = gimmicks[gimmickResource.Id];
                resource = gimmickResource;
            }

            /// <summary>
            /// GetParam reads the parameters for this index, so set it before querying each gimmick
            /// instance.
            /// </summary>
            public void SetIndex( int index )
            {
                // index starts at 0, so GetParam reads the first instance until this is called.
                this.index = index;
            }

            public bool HasParam( string name )
            {
                // Parameter position is given by its order in PropertyNames, which must match the
                // layout that resource.GetParam expects.
                return Array.IndexOf( gimmick.PropertyNames, name ) != -1;
            }

            public GimmickParam GetParam( string name )
            {
                // With PropertyNames {"hp", "speed"}, asking for "speed" gives paramIndex 1 and
                // calls resource.GetParam(index, 1); an unknown name returns null without touching
                // resource, and a null PropertyNames makes Array.IndexOf throw.
                int paramIndex = Array.IndexOf( gimmick.PropertyNames, name );
                return paramIndex != -1 ? resource.GetParam( index, paramIndex ) : null;
            }
        }
    }

    /// <summary>
    /// One stage: identity, type, per-star-count properties and setups, gimmick counts and reward
    /// values.
    /// </summary>
    [ProtoContract]
    public class StageResource
    {
        /// <summary>
        /// The list properties are get-only, so protobuf-net adds deserialized items into these
        /// existing lists instead of replacing them.
        /// </summary>
        readonly List<StagePropertiesResource> properties = new List<StagePropertiesResource>();
        readonly List<StageSetupResource> setups = new List<StageSetupResource>();

        public StageResource() { }

        [ProtoMember(1)]
        public eStageId Id { get; set; }

        [ProtoMember(2)]
        public eLocalizationId Name { get; set; }

        [ProtoMember(3)]
        public eStageTypeId Type { get; set; }

        [ProtoMember(4)]
        public List<StagePropertiesResource> Properties {
            get { return properties; }
        }

        [ProtoMember(5)]
        public List<StageSetupResource> Setups {
            get { return setups; }
        }

        /// <summary>
        /// May be null when the stage has no gimmicks; GetGimmickNumber treats that as zero of
        /// every kind.
        /// </summary>
        [ProtoMember(6)]
        public Dictionary<eGimmickId, GimmickResource> Gimmicks { get; set; }

        [ProtoMember(7)]
        public StageTreasureBoxUnlockReq TreasureBoxUnlockReq { get; set; }

        [ProtoMember(8)]
        public eRewardPackId TreasureBoxId { get; set; }

        [ProtoMember(9)]
        public int PlayerXpReward { get; set; }

        [ProtoMember(10)]
        public int UnlockCoinReward { get; set; }

        [ProtoMember(11)]
        public int MaxCandy { get; set; }

        /// <summary>
        /// Returns 0 both when the stage has no gimmick table and when the table lacks this id.
        /// </summary>
        public int GetGimmickNumber(eGimmickId gimmick_id)
        {
            if (Gimmicks == null)
            {
                return 0;
            }

            GimmickResource res = null;
            Gimmicks.TryGetValue( gimmick_id, out res );

            return res == null ? 0 : res.Count;
        }

        /// <summary>
        /// With three setups, starCount 5 gives Min(5, 2) = 2; Min only bounds from above, so
        /// starCount must be non-negative.
        /// </summary>
        public StageSetupResource GetSetup(int starCount)
        {
            // Star counts past the last setup reuse the last one; an empty list throws.
            return Setups[System.Math.Min(starCount, Setups.Count-1)];
        }

        /// <summary>
        /// With a single properties entry, every non-negative star count returns that entry.
        /// </summary>
        public StagePropertiesResource GetProperties(int starCount)
        {
            // Properties are clamped by star count the same way as setups.
            return Properties[System.Math.Min(starCount, Properties.Count-1)];
        }
    }

    /// <summary>
    /// One board slot's initial content: position, lock and fall-through flags, block kind and id,
    /// optional JSON block properties, and drop chance and count.
    /// </summary>
    [ProtoContract]
    public class StageSlotResource
    {
        public StageSlotResource() {
            // New slots start empty, so a slot missing block data loads as empty.
            BlockType = BlockType.NULL;
            BlockId = BlockId.NULL;
        }

        [ProtoMember(1)]
        public int SlotIndex { get; set; }

        [ProtoMember(2)]
        public bool IsLocked { get; set; }

        [ProtoMember(3)]
        public bool AllowFallThrough { get; set; }

        [ProtoMember(4)]
        public BlockType BlockType { get; set; }

        [ProtoMember(5)]
        public BlockId BlockId { get; set; }

        [ProtoMember(6)]
        public string BlockPropsJson { get; set; }

        [ProtoMember(7)]
        public float DropChance { get; set; }

        [ProtoMember(8)]
        public int Count { get; set; }
    }

    /// <summary>
    /// A wave is just its monster list, which deserialization fills in place because the property
    /// is get-only.
    /// </summary>
    [ProtoContract]
    public class StageMonsterWaveResource
    {
        readonly List<StageCharacterResource> monsters = new List<StageCharacterResource>();

        public StageMonsterWaveResource() { }

        [ProtoMember(1)]
        public List<StageCharacterResource> Monsters {
            get { return monsters; }
        }
    }

    /// <summary>
    /// Requirement values are strings here, unlike the integer values of StageStarstickUnlockReq.
    /// </summary>
    [ProtoContract]
    public class StageTreasureBoxUnlockReq
    {
        public StageTreasureBoxUnlockReq() { }

        [ProtoMember(1)]
        public eUnlockRequireType ReqType { get; set; }

        [ProtoMember(2)]
        public string[] ReqValues { get; set; }
    }

    /// <summary>
    /// HaveStarSticks reads only ReqValues[0] of this array, and only when ReqType is not NULL.
    /// </summary>
    [ProtoContract]
    public class StageStarstickUnlockReq
    {
        public StageStarstickUnlockReq() { }

        [ProtoMember(1)]
        public eUnlockRequireType ReqType { get; set; }

        [ProtoMember(2)]
        public int[] ReqValues { get; set; }
    }

    /// <summary>
    /// One row of the combo table; GetComboBonus picks a row by combo count.
    /// </summary>
    [ProtoContract]
    public class StageComboBonus
    {
        public StageComboBonus() {
        }

        [ProtoMember(1)]
        public float ScoreBonus { get; set; }

        [ProtoMember(2)]
        public eLocalizationId Name { get; set; }
    }

    /// <summary>
    /// One row of the jet table; GetJetScore picks a row by block count.
    /// </summary>
    [ProtoContract]
    public class StageJetScore
    {
        public StageJetScore() {
        }

        [ProtoMember(1)]
        public float AttackBonus { get; set; }

        [ProtoMember(2)]
        public BlockId BlockRewardId { get; set; }

        [ProtoMember(3)]
        public float ScoreBonus { get; set; }

        [ProtoMember(4)]
        public float FirstHitAttackMultiplier { get; set; }

        [ProtoMember(5)]
        public float FollowOnHitAttackAdditive { get; set; }

        [ProtoMember(6)]
        public BlockId ChargedRewardId { get; set; }
    }

    /// <summary>
    /// Gimmick definition shared by all stages, keyed by Id in StageData.Gimmicks.
    /// </summary>
    [ProtoContract]
    public class StageGimmick
    {
        public StageGimmick() {
        }

        [ProtoMember(1)]
        public  eGimmickId Id { get; set; }

        /// <summary>
        /// ギミックを倒して得られるスコア
        /// </summary>
        [ProtoMember(2)]
        public int Score { get; set; }

        /// <summary>
        /// The order of these names fixes each parameter's position, which GimmickHelper passes to
        /// GimmickResource.GetParam, so reordering them shifts every stored parameter.
        /// </summary>
        [ProtoMember(3)]
        public string[] PropertyNames { get; set; }
    }

    [ProtoContract]
    public class UnlockRequireTypeResource
    {
        public UnlockRequireTypeResource() { }

        [ProtoMember(1)]
        public eUnlockRequireType Type { get; set; }

        [ProtoMember(2)]
        public string PropsJson { get; set; }
    }


    [ProtoContract]
    public class StagePropertiesResource
    {
        public StagePropertiesResource() { }

        [ProtoMember(1)]
        public StageStarstickUnlockReq StarstickUnlock { get; set; }

        [ProtoMember(2)]
        public eStageId TreasureBoxStageId { get; set; }

        [ProtoMember(3)]
        public StageTreasureBoxUnlockReq TreasureBoxActualUnlock { get; set; }

        [ProtoMember(4)]
        public float Duration { get; set; }

        [ProtoMember(5)]
        public float StartTime { get; set; }

        [ProtoMember(6)]
        public List<BlockId> BlockIdPriorityList { get; set; }

        [ProtoMember(7)]
        public int MaxBlockIds { get; set; }
    }


    /// <summary>
    /// One stage layout; StageResource.GetSetup picks one by star count, and all its lists are
    /// get-only and filled in place during deserialization.
    /// </summary>
    [ProtoContract]
    public class StageSetupResource
    {
        readonly List<StageSlotResource> slots = new List<StageSlotResource>();
        /// <summary>
        /// Each queue entry wraps its own slot list in StageSlotResourceList, because a protobuf
        /// repeated field holds messages, not nested lists.
        /// </summary>
        readonly List<StageSlotResourceList> blockQueue = new List<StageSlotResourceList>();
        readonly List<StageSlotResource> offscreenBlocks = new List<StageSlotResource>();
        readonly List<StageGimmickResource> gimmicks = new List<StageGimmickResource>();
        readonly List<StageMonsterWaveResource> monsterWaves = new List<StageMonsterWaveResource>();

        public StageSetupResource() { }

        [ProtoMember(1)]
        public List<StageSlotResource> Slots {
            get { return slots; }
        }

        [ProtoMember(2)]
        public List<StageSlotResourceList> BlockQueue {
            get { return blockQueue; }
        }

        [ProtoMember(3)]
        public List<StageSlotResource> OffscreenBlocks {
            get { return offscreenBlocks; }
        }

        [ProtoMember(4)]
        public List<StageGimmickResource> Gimmicks {
            get { return gimmicks; }
        }

        [ProtoMember(5)]
        public List<StageMonsterWaveResource> MonsterWaves {
            get { return monsterWaves; }
        }
    }

    /// <summary>
    /// Wrapper that lets BlockQueue hold a list of slot lists.
    /// </summary>
    [ProtoContract]
    public class StageSlotResourceList
    {
        readonly List<StageSlotResource> slots = new List<StageSlotResource>();

        public StageSlotResourceList() { }

        [ProtoMember(1)]
        public List<StageSlotResource> Slots {
            get { return slots; }
        }
    }


    /// <summary>
    /// Places one gimmick of the given kind at SlotIndex, with its settings carried as a JSON
    /// string.
    /// </summary>
    [ProtoContract]
    public class StageGimmickResource
    {
        public StageGimmickResource() { }

        [ProtoMember(1)]
        public  eGimmickId Id { get; set; }

        [ProtoMember(2)]
        public string PropsJson { get; set; }

        [ProtoMember(3)]
        public int SlotIndex { get; set; }
    }


    [ProtoContract]
    public class StageCharacterResource
    {
        public StageCharacterResource() {
            // A monster entry read without an id field keeps NULL instead of the enum's zero
            // value.
            this.Id = eCharacterId.NULL;
        }

        [ProtoMember(1)]
        public eCharacterId Id { get; set; }

        [ProtoMember(2)]
        public int Level { get; set; }

        [ProtoMember(3)]
        public int SkillLevel { get; set; }

        [ProtoMember(4)]
        public int Radius { get; set; }

        [ProtoMember(5)]
        public bool IsBoss { get; set; }

        [ProtoMember(6)]
        public bool HasBossFlag { get; set; }

        [ProtoMember(7)]
        public int SlotIndex { get; set; }
    }


  /// <summary>
  /// Stamp table row; these are public fields rather than properties, and ProtoMember works on
  /// both.
  /// </summary>
  [ProtoContract]
  public class StampItemProperty
  {
    [ProtoMember(1)]
    public int volume;

    [ProtoMember(2)]
    public int reqStarCount;

    [ProtoMember(3)]
    public eItemTypeId rewardTypeId;

    [ProtoMember(4)]
    public string rewardId;

    [ProtoMember(5)]
    public int rewardAmount;
  }

  [ProtoContract]
  public class StampData
  {
    /// <summary>
    /// rows has no initializer, so it stays null until it is assigned or filled by deserialization.
    /// </summary>
    [ProtoMember(1)]
    public List<StampItemProperty> rows;
  }


  /// <summary>
  /// Localized description and hint texts for one unlock requirement type, each with an alternate
  /// variant.
  /// </summary>
  [ProtoContract]
  public class UnlockRequire
  {
    /// <summary>
    ///  Required_ID
    /// </summary>
    [ProtoMember(1)]
    public eUnlockRequireType id;

    /// <summary>
    ///  Type_Description
    /// </summary>
    [ProtoMember(2)]
    public eLocalizationId desc;

    /// <summary>
    /// Alt Type Description
    /// </summary>
    [ProtoMember(3)]
    public eLocalizationId altDesc;

    /// <summary>
    /// Type_Description_Hint
    /// </summary>
    [ProtoMember(4)]
    public eLocalizationId hint;

    /// <summary>
    /// Alt Type Description Hint
    /// </summary>
    [ProtoMember(5)]
    public eLocalizationId altHint;
  }
}

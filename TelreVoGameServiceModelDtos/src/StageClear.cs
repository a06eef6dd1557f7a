/*
 * Request body carrying one stage's clear results: score, coin and candy totals, mission progress,
 * attack records and friend help. It has no constructor, so its lists and dictionaries stay null
 * unless the sender fills them.
 */
using System.Collections.Generic;
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
    public class StageClear
    {
        public eStageId StageId { get; set; }
        public bool TreasureChest { get; set; }
        public int AllClearCount { get; set; }
        public int AliveMonsterCount { get; set; }
        /// <summary>
        /// Keyed by element type. The length of each int array and the meaning of its slots are set
        /// by whoever writes it.
        /// </summary>
        public Dictionary<eElementTypeId, int[]> ElementHeroAttackCount { get; set; }
        public Dictionary<int, AttackerRecordDto> AttackerHistory { get; set; }
        public bool GotLeaderFlag { get; set; }
        public string FriendPlayerId { get; set; }
        public int FriendMainHeroAttackCount { get; set; }
        public int FriendSubHeroAttackCount { get; set; }
        public int Coin { get; set; }
        public int Score { get; set; }
        public eMissionId MissionId { get; set; }
        public float MissionProgressValue { get; set; }
        public List<HistoryItemDto> ChangedHistoryItems { get; set; }
        public int StarStickJetCount { get; set; }
        public int LuckyBlockAppearCount { get; set; }
        public float CharacterXPBoost { get; set; }
        public float ScoreBonusXPMultiplier { get; set; }
        /// <summary>
        /// Candy, MultiplierPercentage and IsPreCandyEvent carry the candy-event results.
        /// MultiplierPercentage is an int, so it only holds whole percents.
        /// </summary>
        public int Candy { get; set; }
        public int MultiplierPercentage { get; set; }
        public bool IsPreCandyEvent { get; set; }
    }
}

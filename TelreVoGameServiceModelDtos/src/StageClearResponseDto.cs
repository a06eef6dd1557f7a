/*
 * Result returned after a stage clear: the refreshed player, level-ups and unlocks, ranking
 * changes, treasure-box reward and candy-ticket totals. Each Old and New pair carries both values
 * so the receiver can show the change between them.
 */
using TelreVo.Game.Shared;
using System.Collections.Generic;

namespace TelreVo.Game.ServiceModel.Dtos
{
    public class StageClearResponseDto
    {
        public GetPlayerResponseDto GetPlayerResponseDto { get; set; }
        public bool EnableRoulette { get; set; }
        public bool StageCleared { get; set; }
        /// <summary>
        /// The class has no constructor, so these lists are null unless something assigns them.
        /// </summary>
        public List<CharacterLevelUpDto> LevelUpCharacters { get; set; }
        public List<eCharacterId> UnlockedCharacters { get; set; }
        public int OldTotalGachaPoint { get; set; }
        public int NewTotalGachaPoint { get; set; }
        public PlayerStageClearStatsDto PlayerStats { get; set; }
        public int OldStarStickCount { get; set; }
        public int NewStarStickCount { get; set; }
        public eRewardPackId TreasureBoxRewardPackId { get; set; }
        public eItemTypeId TreasureBoxItemType { get; set; }
        public string TreasureBoxItemId { get; set; }
        public int TreasureBoxItemAmt { get; set; }
        public bool ShowFriendRequest { get; set; }
        public bool ShowMissionComplete { get; set; }
        public bool ShowGachaTutorial { get; set; }
        public RankingUpDto WeeklyRankingUp { get; set; }
        public LeaderboardDto.MilestoneReward friendRankingOvertakeNPCReward { get; set; }
        public LeaderboardDto.MilestoneReward worldRankingOvertakeNPCReward { get; set; }
        /// <summary>
        /// OldCandyTicket and CandyTicket hold the candy-ticket count before and after this clear.
        /// </summary>
        public int OldCandyTicket { get; set; }
        public int TotalCandyMultiplier { get; set; }
        public int CandyTicket { get; set; }
    }
}

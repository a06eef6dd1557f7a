/*
 * Reply to StageStart: status, refreshed player data, friend block choices and new multiplayer
 * best friends.
 */
using TelreVo.Game.Shared;
using System.Collections.Generic;

namespace TelreVo.Game.ServiceModel.Dtos
{
    public class StageStartResponseDto
    {
        public OperationStatus status { get; set; }
        public GetPlayerResponseDto GetPlayerResponseDto { get; set; }
        public eShopId SpecialBoostShopId { get; set; }
        public List<FriendDetailsDto> FriendBlockSelection { get; set; }
        /// <summary>
        /// These are floats, the same type as the skill-rank diamond costs in GameDefinitions, so
        /// those values fit without conversion.
        /// </summary>
        public float SkillRank2DiamondCost { get; set; }
        public float SkillRank3DiamondCost { get; set; }
        public List<FriendDetailsDto> NewMultiplayerBestFriends { get; set; }
    }
}

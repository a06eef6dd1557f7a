/*
 * Request to start a stage. It carries the lunch-box items, pre-stage boosts, chosen multiplayer
 * friend ids and whether elixir is deducted.
 */
using TelreVo.Game.Shared;
using System.Collections.Generic;

namespace TelreVo.Game.ServiceModel.Dtos
{
    public class StageStart
    {
        public eStageId StageId { get; set; }
        public List<LunchBoxItemDto> LunchBoxSelection { get; set; }
        public List<eSkillId> PreStageBoostSelection { get; set; }
        public bool DeductElixir { get; set; }
        public List<string> MultiplayerFriends { get; set; }
    }
}

/*
 * Carries the skill rank to unlock as one int.
 */
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
    public class SkillRankUnlockPay
    {
        public int Rank { get; set; }
    }
}

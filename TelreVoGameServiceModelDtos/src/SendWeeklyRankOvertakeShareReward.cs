/*
 * Has no members, so only the type of an instance matters.
 */
namespace TelreVo.Game.ServiceModel.Dtos
{
    public class SendWeeklyRankOvertakeShareReward
    {
    }
}

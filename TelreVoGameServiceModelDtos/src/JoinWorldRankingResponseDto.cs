/*
 * Returns an operation status plus the current and pending world ranking start and end dates, all
 * held as strings, not DateTime values.
 */
namespace TelreVo.Game.ServiceModel.Dtos
{
    public class JoinWorldRankingResponseDto
    {
        public OperationStatus Status { get; set; }
        public string WorldRankingStartDate { get; set; }
        public string WorldRankingEndDate { get; set; }
        public string PendingWorldRankingStartDate { get; set; }
        public string PendingWorldRankingEndDate { get; set; }
    }
}

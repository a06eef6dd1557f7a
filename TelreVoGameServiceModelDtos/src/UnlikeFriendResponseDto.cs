/*
 * Reply to UnlikeFriend with the status, the resulting like status and the like count.
 */
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
    public class UnlikeFriendResponseDto
    {
        public OperationStatus status { get; set; }
        public eLikeStatus LikeStatus { get; set; }
        public int LikeCount { get; set; }
    }
}

/*
 * Reply to UpdateFbFriends holding only an operation status.
 */
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
    public class UpdateFbFriendsResponseDto
    {
        public OperationStatus Status { get; set; }
    }
}

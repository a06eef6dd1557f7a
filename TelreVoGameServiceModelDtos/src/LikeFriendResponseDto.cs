/*
 * Returns an operation status, a like status, the resulting like count and the coins added.
 */
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
	public class LikeFriendResponseDto 
	{
		public OperationStatus status { get; set; }
		public eLikeStatus LikeStatus { get; set; }
		public int LikeCount { get; set; }
		public int AddCoin { get; set; }
	}
}

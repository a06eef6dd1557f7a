// Stands in for the service's account record: the credentials of one device and the state of its player.
using System.Collections.Generic;
using TelreVo.Game.ServiceModel.Dtos;

namespace TelreVo.Server
{
	public class Account
	{
		public string Username;
		public string Password;
		/// <summary>
		/// The session of the latest login; older ones of this account are replaced.
		/// </summary>
		public string SessionId;

		public PlayerDto Player;
		public List<ProgressionDto> Progression;
		public PlayerSummaryDto Summary;

		/// <summary>
		/// The player's friends and invites, the likes it gave, its inbox and its event inbox (Friends, Inbox, Events).
		/// </summary>
		public FriendListDto Friends = new FriendListDto();
		public LikeDto Likes = new LikeDto { Version = LikeDto.CurrentVersion, LikedPlayerIds = new List<string>(), ClaimedPlayerIds = new List<string>() };
		public List<MessageDto> Inbox = new List<MessageDto>();
		public List<MessageDto> EventInbox = new List<MessageDto>();
	}
}

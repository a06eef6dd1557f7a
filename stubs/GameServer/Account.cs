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
		/// The players who like this one, by player id.
		/// </summary>
		public readonly List<string> LikedBy = new List<string>();
	}
}

// Stands in for Photon's LoadBalancing Player: a room member's name and actor number; no Photon server is reached.
namespace ExitGames.Client.Photon.LoadBalancing
{
	public class Player
	{
		private int actorID;

		protected internal Player(string nickName, int actorID, bool isLocal, Hashtable actorProperties)
		{
			NickName = nickName;
			this.actorID = actorID;
		}

		public string NickName { get; set; }

		public override string ToString()
		{
			return "'" + NickName + "' #" + actorID;
		}
	}
}

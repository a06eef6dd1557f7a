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

		/// <summary>
		/// The actor number in the room; -1 outside a room.
		/// </summary>
		public int ID
		{
			get { return actorID; }
		}

		internal void ChangeLocalID(int newID)
		{
			actorID = newID;
		}

		public override string ToString()
		{
			return "'" + NickName + "' #" + actorID;
		}
	}
}

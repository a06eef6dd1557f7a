// Stands in for Photon's LoadBalancing Room: the room the client is in, with its players by actor number.
using System.Collections.Generic;

namespace ExitGames.Client.Photon.LoadBalancing
{
	public class Room
	{
		public Room(string name, int maxPlayers)
		{
			Name = name;
			MaxPlayers = maxPlayers;
			Players = new Dictionary<int, Player>();
		}

		public string Name { get; private set; }
		public int MaxPlayers { get; private set; }
		public Dictionary<int, Player> Players { get; private set; }
	}
}

// Stands in for Photon's ExitGames.Client.Photon.Hashtable: the property table that travels with a player or room.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	public class Hashtable : Dictionary<object, object>
	{
	}
}

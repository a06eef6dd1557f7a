// Stands in for Photon's EventData: an event that reached the client, with its code, the sending actor and its content.
namespace ExitGames.Client.Photon
{
	public class EventData
	{
		public byte Code;
		public int Sender;
		public object CustomData;
	}
}

// Stands in for Photon's LoadBalancingClient: rooms live in the relay of the game server's stand-in (RelayClient), whose members get each other's joins, leaves and raised events.
using System.Collections.Generic;

namespace ExitGames.Client.Photon.LoadBalancing
{
	public class LoadBalancingClient
	{
		public const byte JoinEventCode = 255;
		public const byte LeaveEventCode = 254;

		/// <summary>
		/// The frame of the last call to the relay for this client's events: one a frame.
		/// </summary>
		private int polledFrame = -1;

		public LoadBalancingPeer loadBalancingPeer;

		public LoadBalancingClient()
		{
			loadBalancingPeer = new LoadBalancingPeer();
		}

		public bool IsConnected { get; private set; }
		public Player LocalPlayer { get; private set; }
		public Room CurrentRoom { get; private set; }

		public bool Connect()
		{
			if (!IsConnected)
			{
				IsConnected = true;
				LocalPlayer = CreatePlayer(string.Empty, -1, true, new Hashtable());
			}
			return true;
		}

		public void Disconnect()
		{
			OpLeaveRoom();
			IsConnected = false;
		}

		/// <summary>
		/// Sends what is queued, then hands each event that arrived to OnEvent.
		/// </summary>
		public void Service()
		{
			while (loadBalancingPeer.SendOutgoingCommands())
			{
			}
			if (CurrentRoom == null || polledFrame == UnityEngine.Time.frameCount)
			{
				return;
			}
			polledFrame = UnityEngine.Time.frameCount;
			RelayReply reply = RelayClient.Call("relaypoll", new { Room = CurrentRoom.Name, Actor = LocalPlayer.ID });
			if (reply == null)
			{
				return;
			}
			foreach (RelayEvent relayEvent in reply.Events)
			{
				if (CurrentRoom == null)
				{
					return;
				}
				if (relayEvent.Code == JoinEventCode)
				{
					CurrentRoom.Players[relayEvent.Sender] = CreatePlayer(relayEvent.NickName, relayEvent.Sender, false, new Hashtable());
				}
				OnEvent(new EventData { Code = relayEvent.Code, Sender = relayEvent.Sender, CustomData = relayEvent.Code == JoinEventCode ? (object)relayEvent.NickName : relayEvent.Data });
				if (relayEvent.Code == LeaveEventCode)
				{
					CurrentRoom.Players.Remove(relayEvent.Sender);
				}
			}
		}

		/// <summary>
		/// Makes the room and enters it as its first actor; false when the name is taken.
		/// </summary>
		public bool OpCreateRoom(string roomName, int maxPlayers)
		{
			return IsConnected && CurrentRoom == null && Enter(roomName, RelayClient.Call("relaycreateroom", new { Room = roomName, MaxPlayers = maxPlayers, NickName = LocalPlayer.NickName }));
		}

		/// <summary>
		/// Enters the room as its next actor; false when it doesn't exist or is full.
		/// </summary>
		public bool OpJoinRoom(string roomName)
		{
			return IsConnected && CurrentRoom == null && Enter(roomName, RelayClient.Call("relayjoinroom", new { Room = roomName, NickName = LocalPlayer.NickName }));
		}

		public bool OpLeaveRoom()
		{
			lock (LoadBalancingPeer.SyncRoot)
			{
				if (CurrentRoom == null)
				{
					return false;
				}
				RelayClient.Call("relayleaveroom", new { Room = CurrentRoom.Name, Actor = LocalPlayer.ID });
				CurrentRoom = null;
				return true;
			}
		}

		/// <summary>
		/// Queues the event (its content a byte[]) for the actors named (all the others when null); it leaves with
		/// the next SendOutgoingCommands.
		/// </summary>
		public bool OpRaiseEvent(byte eventCode, object customEventContent, bool sendReliable, int[] targetActors)
		{
			lock (LoadBalancingPeer.SyncRoot)
			{
				if (CurrentRoom == null)
				{
					return false;
				}
				var request = new { Room = CurrentRoom.Name, Actor = LocalPlayer.ID, Code = eventCode, Data = (byte[])customEventContent, Targets = targetActors };
				loadBalancingPeer.Outgoing.Enqueue(() => RelayClient.Call("relayraiseevent", request));
				return true;
			}
		}

		protected virtual Player CreatePlayer(string actorName, int actorNumber, bool isLocal, Hashtable actorProperties)
		{
			return new Player(actorName, actorNumber, isLocal, actorProperties);
		}

		public virtual void OnEvent(EventData photonEvent)
		{
		}

		/// <summary>
		/// Takes the relay's answer to a create or a join: this client's actor number and the room's members.
		/// </summary>
		private bool Enter(string roomName, RelayReply reply)
		{
			if (reply == null || reply.Actor == 0)
			{
				return false;
			}
			LocalPlayer.ChangeLocalID(reply.Actor);
			CurrentRoom = new Room(roomName, reply.MaxPlayers);
			foreach (RelayEvent member in reply.Players)
			{
				CurrentRoom.Players[member.Sender] = member.Sender == reply.Actor ? LocalPlayer : CreatePlayer(member.NickName, member.Sender, false, new Hashtable());
			}
			return true;
		}
	}
}

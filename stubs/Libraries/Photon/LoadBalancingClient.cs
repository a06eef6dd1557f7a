// Stands in for Photon's LoadBalancingClient: rooms live in this process (no Photon server is reached); clients in a room get each other's joins, leaves and raised events.
using System.Collections.Generic;

namespace ExitGames.Client.Photon.LoadBalancing
{
	public class LoadBalancingClient
	{
		public const byte JoinEventCode = 255;
		public const byte LeaveEventCode = 254;

		private class Member
		{
			public int ActorNumber;
			public string NickName;
			public LoadBalancingClient Client;
		}

		private class ServerRoom
		{
			public int MaxPlayers;
			public int LastActorNumber;
			public List<Member> Members = new List<Member>();
		}

		private static readonly Dictionary<string, ServerRoom> rooms = new Dictionary<string, ServerRoom>();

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
			while (true)
			{
				EventData photonEvent;
				lock (LoadBalancingPeer.SyncRoot)
				{
					if (loadBalancingPeer.Incoming.Count == 0)
					{
						return;
					}
					photonEvent = loadBalancingPeer.Incoming.Dequeue();
				}
				if (CurrentRoom == null)
				{
					continue;
				}
				if (photonEvent.Code == JoinEventCode)
				{
					CurrentRoom.Players[photonEvent.Sender] = CreatePlayer((string)photonEvent.CustomData, photonEvent.Sender, false, new Hashtable());
				}
				OnEvent(photonEvent);
				if (photonEvent.Code == LeaveEventCode)
				{
					CurrentRoom.Players.Remove(photonEvent.Sender);
				}
			}
		}

		/// <summary>
		/// Makes the room and enters it as its first actor; false when the name is taken.
		/// </summary>
		public bool OpCreateRoom(string roomName, int maxPlayers)
		{
			lock (LoadBalancingPeer.SyncRoot)
			{
				if (!IsConnected || CurrentRoom != null || rooms.ContainsKey(roomName))
				{
					return false;
				}
				rooms[roomName] = new ServerRoom { MaxPlayers = maxPlayers };
				Enter(roomName, rooms[roomName]);
				return true;
			}
		}

		/// <summary>
		/// Enters the room as its next actor; false when it doesn't exist or is full.
		/// </summary>
		public bool OpJoinRoom(string roomName)
		{
			lock (LoadBalancingPeer.SyncRoot)
			{
				ServerRoom room;
				if (!IsConnected || CurrentRoom != null || !rooms.TryGetValue(roomName, out room) || room.Members.Count >= room.MaxPlayers)
				{
					return false;
				}
				Member me = Enter(roomName, room);
				foreach (Member other in room.Members)
				{
					if (other != me)
					{
						other.Client.loadBalancingPeer.Incoming.Enqueue(new EventData { Code = JoinEventCode, Sender = me.ActorNumber, CustomData = me.NickName });
					}
				}
				return true;
			}
		}

		public bool OpLeaveRoom()
		{
			lock (LoadBalancingPeer.SyncRoot)
			{
				if (CurrentRoom == null)
				{
					return false;
				}
				ServerRoom room;
				if (rooms.TryGetValue(CurrentRoom.Name, out room))
				{
					Member me = room.Members.Find(m => m.Client == this);
					room.Members.Remove(me);
					foreach (Member other in room.Members)
					{
						other.Client.loadBalancingPeer.Incoming.Enqueue(new EventData { Code = LeaveEventCode, Sender = me.ActorNumber });
					}
					if (room.Members.Count == 0)
					{
						rooms.Remove(CurrentRoom.Name);
					}
				}
				CurrentRoom = null;
				return true;
			}
		}

		/// <summary>
		/// Queues the event for the actors named (all the others when null); it leaves with the next
		/// SendOutgoingCommands.
		/// </summary>
		public bool OpRaiseEvent(byte eventCode, object customEventContent, bool sendReliable, int[] targetActors)
		{
			lock (LoadBalancingPeer.SyncRoot)
			{
				if (CurrentRoom == null)
				{
					return false;
				}
				string roomName = CurrentRoom.Name;
				int sender = LocalPlayer.ID;
				loadBalancingPeer.Outgoing.Enqueue(() =>
				{
					ServerRoom room;
					if (!rooms.TryGetValue(roomName, out room))
					{
						return;
					}
					foreach (Member member in room.Members)
					{
						bool target = targetActors == null ? member.ActorNumber != sender : System.Array.IndexOf(targetActors, member.ActorNumber) >= 0;
						if (target)
						{
							member.Client.loadBalancingPeer.Incoming.Enqueue(new EventData { Code = eventCode, Sender = sender, CustomData = customEventContent });
						}
					}
				});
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

		private Member Enter(string roomName, ServerRoom room)
		{
			Member me = new Member { ActorNumber = ++room.LastActorNumber, NickName = LocalPlayer.NickName, Client = this };
			room.Members.Add(me);
			LocalPlayer.ChangeLocalID(me.ActorNumber);
			CurrentRoom = new Room(roomName, room.MaxPlayers);
			foreach (Member member in room.Members)
			{
				CurrentRoom.Players[member.ActorNumber] = member == me ? LocalPlayer : CreatePlayer(member.NickName, member.ActorNumber, false, new Hashtable());
			}
			return me;
		}
	}
}

// Stands in for Photon's cloud and the nearby-messages service: a plain relay of rooms (joins, leaves, raised events) and of the messages that devices publish.
using System.Collections.Generic;
using System.Linq;

namespace TelreVo.Server
{
	/// <summary>
	/// One relay call: the room and the caller's actor number in it, or the publishing device.
	/// </summary>
	public class RelayRequest
	{
		public string Room;
		public int Actor;
		public string NickName;
		public int MaxPlayers;
		public byte Code;
		public byte[] Data;
		public int[] Targets;
		public string Device;
	}

	/// <summary>
	/// An event for one actor (Code 255 a join, with the joiner's NickName; 254 a leave), or a room member.
	/// </summary>
	public class RelayEvent
	{
		public byte Code;
		public int Sender;
		public string NickName;
		public byte[] Data;
	}

	/// <summary>
	/// Actor 0 is a refusal (no such room, full, or the name taken).
	/// </summary>
	public class RelayReply
	{
		public int Actor;
		public int MaxPlayers;
		public List<RelayEvent> Players = new List<RelayEvent>();
		public List<RelayEvent> Events = new List<RelayEvent>();
		public List<byte[]> Messages = new List<byte[]>();
	}

	public static class Relay
	{
		const byte JoinEventCode = 255;
		const byte LeaveEventCode = 254;

		class Room
		{
			public int MaxPlayers;
			public int LastActor;
			public Dictionary<int, string> Members = new Dictionary<int, string>();
			public Dictionary<int, List<RelayEvent>> Queues = new Dictionary<int, List<RelayEvent>>();
		}

		public static void Register(GameServer server)
		{
			Dictionary<string, Room> rooms = new Dictionary<string, Room>();
			Dictionary<string, byte[]> published = new Dictionary<string, byte[]>();

			server.Add<RelayRequest>("relaycreateroom", (request, context) =>
				rooms.ContainsKey(request.Room) ? new RelayReply() : Enter(request, rooms[request.Room] = new Room { MaxPlayers = request.MaxPlayers }));

			server.Add<RelayRequest>("relayjoinroom", (request, context) =>
			{
				Room room;
				if (!rooms.TryGetValue(request.Room, out room) || room.Members.Count >= room.MaxPlayers)
				{
					return new RelayReply();
				}
				RelayReply reply = Enter(request, room);
				Send(room, reply.Actor, null, new RelayEvent { Code = JoinEventCode, Sender = reply.Actor, NickName = request.NickName });
				return reply;
			});

			server.Add<RelayRequest>("relayleaveroom", (request, context) =>
			{
				Room room;
				if (rooms.TryGetValue(request.Room, out room) && room.Members.Remove(request.Actor))
				{
					room.Queues.Remove(request.Actor);
					Send(room, request.Actor, null, new RelayEvent { Code = LeaveEventCode, Sender = request.Actor });
					if (room.Members.Count == 0)
					{
						rooms.Remove(request.Room);
					}
				}
				return new RelayReply { Actor = request.Actor };
			});

			// To the actors named, or all the others when none are.
			server.Add<RelayRequest>("relayraiseevent", (request, context) =>
			{
				Room room;
				if (rooms.TryGetValue(request.Room, out room) && room.Members.ContainsKey(request.Actor))
				{
					Send(room, request.Actor, request.Targets, new RelayEvent { Code = request.Code, Sender = request.Actor, Data = request.Data });
				}
				return new RelayReply { Actor = request.Actor };
			});

			// The events waiting for the actor, taken.
			server.Add<RelayRequest>("relaypoll", (request, context) =>
			{
				Room room;
				RelayReply reply = new RelayReply { Actor = request.Actor };
				if (rooms.TryGetValue(request.Room, out room) && room.Queues.ContainsKey(request.Actor))
				{
					reply.Events = room.Queues[request.Actor];
					room.Queues[request.Actor] = new List<RelayEvent>();
				}
				return reply;
			});

			// A device's message stays published until it publishes none (Data null).
			server.Add<RelayRequest>("relaypublish", (request, context) =>
			{
				published.Remove(request.Device);
				if (request.Data != null)
				{
					published[request.Device] = request.Data;
				}
				return new RelayReply();
			});

			// The messages the other devices publish.
			server.Add<RelayRequest>("relaymessages", (request, context) =>
				new RelayReply { Messages = published.Where(p => p.Key != request.Device).Select(p => p.Value).ToList() });
		}

		static RelayReply Enter(RelayRequest request, Room room)
		{
			int actor = ++room.LastActor;
			room.Members[actor] = request.NickName;
			room.Queues[actor] = new List<RelayEvent>();
			return new RelayReply
			{
				Actor = actor,
				MaxPlayers = room.MaxPlayers,
				Players = room.Members.Select(m => new RelayEvent { Sender = m.Key, NickName = m.Value }).ToList()
			};
		}

		static void Send(Room room, int sender, int[] targets, RelayEvent relayEvent)
		{
			foreach (int actor in room.Members.Keys)
			{
				if (targets == null ? actor != sender : targets.Contains(actor))
				{
					room.Queues[actor].Add(relayEvent);
				}
			}
		}
	}
}

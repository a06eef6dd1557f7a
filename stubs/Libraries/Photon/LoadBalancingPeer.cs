// Stands in for Photon's LoadBalancingPeer: the client's queues of operations to send and events received; no Photon server is reached.
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon.LoadBalancing
{
	public class LoadBalancingPeer
	{
		/// <summary>
		/// Guards every queue and room of the process: the game sends from a timer thread too.
		/// </summary>
		internal static readonly object SyncRoot = new object();

		internal readonly Queue<Action> Outgoing = new Queue<Action>();
		internal readonly Queue<EventData> Incoming = new Queue<EventData>();

		/// <summary>
		/// Sends one queued operation; true while more are waiting.
		/// </summary>
		public bool SendOutgoingCommands()
		{
			lock (SyncRoot)
			{
				if (Outgoing.Count == 0)
				{
					return false;
				}
				Outgoing.Dequeue()();
				return Outgoing.Count > 0;
			}
		}
	}
}

// Stands in for Photon's LoadBalancingPeer: the client's queue of operations to send to the relay (RelayClient).
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon.LoadBalancing
{
	public class LoadBalancingPeer
	{
		/// <summary>
		/// Guards every client's queue and room: the game sends from a timer thread too.
		/// </summary>
		internal static readonly object SyncRoot = new object();

		internal readonly Queue<Action> Outgoing = new Queue<Action>();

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

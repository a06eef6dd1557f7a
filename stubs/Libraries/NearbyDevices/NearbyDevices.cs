// Stands in for the nearby-devices plug-in: a published message goes to the relay of the game server's stand-in (RelayClient), and a subscriber finds the messages the other games publish there.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;

public class NearbyDevices
{
	/// <summary>
	/// Asks the relay for the published messages while subscribed, twice a second.
	/// </summary>
	private class Poller : MonoBehaviour
	{
		private float wait;

		public void Update()
		{
			wait -= Time.deltaTime;
			if (wait <= 0f)
			{
				wait = 0.5f;
				instance.Poll();
			}
		}
	}

	private static readonly NearbyDevices instance = new NearbyDevices();
	private readonly string device = Guid.NewGuid().ToString();
	private bool connected;
	private byte[] published;
	private Poller poller;
	private List<byte[]> found = new List<byte[]>();

	public static NearbyDevices Instance
	{
		get { return instance; }
	}

	public Action<bool> OnConnected { get; set; }
	public Action OnPublish { get; set; }
	public Action OnSubscribe { get; set; }
	public Action<bool, byte[]> OnMessage { get; set; }

	public void Initialize()
	{
		connected = true;
		if (OnConnected != null)
		{
			OnConnected(connected);
		}
	}

	public void Publish(byte[] payload)
	{
		if (!connected)
		{
			return;
		}
		published = payload;
		RelayClient.Call("relaypublish", new { Device = device, Data = payload });
		if (OnPublish != null)
		{
			OnPublish();
		}
	}

	public void Unpublish(byte[] payload)
	{
		if (published == payload)
		{
			published = null;
			RelayClient.Call("relaypublish", new { Device = device });
		}
	}

	/// <summary>
	/// Listens for the messages of the other games: OnMessage(true, message) for each one published, (false,
	/// message) when it is taken back.
	/// </summary>
	public void Subscribe()
	{
		if (!connected)
		{
			return;
		}
		if (poller == null)
		{
			GameObject go = new GameObject("NearbyDevices");
			UnityEngine.Object.DontDestroyOnLoad(go);
			poller = go.AddComponent<Poller>();
		}
		if (OnSubscribe != null)
		{
			OnSubscribe();
		}
	}

	public void Unsubscribe()
	{
		if (poller != null)
		{
			UnityEngine.Object.Destroy(poller.gameObject);
		}
		poller = null;
		found.Clear();
	}

	public void Shutdown()
	{
		Unpublish(published);
		Unsubscribe();
		connected = false;
	}

	private void Poll()
	{
		RelayReply reply = RelayClient.Call("relaymessages", new { Device = device });
		if (reply == null || OnMessage == null)
		{
			return;
		}
		List<byte[]> before = found;
		found = reply.Messages;
		foreach (byte[] message in before.Where(m => !found.Any(m.SequenceEqual)))
		{
			OnMessage(false, message);
		}
		foreach (byte[] message in found.Where(m => !before.Any(m.SequenceEqual)))
		{
			OnMessage(true, message);
		}
	}
}

// Stands in for the nearby-devices plug-in: connects, publishes and subscribes, but no nearby device is ever found.
using System;

public class NearbyDevices
{
	private static readonly NearbyDevices instance = new NearbyDevices();
	private bool connected;
	private byte[] published;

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
		}
	}

	/// <summary>
	/// Listens for the messages of nearby devices; there are none, so OnMessage is never called.
	/// </summary>
	public void Subscribe()
	{
		if (!connected)
		{
			return;
		}
		if (OnSubscribe != null)
		{
			OnSubscribe();
		}
	}

	public void Unsubscribe()
	{
	}

	public void Shutdown()
	{
		published = null;
		connected = false;
	}
}

// Stands in for the Bluetooth plug-in's Bluetooth: searching and advertising find no device, so nothing connects and nothing is sent.
using System.Collections.Generic;
using UnityEngine;

namespace TelreVo.Multiplayer.Bluetooth
{
	public class Bluetooth : MonoBehaviour
	{
		public static Bluetooth Instance { get; private set; }

		private string searchingService;
		private string discoverableService;
		private readonly HashSet<string> connectedDevices = new HashSet<string>();

		void Awake()
		{
			Instance = this;
		}

		/// <summary>
		/// Looks for a server offering the service; none is in range.
		/// </summary>
		public void SearchDevice(string uuid)
		{
			searchingService = uuid;
		}

		/// <summary>
		/// Offers the service to clients; none is in range to connect.
		/// </summary>
		public void Discoverable(string uuid)
		{
			discoverableService = uuid;
		}

		public void ExtendDiscoverability()
		{
		}

		public void Disconnect()
		{
			searchingService = null;
			discoverableService = null;
			connectedDevices.Clear();
		}

		public void DisconnectDevice(string deviceId)
		{
			connectedDevices.Remove(deviceId);
		}

		public void ChangeInternalPeripheralName(string oldDeviceId, string newDeviceId)
		{
			if (connectedDevices.Remove(oldDeviceId))
			{
				connectedDevices.Add(newDeviceId);
			}
		}

		/// <summary>
		/// Sends the data to a connected device; no device is connected, so it goes nowhere.
		/// </summary>
		public void Send(string deviceId, byte[] data, bool reliable, bool cacheUnsent)
		{
		}
	}
}

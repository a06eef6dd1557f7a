// Stands in for the Bluetooth plug-in's BluetoothEventListener: holds the callbacks for connections, discovery and data.
using System;
using UnityEngine;

namespace TelreVo.Multiplayer.Bluetooth
{
	public class BluetoothEventListener : MonoBehaviour
	{
		public static BluetoothEventListener Instance { get; private set; }

		public Action<string, string> onConnected;
		public Action<string, string> onDisconnected;
		public Action<int> onServerDiscoverable;
		public Action<int> onClientDiscovery;
		public Action<string, byte[]> sendComplete;
		public Action<byte[]> onReceiveData;

		void Awake()
		{
			Instance = this;
		}
	}
}

// Stands in for the Bluetooth plug-in's BtClient: the client side of a link, which no device ever opens here.
using UnityEngine;

namespace TelreVo.Multiplayer.Bluetooth
{
	public class BtClient : MonoBehaviour
	{
	}
}

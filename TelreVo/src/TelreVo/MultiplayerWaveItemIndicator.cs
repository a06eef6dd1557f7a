/*
 * Holds Dot and Arrow GameObject references, with no behaviour of its own.
 */
using UnityEngine;
using TelreVo;

namespace TelreVo
{
	public class MultiplayerWaveItemIndicator : MonoBehaviour
	{
		public GameObject Dot;
		public GameObject Arrow;
	}
}

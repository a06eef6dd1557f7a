using UnityEngine;

namespace TelreVo
{
	/// <summary>
	/// Part of a summon effect prefab: points at the character icon that the skill fills in.
	/// </summary>
	public class SpawnCharacterIcon : MonoBehaviour
	{
		public GameObject character;
	}
}

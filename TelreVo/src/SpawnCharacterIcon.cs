using UnityEngine;

/// <summary>
/// On the summon skill's screen effect: holds the character icon that shows the summoned hero.
/// </summary>
public class SpawnCharacterIcon : MonoBehaviour
{
	public GameObject character;
}

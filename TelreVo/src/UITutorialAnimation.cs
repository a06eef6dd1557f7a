/*
 * Holds one public Animation reference, set by other code or in the Unity inspector.
 */
using UnityEngine;

public class UITutorialAnimation : MonoBehaviour
{
	public Animation anim;
}

// Stands in for ex2D's exScreenPosition: the screen anchor that a HUD group is pinned to.
using UnityEngine;

public class exScreenPosition : MonoBehaviour
{
	public Anchor anchor = Anchor.MidCenter;
}

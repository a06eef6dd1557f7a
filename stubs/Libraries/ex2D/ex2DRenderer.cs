// Stands in for ex2D's ex2DRenderer: the camera component that draws the sprites; nothing is drawn here.
using UnityEngine;

public class ex2DRenderer : MonoBehaviour
{
	public static ex2DRenderer instance;

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}
}

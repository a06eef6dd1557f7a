/*
 * On start, adds each direct child of this object to its exClipping component, doing nothing
 * without one.
 */
using UnityEngine;

public class UIAddClipping : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		exClipping clipping = GetComponent<exClipping> ();
		if (clipping == null)
			return;
		
		foreach (Transform t in clipping.gameObject.transform)
		{
			clipping.Add(t.gameObject);
		}
	}
}

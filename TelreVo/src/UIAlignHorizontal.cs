/*
 * Lays out Anchor's children in one row centred on the anchor, Width apart, and shrinks this
 * object so the row's span fits within 1870 units. Two variants run the same layout and then set
 * depth, and optionally height, in pairs from both ends.
 */
using UnityEngine;

public class UIAlignHorizontal : MonoBehaviour
{
	public Transform	Anchor;
	public float		Width;

	public void Add (GameObject obj)
	{
		obj.transform.parent = Anchor;
	}

	public void Arrange ()
	{
		int num_children = Anchor.childCount;
		float total_width = (num_children - 1) * Width;
		
		for (int i = 0; i < num_children; i++)
		{
			Transform t = Anchor.GetChild (i);
			Vector3 pos = Vector3.zero;
			// Example with 3 children and Width 100: total_width is 200 and x is -100, 0, 100.
			pos.x = (float) i * Width - (total_width * 0.5f);
			t.localPosition = pos;
			t.gameObject.layer = Anchor.gameObject.layer;
		}

		// A span of 200 keeps scale 1. A single child gives 1870 / 0, which is infinity, and Min
		// still returns 1.
		this.transform.localScale = Vector3.one * Mathf.Min(1870f / total_width, 1f);
	}
	
	// for 7-(Rem) UI alinments
	public void ArrangeToCenter ()
	{
		Arrange ();
		
		int Limit = Anchor.transform.childCount;
		Vector3 pos = Vector3.zero;
		// Pairs child i with child Limit-i-1 and gives both z = -i, so the middle ends up nearest;
		// 5 children get z 0, -1, -2, -1, 0.
		for (int i=0; i < Mathf.CeilToInt( (Limit) / 2f); i++)
		{
			Transform t = Anchor.transform.GetChild(i);
			pos = t.localPosition;
			pos.z = -i;
			t.localPosition = pos;
			
			t = Anchor.transform.GetChild(Limit-i-1);
			pos = t.localPosition;
			pos.z = -i;
			t.localPosition = pos;
		}
	}
	
	public void ArrangeHeight(float yIncrement)
	{
		Arrange ();
		
		int Limit = Anchor.transform.childCount;
		Vector3 pos = Vector3.zero;
		for (int i=0; i < Mathf.CeilToInt( (Limit) / 2f); i++)
		{
			Transform t = Anchor.transform.GetChild(i);
			pos = t.localPosition;
			pos.z = -i;
			pos.y = yIncrement;
			t.localPosition = pos;
			
			t = Anchor.transform.GetChild(Limit-i-1);
			pos = t.localPosition;
			pos.z = -i;
			pos.y = yIncrement;
			t.localPosition = pos;
		}
	}
}

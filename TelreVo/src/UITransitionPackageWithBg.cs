/*
 * Adds a background that is centred and hidden on creation, shown when the entry's tear phase
 * starts, and hidden again during the exit's scale phase.
 */
using UnityEngine;

public class UITransitionPackageWithBg : UITransitionPackage
{
	public UISplitScreen gachaBg;

	public override void OnCreated ()
	{
		base.OnCreated ();
		Vector3 pos = gachaBg.transform.position;
		// Only x and y are reset, so the background keeps its own depth.
		pos.x = 0;
		pos.y = 0;
		gachaBg.transform.position = pos;
		if(gachaBg.gameObject.activeSelf)
		{
			gachaBg.gameObject.SetActive(false);
		}
	}

	protected override void TickTear(float t)
	{
		base.TickTear(t);
		if(curState == State.transitionIn)
		{
			if(!gachaBg.gameObject.activeSelf)
			{
				gachaBg.gameObject.SetActive(true);
			}
		}
	}

	protected override void TickScale(float t)
	{
		base.TickScale(t);

		if(curState == State.transitionOut)
		{
			if(gachaBg.gameObject.activeSelf)
			{
				gachaBg.gameObject.SetActive(false);
			}
		}
	}
}

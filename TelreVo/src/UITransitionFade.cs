/*
 * Fades a black cover sprite by curValue, from clear to opaque, or the other way round when
 * isFadeIn is set.
 */
using UnityEngine;

public class UITransitionFade : UITransition 
{
	public ex3DSprite cover;
	public bool isFadeIn = false;

	private Color startColor = new Color(0,0,0,0);
	private Color fadeColor = new Color(0,0,0,1);

	public override void SetState(State s)
    {
		base.SetState(s);
		// The base call has already applied the first colour. The cover is then made visible and
		// placed at the UI camera's z plus 50.
		if(s == State.transitionIn || s == State.transitionOut)
		{
			if(!cover.gameObject.activeSelf)
			{
				cover.gameObject.SetActive(true);
			}
			
			Vector3 coverPos = cover.transform.position;
			FluidUICamera fcam = FluidUICamera.GetFluidUICamera();
			
			if(fcam != null)
			{
				coverPos.z = fcam.camera.transform.position.z + 50;
				cover.transform.position = coverPos;
			}
		}
	}

	public override void OnTransitionIn()
    {
		base.OnTransitionIn();
		// The cover is hidden once an entry completes.
		cover.gameObject.SetActive(false);
	}

	public override void OnTransition ()
    {
		float fadeValue = curValue;

		if(isFadeIn)
		{
			// With isFadeIn set, curValue 0.25 gives an alpha of 0.75.
			fadeValue = Mathf.Clamp01(1f - curValue);
		}

		cover.color = Color.Lerp(startColor,fadeColor,fadeValue);
	}
}

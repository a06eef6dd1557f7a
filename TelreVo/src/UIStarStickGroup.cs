using UnityEngine;
using System.Collections.Generic;
using TelreVo.Game.Shared;

/// <summary>
/// The star sticks of a stage: one icon per star, lit when earned, covered by slime while not yet
/// earned, and placed along the score bar at their required score.
/// </summary>
public class UIStarStickGroup : MonoBehaviour
{
	public UIMultiStateIcon[] starstickSprites;
	public ex3DSprite[] slimeSprites;
	public GameObject[] decoSprites;

	/// <summary>
	/// Shows the first count sticks; the first starCount are lit, and those from prevStarCount on
	/// are covered by slime.
	/// </summary>
	public void Set(int starCount, int prevStarCount, int count)
	{
		for (int i = 0; i < starstickSprites.Length; i++)
		{
			bool shown = i < count;
			starstickSprites[i].gameObject.SetActive(shown);
			if (shown)
				starstickSprites[i].SetState(i < starCount ? (int)UIMultiStateIcon.State.OVER : (int)UIMultiStateIcon.State.DEFAULT);

			if (decoSprites != null && i < decoSprites.Length && decoSprites[i] != null)
				decoSprites[i].SetActive(shown);
			if (slimeSprites != null && i < slimeSprites.Length && slimeSprites[i] != null)
				slimeSprites[i].gameObject.SetActive(shown && i >= prevStarCount);
		}
	}

	/// <summary>
	/// Places stick i at the share of the bar width that its required score takes: the first at
	/// firstStarMarkerProgress, the others spread over the rest up to maxStarReqScore.
	/// </summary>
	public void AlignBasedOnReqScore(List<StagePropertiesResource> properties, float width, float firstStarMarkerProgress, int maxStarReqScore)
	{
		if (properties == null || properties.Count == 0)
			return;

		int firstReq = properties[0].StarstickUnlock.ReqValues[0];
		int count = Mathf.Min(properties.Count, starstickSprites.Length);
		for (int i = 0; i < count; i++)
		{
			float p = firstStarMarkerProgress;
			if (i > 0 && maxStarReqScore > firstReq)
			{
				int req = properties[i].StarstickUnlock.ReqValues[0];
				p = (float)(req - firstReq) / (float)(maxStarReqScore - firstReq) * (1f - firstStarMarkerProgress) + firstStarMarkerProgress;
			}

			Transform t = starstickSprites[i].transform;
			Vector3 pos = t.localPosition;
			pos.x = p * width;
			t.localPosition = pos;
		}
	}
}

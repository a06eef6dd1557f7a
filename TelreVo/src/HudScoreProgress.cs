/*
 * Drives a score bar whose fill has two linear segments. Scores up to the first star-stick
 * requirement fill the bar up to firstStarMarkerProgress, and scores between the first and last
 * requirements fill the rest. Init reads both requirements from the current stage, picks where the
 * first marker sits from the stage's star-stick count, sets the markers, and lays the bar out
 * through OnOrientationChanged. Flash starts a fading highlight on one marker, which Tick must
 * then advance every frame. SetScore maps a raw score to the bar's 0–100 value.
 */
using UnityEngine;
using TelreVo;

public class HudScoreProgress : UIProgressBar
{
	public UIStarStickGroup starstickReqScoreMarkers;
	public float firstStarMarkerProgress = 0.3f;
	private int maxStarReqScore;
	private int firstStartReqScore;

	public ex3DSprite coverBar;
	public GameObject sparkleLoop;
	public ex3DSprite highlight;
	private float flashDuration;
	private float flashTimer;
	private int flashCount;
	private int flashMaxCount;
	private int starIndex;

	public const float landscapeWidth = 350;
	public const float portraitWidth = 480;
	
	public void Init()
	{
		Stage stage = Stage.Current;
		// The last star-stick's first requirement marks a full bar. The index MaxStarStickCount -
		// 1 needs the stage to have at least one star-stick.
		maxStarReqScore = stage.Resource.GetProperties(stage.Logic.MaxStarStickCount - 1).StarstickUnlock.ReqValues[0];
		firstStartReqScore = stage.Resource.GetProperties(0).StarstickUnlock.ReqValues[0];
		// With a zero requirement at either end there is no scale to fill against, so the bar is
		// hidden. OnOrientationChanged then returns early because the object is inactive.
		if (firstStartReqScore == 0 || maxStarReqScore == 0)
			this.gameObject.SetActive(false);

		int starCount = PlayerHelper.GetStageStarStickCount(stage.Resource.Id, Player.Instance.UserState.Progression);
		// Star-stick counts outside 1–3 keep the serialized or previously set
		// firstStarMarkerProgress. With a single star-stick, the first marker is the end of the
		// bar.
		switch (stage.Logic.MaxStarStickCount)
		{
			case 1:
				firstStarMarkerProgress = 1;
				break;
			case 2:
				firstStarMarkerProgress = 0.4f;
				break;
			case 3:
				firstStarMarkerProgress = 0.3f;
				break;
		}
		starstickReqScoreMarkers.Set(starCount, starCount, stage.Logic.MaxStarStickCount);

		OnOrientationChanged();
	}

	public void Flash(float interval, int count, int starIndex)
	{
		flashMaxCount = count;
		flashDuration = interval;
		flashTimer = 0.0f;
		flashCount = 0;

		this.starIndex = starIndex;
		this.highlight.gameObject.SetActive(true);
		sparkleLoop.gameObject.SetActive(true);

		// The rainbow effect spawns one unit along +z from the chosen marker's sprite, so
		// starIndex must be a valid marker index.
		ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxGenericRainbow, starstickReqScoreMarkers.starstickSprites[starIndex].transform.position + Vector3.forward, null);
	}

	public void SetEnableStar(bool enable, int index)
	{
		starstickReqScoreMarkers.starstickSprites[index].iconSprite.enabled = enable;
		if (starstickReqScoreMarkers.slimeSprites[index] != null)
			starstickReqScoreMarkers.slimeSprites[index].gameObject.SetActive(false);
	}

	public void Tick(float dt)
	{
		if (flashCount >= flashMaxCount)
			return;

		Color endColor = Color.white;
		endColor.a = 0;
		// t is taken before flashTimer advances, so each cycle starts at opaque white and fades
		// toward transparent white. The marker icon and its slime sprite copy the highlight
		// colour.
		float t = Mathf.Clamp01(flashTimer / flashDuration);
		flashTimer += dt;
		highlight.color = Color.Lerp(Color.white, endColor, t);
		starstickReqScoreMarkers.starstickSprites[starIndex].iconSprite.color = highlight.color;
		if (starstickReqScoreMarkers.slimeSprites[starIndex] != null)
			starstickReqScoreMarkers.slimeSprites[starIndex].color = highlight.color;

		// After flashMaxCount cycles the sparkle and highlight are hidden, and the early return at
		// the top turns later ticks into no-ops.
		if (flashTimer >= flashDuration)
		{
			flashCount++;
			flashTimer = 0.0f;
			if (flashCount >= flashMaxCount)
			{
				sparkleLoop.gameObject.SetActive(false);
				highlight.gameObject.SetActive(false);
			}
		}
	}

	public void SetScore(int score)
	{
		float p = 0;
		if (firstStartReqScore != 0 && maxStarReqScore != 0 || firstStartReqScore != maxStarReqScore)
		{
			// Example with firstStartReqScore 1000, maxStarReqScore 3000 and
			// firstStarMarkerProgress 0.3. Score 500 gives 0.5 × 0.3 = 0.15. Score 2000 gives
			// (1000 / 2000) × 0.7 + 0.3 = 0.65. The value then becomes 15 or 65.
			p = (float) score / (float) firstStartReqScore ;
			if (p <= 1f)
			{
				p *= firstStarMarkerProgress;
			}
			else if(firstStartReqScore < maxStarReqScore)
			{
				// Above the first requirement, the score is mapped onto the span that remains
				// after the first marker.
				p = ((float) (score - firstStartReqScore) / (float) (maxStarReqScore - firstStartReqScore)) * (1f - firstStarMarkerProgress) + firstStarMarkerProgress;
			}
		}
		value = p * 100f;
	}

	public void OnOrientationChanged()
	{
		Stage stage = Stage.Current;
		if (stage == null || stage.Resource == null)
			return;

		if (!gameObject.activeSelf)
			return;

		float width = landscapeWidth;
		FluidUICamera fluidUICamera = FluidUICamera.GetFluidUICamera();
		// Any orientation other than LandscapeLeft, including LandscapeRight, uses the portrait
		// width.
		if (fluidUICamera.currentOrientation != DeviceOrientation.LandscapeLeft)
		{
			width = portraitWidth;
		}

		Vector3 pos = transform.localPosition;
		// Places the bar's origin half a width left of the parent, e.g. -175 in landscape. The
		// background, highlight and cover are then resized to match, with the cover 10 wider.
		pos.x = -width / 2;
		transform.localPosition = pos;
		highlight.width = width;
		sp_bg.width = width;
		coverBar.width = width + 10;
		// The fill is refreshed first, then the markers are aligned against the sp_bg width that
		// was just set.
		OnUpdateValue();
		starstickReqScoreMarkers.AlignBasedOnReqScore(stage.Resource.Properties, sp_bg.width, firstStarMarkerProgress, maxStarReqScore);
	}
}

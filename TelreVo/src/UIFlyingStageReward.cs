/*
 * Plays the reveal for a treasure box, star or flag reward. Play resets the element through
 * Initialize, shows the dark overlay and the matching sprite, stores the target and callback, and
 * picks the first state. A treasure flies above the screen, reappears at the bottom, rises to the
 * centre in Animate, then flies to the target in AnimateFlashy. A star or flag starts in animate,
 * shows the ribbon and effects for two seconds, then flies to the target in its own flashy step.
 * The done state runs the callback once, hides the overlay and returns true.
 */
using System;
using UnityEngine;

public class UIFlyingStageReward : TelreVo.StageElement
{
	public enum State
	{
		idle,
		offscreen,
		animate,
		animateFlashy,
		physics,
		done
	}

	public enum eRewardType
	{
		TREASURE,
		STAR,
		FLAG
	}

	public GameObject elementVisual;

	public SpriteRenderer TreasureBox;

	public SpriteRenderer Star;

	public SpriteRenderer Flag;

	public AnimationCurve getCurve;

	public GameObject getRibbon;

	public GameObject showFx;

	public GameObject getFlash;

	public GameObject flashEnd;

	public AnimationCurve posCurveY;

	public AnimationCurve scaleCurve;

	/// <summary>
	/// Drives Tick. Done returns true after the callback, and physics falls through to base.Tick.
	/// </summary>
	public UIFlyingStageReward.State state;

	/// <summary>
	/// Cleared right after it runs, so extra ticks in the done state do not call it again.
	/// </summary>
	protected Action completeCallback;

	private Vector3 startPos;

	private Vector3 startScale;

	private Vector3 startFlagScale;

	/// <summary>
	/// A two-point path rebuilt for each phase: start to above the screen, then the bottom edge to
	/// the origin, then the origin to the target.
	/// </summary>
	private Spline.Path path;

	private Vector3 targetPos;

	private float duration;

	private float time;

	private float scale;

	private TelreVo.Timer scaleTimer;

	private TelreVo.Timer spinTimer;

	private float spinDir;

	private Vector3 setter;

	private Vector3 targetPosition;

	private UIFlyingStageReward.eRewardType currentRewardType;

	/// <summary>
	/// Normalises the star and flag flight to the icon. It is 0.3 s for every reward type.
	/// </summary>
	private float animToIconDuration;

	public void Play(UIFlyingStageReward.eRewardType rewardType, Vector3 position, Vector3 targetPosition, EasingType easing, bool easeIn, bool easeOut, float duration, float delay, Action callback, Action beginCallback = null)
	{
		this.Initialize(rewardType);
		this.completeCallback = callback;
		base.transform.position = position;
		this.duration = duration;
		this.targetPosition = targetPosition;
		targetPosition.z = this.elementVisual.transform.position.z;
		this.time = 0f;
		this.path = new Spline.Path();
		Vector3 viewportPos = TelreVo.Hud.Instance.camera2d.WorldToViewportPoint(base.transform.position);
		// A viewport y of 2 is one full screen height above the top edge. x is then set to world
		// 0, so the flight also centres horizontally.
		viewportPos.y = 2f;
		Vector3 aboveScreen = TelreVo.Hud.Instance.camera2d.ViewportToWorldPoint(viewportPos);
		Vector3 startPoint = base.transform.position;
		Vector3 exitPoint = aboveScreen;
		exitPoint.x = 0f;
		exitPoint.z = startPoint.z;
		this.path.path = new Vector3[]
		{
			startPoint,
			exitPoint
		};
		switch (rewardType)
		{
		case UIFlyingStageReward.eRewardType.TREASURE:
			AudioUtils.FireCustomEvent("FlyingStageReward00");
			this.state = UIFlyingStageReward.State.offscreen;
			break;
		case UIFlyingStageReward.eRewardType.STAR:
			AudioUtils.FireCustomEvent("FlyingStageReward00");
			this.state = UIFlyingStageReward.State.animate;
			break;
		case UIFlyingStageReward.eRewardType.FLAG:
			AudioUtils.FireCustomEvent("FlyingStageReward00");
			this.state = UIFlyingStageReward.State.animate;
			break;
		}
	}

	private void Initialize(UIFlyingStageReward.eRewardType rewardType)
	{
		this.currentRewardType = rewardType;
		TelreVo.Hud.Instance.darkField.gameObject.SetActive(true);
		base.transform.localScale = Vector3.one;
		this.spinTimer.Set(0f);
		this.scaleTimer.Set(0f);
		this.completeCallback = null;
		this.time = 0f;
		this.getRibbon.SetActive(false);
		this.getFlash.SetActive(false);
		this.flashEnd.SetActive(false);
		this.showFx.SetActive(false);
		this.elementVisual.SetActive(true);
		Vector3 localPosition = Vector3.zero;
		// The visual sits at z -51 relative to this element.
		localPosition.z = -51f;
		switch (rewardType)
		{
		case UIFlyingStageReward.eRewardType.TREASURE:
			this.animToIconDuration = 0.3f;
			break;
		case UIFlyingStageReward.eRewardType.STAR:
			this.animToIconDuration = 0.3f;
			break;
		case UIFlyingStageReward.eRewardType.FLAG:
			this.animToIconDuration = 0.3f;
			break;
		}
		this.elementVisual.transform.localPosition = localPosition;
		this.elementVisual.transform.localScale = Vector3.one;
		this.TreasureBox.gameObject.SetActive(false);
		this.Star.gameObject.SetActive(false);
		this.Flag.gameObject.SetActive(false);
		base.PersistOnStageDone = false;
		base.AutoRemoveByTick = false;
		base.WaitBeforeGameOver = true;
		if (rewardType == UIFlyingStageReward.eRewardType.TREASURE)
		{
			this.TreasureBox.gameObject.SetActive(true);
		}
		else if (rewardType == UIFlyingStageReward.eRewardType.STAR)
		{
			this.Star.gameObject.SetActive(true);
		}
		else if (rewardType == UIFlyingStageReward.eRewardType.FLAG)
		{
			this.Flag.gameObject.SetActive(true);
		}
	}

	public override bool Tick(float dt)
	{
		switch (this.state)
		{
		case UIFlyingStageReward.State.idle:
			return false;
		case UIFlyingStageReward.State.offscreen:
			// Only a treasure moves in this state; a star or flag just waits.
			if (this.currentRewardType == UIFlyingStageReward.eRewardType.STAR)
			{
				return false;
			}
			if (this.currentRewardType == UIFlyingStageReward.eRewardType.FLAG)
			{
				return false;
			}
			this.FlyOffscreen(dt);
			return false;
		case UIFlyingStageReward.State.animate:
			if (this.currentRewardType == UIFlyingStageReward.eRewardType.STAR)
			{
				this.AnimateStar(dt);
				return false;
			}
			if (this.currentRewardType == UIFlyingStageReward.eRewardType.FLAG)
			{
				this.AnimateFlag(dt);
				return false;
			}
			this.Animate(dt);
			return false;
		case UIFlyingStageReward.State.animateFlashy:
			if (this.currentRewardType == UIFlyingStageReward.eRewardType.STAR)
			{
				this.AnimateStarFlashy(dt);
				return false;
			}
			if (this.currentRewardType == UIFlyingStageReward.eRewardType.FLAG)
			{
				this.AnimateFlagFlashy(dt);
				return false;
			}
			this.AnimateFlashy(dt);
			return false;
		case UIFlyingStageReward.State.done:
			if (this.completeCallback != null)
			{
				this.completeCallback();
				this.completeCallback = null;
			}
			TelreVo.Hud.Instance.darkField.gameObject.SetActive(false);
			return true;
		}
		// The physics state, and any state not listed, is handled by base.Tick.
		return base.Tick(dt);
	}

	private bool FlyOffscreen(float dt)
	{
		this.Fly(dt, UIFlyingStageReward.State.animate);
		Vector3 viewportPos = TelreVo.Hud.Instance.camera2d.WorldToViewportPoint(base.transform.position);
		// Tests a band from -1 to 1 in viewport units, wider than the visible range of 0 to 1.
		return viewportPos.x < -1f || viewportPos.x > 1f || viewportPos.y < -1f || viewportPos.y > 1f;
	}

	private void Fly(float dt, UIFlyingStageReward.State nextState = UIFlyingStageReward.State.idle)
	{
		float splineDuration = 0.3f;
		// t uses time + dt, so the first frame already moves. The path end is reached at 0.3 s and
		// held until time reaches 1 s.
		float t = Mathf.Clamp01((this.time + dt) / splineDuration);
		this.setter = Spline.Interp(this.path, t, EasingType.Linear, true, true);
		base.transform.position = this.setter;
		this.time += dt;
		if (this.time >= 1f)
		{
			this.state = nextState;
			Vector3 topEdge = TelreVo.Hud.Instance.camera2d.WorldToViewportPoint(base.transform.position);
			topEdge.y = 1f;
			topEdge = TelreVo.Hud.Instance.camera2d.ViewportToWorldPoint(topEdge);
			// Flips the sign of the top edge's world y. For example, a top edge at y 640 places
			// the element at y -640.
			base.transform.position = new Vector3(base.transform.position.x, topEdge.y * -1f, base.transform.position.z);
			this.getRibbon.SetActive(true);
			this.getRibbon.transform.localScale = Vector3.one;
			// Animate reads this path: from the bottom position up to the origin.
			this.path.path = new Vector3[]
			{
				base.transform.position,
				Vector3.zero
			};
			this.time = 0f;
		}
	}

	private void AnimateStar(float dt)
	{
		this.time += dt;
		this.getRibbon.transform.localScale = Vector3.one;
		this.getRibbon.SetActive(true);
		this.showFx.SetActive(true);
		// After two seconds showing the ribbon, the flight starts from wherever the visual
		// currently is.
		if (this.time >= 2f)
		{
			this.state = UIFlyingStageReward.State.animateFlashy;
			this.path.path = new Vector3[]
			{
				Vector3.zero,
				this.targetPosition
			};
			this.time = 0f;
			this.startPos = this.elementVisual.transform.position;
			this.flashEnd.transform.position = this.targetPosition;
		}
	}

	private void AnimateFlag(float dt)
	{
		this.time += dt;
		this.getRibbon.transform.localScale = Vector3.one;
		this.getRibbon.SetActive(true);
		this.showFx.SetActive(true);
		if (this.time >= 2f)
		{
			this.state = UIFlyingStageReward.State.animateFlashy;
			this.path.path = new Vector3[]
			{
				Vector3.zero,
				this.targetPosition
			};
			this.time = 0f;
			this.startPos = this.elementVisual.transform.position;
			// Stored so AnimateFlagFlashy can halve the flag sprite during the flight.
			this.startFlagScale = this.elementVisual.transform.Find("StarFlagGroup/FlagSpriteGroup").localScale;
			this.flashEnd.transform.position = this.targetPosition;
		}
	}

	private void Animate(float dt)
	{
		float riseDuration = 0.5f;
		// Rises from path[0].y to 0 over 0.5 s, taking x and z from the origin. From y -640, the
		// element is at -320 after 0.25 s.
		this.time += Time.deltaTime;
		float t = this.time / riseDuration;
		float y = Mathf.Lerp(this.path.path[0].y, this.path.path[1].y, t);
		Vector3 position = this.path.path[1];
		position.y = y;
		base.transform.position = position;
		if (this.time / riseDuration > 0.5f)
		{
			this.getRibbon.SetActive(true);
			this.getRibbon.transform.localScale = Vector3.one;
		}
		if (this.time / riseDuration >= 1f)
		{
			this.state = UIFlyingStageReward.State.animateFlashy;
			this.path.path = new Vector3[]
			{
				Vector3.zero,
				this.targetPosition
			};
			this.time = 0f;
			this.startPos = this.elementVisual.transform.position;
			// Captured so scaleCurve multiplies the visual's scale at the moment the flight
			// begins.
			this.startScale = this.elementVisual.transform.localScale;
			this.showFx.SetActive(true);
			this.getFlash.SetActive(true);
			this.flashEnd.transform.position = this.targetPosition;
		}
	}

	private void AnimateStarFlashy(float dt)
	{
		// Progress gains dt/0.3 per frame, so the flight to the icon ends after about 0.3 s.
		this.time += dt / this.animToIconDuration;
		Vector3 flightPos = this.targetPosition;
		// Height follows posCurveY from 0 to the target's y, z is pinned to the flag depth, and
		// the whole position blends from startPos by time.
		flightPos.y = TelreVo.Math.Utils.Lerp(0f, flightPos.y, this.posCurveY.Evaluate(this.time), false);
		flightPos.z = UIDepthDefinition.LeaderFlag;
		this.elementVisual.transform.position = TelreVo.Math.Utils.Lerp(this.startPos, flightPos, this.time, false);
		if (this.time > 1f)
		{
			AudioUtils.FireCustomEvent("GachaInstallmentWink");
			// The end flash is spawned from the pool at the target.
			ObjectPool.Instance.SpawnObject(this.flashEnd, this.targetPosition, null, null).SetActive(true);
			this.time = 0f;
			this.getRibbon.SetActive(false);
			this.getFlash.SetActive(false);
			this.showFx.SetActive(false);
			this.state = UIFlyingStageReward.State.done;
		}
	}

	private void AnimateFlagFlashy(float dt)
	{
		this.time += dt / this.animToIconDuration;
		Vector3 flightPos = this.targetPosition;
		flightPos.y = TelreVo.Math.Utils.Lerp(0f, flightPos.y, this.posCurveY.Evaluate(this.time), false);
		flightPos.z = UIDepthDefinition.LeaderFlag;
		this.elementVisual.transform.position = TelreVo.Math.Utils.Lerp(this.startPos, flightPos, this.time, false);
		// The flag sprite shrinks linearly to half its captured scale during the flight.
		this.elementVisual.transform.Find("StarFlagGroup/FlagSpriteGroup").localScale = TelreVo.Math.Utils.Lerp(this.startFlagScale, this.startFlagScale / 2f, this.time, false);
		if (this.time > 1f)
		{
			AudioUtils.FireCustomEvent("GachaInstallmentWink");
			ObjectPool.Instance.SpawnObject(this.flashEnd, this.targetPosition, null, null).SetActive(true);
			this.time = 0f;
			this.getRibbon.SetActive(false);
			this.getFlash.SetActive(false);
			this.showFx.SetActive(false);
			this.state = UIFlyingStageReward.State.done;
		}
	}

	private void AnimateFlashy(float dt)
	{
		// The treasure flight uses the duration passed to Play rather than animToIconDuration.
		this.time += dt / this.duration;
		Vector3 flightPos = this.targetPosition;
		flightPos.y = TelreVo.Math.Utils.Lerp(0f, flightPos.y, this.posCurveY.Evaluate(this.time), false);
		flightPos.z = UIDepthDefinition.LeaderFlag;
		// The ribbon vanishes within the first quarter of the flight: at 0.125 its scale is 0.5.
		this.getRibbon.transform.localScale = Vector3.one * Mathf.Clamp01(1f - this.time * 4f);
		this.elementVisual.transform.position = TelreVo.Math.Utils.Lerp(this.startPos, flightPos, this.time, false);
		Vector3 flightScale = this.startScale * this.scaleCurve.Evaluate(this.time);
		// z is held at 1 so the curve scales only x and y.
		flightScale.z = 1f;
		this.elementVisual.transform.localScale = flightScale;
		if (this.time > 1f)
		{
			AudioUtils.FireCustomEvent("GachaInstallmentWink");
			ObjectPool.Instance.SpawnObject(this.flashEnd, this.targetPosition, null, null).SetActive(true);
			this.state = UIFlyingStageReward.State.done;
		}
	}
}

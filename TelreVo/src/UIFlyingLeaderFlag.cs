/*
 * Drives a flag element through a small state machine. Create places it at the flag depth, shows
 * either the plain visual or the case visual depending on whether the stage was cleared before,
 * and starts the sparkle effect. It stays idle until OnGet or OnLost is called from outside. OnGet
 * detaches it, spins and grows it toward the screen centre over 1.5 seconds, then marks the flag
 * as collected on the current stage, while the base-class flight carries it to the all-clear HUD
 * icon as it shrinks. OnLost tosses it upward and lets gravity pull it down until it leaves the
 * HUD camera's view.
 */
using UnityEngine;

public class UIFlyingLeaderFlag : UIStageElement
{
	private enum InnerState
	{
		idle,
		lost,
		get,
		getagain,
		fadeout
	}

	/// <summary>
	/// Selects what Tick does each frame. Create sets it to idle, so nothing moves until OnGet or
	/// OnLost changes it.
	/// </summary>
	private UIFlyingLeaderFlag.InnerState innerState;

	/// <summary>
	/// Velocity in units per second, used only by TickLost. It starts at (100, 800, 0) and is
	/// damped and pulled down every frame.
	/// </summary>
	private Vector3 dropVelocity;

	public GameObject leaderFlagCase;

	public ParticleSystem blingVfx;

	private const float ScaleDownDuration = 1.5f;

	/// <summary>
	/// True when the current stage was cleared before. In that case the case object is shown
	/// instead of elementVisual, both at creation and again after the spin-in.
	/// </summary>
	private bool ShowFlagCase;

	/// <summary>
	/// Shared clock for the spin-in and the shrink. It is reset to 0 by OnGet and again at the
	/// handover, so each phase counts from zero.
	/// </summary>
	private float animationTime;

	private float startScale;

	private Vector3 startPosition;

	/// <summary>
	/// Set together with endAnimateScale when the spin-in ends. TickScale blends from this scale to
	/// half size.
	/// </summary>
	private Vector3 beginAnimateScale;

	private Vector3 endAnimateScale;

	public static UIFlyingLeaderFlag Create(Vector3 position)
	{
		// Overrides the caller's z so the flag always draws at its defined UI depth.
		position.z = UIDepthDefinition.LeaderFlag;
		UIFlyingLeaderFlag leaderFlag = TelreVo.Stage.Current.AddElement(TelreVo.BoardVfx.Instance.flyingLeaderFlag, position, new object[0]) as UIFlyingLeaderFlag;
		leaderFlag.innerState = UIFlyingLeaderFlag.InnerState.idle;
		leaderFlag.ShowFlagCase = TelreVo.Stage.ClearedCurrentStageBefore();
		leaderFlag.elementVisual.gameObject.SetActive(!leaderFlag.ShowFlagCase);
		leaderFlag.leaderFlagCase.gameObject.SetActive(leaderFlag.ShowFlagCase);
		leaderFlag.blingVfx.Play();
		return leaderFlag;
	}

	public override void Initialize(params object[] args)
	{
		// The flag survives stage completion and is not removed by the base tick, so its own
		// states decide when it ends.
		base.PersistOnStageDone = true;
		base.AutoRemoveByTick = false;
	}

	public override bool IsStage3CoreItem()
	{
		return true;
	}

	/// <summary>
	/// Idle and getagain always return false. Lost returns true once the flag is off-screen. Get
	/// leaves the result to base.Tick, which runs the flight started at the end of the spin-in.
	/// </summary>
	public override bool Tick(float dt)
	{
		switch (this.innerState)
		{
		case UIFlyingLeaderFlag.InnerState.idle:
			return false;
		case UIFlyingLeaderFlag.InnerState.get:
			this.TickScale(dt);
			return base.Tick(dt);
		case UIFlyingLeaderFlag.InnerState.getagain:
			return this.TickGetAgain(dt);
		case UIFlyingLeaderFlag.InnerState.fadeout:
			return this.TickFadeOut(dt);
		case UIFlyingLeaderFlag.InnerState.lost:
			return this.TickLost(dt);
		default:
			return true;
		}
	}

	public void OnLost()
	{
		// Detaching makes the world-space motion that follows independent of whatever held the
		// flag.
		base.transform.parent = null;
		this.innerState = UIFlyingLeaderFlag.InnerState.lost;
		this.dropVelocity = Vector3.right * 100f + Vector3.up * 800f;
	}

	public void OnGet()
	{
		base.transform.parent = null;
		this.animationTime = 0f;
		// Only x is sampled, so the spin-in treats the current scale as uniform.
		this.startScale = base.transform.localScale.x;
		this.startPosition = base.transform.position;
		this.innerState = UIFlyingLeaderFlag.InnerState.getagain;
	}

	private void TickScale(float dt)
	{
		// Vector3.Lerp clamps t, so after 1.5 s the scale holds at endAnimateScale. For example,
		// at 0.75 s t is 0.5, halfway between the two scales.
		float t = this.animationTime / ScaleDownDuration;
		base.transform.localScale = Vector3.Lerp(this.beginAnimateScale, this.endAnimateScale, t);
		this.animationTime += dt;
	}

	private bool TickGetAgain(float dt)
	{
		this.startPosition.z = UIDepthDefinition.FloatingText;
		this.animationTime += dt;
		// This is a quarter-sine ease-out: progress goes from 0 to 1 as time goes from 0 to 1.5 s.
		// At 0.75 s it is sin(π/4) ≈ 0.707, so most of the travel happens early.
		float y = Mathf.Sin(this.animationTime / 1.5f * Mathf.PI * 0.5f);
		base.transform.position = Vector3.Lerp(this.startPosition, Vector3.zero + Vector3.forward * UIDepthDefinition.FloatingText, y);
		float angle = Mathf.Lerp(0f, -360f, y);
		base.transform.localRotation = Quaternion.AngleAxis(angle, Vector3.forward);
		// The scale grows from 1 to 1 + 2·startScale. With a startScale of 1 the flag ends three
		// times its size.
		float scaleGain = Mathf.Lerp(0f, 2f, y) * this.startScale;
		base.transform.localScale = Vector3.one * scaleGain + Vector3.one;
		if (this.animationTime >= 1.5f)
		{
			base.transform.localRotation = Quaternion.identity;
			this.AwardScore();
			this.animationTime = 0f;
			this.innerState = UIFlyingLeaderFlag.InnerState.get;
			// The base flight runs from here to the all-clear icon over 1.5 s. On arrival it
			// spawns a star burst there and sets the icon to state 1.
			base.Play(base.transform.position + Vector3.forward * UIDepthDefinition.FloatingText, TelreVo.Hud.Instance.iconAllClear.gameObject.transform.position + Vector3.forward * UIDepthDefinition.FloatingText, 1.5f, 0f, delegate
			{
				ObjectPool.Instance.SpawnObject(TelreVo.BoardVfx.Instance.starBurstFx, TelreVo.Hud.Instance.iconAllClear.gameObject.transform.position, null, null);
				TelreVo.Hud.Instance.iconAllClear.SetState(1);
			});
			// The shrink starts from the exact scale the spin-in reached, so there is no jump, and
			// it ends at 0.5 over the same 1.5 s as the flight.
			base.transform.localScale = (this.beginAnimateScale = Vector3.one * scaleGain + Vector3.one);
			this.endAnimateScale = Vector3.one * 0.5f;
			this.elementVisual.gameObject.SetActive(!this.ShowFlagCase);
		}
		return false;
	}

	private bool TickFadeOut(float dt)
	{
		this.animationTime += dt;
		if (this.animationTime >= 1f)
		{
			this.innerState = UIFlyingLeaderFlag.InnerState.idle;
			this.state = UIStageElement.State.done;
			return true;
		}
		return false;
	}

	private void AwardScore()
	{
		TelreVo.Stage.Current.GotLeaderFlag = true;
	}

	private System.Collections.IEnumerator FadeOut()
	{
		base.StartCoroutine(GuiHelper.TranslateTo(this.leaderFlagCase, base.transform.localPosition + Vector3.up * 100f, 0.5f, null, EasingType.Linear, true, true));
		yield return base.StartCoroutine(GuiHelper.Fade(this.leaderFlagCase, 0.5f, true, false, default(Color)));
		this.innerState = UIFlyingLeaderFlag.InnerState.get;
		this.state = UIStageElement.State.done;
		yield break;
	}

	private bool TickLost(float dt)
	{
		// Each frame the flag moves, loses 1% of its velocity, then gains three times gravity. For
		// example, at dt 0.02 the first step moves it (2, 16, 0).
		base.transform.position += this.dropVelocity * dt;
		this.dropVelocity *= 0.99f;
		this.dropVelocity += Physics.gravity * 3f * dt;
		// Spins 2 degrees per frame, regardless of dt.
		base.transform.Rotate(0f, 0f, 2f);
		return !GameUtils.IsInViewport(TelreVo.Hud.Instance.camera2d, base.transform.position, 1f);
	}
}

/*
 * Drives a visual effect element through a small state machine that is ticked each frame. A Play
 * overload either sets it to follow an eased spline path (animate) or sends it flying under
 * damped, gravity-pulled motion (physics), which may then hand over to a spline leg toward a
 * target. When the motion ends, the state becomes done; the next Tick calls the completion
 * callback once and returns true. Separately, a boing scale channel and a flip channel run on
 * their own timers every tick, whatever the state.
 */
using UnityEngine;
using System;
using TelreVo;

public class UIStageElement : StageElement
{
	
	public enum State
	{
		idle,
		animate,
		physics,
		done
	}
	
	public GameObject elementVisual;
	public SpriteRenderer spriteRenderer;
	
	public State state;
	private EasingType easing = EasingType.Cubic;
	private bool easeIn = true;
	
	private Action beginCallback;
	protected Action completeCallback;
	
	private Spline.Path path;
	private Color[] colors;
	private int colorIndex;
	private bool easeOut = false;
	private Vector3 targetPos = Vector3.zero;
	/// <summary>
	/// -1 means there is no scale target.
	/// </summary>
	private float targetScale = -1;
	
	private float duration = 0;
	private float physicsDuration = 0;
	/// <summary>
	/// Elapsed time in the animate state; remaining physics time in the physics state.
	/// </summary>
	private float time = 0;
	
	private Vector3 velocity = Vector3.zero;
	
	private float delay = 0;
	
	private float scale;
	private Timer scaleTimer;
	private Timer spinTimer;
	private float spinDir;
	
	private float spinSpeed = 0;
	
	private Vector3 setter;
	
	private bool physicsOnlyNoTarget = false;
	
	
	public override void Initialize(params object[] args)
	{
		base.Initialize();
		Hc = new HexCoord(-1, -1);
		
		// The element starts idle, with the visual hidden until a Play call shows it.
		state = State.idle;
		
		
		if (elementVisual != null)
		{
			spriteRenderer = elementVisual.GetComponent<SpriteRenderer>();
			elementVisual.SetActive(false);
		}
		
		PersistOnStageDone = true;
		AutoRemoveByTick = true;
	}
	
	public void Play(Vector3 from, Vector3 to, float duration, float delay, Action callback)
	{
		// This call resolves to the parameterless Initialize below, not the params override, so it
		// only resets scale, timers and callbacks.
		Initialize();
		this.completeCallback = callback;
		transform.position = from;
		this.duration = duration;
		time = 0;
		this.delay = delay;
		path = new Spline.Path();
		// The middle control point lies halfway and is lifted 100 units, giving an arc. For
		// example, from (0,0) to (200,0) the middle is (100,100).
		Vector3 addArc = (to - from) * 0.5f;
		addArc.y += 100f;
		path.path = new Vector3[] {from, from + addArc, to};
		elementVisual.SetActive(true);
		state = State.animate;
	}
	
	public void Play(Vector3[] points, EasingType easing, bool easeIn, bool easeOut, float duration, float delay, Action callback,
		Action beginCallback = null)
	{
		Initialize();
		this.completeCallback = callback;
		this.beginCallback = beginCallback;
		this.transform.position = points[0];
		this.duration = duration;
		time = 0;
		this.delay = delay;
		path = new Spline.Path();
		path.path = points;
		this.easing = easing;
		this.easeIn = easeIn;
		this.easeOut = easeOut;
		elementVisual.SetActive(true);
		state = State.animate;
	}
	
	public void Play(Vector3[] points, Color[] colors, EasingType easing, bool easeIn, bool easeOut, float duration, float delay, 
		Action callback)
	{
		this.colors = colors;
		// Stores the colours that Animate blends through, then starts the spline play.
		Play(points, easing, easeIn, easeOut, duration, delay, callback);
	}
	
	public void Play(Vector3 launchVelocity, Vector3 targetPosition, float physicsDuration, float animateDuration,
		float delay, Action callback)
	{
		Initialize();
		// time counts down the physics phase, and duration is kept for the spline leg to
		// targetPosition that follows.
		time = physicsDuration;
		this.delay = delay;
		this.duration = animateDuration;
		this.velocity = launchVelocity;
		this.targetPos = targetPosition;
		completeCallback = callback;
		elementVisual.SetActive(true);
		state = State.physics;
	}
	
	public void Play(Vector3 launchVelocity, Vector3 targetPosition, float physicsDuration, float animateDuration,
		float delay, float spinSpeed, Action callback)
	{
		Initialize();
		time = physicsDuration;
		this.delay = delay;
		this.duration = animateDuration;
		this.velocity = launchVelocity;
		this.spinSpeed = spinSpeed;
		this.targetPos = targetPosition;
		completeCallback = callback;
		elementVisual.SetActive(true);
		state = State.physics;
	}
	
	public void Play(Vector3 launchVelocity, Vector3 targetPosition, float targetScale, float physicsDuration, float animateDuration,
		float delay, float spinSpeed, Action callback)
	{
		Initialize();
		time = physicsDuration;
		this.delay = delay;
		this.duration = animateDuration;
		this.velocity = launchVelocity;
		this.spinSpeed = spinSpeed;
		this.targetScale = targetScale;
		this.physicsDuration = physicsDuration;
		this.targetPos = targetPosition;
		completeCallback = callback;
		elementVisual.SetActive(true);
		state = State.physics;
	}

    public void Play(Vector3 launchVelocity, float physicsDuration, float animateDuration,
                     float delay, Action callback)
    {
        Initialize();
        time = physicsDuration;
        this.delay = delay;
        this.duration = animateDuration;
        this.velocity = launchVelocity;

        completeCallback = callback;
        elementVisual.SetActive(true);
        state = State.physics;
        // Set after Initialize, which clears it, so this play ends with physics and has no leg to
        // a target.
        physicsOnlyNoTarget = true;
    }
	
	void Initialize()
	{
		transform.localScale = Vector3.one;
		spinTimer.Set(0);
		scaleTimer.Set(0);
		beginCallback = null;
		completeCallback = null;
        physicsOnlyNoTarget = false;
	}
	
	public void PlayBoing(float duration, float maxScale)
	{
		scaleTimer.Set(duration);
		spinTimer.Set(0);
	}
	
	public void PlaySpin(float duration)
	{
		spinTimer.Set(duration);
		scaleTimer.Set(0);
		spinDir = -1;
	}
	
	public override bool Tick(float dt)
	{
		TickScaleChannel(dt);
		TickSpinChannel(dt);
		
		switch (state)
		{
		case State.idle:
			return false;
		case State.physics:
			AnimatePhysics(dt);
			return false;
		case State.animate:
			Animate(dt);
			return false;
		case State.done:
			if (completeCallback != null)
			{
				completeCallback();
				completeCallback = null;
			}
			return true;
		}
		return base.Tick(dt);
	}
	
	void AnimatePhysics(float dt)
	{
		if (delay > 0)
		{
			delay -= dt;
			return;
		}
		
		setter = transform.position + velocity * dt;
		// Depth is held at the target's z, so only x and y move.
		setter.z = targetPos.z;
		transform.position = setter;
		
		transform.localEulerAngles += Vector3.forward * spinSpeed * dt;
		spinSpeed *= Mathf.Clamp01(1 - dt);
		
		// Per-tick drag of 1% plus tripled gravity; the spin speed also decays by dt each tick.
		velocity *= 0.99f;
		velocity += Physics.gravity * 3 * dt;
		
		if (targetScale > -1)
		{
			// Scale moves from one toward targetScale as physics time runs out. For example, with
			// 0.3 of 1 second left, it is 70 percent of the way.
			float normed = physicsDuration > 0 ? (physicsDuration - time) / physicsDuration : 1;
			transform.localScale = Vector3.Lerp(Vector3.one, new Vector3(targetScale, targetScale, 1), normed);
		}
		
		time -= dt;
		if (time <= 0)
		{
            if (duration > 0 && !physicsOnlyNoTarget)
            {
                // Hands over to a spline arc from the current position to the target with no
                // delay. The callback is passed in, so it survives the reset inside Play, and
                // Animate then eases the scale back from targetScale to one.
                Play(transform.position, targetPos, duration, 0, completeCallback);
            }
            else
            {
                state = State.done;
            }
		}
		
	}
	
	void TickScaleChannel(float dt)
	{
		if (scaleTimer.IsFinished)
		{
			return;
		}
		
		scaleTimer.Update(dt);
		// Scale follows the shared boing curve over the timer and is set back to one when the
		// timer finishes.
		float scale = BoardVfx.Instance.genericBoing.Evaluate(scaleTimer.Normalized());
		
		transform.localScale = Vector3.one * scale;
		if (scaleTimer.IsFinished)
		{
			transform.localScale = Vector3.one;
		}
	}
	
	void TickSpinChannel(float dt)
	{
		if (spinTimer.IsFinished)
		{
			return;
		}
		
		spinTimer.Update(dt);
		
		// Flips the x scale from 1 to -1 and back, reversing direction and restarting the timer at
		// each end.
		if (spinDir < 0)
		{
			setter = transform.localScale;
			setter.x = Mathf.Lerp(1, -1, spinTimer.Normalized());
			transform.localScale = setter;
			
			if (setter.x <= -1)
			{
				spinDir = 1;
                spinTimer.Reset();
			}
		}
		else
		{
			setter = transform.localScale;
			setter.x = Mathf.Lerp(-1, 1, spinTimer.Normalized());
			transform.localScale = setter;
			
			if (setter.x >= 1)
			{
				spinDir = -1;
                spinTimer.Reset();
			}
		}
	}
	
	void Animate(float dt)
	{
		if (delay > 0)
		{
			delay -= dt;
			return;
		}
		
		// Runs on the first animated tick only, while time is still 0.
		if (time == 0 && beginCallback != null)
        {
            beginCallback();
		}
			
		float normalized = Mathf.Clamp01(time / duration);

        transform.position = Spline.Interp(path, normalized, easing, easeIn, easeOut);
		
		transform.localEulerAngles += Vector3.forward * spinSpeed * dt;
		spinSpeed *= Mathf.Clamp01(1 - dt);
		
		if (targetScale > -1)
		{
			transform.localScale = Vector3.Lerp(new Vector3(targetScale, targetScale, 1), Vector3.one, normalized);
		}
		
		if (colors != null && colors.Length >= 2)
		{
			// Picks the colour pair for the current progress; subtracting 1.001 keeps index+1 in
			// range at progress 1. Example: three colours at progress 1 give index 1, blending
			// colours 1 and 2.
			colorIndex = (int)Math.Floor(normalized * (colors.Length - 1.001f));
			spriteRenderer.color = Color.Lerp(colors[colorIndex], colors[colorIndex + 1], normalized);
		}
					
					
		time += dt;
		// Done is set only after the final position has been applied, and the callback runs on the
		// next Tick.
		if (normalized >= 1)
		{
			state = State.done;
		}
	}
}

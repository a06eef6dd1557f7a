/*
 * Moves a character along a three-point spline over a set duration, while interpolating its scale
 * and z rotation. Move records the path, the scale and rotation ranges, and the timing, then
 * switches the state to move. Each external call to Tick advances TickMove until the move time
 * reaches the duration and the state returns to idle, which callers detect through IsIdle.
 * MoveSpline reuses Move and then bends the middle point off the straight line. SetAcceleration
 * must follow Move, because Move resets it.
 */
using UnityEngine;

public class TutorialCharacter : MonoBehaviour
{
	public enum State
	{
		idle,
		move,
		done,
	};
	
	public UICharacterIcon icon;
	public SpriteRenderer ice;
	
	// movement config
	float moveDuration = 1.0f;
	float moveSpeed = 1f;
	
	bool scaleEnabled;
	Vector3 startScale;
	Vector3 endScale;
	
	bool rotationEnabled;
	float startRotation;
	float endRotation;
	
	float moveTime;
	float moveAcc;
	
	State state;
	
	/// <summary>
	/// Three-point path allocated on the first Move and reused afterwards: start, middle, end.
	/// </summary>
	Spline.Path path = new Spline.Path();
	
	public void Tick(float dt)
	{
		// Only the move state does any work. Idle and done do nothing.
		switch (state)
		{
		case State.move:
			TickMove(dt);
			break;
		}
	}
	
	/// <summary>
	/// Also true before any Move, because state defaults to idle, the enum's first member.
	/// </summary>
	public bool IsIdle()
	{
		return (state == State.idle);
	}
	
	public void Move(float duration, Vector3 start, Vector3 end, float start_s = 1, float end_s = 1, float start_r = 0f, float end_r = 0f)
	{
		// path
		if (path.path == null)
			path.path = new Vector3[3];
		path.path[0] = start;
		path.path[2] = end;
		// The middle point defaults to the midpoint, which gives a straight path.
		path.path[1] = (start + end) * 0.5f;
		
		// sync positon
		transform.position = start;
		
		// scale config
		scaleEnabled = Mathf.Abs(start_s - end_s) >= 0.01f;
		if (scaleEnabled)
		{
			startScale.Set(start_s, start_s, 1);
			endScale.Set(end_s, end_s, 1);
		}
		
		// sync scale
		if (start_s != 1f)
			transform.localScale = new Vector3(start_s, start_s, 1);
		
		// rotation
		rotationEnabled = Mathf.Abs(start_r - end_r) >= 0.1f;
		if (rotationEnabled)
		{
			startRotation = start_r;
			endRotation = end_r;
		}
		
		// sync rotation
		if (start_r != 0f)
			transform.localRotation = Quaternion.Euler(0f, 0f, start_r);
		
		// movement config
		moveSpeed = 1f;
		// Acceleration is reset on every Move, so any SetAcceleration call must come afterwards.
		moveAcc = 0f;
		moveDuration = duration;
		moveTime = 0f;
		
		state = State.move;
	}
	
	/// <summary>
	/// Starts from the current world position, world x-scale and world z angle.
	/// </summary>
	public void Move(float duration, Vector3 end, float end_s, float end_r)
	{
		Vector3 start = transform.position;
		float start_s = transform.lossyScale.x;
		float start_r = transform.rotation.eulerAngles.z;
		
		Move (duration, start, end, start_s, end_s, start_r, end_r);
	}
	
	public void MoveSpline(float duration, Vector3 start, Vector3 end, float curve_ratio, float start_s = 1, float end_s = 1, float start_r = 0f, float end_r = 0f)
	{
		Move (duration, start, end, start_s, end_s, start_r, end_r);
		
		// path
		Vector3 p0 = path.path[0];
		Vector3 p1 = path.path[2];
		
		Vector3 diff = p0 - p1;
		// Perpendicular to the chord in the xy plane. For p0=(0,0) and p1=(100,0), diff is
		// (-100,0) and n is (0,-100). With a curve_ratio of 0.5, the middle point becomes
		// (50,-50).
		Vector3 n = new Vector3(-diff.y, diff.x, 0);
		Vector3 mid = (p0 + p1) * 0.5f;
		
		path.path[1] = mid + n * curve_ratio;
	}
	
	public void SetAcceleration(float a)
	{
		moveAcc = a;
	}
	
	public void PlayAnimation(string anim_name)
	{
		animation.Stop();
		animation.Play(anim_name);
	}
	
	public void StopAnimation()
	{
		animation.Stop();
	}
	
	public void SetActive(bool is_active)
	{
		if(gameObject.activeSelf != is_active)
			gameObject.SetActive(is_active);
	}
	
	void TickMove(float dt)
	{
		// Speed grows by moveAcc once per call, not per second, so the effect depends on the frame
		// rate.
		moveSpeed += moveAcc;
		moveTime += dt * moveSpeed;
		
		// For example, a duration of 1.5 at moveTime 0.75 gives 0.5. Clamping stops overshoot on
		// the final frame.
		float time01 = Mathf.Clamp01(moveTime / moveDuration);
		
		// position
		transform.position = Spline.Interp(path, time01, EasingType.Linear);
		
		// scale
		if (scaleEnabled)
			transform.localScale = Vector3.Lerp(startScale, endScale, time01);
		
		// rotation
		if (rotationEnabled)
		{
			// Plain linear blend of the two angles, so 0 to 900 gives two and a half full turns.
			float rot = startRotation * (1-time01) + endRotation * time01;
			transform.localRotation = Quaternion.Euler(0, 0, rot);
		}
		
		// done ?
		if (moveTime >= moveDuration)
		{
			state = State.idle;
		}
	}
}

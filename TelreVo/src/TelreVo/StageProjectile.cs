/*
 * Moves a sprite in a straight line from one point to another at a given speed, then holds an
 * impact phase. Create spawns the element through the stage, and Initialize sets it up. Tick runs
 * the flight, then calls the hit callback on each impact tick and returns true once the impact
 * time is over. One Timer serves both phases.
 */
using UnityEngine;
using System;

namespace TelreVo
{
	public class StageProjectile : StageElement
	{
		private enum State
		{
			Flying,
			Impact
		}

		public SpriteRenderer sprite;
		private Action<StageProjectile> HitCallback {get; set;}

		public Vector3 fromPos;
		public Vector3 toPos;
		public Timer timer;
		private float impactDuration;
		private State state;

		//===============================================================
		public static StageProjectile Create(SpriteRenderer sprite, Vector3 from, Vector3 to,
								float speed, float impactDuration, Action<StageProjectile> hitCallback)
		{
			StageProjectile p = (StageProjectile)Stage.Current.AddElement(BlockPool.Instance.stageProjectile, from);
			p.Initialize(sprite, from, to, speed, impactDuration, hitCallback);
			return p;
		}

		//===============================================================
		public void Initialize(SpriteRenderer sprite, Vector3 from, Vector3 to, float speed, float impactDuration, Action<StageProjectile> hitCallback)
		{
			state = State.Flying;			
			// Only the sprite asset is copied; this element's own renderer is parented to it and
			// centred.
			this.sprite.sprite = sprite.sprite;
			this.sprite.transform.parent = CachedTransform;
			this.sprite.transform.localPosition = Vector3.zero;

			CachedTransform.position = from;
			fromPos = from;
			fromPos.z = UIDepthDefinition.StageElements;

			toPos = to;
			toPos.z = UIDepthDefinition.StageElements;

			// Turns the element so its local up axis points from the start toward the target.
			CachedTransform.localRotation = Quaternion.LookRotation(Vector3.forward, (to - from).normalized);

			this.impactDuration = impactDuration;

			float d = Vector3.Distance(fromPos, toPos);
			// Flight time is distance over speed: 6 units at speed 12 give a 0.5 timer.
			float t = d / speed;
			timer.Set(t);

			HitCallback = hitCallback;
		}

		//===============================================================
		public override bool Tick(float dt)
		{
			switch(state)
			{
			case State.Flying:
				FlyingTick(dt);
				return false;
			case State.Impact:
				return ImpactTick(dt);
			default:
				return true;
			}
		}

		//===============================================================
		private void FlyingTick(float dt)
		{
			timer.Update(dt);
			CachedTransform.position = Vector3.Lerp(fromPos, toPos, timer.Normalized());
			if(timer.IsFinished)
			{
				timer.Set(impactDuration);
				state = State.Impact;
			}
		}

		//===============================================================
		private bool ImpactTick(float dt)
		{
			timer.Update(dt);
			// The callback runs on every impact tick, not just once, until the timer finishes.
			HitCallback(this);
			return timer.IsFinished;
		}
	}
}

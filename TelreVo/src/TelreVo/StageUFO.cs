/*
 * A flying UFO board element that hops between free slots until matches hit it enough times. It
 * waits for the board to be idle before subscribing to match and board-clear events, then flies a
 * curved path to a slot, idles there, and repeats. Each hit steps down through FlightProps,
 * swapping the sprite and playing a short hop to a new slot; after the last hit it is scored and
 * rises away. If it stays idle past AppearDuration it flies off screen instead. Tick returns true
 * only from those two exits, once the UFO is outside the viewport.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Game.Shared;

namespace TelreVo
{
	public class StageUFO : StageElement
	{
		public SpriteRenderer spriteRenderer;
		public Sprite[] sprites;
		public Transform shadow;
		public ex3DSprite			getmeText;
		public GameObject treasureBox;
		public Animation treasureAnimator;
		public exTextureInfo		getmeEN;
		public exTextureInfo		getmeJA;

		private enum State
		{
			waitForBoardIdle,
			idle,
			hit,
			animate,
			offscreen,
			done,
			clear
		};
		private State state;

		Spline.Path path;
		float flyDuration, flyTime, idleTime, appearTime, dieTime;
		Vector3 dieVelocity, setter;
		GimmickProps_GBS_UFO_FLYER_00 props;
		/// <summary>
		/// Index into FlightProps for the current speed and idle time. It starts at the last entry,
		/// drops by one per hit, and the UFO dies when it goes below zero, so with three entries
		/// the third hit kills it.
		/// </summary>
		int stateIndex;
		Timer hitTimer;
		Transform cachedCloudTransform;
		Transform cachedTreasureTransform;
		Vector3 treasureLocalPos;
		Vector3 shadowLocalPos;
		float cloudScaleAng;
		eStageId belongStageId;

		/// <summary>
		/// Only an idle UFO is unlocked; moving, hit and dying states are all locked.
		/// </summary>
		public override bool IsLocked
		{
			get { return state != State.idle; }
		}

		public override void Initialize(params object[] args)
		{
			base.Initialize();
			Initialize((GimmickProps_GBS_UFO_FLYER_00)args[0]);
		}

		void Initialize(GimmickProps_GBS_UFO_FLYER_00 props)
		{
			this.props = props;
			transform.localScale = Vector3.one;
			path = new Spline.Path();
			path.path = new Vector3 [3];
			PersistOnStageDone = false;
			AutoRemoveByTick = true;
			// Starts at the last flight entry, so FlightProps needs at least one entry; the sprite
			// index is clamped to the sprite array.
			stateIndex = props.FlightProps.Count-1;
			spriteRenderer.sprite = sprites[Mathf.Clamp(stateIndex, 0, sprites.Length-1)];
			flyTime = idleTime = appearTime = 0.0f;
			dieTime = 2.0f;
			dieVelocity = Vector3.zero;
			FindLandingPosition(false);
			state = State.waitForBoardIdle;
			gameObject.SetActive(true);
			if(props.FlightProps[stateIndex].FlySpeed != 0.0f)
			{
				float len = (path.path [2] - path.path [0]).magnitude;
				flyDuration = (len) / props.FlightProps[stateIndex].FlySpeed;
			}
			
			AudioUtils.FireCustomEvent("StarAppear");
			getmeText.gameObject.SetActive(true);
			
			if( GameData.Instance.currentLanguage == eLanguages.ja )
				getmeText.textureInfo = getmeJA;
			else
				getmeText.textureInfo = getmeEN;
			
			spriteRenderer.gameObject.SetActive(true);
			cachedCloudTransform = spriteRenderer.transform;
			cachedTreasureTransform = treasureBox.transform;
			treasureLocalPos = cachedTreasureTransform.localPosition;
			shadowLocalPos = shadow.localPosition;
			cloudScaleAng = 0.0f;
			treasureAnimator.Play();
			belongStageId = Stage.Current.Resource.Id;
		}

		public override void Shutdown()
		{
			UnregisterEvent();
		}

		public override bool Tick(float dt)
		{
			// appearTime grows only while idle or flying between slots. Once it passes
			// AppearDuration while idle, the UFO plans a path to a doubled random off-screen point
			// and halves the duration, so it leaves at twice its flight speed.
			if(state == State.idle || state == State.animate){
				appearTime += dt;
			}
			if(state == State.idle && appearTime >= props.AppearDuration){
				FindLandingPosition(true);
				flyDuration *= 0.5f;
				state = State.offscreen;
			}
			UpdateShadow();
			if(state != State.hit)
				UpdateCloudScale(dt);
			switch(state)
			{
			case State.waitForBoardIdle:
				WaitForBoardIdle();
				break;
			case State.idle:
				Idle(dt);
				break;
			case State.hit:
				Hit(dt);
				break;
			case State.animate:
				Fly(dt);
				break;
			case State.offscreen:
				return FlyOffscreen(dt);
			case State.done:
				return Die(dt);
			}
			return false;
		}

		void UpdateCloudScale(float dt)
		{
			// Bobble animation
			cloudScaleAng += dt*2.0f;
			float x = Mathf.Sin(cloudScaleAng * 1.4f) * 0.06f;
			float y = Mathf.Cos(cloudScaleAng) * 0.04f;
			cachedCloudTransform.localScale = Vector3.one + new Vector3 (x, y, 0.0f);
		}

		void FindLandingPosition(bool allow_offscreen)
		{
			// x and y stay zero when no free slot is found; z is replaced below with the current
			// depth.
			Vector3 landingPos = new Vector3 (0,0,-1.6f);
			if(allow_offscreen)
			{
				landingPos = FluidUICamera.GetFluidUICamera().GetRandomPointOffScreen(Stage.Current.Rand.Rand);
				landingPos *= 2.0f;
			}
			else
			{
				Slot slot = Stage.Current.Logic.FindAvailableElementSlot(false, false);
				if(null != slot)
				{
					landingPos.x = slot.Position.x;
					landingPos.y = slot.Position.y;
				}
			}

			Vector3 from = this.transform.position;
			Vector3 to = landingPos;
			to.z = from.z;
			float len = (to - from).magnitude;
			flyDuration = (len) / props.FlightProps[stateIndex].FlySpeed;
			flyTime = 0.0f;
			path.path[0] = from;
			path.path[2] = to;
			// The control point is the midpoint pushed along the perpendicular by 0.4 of the path
			// length, which bends the flight. Example: from (0,0) to (100,0) the tangent is
			// (-100,0), the normal is (0,-100) and the control point is (50,-40).
			Vector3 tangent = from - to;
			Vector3 normal = new Vector3(-tangent.y, tangent.x, 0.0f);
			Vector3 offsetPos = (from+to)*0.5f;
			path.path[1] = offsetPos + normal*0.4f;
		}

		void Fly(float dt, State nextState = State.idle)
		{
			// Samples the spline one step ahead, clamped at the end. Hc follows the position so
			// OnGroupMatched can test whether a match covers the UFO.
			float time = Mathf.Clamp01( (flyTime + dt) / flyDuration);
			setter = Spline.Interp (path, time, EasingType.Quadratic, true, true);
			setter.z = UIDepthDefinition.UFO;
			transform.position = setter;
			Hc = HexUtils.WorldToHex(transform.position);
			flyTime += dt;
			if(flyTime >= flyDuration)
			{
				state = nextState;
			}
		}

		void Idle(float dt)
		{
			idleTime += dt;
			if (idleTime >= props.FlightProps [stateIndex].IdleDuration)
			{
				idleTime = 0.0f;
				FindLandingPosition(false);
				state = State.animate;
			}
		}

		void Hit(float dt)
		{
			// Hit reaction
			hitTimer.Update(dt);
			if (hitTimer.IsFinished)
			{
				// Reset local values
				cachedCloudTransform.localScale = Vector3.one;
				cachedCloudTransform.localRotation = Quaternion.identity;
				cachedTreasureTransform.localPosition = treasureLocalPos;
				cachedTreasureTransform.localRotation = Quaternion.identity;
				shadow.localPosition = shadowLocalPos;
				
				// Set next target
				CachedTransform.position = path.path [2];
				idleTime = 0.0f;
				FindLandingPosition(false);
				treasureAnimator.Play();
				state = State.animate;
				return;
			}
			float t = hitTimer.Normalized();

			// Cloud scale
			Vector3 scale = Vector3.one;
			// Cloud x swings between 1.0 and 2.0 over five cycles and y between 1.0 and 1.6 over
			// two, then blends back to 1 as t reaches 1.
			scale.x = 0.5f * Mathf.Sin (t * Mathf.PI * 10.0f - Mathf.PI*0.5f) + 1.5f;
			scale.y = 0.3f * Mathf.Sin (t * Mathf.PI * 4.0f - Mathf.PI*0.5f) + 1.3f;
			scale = Vector3.Lerp(scale, Vector3.one, t);
			scale.z = 1.0f;
			cachedCloudTransform.localScale = scale;
			// Cloud rot
			cachedCloudTransform.localRotation = Quaternion.Euler(0.0f, 0.0f, 10.0f * Mathf.Sin(t*Mathf.PI*4.0f) * ( 1.0f - t ));

			// fadeInT reaches 1 at half time, so the treasure finishes one full spin in the first
			// half of the hit.
			float fadeInT = Mathf.Clamp01 (t*2.0f);

			// Treasure rot
			float treasureAngle = 30.0f * Mathf.Sin(t*Mathf.PI*4.0f) * ( 1.0f - t );
			cachedTreasureTransform.localRotation = Quaternion.Euler(0.0f, 0.0f, treasureAngle + fadeInT*360.0f);

			// Travel
			Vector3 newPos;
			// The shadow moves straight to the target while the body arcs above it. 4(t - t²)
			// peaks at 1 when t is 0.5, so the arc tops out 200 units up.
			newPos = Vector3.Lerp (path.path [0], path.path [2], t);
			Hc = HexUtils.WorldToHex (newPos);
			shadow.position = newPos;
			// Treasure (pseudofly)
			newPos.y += (-t * t + t) * 4.0f * 200.0f;
			CachedTransform.position = newPos;

			newPos = treasureLocalPos;
			newPos.y += (-fadeInT * fadeInT + fadeInT) * 4.0f * 100.0f;
			cachedTreasureTransform.localPosition = newPos;
		}

		void WaitForBoardIdle()
		{
			// Handlers attach only once the board is idle, so matches that are resolving when the
			// UFO appears cannot hit it.
			if(!Stage.Current.Board.IsIdle)
				return;
			Stage.Current.Logic.GroupMatchedEvent += OnGroupMatched;
			Stage.Current.Logic.BoardClearedEvent += OnBoardCleared;
			state = State.animate;
		}

		bool FlyOffscreen(float dt)
		{
			Fly (dt, State.clear);
			UnregisterEvent();
			bool offscreen = !GameUtils.IsInViewport(Hud.Instance.camera2d, transform.position, 1.0f);
			if(offscreen)
				UnregisterEvent();
			return offscreen;
		}

		bool Die(float dt)
		{
			if(shadow.gameObject.activeSelf)
				shadow.gameObject.SetActive(false);

			if(getmeText.gameObject.activeSelf)
				getmeText.gameObject.SetActive(false);

			// Rises at dieVelocity, which the final hit sets to 2800 upward, until it leaves the
			// viewport.
			dieTime -= dt;
			Vector3 pos = transform.position + dieVelocity*dt;
			pos.z = UIDepthDefinition.DeadMonster;
			transform.position = pos;
			UnregisterEvent();
			return (!GameUtils.IsInViewport(Hud.Instance.camera2d, transform.position, 1.0f));
		}

		void UpdateShadow()
		{
			HexCoord hc = HexUtils.WorldToHex(transform.position);
			Slot slot = Stage.Current.Board.GetSlot(hc);
			// The shadow shows only over a slot holding a block, placed one unit below that block
			// in z.
			if(null == slot || null == slot.block)
			{
				if(shadow.gameObject.activeSelf)
					shadow.gameObject.SetActive(false);
				return;
			}

			if(!shadow.gameObject.activeSelf)
				shadow.gameObject.SetActive(true);

			Vector3 shadowPos = shadow.position;
			shadowPos.z = slot.block.transform.position.z-1.0f;
			shadow.position = shadowPos;
		}

		bool OnGroupMatched(Group group)
		{
			// Matches from another stage, matches during a hit or after death, and groups not
			// covering the UFO's hex are all ignored.
			if (Stage.Current.Resource.Id != belongStageId)
				return true;
			if(state == State.done || state == State.hit)
				return true;

			if(!group.Contains(Hc))
				return true;

			GameObject o = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxSnipeHeroGlow, HexUtils.HexToWorld(Hc.q, Hc.r), null, null);
			o.particleSystem.Play();

			UpdateHitState();
			return true;
		}

		void OnBoardCleared()
		{
			// A board clear hits the UFO wherever it is, unless it is already hit or dying.
			if(state == State.done || state == State.hit)
				return;

			UpdateHitState();
		}

		void UpdateHitState()
		{
			stateIndex--;
			// Below zero the UFO is removed, scored and sent upward. Otherwise it takes the sprite
			// for the new index and starts a one-second hop toward a newly planned slot.
			if(stateIndex < 0)
			{
				spriteRenderer.gameObject.SetActive(false);
				Stage.Current.OnUFORemoved(this);
				Stage.Current.AddGimmickScore(eGimmickId.GBS_UFO_FLYER_00);
				dieVelocity.y = 2800;
				state = State.done;
				UnregisterEvent();
			}
			else
			{
				treasureAnimator.Stop();
				cloudScaleAng = 0.0f;
				FindLandingPosition(false);
				spriteRenderer.sprite = sprites[Mathf.Clamp(stateIndex, 0, sprites.Length-1)];
				hitTimer.Set(1.0f);
				state = State.hit;
			}
		}

		void UnregisterEvent()
		{
			// Removing a handler that is not attached leaves the event unchanged, so repeated
			// calls do nothing extra.
			Stage.Current.Logic.GroupMatchedEvent -= OnGroupMatched;
			Stage.Current.Logic.BoardClearedEvent -= OnBoardCleared;
		}
	}
}

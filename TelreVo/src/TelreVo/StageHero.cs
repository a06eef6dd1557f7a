/*
 * Drives one hero piece that is launched from the board at monsters, with Tick dispatching a
 * per-frame state machine. Attack takes the target list and group, works out attack power and
 * hands the first monster to BeginAttack. The hero then jumps (JumpUp), hangs (JumpSuspend), and
 * either merges into its squad leader, starts a leader-style arc (GrowToAttack) or dives straight
 * in (Attack). On contact the nested TargetAvatar passes damage to the monster, and SetNextTarget
 * takes the next queued monster or ends in Knockback or Dead, which remove the hero from the
 * stage. Fields such as attackT, startPosition and currentScale are shared by every state and
 * reset on each transition. SetAttackParameters, and SetBigHero after it, are meant to run before
 * Attack, as SquadLeaderAttack does for bonus heroes.
 */
using UnityEngine;
using System.Collections.Generic;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;

namespace TelreVo
{
	public class StageHero : StageCharacter
	{
		#region Inspector variables

		/// <summary>
		/// Depth used for the first jump's startPosition and for the aim target in JumpTick, always
		/// offset by attackDelayTimer; a 0.36 s delay gives a z of -9.64.
		/// </summary>
		private const float ClosestZ			= -10.0f;
		/// <summary>
		/// Initial capacity of targetQueue only; a List grows past it, so this does not cap the
		/// number of targets.
		/// </summary>
		private const int	TargetQueueSize	= 10;
		/// <summary>
		/// Blend time for the merge offset in MergeWithLeaderTick; JumpSuspend starts
		/// postMergeDelayTimer at this value, so the offset starts fully blended out.
		/// </summary>
		private const float PostMergeDelay		= 0.1f;
		/// <summary>
		/// Seconds FadeIntoBeamTick waits before it shuts the hero down and removes it.
		/// </summary>
		private const float FadeDuration		= 1.2f;

		/// <summary>
		/// Sampled with a 0–1 input as a progress or speed factor by EnterBlockTick, AttackTick and
		/// MergeWithLeaderTick.
		/// </summary>
		public AnimationCurve DiveBombSpeed;
		/// <summary>
		/// Sampled with attackT/0.7 clamped to 0–1 in GrowToAttack to blend from currentScale to
		/// the suspend scale.
		/// </summary>
		public AnimationCurve GrowAndAttackScale;
		public CharacterRole characterRole;

		#endregion

		/// <summary>
		/// Wraps the monster being attacked and, once it dies, its StageDeadMonster; damage and
		/// miss calls are ignored after that switch.
		/// </summary>
		public class TargetAvatar
		{
			public StageCharacter monster;
			public StageDeadMonster deadMonster;
			
			/// <summary>
			/// Prefers the dead monster, so after the switch positions follow the corpse; null when
			/// neither is set.
			/// </summary>
			public Transform transform { get 
			{ 
				if (deadMonster != null) return deadMonster.transform;
				if (monster != null) return monster.transform; 
				return null;
			}}
			/// <summary>
			/// The monster's face transform when it has a face, otherwise the monster's own
			/// transform.
			/// </summary>
			public Transform visual { get 
			{ 
				if (monster != null && monster.face != null)
					return monster.face.transform;
				return monster.transform; 
			}}
			
			public void OnTargetDeadSwitch(StageDeadMonster deadMonster)
			{
				this.deadMonster = deadMonster;
			}

			/// <summary>
			/// One DamageMetadata is shared by every TargetAvatar and refilled on each hit, so
			/// fields these methods don't set, such as FirstHitBonusDamage, keep whatever value was
			/// last written to them.
			/// </summary>
			private static DamageMetadata meta = new DamageMetadata();

			/// <summary>
			/// Does nothing once the target has a dead replacement, has no monster or is collected.
			/// Source is JET when the attacker's group did jet damage, otherwise HERO, and the
			/// power passes through GetFinalAttackPower first.
			/// </summary>
			public void OnDamage(StageHero attacker, float attackPower, Vector3 position, int jetDamageCount)
			{
				if(deadMonster != null) return;
				if(monster == null) return;
				if(monster.IsCollected) return;

				meta.Id = attacker.GetInstanceID().ToString();
				meta.Source = attacker.activeGroup.DidJetDamage ? DamageSource.JET : DamageSource.HERO;
				meta.AttackGroup = attacker.activeGroup;
				meta.JetDamageCount = jetDamageCount;
				monster.OnDamage(attacker, GetFinalAttackPower(attacker, attackPower), position, meta);

				// Only use meta.AttackGroup and meta.Detonator once in case the monster resets after death.
				meta.AttackGroup = null;
				meta.Detonator = null;
			}

			/// <summary>
			/// Same gating and metadata as OnDamage, but reports to monster.OnMissedAttack;
			/// AttackTick uses it for monsters whose TakeDamageEnabled is false.
			/// </summary>
			public void OnMissedAttack(StageHero attacker, float attackPower, Vector3 position, int jetDamageCount)
			{
				if(deadMonster != null) return;
				if(monster == null) return;
				if(monster.IsCollected) return;

				meta.Id = attacker.GetInstanceID().ToString();
				meta.Source = attacker.activeGroup.DidJetDamage ? DamageSource.JET : DamageSource.HERO;
				meta.AttackGroup = attacker.activeGroup;
				meta.JetDamageCount = jetDamageCount;
				monster.OnMissedAttack(attacker, GetFinalAttackPower(attacker, attackPower), position, meta);

				// Only use meta.AttackGroup and meta.Detonator once in case the monster resets after death.
				meta.AttackGroup = null;
				meta.Detonator = null;
			}

			/// <summary>
			/// Looks only at the live monster, so a target with no monster or a collected one fails
			/// and CheckTarget moves the hero on.
			/// </summary>
			public bool CanTarget()
			{
				return monster != null && !monster.IsCollected;
			}

			/// <summary>
			/// Zeroes two shared modifiers and adds meta.FirstHitBonusDamage to the raw power; 120
			/// power with a bonus of 30 returns 150.
			/// </summary>
			private float GetFinalAttackPower(StageHero attacker, float attackPower)
			{
				float finalDamage = attackPower;

				// reset modifers
				meta.FollowOnBonusDamage = 0;
				meta.SnipeBlockBaseDamage = 0;
				finalDamage += meta.FirstHitBonusDamage;
			
				return finalDamage;
			}
		}
		
		#region State

		/// <summary>
		/// Tick switches on this value; each state method moves the hero to the next state by
		/// assigning it.
		/// </summary>
		private enum State
		{
			Idle,
			Grow,
			JumpUp,
			JumpSuspend,
			MergeWithLeader,
			Attack,
			Knockback,
			Dead,
			EnterBlock,
			WaitForAttackLock,
			GrowToAttack,
			WaitAndClear,
			FadeIntoBeam,
			FlyMissed,
			
			Count
		};
		private State state;
		
		public TargetAvatar	Target { get; set; }

		/// <summary>
		/// True only before Attack has started the hero or after WaitAndClear or
		/// MergeWithLeaderTick finish it.
		/// </summary>
		public bool IsIdle { get { return state == State.Idle; } }

		#endregion

		/// <summary>
		/// Progress value reused by every state with its own rate and range; each transition resets
		/// it to 0, 0.5 or 1.
		/// </summary>
		private float					attackT;
		private Vector3 				startPosition;
		private Vector3 				jumpDestination;
		private Vector3 				reGroupDestination;
		/// <summary>
		/// 0–1 ramp sampled on DiveBombSpeed for dive speed; GrowToAttack hands over at 0.5 so the
		/// dive starts mid-curve.
		/// </summary>
		private float					attackSpeedTimer;
		/// <summary>
		/// Added to the rate of attackT in JumpTick and AttackTick; Attack and BeginAttack set it
		/// to 0.
		/// </summary>
		private float					randomAttackTimingOffset;
		private string					attackAudioEvent;
		/// <summary>
		/// The hero this one flies into and is absorbed by; copied from mergeTarget in Attack and
		/// cleared once Absorb has run.
		/// </summary>
		private StageHero 				squadLeader;
		private Group					activeGroup;
		private BlockId 				parentBlockId;
		/// <summary>
		/// Delay in seconds set by SetAttackParameters; it doubles as the JumpSuspend hang time,
		/// the wait before GrowToAttack starts, and a depth offset in startPosition.z.
		/// </summary>
		private float					attackDelayTimer;
		/// <summary>
		/// Counts down from attackDelayTimer during JumpSuspend; the hang ends when it reaches
		/// zero.
		/// </summary>
		private float					attackHangTimer;
		private Vector3					bounceDir;
		private Vector3					lastPositionDelta;
		private Vector3					currentScale;
		private Vector3					originalScale;
		private float					aimDuration; // duration to lerp from 0deg rotation to aimed rotation
		private float					aimTimer;
		private float					targetAngle;
		private float					knockbackTime;
		private float					startDelayTimer;
		private float					jumpTimeScale;
		private float					jumpHeight;
		/// <summary>
		/// Multiplier on originalScale that JumpSuspend and GrowToAttack grow toward; reset to 1
		/// when there is nothing to attack.
		/// </summary>
		private float					attackSuspendScaleFactor = 1;
		/// <summary>
		/// Copied from the launch group; decides whether ConsumeTarget takes one target or empties
		/// the queue.
		/// </summary>
		private bool					AllowMultipleTargetAttack;
		/// <summary>
		/// Flight direction of the latest Attack frame, reused for the hit point and by FlyMissed
		/// after a miss.
		/// </summary>
		private Vector3					LastMissedDirection;
		private float					LastMissedSpeed;
		private bool					isSub;
		/// <summary>
		/// Drives the merge offset blend in MergeWithLeaderTick, counting up from PostMergeDelay.
		/// </summary>
		private float					postMergeDelayTimer;
		public float 					AdditionalAttackPower;
		
		/// <summary>
		/// Indexed by AbsorbSize minus one, capped at the last entry.
		/// </summary>
		private static string[]			AbsorbAudioEvents = { "Absorb1", "Absorb2", "Absorb3", "Absorb4", "Absorb5", "Absorb6", "Absorb7", "Absorb8" };

		/// <summary>
		/// Direct cast: a ParentBlock that is not a HeroBlock throws InvalidCastException.
		/// </summary>
		public HeroBlock ParentHeroBlock { get { return (HeroBlock)ParentBlock; } }
		
		/// <summary>
		/// While true, the Grow state keeps the hero grayed at skill-screen depth; clearing it lets
		/// GrowTick move on to JumpSuspend.
		/// </summary>
		public bool GrowWait
		{
			get; set;
		}

		/// <summary>
		/// When true, JumpSuspend and AttackTick leave the hero's scale alone instead of blending
		/// or stretching it.
		/// </summary>
		public bool PreserveScale
		{
			get; set;
		}
		/// <summary>
		/// Chooses Knockback over Dead when SetNextTarget runs out of targets.
		/// </summary>
		public bool HasKnockback
		{
			get; set;
		}

		private List<StageCharacter>	targetQueue = new List<StageCharacter>(TargetQueueSize);
		/// <summary>
		/// Added to both Position and reGroupDestination for sub heroes in Attack, so they start
		/// offset from the spawn hex.
		/// </summary>
		private Vector3 				subOffset 	= new Vector3(80, -90, -100);

		/// <summary>
		/// True once SwapSpiceFace has put legendSpiceFace on the face sprite.
		/// </summary>
		private bool					isLegendSpice { get { return this.face.sprite == this.legendSpiceFace; } }
		private Sprite 					legendSpiceFace;
		/// <summary>
		/// Scratch vector reused inside several methods; its value carries nothing from one call to
		/// the next.
		/// </summary>
		private Vector3					setter;
		/// <summary>
		/// Number of BeginAttack calls; 1 means first target with a jump, above 1 means later
		/// targets that go straight to Attack. Attack does not reset it.
		/// </summary>
		private int						targetCount;
		private Vector3 				mergeFromDir = Vector3.zero;
		
		public StageHero mergeTarget { get; set; }
		public bool IsSnipeSpawn { get; set; }
		public Vector3 FaceAttackScale { get; set; }
		public int AttackerIndex { get; private set; }
		public int AbsorbSize { get; set; }
		public bool IsRentalEgg { get; private set; }
		public string additionalAttackAudio { get; set; }

		/// <summary>
		/// ApplyBoosts must run before Preload, since Preload reads the legendSpiceBoost that
		/// ApplyBoosts sets; the hero ends in Idle until Attack is called.
		/// </summary>
		public override void Load(eCharacterId characterId, int level, int skillLevel, bool isBoss, CharacterRole role, BlockId blockId)
		{
			InitializeRentalEggState(characterId, role, blockId);

			base.Load(characterId, level, skillLevel, isBoss, role, blockId);

			ApplyBoosts();
			
			Preload();
			
			state = State.Idle;
		}
		
		/// <summary>
		/// Copies the spice face, skill level data and rental flag only when the source is also a
		/// StageHero.
		/// </summary>
		public override void OnAllocate(StageCharacter from)
		{
			base.OnAllocate(from);
			
			StageHero hero = from as StageHero;
			if (hero != null)
			{
				this.legendSpiceFace = hero.legendSpiceFace;
				this.SkillLevelProps = hero.SkillLevelProps;
				this.IsRentalEgg = hero.IsRentalEgg;
			}
		}
		
		/// <summary>
		/// The first matching rule wins: friend block, multiplayer, test boss stage, sub role, then
		/// main role. A main hero counts as a rental egg only when it is not in the lunchbox and
		/// its skill is not excluded from rental eggs.
		/// </summary>
		private void InitializeRentalEggState(eCharacterId characterId, CharacterRole role, BlockId blockId)
		{
			if (blockId == BlockId.BBS_FRIEND)
			{
				this.IsRentalEgg = !Friends.IsFriendCharacter(characterId);
			}
			else if (Stage.Current != null && Stage.Current.IsMultiplayer)
			{
				this.IsRentalEgg = !TelreVo.Multiplayer.MultiplayerManager.Instance.IsGamePlayerCharacter(characterId);
			}
			else if (Stage.Current != null && Stage.Current.Resource.Id == eStageId.SBS_TEST_BOSS_STAGE01)
			{
				this.IsRentalEgg = false; // test mode
			}
			else if (role == CharacterRole.Sub)
			{
				this.IsRentalEgg = !InventoryHelper.IsCharacterSetInLunchbox(characterId, Player.Instance.UserState.Dto);
			}
			else
			{
				// for main heroes, add a check to see if their skill is excluded from rental egg
				this.IsRentalEgg = !InventoryHelper.IsCharacterSetInLunchbox(characterId, Player.Instance.UserState.Dto) && !CharacterPool.Instance.IsSkillExcludedFromRentalEgg(characterId);
			}
		}
		
		/// <summary>
		/// Rental eggs show the shared rental egg sprite instead of the character's own face.
		/// </summary>
		public override void LoadFace()
		{
			if (this.IsRentalEgg)
				StageCharacter.LoadRentalEggIntoSprite(this.face);
			else
				base.LoadFace();
		}
		
		/// <summary>
		/// Loads the spice sprite only when legendSpiceBoost is positive; otherwise legendSpiceFace
		/// stays as it was, unless OnAllocate copied one in.
		/// </summary>
		private void Preload()
		{
			if (legendSpiceBoost > 0)
				legendSpiceFace = Resources.Load<Sprite>("Common/LegendSpice");
		}

		public void SwapSpiceFace()
		{
			face.sprite = legendSpiceFace;
		}

		/// <summary>
		/// Waits out attackDelayTimer, re-enabling the object when it expires, then advances
		/// attackT at 1.2 per second. The hero absorbs into its block and is removed about 0.83 s
		/// later, once attackT reaches 1; a missing parent block removes it at once.
		/// </summary>
		private void EnterBlockTick(float dt)
		{
			// Safely handle lost references.
			if (ParentBlock == null)
			{
				Stage.Current.RemoveHero(this);
				return;
			}

			if (attackDelayTimer > 0.0f)
			{
				attackDelayTimer -= dt;
				if (attackDelayTimer <= 0.0f) gameObject.SetActive(true);
				return;
			}

			Vector3 parentPosition = ParentBlock.transform.position;
			// Puts the destination one unit in front of z 0.
			parentPosition.z = 0 - 1;

			// Entering a block runs at 1.2x. Movement starts only in the second half, where diveT
			// remaps 0.5–1 to 0–1 on the dive curve.
			attackT += dt * 1.2f;

			if (attackT > 0.5f)
			{
				// Maps 0.5–1 onto 0–1; attackT 0.75 gives diveT 0.5.
				float diveT = attackT * 2 - 1;
				float v = DiveBombSpeed.Evaluate(diveT);
				SetLocalScale(Vector3.Lerp(currentScale, originalScale, v));
				transform.position = Vector3.Lerp(startPosition, parentPosition, v);
			}

			aimTimer += dt;
			// aimT is not clamped here, but Mathf.Lerp clamps its t, so the rotation stops at
			// targetAngle.
			float aimT = (aimTimer / aimDuration);
			transform.localRotation = Quaternion.AngleAxis(Mathf.Lerp(0, targetAngle, aimT), Vector3.forward);

			if (attackT >= 1.0f)
			{
				ParentBlock.OnMatchStreakSubAbsorb();
				Stage.Current.RemoveHero(this);
				return;
			}
		}

		#region StageElement methods

		/// <summary>
		/// Expects Target to be set. A dead monster of another type becomes null through the as
		/// cast, leaving Target following the live monster.
		/// </summary>
		public override void OnTargetDeadSwitch(StageElement deadMonster)
		{
			Target.OnTargetDeadSwitch(deadMonster as StageDeadMonster);
			UIDepthDefinition.SetDepth(transform, UIDepthDefinition.DeadMonster);
			// canonical Z need to be changed because the monster is dead and no longer the target.
			// the data in [startPosition] destines Z for the whole AttackTick section
			// so it needs to be updated. It's the safe way to synchronize.
			startPosition.z = UIDepthDefinition.DeadMonster;
		}

		#endregion
		
		/// <summary>
		/// attackT rises at 2.2 per second plus the offset and is clamped to 1. Below 0.5 the hero
		/// only faces the target; above it the hero flies at a DiveBombSpeed-driven speed until it
		/// reaches the stop point, then deals damage or registers a miss.
		/// </summary>
		private void AttackTick(float dt)
		{
			if(Target == null || Target.CanTarget() == false) return;

			Vector3 target = Target.transform.position;
			Vector3 dest = jumpDestination;
			target.z = 0;
			dest.z = 0;
			LookAt (target);

			attackHangTimer = 0.0f;
			attackT += (2.2f + randomAttackTimingOffset) * dt;
			attackT = Mathf.Clamp01(attackT);

			bool monsterHit = false;
			
			if (attackT > 0.5f)
			{
				// True only on the first frame past 0.5: with dt 0.0167 the step is 0.0367, and
				// GrowToAttack's hand-over at 0.5 gives 0.5367, which passes this check.
				if (attackT <= (0.5f + (2.2f + randomAttackTimingOffset) * dt)) // first frame of swing
				{
					switch (ElementType)
					{
						case eElementTypeId.ETY_FIRE:
							AudioUtils.FireCustomEvent("attFire");
							break;
						case eElementTypeId.ETY_WATER:
							AudioUtils.FireCustomEvent("attWater");
							break;
						case eElementTypeId.ETY_TREE:
							AudioUtils.FireCustomEvent("attTree");
							break;
						case eElementTypeId.ETY_LIGHT:
							AudioUtils.FireCustomEvent("attLight");
							break;
						case eElementTypeId.ETY_DARK:
							AudioUtils.FireCustomEvent("attDark");
							break;
						default:
							break;
					}
				}

				attackSpeedTimer = Mathf.Clamp01(attackSpeedTimer + dt);
				
				// The dive keeps its current depth; only x and y move.
				float zHold = Position.z;
				
				float v = DiveBombSpeed.Evaluate(attackSpeedTimer);

				Vector3 dir = LastMissedDirection;
				// Stop point 21 units short of the monster's face along the previous heading,
				// scaled by the monster's x scale; at scale 2 that is 42 units.
				Vector3 finalTarget = Target.monster.face.transform.position - (dir.normalized * 21f) * Target.monster.transform.localScale.x;
				
				// Steering stops at 0.85, so the heading is fixed for the rest of the dive; from
				// 0.5 at 2.2 per second that gives about 0.16 s of steering.
				if (attackT < 0.85f)
				{
					dir = (finalTarget - Position).normalized;
					dir.z = 0;
				}	
				
				LastMissedDirection = dir;
				
				float speed = Mathf.Lerp(GameConfig.Instance.MinAttackSpeed, GameConfig.Instance.MaxAttackSpeed, v);
				
				float speedDt = speed * dt;
				
				setter = Position + LastMissedDirection * speedDt;
				setter.z = zHold;
				
				// A positive dot means the next step still lands short of the stop point;
				// otherwise the hero snaps to it and the hit fires this frame.
				float dot = Vector3.Dot(dir, finalTarget - setter);
				
				if (dot > 0)
				{
					Position = Position + dir * speedDt;
					LastMissedSpeed = speed;
				}
				else
				{
					Position = finalTarget;
					monsterHit = true;
				}
				
				// Turn until dive.
				dir.z = 0;
				transform.up = dir;
				
				// suffer deform
				if (this.attackT > 0 && this.targetCount == 1 && PreserveScale == false)
				{ // after first enemy
					setter.Set(originalScale.x * 0.9f, originalScale.y * 1.1f, 1);
					SetLocalScale(Vector3.Lerp(originalScale, setter, attackSpeedTimer));
				}
			}
			
			if (monsterHit)
			{
				// Jet damage count is passed on only for monsters that are in the group's jet
				// damage list.
				int jetDamageCount = 0;
				if (this.activeGroup.JetDamageTargets.Contains(Target.monster))
					jetDamageCount = this.activeGroup.LastJetDamageCount;
				
				Vector3 hitLocation =  Target.monster.face.transform.position - LastMissedDirection.normalized * 21f * Target.monster.transform.localScale.x;
				
				// A monster that cannot take damage turns the hit into a miss: the hero keeps
				// flying in FlyMissed along its last heading.
				if (Target.monster.TakeDamageEnabled == false)
				{
					state = State.FlyMissed;
					transform.up = LastMissedDirection;
					ObjectPool.Instance.SpawnObject(BoardVfx.Instance.monsterHitNormal.gameObject, Position, null, null);
					Target.OnMissedAttack(this, AttackPower + AdditionalAttackPower, hitLocation, jetDamageCount);
					return;
				}
				
				Target.OnDamage(this, AttackPower + AdditionalAttackPower, hitLocation, jetDamageCount);
				UIDepthDefinition.SetDepth(transform, UIDepthDefinition.DeadMonster);
				
				// play additional attack audio set by the skill ability (i.e. Jet beam (Glory and ROSE))
				if (!string.IsNullOrEmpty(additionalAttackAudio)) 
					AudioUtils.FireCustomEvent(additionalAttackAudio);
				
				// emit particles from target
				if (targetQueue.Count == 0)
				{
					hitLocation.z = this.face.transform.position.z - 1;
					GameObject hitImpactVfx = ObjectPool.Instance.SpawnObject( GetHitImpactVfx(Target), hitLocation, null, null);
					hitImpactVfx.transform.up = -transform.up;
					hitImpactVfx.particleSystem.Play();
				}
				
				SetNextTarget();
			}
		}

		/// <summary>
		/// Uses the normal effect unless the monster is weak to this hero's element or weak to all
		/// elements; the effect then follows the monster's weakAgainstElement, not the hero's own
		/// element.
		/// </summary>
		private GameObject GetHitImpactVfx(TargetAvatar target)
		{
			if (target.monster == null || (ElementType != target.monster.weakAgainstElement && !target.monster.IsWeakAgainstAllElement) )
				return BoardVfx.Instance.fxNormalAttackEnd;
			
			switch (target.monster.weakAgainstElement)
			{
				case eElementTypeId.ETY_FIRE:		return BoardVfx.Instance.fxHitImpactFire;
				case eElementTypeId.ETY_WATER:		return BoardVfx.Instance.fxHitImpactWater;
				case eElementTypeId.ETY_LIGHT:		return BoardVfx.Instance.fxHitImpactLight;
				case eElementTypeId.ETY_DARK:		return BoardVfx.Instance.fxHitImpactDark;
				case eElementTypeId.ETY_TREE:		return BoardVfx.Instance.fxHitImpactNature;
				default:						return BoardVfx.Instance.fxNormalAttackEnd;
			}
		}

		/// <summary>
		/// Takes the next queued target or, if none is left, sends the hero into Knockback or Dead
		/// and clears Target.
		/// </summary>
		private void SetNextTarget()
		{
			StageCharacter target = null;
			if(targetQueue.Count > 0)
			{
				target = ConsumeTarget();
			}
			
			if(target == null)
			{
				if(HasKnockback)
				{
					state = State.Knockback;
					// Half a second of knockback; KnockbackTick counts this down.
					knockbackTime = 0.5f;
					BoardVfx.Instance.cameraShake.Shake(100, 0.5f);
				}
				else
				{
					attackT = 0f;
					state = State.Dead;
				}

				currentScale = transform.localScale;
				startPosition = transform.position;
				attackT = 0f;
				this.Target = null;
			}
			else
			{
				BeginAttack(target);
				// Forces Attack even if BeginAttack chose Grow or JumpUp, so later targets never
				// jump.
				state = State.Attack;

				currentScale = transform.localScale;
				startPosition.z = ClosestZ;
			}
		}

		/// <summary>
		/// Heroes of the board's block element head for a skill-bar rank button, scanned from the
		/// last button down; the first button whose GetHeroTargetPos returns true writes the
		/// position, and button 0's position stays if none does. Other heroes head for the fever
		/// bar.
		/// </summary>
		private Vector3	GetHudFeedbackDestination()
		{
			Vector3 hudTarget;
			if (ElementType == Stage.Current.MyBlockElement)
			{
				hudTarget = Hud.Instance.skillBar.rankButtons[0].transform.position;
				for (int i = Hud.Instance.skillBar.rankButtons.Length - 1; i >= 0; --i)
				{
					if (Hud.Instance.skillBar.rankButtons[i].GetHeroTargetPos(ref hudTarget))
						break;
				}
			}
			else
				hudTarget = Hud.Instance.feverBar.transform.position;
			return hudTarget;
		}

		/// <summary>
		/// Ignored while Dead. Adds one for the absorbed hero plus everything it had already
		/// absorbed: size 0 absorbing a hero of size 2 becomes 3 and plays the third sound, and
		/// sizes above 8 reuse the last one.
		/// </summary>
		public void Absorb(StageHero other)
		{
			if (state == State.Dead) return;

			AbsorbSize++;
			face.animation.Play(PlayMode.StopAll);

			AbsorbSize += other.AbsorbSize;

			AudioUtils.FireCustomEvent(AbsorbAudioEvents[Mathf.Min(AbsorbSize, AbsorbAudioEvents.Length) - 1]);

			if (AbsorbSize > 3)
				AudioUtils.FireCustomEvent("SnipeMoreThanFour");
		}
		/// <summary>
		/// -1 when the hero is left of its target, otherwise 1; GrowToAttack uses it to pick the
		/// left or right HUD anchor for the arc's peak.
		/// </summary>
		public float jumpAvoidX { get; set; }
		/// <summary>
		/// Starts GrowToAttack after attackDelay. For a jet-damage group with bonus spawning, it
		/// adds ClearedMainBlockCount - 1 bonus heroes staggered 0.18 s apart and raises the flush
		/// decay from 0.5 by 0.18 per bonus hero; 3 cleared blocks give 2 bonus heroes and a decay
		/// of 0.86.
		/// </summary>
		private void SquadLeaderAttack(float attackDelay = 0.18f, bool spawnBonusHeroes = true)
		{
			attackT				= 0f;
			startPosition		= Position;
			state 				= State.GrowToAttack;
			attackDelayTimer 	= attackDelay;
			jumpAvoidX 			= (Position.x - Target.monster.Position.x < 0) ? -1f : 1f;
			if (activeGroup != null)
			{
				float decay = 0.5f;
				if (activeGroup.blocks != null && activeGroup.DidJetDamage && spawnBonusHeroes) 
				{
					// deal with smash bonus attackers
					int bonusAttacks = activeGroup.ClearedMainBlockCount - 1;

					for (int i = 0; i < bonusAttacks; ++i)
					{
						StageHero bonusHero = Stage.Current.AddHero(activeGroup.id, CharacterRole.Main);
						bonusHero.IsSnipeSpawn = IsSnipeSpawn;
						// Each bonus hero sits just behind the previous one: z offsets of -99.5,
						// -99 and so on.
						bonusHero.Position      = Position + Vector3.forward * 0.5f * (i + 1) + Vector3.forward * -100f;
						bonusHero.SetAttackParameters(0.18f * (i + 1), 1.0f, i + activeGroup.blocks.Count, 0, activeGroup);
						bonusHero.Attack(activeGroup.Targets, activeGroup, false);
						// Overrides the state Attack just set, so bonus heroes skip the jump and
						// take the arc at once.
						bonusHero.state = State.GrowToAttack;
						bonusHero.attackT = 0f;
						bonusHero.face.transform.localScale = FaceAttackScale;
						
						activeGroup.SetLastHero(bonusHero, true);
						bonusHero.jumpAvoidX = jumpAvoidX;
					}
					decay += 0.18f * bonusAttacks;
				}
				activeGroup.BeginSubSpawn = true;
				activeGroup.FlushPendingSub(decay);
				activeGroup.FlushPendingBonusMain(decay);
			}
		}

		/// <summary>
		/// Pushes the hero opposite its last Attack-frame movement, with a speed that shrinks as
		/// the timer runs down: at 0.5 s left and dt 0.016 it moves 8 units. Setting attackT to 1
		/// makes DeadTick remove the hero on its next tick.
		/// </summary>
		private void KnockbackTick(float dt)
		{
			knockbackTime -= dt;
			Vector3 target = Position - lastPositionDelta * 1000;
			float speed = knockbackTime * dt * 1000;
			Position = Vector3.MoveTowards(Position, target, speed);
			
			if (knockbackTime <= 0) 
			{
				attackT = 1;
				state = State.Dead;
			}
		}

		/// <summary>
		/// Jitters up to 10 units a frame in x and y while attackT is under 0.25, then removes the
		/// hero. States that enter Dead with attackT 1 skip the jitter.
		/// </summary>
		private void DeadTick(float dt)
		{
			if (attackT < 0.25f)
			{
				float zHold = Position.z;
				setter = Position + Random.insideUnitSphere * 10f;
				setter.z = zHold;
				Position = setter;
				attackT += dt;
			}
			else
			{
				Target = null;
				Done();
			}
		}
		
		private void Done()
		{
			Shutdown();
			Stage.Current.RemoveHero(this);
		}

		/// <summary>
		/// Waits out attackDelayTimer, then follows a spline over 0.7 s of attackT: from
		/// startPosition to a peak at the HUD's side and top anchors, ending halfway from the peak
		/// to the monster's face. A lost target drops straight into Attack, whose CheckTarget picks
		/// the next one.
		/// </summary>
		private void GrowToAttack(float dt)
		{
			if (Target == null || Target.CanTarget() == false)
			{
				state = State.Attack;
				return;
			}
			if (attackDelayTimer > 0)
			{
				attackDelayTimer -= dt;
				return;
			}

			float v = GrowAndAttackScale.Evaluate(Mathf.Clamp01(attackT/0.7f));

			SetLocalScale(Vector3.Lerp(currentScale, Vector3.one * attackSuspendScaleFactor, v));
			Vector3 up = Vector3.up;
			Vector3 left = Vector3.left;
			// x and y are overwritten by the HUD anchors below, so only z survives from this sum.
			Vector3 peak = startPosition + up * jumpHeight + left * jumpAvoidX;
			peak.x = jumpAvoidX < 0f ? Hud.Instance.leftAnchor.position.x : Hud.Instance.rightAnchor.position.x;
			peak.y = Hud.Instance.topAnchor.position.y;
			Spline.Path path = new Spline.Path();
			path.path = new Vector3[]
			{
				startPosition,
				peak,
				peak + (Target.monster.face.transform.position - peak) * 0.5f
			};
			setter = Spline.Interp(path, attackT/0.7f, EasingType.Linear, true, false);
			setter.z = Position.z;
			Position = setter;

			// Turns the heading from the climb direction toward the monster as the arc progresses,
			// one frame ahead of the position.
			Vector3 dir = Vector3.Slerp((peak - startPosition).normalized, (Target.monster.face.transform.position - peak).normalized, Mathf.Clamp01(attackT/0.7f + dt) );
			dir.z = 0;
			transform.up = dir;

			if (attackT > 0.7f)
			{
				SetLocalScale(Vector3.one * attackSuspendScaleFactor);

				state = State.Attack;
				currentScale = transform.localScale;
				LookAt(Target.monster.face.transform.position);
				// Hands over at 0.5 so AttackTick starts in its dive half, with the speed curve
				// already halfway along.
				attackT = 0.5f;
				attackSpeedTimer = 0.5f;
			}
			else
			{
				attackT += dt;
			}
		}

		/// <summary>
		/// Copies the leader's position, scales and role so this hero starts from the same pose.
		/// </summary>
		public void SyncWithLeader(StageHero leader)
		{
			this.Position			= leader.Position;
			face.transform.localScale 	= leader.face.transform.localScale;
			transform.localScale 	= leader.transform.localScale;
			currentScale 			= transform.localScale;
			role 					= leader.role;
		}

		/// <summary>
		/// Flattens z on both points so the hero only rotates in the screen plane.
		/// </summary>
		private void LookAt(Vector3 position)
		{
			position.z = 0;
			setter = Position;
			setter.z = 0;
			
			transform.up = (position - setter).normalized;
		}

		/// <summary>
		/// Keeps z scale at 1 whatever the caller passes.
		/// </summary>
		private void SetLocalScale(Vector3 scale)
		{
			scale.z = 1;
			CachedTransform.localScale = scale;
		}

		/// <summary>
		/// Re-grays the hero each frame while GrowWait holds. When it is released, computes the aim
		/// angle from up to the target, negated when the target lies to the right: a target
		/// straight to the right gives -90.
		/// </summary>
		private void GrowTick(float dt)
		{
			if (GrowWait)
				{
					face.color = Color.gray;
					UIDepthDefinition.SetDepth(this.CachedTransform, UIDepthDefinition.SkillScreenVfx);
				}
			else
			{
				currentScale = transform.localScale;
				state = State.JumpSuspend;
				targetAngle = Vector3.Angle(Vector3.up, (GetTargetPosition() - Position).normalized);
				if (GetTargetPosition().x >= Position.x) targetAngle = -targetAngle;
			}
		}
		
		/// <summary>
		/// Runs on dt scaled by jumpTimeScale. During the first 0.5 of attackT the hero hops 40
		/// units along heroJumpCurve while squashing through one sine cycle; at attackT 0.125 the
		/// scale is x - 0.3, y + 0.3. It then moves to JumpSuspend.
		/// </summary>
		private void JumpTick(float dt)
		{
			if (Target == null || Target.CanTarget() == false) return;
			
			if (startDelayTimer > 0)
			{
				startDelayTimer -= dt;
				return;
			}

			Vector3 target = GetTargetPosition();
			target.z = ClosestZ + attackDelayTimer;
			attackT += (1.0f + randomAttackTimingOffset) * dt;
			
			if (attackT < 0.5f)
			{
				float jumpT = attackT * 2.0f;
				transform.position = Vector3.Lerp(startPosition, startPosition + Vector3.up * 40, BoardVfx.Instance.heroJumpCurve.Evaluate(attackT/0.5f));
				SetLocalScale(new Vector3(originalScale.x - Mathf.Sin(2.0f * jumpT * Mathf.PI) * 0.3f, 
	                              originalScale.y + Mathf.Sin(2.0f * jumpT * Mathf.PI) * 0.3f, 1f));
			}
			else
			{
				attackHangTimer = attackDelayTimer;
				currentScale = transform.localScale;
				state = State.JumpSuspend;
				// Mergers skip aiming; others turn over the hang time plus half a second.
				aimDuration = (mergeTarget != null) ? 0.0f : (attackDelayTimer + 0.5f);
				targetAngle = Vector3.Angle(Vector3.up, (target - Position).normalized);
				if (target.x >= Position.x) targetAngle = -targetAngle;

			}
		}
		
		/// <summary>
		/// If the target is lost, a merging hero gives its size to the leader once. Otherwise the
		/// scale blends over the hang time (an attackDelayTimer of 0 makes v NaN, which the check
		/// skips). When the hang ends, the leader runs SquadLeaderAttack, mergers fly to the
		/// leader, subs attack directly, and other mains start their own arc with a random 0–0.5 s
		/// delay and no bonus heroes.
		/// </summary>
		private void JumpSuspend(float dt)
		{
			if (Target == null || Target.CanTarget() == false)
			{
				if (squadLeader != null)
				{
					squadLeader.Absorb(this);
					squadLeader = null;
				}
				return;
			}
			attackHangTimer -= dt;
			float v = 1.0f - (attackHangTimer/attackDelayTimer);

			if (aimDuration > 0)
			{
				aimTimer += dt;
				float aimT = (aimTimer / aimDuration);
				transform.localRotation = Quaternion.AngleAxis(Mathf.Lerp(0, targetAngle, aimT), Vector3.forward);
			}

			if( PreserveScale == false && !float.IsNaN(v) )
				SetLocalScale( Vector3.Lerp(currentScale, originalScale * attackSuspendScaleFactor, v) );

			if (attackHangTimer <= 0f)
			{
				jumpDestination = transform.position;
				aimTimer = aimDuration;
				// Requires activeGroup, which Attack sets.
				if (activeGroup.SquadLeader == this)
				{
					SetLocalScale(originalScale * attackSuspendScaleFactor);
					currentScale = transform.localScale;
					postMergeDelayTimer = 0.0f;
					SquadLeaderAttack();
				}
				else if (mergeTarget != null) 
				{
					SetLocalScale(originalScale * attackSuspendScaleFactor);
					currentScale = transform.localScale;
					state = State.MergeWithLeader;
					postMergeDelayTimer = PostMergeDelay;
					attackT = 0.0f;
					LookAt(mergeTarget.Position);
				}
				else 
				{
					SetLocalScale(originalScale * attackSuspendScaleFactor);
					currentScale = transform.localScale;
					// Already have a scale set for sub heroes on start.
					if (isSub == true)
					{
						state = State.Attack;
						LookAt(GetTargetPosition());
					}
					else
						SquadLeaderAttack(UnityEngine.Random.Range(0f, 0.5f), false);
				}
			}
		}
		
		public override void Shutdown()
		{
			base.Shutdown();
		}

		/// <summary>
		/// Runs at double speed through MergeAccelerator. The hero closes from its jump point to
		/// the leader's current position over 0.25 of attackT, stretching its face between 0.075
		/// and 0.225, then is absorbed. It removes itself on the next tick, once squadLeader is
		/// null.
		/// </summary>
		private void MergeWithLeaderTick(float dt)
		{
			if (squadLeader == null) 
			{
				Shutdown();
				Stage.Current.RemoveHero (this);
				state = State.Idle;
				return;
			}

			float rest = Mathf.Clamp01(postMergeDelayTimer/PostMergeDelay);
			Vector3 post = Vector3.Lerp(mergeFromDir * 25, Vector3.zero, rest);
			postMergeDelayTimer += dt;

			Vector3 target = squadLeader.transform.position;
			Vector3 dest = jumpDestination;

			float v = DiveBombSpeed.Evaluate(attackT / (0.25f));
			
			setter = Vector3.Lerp(dest, target, v);
			// Fixed merge depth, whatever the start or leader depth.
			setter.z = -5;
			Position = setter + post;

			if (attackT > 0.075f && attackT < 0.225f)
			{
				setter.Set(1, 2.4f, 1);
				face.transform.localScale = Vector3.Lerp(FaceAttackScale, setter, v);
				face.transform.localScale *= 1 - (v * 0.05f); 
			}
			else
			{
				face.transform.localScale = HeroBlock.HeroFaceIdleScale;
			}

			if (attackT >= 0.25f)
			{
				squadLeader.Absorb(this);
				squadLeader = null;
			}

			attackT += dt;
		}


		// The state of the character.
		public override void Tick(float dt)
		{
			switch (state)
			{
				case State.Idle:
					return;
				case State.Grow:
					GrowTick(dt);
					break;
				case State.JumpUp:
					JumpTick(dt * jumpTimeScale);
					CheckTarget();
					break;
				case State.JumpSuspend:
					JumpSuspend(dt);
					CheckTarget();
					break;
				case State.Attack:
					Vector3 lastPos = Position;

					AttackTick(dt);
					CheckTarget();

					lastPositionDelta = Position - lastPos;
					break;
				case State.Knockback:
					KnockbackTick(dt);
					break;
				case State.Dead:
					DeadTick(dt);
					return;
				case State.MergeWithLeader:
					MergeWithLeaderTick(dt * MergeAccelerator());
					break;
				case State.GrowToAttack:
					GrowToAttack(dt);
					break;
				case State.WaitAndClear:
					WaitAndClear (dt);
					break;
				case State.FadeIntoBeam:
					FadeIntoBeamTick(dt);
					break;
                case State.FlyMissed:
                    FlyMissed(dt);
                    break;
			}
		}
		
		private float fadeTimer = 0f;
		
		/// <summary>
		/// Overrides whatever state the hero is in; it plays the beam animation and is removed
		/// after FadeDuration.
		/// </summary>
		public void FadeIntoBeam()
		{
			state = State.FadeIntoBeam;
			fadeTimer = 0f;
			startPosition = Position;
			face.animation.Play("HeroBeam");
		}
		
		private void FadeIntoBeamTick(float dt)
		{
			fadeTimer += dt;
			if (fadeTimer >= FadeDuration)
			{
				Shutdown();
				Stage.Current.RemoveHero(this);
			}
		}

		/// <summary>
		/// Keeps flying along the last heading at no less than MinAttackSpeed until
		/// GameUtils.IsInViewport reports false; a zero heading ends the flight at once.
		/// </summary>
		private void FlyMissed(float dt)
		{
			if(LastMissedDirection == Vector3.zero)
			{
				attackT = 1f;
				state = State.Dead;
				return;
			}
			
			float lastSpeed = Mathf.Max(GameConfig.Instance.MinAttackSpeed, LastMissedSpeed);
			
			float zHold = Position.z;
			
			setter = Position + LastMissedDirection.normalized * lastSpeed * dt;
			setter.z = zHold;
			Position = setter;
			
			if(GameUtils.IsInViewport(Hud.Instance.camera2d, Position, 1f) == false)
			{
				attackT = 1f;
				state = State.Dead;
			}
		}

		/// <summary>
		/// Waits out startDelayTimer, then removes the hero and leaves it Idle.
		/// </summary>
		private void WaitAndClear(float dt)
		{
			if (startDelayTimer > 0)
			{
				startDelayTimer -= dt;
				return;
			}

			Shutdown();
			Stage.Current.RemoveHero(this);
			state = State.Idle;
		}

		// Return the world position of the target.
		public Vector3 GetTargetPosition()
		{
			// A follower aims at its squad leader; without a target or queued targets the hero
			// heads for the HUD.
			if(squadLeader != null && squadLeader != this)
                return squadLeader.Position;

			// Support feedback.
			if ((Target == null || Target.CanTarget() == false) && targetQueue.Count == 0)
            	return GetHudFeedbackDestination();
			
            return Target.transform.position;
		}

		/// <summary>
		/// Fixed doubling of merge speed.
		/// </summary>
		private float MergeAccelerator()
		{
			float multiplier = 2.0f;
			return multiplier;
		}

		private void CheckTarget()
		{
			if (Target == null || Target.CanTarget() == false)
			{
				SetNextTarget();
			}
		}
		
		// Set attacking properties of the hero.
		public void SetAttackParameters(float delaySeconds, 
		                                float suspendScaleFactor, 
		                                int mainBlockIndex, 
		                                int subBlockIndex,
		                                Group group
		                                )
		{
			attackDelayTimer			= delaySeconds;
			attackSuspendScaleFactor 	= suspendScaleFactor;
			startDelayTimer				= 0f;
			jumpTimeScale				= GameConfig.Instance.NormalJetAttackJumpSpeed;
			jumpHeight					= 100;
			AttackerIndex				= mainBlockIndex;
		}

		// Prepare for attacking. Unlike other StageCharacters, StageHero requires an order to 
		// start attacking and therefore cannot use Tick() to its fullest extent.
		public override void Attack(List<StageCharacter> targets, Group launchGroup, bool subspawn)
		{
			isSub = subspawn;
			activeGroup = launchGroup;
			face.color = Color.gray;
			AllowMultipleTargetAttack = launchGroup.AllowMultipleTargetAttack;

			if(targets != null)
			{
				targetQueue.Clear();
				targetQueue.AddRange(targets);
			}
			
			transform.parent 	= null;
			transform.localScale= Vector3.one;

			originalScale	= transform.localScale;
			currentScale	= originalScale;
			if (GrowWait)
				state			= State.Grow;
			else
				state			= State.JumpSuspend;

			// sub heroes store the leader here, rather than making another copy.
			squadLeader = mergeTarget;

			if (subspawn == true && launchGroup.SquadLeader != null)
			{
				reGroupDestination = HexUtils.HexToWorld(launchGroup.SubSpawnLocation.q, launchGroup.SubSpawnLocation.r);
				Position += subOffset;
				reGroupDestination += subOffset;
			}
			else 
			{
				reGroupDestination = Position;
			}

			// There are no targets and the hero will just walk toward the HUD.
            if (targetQueue.Count == 0)
            {
				attackSuspendScaleFactor = 1;
                // An empty TargetAvatar fails CanTarget, so GetTargetPosition returns the HUD
                // destination.
                Target      = new TargetAvatar();
                attackT     = 0f;
				randomAttackTimingOffset = 0f;
				jumpDestination 		= reGroupDestination;
				jumpDestination.z		= 0;
                startPosition           = reGroupDestination;
				startPosition.z			= ClosestZ + attackDelayTimer;
                return;
            }

            // Clean the queue of null and already-collected targets
            for (int i = targetQueue.Count - 1; i >= 0; --i)
                if (targetQueue[i] == null || targetQueue[i].IsCollected == true)
                    targetQueue.RemoveAt(i);
                else if (launchGroup.SquadLeader == this || subspawn) // as a jet group, all attackers are locked at start.
                    targetQueue[i].OnAttackerLocked(this);
			
			// Can return null when the queue was left empty after cleaning.
			StageCharacter target = ConsumeTarget();
			if (target == null)
			{
				// can't consume the target because it is locked and out of existence
				attackSuspendScaleFactor = 1;
				Target = new TargetAvatar();
				return;
			}
			
			AttackPower = CalculateAttackPower(target);
			
			if (IsSnipeSpawn)
			{
				int blockCount = launchGroup.blocks.Count;
				
				// Snipe power: with power P, 5 blocks and a minimum of 3, P + 2P = 3P, doubled to
				// 6P and divided by 5 gives 1.2P.
				AttackPower += (blockCount - Stage.Current.Logic.MinMatchBlockCount) * AttackPower;
				AttackPower *= 2;
				AttackPower /= blockCount;
			}
			else 
			{
				int blockCount = launchGroup.ClearedMainBlockCount;
				// Only the leader gains the extra-block bonus; 4 cleared with a minimum of 3 gives
				// 2P.
				if (launchGroup.SquadLeader == this) 
					AttackPower += (blockCount - Stage.Current.Logic.MinMatchBlockCount) * AttackPower;
			}

			BeginAttack(target);
		}

		/// <summary>
		/// Sets a larger attack scale and a slower jump with a 0.12 s start delay; it must follow
		/// SetAttackParameters.
		/// </summary>
		public void SetBigHero(Vector3 scale)
		{
			scale.z = 1;
			FaceAttackScale = scale;
			originalScale = scale;
			currentScale = scale;
			SetLocalScale(scale);
			startDelayTimer = 0.12f;
			jumpTimeScale = 0.3f;
			face.transform.localScale = scale;
		}

		/// <summary>
		/// Single-target heroes empty the whole queue, so SetNextTarget later finds nothing and
		/// ends the attack.
		/// </summary>
		private StageCharacter ConsumeTarget()
		{
			StageCharacter target = null;
			if(targetQueue.Count > 0)
			{
				target = targetQueue[0];
				if(AllowMultipleTargetAttack)
				{
					targetQueue.RemoveAt(0);
				}
				else
				{
					// As a single attack hero, remove all targets
					targetQueue.Clear();
				}
			}
			return target;
		}

		/// <summary>
		/// Counts the target. The first target starts from reGroupDestination with a jump; later
		/// ones start from the current position and turn straight to Attack.
		/// </summary>
		private void BeginAttack(StageCharacter target)
		{
			targetCount++;
			if (GrowWait) state = State.Grow;
			else state = State.JumpUp;

			// for multiple target attack, the first target is Jump Up, the rest will just look at their target.
			if (targetCount == 1)
				attackT = 0;
			else
			{
				attackT = 0;
				LookAt(target.Position);
				state = State.Attack;
			}

			attackSpeedTimer = 0;
			randomAttackTimingOffset = 0f;
			currentScale = transform.localScale;
			if (targetCount == 1)
			{
				jumpDestination = reGroupDestination;
				startPosition = reGroupDestination;
				startPosition.z = startPosition.z + ClosestZ + attackDelayTimer;
			}
			else
			{
				startPosition = transform.position;
				startPosition.z = startPosition.z + ClosestZ + attackDelayTimer;
				jumpDestination = Position;
			}

			Target = new TargetAvatar();
			Target.monster = target;

			// Marks the hero block when the element table gives any bonus against this target.
			HeroBlock heroBlock = (ParentBlock as HeroBlock);
			if (heroBlock != null)
				heroBlock.IsSuperiorAttack = GameData.Instance.CharacterData.GetElementAttackBonus(ElementType, target.ElementType) > 0;
		}

		/// <summary>
		/// With base 100, an element bonus of 0.5, no stage boost and a skill bonus of 0.2, the
		/// result is round(100 × 1.5 × 1.2) = 180, then multiplied by the charge and skill-modifier
		/// factors. These are applied after rounding, so the result can be fractional.
		/// </summary>
		public float CalculateAttackPower(StageCharacter target)
		{
			float baseDamage = 0f;
			if (IsRentalEgg)
				baseDamage = GameDefinitions.DEF_RENTAL_EGG_ATTACK_POWER * BaseAttackMultiplier;
			else
				baseDamage = LevelProps.attackPower * BaseAttackMultiplier;
			float elementWeaknessModifier = 1f + (GameData.Instance.CharacterData.GetElementAttackBonus(ElementType, target.ElementType));
			if (Stage.Current.Logic.ElementAttackBoost > 0f)
				elementWeaknessModifier += Stage.Current.Logic.ElementAttackBoost;
			
			float skillAttackMultiplier = Stage.Current.Logic.AttackDamageModifierBySkill;
			float chargeMultiplier      = this.activeGroup != null && this.activeGroup.WasCharged
									? GameDefinitions.DEF_CHARGED_ATTACK_MULTIPLIER
									: 1f;

			float skillLevelBonus		= SkillLevelProps != null ? SkillLevelProps.AttackBonusPercent : 0f;
			
			return Mathf.Round((baseDamage * elementWeaknessModifier * (1f + skillLevelBonus))) * chargeMultiplier * skillAttackMultiplier;
		}

		/// <summary>
		/// Leaves legendSpiceBoost unchanged when the character is not in the player's inventory.
		/// </summary>
		private void ApplyBoosts()
		{
		    CharacterDto dto = InventoryHelper.GetCharacter(Player.Instance.UserState.Dto.Inventory, characterId);

			if (dto == null) return;
			
			int legendSpiceBoostAmount = InventoryHelper.GetBoostAmount(dto.Boosts, eSkillId.SBS_LegendSpice);
			int newBoostAmount;
			legendSpiceBoost = InventoryHelper.ConvertEggToCharacter(legendSpiceBoostAmount, out newBoostAmount);
		}

		public Group GetActiveGroup()
		{
		    return activeGroup;
		}

		/// <summary>
		/// False when no target is set; otherwise compares against the live monster only.
		/// </summary>
		public bool IsTargeting(StageCharacter target)
		{
			if (this.Target == null) return false;
			return this.Target.monster == target;
		}
	}
}

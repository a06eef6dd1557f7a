/*
 * A death-triggered explosion. Initialize allows one revive and hands death to the skill. On
 * death, a hit whose attack group id is BlockId.NULL goes straight to BlowingUp with a 0.2 s
 * delay. Any other hit stays in Idle, where TickIdle swells the monster to 1.5x over one second
 * and then detonates a circle of blocks around its slot. TickDying waits out the remaining delay,
 * then drains elixir equal to the detonated block count, or plays break effects if none were
 * destroyed, and kills the monster.
 */
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
	public class MonsterSkill_SPP_EXPLODE_DESTROY : MonsterSkill
	{
		enum eState
		{
			Idle,
			BlowingUp,
		}

		const float DeadDelay = 1f;
		BlockDestroyDetonator detonator;
		float delaySeconds;
		Vector3 beginScale;
		/// <summary>
		/// Holds the number of blocks the detonation destroyed, later subtracted as elixir; it
		/// stays 0 on the fast path.
		/// </summary>
		float TotalTimeDeducted = 0;
		eState state;

		public override void OnCreate(StageMonster monster, SkillProperties props, int level)
		{
			base.OnCreate(monster, props, level);

			IsActive = true;
			detonator = new BlockDestroyDetonator();

			SkillLevelProperties levelProps = Props.LevelProps[monster.skillLevel];
			detonator.pattern = BlockDetonator.Pattern.Circle;
			detonator.radius = levelProps.Params[0].GetInt();

			state = eState.Idle;
			TotalTimeDeducted = 0;
		}

		public override void Initialize(StageMonster monster)
		{
			base.Initialize(monster);

			monster.MaxReviveCount = 1;
			monster.SkillManagedDeath = true;
		}

		public override void OnMonsterKilled(DamageMetadata meta) // 점화 시작
		{
			base.OnMonsterKilled(meta);

			// The fast path skips swelling and detonation, so TickDying takes its no-elixir
			// branch.
			if(meta.AttackGroup != null && meta.AttackGroup.id == BlockId.NULL)
			{
				// 블랙스파크로 맞아 격파시, 연출 재빠르게
				Monster.shakeRange = 5f;
				state = eState.BlowingUp;
				Monster.HealthBarInterface.enabled = false;
				TotalTimeDeducted = 0;
				delaySeconds = 0.2f;
			}
			else
			{
				delaySeconds = DeadDelay;
				beginScale = Monster.CachedTransform.localScale;
				Monster.TakeDamageEnabled = false;
				Monster.BitchSlapEnabled = false;

				ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxGlowCrack, Monster.face.transform.position - new Vector3(0, 0, 1), Monster.face.transform);
			}
			
			// 소리 - (몬스터 죽음) 폭발의 점화(전)
			AudioUtils.FireCustomEvent("BombBuildup");
		}

		void TickIdle(float dt)
		{
			// delaySeconds stays 0 until OnMonsterKilled sets it, so Idle does nothing before
			// death.
			if(delaySeconds <= 0)
				return;
			
			if(!Monster.HealthBarInterface.IsAnimating)
			{
				Monster.HealthBarInterface.enabled = false;
				// 소리 - 몬스터 파괴 시 
				AudioUtils.FireCustomEvent("CleanerBombDestroy");
			}

			Monster.shakeRange = 5f;

			delaySeconds -= dt;
			// At delaySeconds 0.5 the factor is (1 - 0.5) / 1, giving 1.25x the starting scale.
			Monster.CachedTransform.localScale = Vector3.Lerp(beginScale, beginScale * 1.5f, (DeadDelay - delaySeconds) / DeadDelay);
			
			// 폭발
			if(delaySeconds <= 0)
			{	
				ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxBreakFire, Monster.face.transform.position - new Vector3(0, 0, 1));
				
				Monster.faceAnimator.gameObject.SetActive(false);
				// Re-armed so TickDying waits another full second after the blast.
				delaySeconds = DeadDelay;
				BoardVfx.Instance.cameraShake.Shake(8f, 0.5f); //카메라 흔들림 
				
				HexCoord currHc = HexUtils.WorldToHex(Monster.Position);
				Slot slot = Stage.Current.Board.GetSlot(currHc);

				state = eState.BlowingUp;
				Monster.HealthBarInterface.enabled = false;

				if(slot != null)
				{
					detonator.Detonate(slot, 0f);
					// Each block in the detonate group costs one unit of elixir.
					TotalTimeDeducted = (float)detonator.detonateGroup.blocks.Count;
					
					// 소리 - (몬스터 죽음) 폭발시
					AudioUtils.FireCustomEvent("SuperBlockAttackHit");
				}
			}
		}

		void TickDying(float dt)
		{
			if (delaySeconds > 0) {
				delaySeconds -= dt;
				return;
			}
			
			if(TotalTimeDeducted > 0)
			{
				Stage.Current.AddElixir(-TotalTimeDeducted, Monster.Position);
				// 소리 - 몬스터 엘릭서
				AudioUtils.FireCustomEvent("PoisonElixir");
			}
			else
			{
				ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxBreakFire, Monster.face.transform.position - new Vector3(0, 0, 1));
				// 소리 - (몬스터 죽음) 폭발시
				AudioUtils.FireCustomEvent("BlockBreakMoreThanFour");
				AudioUtils.FireCustomEvent("MPEnemySpawn01");
			}
			
			Monster.Kill();
		}

		public override void Tick(float dt)
		{
			// Pulls up to maxItems random eligible blocks off the board, flies each to the monster
			// and stores it hidden in the monster's specialBlocks. items is preallocated; the
			// first numItems entries are active, and ReleaseItem swaps a finished entry out of
			// that range. Death moves all in-flight blocks into specialBlocks at once.
			base.Tick(dt);

			switch(state)
			{
				case eState.Idle:        TickIdle(dt); break;
				case eState.BlowingUp:   TickDying(dt); break;
			}
		}
	}
}

/*
 * Drives a monster along a looping wave path and knocks it aside when it is tapped. OnActivate
 * detaches it from blocks, subscribes to the damage and missed-attack events and resets the motion
 * state. Each OnTick then advances the path angle, decays the hit offsets and blends the monster's
 * position between the path point and the last tap position. Both event handlers feed
 * UpdateHitReact, which reacts only to tap hits on this monster and seeds the random knock-back
 * that TickWave later eases out.
 */
using UnityEngine;

namespace TelreVo
{
   public class MonsterMovement_SPP_MOVE_WAVE : MonsterMovement
   {
      private enum State
      {
         Wave
      }
      /// <summary>
      /// Knock-back distance range for a normal tap; critical taps scale it by 1.8, giving 144 to
      /// 360.
      /// </summary>
      static float MinHitOffset = 80.0f;
      static float MaxHitOffset = 200.0f;

      State state;
      float ang;
      Vector3 hitTargetOffset;
      Vector3 hitOffset;
      Vector3 hitPosition;
      /// <summary>
      /// Pull toward hitPosition, raised by 0.2 per tap and decaying at 0.3 per second, so one tap
      /// fades in about 0.67 seconds.
      /// </summary>
      float hitT;
      float moveToTapLocationT;
      Transform cachedFaceTransform;
      Vector3 wavePos;

      Timer timer;
      public MonsterMovement_SPP_MOVE_WAVE(StageMonster monster,
            TelreVo.Game.Shared.SkillProperties props, int level)
         : base(monster, props, level)
      {
         cachedFaceTransform = monster.face.transform;
         state = State.Wave;
      }

      protected override void OnActivate()
      {
         Monster.EnableAttachToBlocks(false);
         
         // Remove-then-add keeps a reactivation from subscribing twice.
         Stage.Current.Logic.MonsterDamagedEvent -= OnMonsterDamaged;
         Stage.Current.Logic.MonsterDamagedEvent += OnMonsterDamaged;

         Stage.Current.Logic.MonsterMissedAttackEvent -= OnMonsterMissedAttack;
         Stage.Current.Logic.MonsterMissedAttackEvent += OnMonsterMissedAttack;

         ResetWave();
      }
      protected override void OnTick(float dt)
      {
         if(!IsActive)
         {
            return;
         }
         switch(state)
         {
         case State.Wave:
            TickWave(dt);
            break;
         }
      }

      void ResetWave()
      {
         ang = 0.0f;
         hitOffset = Vector3.zero;
         hitTargetOffset = Vector3.zero;
         hitT = 0.0f;
         moveToTapLocationT = 0.0f;

         timer.Set(1.0f);
         state = State.Wave;

      }

      void TickWave(float dt)
      {
         Monster.animationEventHandler.TriggerMonsterLandingBlockAnimation();

         Monster.animationEventHandler.TriggerMonsterTouchdownBlockAnimation();

         UpdateWavePosition(dt);
         // Face tilt grows with the knock-back: an offset of length 100 gives 10000 / 40000 =
         // 0.25, so 11.25 degrees; Lerp clamps t, so offsets past 200 stay at 45.
         float faceAngle = Mathf.Lerp(0.0f, 45.0f, hitOffset.sqrMagnitude / (MaxHitOffset * MaxHitOffset));
         // The tilt sign follows which side of the monster the offset points to.
         cachedFaceTransform.localRotation = Quaternion.Euler(0.0f, 0.0f,
               hitOffset.x < 0.0f ? faceAngle : -faceAngle);

         // The target offset relaxes to zero at 800 units per second while the actual offset
         // chases it at 2000, so a tap throws the monster out quickly and it drifts back.
         hitTargetOffset = Vector3.MoveTowards(hitTargetOffset, Vector3.zero, 800.0f * dt);
         hitOffset = Vector3.MoveTowards(hitOffset, hitTargetOffset, 2000.0f * dt);
         hitT = Mathf.MoveTowards(hitT, 0.0f, 0.3f*dt);
         moveToTapLocationT = Mathf.MoveTowards(moveToTapLocationT, GetMoveToTapLocationT(), 0.6f * dt);

         // Both ends carry the hit offset; the summed weights are clamped so a tap during a
         // critical-block pull cannot overshoot hitPosition.
         Monster.Position = Vector3.Lerp(wavePos + hitOffset, hitPosition + hitOffset,
            Mathf.Clamp01(hitT + moveToTapLocationT));
      }
      void UpdateWavePosition(float dt)
      {
         timer.Update(dt);
         float normalized = timer.Normalized();
         // The angle grows by the square of the timer's normalized value per second, so path speed
         // follows that curve instead of a constant rate.
         ang += normalized*normalized * dt;
         // With these amplitudes x stays within plus or minus 300 and y within plus or minus 800;
         // z is fixed at 60.
         wavePos.x = 200.0f*Mathf.Cos(0.5f * ang - 2.094f) +
            100.0f*Mathf.Cos(0.1f * ang);
         wavePos.y = 800.0f*Mathf.Sin(0.2f * ang);
         wavePos.z = 60.0f;
      }
      void OnMonsterDamaged(StageMonster monster, StageCharacter attacker, float damage, DamageMetadata meta)
      {
         UpdateHitReact(monster, attacker, damage, meta);
      }
      void OnMonsterMissedAttack(StageMonster monster, StageCharacter attacker, float damage, DamageMetadata meta)
      {
         UpdateHitReact(monster, attacker, damage, meta);
      }
      void UpdateHitReact(StageMonster monster, StageCharacter attacker, float damage, DamageMetadata meta)
      {
         if(!IsActive || Monster != monster || (meta.Source != DamageSource.TAP && meta.Source != DamageSource.TAP_CRITICAL))
         {
            return;
         }
         float coeff = (meta.Source != DamageSource.TAP_CRITICAL ? 1.0f : 1.8f);
         float offsetLength = Stage.Current.Rand.RangeFloat(MinHitOffset, MaxHitOffset) * coeff;
         // Rotating left about z by a random angle gives a random direction in the screen plane.
         hitTargetOffset = (Quaternion.Euler(0.0f, 0.0f,
               Stage.Current.Rand.RangeFloat(0.0f, 360.0f)) * Vector3.left)
            * offsetLength;
         hitPosition = meta.HitPosition;
         // Depth is overridden so the blended position stays on the boss movement layer.
         hitPosition.z = UIDepthDefinition.BossMovement;
         hitT = Mathf.Clamp01(hitT + 0.2f);
      }
      float GetMoveToTapLocationT()
      {
         LockTapBlock lockTapBlock = LockTapBlock.FindCriticalTapBlock();
         // Without a critical tap block there is no extra pull toward the tap position.
         return lockTapBlock != null ? lockTapBlock.RemoveBandaidT() : 0.0f;
      }

   }
}

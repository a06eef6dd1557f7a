/*
 * Runs a monster through a hide, reveal and skill cycle on one countdown timer. While hidden it
 * drifts at half alpha across unlocked slots and flashes hero blocks near the end of the phase. It
 * then fades in, fires its skill and stands still for stopDuration. After that it moves visibly,
 * which is the only state that accepts damage, and flickers during its last second before hiding
 * again. Initialize subscribes to OnAttackedByLastHeroEvent. An attack by the last hero while
 * hidden ends the hidden phase at once.
 */
using UnityEngine;

namespace TelreVo
{
	public class MonsterMovement_SPP_MOVE_HIDE_APPEAR_ACTIVATE_SKILL : MonsterMovement
	{
		private enum State
		{
			Initialize,
			MoveHidden,
			ActivateSkill,
			MoveVisible,
		}
		
		public MonsterMovement_SPP_MOVE_HIDE_APPEAR_ACTIVATE_SKILL (StageMonster monster, global::TelreVo.Game.Shared.SkillProperties props, int level) : base(monster, props, level)
		{
			var param = props.LevelProps[level].Params;
			moveHiddenDuration = param[0].GetFloat();
			stopDuration = param[1].GetFloat();
			moveVisibleDuration = param[2].GetFloat();
			speed = param[4].GetFloat();
			
			state = State.Initialize;
		}
		
		public override void Shutdown()
		{
			StageLogic logic = Stage.Current.Logic;
			// Removes the handler that Initialize adds.
			logic.OnAttackedByLastHeroEvent -= OnAttackedByLastHero;
		}
		
		public override bool IsTakeDamageAllowed()
		{
			// Damage is only accepted while the monster moves visibly.
			return (State.MoveVisible == state);
		}
		
		protected override void OnActivate()
		{
			state = State.Initialize;
		}
		
		protected override void OnTick (float dt)
		{
			switch (state)
			{
                case State.Initialize: Initialize(); break;
                case State.MoveHidden: TickMoveHidden(dt); break;
                case State.ActivateSkill: TickActivateSkill(dt); break;
                case State.MoveVisible: TickMoveVisible(dt); break;
			}
		}

        private void Initialize()
        {
            StageLogic logic = Stage.Current.Logic;
			// Removing before adding keeps a single subscription when OnActivate sends the
			// movement through Initialize again.
			logic.OnAttackedByLastHeroEvent -= OnAttackedByLastHero;
			logic.OnAttackedByLastHeroEvent += OnAttackedByLastHero;
            
			Monster.ClearAndStopAllAnimations();
			Monster.TakeDamageEnabled = true;
			Monster.BitchSlapEnabled = false;
			// Random unit heading in the XY plane, at an angle between 0 and 360 degrees.
			dir = Quaternion.Euler(0, 0, Stage.Current.Rand.RangeFloat(0f, 360f)) * Vector3.right;

            SetMonsterAlpha(0.5f);
            // A zero flash timer makes the first hero-block flash happen as soon as flashing
            // begins.
            flashTimer.Set(0f);
            timer.Set(moveHiddenDuration);

			state = State.MoveHidden;

			AudioUtils.FireCustomEvent("EnemyGrassGhostDisappear");
        }
        
        private void TickMoveHidden(float dt)
        {
            timer.Update(dt);
            if (timer.IsFinished)
			{
				Monster.BitchSlapEnabled = true;
				Monster.Skill.Activate();
                SetMonsterAlpha(1f);
                timer.Set(stopDuration);
                state = State.ActivateSkill;
				return;
			}

            Monster.Position = UpdatePosition(Monster.Position, dt);
            // Flashing starts in the last 2.4 s of the hidden phase.
            if (timer.TimeLeft <= 2.4f)
                FlashBlocks(dt);

            if (timer.TimeLeft <= 0.2f)
            {
                // i runs from 0 to 1 over the last 0.2 s and alpha = 0.5 + 0.5·i⁴. With 0.1 s
                // left, i is 0.5 and alpha is about 0.53.
                float i = 1f - timer.TimeLeft / 0.2f;
                float y = 0.5f * i * i * i * i + 0.5f;
                SetMonsterAlpha(y);
            }
        }
        
        private void TickActivateSkill(float dt)
        {
			timer.Update(dt);
			if (timer.IsFinished)
			{
                Monster.ClearAndStopAllAnimations();
				flashTimer.Set(0f);
				timer.Set(moveVisibleDuration);
                state = State.MoveVisible;
				return;
			}
        }
        
        private void TickMoveVisible(float dt)
        {
			timer.Update(dt);
			if (timer.IsFinished)
			{
				Monster.BitchSlapEnabled = false;
				flashTimer.Set(0f);
				SetMonsterAlpha(0.5f);
				timer.Set(moveHiddenDuration);
                state = State.MoveHidden;
				return;
			}

            Monster.Position = UpdatePosition(Monster.Position, dt);
            // This window is one tick wide, so the sound plays once as the final second begins.
            if (timer.TimeLeft <= 1f && timer.TimeLeft > 1f - dt)
                AudioUtils.FireCustomEvent("EnemyGrassGhostDisappear");
            if (timer.TimeLeft <= 1f)
            {
                float i = 1f - timer.TimeLeft;
                // Alpha swings between 0.5 and 1. At i = 0 the cosine is 1, so the monster starts
                // fully opaque.
                float y = (Mathf.Cos(i * 22) + 3) / 4;
                SetMonsterAlpha(y);
            }
		}

        private Vector3 UpdatePosition(Vector3 currPos, float dt)
        {
            // Turns the heading toward a random offset within ±45°, by at most 8·dt radians per
            // tick. A magnitude delta of 0 keeps it a unit vector.
            dir = Vector3.RotateTowards(dir, Quaternion.Euler(0f, 0f, Stage.Current.Rand.RangeFloat(-45f, 45f)) * dir, 8f * dt, 0f);
            // Up to 20 tries, turning 20° each time, which covers more than a full circle. The
            // first step landing on an existing unlocked slot is taken.
            for (int i = 0; i < 20; i++)
            {
    			Vector3 pos = currPos + speed * dt * dir;
    			HexCoord hc = HexUtils.WorldToHex(pos);
    			
    			Slot slot = Stage.Current.Board.GetSlot(hc);
    			if (null != slot && !slot.isLocked)
    			{
                    return pos;
    			}

                // didn't hit the slot, rotate away away from lock slot and try again
                dir = Quaternion.Euler(0f, 0f, 20f) * dir;
            }
            // didn't find a position for the move, stay still
            return currPos;
        }

        private void SetMonsterAlpha(float a)
        {
            Color c = Monster.face.color;
            c.a = a;
            Monster.face.color = c;
        }

		private void FlashBlocks(float dt)
		{
			flashTimer.Update(dt);
			if (!flashTimer.IsFinished)
				return;
			// After the first flash, flashes repeat every 0.8 s.
			flashTimer.Set(0.8f);
			AudioUtils.FireCustomEvent("BlockConnect");
			foreach (var slot in Stage.Current.Board.Slots)
			{
				// Only unlocked slots holding hero blocks qualify.
				if (null == slot || slot.isLocked || null == slot.block || slot.block.Type != global::TelreVo.Game.Shared.BlockType.BTY_HERO)
					continue;

                // Blocks already flashing are skipped, so a flash is not restarted.
                if (slot.block.IsFlashing())
                    continue;

				slot.block.AdditiveFlash(new Color(0.5f, 0.5f, 0.5f, 1f), 0.5f, true, 1);
			}
		}

		void OnAttackedByLastHero(StageMonster monster)
		{
			// Acts only while this monster is hidden and active, and its skill is not already
			// running.
			if (state != State.MoveHidden ||
				monster != Monster ||
				!IsActive ||
				Monster.Skill.IsActive)
					return;

			// Advances the hidden phase by 90 seconds in one call.
			TickMoveHidden(90);
		}
	
		private State state;
		private int skillActivateAttackCount;
		private float moveHiddenDuration;
		private float moveVisibleDuration;
		private float stopDuration;
        private float speed;
        private Timer timer;
		private Timer flashTimer;
        private Vector3 dir;
	}
}

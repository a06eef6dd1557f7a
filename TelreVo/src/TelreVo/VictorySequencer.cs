/*
 * Runs the end-of-stage victory sequence as a state machine that Tick advances each frame. Begin
 * stops the music, freezes and hides the board and most HUD widgets, and starts the final monster
 * death in slow motion with a white flash that fades back to the dark-field color. Once
 * collectibles, dying monsters and pending elements are gone and the flash has finished, the stage
 * is hidden, the stage logic and HUD are told the stage is done, and the victory jump animation
 * plays. When the jump ends, fireworks spawn and IsDone is set. Begin must run before Tick. Summed
 * Tick time of 20 seconds also sets IsDone.
 */
using UnityEngine;
namespace TelreVo
{
	public class VictorySequencer
	{
		enum State
		{
			FinalMonsterDeath,
			VictoryJump,
			Clear,
			DetonateBoardBombs,
			WaitDetonateBoardBombs,
			ElixirBonusAnnounce,
			ElixirBonus,
			WaitElixirBonus,
			WaitSkillBonus,
		}
		/// <summary>
		/// Current step. Tick dispatches on it, and a state without a case in Tick leaves it
		/// unchanged and only advances the timeout.
		/// </summary>
		State									state;
		/// <summary>
		/// Time-scale factor for the stage during the final monster death. It starts at 1.0 with a
		/// big boss and at 0.3 otherwise, and rises by 0.2 per real second, clamped to 1.
		/// </summary>
		float									slomoTimer;
		float 									waitTimer;
		SkillBonusBombPlacer					skillBonusBombPlacer;
		const float								FlashDuration = 0.5f;
		/// <summary>
		/// After this many seconds of summed Tick time, Tick sets IsDone whatever the state.
		/// </summary>
		const float 							TImeoutDuration = 20.0f;
		/// <summary>
		/// Seconds of scaled time the white flash has run, compared against FlashDuration.
		/// </summary>
		float									flashTimer;
		/// <summary>
		/// Dark-field color captured in Begin. The flash lerps back to it and restores it exactly
		/// once the flash has finished.
		/// </summary>
		UnityEngine.Color 						originalFlashColor;
		UnityEngine.Vector3						oldSkillGaugePos;
		UnityEngine.Vector3						oldSkillMeterPos;
		float									timeoutTimer;

		public bool IsDone
		{
			get;
			private set;
		}

		public void Begin ()
		{
			AudioUtils.PlaylistAutoAdvance(false);
			AudioUtils.StopMusic();
			ClearBoard();

			// Example: without a big boss the stage starts at 0.3 speed and reaches full speed
			// after (1 - 0.3) / 0.2 = 3.5 seconds.
			slomoTimer = Stage.Current.HasBigBossMonster() ? 1.0f : 0.3f;
			timeoutTimer = 0f;
			state = State.FinalMonsterDeath;
			originalFlashColor = Hud.DarkFieldColor;
		}

		public void Hide ()
		{
			Hud.Instance.victoryJumpAnimation.Hide();
		}

		/// <summary>
		/// Disables matching and block falling so the board stays frozen. It hides each slot's
		/// visual behind a star-burst effect at its position, then hides HUD widgets that serve no
		/// purpose after victory.
		/// </summary>
		void ClearBoard ()
		{
			Board board = Stage.Current.Board;
			board.MatchingEnabled = false;
			board.BlockFallingEnabled = false;
			for (int i = 0; i < board.Slots.Length; ++i)
			{
				Slot slot = board.Slots[i];
				if (slot == null) continue;
				slot.visual.gameObject.SetActive(false);
				ObjectPool.Instance.SpawnObject(BoardVfx.Instance.starBurstFx, slot.Position, null);
			}
			Hud.Instance.boardOutline.Enable(false);
			Hud.Instance.GetBlocksAnchor().SetActive(false);
			Hud.Instance.skillBar.gameObject.SetActive(false);
			Hud.Instance.stageTimer.gameObject.SetActive(false);
			Hud.Instance.btnSettings.SetActive(false);
			Hud.Instance.scoreLabel.transform.parent.gameObject.SetActive(false);
			Hud.Instance.myBlockGroup.RestoreLunchBox();
			Hud.Instance.SetEnablePendingSlots(false);
			Hud.Instance.ComboFeedbackShared.gameObject.SetActive(false);
			Hud.Instance.countdown.SetActive(false);
			Hud.Instance.healthBar.gameObject.SetActive(false);
			MultiplayerStageFriendController.Instance.SetActive(false);
		}
							
		public void Tick (float dt)
		{
			// Once done, Tick does nothing, not even the timeout check.
			if (IsDone == true) return;

			switch (state)
			{
			case State.FinalMonsterDeath:
				TickFinalMonsterDeath(dt);
				break;
			case State.VictoryJump:
				TickVictoryJump(dt);
				break;
			case State.Clear:
				// Waits one second, then moves to the bomb detonation step.
				TickWait(dt, 1.0f, State.DetonateBoardBombs);
				break;
			case State.DetonateBoardBombs:
				// Detonation happens in a single frame. The following frames wait for the board to
				// settle.
				DetonateBoardBombs();
				state = State.WaitDetonateBoardBombs;
				break;
			case State.WaitDetonateBoardBombs:
				TickWaitDetonateBombs(dt);
				break;
			case State.ElixirBonusAnnounce:
				TickWait(dt, 2.0f, State.ElixirBonus);
				break;
			case State.WaitElixirBonus:
				TickWaitElixirBonus(dt);
				break;
			}

			// Counts unscaled dt. For example, 20 calls with dt 1.0 end the sequence even in the
			// middle of an animation.
			if((timeoutTimer += dt) >= TImeoutDuration)
			{
				IsDone = true;
			}
		}

		/// <summary>
		/// Lerps the dark field from white back to the saved color over FlashDuration of the time
		/// it is given, which is already slowed. After the flash finishes, each call snaps the
		/// field to the saved color.
		/// </summary>
		void FlashWhite (float dt)
		{
			if (FlashDone())
			{
				Hud.Instance.darkField.color = originalFlashColor;
				return;
			}

			// Example: at flashTimer 0.25 the color is halfway between white and the original. At
			// slomo 0.3 with dt 0.1, each frame adds only 0.03.
			Hud.Instance.darkField.color = UnityEngine.Color.Lerp(UnityEngine.Color.white, originalFlashColor, flashTimer / FlashDuration);

			flashTimer += dt;
		}

		bool FlashDone ()
		{
			return flashTimer >= FlashDuration;
		}

		void TickVictoryJump (float dt)
		{
			Hud.Instance.victoryJumpAnimation.Tick(dt);
			// IsDone mirrors the animation, so the sequence ends on the same frame the jump
			// finishes.
			IsDone = Hud.Instance.victoryJumpAnimation.IsDone;
			if (IsDone == true)
			{
				ObjectPool.Instance.SpawnObject(BoardVfx.Instance.endFireworks.gameObject, UnityEngine.Vector3.zero, null);
			}
		}

		void TickFinalMonsterDeath (float dt)
		{
			// The HUD runs at real time, while the stage and the flash use the slowed time.
			Hud.Instance.Tick(dt);
			Stage.Current.Tick(dt * slomoTimer);
			FlashWhite(dt * slomoTimer);
			Stage stage = Stage.Current;
			// The ramp is applied after the stage tick, so this frame used the previous factor.
			slomoTimer = UnityEngine.Mathf.Clamp01(slomoTimer + dt * 0.2f);

			// Each check returns without changing state, so the slow motion keeps ramping until
			// the stage has fully settled.
			if (stage.GetReadyToCollectCount() > 0) return;
			if (stage.GetDyingMonstersCount() > 0) return;
			
			if (stage.HasPendingElements()) return;

			if (FlashDone() == false) return;

			// Hides the stage and notifies the logic and HUD before starting the jump animation,
			// which TickVictoryJump then drives every frame.
			stage.HideAllStageElements(true);
			waitTimer = 0;
			stage.Logic.OnStageDone();
			Hud.Instance.OnStageDone();
			state = State.VictoryJump;

			Hud.Instance.victoryJumpAnimation.Play();
		}

		/// <summary>
		/// Keeps the HUD and stage running and switches to next once waitTimer reaches duration.
		/// The timer is compared before dt is added, so the switch happens one frame after the
		/// timer crosses.
		/// </summary>
		void TickWait (float dt, float duration, State next)
		{
			Hud.Instance.Tick(dt);
			Stage.Current.Tick(dt);
			if (waitTimer >= duration)
			{
				state = next;
				return;
			}
			waitTimer = waitTimer + dt;
		}

		void TickWaitDetonateBombs (float dt)
		{
			Stage stage = Stage.Current;
			stage.Tick(dt);
			Hud.Instance.Tick(dt);

			// Both the board and every hero must be idle before the clear splash reverses and the
			// sequence ends.
			if (stage.Board.IsIdle == false) return;
			if (!stage.HeroesAllIdle()) return;

			PlayClearReverse();

			IsDone = true;
		}

		/// <summary>
		/// Saves the stage timer position in oldSkillMeterPos, which HighlightSkillBar also uses,
		/// and moves the timer to the FinalRandomBombPlacement depth. RestoreTimer reads the
		/// position back from that field.
		/// </summary>
		void HighlightTimer ()
		{
			UnityEngine.Vector3 pos = Hud.Instance.stageTimer.transform.position;
			oldSkillMeterPos = pos;
			pos.z = UIDepthDefinition.FinalRandomBombPlacement;
			Hud.Instance.stageTimer.transform.position = pos;
		}

		void RestoreTimer ()
		{
			Hud.Instance.stageTimer.transform.position = oldSkillMeterPos;
		}

		void TickWaitElixirBonus (float dt)
		{
			Stage stage = Stage.Current;
			stage.Tick(dt);
			Hud.Instance.Tick(dt);

			if (stage.Board.IsIdle == false) return;
			if (stage.HasPendingElements() == true) return;

			IsDone = true;
		}

		/// <summary>
		/// Pushes the skill bar progress sprite forward along z by CoinHint plus one unit and saves
		/// its old position for RestoreSkillBar.
		/// </summary>
		void HighlightSkillBar ()
		{
			ex3DSprite sprt = Hud.Instance.skillBar.progressSprite;
			oldSkillMeterPos = sprt.transform.position;
			UnityEngine.Vector3 newPos = sprt.transform.position + UnityEngine.Vector3.forward * UIDepthDefinition.CoinHint + UnityEngine.Vector3.forward;
			sprt.transform.position = newPos;
		}

		void RestoreSkillBar ()
		{
			ex3DSprite sprt = Hud.Instance.skillBar.progressSprite;
			sprt.transform.position = oldSkillMeterPos;
		}

		/// <summary>
		/// After stopping the animation, sets the StageClear clip state directly so it plays
		/// backwards from its end: normalized time 1, speed -1, enabled, full weight.
		/// </summary>
		void PlayClearReverse ()
		{
			Hud.Instance.stageClearSplash.animation.Stop();
			AnimationState state = Hud.Instance.stageClearSplash.animation["StageClear"];
			state.normalizedTime = 1.0f;
			state.speed = -1.0f;
			state.enabled = true;
			state.weight = 1.0f;
		}

		/// <summary>
		/// Releases the block of each unlocked slot if that block can detonate and has a detonator.
		/// </summary>
		void DetonateBoardBombs ()
		{
			Board board = Stage.Current.Board;
			for (int i = 0; i < board.Slots.Length; ++i)
			{
				Slot slot = board.Slots[i];
				if (slot == null) continue;
				if (slot.isLocked || null == slot.block || slot.block.CanDetonate == false) continue;

				Block block = slot.block;
				if (block.Detonator == null) continue; // 폭탄이 아님

				block.OnRelease();
			}
		}
	}
}

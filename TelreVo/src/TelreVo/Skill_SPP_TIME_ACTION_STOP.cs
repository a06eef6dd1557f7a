/*
 * Counters each stage-time change for a set number of drag moves. Activate reads the move count
 * and subscribes to time changes and drag ends; OnTimeChanged adds the negative of each change to
 * PlayTimer while the skill is running. OnEndDragBlock counts down the moves and, at zero, marks
 * the skill done and starts a 0.5 s delay, after which Tick calls Deactivate to unsubscribe both
 * handlers and release the screen effect.
 */
using UnityEngine;

using TelreVo.Game.Shared;

namespace TelreVo
{
	public class Skill_SPP_TIME_ACTION_STOP : Skill
	{
		int count = 1;
		float delayToExit = 0f;
		bool isDone = false;

		float screenVfxDelay = 1f;

		public Skill_SPP_TIME_ACTION_STOP(SkillProperties props, int level) : base(props, level) {}

		public override void Tick(float dt)
		{
			base.Tick(dt);

			if(delayToExit > 0f)
			{
				delayToExit -= dt;
				if(delayToExit <= 0f)
				{
					Deactivate();
				}
				return;
			}

			// While the screen effect isn't playing, counts down screenVfxDelay (0.5 s from
			// Activate), then restores input and falling and replays the effect attached to the
			// stage timer.
			if(ActiveScreenVfx.particleSystem.isPlaying == false)
			{
				screenVfxDelay -= dt;
				if(screenVfxDelay <= 0f)
				{
					Stage.Current.Board.InputEnabled = true;
					Stage.Current.Board.BlockFallingEnabled = true;
					Stage.Current.Board.BlockDropVelocity = 5500f;
					Hud.Instance.darkField.gameObject.SetActive(false);
					ActiveScreenVfx.SetActive(true);
					ActiveScreenVfx.particleSystem.Play();
					ActiveScreenVfx.transform.parent = Hud.Instance.stageTimer.transform;
				}
			}
			ActiveScreenVfx.transform.localScale = Hud.Instance.stageTimer.transform.localScale / 2f;
		}

		public override void Activate(int rank, HexCoord lastBlockHc)
		{
			// A second activation while running is ignored, so the handlers are never subscribed
			// twice.
			if (IsActive)
				return;
			base.Activate(rank, lastBlockHc);

			count = GetParam(rank, 0).GetInt();
			Hud.Instance.stageTimer.Flash(1f);

			isDone = false;
			delayToExit = 0f;
			screenVfxDelay = 0.5f;

			Stage.Current.Board.EndDragBlockEvent += this.OnEndDragBlock;

			Stage.Current.Logic.StageTimeChangedEvent += this.OnTimeChanged;
			
		}

		void OnTimeChanged(float dt)
		{
			if(IsActive == false || isDone == true)
				return;

			Stage.Current.PlayTimer.Add(-dt);
		}
		
		void OnEndDragBlock(Slot slot, bool didMatch, bool didDragMatch)
		{
			if(IsActive == false || isDone == true)
				return;

			// Every drag end counts, matched or not; with count 3 the skill ends after the third
			// drag.
			--count;
			if(count <= 0)
			{
				delayToExit = 0.5f;
				isDone = true;
			}
		}

		protected override void Deactivate()
		{
			Stage.Current.Board.EndDragBlockEvent -= this.OnEndDragBlock;
			Stage.Current.Logic.StageTimeChangedEvent -= this.OnTimeChanged;

			ObjectPool.Instance.ReleaseObject(ActiveScreenVfx);
			ActiveScreenVfx = null;
			base.Deactivate();
		}
	} // end skill
}

/*
 * Counts up elapsed time in timer, clamped to [0, duration], and reports what is left. PreUpdate
 * collects time in updateTimer, which Commit folds into timer and Discard drops. IsFinished and
 * the PreCommit values already count the pending time. coinLeftTime runs down beside the main
 * clock. Because this is a struct, each copy keeps its own state.
 */
using UnityEngine;

namespace TelreVo
{
	public struct Timer
	{
		private float coinLeftTime;
		private float duration;
		private float timer;
		private float updateTimer;
		private bool  isPaused;

		/// <summary>
		/// ClampForever keeps the timer unfinished even past its duration.
		/// </summary>
		public bool IsFinished { get { return timer + updateTimer >= duration && !ClampForever; } }
		public bool IsPaused { get { return isPaused; } }
		public bool ClampForever { get; set; }
		public float TimeLeft { get { return Mathf.Clamp(duration - timer, 0, duration); } }
		public float PreCommitTimeLeft { get { return Mathf.Clamp(duration - timer - updateTimer, 0, duration); } }
		public float Duration { get { return duration; } }
		public float CurrentTime { get { return timer; } }
		public float PreCommitConsumedTime { get { return updateTimer; } }

		public bool IsEnabled { get; set; }
		public bool FeverPause { get; set; }
		public bool MonsterDeadPause { get; set; }

		public float CoinLeftTime { get { return coinLeftTime; } }

		public void Set(float duration) { Set(duration, duration); }
		public void Set(float duration, float startTime)
		{
			this.duration = duration;
			// startTime is the time left, not the time elapsed. Set(10, 4) stores 6 elapsed, so
			// TimeLeft is 4.
			this.timer = Mathf.Clamp(duration - startTime, 0.0f, duration);
			this.isPaused = false;
			this.ClampForever = false;
			this.IsEnabled = true;
		}

		public void Reset() { timer = 0.0f; }

		public void SetCoinDuration(float coin_time) { coinLeftTime = Mathf.Clamp(coin_time, 0, duration); }

		public void Add(float dt)
		{
			timer = Mathf.Clamp(timer + dt, 0.0f, duration);

			if ( dt > 0 )
				coinLeftTime = Mathf.Clamp(coinLeftTime - dt, 0, duration);
		}

		public void AddCoin(float dt) { coinLeftTime = Mathf.Clamp(coinLeftTime + dt, 0, duration); }

		public void Pause(bool pause) { this.isPaused = pause; }

		public float Normalized() { return duration == 0.0f ? 0 : timer / duration; }

		public void Discard() { updateTimer = 0; }

		/// <summary>
		/// Does nothing when nothing is pending. Otherwise at least minDelta is committed: with
		/// 0.02 pending and minDelta 0.1, timer advances 0.1 and coinLeftTime drops by 0.1.
		/// </summary>
		public void Commit(float minDelta)
		{
			if (updateTimer == 0.0f) return;
			if (minDelta > 0.0f) updateTimer = Mathf.Max(updateTimer, minDelta);
			timer = Mathf.Clamp(timer + updateTimer, 0.0f, duration);
			coinLeftTime = Mathf.Clamp( coinLeftTime - minDelta, 0, coinLeftTime );
			updateTimer = 0.0f;
		}

		public void Update(float dt)
		{
			if ( IsFinished || IsPaused || !IsEnabled || FeverPause || MonsterDeadPause )
			{
				return;
			}
			timer = Mathf.Clamp(timer + dt, 0.0f, duration);

			if ( dt > 0 )
				coinLeftTime = Mathf.Clamp( coinLeftTime - dt, 0, duration );
		}

		public void PreUpdate(float dt, float minDelta)
		{
			// Unlike Update, this keeps running while MonsterDeadPause is set.
			if (IsFinished || IsPaused || !IsEnabled || FeverPause)
			{
				return;
			}
			updateTimer = Mathf.Clamp(updateTimer + dt, 0.0f, duration);

			// Coin time only starts draining once the pending time reaches minDelta.
			if ( dt > 0 && updateTimer >= minDelta )
				coinLeftTime = Mathf.Clamp( coinLeftTime - dt, 0, duration );

		}

		public float GetPostCommit(float minDelta)
		{
			if (isPaused)
			{
				return TimeLeft;
			}
			// Predicts the time left after Commit(minDelta). With TimeLeft 5, 0.03 pending and
			// minDelta 0.1, the result is 4.9.
			return updateTimer >= minDelta ? PreCommitTimeLeft : Mathf.Max(TimeLeft - minDelta, 0);
		}

		public float GetPostCommitNormalized(float minDelta) { return GetPostCommit(minDelta) / duration; }
		public float GetPreCommitNormalized() { return TimeLeft / duration; }
	}
}

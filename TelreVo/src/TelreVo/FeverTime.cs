/*
 * Tracks a fever gauge that fills as blocks match and, once full, runs a timed fever. CheckTrigger
 * adds to BlockCount and returns true when it reaches the gauge maximum, after which the gauge is
 * set back to zero; while a fever is active it adds nothing. Enable starts the fever with a
 * duration. Tick then drains that timer and returns true on the tick it runs out; with no fever,
 * Tick decays a nonzero gauge by one block per interval instead.
 */
using TelreVo.Game.Shared;

namespace TelreVo
{
	public class FeverTime
	{
		const float DecayTimePerBlock = 2.0f;

		public delegate void FeverEvent();

		public delegate void FeverTickEvent(float timeLeft);

		public FeverEvent FeverEnd;

		public FeverTickEvent FeverTick;

		public FeverEvent FeverDecay;

		float timer;

		float decayTimer;

		public float Duration{ get; private set; }

		public bool IsActive
		{
			get { return timer > 0; }
		}

		public float BlockCount { get; set; }

		public float NormalizedCharge
		{
			get { return BlockCount / GameDefinitions.DEF_FEVER_GAUGE_MAX; }
		}

		public void Reset()
		{
			timer = 0;
			BlockCount = 0;
		}

		public bool Tick(float dt)
		{
			if (timer > 0)
			{
				return TickCheckEnded(dt);
			}
			
			return TickDecay(dt);
		}

		bool TickCheckEnded(float dt)
		{
			if (timer == 0)
			{
				return false;
			}

			timer -= dt;
			// The gauge falls in step with the remaining time: with Duration 10 and 4 seconds left
			// it is 40% of the maximum, cut to a whole number.
			BlockCount = (int)UnityEngine.Mathf.Lerp(0, GameDefinitions.DEF_FEVER_GAUGE_MAX, timer / Duration);

			if (FeverDecay != null)
			{
				FeverDecay();
			}

			if (timer > 0)
			{
				if (FeverTick != null)
				{
					FeverTick(timer);
				}
				return false;
			}
			
			if (FeverEnd != null)
			{
				FeverEnd();
			}
			
			timer = 0;
			return true;
		}

		bool TickDecay(float dt)
		{
			if (BlockCount == 0)
			{
				return false;
			}
			
			if (decayTimer > 0)
			{
				decayTimer -= dt;
				return false;
			}
			
			decayTimer = DecayTimePerBlock;
			BlockCount -= 1;

			if (FeverDecay != null)
			{
				FeverDecay();
			}
			
			return false;
		}

		public void Enable(float duration)
		{
			Duration = duration;
			timer = duration;
		}

		public void BoardIdle()
		{
		}

		public bool CheckTrigger(Block block, ref bool wasCharged)
		{
			if (timer > 0)
			{
				return false;
			}

			BlockCount += 1 + block.MatchStreakBonus;
			
			if (BlockCount < GameDefinitions.DEF_FEVER_GAUGE_MAX)
			{
				// Each add restarts the decay delay, so an idle gauge only starts shrinking two
				// seconds after the last match.
				decayTimer = DecayTimePerBlock;
				return false;
			}
			
			BlockCount = 0;
			return true;
		}
	}
}

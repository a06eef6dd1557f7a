/*
 * Shows a health or rescue meter by writing a Timer's TimeLeft / Duration into the sprite
 * material's _ElixirControl vector. When its number display is active, it also shows the rounded
 * time left. Initialize must run first: it takes the material, creates both timers and fills
 * health to 100 of 100. SetHealthBarPercentage records its value in m_iHealthLastSync, which gates
 * TickHealth. SetRescueBarPercentage zeroes it, so health stops ticking while rescue is shown.
 */
using UnityEngine;

namespace TelreVo
{
    public class MultiplayerTimeBar : MonoBehaviour
	{
		public SpriteRenderer timeBarRenderer;
		private Sprite timeBar;
		private Material timerBarMaterial;

		public UIGraphicNumber displayNumber;

		private Timer rescuePercentageTimer;
		private float rescuedPercentage;

		private Timer healthTickTimer;
		
        private int m_iHealthLastSync;

		public void Initialize()
		{
			this.timeBar = this.timeBarRenderer.sprite;
			// Renderer.material gives this renderer its own material instance, so the vector set
			// later affects only this bar.
			timerBarMaterial = timeBarRenderer.material;
			rescuePercentageTimer = new Timer();
			healthTickTimer = new Timer();

			if (displayNumber != null)
			{
				this.displayNumber.gameObject.SetActive(false);
			}

			this.SetHealthBarPercentage(100, 100);
		}

		private void UpdateElixirVisual(Timer player_timer, bool bHealth)
		{
			Vector4 vec = new Vector4 ();

            
            // Health drives only x with y at 0; rescue writes the fraction into both x and y.
            if (bHealth)
			{
				vec.Set (player_timer.TimeLeft / player_timer.Duration, 0f, 1f, 1f);
			}
			else
			{
				vec.Set (player_timer.TimeLeft / player_timer.Duration, player_timer.TimeLeft / player_timer.Duration, 1f, 1f);
			}
			timerBarMaterial.SetVector ("_ElixirControl", vec);

			if (this.displayNumber != null && displayNumber.gameObject.activeSelf)
			{
				// Scale is picked by digit count: under 10 uses 1.35, under 100 uses 1, else 0.72.
				// For example, TimeLeft 9.6 rounds to 10 and uses scale 1.
				int iTimeLeft = Mathf.RoundToInt(player_timer.TimeLeft * 1f);
				if (iTimeLeft < 10)
				{
					this.displayNumber.transform.localScale = Vector3.one * 1.35f;
				}
				else if (iTimeLeft < 100)
				{
					this.displayNumber.transform.localScale = Vector3.one;
				}
				else
				{
					this.displayNumber.transform.localScale = Vector3.one * 0.72f;
				}
				this.displayNumber.SetNumber(iTimeLeft);
			}
		}

		public void SetRescueBarPercentage(int iRescued, int iMaxRescued)
		{
            m_iHealthLastSync = 0;

			if (iRescued == 0)
			{
				rescuePercentageTimer.Set((float)iMaxRescued);
                rescuePercentageTimer.Add((float)iMaxRescued);

				this.UpdateElixirVisual(rescuePercentageTimer, false);
				return;
			}

			int iAddtionalRescued = iMaxRescued - iRescued;
			rescuePercentageTimer.Set((float)iMaxRescued);
            rescuePercentageTimer.Add((float)iAddtionalRescued);
			this.UpdateElixirVisual(rescuePercentageTimer, false);
		}

		public void SetHealthBarPercentage(int iRescued, int iMaxRescued)
		{
			m_iHealthLastSync = iRescued;
			if (iRescued == 0)
			{
				healthTickTimer.Set((float)iMaxRescued);
                healthTickTimer.Add((float)iMaxRescued);

				this.UpdateElixirVisual(healthTickTimer, true);
				return;
			}

			int iAddtionalRescued = iMaxRescued - iRescued;
			healthTickTimer.Set((float)iMaxRescued);
            healthTickTimer.Add((float)iAddtionalRescued);
			this.UpdateElixirVisual(healthTickTimer, true);
		}
		
		public void TickHealth(float dt)
		{
			if (m_iHealthLastSync > 0)
			{
				this.healthTickTimer.Update(dt);
				this.UpdateElixirVisual(healthTickTimer, true);
			}
		}
    }
}

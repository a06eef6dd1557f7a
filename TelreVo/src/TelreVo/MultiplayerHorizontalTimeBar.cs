/*
 * Draws a horizontal meter by scaling the bar and background sprite widths to the fraction
 * (Duration - CurrentTime) / Duration of one of two Timers. Initialize caches the full widths and
 * creates the timers, so it must run before any other call. The two Set methods choose which timer
 * is shown by setting state. TickHealth advances only the health timer and only while health is
 * shown, so a rescue reading stays fixed until it is set again.
 */
using UnityEngine;

namespace TelreVo
{
    public class MultiplayerHorizontalTimeBar : MonoBehaviour
	{
        public enum State
        {
	        ShowHealth = 0,
	        ShowRescue = 1
        };

	    /// <summary>
	    /// Minimum drawable width; below MIN_WIDTH / barWidth the bar is hidden instead, e.g. with
	    /// barWidth 400 any fraction under 0.2.
	    /// </summary>
	    private const float MIN_WIDTH = 80f;
		
		public ex3DSprite bar;
		public ex3DSprite barOutline;
		public ex3DSprite outline;
		public ex3DSprite background;
		public ex3DSprite flash;
	
		private float barWidth;
		private float backgroundWidth;
	
		private float maxHealth;
	
		private float PreviousHealth;
		private float CurrentHealth;
		public AnimationCurve tween;
		private float EndHealth;
	
		private State state;
		private Timer healthTickTimer;
		private Timer rescuePercentageTimer;
		private float rescuedPercentage;
	    private int m_iHealthLastSync;
		
        public void Initialize(float maxHealth)
		{
			this.barWidth = this.bar.width;
			this.backgroundWidth = this.background.width;
	
			this.maxHealth = maxHealth;
		
			this.healthTickTimer = new Timer();
			this.rescuePercentageTimer = new Timer();
		
			this.healthTickTimer.Set(this.maxHealth);
			this.rescuePercentageTimer.Set(this.maxHealth);

			// Background starts hidden; setBarPercentage resizes it but never activates it.
			this.background.gameObject.SetActive(false);
		}

		public void SetHealthBarPercentage(float fCurrentPercentage, float fMaxPercentage)
		{
			this.state = State.ShowHealth;

			float fAddPercentage = fMaxPercentage - fCurrentPercentage;
			this.healthTickTimer.Set(fMaxPercentage);
			this.healthTickTimer.Add(fAddPercentage);

			float fPercentage = (this.healthTickTimer.Duration - this.healthTickTimer.CurrentTime) / this.healthTickTimer.Duration;

			setBarPercentage(fPercentage);
		}

		public void SetRescueBarPercentage(float fCurrentPercentage, float fMaxPercentage)
		{
			this.state = State.ShowRescue;

			float fAddPercentage = fMaxPercentage - fCurrentPercentage;
			this.rescuePercentageTimer.Set(fMaxPercentage);
			this.rescuePercentageTimer.Add(fAddPercentage);

			float fPercentage = (this.rescuePercentageTimer.Duration - this.rescuePercentageTimer.CurrentTime) / this.rescuePercentageTimer.Duration;

			setBarPercentage(fPercentage);
		}
		
		public void TickHealth(float dt)
		{
			if (this.state == State.ShowHealth)
			{
				this.healthTickTimer.Update(dt);
			}

			Timer activeTimer = this.state == State.ShowRescue ? this.rescuePercentageTimer : this.healthTickTimer;
			float fPercentage = (activeTimer.Duration - activeTimer.CurrentTime) / activeTimer.Duration;

			setBarPercentage(fPercentage);
		}

	    private void setBarPercentage(float fPercentage)
	    {
		    // While the bar is hidden both widths are left untouched, so background keeps the last
		    // size it was given.
		    if (fPercentage < (MIN_WIDTH / this.barWidth))
			{
				this.bar.gameObject.SetActive(false);
				return;
			}
			else
			{
				this.bar.gameObject.SetActive(true);
			}
			this.bar.width = fPercentage * this.barWidth;
			this.background.width = fPercentage * this.backgroundWidth;
		}
    }
}

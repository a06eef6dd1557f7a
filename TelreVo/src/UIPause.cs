/*
 * Pauses the game while the panel is shown. Pushing it adds a fresh PauseState, pauses JobManager
 * and optionally shows the HUD dark field; popping reverses each of these steps.
 */
using UnityEngine;

public class UIPause : UIPanel
{
	private PauseState pauseState = null;
	public bool enableDarkField = false;

	public override void OnPushed ()
	{
		base.OnPushed();

		pauseState = new PauseState();
		GameStateManager.Instance.Push(pauseState);
		
		JobManager.Pause();
		if(enableDarkField && TelreVo.Hud.Instance != null && TelreVo.Hud.Instance.darkField != null)
		{
			TelreVo.Hud.Instance.darkField.gameObject.SetActive(true);
		}
	}
	
	public override void OnPopped ()
	{
		base.OnPopped ();

		// Pops and unpauses only if this PauseState is still on top. If another state was pushed
		// over it, the jobs stay paused.
		if (GameStateManager.Instance.IsCurrentState(pauseState))
		{
			GameStateManager.Instance.Pop();
			pauseState = null;
			
			JobManager.Unpause();
		}
		
		if(enableDarkField && TelreVo.Hud.Instance != null && TelreVo.Hud.Instance.darkField != null)
		{
			TelreVo.Hud.Instance.darkField.gameObject.SetActive(false);
		}
	}
}

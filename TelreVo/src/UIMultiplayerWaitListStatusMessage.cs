/*
 * Drives a wait-list status display. One call sets a message text and up to two hero face sprites.
 * Another runs a per-second countdown text through a single coroutine, which formats the stored
 * status string with the seconds left. That coroutine reports each tick and, at the end, the
 * finish through optional callbacks. Starting a new countdown stops the running one, so callbacks
 * come from at most one countdown at a time.
 */
using UnityEngine;
using System.Collections;

public class UIMultiplayerWaitListStatusMessage : MonoBehaviour 
{
	public UITextMeshShadow		uiStatusText;
	public UITextMeshShadow		uiStatusCountdown;

	public SpriteRenderer		spriteMainHero;
	public SpriteRenderer		spriteSubHero;
	
	public delegate void		OnCountdownFinish();
	public delegate void		OnCountdownTick(int secondsleft);
	
	/// <summary>
	/// A format string read on every tick, so it must contain a {0} placeholder for the seconds
	/// left.
	/// </summary>
	private string				szStatusCountdown;
	/// <summary>
	/// Non-null only while a countdown runs; used to stop it before a new one starts.
	/// </summary>
	private Coroutine			countdownRoutine;

	#region Public Funtions
	
	public void SetStatusMessage( string szMessage,
		TelreVo.Game.Shared.eCharacterId eMainCharId = TelreVo.Game.Shared.eCharacterId.NULL,
		TelreVo.Game.Shared.eSkillId eMainSkillId = TelreVo.Game.Shared.eSkillId.NULL,
		int iMainLv = -1,
		TelreVo.Game.Shared.eCharacterId eSubCharId = TelreVo.Game.Shared.eCharacterId.NULL,
		TelreVo.Game.Shared.eSkillId eSubSkillId = TelreVo.Game.Shared.eSkillId.NULL,
		int iSubLv = -1)
	{
		// A null or empty message hides the text and, if both renderers are assigned, both faces.
		if( szMessage == null || szMessage.Length == 0 )
		{
			uiStatusText.SetActive ( false );
			
			if( spriteMainHero != null && spriteSubHero != null ) {
				spriteMainHero.gameObject.SetActive(false);
				spriteSubHero.gameObject.SetActive(false);
			}
			
			return;
		}
		
		uiStatusText.SetActive ( true );
		uiStatusText.SetText ( szMessage );

		
		// Faces are updated only when both renderers are assigned. Each face needs both a
		// character id and a skill id, otherwise it is hidden.
		if( spriteMainHero != null && spriteSubHero != null ) {
			
			if ( eMainCharId == TelreVo.Game.Shared.eCharacterId.NULL || 
				eMainSkillId == TelreVo.Game.Shared.eSkillId.NULL ) {
				spriteMainHero.gameObject.SetActive(false);
			}else {
				spriteMainHero.gameObject.SetActive(true);
				
				TelreVo.StageCharacter.LoadFaceIntoSprite(spriteMainHero, eMainCharId, eMainSkillId, iMainLv);			
			}
			
			if( eSubCharId == TelreVo.Game.Shared.eCharacterId.NULL || 
				eSubSkillId == TelreVo.Game.Shared.eSkillId.NULL )
			{
				spriteSubHero.gameObject.SetActive(false);
			}
			else 
			{
				spriteSubHero.gameObject.SetActive(true);
				
				TelreVo.StageCharacter.LoadFaceIntoSprite( spriteSubHero, eSubCharId, eSubSkillId, iSubLv);			
			}
		}
	}
	
	public void SetStatusCountdown( string szStatus, int iSecond, OnCountdownFinish finishCallback, OnCountdownTick tickCallback)
	{
		if( countdownRoutine != null )
		{
			StopCoroutine( countdownRoutine );
			countdownRoutine = null;
		}
		szStatusCountdown = szStatus;
		// A negative count hides the countdown without firing either callback. The earlier
		// countdown has already been stopped.
		if( iSecond < 0 )
		{
			uiStatusCountdown.SetActive ( false );
			return;
		}
		
		// Clears the status message so only the countdown text is visible.
		uiStatusText.SetText ( string.Empty );
		uiStatusCountdown.SetActive ( true );
		// Each call starts a new coroutine; any earlier countdown was stopped above.
		countdownRoutine = StartCoroutine( StartStatusCountdown( iSecond, finishCallback, tickCallback ) );
	}
	
	#endregion

	#region Private Functions
	
	private IEnumerator StartStatusCountdown( int iSecond, OnCountdownFinish finishCallback, 
	                                         OnCountdownTick tickCallback )
	{
		int iTimeLeft = iSecond;
		// Counts from iSecond down to 0 inclusive. For example, 3 shows 3, 2, 1, 0, ticking four
		// times, and finishes about four seconds after the start.
		do
		{
			string szMesssage = string.Format( szStatusCountdown, iTimeLeft );
            if (tickCallback != null)
            {
                tickCallback(iTimeLeft);
            }
            uiStatusCountdown.SetText(szMesssage);
			--iTimeLeft;
			yield return new WaitForSeconds( 1.0f );
		}
		while( iTimeLeft >= 0 );
		// Cleared before the finish callback runs, so a callback that starts a new countdown does
		// not stop the routine that is still ending.
		countdownRoutine = null;
		

		if( finishCallback != null ) {
			finishCallback();
		}
		
		yield return null;
	}
	
	#endregion
}

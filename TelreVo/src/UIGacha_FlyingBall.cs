/*
 * Runs the gacha capsule reveal for one pulled character. Set picks the ball's state and prepares
 * a hidden character icon. GachaShowCharacter then plays the shake, open, wrapper and
 * character-appear steps in order, and OpenResult hands the same pull data to the result panel.
 * Most steps check OwnerUI.SkipBallAnim and, when it is set, skip the motion but still leave
 * objects in their final positions and active states. OwnerUI must be assigned before Set, because
 * Set writes to its result balls.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

public class UIGacha_FlyingBall : MonoBehaviour
	{
	public UIMultiStateIcon Ball;
	public UICharacterIcon Character;
	public GameObject Glow;
	public ParticleSystem VisualRankUpFx;
	public float AnimationControl;
	
	public UIGacha_InProgress OwnerUI{ get; set; }

	/// <summary>
	/// Set does not fill preSkillXp or preSkillLv, so the caller must. The wrapper shows preSkillLv
	/// before the reveal, and the result panel receives both values.
	/// </summary>
	[NonSerialized]
	public int preSkillXp;
	[NonSerialized]
	public int preSkillLv;
	[NonSerialized]
	public eCharacterId characterId;
	[NonSerialized]
	public bool isNew;
	[NonSerialized]
	public int skillLv=1;
	[NonSerialized]
	public int skillXp;

	/// <summary>
	/// BallOpenPrepare spins the ball to 360 * 10 - 20 = 3580 degrees, so it stops 20 degrees short
	/// of upright. The open-ball copy is then placed at -20 degrees to match it.
	/// </summary>
	private float BallOpenAngle = 20f;
	private int BallOpenRotateNum = 10;

	/// <summary>
	/// The rare check runs before isNew, so a new boss monster gets state 1, not 0. A duplicate
	/// that is not rare gets 2. The two result-ball halves always get the same state as Ball.
	/// </summary>
	public void Set(eCharacterId char_id, bool is_new, int skill_lv ,int skill_xp)
		{
		AnimationControl = 0;
		characterId = char_id;
		isNew = is_new;
		skillLv = skill_lv;
		skillXp = skill_xp;

		// The icon is built here but stays hidden until CharacterAppear moves it into place.
		Character.Set( characterId, 1, skill_lv, UICharacterIconSetOptions.None ,false ,false ,true );
		Character.gameObject.SetActive( false );
					
		var charProps = GameData.Instance.CharacterData.GetProperties( characterId );
		bool is_rare = charProps.type == eCharacterTypeId.CTY_CHAR_SEALED_HERO || charProps.type == eCharacterTypeId.CTY_CHAR_BOSS_MONSTER;
		
		Debug.Log("isNew:"+isNew);
		Debug.Log("is_rare:"+is_rare);
		if(is_rare)
			{
			Ball.SetState( 1 );
			OwnerUI.resultBallLeft.SetState( 1 );
			OwnerUI.resultBallRight.SetState( 1 );
			}
		else if( ! isNew )
			{
			Ball.SetState( 2 );
			OwnerUI.resultBallLeft.SetState( 2 );
			OwnerUI.resultBallRight.SetState( 2 );
			}
		else
			{
			Ball.SetState( 0 );
			OwnerUI.resultBallLeft.SetState( 0 );
			OwnerUI.resultBallRight.SetState( 0 );
			}
		}
		
	/// <summary>
	/// Returns null when there is no GuiManager. Otherwise the callback copies this pull's fields
	/// into the panel and gives it a reference back to this ball.
	/// </summary>
	public UIPanel OpenResult()
		{
		if( GuiManager.Instance != null )
			{
			return GuiManager.Instance.OpenUIPanel( eGUI_Id.GUI_GACHA_RESULT , eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE , (p)=>
				{
				var ui = p as UIGacha_Result;
				if( ui != null ) 
					{
					ui.characterId = characterId;
					ui.isNew = isNew;
					
					ui.preSkillXp = preSkillXp;
					ui.preSkillLv = preSkillLv;
					
					ui.skillLv = skillLv;
					ui.skillXp = skillXp;
				
					ui.displayCharacterIcon = false;
					
					ui.gachaCharacter = this;
					
					}
				}, null, null);
			}
		return null;
		}

	/// <summary>
	/// Preparation must finish before the machine fades. WrapperAppear is started but not awaited,
	/// so it runs alongside BallOpen. A 1-second hold happens only when not skipping.
	/// </summary>
	public IEnumerator GachaShowCharacter()
		{
		
		if(!OwnerUI.SkipBallAnim)
				AudioUtils.FireCustomEvent("GachaCapsuleOpen");

		yield return StartCoroutine( BallOpenPrepare( 0.25f ) );

        MachineFadeOut( (OwnerUI.SkipBallAnim) ? 0.01f : 0.6f );

		StartCoroutine( WrapperAppear() );

		yield return StartCoroutine( BallOpen( 0.5f ) );
        if (!OwnerUI.SkipBallAnim)
        {
            yield return new WaitForSeconds(1f);
        }
        EnableVfx();
        // The near-zero fade time makes the wrapper vanish almost at once when the effects start.
        WrapperDisappear(0.0001f);
        WrapperOpen();


		yield return StartCoroutine( CharacterAppear( 0.01f ) );
        DisableVfx();
		}
	
	
	/// <summary>
	/// Only the spin is awaited, and the shake and glow fade share its duration. The open-ball copy
	/// is moved onto this ball even when skipping, so BallOpen can show it in the right place.
	/// </summary>
	IEnumerator BallOpenPrepare( float prepare_time )
		{
		Debug.Log("Preparing...");
		
		Glow.gameObject.SetActive( true );
		if(!OwnerUI.SkipBallAnim)
			StartCoroutine( TransformUtils.LocalShake( Ball.transform, 8f , 8f, prepare_time ,0.033f ) );
		if(!OwnerUI.SkipBallAnim)
			StartCoroutine( GuiHelper.Fade( Glow , prepare_time ,false ,false ,new Color() ) );
		if(!OwnerUI.SkipBallAnim)
			yield return StartCoroutine( TransformUtils.LocalRotateTo( transform , 0f , 360 * BallOpenRotateNum - BallOpenAngle, prepare_time ) );
		
		Transform open_ball_tran = OwnerUI.resultOpenBall.transform;
		open_ball_tran.position = transform.position;
		open_ball_tran.localRotation = Quaternion.Euler(0f , 0f , -BallOpenAngle );
		open_ball_tran.localScale = transform.localScale;
		}

	/// <summary>
	/// Both halves use the same curve and duration, so awaiting only the right half also covers the
	/// left. Afterwards the halves are put back at their starting positions and the open ball is
	/// hidden.
	/// </summary>
	IEnumerator BallOpen( float open_time )
		{
		Glow.gameObject.SetActive( false );
		Ball.gameObject.SetActive( false );
		OwnerUI.resultOpenBall.gameObject.SetActive( true );
		if( !OwnerUI.SkipBallAnim )
			ObjectPool.Instance.SpawnObject( OwnerUI.ballOpenVfx , Ball.transform.position + new Vector3(0,0,-50f),null,"Gui");

		var left_pos = OwnerUI.resultBallLeft.transform.localPosition;
		var right_pos = OwnerUI.resultBallRight.transform.localPosition;
		if( !OwnerUI.SkipBallAnim )
			StartCoroutine( TransformUtils.LocalCurveMoveTo(OwnerUI.resultBallLeft.transform , left_pos, left_pos + new Vector3( -OwnerUI.ballOpenDistance,0f, 0f) 				, OwnerUI.ballOpenFlyCurve, open_time ) );
		if( !OwnerUI.SkipBallAnim )
			yield return StartCoroutine( TransformUtils.LocalCurveMoveTo(OwnerUI.resultBallRight.transform, right_pos	, right_pos + new Vector3( OwnerUI.ballOpenDistance,0f,0f) 				, OwnerUI.ballOpenFlyCurve, open_time ) );
		
		OwnerUI.resultOpenBall.gameObject.SetActive( false );
		OwnerUI.resultBallLeft.transform.localPosition = left_pos;
		OwnerUI.resultBallRight.transform.localPosition = right_pos;
		}

	/// <summary>
	/// Waits one frame after activating the wrapper and before setting its character. The fade
	/// reuses the appear clip's length as its duration. If SkipBallAnim becomes true while the clip
	/// plays, the loop stops the clip and hides the wrapper.
	/// </summary>
	IEnumerator WrapperAppear()
		{
		if( OwnerUI.SkipBallAnim )
			yield break;
		
		var wrapper = OwnerUI.characterInWrapper;
		wrapper.SetActive( true );
		
		yield return null;
		
		wrapper.SetCharacter( characterId ,preSkillLv );
	
		var wrapper_obj = wrapper.gameObject;
		wrapper_obj.transform.position = transform.position;
		wrapper_obj.animation.Stop();
		if( !OwnerUI.SkipBallAnim )
			wrapper_obj.animation.Play("GachaCharacterWarpperAppear");
		
		var time = wrapper_obj.animation["GachaCharacterWarpperAppear"].length;
		if( !OwnerUI.SkipBallAnim )
			StartCoroutine( GuiHelper.FadeAll( wrapper_obj , time ,false ) );
		else
			wrapper_obj.SetActive( false );
		
		while( wrapper_obj.animation.isPlaying )
			{
			if( OwnerUI.SkipBallAnim )
				{
				wrapper_obj.animation.Stop();
				wrapper_obj.SetActive( false );
				yield break;
				}
			yield return null;
			}
		}

	void WrapperOpen()
		{
		if( OwnerUI.SkipBallAnim )
			return;
			
		OwnerUI.characterInWrapper.SetVisual( true );
		ObjectPool.Instance.SpawnObject( OwnerUI.wrapperOpenVfx , Ball.transform.position + new Vector3(0,0,-50f),null,"Gui");
		}
	
	void WrapperDisappear( float time )
		{
		if( OwnerUI.SkipBallAnim )
			{
			OwnerUI.characterInWrapper.gameObject.SetActive( false );
			return;
			}
			
		AudioUtils.FireCustomEvent( "WrapperTear" );
		StartCoroutine( GuiHelper.FadeAll( OwnerUI.characterInWrapper.gameObject , time ,true ) );
		}

	/// <summary>
	/// Swaps the wrapper's icon for this object's own Character icon at the same position and
	/// rotation. It then spins it back one full turn, grows it from 0.74 to full size and moves it
	/// onto the ball.
	/// </summary>
	IEnumerator CharacterAppear( float time )
		{	
		var wrapper = OwnerUI.characterInWrapper;
		wrapper.characterIcon.gameObject.SetActive( false );
		
		transform.rotation = Quaternion.identity;
		Character.gameObject.SetActive( true );
		Character.transform.position = wrapper.characterIcon.transform.position;
		Character.transform.rotation = wrapper.characterIcon.transform.rotation;
					
		var rot = Character.transform.rotation.eulerAngles;
		var z = rot.z;
		if( !OwnerUI.SkipBallAnim )
			StartCoroutine( TransformUtils.RotateTo( Character.transform , -360f + z , 0f ,time ) );
		if( !OwnerUI.SkipBallAnim )
			StartCoroutine( TransformUtils.LocalScaleTo( Character.transform , new Vector3(0.74f,0.74f,0.74f) , new Vector3( 1,1,1 ) ,time ) );
		if( !OwnerUI.SkipBallAnim )
			yield return StartCoroutine( TransformUtils.MoveTo( Character.transform ,Character.transform.position , transform.position ,time ) );

		// These end values are set even after the tweens, so the skip path reaches the same final
		// pose.
		Character.transform.rotation = Quaternion.identity;
		Character.transform.localScale = Vector3.one;
		Character.transform.position = transform.position;

		Character.gameObject.animation.Stop();
		if( !OwnerUI.SkipBallAnim )
			Character.gameObject.animation.Play( "GachaCharacterAppear" );
		while( Character.gameObject.animation.isPlaying )
			{
			if( OwnerUI.SkipBallAnim )
				{
				// When skipping, each animation state is pushed to its end so isPlaying goes false
				// on a later frame.
				foreach( AnimationState state in Character.gameObject.animation )
					state.normalizedTime = 1f;
				}
			yield return null;
			}

		}
	
	/// <summary>
	/// Stops the dance over 0.25 s and starts the effect. The rank swap itself happens later in
	/// CoChangeVisualRank.
	/// </summary>
	public void ChangeVisualRank( int rank )
		{
		Character.GetComponent<UICharacterDance>().Stop( 0.25f );
		VisualRankUpFx.Play();
		StartCoroutine( CoChangeVisualRank( rank ) );
		}

	IEnumerator CoChangeVisualRank( int rank )
		{
		var duration = 1.0f;
		var t = 0f;
		
		var startScale = transform.localScale;
		
		AudioUtils.FireCustomEvent( "EnemyAngerGaugeFill" );
        AudioUtils.FireCustomEvent("GachaInstallmentWink");
		
		while( t < 1 )
			{
			t += Time.deltaTime / duration;
			// The factor is 1.125 + 0.25 * sin(10 * pi * t), so it ranges from 0.875 to 1.375 and
			// makes five pulses in one second. For example, at t = 0.05 it is 1.375. Z is held at
			// 1.
			var scale = startScale * (1 + (Mathf.Sin( t * Mathf.PI * 10 ) * 0.25f + 0.125f));
			scale.z = 1;
			transform.localScale = scale;
			yield return null;
			}
		
		// Restores the exact start scale, because t can pass 1 on the last frame.
		transform.localScale = startScale;
		
		ObjectPool.Instance.SpawnObject( OwnerUI.wrapperOpenVfx , Ball.transform.position + new Vector3(0f,0f,-50f), null , "Gui");
		AudioUtils.FireCustomEvent( "ConfettiBlast" );
		AudioUtils.FireCustomEvent( "CharLevelUpSparkle" );
		
		yield return new WaitForSeconds( 0.3f );
		
		// The new rank is shown 0.3 s after the burst effect and sounds.
		Character.SetVisualRank( characterId , rank , true );
		}

	void MachineFadeOut( float time )
		{
		OwnerUI.FadeMachine( time ,true );
		}

	void EnableVfx() 
		{ 
		OwnerUI.EnableVfx( true );
		}

	void DisableVfx() 
		{ 
		OwnerUI.EnableVfx( false );
		}
	}

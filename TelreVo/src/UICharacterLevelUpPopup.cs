/*
 * Shows character level-up results one entry at a time in a popup that scales in, counts the level
 * up, then counts score and power. Initialize must run before the panel is shown, since OnPreShow
 * calls Setup, which reads LevelUpList[index]. Update drives Tick, a state machine that goes
 * TRANSITION_IN, then ANIMATE, then WAIT and back to TRANSITION_IN for each further entry, or DONE
 * after the last. A tap jumps the current entry to its final values and moves on, and DONE
 * restores the dark field's saved position and closes the panel.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

using TelreVo;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;

public class UICharacterLevelUpPopup : UIPanel
{
	public UIButton tapInput = null;

	public GameObject parent = null;
	public UICharacterIcon charIcon = null;
	public UITextMeshShadow textLevel = null;
	public UITextMeshShadow textLevelIncrement = null;
	public UITextMeshShadow textLevelMax = null;
	public UITextMeshShadow textTitleScore = null;
	public UITextMeshShadow textScore = null;
	public UITextMeshShadow textScoreIncrement = null;
	public UITextMeshShadow textTitlePower = null;
	public UITextMeshShadow textPower = null;
	public UITextMeshShadow textPowerIncrement = null;
	public UITextMeshShadow textDescription = null;

	public AnimationCurve animCurve = null;

	private List<UICharacterLevelUp.LevelUpChar> LevelUpList = null;

	private UICharacterLevelUp.LevelUpChar levelup = null;
	private int index = 0;

	/// <summary>
	/// Amounts still to count for the current entry. Each one shrinks as the shown value nears its
	/// target, and a value of zero or less skips that stat's counting.
	/// </summary>
	private int incrementLevel = 0;
	private int incrementScore = 0;
	private float incrementPower = 0f;

	/// <summary>
	/// Last shown values, so a tick sound plays only when a displayed number changes.
	/// </summary>
	private int lastLevel = 0;
	private int lastScore = 0;
	private int lastPower = 0;

	private enum State
	{
		TRANSITION_IN,
		WAIT,
		ANIMATE,
		DONE
	}

	private State curState = State.TRANSITION_IN;

	private Vector3 darkPosition;
	private bool isClose = false;
	private bool isInterrupt = false;

	/// <summary>
	/// timeWait is one countdown shared by the pause after the scale-in, the pause before score and
	/// power count, and the WAIT and DONE states.
	/// </summary>
	private float duration = 1f;
	private float time = 0f;
	private float timeWait = 1f;
	private float timeTransition = 0f;

	private int animateIncrement = 0;

	public void Initialize(List<UICharacterLevelUp.LevelUpChar> list)
	{
		LevelUpList = list;
		index = 0;

		animateIncrement = 0;

		curState = State.TRANSITION_IN;

		// Moves the dark field to z = -500; DONE puts back the saved position.
		darkPosition = TelreVo.Hud.Instance.darkField.gameObject.transform.localPosition;
		Vector3 pos = darkPosition;
		pos.z = -500f;
		TelreVo.Hud.Instance.darkField.gameObject.transform.localPosition = pos;

		isClose = false;
		isInterrupt = false;
	}
		
	public override void OnPreShow ()
	{
		base.OnPreShow ();

		Localization loc = GameData.Instance.Localization;
		textTitleScore.SetText(loc.Get(eLocalizationId.TOTAL_SCORE));
		textTitlePower.SetText(loc.Get(eLocalizationId.POWER));

		Setup ();

		parent.transform.localScale = Vector3.zero;
	}

	public override void OnPushed ()
	{
		base.OnPushed ();

		tapInput.AddUniqueEventHandler (OnTapInputClicked);

		AudioUtils.FireCustomEvent("ConfettiBlast");
	}

	public override void OnPopped ()
	{
		base.OnPopped ();

		tapInput.evClick -= OnTapInputClicked;
	}

	/// <summary>
	/// Taps are ignored during WAIT. Otherwise the entry jumps to its final numbers and the flow
	/// goes on as at the end of AnimateIncrement: the next entry after a one-second WAIT, or DONE
	/// after the last.
	/// </summary>
	void OnTapInputClicked(UIButton btn)
	{
		if(isInterrupt == false && curState != State.WAIT) {
			tapInput.evClick -= OnTapInputClicked;
			isInterrupt = true; 

			SetEnd();

			index++;
			if(index >= LevelUpList.Count) {
				curState = State.DONE;
			} else {
				time = 0f;
				curState = State.WAIT;

				animateIncrement = 0;
				timeWait = 1f;
			}

			isInterrupt = false;
			tapInput.AddUniqueEventHandler (OnTapInputClicked);
		}
	}

	/// <summary>
	/// Shows the entry's starting values: the previous level with "/max" and a "+N" gain, and the
	/// previous score and power with empty gain labels. For prevLevel 3 and level 5 that is 3 and
	/// +2. The bonus description shows only when level reaches maxLevel.
	/// </summary>
	private void Setup()
	{
		levelup = LevelUpList[index];

		// ICON
		eCharacterId charId = levelup.charId;
		var charDto = InventoryHelper.GetCharacter(Player.Instance.UserState.Dto.Inventory, charId);
		charIcon.Set(charId, charDto.SkillLevel, false);

		// LEVEL
		var prevLevel = levelup.prevLevel.ToString();
		textLevel.SetText(prevLevel);
		textLevelMax.SetText("/" + levelup.maxLevel.ToString());

		incrementLevel = levelup.level - levelup.prevLevel;
		var text = "+" + incrementLevel.ToString();
		textLevelIncrement.SetText(text);

		// SCORE
		text = string.Empty;
		textScore.SetText(levelup.prevScore.ToString());
		incrementScore = levelup.score - levelup.prevScore;
		textScoreIncrement.SetText(text);

		// POWER
		textPower.SetText(levelup.prevPower.ToString());
		incrementPower = levelup.power - levelup.prevPower;
		textPowerIncrement.SetText(text);

		// BONUS
		if(levelup.level >= levelup.maxLevel)
		{
			textDescription.SetActive(true);
		}
		else
		{
			textDescription.SetActive(false);
		}
	}

	// 애니메이션 도중 종료시 스탯을 최종값으로 셋업한다.
	private void SetEnd()
	{
		var finalLevel = levelup.level.ToString();
		textLevel.SetText(finalLevel);
		textLevel.transform.localScale = Vector3.one;
		textLevelIncrement.SetText(string.Empty);

		textScore.SetText(levelup.score.ToString());
		textScore.transform.localScale = Vector3.one;
		textScoreIncrement.SetText(string.Empty);

		textPower.SetText(levelup.power.ToString());
		textPower.transform.localScale = Vector3.one;
		textPowerIncrement.SetText(string.Empty);
	}

	public void Update()
	{
		if(isClose == false && isInterrupt == false) {
			Tick (Time.deltaTime);
		}
	}

	public void Tick(float dt)
	{
		switch(curState) {
		case State.TRANSITION_IN:
			TransitionIn (dt, 0f, 1f, State.ANIMATE);
			break;

		case State.ANIMATE:
			if(animateIncrement == 0) {
				AnimateIncrementLevel (dt);
			} else {
				AnimateIncrement (dt);
			}
			break;

		// After a one-second pause the finished entry is hidden, the next entry is loaded and it
		// scales in again.
		case State.WAIT:
			timeWait -= dt;
			if(timeWait < 0f) {
				parent.transform.localScale = Vector3.zero;
				Setup ();
				curState = State.TRANSITION_IN;

				AudioUtils.FireCustomEvent("PanelOpen");
				AudioUtils.FireCustomEvent("ConfettiBlast");

				timeWait = 1f;
			}
			break;

		// Closes once timeWait is below zero. After the score and power count it already is, so
		// the panel closes on the next frame; after a tap during the level count about one second
		// remains.
		case State.DONE:
			timeWait -= dt;
			if(timeWait < 0f) {
				isClose = true;
				TelreVo.Hud.Instance.darkField.gameObject.transform.localPosition = darkPosition;
				GuiManager.Instance.CloseUIPanel (eGUI_Id.GUI_CHARACTER_LEVELUP_POPUP, eGUI_Control.GUI_NORMAL, true);
			}
			break;
		}
	}

	/// <summary>
	/// Grows parent over 0.2 s along animCurve, then holds it at full size until IsWait runs
	/// timeWait below zero. It then switches to nextState with timeWait reset to 1.
	/// </summary>
	private void TransitionIn(float dt, float from, float to, State nextState)
	{
		const float MaxDuration = 0.2f;		
		if ( timeTransition / MaxDuration < 1f )
		{
			timeTransition += Time.deltaTime;
			float t = animCurve.Evaluate( timeTransition / MaxDuration );
			float val = Mathf.Lerp( from, to, t );
			parent.transform.localScale = Vector3.one * val;
		}
		else
		{
			parent.transform.localScale = Vector3.one * to;
			if(IsWait(dt) == false) {
				timeTransition = 0f;
				curState = nextState;
				timeWait = 1f;
			}
		}
	}

	/// <summary>
	/// Returns true while timeWait is still zero or above after subtracting dt. A false result
	/// leaves timeWait negative until something resets it.
	/// </summary>
	private bool IsWait(float dt)
	{
		timeWait -= dt;
		if(timeWait >= 0f)
			return true;

		return false;
	}

	// 현재 레벨 증가 애니메이션
	private void AnimateIncrementLevel(float dt)
	{
		int beginLevel = levelup.prevLevel;
		int endLevel = levelup.level;

		string header = string.Empty;

		// time/duration runs from 0 to 1 over one second. With prev 3, level 5 and a curve value
		// of 0.5, the lerp rounds to 4.
		if ( time / duration < 1f )
		{				
			time += Time.deltaTime;
			float t = animCurve.Evaluate( time / duration );

			if(incrementLevel > 0) {
				int curLevel = Mathf.RoundToInt( Mathf.Lerp(beginLevel, endLevel, t) );
				incrementLevel = endLevel - curLevel;

				var text = header + " " + curLevel;
				textLevel.SetText(text);

				float ratio = time / duration;
				// Bounce: at ratio 0 the scale is 1 + 0.5 + 0.0666 = 1.5666. The 0.5 term holds
				// until cos(pi/2 * ratio) drops under 1/3 near ratio 0.78, then fades, so the
				// scale ends at 1 - 0.0666 = 0.9334 at ratio 1.
				var scale = 1f + Mathf.Clamp01( 3f * Mathf.Cos( Mathf.PI/2 * ratio ) ) * 0.5f + 0.0666f * Mathf.Cos( Mathf.PI * 5f * ratio );
				textLevel.transform.localScale = Vector3.one * scale;

				if(lastLevel != curLevel) {
					AudioUtils.FireCustomEvent("GachaCollectedChar02");

					lastLevel = curLevel;
				}
			}
		}
		else
		{				
			// Shows the final level, fills the score and power gain labels when they are positive,
			// and sets animateIncrement so the next Tick counts those stats.
			var text = header + " " + levelup.level;
			textLevel.SetText (text);
			textLevel.transform.localScale = Vector3.one;

			textLevelIncrement.SetText (string.Empty);

			text = incrementScore>0 ? "+" + incrementScore.ToString() : string.Empty;
			textScoreIncrement.SetText(text);

			text = incrementPower>0f ? "+" + incrementPower.ToString() : string.Empty;
			textPowerIncrement.SetText(text);

			time = 0f;
			animateIncrement++;
		}
	}

	private void AnimateIncrement(float dt)
	{
		// timeWait still holds the 1 set when the scale-in finished, so score and power start
		// counting about one second after the level count ends.
		if(IsWait (dt) == true)
			return;

		// SCORE
		int beginScore = levelup.prevScore;
		int endScore = levelup.score;

		// POWER
		float beginPower = levelup.prevPower;
		float endPower = levelup.power;

		if ( time / duration < 1f )
		{				
			time += Time.deltaTime;
			float t = animCurve.Evaluate( time / duration );

			bool isSound = false;
			if(incrementScore > 0) {
				int curScore = Mathf.RoundToInt( Mathf.Lerp(beginScore, endScore, t) );
				incrementScore = endScore - curScore;
				textScore.SetText(curScore.ToString());

				float ratio = time / duration;
				var scale = 1f + Mathf.Clamp01( 3f * Mathf.Cos( Mathf.PI/2 * ratio ) ) * 0.5f + 0.0666f * Mathf.Cos( Mathf.PI * 5f * ratio );
				textScore.transform.localScale = Vector3.one * scale;

				if(lastScore != curScore) {
					isSound = true;
					lastScore = curScore;
				}
			}

			if(incrementPower > 0f) {
				// Power is lerped and rounded as a float, while lastPower compares its integer
				// part; one sound per frame covers both stats.
				float curPower = Mathf.Round( Mathf.Lerp(beginPower, endPower, t) );
				incrementPower = endPower - curPower;
				textPower.SetText(curPower.ToString());

				float ratio = time / duration;
				var scale = 1f + Mathf.Clamp01( 3f * Mathf.Cos( Mathf.PI/2 * ratio ) ) * 0.5f + 0.0666f * Mathf.Cos( Mathf.PI * 5f * ratio );
				textPower.transform.localScale = Vector3.one * scale;

				if(lastPower != (int)curPower) {
					isSound = true;
					lastPower = (int)curPower;
				}
			}

			if(isSound) {
				AudioUtils.FireCustomEvent("MPTolalScoreCount");
			}
		}
		else
		{
			SetEnd();

			// NEXT
			index++;
			if(index >= LevelUpList.Count) {
				curState = State.DONE;
			} else {				
				time = 0f;
				curState = State.WAIT;

				animateIncrement = 0;
				timeWait = 1f;
			}
		}
	}
}

/*
 * Shows a per-stage hint card: Initialize resets the timers, skips stages that are fully completed
 * or have no resolvable area or hint, and loads one kind of image. The caller then drives
 * AnimateTransition each frame until it returns true. Tick is a state machine running
 * TRANSITION_IN, WAIT, TRANSITION_OUT and DONE, fading the background, scaling the text and
 * playing Animation clips. DONE waits out timeBuffer before reporting completion. SetNoHint jumps
 * straight to DONE with a negative buffer, so the next tick finishes. OnDestroy frees the prefab
 * clone and the hint manager.
 */
using UnityEngine;
using System;
using TelreVo.Game.ServiceModel.Dtos;

public class UIStageHint : UIEntity
{
	public UITextMeshShadow textHint;
    public Transform imageAnchor;
    public Animation anim;
    public ex3DSprite bg;
	public ex3DSprite hintSprite;
    public SpriteRenderer hintTexture;

    private enum State
    {
        TRANSITION_IN,
        WAIT,
        TRANSITION_OUT,
        DONE   
    }

    private GuiStageHint guiStageHint;
    private float timeIn = 0.4f;
    private float timeOut = 0.2f;
    private float timeWait = 2.4f;
    /// <summary>
    /// Delay spent in DONE before isDoneAnimate is set.
    /// </summary>
    private float timeBuffer = 0.2f;

    private float alphaFrom = 0f;
    private float alphaTo = 1f;
    private float time = 0f;
    /// <summary>
    /// Elapsed time of the text scale-up in WAIT.
    /// </summary>
    private float timeText = 0f;

    private bool isDoneAnimate = false;

    private State curState = State.TRANSITION_IN;
    private GameObject clone = null;

    #region Setup
    public void Initialize(TelreVo.Game.Shared.eStageId stageId)
    {
        StageHintManager.Init();
        this.SetActive(true);
		
		//reset
		isDoneAnimate = false;
        // Every timer is reset so the same component can be initialized again for another stage.
        timeIn = 0.4f;
        timeOut = 0.2f;
        timeWait = 2.4f;
        timeBuffer = 0.2f;

        alphaFrom = 0f;
        alphaTo = 1f;
        time = 0f;
        timeText = 0f;
		
		if (IsStageCompleted(stageId))
		{
			SetNoHint();
			return;
		}
		
		// The area id name is built from six characters of the stage id name, starting at index 4;
		// a name that does not parse as eAreaId ends in SetNoHint.
		string areaResId = "ABS_" + stageId.ToString().Substring(4,6) + "_00";
		TelreVo.Game.Shared.eAreaId areaId;
		try
		{
			areaId = (TelreVo.Game.Shared.eAreaId)Enum.Parse(typeof(TelreVo.Game.Shared.eAreaId), areaResId);
		}
		catch(Exception)
		{
			areaId = 0;
			SetNoHint();
			return;
		}
		
        guiStageHint = StageHintManager.GetStageHint(areaId, stageId);

        if (guiStageHint == null)
        {
            SetNoHint();
            return;
        }

        textHint.SetText(guiStageHint.hintLocId);
        textHint.transform.localScale = Vector3.zero;

        hintSprite.gameObject.SetActive(false);
        hintTexture.gameObject.SetActive(false);
        
        bool display = false;
        // Only one image kind is shown, checked in this order; note that imgTexture feeds the
        // ex3DSprite hintSprite while imgSprite feeds the SpriteRenderer hintTexture.
        if (guiStageHint.imgTexture != null)
        {
            hintSprite.textureInfo = guiStageHint.imgTexture;
            hintSprite.gameObject.SetActive(true);
            display = true;
        }
        else if (guiStageHint.imgSprite != null)
        {
            hintTexture.sprite = guiStageHint.imgSprite;
            hintTexture.gameObject.SetActive(true);
            display = true;
            hintTexture.transform.localScale = guiStageHint.scaleImg;
        }
        else if (guiStageHint.imgPrefab != null)
        {
            clone = (GameObject)GameObject.Instantiate(guiStageHint.imgPrefab);
            clone.transform.parent = imageAnchor;
            clone.transform.localPosition = Vector3.zero;
            display = true;
        }

        if (display)
        {
            curState = State.TRANSITION_IN;
            AudioUtils.FireCustomEvent("TutorialTextZoom");
        }
        else
        {
            SetNoHint();
        }
    }
	
	private bool IsStageCompleted(TelreVo.Game.Shared.eStageId stageId)
	{
		ProgressionStageDto stageDto = PlayerHelper.GetStageDto(stageId, Player.Instance.UserState.Progression);
		if (stageDto == null)
			return false;
		
		// A stage counts as completed only with all monsters defeated, the chest taken and at
		// least one star stick; a missing DTO counts as not completed.
		if (stageDto.AllMonsterDefeated == true
			&& stageDto.TreasureChest == true
			&& stageDto.StarStickCount >= 1)
		{
			return true;
		}
		
		return false;
	}

    private void SetNoHint()
    {
        curState = State.DONE;
        // A negative buffer makes the first DONE tick set isDoneAnimate.
        timeBuffer = -1;
    }

    public void OnDestroy()
    {
        if (clone != null)
        {
            GameObject.Destroy(clone);
        }
        this.SetActive(false);
        StageHintManager.Destroy();
    }
    #endregion

    #region Animation
    public bool AnimateTransition(float dt)
    {
        Tick(dt);

        return isDoneAnimate;
    }

    public void Tick(float dt)
    {
        // Fades the background alpha from 0 to 1 over 0.6 s during the in and wait states, using
        // Time.deltaTime rather than dt.
        if (time < 0.6f)
        {
            if (curState == State.TRANSITION_IN || curState == State.WAIT)
            {
                float a = Mathf.Lerp(alphaFrom, alphaTo, time / 0.6f);

                Color color = bg.color;
                color.a = a;
                bg.color = color;
                time += Time.deltaTime;
            }
        }

        switch (curState)
        {
            case State.TRANSITION_IN:
                // timeIn is still at least 0.4 only on the first tick, so the clip starts once.
                if (!anim.isPlaying && timeIn >= 0.4f)
                {
                    anim.Play("StageHintTransitionIn");
                }

                timeIn -= dt;
                if (timeIn < 0)
                {
                    curState = State.WAIT;
                }
                break;
            case State.WAIT:
                float textScaleFrom = 0f;
                float textScaleTo = 1f;
                // Scales the text from 0 to 1 over 0.2 s, then snaps it to exactly one.
                if (timeText < 0.2f)
                {
                    float scale = Mathf.Lerp(textScaleFrom, textScaleTo, timeText / 0.2f);
                    textHint.transform.localScale = Vector3.one * scale;
                    timeText += Time.deltaTime;
                }
                else if (textHint.transform.localScale != Vector3.one)
                {
                    textHint.transform.localScale = Vector3.one;
                }

                timeWait -= dt;
                if (timeWait < 0)
                {
                    curState = State.TRANSITION_OUT;
                    // Resetting time and setting alphaFrom to 0.3 makes the out-fade run from 1 to
                    // 0.3 over 0.1 s, after which Lerp clamps at 0.3.
                    time = 0f;

                    alphaFrom = 0.3f;

                    AudioUtils.FireCustomEvent("TutorialTextZoom");
                }
                break;
            case State.TRANSITION_OUT:
                float a = Mathf.Lerp(alphaTo, alphaFrom, time / 0.1f);
                Color c = bg.color;
                c.a = a;
                bg.color = c;
                time += Time.deltaTime;

                // True only on the first TRANSITION_OUT tick, so the out clip starts once.
                if (timeOut >= 0.2f)
                {
                    anim.Play("StageHintTransitionOut");
                }

                timeOut -= dt;
                if (timeOut < 0)
                {
                    curState = State.DONE;
                }
                break;
            case State.DONE:
                timeBuffer -= dt;
                if (timeBuffer < 0f)
                {
                    isDoneAnimate = true;
                }
                break;
        }
    }
    #endregion
}

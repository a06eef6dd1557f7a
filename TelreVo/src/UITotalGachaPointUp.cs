/*
 * Animates gained gacha points being paid into a points gauge one at a time, and reveals the
 * unlocked character each time the running total reaches the next unlock requirement. OnPreShow
 * resets state and hides the reveal UI, OnShow works out how many points were gained, and
 * ShowTitleAndGacha starts a chain of Jobs and coroutines in which each completion callback calls
 * the next step. The drop loop runs DropNextPoint, RemovePointAndDropNext and ShowBalls in turn,
 * sharing currGachaPoint, totalGachaPoint and droppingBall, until the requirement is met or the
 * gained points run out. A met requirement leads through a gauge shake, smoke, the character card
 * and the new-character title to the exit button. Closing then moves the card into the gacha
 * button and goes on to the next character or requirement, or closes the panel.
 */
using TelreVo;
using TelreVo.Game.Shared;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UITotalGachaPointUp : UIPanel
{
    /// <summary>
    /// Vertical offset used to spawn a dropping ball above the template, and subtracted again when
    /// that ball is removed so the starburst appears at template height.
    /// </summary>
    private const float yDisplacement = 500f;

    public UITextMeshShadow header;

    public ex3DSprite title;
    public exTextureInfo titleEn;
    public exTextureInfo titleJa;

    public UITextMeshShadow next;

    public UIProgressBar progress;
    public UIGraphicNumber start;
    public UITextMeshShadow end;

    public UICharacterCollection nextCharactersPortrait;

    public Transform ball;                  // start ball template
    public List<Transform> balls;           // balls to accumulate before dropping to gachaBallText 
    public ParticleSystem switchVfx;

    public UICharSelect_Item charaSelect;
    public UIButton btnInfo;

    public GameObject gachaBall;
    public GameObject gachaBallAnchor;
    public GameObject gachaDescText;
    public ParticleSystem inboxVE;
    public UIButton btnGatcha;
    public UIButton btnExit;
    public ex3DSprite gachaMonster;
    public ex3DSprite gachaHero;

    public GameObject newCharaLight;
    public UITextMeshShadow newCharaTitle;
    public UITextMeshShadow newCharaDesc;

    public UITextMeshShadow gachaBallText;

    public Animation animator;

    /// <summary>
    /// Read in OnPreShow and OnShow, so both points need their values before the panel shows; for
    /// example, old 25 and new 32 start the counter at 25 and pay in 7 points.
    /// </summary>
    [System.NonSerialized]
    public int oldGachaPoint;
    [System.NonSerialized]
    public int newGachaPoint;
    /// <summary>
    /// Written in ShowNewCharaTitleAndLight from the revealed character's type; it picks the hero
    /// or monster labels and sprite.
    /// </summary>
    [System.NonSerialized]
    public bool isHero;

    /// <summary>
    /// Points needed for the next unlock, recomputed in GachaBallEnterStart from currGachaPoint;
    /// when it is int.MaxValue the goal label and bar are hidden, and the drop loop then stops only
    /// when the gained points run out.
    /// </summary>
    private int unlockGachaPointReq;
    /// <summary>
    /// Lower bound of the current progress segment, filled by reference in the same helper call;
    /// the bar shows how far currGachaPoint is between this value and unlockGachaPointReq.
    /// </summary>
    private int prevUnlockGachaPointReq;
    /// <summary>
    /// Characters unlocked at the current requirement, filled by reference by the helper;
    /// nextCharacterIndex walks them one reveal at a time and is reset to 0 before a new
    /// requirement is loaded.
    /// </summary>
    private List<eCharacterId> nextCharacters = new List<eCharacterId>();
    private int nextCharacterIndex;
    /// <summary>
    /// Running point counter shown by start; it grows by one for each removed ball.
    /// </summary>
    private int currGachaPoint;
    /// <summary>
    /// Gained points not yet paid in; it drops by one per DropNextPoint call and may still be
    /// positive after an unlock, which makes ShowAnimation start another round.
    /// </summary>
    private int totalGachaPoint;
    /// <summary>
    /// Ball hovering above the bucket: clones of it are dropped while more than one point remains,
    /// and the ball itself is dropped for the last point.
    /// </summary>
    private GameObject droppingBall;
    /// <summary>
    /// Hover Job started by IdleBall; it is killed when the last point drops or the panel closes,
    /// so it stops moving a ball that is being removed.
    /// </summary>
    private Job hoverJob;
    /// <summary>
    /// Card position captured in OnPreShow; every reveal puts the card back here, and ShowAnimation
    /// starts its path from it.
    /// </summary>
    private Vector3 btnInfoStartPosition;

    /// <summary>
    /// Runs before OnShow, so the reveal UI and ball template are hidden and the counter starts at
    /// oldGachaPoint before any animation reads them.
    /// </summary>
    override public void OnPreShow()
    {
        base.OnPreShow();

        droppingBall = null;
        hoverJob = null;

        if (btnExit != null)
        {
            btnExit.AddUniqueEventHandler(ClosePanel);
        }

        newCharaDesc.gameObject.SetActive(false);
        newCharaTitle.gameObject.SetActive(false);
        newCharaLight.gameObject.SetActive(false);
        ball.gameObject.SetActive(false);
        title.gameObject.SetActive(false);
        gachaBallAnchor.gameObject.SetActive(false);
        gachaDescText.SetActive(false);
        currGachaPoint = oldGachaPoint;

        // Captured before any animation moves the card, so later reveals can restore it.
        btnInfoStartPosition = btnInfo.transform.position;
    }

    override public void OnShow()
    {
        base.OnShow();

        // Number of points to pay in; when it is zero, DropNextPoint stops on its first call and
        // goes straight to CheckIfShowWrapper.
        totalGachaPoint = newGachaPoint - oldGachaPoint;

        ShowTitleAndGacha();
    }

    /// <summary>
    /// Starts one round for the current requirement. It sets the title texture, then runs the gauge
    /// setup and fly-in Job, and begins dropping points only after that Job completes.
    /// ShowAnimation calls it again when points are left after a requirement was reached.
    /// </summary>
    private void ShowTitleAndGacha()
    {
        AudioUtils.FireCustomEvent("TotalGachaUpWrapperFlyIn");

        // Get title texture
        if (GameData.Instance.currentLanguage == eLanguages.ja)
        {
            title.textureInfo = titleJa;
        }
        else
        {
            title.textureInfo = titleEn;
            // Only the English texture is raised 60 units; the Japanese branch leaves the title
            // position as it is.
            title.transform.localPosition = Vector3.up * 60;
        }

        Job jobStart = GachaBallEnterStart();
        jobStart.jobComplete += (j, killed) =>
            {
                DropPointsToMidStart();
            };
        jobStart.startConcurrently();
    }

    /**
     * Create a copy of the point ball
     **/
    private void CreatePointsToDrop()
    {
        // Clones the hidden template under the same parent, with the same rotation and scale,
        // yDisplacement units above it; the clone becomes droppingBall and stays inactive until
        // DropPointsToMidStart activates it.
        var newBall = Instantiate(ball.gameObject) as GameObject;
        newBall.transform.parent = ball.parent;
        newBall.transform.localRotation = ball.localRotation;
        newBall.transform.localScale = ball.localScale;
        newBall.transform.localPosition = ball.localPosition + Vector3.up * yDisplacement;
        droppingBall = newBall.gameObject;
    }

    public delegate void UITextMeshShadowEventHandler(UITextMeshShadow obj);
    /// <summary>
    /// Raises alpha from 0 to 1 over time seconds, then calls done. With time 0.4 and frames 0.1 s
    /// apart, alpha goes 0.25, 0.5, 0.75, 1. A time of zero or less skips the loop and sets full
    /// alpha at once, so the division never runs.
    /// </summary>
    private IEnumerator FadeInText(UITextMeshShadow meshText, float time, UITextMeshShadowEventHandler done = null)
    {
        float timeLeft = time;

        meshText.SetAlpha(0f);

        while (timeLeft > 0f)
        {
            // Clamped at zero so the last frame sets exactly full alpha and ends the loop.
            timeLeft = Mathf.Max(timeLeft - Time.deltaTime, 0f);
            meshText.SetAlpha(1f - timeLeft / time);
            yield return null;
        }

        meshText.SetAlpha(1f);

        if (done != null)
        {
            done(meshText);
        }
    }

    /// <summary>
    /// Mirror of FadeInText: alpha falls from 1 to 0 over time seconds and then done runs;
    /// DropNextPoint uses done to deactivate the "+N" label after the last point.
    /// </summary>
    private IEnumerator FadeOutText(UITextMeshShadow meshText, float time, UITextMeshShadowEventHandler done = null)
    {
        float timeLeft = time;

        meshText.SetAlpha(1f);

        while (timeLeft > 0f)
        {
            timeLeft = Mathf.Max(timeLeft - Time.deltaTime, 0f);
            meshText.SetAlpha(timeLeft / time);

            yield return null;
        }

        meshText.SetAlpha(0f);

        if (done != null)
        {
            done(meshText);
        }
    }

    /**
     * Drop gems from point pouch to 
     * gacha's wrapper center
     **/
    private void DropPointsToMidStart()
    {
        // Activates a new dropping ball. When points were gained, it shows them as "+N" fading in
        // over 0.4 s; with none, an empty 0.4 s wait stands in for the fade, so the drop loop
        // starts after the same delay.
        CreatePointsToDrop();

        Job jobText = null;

        // Fade in text only if positive
        if (totalGachaPoint >= 1)
        {
            gachaBallText.gameObject.SetActive(true);
            gachaBallText.SetText(string.Format("+{0}", totalGachaPoint));
            jobText = JobManager.Create(FadeInText(gachaBallText, 0.4f));
        }
        else // Otherwise run a dummy coroutine
        {
            jobText = JobManager.Create(GuiHelper.WaitForThenAction(0.4f, () => { }));
        }

        var gameObj = droppingBall;
        gameObj.SetActive(true);

        
        if (jobText != null)
        {
            jobText.jobComplete += (j, killed) =>
                {
                    DropPointsToMidEnd();
                };
            jobText.start();
        }
        else
        {
            DropPointsToMidEnd();
        }
    }

    /// <summary>
    /// Fires the audio event now when delay is exactly 0; otherwise it fires after delay seconds of
    /// frame time through PlayAudioDelayedCR.
    /// </summary>
    private void PlayAudio(string clipName, float delay = 0)
    {
        if (delay == 0)
        {
            AudioUtils.FireCustomEvent(clipName);
        }
        else
        {
            StartCoroutine(PlayAudioDelayedCR(clipName, delay));
        }
    }

    /// <summary>
    /// Counts the delay down by frame time, so the event fires on the first frame at or after the
    /// delay.
    /// </summary>
    private IEnumerator PlayAudioDelayedCR(string clipName, float delay)
    {
        float t = delay;

        while (t > 0)
        {
            t -= Time.deltaTime;
            yield return null;
        }

        AudioUtils.FireCustomEvent(clipName);
    }

    /// <summary>
    /// Plays clipName and yields each frame until the Animation no longer reports it playing; the
    /// wrapper fly-in Jobs use it as their body, so their completion callbacks run after the clip
    /// ends.
    /// </summary>
    private IEnumerator WaitForAnimFinished(Animation anim, string clipName)
    {
        anim.Play(clipName);

        while (anim.IsPlaying(clipName)) 
        {
            yield return null;
        }
    }

    private void DropPointsToMidEnd()
    {
        // A zero-second WaitForThenAction runs DropNextPoint from a Job rather than directly
        // inside the text Job's completion callback.
        JobManager.CreateAndStart(GuiHelper.WaitForThenAction(0, DropNextPoint));
    }

    /**
     * Show the wrapper and available characters to unlock.
     * Show the UI to put the points in.
     **/
    private Job GachaTitleEnterStart()
    {
        // Shows the title and plays the wrapper fly-in, then calls the empty GachaTitleEnterEnd;
        // the Job is returned unstarted, with startOnFirstFrame set, for the caller to start.
        title.gameObject.SetActive(true);
        Job jobAnimator = JobManager.Create(WaitForAnimFinished(animator, "TotalGachaWrapperFlyIn"));
        jobAnimator.startOnFirstFrame = true;

        jobAnimator.jobComplete += (j, killed) =>
            {
                GachaTitleEnterEnd();
            };

        return jobAnimator;
    }

    private void GachaTitleEnterEnd()
    {
    }

    /// <summary>
    /// Loads the next requirement and prepares the gauge: the counter, the "/requirement" label,
    /// the bar and the bucket. It returns an unstarted Job that plays the wrapper fly-in;
    /// ShowTitleAndGacha starts it and chains the drop to its completion.
    /// </summary>
    private Job GachaBallEnterStart()
    {
        // Get the amount of gacha points required till next unlockable character
        unlockGachaPointReq = GachaHelper.GetGachaPointsRequiredToUnlockNext(
            currGachaPoint,
            Player.Instance.UserState.Dto,
            Player.Instance.UserState.Progression,
            GameData.Instance.CharacterData,
            GameData.Instance.ProgressionData,
            ref nextCharacters,
            ref prevUnlockGachaPointReq
        );

        gachaBallAnchor.gameObject.SetActive(true);
        gachaDescText.SetActive(true);
        start.SetNumber(currGachaPoint.ToString());
        end.SetText("/" + unlockGachaPointReq.ToString());

        // int.MaxValue is handled as no further unlock, so the goal label and the bar are hidden.
        if (unlockGachaPointReq == int.MaxValue)
        {
            end.SetActive(false);
            progress.SetActive(false);
        }

        // Push end mesh further away from center
        Vector3 endPos = end.transform.localPosition;
        // Places the goal label half the counter's width to the right of the counter's x.
        endPos.x = start.transform.localPosition.x + (start.width / 2);
        end.transform.localPosition = endPos;

        // Integer percent through the current segment; with prev 10, requirement 30 and counter 15
        // it gives 100*5/20 = 25.
        progress.value = 100 * (currGachaPoint - prevUnlockGachaPointReq) / (unlockGachaPointReq - prevUnlockGachaPointReq);

        // Re-render balls bucket
        SetPointsValueInverse(unlockGachaPointReq - currGachaPoint);

        // Show gacha wrapper
        title.gameObject.SetActive(true);

        Job jobAnimator = JobManager.Create(WaitForAnimFinished(animator, "TotalGachaWrapperFlyIn"));
        jobAnimator.startOnFirstFrame = true;

        jobAnimator.jobComplete += (j, killed) =>
            {
                GachaBallEnterEnd();
            };

        return jobAnimator;
    }

    private void GachaBallEnterEnd()
    {
    }

    /**
     * Slide the last point from the pouch to gacha ball text
     **/
    private void DropNextPoint()
    {
        // Checking in this order prevents sudden wrapper disappearence and clicks in wrong times
        if (currGachaPoint == unlockGachaPointReq || totalGachaPoint == 0)
        {
            // Both cases end in CheckIfShowWrapper, which chooses between the reveal and the exit
            // button; after this return nothing calls DropNextPoint again until ShowAnimation
            // starts a new round.
            CheckIfShowWrapper();
            return;
        }

        // One gained point is spent per call, and the label shows what is left: with 3 gained, it
        // reads +2, +1, then +0 before fading out.
        totalGachaPoint--;
        gachaBallText.SetText(string.Format("+{0}", totalGachaPoint));
        AudioUtils.FireCustomEvent("GachaCollectedChar02");

        GameObject droppedTransform;

        // While points remain, a clone just in front of droppingBall is dropped so the hovering
        // ball stays for the next call; the last point drops droppingBall itself.
        if (totalGachaPoint >= 1)
        {
            droppedTransform = Instantiate(droppingBall.gameObject) as GameObject;
            droppedTransform.transform.parent = droppingBall.transform.parent;
            droppedTransform.transform.localRotation = droppingBall.transform.localRotation;
            droppedTransform.transform.localScale = droppingBall.transform.localScale;
            droppedTransform.transform.localPosition = droppingBall.transform.localPosition + Vector3.forward;
        }
        else //totalGachaPoint == 0
        {
            // Hide gacha ball text
            droppedTransform = droppingBall;

            // Stop idling the top last point
            if (hoverJob != null)
            {
                // The hovering ball is about to be destroyed, so its hover Job is killed and
                // cleared.
                hoverJob.kill();
                hoverJob = null;
            }

            // Fades the "+N" label out over 0.4 s and then deactivates it through the done
            // callback.
            if (gachaBallText.activeSelf())
            {
                JobManager.CreateAndStart(
                    FadeOutText(
                        gachaBallText,
                        0.4f,
                        (txtMesh) =>
                        {
                            txtMesh.SetActive(false);
                        }));
            }
        }

        // Stopping first makes the drop-in clip restart for every point, even if the previous play
        // has not finished.
        animator.Stop();
        animator.Play("TotalGachaWrapperDropIn");
        AudioUtils.FireCustomEvent("GachaInstallmentBounce");

        RemovePointAndDropNext(droppedTransform);
    }
    
    /**
     * Animate the ball on ballContainer and Gacha balls UI.
     **/
    private void RemovePointAndDropNext(GameObject gameObj)
    {
        // Removes one dropped ball, counts its point, and schedules the next DropNextPoint through
        // ShowBalls, which closes the loop about every 0.4 s. The bar animates over 0.4 s to the
        // value for the counter plus one, before the counter itself grows; with prev 10,
        // requirement 30 and counter 14 the target is 100*5/20 = 25.
        if (progress.activeSelf())
        {
            // Halfway between needed and already claimed
            float timeForAnim = 0.4f;
            progress.AnimateBarToValue(100 * (currGachaPoint - prevUnlockGachaPointReq + 1) / (unlockGachaPointReq - prevUnlockGachaPointReq), timeForAnim);
        }

        // Remove ball
        Destroy(gameObj);
        
        // Drop Effect
        ObjectPool.Instance.SpawnObject((Resources.Load("UI/World/StarBurst") as GameObject), gameObj.transform.position - (Vector3.up * yDisplacement), gameObj.transform.parent, "Gui");

        // Unity defers Destroy to the end of the frame, so the starburst spawn above and the calls
        // below can still use gameObj; the starburst is placed yDisplacement lower, back at
        // template height.
        currGachaPoint++;
        start.SetNumber(currGachaPoint);

        gameObj.SetActive(false);
        ObjectPool.Instance.ReleaseObject(gameObj);

        // Re-render balls bucket
        StartCoroutine(ShowBalls());
    }

    /**
     * Check if wrapper should be shown
     **/
    private void CheckIfShowWrapper()
    {
        // Chooses the next stage once dropping stops. A met requirement starts the reveal with a 2
        // s shake; otherwise the gacha button is hidden and the exit button is shown at full scale
        // with ClosePanel attached.
        if (unlockGachaPointReq == currGachaPoint)
        {
            ShowWrapperStart(2);
        }
        else
        {
            btnGatcha.SetActive(false);
            btnExit.SetActive(true);

            btnExit.transform.localScale = Vector3.one;

            btnExit.AddUniqueEventHandler(ClosePanel);
        }
            
    }

    /**
     * Show the wrapper, stop all animations.
     **/
    private void ShowWrapperStart(float shiverDuration)
    {
        // Shake the gacha ball until all points are dropped
        Job jobShiver = JobManager.Create(
            GuiHelper.Shiver(gachaBallAnchor, shiverDuration, 5, 5)
            );

        // Shakes the gauge for shiverDuration seconds, then hides the label and the hovering ball
        // and runs the smoke and card reveal, followed by the new-character title. ShowAnimation
        // calls it with 0 to reveal further characters of the same requirement without another
        // shake.
        AudioUtils.FireCustomEvent("WrapperShake");

        jobShiver.jobComplete += (j, killed) =>
        {
            gachaBallText.SetActive(false);

            // Hide the last dropped point, if it wasn't removed by now.
            if (droppingBall != null)
            {
                // When the requirement is met with points left, the hovering ball still exists and
                // is hidden here; after a last-point drop it has been destroyed, and Unity's null
                // comparison reports it as null.
                droppingBall.SetActive(false);
            }

            charaSelect.SetCharacter(nextCharacters[nextCharacterIndex], 1);

            Job jobWrapper = JobManager.Create(ShowSmokeAndWrapper());
            AudioUtils.FireCustomEvent("WrapperTear");
            AudioUtils.FireCustomEvent("StarterHeroSelect");

            jobWrapper.jobComplete += (wrapperJob, wrapperKilled) =>
            {
                ShowWrapperEnd();
            };
            jobWrapper.start();
        };

        jobShiver.start();
    }

    /**
     * Show smoke and wrapper and show new monster info
     */
    private IEnumerator ShowSmokeAndWrapper()
    {
        // Spawns the smoke effect from the pool, hides the gauge and title, and brings in the
        // character card after 0.1 s. The card's collider stays off while the card scales from 0.5
        // to full size over 0.5 s, so it cannot be clicked mid-animation. The coroutine then waits
        // for the smoke to end and returns the effect to the pool, so the next stage starts only
        // after the smoke has cleared.
        GameObject smokeVfx = ObjectPool.Instance.SpawnObject(switchVfx.gameObject, switchVfx.gameObject.transform.position, switchVfx.gameObject.transform.parent, "Gui");
        smokeVfx.GetComponent<ParticleSystem>().Play();
        gachaBallAnchor.gameObject.SetActive(false);
        gachaDescText.SetActive(false);
        title.gameObject.SetActive(false);

        // Let some smoke go by before the wrapper goes
        yield return new WaitForSeconds(0.1f);

        btnInfo.collider2D.enabled = false;
        // Show info
        btnInfo.gameObject.SetActive(true);
        // Reset so each reveal starts from the card's first position after ShowAnimation has moved
        // it away.
        btnInfo.transform.position = btnInfoStartPosition;
        btnInfo.gameObject.transform.localScale = Vector3.one * 0.5f;
        charaSelect.SetCharacter(nextCharacters[nextCharacterIndex], 1);

        // The ingredient text is shortened with dots to fit the wrap width of its own text mesh.
        string ingredientText = charaSelect.ingredientText.GetText();
        ingredientText = StringUtils.TrimOverflowWithDots(
            charaSelect.ingredientText.MainTextMesh,
            ingredientText,
            charaSelect.ingredientText.textWrapWidth);
        charaSelect.ingredientText.SetText(ingredientText);

        yield return StartCoroutine(GuiHelper.ScaleTo(btnInfo.gameObject, Vector3.one * 1, 0.5f, EasingType.Quadratic));
        btnInfo.collider2D.enabled = true;

        // Wait till the smoke clears away
        yield return StartCoroutine(
            GuiHelper.WaitForEndOfParticleSystem(
            smokeVfx.GetComponent<ParticleSystem>(),
            (ps) => {
                ObjectPool.Instance.ReleaseObject(smokeVfx);
            }
            ));

    }


    private void ShowWrapperEnd()
    {
        ShowNewCharaHudStart();
    }


    /// <summary>
    /// Runs the title-and-light coroutine as a Job and attaches the buttons when it completes.
    /// </summary>
    private void ShowNewCharaHudStart()
    {
        //Show new character hud. named progression? "NEW MONSTER" OR "NEW HERO"
        Job newJob = JobManager.Create(ShowNewCharaTitleAndLight());

        newJob.jobComplete += (Job j, bool killed) =>
        {
            ShowNewCharaHudEnd();
        };

        newJob.start();
    }

    /// <summary>
    /// Passes the revealed character to PlayerState.UpdateNewCharacterUnlock and fills the header
    /// and labels with hero or monster wording. The description scales from 0.6 to 1 over 0.2 s
    /// without being waited on. The title starts 150 units below its place, rises in 0.1 s, then
    /// scales elastically over 0.3 s, and only after that does the light turn on.
    /// </summary>
    private IEnumerator ShowNewCharaTitleAndLight()
    {
        newCharaDesc.gameObject.SetActive(true);
        newCharaTitle.gameObject.SetActive(true);

        newCharaDesc.gameObject.transform.localScale = Vector3.one * 0.6f;
        newCharaTitle.gameObject.transform.localScale = Vector3.one * 0.6f;

        CharacterData charData = GameData.Instance.CharacterData;
        CharacterProperties char_prop = charData.GetProperties(nextCharacters[nextCharacterIndex]);

        isHero = CharacterData.IsHero(char_prop.type);
        PlayerState.UpdateNewCharacterUnlock(nextCharacters[nextCharacterIndex], true, isHero);

        string typeLabel = isHero ? "Hero" : "Monster";

        string headerText = GameData.Instance.Localization.Get(eLocalizationId.gacha_total_gacha_up_header_title);
        // Set header to HERO or MONSTER
        header.SetText(typeLabel + "\n" + headerText);

        // Set loalized word next
        next.SetText(eLocalizationId.gacha_total_gacha_up_cast);

        // Last title, new hero or new monster?
        newCharaTitle.SetText(string.Format(GameData.Instance.Localization.Get(eLocalizationId.header_NewX),
            isHero ?
                GameData.Instance.Localization.Get(eLocalizationId.HERO) :
                GameData.Instance.Localization.Get(eLocalizationId.MONSTER)));

        // Top left description, new hero or new monster?
        newCharaDesc.SetText(string.Format(GameData.Instance.Localization.Get(eLocalizationId.label_youHaveUnlockedXForPerilDivertTrial),
            isHero ?
                GameData.Instance.Localization.Get(eLocalizationId.HERO) :
                GameData.Instance.Localization.Get(eLocalizationId.MONSTER)));

        gachaMonster.gameObject.SetActive(!isHero);
        gachaHero.gameObject.SetActive(isHero);

        StartCoroutine(
            GuiHelper.ScaleTo(
                newCharaDesc.gameObject,
                Vector3.one,
                0.2f,
                EasingType.Linear));

        // Move up and down
        Vector3 currentPos = newCharaTitle.gameObject.transform.position;
        // Start underneath
        newCharaTitle.gameObject.transform.position = currentPos + (Vector3.down * 150);

        // Rise up with the light
        // Wait for a bit after it rises before showing spell
        yield return StartCoroutine(
            GuiHelper.TranslateTo(
                newCharaTitle.gameObject,
                currentPos,
                0.1f,
                null,
                EasingType.Linear));

        yield return StartCoroutine(
            GuiHelper.ScaleTo(
                newCharaTitle.gameObject,
                Vector3.one,
                0.3f,
                EasingType.Elastic
                , false));

        // Light shines intensely
        newCharaLight.gameObject.SetActive(true);
    }



    /// <summary>
    /// Last reveal step: a card click now opens the info panel, and the shown exit button leads to
    /// ClosePanel.
    /// </summary>
    private void ShowNewCharaHudEnd()
    {
        btnInfo.AddUniqueEventHandler(ShowMonsterInfo);
        btnGatcha.SetActive(false);

        btnExit.gameObject.SetActive(true);
        btnExit.AddUniqueEventHandler(ClosePanel);
    }

    /**
     * Go to the character detail panel
     * */
    private void ShowMonsterInfo(UIButton src)
    {
        // Opens the info panel on top of this one, keeping this panel active, for the character
        // currently revealed.
        UIInfo info = GuiManager.Instance.OpenUIPanel(
            eGUI_Id.GUI_INFO,
            eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE) as UIInfo;

        info.SetCharacter(nextCharacters[nextCharacterIndex]);
    }

    /// <summary>
    /// Starts a hover Job on gameObj and keeps it in hoverJob so DropNextPoint and OnPreClose can
    /// kill it.
    /// </summary>
    private void IdleBall(GameObject gameObj)
    {
        hoverJob = JobManager.CreateAndStart(GuiHelper.Hover(gameObj));
    }

    /// <summary>
    /// Yields each frame while ps is playing.
    /// </summary>
    private IEnumerator CheckWhenVfxComplete(ParticleSystem ps)
    {
        while (ps.isPlaying)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Shows the bucket filled to a fraction of its size, rounded down; with 10 balls, 0.55 shows
    /// 5.
    /// </summary>
    private void SetPointsPercent(float from)
    {
        int remainingBalls = Mathf.FloorToInt(balls.Count * from);
        SetPointsValue(remainingBalls);
    }

    /// <summary>
    /// Shows the bucket size minus value, never fewer than zero; with 10 balls and 3 points still
    /// needed, 7 show, so the bucket fills as the requirement nears.
    /// </summary>
    private void SetPointsValueInverse(int value)
    {
        SetPointsValue(System.Math.Max(balls.Count - value, 0));
    }

    /// <summary>
    /// Activates the first value balls and deactivates the rest; values above the list size are
    /// clamped, so all balls show.
    /// </summary>
    private void SetPointsValue(int value)
    {
        int count = System.Math.Min(balls.Count, value);
        for (int i = 0; i < count; i++)
        {
            balls[i].gameObject.SetActive(true);
        }
        for (int i = count; i < balls.Count; i++)
        {
            balls[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Moves the bucket fill from one fraction to another over duration seconds, updating once per
    /// frame and ending exactly at to.
    /// </summary>
    private IEnumerator AnimateBalls(float from, float to, float duration)
    {
        float currentDuration = 0;

        SetPointsPercent(from);

        while (currentDuration < duration)
        {
            SetPointsPercent(Mathf.Lerp(from, to, currentDuration / duration));
            currentDuration = Mathf.Min(currentDuration + Time.deltaTime, duration);
            yield return new WaitForEndOfFrame();
        }
        SetPointsPercent(to);
    }

    /// <summary>
    /// Refreshes the bucket 0.2 s after a ball is removed and calls DropNextPoint after another 0.2
    /// s, which keeps the drop loop going.
    /// </summary>
    private IEnumerator ShowBalls()
    {
        yield return new WaitForSeconds(0.2f);

        SetPointsValueInverse(unlockGachaPointReq - currGachaPoint);
        yield return new WaitForSeconds(0.2f);
        DropNextPoint();//Remove top ball
    }

    /// <summary>
    /// Creates a visible ball at a random x between -120 and 120, yDisplacement above the template,
    /// and moves it down 1400 units over 0.7 s with ballDropped as the callback.
    /// </summary>
    private void SetBallPath()
    {
        var newBall = Instantiate(ball.gameObject) as GameObject;
        Vector3 pos = ball.localPosition;
        pos.x = UnityEngine.Random.Range(-120f, 120f);
        pos.y += yDisplacement;
        newBall.gameObject.transform.parent = ball.gameObject.transform.parent;
        newBall.transform.localPosition = pos;
        newBall.gameObject.SetActive(true);
        StartCoroutine(GuiHelper.TranslateBy(newBall, new Vector3(0, -1400, 0), 0.7f, ballDropped));
        droppingBall = newBall;
    }

    /**
     * Drop points
     **/
    void ballDropped(GameObject gameObj)
    {
        // Counts one point for a landed ball, shows a starburst 60 units above it, destroys it and
        // continues through ShowBalls into DropNextPoint. Unlike RemovePointAndDropNext, it leaves
        // the bar and totalGachaPoint as they are.
        GameObject fx = ObjectPool.Instance.SpawnObject((Resources.Load("UI/World/StarBurst") as GameObject), Vector3.zero, null, "Gui");
        fx.transform.parent = gameObj.transform.parent;
        fx.transform.position = gameObj.transform.position + (Vector3.up * 60);

        currGachaPoint++;
        start.SetNumber(currGachaPoint);

        gameObj.SetActive(false);
        Destroy(gameObj);

        // Update ball bucket
        StartCoroutine(ShowBalls());
    }

    /**
     * Show the character detail panel
     * */
    void OnItemClick(UIButton btn)
    {
        // Same as ShowMonsterInfo: it opens the info panel over this one for the revealed
        // character.
        UIInfo info = GuiManager.Instance.OpenUIPanel(
            eGUI_Id.GUI_INFO,
            eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE) as UIInfo;

        info.SetCharacter(nextCharacters[nextCharacterIndex]);
    }

    /// <summary>
    /// Detaches itself from the clicked button so a repeated click does not run it again. With the
    /// character card showing, it plays the card-to-gacha-button animation; otherwise it closes the
    /// panel.
    /// </summary>
    void ClosePanel(UIButton btn)
    {
        btn.evClick -= ClosePanel;

        if (btnInfo.gameObject.activeSelf)
        {
            StartCoroutine(ShowAnimation());
        }
        else
        {
            GuiManager.Instance.CloseUIPanel(
                eGUI_Id.GUI_NULL,
                eGUI_Control.GUI_NORMAL,
                true);
        }
    }

    /// <summary>
    /// Kills the hover Job so it stops moving a ball once the panel closes.
    /// </summary>
    public override void OnPreClose()
    {
        base.OnPreClose();

        if (hoverJob != null)
        {
            hoverJob.kill();
            hoverJob = null;
        }
    }

    /// <summary>
    /// Hides the reveal text and exit button and grows the gacha button from zero over 0.4 s. The
    /// card then shrinks to 0.2 over 0.5 s while it follows a 0.7 s three-point path from its start
    /// position, raised by yDisplacement and moved 100 back along z, to the gacha button.
    /// </summary>
    public IEnumerator ShowAnimation()
    {
        newCharaDesc.gameObject.SetActive(false);
        newCharaLight.gameObject.SetActive(false);
        newCharaTitle.gameObject.SetActive(false);
        btnExit.gameObject.SetActive(false);

        Spline.Path mainEndPath = new Spline.Path
        {
            path = new Vector3[3]
            {
                btnInfoStartPosition,
                    btnInfo.transform.position + Vector3.forward * -100 + Vector3.up*yDisplacement,
                    btnGatcha.transform.position + Vector3.forward,
            }
        };

        btnGatcha.gameObject.SetActive(true);
        btnGatcha.transform.localScale = Vector3.zero;

        // Scale up the gacha button just before it gets sucked into UI
        yield return StartCoroutine(
            TransformUtils.LocalScaleTo(
                                        btnGatcha.transform,
                                        Vector3.zero,
                                        Vector3.one,
                                        0.4f));

        // Move to inbox
        Invoke("PlayCharMoveToInboxAudio", 0.1f);
        // Invoke finds PlayCharMoveToInboxAudio by its name string, so renaming that method
        // silences the sound; this shrink runs alongside the path move below.
        StartCoroutine(TransformUtils.LocalScaleTo(
                btnInfo.transform,
                btnInfo.transform.localScale,
                Vector3.one * 0.2f,
                0.5f));

        yield return StartCoroutine(TransformUtils.PathTo(
                btnInfo.transform,
                mainEndPath,
                0.7f,
                EasingType.Quadratic));

        btnInfo.gameObject.SetActive(false);

        // Play inbox effect
        inboxVE.gameObject.SetActive(true);
        // The gacha button shakes for 0.6 s while the inbox effect plays; the effect is then
        // stopped, hidden and cleared so it starts fresh next time.
        inboxVE.Play();
        yield return StartCoroutine(
            TransformUtils.LocalShake(
            btnGatcha.transform,
            5,
            5,
            0.6f,
            0.033f));
        inboxVE.Stop();
        inboxVE.gameObject.SetActive(false);
        inboxVE.Clear();

        btnGatcha.SetActive(false);

        // Chooses what follows this reveal: another character of the same requirement, a new round
        // with leftover points, or closing the panel. With two characters at a requirement, index
        // 1 reveals the second without a shake; after it, leftover points restart
        // ShowTitleAndGacha with the index reset to 0.
        nextCharacterIndex++;

        if (nextCharacterIndex < nextCharacters.Count)
        {
            ShowWrapperStart(0);
        }
        else if (totalGachaPoint > 0)
        {
            nextCharacterIndex = 0;
            ShowTitleAndGacha();
        }
        else
        {
            GuiManager.Instance.CloseUIPanel(
                eGUI_Id.GUI_NULL,
                eGUI_Control.GUI_NORMAL,
                true);
        }

        yield break;
    }

    #region Animation event callbacks
    /// <summary>
    /// Invoked by name from ShowAnimation 0.1 s after the card starts moving toward the gacha
    /// button.
    /// </summary>
    private void PlayCharMoveToInboxAudio()
    {
        AudioUtils.FireCustomEvent("MapSealBreakTail01");
    }
    #endregion
}

/*
 * Shows the new high score screen. OnPreShow hides the title, the confetti and both buttons, and
 * wires the share button. OnShow fills the character blocks from the first lunchbox selection and
 * starts BeginScene. That coroutine raises the platform from y -1000 to 10 while counting the
 * score up from startScore over 1.5 seconds, with both shaped by animation curves. It then bounces
 * the blocks, reveals the title and confetti, and finally shows the buttons.
 */
using System.Collections;
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using UnityEngine;
using System.Collections.Generic;

public class UIHighscore : UIPanel
{
    private const int platformEndY = 10;
    private const int platformStartY = -1000;

    public UIGraphicNumber textStatus;

    // my block
    public UICharacterIcon myBlockMain;
    public UICharacterIcon myBlockSub;

    public UIButton closeButton;
    public UIButton shareButton;

    public GameObject title;
    public GameObject confettiSide;
    public GameObject confettiDownLoop;

    public GameObject platform;
    public GameObject line;

    public UITextMeshShadow oldHighScoreText;

    public GameObject mainBlockObject;

    private bool isPlatformStop = false;
    /// <summary>
    /// isHasWaited persists across showings of the same panel, so only the first BeginScene waits
    /// the extra half second.
    /// </summary>
    private bool isHasWaited = false;

    private float startScore = 0;
    private float time = 0;

    private int oldHighScore = 0;
    public Animation titleAnim;
    public Animation mainBlockAnim;
    public Animation subBlockAnim;


    /// <summary>
    /// Both curves are sampled at elapsed time over the 1.5 second duration, and their outputs are
    /// the Lerp fractions for platform height and displayed score.
    /// </summary>
    public AnimationCurve pedestalSpeed;
    public AnimationCurve newScoreSpeed;

    public override void OnPreShow()
    {
        oldHighScore = 0;

        // share
        shareButton.gameObject.SetActive(false);
        shareButton.SetText(eLocalizationId.STR_NEXT);

        var loc = GameData.Instance.Localization;
        // The handler receives a caption, a message built from the player's name and the stage
        // score, a call to action, and an image from the CDN; its last argument is a callback that
        // hides the share button.
        shareButton.AddUniqueEventHandler(Social.CreateShareHandler("http://studio.example/",
            loc.Get(eLocalizationId.STR_SHARE_HS_CAPTION),
            loc.GetWithArgs(eLocalizationId.STR_SHARE_HS_MSG_D, Player.Instance.UserState.Summary.Name, Stage.Current.Score),
            loc.Get(eLocalizationId.STR_SHARE_HS_CTA),
            Connection.Instance.CdnUrl + "Facebook/FB_Post_NewHighscore.png",
            () => { shareButton.SetActive(false); }));

        // close
        closeButton.SetActive(false);
        // The close button and its label stay hidden until BeginScene finishes.
        closeButton.label.SetActive(false);
        closeButton.SetText(eLocalizationId.LABEL_OK);

        title.SetActive(false);

        confettiSide.SetActive(false);
        confettiDownLoop.SetActive(false);

        // old high score
        if (oldHighScore > 0)
        {
            // Formats the STR_OLD_HS template with the old score; without a positive old score the
            // divider line is hidden instead.
            oldHighScoreText.SetText(string.Format(loc.Get(eLocalizationId.STR_OLD_HS), oldHighScore.ToString()));
        }
        else
        {
            line.SetActive(false);
        }
    }


    public override void OnShow()
    {
        base.OnShow();

        showCharacter();

        // Start fake score count with animation
        StartCoroutine(BeginScene(Stage.Current.Score));

        AudioUtils.FireCustomEvent("HighScore");
    }

    private void showCharacter()
    {
        // Reads the first lunchbox selection and skips any character it cannot find; with no sub
        // character the main block is moved to x 0 and the sub block is hidden.
        var lunchBox = Player.Instance.UserState.Dto.LunchBoxSelection[0];
        var inv = Player.Instance.UserState.Dto.Inventory;

        var mainCharacter = InventoryHelper.GetCharacter(inv, lunchBox.MainCharacter);
        var subCharacter = InventoryHelper.GetCharacter(inv, lunchBox.SubCharacter);

        if (mainCharacter != null)
            this.myBlockMain.Set(mainCharacter.Id, mainCharacter.Level, mainCharacter.SkillLevel);

        if (subCharacter != null)
            this.myBlockSub.Set(subCharacter.Id, subCharacter.Level, subCharacter.SkillLevel);
        else
        {
            // 슬롯 2개가 아닌 경우 조정이 되어있는 것이 있다 (main/sub slot disappear cases)
            mainBlockObject.transform.localPosition = new Vector3(0, mainBlockObject.transform.localPosition.y, mainBlockObject.transform.localPosition.z);
            subBlockAnim.gameObject.SetActive(false);
        }
    }

    // Fancy score counting effect
    private IEnumerator BeginScene(int currentScore)
    {
        if (!isHasWaited)
        {
            isHasWaited = true;
            yield return new WaitForSeconds(0.5f);
        }

        float duration = 1.5f;
        isPlatformStop = false;
        time = 0;

        AudioUtils.FireCustomEvent("HighScorePlatformRise");

        while (!isPlatformStop)
        {
            time += Time.deltaTime;
            // Example: at time 0.75 both curves are sampled at 0.5, and if pedestalSpeed returns
            // 0.5 there, the platform sits at -1000 + 0.5 × 1010 = -495.
            float scoreSpeed = newScoreSpeed.Evaluate(time / duration);
            float speed = pedestalSpeed.Evaluate(time / duration);

            float showScore = Mathf.Lerp(startScore, currentScore, scoreSpeed);
            float ypos = Mathf.Lerp(platformStartY, platformEndY, speed);

            textStatus.SetNumber((int)showScore);
            platform.transform.localPosition = new Vector3(0, ypos, 0);

            // On the frame the fraction reaches 1 the blocks bounce, and the half-second wait lets
            // them play before the title appears.
            if (time / duration >= 1.0f)
            {
                mainBlockAnim.Play("BounceUp_highscore");
                subBlockAnim.Play("BounceUp_highscore_sub");
                isPlatformStop = true;
                yield return new WaitForSeconds(0.5f);
                break;
            }

            // WaitForEndOfFrame resumes once per frame, so time advances by one Time.deltaTime per
            // pass.
            yield return new WaitForEndOfFrame();
        }

        // The body runs once, because activeSelf is true right after SetActive(true); it plays the
        // title animation if one is assigned, shows the confetti, and waits a second.
        while (!title.activeSelf)
        {
            title.SetActive(true);

            if (titleAnim != null)
            {
                titleAnim.animation.Play("NewHighScoreAppear");
            }

            confettiSide.SetActive(true);
            confettiDownLoop.SetActive(true);
            yield return new WaitForSeconds(1.0f);
        }

        shareButton.gameObject.SetActive(true);
        closeButton.SetActive(true);
        closeButton.label.SetActive(true);

    }
}

/*
 * Shows the XP a friend's help earned for the player's default lunch box characters, opened from
 * an inbox message. Initialize reads the helper count and builds one UICharacterLevelUpItem
 * (bento) from NodeTemplate, and OnPreShow feeds it the before and after XP computed from the
 * claim response. OnShow plays the character appear jobs, then waits 0.5 s and 0.1 s and runs the
 * XP gauge animations. When those finish, the OK button appears. The bento item reports level-ups,
 * locked or disabled states and committed points through events, which spawn pooled popups, and
 * the first OK press marks the claim processed and closes this panel by its id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TelreVo;
using TelreVo.Game;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo.Net;

public class UIClaimFriendCharacterXp : UIPanel
{
    // models
    public UIButton btnOk;
    public UITextMeshShadow HelperCount;
    public Transform LevelUpItemTransform;
    public UICharacterLevelUpItem NodeTemplate;
    /// <summary>
    /// The single level-up item created in Initialize; every later step reads it, so Initialize
    /// must run before OnPreShow and OnShow.
    /// </summary>
    UICharacterLevelUpItem bento;


    public GameObject DisableLabel;
    public GameObject LockLabel;
    public SpriteRenderer ball;
    public ex3DSprite LevelUpSprite;
    public ParticleSystem LevelUpStars;
    public GameObject AttackText;
    public GameObject ScoreText;
    public UITextMeshShadow PointText;
    private LunchBoxItem lunchbox;
    /// <summary>
    /// Helper count text shown after the localized label; it is "0" when the message carries no
    /// count.
    /// </summary>
    private string totalHelp;
    private InboxClaimItemResponseDto response;
    /// <summary>
    /// Set by the first OK press; any later OK press closes the top panel instead of processing
    /// again.
    /// </summary>
    private bool isGachaProcessed;
    /// <summary>
    /// True when the default lunch box has a sub character; every sub-character step in this class
    /// is gated on it.
    /// </summary>
    private bool hasSub;


    // methods
    public void Initialize(UIInbox_Item inboxItem, MessageDto message, InboxClaimItemResponseDto responseDto)
    {
        var args = message.MessageParams;

        // Only character-XP messages with at least three params carry a count, and it is taken
        // from args[0]; for example params {"4", a, b} give totalHelp "4". Any other message hides
        // the counter.
        if (message.MessageContentKey.Contains("msg_charxp") && args.Count >= 3)
        {
            totalHelp = args[0];
            HelperCount.SetActive(true);
        }
        else
        {
            totalHelp = "0";
            HelperCount.SetActive(false);
        }


        // OK stays hidden until DisplayBreakComplete shows it at the end of the animation chain;
        // the close button is hidden here as well.
        btnOk.gameObject.SetActive(false);
        response = responseDto;
        isGachaProcessed = false;
        btnClose.SetActive(false);

        // The item is created at the holder's position, then reparented and reset to unit scale
        // and zero local position so it sits exactly on LevelUpItemTransform.
        bento = Instantiate(NodeTemplate, LevelUpItemTransform.position, Quaternion.identity) as UICharacterLevelUpItem;
        bento.transform.parent = LevelUpItemTransform;
        bento.transform.localScale = Vector3.one;
        bento.transform.localPosition = Vector3.zero;
        bento.lunchBox.rentalText.gameObject.SetActive(false);

    }


    public override void OnPushed()
    {
        base.OnPushed();

        // The base panel's own close handler is removed, so a close click runs only
        // OnBtnCloseClick.
        btnClose.RemoveEventHandler(_OnBtnCloseClick);
        btnClose.AddUniqueEventHandler(OnBtnCloseClick);
        btnOk.AddUniqueEventHandler(OnBtnOkClick);
    }

    public override void OnPopped()
    {
        base.OnPopped();

        // Removes the handlers OnPushed added, so they do not stay on the buttons once the panel
        // leaves the stack.
        btnClose.evClick -= OnBtnCloseClick;
        btnOk.evClick -= OnBtnOkClick;
    }


    public override void OnPreShow()
    {
        base.OnPreShow();

        var localization = GameData.Instance.Localization;
        var assistCountTxt = localization.Get(eLocalizationId.UI_Label_File);

        // The localized label and the count are joined with one space, for example label plus "
        // 4".
        HelperCount.SetText(assistCountTxt + " " + totalHelp);

        // lunchbox
        PopulateLunchBoxParam();
    }

    public override void OnShow()
    {
        base.OnShow();
        AudioUtils.FireCustomEvent("XpFillUp");

        // AssignOrAdd starts from null and folds each appear job into one job, so a single
        // completion event covers them all.
        Job bentoShowJobQueue = null;
        var charAppearJobs = bento.ShowCharacterAppear();

        foreach( var job in charAppearJobs)
        {
            bentoShowJobQueue = JobManager.AssignOrAdd(bentoShowJobQueue, job);
        }

        // Completion starts the delayed chain DisplayHeroComplete, then DisplayHero, then
        // AnimateRescueIncrease.
        bentoShowJobQueue.jobComplete += DisplayHeroComplete;
        bentoShowJobQueue.startConcurrently();

        // The gauges are restyled right after the appear jobs start, while those jobs are still
        // playing.
        DisplayGauge();
    }

    /// <summary>
    /// Gives the bento item the main and sub characters of the first lunch box selection. XP is
    /// passed as totals from GetTotalXpFromStart, so the gauge can animate from the From total to
    /// the To total. When the response has no main level-up, the values come from the inventory
    /// hero, and the start and end XP are equal.
    /// </summary>
    private void PopulateLunchBoxParam()
    {
        var characterData = GameData.Instance.CharacterData;
        var defaultLunchBox = Player.Instance.UserState.Dto.LunchBoxSelection[0];

        hasSub = (defaultLunchBox.SubCharacter != eCharacterId.NULL) ? true : false;

        var mainLevelUp = response.LevelUpMainCharacter;
        // The skill level is read from the inventory copy of the leveled-up character, or of the
        // default main character when there is no main level-up.
        var mainHeroTo = InventoryHelper.GetCharacter(Player.Instance.UserState.Dto.Inventory,
            (mainLevelUp != null) ? mainLevelUp.Id : defaultLunchBox.MainCharacter);
        var summary = Player.Instance.UserState.Summary;
        // Overwrites the shared user-state summary's MainHero with the default main character; the
        // fallback level and XP below are read from it.
        summary.MainHero = InventoryHelper.GetCharacter(
            Player.Instance.UserState.Dto.Inventory,
            defaultLunchBox.MainCharacter);

        var mainSkillLevel = mainHeroTo.SkillLevel;

        var mainCharacter = (mainLevelUp != null)
            ? mainLevelUp.Id
            : defaultLunchBox.MainCharacter;
        var mainLevel = (mainLevelUp != null)
            ? mainLevelUp.FromLevel
            : summary.MainHero.Level;
        // Each (level, xp) pair is turned into one total by GetTotalXpFromStart, so the from and
        // to values are on the same scale.
        var mainXp = (mainLevelUp != null)
            ? characterData.GetTotalXpFromStart(mainLevelUp.Id, mainLevelUp.FromLevel, mainLevelUp.FromXp)
            : summary.MainHero.XP;

        //result
        var mainXpTo = (mainLevelUp != null)
            ? characterData.GetTotalXpFromStart(mainLevelUp.Id, mainLevelUp.ToLevel, mainLevelUp.ToXp)
            : summary.MainHero.XP;

        var subLevelUp = response.LevelUpSubCharacter;
        // With no sub level-up, placeholders are used: id 0, level 1, and XP 1 for both the from
        // and to values.
        var subCharacter = (eCharacterId)((subLevelUp == null) ? 0 : (int)subLevelUp.Id);
        var subLevel = (subLevelUp == null) ? 1 : subLevelUp.FromLevel;
        var subXp = (subLevelUp == null) ? 1 : characterData.GetTotalXpFromStart(subLevelUp.Id, subLevelUp.FromLevel, subLevelUp.FromXp);

        //result
        var subXpTo = (subLevelUp == null) ? 1 : characterData.GetTotalXpFromStart(subLevelUp.Id, subLevelUp.ToLevel, subLevelUp.ToXp);

        var subSkillLevel = 1;
        // This reads subLevelUp.Id, so a sub character in the lunch box is expected to come with a
        // sub level-up entry in the response.
        if( hasSub)
        {
            var subHeroTo = InventoryHelper.GetCharacter(Player.Instance.UserState.Dto.Inventory, subLevelUp.Id);
            subSkillLevel = subHeroTo.SkillLevel;

        }
        var nodeObject = bento;
        if (nodeObject != null)
        {
            nodeObject.SetHasSub(hasSub);
            nodeObject.element = defaultLunchBox.ElementType;
            nodeObject.Initialize(mainCharacter, mainLevel, mainXp, mainXpTo, true, mainSkillLevel,
                subCharacter, subLevel, subXp, subXpTo, hasSub, subSkillLevel);


            // These subscriptions are the only route by which level-up, disabled, locked and
            // commit events reach this panel.
            nodeObject.evLevelUp += OnLevelUpCharacter;
            nodeObject.evDisable += OnDisableLabel;
            nodeObject.evLocked += OnLockedLabel;
            nodeObject.evCommit += OnCommitPoints;
        }
    }

    private void OnDisableLabel(UICharacterLevelUpItem item)
    {
        // The label pops in once: it is scaled to 0.4 and grown elastically to full size over 0.2
        // s. Further events while it is visible do nothing.
        if (!DisableLabel.gameObject.activeSelf)
        {
            DisableLabel.gameObject.SetActive(true);
            DisableLabel.gameObject.transform.localScale = Vector3.one * 0.4f;
            JobManager.CreateAndStart(GuiHelper.ScaleTo(DisableLabel.gameObject, Vector3.one, 0.2f, EasingType.Elastic, true));
        }
    }

    private void OnLockedLabel(UICharacterLevelUpItem item)
    {
        // Same one-time pop-in as OnDisableLabel, applied to LockLabel.
        if (!LockLabel.gameObject.activeSelf)
        {
            LockLabel.gameObject.SetActive(true);
            LockLabel.gameObject.transform.localScale = Vector3.one * 0.4f;
            JobManager.CreateAndStart(GuiHelper.ScaleTo(LockLabel.gameObject, Vector3.one, 0.2f, EasingType.Elastic, true));
        }
    }

    private void OnCommitPoints(UICharacterLevelUpItem item, eCharacterId charaId, int points, float delay)
    {

        // Both checks run, so the points show on whichever progress group, main or sub, matches
        // charaId.
        if (item.mainCharaId == charaId)
        {
            StartCoroutine(ShowCommitPoints(item.mainProgressGrp, points, delay));
        }

        if (item.subCharaId == charaId)
        {
            StartCoroutine(ShowCommitPoints(item.subProgressGrp, points, delay));
        }

    }


    /// <summary>
    /// Waits delay seconds, then spawns a pooled "+points" text 110 units above the group and 10
    /// toward -z. The text drifts up 40 over 0.4 s and is returned to the pool; for example, points
    /// 25 shows "+25".
    /// </summary>
    private IEnumerator ShowCommitPoints(UICharacterLevelUpItemProgressGroup progressGrp, int points, float delay)
    {
        yield return new WaitForSeconds(delay);

        var pos = progressGrp.transform.position + Vector3.back * 10f + Vector3.up * 110;
        var txtObj = ObjectPool.Instance.SpawnObject(PointText.gameObject, pos, progressGrp.transform);
        txtObj.SetActive(true);
        var text = txtObj.GetComponent<UITextMeshShadow>();
        text.SetText(string.Format("+{0}", points));

        yield return StartCoroutine(GuiHelper.TranslateBy(text.gameObject, Vector3.up *40, 0.4f, null, EasingType.Linear));

        ObjectPool.Instance.ReleaseObject(txtObj);
    }


    private void OnLevelUpCharacter(UICharacterLevelUpItem item, eCharacterId charaId, int level)
    {
        // Computes stat deltas against the previous level; for example, attackPower 120 at level 5
        // and 100 at level 4 give 20. If either level has no properties, both deltas stay 0.
        var position = item.GetCharaWorldPosition(charaId) + Vector3.back * 10f;

        var charaTable = GameData.Instance.CharacterData;

        var levelProperties = charaTable.GetLevelProperties(charaId, level);
        var prevLevelProperties = charaTable.GetLevelProperties(charaId, level - 1);
        var attPower = 0f;
        var baseScore = 0;

        if (prevLevelProperties != null && levelProperties!=null )
        {
            attPower = levelProperties.attackPower - prevLevelProperties.attackPower;
            baseScore = levelProperties.baseScore - prevLevelProperties.baseScore;
        }
        JobManager.CreateAndStart(ShowLevelUpAnimation(position, attPower, baseScore));
    }


    private IEnumerator ShowLevelUpAnimation(Vector3 pos, float attPower, int baseScore)
    {
        // Play Level up sfx and wait for few seconds
        AudioUtils.FireCustomEvent("CharLevelUpSparkle");
        // The effects spawn 0.4 s after the sparkle sound.
        yield return new WaitForSeconds(0.4f);

        // Particle Effect
        var particle = ObjectPool.Instance.SpawnObject(LevelUpStars.gameObject, pos, this.transform);
        particle.SetActive(true);
        // The star particles return themselves to the pool when the system finishes, independent
        // of the sprite below.
        JobManager.CreateAndStart(GuiHelper.WaitForEndOfParticleSystem(particle.GetComponent<ParticleSystem>(), (particleSystem) =>
        {
            ObjectPool.Instance.ReleaseObject(particleSystem.gameObject);
        }));


        // LevelUp
        var levelSprObj = ObjectPool.Instance.SpawnObject(LevelUpSprite.gameObject, pos + Vector3.up * 70, this.transform);
        levelSprObj.SetActive(true);
        yield return StartCoroutine(GuiHelper.TranslateBy(levelSprObj, Vector3.up * 70, 1.2f, null, EasingType.Linear));
        ObjectPool.Instance.ReleaseObject(levelSprObj);
    }



    /// <summary>
    /// Restyles the bento's progress groups: the main icon group is hidden, the current and max XP
    /// labels move to local y -35, the labels switch to the brown no-shadow skin, and current XP
    /// grows by 10 in size. The sub group gets the same changes only when hasSub is true.
    /// </summary>
    void DisplayGauge()
    {
        var bentoNode = bento;
 
        bentoNode.mainIconGrp.gameObject.SetActive(false);
        bentoNode.SetInitialVisibility(hasSub);

        var initPos = bentoNode.mainProgressGrp.currentXP.transform.localPosition;

        initPos.y = -35f;
        bentoNode.mainProgressGrp.currentXP.transform.localPosition = initPos;

        initPos = bentoNode.mainProgressGrp.maxXP.transform.localPosition;
        initPos.y = -35f;
        bentoNode.mainProgressGrp.maxXP.transform.localPosition = initPos;
        bentoNode.mainProgressGrp.levelText.SetSkinColor(UITextMeshShadow.SkinColor.BrownNoShadow);
        bentoNode.mainProgressGrp.currentXP.SetSkinColor(UITextMeshShadow.SkinColor.BrownNoShadow);
        bentoNode.mainProgressGrp.currentXP.SetCharacterSize(bentoNode.mainProgressGrp.currentXP._characterSize + 10);
        bentoNode.mainProgressGrp.maxXP.SetSkinColor(UITextMeshShadow.SkinColor.BrownNoShadow);
        bentoNode.mainProgressGrp.levelTitleText.SetSkinColor(UITextMeshShadow.SkinColor.BrownNoShadow);
        bentoNode.mainProgressGrp.maxText.SetSkinColor(UITextMeshShadow.SkinColor.BrownNoShadow);

        if (hasSub)
        {
            initPos = bentoNode.subProgressGrp.currentXP.transform.localPosition;
            initPos.y = -35f;
            bentoNode.subProgressGrp.currentXP.transform.localPosition = initPos;

            initPos = bentoNode.subProgressGrp.maxXP.transform.localPosition;
            initPos.y = -35;
            bentoNode.subProgressGrp.maxXP.transform.localPosition = initPos;
            bentoNode.subProgressGrp.levelText.SetSkinColor(UITextMeshShadow.SkinColor.BrownNoShadow);
            bentoNode.subProgressGrp.currentXP.SetSkinColor(UITextMeshShadow.SkinColor.BrownNoShadow);
            bentoNode.subProgressGrp.currentXP.SetCharacterSize(bentoNode.subProgressGrp.currentXP._characterSize + 10);
            bentoNode.subProgressGrp.maxXP.SetSkinColor(UITextMeshShadow.SkinColor.BrownNoShadow);
            bentoNode.subProgressGrp.levelTitleText.SetSkinColor(UITextMeshShadow.SkinColor.BrownNoShadow);
            bentoNode.subProgressGrp.maxText.SetSkinColor(UITextMeshShadow.SkinColor.BrownNoShadow);
        }
    }

    /// <summary>
    /// Spawns a pooled blue "+amount" text at position with no parent. It rises 40 over duration
    /// with quadratic easing and is released in the completion callback.
    /// </summary>
    private IEnumerator ShowXPIncreaseAmount(Vector3 position, float duration, string amount)
    {
        var text = ObjectPool.Instance.SpawnObject(PointText.gameObject, position, null);
        var myText = text.GetComponent<UITextMeshShadow>();
        myText.SetSkinColor(UITextMeshShadow.SkinColor.BlueWithNoShadow);
        myText.SetText("+" + amount);
        yield return StartCoroutine(
            GuiHelper.TranslateBy(
                text,
                Vector3.up*40,
                duration, delegate
                {
                    ObjectPool.Instance.ReleaseObject(text);
                }, EasingType.Quadratic, false)
        );
    }

    /// <summary>
    /// CharXPReward[0] is the main character's reward and [1] the sub's, so the response must carry
    /// at least two entries. Each positive reward adds a gauge animation and a "+xp" popup, 50
    /// right and 40 up from its group, to one container job. All children run concurrently, and
    /// completion shows OK through DisplayBreakComplete.
    /// </summary>
    void AnimateRescueIncrease()
    {
        var xpCoroutines = JobManager.Create(GuiHelper.ContainerCoroutine());
        var hasXpRewards = false;

        var mainXpRewards = response.CharXPReward[0];
        var subXpRewards = response.CharXPReward[1];

        var bentoNode = bento;
        if (mainXpRewards>0)
        {
            hasXpRewards = true;
            xpCoroutines.createAndAddChildJob(bentoNode.AnimateIncreaseXpAndGauge(bentoNode.mainCharaId, mainXpRewards,bentoNode.mainProgressGrp, true));
            var positionAndOffset = bentoNode.mainProgressGrp.transform.position + Vector3.right * 50f + Vector3.up*40;
            string xpString = string.Empty;
            xpString = mainXpRewards.ToString();
            xpCoroutines.createAndAddChildJob(ShowXPIncreaseAmount(positionAndOffset, 1.5f, xpString));

        }

        // A positive sub reward is skipped when the lunch box has no sub character.
        if (hasSub && subXpRewards > 0)
        {
            hasXpRewards = true;
            xpCoroutines.createAndAddChildJob(bentoNode.AnimateIncreaseXpAndGauge(bentoNode.subCharaId, subXpRewards, bentoNode.subProgressGrp, false));

            var positionAndOffset = bentoNode.subProgressGrp.transform.position + Vector3.right * 50f + Vector3.up * 40;
            string xpString = subXpRewards.ToString();
            xpCoroutines.createAndAddChildJob(ShowXPIncreaseAmount(positionAndOffset, 1.5f, xpString));

        }

        // The GaugeFill sound fires once, and only when at least one reward was positive.
        if (hasXpRewards)
        {
            AudioUtils.FireCustomEvent("GaugeFill");
        }

        xpCoroutines.startConcurrently();
        xpCoroutines.jobComplete += DisplayBreakComplete;
    }

    /// <summary>
    /// Adds a 0.5 s pause after the appear jobs; DisplayHero then adds 0.1 s more before the XP
    /// increase.
    /// </summary>
    void DisplayHeroComplete(Job j, bool killed)
    {
        JobManager.CreateAndStart(GuiHelper.WaitForThenAction(0.5f, DisplayHero));
    }

    void DisplayHero()
    {
        JobManager.CreateAndStart(GuiHelper.WaitForThenAction(0.1f, AnimateRescueIncrease));
    }

    /// <summary>
    /// Folds the main break-count animation over 2 s, plus the sub one when hasSub, into one job
    /// that is not started here. On completion DisplayBreakIncrease runs the commit step, and that
    /// step's completion shows OK.
    /// </summary>
    Job AnimateBreakCount()
    {
        var mainXpRewards = response.CharXPReward[0];
        var subXpRewards = response.CharXPReward[1];

        Job animateBreak = null;
        var bentoNode = bento;

        animateBreak = JobManager.AssignOrAdd(animateBreak, bentoNode.AnimateMainBreakCount(mainXpRewards, 2.0f));
        if (hasSub)
        {
            animateBreak = JobManager.AssignOrAdd(animateBreak, bentoNode.AnimateSubBreakCount(subXpRewards, 2.0f));
        }

        animateBreak.jobComplete += DisplayBreakIncrease;

        return animateBreak;
    }

    void DisplayBreakIncrease(Job j, bool killed)
    {
        var commitBreak = AnimateCommitBreakCount(2f);
        commitBreak.startConcurrently();
    }

    /// <summary>
    /// Same shape as AnimateBreakCount for the commit step; interval and delay go to both commit
    /// calls, and completion calls DisplayBreakComplete.
    /// </summary>
    Job AnimateCommitBreakCount(float interval=2f, float delay=0f)
    {
        Job animateBreak = null;
        var bentoNode = bento;

        animateBreak = JobManager.AssignOrAdd(animateBreak, bentoNode.CommitMainBreakCount(interval,delay));
        if (hasSub)
        {
            animateBreak = JobManager.AssignOrAdd(animateBreak, bentoNode.CommitSubBreakCount(interval,delay));
        }

        animateBreak.jobComplete += DisplayBreakComplete;

        return animateBreak;
    }

    void DisplayBreakComplete(Job j, bool killed)
    {
        btnOk.SetActive(true);
    }


    private void OnBtnOkClick(UIButton src)
    {
        // The first press processes the claim; any later press closes the top panel.
        if (!isGachaProcessed)
        {
            processClaimCharacterXp(response);
        }
        else
        {
            GuiManager.Instance.CloseUIPanel();
        }
    }

    private void OnBtnCloseClick(UIButton src)
    {
        GuiManager.Instance.CloseUIPanel();
    }

    /// <summary>
    /// The flag is set first, so any later OK press takes the close branch. Then a queued panel
    /// fetch is forced and this panel is closed by its id.
    /// </summary>
    private void processClaimCharacterXp(InboxClaimItemResponseDto response)
    {
        isGachaProcessed = true;
        GuiManager.Instance.ForceFetchQueuedPanel(true);
        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_CLAIM_FRIEND_CHAR_XP);
    }
}

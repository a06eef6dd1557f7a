/*
 * Runs the treasure-box reward screen: one of the two Initialize methods stores the reward,
 * OnPreShow clears the HUD and stages the chest above the screen, and OnShow drops it into place.
 * Control then moves through button taps. The first tap starts ShowItemGet, which reveals the item
 * under a white flash. The second tap starts SendToInboxAndEndPanel, which flies the item into the
 * inbox and returns to the main screen. The four reward properties are the state these steps
 * share, so they must be set before the panel is shown.
 */
using System.Collections;
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo.Math;
using TelreVo.Multiplayer;
using TelreVo.Net;
using UnityEngine;

public class UITreasureGet : UIPanel
{
    /// <summary>
    /// Inspector-set mapping from an item type, plus an item id for skills, to the sprite GetData
    /// shows for that reward.
    /// </summary>
    [System.Serializable]
    public class TextureSource
    {
        public string itemId;
        public eItemTypeId itemType;
        public Sprite imageSprite;
    }

    public UIButton panelBtn;

    public Transform spotlight;

    public Transform treasureAnchor;

    public SpriteRenderer treasureSprite;

    public ex3DSprite treasureShadow;

    public GameObject textTap;

    public UITextMeshShadow textName;

    public UITextIcon textDesc;

    public Transform inbox;

    public SpriteRenderer lockSpriteRenderer;

    /// <summary>
    /// Indexed by reward tier in CheckLockToDisplay: 0 diamond, 1 gold, 2 silver, 3 bronze, 4 wood,
    /// so it needs at least five entries.
    /// </summary>
    public Sprite[] lockSprites;

    /// <summary>
    /// Samples the vertical part of the flight to the inbox against progress 0..1, which lets the
    /// path arc while x moves linearly.
    /// </summary>
    public AnimationCurve posCurveY;

    public AnimationCurve scaleCurve;

    /// <summary>
    /// Seconds used for both the chest's fall and the shadow fade, so the two finish together.
    /// </summary>
    private float treasureFloatDuration = 2f;

    private Vector3 spotLightDefaultPos;

    private Vector3 treasureDefaultPos;

    private Vector3 treasureTargetPos;

    private Color treasureShadowTargetColor;

    /// <summary>
    /// The HUD's darkField sprite, recolored white in HideAllExceptPanels and used as the
    /// full-screen flash in ShowItemGet.
    /// </summary>
    private ex3DSprite whiteField;

    public TextureSource[] textureSource;

    /// <summary>
    /// Tier name, such as an enum name containing "GOLD". CheckLockToDisplay reads it in OnPreShow,
    /// and a null value would throw there.
    /// </summary>
    public string StringTreasureBoxRewardType { get; set; }

    public string StringTreasureBoxItemId { get; set; }

    public eItemTypeId TreasureBoxItemTypeId { get; set; }

    public int TreasureBoxItemAmount { get; set; }

    /// <summary>
    /// Captures the authored positions and the shadow color before changing them, because the
    /// float-down and the later reset in ShowItemGet go back to these saved values.
    /// </summary>
    public override void OnPreShow()
    {
        HideAllExceptPanels();
        treasureTargetPos = new Vector3(0f, 0f, -2f);
        treasureDefaultPos = treasureAnchor.transform.localPosition;
        treasureShadowTargetColor = treasureShadow.color;
        Vector3 localPosition = treasureAnchor.localPosition;
        // Places the chest 356 units above the top edge of the 2D camera's viewport, so it starts
        // off screen and falls to treasureTargetPos.
        localPosition.y = Hud.Instance.camera2d.ViewportToWorldPoint(new Vector3(0.5f, 1f)).y + 356f;
        treasureAnchor.localPosition = localPosition;
        // The shadow starts fully transparent and TreasureFloatDownAnim fades it to the color
        // captured two lines up.
        treasureShadow.color = new Color(0f, 0f, 0f, 0f);
        spotLightDefaultPos = spotlight.localPosition;
        Vector3 spotlightPos = spotLightDefaultPos;
        // Shifts the spotlight down by the chest's default height. ShowItemGet restores
        // spotLightDefaultPos.
        spotlightPos.y -= treasureDefaultPos.y;
        spotlight.localPosition = spotlightPos;
        textTap.gameObject.SetActive(false);
        textName.SetActive(false);
        textDesc.SetActive(false);
        CheckLockToDisplay();
    }

    public override void OnShow()
    {
        base.OnShow();
        StartCoroutine(TreasureFloatDownAnim());
    }

    /// <summary>
    /// Copies the server's stage-clear result straight into the shared properties. The pack id
    /// becomes its enum name so CheckLockToDisplay can match on tier text.
    /// </summary>
    public void InitializeWithSingleplayerStageResult(StageClearResponseDto resDto)
    {
        StringTreasureBoxRewardType = resDto.TreasureBoxRewardPackId.ToString();
        StringTreasureBoxItemId = resDto.TreasureBoxItemId;
        TreasureBoxItemTypeId = resDto.TreasureBoxItemType;
        TreasureBoxItemAmount = resDto.TreasureBoxItemAmt;
    }

    /// <summary>
    /// Rebuilds the same four properties from integer scores. Item type and id arrive as ints and
    /// are turned into enum names, because GetData builds resource paths and localization keys from
    /// those names.
    /// </summary>
    public void InitializeWithMultiplayerStageResult(MultiplayerFriendResultState.ResultScoreData myData)
    {
        UIMultiplayerResultRankingBar.TreasureBoxRewardType treasureBoxRewardType = (UIMultiplayerResultRankingBar.TreasureBoxRewardType)myData.GetScore(MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_RANK_TYPE);
        StringTreasureBoxRewardType = treasureBoxRewardType.ToString();
        eItemTypeId itemTypeId = (eItemTypeId)myData.GetScore(MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_ITEMTYPE);
        TreasureBoxItemTypeId = itemTypeId;
        int itemId = myData.GetScore(MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_ITEMID);
        int itemAmount = myData.GetScore(MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_ITEMAMOUNT);
        TreasureBoxItemAmount = itemAmount;
        switch (itemTypeId)
        {
            case eItemTypeId.Character:
                {
                    eCharacterId characterId = (eCharacterId)itemId;
                    StringTreasureBoxItemId = characterId.ToString();
                    break;
                }
            case eItemTypeId.Skill:
                {
                    eSkillId skillId = (eSkillId)itemId;
                    StringTreasureBoxItemId = skillId.ToString();
                    break;
                }
            // Other types get a placeholder id. GetData's currency branch matches on type alone
            // and never reads it.
            default:
                StringTreasureBoxItemId = "UNUSED";
                break;
        }
        UpdateTotalMessages();
    }

    /// <summary>
    /// Asks the server for the inbox and stores the returned message count in the player summary.
    /// The reward goes to the inbox, so the count shown elsewhere stays current.
    /// </summary>
    public void UpdateTotalMessages()
    {
        Connection.Instance.Server.GetInboxContent("testRefreshToken", false, delegate (Response res)
        {
            GetInboxResponseDto getInboxResponseDto = res.Object as GetInboxResponseDto;
            Player.Instance.UserState.Summary.TotalMessages = getInboxResponseDto.Messages.Count;
        }, (ErrorResponse res) => false);
    }

    /// <summary>
    /// Clears the HUD for the reward scene. Every screen-anchored element that is not MidCenter is
    /// turned off, and in MidCenter ones only children whose name contains "Priority" stay visible.
    /// </summary>
    private void HideAllExceptPanels()
    {
        exScreenPosition[] componentsInChildren = Hud.Instance.GetComponentsInChildren<exScreenPosition>();
        for (int i = 0; i < componentsInChildren.Length; i++)
        {
            if (componentsInChildren[i].anchor != Anchor.MidCenter)
            {
                componentsInChildren[i].gameObject.SetActive(false);
                continue;
            }
            Transform transform = componentsInChildren[i].transform;
            for (int j = 0; j < transform.childCount; j++)
            {
                Transform child = transform.GetChild(j);
                if (!child.name.Contains("Priority"))
                {
                    child.gameObject.SetActive(false);
                }
            }
        }
        // The dark overlay becomes a white flash: it is pushed to z -410, colored white and left
        // inactive until ShowItemGet fades it in.
        whiteField = Hud.Instance.darkField.GetComponent<ex3DSprite>();
        whiteField.gameObject.SetActive(false);
        whiteField.transform.localPosition = new Vector3(0f, 0f, -410f);
        whiteField.color = Color.white;
        Stage.Current.HideAllStageElements(true);
    }

    /// <summary>
    /// Picks the lock graphic by substring, in order, so the first tier name found wins. If no tier
    /// matches, the lock renderer is left as it was and not activated.
    /// </summary>
    private void CheckLockToDisplay()
    {
        string stringTreasureBoxRewardType = StringTreasureBoxRewardType;
        Sprite sprite = null;
        if (stringTreasureBoxRewardType.Contains("DIAMOND"))
        {
            sprite = lockSprites[0];
        }
        else if (stringTreasureBoxRewardType.Contains("GOLD"))
        {
            sprite = lockSprites[1];
        }
        else if (stringTreasureBoxRewardType.Contains("SILVER"))
        {
            sprite = lockSprites[2];
        }
        else if (stringTreasureBoxRewardType.Contains("BRONZE"))
        {
            sprite = lockSprites[3];
        }
        else if (stringTreasureBoxRewardType.Contains("WOOD"))
        {
            sprite = lockSprites[4];
        }
        if (!(sprite == null))
        {
            lockSpriteRenderer.sprite = sprite;
            lockSpriteRenderer.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Unhooks itself first so repeated taps cannot start ShowItemGet twice. ShowItemGet then
    /// registers the close handler on the same button.
    /// </summary>
    private void OnTreasureGetClick(UIButton src)
    {
        panelBtn.RemoveEventHandler(OnTreasureGetClick);
        StartCoroutine(ShowItemGet());
    }

    /// <summary>
    /// Unhooks itself for the same reason, so the inbox flight and scene change run only once.
    /// </summary>
    private void OnBtnCloseClick(UIButton src)
    {
        panelBtn.RemoveEventHandler(OnBtnCloseClick);
        StartCoroutine(SendToInboxAndEndPanel());
    }

    private void CloseAndLoadMain()
    {
        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true);
        MultiplayerManager.Instance.GoToMain(null);
    }

    /// <summary>
    /// Time is added after each yield, so the first frame lerps at 0 and the loop can stop short of
    /// 1. The color is snapped to its target afterwards.
    /// </summary>
    private IEnumerator TreasureFloatDownAnim()
    {
        AudioUtils.FireCustomEvent("TreasureBoxResult00");
        float time = 0f;
        Color startColor = treasureShadow.color;
        StartCoroutine(TransformUtils.LocalMoveTo(treasureAnchor, treasureAnchor.localPosition, treasureTargetPos, treasureFloatDuration));
        while (time < treasureFloatDuration)
        {
            treasureShadow.color = Color.Lerp(startColor, treasureShadowTargetColor, time / treasureFloatDuration);
            yield return new WaitForEndOfFrame();
            time += Time.deltaTime;
        }
        treasureShadow.color = treasureShadowTargetColor;
        treasureSprite.animation.Play();
        textTap.gameObject.SetActive(true);
        AudioUtils.FireCustomEvent("Tap0");
        // Taps only count after the chest has landed. Before this line the button has no handler
        // from this panel.
        if (panelBtn != null)
        {
            panelBtn.AddUniqueEventHandler(OnTreasureGetClick);
        }
    }

    /// <summary>
    /// Fades white in over 1 s and swaps the chest for the reward while the screen is covered. It
    /// then fades out over 0.5 s, enables closing, and after 3 s parks a pulsing tap prompt over
    /// the inbox.
    /// </summary>
    private IEnumerator ShowItemGet()
    {
        whiteField.gameObject.SetActive(true);
        float time = 0f;
        float duration = 1f;
        while (time < duration)
        {
            whiteField.color = Color.Lerp(Color.clear, Color.white, time / duration);
            yield return new WaitForEndOfFrame();
            time += Time.deltaTime;
        }
        // Everything the float-down moved is reset here, hidden behind the full white field.
        treasureAnchor.localPosition = treasureDefaultPos;
        treasureSprite.animation.Stop();
        treasureSprite.transform.localPosition = Vector3.back;
        treasureSprite.transform.localRotation = Quaternion.identity;
        spotlight.localPosition = spotLightDefaultPos;
        lockSpriteRenderer.gameObject.SetActive(false);
        textTap.SetActive(false);
        string itemId = StringTreasureBoxItemId;
        eItemTypeId itemTypeId = TreasureBoxItemTypeId;
        int itemAmount = TreasureBoxItemAmount;
        Sprite sprite = null;
        string name = string.Empty;
        string desc = string.Empty;
        GetData(itemId, itemTypeId, itemAmount, ref sprite, ref name, ref desc);
        treasureSprite.sprite = sprite;
        if (sprite != null)
        {
            // Scaling by pixels per unit makes the sprite's local size equal its pixel size. For
            // example, 128 px at 100 ppu is 1.28 units, times 100 gives 128.
            treasureSprite.transform.localScale = new Vector3(sprite.pixelsPerUnit, sprite.pixelsPerUnit, 1f);
        }
        // "UNDEF" and "Null" are treated like an empty result, so the name label stays hidden for
        // them.
        if (!string.IsNullOrEmpty(name) && name != "UNDEF" && name != "Null")
        {
            textName.SetText(name);
            textName.SetActive(true);
        }
        string inboxText = GameData.Instance.Localization.Get(eLocalizationId.UI_TEXT_MESSAGE);
        if (!string.IsNullOrEmpty(desc) && desc != "UNDEF" && desc != "Null")
        {
            // The item line goes above the generic inbox message. If there is no description, only
            // the inbox message is shown.
            inboxText = desc + "\n" + inboxText;
        }
        textDesc.SetText(inboxText, UITextIcon.eHintBubble.WHITE_BUBBLE);
        textDesc.SetActive(true);
        inbox.transform.parent.gameObject.SetActive(true);
        inbox.gameObject.SetActive(true);
        ObjectPool.Instance.SpawnObject(BoardVfx.Instance.circleDust3FX, treasureAnchor.position);
        AudioUtils.FireCustomEvent("TreasureBoxResult01");
        time = 0f;
        duration = 0.5f;
        while (time < duration)
        {
            whiteField.color = Color.Lerp(Color.white, Color.clear, time / duration);
            yield return new WaitForEndOfFrame();
            time += Time.deltaTime;
        }
        whiteField.gameObject.SetActive(false);
        // Closing is allowed as soon as the flash clears, before the 3 s wait, so the player need
        // not wait for the prompt.
        panelBtn.AddUniqueEventHandler(OnBtnCloseClick);
        time = 0f;
        duration = 3f;
        while (time < duration)
        {
            yield return new WaitForEndOfFrame();
            time += Time.deltaTime;
        }
        textTap.transform.position = inbox.position;
        Vector3 shiftedTapPos = textTap.transform.position;
        // Moves the prompt 200 units above the inbox and 70 units toward the camera on z before it
        // is parented to the inbox.
        shiftedTapPos.y += 200f;
        shiftedTapPos.z -= 70f;
        textTap.transform.position = shiftedTapPos;
        textTap.transform.SetParent(inbox.transform);
        textTap.SetActive(true);
        textTap.transform.Find("Open").gameObject.SetActive(false);
        time = 0f;
        duration = 0.2f;
        Vector3 fromScale = new Vector3(0.8f, 0.8f, 1f);
        Vector3 toScale = new Vector3(0.6f, 0.6f, 1f);
        // No exit: every 0.2 s the endpoints swap, so the scale pulses between 0.8 and 0.6 for as
        // long as this coroutine runs.
        while (true)
        {
            textTap.transform.localScale = Vector3.Lerp(fromScale, toScale, time / duration);
            yield return new WaitForEndOfFrame();
            time += Time.deltaTime;
            if (time > duration)
            {
                time = 0f;
                Vector3 swap = toScale;
                toScale = fromScale;
                fromScale = swap;
            }
        }
    }

    /// <summary>
    /// The flight lasts 1 s. X moves linearly, y follows posCurveY, z stays at the chest's depth
    /// and scale follows scaleCurve. The inbox then squashes and springs back before the panel
    /// closes.
    /// </summary>
    private IEnumerator SendToInboxAndEndPanel()
    {
        textTap.SetActive(false);
        spotlight.gameObject.SetActive(false);
        Vector3 targetPos = inbox.position;
        targetPos.z = treasureAnchor.position.z;
        // The sound fires 0.666 s into the 1 s flight, while the item is still travelling.
        StartCoroutine(PlayAudioEventDelayed("MapSealBreakTail01", 0.666f));
        Vector3 startPos = treasureAnchor.position;
        Vector3 startScale = treasureAnchor.localScale;
        Vector3 inboxStartScale = inbox.localScale;
        Vector3 inboxTargetScale = inbox.localScale;
        // Squash target: 30% wider and 1/1.3, about 77%, as tall.
        inboxTargetScale.x *= 1.3f;
        inboxTargetScale.y /= 1.3f;
        float duration = 1f;
        float t = 0f;
        while (t < 1f)
        {
            // t is increased before use and can pass 1 on the last frame, so the curves are
            // sampled slightly past their end once.
            t += Time.deltaTime / duration;
            Vector3 tempTargetPos = targetPos;
            tempTargetPos.x = Utils.Lerp(startPos.x, targetPos.x, t);
            tempTargetPos.y = Utils.Lerp(startPos.y, targetPos.y, posCurveY.Evaluate(t));
            treasureAnchor.position = tempTargetPos;
            treasureAnchor.localScale = startScale * scaleCurve.Evaluate(t);
            yield return null;
        }
        treasureAnchor.gameObject.SetActive(false);
        float squashT = 0f;
        float squashDuration = 0.1f;
        while (squashT < 1f)
        {
            squashT += Time.deltaTime / squashDuration;
            // A power of 0.3 front-loads the motion. At squashT 0.5 the eased value is about 0.81,
            // so most of the squash happens early.
            float easedT = Mathf.Pow(squashT, 0.3f);
            Vector3 tempTargetScale = Vector3.one;
            tempTargetScale.x = Utils.Lerp(inboxStartScale.x, inboxTargetScale.x, easedT);
            tempTargetScale.y = Utils.Lerp(inboxStartScale.y, inboxTargetScale.y, easedT);
            inbox.localScale = tempTargetScale;
            yield return null;
        }
        // Same easing in reverse, 0.1 s back to the inbox's original scale.
        float releaseT = 0f;
        float releaseDuration = 0.1f;
        while (releaseT < 1f)
        {
            releaseT += Time.deltaTime / releaseDuration;
            Vector3 tempTargetScale = Vector3.one;
            float easedT = Mathf.Pow(releaseT, 0.3f);
            tempTargetScale.x = Utils.Lerp(inboxTargetScale.x, inboxStartScale.x, easedT);
            tempTargetScale.y = Utils.Lerp(inboxTargetScale.y, inboxStartScale.y, easedT);
            inbox.localScale = tempTargetScale;
            yield return null;
        }
        CloseAndLoadMain();
    }

    /// <summary>
    /// Counts down in real frame time. A delay of zero or less fires on the first call, before any
    /// yield.
    /// </summary>
    private IEnumerator PlayAudioEventDelayed(string eventName, float delay)
    {
        while (delay > 0f)
        {
            delay -= Time.deltaTime;
            yield return null;
        }
        AudioUtils.FireCustomEvent(eventName);
    }

    /// <summary>
    /// Fills the ref outputs by item type. Types not listed, and entries with no matching
    /// textureSource, leave the caller's null sprite and empty strings, which ShowItemGet treats as
    /// missing.
    /// </summary>
    private void GetData(string itemId, eItemTypeId typeId, int amount, ref Sprite sprite, ref string name, ref string desc)
    {
        switch (typeId)
        {
            case eItemTypeId.CoinFree:
            case eItemTypeId.Coin:
            case eItemTypeId.Diamond:
            case eItemTypeId.Elixir:
            case eItemTypeId.CharacterXp:
            case eItemTypeId.Medal:
            case eItemTypeId.HeroGachaTicket:
                {
                    // Only the first textureSource entry with this type is used, and the item id
                    // is ignored here.
                    for (int j = 0; j < textureSource.Length; j++)
                    {
                        if (textureSource[j].itemType == typeId)
                        {
                            sprite = textureSource[j].imageSprite;
                            Localization localization = GameData.Instance.Localization;
                            name = localization.Get("MSG_NAME_" + typeId);
                            string namingTemplate = localization.Get(eLocalizationId.UI_TEXT_TREASURE_NAMING);
                            // Each "!" in the localized template becomes " {0}{1}", which receives
                            // the amount and the received text. For example, "Got!" with amount 50
                            // gives "Got 50" followed by the received string.
                            namingTemplate = namingTemplate.Replace("!", " {0}{1}");
                            desc = string.Format(namingTemplate, amount, localization.Get(eLocalizationId.UI_TEXT_RECEIVED));
                            break;
                        }
                    }
                    break;
                }
            case eItemTypeId.Skill:
                {
                    for (int k = 0; k < textureSource.Length; k++)
                    {
                        // Skills must match on both type and id, because several skill sprites
                        // share one type.
                        if (textureSource[k].itemType == typeId && textureSource[k].itemId == itemId)
                        {
                            sprite = textureSource[k].imageSprite;
                            GetSpellNameDesc(itemId, ref name, ref desc, amount);
                            break;
                        }
                    }
                    break;
                }
            case eItemTypeId.Character:
                {
                    // The face sprite is loaded from Resources by the character's enum name rather
                    // than from textureSource.
                    string facePath = "Characters/" + itemId + "/Images/Face_1";
                    sprite = Resources.Load<Sprite>(facePath);
                    name = GameData.Instance.Localization.Get("MSG_NAME_" + itemId);
                    desc = GameData.Instance.Localization.Get("MSG_DESC_" + itemId);
                    break;
                }
        }
    }

    /// <summary>
    /// itemId must be an eSkillId member name, because Enum.Parse throws otherwise. Name and
    /// description come from the skill's localized properties.
    /// </summary>
    private void GetSpellNameDesc(string itemId, ref string name, ref string desc, int amount)
    {
        eSkillId skillId = (eSkillId)(int)System.Enum.Parse(typeof(eSkillId), itemId);
        SkillProperties properties = GameData.Instance.SkillData.GetProperties(skillId);
        name = GameData.Instance.Localization.Get(properties.Names[0]);
        desc = GameData.Instance.Localization.Get(properties.Desc);
        // Only SKILL_GOLD_INCREASE puts the reward amount into its description. Every other skill
        // returns its description unformatted.
        switch (skillId)
        {
            default:
                return;
            case eSkillId.SKILL_GOLD_INCREASE:
                break;
        }
        desc = string.Format(desc, amount);
    }
}

/*
 * Shows the outcome of one gacha draw for a single character and animates how it changes that
 * character's skill level and visual rank. Callers set the public non-serialized inputs before the
 * panel is pushed. OnPushed wires the callbacks and runs SetResult, which fills the static card
 * text, grades and the bar's starting value, and picks the message for a new, rare or duplicate
 * draw. OnShow starts resTransition, whose finish reveals the character card, whose own finish
 * starts the TickProgress coroutine chain. When the owning UI's SkipBallAnim flag is set, most
 * waits collapse and transitions are sped up with SkipDuration.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TelreVo.Game.Shared;
using GameObject = UnityEngine.GameObject;
using Component = UnityEngine.Component;
using TelreVo.Game.ServiceModel.Dtos;



public class UIGacha_Result : UIPanel
{
    /// <summary>
    /// Near-zero duration given to RecomputeSpeed and added to loop timers, so a skipped animation
    /// reaches its end state on the next frame.
    /// </summary>
    private const float SkipDuration = 0.000001f;
    
    // references
    public UIMultiStateIcon getDescIcon;
    public UICharacterIcon headImg;
    public UIMultiStateIcon progressIcon;
    public UIProgressBar resultProgress;    
    /// <summary>
    /// Progress values are XP amounts; SetResult fixes the max at 100, so value / max * 100 turns
    /// them straight into bar percentages.
    /// </summary>
    private float progress_pre_value;
    private float progress_max_value    = 1.0f;
    private float progress_cur_value;

    public UITextMeshShadow characterName;
    public UITextMeshShadow ingredientName;
    public UIElementIcon eleIcon;

    public UITextMeshShadow characterAttackPower;
    public UITextMeshShadow characterMaxAttackPower;
    public UITextMeshShadow characterScore;
    public UITextMeshShadow characterMaxScore;
    public UITextMeshShadow leaderAbilityNameText;
    public UITextMeshShadow leaderAbilityReqText;
    public UITextIcon   characterDescText;
    public UITextMeshShadow scoreTitleText;
    public UITextMeshShadow attackPowerTitleText;
    
    public UITransitionChain resTransition;
    public UITransitionChain characterStatTransition;
    public UITransition nameTransition;
    public GameObject spotlightGroup;

    // input
    [System.NonSerialized] public eCharacterId characterId;
    /// <summary>
    /// Filled by the caller before the panel is pushed; OnPushed overrides preSkillLv to 1 when
    /// isNew is true.
    /// </summary>
    [System.NonSerialized] public bool isNew = false;
    [System.NonSerialized] public int preSkillLv = 0;
    [System.NonSerialized] public int preSkillXp = 0;
    [System.NonSerialized] public int skillLv = 0;
    [System.NonSerialized] public int skillXp = 0;
    [System.NonSerialized] public bool displayCharacterIcon = false;
    [System.NonSerialized] public UIGacha_FlyingBall gachaCharacter = null;
    [System.NonSerialized] public bool disableHideBtnClose = false;

    /// <summary>
    /// True when preSkillLv and skillLv fall in different visual ranks; it decides whether the
    /// skill name animates, the names swap and the flying ball changes rank.
    /// </summary>
    private bool isSkillRankUp = false;
    public UITextIcon rankUpReqText;

    public UITransition okTransition;
    
    public GameObject characterVfx;
    public GameObject glowVfx;
    public GameObject coverVfx;
    
    public UICharacterCardInfo cardInfo;

    public ex3DSprite RareSprite;
    public exTextureInfo RareEn;
    public exTextureInfo RareJa;

	/// <summary>
	/// Visual rank for skillLv, kept so TickSkillUpUpdate can pass it to the flying ball and show
	/// the leader ability at rank 4.
	/// </summary>
	private int currentVisualRank = 0;
    private bool is_rare = false;
    /// <summary>
    /// Set only for a duplicate whose visual rank is 4; TickProgress opens the ability message box
    /// only when both strings are non-empty.
    /// </summary>
    private string stringAbilityName = string.Empty;
    private string stringAbilityDesc = string.Empty;



    public override void OnPushed()
    {
        // When disableHideBtnClose is false the close button is hidden; otherwise its active state
        // is left unchanged.
        btnClose.AddUniqueEventHandler(OnBtnCloseClick);
        if (disableHideBtnClose) {
        } else {
            btnClose.SetActive(false);
        }

        // Forces both chains to done so their later SetState(transitionIn) replays from the start.
        ResetCharacterTransition();
       
        characterVfx.gameObject.SetActive(true);
        headImg.gameObject.SetActive(displayCharacterIcon);
        if (displayCharacterIcon) {
            headImg.Set(characterId, skillLv, false);
        }

        // Callback chain: resTransition finishing reveals the spotlight and card, and the card
        // finishing starts TickProgress. Both callbacks are assigned here, before OnShow triggers
        // the first transition.
        resTransition.evOnTransitionIn = () => {
            
            // spotlight
            spotlightGroup.SetActive(true);
            
            // character card
            characterStatTransition.gameObject.SetActive(true);
            characterStatTransition.SetState(UITransition.State.transitionIn);
            // With skipping on, only the name transition is sped up here; the card transition runs
            // at normal speed.
            if (gachaCharacter != null
                && gachaCharacter.OwnerUI.SkipBallAnim == true)
                nameTransition.RecomputeSpeed(SkipDuration);
        };

        characterStatTransition.evOnTransitionIn = () => {
            StartCoroutine(TickProgress()); 
        };

        // A new character is treated as coming from skill level 1, so SetResult and TickProgress
        // show level 1 as the pre-draw state.
        preSkillLv = isNew ? 1 : preSkillLv;
        this.SetResult(characterId, isNew);
    }


    public override void OnPopped()
    {
        characterVfx.gameObject.SetActive(false);
        // Removes the handler added in OnPushed so a later push does not find it still attached.
        btnClose.evClick -= OnBtnCloseClick;            
        base.OnPopped();
    }

    public override void OnPreShow()
    {
        base.OnPreShow();
        UICharacterCardInfo.SetTitleScoreText(this.scoreTitleText, null);
        UICharacterCardInfo.SetTitleAttackPowerText(this.attackPowerTitleText, null);
    }

    
    public override void OnShow()
    {
        // The spotlight stays hidden until resTransition finishes its transition-in.
        spotlightGroup.SetActive(false);
        resTransition.SetState(UITransition.State.transitionIn);
        if (gachaCharacter != null
            && gachaCharacter.OwnerUI.SkipBallAnim == true)
            resTransition.RecomputeSpeed(SkipDuration);

    }


    void ResetCharacterTransition()
    {
        UITransition.HideAllTransitions(this.transform);
        resTransition.SetState(UITransition.State.done);
        characterStatTransition.SetState(UITransition.State.done);
    }


    /// <summary>
    /// Builds the card for the pre-draw state and prepares the values that TickProgress animates
    /// toward the post-draw state. The bar starts at preSkillXp percent; for example, preSkillXp 40
    /// gives a value of 40 / 100 * 100 = 40.
    /// </summary>
    public void SetResult(eCharacterId charId, bool is_new)
    {
        this.characterId = charId;
        this.isNew = is_new;

        var loc = GameData.Instance.Localization;
        var char_data = GameData.Instance.CharacterData;
        var player_dto = Player.Instance.UserState.Dto;
        var inventory = player_dto.Inventory;
        var char_dto = InventoryHelper.GetCharacter(inventory, charId);
        
        // 캐릭터 명
        string char_str = string.Empty;
        
        // 재료명 
        string ingredient_str = string.Empty;

        loc.Get(charId, skillLv, ref char_str, ref ingredient_str);
        
        CharacterProperties prop = char_data.GetProperties(charId);
        // Attack and score show the character's current level; max_levelprop below supplies the
        // "/max" values.
        CharacterLevelProperties cur_levelprop = char_data.GetLevelProperties(prop, char_dto.Level);

        stringAbilityName = string.Empty;
        stringAbilityDesc = string.Empty;

        // The rare banner stays hidden unless this is a new rare character.
        this.RareSprite.transform.parent.gameObject.SetActive(false);

        is_rare = false;
        // A character counts as rare if it is the candy monster type or its first gacha
        // requirement string contains either marker.
        if (prop.type == eCharacterTypeId.CTY_CHAR_CANDY_MONSTER 
            || prop.gachaReqValues[0].Contains("SUPERHERO")
            || prop.gachaReqValues[0].Contains("_MIDBOSS_"))
            is_rare = true;

        // 캐릭터 Get_Desc 
        if (is_new == true) {
            // State 1 marks a new character and 0 a duplicate; TickSkillUpUpdate later switches to
            // states 2–5 depending on rank-up and language.
            getDescIcon.SetState(1);
        }
        else {
            getDescIcon.SetState(0);
        }
        
        // 캐릭터 아이콘 
        eleIcon.Set(prop.elementType, true);
        
        // 공격력 
        characterAttackPower.SetText(cur_levelprop.attackPower.ToString());
        
        // 점수 
        characterScore.SetText(cur_levelprop.baseScore.ToString());


        var skill_data = GameData.Instance.SkillData;
        // The level cap depends on the summed rank values of every hero and monster in the
        // inventory, not only on this character.
        int fairy_sum    = InventoryHelper.GetHeroTotalRankValue(inventory, char_data, skill_data);
        int monster_sum  = InventoryHelper.GetMonsterTotalRankValue(inventory, char_data, skill_data);
        int rank_sum     = fairy_sum + monster_sum;

        // 등급수에 따른 최대 레벨 산정 
        int max_level               = char_data.GetMaxLevelFromCharacterRankValueCount(rank_sum, prop.type);
        CharacterLevelProperties max_levelprop = char_data.GetLevelProperties(prop, max_level);

        // 캐릭터 레벨에 따른 최대 공격력   
        characterMaxAttackPower.SetText("/" + max_levelprop.attackPower.ToString());
        
        // 캐릭터 레벨에 따른 최대 점수 
        characterMaxScore.SetText("/" + max_levelprop.baseScore.ToString());
        
        // 스킬 
        var skill_prop              = skill_data.GetProperties(prop.skillId);

        // The leader ability group starts hidden; only a visual-rank-4 duplicate shows it, after
        // the rank-up animation.
        this.leaderAbilityNameText.transform.parent.gameObject.SetActive(false);

        
        resultProgress.SetActive(true);
        characterDescText.SetActive(true);


        progress_pre_value      = (float)preSkillXp;
        progress_cur_value      = (float)skillXp;
        progress_max_value      =  100;
        
        isSkillRankUp           = false;

        resultProgress.value    = (progress_pre_value / progress_max_value) * 100;


        int cur_skill_visual    = skill_data.GetVisualRank(prop.skillId, skillLv);
        currentVisualRank = cur_skill_visual;

        // Grade arrays are indexed by visual rank minus one, so rank 2 reads index 1; TickProgress
        // sets these grades again at the end.
        cardInfo.SetGrade(prop.scoreGrades[cur_skill_visual - 1], cardInfo.scoreGradeSprite);
        cardInfo.SetGrade(prop.powerGrades[cur_skill_visual - 1], cardInfo.attackPowerGradeSprite);

        // The card is initialised at the pre-draw visual rank and level so the change to skillLv
        // can be animated later.
        int pre_skill_visual    = skill_data.GetVisualRank(prop.skillId, preSkillLv);

        int max_rank_lv         = GetVisualSkillMaxRankLevel(prop.skillId, pre_skill_visual);

        cardInfo.Initialize(
            characterId: characterId, 
            rarity: pre_skill_visual, 
            charDto: char_dto, 
            skillId: skill_prop.Id);

        cardInfo.SetSkillText(
            local_data: GameData.Instance.Localization,
            skilldata: skill_data,
            charprop: prop,
            skillprop: skill_prop,
            maxlevel: max_rank_lv,
            cur_level: preSkillLv);
        
        // The skill title and description stay hidden until TickProgress reveals them.
        cardInfo.skillTitleText.transform.parent.gameObject.SetActive(false);
        cardInfo.skillDescText.SetActive(false);


        // 신규 캐릭터 획득  
        if (isNew == true)
        {
            // A new character has no XP progress to show, so the bar and its icon are hidden.
            resultProgress.SetActive(false);
            progressIcon.gameObject.SetActive(false);

            // 캐릭터 이름 
            characterName.SetText(char_str);
            
            ingredientName.SetText(ingredient_str);
            
            // 캐릭터 Desc_Hint
            if (is_rare == true) {
                // Japanese uses the RareJa texture and every other language uses RareEn.
                if (GameData.Instance.currentLanguage == eLanguages.ja) {
                    RareSprite.textureInfo = RareJa;  
                } else {
                    RareSprite.textureInfo = RareEn;  
                }
                RareSprite.transform.parent.gameObject.SetActive(true);
                RareSprite.transform.parent.animation.Play();
                AudioUtils.FireCustomEvent("GachaGetNewRare");
                // For a rare character the banner takes the place of the hint bubble, so the text
                // is cleared and hidden.
                characterDescText.SetText(string.Empty, UITextIcon.eHintBubble.WHITE_BUBBLE);
                characterDescText.SetActive(false);
            } else {
                // NEW_CARD_ALERT is used as a format string with the character name at {0}.
                characterDescText.SetText(string.Format(loc.Get(eLocalizationId.NEW_CARD_ALERT), char_str), UITextIcon.eHintBubble.WHITE_BUBBLE);
                AudioUtils.FireCustomEvent("GachaGetNewNormal");
            }
        }
        else
        {
            bool is_skill_lvup = (preSkillLv != skillLv);
            int pre_skill_rank = skill_data.GetVisualRank(prop.skillId, preSkillLv);

            
            // For example, if preSkillLv maps to visual rank 1 and skillLv to rank 2, this is a
            // rank-up; two levels inside the same rank are not.
            isSkillRankUp = (pre_skill_rank 
                !=cur_skill_visual);
            
            
            // 중복 획득
            if (cur_skill_visual == 4)
            {
                this.leaderAbilityNameText.transform.parent.gameObject.SetActive(true);

                // Name , Description 
                UICharacterCardInfo.GetLeaderAbilityNameAndDescription(
                    prop,
                    out this.stringAbilityName,
                    out this.stringAbilityDesc);
                
                leaderAbilityNameText.SetText(this.stringAbilityName);
                leaderAbilityReqText.SetText(this.stringAbilityDesc);

                this.leaderAbilityNameText.transform.parent.gameObject.SetActive(false);
            }
            else if (isSkillRankUp)
            {
                // Same pattern: the description for the new skill level is set now and revealed
                // later by TickSkillUpUpdate.
                cardInfo.skillDescText.SetActive(true);
                cardInfo.skillDescText.SetText(skill_data.GetAltDesc(skill_prop, skillLv), UITextIcon.eHintBubble.WHITE_BUBBLE);
                cardInfo.skillDescText.SetActive(false);
            }

            rankUpReqText.SetActive(false);

            // 캐릭터 이름 
            string prev_char_str = string.Empty;
            string prev_ingredient_str = string.Empty;
            // Names start at the pre-draw level; on rank-up TickSkillUpUpdate swaps in the names
            // for skillLv.
            loc.Get(characterId, preSkillLv, ref prev_char_str, ref prev_ingredient_str);

            characterName.SetText(prev_char_str);
            
            // 재료 이름 
            ingredientName.SetText(prev_ingredient_str);

            // Three outcomes, each with its own sound: a rank-up shows the previous name, a
            // level-up within a rank shows the rank-up notice, and no level change shows the
            // description plus the level word.
            if (is_skill_lvup == true)
            {
                if (isSkillRankUp == true) characterDescText.SetText(prev_char_str, UITextIcon.eHintBubble.WHITE_BUBBLE);
                else characterDescText.SetText(loc.Get(eLocalizationId.MISC_NEW_SKILL_RANK_UP), UITextIcon.eHintBubble.WHITE_BUBBLE);

                AudioUtils.FireCustomEvent("GachaGetSkillRankUp");
            }
            else
            {
                characterDescText.SetText(loc.Get(eLocalizationId.GACHA_GET_DESC_MC_001) + " " + loc.Get(eLocalizationId.TILTLE_WORD_LEVEL), UITextIcon.eHintBubble.WHITE_BUBBLE);
                AudioUtils.FireCustomEvent("GachaGetSkillLvUp");
            }
        }               
    }
    /// <summary>
    /// Returns the highest skill level inside the given visual rank, used as the "max" in the
    /// card's skill text.
    /// </summary>
    private int GetVisualSkillMaxRankLevel(eSkillId skillId, int displayRank)
    {
        SkillProperties skill_prop = GameData.Instance.SkillData.GetProperties(skillId);
        return GameData.Instance.SkillData.GetMaxLevelForVisualRank(skill_prop.Id, displayRank);
    }
    
    /// <summary>
    /// New draws show the skill description, hide the bar and wait briefly. Duplicates fill the bar
    /// and, if the level changed, run the glow, skill text update, pop animation and
    /// TickSkillUpUpdate. Both paths end with the final percent, the optional max-level ability
    /// box, the OK transition and the final grades.
    /// </summary>
    IEnumerator TickProgress()
    {
        UITextMeshShadow progressText = resultProgress.text;
        progressText.SetText(string.Format("{0}%", (int)progress_pre_value));

        const float duration    = 0.40f;
        
        var loc = GameData.Instance.Localization;

        string charName = string.Empty;
        string ingredient_str = string.Empty;
        // Names for the new skill level, handed to TickSkillUpUpdate to replace the pre-draw names
        // on rank-up.
        loc.Get(characterId, skillLv, ref charName, ref ingredient_str);

        CharacterProperties char_prop = GameData.Instance.CharacterData.GetProperties(characterId);
        cardInfo.scoreHint.Initialize(UICharacterBubbleHint.eBubbleAnchor.MIDDLE, UICharacterBubbleHint.eHelpColor.ORANGE, loc.Get(eLocalizationId.MISC_CHARACTER_SCORE));
        cardInfo.attackPowerHint.Initialize(UICharacterBubbleHint.eBubbleAnchor.MIDDLE, UICharacterBubbleHint.eHelpColor.ORANGE, loc.Get(eLocalizationId.MISC_CHARACTER_ATK));

        // Skill Setting
        SkillProperties skill_prop = GameData.Instance.SkillData.GetProperties(char_prop.skillId);
        // The skill text first shows preSkillLv within its rank's max; it is redrawn for skillLv
        // once the level change is shown.
        int displayRank = GameData.Instance.SkillData.GetVisualRank(skill_prop, preSkillLv);
        int max_rank_lv = GetVisualSkillMaxRankLevel(char_prop.skillId, displayRank);

        cardInfo.skillTitleText.transform.parent.gameObject.SetActive(true);

        cardInfo.SetSkillText(
            local_data: GameData.Instance.Localization, 
            skilldata: GameData.Instance.SkillData,
            charprop: char_prop,
            skillprop: skill_prop, 
            maxlevel: max_rank_lv, 
            cur_level: preSkillLv);
        if (isNew) {
            if (is_rare == true) {
                characterDescText.SetActive(false);
            }

            cardInfo.skillDescText.SetActive(true);
            resultProgress.SetActive(false);
            yield return new WaitForSeconds(duration);
        } else {
            // Yielding StartCoroutine waits until the bar fill coroutine has finished.
            yield return StartCoroutine(TickInitProgressBarUpdate(duration, progressText));
            
            if ( preSkillLv != skillLv ) {
                if ( gachaCharacter == null 
                     || gachaCharacter.OwnerUI.SkipBallAnim == false) {
                    ObjectPool.Instance.SpawnObject (this.glowVfx, this.transform.position , null, "Gui");
                }
                if ( gachaCharacter == null 
                     || gachaCharacter.OwnerUI.SkipBallAnim == false) {
                    yield return new WaitForSeconds (0.7f);
                }

                // Recomputes the rank and max level for skillLv so the skill text jumps to the new
                // level before the pop animation.
                displayRank = GameData.Instance.SkillData.GetVisualRank(skill_prop, skillLv);
                max_rank_lv = GetVisualSkillMaxRankLevel(char_prop.skillId, displayRank);
                cardInfo.SetSkillText(
                    local_data: GameData.Instance.Localization, 
                    skilldata: GameData.Instance.SkillData,
                    charprop: char_prop,
                    skillprop: skill_prop, 
                    maxlevel: max_rank_lv, 
                    cur_level: skillLv);

                if ( gachaCharacter == null 
                     || gachaCharacter.OwnerUI.SkipBallAnim == false) {
                    yield return StartCoroutine(ShowUpdateSkillData());
                }

                yield return StartCoroutine(TickSkillUpUpdate(duration, progressText, charName, ingredient_str));
            }
        }
        
        // The text ends on skillXp percent whichever branch ran.
        progressText.SetText(string.Format("{0}%", (int)progress_cur_value));
        
        if ( gachaCharacter == null 
             || gachaCharacter.OwnerUI.SkipBallAnim == false) {
            yield return new WaitForSeconds(0.25f);
        }
        // Max Level 
        if ( skillLv == GameDefinitions.DEF_MAX_SKILL_LEVEL
             && this.stringAbilityName != string.Empty
             && this.stringAbilityDesc != string.Empty) {
            string title_str = loc.Get(eLocalizationId.TITLE_WORD_EFFECT);
            string desc_str = this.stringAbilityName + '\n' + this.stringAbilityDesc;
            UIMessageBox msg_box = UIMessageBox.Open(title_str, desc_str, false, null, null, null);
            if (msg_box != null) {
                msg_box.btnClose.SetActive(false);
            }
            while ( msg_box != null ) {
                yield return null;
            }
        }

        okTransition.SetState(UITransition.State.transitionIn);
        // The grades are recomputed for skillLv so the card ends on its post-draw grades.
        int cur_skill_visual_rank = GameData.Instance.SkillData.GetVisualRank(char_prop.skillId, skillLv);
        cardInfo.SetGrade(char_prop.scoreGrades[cur_skill_visual_rank-1], cardInfo.scoreGradeSprite);
        cardInfo.SetGrade(char_prop.powerGrades[cur_skill_visual_rank-1], cardInfo.attackPowerGradeSprite);
        if (gachaCharacter != null
            && gachaCharacter.OwnerUI.SkipBallAnim == true) 
            okTransition.RecomputeSpeed(SkipDuration);

    }

    /// <summary>
    /// Moves the bar from the pre-draw XP toward 100 when the level changed, or toward skillXp
    /// otherwise. For example, pre 40, cur 70 and v 0.5 give (20 + 35) / 100 * 100 = 55. Because t
    /// is raised before v is clamped, the last frame always lands on v = 1.
    /// </summary>
    IEnumerator TickInitProgressBarUpdate(float duration, UITextMeshShadow progressText) {
        float t = 0;

        while ( t <= duration) {
            t += Time.deltaTime;
            // Pushing t past duration gives v = 1 and ends the loop after this single frame.
            if (gachaCharacter != null
                && gachaCharacter.OwnerUI.SkipBallAnim == true) 
                t = duration + SkipDuration;
            
            float v = Mathf.Clamp01(t/duration);

            cardInfo.skillDescText.SetActive(false);
            
            if ( preSkillLv != skillLv ) {
                resultProgress.value = ((progress_pre_value * (1-v)) 
                                        + (progress_max_value * v))/progress_max_value*100;
            } else {
                resultProgress.value = ((progress_pre_value * (1-v)) 
                                        + (progress_cur_value * v))/progress_max_value*100;
            }

            progressText.SetText(string.Format("{0}%", (int)resultProgress.value));
            
            yield return null;
        }
    }

    /// <summary>
    /// Pops the skill level (and the skill name on rank-up) to 1.5× scale at a target position over
    /// 0.1 s. It holds for 1 s, or about one frame when skipping, then animates back.
    /// </summary>
    IEnumerator ShowUpdateSkillData() {

        float time        = 0;
        float duration    = 0.1f;

        Vector3 scaleUp = new Vector3(1.5f, 1.5f, 1);

        Transform skillNameTr = cardInfo.skillNameText.transform;
        Transform skillLevelTr = cardInfo.skillCurrentLevelText.transform.parent;

        Vector3 skillNamePos = skillNameTr.localPosition;
        Vector3 skillLevelPos = skillLevelTr.localPosition;

        Vector3 skillNameTargetPos = skillNamePos;
        Vector3 skillLevelTargetPos = skillLevelPos;

        // Centres the name horizontally; for example, a parent x of -200 and a text width of 100
        // give (400 - 100) / 2 = 150. Both targets are also shifted by -10 on z.
        skillNameTargetPos.x = (Mathf.Abs(skillNameTr.parent.localPosition.x) * 2 - cardInfo.skillNameText.GetSize().x) / 2;
        skillNameTargetPos.z -= 10;

        // Sets the level group's x to the negative of its parent's x and raises it by 100.
        skillLevelTargetPos.x = -skillLevelTr.parent.localPosition.x;
        skillLevelTargetPos.y += 100;
        skillLevelTargetPos.z -= 10;

        
        yield return StartCoroutine(ShowUpdateSkillDataScale( skillNameTr, skillLevelTr, 
                                                        skillNamePos, skillNameTargetPos,
                                                        skillLevelPos, skillLevelTargetPos,
                                                        Vector3.one, scaleUp, duration));

        float waitTime = 1.0f;

        while (time < waitTime) {
            yield return null;
            time += Time.deltaTime;
            if (gachaCharacter != null
                && gachaCharacter.OwnerUI.SkipBallAnim == true) 
                time += waitTime;
        }
        
        yield return StartCoroutine(ShowUpdateSkillDataScale( skillNameTr, skillLevelTr, 
                                                              skillNameTargetPos, skillNamePos,
                                                              skillLevelTargetPos, skillLevelPos,
                                                              scaleUp, Vector3.one, duration));
    }


    /// <summary>
    /// Lerps scale and position from source to destination, moving the name only when isSkillRankUp
    /// is true. Time advances after the yield, so the first frame sits at the source values. The
    /// values are then snapped to the destination because the loop never reaches a factor of 1.
    /// </summary>
    IEnumerator ShowUpdateSkillDataScale(Transform skillName, Transform skillLevel, 
                                         Vector3 nameSrcPos, Vector3 nameDstPos,
                                         Vector3 levelSrcPos, Vector3 levelDstPos,
                                         Vector3 srcScale, Vector3 dstScale, float duration)
    {
        float time = 0;


        while (time < duration)
        {
            float valueScale = time / duration;
            skillLevel.localScale = Vector3.Lerp(srcScale, dstScale, valueScale);
            skillLevel.localPosition = Vector3.Lerp(levelSrcPos, levelDstPos, valueScale);

            if (isSkillRankUp)
            {
                skillName.localScale = Vector3.Lerp(srcScale, dstScale, valueScale);
                skillName.localPosition = Vector3.Lerp(nameSrcPos, nameDstPos, valueScale);
            }

            yield return null;
            time+= Time.deltaTime;
            if (gachaCharacter != null
                && gachaCharacter.OwnerUI.SkipBallAnim == true) 
                time+= duration;
        }

        skillLevel.localScale = dstScale;
        skillLevel.localPosition = levelDstPos;

        if (isSkillRankUp)
        {
            skillName.localScale = dstScale;
            skillName.localPosition = nameDstPos;
        }
    }
    
    /// <summary>
    /// Starts the bar refill without waiting for it. After a quarter of duration (0.1 s for 0.4) it
    /// plays the cover effect and sound, and after another quarter it shows either the rank-up
    /// reveal or the level-up icon state.
    /// </summary>
    IEnumerator TickSkillUpUpdate(float duration, UITextMeshShadow progressText, 
                                  string charName, string ingredient_str) {
        StartCoroutine(TickSkillUpProgressBarUpdate(duration, progressText));

        if ( gachaCharacter == null
             || gachaCharacter.OwnerUI.SkipBallAnim == false) {
            yield return new WaitForSeconds(duration/4);
        }

        ObjectPool.Instance.SpawnObject (this.coverVfx, this.getDescIcon.transform.position , null, "Gui");
        AudioUtils.FireCustomEvent("MPSkillComboLevelUp");

        if ( gachaCharacter == null
             || gachaCharacter.OwnerUI.SkipBallAnim == false) {
            yield return new WaitForSeconds(duration/4);
        }

        if (isSkillRankUp) {
            if (gachaCharacter != null) {
                // The flying ball takes the new rank, followed by a fixed 1 s wait that skipping
                // does not shorten.
                gachaCharacter.ChangeVisualRank(this.currentVisualRank);
            }
            yield return new WaitForSeconds(1.0f);
            // Icon states: a rank-up uses 4 for Japanese and 2 otherwise; a level-up without rank
            // change uses 5 and 3.
            if (GameData.Instance.currentLanguage == eLanguages.ja) {
                getDescIcon.SetState(4);
            } else {
                getDescIcon.SetState(2);
            }
            
            characterName.SetText(charName);

            ingredientName.SetText(ingredient_str);
            
            // At visual rank 4 the leader ability replaces the whole card; lower ranks reveal the
            // new skill description instead.
            if (currentVisualRank == 4) {

                this.leaderAbilityNameText.transform.parent.gameObject.SetActive(true);
                
                leaderAbilityNameText.SetText(stringAbilityName);
                leaderAbilityReqText.SetText(stringAbilityDesc);

                // hide basic character card info
                cardInfo.SetActive(false);
            } else {
                cardInfo.skillDescText.SetActive(true);
            }
            resultProgress.SetActive(false);
        } else {
            if (GameData.Instance.currentLanguage == eLanguages.ja) {
                getDescIcon.SetState(5);
            } else {
                getDescIcon.SetState(3);
            }
        }
    }

    
    /// <summary>
    /// After a level-up the bar refills from 0 to skillXp; for example, skillXp 30 at v 0.5 shows
    /// 15. On rank-up, blend = |0.5 - v| * 2 fades the ingredient name from 1 down to 0 at the
    /// midpoint and back up to 1.
    /// </summary>
    IEnumerator TickSkillUpProgressBarUpdate(float duration, UITextMeshShadow progressText)
    {
        
        float t = 0;

        while ( t <= duration) {
            t += Time.deltaTime;
            if (gachaCharacter != null
                && gachaCharacter.OwnerUI.SkipBallAnim == true) 
                t = duration + SkipDuration; 
            
            float v = Mathf.Clamp01(t/duration);


            resultProgress.value = (progress_cur_value * v)/progress_max_value*100;
            progressText.SetText(string.Format("{0}%", (int)resultProgress.value));

            float blend = Mathf.Clamp01(Mathf.Abs((0.5f - v) * 2));
            if(isSkillRankUp) {
                ingredientName.SetAlpha(blend);
            }

            yield return null;
        }
    }

  
    void OnBtnCloseClick(UIButton btn)
    {
        // Closing the panel fires OnPopped, which removes this handler.
        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_GACHA_RESULT, eGUI_Control.GUI_NORMAL, true);    
    }
}

/*
 * Fills a character detail card from CharacterProperties and the player's CharacterDto: level,
 * score and attack as current over max, grade sprites, skill level and description, name and icon,
 * and the leader ability row. The long Initialize overload runs these steps in order. It first
 * creates the three help hints through LoadHelpHint when they are unassigned. It then calls
 * SetGrade, SetLevelText, SetScoreText, SetAttackPowerText, SetSkillText and SetCharacterInfo.
 * SetSkillText overwrites the skillLv and displayRank fields, so the local displayRank value, not
 * the field, decides the character info and whether the leader ability is locked. Static helpers
 * let other screens attach help hints to title labels and read leader ability text.
 */
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using UnityEngine;

public class UICharacterCardInfo : UIEntity
{
    public UICharacterIcon             icon;
    public ex3DSprite                  ribbon;
    public UITextMeshShadow             charNameText;
    public UITextMeshShadow             charIngredientText;
    public UITextMeshShadow             charDescText;
    public UITextMeshShadow             currentLevelText;
    public UITextMeshShadow             maxLevelText;
    public UITextMeshShadow             currentScoreText;
    public UITextMeshShadow             maxScoreText;
    public UITextMeshShadow             currentAttackText;
    public UITextMeshShadow             maxAttackText;

    public UITextIcon                   titleScoreText;
    public UITextIcon                   titleAttackPowerText;
    public UITextMeshShadow             titleAttackGradeText;

    public UITextIcon                   skillTitleText;
    public UITextMeshShadow             skillNameText;
    public UITextMeshShadow             skillCurrentLevelText;
    public UITextMeshShadow             skillMaxLevelText;
    public UITextMeshShadow             skillLevelTitleText;
    public UITextIcon                   skillDescText;

    public UITextMeshShadow             skillText;

    public UITextIcon                   leaderAbilityTitleText;
    public UITextIcon                   leaderAbilityNameText;
    public UITextIcon                   leaderAbilityDescText;
    public UITextMeshShadow             leaderAbilityLockText;

    public ex3DSprite                   scoreGradeSprite;
    public ex3DSprite                   attackPowerGradeSprite;

    public ex3DSprite                   skillTextBg;
    public ex3DSprite                   leaderAbilityLockSprite;

    public UICharacterBubbleHint        scoreHint;
    public UICharacterBubbleHint        attackPowerHint;
    public UICharacterBubbleHint        attackGradeHint;

    /// <summary>
    /// Indexed by grade minus one in SetGrade.
    /// </summary>
    public exTextureInfo[]              gradeTextureArray;

    private eCharacterId                characterId;
    private int                         skillLv;
    private eSkillId                    skillId;
    private bool                        isFromGachaList;
    private int                         displayRank;
    private eElementTypeId              eleType;

    /// <summary>
    /// Name size used when the name fits. A wider name drops to half of this plus 10.
    /// </summary>
    public float                        charNameTextSize = 80f;

    /// <summary>
    /// Sets the label and, when a hint is given, attaches that hint's help bubble beside the label.
    /// The next two helpers do the same for attack and grade.
    /// </summary>
    public static void SetTitleScoreText(UITextMeshShadow titleScore, UICharacterBubbleHint hint)
    {
        var localization = GameData.Instance.Localization;

        titleScore.SetText(localization.Get(eLocalizationId.MSG_BASIC_SCORE));

        if (hint != null)
            hint.SetBubble(localization.Get(eLocalizationId.MSG_HELP_BASIC_SCORE), titleScore);
    }

    public static void SetTitleAttackPowerText(UITextMeshShadow titleAttackPower, UICharacterBubbleHint hint)
    {
        var localization = GameData.Instance.Localization;

        titleAttackPower.SetText(localization.Get(eLocalizationId.MSG_BASSIC_ATTACK));

        if (hint != null)
            hint.SetBubble(localization.Get(eLocalizationId.MSG_HELP_BASIC_ATTACK), titleAttackPower);
    }

    public static void SetTitleGradeText(UITextMeshShadow titleGrade, UICharacterBubbleHint hint)
    {
        var localization = GameData.Instance.Localization;

        titleGrade.SetText(localization.Get(eLocalizationId.MSG_BASIC_GRADE));

        if (hint != null)
            hint.SetBubble(localization.Get(eLocalizationId.MSG_HELP_CHARACTER_GRADE), titleGrade);
    }

    /// <summary>
    /// Returns before touching the title when hint is null, so the title keeps its earlier text.
    /// Otherwise the title is set from its localization id.
    /// </summary>
    public static void SetTitleHint(UITextMeshShadow title, eLocalizationId titleLocId, UICharacterBubbleHint hint, eLocalizationId hintLocId)
    {
        if (hint == null)
            return;

        var localization = GameData.Instance.Localization;

        title.SetText(titleLocId);
        hint.SetBubble(localization.Get(hintLocId), title);
    }

    /// <summary>
    /// Spawns the help hint prefab from the pool and returns null if the prefab has no
    /// UICharacterBubbleHint. The hint root gets unit scale, and the localScale argument goes to
    /// the icon only. The anchor is chosen here, so callers can go straight to SetBubble.
    /// </summary>
    public static UICharacterBubbleHint LoadHelpHint(Transform parent, Vector3 localPosition, Vector3 localScale, UICharacterBubbleHint.eBubbleAnchor bubbleAnchor = UICharacterBubbleHint.eBubbleAnchor.MIDDLE, UICharacterBubbleHint.eHelpColor helpColor = UICharacterBubbleHint.eHelpColor.ORANGE)
    {
        // from pool
        var hintObj = ObjectPool.Instance.SpawnObject(Resources.Load<UICharacterBubbleHint>("UI/HelpBubbleHint").gameObject, Vector3.zero);
        var hint = hintObj.GetComponent<UICharacterBubbleHint>();

        if (hint == null)
            return null;

        hint.transform.parent           = parent;
        hint.transform.localPosition    = localPosition;
        hint.transform.localScale       = Vector3.one;
        hint.SetBubbleAnchor(bubbleAnchor);
        hint.SetHelpColor(helpColor);
        hint.helpIcon.transform.localScale = localScale;

        return hint;
    }

    /// <summary>
    /// Reads the leader skill at the maximum skill level. Param 0 names the ability and param 1
    /// picks the description in bands of five. Both outputs stay empty when the character has no
    /// leader skill or its properties are missing.
    /// </summary>
    public static void GetLeaderAbilityNameAndDescription(CharacterProperties char_prop, out string name, out string desc)
    {
        name = string.Empty;
        desc = string.Empty;

        var leader_skill_id = char_prop.leaderSkillId;
        var skill_prop = GameData.Instance.SkillData.GetProperties(leader_skill_id);
        var skill_level_prop = GameData.Instance.SkillData.GetLevelProperties(leader_skill_id, (int)GameDefinitions.DEF_MAX_SKILL_LEVEL);

        // if character has leader skill
        if (leader_skill_id != eSkillId.NULL && skill_prop != null)
        {
            name = GameData.Instance.Localization.Get("MSG_NAME_" + skill_level_prop.Params[0].Value);
            int value = int.Parse(skill_level_prop.Params[1].Value);
            // Integer division truncates toward zero: values 1 to 5 give rank 0, 6 to 10 give rank
            // 1, and 0 gives -1 / 5 = 0.
            int rank = (value - 1) / 5; // every rank is 5

            // Lower values, such as -10 giving -11 / 5 = -2, clamp to rank 0.
            if (rank < 0) rank = 0;

            // Ranks 0 to 3 map to GRADE_5 down to GRADE_2. Rank 4 and above, meaning values from
            // 21, keep GRADE_1.
            eLocalizationId desc_loc = eLocalizationId.MSG_DESC_GRADE_1;
            switch (rank)
            {
                case 0: desc_loc = eLocalizationId.MSG_DESC_GRADE_5; break;
                case 1: desc_loc = eLocalizationId.MSG_DESC_GRADE_4; break;
                case 2: desc_loc = eLocalizationId.MSG_DESC_GRADE_3; break;
                case 3: desc_loc = eLocalizationId.MSG_DESC_GRADE_2; break;
            }

            // The chosen description is filled with the ability name as its argument.
            desc = GameData.Instance.Localization.GetWithArgs(desc_loc, new object[] { name });
        }
    }

    /// <summary>
    /// Only records the ids, the rarity and the skill level (1 when there is no DTO), and touches
    /// no display element.
    /// </summary>
    public void Initialize(eCharacterId characterId, int rarity, CharacterDto charDto, eSkillId skillId)
    {
        this.characterId = characterId;
        this.displayRank = rarity;

        this.skillLv = 1;
        if (charDto != null)
        {
            this.skillLv = charDto.SkillLevel;
        }

        this.skillId = skillId;
    }

    // Save character id to local variable
    public void Initialize(eCharacterId characterId, int displayRank, CharacterDto charDto, int max_lv, CharacterProperties char_prop, UICollection_CharacterItem.eCollectionStat collectionStat = UICollection_CharacterItem.eCollectionStat.AVAILABLE, bool isFromGachaList = false)
    {
        // charDto may be null, giving level 1 and skill level 1. levelProps is indexed directly by
        // lv and max_lv, and the grade arrays by displayRank minus one, so displayRank must be at
        // least 1.
        this.characterId = characterId;
        this.isFromGachaList = isFromGachaList;

        Localization loc = GameData.Instance.Localization;
        SkillData skillData = GameData.Instance.SkillData;

        // score title
        titleScoreText.SetText(loc.Get(eLocalizationId.MSG_BASIC_SCORE), UITextIcon.eHintBubble.WHITE_BUBBLE);

        // This z of -5 is shared by all three hints loaded below.
        var locVec = Vector3.zero;
        locVec.z = -5f;
        // Hints are created only when unassigned, so repeated calls reuse the same ones.
        if (scoreHint == null)
        {
            scoreHint = LoadHelpHint(titleScoreText.transform.parent, locVec, Vector3.one, 
                                     UICharacterBubbleHint.eBubbleAnchor.MIDDLE, UICharacterBubbleHint.eHelpColor.ORANGE);
        }

        if (scoreHint != null)
            scoreHint.SetBubble(loc.Get(eLocalizationId.MSG_HELP_BASIC_SCORE), titleScoreText);

        // attack title
        titleAttackPowerText.SetText(loc.Get(eLocalizationId.MSG_BASSIC_ATTACK), UITextIcon.eHintBubble.WHITE_BUBBLE);

        if (attackPowerHint == null)
        {
            attackPowerHint = LoadHelpHint(titleAttackPowerText.transform.parent, locVec, Vector3.one, 
                                           UICharacterBubbleHint.eBubbleAnchor.RIGHT, UICharacterBubbleHint.eHelpColor.ORANGE);
        }

        if (attackPowerHint != null)
            attackPowerHint.SetBubble(loc.Get(eLocalizationId.MSG_HELP_BASIC_ATTACK), titleAttackPowerText);

        // attack grade title
        if (attackGradeHint == null)
        {
            attackGradeHint = LoadHelpHint(titleAttackGradeText.transform.parent, locVec, Vector3.one, 
                                           UICharacterBubbleHint.eBubbleAnchor.MIDDLE, UICharacterBubbleHint.eHelpColor.ORANGE);
        }

        if (attackGradeHint != null)
        {
            // setlabel in advance, calculate text's width for helper's position
            titleAttackGradeText.SetLabelFromLocId();

            attackGradeHint.SetBubble(loc.Get(eLocalizationId.MSG_HELP_CHARACTER_GRADE), titleAttackGradeText);
        }


        // The ribbon tint follows the character's element type.
        this.eleType = char_prop.elementType;
        Color color = ElementColor.GetElementColor(eleType);
        ribbon.color = color;

        int lv = 1;
        skillLv = 1;
        if (charDto != null)
        {
            lv = charDto.Level;
            skillLv = charDto.SkillLevel;
        }

        // The visual rank reached at the current skill level. It is used only when isFromGachaList
        // replaces the given rank with it.
        int maxVisualRank = skillData.GetVisualRank(char_prop.skillId, skillLv);
        if (isFromGachaList)
        {
            // Force to MAX VisualRank because isFromGachaList flag is used for only Sakura now.
            displayRank = maxVisualRank;
        }
        this.displayRank = displayRank;

        // displayRank 1 reads index 0 of both grade arrays.
        SetGrade(char_prop.scoreGrades[displayRank - 1], scoreGradeSprite);
        SetGrade(char_prop.powerGrades[displayRank - 1], attackPowerGradeSprite);

        SetLevelText(lv, max_lv);

        // Indexed by the level itself, so levelProps needs entries up to max_lv.
        var lv_prop     = char_prop.levelProps[lv];
        var max_lv_prop = char_prop.levelProps[max_lv];
        SetScoreText(lv_prop.baseScore, max_lv_prop.baseScore);
        SetAttackPowerText(lv_prop.attackPower, max_lv_prop.attackPower);

        charDescText.SetText(loc.Get(char_prop.desc));

        skillId = char_prop.skillId;
        var skill_prop = skillData.GetProperties(skillId);

        // handle skill data
        int max_rank_lv = skillData.GetMaxLevelForVisualRank(skill_prop.Id, displayRank);
        // The shown skill level is capped at the highest level for the displayed rank. For
        // example, skill level 8 with a cap of 5 shows 5. This capped value also drives
        // SetSkillText and the name lookup.
        int display_skill_lv = skillLv;
        if (display_skill_lv > max_rank_lv) display_skill_lv = max_rank_lv;

        // After this call the displayRank field holds the visual rank for display_skill_lv, while
        // the local displayRank used below still holds the earlier value.
        SetSkillText(loc, skillData, char_prop, skill_prop, max_rank_lv, display_skill_lv);

        // char info
        SetCharacterInfo(display_skill_lv, displayRank, collectionStat);

        // Leader
        // leader skill title (LEADER ABILITY:)
        var leader_ability_title = loc.Get(eLocalizationId.MSG_LEADER_ABILITY_TITLE);
        leaderAbilityTitleText.SetText(leader_ability_title + ": ", UITextIcon.eHintBubble.WHITE_BUBBLE);

        var pos = leaderAbilityTitleText.transform.parent.localPosition;
        var centerX = pos.x;
        // Ranks below 4 show the title with a lock sprite instead of the ability name and
        // description.
        if (displayRank < 4)
        {
            // locked
            leaderAbilityTitleText.transform.localPosition = new Vector3(0, 0, -1f);

            var leaderAbilityTitleSize = leaderAbilityTitleText.GetSize();

            // locked sprite should rendered after leader ability title
            var lockSpritePos = leaderAbilityLockSprite.transform.localPosition;
            Debug.Log("size1.x: " + leaderAbilityTitleSize.x);
            // The lock sprite sits 20 units after the title's measured width.
            lockSpritePos.x = leaderAbilityTitleSize.x + 20;
            leaderAbilityLockSprite.transform.localPosition = lockSpritePos;

            // calculate with lock sprite width 
            float totalWidth = leaderAbilityTitleSize.x + 20 + leaderAbilityLockSprite.width;
            // Centers the title, the gap and the lock together. For example, a title 300 wide and
            // a lock 60 wide give 380 and an x of -190.
            centerX = -totalWidth / 2;

            // activate lock text
            leaderAbilityLockText.transform.parent.gameObject.SetActive(true);

            // deactive leader ability name text
            leaderAbilityNameText.SetActive(false);
            leaderAbilityDescText.SetActive(false);
        }
        else
        {            
            // deactivate lock text
            leaderAbilityLockText.transform.parent.gameObject.SetActive(false);

            leaderAbilityNameText.SetActive(true);
            leaderAbilityDescText.SetActive(true);

            leaderAbilityTitleText.transform.localPosition = new Vector3(0, 0, -1f);
            // The name starts a fixed 350 right of the title, whatever the title's width.
            leaderAbilityNameText.transform.localPosition = new Vector3(leaderAbilityTitleText.transform.localPosition.x + 350, 0, -1f); // old size = 300, enemy name separate to 2 lines

            // display leader ability name
            string leaderAbilityName = string.Empty;
            string leaderAbilityDesc = string.Empty;

            // get leader ability name and description
            GetLeaderAbilityNameAndDescription(char_prop, out leaderAbilityName, out leaderAbilityDesc);

            leaderAbilityNameText.SetText(leaderAbilityName, UITextIcon.eHintBubble.WHITE_BUBBLE);
            leaderAbilityDescText.SetText(leaderAbilityDesc, UITextIcon.eHintBubble.WHITE_BUBBLE);

            // calculate leader ability text posistion
            var leaderAbilityTitleSize = leaderAbilityTitleText.GetSize();
            var leaderAbilityNameSize = leaderAbilityNameText.GetSize();
            float padding = 20;
            // Centering uses only the title and name widths; the description width is not counted.
            float totalWidth = leaderAbilityTitleSize.x + leaderAbilityNameSize.x + padding;

            centerX = -totalWidth / 2;
        }

        // update leader text position (in order to center)
        // NOTE: change in position has to be reflected here
        if (pos.x != centerX)
        {
            // Moves the parent, so the title, lock and name shift together. It is written only
            // when the x differs.
            pos.x = centerX;
            leaderAbilityTitleText.transform.parent.localPosition = pos;
        }
    }

    // separate text width < icon width case by case
    private void SetTextCharacterSize(int current, UITextMeshShadow currentText, UITextMeshShadow maxText, bool isLevel = false)
    {
        // Shrinks fonts by value size. Up to 9 keeps 100 and leaves the max text size alone. From
        // 10 to 99 it uses 80, or 70 with max 34 for levels. Above 99 it uses 60 with max 38, or
        // 24 for levels. When maxText is not set here it keeps its earlier size.
        float charSize = 100f;
        float maxCharSize = 44f;

        if (current > 99)
        {
            charSize = 60f;
            maxCharSize = 38f;
            if (isLevel) maxCharSize = 24f;
            maxText.SetCharacterSize(maxCharSize);
        }
        else if (current > 9)
        {
            if (isLevel)
            {
                charSize = 70f;
                maxCharSize = 34f;
                maxText.SetCharacterSize(maxCharSize);
            }
            else
            {
                charSize = 80f;
            }
        }

        currentText.SetCharacterSize(charSize);
    }

    public void SetLevelText(int lv, int max_lv)
    {
        SetTextCharacterSize(lv, currentLevelText, maxLevelText, true);

        string maxText = string.Empty;

        var pos = currentLevelText.transform.localPosition;
        // With a positive max, the current level is set against the max label with -10 and sits at
        // x 0. Otherwise it shows alone at x 30 and the max label is blanked.
        if (max_lv > 0)
        {
            pos.x = 0;
            currentLevelText.SetText(lv.ToString(), maxLevelText, -10f);
            maxText = " /" + max_lv.ToString();
        }
        else
        {
            pos.x = 30;
            currentLevelText.SetText(lv.ToString());
        }

        // update current level text position
        // NOTE: change in position has to be reflected here
        if (currentLevelText.transform.localPosition.x != pos.x)
            currentLevelText.transform.localPosition = pos;

        maxLevelText.SetText(maxText);
    }

    /// <summary>
    /// isSeparate shows the score on its own, without placing it against the max label.
    /// </summary>
    public void SetScoreText(int currentScore, int maxScore, bool isSeparate = false)
    {
        SetTextCharacterSize(currentScore, currentScoreText, maxScoreText);

        if (!isSeparate)
        {
            // Passes maxScoreText and -10 to SetText, as SetLevelText does.
            currentScoreText.SetText(currentScore.ToString(), maxScoreText, -10f);
        }
        else // for my cook... 
        {
            currentScoreText.SetText(currentScore.ToString());
        }

        // A max of 0 or less blanks the max label. For example, 0 gives empty text while 250 gives
        // " /250".
        string maxText = maxScore > 0 ? " /" + maxScore.ToString() : string.Empty;

        maxScoreText.SetText(maxText);
    }

    public void SetAttackPowerText(float currentAttackPower, float maxAttackPower, bool isSeparate = false)
    {
        // fix bug: sometime game client got wrong value of attack from game on server.
        // -0.4f would be round() to 0. 
        currentAttackPower = Mathf.Round(currentAttackPower);
        maxAttackPower = Mathf.Round(maxAttackPower);

        // affected by the length of 'current score'
        float posChangeRate = -10f;
        // Values above 99 use -15 instead of -10.
        if (currentAttackPower > 99)
        {
            posChangeRate = -15f;
        }

        // Cast after rounding, so 99.6 becomes 100 and takes the three-digit sizes.
        SetTextCharacterSize((int)currentAttackPower, currentAttackText, maxAttackText);

        if (!isSeparate)
        {
            currentAttackText.SetText(currentAttackPower.ToString(), maxAttackText, posChangeRate);
        }
        else // for my cook...
        {
            currentAttackText.SetText(currentAttackPower.ToString());
        }

        string maxText = maxAttackPower > 0 ? " /" + maxAttackPower.ToString() : string.Empty;

        maxAttackText.SetText(maxText);
    }

    /// <summary>
    /// Lays the title, current and max labels left to right, centered on x 0. For example, widths
    /// 200, 40 and 55 with padding 5 total 300, placing the title at -150, current at 55 and max at
    /// 95. It then moves the skill title's parent using skillText's x and width and the background
    /// width.
    /// </summary>
    private void CentralizedSkillText(float additionX, bool isLandscapeMode)
    {
        // calculate each text size
        Vector3 titleSize = skillLevelTitleText.GetSize();
        Vector3 currentSize = skillCurrentLevelText.GetSize();
        currentSize.x += additionX;
        Vector3 maxSize = skillMaxLevelText.GetSize();

        // add any padding between texts
        float padding = 5f;
        if (isLandscapeMode)
        {
            padding = 15f;
        }

        // calculate total width (x-axis)
        float totalWidth = titleSize.x + padding + currentSize.x + maxSize.x;

        // calculate center
        float center = totalWidth / 2;

        // so, the starting x-position of title will be negative position ofcenter
        float startX = -center;

        // set x-position of title and its positions
        Vector3 pos = skillLevelTitleText.transform.localPosition;
        pos.x = startX;
        skillLevelTitleText.transform.localPosition = pos;

        pos.x += (titleSize.x + padding);
        skillCurrentLevelText.transform.localPosition = pos;

        pos.x += currentSize.x;
        skillMaxLevelText.transform.localPosition = pos;

        // update current skill text's x-position also
        startX = -((skillText.transform.localPosition.x - skillText.GetSize().x + skillTextBg.width) / 2);

        Vector3 skillPos = skillTitleText.transform.parent.localPosition;
        skillPos.x = startX;
        skillTitleText.transform.parent.localPosition = skillPos;
    }

    public void SetSkillText(Localization local_data, SkillData skilldata, CharacterProperties charprop, SkillProperties skillprop, int maxlevel, int cur_level)
    {
        // Both fields are replaced here, and displayRank becomes the visual rank for cur_level.
        skillLv = cur_level;
        displayRank = skilldata.GetVisualRank(charprop.skillId, skillLv);

        // bug fix: invalid max lv of skill
        if (displayRank != 4) maxlevel++;

        /**
         *  NOTE: skillDesc is generated by placing the skill level value in between two non-value string parts
         *  NOTE: [N1_task.SYSTEM_EFFECTIVE_TASK] Skill lv. {0}\n{1} is up to 100: {0} is replaced with the skill level parameter and {1} the adjusted percent++ from skill level parameter
         *  NOTE: [N2_task.SYSTEM_EFFECTIVE_TASK] Skill lv++ {0} will drop {0} combo orbs (all {0}++ orbs on board)
         *  
         *  we are going to use two text fields (labels), one for displaying the skill level number and the other for the text such as 
         *  "Skill Level 1" etc. This needs some manipulation of the original skillDesc value so that every skill will be displayed correctly and consistently
         **/

        string skillLevelTitle = local_data.Get(eLocalizationId.MSG_SKILL_LEVEL) + ": ";
        // The name index is rank minus one, clamped to 0 to 2. Rank 1 uses the first name, and
        // ranks 3 and 4 both use the third.
        string skillName = local_data.Get(skillprop.Names[Mathf.Clamp(displayRank - 1, 0, 2)]);
        string skillDesc = skilldata.GetAltDesc(skillprop, cur_level);

        // label "SKILL LEVEL:"
        string skillLabel = local_data.Get(eLocalizationId.MSG_LABEL_SKILL) + " ";

        float additionalPosX = 0;

        // set orientation to landscape or portrait
        bool isLandscapeMode = FluidUICamera.GetFluidUICamera().currentOrientation == DeviceOrientation.LandscapeLeft ||
                               FluidUICamera.GetFluidUICamera().currentOrientation == DeviceOrientation.LandscapeRight;
        // Reaching maxlevel shows MAX! and blanks the number labels; maxlevel has already been
        // raised by one for ranks other than 4. For example, rank 4 with cur 5 and max 5 shows
        // MAX!, while another rank with the same values compares against 6 and shows 5 /6.
        if (skillLv >= maxlevel)
        {
            skillLabel += "MAX!";
            skillLevelTitleText.SetText(skillLabel);
            skillCurrentLevelText.SetText(string.Empty);
            skillMaxLevelText.SetText(string.Empty);            
        }
        else
        {
            // Min has no effect here, because this branch runs only when skillLv is below
            // maxlevel.
            int current = Mathf.Min(skillLv, maxlevel);
            int max = maxlevel;

            skillLevelTitleText.SetText(skillLabel);
            skillCurrentLevelText.SetText(current.ToString());
            skillMaxLevelText.SetText(" /" + max.ToString());
        }

        // The skill level title is wrapped in a rich text color tag, and the skill name follows
        // uncolored.
        skillText.SetText("<color=#D06004>"+skillLevelTitle+"</color>" + skillName);

        skillDescText.SetText(skillDesc, UITextIcon.eHintBubble.WHITE_BUBBLE);

        // center align 'Skill Level: Current lv / Max lv'
        CentralizedSkillText(additionalPosX, isLandscapeMode);
    }

    public void SetCharacterInfo(int display_skill_lv, int visualRank, UICollection_CharacterItem.eCollectionStat collectionStat)
    {
        string charName     = string.Empty;
        string charIngredient  = string.Empty;
        // Localization fills the name and ingredient by ref, chosen by character id and skill
        // level.
        GameData.Instance.Localization.Get(characterId, display_skill_lv, ref charName, ref charIngredient);

        // Measures the name with the main text mesh before the name is set.
        var textWidth = StringUtils.GetTextMeshStringWidth(charNameText.MainTextMesh, charName);
        // this default size will fit 3 Japanese earlier. size 80
        if (textWidth > charNameText.textWrapWidth)
        {
            // With the default 80 this gives 50.
            charNameText.SetCharacterSize((charNameTextSize / 2) + 10);
        }
        else if (charNameText._characterSize < charNameTextSize)
        {
            // Restores the normal size when an earlier long name shrank it.
            charNameText.SetCharacterSize(charNameTextSize);
        }
        charNameText.SetText(charName);
        charIngredientText.SetText(charIngredient);

        charIngredientText.SetAlpha(0.5f);

        // Owned entries set the icon by visual rank. Gacha list entries use Set with skillLv
        // instead.
        if (!isFromGachaList)
        {
            // Change skill level to visual rank (Gacha and SkillLevelUp to MAX at rank4) 
            icon.SetVisualRank(characterId, visualRank, true);
        }
        else
        {
            // Character is not owned yet when it's inserted into collection.
            icon.Set(characterId, skillLv, false);            
        }

        // Fix black/white image is not correvtly set 
        if (collectionStat == UICollection_CharacterItem.eCollectionStat.AVAILABLE)
        {
            // Any status other than AVAILABLE tints the icon black.
            icon.sprite.color = Color.white;
        }
        else
        {
            icon.sprite.color = Color.black;
        }        
    }

    public void SetGrade(int grade, ex3DSprite iconGrade)
    {
        int gradeIndex = grade - 1;

        // Grade 1 uses the first texture. Grades outside the array leave the sprite's current
        // texture.
        if (gradeIndex < 0 || gradeIndex >= gradeTextureArray.Length)
            return;

        iconGrade.textureInfo = gradeTextureArray[gradeIndex];
    }
}

/*
 * Drives one level-up result row for a main character and an optional sub character. Initialize
 * stores each one's total XP, level, XP ceiling and inventory flag, and fills the lunch box;
 * SetInitialVisibility then draws the bars from that state. Break counts are staged on the icon
 * groups and later committed into total XP, which animates the bar through AssignProgressBar and
 * raises evCommit, evLevelUp, evDisable and evLocked. AnimateIncreaseXpAndGauge is a separate
 * coroutine that splits an XP gain into per-level segments, plays them over three seconds and
 * writes the result into the player's character DTO. Main and sub keep parallel fields, and the
 * private helpers take the group to act on as a parameter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Shared = TelreVo.Game.Shared;

public class UICharacterLevelUpItem : MonoBehaviour
{
    public delegate void CharacterIdEventHandler(UICharacterLevelUpItem item, Shared.eCharacterId charaId, int level);
    public delegate void CharacterIdDelayEventHandler(UICharacterLevelUpItem item, Shared.eCharacterId charaId, int level, float delay);
    public delegate void CharacterLevelUpItemEventHandler(UICharacterLevelUpItem item);
    /// <summary>
    /// Raised by AssignProgressBar when the displayed level changes, and by
    /// AnimateIncreaseXpAndGauge once per level gained.
    /// </summary>
    public event CharacterIdEventHandler evLevelUp;
    /// <summary>
    /// Raised on commit for a character in the inventory, with the gained XP (toXp - fromXp) and
    /// the caller's delay.
    /// </summary>
    public event CharacterIdDelayEventHandler evCommit;
    /// <summary>
    /// Raised the first time a character that is not in the inventory has its disable icon shown on
    /// commit.
    /// </summary>
    public event CharacterLevelUpItemEventHandler evDisable;
    /// <summary>
    /// Raised when a character's XP hits its ceiling or its level reaches the max level.
    /// </summary>
    public event CharacterLevelUpItemEventHandler evLocked;
        
    /// <summary>
    /// NULL selects the friend layout in SetInitialVisibility, which shows no progress bars.
    /// </summary>
    public Shared.eElementTypeId element;
    public UICharacterLevelUpItemProgressGroup mainProgressGrp;
    public UICharacterLevelUpItemProgressGroup subProgressGrp;
    public UICharacterLevelUpItemIconGroup mainIconGrp;
    public UICharacterLevelUpItemIconGroup subIconGrp;
    public UICharacterLevelUpLunchBox lunchBox;
    public AnimationCurve genericScaleAppear;
    public AnimationCurve xpGainCurve;
	
    public Shared.eCharacterId mainCharaId { get; private set; }
    public Shared.eCharacterId subCharaId { get; private set; }
    public bool mainPresent { get; private set; }
    public bool subPresent { get; private set; }
    
    /// <summary>
    /// Staged XP for each character. Commit adds it to the total XP and resets it to zero.
    /// </summary>
    private int mainBreakCount;
    private int subBreakCount;
    /// <summary>
    /// Total XP across all levels, not XP within the current level. GetCurrentXPFromTotalXP
    /// subtracts the earlier level caps.
    /// </summary>
    private int mainXp;
    private int subXp;
    /// <summary>
    /// Upper bound that AssignProgressBar clamps to during a commit. AnimateIncreaseXpAndGauge
    /// replaces it with the new level's cap on each level-up.
    /// </summary>
    private int mainMaxXp;
    private int subMaxXp;
    private int mainLevel;
    private int subLevel;
    
    /// <summary>
    /// Set once a character reaches its max possible level, and reset by Initialize. While set,
    /// AnimateIncreaseXpAndGauge skips the gauge animation.
    /// </summary>
    private bool mainMaxedOut;
    private bool subMaxedOut;
    
    public void Awake() {
        mainBreakCount = 0;
        subBreakCount = 0;
    }
    
    /// <summary>
    /// Drops every subscriber so that listeners are not held or called after the row is destroyed.
    /// </summary>
    private void OnDestroy() {
        this.evLevelUp = null;
		this.evCommit = null;
		this.evDisable = null;
        this.evLocked = null;
    }
    
    /// <summary>
    /// Forwards to the lunch box, which shows or collapses the right-hand frame.
    /// </summary>
    public void SetHasSub(bool sub) {
        lunchBox.HasSub(sub);
    }
    
    /// <summary>
    /// mainXP and subXP are total XP. The progress and icon groups start hidden until
    /// SetInitialVisibility or a commit shows them. Break text is re-enabled because committing a
    /// character that is not in the inventory hides it.
    /// </summary>
    public void Initialize(Shared.eCharacterId main, int mainLvl, int mainXP, int mainMaxXP, bool mainInInventory, int mainSkillLvl, Shared.eCharacterId sub, int subLvl, int subXP, int subMaxXP, bool subInInventory, int subSkillLvl) {
        mainProgressGrp.bar.customFillAudio = "MPTolalScoreCount";
        mainProgressGrp.gameObject.SetActive(false);
        subProgressGrp.bar.customFillAudio = "MPTolalScoreCount";
        subProgressGrp.gameObject.SetActive(false);
        mainIconGrp.gameObject.SetActive(false);
        subIconGrp.gameObject.SetActive(false);
        mainIconGrp.breakText.gameObject.SetActive(true);
        subIconGrp.breakText.gameObject.SetActive(true);
        mainCharaId = main;
        subCharaId  = sub;
        mainXp = mainXP;
        subXp = subXP;
        mainMaxXp = mainMaxXP;
        subMaxXp = subMaxXP;
        mainLevel = mainLvl;
        subLevel = subLvl;
        mainPresent = mainInInventory;
        subPresent = subInInventory;
        mainMaxedOut = false;
        subMaxedOut = false;
        
        lunchBox.SetElement(element, main, mainSkillLvl, mainInInventory, sub, subSkillLvl, subInInventory);
        
        // Each call adds one more subscription to evLevelUp.
        evLevelUp += new CharacterIdEventHandler(OnLevelUp);
    }
    
    private void OnLevelUp(UICharacterLevelUpItem item, Shared.eCharacterId charaId, int level) {
        return;
    }
    
    /// <summary>
    /// Returns one job, or two when the lunch box has a sub, for the caller to run or wait on.
    /// </summary>
    public Job[] ShowCharacterAppear() {
        return lunchBox.AnimateCharacters();
    }
    
    private void EnableIfNot(GameObject gameObj) {
        if (!gameObj.activeSelf) {
            gameObj.SetActive(true);
        }
    }
    
    public void SetMainBreakCount(int breakCount) {
        mainBreakCount = breakCount;
    }
    
    public void SetSubBreakCount(int breakCount) {
        subBreakCount = breakCount;
    }
    
    /// <summary>
    /// Stores the count and starts the timed text change. The returned job only waits for interval,
    /// so callers can use it to sequence steps.
    /// </summary>
    public Job AnimateMainBreakCount(int breakCount, float interval) {
        SetMainBreakCount(breakCount);
        return SetBreakCount(mainIconGrp, breakCount, interval);
    }
    
    public Job AnimateSubBreakCount(int breakCount, float interval) {
        SetSubBreakCount(breakCount);
        return SetBreakCount(subIconGrp, breakCount, interval);
    }
    
    /// <summary>
    /// Same as the animated version, but writes the count text at once with no timing.
    /// </summary>
    public void SetMainBreakCountInstant(int breakCount) {
        SetMainBreakCount(breakCount);
        
        EnableIfNot(mainIconGrp.gameObject);
        
        mainIconGrp.breakText.SetText(breakCount.ToString());
    }
    
    public void SetSubBreakCountInstant(int breakCount) {
        SetSubBreakCount(breakCount);
        
        EnableIfNot(subIconGrp.gameObject);
        
        subIconGrp.breakText.SetText(breakCount.ToString());
    }
    
    /// <summary>
    /// Friend rows hide both backgrounds and the main flag. Absent characters get their selection
    /// visual and sticker turned off.
    /// </summary>
    private void SetFriendInitialVisibility() {
        lunchBox.bg0.gameObject.SetActive(false);
        lunchBox.bg1.gameObject.SetActive(false);
        lunchBox.mainFlag.gameObject.SetActive(false);
        if (!mainPresent) {
            lunchBox.leftEle.characterSelect.SetVisual(false);
            lunchBox.leftEle.characterSelect.selectionSticker.gameObject.SetActive(false);
        }
        if (!subPresent) {
            lunchBox.rightEle.characterSelect.SetVisual(false);
            lunchBox.rightEle.characterSelect.selectionSticker.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// When didHaveSub is false the sub slot is left untouched. An absent character gets its
    /// selection visual off instead of a bar.
    /// </summary>
    public void SetInitialVisibility(bool didHaveSub) {
        if (Shared.eElementTypeId.NULL == element) {
            SetFriendInitialVisibility();
            return;
        }
        
        if (mainPresent) {
            mainProgressGrp.gameObject.SetActive(true);
            mainProgressGrp.levelText.SetActive(true);
            SetMainProgress();
            UpdateMaxIcon(mainProgressGrp, mainCharaId, mainLevel, mainXp);
        } else {
            lunchBox.leftEle.characterSelect.SetVisual(false);
            lunchBox.leftEle.characterSelect.selectionSticker.gameObject.SetActive(false);
        }
        
        if (didHaveSub) {
            if (subPresent) {
                subProgressGrp.gameObject.SetActive(true);
                subProgressGrp.levelText.SetActive(true);
                SetSubProgress();
                UpdateMaxIcon(subProgressGrp, subCharaId, subLevel, subXp);
            }else {
                lunchBox.rightEle.characterSelect.SetVisual(false);
                lunchBox.rightEle.characterSelect.selectionSticker.gameObject.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// Shows the lock icon, and hides the XP texts, when the level equals the max level allowed for
    /// the character's type and xp is at least that level's cap. Example: max 50, level 50, cap
    /// 1000, xp 1200 gives lock on and texts off. Callers pass the stored total XP as xp.
    /// </summary>
    private void UpdateMaxIcon(UICharacterLevelUpItemProgressGroup prog, Shared.eCharacterId id, int level, int xp) {
        
        Shared.CharacterData charData = GameData.Instance.CharacterData;
        Shared.SkillData skillData = GameData.Instance.SkillData;
        TelreVo.Game.ServiceModel.Dtos.PlayerDto dto = Player.Instance.UserState.Dto;
        Shared.eCharacterTypeId charType = charData.GetProperties(id).type;
        
        int maxPossibleLevel = Shared.InventoryHelper.GetCharacterMaxLevelByType(dto.Inventory, charType, charData, skillData);
        int maxXpForCurrentLevel = charData.GetCharacterLevelMaxXP(id, maxPossibleLevel);
        
        bool isMaxedOut = maxPossibleLevel == level && maxXpForCurrentLevel <= xp;
        prog.lockIcon.gameObject.SetActive(isMaxedOut);
        prog.currentXP.SetActive(!isMaxedOut);
        prog.maxXP.SetActive(!isMaxedOut);
    }
    
    /// <summary>
    /// The bar takes a 0–100 percentage of XP within the current level. Example: cap 200 and
    /// in-level XP 50 give a bar of 25.
    /// </summary>
    public void SetMainProgress() {
        Shared.CharacterData charData = GameData.Instance.CharacterData;        
        int maxXp = charData.GetCharacterLevelMaxXP(mainCharaId, mainLevel);
        int xp = GetCurrentXPFromTotalXP(mainXp, mainCharaId, mainLevel);
        mainProgressGrp.levelText.SetText(mainLevel.ToString());
        mainProgressGrp.bar.value = ((float)xp / (float)maxXp * 100.0f);
        mainProgressGrp.currentXP.SetText(xp.ToString());
        mainProgressGrp.maxXP.SetText("/" + maxXp.ToString());
        
    }
    
    public void SetSubProgress() {
        Shared.CharacterData charData = GameData.Instance.CharacterData;
        int maxXp = charData.GetCharacterLevelMaxXP(subCharaId, subLevel);
        int xp = GetCurrentXPFromTotalXP(subXp, subCharaId, subLevel);
        subProgressGrp.levelText.SetText(subLevel.ToString());
        subProgressGrp.bar.value = ((float)xp / (float)maxXp * 100.0f);
        subProgressGrp.currentXP.SetText(xp.ToString());
        subProgressGrp.maxXP.SetText("/" + maxXp.ToString());
    }

    /// <summary>
    /// Sums the caps of levels 0 through level-1 and subtracts that sum from the total. Example:
    /// level 2, cap(0)=100, cap(1)=150, total 300 gives 300-250 = 50.
    /// </summary>
    private int GetCurrentXPFromTotalXP(int totalXP, Shared.eCharacterId id, int level) {
        Shared.CharacterData charData = GameData.Instance.CharacterData;
        int resultXP = 0;
        for (int i = level - 1; 0 <= i; --i) {
            resultXP += charData.GetCharacterLevelMaxXP(id, i);
        }
        return totalXP - resultXP;
    }
    
    /// <summary>
    /// Shows the icon group and starts the count text over interval. The returned job runs a no-op
    /// after the wait, so it only marks when the count finishes.
    /// </summary>
    private Job SetBreakCount(UICharacterLevelUpItemIconGroup gameObj, int breakCount, float interval) {
        EnableIfNot(gameObj.gameObject);
        
        gameObj.breakText.SetText(breakCount, interval, false);
        
        return JobManager.Create(GuiHelper.WaitForThenAction(interval, () => {
           return;
        }));
    }
    
    /// <summary>
    /// A character in the inventory gets its bar drawn at fromXp, evCommit raised and a job that
    /// animates to toXp. Otherwise the count is hidden and the disable icon pops from 0.4 to full
    /// scale over 0.2 s. A repeat call finds the icon already active and returns null, so callers
    /// must accept a null job.
    /// </summary>
    private Job CommitBreakCount(UICharacterLevelUpItemProgressGroup progressGrp, UICharacterLevelUpItemIconGroup iconGrp, bool inInventory, Shared.eCharacterId charaId, int fromXp, int toXp, int maxXp, float interval, float delay) {
        if (inInventory) {
            progressGrp.gameObject.SetActive(true);            
            AssignProgressBar(progressGrp, iconGrp, charaId, fromXp, maxXp);
            
            if (null != evCommit) {
                evCommit(this, charaId, toXp - fromXp, delay);
            }
            return JobManager.Create(IncreaseProgressBar(progressGrp, iconGrp, charaId, fromXp, toXp, maxXp, interval));
        } else {
            iconGrp.countBg.gameObject.SetActive(false);
            iconGrp.breakText.gameObject.SetActive(false);
            
            if (!iconGrp.disableIcon.gameObject.activeSelf) {
                iconGrp.disableIcon.gameObject.SetActive(true);
                iconGrp.disableIcon.transform.localScale = Vector3.one * 0.4f;
                Job ret = JobManager.Create(GuiHelper.ScaleTo(iconGrp.disableIcon.gameObject, Vector3.one, 0.2f, EasingType.Elastic, true, true));
                if (null != evDisable) {
                    evDisable(this);
                }
                return ret;
            }
        }
        return null;
    }
    
    public IEnumerator AnimateIncreaseAmount(int deltaXp, UICharacterLevelUpItemProgressGroup prog) {
        yield return null;
    }
    
    /// <summary>
    /// Two passes. The first computes per-level segments and adds their XP to the stored total up
    /// front. The second animates the bar through those segments frame by frame, levelling up and
    /// writing the player's character DTO as it goes.
    /// </summary>
    public IEnumerator AnimateIncreaseXpAndGauge(Shared.eCharacterId id, int deltaXp, UICharacterLevelUpItemProgressGroup prog, bool main) { 
        int totalXp = main ? mainXp : subXp;
        int finalXp = totalXp + deltaXp;
        int currentLevel = main ? mainLevel : subLevel;
        
        PlayerState userstate = Player.Instance.UserState;
        Shared.CharacterData charData = GameData.Instance.CharacterData;
        int totalRankValue = Shared.GachaHelper.GetTotalGachaPoints(userstate.Dto.Inventory, charData);
        TelreVo.Game.ServiceModel.Dtos.CharacterDto charDto = Shared.InventoryHelper.GetCharacter(userstate.Dto.Inventory, id);
        Shared.eCharacterTypeId charType = charData.GetProperties(id).type;
        
        int maxPossibleLevel = Shared.InventoryHelper.GetCharacterMaxLevelByType(userstate.Dto.Inventory, charType, charData, GameData.Instance.SkillData);
        
        int currentXp = GetCurrentXPFromTotalXP(totalXp, id, currentLevel);
        int nextXpLimitIncrease = charData.GetCharacterLevelMaxXP(id, currentLevel);

        // A character already at max is flagged here, so the segment animation below is skipped.
        if (currentLevel >= maxPossibleLevel) {
            if (main) {
                mainMaxedOut = true;
            }else {
                subMaxedOut = true;
            }
        }
        bool maxedOut = main ? mainMaxedOut : subMaxedOut;

        // The gauge only animates if XP grows, the character is not maxed out and the bar has an
        // anchor to play.
        if (totalXp < finalXp && !maxedOut && prog.barAnchor != null) {
            prog.barAnchor.animation.Play();
            int tempCurrentLevel = currentLevel;
            int tempCurrentXp = currentXp + deltaXp;
            int tempNextXpLimitIncrease = nextXpLimitIncrease;
            int tempMaxPossibleLevel = maxPossibleLevel;
            int startXp = currentXp;
            List<int> fromXp = new List<int>();
            List<int> toXp = new List<int>();
            bool isEndLoop = false;

            // tempCurrentXp starts as in-level XP plus the gain, and each pass subtracts the
            // current cap. Example: in-level 30, cap 100, gain 150, next cap 200. 180-100=80 gives
            // segment 30→100 and a level-up. Then 80-200<0 gives the final segment 0→80.
            while (!isEndLoop) {
                fromXp.Add(startXp);
                tempCurrentXp -= tempNextXpLimitIncrease;
                
                if (0 <= tempCurrentXp) {
                    ++tempCurrentLevel;
                    startXp = tempNextXpLimitIncrease;
                    toXp.Add(startXp);
                    startXp = 0;
                    tempNextXpLimitIncrease = charData.GetCharacterLevelMaxXP(id, tempCurrentLevel);
                    tempMaxPossibleLevel = Shared.InventoryHelper.GetCharacterMaxLevelByType(userstate.Dto.Inventory, charType, charData, GameData.Instance.SkillData);

                    // Reaching the max level ends segmenting, so XP beyond that point gets no
                    // segment.
                    if (tempCurrentLevel >= tempMaxPossibleLevel) {
                        isEndLoop = true;
                        break;
                    }
                }
                else {
                    startXp = tempCurrentXp + tempNextXpLimitIncrease;
                    toXp.Add(startXp);
                    isEndLoop = true;
                    break;
                }
            }
            // Adds each segment's span to the stored total before any animation. In the example
            // above, 70+80 = 150, the whole gain.
            for (int i = 0; i < fromXp.Count; ++i) {
                int diff = toXp[i] - fromXp[i];
                totalXp += diff;
                if (main) {
                    mainXp += diff;
                }else {
                    subXp += diff;
                }
            }
            
            // Three seconds split evenly across segments. A skip request runs time ten times
            // faster.
            float totalDuration = 3.0f;
            float duration = fromXp.Count > 0 ? totalDuration / (float)fromXp.Count : 0.0f;
            float totalTime = 0.0f;
            float time = 0.0f;
            int iLoop = 0;
            
            while (totalTime / totalDuration < 1.0f && iLoop < fromXp.Count) {
                float deltaTime = Time.deltaTime;
                if (GuiHelper.SkipRequest) {
                	deltaTime *= 10f;
                }
                totalTime += deltaTime;
                time += deltaTime;
                // xpGainCurve maps progress within the segment to the lerp factor between the
                // segment's from and to XP.
                float speed = xpGainCurve.Evaluate(time / duration);

                int newXp = Mathf.RoundToInt(Mathf.Lerp((float)fromXp[iLoop], (float)toXp[iLoop], speed));
                currentXp = newXp;

                // Reaching the cap levels up. XP resets to zero, the next cap and max level are
                // fetched, the stored level and ceiling follow, and the texts are refreshed.
                if (currentXp >= nextXpLimitIncrease) {
                    ++currentLevel;
                    ++totalRankValue;
                    currentXp = 0;
                    nextXpLimitIncrease = charData.GetCharacterLevelMaxXP(id, currentLevel);
                    maxPossibleLevel = Shared.InventoryHelper.GetCharacterMaxLevelByType(userstate.Dto.Inventory, charType, charData, GameData.Instance.SkillData);
                    if (main) {
                        mainMaxXp = nextXpLimitIncrease;
                        ++mainLevel;
                    }else {
                        subMaxXp = nextXpLimitIncrease;
                        ++subLevel;
                    }
                    if (null != evLevelUp) {
                        evLevelUp(this, id, currentLevel);
                    }

                    prog.bar.value = 0.0f;
                    prog.levelText.SetText(currentLevel, 0.5f, false);
                    prog.maxXP.SetText("/" + nextXpLimitIncrease);

                    // At the max level the DTO takes the final values, and setting iLoop past the
                    // end stops the outer loop as well.
                    if (currentLevel >= maxPossibleLevel) {
                        if (main) {
                            mainMaxedOut = true;
                        }else {
                            subMaxedOut = true;
                        }
                        charDto.XP = currentXp;
                        charDto.Level = currentLevel;
                        iLoop = fromXp.Count;
                        break;
                    }
                }

                // The DTO is updated every frame, so it always matches what the bar shows.
                charDto.XP = currentXp;
                charDto.Level = currentLevel;
                prog.bar.value = ((float)currentXp / (float)nextXpLimitIncrease * 100.0f);
                prog.currentXP.SetText(currentXp.ToString());
                
                // A segment ends when its own time reaches its share of the duration. The next
                // segment then restarts from its from value.
                if (time / duration >= 1.0f) {
                    ++iLoop;
                    time = 0.0f;
                }
                
                yield return new WaitForEndOfFrame();
            }
        }

        // At the max level, evLocked fires, the XP texts hide, the bar empties and the lock icon
        // scales in using genericScaleAppear.
        if (maxPossibleLevel == currentLevel) {
            if (null != evLocked) {
                evLocked(this);
            }
            prog.maxXP.SetActive(false);
            prog.currentXP.SetActive(false);
            prog.lockIcon.gameObject.SetActive(true);
            prog.bar.value = 0f;
            
            yield return JobManager.CreateAndStart(GuiHelper.ScaleAnimateXY(prog.lockIcon.gameObject, genericScaleAppear, 0.4f, 1.0f));
        }else {
            yield return null;
        }
    }
        
    /// <summary>
    /// Springs the bar, counts the break text down to 0, and fills the bar linearly from fromXp to
    /// toXp over interval. Example: 100→160 over 2 s gives 100 + floor(60*0.5/2) = 115 at 0.5 s. It
    /// ends by assigning toXp exactly, since the last frame can overshoot, and then hides the icon
    /// group.
    /// </summary>
    public IEnumerator IncreaseProgressBar(
        UICharacterLevelUpItemProgressGroup progressGrp, 
        UICharacterLevelUpItemIconGroup iconGrp, 
        Shared.eCharacterId charaId, int fromXp, int toXp, int maxXp, float interval) 
    {
        float elapsedTime = 0.0f;
        int range = toXp - fromXp;
        AssignProgressBar(progressGrp, iconGrp, charaId, fromXp, maxXp);
        
        yield return StartCoroutine(Spring(progressGrp.bar.gameObject, 0.2f, 0.1f, EasingType.Quadratic));
        
        iconGrp.breakText.SetText(0, interval, false);
        
        while (elapsedTime < interval) {
            elapsedTime += Time.deltaTime;
            AssignProgressBar(progressGrp, iconGrp, charaId, fromXp + Mathf.FloorToInt(range * elapsedTime / interval), maxXp);
            yield return null;
        }
        
        AssignProgressBar(progressGrp, iconGrp, charaId, toXp, maxXp);
        iconGrp.gameObject.SetActive(false);
        iconGrp.countBg.gameObject.SetActive(false);
        iconGrp.breakText.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Converts total XP, clamped to maxXp, into a level and in-level XP for the bar. The previous
    /// level is parsed from the level text, which must hold a plain integer because Int32.Parse
    /// throws otherwise. An empty text is first seeded with the new level.
    /// </summary>
    private void AssignProgressBar(
        UICharacterLevelUpItemProgressGroup progressGrp, 
        UICharacterLevelUpItemIconGroup iconGrp, 
        Shared.eCharacterId charaId, int Xp, int maxXp) 
    {
        Shared.CharacterData charData = GameData.Instance.CharacterData;

        int level;
        int currentXp;
        if (charData.GetLevelFromXp(charaId, Mathf.Min(Xp, maxXp), out level, out currentXp)) {
            progressGrp.bar.value = (float)currentXp / (float)charData.GetCharacterLevelMaxXP(charaId, level) * 100.0f;

            int previousLevel = level;
            if (!String.IsNullOrEmpty(progressGrp.levelText._text)) {
                previousLevel = Int32.Parse(progressGrp.levelText._text);
            }else {
                progressGrp.levelText.SetText(level.ToString());
            }
            progressGrp.levelText.SetText(level, 1.0f, false);

            if (level != previousLevel && null != evLevelUp) {
                evLevelUp(this, charaId, level);
            }

            // While Xp exceeds maxXp the lock icon shows and evLocked fires, once per call. During
            // IncreaseProgressBar that can mean every frame.
            if (Xp > maxXp) {
                progressGrp.lockIcon.gameObject.SetActive(true);
                if (null != evLocked) {
                    evLocked(this);
                }
            }
        }
    }
    
    /// <summary>
    /// Moves the staged count into total XP and zeroes it, then commits from the old total to the
    /// new one with mainMaxXp as the clamp.
    /// </summary>
    public Job CommitMainBreakCount(float interval, float delay = 0.0f) {
        int prevXp = mainXp;
        mainXp += mainBreakCount;
        mainBreakCount = 0;
        return CommitBreakCount(mainProgressGrp, mainIconGrp, mainPresent, mainCharaId, prevXp, mainXp, mainMaxXp, interval, delay);
    }
    
    public Job CommitSubBreakCount(float interval, float delay = 0.0f) {
        int prevXp = subXp;
        subXp += subBreakCount;
        subBreakCount = 0;
        return CommitBreakCount(subProgressGrp, subIconGrp, subPresent, subCharaId, prevXp, subXp, subMaxXp, interval, delay);
    }
    
    /// <summary>
    /// Scales up to 1.2 and back to 1. Setting the scale at the end leaves it at exactly one after
    /// easing.
    /// </summary>
    private IEnumerator Spring(GameObject gameObj, float upInterval = 0.2f, float downInterval = 0.1f, EasingType ease = EasingType.Quadratic) {
        yield return StartCoroutine(GuiHelper.ScaleTo(
            gameObj, Vector3.one * 1.2f, upInterval, ease, true, true));
        yield return StartCoroutine(GuiHelper.ScaleTo(
            gameObj, Vector3.one, downInterval, ease, true, true));
        gameObj.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// The main character is checked first, so the same id in both slots returns the left frame.
    /// Any other id gives the zero vector.
    /// </summary>
    public Vector3 GetCharaWorldPosition(Shared.eCharacterId charaId) {
        if (charaId == mainCharaId) {
            return lunchBox.leftEle.gameObject.transform.position;
        } else if (charaId == subCharaId) {
            return lunchBox.rightEle.gameObject.transform.position;
        } else {
            return Vector3.zero;
        }
    }
}

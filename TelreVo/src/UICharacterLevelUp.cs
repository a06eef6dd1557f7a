/*
 * Runs the post-stage character experience screen as a chain of timed animation phases. OnPreShow
 * builds the data: one LunchBoxParam per owned lunch box, plus a friend entry when a friend block
 * was used, and one bento item per element placed under anchor transforms. OnShow shrinks the HUD
 * victory animation onto the player's own bento and starts the chain. Each phase schedules the
 * next through job completion events and WaitForThenAction delays, in this order: lunch boxes
 * appear, title, block and score-bonus XP, optional boost XP, flag XP, optional gacha point gain,
 * then the level-up popup or closing the panel. LunchBoxList, bentos, LevelUpList and
 * levelUpNotice are filled before the chain and read by every phase, and bentos are matched to
 * entries by element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;

using TelreVo.Game.Shared;

public class UICharacterLevelUp : UIPanel
{
    /// <summary>
    /// Holds one entry per owned lunch box, in the order GetLunchBoxItems returns them, followed by
    /// a friend entry when Friends.HasFriendBlock is set. PopulateLunchBoxParam rebuilds it and
    /// each animation phase walks it.
    /// </summary>
    private List<LunchBoxParam> LunchBoxList;
    private eExperienceReason currentReward;
    
    // this panel should have fields that take care of each parts,
    // if there is a change in the 3d scene, this panel should know how to
    // deal with it appropriately.
    public List<TelreVo.Game.ServiceModel.Dtos.CharacterLevelUpDto> LevelUpCharacters { get; set; }
    /// <summary>
    /// After the flag phase these two totals are compared. The gacha point display runs only when
    /// the new total is strictly greater, and it shows the difference.
    /// </summary>
    public int OldTotalGachaPoint { get; set; }
    public int NewTotalGachaPoint { get; set; }
    /// <summary>
    /// DisplayLevelUpTitle scales this title in, and the completion of that scale job starts the XP
    /// phases.
    /// </summary>
    public GameObject DisplayTitle;
    public GameObject RewardTitle;
    public GameObject TotalGachaPointObtainedTitle;
    public GameObject MonsterXPTitle;
    /// <summary>
    /// Shows "+" and the gacha point difference. Its position also places the star burst effect.
    /// </summary>
    public UITextMeshShadow TotalGachaPointObtainedAmount;
    public UITextMeshShadow RewardAmount;
    /// <summary>
    /// Reused for several messages: the HUD score bonus text in the title phase, and each queued
    /// level-up notice in the gacha phase. Later phases deactivate it again.
    /// </summary>
    public UITextMeshShadow ScoreBonusEXP;
    public GameObject DoubleTitle;
    /// <summary>
    /// CreateBentos clones this template once for each non-friend drop block.
    /// </summary>
    public UICharacterLevelUpItem NodeTemplate;
    public GameObject DisableLabel;
    public GameObject LockLabel;
    public SpriteRenderer ball;
    public UIFlyingFlag flagAnchor;
    public GameObject divider;
    /// <summary>
    /// Parents for the bentos, indexed in creation order. CreateBentos indexes this list directly,
    /// so it must hold at least as many anchors as there are non-friend drop blocks. AlignBentos
    /// moves them.
    /// </summary>
    public List<Transform> bentoAnchors;
    /// <summary>
    /// Every lookup uses Find by element or main character id, and Find returns the first match.
    /// </summary>
    public List<UICharacterLevelUpItem> bentos;
    public ex3DSprite LevelUpSprite;
    public ParticleSystem LevelUpStars;
    public GameObject AttackText;
    public GameObject ScoreText;
    public UITextMeshShadow PointText;
    /// <summary>
    /// Formatted level-up strings queued by OnLevelUpCharacter and drained in queue order by
    /// AnimateTotalGachaPointIncreased. A new queue is created on each OnPreShow that has level-up
    /// data.
    /// </summary>
    public Queue<string> levelUpNotice;
    /// <summary>
    /// Hidden in OnPreShow and activated at the start of each XP phase. A tap sets
    /// GuiHelper.SkipRequest.
    /// </summary>
    public UIButton PanelTapHandler;

    #region Initialization

    /// <summary>
    /// Characters whose level rose, filled while PopulateLunchBoxParam runs and passed to the
    /// level-up popup at the end. When it is empty, the panel closes directly instead.
    /// </summary>
    public List<LevelUpChar> LevelUpList { get; private set; }

    #endregion // Initialization

    #region UIPanel overriders

    /// <summary>
    /// Removes the orientation handler that OnPreShow always adds, so the closed panel no longer
    /// realigns its bentos.
    /// </summary>
    public override void OnPreClose()
    {
        base.OnPreClose();
        GetComponent<FluidUIPanel>().OrientationChangedEvent -= OnOrientationChanged;
    }

    private bool HasAnySubBlock()
    {
        for (int i = 0; i < LunchBoxList.Count; i++)
        {
            var item = LunchBoxList[i];
            if (item.subCharaInInventory)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Records a character only when the id is real and the level strictly rose; a start of 5 and a
    /// final of 5 adds nothing. Score comes straight from the level table. Attack power is rounded
    /// to the nearest whole number, so 12.4 becomes 12 and 12.6 becomes 13. Max level is looked up
    /// by character type against the player's inventory.
    /// </summary>
    private void AddLevelUpList(eCharacterId charId, int startLevel, int finalLevel)
    {
        if (charId == eCharacterId.NULL)
            return;

        if (finalLevel <= startLevel)
            return;

        if (LevelUpList == null)
            LevelUpList = new List<LevelUpChar>();

        var charProp = GameData.Instance.CharacterData.GetProperties(charId);
        var maxLevel = InventoryHelper.GetCharacterMaxLevelByType(Player.Instance.UserState.Dto.Inventory, charProp.type, GameData.Instance.CharacterData, GameData.Instance.SkillData);

        var characterData = GameData.Instance.CharacterData;
        var prevLevelProp = characterData.GetLevelProperties(charId, startLevel);
        var levelProp = characterData.GetLevelProperties(charId, finalLevel);

        var lvl = new LevelUpChar
        {
            charId = charId, 
            maxLevel = maxLevel, 
            prevLevel = startLevel, 
            level = finalLevel, 
            prevScore = prevLevelProp.baseScore, 
            score = levelProp.baseScore, 
            prevPower = Mathf.Round(prevLevelProp.attackPower), 
            power = Mathf.Round(levelProp.attackPower)        
        };

        LevelUpList.Add(lvl);
    }

    /// <summary>
    /// Resets LevelUpList and builds LunchBoxList. An empty main or sub slot gets the first
    /// template character of that element and role, with skill level 1, so the bento still has a
    /// character to draw. Level-up data is matched by the slot's own id. When a match exists, the
    /// final level and XP come from it and the character is added to LevelUpList.
    /// </summary>
    void PopulateLunchBoxParam()
    {
        var charDat = GameData.Instance.CharacterData;
        var lunchBoxes = Player.Instance.UserState.GetLunchBoxItems();
        LunchBoxList = new List<LunchBoxParam>();

        LevelUpList = new List<LevelUpChar>();

        for (int i = 0; i < lunchBoxes.Count; i++)
        {
            var item = lunchBoxes[i];
            var p = new LunchBoxParam();
            p.elementId = item.Element;
            if (item.Main.Id == eCharacterId.NULL)
            {
                p.mainCharaId = GetReplacementCharacter(item.Element, CharacterRole.Main);
                p.mainSkillLevel = 1;
            }
            else
            {
                p.mainCharaId = item.Main.Id;
                p.mainSkillLevel = item.Main.Dto.SkillLevel;
            }

            p.mainCharaDto = item.Main.Dto;
            // An empty slot searches with the NULL id, so it matches only an entry carrying that
            // id.
            p.mainLevelUp = LevelUpCharacters.Find(e => e.Id == item.Main.Id);
            p.mainStartLevel = item.Main.Dto == null ? 1 : item.Main.Dto.Level;
            p.mainFinalLevel = item.Main.Dto == null ? 1 : item.Main.Dto.Level;
            // Start XP is the cumulative total from level 1, computed from the level and the XP
            // within it. It is the value SetupLunchBox passes to the bento. A slot without a DTO
            // gets 1.
            p.mainStartXp = item.Main.Dto == null ? 1 : charDat.GetTotalXpFromStart(item.Main.Id, item.Main.Dto.Level, item.Main.Dto.XP);
            // With no level-up entry, the final level and XP stay equal to the start values.
            p.mainFinalXp = p.mainStartXp;
            if (p.mainLevelUp != null)
            {
                p.mainFinalLevel = p.mainLevelUp.ToLevel;
                p.mainFinalXp = charDat.GetTotalXpFromStart(item.Main.Id, p.mainLevelUp.ToLevel, p.mainLevelUp.ToXp);

                AddLevelUpList(p.mainCharaId, p.mainStartLevel, p.mainFinalLevel);
            }
            // True for a real slot and false when the character is a replacement filler.
            p.mainCharaInInventory = item.Main.Id != eCharacterId.NULL;
            p.mainBreakCount = 0;
            p.mainReason = new Dictionary<eExperienceReason, int>();
            p.mainCurrentBreak = 0;
            p.mainNextBreak = 0;

            if (item.Sub.Id == eCharacterId.NULL)
            {
                p.subCharaId = GetReplacementCharacter(item.Element, CharacterRole.Sub);
                p.subSkillLevel = 1;
            }
            else
            {
                p.subCharaId = item.Sub.Id;
                p.subSkillLevel = item.Sub.Dto.SkillLevel;
            }

            p.subCharaDto = item.Sub.Dto;
            p.subLevelUp = LevelUpCharacters.Find(e => e.Id == item.Sub.Id);
            p.subStartLevel = item.Sub.Dto == null ? 1 : item.Sub.Dto.Level;
            p.subFinalLevel = item.Sub.Dto == null ? 1 : item.Sub.Dto.Level;
            p.subStartXp = item.Sub.Dto == null ? 1 : charDat.GetTotalXpFromStart(item.Sub.Id, item.Sub.Dto.Level, item.Sub.Dto.XP);
            p.subFinalXp = p.subStartXp;
            if (p.subLevelUp != null)
            {
                p.subFinalLevel = p.subLevelUp.ToLevel;
                p.subFinalXp = charDat.GetTotalXpFromStart(item.Sub.Id, p.subLevelUp.ToLevel, p.subLevelUp.ToXp);

                AddLevelUpList(p.subCharaId, p.subStartLevel, p.subFinalLevel);
            }
            p.subCharaInInventory = item.Sub.Id != eCharacterId.NULL;
            p.subBreakCount = 0;
            p.subReason = new Dictionary<eExperienceReason, int>();
            p.subCurrentBreak = 0;
            p.subNextBreak = 0;

            LunchBoxList.Add(p);
        }

        // The friend entry uses element NULL, which matches the friend bento. Its levels, XP,
        // skill levels and level-up data stay at their defaults. Because mainLevelUp and
        // subLevelUp stay null, every XP phase skips it.
        if (Friends.HasFriendBlock)
        {
            var friend = Friends.SelectedFriendBlock;
            var p = new LunchBoxParam();
            p.elementId = eElementTypeId.NULL;

            // main character
            p.mainCharaId = friend.Dto.MainCharacter.Id;
            p.mainCharaDto = friend.Dto.MainCharacter;
            // Counts as in inventory only when the player owns a character with the same id.
            p.mainCharaInInventory = friend.Dto.MainCharacter.Id != eCharacterId.NULL && CharaInInventory(friend.Dto.MainCharacter.Id);
            p.mainBreakCount = 0;
            p.mainReason = new Dictionary<eExperienceReason, int>();
            p.mainCurrentBreak = 0;
            p.mainNextBreak = 0;

            // sub
            if (friend.Dto.SubCharacter.Id == eCharacterId.NULL)
            {
                p.subCharaId = GetReplacementFriendCharacter(friend.Dto.MainCharacter.Id, CharacterRole.Sub);
            }
            else
            {
                p.subCharaId = friend.Dto.SubCharacter.Id;
            }

            p.subCharaDto = friend.Dto.SubCharacter;
            p.subCharaInInventory = friend.Dto.SubCharacter.Id != eCharacterId.NULL && CharaInInventory(friend.Dto.SubCharacter.Id);
            p.subBreakCount = 0;
            p.subReason = new Dictionary<eExperienceReason, int>();
            p.subCurrentBreak = 0;
            p.subNextBreak = 0;

            LunchBoxList.Add(p);
        }
    }

    /// <summary>
    /// Scans the player's full character inventory by id and returns true at the first match.
    /// </summary>
    private bool CharaInInventory(eCharacterId charaId)
    {
        var fullInventory = Player.Instance.UserState.Dto.Inventory.Characters;
        for (int i = 0; i < fullInventory.Count; i++)
        {
            if (fullInventory[i].Id == charaId) return true;
        }
        return false;
    }

    /// <summary>
    /// Pops the lock label in once; calls while it is already active do nothing. It starts at 0.4
    /// scale and scales elastically to 1 over 0.2 seconds.
    /// </summary>
    private void OnLockedLabel(UICharacterLevelUpItem item)
    {
        if (!LockLabel.gameObject.activeSelf)
        {
            LockLabel.gameObject.SetActive(true);
            LockLabel.gameObject.transform.localScale = Vector3.one * 0.4f;
            JobManager.CreateAndStart(GuiHelper.ScaleTo(LockLabel.gameObject, Vector3.one, 0.2f, EasingType.Elastic));
        }
    }

    /// <summary>
    /// Computes how much attack power and base score grew from level - 1 to level. If either table
    /// entry is missing, both gains stay 0. For example, attack 40 at the previous level and 45 at
    /// this one gives 5, which queues an attack notice. Each positive gain queues a localized
    /// string built from the name, a label and the old and new values, score before attack. The
    /// sparkle animation then starts at the character, offset 10 units along Vector3.back.
    /// </summary>
    private void OnLevelUpCharacter(UICharacterLevelUpItem item, eCharacterId charaId, int level)
    {
        var pos = item.GetCharaWorldPosition(charaId) + Vector3.back*10f;
        var characterData = GameData.Instance.CharacterData;
        var levelPropThis = characterData.GetLevelProperties(charaId, level);
        var levelPropPrev = characterData.GetLevelProperties(charaId, level-1);

        var power = 0f;
        var score = 0;
        if (levelPropPrev != null && levelPropThis != null)
        {
            power = levelPropThis.attackPower - levelPropPrev.attackPower;
            score = levelPropThis.baseScore - levelPropPrev.baseScore;
        }

        var dto = InventoryHelper.GetCharacter(Player.Instance.UserState.Dto.Inventory, charaId);
        var charName = GameData.Instance.Localization.Get(charaId, dto.SkillLevel);
        var attLabel = GameData.Instance.Localization.Get(eLocalizationId.kLEVELUP_DISPLAY_ATTACK);
        var scoreLabel = GameData.Instance.Localization.Get(eLocalizationId.kLEVELUP_DISPLAY_SCORE);
        var format = GameData.Instance.Localization.Get(eLocalizationId.kSOCNAME_NUM);

        if (score > 0)
        {
            var levelDetails = string.Format(format, charName, scoreLabel, levelPropPrev.baseScore, levelPropThis.baseScore);
            levelUpNotice.Enqueue(levelDetails);
        }

        if (power > 0)
        {
            var levelDetails = string.Format(format, charName, attLabel, levelPropPrev.attackPower, levelPropThis.attackPower);
            levelUpNotice.Enqueue(levelDetails);
        }

        AudioUtils.FireCustomEvent("GachaCollectedChar02");

        JobManager.CreateAndStart(ShowLevelUpAnimation(pos, power, score));
    }

    /// <summary>
    /// Waits 0.4 seconds, then spawns the star particle at pos and a level label 70 units above it.
    /// It moves the label up another 70 over 1.2 seconds and then returns the label to the pool.
    /// </summary>
    private IEnumerator ShowLevelUpAnimation(Vector3 pos, float attPower, int baseScore)
    {
        AudioUtils.FireCustomEvent("CharLevelUpSparkle");

        // need to wait till the particle starts by which time character particle is clear
        yield return new WaitForSeconds(0.4f);
        var particle = ObjectPool.Instance.SpawnObject(LevelUpStars.gameObject, pos, transform);
        particle.SetActive(true);

        // level label
        var levelSprObj = ObjectPool.Instance.SpawnObject(LevelUpSprite.gameObject, pos + Vector3.up*70f , transform);
        levelSprObj.SetActive(true);

        yield return StartCoroutine(GuiHelper.TranslateBy(levelSprObj, Vector3.up * 70, 1.2f));

        ObjectPool.Instance.ReleaseObject(levelSprObj);
    }

    /// <summary>
    /// Spawns a pooled text with no parent showing "+" and the amount, and moves it up 40 units
    /// over duration with quadratic easing. The completion callback returns it to the pool. Because
    /// the coroutine yields on the move, a parent job waits for the full rise.
    /// </summary>
    private IEnumerator ShowXPIncreaseAmount(Vector3 position, float duration, string amount)
    {
        var text = ObjectPool.Instance.SpawnObject(PointText.gameObject, position, null);
        text.GetComponent<UITextMeshShadow>().SetText("+" + amount);
        yield return StartCoroutine(GuiHelper.TranslateBy(text, Vector3.up * 40f, duration,
            (GameObject o) =>
            {
                ObjectPool.Instance.ReleaseObject(text);
            }, EasingType.Quadratic));
    }

    /// <summary>
    /// Advances the HUD victory jump animation each frame. OnShow's shrink onto the player's bento
    /// depends on this tick.
    /// </summary>
    public override void OnUpdate(float deltaT)
    {
        base.OnUpdate(deltaT);
        Hud.Instance.victoryJumpAnimation.Tick(deltaT);
    }

    /// <summary>
    /// Configures each bento that matches a LunchBoxList entry by element; entries without a bento
    /// are skipped. Each bento gets its sub flag, the lock handler, and the start and final XP of
    /// both characters, and stays hidden until OnShow's callback.
    /// </summary>
    private void SetupLunchBox()
    {
        for (int i = 0; i < LunchBoxList.Count; i++)
        {
            var lunchbox = LunchBoxList[i];
            var item = bentos.Find(e => e.element == lunchbox.elementId);
            if (item == null)
                continue;

            var hasSub = false;

            // non block friend
            if (item.element == eElementTypeId.NULL && Friends.HasFriendBlock)
            {
                hasSub = Friends.SelectedFriendBlock.Dto.SubCharacter != null && Friends.SelectedFriendBlock.Dto.SubCharacter.Id == lunchbox.subCharaId;
            }
            else
            {
                // For an element bento, the sub counts when that element's template sub character
                // is set in one of the player's lunch boxes.
                var blockId = StageLogic.GetBlockIdFromElement(lunchbox.elementId);
                hasSub = HaveElementSubInInventory(blockId);
            }

            item.SetHasSub(hasSub);
            item.evLocked += OnLockedLabel;
            item.Initialize(lunchbox.mainCharaId, lunchbox.mainStartLevel, lunchbox.mainStartXp, lunchbox.mainFinalXp, lunchbox.mainCharaInInventory, lunchbox.mainSkillLevel, lunchbox.subCharaId, lunchbox.subStartLevel, lunchbox.subStartXp, lunchbox.subFinalXp, lunchbox.subCharaInInventory, lunchbox.subSkillLevel);
            // Every lunch box is switched back on in OnShow's shrink callback.
            item.lunchBox.gameObject.SetActive(false);

            // The friend bento drops its backgrounds and main flag.
            if (item.element == eElementTypeId.NULL)
            {
                item.lunchBox.bg0.gameObject.SetActive(false);
                item.lunchBox.bg1.gameObject.SetActive(false);
                item.lunchBox.mainFlag.gameObject.SetActive(false);
            }
        }

        // Without a friend block, any bento with element NULL is hidden.
        if (!Friends.HasFriendBlock)
        {
            var item = bentos.Find(e => e.element == eElementTypeId.NULL);
            if (item != null)
            {
                item.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Takes the block's template main character and asks whether it is set in one of the player's
    /// lunch boxes. CreateBentos shows the rental label when the answer is false.
    /// </summary>
    private bool HaveElementMainInInventory(BlockId id)
    {
        var charDesc = CharacterPool.Instance.heroTemplates[id][(int)CharacterRole.Main];
        return InventoryHelper.IsCharacterSetInLunchbox(charDesc.characterId, Player.Instance.UserState.Dto);
    }

    /// <summary>
    /// Same check for the template sub character, used by SetupLunchBox for its sub flag.
    /// </summary>
    private bool HaveElementSubInInventory(BlockId id)
    {
        var charDesc = CharacterPool.Instance.heroTemplates[id][(int)CharacterRole.Sub];
        return InventoryHelper.IsCharacterSetInLunchbox(charDesc.characterId, Player.Instance.UserState.Dto);
    }

    private void OnOrientationChanged(DeviceOrientation ort)
    {
        AlignBentos();    
    }

    /// <summary>
    /// In either portrait orientation, the bentos are stacked vertically, centred on the parent. In
    /// landscape, only layouts of three or fewer are changed. Larger landscape layouts are left
    /// where they are.
    /// </summary>
    private void AlignBentos()
    {
        var ort = FluidUICamera.GetFluidUICamera().currentOrientation;
        if (ort == DeviceOrientation.Portrait || ort == DeviceOrientation.PortraitUpsideDown)
        {
            var ypos = Vector3.zero;
            for (var i = 0; i < bentos.Count; i++)
            {
                // Spacing is 220 units, centred on zero; with 4 bentos the y values are 330, 110,
                // -110 and -330.
                ypos.y = ((float)bentos.Count - 1) / 2f * 220f - 220f * i ;
                bentoAnchors[i].localPosition = ypos;
            }
        }
        else if (bentos.Count <= 3)
        {
            var pos = Vector3.zero;
            for (int i = 0; i < bentos.Count; i++)
            {
                pos = bentoAnchors[i].transform.position;
                pos.x = 0;
                pos.z = -32;
                bentoAnchors[i].localPosition = pos;
            }

            divider.SetActive(false);
        }
    }

    /// <summary>
    /// Creates one bento per drop block of the current stage, skipping friend blocks. A separate
    /// idx counter keeps the anchors contiguous when a friend block is skipped. The element comes
    /// from the block id, and the rental label shows when the player has no template main character
    /// of that element set.
    /// </summary>
    private void CreateBentos()
    {
        var stage = Stage.Current;
        var idx = 0;
        for (int i = 0; i < stage.Logic.DropBlocks.Count; i++)
        {
            var block = stage.Logic.DropBlocks[i];
            if (block.Id == BlockId.BBS_FRIEND)
                continue;
            
            var hasElementMain = HaveElementMainInInventory(block.Id);

            var b = Instantiate(NodeTemplate, bentoAnchors[idx].position, Quaternion.identity) as UICharacterLevelUpItem;
            b.transform.parent = bentoAnchors[idx];
            b.transform.localScale = Vector3.one;
            b.transform.localPosition = Vector3.zero;
            b.element = StageLogic.GetElementFromBlockId(block.Id);
            b.lunchBox.rentalText.SetText(eLocalizationId.LABEL_RESULT_RENTAL);
            b.lunchBox.rentalText.gameObject.SetActive(!hasElementMain);
            bentos.Add(b);
            idx++;
        }
    }

    /// <summary>
    /// Called before show really happen
    /// </summary>
    public override void OnPreShow()
    {
        // The orientation handler is added before the LevelUpCharacters check, so it is registered
        // even on the early return and matches the removal in OnPreClose. Only Portrait, not
        // PortraitUpsideDown, hides the divider here.
        base.OnPreShow();
        var pCam = FluidUICamera.GetFluidUICamera();
        if (pCam != null && pCam.currentOrientation == DeviceOrientation.Portrait)
        {
            divider.gameObject.SetActive(false);
        }
        GetComponent<FluidUIPanel>().OrientationChangedEvent += OnOrientationChanged;

        if (LevelUpCharacters == null)
            return;

        levelUpNotice = new Queue<string>();
        PanelTapHandler.evClick += OnPanelTap;
        PanelTapHandler.SetActive(false);
        // Order matters: SetupLunchBox needs both the bentos from CreateBentos and the
        // LunchBoxList from PopulateLunchBoxParam.
        CreateBentos();
        PopulateLunchBoxParam();
        SetupLunchBox();

    }

    public override void OnShow()
    {
        // Aligns the bentos, then shrinks the HUD victory animation onto the player's own element
        // bento at 0.38 scale. Everything else happens in the completion callback.
        base.OnShow();
        AlignBentos();

        var myBentoItem = bentos.Find(e => e.element == Stage.Current.MyBlockElement);

        Hud.Instance.victoryJumpAnimation.ShrinkToCharacterLevelUp(myBentoItem.transform, new Vector3(0.38f, 0.38f, 1), () =>
        {
            // play circle dust
            ObjectPool.Instance.SpawnObject(BoardVfx.Instance.circleDustGeneric, myBentoItem.transform.position - Vector3.forward * 20f);

            // display lunchboxes
            for (int i = 0; i < bentos.Count; i++)
            {
                bentos[i].lunchBox.gameObject.SetActive(true);
                // The main flag marks the bento whose main character is the stage's own main
                // character.
                if (Stage.Current.MyBlockMainCharId == bentos[i].mainCharaId)
                {
                    bentos[i].lunchBox.mainFlag.gameObject.SetActive(true);
                }

                // Only the player's own bento shows its characters immediately. The others appear
                // through DisplayLunchboxes.
                if (bentos[i].element == Stage.Current.MyBlockElement)
                {
                    bentos[i].lunchBox.ShowCharacters();
                }
                
            }
            
            // Starts the phase chain once the lunch boxes are visible.
            Begin();
        });
    }

    private void Begin()
    {
        // display lunchboxes job
        DisplayLunchboxes();
    }

    /// <summary>
    /// Sets the shared skip flag. Each XP phase resets it to false as it begins.
    /// </summary>
    void OnPanelTap(UIButton src)
    {
        GuiHelper.SkipRequest = true;
    }

    /// <summary>
    /// Collects the appear coroutines of every bento except the player's own, which was already
    /// shown, into one job run concurrently. When nothing is collected, the completion handler is
    /// called directly, so the chain still continues.
    /// </summary>
    private void DisplayLunchboxes()
    {
        Job job = null;
        for (var i = 0; i < LunchBoxList.Count; i++)
        {
            var lunchbox = LunchBoxList[i];
            if (lunchbox.elementId == Stage.Current.MyBlockElement)
                continue;
            var item = bentos.Find(e => e.element == lunchbox.elementId);
            if (item == null)
                continue;

            var coroutines = item.ShowCharacterAppear();
            for (var x = 0; x < coroutines.Length; x++)
            {
                // The first coroutine creates the job and later ones are added to it.
                job = JobManager.AssignOrAdd(job, coroutines[x]);
            }
        }

        if (job == null)
        {
            DisplayLunchboxesComplete(null, true);
            return;
        }

        job.jobComplete += DisplayLunchboxesComplete;
        job.startConcurrently();
    }

    /// <summary>
    /// Whether the appear job was killed or finished, the title follows after 0.5 seconds.
    /// </summary>
    private void DisplayLunchboxesComplete(Job j, bool killed)
    {
        JobManager.CreateAndStart(GuiHelper.WaitForThenAction(0.5f, DisplayLevelUpTitle));
    }

    /// <summary>
    /// Scales in the main title and, beside it, either the score bonus text copied from the HUD
    /// (when the stage's score bonus multiplier is positive) or the monster XP title. Only the main
    /// title's job drives the chain. The side animations and the gauges from DisplayGauge start at
    /// the same time and are not waited on.
    /// </summary>
    private void DisplayLevelUpTitle()
    {
        DisplayTitle.gameObject.SetActive(true);
        DisplayTitle.gameObject.transform.localScale = Vector3.zero;

        AudioUtils.FireCustomEvent("GachaCollectedChar02");
        var job = JobManager.Create(GuiHelper.ScaleAnimateXY(DisplayTitle.gameObject, Hud.Instance.genericScaleAppear, 0.3f, 1f));

        if (Stage.Current.Logic.StageScore.GetScoreBonusXPMultiplier() > 0)
        {
            // display double text (CHARACTER exp boost 2.5x)
            ScoreBonusEXP.gameObject.SetActive(true);
            ScoreBonusEXP.gameObject.transform.localScale = Vector3.zero;
            ScoreBonusEXP.SetText(Hud.Instance.scoreEXPBonus.textItemA._text);
            JobManager.CreateAndStart(GuiHelper.ScaleAnimateXY(ScoreBonusEXP.gameObject, Hud.Instance.genericScaleAppear, 0.3f, 1f));
        }
        else
        {
            MonsterXPTitle.gameObject.transform.localScale = Vector3.zero;
            JobManager.CreateAndStart(GuiHelper.ScaleAnimateXY(MonsterXPTitle.gameObject, Hud.Instance.genericScaleAppear, 0.3f, 1f));
        }

        job.jobComplete += DisplayTitleComplete;
        job.start();
        DisplayGauge();
    }

    /// <summary>
    /// Swaps the score bonus and monster XP titles for the double title. When its scale job
    /// completes, the boost XP phase starts after 2 seconds.
    /// </summary>
    private void DisplayCharacterXPBoostTitle()
    {
        AudioUtils.FireCustomEvent("GachaCollectedChar02");
        DoubleTitle.gameObject.SetActive(true);
        DoubleTitle.gameObject.transform.localScale = Vector3.zero;
        ScoreBonusEXP.gameObject.SetActive(false);
        MonsterXPTitle.gameObject.SetActive(false);

        var job = JobManager.Create(GuiHelper.ScaleAnimateXY(DoubleTitle.gameObject, Hud.Instance.genericScaleAppear, 0.3f, 1f));
        job.jobComplete += DisplayCharacterXPBoostTitleComplete;
        job.start();
    }

    /// <summary>
    /// The title stays up for 2 seconds before the block and score XP phase.
    /// </summary>
    private void DisplayTitleComplete(Job j, bool killed)
    {
        JobManager.CreateAndStart(GuiHelper.WaitForThenAction(2f, AnimateRescueIncrease));
    }

    private void DisplayCharacterXPBoostTitleComplete(Job j, bool killed)
    {
        JobManager.CreateAndStart(GuiHelper.WaitForThenAction(2f, AnimateBoostXPIncrease));
    }

    /// <summary>
    /// Reveals the main gauge of every matched bento, and the sub gauge only when the bento has a
    /// sub, scaling each from zero.
    /// </summary>
    private void DisplayGauge()
    {
        for (var i = 0; i < LunchBoxList.Count; i++)
        {
            var lunchbox = LunchBoxList[i];
            var item = bentos.Find(e => e.element == lunchbox.elementId);
            if (item == null)
                continue;

            item.SetInitialVisibility(true);
            item.mainProgressGrp.transform.localScale = Vector3.zero;
            JobManager.CreateAndStart(GuiHelper.ScaleAnimateXY(item.mainProgressGrp.gameObject, Hud.Instance.genericScaleAppear, 0.3f, 0.8f));
            if (item.subPresent)
            {
                item.subProgressGrp.transform.localScale = Vector3.zero;
                JobManager.CreateAndStart(GuiHelper.ScaleAnimateXY(item.subProgressGrp.gameObject, Hud.Instance.genericScaleAppear, 0.3f, 0.8f));
                
            }
        }
    }

    /// <summary>
    /// Fills each character's gauge with its block count XP plus score bonus XP, all in one
    /// container job run concurrently. The tap handler is enabled and the skip flag cleared first.
    /// Characters with no level-up data or zero XP are skipped. The count sound fires once if any
    /// gauge moves.
    /// </summary>
    private void AnimateRescueIncrease()
    {
        var job = JobManager.Create(GuiHelper.ContainerCoroutine());
        bool playSound = false;
        PanelTapHandler.SetActive(true);
        GuiHelper.SkipRequest = false;
        for (var i = 0; i < LunchBoxList.Count; i++)
        {
            var lunchbox = LunchBoxList[i];
            var item = bentos.Find(e => e.element == lunchbox.elementId);
            if (item == null)
                continue;

            var rescueXP = 0;
            if (lunchbox.mainLevelUp != null)
            {
                // For example, BlockCountXp 120 and ScoreBonusXp 30 give 150, shown as "150(30)".
                // With no bonus it shows just "150".
                rescueXP = lunchbox.mainLevelUp.BlockCountXp + lunchbox.mainLevelUp.ScoreBonusXp;
            }
            if (rescueXP > 0)
            {
                playSound = true;
                job.createAndAddChildJob(item.AnimateIncreaseXpAndGauge(lunchbox.mainCharaId, rescueXP, item.mainProgressGrp, true));
                // The floating amount starts 80 units right of and 40 units above the gauge.
                var pos = item.mainProgressGrp.transform.position + Vector3.right * 80 + Vector3.up * 40;
                var text = string.Empty;
                if (lunchbox.mainLevelUp.ScoreBonusXp > 0)
                {
                    text = string.Format("{0}({1})", rescueXP, lunchbox.mainLevelUp.ScoreBonusXp);
                }
                else
                {
                    text = rescueXP.ToString();
                }
                job.createAndAddChildJob(ShowXPIncreaseAmount(pos, 1.5f, text));
            }

            rescueXP = 0;
            if (lunchbox.subLevelUp != null)
            {
                rescueXP = lunchbox.subLevelUp.BlockCountXp + lunchbox.subLevelUp.ScoreBonusXp;
            }
            if (rescueXP > 0)
            {
                playSound = true;
                job.createAndAddChildJob(item.AnimateIncreaseXpAndGauge(lunchbox.subCharaId, rescueXP, item.subProgressGrp, false));
                var pos = item.subProgressGrp.transform.position + Vector3.right * 80 + Vector3.up * 40;
                var text = string.Empty;
                if (lunchbox.subLevelUp.ScoreBonusXp > 0)
                {
                    text = string.Format("{0}({1})", rescueXP, lunchbox.subLevelUp.ScoreBonusXp);
                }
                else
                {
                    text = rescueXP.ToString();
                }
                job.createAndAddChildJob(ShowXPIncreaseAmount(pos, 1.5f, text));
            }
        }

        if (playSound)
        {
            AudioUtils.FireCustomEvent("MPTolalScoreCount");
        }

        // The completion handler is attached after the job starts.
        job.startConcurrently();
        job.jobComplete += OnAnimateRescueIncreaseComplete;
    }

    /// <summary>
    /// A positive character XP boost inserts the double title and boost phase after 1 second.
    /// Otherwise the chain goes straight to the flag phase.
    /// </summary>
    private void OnAnimateRescueIncreaseComplete(Job job, bool killed)
    {
        if (Stage.Current.Logic.CharacterXPBoost > 0)
        {
            JobManager.CreateAndStart(GuiHelper.WaitForThenAction(1f, DisplayCharacterXPBoostTitle));
        }
        else
        {
            JobManager.CreateAndStart(GuiHelper.WaitForThenAction(1f, AnimateFlagIncrease));
        }
    }

    /// <summary>
    /// Same per-character pass as AnimateRescueIncrease, but using BoostXp and plain amounts. When
    /// no character has boost XP, no job runs and the flag phase is scheduled after 1 second. When
    /// one runs, the flag phase follows 0.3 seconds after it completes.
    /// </summary>
    private void AnimateBoostXPIncrease()
    {
        var job = JobManager.Create(GuiHelper.ContainerCoroutine());
        bool playSound = false;
        PanelTapHandler.SetActive(true);
        GuiHelper.SkipRequest = false;
        for (var i = 0; i < LunchBoxList.Count; i++)
        {
            var lunchbox = LunchBoxList[i];
            var item = bentos.Find(e => e.element == lunchbox.elementId);
            if (item == null)
                continue;

            var rescueXP = 0;
            if (lunchbox.mainLevelUp != null)
            {
                rescueXP = lunchbox.mainLevelUp.BoostXp;
            }
            if (rescueXP > 0)
            {
                playSound = true;
                job.createAndAddChildJob(item.AnimateIncreaseXpAndGauge(lunchbox.mainCharaId, rescueXP, item.mainProgressGrp, true));
                var pos = item.mainProgressGrp.transform.position + Vector3.right * 80 + Vector3.up * 40;
                job.createAndAddChildJob(ShowXPIncreaseAmount(pos, 1.5f, rescueXP.ToString()));
            }

            rescueXP = 0;
            if (lunchbox.subLevelUp != null)
            {
                rescueXP = lunchbox.subLevelUp.BoostXp;
            }
            if (rescueXP > 0)
            {
                playSound = true;
                job.createAndAddChildJob(item.AnimateIncreaseXpAndGauge(lunchbox.subCharaId, rescueXP, item.subProgressGrp, false));
                var pos = item.subProgressGrp.transform.position + Vector3.right * 80 + Vector3.up * 40;
                job.createAndAddChildJob(ShowXPIncreaseAmount(pos, 1.5f, rescueXP.ToString()));
            }
        }

        if (playSound)
        {
            AudioUtils.FireCustomEvent("MPTolalScoreCount");
            job.startConcurrently();
            job.jobComplete += OnAnimateBoostXPIncreaseComplete;
        }
        else
        {
            JobManager.CreateAndStart(GuiHelper.WaitForThenAction(1f, AnimateFlagIncrease));
        }
    }

    private void OnAnimateBoostXPIncreaseComplete(Job job, bool killed)
    {
        JobManager.CreateAndStart(GuiHelper.WaitForThenAction(0.3f, AnimateFlagIncrease));
    }

    /// <summary>
    /// Flag bonus XP goes only to the lunch box whose main character is the stage's own main
    /// character. When it is positive, the earlier titles are hidden and the reward title, the
    /// gauge fill and the floating amount run concurrently. Otherwise the completion step is called
    /// at once with a null job.
    /// </summary>
    private void AnimateFlagIncrease()
    {
        var mainLunchBox = LunchBoxList.Find(e => e.mainCharaId == Stage.Current.MyBlockMainCharId);
        PanelTapHandler.SetActive(true);
        GuiHelper.SkipRequest = false;
        if (mainLunchBox.mainLevelUp != null && mainLunchBox.mainLevelUp.FlagBonusXp > 0)
        {
            var item = bentos.Find(e => e.mainCharaId == Stage.Current.MyBlockMainCharId);
            var job = JobManager.Create(GuiHelper.ContainerCoroutine());
            MonsterXPTitle.gameObject.SetActive(false);
            DoubleTitle.SetActive(false);
            ScoreBonusEXP.SetActive(false);
            RewardTitle.SetActive(true);
            RewardTitle.transform.localScale = Vector3.zero;
            RewardAmount.SetText("+" + mainLunchBox.mainLevelUp.FlagBonusXp);
            AudioUtils.FireCustomEvent("GachaCollectedChar02");

            job.createAndAddChildJob(GuiHelper.ScaleAnimateXY(RewardTitle, Hud.Instance.genericScaleAppear, 0.3f, 1f));
            job.createAndAddChildJob(item.AnimateIncreaseXpAndGauge(mainLunchBox.mainCharaId, mainLunchBox.mainLevelUp.FlagBonusXp, item.mainProgressGrp, true));
            var pos = item.mainProgressGrp.transform.position + Vector3.right * 80 + Vector3.up * 40;
            job.createAndAddChildJob(ShowXPIncreaseAmount(pos, 1.5f, mainLunchBox.mainLevelUp.FlagBonusXp.ToString()));
            job.startConcurrently();
            job.jobComplete += OnAnimateFlagIncreaseComplete;
        }
        else
        {
            OnAnimateFlagIncreaseComplete(null, false);
        }
    }

    /// <summary>
    /// Waits 1 second, then shows the gacha point gain when the total rose. Otherwise it opens the
    /// level-up popup when LevelUpList has entries, or else closes this panel.
    /// </summary>
    private void OnAnimateFlagIncreaseComplete(Job job, bool killed)
    {
        if (NewTotalGachaPoint > OldTotalGachaPoint)
        {
            JobManager.CreateAndStart(GuiHelper.WaitForThenAction(1f, () =>
            {
                AnimateTotalGachaPointIncreased();
            }));
        }
        else
        {
            // display parameter up display job
            JobManager.CreateAndStart(GuiHelper.WaitForThenAction(1f, () =>
            {
                if (LevelUpList.Count > 0)
                {
                    GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_CHARACTER_LEVELUP_POPUP, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, p =>
                    {
                        var popup = (UICharacterLevelUpPopup)p;
                        popup.Initialize(LevelUpList);
                        // The popup is opened keeping this panel active, and popping it closes
                        // this panel.
                        popup.evOnPopped += () =>
                            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_CHARACTER_LEVEL_UP, eGUI_Control.GUI_NORMAL);
                    });
                }
                else
                {
                    GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_CHARACTER_LEVEL_UP, eGUI_Control.GUI_NORMAL);
                }
            }));
        }
    }

    /// <summary>
    /// Hides the earlier titles and builds one container of skippable steps, started with start
    /// rather than startConcurrently. The steps are added in this order: the 3 second step that
    /// opens the popup or closes the panel, the gacha title step, and one step per queued notice.
    /// </summary>
    private void AnimateTotalGachaPointIncreased()
    {
        MonsterXPTitle.SetActive(false);
        DoubleTitle.SetActive(false);
        ScoreBonusEXP.SetActive(false);
        RewardTitle.SetActive(false);
        PanelTapHandler.SetActive(true);
        // For example, totals of 1200 and 1250 give a delta of 50, shown as "+50".
        int delta = NewTotalGachaPoint - OldTotalGachaPoint;

        var container = JobManager.Create(GuiHelper.ContainerCoroutine());
        // then total gacha point increase + level up
        container.createAndAddChildJob(GuiHelper.WaitForThenActionSkippable(3f, () =>
        {
            if (LevelUpList.Count > 0)
            {
                GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_CHARACTER_LEVELUP_POPUP, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, p =>
                {
                    var popup = (UICharacterLevelUpPopup)p;
                    popup.Initialize(LevelUpList);
                    popup.evOnPopped += () =>
                        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_CHARACTER_LEVEL_UP, eGUI_Control.GUI_NORMAL);
                });
            }
            else
            {
                GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_CHARACTER_LEVEL_UP, eGUI_Control.GUI_NORMAL);
            }
        }, gameObject));

        // The gacha title waits 3 seconds when notices are queued and 0 otherwise. It also hides
        // ScoreBonusEXP when it appears.
        container.createAndAddChildJob(GuiHelper.WaitForThenActionSkippable(levelUpNotice.Count > 0 ? 3f : 0f, new Action(() =>
        {
            AudioUtils.FireCustomEvent("GachaCollectedChar02");
            ObjectPool.Instance.SpawnObject(BoardVfx.Instance.starBurstFx, TotalGachaPointObtainedAmount.transform.position);

            TotalGachaPointObtainedTitle.SetActive(true);
            TotalGachaPointObtainedAmount.SetText("+" + delta);
            TotalGachaPointObtainedTitle.transform.localScale = Vector3.zero;
            ScoreBonusEXP.gameObject.SetActive(false);
            JobManager.CreateAndStart(GuiHelper.ScaleAnimateXY(TotalGachaPointObtainedTitle, Hud.Instance.genericScaleAppear, 0.3f, 0.8f));
        }), TotalGachaPointObtainedTitle));

        while (levelUpNotice.Count > 0)
        {
            var levelUpDetails = levelUpNotice.Dequeue();
            // The final notice is applied right away while the loop runs: the text is set and the
            // label is activated now. Only its scale animation is added to the container.
            if (levelUpNotice.Count == 0)
            {
                AudioUtils.FireCustomEvent("GachaCollectedChar02");
                ScoreBonusEXP.gameObject.SetActive(true);
                ScoreBonusEXP.SetText(levelUpDetails);
                ScoreBonusEXP.transform.localScale = Vector3.zero;
                container.createAndAddChildJob(GuiHelper.ScaleAnimateXY(ScoreBonusEXP.gameObject, Hud.Instance.genericScaleAppear, 0.3f, 0.8f));
            }
            else
            {
                // Each earlier notice is a 3 second skippable step. levelUpDetails is declared
                // inside the loop, so each lambda keeps its own string.
                container.createAndAddChildJob(GuiHelper.WaitForThenActionSkippable(3f, () =>
                {
                    AudioUtils.FireCustomEvent("GachaCollectedChar02");
                    ScoreBonusEXP.gameObject.SetActive(true);
                    ScoreBonusEXP.SetText(levelUpDetails);
                    ScoreBonusEXP.transform.localScale = Vector3.zero;
                    JobManager.CreateAndStart(GuiHelper.ScaleAnimateXY(ScoreBonusEXP.gameObject, Hud.Instance.genericScaleAppear, 0.3f, 0.8f));
                }, ScoreBonusEXP.gameObject));
            }
        }

        container.start();
    }

    #endregion //UIPanel overriders
    #region Other Common Methods

    /// <summary>
    /// Finds the element of the given character in the opposite role, then picks the template
    /// character of that element for the requested role. For example, for Sub it finds the element
    /// of the friend's main character and returns that element's sub template.
    /// </summary>
    private eCharacterId GetReplacementFriendCharacter(eCharacterId charaId, CharacterRole role)
    {
        var otherRole = role == CharacterRole.Main ? CharacterRole.Sub : CharacterRole.Main;
        var element = GetCharacterElement(charaId, otherRole);
        return GetReplacementCharacter(element, role);
    }

    /// <summary>
    /// Returns the element of the first template set whose slot for role holds charaId. It returns
    /// NULL when there is no current stage or no match. Slots beyond a set's length or holding null
    /// are skipped.
    /// </summary>
    private eElementTypeId GetCharacterElement(eCharacterId charaId, CharacterRole role)
    {
        if (Stage.Current == null) return eElementTypeId.NULL;
        var allCharDesc = CharacterPool.Instance.heroTemplates.Values;
        foreach (var charSet in allCharDesc)
        {
            if ((int)role < charSet.Length && charSet[(int)role] != null && charSet[(int)role].characterId == charaId)
                return charSet[(int)role].ElementType;
        }

        return eElementTypeId.NULL;
    }

    /// <summary>
    /// Returns the character of the first template set, in dictionary enumeration order, whose slot
    /// for role has the given element. It returns NULL when there is no current stage or no match.
    /// </summary>
    private eCharacterId GetReplacementCharacter(eElementTypeId element, CharacterRole role)
    {
        if (Stage.Current == null) return eCharacterId.NULL;
        var allCharDesc = CharacterPool.Instance.heroTemplates.Values;
        foreach (var charSet in allCharDesc)
        {
            if ((int)role < charSet.Length && charSet[(int)role] != null && charSet[(int)role].ElementType == element)
                return charSet[(int)role].characterId;
        }

        return eCharacterId.NULL;
    }

    /// <summary>
    /// Stops coroutines this component started with StartCoroutine, such as the floating text and
    /// level label moves.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();
        StopAllCoroutines();
    }

    #endregion //Other common methods

    #region Helper Classes

    /// <summary>
    /// Before and after values for one character that levelled up, handed to the level-up popup.
    /// </summary>
    public class LevelUpChar
    {
        //For detecting user level up
        public eCharacterId charId { get; set; }
        public int prevLevel { get; set; }
        public int level { get; set; }
        public int maxLevel { get; set; }
        public int prevScore { get; set; }
        public int score { get; set; }
        public float prevPower { get; set; }
        public float power { get; set; }

    }

    /// <summary>
    /// Per lunch box data for its main and sub character: ids, DTOs, level-up data, start and final
    /// level and cumulative XP, and whether each is a real inventory slot.
    /// </summary>
    private class LunchBoxParam
    {
        public eElementTypeId elementId { get; set; }
        public eCharacterId mainCharaId      { get; set; }
        public int mainSkillLevel { get; set; }
        public TelreVo.Game.ServiceModel.Dtos.CharacterDto mainCharaDto { get; set; }
        public TelreVo.Game.ServiceModel.Dtos.CharacterLevelUpDto mainLevelUp { get; set; }
        public int mainStartLevel { get; set; }
        public int mainFinalLevel { get; set; }
        public int mainStartXp { get; set; }
        public int mainFinalXp { get; set; }
        public bool mainCharaInInventory { get; set; }
        public int mainBreakCount { get; set; }
        public int mainCurrentBreak { get; set; }
        public int mainNextBreak { get; set; }
        public Dictionary<eExperienceReason, int> mainReason { get; set; }
        
        public eCharacterId subCharaId       { get; set; }
        public int subSkillLevel { get; set; }
        public TelreVo.Game.ServiceModel.Dtos.CharacterDto subCharaDto { get; set; }
        public TelreVo.Game.ServiceModel.Dtos.CharacterLevelUpDto subLevelUp { get; set; }
        public int subStartLevel { get; set; }
        public int subFinalLevel { get; set; }
        public int subStartXp { get; set; }
        public int subFinalXp { get; set; }
        public bool subCharaInInventory { get; set; }
        public int subBreakCount { get; set; }
        public Dictionary<eExperienceReason, int> subReason { get; set; }
        public int subCurrentBreak { get; set; }
        public int subNextBreak { get; set; }
    }

    private enum eExperienceReason
    {
        NORMAL_XP,
        ELIXIR_XP,
        FLAG_XP,
        DOUBLE_XP
    }

    #endregion
}

/*
 * Shows a stamp card for one volume of stamp rows, marking each row as an earned star, a newly
 * earned star to animate, or an upcoming reward, with swipe paging between volumes. OnPreShow
 * works out the highest reachable volume and fills the grid through ShowVolume and PopulateGrid,
 * using the cached volume or one derived from the star total. When a new star animates, its
 * UIStampNode calls back OnStarAnimateComplete, which starts a countdown in OnUpdate that ends by
 * setting isDone. Close presses follow that sequence: the first skips a running animation, a later
 * one ends the wait, and once isDone is set the panel closes.
 */
using System.Collections.Generic;
using TelreVo;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;
using UnityEngine;

public class UIStamp : UIPanel
{
    public Transform grid;
    public UIStampNode template;
    /// <summary>
    /// Indexed by a row's position inside its volume (reqStarCount minus the volume's lowest
    /// reqStarCount), so it must have a slot for every row of the shown volume.
    /// </summary>
    public UIStampNode[] nodes;
    public float widthMargin;
    public float heightMargin;
    public UITextMeshShadow textVolume;
    public UICharacterIcon[] mainCharacterIcon;
	public UIGraphicNumber starCount;
    public UIStampNode newRewardNode;
    public StampItemProperty currentReward;
    public UICharacterBubbleHint bubbleHintPrefab;

    public bool isDone { get; set; }
    public int volume { get; set; }
    private int maxVolume;
    /// <summary>
    /// Star count whose row plays the new-star animation; rows below it are drawn as old stars.
    /// With the default -1 no row animates, and no row with a non-negative reqStarCount counts as
    /// old.
    /// </summary>
    public int newlyAcquiredCount = -1;
    public bool skipAnimation { get; set; }
	private bool isPlayingAnimation = false;
    private bool waitToClose = false;
    private float waitToCloseTimer = 0.0f;
    /// <summary>
    /// Seconds between a star animation finishing and isDone being set; a skipping close press
    /// lowers it to 0.1.
    /// </summary>
    private float waitTimeBeforeClosing = 2.0f;

    public override void OnPreShow()
    {
        base.OnPreShow();
        // Must run before the swipe check below, which reads maxVolume.
        FindMaxVolume();
        isDone = false;
        newRewardNode = null;
        currentReward = null;
        waitTimeBeforeClosing = 2.0f;

        // Clearing first leaves OnCloseClicked as the only close handler across repeated shows.
        btnClose.ClearEventHandler();
        btnClose.AddUniqueEventHandler(OnCloseClicked);

        ShowVolume(GetVolume());

        // Swiping is added only when more than one volume is reachable.
        if (maxVolume > 1)
            GuiManager.Instance.AddSwipeControl(this.transform, OnLeftClicked, OnRightClicked);
    }

    public override void OnPreClose()
    {
        base.OnPreClose();
        btnClose.RemoveEventHandler(OnCloseClicked);
    }

    /// <summary>
    /// The area name of the farthest stage, minus its ABS_AREA prefix and any "_00", is parsed as
    /// the volume; for example, a remainder of "3_00" gives 3. For other area names maxVolume keeps
    /// its earlier value, and int.Parse throws if the remainder is not a number.
    /// </summary>
    private void FindMaxVolume()
    {
        eStageId farthestStageId = Player.Instance.UserState.GetFarthestStage();
        eAreaId areaId = PlayerHelper.GetAreaFromStage(farthestStageId, GameData.Instance.ProgressionData);

        if (areaId.ToString().Contains("ABS_AREA"))
        {
            string tempStr = areaId.ToString().Remove(0, "ABS_AREA".Length);
            tempStr = tempStr.Replace("_00", string.Empty);
            maxVolume = int.Parse(tempStr);
        }
    }

    /// <summary>
    /// Zero means no volume has been chosen yet, so the first call derives one from the star total
    /// and caches it in volume.
    /// </summary>
    public int GetVolume()
    {
        if (this.volume != 0)
        {
            return this.volume;
        }
        else
        {
            this.volume = GetStampVolume();
            return this.volume;
        }
    }

    public static int GetStampVolume()
    {
        var maxstar = PlayerHelper.GetAllStarStickCount( Player.Instance.UserState.Progression );
        // Looks for the row with the highest reqStarCount not above the player's total star count. A
        // player with zero stars, or with no such row, gets volume 1.
        var volume = 1;
        if (maxstar > 0)
        {
            int best = int.MinValue;
            foreach (var row in GameData.Instance.StampData.rows)
            {
                if (row.reqStarCount <= maxstar && row.reqStarCount > best)
                {
                    best = row.reqStarCount;
                    volume = row.volume;
                }
            }
        }
        return volume;
    }

    /// <summary>
    /// Both loops consider only rows of the given volume; the first finds the lowest reqStarCount,
    /// which maps each row to its node slot.
    /// </summary>
    private void PopulateGrid(int volume, StampDto stamp)
    {
        var stampData = GameData.Instance.StampData;
        int startStar = int.MaxValue;
        for (int i = 0; i < stampData.rows.Count; i++)
        {
            if (stampData.rows[i].volume != volume)
                continue;
            if (stampData.rows[i].reqStarCount < startStar)
                startStar = stampData.rows[i].reqStarCount;
        }

        List<eCharacterId> characterRewards = new List<eCharacterId>();
        // Numbering continues across volumes: for volume 3 the counter starts at 60, so its first
        // row shows 61 and starCount ends on the last row's number.
        var totalCounter = (volume - 1) * 30;
        for (int i = 0; i < stampData.rows.Count; i++)
        {
            StampItemProperty item = stampData.rows[i];
            if (item.volume != volume)
                continue;

            // Reduces to reqStarCount - startStar; with startStar 31, a row needing 33 stars goes
            // to node 2.
            var stampIndex = (item.reqStarCount) - (startStar - 1) - 1;

            totalCounter++;

            // The newly reached row animates unless skipping; when skipping, it is drawn as an old
            // star straight away.
            if (item.reqStarCount == newlyAcquiredCount)
            {
                if (!skipAnimation)
                {
                    eCharacterId characterId = eCharacterId.NULL;
                    if (item.rewardTypeId == eItemTypeId.Character)
                    {
                        characterId = (eCharacterId)System.Enum.Parse(typeof(eCharacterId), item.rewardId);
                    }

                    if (item.rewardTypeId != eItemTypeId.NULL)
                    {
                        waitTimeBeforeClosing = 2.0f;
                    }

                    nodes[stampIndex].Set(UIStampNode.eState.NewStar, this, characterId, item.rewardTypeId, totalCounter);
                    newRewardNode = nodes[stampIndex];
                    currentReward = item;
                    // Makes the next close press skip this animation instead of closing.
                    isPlayingAnimation = true;
                }
                else
                {
                    nodes[stampIndex].Set(UIStampNode.eState.OldStar, this);
                }
            }
            else if (item.reqStarCount < this.newlyAcquiredCount)
            {
                nodes[stampIndex].Set(UIStampNode.eState.OldStar, this);
            }
            else if (item.rewardTypeId == eItemTypeId.DiamondFree)
            {
                nodes[stampIndex].Set(UIStampNode.eState.Diamond, this);
            }
            else if (item.rewardTypeId == eItemTypeId.HeroGachaTicket ||
                     item.rewardTypeId == eItemTypeId.MonsterGachaTicket)
            {
                nodes[stampIndex].Set(UIStampNode.eState.Ticket, this, 0, item.rewardTypeId);
            }
            else if (item.rewardTypeId == eItemTypeId.Character)
            {
                eCharacterId characterId = (eCharacterId)System.Enum.Parse(typeof(eCharacterId), item.rewardId);
                nodes[stampIndex].Set(UIStampNode.eState.Character, this, characterId);
            }
            else
            {
                // Any other reward type shows its running number instead of an icon.
                nodes[stampIndex].Set(UIStampNode.eState.Nothing, this, countNumber: totalCounter);
            }

            // Collected for every character row, earned or not, in row order.
            if (item.rewardTypeId == eItemTypeId.Character)
            {
                eCharacterId characterId = (eCharacterId)System.Enum.Parse(typeof(eCharacterId), item.rewardId);
                characterRewards.Add(characterId);
            }

        } // End for

        starCount.SetNumber(totalCounter);

        // Populate main character icon
        for (int i = 0; i < characterRewards.Count; i++)
        {
            mainCharacterIcon[i].Set(characterRewards[i], 1);
            if (mainCharacterIcon[i].nameText != null) mainCharacterIcon[i].nameText.SetActive(true);
        }
    }

    /// <summary>
    /// Counts down only after a star animation has finished; once the timer is used up, it sets
    /// isDone on every frame.
    /// </summary>
    public override void OnUpdate(float deltaT)
    {
        base.OnUpdate(deltaT);

        if (waitToClose)
        {
            if (waitToCloseTimer > 0.0f)
            {
                waitToCloseTimer -= deltaT;
            }
            else
            {
                WaitDone();
            }
        }
    }

    /// <summary>
    /// The countdown starts from waitTimeBeforeClosing as it stands when the animation ends, so an
    /// earlier skip shortens it to 0.1 seconds.
    /// </summary>
    public void OnStarAnimateComplete(UIStampNode node)
    {
        waitToClose = true;
        waitToCloseTimer = waitTimeBeforeClosing;
    }

    /// <summary>
    /// True when the achieved list has an entry for this star amount with positive ClaimTicks.
    /// </summary>
    private bool HasClaimed(StampDto achieved, int star)
    {
        return achieved.achieved.Find(e => e.StarAmount == star && e.ClaimTicks > 0) != null;
    }

    void WaitDone()
    {
        isDone = true;
    }

	public override void OnShow()
	{
		base.OnShow();
	}

    /// <summary>
    /// volume is the format argument for the combined localized string, and the grid is rebuilt for
    /// vol.
    /// </summary>
    public void ShowVolume(int vol)
    {
        volume = vol;
        var l = GameData.Instance.Localization;
        var str = l.Get(eLocalizationId.STAMP_VOLUME) + " " + l.Get(eLocalizationId.NOTIFICATION_COMMON_SCROLLING);
        textVolume.SetText(string.Format(str, volume));

        var stampDto = Player.Instance.UserState.Dto.StampDto;
        PopulateGrid(vol, stampDto);
    }

    /// <summary>
    /// Paging stays between 1 and maxVolume.
    /// </summary>
    void OnLeftClicked(UIButton btn)
    {
        if (volume == 1)
            return;
        ShowVolume(volume - 1);
    }

    void OnRightClicked(UIButton btn)
    {
        if (volume == maxVolume)
            return;
        ShowVolume(volume + 1);
    }

    /// <summary>
    /// Once isDone is set, a press closes at once. During an animation, the first press sets
    /// skipAnimation; the node's coroutine polls this flag and jumps to its end, and the wait then
    /// lasts 0.1 seconds. During the wait, a press ends it. With nothing pending, the press closes
    /// the panel.
    /// </summary>
    private void OnCloseClicked(UIButton btn)
    {
        if (isDone)
        {
            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true);
            return;
        }

        if (isPlayingAnimation && !waitToClose)
        {
            skipAnimation = true;

            // immediatly close the animation
            waitTimeBeforeClosing = 0.1f;
            waitToCloseTimer = 0.0f;

        }
        else if (waitToClose)
        {
            WaitDone();
        }
        else
        {
            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_STAMP, eGUI_Control.GUI_NORMAL, true);
        }
    }
}

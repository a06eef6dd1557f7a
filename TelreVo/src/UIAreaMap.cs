/*
 * Drives one world-map area screen. Awake gathers the child stage, reward, stamp-reward and
 * sealed-hero buttons, and Initialize then loads the background and shows unlocked rewards. In
 * multiplayer, Initialize also fills the shared World boss lists and the rocket characters; in
 * single player it starts the stage remain counter. pathNodes is an ordered list of authored
 * points keyed by event area id, and the lookup methods return indices or positions from it, or
 * -1, the zero vector or NULL when nothing matches. StartAreaTransition flies the main avatar from
 * a node here to a node on another map, and the touch overrides hand gestures to World.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;
using System;

public class UIAreaMap : UIEntity
{
    /// <summary>
    /// Compared with ProgressionDto.AreaId, cast to int to match a stamp row's volume, and its enum
    /// name decides whether sealed-hero nodes are set up.
    /// </summary>
    [SerializeField]
    public eAreaId areaId;
    /// <summary>
    /// Nodes whose eventId is NULL are skipped by the prior-node search and by count labelling;
    /// isDisplayStageNum decides whether a node gets a number label.
    /// </summary>
    [Serializable]
    public class UIAreaPathNode
    {
        public eEventAreaId eventId;
        public Vector3 position;
        public bool isDisplayStageNum = false;
    }
    public GameObject nodeCountLabelTemplate;
    public UIStageRemainCounter stageRemainCounter;
    public SpriteRenderer background;
    /// <summary>
    /// Order matters: the ids returned by the GetNodeId methods are indices into this list.
    /// </summary>
    public List<UIAreaPathNode> pathNodes;

    public Goo goo { get; private set; }

    public UIStageButton[] stageNodes { get; private set; }
    public UIRewardButton[] rewardNodes { get; private set; }
    public UIStampRewardButton[] stampRewardNodes { get; private set; }
    public UISealedHeroButton[] sealedHeroNodes { get; private set; }

    public UIMultiplayerRocketButton rocketShip;
    public UIMultiplayerRocket rocketItem;

    public UIEventPot EventPotButton = null;

    /// <summary>
    /// Read in Initialize's multiplayer branch in step with bossCharacterArray, so it must be set
    /// by then; a face is only loaded for indices inside bossCharacterArray.
    /// </summary>
    protected eStageId[] stageIdArray;
    protected SpriteRenderer[] bossCharacterArray;

    // Area transition
    public delegate void AreaTransitionEnded();
    /// <summary>
    /// Raised at the end of CoStartAreaTransition, and only if something is subscribed.
    /// </summary>
    public event AreaTransitionEnded AreaTransitionEndedEvent;

    #region Events/Delegates
    public override void Awake()
    {
        goo = GetComponentInChildren<Goo>();
        stageNodes = GetComponentsInChildren<UIStageButton>();
        // Passing true also collects inactive buttons: reward buttons are found here while
        // inactive, and GetNextAvailableRewardButton needs exactly those inactive ones.
        rewardNodes = GetComponentsInChildren<UIRewardButton>(true);
        stampRewardNodes = GetComponentsInChildren<UIStampRewardButton>(true);
        sealedHeroNodes = GetComponentsInChildren<UISealedHeroButton>(true);

        // A rocket set in the inspector is kept; otherwise only active children are searched.
        if( rocketShip == null )
        {
            rocketShip = GetComponentInChildren<UIMultiplayerRocketButton>();
        }
    }
    #endregion

    #region UI Methods
    public virtual void Initialize(int areaIdx)
    {
        // For areaIdx 3 this builds "A3" and loads "World/Areas/A3/A3.png". The local string hides
        // the areaId field inside this method.
        string areaId = "A" + areaIdx;
        background.sprite = ResourcesManager.Load<Sprite>("World/Areas/" + areaId + "/" + areaId + ".png");
        AssignRewardNodes();
        AssignMultiplayerRocketShip();

        if (World.IsMultiplayer)
        {
            // The lists are replaced on every call, so they hold only this area's bosses, one
            // entry per stageIdArray element.
            World.bossCharacterIdList = new List<eCharacterId>();
            World.bossLevelList = new List<int>();
            World.bossSkillIdList = new List<eSkillId>();
            World.bossSkillLevelList = new List<int>();

            eCharacterId charId;
            int level;
            eSkillId skillId;
            int skillLevel;
            for (int x = 0; x < stageIdArray.Length; ++x)
            {
                // The out values are added even when isFound is false, so the four World lists
                // stay index-aligned with stageIdArray.
                bool isFound = StageUtils.FindBoss(stageIdArray[x], out charId, out level, out skillId, out skillLevel);

                if (isFound == true && x < bossCharacterArray.Length)
                {
                    StageCharacter.LoadFaceIntoSprite(bossCharacterArray[x], charId, skillId, skillLevel, false);
                }
                World.bossCharacterIdList.Add(charId);
                World.bossLevelList.Add(level);
                World.bossSkillIdList.Add(skillId);
                World.bossSkillLevelList.Add(skillLevel);
            }

            PlayerSummaryDto userData = Player.Instance.UserState.Summary;

            // Expects at least one lunch box item and uses only the first.
            LunchBoxItem item = Player.Instance.UserState.GetLunchBoxItems()[0];

            Character MainChar = item.Main;
            Character SubChar = item.Sub;

            // The sub character is optional; without it, zeros are sent for its id, level and
            // skill level.
            if (SubChar != null)
            {
                rocketItem.SetCharacter(MainChar.Id, MainChar.Dto.Level, MainChar.Dto.SkillLevel, SubChar.Id, SubChar.Dto.Level, SubChar.Dto.SkillLevel);
            }
            else
            {
                rocketItem.SetCharacter(MainChar.Id, MainChar.Dto.Level, MainChar.Dto.SkillLevel, 0, 0, 0);
            }

            //setting the machine color
            eElementTypeId eleType = GameData.Instance.CharacterData.GetProperties(userData.MainHero.Id).elementType;
            // The belt colour comes from the element type of the summary's MainHero, not from the
            // lunch box main character.
            rocketItem.SetRocketBeltColor(eleType);
        }
        else
        {
            stageRemainCounter.Init(this);
        }
    }

    public void Unload()
    {
        // Releases the sprite loaded by Initialize.
        ResourcesManager.Unload(background.sprite);
    }

    /// <summary>
    /// Linear scan where the first match wins. A missing id and a node placed at the origin both
    /// give Vector3.zero.
    /// </summary>
    public Vector3 GetNodePositionForStage(eEventAreaId eventId)
    {
        if (pathNodes == null)
        {
            return Vector3.zero;
        }
        for (int i = 0; i < pathNodes.Count; ++i)
        {
            UIAreaPathNode node = pathNodes[i];
            if (node.eventId == eventId)
            {
                return node.position;
            }
        }
        return Vector3.zero;
    }

    public int GetNodeIdForStage(eEventAreaId eventId)
    {
        if (pathNodes == null)
        {
            return -1;
        }
        // FindIndex already yields -1 when no node matches, so callers get either a valid index or
        // -1.
        var result = pathNodes.FindIndex(
            (UIAreaPathNode node) =>
            {
                return node.eventId == eventId;
            }
        );
        if (result >= 0)
        {
            return result;
        }
        return -1;
    }

    public int GetNodeIdPriorToStage(eEventAreaId eventId)
    {
        var index = GetNodeIdForStage(eventId);
        if (index == -1)
        {
            return -1;
        }
        // Resolves the event to its index, then walks backward from there.
        return GetNodeIdPriorToStage(index);
    }

    /// <summary>
    /// Walks back from index-1 to the nearest node with a non-NULL event. With nodes [S1, NULL,
    /// NULL, S2] and index 3, it checks 2 and 1, then returns 0. Index 0 gives -1. The index must
    /// not exceed pathNodes.Count.
    /// </summary>
    public int GetNodeIdPriorToStage(int index)
    {
        for (int i = index - 1; i >= 0; --i)
        {
            var id = pathNodes[i].eventId;
            if (id != eEventAreaId.NULL)
            {
                return i;
            }
        }
        return -1;
    }

    public eEventAreaId GetNodeEventAreaIdPriorToStage(eEventAreaId eventId)
    {
        var index = GetNodeIdPriorToStage(eventId);
        if (index == -1)
        {
            // NULL covers two cases: the event is not on the path, or no earlier node has an
            // event.
            return eEventAreaId.NULL;
        }
        return pathNodes[index].eventId;
    }

    /// <summary>
    /// Searches only the stage buttons that were active when Awake ran.
    /// </summary>
    public UIStageButton GetStageNodeForStage(eEventAreaId eventId)
    {
        if (stageNodes == null)
        {
            return null;
        }
        for (int i = 0; i < stageNodes.Length; ++i)
        {
            UIStageButton node = stageNodes[i];
            if (node.eventAreaId == eventId)
            {
                return node;
            }
        }
        return null;
    }
    #endregion

    private void AssignMultiplayerRocketShip()
    {
        // The rocket is shown only once progression makes the first multiplayer stage available.
        bool b = PlayerHelper.IsEventAreaAvailable(eEventAreaId.SBS_MULTIAREA01_NEW_STAGE01, Player.Instance.UserState.Progression);

        if( rocketShip != null )
        {
            rocketShip.SetActive( b );

            NewFlags d = PlayerState.GetNewFlags();

            // Until the multiplayer popup has been viewed, the rocket stays hidden even when it is
            // active.
            if( d.isViewedMultiplayerPopup == false )
                rocketShip.ToggleRocketVisibility(false);
        }
    }

    private void CreateCountLabels()
    {
        if (pathNodes == null)
        {
            return;
        }

        // Numbers count only labelled nodes, starting at 1. Nodes [S1 shown, NULL, S2 hidden, S3
        // shown] get labels 1 and 2.
        int index = 1;
        for (int i = 0; i < pathNodes.Count; ++i)
        {
            var node = pathNodes[i];
            if (node.eventId != eEventAreaId.NULL && node.isDisplayStageNum)
            {
                var labelGo = GameObject.Instantiate(nodeCountLabelTemplate, node.position, Quaternion.identity) as GameObject;
                labelGo.SetActive(true);
                // Assigning transform.parent keeps the world position set by Instantiate.
                labelGo.transform.parent = this.transform;
                labelGo.GetComponent<UITextMeshShadow>().SetText(index++);
            }
        }
    }

    private void AssignRewardNodes()
    {
        var progression = Player.Instance.UserState.Progression.Find((ProgressionDto e) => e.AreaId == areaId);
        if (progression == null)
        {
            // An area with no progression entry also skips the stamp and sealed-hero setup below.
            return;
        }

        //  Assign LevelReward, AreaReward
        for (int i = 0; i < progression.UnlockedRewards.Count; ++i)
        {
            ProgressionRewardDto reward = progression.UnlockedRewards[i];

            // A reward whose reset time is still in the future is not shown.
            if (reward.RewardResetTicks > WorldClock.Instance.Ticks ) { continue; }

            // Each reward takes the first inactive button with its pack id, and activating it
            // makes the next reward with the same id take the next button. Rewards with no free
            // button are dropped.
            UIRewardButton node = GetNextAvailableRewardButton(reward.Id);
            if (node == null)
            {
                continue;
            }
            node.SetActive(true);
            node.textType.SetText(reward.RewardType.ToString() + "\n" + reward.RewardId);
            node.textAmount.SetText(reward.RewardAmount);
        }

        StampDto sd = Player.Instance.UserState.Dto.StampDto;
        if ( sd.achieved != null && stampRewardNodes != null )
        {
            // A ClaimTicks of 0 marks an achieved stamp as unclaimed.
            List<StampItem> unclaimedStampItems = sd.achieved.FindAll( (StampItem a) => a.ClaimTicks == 0 );

            for (int i = unclaimedStampItems.Count - 1; i >= 0; --i)
            {
                int reqStar = unclaimedStampItems[i].StarAmount;

                // get stamp item property
                StampItemProperty itemProperty = GameData.Instance.StampData.rows.Find((StampItemProperty e) => e.reqStarCount == reqStar);

                // Only stamps whose volume equals this area's enum value are placed here.
                if (itemProperty.volume != (int)areaId) { continue; }

                for (int j = 0; j < stampRewardNodes.Length; ++j)
                {
                    // 어떤 노드에 들어가는지 예비심사
                    if (stampRewardNodes[j].IsCompatiable(itemProperty) == true)
                    {
                        // The first compatible node takes the reward, and later nodes are not
                        // tried.
                        stampRewardNodes[j].AddReward(itemProperty);

                        break;
                    }
                }
            }
        }

        if (areaId.ToString().Contains("ABS_AREA"))
        {
            // Takes the first run of digits in the enum name; a name ending "AREA2" gives 2. With
            // no digits, TryParse fails and partNum stays 0, so sealed heroes are left as they
            // are.
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"\d+");
            System.Text.RegularExpressions.Match m = r.Match(areaId.ToString());

            int partNum = 0;
            Int32.TryParse(m.Value, out partNum);
            if (partNum != 0)
            {
                List<StampItemProperty> _list = PlayerHelper.GetFilteredStampDataByVolume(partNum, GameData.Instance.StampData, eItemTypeId.Character);

                for (int i = 0; i < sealedHeroNodes.Length; ++i)
                {
                    // Each node is reset, then matched by its preassigned id to a filtered
                    // character stamp. A matched stamp is removed so it is used only once.
                    sealedHeroNodes[i].InitializeCharacter();
                    for (int j = 0; j < _list.Count; ++j)
                    {
                        if (sealedHeroNodes[i].preAssignedCharIdStr == _list[j].rewardId)
                        {
                            sealedHeroNodes[i].SetState(_list[j], sd);

                            _list.RemoveAt(j);
                            break;
                        }
                    }

                    // Once every stamp has been placed, the remaining nodes are not reset at all.
                    if (_list.Count == 0) { break; }
                }
            }
        }
    }

    private UIRewardButton GetNextAvailableRewardButton(eRewardPackId rewardId)
    {
        // Ensure ordering of assignment, reward1, reward2, etc.
        // Find first inactive reward node with a matching rewardId
        foreach (var node in rewardNodes)
        {
            if (!node.activeSelf() && node.rewardId == rewardId)
            {
                return node;
            }
        }
        return null;
    }

    // Use for restore compensation sealed hero
    public UISealedHeroButton GetSealedHeroNode(string charIdStr)
    {
        if( sealedHeroNodes.Length == 0 ) { return null; }

        // Returns the first node whose preassigned id matches, or null.
        for(int i=0; i<sealedHeroNodes.Length; ++i)
        {
            if( sealedHeroNodes[i].preAssignedCharIdStr == charIdStr )
            {
                return sealedHeroNodes[i];
            }
        }

        return null;
    }

    #region Area Transition
    public void StartAreaTransition(
        eEventAreaId currentEventAreaId,
        UIAreaMap nextAreaMap,
        eEventAreaId nextEventAreaId)
    {
        StartCoroutine(CoStartAreaTransition(currentEventAreaId, nextAreaMap, nextEventAreaId));
    }

    private IEnumerator CoStartAreaTransition(
        eEventAreaId currentEventAreaId,
        UIAreaMap nextAreaMap,
        eEventAreaId nextEventAreaId) 
    {
        UIAvatarMain avatar = World.Instance.avatarManager.mainAvatar;

        //Set avatar at start of transition
        Vector3 tempPos = GetNodePositionForStage(currentEventAreaId);
        // Starts the avatar at this map's node, or at the origin's x and y if the event is not on
        // the path.
        avatar.SetPosition(tempPos);

        //Bring camera to avatar
        float time = 0;
        float duration = 0.5f;
        Vector2 camStartPt = World.Instance.worldCamera.transform.position;
        Vector2 camEndPt = avatar.transform.position;

        // Pans the camera to the avatar over 0.5 s; at time 0.25 it is halfway. The MoveTo after
        // the loop snaps to the end, because the last frame stops short of t=1.
        while (time < duration)
        {
            World.Instance.MoveTo(Vector2.Lerp(camStartPt, camEndPt, time / duration));
            yield return new WaitForEndOfFrame();
            time += Time.deltaTime;
        }
        World.Instance.MoveTo(camEndPt);

        //Grow balloon
        yield return StartCoroutine(avatar.GrowBalloon());

        //Set up spline
        Spline.Path p = new Spline.Path();

        // Four control points rise 1000 units above the start, cross, then drop 1000 onto the
        // destination node on the next map. The destination z is set to the start z so the curve
        // stays at one depth.
        p.path = new Vector3[4];
        p.path[0] = avatar.CurrentPosition;
        p.path[1] = p.path[0];
        p.path[1].y += 1000f;
        p.path[3] = nextAreaMap.GetNodePositionForStage(nextEventAreaId);
        p.path[3].z = p.path[0].z;
        p.path[2] = p.path[3];
        p.path[2].y += 1000f;

        time = 0f;
        duration = 3f;

        // Shadow hidden for the 3-second flight, and the camera follows the avatar every frame.
        avatar.shadow.SetActive(false);
        AudioUtils.FireCustomEvent("TutorialCharFlies01", 2f);

        while (time < duration)
        {
            avatar.SetPosition(Spline.Interp(p, time / duration, EasingType.Linear));
            World.Instance.MoveTo(avatar.CurrentPosition);
            yield return new WaitForEndOfFrame();
            time += Time.deltaTime;
        }

        // Snaps to the exact destination, since the last sample ran below t=1.
        avatar.SetPosition(p.path[3]);

        avatar.shadow.SetActive(true);

        yield return StartCoroutine(avatar.ShrinkBalloon());

        // Notify that animation has completed
        if (AreaTransitionEndedEvent != null)
        {
            AreaTransitionEndedEvent();
        }
    }
    #endregion

    #region Touch Events Methods
    public override bool OnDrag(Vector2 pos, Vector2 delta)
    {
        // Returns false, and so does OnPinchPan, instead of passing to the base handler as the
        // other overrides do.
        World.Instance.DragArea(delta);

        return false;
    }

    public override bool OnUp(Vector2 pos, bool cancel, Vector2 delta)
    {
        // Only releases with more than 20 units of horizontal movement start a smooth scroll.
        if (Mathf.Abs(delta.x) > 20f)
        {
            World.Instance.SmoothScrollArea(delta);
        }

        return base.OnUp(pos, cancel, delta);
    }

    public override bool OnPinch(float delta)
    {
        World.Instance.RequestZoom(delta);

        return base.OnPinch(delta);
    }


    public override bool OnPinchPan(Vector2 delta)
    {
        World.Instance.DragArea(delta);

        return false;
    }

    public override bool OnDoubleTap()
    {
        World.Instance.ToggleMinMaxZoom();

        return base.OnDoubleTap();
    }
    #endregion
}

/*
 * Places the player's own avatar and friends' avatars on the area map and controls how friend
 * groups expand and collapse. Initialize positions the main avatar and then, when online,
 * refreshes the friend list; the refresh callback requests each friend's progression and builds
 * one avatar per friend at the anchor of the farthest event area that friend cleared. Two
 * dictionaries keyed by event area are shared by all methods: friendsGrouped holds the Friend data
 * and friendsAvatarGrouped holds the instantiated UIAvatar objects in the same order. The first
 * avatar of a multi-friend group toggles between a stacked layout and a grid layout, and a touch
 * elsewhere on the screen collapses every group again.
 */
using TelreVo;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game;
using TelreVo.Net;

public class AvatarManager : MonoBehaviour
{
	public GameObject avatarTemplate;
	public GameObject avatarPrefab;
	public UIAvatarMain mainAvatar;
    public bool IsIdle { get; private set; }

	AreaManager areaManager;
    /// <summary>
    /// Set while a friend details panel opened from an avatar is on screen and cleared when that
    /// panel is popped; while it is true, touches do not collapse the friend groups.
    /// </summary>
    private bool detailsOpened;

    public void Initialize(AreaManager areaManager)
    {
        this.areaManager = areaManager;

        // The main avatar is placed before friends are requested, so it appears even when offline
        // or before the friend request has answered.
        InitializeMainAvatar();
        if (!Connection.Instance.IsStayOffline())
        {
            GetFriends();
        }

        // A touch that hits no UIAvatar, while no details panel is open, undoes
        // HandleFirstFriendClick for every group. It reshows each group's first avatar, resets its
        // click state to collapsed and slides every other active avatar back onto the stack,
        // hiding each one when its move ends.
        GuiManager.Instance.OnTouched += delegate(UIEntity entity)
        {
            var avatar = entity as UIAvatar;

            if (detailsOpened || avatar != null) return;

            var stageIds = new List<eEventAreaId>(friendsAvatarGrouped.Keys);
            float xpos, ypos, zpos = 15;
            for (int i = 0; i < stageIds.Count; i++)
            {
                if (friendsAvatarGrouped[stageIds[i]].Count == 0)
                {
                    continue;
                }

                friendsAvatarGrouped[stageIds[i]][0].gameObject.SetActive(true);
                friendsAvatarGrouped[stageIds[i]][0].PlayIdleAnimation(true);
                friendsAvatarGrouped[stageIds[i]][0].clickHandlerState = false;
                if (friendsAvatarGrouped[stageIds[i]].Count > 1)
                {
                    var sprite = friendsAvatarGrouped[stageIds[i]][0].portrait.GetComponent<ex3DSprite>();
                    // An enabled portrait sprite marks a group left in the expanded "shy" state,
                    // whose first avatar was moved by -15 in z. The +15 here is applied only in
                    // that state, so a collapsed group is not pushed further on every touch.
                    if (sprite.enabled)
                    {
                        friendsAvatarGrouped[stageIds[i]][0].transform.localPosition += new Vector3(0, 0, zpos);
                    }
                    sprite.enabled = false;
                    friendsAvatarGrouped[stageIds[i]][0].PlayIdleAnimation(true);
                    friendsAvatarGrouped[stageIds[i]][0].Stalker.gameObject.SetActive(true);
                }
                for (int ii = 1; ii < friendsAvatarGrouped[stageIds[i]].Count; ii++)
                {
                    if (!friendsAvatarGrouped[stageIds[i]][ii].activeSelf())
                    {
                        continue;
                    }
                    // These offsets are the negation of the expansion offsets, so each avatar
                    // returns to the shared stage point; for example ii = 5 at scale 1 moves by
                    // (-140, 140, 15) after having expanded by (140, -140, -15).
                    xpos = -(ii % 4) * 140 * friendsAvatarGrouped[stageIds[i]][ii].transform.localScale.x;
                    ypos = (float)(Math.Truncate((double)ii / 4)) * 140 * friendsAvatarGrouped[stageIds[i]][ii].transform.localScale.y;
                    friendsAvatarGrouped[stageIds[i]][ii].gameObject.SetActive(true);
                    JobManager.CreateAndStart(GuiHelper.TranslateBy(friendsAvatarGrouped[stageIds[i]][ii].gameObject, new Vector3(xpos, ypos, zpos), 0.1f, delegate(GameObject obj) {
                        obj.SetActive(false);
                    }));
                }
            }
        };
    }

    //cache friends
    void GetFriends()
    {
        // InitializeFriends runs only inside the refresh callback, so the avatars are built from
        // the refreshed Friends.All list.
        Friends.Refresh(FriendDto.eClearNotification.NONE, () =>
        {
            InitializeFriends();
        });
    }

    void InitializeMainAvatar()
    {
        // The first AreaTransitionSequence in the sequence list, if there is one, decides the
        // start node; otherwise the avatar stands at the farthest stage the player has cleared and
        // collected.
        AreaTransitionSequence sequence = null;
        var sequences = SequenceManager.Instance.AllSequences;
        for (int s = 0; s < sequences.Count; s++)
        {
            sequence = sequences[s] as AreaTransitionSequence;
            if (sequence != null) break;
        }

        var mainAvatarPosition = Vector3.zero;
        if (sequence != null)
        {
            // This path looks the node up by the stage id as a string, while the fallback path
            // looks it up by event area id.
            var currStageId = sequence.stageId.ToString();
            areaManager.GetNodePosition(currStageId, ref mainAvatarPosition);
        }
        else
        {
            eEventAreaId eventAreaId;
            mainAvatarPosition = GetFarthestPlayerPosition(Player.Instance.UserState.Progression, out eventAreaId);    
        }

        mainAvatar.SetPosition(mainAvatarPosition);
        mainAvatar.Initialize();
        // ShowAvatar can still keep the avatar hidden in multiplayer or before a main character is
        // chosen.
        ShowAvatar(true);
    }

    /// <summary>
    /// Per event area, the instantiated friend avatars. Index 0 is the group leader, which shows
    /// the count and handles expansion, and each index matches the same index in friendsGrouped for
    /// that area.
    /// </summary>
    Dictionary<eEventAreaId, List<UIAvatar>> friendsAvatarGrouped = new Dictionary<eEventAreaId,List<UIAvatar>>();
    /// <summary>
    /// Per event area, the friends whose farthest cleared area it is, sorted by their score in that
    /// area with the highest first, and cut to at most 12.
    /// </summary>
    Dictionary<eEventAreaId, List<Friend>> friendsGrouped = new Dictionary<eEventAreaId, List<Friend>>();

    void InitializeFriends()
    {
        // With no friends the method returns before clearing, so any groups that were already
        // built stay as they are.
        if (Friends.All.Count == 0) return;

        friendsAvatarGrouped.Clear();
        friendsGrouped.Clear();

        // Player ids are sent in Friends.All order, and the response's Progression list is read
        // back by the same index i to pair each result with its friend.
        var ids = new List<string>(Friends.All.Count);
        for (int i = 0; i < Friends.All.Count; i++)
        {
            ids.Add(Friends.All[i].Dto.PlayerId);
        }

        Connection.Instance.Server.GetFriendsProgression(ids,
            response =>
            {
                var res = response.Object as GetFriendsProgressionResponseDto;
                eEventAreaId eventAreaId;

                for (int i = 0; i < Friends.All.Count; i++)
                {
                    // Friends with null or empty progression are skipped and get no avatar.
                    if (res.Progression[i] != null && res.Progression[i].Count > 0)
                    {
                        eventAreaId = GetFarthestCleared(res.Progression[i]);

                        if (!friendsGrouped.ContainsKey(eventAreaId))
                        {
                            friendsGrouped[eventAreaId] = new List<Friend>();
                        }
                        
                        //Quick hack to pass Progression data to preloaded friendlist
                        Friends.All[i].Progression = res.Progression[i];
                        
                        friendsGrouped[eventAreaId].Add(Friends.All[i]);
                    }
                }

                //remove every friend avatar beyond 12 per stage to keep things simple first
                var stages = new List<eEventAreaId>(friendsGrouped.Keys);
                // Each group is sorted by the friend's score in that area in descending order,
                // because y is compared to x, so trimming past the 12th entry keeps the top 12
                // scorers.
                for (int s = 0; s < stages.Count; s++)
                {
                    //Quick hack, ordering friends by stage score 
                    friendsGrouped[stages[s]].Sort((x, y) => GetScore(y.Progression, stages[s]).CompareTo(GetScore(x.Progression, stages[s])));

                    if (friendsGrouped[stages[s]].Count > 12)
                    {
                        friendsGrouped[stages[s]].RemoveRange(12, friendsGrouped[stages[s]].Count - 12);
                    }
                }

                //quick hack for truncating avatar at maximum of 50 since each friend requires the creation of a whole instance of the avatar
                if (stages.Count > 50)
                {
                    // With more than 50 areas, the areas are ranked by their top friend's all-time
                    // high score, highest first, and every area after the 50th is removed from
                    // friendsGrouped.
                    stages.Sort((x,y) => friendsGrouped[y][0].Dto.AllTimeHighScore.CompareTo(friendsGrouped[x][0].Dto.AllTimeHighScore));
                    for (int s = 50; s < stages.Count; s++ )
                    {
                        friendsGrouped.Remove(stages[s]);
                    }
                }
                // Keeps the stage list in step with the dictionary after the trimming above, so
                // the build loop below reads only areas that still exist.
                stages.RemoveAll(s => !friendsGrouped.ContainsKey(s));

                var stagePosition = Vector3.zero;
                GameObject avatarObject;
                UIAvatar avatar;
                for (int s = 0; s < stages.Count; s++)
                {
                    if (!friendsAvatarGrouped.ContainsKey(stages[s]))
                    {
                        friendsAvatarGrouped[stages[s]] = new List<UIAvatar>();
                    }

                    // Every avatar of one area starts at the same anchor point, stacked on the
                    // others; only expanding spreads them into the grid.
                    stagePosition = GetFriendPosition(stages[s]);
                    for (var j = 0; j < friendsGrouped[stages[s]].Count; j++)
                    {
                        avatarObject = Instantiate(avatarPrefab) as GameObject;
                        avatarObject.transform.parent = this.transform;
                        avatar = avatarObject.GetComponent<UIAvatar>();
                        avatar.Initialize(friendsGrouped[stages[s]][j]);
                        avatar.evtAreaId = stages[s];
                        avatar.SetPosition(stagePosition);
                        friendsAvatarGrouped[stages[s]].Add(avatar);
                    }
                    // A copy taken after all of this area's avatars have been added, shared by the
                    // swipe control of every non-leader details panel.
                    var friendList = new List<UIAvatar>(friendsAvatarGrouped[stages[s]]);
                    for (var j = 0; j < friendsGrouped[stages[s]].Count; j++)
                    {
                        // Copies the loop counter so each handler keeps its own index; a lambda
                        // that captured j directly would see j's final value.
                        int index = j;
                        // Non-leader avatars open a details panel whose swipe control starts at
                        // their own place in the group; the leader gets its handler after this
                        // loop.
                        if (j > 0)
                        {
                            friendsAvatarGrouped[stages[s]][j].AddUniqueEventHandler(delegate(UIButton btn)
                            {
                                GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_FRIEND_DETAILS, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, panel =>
                                {
                                    detailsOpened = true;
                                    var friendDetailsPanel = (UIFriendDetails)panel;
                                    var friendAvatar = btn as UIAvatar;
                                    friendDetailsPanel.Initialize(friendAvatar.friend, friendAvatar.profileTexture);
                                    panel.evOnPopped += delegate
                                    {
                                        detailsOpened = false;
                                    };

                                    friendDetailsPanel.AddSwipeControl(friendList, index);
                                });
                            });
                        }
                        else
                        {
                            // Only the leader is activated here and has its profile picture
                            // loaded; the other avatars load theirs when the group expands.
                            friendsAvatarGrouped[stages[s]][j].gameObject.SetActive(true);
                            friendsAvatarGrouped[stages[s]][j].InitProfilePic();
                        }
                    }

                    //set first friend “smiling”
                    friendsAvatarGrouped[stages[s]][0].portrait.GetComponent<ex3DSprite>().enabled = false; 
                    friendsAvatarGrouped[stages[s]][0].PlayIdleAnimation(true);

                    // A group of two or more shows its size on the leader, toggles expansion on
                    // click and links the second avatar through SetupStalker. A single friend
                    // opens its details directly, with no swipe control.
                    if (friendsAvatarGrouped[stages[s]].Count > 1)
                    {
                        friendsAvatarGrouped[stages[s]][0].SetText(friendsAvatarGrouped[stages[s]].Count.ToString());
                        friendsAvatarGrouped[stages[s]][0].AddUniqueEventHandler(HandleFirstFriendClick(friendsAvatarGrouped[stages[s]].Count));
                        friendsAvatarGrouped[stages[s]][0].SetupStalker(friendsAvatarGrouped[stages[s]][1]);
                    }
                    else
                    {
                        friendsAvatarGrouped[stages[s]][0].AddUniqueEventHandler(delegate(UIButton btn)
                        {
                            GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_FRIEND_DETAILS, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, panel =>
                            {
                                detailsOpened = true;
                                var friendDetailsPanel = (UIFriendDetails)panel;
                                var friendAvatar = btn as UIAvatar;
                                friendDetailsPanel.Initialize(friendAvatar.friend, friendAvatar.profileTexture);
                                panel.evOnPopped += delegate
                                {
                                    detailsOpened = false;
                                };
                            });
                        });
                    }
                }
            }, null);
    }

    /// <summary>
    /// Builds the leader's click handler, with the group size fixed when the handler is made. A
    /// click while clickHandlerState is false spreads the other avatars into a four-column grid,
    /// hides the leaders of all other areas and sets the state to true. A click while the state is
    /// true opens the leader's details with a swipe control over the whole group. The touch handler
    /// in Initialize sets the state back to false.
    /// </summary>
    public UIButton.ButtonEventHandler HandleFirstFriendClick(int count)
    {
        return delegate(UIButton btn)
        {
            var friendAvatar = btn as UIAvatar;
            var expand = friendAvatar.clickHandlerState;
            if (!expand)
            {
                //handle expanding out
                float xpos, ypos, zpos = -15;
                for (int i = 1; i < count; i++)
                {
                    // Grid slot of avatar i: column i % 4 to the right and row i / 4 downward, 140
                    // units apart and scaled by the avatar's own scale; for i = 6 at scale 1 the
                    // move is (280, -140, -15).
                    xpos = (i % 4) * 140 * friendsAvatarGrouped[friendAvatar.evtAreaId][i].transform.localScale.x;
                    ypos = -(float)(Math.Truncate((double)i / 4)) * 140 * friendsAvatarGrouped[friendAvatar.evtAreaId][i].transform.localScale.y;
                    friendsAvatarGrouped[friendAvatar.evtAreaId][i].gameObject.SetActive(true);
                    friendsAvatarGrouped[friendAvatar.evtAreaId][i].InitProfilePic();
                    JobManager.CreateAndStart(GuiHelper.TranslateBy(friendsAvatarGrouped[friendAvatar.evtAreaId][i].gameObject, new Vector3(xpos, ypos, zpos), 0.1f));
                }
                // The leader also moves by -15 in z; the touch handler recognises this state by
                // the enabled portrait sprite and moves the leader back.
                friendsAvatarGrouped[friendAvatar.evtAreaId][0].transform.localPosition += new Vector3(0, 0, zpos);

                //hide other avatars
                var stageIds = new List<eEventAreaId>(friendsAvatarGrouped.Keys);
                for (int i = 0; i < stageIds.Count; i++)
                {
                    if (stageIds[i] == friendAvatar.evtAreaId)
                    {
                        continue;
                    }
                    //subsequent avatars for other stages remain hidden
                    friendsAvatarGrouped[stageIds[i]][0].gameObject.SetActive(false);
                }

                //set first friend “shy”
                friendAvatar.portrait.GetComponent<ex3DSprite>().enabled = true;
                friendAvatar.PlayIdleAnimation(false);

                friendAvatar.clickHandlerState = true;

                if (friendAvatar.Stalker != null)
                {
                    friendAvatar.Stalker.gameObject.SetActive(false); 
                }
            }
            else if (expand == true)
            {
                //handle opening friend details
                GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_FRIEND_DETAILS, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, panel =>
                {
                    detailsOpened = true;
                    var friendDetailsPanel = (UIFriendDetails)panel;
                    friendDetailsPanel.Initialize(friendAvatar.friend, friendAvatar.profileTexture);
                    panel.evOnPopped += delegate
                    {
                        detailsOpened = false;
                    };

                    // The swipe starts at index 0, the leader, and uses the live group list
                    // instead of a copy.
                    friendDetailsPanel.AddSwipeControl(friendsAvatarGrouped[friendAvatar.evtAreaId], 0);
                });
            }
        };
    }

    public void Tick(float dt)
    {
        mainAvatar.Tick(dt);
    }

    public void ShowAvatar(bool show)
    {
        // In multiplayer, or before a main character is selected, the avatar is hidden whatever
        // show asks for; otherwise SetActive is called only when the active state would change.
        if (World.IsMultiplayer || !Player.Instance.UserState.HasSelectedMainCharacter())
        {
            mainAvatar.gameObject.SetActive(false);
        }
        else if (show != mainAvatar.gameObject.activeSelf)
        {
            mainAvatar.gameObject.SetActive(show);
        }
    }

    //QuickHack
    int GetScore(List<ProgressionDto> progression, eEventAreaId evtAreaId)
    {
        // Searches the progression entries, and the unlocked stages within each, from last to
        // first. It returns the score of the first stage that maps to evtAreaId, or 0 if none
        // does, which puts such friends last in the descending sort.
        for (int i = progression.Count - 1; i >= 0; i--)
        {
            for (int ii = progression[i].UnlockedStages.Count - 1; ii >= 0; ii--)
            {
                var id = PlayerHelper.GetEventAreaFromInner(progression[i].UnlockedStages[ii].Id, GameData.Instance.ProgressionData);
                if (id == evtAreaId)
                {
                    return progression[i].UnlockedStages[ii].Score;
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Walks progression from the last entry and its last stage backwards and takes the first stage
    /// whose name contains neither BONUS nor MULTIPLAYER and whose coin reward was collected.
    /// </summary>
    Vector3 GetFarthestPlayerPosition(List<ProgressionDto> progression, out eEventAreaId farthestEventAreaId)
    {
        eStageId farthestStageId = 0;
        // Find the farthest stage that the player has cleared.
        for (int i = progression.Count - 1; i >= 0; i--)
        {
            for (int ii = progression[i].UnlockedStages.Count - 1; ii >= 0; ii--)
            {
                var p = progression[i].UnlockedStages[ii];
                string str = p.Id.ToString();
                if (str.Contains("BONUS") || str.Contains("MULTIPLAYER"))
                    continue;

                if (!p.CollectedCoinReward)
                {
                    //Completed but not collected, it could mean player left in the middle of time afflict
                    continue;
                }
                else
                {
                    farthestStageId = p.Id;
                    break;
                }
            }

            // Stops the outer loop once a stage is found, so earlier progression entries are not
            // searched.
            if (farthestStageId != eStageId.NULL)
            {
                break;
            }
        }

        // When no stage qualifies, the named starting stage is used, so a player with no cleared
        // stage still gets a map position.
        if (farthestStageId == eStageId.NULL)
        {
            farthestStageId = eStageId.SBS_AREA01_NORMAL_STAGE01;
        }
        //Get eventAreaId from inner
        farthestEventAreaId = PlayerHelper.GetEventAreaFromInner(farthestStageId, GameData.Instance.ProgressionData);
        var result = Vector3.zero;
        areaManager.GetNodePosition(farthestEventAreaId, ref result);
        return result;
    }

    //Find the farthest stage in main avatar upto friend avatar should position
    eEventAreaId GetFarthestCleared(List<ProgressionDto> progression)
    {
        // Passes the normal and bonus stage types to the shared cleared-stage helper; a friend
        // whose stage maps to no event area is placed at the first area.
        var farthestStageId = PlayerState.GetFarthestClearedStage(progression, eStageTypeId.STY_NORMAL, eStageTypeId.STY_BONUS);
        //Get eventAreaId from inner
        var farthestEventAreaId = PlayerHelper.GetEventAreaFromInner(farthestStageId, GameData.Instance.ProgressionData);
        if (farthestEventAreaId == eEventAreaId.NULL)
        {
            //The player doesn't not reach the first evtArea yet
            return eEventAreaId.SBS_AREA01_NEW_STAGE01;
        }
        return farthestEventAreaId;
    }

    Vector3 GetFriendPosition(eEventAreaId farthestEventAreaId)
    {
        var result = Vector3.zero;
        var success = areaManager.GetFriendAnchorPosition(farthestEventAreaId, ref result);
        if (success)
        {
            // When the anchor is found, the friend stack sits 80 units below it; otherwise the
            // result is returned without that offset.
            result += new Vector3(0, -80, 0);
        }
        return result;
    }
}

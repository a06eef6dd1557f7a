/*
 * Shows a stage leaderboard as a horizontally scrolling list of friend entries, with a
 * login-or-invite button placed after the last entry. UIStageLeaderboard_Panel sorts the friends,
 * appends up to 50 items, compares their order with the stored ranking to mark each as new, up,
 * down or unchanged, and scrolls to the local player. Each UIStageLeaderboard_Item receives its
 * friend, zero-based rank and rank status through OnCreate and undoes its handlers, icons and
 * pulse coroutine in OnRemove. The panel owns one shared player background, which it moves onto
 * the local player's item. Every frame it frees the hero icon effects of items leaving the view
 * and reloads them for items coming back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo.Extensions;
using TelreVo.Net;
using Object = UnityEngine.Object;
using TelreVo;

public class UIStageLeaderboard_Item : UIEntity, ISocialEntity
{
    /// <summary>
    /// Ribbon tints for the rank status: red for New, green for RankUp, blue for RankDown.
    /// </summary>
    private readonly static Color Red       = Color.red;
    private readonly static Color Green     = new Color( 50.0f / 255.0f, 211.0f / 255.0f, 6.0f / 255.0f );
    private readonly static Color Blue      = new Color( 0.0f / 255.0f, 148.0f / 255.0f, 249.0f / 255.0f );

    public SpriteRenderer       profilePicture;
    public UICharacterIcon      charIcon;
    public UICharacterIcon      charSubIcon;
    public UITextMeshShadow     playerName;
    public UITextMeshShadow     score;
    public UIGiftElixirButton   btnSendElixir;
    public UIButton             btnShowDetails;
    public ex3DSprite           rankMedal;
    public exTextureInfo[]      rankMedalTex;
    public UITextMeshShadow     rankNum;
    public ex3DSprite           rankRibbon;
    public GameObject           rankNew;
    public Transform            rankArrow;
    public ex3DSprite           portraitCover;
    public Color                playerBgColor;
    public Color                otherBgColor;

    public string               facebookId { get; set; }
    public bool                 IsPlayer { get; set; }

    StageFriendsDto.Friend      friend;
    UIStageLeaderboard_Panel    leaderboard;
    Texture                     profileTexture;
    Coroutine                   pulsateRibbion;
    Texture                     defaultProfileTexture;

    /// <summary>
    /// The prefab's own profile sprite texture is kept as the fallback passed to the Facebook
    /// picture loader in OnCreate.
    /// </summary>
    public override void Awake()
    {
        base.Awake();

        if(null == defaultProfileTexture)
        {
            defaultProfileTexture = profilePicture.sprite.texture;
        }
    }

    /// <summary>
    /// The order of steps matters: IsPlayer must be set before SetAsPlayer and SetRanking, which
    /// read it, and this.friend before SetHeroDetails. The name is first shown untrimmed, and
    /// SetHeroDetails then replaces it unless it returns early for an unknown non-local friend.
    /// </summary>
    public void OnCreate( StageFriendsDto.Friend friend, UIStageLeaderboard_Panel leaderboard, int rank, UIStageLeaderboard_Panel.Rank rankStatus )
    {
        IsPlayer = friend.PlayerId == Player.Instance.UserState.Summary.PlayerId;
        this.leaderboard = leaderboard;
        this.profileTexture = null;
        this.btnSendElixir.Initialize( friend.PlayerId );
        this.btnShowDetails.AddUniqueEventHandler( OnShowDetails );
        SetAsPlayer( IsPlayer );
        SetRanking( rank, rankStatus );
        this.friend = friend;
        playerName.SetText( friend.Name );
        SetHeroDetails();
        Social.LoadCachedFacebookProfilePicture(this, friend.FacebookProfilePictureId, profilePicture, defaultProfileTexture);
        score.SetText( friend.Score.ToString() );
    }

    /// <summary>
    /// Undoes OnCreate. Only the local player's item hides the shared background and stops the
    /// pulse coroutine, because only that item starts them.
    /// </summary>
    public void OnRemove()
    {
        btnSendElixir.Shutdown();
        btnShowDetails.evClick -= OnShowDetails;
        charIcon.Unload();
        charSubIcon.Unload();

        if(IsPlayer)
        {
            leaderboard.playerBackground.gameObject.SetActive(false);

            if(pulsateRibbion != null)
            {
                StopCoroutine(pulsateRibbion);
                pulsateRibbion = null;
            }
        }
    }

    /// <summary>
    /// Shows the wait panel, then asks the server to stop following this friend. Only a successful
    /// reply with a non-empty friend list continues. The friend leaves the leaderboard only when
    /// the first returned entry is no longer a follower. The message box is hidden only when the
    /// handler reaches its end, so an early return leaves it open.
    /// </summary>
    void OnStopFollowingConfirm()
    {
        GuiManager.Instance.OpenUIPanel( eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE );
        Connection.Instance.Server.StopFollowingFriend( friend.PlayerId,
            response =>
            {
                GuiManager.Instance.CloseUIPanel( eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true );
                GetFriendsResponseDto dto = ( GetFriendsResponseDto )response.Object;
                if ( dto.Status != OperationStatus.Success || dto.Friends == null || dto.Friends.Count == 0 )
                    return;

                if ( !dto.Friends[0].IsFollower )
                {
                    leaderboard.RemoveFriend( friend );
                }

                UIMessageBox.Hide();
            },
            error =>
            {
                GuiManager.Instance.CloseUIPanel( eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true );
                return false;
            }
        );
    }

    void OnStopFollowingCancel()
    {
        UIMessageBox.Hide();
    }

    /// <summary>
    /// For anyone but the local player, the entry must also exist in TelreVo.Friends, or no details
    /// panel opens.
    /// </summary>
    void OnShowDetails( UIButton src )
    {
        TelreVo.Friend friend = null;
        bool isLocalPlayer = this.friend.PlayerId == Player.Instance.UserState.Summary.PlayerId;
        if(!isLocalPlayer)
        {
            friend = TelreVo.Friends.Find(this.friend.PlayerId);
            if(null == friend)
            {
                return;
            }
        }

        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_FRIEND_DETAILS, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, panel =>
        {
            UIFriendDetails details = (UIFriendDetails)panel;
            if(isLocalPlayer)
            {
                details.InitializeLocalPlayer();
            }
            else
            {
                details.Initialize(friend, profileTexture);
            }
        });
    }

    /// <summary>
    /// Reads the hero pair from the friend list, or from the first lunch box item when the entry is
    /// the local player. In the local player's case the name becomes the localized "You" string.
    /// The sub icon is shown only when a sub character exists. The name is trimmed with dots to fit
    /// 20 units inside the wrap width. The panel calls this again whenever an item scrolls back
    /// into view.
    /// </summary>
    public void SetHeroDetails()
    {
        TelreVo.Friend friend = TelreVo.Friends.Find(this.friend.PlayerId);

        CharacterDto mainChar = null;
        CharacterDto subChar = null;
        string playerName = this.friend.Name;
        if(null == friend)
        {
            // A player who is neither a known friend nor the local player keeps default icons and
            // the untrimmed name.
            if(Player.Instance.UserState.Summary.PlayerId == this.friend.PlayerId)
            {
                mainChar = Player.Instance.UserState.GetLunchBoxItems()[0].Main.Dto;
                subChar = Player.Instance.UserState.GetLunchBoxItems()[0].Sub.Dto;
                playerName = GameData.Instance.Localization.Get(eLocalizationId.You);
            }
            else
            {
                return;
            }
        }
        else
        {
            mainChar = friend.Dto.MainCharacter;
            subChar = friend.Dto.SubCharacter;
        }

        charIcon.Set( mainChar.Id, mainChar.SkillLevel, true );
        if(subChar != null)
        {
            charSubIcon.Set( subChar.Id, subChar.SkillLevel, true );
        }

        charSubIcon.gameObject.SetActive(null != subChar);

        playerName = StringUtils.TrimOverflowWithDots( this.playerName.MainTextMesh, playerName, this.playerName.textWrapWidth - 20.0f );
        this.playerName.SetText(playerName);

        SetProfileFrameColor( mainChar );
    }

    /// <summary>
    /// The rank is zero-based and shown one higher. Ranks 0 to 2 pick their own medal, and any
    /// other value, negative included, uses medal 3. For example, rank 1 shows "2" with
    /// rankMedalTex[1], and rank 7 shows "8" with rankMedalTex[3].
    /// </summary>
    void SetRanking( int rank, UIStageLeaderboard_Panel.Rank rankStatus )
    {
        rankNum.SetText( ( rank + 1 ).ToString() );

        if(rank < 0 || rank > 2)
        {
            rankMedal.textureInfo = rankMedalTex[3];
        }
        else
        {
            rankMedal.textureInfo = rankMedalTex[rank];
        }

        rankRibbon.gameObject.SetActive( true );

        switch( rankStatus )
        {
        case UIStageLeaderboard_Panel.Rank.New:
            rankRibbon.color = Red;
            rankArrow.gameObject.SetActive( false );
            rankNew.SetActive( true );
            break;
        case UIStageLeaderboard_Panel.Rank.RankUp:
            rankRibbon.color = Green;
            rankArrow.gameObject.SetActive( true );
            rankArrow.localRotation = Quaternion.Euler( 0, 0, 90 );
            rankNew.SetActive( false );
            break;
        case UIStageLeaderboard_Panel.Rank.RankDown:
            rankRibbon.color = Blue;
            rankArrow.gameObject.SetActive( true );
            rankArrow.localRotation = Quaternion.Euler( 0, 0, -90 );
            rankNew.SetActive( false );
            break;
        // Same only hides the ribbon and leaves rankArrow and rankNew as they were.
        case UIStageLeaderboard_Panel.Rank.Same:
            rankRibbon.gameObject.SetActive( false );
            break;
        }

        // The coroutine handle is kept so that OnRemove can stop the pulse.
        if(IsPlayer && rankStatus != UIStageLeaderboard_Panel.Rank.Same)
        {
            pulsateRibbion = StartCoroutine(TransformUtils.AnimPulsate(rankRibbon.transform, Vector3.one, new Vector3(1.2f, 1.2f, 1.0f), 1.0f));
        }
    }

    /// <summary>
    /// The player's item takes the shared background from the panel and white score text. Other
    /// items use orange score text without a shadow.
    /// </summary>
    void SetAsPlayer( bool isPlayer )
    {
        if(!isPlayer)
        {
            score.SetSkinColor( UITextMeshShadow.SkinColor.WorldOrangeNoShadow );
        }
        else
        {
            // background
            leaderboard.SetPlayerBackgroundTo( this );

            // text
            score.SetSkinColor( UITextMeshShadow.SkinColor.White );
        }
    }

    /// <summary>
    /// Darkens the element colour of the main character by lowering its HSL lightness by 0.145. For
    /// example, lightness 0.60 becomes 0.455.
    /// </summary>
    void SetProfileFrameColor(CharacterDto mainChar)
    {
        eElementTypeId eElementTypeId = GameData.Instance.CharacterData.GetCharacterElementType(mainChar.Id);
        Color rgb = ElementColor.GetWrapperColor(eElementTypeId);
        HSLColor hsl = HSLColor.FromRGBA(rgb);
        hsl.l -= 0.145f;
        portraitCover.color = hsl.ToRGBA();
    }
}

public class UIStageLeaderboard_Panel : UIListDynamic
{
    public UIButton loginOrInviteBtn;
    public Transform playerBackground;

    public eStageId StageId { get; set; }
    
    /// <summary>
    /// The sorted list. Item indices and friendRanks indices follow its order.
    /// </summary>
    List<StageFriendsDto.Friend> friends;

    Transform loginOrInviteAnchor;
    /// <summary>
    /// Index of the local player in the sorted list. It is assigned only when the player is among
    /// the first 50 entries.
    /// </summary>
    int playerRankId;

    /// <summary>
    /// Per item, the in-view state from the last update. OnUpdate compares it with the current
    /// position to detect items entering or leaving the view.
    /// </summary>
    bool[] visible;

    #region Register Player
    /// <summary>
    /// Movement of an entry since the stored ranking. RankUp means a smaller index than before.
    /// </summary>
    public enum Rank
    {
        Same,
        RankUp,
        RankDown,
        New
    }

    List<Rank> friendRanks;

    #endregion

    public override void Awake()
    {
        Init();

        base.Awake();
    }

    /// <summary>
    /// Rebuilds the whole list, and RemoveFriend calls it again after each removal. The ranking
    /// comparison and the focus run only after the items are appended, because both need the sorted
    /// friends and _itemList.
    /// </summary>
    public void Initialize(List<StageFriendsDto.Friend> friends)
    {
        Clear();
        Init();

        // Sorts by score from highest to lowest, and on equal scores by PlayerId in descending
        // order. For example, scores 500, 300 (id "a") and 300 (id "b") become 500, "b", "a".
        friends.Sort((l, r) =>
        {
            int ret = r.Score.CompareTo(l.Score);
            if( 0 == ret)
            {
                ret = r.PlayerId.CompareTo(l.PlayerId);
            }
            return ret;
        });
        this.friends = friends;

        // At most 50 entries become items. The rest stay in friends and still take part in
        // UpdateFriendRanking.
        for( int i = 0; i < friends.Count && i < 50; ++i)
        {
            if( friends[i].PlayerId == Player.Instance.UserState.Summary.PlayerId)
            {
                playerRankId = i;
            }
            Append();
        }

        // Reparents the button's anchor under the list so that it scrolls with the items. It
        // starts at the last item's x: with items 300 wide and 4 items, x = 900.
        loginOrInviteAnchor = loginOrInviteBtn.transform.parent;
        loginOrInviteAnchor.parent = transform;

        Vector3 offset = Vector3.zero;
        offset.x = itemObject.GetSize(false).x * (_itemList.Count - 1);
        offset.z = -3;  // put this object behind the elixir button
        loginOrInviteAnchor.localPosition = offset;

        UpdateFriendRanking();
        FocusToMyPlayer();

        visible = new bool[_itemList.Count];
    }

    /// <summary>
    /// Supplies the data for item idx. Without a friendRanks entry for that index, the item is
    /// shown as New.
    /// </summary>
    public override void OnCreateEntity(UIEntity entity, int idx)
    {
        UIStageLeaderboard_Item item = (UIStageLeaderboard_Item)entity;
        if (null == item)
        {
            return;
        }

        StageFriendsDto.Friend f = friends[idx];
        if (null == f)
        {
            return;
        }

        Rank r = Rank.New;
        if( friendRanks != null && idx < friendRanks.Count)
        {
            r = friendRanks[idx];
        }
        item.OnCreate(f, this, idx, r);

        // The icon's x in world scale, taken from the item position plus the icon's local offset.
        // It is compared with half the view width, the same test as in OnUpdate.
        float posX = item.GetLocalPosition().x + item.charIcon.transform.localPosition.x;
        posX *= transform.lossyScale.x;

        visible[idx] = posX < -scrollView.ViewSize.x / 2 || posX > scrollView.ViewSize.x / 2;
        if(!visible[idx])
        {
            item.charIcon.RelaseRank4Vfx();
            if(item.charSubIcon != null)
            {
                item.charSubIcon.RelaseRank4Vfx();
            }
        }
    }

    public override void OnRemoveEntity(UIEntity entity)
    {
        UIStageLeaderboard_Item item = (UIStageLeaderboard_Item)entity;
        if (null == item)
        {
            return;
        }
        item.OnRemove();
    }

    /// <summary>
    /// The list adds room for the login-or-invite button after the base class has laid out its
    /// content.
    /// </summary>
    public override void SetViewRect(Vector2 cur_pos, Rect view_rect, bool force)
    {
        base.SetViewRect(cur_pos, view_rect, force);

        ExtendContentSize();
    }

    /// <summary>
    /// Grows the content on the scroll axis by the button's size plus a 40-unit gap. For example, a
    /// 200-wide button on a horizontal list adds 240 to the width.
    /// </summary>
    void ExtendContentSize()
    {
        float gridX = 40.0f;

        var contentSize = scrollView.ContentSize;

        if (null != scrollView)
        {
            if (verticalAligned)
            {
                contentSize.y += loginOrInviteBtn.GetSize(true).y + gridX;
            }
            else
            {
                float spaceForLastBtn = loginOrInviteBtn.GetSize(true).x;
                contentSize.x += spaceForLastBtn + gridX;
            }
            scrollView.ContentSize = contentSize;
        }
    }

    /// <summary>
    /// An item counts as in view when its scaled icon x lies within half the view width. With a
    /// 1000-wide view that is -500 to 500. Leaving the view frees the icons' rank effects. Entering
    /// it reloads them through SetHeroDetails. Either action runs once per transition, guarded by
    /// visible[i].
    /// </summary>
    public override void OnUpdate(float dt)
    {
        base.OnUpdate(dt);

        for(int i = 0; i < _itemList.Count; ++i)
        {
            UIStageLeaderboard_Item item = _itemList[i].entity as UIStageLeaderboard_Item;
            if(item != null)
            {
                float posX = item.GetLocalPosition().x + item.charIcon.transform.localPosition.x;
                posX *= transform.lossyScale.x;

                bool visibleNow = !(posX < -scrollView.ViewSize.x / 2 || posX > scrollView.ViewSize.x / 2);
                if(!visibleNow)
                {
                    if(visible[i])
                    {
                        item.charIcon.RelaseRank4Vfx();
                        if(item.charSubIcon != null)
                        {
                            item.charSubIcon.RelaseRank4Vfx();
                        }

                        visible[i] = false;
                    }
                }
                else
                {
                    if(!visible[i])
                    {
                        item.SetHeroDetails();

                        visible[i] = true;
                    }
                }
            }
        }

        // Keeps the button 80 units past the right edge of the last item as items are
        // repositioned.
        if( loginOrInviteAnchor != null && _itemList.Count > 0)
        {
            var lastItem = _itemList[_itemList.Count - 1].entity;
            if(lastItem != null)
            {
                var localPos = loginOrInviteAnchor.localPosition;
                localPos.x = lastItem.transform.localPosition.x + itemObject.GetSize(false).x + 80.0f;    // 80.0f from inspector
                loginOrInviteAnchor.localPosition = localPos;
            }
        }
    }

    /// <summary>
    /// Removing one entry rebuilds the list, so every other entry is sorted, ranked and focused
    /// again.
    /// </summary>
    public void RemoveFriend( StageFriendsDto.Friend friend )
    {
        friends.Remove( friend );
        Initialize( friends );
    }

    /// <summary>
    /// Compares the current order with the stored order for StageId. With no StageId, friendRanks
    /// is left unchanged. With no stored ids, every entry is New. A player id stored twice keeps
    /// its first index. For example, an entry stored at index 3 and now at index 1 has diff -2,
    /// which gives RankUp.
    /// </summary>
    void UpdateFriendRanking()
    {
        if( eStageId.NULL == StageId )
        {
            return;
        }        

        StageRankingData oldRankingData = AreaRankingData.GetStageRankingData( StageId );
        friendRanks = new List<Rank>( friends.Count );
        if( oldRankingData.PlayerIds.Count == 0 )
        {
            for( int i = 0; i < friends.Count; ++i )
            {
                friendRanks.Add( Rank.New );
            }
            return;
        }

        Dictionary<string, int> playerToIndex = new Dictionary<string, int>( oldRankingData.PlayerIds.Count );
        for( int i = 0; i < oldRankingData.PlayerIds.Count; ++i )
        {
            if( playerToIndex.ContainsKey( oldRankingData.PlayerIds[i] ) )
                continue;
            playerToIndex.Add( oldRankingData.PlayerIds[i], i );
        }

        for( int i = 0; i < friends.Count; ++i )
        {
            var playerId = friends[i].PlayerId;
            if( !playerToIndex.ContainsKey( playerId ) )
            {
                friendRanks.Add( Rank.New );
                continue;
            }

            var oldRank = playerToIndex[playerId];
            int diff = i - oldRank;

            if( 0 == diff)
            {
                friendRanks.Add( Rank.Same );
            }
            else
            {
                friendRanks.Add( diff < 0 ? Rank.RankUp : Rank.RankDown );
            }
        }
    }

    /// <summary>
    /// With at most one item the content is extended and centered. Otherwise the list focuses one
    /// slot before the player so that the entry above stays visible: playerRankId 0 gives 0, and 5
    /// gives 4.
    /// </summary>
    void FocusToMyPlayer()
    {
        if(null == scrollView)
        {
            return;
        }

        if(_itemList.Count <= 1)
        {
            ExtendContentSize();
            scrollView.CenterChildren();
        }
        else
        {
            int rankId = Mathf.Max(0, playerRankId - 1);
            scrollView.FocusToIndex(rankId, 0.5f);
        }
    }

    /// <summary>
    /// There is one background, and it is moved under the given item at its origin. The width
    /// animation restarts on each call.
    /// </summary>
    public void SetPlayerBackgroundTo(UIStageLeaderboard_Item item)
    {
        playerBackground.gameObject.SetActive(true);

        playerBackground.parent = item.transform;
        playerBackground.localPosition = Vector3.zero;  // 0.0f in inspector

        StartCoroutine(StartPlayerBgAnim());
    }

    /// <summary>
    /// Widens the background from 262 to 332 over 0.4 seconds. The last assignment sets exactly
    /// 332, because the loop can end before the lerp reaches 1.
    /// </summary>
    IEnumerator StartPlayerBgAnim()
    {
        ex3DSprite sprite = playerBackground.GetComponent<ex3DSprite>();

        float originalWidth = 332.0f;
        float startWidth = originalWidth - 70.0f;
        float time = 0.0f;
        float duration = 0.4f;
        while(time < duration)
        {
            sprite.width = Mathf.Lerp(startWidth, originalWidth, time / duration);
            yield return new WaitForEndOfFrame();
            time += Time.deltaTime;
        }

        sprite.width = originalWidth;
    }
}

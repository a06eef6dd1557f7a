/*
 * Fills one leaderboard row from a LeaderboardDto.Entry and shows or hides its parts. OnCreate
 * decides whether the row is an NPC or a real player by the "npc_" prefix on PlayerId, then fills
 * the name, score, rank, reward slots and character icons. The panel calls OnTick and
 * HandleRank4Vfx every update. OnTick animates the background width and HandleRank4Vfx loads or
 * releases icon effects as the row scrolls in or out of view. OnMove shrinks the background while
 * the list moves, and OnRemove unloads the icons when the row is released.
 */
using System;
using UnityEngine;
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

public class UILeaderboard_Item : UIEntity, ISocialEntity {
    /// <summary>
    /// The entry currently bound. OnCreate compares it with == to skip a full rebuild, and OnRemove
    /// sets it to null so the next OnCreate always rebuilds.
    /// </summary>
    LeaderboardDto.Entry entry;
    public exSpriteBase bg;
    /// <summary>
    /// Width change per second while the background grows back toward MaxBgWidth. After OnMove the
    /// row uses bgScaleDownSpeed instead.
    /// </summary>
    public float bgScaleUpSpeed;
    public float bgScaleDownSpeed;

    public SpriteRenderer profilePicture;
    public UICharacterIcon profileMainCharacter;
    public ex3DSprite profileFrameBorder;
    public UITextMeshShadow playerName;
    public UIGraphicNumber score;
    public UICharacterIcon mainCharacter;
    public UICharacterIcon subCharacter;
    public UIGiftElixirButton btnSendElixir;
    public GameObject bgLine;
    public GameObject overtakeGroup;
    public UITextMeshShadow overtakeAmount;
    public UIRankReward[] rankRewards;
    public UIRank rankDisplay;

    private Texture profileTexture;
    private Texture defaultProfileTexture;

    /// <summary>
    /// Read from bg on the first full OnCreate. Zero means it has not been captured yet.
    /// </summary>
    private float defaultBgWidth;
    /// <summary>
    /// Seconds left before OnTick sets the target back to MaxBgWidth. OnMove restarts it at 0.2, so
    /// the background stays narrow until 0.2 seconds pass with no move.
    /// </summary>
    private float bgTimer = 0.2f;
    private float bgWidth;
    private float bgScaleSpeed;

    /// <summary>
    /// Set by SetNpcProfileDetails. SetRankRewards and every SetCharacter call read it, so it must
    /// be set before they run.
    /// </summary>
    private bool isNpc;

    private CharacterDto mainDto;
    private CharacterDto subDto;

    /// <summary>
    /// Whether each icon's Rank4Vfx is loaded. They change only when visibility flips, so loads and
    /// releases are not repeated every frame.
    /// </summary>
    private bool mainVisible;
    private bool subVisible;
    private bool profileVisible;

    private static float MaxBgWidth = 971f;

    public string facebookId { get; set; }

    public override void Awake()
    {
        base.Awake();

        // Captured once from the sprite set in the scene. SetProfilePicture uses a property block
        // and does not change that sprite, so this stays the fallback texture.
        if (null == defaultProfileTexture)
        {
            defaultProfileTexture = profilePicture.sprite.texture;
        }
    }

    /// <summary>
    /// NPC rows pass null for the small icons, so they stay hidden. The profile icon is active only
    /// on NPC rows and uses mainDto directly.
    /// </summary>
    public void HandleRank4Vfx(Vector2 viewSize)
    {
        HandleRank4Vfx(viewSize, mainCharacter, isNpc ? null : mainDto, ref mainVisible);
        HandleRank4Vfx(viewSize, subCharacter, isNpc ? null : subDto, ref subVisible);
        if (profileMainCharacter.gameObject.activeSelf)
        {
            HandleRank4Vfx(viewSize, profileMainCharacter, mainDto, ref profileVisible);
        }
    }

    private void HandleRank4Vfx(Vector2 viewSize, UICharacterIcon icon, CharacterDto dto, ref bool visible)
    {
        // Vertical position of the icon: row local y plus icon local y, times the row's lossy y
        // scale, compared with half the view height on each side. E.g. row -300, icon 20 and scale
        // 1 give -280, which is inside a 600-high view (-300 to 300).
        float posY = (transform.localPosition.y + icon.transform.localPosition.y) * transform.lossyScale.y;
        if (posY < -viewSize.y / 2 || posY > viewSize.y / 2) {
            if (visible) {
                icon.RelaseRank4Vfx();
                visible = false;
            }
        } else {
            if (!visible) {
                // Re-entering reapplies the character. A null dto hides the icon but still marks
                // it visible.
                SetCharacter(icon, dto, true);
                visible = true;
            }
        }
    }

    public void OnCreate(LeaderboardDto.Entry entry, GetLeaderboardResponseDto.PlayerDetailsDto playerDetails, Vector2 viewSize)
    {
        // Same entry again: only the gift button is refreshed, and every other step, including
        // HandleRank4Vfx, is skipped.
        if (this.entry == entry)
        {
            InitializeElixirGiftButton(playerDetails);
            return;
        }

        this.entry = entry;
        InitializeElixirGiftButton(playerDetails);

        // Captured on the first full bind only, so later binds keep the first measured width.
        if (defaultBgWidth == 0)
        {
            defaultBgWidth = bg.width;
        }

        bgScaleSpeed = bgScaleUpSpeed;

        // Reset to the player layout. SetNpcProfileDetails swaps to the character-icon layout for
        // NPCs and must run first, because later steps read isNpc.
        profilePicture.gameObject.SetActive(true);
        profileMainCharacter.gameObject.SetActive(false);
        SetNpcProfileDetails();
        SetBg();
        SetProfileFrameColor(entry.MainCharacter);
        SetProfilePicture(defaultProfileTexture);

        // Own row shows the localized "You" text. NPC names are localized through the Localization
        // lookup, while other players show the raw name. With no details for another player, the
        // name label is left unchanged.
        if (Player.Instance.UserState.Summary.PlayerId == entry.PlayerId)
        {
            playerName.SetText(GameData.Instance.Localization.Get(eLocalizationId.You));
        }
        else if (playerDetails != null)
        {
            playerName.SetText(isNpc ? GameData.Instance.Localization.Get(playerDetails.Name) : playerDetails.Name);
        }

        score.SetNumberType(UIGraphicNumber.NumberType.NewHighScore);
        score.SetNumber(entry.Rating);

        SetRankRewards();
        rankDisplay.Initialize(entry.Rank);
        // mainDto and subDto are assigned after these calls, so HandleRank4Vfx below uses the new
        // entry's characters whenever a visibility flag flips.
        SetCharacter(mainCharacter, isNpc ? null : entry.MainCharacter, true);
        SetCharacter(subCharacter, isNpc ? null : entry.SubCharacter, true);

        mainDto = entry.MainCharacter;
        subDto = entry.SubCharacter;
        HandleRank4Vfx(viewSize);

        // Only real players with details load a cached Facebook picture, with the default texture
        // as fallback.
        if (!isNpc && playerDetails != null)
        {
            Social.LoadCachedFacebookProfilePicture(this, playerDetails.FacebookProfilePictureId, profilePicture, defaultProfileTexture);
        }
    }

    /// <summary>
    /// Clearing entry makes the next OnCreate with any entry do a full rebuild.
    /// </summary>
    public void OnRemove()
    {
        btnSendElixir.Shutdown();

        profileMainCharacter.Unload();
        mainCharacter.Unload();
        subCharacter.Unload();
        entry = null;
    }

    public void OnTick(float dt)
    {
        // Eases bg.width toward bgWidth at bgScaleSpeed per second. E.g. width 700, speed 1000 and
        // dt 0.016 move it 16 units. Once the timer runs out, the target becomes MaxBgWidth at the
        // up speed, and the timer holds at 0 until OnMove.
        bg.width = Mathf.MoveTowards(bg.width, bgWidth, bgScaleSpeed * dt);

        bgTimer -= dt;
        if (bgTimer <= 0)
        {
            bgTimer = 0;
            bgWidth = MaxBgWidth;
            bgScaleSpeed = bgScaleUpSpeed;
        }
    }

    /// <summary>
    /// Called on every row whenever the list moves, so continued scrolling keeps resetting the
    /// timer and holds rows at the default width.
    /// </summary>
    public void OnMove()
    {
        bgTimer = 0.2f;
        bgWidth = defaultBgWidth;
        bgScaleSpeed = bgScaleDownSpeed;
    }

    public void SetCharacters()
    {
        SetCharacter(mainCharacter, isNpc ? null : mainDto, true);
        SetCharacter(subCharacter, isNpc ? null : subDto, true);
    }

    private void SetCharacter(UICharacterIcon charIcon, CharacterDto character, bool useMiniFace)
    {
        // A missing character or eCharacterId.NULL hides the icon.
        if (null == character || character.Id == eCharacterId.NULL)
        {
            charIcon.gameObject.SetActive(false);
            return;
        }

        charIcon.gameObject.SetActive(true);
        charIcon.Set(character.Id, character.SkillLevel, true);
    }

    /// <summary>
    /// Frame colour is the element wrapper colour with its HSL lightness lowered by 0.145, then
    /// converted back to RGBA.
    /// </summary>
    private void SetProfileFrameColor(CharacterDto mainChar)
    {
        eElementTypeId elem = GameData.Instance.CharacterData.GetCharacterElementType(mainChar.Id);
        Color color = ElementColor.GetWrapperColor(elem);
        HSLColor hsl = HSLColor.FromRGBA(color);
        hsl.l -= 0.145f;
        profileFrameBorder.color = hsl.ToRGBA();
    }

    /// <summary>
    /// Null is ignored. The texture is set per renderer through a MaterialPropertyBlock, so the
    /// shared material is left untouched.
    /// </summary>
    private void SetProfilePicture(Texture texture)
    {
        if (null == texture)
        {
            return;
        }

        MaterialPropertyBlock matPropertyBlock = new MaterialPropertyBlock();
        profilePicture.GetPropertyBlock(matPropertyBlock);
        matPropertyBlock.AddTexture("_MainTex", texture);
        profilePicture.SetPropertyBlock(matPropertyBlock);
    }

    /// <summary>
    /// NPC rows show the main character in the profile slot and hide the small icons. The overtake
    /// group shows only when the first reward is free coins or free diamonds, though the amount
    /// text is set for any first reward.
    /// </summary>
    private void SetNpcProfileDetails()
    {
        isNpc = entry.PlayerId.StartsWith("npc_");

        overtakeGroup.SetActive(isNpc);

        if (!isNpc)
        {
            return;
        }

        var data = entry.MainCharacter;

        profilePicture.gameObject.SetActive(false);
        profileMainCharacter.gameObject.SetActive(true);
        profileMainCharacter.Set(data.Id, data.SkillLevel, false);
        SetCharacter(mainCharacter, null, false);
        SetCharacter(subCharacter, null, false);

        overtakeGroup.SetActive(false);
        if (null != entry.Rewards && entry.Rewards.Count > 0) 
        {
            LeaderboardDto.Reward reward = entry.Rewards[0];
            overtakeGroup.SetActive(reward.ItemType == eItemTypeId.CoinFree || reward.ItemType == eItemTypeId.DiamondFree);
            overtakeAmount.SetText(reward.Amount.ToString());
        }
    }

    /// <summary>
    /// Only the local player's row shows the animated background; other rows show the line instead.
    /// </summary>
    private void SetBg()
    {
        bool isMe = entry.PlayerId == Player.Instance.UserState.Summary.PlayerId;
        bg.gameObject.SetActive(isMe);
        bgLine.gameObject.SetActive(!isMe);
        bgWidth = defaultBgWidth;
    }

    /// <summary>
    /// Each slot receives the row's rank so coin icons can vary by rank. E.g. 3 slots and 1 reward
    /// fill slot 0 and clear slots 1 and 2.
    /// </summary>
    private void SetRankRewards()
    {
        // NPC rows, and rows with null or empty rewards, clear every slot with rank 0 and
        // eItemTypeId.NULL.
        if (isNpc || null == entry.Rewards || entry.Rewards.Count == 0)
        {
            for (int rewardIndex = 0; rewardIndex < rankRewards.Length; rewardIndex++)
            {
                rankRewards[rewardIndex].Initialize(0, eItemTypeId.NULL, 0);
            }

            return;
        }

        // Extra rewards past the number of slots are dropped, and slots past the reward count are
        // cleared.
        int visibleRewardCount = Mathf.Min(rankRewards.Length, entry.Rewards.Count);
        for (int rewardIndex = visibleRewardCount; rewardIndex < rankRewards.Length; rewardIndex++)
        {
            rankRewards[rewardIndex].Initialize(0, eItemTypeId.NULL, 0);
        }
        for(int rewardIndex = 0; rewardIndex < visibleRewardCount; rewardIndex++)
        {
            LeaderboardDto.Reward reward = entry.Rewards[rewardIndex];
            rankRewards[rewardIndex].Initialize(entry.Rank, reward.ItemType, reward.Amount);
        }
    }

    private void InitializeElixirGiftButton(GetLeaderboardResponseDto.PlayerDetailsDto playerDetails)
    {
        // Visible only for real players other than the local one, using the same prefix test as
        // SetNpcProfileDetails.
        bool isVisible = !entry.PlayerId.StartsWith("npc_") && entry.PlayerId != Player.Instance.UserState.Summary.PlayerId;

        btnSendElixir.SetActive(isVisible);
        if (isVisible)
        {
            btnSendElixir.Initialize(entry.PlayerId);
        }
    }
}

/*
 * Builds and animates one friend entry in the friend block selection list. The panel calls
 * OnCreate with the entry's list index and calls OnRemove before the entry goes away. OnCreate
 * fills the labels, icons and colours from the friend's Dto, gives index 0 a taller recommended
 * layout, and starts every child animation after a random delay. The first click on any entry sets
 * the panel's IsItemClick flag and picks one of three coroutine sequences from the two closeness
 * values. Each sequence uses the panel to shrink the other entries, flies the main character into
 * the panel's ice block and then closes the panel.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo.Math;

public class UIFriendBlockSelection_Item : UIButton, ISocialEntity
{
    /// <summary>
    /// Set in OnCreate; the click sequences read this panel's curves, iceBlock, smokePuff and
    /// IsItemClick flag.
    /// </summary>
    public UIFriendBlockSelection_Panel parentPanel;
    public Friend friend;
    public exSpriteBase bg;
    public SpriteRenderer profilePicture;
    public UICharacterIcon profileMainCharacter;
    public UITextMeshShadow playerName;
    public UITextMeshShadow playerLevel;
    public UICharacterIcon mainCharacter;
    public UICharacterIcon subCharacter;
    public UITextMeshShadow mainCharacterLevel;
    public UITextMeshShadow mainCharacterSkillLevel;
    public UITextMeshShadow mainCharacterAttack;
    public UITextMeshShadow subCharacterAttack;
    public UITextMeshShadow myCloseness;
    public UITextMeshShadow theirCloseness;
    public UIButton favouriteBtn;
    public ex3DSprite favouriteCheckmark;
    public ex3DSprite LevelBg;
    public ex3DSprite coin;
    public ex3DSprite PriceBg;
    public UITextMeshShadow price;
    public UIClosenessIcon Closeness01;
    public UIClosenessIcon Closeness02;
    public UIClosenessIcon Closeness03;

    public ex3DSprite recommended;
    public ex3DSprite powerGradeSprite;

    public GameObject centerPoint;

    /// <summary>
    /// Declared with new, so it hides any inherited member of the same name instead of overriding
    /// it.
    /// </summary>
    public new string facebookId { get; set; }

    /// <summary>
    /// Layout used for every entry except index 0, which is 30 units taller (980x295) with its
    /// collider centre moved up 15.
    /// </summary>
    static Vector2 defaultSize = new Vector2(980, 265);
    static Vector2 defaultCenter = Vector2.zero;
    static Vector3 defaultPosition = Vector3.zero;

    public exAtlas atlasHud;
    /// <summary>
    /// Captured once from the prefab's own sprite and passed as the fallback texture for the
    /// profile picture load.
    /// </summary>
    private Texture defaultProfileTexture;

    public override void Awake()
    {
        base.Awake();
        if (null == defaultProfileTexture)
        {
            defaultProfileTexture = profilePicture.sprite.texture;
        }
    }

    public void OnCreate(UIFriendBlockSelection_Panel parentPanel, Friend friend, int index)
    {
        this.parentPanel = parentPanel;
        this.friend = friend;
        // OnRemove detaches both of these handlers with -=, so each OnCreate and OnRemove call
        // must be paired.
        AddUniqueEventHandler(OnClickItem);
        favouriteBtn.AddUniqueEventHandler(OnClickFavourite);

        playerName.SetText(friend.Dto.Name);
        playerLevel.SetText(friend.Dto.Class.ToString());
        SetCharacter(mainCharacter, friend.Dto.MainCharacter);
        SetCharacter(subCharacter, friend.Dto.SubCharacter);
        SetGrade(friend.Dto.MainCharacter);
        mainCharacterLevel.SetText(friend.Dto.MainCharacter.Level.ToString());
        mainCharacterSkillLevel.SetText(friend.Dto.MainCharacter.SkillLevel.ToString());
        SetCharacterAttack(mainCharacterAttack, friend.Dto.MainCharacter);
        SetCharacterAttack(subCharacterAttack, friend.Dto.SubCharacter);
        myCloseness.SetText("My Closeness: " + friend.Dto.MyCloseness.ToString());
        theirCloseness.SetText("Their Closeness: " + friend.Dto.TheirCloseness.ToString());
        favouriteCheckmark.gameObject.SetActive(friend.IsFavourite);
        // The main character's element type picks the background, favourite button and price
        // background colours.
        SetElementType(GameData.Instance.CharacterData.GetCharacterElementType(friend.Dto.MainCharacter.Id));

        // Each icon lights when the count passes its position, so TheirCloseness 2 lights
        // Closeness01 and Closeness02 but not Closeness03.
        Closeness01.SetTheirCloseness(friend.Dto.TheirCloseness > 0);
        Closeness02.SetTheirCloseness(friend.Dto.TheirCloseness > 1);
        Closeness03.SetTheirCloseness(friend.Dto.TheirCloseness > 2);
        Closeness01.SetMyCloseness(friend.Dto.MyCloseness > 0);
        Closeness02.SetMyCloseness(friend.Dto.MyCloseness > 1);
        Closeness03.SetMyCloseness(friend.Dto.MyCloseness > 2);

        SetCollectableReward(friend);

        Social.LoadCachedFacebookProfilePicture(
            this,
            friend.Dto.FacebookProfilePictureId,
            profilePicture,
            defaultProfileTexture,
            256,
            256,
            null,
            null);

        // Index 0 is the recommended entry; its bounding size and collider grow by 30 in height,
        // and centerPoint moves down 15 to balance the collider centre moving up 15.
        if (index == 0)
        {
            recommended.gameObject.SetActive(true);

            BoxCollider2D col = this.gameObject.collider2D as BoxCollider2D;
            this.boundingSize = new Vector2(defaultSize.x, defaultSize.y + 30);

            if (col != null)
            {
                col.size = new Vector2(defaultSize.x, defaultSize.y + 30);
                col.center = new Vector2(0, 15f);
            }
            centerPoint.transform.localPosition = new Vector3(0, -15f, 0);
        }
        else
        {
            recommended.gameObject.SetActive(false);

            BoxCollider2D col = this.gameObject.collider2D as BoxCollider2D;
            this.boundingSize = defaultSize;

            if (col != null)
            {
                col.size = defaultSize;
                col.center = defaultCenter;
            }
            centerPoint.transform.localPosition = defaultPosition;
        }
        // RandomPlayAnimation loops on this flag, and OnRemove clears it.
        activated = true;
        // Every child animation is stopped and restarted after its own random 0 to 1 second delay,
        // so the entries do not animate in step.
        foreach (var anim in this.gameObject.GetComponentsInChildren<Animation>())
        {
            anim.Stop();
            StartCoroutine(RandomStartAnimation(anim));
        }
    }

    IEnumerator RandomStartAnimation(Animation animation)
    {
        float delay = UnityEngine.Random.Range(0f, 1f);
        yield return new WaitForSeconds(delay);
        animation.Play();
    }

    /// <summary>
    /// Repeats while activated: waits 0.5 to 2 seconds, plays, then waits until the animation stops
    /// before the next delay.
    /// </summary>
    IEnumerator RandomPlayAnimation(Animation animation)
    {
        while (activated)
        {
            float delay = UnityEngine.Random.Range(0.5f, 2f);
            yield return new WaitForSeconds(delay);
            animation.Play();
            yield return StartCoroutine(WaitForAnimation(animation));
        }
    }

    /// <summary>
    /// Because the check comes after the yield, this waits at least one frame even when the
    /// animation is not playing.
    /// </summary>
    IEnumerator WaitForAnimation(Animation animation)
    {
        do
        {
            yield return new WaitForEndOfFrame();
        }
        while (animation.isPlaying);
    }

    void SetCollectableReward(Friend friend)
    {
        // The coin reward shows while the two closeness values add up to 6 or less; for example, 2
        // plus 3 gives 5, which shows it. The coin count depends on IsFacebookFriend.
        if (friend.Dto.MyCloseness + friend.Dto.TheirCloseness <= 6)
        {
            price.gameObject.SetActive(true);
            PriceBg.gameObject.SetActive(true);
            coin.gameObject.SetActive(true);
            int closenessCoins = (int)(friend.Dto.IsFacebookFriend ? GameDefinitions.DEF_FRIEND_FB_CLOSENESS_REWARD_COIN_COUNT : GameDefinitions.DEF_FRIEND_RENTED_CLOSENESS_REWARD_COIN_COUNT);
            price.SetText("+" + closenessCoins);
        }
        else
        {
            price.gameObject.SetActive(false);
            PriceBg.gameObject.SetActive(false);
            coin.gameObject.SetActive(false);
        }
    }

    void SetElementType(eElementTypeId elementType)
    {
        // The price background takes the wrapper colour darkened by lowering its HSL lightness by
        // 0.145. The background uses the HSL colour directly.
        Color color = ElementColor.GetWrapperColor(elementType);
        bg.color = ElementColor.GetHSLColor(elementType);
        favouriteBtn.gameObject.GetComponent<UIElementSprite>().SetElementType(elementType);
        var tempColor = HSLColor.FromRGBA(color);
        tempColor.l -= 0.145f;
        PriceBg.color = tempColor.ToRGBA();
    }

    /// <summary>
    /// Clearing activated ends any RandomPlayAnimation loop at its next check.
    /// </summary>
    public void OnRemove()
    {
        evClick -= OnClickItem;
        favouriteBtn.evClick -= OnClickFavourite;

        profileMainCharacter.Unload();
        mainCharacter.Unload();
        subCharacter.Unload();
        activated = false;
    }

    void OnClickItem(UIButton src)
    {
        // The flag lives on the panel, so only the first click on any entry starts a sequence; it
        // also makes the panel refuse drags.
        if (!parentPanel.IsItemClick)
        {
            this.collider2D.enabled = false;
            parentPanel.IsItemClick = true;
            parentPanel.StopScroll();
            var anims = this.gameObject.GetComponentsInChildren<Animation>();
            foreach (var anim in anims)
            {
                anim.Stop();
            }
            AudioUtils.FireCustomEvent("SelectFriendBlock");

            TelreVo.Friends.SelectedFriendBlock = this.friend;
            // Set for every click and cleared again only in the coin case.
            Player.Instance.UserState.MatchmakingFriendBlock = true;
            // My 2 with Their 3 plays the closeness step and then the coin reward. Any other My
            // value of 2 or less plays only the closeness step, for example My 1 with Their 3. My
            // 3 or more goes straight to the ice block.
            if (friend.Dto.MyCloseness == 2 && friend.Dto.TheirCloseness == 3)
            {
                Player.Instance.UserState.MatchmakingFriendBlock = false;
                StartCoroutine(ShowGetCoinAnimation());

            }
            else if (friend.Dto.MyCloseness <= 2)
            {
                StartCoroutine(ShowClosenessAnimation());
            }
            else
            {
                StartCoroutine(ShowIceBlockOnly());
            }
        }
    }

    /// <summary>
    /// Returns the icon that the next closeness step fills; a MyCloseness outside 0 to 2 gives
    /// null, and ClosenessAnimation then does nothing.
    /// </summary>
    UIClosenessIcon GetNextCloseness()
    {
        switch (friend.Dto.MyCloseness)
        {
            case 0: return Closeness01;
            case 1: return Closeness02;
            case 2: return Closeness03;
        }
        return null;
    }


    IEnumerator ShowIceBlock()
    {

        // Puts the panel's ice block and smoke puff at world x, y zero, keeping the ice block's
        // depth and moving the smoke 10 lower in z.
        parentPanel.iceBlock.transform.parent = parentPanel.transform;
        parentPanel.iceBlock.transform.localScale = Vector3.one*parentPanel.scaleCurve.Evaluate(1);
        parentPanel.iceBlock.transform.position = new Vector3(0, 0, parentPanel.iceBlock.transform.position.z);

        parentPanel.smokePuff.transform.localScale = Vector3.one*parentPanel.scaleCurve.Evaluate(1);
        parentPanel.smokePuff.transform.parent = parentPanel.transform;
        parentPanel.smokePuff.transform.position = new Vector3(0, 0, parentPanel.smokePuff.transform.position.z - 10);

        if (subCharacter != null)
        {
            subCharacter.RelaseRank4Vfx();
        }

        var face = mainCharacter.transform;
        face.GetComponent<UICharacterDance>().enabled = false;
        // Reparenting the face to the panel keeps it visible while this entry is scaled to zero
        // below.
        face.parent = parentPanel.transform;

        mainCharacter.sprite.material.shader = Shader.Find("Sprites/Character");
        mainCharacter.sprite.color = Color.grey;

        var startPos = face.position;
        var endPos = parentPanel.iceBlock.transform.position;
        // The face's original x scale multiplies the curve value, so the curve scales relative to
        // its starting size.
        float scaleFactor = face.transform.localScale.x;
        // Only x and y travel; the face keeps its own depth.
        endPos.z = startPos.z;

       
        StartCoroutine(TransformUtils.LocalScaleTo(transform, transform.localScale, Vector3.zero, 0.2f));
        AudioUtils.FireCustomEvent("TutorialCharFlies00");
        float t = 0;
        while (t < 1)
        {
            
            const float duration = 1f;
            // With a duration of 1, the loop runs for about one second. The last step can push t
            // past 1, so the end pose is set again after the loop.
            t += Time.deltaTime / duration;
            Vector3 pos = Utils.Lerp(startPos, endPos, parentPanel.posCurveX.Evaluate(t));

            // posCurveY adds an arc of up to 250 units times the curve value on top of the
            // straight line.
            pos.y += parentPanel.posCurveY.Evaluate(t) * 250;
            face.position = pos;
            face.localEulerAngles = Vector3.forward * (parentPanel.rotationCurveZ.Evaluate(t) * 360f);
            face.localScale = new Vector3(parentPanel.scaleCurve.Evaluate(t), parentPanel.scaleCurve.Evaluate(t), 1) * scaleFactor;

            yield return null;
        }
        
        face.position = endPos;
        face.localEulerAngles = Vector3.zero;
        face.localScale = new Vector3(parentPanel.scaleCurve.Evaluate(1), parentPanel.scaleCurve.Evaluate(1), 1) * scaleFactor;
        parentPanel.smokePuff.SetActive(true);
        parentPanel.smokePuff.GetComponent<ParticleSystem>().Play();
        AudioUtils.FireCustomEvent("FriendBlockSelectionIce");

        t = 0;
        // A 0.1 second gap after the smoke starts before the ice block appears.
        while (t < 0.1f)
        {
            t += Time.deltaTime;
            yield return null;
        }
        parentPanel.iceBlock.renderer.enabled = true;

        // The ice block and the face both take the BBS_FRIEND colours from GameConfig.
        parentPanel.iceBlock.color = GameConfig.Instance.GetBlockIdColor(BlockId.BBS_FRIEND);
        mainCharacter.sprite.color = GameConfig.Instance.GetElementFaceColor(BlockId.BBS_FRIEND);

        yield return new WaitForSeconds(1f);
    }
    /// <summary>
    /// Order: hide the other entries, play the closeness step, pulse the price background to double
    /// size in 0.15 s and back in 0.1 s, wait a second, fly into the ice block, then close the
    /// panel.
    /// </summary>
    public IEnumerator ShowGetCoinAnimation()
    {
   
        yield return StartCoroutine(parentPanel.HideButtons(this));

        yield return StartCoroutine(ClosenessAnimation());
        
        {
            yield return StartCoroutine(TransformUtils.LocalScaleTo(PriceBg.transform, Vector3.one, Vector3.one * 2, 0.15f));
            yield return StartCoroutine(TransformUtils.LocalScaleTo(PriceBg.transform, Vector3.one * 2, Vector3.one, 0.1f));
        }

        yield return new WaitForSeconds(1f);

        yield return StartCoroutine(ShowIceBlock());

        parentPanel.Close();
    }

    public IEnumerator ClosenessAnimation()
    {
        // Does nothing when there is no next icon. In that case the other entries are not hidden
        // here, because HideButtons is called only inside the branch.
        UIClosenessIcon gameObj = GetNextCloseness();
        if (gameObj != null)
        {
            yield return StartCoroutine(parentPanel.HideButtons(this));
            ex3DSprite spr = gameObj.SetMyCloseness(true);
            yield return StartCoroutine(TransformUtils.LocalScaleTo(spr.transform, Vector3.one * 0.5f, Vector3.one, 0.2f));
            // The shake is started without waiting, so it overlaps the burst and the 0.1 second
            // wait.
            StartCoroutine(TransformUtils.LocalShake(spr.transform, 1, 0, 0.4f, 0.033f));
            gameObj.FriendBurst.gameObject.SetActive(true);
            gameObj.FriendBurst.Play();
            // Raises the local Dto value after the icon is lit, so GetNextCloseness would now
            // return the following icon.
            friend.Dto.MyCloseness++;
            yield return new WaitForSeconds(0.1f);
        }
    }

    public IEnumerator ShowIceBlockOnly()
    {
        yield return StartCoroutine(parentPanel.HideButtons(this));

        yield return StartCoroutine(ShowIceBlock());

        parentPanel.Close();
    }

    /// <summary>
    /// Relies on ClosenessAnimation to hide the other entries; it has no HideButtons call of its
    /// own.
    /// </summary>
    public IEnumerator ShowClosenessAnimation()
    {
        yield return StartCoroutine(ClosenessAnimation());

        yield return StartCoroutine(ShowIceBlock());

        parentPanel.Close();
    }


    void OnClickFavourite(UIButton src)
    {
        // Only flips the local flag and the checkmark.
        friend.IsFavourite = !friend.IsFavourite;
        favouriteCheckmark.gameObject.SetActive(friend.IsFavourite);
    }

    void SetCharacter(UICharacterIcon charIcon, CharacterDto character)
    {
        // A null character or an Id of 0 counts as an empty slot, and the icon is hidden.
        if (character == null || character.Id == 0)
        {
            charIcon.gameObject.SetActive(false);
            return;
        }

        charIcon.gameObject.SetActive(true);
        charIcon.Set(character.Id, character.Level, character.SkillLevel, UICharacterIconSetOptions.None, false, false, true);
    }

    void SetGrade(CharacterDto character)
    {
        if (character == null || character.Id == 0)
        {
            powerGradeSprite.gameObject.SetActive(false);
            return;
        }

        // The visual rank is 1-based, so rank 1 reads powerGrades[0]. The grade is 1-based as
        // well: grade 4 gives index 3, which is Rank_S.
        var prop = GameData.Instance.CharacterData.GetProperties(character.Id);
        var rank = GameData.Instance.SkillData.GetVisualRank(prop.skillId, character.SkillLevel);
        var grade = prop.powerGrades[rank - 1];

        // Built on first use and then kept for this entry.
        if (gradeTextureArray == null)
        {
            gradeTextureArray = GetGradeTextureArray(atlasHud);
        }

        var gradeIndex = grade - 1;
        // A grade with no matching texture, such as 0 or 6, hides the grade sprite.
        if (gradeIndex < 0 || gradeIndex >= gradeTextureArray.Length)
        {
            powerGradeSprite.gameObject.SetActive(false);
            return;
        }

        powerGradeSprite.gameObject.SetActive(true);
        powerGradeSprite.textureInfo = gradeTextureArray[gradeIndex];
    }

    void SetCharacterAttack(UITextMeshShadow label, CharacterDto  character)
    {
        // Hidden first, so the label shows only when both the character and its level data exist.
        label.SetActive(false);
        if (character == null || character.Id == 0)
        {
            return;
        }
        
        var prop = GameData.Instance.CharacterData.GetLevelProperties(character.Id, character.Level);
        if (prop == null)
        {
            return;
        }

        label.SetText(Mathf.RoundToInt(prop.attackPower).ToString());
        label.SetActive(true);
    }

    /// <summary>
    /// Swaps the profile picture for the main character's icon and replaces the player name with
    /// the character name from localization.
    /// </summary>
    void SetHeroProfileDetails()
    {
        CharacterDto character = friend.Dto.MainCharacter;

        profilePicture.gameObject.SetActive(false);
        profileMainCharacter.gameObject.SetActive(true);
        profileMainCharacter.Set(character.Id, character.SkillLevel, false);

        playerName.SetText(GameData.Instance.Localization.Get(character.Id, character.SkillLevel));
    }


    private exTextureInfo[] gradeTextureArray;

    private bool activated;

    /// <summary>
    /// Array order C, B, A, S, SS matches grade 1 to 5 after SetGrade subtracts one.
    /// </summary>
    static exTextureInfo[] GetGradeTextureArray(exAtlas atlasHud)
    {
        string[] rankArr = new string[] { "C", "B", "A", "S", "SS" };

        var textureArr = new exTextureInfo[rankArr.Length];
        for(int i = 0; i < rankArr.Length; i++)
        {
            var name = "Rank_" + rankArr[i];
            textureArr[i] = atlasHud.GetTextureInfoByName(name);
        }

        return textureArr;
    }
}

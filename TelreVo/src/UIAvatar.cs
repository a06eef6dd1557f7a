/*
 * Shows a bouncing avatar portrait on the world map, optionally tied to a friend whose main
 * character face is loaded lazily. Tick moves a timer along the bounce curve, lifts the portrait
 * by the curve value times maxBounceHeight, and wraps the timer after the curve's duration. Each
 * Tick also calls InitProfilePic, which loads at most once per Initialize. PlayIdleAnimation plays
 * the portrait's legacy animation from a random phase and keeps a stalker copy, made by
 * SetupStalker from another avatar's portrait, trailing 0.05 normalized time behind.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Game.Shared;
using System;

public class UIAvatar : UIButton
{
    public AnimationCurve bounce;
    public GameObject portrait;
    public SpriteRenderer profilePicture;
    public Transform shadow;

    #region Animation
    public float maxBounceHeight;
    float timer;
    float duration;
    Vector3 localPosition;
    bool isProfilePictureInitialized;
    /// <summary>
    /// Remembered so OnEnable can restart the idle animation after the object is re-enabled.
    /// </summary>
    bool isPlayIdleAnim = false;
    #endregion

    public Transform Stalker { get; set; }

    public Friend friend;


    /// <summary>
    /// Must run before Tick, which offsets from the cached rest position and wraps using the curve
    /// duration.
    /// </summary>
    public void Initialize()
    {
        localPosition = portrait.transform.localPosition;
        timer = 0;
        duration = CurveHelper.Instance.GetDuration(bounce);
        isProfilePictureInitialized = false;
    }

    void OnEnable()
    {
        if( isPlayIdleAnim == true)
            PlayIdleAnimation(true);
    }

    public void InitProfilePic()
    {
        // The flag is set before loading, so each Initialize allows one attempt. The face path is
        // built from the character id and a face index from the skill data.
        if (!isProfilePictureInitialized && friend != null)
        {
            isProfilePictureInitialized = true;
            CharacterData cData = GameData.Instance.CharacterData;
            int i = GameData.Instance.SkillData.GetFaceIndex(cData.GetProperties(friend.Dto.MainCharacter.Id).skillId, friend.Dto.MainCharacter.SkillLevel);
            string s = "Characters/{0}/Images/Face_{1}.png";
            string str = string.Format(s, friend.Dto.MainCharacter.Id, i);
            Sprite spr = ResourcesManager.Load<Sprite>(str);
            profilePicture.sprite = spr;
            profilePicture.transform.localScale = Vector3.one;
        }
    }

    public UnityEngine.Texture profileTexture;
    public GameObject count;
    public bool clickHandlerState;
    public eEventAreaId evtAreaId;

    public void Initialize(Friend friend)
    {
        this.friend = friend;
        // Besides the shared setup, a friend avatar is scaled to 1.2, pushed 4 units back and left
        // inactive.
        base.transform.localScale = new UnityEngine.Vector3(1.2f, 1.2f, 1f);
        base.transform.localPosition = 4 * Vector3.back;
        localPosition = portrait.transform.localPosition;
        timer = 0;
        duration = CurveHelper.Instance.GetDuration(bounce);
        isProfilePictureInitialized = false;
        this.gameObject.SetActive(false);
    }

    public void SetPosition(Vector3 position)
    {
        // Keeps the current z, so depth ordering is unchanged.
        Vector3 pos = transform.position;
        pos.x = position.x;
        pos.y = position.y;
        this.transform.position = pos;
    }

    public void Tick(float dt)
    {
        timer += dt;
        float mul = bounce.Evaluate(timer);
        // With maxBounceHeight 10 and a curve value of 0.5, the portrait sits 5 units above its
        // rest position.
        portrait.transform.localPosition = localPosition + (Vector3.up * mul * maxBounceHeight);
        InitProfilePic();
        if (timer >= duration)
        {
            timer = 0;
        }
    }

    public void PlayIdleAnimation(bool play)
    {
        if (play)
        {
            // An animation already playing keeps its phase.
            if (portrait.animation.isPlaying)
            {
                return;
            }

            // A random start phase keeps several avatars from bobbing in sync.
            float offset = UnityEngine.Random.Range(0f, 1f);
            foreach (AnimationState aniIter in portrait.animation)
            {
                aniIter.normalizedTime = offset;
            }
            portrait.animation.Play();

            // stalker
            if (Stalker != null)
            {
                foreach (AnimationState dAni in Stalker.animation)
                {
                    // Repeat wraps the lag, so a portrait at 0.02 puts the stalker at 0.97.
                    dAni.normalizedTime = Mathf.Repeat(portrait.animation[dAni.name].normalizedTime - 0.05f, 1f);
                }
                Stalker.animation.Play();
            }
        }
        else
        {
            if( Stalker != null )
            {
                Stalker.animation.Stop();
            }

            portrait.animation.Stop();
            // Zeroes the portrait's local position, but the next Tick restores the cached rest
            // position plus bounce.
            portrait.transform.localPosition = Vector3.zero;
            portrait.transform.localRotation = Quaternion.identity;
            portrait.transform.localScale = Vector3.one;
        }

        isPlayIdleAnim = play;
    }

    public void SetupStalker(UIAvatar friendAvatar)
    {
        CharacterData cData = GameData.Instance.CharacterData;
        TelreVo.Game.ServiceModel.Dtos.CharacterDto mainCharacterOfFriend = friendAvatar.friend.Dto.MainCharacter;
        int i = GameData.Instance.SkillData.GetFaceIndex(cData.GetProperties(mainCharacterOfFriend.Id).skillId, mainCharacterOfFriend.SkillLevel);
        string s = "Characters/{0}/Images/Face_{1}.png";
        string str = string.Format(s, mainCharacterOfFriend.Id, i);
        Sprite spr = ResourcesManager.Load<Sprite>(str);

        // Copies the friend's portrait under this avatar and aligns its phase to this portrait,
        // 0.05 behind, so this portrait's animation must have clips with the same names.
        Stalker = (Transform)GameObject.Instantiate(friendAvatar.portrait.transform);
        Stalker.parent = this.transform;
        foreach (AnimationState dAni in Stalker.animation)
        {
            dAni.normalizedTime = Mathf.Repeat(portrait.animation[dAni.name].normalizedTime - 0.05f, 1f);
        }
        Stalker.animation.Play();
        Stalker.animation.Play();

        // The copied ex3DSprite is disabled and the face sprite is placed at a fixed offset of
        // (30, 120, 1).
        Stalker.GetComponent<ex3DSprite>().enabled = false;
        SpriteRenderer sr = Stalker.GetComponentInChildren<SpriteRenderer>();
        sr.sprite = spr;
        sr.transform.localPosition = new Vector3(30f, 120f, 1f);
        sr.transform.localScale = Vector3.one;
    }
}

/*
 * Shows one player row in a friend ranking overtake sequence. Initialize fills the row from a
 * RankingUpDto entry with the previous rating and rank, and Update bobs the rank arrow. A caller
 * drives Lerp with a progress value to count the score toward the new rating; when Lerp reaches 1
 * the row switches to the new rank and plays its effects. Entries whose PlayerId starts with
 * "npc_" get localized names and no remote picture.
 */
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using UnityEngine;

public class UIFriendRankingOvertake_Item : UIEntity
{
    public UITextMeshShadow playerName;
    public SpriteRenderer profilePicture;
    public UICharacterIcon profileMainCharacter;
    public UICharacterIcon profileSubCharacter;
    public UIGraphicNumber score;
    public GameObject upArrow;
    public GameObject downArrow;
    public GameObject rankAnchor;
    public UITextMeshShadow rank;
    public ParticleSystem rankupEffect;
    public ex3DSprite lunchboxBase;
    public ex3DSprite lunchboxTop;

    /// <summary>
    /// Captured once from the sprite on the first Initialize and reapplied on every later
    /// Initialize, so a row set up again starts from the default picture instead of the last one
    /// shown.
    /// </summary>
    private Texture defaultProfileTexture;
    private RankingUpDto.Entry entry;
    private TelreVo.Timer arrowTimer;
    private float arrowWaitTimer;
    private Vector3 upArrowPos;
    private Vector3 downArrowPos;

    public Vector3 Position
    {
        get { return transform.position; }
        set { transform.position = value; }
    }

    /// <summary>
    /// Must run before Lerp and Update, since both read the entry, arrow positions and timers
    /// stored here.
    /// </summary>
    public void Initialize(RankingUpDto.Entry entry, Vector3 position)
    {
        this.entry = entry;
        if (null == defaultProfileTexture)
        {
            defaultProfileTexture = profilePicture.sprite.texture;
        }

        profilePicture.gameObject.SetActive(true);
        profileMainCharacter.gameObject.SetActive(false);
        profileSubCharacter.gameObject.SetActive(false);
        SetProfileDetails();

        // Both lunchbox sprites are tinted with the color of the main character's element type.
        Color elementColor = ElementColor.GetHSLColor(GameData.Instance.CharacterData.GetCharacterElementType(entry.MainCharacter.Id));
        lunchboxBase.color = lunchboxTop.color = elementColor;

        SetActive(true);
        Position = position;

        var isMe = entry.PlayerId == Player.Instance.UserState.Summary.PlayerId;
        var isNpc = entry.PlayerId.StartsWith("npc_");


        playerName.SetText(
            isMe
            ? GameData.Instance.Localization.Get(eLocalizationId.You)
            : isNpc
                ? GameData.Instance.Localization.Get(entry.Name)
                : entry.Name);

        score.SetNumberType(UIGraphicNumber.NumberType.NewHighScore);
        score.SetNumber(entry.PrevRating);
        rank.SetText(entry.PrevRank.ToString());

        // A smaller rank number is better: PrevRank 5 and Rank 3 shows the up arrow, and equal
        // ranks show the down arrow.
        bool isRankUp = entry.PrevRank > entry.Rank;
        upArrow.SetActive(isRankUp);
        downArrow.SetActive(!isRankUp);

        // The resting arrow positions are saved so AnimateArrows adds its offset to a fixed base
        // each frame instead of accumulating it.
        upArrowPos = upArrow.transform.localPosition;
        downArrowPos = downArrow.transform.localPosition;

        arrowTimer.Set(1.0f);
        // A random first delay of up to one second keeps rows from bobbing in step.
        arrowWaitTimer = Random.Range(0.0f, 1.0f);

        SetProfilePicture(defaultProfileTexture);

        // Only non-NPC entries load a remote picture; NPC entries instead replace the name set
        // above with text from an eLocalizationId parsed from entry.Name.
        if (!isNpc)
        {
            Social.LoadFacebookProfilePicture(entry.FacebookId, profilePicture);
        }
        else
        {
            eLocalizationId eLoc;
            TelreVo.DrUtils.GetEnum(out eLoc, entry.Name);
            playerName.SetText(eLoc);
        }
    }

    public void Update()
    {
        // The wait counts down first; once it expires the timer runs and drives the arrows, and
        // each finished cycle starts a 0.5 second bob after a random pause of 0.2 to 2 seconds.
        float time = Time.deltaTime;

        arrowWaitTimer -= time;
        if (arrowWaitTimer > 0.0f)
        {
            return;
        }
        arrowWaitTimer = 0.0f;

        arrowTimer.Update(time);

        AnimateArrows(arrowTimer.Normalized());
        if (arrowTimer.IsFinished)
        {
            arrowWaitTimer = Random.Range(0.2f, 2.0f);
            arrowTimer.Set(0.5f);
        }
    }

    public void Lerp(float t)
    {
        // Mathf.Lerp clamps t to 0..1 and the cast truncates: PrevRating 1000, Rating 1200 and t
        // 0.5 give 1100, while t 0.333 gives 1066.
        int currentScore = (int)Mathf.Lerp(entry.PrevRating, entry.Rating, t);
        score.SetNumber(currentScore);

        if (t < 1.0f)  // not lerped yet
        {
            return;
        }

        // Only at t of 1 or more: the exact final rating and the new rank are set, a star burst
        // spawns at the rank text moved 20 units down in z, and the rank-up effect is enabled only
        // for an improved rank.
        score.SetNumber(entry.Rating);
        rank.SetText(entry.Rank.ToString());

        Vector3 pos = rank.transform.position;
        pos.z -= 20.0f;

        if (entry.PrevRank > entry.Rank)
        {
            rankupEffect.gameObject.SetActive(true);
        }
        ObjectPool.Instance.SpawnObject(BoardVfx.Instance.starBurstFx, pos);
    }

    private void AnimateArrows(float t)
    {
        Vector3 offset = Vector3.zero;
        // Triangle wave on the fractional part of t: t 0 and 1 give 0, t 0.25 gives 8.75, and t
        // 0.5 peaks at 17.5; the up arrow rises by it while the down arrow drops by it.
        offset.y = 35.0f * (0.5f - Mathf.Abs((t % 1.0f) - 0.5f));
        upArrow.transform.localPosition = upArrowPos + offset;
        downArrow.transform.localPosition = downArrowPos - offset;
    }

    private void SetProfilePicture(Texture texture)
    {
        if (null == texture)
        {
            return;
        }
        // A property block overrides _MainTex on this renderer only and leaves the shared material
        // untouched; a null texture returns early and keeps the current picture.
        MaterialPropertyBlock mpb = new MaterialPropertyBlock();
        profilePicture.GetPropertyBlock(mpb);
        mpb.AddTexture("_MainTex", texture);
        profilePicture.SetPropertyBlock(mpb);
    }

    private void SetProfileDetails()
    {
        var mainChar = entry.MainCharacter;
        profileMainCharacter.gameObject.SetActive(true);
        profileMainCharacter.Set(mainChar.Id, mainChar.SkillLevel);

        var subChar = entry.SubCharacter;
        if (null != subChar)
        {
            profileSubCharacter.gameObject.SetActive(true);
            profileSubCharacter.Set(subChar.Id, subChar.SkillLevel);
        }
        else
        {
            profileSubCharacter.gameObject.SetActive(false);
            // Without a sub character, the main icon's parent is moved to x 0 and the sub icon
            // stays hidden.
            Vector3 pos = profileMainCharacter.transform.parent.localPosition;
            pos.x = 0;
            profileMainCharacter.transform.parent.localPosition = pos;
        }
    }
}

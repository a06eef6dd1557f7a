/*
 * Draws one stamp slot in one of six looks: earned star, diamond, ticket, character, plain number,
 * or newly earned star. For a new star it also plays the reveal and reports back to the owning
 * UIStamp. Set first resets every visual and then turns on only what the chosen state needs, so a
 * node can be reused when the panel pages between volumes. Reward states create a hint bubble and
 * a character icon once per node and afterwards only toggle them. The AnimateStar coroutine polls
 * the parent's skipAnimation flag and ends by calling OnStarAnimateComplete, which starts the
 * panel's close countdown.
 */
using UnityEngine;
using System.Collections;
using TelreVo;
using TelreVo.Game.Shared;

public class UIStampNode : MonoBehaviour
{
    public enum eState
    {
        OldStar = 0,
        Diamond,
        NewStar,
        Character,
        Ticket,
        Nothing,
    }
    public GameObject characterIcon;
    public GameObject number;
    public GameObject star;
    public ex3DSprite starAnimate;
    public GameObject rewardSprite;
    public ex3DSprite squareBg;
    public UITextMeshShadow count;
    public GameObject starBurst;
    public GameObject get;
    public ex3DSprite ticket;
    public exTextureInfo heroTicket;
    public exTextureInfo monsterTicket;
    public Color starBgColor;
    /// <summary>
    /// Created on first use by SetCharacter and reused afterwards.
    /// </summary>
    GameObject spawnedCharIcon;
    /// <summary>
    /// Created the first time a Diamond, Character or Ticket state is set, and only shown or hidden
    /// afterwards.
    /// </summary>
    UICharacterBubbleHint bubbleHint;
    UIStamp parent;

    /// <summary>
    /// countNumber is the running stamp number shown for Nothing and NewStar; character and
    /// rewardTypeId are read only by the states that use them.
    /// </summary>
    public void Set(eState state, UIStamp parent, eCharacterId character = 0, eItemTypeId rewardTypeId = 0, int countNumber = -1)
    {
        // Kept for the skip flag and the completion callback read in AnimateStar.
        this.parent = parent;

        number.SetActive(false);
        star.SetActive(false);
        rewardSprite.SetActive(false);
        ticket.gameObject.SetActive(false);

        squareBg.enabled = true;
        squareBg.color = Color.white;
        if (spawnedCharIcon != null)
            spawnedCharIcon.SetActive(false);

        get.SetActive(false);


        // Reward states need the bubble; every other state hides it, so a reused node does not
        // keep a stale hint.
        switch (state)
        {
            case eState.Diamond:
            case eState.Character:
                case eState.Ticket:
                if (bubbleHint == null)
                {
                    // The set-up below happens only once; later reward states just reactivate the
                    // bubble.
                    bubbleHint = UnityEngineExtends.Instantiate<UICharacterBubbleHint>(parent.bubbleHintPrefab);
                    bubbleHint.gameObject.layer = LayerMask.NameToLayer("Gui");
                    bubbleHint.GetComponent<BoxCollider2D>().size = new Vector2(90.0f, 120.0f);
                    bubbleHint.helpIcon.gameObject.SetActive(false);
                }
                else
                    bubbleHint.SetActive(true);
                break;
            default:
                if (bubbleHint != null)
                    bubbleHint.SetActive(false);
                break;
        }

        // Nodes with local x under 10 anchor their bubble LEFT and those over 800 anchor it RIGHT,
        // so x 850 gives RIGHT; the rest use MIDDLE.
        var bubbleAnchor = UICharacterBubbleHint.eBubbleAnchor.MIDDLE;
        if (transform.localPosition.x < 10)
            bubbleAnchor = UICharacterBubbleHint.eBubbleAnchor.LEFT;
        else if (transform.localPosition.x > 800)
            bubbleAnchor = UICharacterBubbleHint.eBubbleAnchor.RIGHT;

        switch (state)
        {
            case eState.OldStar:
                star.SetActive(true);
                squareBg.color = this.starBgColor;
                break;

            case eState.Diamond:
                rewardSprite.SetActive(true);
                bubbleHint.Initialize(bubbleAnchor, UICharacterBubbleHint.eHelpColor.ORANGE
                                      , GameData.Instance.Localization.Get(eLocalizationId.STAMP_REWARD_DIAMOND));
                // Parented to the node and placed one unit along negative z at unit scale.
                bubbleHint.transform.parent = this.transform;
                bubbleHint.transform.localPosition = -Vector3.forward;
                bubbleHint.transform.localScale = Vector3.one;
                break;

            case eState.Ticket:
                ticket.gameObject.SetActive(true);
                // Any ticket type other than a hero ticket gets the monster texture.
                this.ticket.textureInfo = rewardTypeId == eItemTypeId.HeroGachaTicket ? heroTicket : monsterTicket;
                bubbleHint.Initialize(bubbleAnchor, UICharacterBubbleHint.eHelpColor.ORANGE,
                                      GameData.Instance.Localization.Get(eLocalizationId.STAMP_REWARD_TICKET));
                //place informationl label
                bubbleHint.transform.parent = this.transform;
                bubbleHint.transform.localPosition = -Vector3.forward;
                bubbleHint.transform.localScale = Vector3.one;
                break;

            case eState.Character:
                SetCharacter(character);
                CharacterProperties cp = GameData.Instance.CharacterData.GetProperties(character);
                string charNote = string.Empty;
                // The hint text depends on the character's type; types other than the two listed
                // get the volunteer text.
                switch (cp.type)
                {
                    case eCharacterTypeId.CTY_CHAR_SEALED_HERO:
                        charNote = GameData.Instance.Localization.Get(eLocalizationId.STAMP_REWARD_LEADER);
                        break;
                    case eCharacterTypeId.CTY_CHAR_FOOD_HERO:
                        charNote = GameData.Instance.Localization.Get(eLocalizationId.STAMP_REWARD_RECRUIT);
                        break;
                    default:
                        charNote = GameData.Instance.Localization.Get(eLocalizationId.STAMP_REWARD_VOLUNTEER);
                        break;

                }
                bubbleHint.Initialize(bubbleAnchor, UICharacterBubbleHint.eHelpColor.ORANGE, charNote);
                bubbleHint.transform.parent = this.transform;
                bubbleHint.transform.localPosition = -Vector3.forward;
                bubbleHint.transform.localScale = Vector3.one;
                break;

            case eState.Nothing:
                number.SetActive(true);
                // "D2" pads to two digits, so 7 shows as "07".
                this.count.SetText(countNumber.ToString("D2"));
                break;

            // Shows the reward first; AnimateStar later hides it and reveals the star.
            case eState.NewStar:
                if (rewardTypeId == eItemTypeId.DiamondFree)
                {
                    rewardSprite.SetActive(true);
                }
                else if (rewardTypeId == eItemTypeId.HeroGachaTicket ||
                         rewardTypeId == eItemTypeId.MonsterGachaTicket)
                {
                    this.ticket.gameObject.SetActive(true);
                    this.ticket.textureInfo = rewardTypeId == eItemTypeId.HeroGachaTicket ? heroTicket : monsterTicket;
                }
                else if(rewardTypeId == eItemTypeId.Character)
                {
                    SetCharacter(character);
                    squareBg.enabled = true;
                }
                else
                {
                    number.SetActive(true);
                    // For rows without a reward, the star's sprite stays off while AnimateStar
                    // activates its object, and it is switched back on when the animation ends.
                    star.GetComponent<ex3DSprite>().enabled = false;
                }

                this.count.SetText(countNumber.ToString("D2"));
                StartCoroutine(AnimateStar());

                break;
        }
    }

    /// <summary>
    /// Clones the icon template once, placing it 20 units above the centre and one unit along
    /// negative z. The square background stays hidden while a character is shown.
    /// </summary>
    void SetCharacter(eCharacterId character)
    {
        if (spawnedCharIcon == null)
        {
            spawnedCharIcon = Instantiate(characterIcon) as GameObject;
            spawnedCharIcon.transform.parent = this.transform;

            spawnedCharIcon.transform.localPosition = new Vector3(0.0f, 20.0f, -1.0f);
            spawnedCharIcon.transform.localScale = Vector3.one;
        }
        else spawnedCharIcon.SetActive(true);
        var icon = spawnedCharIcon.GetComponent<UICharacterIcon>();
        icon.Set(character, 1, false);

        squareBg.enabled = false;
        get.SetActive(true);
    }

    /// <summary>
    /// Waits about half a second of frame time, plays the star animation, then settles the node
    /// into the earned-star look. Setting skipAnimation on the parent cuts the wait short and jumps
    /// every animation state to its end.
    /// </summary>
    IEnumerator AnimateStar()
    {
        float delay = 0.5f;
        while (delay > 0.0f)
        {
            delay -= Time.deltaTime;
            if (parent.skipAnimation)
                break;
            yield return new WaitForEndOfFrame();
        }
        AudioUtils.FireCustomEvent("StarAchieveCollect");
        star.SetActive(true);
        starAnimate.animation.Play();
        while (starAnimate.animation.isPlaying)
        {
            if (parent.skipAnimation)
            {
                foreach (AnimationState state in starAnimate.animation)
                {
                    // Moving time to the clip length with WrapMode.Once lets the clip stop on its
                    // last pose instead of looping.
                    state.time = state.length;
                    state.wrapMode = WrapMode.Once;
                }
                break;
            }
            yield return new WaitForEndOfFrame();
        }
        // The final look matches OldStar in Set: the star is shown on the star background and the
        // reward visuals are hidden.
        squareBg.color = starBgColor;
        star.GetComponent<ex3DSprite>().enabled = true;
        rewardSprite.SetActive(false);
        ticket.gameObject.SetActive(false);
        if(spawnedCharIcon != null)
            spawnedCharIcon.SetActive(false);
        // The burst is spawned 10 units along negative z from the node.
        ObjectPool.Instance.SpawnObject(starBurst, transform.position + Vector3.forward * -10, null);
        // Starts the parent's close countdown.
        if (parent != null)
            parent.OnStarAnimateComplete(this);
        yield return null;
    }
}

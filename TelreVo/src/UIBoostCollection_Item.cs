/*
 * Drives one boost item button in a boost collection. It holds the item's skill, shop and price
 * data, shows it through its icon, cost text and badges, and plays a bounce animation whose start
 * point varies per item. SetViusal sets the normal, selected or locked look and whether the button
 * is enabled. SetCost switches between a free remaining count and the price. SetNULL turns the
 * slot into a hidden empty entry.
 */
using UnityEngine;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;

public class UIBoostCollection_Item : UIButton
{
    public TelreVo.Game.Shared.eSkillId boostId { get; set; }
    public TelreVo.Game.Shared.eShopId shopId { get; set; }
    public TelreVo.Game.Shared.eItemTypeId payType { get; set; }
    public int payCost { get; set; }
    public int amount { get; set; }

    public bool useAltOnDownAnim;
    public UIBoostIcon icon;
    public ex3DSprite costIcon;
    public UITextMeshShadow costText;
    public UITextMeshShadow leftAmountText;

    public UIMultiStateIcon bg;

    public GameObject itemTearBg;
    public GameObject itemTear;

    public UITextMeshShadow lvText;

    public UITextMeshShadow newText;

    /// <summary>
    /// -1 marks that no available amount was recorded yet; the first displayed SetCost stores it
    /// and hasFree depends on it from then.
    /// </summary>
    private int originalAmount = -1;
    public bool hasFree { get { return originalAmount > 0; } }

    void OnEnable()
    {
        if (animation != null)
        {
            // A random start time keeps items from bouncing in sync.
            PlayBounceAnimation(Random.Range(0.0f, 1.0f));
        }
    }

    public void PlayBounceAnimation(float time = 0)
    {
        if (animation != null)
        {
            // All animation states get the same normalized time before Play, so the default 0
            // restarts the bounce from its beginning.
            foreach (AnimationState i in animation)
            {
                i.normalizedTime = time;
            }

            animation.Play();
        }
    }

    /// <summary>
    /// Also stores the id and amount on this item, which SetNULL relies on to mark the slot empty.
    /// </summary>
    public void Set(eSkillId id, int amt)
    {
        boostId = id;
        amount = amt;
        icon.Set(id, amt);

        if (animation != null)
        {
            // Only the phase is randomized here; nothing is played, so a stopped animation stays
            // stopped until OnEnable or PlayBounceAnimation.
            foreach (AnimationState i in animation)
            {
                i.normalizedTime = UnityEngine.Random.Range(0.0f, 1.0f);
            }
        }
    }

    /// <summary>
    /// Resets to the normal look first; a locked state is applied last and overrides the selected
    /// look and text colour.
    /// </summary>
    public void SetViusal(bool is_selected, bool is_available, bool is_locked)
    {
        // LightGreen is kept only when the item is available and neither selected nor locked.
        UITextMeshShadow.SkinColor sc = UITextMeshShadow.SkinColor.LightGreen;

        if (bg != null)
        {
            bg.SetState(0);
            bg.iconSprite.color = Color.white;
            itemTear.SetActive(false);
            itemTearBg.SetActive(false);
        }

        if (!is_available)
        {
            sc = UITextMeshShadow.SkinColor.Insufficient;
        }

        // Checked after availability, so a selected item shows white text even when it is
        // unavailable.
        if (is_selected)
        {
            sc = UITextMeshShadow.SkinColor.White;
            if (bg != null)
            {
                bg.SetState(1);
                bg.iconSprite.color = Color.white;

                itemTear.SetActive(true);
                itemTearBg.SetActive(true);
            }
        }

        // Locking disables clicks whether or not the item is selected.
        isEnabled = !is_locked;

        // Applied last, so gray text and background state 2 win over the selected look and hide
        // its tear parts.
        if (is_locked)
        {
            sc = UITextMeshShadow.SkinColor.Gray;
            if (bg != null)
            {
                bg.SetState(2);
                bg.iconSprite.color = Color.white;
                itemTear.SetActive(false);
                itemTearBg.SetActive(false);
            }
        }

        // The colour is still applied when the text is hidden, so it is already correct if the
        // item becomes available.
        if (icon.amountText != null)
        {
            icon.amountText.SetActive(is_available);
            icon.amountText.SetSkinColor(sc);
        }

        icon.SetPackageOpened(is_selected, !is_locked);
    }

    public void SetCost(bool display, int availableAmount)
    {
        if (costText != null)
        {
            GameObject obj = costText.transform.parent.gameObject;
            // Toggles the parent only on a change, avoiding a redundant SetActive call each time.
            if (obj.activeSelf != display)
            {
                obj.SetActive(display);
            }
            if (display)
            {
                // Only the first displayed call is recorded. For example, a first call with 3 and
                // a later call with 0 still shows "0" rather than the price, because hasFree stays
                // true.
                if (originalAmount == -1)
                {
                    originalAmount = availableAmount;
                }

                // With free stock the remaining count is shown; otherwise the price is shown.
                if (hasFree)
                {
                    costText.SetText(availableAmount.ToString());
                }
                else
                {
                    costText.SetText(payCost.ToString());
                    UITextMeshShadow.SkinColor sc = UITextMeshShadow.SkinColor.White;
                    costText.SetSkinColor(sc);
                }
            }
        }
    }

    public void SetNew(bool is_new, string new_str)
    {
        if (newText == null)
        {
            return;
        }
        newText.transform.parent.gameObject.SetActive(is_new);
        // An empty or null string keeps the previous badge text while the badge is shown.
        if (is_new && !string.IsNullOrEmpty(new_str))
        {
            newText.SetText(new_str);
        }
    }

    public void SetNULL()
    {
        // Marks the slot empty with the invalid id and hides its parts; icon is used below without
        // a null check.
        Set(TelreVo.Game.Shared.eSkillId.NULL, 0);

        if (icon != null)
        {
            icon.gameObject.SetActive(false);
        }

        if (bg != null)
        {
            bg.gameObject.SetActive(false);
        }

        if (icon.nameText != null)
        {
            icon.nameText.SetActive(false);
        }

        if (lvText != null)
        {
            lvText.SetActive(false);
        }

        if (costText != null)
        {
            costText.transform.parent.gameObject.SetActive(false);
        }
    }

    public override  bool OnDown(Vector2 pos)
    {
        // The base result is returned unchanged, so the alternate animation only adds a visual on
        // press.
        bool ret = base.OnDown(pos);
        if (useAltOnDownAnim) StartUpAnimation();

        return ret;
    }
}

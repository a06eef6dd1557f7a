/*
 * Shows a rank number with a matching background, and optionally a reward icon and amount.
 * Initialize(int) shows a single rank and hides the reward, Initialize(int, int) shows a rank
 * range, and SetReward picks an icon texture by item type. Skill boost icons are looked up by name
 * in an atlas. Both Initialize overloads use SetRankBg.
 */
using TelreVo.Game.Shared;
using UnityEngine;

public class UIRank : UIEntity 
{
    public UITextMeshShadow rankLabel;
    /// <summary>
    /// Background index i is shown for rank i + 1.
    /// </summary>
    public GameObject[] rankBgs;
    public GameObject whiteRankBg;

    public ex3DSprite bg_ribbon;

    public ex3DSprite rankRewardIcon;
    public UITextMeshShadow rankRewardAmount;

    public exTextureInfo tex_diamond;
    public exTextureInfo tex_coin;
    public exTextureInfo tex_elixir;
    public exTextureInfo tex_medal;
    public exTextureInfo tex_hero_gacha_ticket;
    public exTextureInfo tex_monster_gacha_ticket;
    public exAtlas atlasBoost;

    public void Initialize(int rank)
    {
        // Rank 0 is shown as "-".
        rankLabel.SetText(rank == 0 ? "-" : rank.ToString());

        SetRankBg(rank);

        if (bg_ribbon != null)
        {
            // Ribbon shows when rank - 1 is below the background count, so rank 0 shows it too.
            // E.g. with 3 backgrounds, ranks 1–3 show it and rank 4 hides it.
            if ((rank - 1) < rankBgs.Length)
            {
                bg_ribbon.gameObject.SetActive(true);
            }
            else
            {
                bg_ribbon.gameObject.SetActive(false);
            }
        }
        if (rankRewardIcon != null)
        {
            rankRewardIcon.transform.parent.gameObject.SetActive(false);
        }
    }

    public void Initialize(int fromRank, int toRank)
    {
        string rankString = null;
        if (fromRank == toRank)
        {
            rankString = fromRank.ToString();
        }
        else
        {
            // A range with either end at 100 or more breaks onto two lines after the dash. E.g. 1
            // and 10 give "1-10"; 95 and 120 give "95-\n120".
            rankString = (fromRank >= 100 || toRank >= 100) ? string.Format("{0}-\n{1}", fromRank, toRank) : string.Format("{0}-{1}", fromRank, toRank);
        }

        rankLabel.SetText(rankString);
        SetRankBg(fromRank);
    }

    public void SetReward(eItemTypeId rewardType, int amount, string rewardId)
    {
        // The icon's parent is shown before any type check. A type not listed below keeps whatever
        // texture the icon already had.
        rankRewardIcon.transform.parent.gameObject.SetActive(true);
        switch(rewardType)
        {
            case eItemTypeId.Diamond:
            case eItemTypeId.DiamondFree:
                rankRewardIcon.textureInfo = tex_diamond;
                break;
            case eItemTypeId.Coin:
            case eItemTypeId.CoinFree:
                rankRewardIcon.textureInfo = tex_coin;
                break;
            case eItemTypeId.Elixir:
            case eItemTypeId.ElixirFree:
                rankRewardIcon.textureInfo = tex_elixir;
                break;
            case eItemTypeId.Medal:
                rankRewardIcon.textureInfo = tex_medal;
                break;
            case eItemTypeId.HeroGachaTicket:
                rankRewardIcon.textureInfo = tex_hero_gacha_ticket;
                break;
            case eItemTypeId.MonsterGachaTicket:
                rankRewardIcon.textureInfo = tex_monster_gacha_ticket;
                break;
            case eItemTypeId.SkillBoost:
                {
                    // set boost png
                    if (atlasBoost == null || rewardId == string.Empty)
                    {
                        return;
                    }
                    try
                    {
                        // rewardId must be an eSkillId name. The texture name drops "SBS_", and
                        // SBS_LegendSpice also gets a fixed 76×101 size. A parse failure is
                        // caught, and the amount is still set.
                        eSkillId skillId = (eSkillId)System.Enum.Parse(typeof(eSkillId), rewardId);
                        string texName = (skillId != eSkillId.SBS_LegendSpice) ? skillId.ToString().Replace("SBS_", string.Empty) : "LegendSpice";

                        if (skillId == eSkillId.SBS_LegendSpice)
                        {
                            rankRewardIcon.customSize = true;
                            rankRewardIcon.width = 76f;
                            rankRewardIcon.height = 101f;
                        }
                        else
                        {
                            rankRewardIcon.customSize = false;
                        }

                        rankRewardIcon.textureInfo = atlasBoost.GetTextureInfoByName(texName);
                    }
                    catch (System.Exception)
                    {
                        // failed to parse skill enum
                    }
                }
                break;
        }

        rankRewardAmount.SetText(amount.ToString());
    }

    private void SetRankBg(int rank)
    {
        // Lights only the background whose index is rank - 1. The white background shows only past
        // the count. E.g. with 3 backgrounds, rank 2 shows index 1, rank 7 shows only the white
        // one, and rank 0 shows none.
        for(int i = 0; i < rankBgs.Length; i++)
        {
            rankBgs[i].SetActive(rank == (i + 1));
        }

        if (whiteRankBg != null)
        {
            whiteRankBg.SetActive(rank > rankBgs.Length);
        }
    }
}

/*
 * Shows one jet reward: either coins, with the sprite tier picked by amount, or a bomb tied to a
 * slot.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Game.Shared;


public class UIJetRewardPack : MonoBehaviour
{
    public GameObject[] RewardSprites;
    public BlockId Id;
    public int CoinAmount = 0;
    public Slot Slot;

    private void Clear()
    {
        for (int i = 0; i < RewardSprites.Length; i++)
        {
            RewardSprites[i].SetActive(false);
        }
    }

    public void SetRewardCoin(int amount)
    {
        Clear();

        Id = BlockId.BBS_COIN;
       
        CoinAmount = amount;

        // Tiers are checked from the bag threshold down: an amount at or above it shows sprite 2,
        // otherwise one at or above the big-coin threshold shows sprite 1, otherwise sprite 0.
        if (amount >= GameDefinitions.DEF_COIN_BAG_COIN_AMT)
        {
            RewardSprites[2].SetActive(true);
            return;
        }
        if (amount >= GameDefinitions.DEF_COIN_BIG_COIN_AMT)
        {
            RewardSprites[1].SetActive(true);
            return;
        }
        RewardSprites[0].SetActive(true);
    }

    public void SetBombReward(BlockId type, Slot slot)
    {
        Id = type;
        RewardSprites[3].SetActive(true);
        Slot = slot;
    }
}

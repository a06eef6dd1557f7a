/*
 * Shows one reward slot. Initialize hides every icon and label, shows an amount label when the
 * amount is positive, then shows the icon for the item type. Free diamond, medal, free elixir and
 * free coin have icons; any other type, such as NULL used to clear a slot, shows no icon.
 */
using TelreVo.Game.Shared;
using UnityEngine;

public class UIRankReward : UIEntity
{
    public GameObject diamond;
    public GameObject medal;
    public GameObject elixir;
    public GameObject[] coins;
    public UITextMeshShadow amountLabel;
    public UITextMeshShadow elixirAmountLabel;

    public void Initialize(int rank, eItemTypeId itemType, int amount)
    {
        HideAll();
        SetAmount(itemType, amount);
        SetIcon(rank, itemType);
    }

    private void HideAll()
    {
        diamond.SetActive(false);
        medal.SetActive(false);
        elixir.SetActive(false);

        for (int i = 0; i < coins.Length; i++)
        {
            coins[i].SetActive(false);
        }

        amountLabel.SetActive(false);
        elixirAmountLabel.SetActive(false);
    }

    private void SetIcon(int rank, eItemTypeId itemType)
    {
        switch (itemType)
        {
            case eItemTypeId.DiamondFree:
                diamond.SetActive(true);
                break;
            case eItemTypeId.Medal:
                medal.SetActive(true);
                break;
            case eItemTypeId.ElixirFree:
                elixir.SetActive(true);
                break;
            case eItemTypeId.CoinFree:
                {
                    // Coin icon is chosen by rank and clamped. E.g. rank 1 or 0 uses index 0, and
                    // a rank past the array uses the last coin.
                    int coinIdx = Mathf.Clamp(rank - 1, 0, coins.Length - 1);
                    coins[coinIdx].SetActive(true);
                }
                break;
        }
    }

    private void SetAmount(eItemTypeId itemType, int amount)
    {
        if (amount <= 0)
        {
            return;
        }

        // Free elixir uses its own label. Every other type uses amountLabel, even when no icon is
        // shown.
        UITextMeshShadow label = (itemType != eItemTypeId.ElixirFree) ? amountLabel : elixirAmountLabel;
        label.SetActive(true);
        label.SetText(amount.ToString());
    }
}

/*
 * Header for hero or monster rank categories: Refresh picks the titles by isHero and labels four
 * normal and four super rank buttons; back returns the collection to its main state, and rank
 * clicks currently do nothing.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Game.Shared;

public class UICollection_Category : UIEntity {

    public UITextMeshShadow title = null;
    public UIButton[] rankBtns = null;

    public UITextMeshShadow superTitle = null;
    public UIButton[] superRankBtns = null;

    public UIButton btnGoBack = null;

    public bool isHero { get; set; }

    public override void Awake()
    {
        base.Awake();

        btnGoBack.AddUniqueEventHandler(OnBtnGoBackClick);

        // Both arrays must hold at least four buttons or this throws; any beyond four get no
        // handler.
        for (int i = 0; i < 4; ++i)
        {
            rankBtns[i].AddUniqueEventHandler(OnBtnRankClick);
            superRankBtns[i].AddUniqueEventHandler(OnBtnRankClick);
        }
    }

    public void Refresh()
    {
        Localization localization = GameData.Instance.Localization;

        if (isHero)
        {
            title.SetText(localization.Get(eLocalizationId.HERO_RANK_CATEGORY));
            superTitle.SetText(localization.Get(eLocalizationId.HERO_SUPER_RANK_CATEGORY));
        }
        else
        {
            title.SetText(localization.Get(eLocalizationId.MONSTER_RANK_CATEGORY));
            superTitle.SetText(localization.Get(eLocalizationId.MONSTER_SUPER_RANK_CATEGORY));
        }

        for (int i = 0; i < 4; ++i)
        {
            // Localized rank word, a space and the 1-based number, e.g. i = 2 gives "... 3"; the
            // normal and super buttons share the label.
            string label = localization.Get(eLocalizationId.COLLECTION_RANK) + " " + (i + 1).ToString();
            rankBtns[i].label.SetText(label);
            superRankBtns[i].label.SetText(label);
        }
    }

    private void OnBtnGoBackClick(UIButton btn)
    {
        UICollection.SetState(UICollection.State.main);
    }

    private void OnBtnRankClick(UIButton btn)
    {
    }
}

/*
 * Shows a rank result popup. Open opens the panel while keeping the previous one active, and
 * passes the rank and ranking id to Initialize. OnPreShow reads those stored values to set the
 * title, banner, rank number with its ordinal suffix and the description, then fires an audio
 * event and spawns side fireworks. OnShow spawns the main fireworks.
 */
using TelreVo;
using TelreVo.Game.Shared;
using UnityEngine;

public class UIRankResultPopup : UIPanel
{
    public UITextMeshShadow title;
    public UITextIcon description;
    public UITextMeshShadow rankLabel;
    public UITextMeshShadow rankLabelSuffix;
    public GameObject[] rankBanners;
    public GameObject fireworkSidePrefab;
    public GameObject fireworkPrefab;

    private int rankNum;
    private eRankingId rankId;
    /// <summary>
    /// Suffix keys by index. SetRankLabel clamps its index to 0–3.
    /// </summary>
    private static eLocalizationId[] LocSuffixes = 
    {
        eLocalizationId.RankingNumPostfix0,
        eLocalizationId.RankingNumPostfix1,
        eLocalizationId.RankingNumPostfix2,
        eLocalizationId.RankingNumPostfix3
    };

    public static void Open(int rank, eRankingId id)
    {
        var panel = (UIRankResultPopup)GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_RANK_RESULT_POPUP, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE);
        panel.Initialize(rank, id);
    }

    public void Initialize(int rank, eRankingId id)
    {
        rankNum = rank;
        rankId = id;
    }

    public override void OnPreShow()
    {
        // Friend rankings use the overtake title; every other ranking id uses the plain result
        // title.
        eLocalizationId titleText = (rankId == eRankingId.GRK_FRIEND) ? eLocalizationId.Ranking_OvertakeRankResult : eLocalizationId.Ranking_RankResult;

        Localization localization = GameData.Instance.Localization;

        title.SetText(localization.Get(titleText));
        SetRankBg(rankNum);
        SetRankLabel(rankNum);
        description.SetText(eLocalizationId.RankingBeatMessage, UITextIcon.eHintBubble.WHITE_BUBBLE);

        AudioUtils.FireCustomEvent("FriendRankingBeat");
        SpawnFireworkVfx(fireworkSidePrefab);
    }

    public override void OnShow()
    {
        SpawnFireworkVfx(fireworkPrefab);
    }

    private void SetRankLabel(int rank)
    {
        const float RANK_LABEL_PADDING_X = 10f;
        const int RANK_BONUS_POST_FIX_IDX = 3;

        // Set suffix text according to designer rules
        int suffixIdx = Mathf.Clamp((rank > 20) ? ((rank - 1) % 10) : (rank - 1), 0, RANK_BONUS_POST_FIX_IDX);
        // The localized suffix is formatted with an empty argument, so any number placeholder in
        // it is blanked.
        string suffixText = string.Format(GameData.Instance.Localization.Get(LocSuffixes[suffixIdx]), string.Empty);
        rankLabelSuffix.SetText(suffixText);

        // Only ranks 1–3 change the suffix skin; other ranks keep the current skin.
        if (rank <= 3)
        {
            rankLabelSuffix.SetSkinColor(UITextMeshShadow.SkinColor.RedWithWhiteShadow);
        }

        // Rank num text
        string rankText = rank.ToString();
        rankLabel.SetText(rankText);
        
        // Adjust suffix text position
        float textWidth = StringUtils.GetTextMeshStringWidth(rankLabel.MainTextMesh, rankText) / 2f;
        Vector3 suffixTextPos = rankLabelSuffix.transform.localPosition;
        suffixTextPos.x = (rank > 3) ? (RANK_LABEL_PADDING_X + textWidth) : suffixTextPos.x;
        suffixTextPos.y += (rank == 1) ? 40 : 0;

        eLanguages currentLanguageId = GameData.Instance.currentLanguage;
        if (currentLanguageId == eLanguages.ja)
        {
            suffixTextPos.y -= 60;
        }

        rankLabelSuffix.transform.localPosition = suffixTextPos;
    }

    private void SetRankBg(int rank)
    {
        for (int i = 0; i < rankBanners.Length; i++)
        {
            rankBanners[i].SetActive(rank == (i + 1));
        }

        // Ranks above 3 also show the last banner.
        if (rank > 3)
        {
            rankBanners[rankBanners.Length-1].SetActive(true);
        }
    }

    private void SpawnFireworkVfx(GameObject prefab)
    {
        // Spawned under the popup at its origin. Only direct children are moved onto the popup's
        // layer; the root and deeper descendants keep theirs.
        GameObject fireworkObj = ObjectPool.Instance.SpawnObject(prefab, Vector3.zero, transform);
        fireworkObj.transform.localPosition = Vector3.zero;

        int childCount = fireworkObj.transform.childCount;
        int desireLayer = gameObject.layer;

        for (int i = 0; i < childCount; i++)
        {
            fireworkObj.transform.GetChild(i).gameObject.layer = desireLayer;
        }
    }
}

/*
 * Shows the end-of-event ranking popup. Initialize stores the rank and ranking id and hides the
 * event urn. OnPreShow then shows either an event-ended message (ranking id NULL) or a
 * congratulations view. The congratulations view shows the world or friend ranking badge, the
 * matching rank banner and the rank number with a localized ordinal suffix, plays a sound and
 * spawns side fireworks; OnShow adds the main firework. Initialize must run before the panel is
 * shown, because OnPreShow reads the stored rank and id.
 */
using System;

using UnityEngine;

using TelreVo;
using TelreVo.Game.Shared;
using k = TelreVo.Game.ServiceModel.Dtos;

public class UIEventRankResultPopup : UIPanel
{
    public UITextIcon description;
    public UITextIcon textEventEnded;

    public UITextMeshShadow rankLabel;
    public UITextMeshShadow rankLabelSuffix;
    public ex3DSprite worldRankingSprite;
    public ex3DSprite friendRankingSprite;

    public GameObject[] rankBanners;       
    public GameObject fireworkSidePrefab;
    public GameObject fireworkPrefab;
    public GameObject congratulationsAnchor;
    
    // private
    private int rankNum;
    private eRankingId rankId;
    /// <summary>
    /// Suffix keys used by SetRankLabel, indexed 0 to 3; any computed index past the end is clamped
    /// onto the last entry.
    /// </summary>
    private static eLocalizationId[] LocSuffixes = new eLocalizationId[]
    {
        eLocalizationId.RankingNumPostfix0,    // st
        eLocalizationId.RankingNumPostfix1,   // nd
        eLocalizationId.RankingNumPostfix2,   // rd
        eLocalizationId.RankingNumPostfix3,   // th
    };

    public void Initialize(int rank, eRankingId id)
    {
        rankNum = rank;
        rankId = id;
        CandyEventManager.Instance.HideUrn();
    }

    public override void OnPreShow()
    {       
        if (rankId == eRankingId.NULL)    // Event ended, non-winner
        {
            congratulationsAnchor.SetActive(false);
            textEventEnded.SetActive(true);
            textEventEnded.SetText(eLocalizationId.TEXT_EVENT_END, UITextIcon.eHintBubble.WHITE_BUBBLE);
        }
        else
        {
            congratulationsAnchor.SetActive(true);
            textEventEnded.SetActive(false);

            bool isWorld = rankId == eRankingId.GRK_CANDY_WORLD;     // world or friend

            worldRankingSprite.gameObject.SetActive(isWorld);
            friendRankingSprite.gameObject.SetActive(!isWorld);

            SetRankBg(rankNum);
            SetRankLabel(rankNum);

            description.SetText(eLocalizationId.TEXT_RANK_DESCRIPTION_1, UITextIcon.eHintBubble.WHITE_BUBBLE);                

            AudioUtils.FireCustomEvent("FriendRankingBeat");
            SpawnFireworkVfx(fireworkSidePrefab);            
        }
    }

    public override void OnShow()
    {
        SpawnFireworkVfx(fireworkPrefab);
    }

    void SetRankLabel(int rank)
    {
        // The index is rank-1, reduced modulo 10 once rank-1 reaches 20, then clamped to 0..3.
        // Examples: rank 2 gives 1; rank 12 gives 11, clamped to 3; rank 23 gives 22 % 10 = 2;
        // rank 0 gives -1, clamped to 0. Format fills any {0} in the localized text with an empty
        // string.
        string formattedText = System.String.Format(GameData.Instance.Localization.Get(LocSuffixes[Mathf.Clamp((rank - 1) >= 20 ? (rank - 1) % 10 : (rank - 1), 0, LocSuffixes.Length - 1)]), string.Empty);
        rankLabelSuffix.SetText(formattedText);

        float moveX = 10.0f;
        if (rank <= 3)
        {
            rankLabelSuffix.SetSkinColor(UITextMeshShadow.SkinColor.RedWithWhiteShadow);
        }

        string preset = rank.ToString();
        rankLabel.SetText(preset);        
        // This is half the rendered width of the number. For ranks above 3 the suffix is placed at
        // x = 10 plus this half-width, so it sits to the right of the digits.
        float textWidth = StringUtils.GetTextMeshStringWidth(rankLabel.MainTextMesh, preset) / 2;

        Vector3 pos = rankLabelSuffix.transform.localPosition;
        pos.x = rank > 3 ? moveX + textWidth : pos.x;
        // Rank 1 lifts the suffix 40 units, and Japanese then lowers it 60, so a Japanese first
        // place nets -20.
        pos.y += rank == 1 ? 40 : 0;

        var language = GameData.Instance.currentLanguage;
        if (language == eLanguages.ja)
        {
            pos.y -= 60.0f;
        }

        rankLabelSuffix.transform.localPosition = pos;
    }

    void SetRankBg(int rank)
    {
        // Only the banner at index rank-1 is turned on; a rank past the array's length matches no
        // banner here.
        for (int i = 0; i < rankBanners.Length; i++)
        {
            rankBanners[i].SetActive(rank == (i + 1));
        }

        // Every rank above 3 ends with the last banner on, whether or not the loop matched an
        // index.
        if (rank > 3)
        {
            rankBanners[rankBanners.Length -1].SetActive(true);
        }
    }

    void SpawnFireworkVfx(GameObject prefab)
    {
        // The effect is spawned from the pool under this panel and reset to its origin. Only
        // direct children get the panel's layer; deeper descendants keep their own.
        GameObject fireworkGO = ObjectPool.Instance.SpawnObject(prefab, Vector3.zero, transform, null);
        fireworkGO.transform.localPosition = Vector3.zero;

        int count = fireworkGO.transform.childCount;
        int layer = this.gameObject.layer;
        for (int i = 0; i < count; i++)
        {
            fireworkGO.transform.GetChild(i).gameObject.layer = layer;
        }
    }
}

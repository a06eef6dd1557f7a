/*
 * Scrollable box listing every character the current gacha can give, plus point and unlock
 * explanations. IsHeroGacha must be set before Init. Init reads player state and appends one
 * UIGacha_CandidateItem per character, consuming "new unlock" flags into seenList, then fills the
 * texts. SetViewRect lays everything out top to bottom: header, a two-column grid, backgrounds,
 * then the explain and detail texts. It also sets the scroll content height. Refresh clears and
 * rebuilds the list, then refreshes the scroll view and the GUI cache.
 */
using UnityEngine;
using System.Collections.Generic;

using TelreVo;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;

public class UIGacha_CandidateList : UIBoxCommon
{
    public ex3DSprite listTextBg;
    public UITextMeshShadow explainText;
    public UITextMeshShadow gachaPointText;
    public ex3DSprite detailTitleBg;
    public UITextIcon detailText;
    public ex3DSprite bg;
    public ex3DSprite bgOutline;
    public UIMultiStateIcon[] visualBgs;

    /// <summary>
    /// Characters whose new-unlock flag was consumed during the last Init; it is rebuilt on each
    /// Init.
    /// </summary>
    List<eCharacterId> _seenList;

    public bool IsHeroGacha { get; set; }

    public List<eCharacterId> seenList
    {
        get
        {
            return this._seenList;
        }
    }

	public override void Init()
	{
        PlayerDto playerDto = Player.Instance.UserState.Dto;
        List<ProgressionDto> progressions = Player.Instance.UserState.Progression;
        List<eCharacterId> characters = GachaHelper.GetGachaList(playerDto, progressions, IsHeroGacha, GameData.Instance.CharacterData, GameData.Instance.ProgressionData);
        List<CharacterDto> owned_characters = playerDto.Inventory.Characters;
        NewFlags new_flag = PlayerState.GetNewFlags();
        List<eCharacterId> new_unlock_list = IsHeroGacha ? new_flag.NewHeroUnlockList : new_flag.NewMonsterUnlockList;

        this._seenList = new List<eCharacterId>();
        for(int i=0; i<characters.Count; ++i) {
            
            eCharacterId char_id = characters[i];

            GameObject item = this.Append();
            UIGacha_CandidateItem gachaItem = item.GetComponent<UIGacha_CandidateItem>();

            // Null when the player does not own the character, which makes the tile a black
            // silhouette.
            CharacterDto ddchar = owned_characters.Find(_charDto =>  _charDto.Id == char_id);

            int new_id_idx = new_unlock_list.IndexOf(char_id);
            bool is_new_unlock = (new_id_idx != -1); 
            if(is_new_unlock) {
                // The entry is removed from the list returned by GetNewFlags, and the character is
                // recorded in seenList.
                new_unlock_list.RemoveAt(new_id_idx);
                this._seenList.Add(char_id);
            }

            gachaItem.Initialize(char_id, ddchar, is_new_unlock);
        }

        // Setup text
        CharacterData charData = GameData.Instance.CharacterData;
        int totalGachaPoint = GachaHelper.GetTotalGachaPoints(playerDto.Inventory, charData);
        int maxGachaPoint = GachaHelper.GetMaxGachaPoints(this.IsHeroGacha, charData);
        // Points are capped at the gacha's maximum before computing what remains.
        totalGachaPoint = Mathf.Min(totalGachaPoint, maxGachaPoint);

        // Upcoming monsters
        List<eCharacterId> nextMonsterList = new List<eCharacterId>();
        int gachaPointToUnlockMonster = 0;
        int monsterPointNeeded = GachaHelper.GetGachaPointsRequiredToUnlockNext(totalGachaPoint, GameData.Instance.CharacterData, this.IsHeroGacha, ref nextMonsterList, ref gachaPointToUnlockMonster);
        // Points still needed equal the next unlock threshold minus the capped total; for example,
        // a threshold of 120 with 90 points shows "30".
        int monsterPointLeft = monsterPointNeeded - totalGachaPoint;

        Localization loc = GameData.Instance.Localization;
        string explainString = string.Format(loc.Get(eLocalizationId.Notification_MessageText_GTA_GetGachaExplain), monsterPointLeft.ToString());
        string nextHeroString = loc.Get(eLocalizationId.UI_WordNoun_NextHero);
        string nextMonsterString = loc.Get(eLocalizationId.UI_WordNoun_NextMonster);
        string detailTitle = loc.Get(eLocalizationId.UI_WordVerb_Unlock);
        string detailDesc = loc.Get(eLocalizationId.AR_WordDescription_HowToUnlockCharacters);

        if (this.IsHeroGacha) {
            detailTitle = nextHeroString + " " + detailTitle;
        } else {
            detailTitle = nextMonsterString + " " + detailTitle;
            // The monster gacha replaces the generic how-to-unlock text with its own explanation.
            detailDesc = loc.Get(eLocalizationId.YouLL_MessageText_MonsterGachaExplain);
        }

        this.explainText.SetText(explainString);
        this.detailText.SetText(detailDesc, UITextIcon.eHintBubble.WHITE_BUBBLE);

        // Background state 1 is used for the hero gacha and 0 for the monster gacha.
        int heroGachaState = (this.IsHeroGacha) ? 1 : 0;
        for (int i = 0; i < visualBgs.Length; ++i) {
            visualBgs[i].SetState(heroGachaState);
        }

        this.detailTitleBg.color = new Color(89/255f, 52/255f, 46/255f, 1f);
        // Marks the box for layout; SetViewRect sets dirty back to false when it finishes.
        this.dirty = true;
	}

	public override void SetViewRect(Vector2 cur_pos, Rect view_rect, bool force = true)
	{
        float lossScale = this.transform.lossyScale.y;
        // Local-unit sizes are multiplied by the world y scale. For example, a scale of 0.01 turns
        // the 15 margin into 0.15.
        float defaltMargin = 15f * lossScale;

        float yMax = cur_pos.y;
        // With an empty view rect, layout starts at cur_pos.y; otherwise it starts at the rect's
        // top, shifted by cur_pos.y.
        if(view_rect.size != Vector2.zero) {
            yMax = view_rect.yMax + cur_pos.y;
        }

        float yMaxBefore = yMax;

        Rect itemRect = this.itemObject.GetRect();

        Vector3 itemWorldPos = this.GetItemWorldPos();
        float zPos = itemWorldPos.z;

        float rectHeight = this.listTextBg.height * lossScale;

        this.listTextBg.transform.position = new Vector3(0, yMax - rectHeight * 0.5f, zPos - 5f);
        yMax -= rectHeight;

        yMax -= 80f * lossScale;

        float bottomExpand = 0;
        for(int i=0; i<base._list.Count; ++i) {

            // Items fill two columns: even indices go left at minus half an item width, odd
            // indices go right. Each is centred half a row below its row's top, so items 0 and 1
            // share row 0.
            int r = i / 2;

            float posX = (i % 2 == 0) ? -itemRect.size.x * 0.5f : itemRect.size.x * 0.5f;
            float posY = yMax - (r + 0.5f) * itemRect.height;

            base._list[i].gameObject.transform.position = new Vector3(posX, posY, zPos);
        }

        // Row count is the item count divided by two, rounded up; 5 items give 3 rows.
        int trueCount = this._list.Count / 2;
        if(this._list.Count % 2 == 1)
            trueCount++;

        rectHeight = trueCount * itemRect.height;
        this.bg.transform.position = new Vector3(0, yMax - (rectHeight * 0.5f), zPos + 2f);
        // Sprite heights are set in local units, hence the division by lossScale plus fixed
        // padding.
        this.bg.height = (rectHeight / lossScale) + 100f;

        this.bgOutline.transform.position = new Vector3(0, yMax - (rectHeight * 0.5f) + 10f * lossScale, zPos + 1f);
        this.bgOutline.height = ((rectHeight / lossScale) + 150f) / 2f;

        yMax -= rectHeight;

        yMax -= 110f * lossScale;
        float detailTitleStart = yMax;

        rectHeight = this.explainText.GetSize().y;
        this.explainText.transform.position = new Vector3(0, yMax, zPos);
        yMax -= rectHeight;
        yMax -= defaltMargin;

        rectHeight = this.detailText.GetSize().y;
        this.detailText.transform.position = new Vector3(0, yMax, zPos);
        yMax -= rectHeight;

        this.detailTitleBg.transform.position = new Vector3(0, (detailTitleStart+yMax)*0.5f, zPos + 1f);
        // This background spans from the explain text's start to the detail text's end, plus 30
        // units of padding.
        this.detailTitleBg.height = Mathf.Abs(yMax - detailTitleStart)/lossScale + 30f;
        yMax -= defaltMargin * 3f;

        if (this.scrollView != null) {

            // Content height is the total vertical distance consumed from the top, with a fixed
            // width of 1000.
            this.scrollView.ContentSize = new Vector2(1000f, yMaxBefore - yMax);
            if(bottomExpand != 0)
                this.scrollView.MoveChildren(new Vector2(0f, bottomExpand));
        }

        this.dirty = false;
	}

    public void Refresh()
    {
        // Clearing first prevents Init from appending a second set of items.
        this.Clear();
        this.Init();

        this.GetComponent<UIScrollView>().RefreshView(false);

        GuiManager.Instance.RefreshCache();
    }
}

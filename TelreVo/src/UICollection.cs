/*
 * Runs the collection screen as three states: main (hero and monster buttons, random background
 * characters, new-item counts), the character list, and one character's detail. Refresh is the one
 * place that maps curState to visibility and refreshes the visible part. Child panels change state
 * through the static SetState, which finds this panel in the GUI stack. On show, pending gacha
 * records force the list for the first record's hero or monster side; otherwise isOpenDetail opens
 * the detail. Button handlers added on push are removed on pop, which also clears the list and
 * resumes map music.
 */
using System.Collections.Generic;
using UnityEngine;
using TelreVo;
using TelreVo.Game.Shared;

/// <summary>
/// Records one skill level change from the gacha: the character, its skill level before and after,
/// and a visual rank.
/// </summary>
public class GachaSkillRankRecord
{
    public eCharacterId characterId;

    public int preSkillLv;
    public int curSkillLv;
    public int visualRank;
}

public class UICollection : UIPanel
{
    public UIButton btnHero = null;
    public UIButton btnMonster = null;

	public UICharacterIcon btnHeroIcon = null;
	public UICharacterIcon btnMonsterIcon = null;

    public UICollection_CharacterPanel characterPanel = null;
    public UICollection_CharacterDetail characterDetail = null;

    /// <summary>
    /// Static, so it is shared by every panel instance and outlives a pop; OnShow treats any entry
    /// in it as a request to open the list.
    /// </summary>
    public static List<GachaSkillRankRecord> gachaRecords = new List<GachaSkillRankRecord>();

    [System.NonSerialized]
    public bool isHero = false;
    [System.NonSerialized]
    public int rank = 1;

    public State curState { get; set; }
    public bool isOpenDetail { get; set; }

    public GameObject bgCharacterGroup = null;
    public UICharacterIcon[] bgCharacterIcons = null;

    public UITextMeshShadow textTotalNewHero = null;
    public UITextMeshShadow textTotalNewMonster = null;

    private Coroutine btnHeroPulsateAnim = null;
    private Coroutine btnMonsterPulsateAnim = null;

    public enum State
    {
        main,
        characters,
        characterDetail,
    }

    public override void OnPushed()
    {
        // Each push starts in the main state, set before the base push logic runs.
        curState = State.main;
        base.OnPushed();

        // Both buttons share one handler, which tells them apart by the sender.
        btnHero.AddUniqueEventHandler(OnBtnHeroMonsterClick);
        btnMonster.AddUniqueEventHandler(OnBtnHeroMonsterClick);
    }

    public override void OnPopped()
    {
        base.OnPopped();

        btnHero.evClick -= OnBtnHeroMonsterClick;
        btnMonster.evClick -= OnBtnHeroMonsterClick;

        characterPanel.characters.Clear();

        AudioUtils.PlayInSequence(true, "BGM_MAP_DEFAULT_00");
    }

    public static void SetState(State s) 
    {
        // Does nothing when no collection panel is in the stack.
        UICollection panel = GuiManager.Instance.GetPanelInStack(eGUI_Id.GUI_COLLECTION) as UICollection;
        if (panel != null)
        {
            panel.curState = s;
            panel.Refresh();
        }
    }

    public override void OnPreShow()
    {
        Refresh();
    }

    public override void OnShow()
    {
        // Pending gacha records win over isOpenDetail, and only the first record decides between
        // hero and monster.
        if (gachaRecords != null && gachaRecords.Count > 0)
        {
            eCharacterId id = gachaRecords[0].characterId;
            CharacterProperties prop = GameData.Instance.CharacterData.GetProperties(id);
            characterPanel.isHero = CharacterData.IsHero(prop.type);

            curState = State.characters;

            Refresh();
        }
        else if(isOpenDetail)
        {
            curState = State.characterDetail;
            Refresh();
        }
    }

    public override void Refresh()
    {
        btnHero.SetActive(curState == State.main);
        btnMonster.SetActive(curState == State.main);
        // The close button is hidden only in the characters state.
        btnClose.SetActive(curState != State.characters);

        characterPanel.SetActive(curState == State.characters);
        characterDetail.SetActive(curState == State.characterDetail);
        bgCharacterGroup.gameObject.SetActive(curState == State.main);

        switch (curState)
        {
            // Only the part visible in the current state is rebuilt.
            case State.main: SetBgCharacters(); break;
            case State.characters: characterPanel.Refresh(); break;
            case State.characterDetail: characterDetail.Refresh(); break;
        }
    }
    
    public void SetBgCharacters()
    {
        List<eCharacterId> charIdList = GachaHelper.GetCombinedGachaList(
            Player.Instance.UserState.Dto, 
            Player.Instance.UserState.Progression,
            GameData.Instance.CharacterData, 
            GameData.Instance.ProgressionData);
        
        // Uses the same shuffle scheme as the max-level panel: icons whose index is at or above
        // the list count are hidden.
        int count = Mathf.Max(charIdList.Count, bgCharacterIcons.Length);
        int[] indices;
        DrUtils.GetShuffledIndices(0, count, out indices);
        
        for (int i = 0; i < bgCharacterIcons.Length; ++i)
        {
            UICharacterIcon icon = bgCharacterIcons[i];
            
            int index = indices[i];

            if (index < charIdList.Count)
            {
                icon.gameObject.SetActive(true);
                
                icon.Set(charIdList[index], 1, false);
            }
            else
            {
                icon.gameObject.SetActive(false);
            }
        }

        // Each new-item badge is shown only for a nonzero count.
        NewFlags newFlags = PlayerState.GetNewFlags();

        textTotalNewHero.SetActive(newFlags.NewHeroCollection.Count != 0 );
        
	    if ( newFlags.NewHeroCollection.Count != 0 ) {
            textTotalNewHero.SetText(newFlags.NewHeroCollection.Count.ToString());
		}

        textTotalNewMonster.SetActive(newFlags.NewMonsterCollection.Count != 0 ) ;

	    if ( newFlags.NewMonsterCollection.Count != 0 ) {
            textTotalNewMonster.SetText(newFlags.NewMonsterCollection.Count.ToString()) ;
		}

		// The earlier pulsate coroutine is stopped first, so repeated refreshes in main do not
		// stack scaling loops on the same transform.
		if (btnHeroPulsateAnim != null)
		{
			StopCoroutine(btnHeroPulsateAnim);
		}
		btnHeroPulsateAnim = StartCoroutine(TransformUtils.AnimPulsate(btnHero.transform, Vector3.one, new Vector3(1.05f, 1.05f, 1f), 2f));

		if (btnMonsterPulsateAnim != null)
		{
			StopCoroutine(btnMonsterPulsateAnim);
		}
		btnMonsterPulsateAnim = StartCoroutine(TransformUtils.AnimPulsate(btnMonster.transform, Vector3.one, new Vector3(1.05f, 1.05f, 1f), 2f));
    }

    private void OnBtnHeroMonsterClick(UIButton src)
    {
        // The choice is stored both here and on characterPanel before the list is refreshed.
        isHero = (src == btnHero);

        characterPanel.isHero = isHero;

        curState = State.characters;

        Refresh();
    }
}

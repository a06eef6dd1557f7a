/*
 * Shows one difficulty rank on the event stage-select panel. Initialize binds the owning panel,
 * area and rank, fills in the max candy and rank text, and draws the rank's monsters. A click
 * either reports that the event has ended or consumes elixir. If the player had elixir, it then
 * picks a random stage of this rank and tries to start it, writing the outcome into the owning
 * panel before closing the select-stage panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using TelreVo.Game.Shared;
using TelreVo;

public class UIEventSelectStage_Item : UIEntity
{
    public UIButton stageRankButton;
    public ex3DSprite ribbonSprite;
    public UITextMeshShadow textLevel;
    public UIGraphicNumber graphicMaxCandy;
    public GameObject coverChocolate;
    public UICharacterIcon[] monsterIconArray;

    // private
    private int eventStageRank;
    private TelreVo.Game.Shared.eAreaId eventAreaId;
    private UIEventSelectStage_Panel Panel;

    public void Initialize(UIEventSelectStage_Panel panel,
        TelreVo.Game.Shared.eAreaId areaId,
        int stageRank, int maxCandy,
        List<UIEventSelectStage_Panel.MonsterStage> monsterList)
    {
        Panel = panel;

        eventStageRank = stageRank;
        eventAreaId = areaId;

        stageRankButton.AddUniqueEventHandler(OnStageRankButtonClicked);
        ribbonSprite.color = ElementColor.GetHSLColor(TelreVo.Game.Shared.eElementTypeId.ETY_FIRE);
        
        graphicMaxCandy.SetNumber(maxCandy.ToString());
        var localization = GameData.Instance.Localization;
        string rankDescription = localization.Get(eLocalizationId.TEXT_EVENT_CHOCOLATEKINGDOM_STAGESELECT03);
        // Ranks 2 to 4 each get their own description; any other rank keeps the STAGESELECT03
        // text, which is then inserted into the STAGESELECT02 line.
        if (stageRank == 2)
        {
            rankDescription = localization.Get(eLocalizationId.TEXT_EVENT_CHOCOLATEKINGDOM_STAGESELECT04);
        }
        else if (stageRank == 3)
        {
            rankDescription = localization.Get(eLocalizationId.TEXT_EVENT_CHOCOLATEKINGDOM_STAGESELECT05);
        }
        else if (stageRank == 4)
        {
            rankDescription = localization.Get(eLocalizationId.TEXT_EVENT_CHOCOLATEKINGDOM_STAGESELECT06);
        }
        textLevel.SetText(localization.GetWithArgs(eLocalizationId.TEXT_EVENT_CHOCOLATEKINGDOM_STAGESELECT02, rankDescription));

        SetMonster(monsterList);
    }
    /// <summary>
    /// Undoes the click handler that Initialize adds.
    /// </summary>
    public void OnRemove()
    {
        stageRankButton.RemoveEventHandler(OnStageRankButtonClicked);
    }

    private void SetMonster(List<UIEventSelectStage_Panel.MonsterStage> monsterList)
    {
        Color cleared = new Color(0.196f, 0.196f, 0.196f);
        Color normal = new Color(1, 1, 1);
        int clearedCount = 0;
        // Uses one icon per monster entry, so monsterIconArray must hold at least as many icons as
        // the list has entries.
        for (int i = 0; i < monsterList.Count; i++)
        {
            var stageCharacter = monsterList[i].MonsterResource;
            monsterIconArray[i].SetEnemy(
                stageCharacter.Id,
                stageCharacter.SkillLevel,
                false);

            // Cleared monsters show no name at full colour; the rest show "?" in the dark grey
            // held in cleared.
            string name = monsterList[i].IsCleared ? string.Empty : "?";
            monsterIconArray[i].nameText.SetText(name);
           
            Color newColor = monsterList[i].IsCleared ? normal : cleared;
            monsterIconArray[i].sprite.color = newColor;

            if (monsterList[i].IsCleared)
            {
                clearedCount++;
            } 
        }

        // The rank counts as cleared only when every monster is cleared; an empty list counts as
        // cleared, since 0 >= 0.
        bool isCleared = clearedCount >= monsterList.Count;

        stageRankButton.label.SetActive(isCleared);
        coverChocolate.SetActive(!isCleared);
    }

    private IEnumerator ConsumeElixir(Vector3 pos)
    {
        // The elixir total is read before consuming, and the start check below uses this earlier
        // value.
        int elixirValue = PlayerHelper.GetTotalElixir(Player.Instance.UserState.Dto);
        // When the HUD elixir group is visible, input is blocked while its consume animation runs
        // from the button's position; otherwise the elixir is consumed directly.
        if (WorldHud.Instance.elixirGroup.gameObject.activeSelf)
        {
            TelreVo.InputManager.Instance.Enabled = false;
            yield return StartCoroutine(WorldHud.Instance.elixirGroup.ConsumeElixir(pos));
        }
        else
        {
            Player.Instance.UserState.ConsumeElixir();
        }

        TelreVo.InputManager.Instance.Enabled = true;

        if (elixirValue > 0)
        {
            // The button is disabled and unhooked, and input is blocked, so no further click
            // reaches it while the stage starts.
            this.stageRankButton.isEnabled = false;
            this.stageRankButton.evClick -= OnStageRankButtonClicked;
            TelreVo.InputManager.Instance.Enabled = false;
            TryStageStart();
        }
    }

    private void OnStageRankButtonClicked(UIButton src)
    {
        // After the event ends, a click marks the panel and shows the leaderboard result instead
        // of consuming elixir.
        if (CandyEventManager.Instance.HasCandyEventEnded())
        {
            Panel.isEventEnded = true;
            CandyEventManager.Instance.ShowEventLeaderboardResult();
            return;
        }
        
        StartCoroutine(ConsumeElixir(src.transform.localPosition));        
    }

    private void TryStageStart()
    {
        // Set to true before the request; the callback overwrites it with the real result.
        Panel.canStartGame = true;
        TelreVo.InputManager.Instance.enabled = true;
        if (!Connection.Instance.IsStayOffline())
        {
            Player.SyncToOfflinePlayer(Player.Instance.UserState);
        }
        // The stage is drawn at random for this area, progression and rank.
        var stageId = PlayerHelper.GetRandomEventStage(eventAreaId, Player.Instance.UserState.Progression, GameData.Instance.StageData, eventStageRank);
        UIStartStage.TryStageStart(stageId, result =>
        {
            Panel.canStartGame = result;
            Panel.stageId = stageId;
            // Both fields are written before the close, because UIEventSelectStage.OnPopped reads
            // canStartGame and stageId to start the stage. A failed start also switches to the
            // connection error state.
            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_EVENT_SELECT_STAGE, eGUI_Control.GUI_NORMAL, true);
            if(!result)
                GameStateManager.Instance.SetConnectionErrorGameState();
        });
    }    
}

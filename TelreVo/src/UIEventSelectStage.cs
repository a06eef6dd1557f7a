/*
 * Hosts the event stage-select panel. Initialize stores the event area and candy multiplier, and
 * OnPreShow fills the embedded panel and the description. OnPopped starts the chosen stage when
 * the embedded panel has flagged that a game can start. On push the close button is rewired: it
 * returns to the event main panel while the event runs, or simply closes once the event has ended.
 */
using UnityEngine;
using TelreVo;

public class UIEventSelectStage : UIPanel
{
    public UIEventSelectStage_Panel eventPanel;
    public UITextMeshShadow textDescription;

    private TelreVo.Game.Shared.eAreaId eventAreaId;
    private int multiplierPercentage = 0;

    public void Initialize(TelreVo.Game.Shared.eAreaId areaId, int multiplier)
    {
        eventAreaId = areaId;
        multiplierPercentage = multiplier;
    }

    public override void OnPreShow()
    {
        eventPanel.Init(eventAreaId);
        textDescription.SetText(TelreVo.Game.Shared.eLocalizationId.TEXT_EVENT_CHOCOLATEKINGDOM_STAGESELECT01);
        base.OnPreShow();
    }
    
    public override void OnFocus()
    {
        base.OnFocus();
    }

    public override void OnPushed()
    {
        base.OnPushed();
        // Reset any selection
        Player.Instance.UserState.ValidatePreStageBoostSelection(false);

        // Replaces the base close handler with this panel's own, so closing goes through
        // OnBtnCloseClicked.
        btnClose.RemoveEventHandler(_OnBtnCloseClick);
        btnClose.AddUniqueEventHandler(OnBtnCloseClicked);
    }

    public override void OnPopped()
    {
        base.OnPopped();

        // canStartGame and stageId are written by the stage items before this panel is closed.
        if (eventPanel.canStartGame)
        {
            AudioUtils.FireCustomEvent("GachaInstallmentCoin");
            // Bonus stages start directly and skip friend block selection.
            if (GameData.Instance.StageData.IsBonusStage(eventPanel.stageId))
            {
                UIStartStage.StartStage(eventPanel.stageId, multiplierPercentage);
            }
            else if (TelreVo.Friends.FriendBlockSelection != null && TelreVo.Friends.FriendBlockSelection.Count != 0 && !Connection.Instance.StartStageOffline)
            {
                // When online with friend blocks to choose, input is re-enabled and the friend
                // selection panel opens first. The stage starts from PostStartStageAnimation once
                // that panel pops.
                TelreVo.InputManager.Instance.Enabled = true;
                GuiManager.Instance.OpenUIPanelQueued(
                    eGUI_Id.GUI_FRIEND_BLOCK_SELECTION,
                    eGUI_Control.GUI_NORMAL,
                    (p) =>
                    {
                        p.evOnPopped += PostStartStageAnimation;
                    });                
            }
            else
            {
                UIStartStage.StartStage(eventPanel.stageId, multiplierPercentage);
            }
        }
        else
        {
            // With no stage to start, only the world HUD is refreshed.
            WorldHud.Refresh();
        }
    }

    void PostStartStageAnimation()
    {       
        UIStartStage.StartStage(eventPanel.stageId, multiplierPercentage);            
    }

    public override void OnClose()
    {
        
    }
    
    private void OnBtnCloseClicked(UIButton src)
    {
        // While the event runs, closing reopens the event main panel for the same area and purges
        // the previous panel.
        if (!eventPanel.isEventEnded)
        {
            GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_EVENT_MAIN, eGUI_Control.GUI_PURGE_PREVIOUS,
                (p) =>
                {
                    UIEventMain eventMain = p as UIEventMain;
                    eventMain.Initialize(eventAreaId);
                }, null, null);
        }
        else
        {
            GuiManager.Instance.CloseUIPanel(
                eGUI_Id.GUI_EVENT_SELECT_STAGE,
                eGUI_Control.GUI_NORMAL,
                true);
        }                
    }
}

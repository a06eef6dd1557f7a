/*
 * Wraps an item panel: it initializes that panel before each show and calls
 * ForceFetchQueuedPanel(false) when popped. OnClose is overridden to do nothing.
 */
using TelreVo;
using TelreVo.Game;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo.Net;
using UnityEngine;

public class UIElixirRequest : UIPanel
{
    public UIElixirRequest_Panel itemPanel;

    public override void OnPreShow()
    {
        base.OnPreShow();
        this.itemPanel.Initialize();
    }

    public override void OnFocus()
    {
        base.OnFocus();
    }

    public override void OnPopped()
    {
        base.OnPopped();
        GuiManager.Instance.ForceFetchQueuedPanel(false);
    }

    public override void OnClose()
    {
    }
}

/*
 * Shows a campaign panel with a two-button checkbox that lets the player stop seeing this
 * campaign. IgnoreCampaign is the only state. SetIgnore sets it from outside. A click on either
 * button flips it, swaps which button is visible, and stores it in player preferences under the
 * campaign's hash. If the flag is now true, the click also closes the panel. Load prepares the
 * container and checkbox, OnShow starts the container animation, OnPushed wires both buttons, and
 * OnPopped closes the wait panel if it is on the stack.
 */
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;
using System;
using System.Collections.Generic;
using UnityEngine;

public class UICampaign : UIPanel
{
    public UIButton btnCheckOn;
    public UIButton btnCheckOff;
    public UICampaignContainer CampaignContainer;
    public UITextMeshShadow Title;

    #region Properties

    public CampaignDto CampaignDto { get; set; }
    private bool IgnoreCampaign { get; set; }

    #endregion

    public UICampaign()
    {
        IgnoreCampaign = false;
    }

    #region Life Cycle

    public override void Load()
    {
        base.Load();
        CampaignContainer.Init();
        SetCheckBox();
    }

    public override void OnShow()
    {
        base.OnShow();
        StartCoroutine(CampaignContainer.Animate());
    }

    /// <summary>
    /// Unlike a click, this only updates the buttons and writes no preference.
    /// </summary>
    public void SetIgnore(bool skip)
    {
        IgnoreCampaign = skip;
        SetCheckBox();
    }
    #endregion

    #region Utils

    void SetCheckBox()
    {
        btnCheckOff.SetActive(!IgnoreCampaign);
        btnCheckOn.SetActive(IgnoreCampaign);
    }

    /// <summary>
    /// The stored map is loaded first so that other campaigns' entries survive. A campaign that is
    /// not ignored gets DateTime.MinValue rather than being removed.
    /// </summary>
    void SaveCheckBox()
    {
        var dict = PlayerPreference.GetHash(PlayerPreference.ePreferences.ignoreCampaign);
        string key = CampaignHelper.CampaignHash(CampaignDto);

        if (dict == null)
        {
            dict = new Dictionary<string, string>();
        }
        dict[key] = (IgnoreCampaign) ? DateTime.Now.ToString() : DateTime.MinValue.ToString();
        string value = JSONWrapper.Serialize(dict);
        PlayerPreference.Set(PlayerPreference.ePreferences.ignoreCampaign, value);
    }
    #endregion

    #region GUI;
    public override void OnDestroy()
    {
        base.OnDestroy();
    }

    public override void OnPushed()
    {
        base.OnPushed();
        if (btnCheckOn != null)
        {
            btnCheckOn.AddUniqueEventHandler(ToggleCheckBox);
        }
        if (btnCheckOff != null)
        {
            btnCheckOff.AddUniqueEventHandler(ToggleCheckBox);
        }
    }

    public override void OnPopped()
    {
        base.OnPopped();
        UIPanel campaign = GuiManager.Instance.GetPanelInStack(eGUI_Id.GUI_WAIT);
        if (campaign != null)
        {
            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
        }
    }
    void ToggleCheckBox(UIButton src)
    {
        IgnoreCampaign = !IgnoreCampaign;
        SetCheckBox();
        SaveCheckBox();
        if (IgnoreCampaign)
        {
            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true);
        }
    }
    #endregion
}

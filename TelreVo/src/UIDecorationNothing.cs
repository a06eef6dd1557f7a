/*
 * Shows a popup for the likes decoration boost, either as an info screen or as a newly earned
 * notice. All text and the icon are built in `OnPushed`, so `isInfoScreen`, `lv` and
 * `nextLikeCount` must be set before the panel is pushed.
 */
using UnityEngine;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo.Net;
using TelreVo;

public class UIDecorationNothing : UIPanel
{
    public UIButton btnOk;
    public UITextIcon title;
    public UITextIcon descText;
    public UIBoostIcon icon;

    /// <summary>
    /// The boost is fixed, so this panel only ever describes the likes decoration.
    /// </summary>
    private const eSkillId boostId = eSkillId.DECORATION_LIKES_BOOST;
    public bool isInfoScreen{ get; set; }
    public int lv{ get; set; }
    public int nextLikeCount { get; set; }

    public override void OnPushed()
    {
        btnOk.AddUniqueEventHandler(OnBtnOkClicked);
        base.OnPushed();
        icon.Set(boostId, lv);
        // Resizes only after `icon.Set` has assigned the texture, because the ratio is read from
        // it.
        ResizeBoostIcon(icon); 

        Localization loc = GameData.Instance.Localization;
        string strTitle = string.Empty;
        string strDesc = string.Empty;
        // Builds the name key from the level. Level 1 or below gives
        // "MSG_NAME_DECORATION_LIKES_BOOST", and level 3 gives "MSG_NAME3_DECORATION_LIKES_BOOST".
        string strTitleNumTag = lv > 1 ? lv.ToString() : string.Empty;
        string strNameTag = string.Format("MSG_NAME{0}_{1}", strTitleNumTag, boostId);
        
        // Both titles format the level into {0}. The info description takes the next like count as
        // {0} and the name as {1}; the new-decoration description takes only the name.
        if (isInfoScreen)
        {
            // title					
            strTitle = string.Format(loc.Get(eLocalizationId.MSG_DECORATION_NOTHING_INFO_TITLE), lv);

            // desc
            strDesc = string.Format(loc.Get(eLocalizationId.MSG_DECORATION_NOTHING_INFO_DESC), nextLikeCount, loc.Get(strNameTag));
        }
        else
        {
            // title					
            strTitle = string.Format(loc.Get(eLocalizationId.MSG_DECORATION_NEW_TITLE), lv);
            
            // desc
            strDesc = string.Format(loc.Get(eLocalizationId.MSG_DECORATION_NOTHING_DESC), loc.Get(strNameTag));
        }

        title.SetText(strTitle, UITextIcon.eHintBubble.WHITE_BUBBLE);
        descText.SetText(strDesc, UITextIcon.eHintBubble.WHITE_BUBBLE);
    }

    private void OnBtnOkClicked(UIButton btn)
    {
        GuiManager.Instance.CloseUIPanel(this.GUI_Id, eGUI_Control.GUI_NORMAL, true);    
    }

    private void ResizeBoostIcon(UIBoostIcon item)
    {
        item.sprite.customSize = true;
        float ratio = (float)item.sprite.textureInfo.width / (float)item.sprite.textureInfo.height;
        // Fixes the height at 90 and keeps the texture's aspect ratio. Example: a 200x100 texture
        // becomes 180x90.
        item.sprite.width = 90 * ratio;
        item.sprite.height = 90;
    }

}

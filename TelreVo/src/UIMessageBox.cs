/*
 * Drives a single message-box panel that GuiManager opens and that is reused each time. Each
 * static Open variant opens it over the current panel and calls _Show, which stores the text and
 * callbacks, lays out the buttons and hides close when there is no close callback. A click records
 * _curSelection and calls Close. If delay_callback is false the handler runs during the click;
 * otherwise OnPopped runs it after the panel is popped. OnPushed subscribes the handlers and
 * forces input on; OnPopped unsubscribes them, restores input and resets the buttons.
 */
using UnityEngine;
using TelreVo.Game.Shared;
using TelreVo;

public class UIMessageBox : UIPanel
{
    public UIButton btnOkay;
    public UIButton btnCancel;
    public UIButton btnGacha;
    public UITextIcon text;
    public UITextIcon title;
    public UITextMeshShadow unicodeText;

    public ex3DSprite btnGachaSprite = null;
    public ex3DSprite btnGachaBackgroundWhite = null;
    public ex3DSprite btnGachaBackgroundGold = null;
    public UICharacterIcon gachaCharIcon = null;
    public UIMultiStateIcon gachaGraphicFont = null;

    public GameObject extraInfo;
    public SpriteRenderer profilePicture;
    public UITextMeshShadow textPlayerName;
    public UITextIcon extraTextMessage;

    public delegate void OnOKHandler();
    /// <summary>
    /// Each handler is nulled once it fires or the box closes, so one click invokes it at most
    /// once.
    /// </summary>
    public OnOKHandler onOKClicked;
    public OnOKHandler onCancelClicked;
    public OnOKHandler onCloseClicked;

    /// <summary>
    /// -1 means no button was chosen; 0 is close, 1 is OK and 2 is cancel. OnPopped reads it to
    /// choose the delayed handler.
    /// </summary>
    private int _curSelection = -1;

    private Coroutine btnGachaPulsateAnim = null;
    private bool originalInputManagerState;

    public override string debugName() { return "MessageBox"; }

    /// <summary>
    /// The gacha button is wired to _OnOK, so choosing it counts as OK.
    /// </summary>
    public override void OnPushed()
    {
        btnClose.AddUniqueEventHandler(_OnClose);
        btnOkay.AddUniqueEventHandler(_OnOK);
        btnCancel.AddUniqueEventHandler(_OnCancel);
        btnGacha.AddUniqueEventHandler(_OnOK);

        // The previous input state is saved before input is forced on, so OnPopped can put it
        // back.
        originalInputManagerState = TelreVo.InputManager.Instance.Enabled;
        TelreVo.InputManager.Instance.Enabled = true;
    }
    public override void OnPopped()
    {
        base.OnPopped();

        // The gacha and close-only boxes and _Show change these buttons, so the reused box gets the
        // view's buttons back before a handler below can open it again.
        btnOkay.SetActive(true);
        btnGacha.SetActive(false);
        btnClose.SetActive(true);

        // In delayed mode the chosen handler runs here, after the pop; with -1, as after Hide, no
        // handler runs.
        if (_delayCallback)
        {
            // Cleared before use, so the reused box never fires an old caller's handler and a box
            // that the handler opens on this panel keeps its own.
            OnOKHandler closeClicked = onCloseClicked, okClicked = onOKClicked, cancelClicked = onCancelClicked;
            onOKClicked = null;
            onCancelClicked = null;
            onCloseClicked = null;

            switch (_curSelection)
            {
                case 0:
                    if (closeClicked != null)
                    {
                        closeClicked();
                    }
                    break;
                case 1:
                    if (okClicked != null)
                    {
                        okClicked();
                    }
                    break;
                case 2:
                    if (cancelClicked != null)
                    {
                        cancelClicked();
                    }
                    break;
            }
        }

        // The handlers are unsubscribed here and added again in OnPushed, so a reused box doesn't
        // keep stale handlers.
        btnClose.evClick -= _OnClose;
        btnOkay.evClick -= _OnOK;
        btnCancel.evClick -= _OnCancel;
        btnGacha.evClick -= _OnOK;

        TelreVo.InputManager.Instance.Enabled = originalInputManagerState;
    }

    /// <summary>
    /// With _keepActive the panel stays open after a click. In delayed mode the handlers are kept
    /// for OnPopped to run.
    /// </summary>
    public void Close()
    {
        if (!_keepActive)
        {
            GuiManager.Instance.CloseUIPanel(GUI_Id, eGUI_Control.GUI_NORMAL, true);
        }

        if (!_delayCallback)
        {
            onOKClicked = null;
            onCancelClicked = null;
            onCloseClicked = null;
        }
    }
    /// <summary>
    /// In immediate mode the handler runs before Close, while the panel is still open.
    /// </summary>
    public void _OnClose(UIButton sender)
    {
        if (!_delayCallback && onCloseClicked != null)
        {
            onCloseClicked();
            onCloseClicked = null;
        }

        _curSelection = 0;

        Close();
    }

    public void _OnOK(UIButton sender)
    {
        if (!_delayCallback && onOKClicked != null)
        {
            onOKClicked();
            onOKClicked = null;
        }

        _curSelection = 1;

        Close();
    }

    public void _OnCancel(UIButton sender)
    {
        if (!_delayCallback && onCancelClicked != null)
        {
            onCancelClicked();
            onCancelClicked = null;
        }

        _curSelection = 2;

        Close();
    }

    /// <summary>
    /// Hero gacha uses the white background, a brown label and icon state 0; otherwise it uses
    /// gold, a white label and state 1. The gacha button replaces OK until OnPopped swaps them
    /// back.
    /// </summary>
    public void SetGachaButton(bool isHeroGacha, eCharacterId charId)
    {
        btnGacha.SetActive(true);

        var texInfoName = isHeroGacha ? "Gacha_Hero" : "Gacha_Monster";
        btnGachaSprite.textureInfo = btnGacha.atlas.GetTextureInfoByName(texInfoName);  // if a gacha-related message is shown, update the gacha button
        if (isHeroGacha)
        {
            btnGachaBackgroundWhite.gameObject.SetActive(true);
            btnGachaBackgroundGold.gameObject.SetActive(false);
            btnGacha.label.SetSkinColor(UITextMeshShadow.SkinColor.BrownNoShadow);
        }
        else
        {
            btnGachaBackgroundWhite.gameObject.SetActive(false);
            btnGachaBackgroundGold.gameObject.SetActive(true);
            btnGacha.label.SetSkinColor(UITextMeshShadow.SkinColor.WhiteNoShadow);
        }

        gachaCharIcon.SetVisualRank(charId, 1, false);

        gachaGraphicFont.SetState(isHeroGacha ? 0 : 1);

        // Any earlier pulse is stopped first, so reopening the box doesn't stack two coroutines on
        // the same transform.
        if (btnGachaPulsateAnim != null)
        {
            StopCoroutine(btnGachaPulsateAnim);
        }
        btnGachaPulsateAnim = StartCoroutine(TransformUtils.AnimPulsate(btnGacha.transform, new Vector3(1, 1, 1), new Vector3(1.05f, 1.05f, 1), 2));

        btnOkay.SetActive(false);
    }

    /// <summary>
    /// Returns null when there is no GuiManager or the opened panel isn't a message box. Keeping
    /// the previous panel active leaves the screen underneath in place.
    /// </summary>
    public static UIMessageBox Open(
        string strTitle, string strText,
        bool delay_callback = false,
        OnOKHandler okCallback = null,
        OnOKHandler cancelCallback = null,
        OnOKHandler closeCallback = null,
        string strOkay = "",
        string strCancel = "",
        bool keepActive = false)
    {
        if (GuiManager.Instance == null)
        {
            return null;
        }

        var msgBox = GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_MESSAGE_BOX, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE) as UIMessageBox;
        if (msgBox != null)
        {
            msgBox._Show(strTitle, strText, delay_callback, okCallback, cancelCallback, closeCallback, strOkay, strCancel, keepActive, false, string.Empty, string.Empty, eElementTypeId.NULL);
        }

        return msgBox;
    }

    public static UIMessageBox OpenWithProfilePicture(
         string strTitle, string textMessage, string facebookProfilePictureId, string playerName,
        bool delay_callback,
        OnOKHandler okCallback,
        OnOKHandler cancelCallback = null,
        OnOKHandler closeCallback = null,
        string strOkay = "",
        string strCancel = "",
        bool keepActive = false,
        eElementTypeId elementType = eElementTypeId.NULL)
    {
        if (GuiManager.Instance == null)
        {
            return null;
        }

        var msgBox = GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_MESSAGE_BOX, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE) as UIMessageBox;
        if (msgBox != null)
        {
            msgBox._Show(strTitle, textMessage, delay_callback, okCallback, cancelCallback, closeCallback, strOkay, strCancel, keepActive, true, facebookProfilePictureId, playerName, elementType);
        }

        return msgBox;
    }

    public static UIMessageBox OpenWithIcon(
        GameObject gameObj, Vector3 objPos, 
        string strTitle, string strText, Vector3 textPos,
        bool delay_callback,
        OnOKHandler okCallback,
        OnOKHandler cancelCallback = null,
        OnOKHandler closeCallback = null,
         string strOkay = "",
         string strCancel = "",
         bool keepActive = false)
    {
        if (GuiManager.Instance == null)
        {
            return null;
        }

        // Opens the normal box, then moves the given object under it and repositions that object
        // and the message text.
        var msgBox = UIMessageBox.Open(strTitle, strText, delay_callback,
                                       okCallback, cancelCallback, closeCallback, strOkay, strCancel, keepActive);
        gameObj.transform.parent = msgBox.transform;
        gameObj.transform.localPosition = objPos;
        msgBox.text.gameObject.transform.localPosition = textPos;

        return msgBox;
    }

    public static UIMessageBox OpenWithGachaButton(
        bool isHeroGacha, eCharacterId charId,
        string strTitle, string strText,
        bool delay_callback,
        OnOKHandler okCallback,
        OnOKHandler cancelCallback = null,
        OnOKHandler closeCallback = null,
        string strOkay = "",
        string strCancel = "",
        bool keepActive = false)
    {
        if (GuiManager.Instance == null)
        {
            return null;
        }

        var msgBox = GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_MESSAGE_BOX, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE) as UIMessageBox;
        if (msgBox != null)
        {
            // Set before _Show, which leaves the gacha button alone.
            msgBox.SetGachaButton(isHeroGacha, charId);
            msgBox._Show(strTitle, strText, delay_callback, okCallback, cancelCallback, closeCallback, strOkay, strCancel, keepActive, false, string.Empty, string.Empty, eElementTypeId.NULL);
        }

        return msgBox;
    }

    public static UIMessageBox OpenWithCloseButtonOnly(
         string strTitle, string strText,
        bool delay_callback,
        OnOKHandler closeCallback = null)
    {
        if (GuiManager.Instance == null)
        {
            return null;
        }

        var msgBox = GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_MESSAGE_BOX, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE) as UIMessageBox;
        if (msgBox != null)
        {
            msgBox.btnOkay.SetActive(false);
            // With OK hidden, the text is moved down to (0,-45,-1).
            msgBox.text.transform.localPosition = new Vector3(0, -45, -1);
            msgBox._Show(strTitle, strText, delay_callback, null, null, closeCallback, string.Empty, string.Empty, false, false, string.Empty, string.Empty, eElementTypeId.NULL);
        }

        return msgBox;
    }

    /// <summary>
    /// Closes the panel without recording a choice, so in delayed mode OnPopped finds -1 and calls
    /// nothing.
    /// </summary>
    public static void Hide()
    {
        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_MESSAGE_BOX, eGUI_Control.GUI_NORMAL, true);
    }

    public void _Show(string strTitle, string strText, string strUnicode, string strOkay)
    {
        // The empty OK handler makes the callback non-null, while null cancel and close callbacks
        // hide those buttons and centre OK.
        _Show(strTitle, strText, false, () => { }, null, null, strOkay, string.Empty, false, false, string.Empty, string.Empty, eElementTypeId.NULL);
        unicodeText.SetActive(true);
        unicodeText.SetText(strUnicode);
    }

    public void _Show(
        string strTitle, string strText,
        bool delay_callback,
        OnOKHandler okCallback, OnOKHandler cancelCallback, OnOKHandler closeCallback,
        string strOkay, string strCancel, bool keepActive = false,
        bool isShowPicture = false, string facebookProfilePictureId = "",string playerName = "",eElementTypeId elementType = eElementTypeId.NULL)
    {
        _strTitle = strTitle;
        _strText = strText;
        _okCallback = okCallback;
        _cancelCallback = cancelCallback;
        _closeCallback = closeCallback;
        _strOkay = strOkay;
        _strCancel = strCancel;
        _keepActive = keepActive;
        _delayCallback = delay_callback;

        // The choice is reset, so a previous click on the reused box can't select a handler in
        // OnPopped.
        _curSelection = -1;
        
        gameObject.SetActive(true);

        title.SetText(_strTitle, UITextIcon.eHintBubble.WHITE_BUBBLE);
        if (isShowPicture)
        {
            extraInfo.SetActive(true);

            Social.LoadFacebookProfilePicture(
                facebookProfilePictureId,
                profilePicture,
                256,256, null, null);

            extraTextMessage.SetText(_strText, 800, UITextIcon.eHintBubble.WHITE_BUBBLE);
            textPlayerName.SetText(playerName);

            // The first ex3DSprite under the extra info is tinted; with NULL it keeps whatever
            // colour it had before.
            var elementBorder = extraInfo.gameObject.GetComponentInChildren<ex3DSprite>();

            if (elementBorder != null)
            {            
                // elementType == eElementTypeId.NULL doesn't count    
                if(elementType != eElementTypeId.NULL)
                    elementBorder.color = ElementColor.GetElementColor(elementType);
            }
        }
        else
        {
            extraInfo.SetActive(false);
            text.SetText(_strText, 850, UITextIcon.eHintBubble.WHITE_BUBBLE);
        }

        onOKClicked = _okCallback;
        onCancelClicked = _cancelCallback;
        onCloseClicked = _closeCallback;

        // Very well, even an empty string will map to the "Okay" button
        if (string.IsNullOrEmpty(_strOkay))
        {
            btnOkay.SetText(eLocalizationId.LABEL_OK);
        }
        else
        {
            btnOkay.SetText(_strOkay);
        }

        if (string.IsNullOrEmpty(_strCancel))
        {
            btnCancel.SetText(eLocalizationId.LABEL_CANCEL);
        }
        else
        {
            btnCancel.SetText(_strCancel);
        }

        var yPos = btnOkay.transform.localPosition.y;
        // The layout keeps OK's current y and z -3. With cancel present, cancel is at x -201 and
        // OK at x 201; otherwise OK is centred at x 0.
        if(_cancelCallback != null)
        {
            btnCancel.gameObject.SetActive(true);
            btnCancel.transform.localPosition = new Vector3(-201, yPos, -3);
            btnOkay.transform.localPosition = new Vector3(201, yPos, -3);
        }
        else
        {
            btnCancel.gameObject.SetActive(false);
            btnOkay.transform.localPosition = new Vector3(0, yPos, -3);
        }

        // The close button is only hidden, never shown here; OnPopped shows it again for the reused
        // box.
        if (closeCallback == null)
        {
            btnClose.SetActive(false);
        }
    }
    
		     
	/// <summary>
	/// Refreshes the button positions on the fly if any GameObject is attached to the MessageBox, i.e. MessageBox_Book.
	/// </summary>
	public void RefreshButtonPosition()
	{
		var yPos = btnOkay.transform.localPosition.y;
		// Applies the same layout as _Show, but chooses it from whether cancel is active rather
		// than whether a cancel callback exists.
		if(!btnCancel.activeSelf())
		{
			btnOkay.transform.localPosition = new Vector3(0, yPos, -3);
		}
		else
		{
			btnCancel.transform.localPosition = new Vector3(-201, yPos, -3);
			btnOkay.transform.localPosition = new Vector3(201, yPos, -3);
		}
	}

    /// <summary>
    /// Copies of the last _Show arguments. _keepActive is read by Close, and _delayCallback by the
    /// click handlers, Close and OnPopped.
    /// </summary>
    private string _strTitle;
    private string _strText;
    private OnOKHandler _okCallback;
    private OnOKHandler _cancelCallback;
    private OnOKHandler _closeCallback;

    private string _strOkay;
    private string _strCancel;

    private bool _keepActive;
    private bool _delayCallback;
}

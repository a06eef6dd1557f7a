/*
 * Shows a shared multiplayer message box with up to three dismiss buttons: close, OK and cancel.
 * ShowWindow packs the requested buttons into a bit mask (close 1, OK 2, cancel 4) and opens the
 * panel. Once the panel exists, it sets the title, the message, the visible buttons and a callback
 * for each button. Awake sizes the callback array from btnDismiss, OnPushed swaps the base close
 * handler for the button handlers, and OnPopped unsubscribes them.
 */
using UnityEngine;

using TelreVo;
using TelreVo.Game.Shared;

public class UIMultiplayerMessageBox : UIPanel
{
	public enum	EDISMISS_BTN
	{
		EDB_CLOSE	= 0,
		EDB_OK		,
		EDB_CANCEL	,
		
		EDB_COUNT
	};

	public UIButton[]	btnDismiss;
	public UITextMeshShadow textTitle;
	public UITextMeshShadow textMessage;

	public delegate void DismissEventHandler();
	private DismissEventHandler[] dismissCallback;
	
	public static void ShowWindow(string szTitle, string szMessage, bool bClose, bool bOk, bool bCancel = false,
		DismissEventHandler onClose = null, DismissEventHandler onOk = null, DismissEventHandler onCancel = null)
	{
		// Example: bClose and bOk with no cancel give 1 + 2 = 3, so SetDismissMode shows buttons 0
		// and 1 and hides 2.
		int iDismissMode = 0;
		if(bClose) iDismissMode++;
		if(bOk) iDismissMode += 2;
		if(bCancel) iDismissMode += 4;
		
		// Setup runs in the callback given to OpenUIPanel, on the opened panel's component, so the
		// callbacks are stored per opened instance.
		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_MULTIPLAYER_MESSAGE_BOX, eGUI_Control.GUI_NORMAL, p => {
			UIMultiplayerMessageBox panel = p.GetComponent<UIMultiplayerMessageBox>();
			panel.SetTitle(szTitle);
			panel.SetMessage(szMessage);
			panel.SetDismissMode(iDismissMode);
			
			// Indices follow EDISMISS_BTN, which matches the order of btnDismiss; the array sized
			// in Awake must hold at least three entries.
			panel.dismissCallback[(int)EDISMISS_BTN.EDB_CLOSE] = onClose;
			panel.dismissCallback[(int)EDISMISS_BTN.EDB_OK] = onOk;
			panel.dismissCallback[(int)EDISMISS_BTN.EDB_CANCEL] = onCancel;
		});
	}
	
	private void onBtnCloseClicked (UIButton btn) {
		// Close removes the panel before invoking its callback; the OK and cancel handlers below
		// only invoke theirs and do not close the panel themselves.
		GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true);
		if (this.dismissCallback[(int)EDISMISS_BTN.EDB_CLOSE] != null)
			this.dismissCallback[(int)EDISMISS_BTN.EDB_CLOSE]();
	}
	
	private void onBtnOkClicked (UIButton btn) {
		if (this.dismissCallback[(int)EDISMISS_BTN.EDB_OK] != null)
			this.dismissCallback[(int)EDISMISS_BTN.EDB_OK]();
	}
	
	private void onBtnCancelClicked (UIButton btn) { 
		if (this.dismissCallback[(int)EDISMISS_BTN.EDB_CANCEL] != null)
			this.dismissCallback[(int)EDISMISS_BTN.EDB_CANCEL]();
	}

	// Use this for initialization
	public override void Awake () {
		dismissCallback = new DismissEventHandler[btnDismiss.Length];
	}
	
	public override void OnPushed () 
	{
		base.OnPushed();
		
		// Detaches the base class's default close handler from btnClose, then wires the dismiss
		// buttons by index: 0 close, 1 OK, 2 cancel.
		btnClose.RemoveEventHandler(new UIButton.ButtonEventHandler(_OnBtnCloseClick));
		btnDismiss[0].evClick += onBtnCloseClicked;
		btnDismiss[1].evClick += onBtnOkClicked;
		btnDismiss[2].evClick += onBtnCancelClicked;
	}
	
	public override void OnPopped()
	{
		base.OnPopped();
	
		btnDismiss[0].evClick -= onBtnCloseClicked;
		btnDismiss[1].evClick -= onBtnOkClicked;
		btnDismiss[2].evClick -= onBtnCancelClicked;
	}
	
	public void SetDismissMode(int iDismissMask)
	{
		int iUsed = 0;
		
		for(int i = 0 ; i < 3 ; i++) {
			if(btnDismiss[i] != null) {
				// Bit i of the mask controls button i.
				int mask = 1 << i;
				
				if( (iDismissMask & mask) != 0) {
					iUsed++;
					btnDismiss[i].gameObject.SetActive(true);
				} else {
					btnDismiss[i].gameObject.SetActive(false);
				}
			}
		}
		
		// If exactly one of OK and cancel is visible, it is centred by setting its world x to 0;
		// with both or neither visible, btn ends null and nothing moves. The close button at index
		// 0 is never centred.
		if(iUsed < 3) {
			UIButton btn = null;
			
			for(int i = 1 ; i < 3 ; i++) {
				if(btnDismiss[i] != null && btnDismiss[i].gameObject.activeSelf) {
					if(btn == null) {
						btn = btnDismiss[i];
					} else {
						btn = null;
						break;
					}
				}
			}
			
			if(btn != null) {
				Vector3 pos = btn.transform.position;
				pos.x = 0;
				btn.transform.position = pos;
			}
		}
	}
	
	public void SetTitle(string szTitle)
	{
		textTitle.SetText(szTitle);
	}
	
	public void SetMessage(string szMessage)
	{
		textMessage.SetText(szMessage);
	}
}

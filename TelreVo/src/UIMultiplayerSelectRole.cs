/*
 * The panel where the player chooses to host or to join a multiplayer game. Start clips the
 * background and boss sprites and spawns one rocket per entry in transformArray. OnPushed replaces
 * the default close handler and wires the two role buttons, and OnPopped removes them again. Each
 * choice, and closing, writes a value to World.MultiplayerSelectedMode and closes the panel;
 * joining is gated by the nearby permission popup.
 */
using TelreVo.Game.Shared;
using TelreVo.Multiplayer;
using TelreVo;
using UnityEngine;

public class UIMultiplayerSelectRole : UIPanel
{
	public UIButton btnServer;
	public UIButton btnClient;
	public SpriteRenderer background;
	public SpriteRenderer bossSprite;
	public exClipping clipper;
	public UIMultiplayerRocket rocketItem;
	public Transform[] transformArray;
	
	private UIMultiplayerRocket[] rocketArray;
   
   	public override void Start()
    {
		base.Start();
		
		clipper.Add(background.gameObject);
		clipper.Add(bossSprite.gameObject);
		
		eElementTypeId[] fromTheTop = new eElementTypeId[]{
			eElementTypeId.ETY_TREE, 
			eElementTypeId.ETY_FIRE, 
			eElementTypeId.ETY_LIGHT,
			eElementTypeId.ETY_WATER,
			eElementTypeId.ETY_DARK
		};
		
		// Rocket i takes element fromTheTop[i], so transformArray can hold at most five entries;
		// the last argument alternates, true for even indexes.
		rocketArray = new UIMultiplayerRocket[transformArray.Length];
		for(int i=0;i<transformArray.Length;i++){
			rocketArray[i] = 
				Instantiate(rocketItem, 
					transformArray[i].localPosition,
					transformArray[i].localRotation) as UIMultiplayerRocket;
			if(rocketArray[i] != null){
				rocketArray[i].transform.parent = transformArray[i];
				rocketArray[i].transform.localPosition = Vector3.zero;
				rocketArray[i].transform.localScale = Vector3.one;
				rocketArray[i].Initialize(fromTheTop[i], transformArray[i].localRotation.y, i%2==0);
			}
		}
		// The template rocket is hidden once its copies exist.
		rocketItem.SetActive(false);
    }

    public override string debugName()
    {
        return "UIMultiplayerSelectRole";
    }

    public override void OnUpdate(float deltaT)
    {
        base.OnUpdate(deltaT);
    }

    public override void OnPushed()
    {
		base.OnPushed();
        // The default close handler is swapped out so that closing records the CLOSE mode before
        // the panel closes.
        btnClose.RemoveEventHandler(_OnBtnCloseClick);
        btnClose.AddUniqueEventHandler(OnBtnClosedClicked);
		if(btnServer !=  null && btnClient != null){
			btnServer.evClick += OnBtnServerClicked;
			btnClient.evClick += OnBtnClientClicked;
		}
		// Prepares the stage lunch box in the user state each time the panel is pushed.
		Player.Instance.UserState.InitializeStageLunchBox();
		MultiplayerManager.Instance.DebugPrintProgressionDto();
    }
    
    public override void OnPopped()
    {
        base.OnPopped();
        btnClose.RemoveEventHandler(OnBtnClosedClicked);
        if(btnServer !=  null && btnClient != null){
			btnServer.evClick -= OnBtnServerClicked;
			btnClient.evClick -= OnBtnClientClicked;
		}
    }

    public override void OnPreShow ()
    {
		base.OnPreShow();
		var localization = GameData.Instance.Localization;
		// The host button label is a localized format string filled with the minimum and maximum
		// peer counts.
		btnServer.SetText(string.Format(
			localization.Get(eLocalizationId.MULTIPLAYER_HOST_PEERS),
			MultiplayerManager.Instance.MinimumPeers,
		    MultiplayerManager.Instance.MaximumPeers));
		btnClient.SetText(eLocalizationId.MULTIPLAYER_JOIN_ROOM);
    }
    
    private void OnBtnClosedClicked(UIButton btn)
    {
		World.MultiplayerSelectedMode = (int)World.MULTIPLAYER_SELECTED_MODE.CLOSE;
        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL);
    }	
	
	private void OnBtnServerClicked(UIButton btn)
    {
		World.MultiplayerSelectedMode = (int)World.MULTIPLAYER_SELECTED_MODE.CREATE;
        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL);
    }
	
	private void OnBtnClientClicked_Original(UIButton btn)
    {
		World.MultiplayerSelectedMode = (int)World.MULTIPLAYER_SELECTED_MODE.JOIN;
        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL);
    }
    
    /// <summary>
    /// Joining asks for nearby permission first; OK records JOIN and Cancel records CLOSE, and both
    /// close the panel.
    /// </summary>
    private void OnBtnClientClicked(UIButton btn) {
		MultiplayerManager.Instance.MultiplayerPopupNearbyPermission(OnNearbyPermissionOk, OnNearbyPermissionCancel);
    }
    
	void OnNearbyPermissionOk()
	{
		OnBtnClientClicked_Original(null);
	}
	
	void OnNearbyPermissionCancel()
	{
		World.MultiplayerSelectedMode = (int)World.MULTIPLAYER_SELECTED_MODE.CLOSE;
        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL);
	}
}

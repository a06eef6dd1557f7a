/*
 * Builds and drives the panel shown before a stage starts: stage icon, boss preview, weakness
 * hint, lunch box preview, star and treasure progress, friend leaderboard, the scratch-card hint
 * and the pre-stage boost picker. OnPushed builds the contents in a fixed order and reloads the
 * saved boost selection, paying coins again for boosts the player no longer owns. Boost clicks
 * then change that selection and the coin balance, and purchaseBoostList and freeCoinDelta record
 * what was paid. Play starts a grow animation and then a server start request through the static
 * TryStageStart. OnPopped either starts the stage with the skill costs kept in static fields or
 * calls OnCancel, which refunds what this visit spent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using TelreVo;
using TelreVo.Game.Shared;
using static TelreVo.Game.Shared.ShopData;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Math;
using TelreVo.Multiplayer;

public class UIStartStage : UIPanel 
{
	public TelreVo.Multiplayer.NetworkPlayer SelectedServer { get ; set ; }
	
	/// <summary>
	/// Boost items selected during this visit, both the ones paid with coins and the ones taken
	/// from owned stock; OnCancel walks it to refund coins, and OnBtnPlayClick walks it to log
	/// analytics.
	/// </summary>
	private List<UIBoostCollection_Item> purchaseBoostList = new List<UIBoostCollection_Item>();
	/// <summary>
	/// Handle of the pending stage info request, or -1 when none is pending; it is removed from the
	/// server queue on pop, on opening the lunch box and when a start is attempted.
	/// </summary>
	private long				stageInfoRequestId = -1;
	
	// layout
	[NonSerialized]
	public eStageId				stageId;
	private string				stageName;

	public UIButton				btnLunchbox;
	public UIButton				btnPlay;

	public UIBoostCollection	preStageBoostList;
	public SpriteRenderer		stageIcon;
	public UICharacterCollection	monsterIcons;
	public UITextMeshShadow			monsterLevelText;
	public UICharacterBubbleHint	monsterWeaknessHint;
	/// <summary>
	/// Last monster of the stage setup, chosen in InitMonsterIcons; InitHintBubble reads it later
	/// in OnShow, so OnPushed must run first.
	/// </summary>
	private eCharacterId			hintMonsterId;

	public UILunchBox_ElementPair	lunchBox;
	public UITextIcon				boostDescText;
	
	// stars
	public UIStarStickGroup		starstickGroup;
	public UIMultiStateIcon		treasureboxIcon;
	public UIMultiStateIcon		allClearIcon;
	public UIStageLeaderboard_Panel	leaderboard;
	public UIAlignHorizontal		aligner;
	
	//Facebook
	public  UIButton				fbConnectBtn;
	public  UIButton				inviteBtn;
	
	public  GameObject				leaderBoardGroup;
	public GameObject				multiplayerHint;
	public UIFacebookLogin			facebookLogin;
	
	private Coroutine PlayBtnPulsateAnim;
	private Coroutine scratchBlinkAnim;
	public UITextMeshShadow treasureHint;
	public UITextMeshShadow txtScratchable;
	public UIScratchableExSprite scratchable;
	/// <summary>
	/// Total drop in inventory.FreeCoin caused by coin purchases in this visit, so OnCancel can
	/// move that amount from Coin back to FreeCoin.
	/// </summary>
	private int freeCoinDelta = 0;

	/// <summary>
	/// Set true by TryStageStart before the server call and replaced by the server result; OnPopped
	/// reads it to choose between starting the stage and cancelling.
	/// </summary>
	private bool canStartGame = false;
	private bool updated = false;
	/// <summary>
	/// Set when the lunch box panel is opened, so the next InitLunchbox (on refocus) resets the
	/// stage lunch box once and clears the flag.
	/// </summary>
	private bool isLunchBoxClicked = false;
	private bool isBoostLocked = false;
	
	// skill costs of the stage about to start
	private static int SkillRank2DiamondCost;
	/// <summary>
	/// Static so that the static StartStage and its Preloaded handler can read them; the static
	/// TryStageStart fills them from the server response, or from game defaults when the request
	/// fails.
	/// </summary>
	private static int SkillRank3DiamondCost;
	
	public static UIStartStage Instance { get; private set; }
	
	public override string debugName()
	{
		return "UIStartStage";
	}

	/// <summary>
	/// Waits until FetchStageInfo's callback has stored the stage friends and no transition is
	/// playing, then fills the leaderboard; the updated flag keeps this to a single fill.
	/// </summary>
	public override void OnUpdate(float deltaT)
	{
		base.OnUpdate(deltaT);
		
		if (Player.Instance.UserState.StageFriends != null && !isTransitionPlaying && !updated)
		{
			InitializeStageLeaderboard(Player.Instance.UserState.StageFriends);
			updated = true;
		}
	}

	/// <summary>
	/// Adds one boost button per shop item marked for pre-stage use, using the multiplayer flag on
	/// multiplayer stages and the normal flag otherwise.
	/// </summary>
	void InitBoostCollection()
	{
		// get boost items for current area
		bool isMultiplayerStage = GameData.Instance.StageData.IsMultiplayerStage(stageId);
		List<ShopItem> boostList = null;
		
		if (isMultiplayerStage)
		{
			boostList = GameData.Instance.ShopData.data.FindAll(item =>item.availableMultiplayerPreStage);
		}
		else
		{
			boostList = GameData.Instance.ShopData.data.FindAll(item => item.availablePreStage);
		}
		
		// Ascending pay amount, so an item costing 300 sits before one costing 500.
		boostList.Sort( (ShopItem l, ShopItem r) => l.payAmount.CompareTo(r.payAmount));

		foreach (ShopItem item in boostList)
		{
			// itemId must be the exact name of an eSkillId member; Enum.Parse throws for any other
			// text, which would stop the remaining items from being added.
			eSkillId skillId = (eSkillId)System.Enum.Parse(typeof(eSkillId), item.itemId);
			GameObject boostObj = preStageBoostList.Append();
			UIBoostCollection_Item boostItem = boostObj.GetComponent<UIBoostCollection_Item>();
			boostItem.Set((eSkillId)skillId, 0);
			boostItem.AddUniqueEventHandler(OnBtnPreStageBoostClick);
			boostItem.shopId = item.id;
			boostItem.payType = item.payType;
			boostItem.payCost = (int)item.payAmount;
		}
	}

	/// <summary>
	/// Finds the world map button for this stage's event area and copies its sprite and scale; it
	/// returns early with the icon hidden when there is no stage resource, on multiplayer stages,
	/// or when the area name holds no AREA number. It also sets isBoostLocked after the lookup,
	/// which Refresh uses for the boost message.
	/// </summary>
	void InitStageIcon()
	{
		StageResource stageResource = GameData.Instance.StageData.FindStage(stageId);
		
		if (stageResource == null)
		{
			return;
		}
		
		if (GameData.Instance.StageData.IsMultiplayerStage(stageId))
		{	
			stageIcon.gameObject.SetActive(false);
			return;
		}
		
		// search the icon from world map area
		eEventAreaId eventAreaId = PlayerHelper.GetEventAreaFromInner(stageResource.Id, GameData.Instance.ProgressionData);
		// Takes the first "AREA" followed by digits out of the event area's enum name, for example
		// AREA3, which is then turned into the map id ABS_AREA3_00.
		string pattern = @"AREA\d+";
		System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex(pattern);
		string strAreaId = rgx.Match(eventAreaId.ToString()).ToString();
		if (string.IsNullOrEmpty(strAreaId))
		{
			stageIcon.gameObject.SetActive(false);
			return;
		}
		
		strAreaId = "ABS_" + strAreaId + "_00";
		UIAreaMap areaMap = World.Instance.areaManager.GetAreaMap(strAreaId);
		if (areaMap != null)
		{
			for (int i=0; i<areaMap.stageNodes.Length; i++)
			{
				UIStageButton stageButton = areaMap.stageNodes[i];
				if (stageButton.eventAreaId == eventAreaId)
				{
					// set image
					stageIcon.sprite = stageButton.sprite.GetComponent<SpriteRenderer>().sprite;
					// set size
					
					float curSpriteSize = stageIcon.sprite.textureRect.height;
					float curSpriteHeight = stageIcon.sprite.textureRect.width;
					// Uses the larger of the sprite's two texture dimensions, so the icon fits a
					// 200 unit box whichever way it is oriented.
					float curSpriteMaxSize = curSpriteSize > curSpriteHeight ? curSpriteSize : curSpriteHeight;
					
					float tagetSize = 200;
					// Example: a 400 by 200 pixel sprite at 100 pixels per unit gives 200 * 100 /
					// 400 = 50 as the scale.
					float scale = tagetSize * stageIcon.sprite.pixelsPerUnit / curSpriteMaxSize;
					
					// set scale
					stageIcon.transform.localScale = new Vector3(scale, scale, 1);

					break;
				}
			}
		}
		
		// Set whether the boost is looking locked oor not
		isBoostLocked = !PlayerHelper.IsPreStageBoostUnlocked(stageId , Player.Instance.UserState.Progression , GameData.Instance.ProgressionData );
		
		// Mid-boss stages move the icon to a fixed spot, because InitMonsterIcons adds no boss
		// icon for them.
		if (stageResource.Id.ToString().Contains("_MIDBOSS"))
		{
			stageIcon.transform.localPosition = new Vector3(-400, 40, -1);
		}
	}

	/// <summary>
	/// Builds the weakness bubble text from the first element that does bonus damage against the
	/// hint monster's element.
	/// </summary>
	void InitHintBubble()
	{
		// With no boss icon in the collection, the bubble moves to a fixed position instead.
		if (monsterIcons.GetCharacterCount() == 0)
		{
			monsterWeaknessHint.transform.localPosition = new Vector3(-100, 50, -5);
		}
		
		// set message text
		eElementTypeId elementId = default(eElementTypeId);
		
		// Checks element ids 1 to 5 and keeps the first with a positive attack bonus; if none has
		// one, elementId stays default(eElementTypeId).
		for (int i=1; i<6; ++i)
		{
			if (GameData.Instance.CharacterData.GetElementAttackBonus((eElementTypeId)i, GameData.Instance.CharacterData.GetCharacterElementType(hintMonsterId)) > 0)
			{
				elementId = (eElementTypeId)i;
				break;
			}
		}

		// The text wraps the element's localized name in a color tag made from that element's
		// configured color, after the MSG_FOR prefix.
		Color elementColor = TelreVo.GameConfig.Instance.GetElementColor(elementId);
		string text = GameData.Instance.Localization.Get(eLocalizationId.MSG_FOR) 
					+ " <color=" + Utils.ColorToHex(elementColor) + ">" 
					+ GameData.Instance.Localization.Get("MSG_NAME_" + elementId.ToString() + "_COLOR") 
					+ "</color>";
		
		// add hint bubble
		monsterWeaknessHint.Initialize(UICharacterBubbleHint.eBubbleAnchor.MIDDLE, 
									   UICharacterBubbleHint.eHelpColor.GOLD, 
									   text);
		
		monsterWeaknessHint.bubble.color = new Color32(16, 128, 100, 255);
		monsterWeaknessHint.helpIcon.color = Color.white;
	}
	
	/// <summary>
	/// Shows the last monster of the last wave as the stage boss preview and records it for the
	/// hint bubble. The setup must have at least one wave, and the last wave at least one monster,
	/// or the index becomes -1 and throws.
	/// </summary>
	void InitMonsterIcons()
	{
		StageResource stageResource = GameData.Instance.StageData.FindStage(stageId);
		
		if (stageResource == null)
		{
			return;
		}

		bool isMidBossStage = stageResource.Id.ToString().Contains("_MIDBOSS");

		ProgressionStageDto progressionDto = PlayerHelper.GetStageDto(stageResource.Id, Player.Instance.UserState.Progression);
		
		int collectedStarstickCount = 0;
		// The star stick count only picks a harder setup once the treasure chest is found and
		// every monster has been beaten; otherwise setup 0 is used.
		if (progressionDto != null && progressionDto.TreasureChest && progressionDto.AllMonsterDefeated)
		{
			collectedStarstickCount = progressionDto.StarStickCount;
		}
		
		List<StageMonsterWaveResource> stageMonsterWave = stageResource.GetSetup(collectedStarstickCount).MonsterWaves;
		StageMonsterWaveResource lastWave = stageMonsterWave[stageMonsterWave.Count - 1];
		StageCharacterResource lastMonsterInWave = lastWave.Monsters[lastWave.Monsters.Count - 1];
		// "-1" stays as the level text when no boss is shown (id 0, or already in the collection).
		monsterLevelText.SetText("-1");
		
		// Mid-boss stages still record the hint monster and its level but get no icon.
		if (lastMonsterInWave.Id != 0 && monsterIcons.GetCharacter(lastMonsterInWave.Id) == null)
		{
			hintMonsterId = lastMonsterInWave.Id;
			monsterLevelText.SetText(lastMonsterInWave.Level.ToString());
			if (!isMidBossStage)
			{
				GameObject monsterObj = monsterIcons.Append();
				UICharacterCollection_Item monsterItem = monsterObj.GetComponent<UICharacterCollection_Item>();
				monsterItem.isEnabled = false;
				monsterItem.SetEnemy(lastMonsterInWave.Id, lastMonsterInWave.Level, lastMonsterInWave.SkillLevel);
			
				// Show as blacked out if it's a boss and hasn't be defeated yet
				var stageDTO = PlayerHelper.GetStageDto(stageId, Player.Instance.UserState.Progression);
			
				// A boss that has not been fully defeated on this stage is drawn black and its
				// label is shown.
				if (lastMonsterInWave.IsBoss && (stageDTO == null || !stageDTO.AllMonsterDefeated))
				{
					monsterItem.icon.sprite.color = Color.black;
					monsterItem.label.SetActive(true);
				}
			}
		}
		
		// Recomputes the scroll view after the append, so a single icon is centered.
		UIScrollView scrollMonsters = monsterIcons.gameObject.GetComponent<UIScrollView>();
		if(scrollMonsters != null)
		{
			scrollMonsters.RefreshView(false);
			scrollMonsters.CenterChildrenIfNotEnoughContent();
		}
		
	}
	
	/// <summary>
	/// Shows the player's first lunch box selection and decorations in a non-interactive preview;
	/// it runs on push and again on every focus, so changes made in the lunch box panel show on
	/// return.
	/// </summary>
	void InitLunchbox()
	{
		List<DecorationDto> decorations = PlayerHelper.CloneDecorationSelection(Player.Instance.UserState.Summary.DecorationSelection);
		// Index 0 means the selection list must hold at least one entry.
		LunchBoxItemDto lunchboxDto = Player.Instance.UserState.Dto.LunchBoxSelection[0];
		eElementTypeId elementType = lunchboxDto.ElementType;

		lunchBox.SetDecorations(decorations);
		lunchBox.SetElement(elementType, lunchboxDto.MainCharacter, lunchboxDto.SubCharacter, true);
		
		if (isLunchBoxClicked)
		{
			Player.Instance.UserState.InitializeStageLunchBox();
			
			isLunchBoxClicked = false;
		}

		// Decoration mode and both colliders are turned off so the preview can't be edited from
		// this panel.
		lunchBox.SetDecorationMode(false);
		lunchBox.leftEle.collider2D.enabled = false;
		lunchBox.rightEle.collider2D.enabled = false;
	}

	/// <summary>
	/// Shows the scratch card only while the treasure chest is still missing and the stage's first
	/// property set has an unlock requirement other than NULL; the hint text comes from
	/// localization for this stage.
	/// </summary>
	void InitScratchable()
	{
		//Check if has treasure chest
		ProgressionStageDto progressionDto = PlayerHelper.GetStageDto(stageId, Player.Instance.UserState.Progression);
		StageTreasureBoxUnlockReq treasureBoxActualUnlock = GameData.Instance.StageData.FindStage(stageId).Properties[0].TreasureBoxActualUnlock;
		bool hasTreasureChest = 	progressionDto != null ? progressionDto.TreasureChest : false;
		bool isScratchable = 		!hasTreasureChest && !treasureBoxActualUnlock.ReqType.Equals(eUnlockRequireType.NULL);
		scratchable.SetActive(isScratchable);
		txtScratchable.SetActive(isScratchable);
		treasureHint.SetActive(isScratchable);
		if (isScratchable)
		{
			txtScratchable.SetText(eLocalizationId.MSG_SCRATCH);
			// Stops any blink already running, so repeated focus does not leave two coroutines
			// writing the same label.
			if (scratchBlinkAnim != null)
				StopCoroutine(scratchBlinkAnim);
			scratchBlinkAnim = StartCoroutine(BlinkScratchableText(txtScratchable, 0, 1, 0.5f));
			// The handler removes itself on the first scratch, so it stops the blink and hides the
			// label once.
			scratchable.OnFirstScratch += StopAndHideScratchableText;
			string code = GameData.Instance.Localization.GetTreasureHint(stageId);
			treasureHint.SetText(code);
		}
	}

	public override void OnPushed()
	{
		base.OnPushed();

		// Swaps the base close handler for OnBtnCloseClick, which ignores clicks while a panel
		// transition plays; OnPopped removes it again.
		if (btnClose != null)
		{
			btnClose.evClick -= _OnBtnCloseClick;
			btnClose.AddUniqueEventHandler(OnBtnCloseClick);
		}
		
		stageInfoRequestId = -1;
		
		isLunchBoxClicked = false;
		
		// Starts the request early; it clears StageFriends, which holds OnUpdate back until the
		// answer arrives.
		FetchStageInfo();
		
		btnLunchbox.AddUniqueEventHandler(OnBtnLunchboxClick);
		btnPlay.AddUniqueEventHandler(OnBtnPlayClick);
		
		// Set before the init calls and cleared at the end of OnPopped, so it refers to this panel
		// only while it is on the stack.
		Instance = this;
		
		// stage icon
		InitStageIcon();
		
		// pre-stage boost
		InitBoostCollection();

		// monster icons
		InitMonsterIcons();
		
		// lunch box
		InitLunchbox();
		
		// Reset before AutoBoostSelection, because that call can charge coins and must start with
		// an empty refund record.
		purchaseBoostList.Clear();
		freeCoinDelta = 0;
		
		// is this a multiplayer stage?
		bool isMultiplayerStage = GameData.Instance.StageData.IsMultiplayerStage(stageId);
		// select the lunchbox, init the elixir thingy
		Player.Instance.UserState.InitializeStageLunchBox();
		TelreVo.Friends.InitializeDefaultFriendBlock();
		// load pre-boost selection
		Player.Instance.UserState.LoadPreStageBoostSelection();
		// Loaded, validated for this stage type, then reapplied by AutoBoostSelection; this order
		// makes the charges match the validated list.
		Player.Instance.UserState.ValidatePreStageBoostSelection(isMultiplayerStage);
		
		//refresh total boosts
		AutoBoostSelection();
		
#region Multiplayer / Friends Stuff
		// Multiplayer stages hide close, lunch box, leaderboard and progress icons and move Play
		// to y = -495.
		if (isMultiplayerStage)
		{
			// change screen
			btnClose.SetActive(false);
			btnLunchbox.SetActive(false);
			leaderBoardGroup.SetActive(false);
			multiplayerHint.SetActive(true);
			
			Vector3 tmpPlayButtonPos = btnPlay.transform.localPosition;
			tmpPlayButtonPos.y = -495;
			btnPlay.transform.localPosition = tmpPlayButtonPos;
			
			aligner.gameObject.SetActive(false);
			TelreVo.Multiplayer.MultiplayerManager.Instance.StartMultiplayerMapMusic(false);
			
			// listen for leaving events
			TelreVo.Multiplayer.MultiplayerManager.Instance.onPlayerLeft += OnEventPlayerLeft;
			// These handlers are removed in StartStageMultiplayer.
			TelreVo.Multiplayer.MultiplayerManager.Instance.onPlayerDisconnected += OnEventPlayerDisconnected;
		}
#endregion		
	}
	
	public override void OnFocus()
	{
		base.OnFocus();

		InitLunchbox();
		InitScratchable();
	}

	public override void OnLoseFocus(bool keep_active)
	{
		base.OnLoseFocus(keep_active);
		
		enableTransitionIn = false;
	}
	
	public override void OnPopped()
	{
		// close the wait panel
		GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
		
		if (btnClose != null)
		{
			btnClose.evClick -= OnBtnCloseClick;
		}
		
		base.OnPopped();
		
		// Drops a stage info reply still pending, so its callback does not arrive after the panel
		// is gone.
		if (stageInfoRequestId != -1)
		{
			Connection.Instance.Server.RemoveRequest(stageInfoRequestId);
			stageInfoRequestId = -1;
		}
		
		// Unsubscribed here as well as in the play paths, so Play cannot fire once the panel is
		// popped.
		btnPlay.evClick -= OnBtnPlayClick;
		
		// set pre stage boost selection
		Player.Instance.UserState.SavePreStageBoostSelection();
		
		// Bonus stages start at once and multiplayer stages go through the multiplayer manager.
		// Otherwise the friend block panel opens first when a friend block selection exists and
		// the stage is not started offline, and starting waits for that panel to pop.
		if (canStartGame)
		{
			if (GameData.Instance.StageData.IsBonusStage(stageId))
			{
				StartStage();
			}
			else if (GameData.Instance.StageData.IsMultiplayerStage(stageId))
			{
				StartStageMultiplayer();
			}
			else 
				if (TelreVo.Friends.FriendBlockSelection != null && 
				    TelreVo.Friends.FriendBlockSelection.Count > 0 && 
				    !TelreVo.Connection.Instance.StartStageOffline)
			{
				// Input is turned back on for the friend block panel, since the single player play
				// path turned it off.
				TelreVo.InputManager.Instance.Enabled = true;
				// Show the friend block selection GUI
				GuiManager.Instance.OpenUIPanelQueued(eGUI_Id.GUI_FRIEND_BLOCK_SELECTION, 
					                             eGUI_Control.GUI_NORMAL, 
					                             (p) =>
				{
					p.evOnPopped += PostStartStageAnimation;
				});
			}
			else
			{
				PostStartStageAnimation();
			}
		}
		else
		{
			// Without a started game, OnCancel refunds the coins and elixir spent here, and the
			// HUD and hex background are reset.
			OnCancel();
			WorldHud.Refresh();
			UIPostStartStageAnimation.DestroyHexBackground();
		}
		
		// Cleared after the start-or-cancel branch, because OnCancel still needs
		// purchaseBoostList.
		preStageBoostList.Clear();
		purchaseBoostList.Clear();
		leaderboard.Clear();
		
		Instance = null;
	}
	
	void PostStartStageAnimation()
	{
		StartStage();
	}
	
	void StartStage()
	{
		StartStage(stageId, 0);
	}
	
	/// <summary>
	/// Stores this stage as the world map focus, builds the game state and loads the NormalStage
	/// scene. The Preloaded handler copies the static skill costs, so the costs from the latest
	/// TryStageStart apply; before any call they hold the int default of 0.
	/// </summary>
	public static void StartStage(eStageId stage_id, int candyMultiplierPercentage = 0)
	{
		// so that we can start the friend block wizard
		PlayerPreference.Set(PlayerPreference.ePreferences.worldmapfocusstage, stage_id.ToString());
		
		// start-up the game
		NormalStageGameState gameState = new NormalStageGameState(stage_id);

		
		// Skill cost adjustments
		gameState.Preloaded += () =>
		{
			// Runs at preload time on the newly created stage logic, not when the handler is
			// added.
			Stage.Current.Logic.SkillRank2DiamondCost = SkillRank2DiamondCost;
			Stage.Current.Logic.SkillRank3DiamondCost = SkillRank3DiamondCost;
			Stage.Current.CandyMultiplierPercentage = candyMultiplierPercentage;
		};

		GameStateManager.Instance.LoadStage("NormalStage", gameState, 
		                                    new Color32(0xff, 0xee, 0xd8, 0xff),
		                                    false);
		InputManager.Instance.Enabled = true;
	}
	
	public void StartStageMultiplayer()
	{
		// Passes the skill costs from the last start response to the multiplayer loader, then
		// drops the leave and disconnect listeners added in OnPushed.
		TelreVo.Multiplayer.MultiplayerManager.Instance.LoadStage(stageId, SkillRank2DiamondCost, SkillRank3DiamondCost);
		
		// stop listening for leaving events
		TelreVo.Multiplayer.MultiplayerManager.Instance.onPlayerLeft -= OnEventPlayerLeft;
		TelreVo.Multiplayer.MultiplayerManager.Instance.onPlayerDisconnected -= OnEventPlayerDisconnected;
	}
	
#region UIFacebook
	
	void SetupLoginOrInviteBtn()
    {
		// Exactly one of the login control and the invite button is active, following the Facebook
		// login state.
		facebookLogin.SetActive(!FB.IsLoggedIn);
		inviteBtn.SetActive(FB.IsLoggedIn);
		
		if (FB.IsLoggedIn)
		{
			inviteBtn.AddUniqueEventHandler((btn)=>{ Social.Instance.PreInviteFriends(); } );
		}
		else
		{
			facebookLogin.Initialize(false, true);
			
			facebookLogin.currentState = facebookLogin.getFacebookButtonState();
			if (facebookLogin.currentState != UIFacebookLogin.eFacebookState.SHOW_LOGOUT)
			{
				facebookLogin.SetActive(true);
				facebookLogin.LoginTextObject.SetActive(true);
			
				UIButton loginButton = facebookLogin.SetLoginButton(facebookLogin.currentState);
				// After a successful login the method runs again, which swaps the login control
				// for the invite button.
				loginButton.AddUniqueEventHandler((btn)=>{ Social.Instance.Login((r) => {if (FB.IsLoggedIn) {SetupLoginOrInviteBtn();} }); });
			}
		}
	}
#endregion
	
	public override void OnPreShow()
	{
		// Sets up the social buttons before Refresh draws progress icons and boost state.
		isEnableUpdateUICallBack = true;
		
		SetupLoginOrInviteBtn();
		
		Refresh();
	}

	public override void OnShow()
	{
		// Start the tutorial
		TutorialController.CheckTutorial(GUI_Id.ToString(),
		                                 (t) =>
		{
			// Only a dialogue tutorial is configured; it highlights Play with radius 150, and a
			// click on Play closes the dialogue.
			Tutorial_ShowDialogue dialogueTutorial = t as Tutorial_ShowDialogue;
			
			if (dialogueTutorial != null)
			{
				Localization loc = GameData.Instance.Localization;
				dialogueTutorial.TutorialName = GUI_Id.ToString();
				dialogueTutorial.texts.Add( loc.Get(eLocalizationId.MSG_TUTORIAL_STARTSTAGE_PLAY) );
				dialogueTutorial.focusInputOnHighlight = true;
				dialogueTutorial.highlightTransform = btnPlay.transform;
				dialogueTutorial.highlightRadius = 150;
				dialogueTutorial.dialogueAnchor = Anchor.TopCenter;
				// Added with += on each show, unlike the unique handlers used elsewhere.
				btnPlay.evClick += (src) => TutorialController.Instance.CloseDialogue();
			}
		});
		
		// Animate the play button pulsate animation
		PlayBtnPulsateAnim = StartCoroutine
		(
			TransformUtils.AnimPulsate(btnPlay.transform, 
			                           Vector3.one, 
			                           new Vector3(1.05f, 1.05f, 1),
			                           2)
		);
		
		// init hint bubble
		InitHintBubble();
	}
	
	/// <summary>
	/// Redraws star sticks, treasure and all-clear icons, boost buttons and the boost description
	/// from the current progression and selection.
	/// </summary>
	public override void Refresh()
	{
		Localization loc = GameData.Instance.Localization;
		
		// starsticks, treasure and all kill icon
		ProgressionStageDto progressionDto = PlayerHelper.GetStageDto(stageId, Player.Instance.UserState.Progression);
		
		// A missing stage record counts as nothing earned.
		int starStickCount = (progressionDto == null) ? 0 : progressionDto.StarStickCount;
		int maxStarStickCount = (progressionDto == null) ? 0 : progressionDto.StarStickCount;
		bool allMonsterDefeated = (progressionDto == null) ? false : progressionDto.AllMonsterDefeated;
		bool hasTreasureChest = (progressionDto == null) ? false : progressionDto.TreasureChest;
		
		// add star stick
		if (allMonsterDefeated && hasTreasureChest)
		{
			starStickCount+=1;
		}
		
		// Example: 2 star sticks, all monsters beaten and the chest found gives 3; with no record
		// the count is 0 and the clamp raises it to 1.
		starStickCount = Mathf.Clamp(starStickCount, 1, 3);
		starstickGroup.Set(maxStarStickCount, maxStarStickCount, starStickCount);
		
		if (allMonsterDefeated)
		{
			allClearIcon.iconSprite.color = Color.white;
		}
		allClearIcon.SetState(allMonsterDefeated ? 1 : 0); 
		
		if (hasTreasureChest)
		{
			treasureboxIcon.iconSprite.color = Color.white;
		}
		
		treasureboxIcon.SetState(hasTreasureChest ? 1 : 0); // show/hide treasureChest or not
		
		AlignIcons(maxStarStickCount, starStickCount);
		
		RefreshBoosts();

		List<eSkillId> preStageBoostSel = Player.Instance.UserState.PreStageBoostSelection;
		
		// update boost description
		if (preStageBoostSel.Count == 0 || isBoostLocked)
		{
			string msg = (!isBoostLocked) ? loc.Get(eLocalizationId.MSG_PRE_STAGE_BOOST_SCRATCH) : loc.Get(eLocalizationId.MSG_PRE_STAGE_BOOST_UNLOCK);
			
			boostDescText.SetText(msg, UITextIcon.eHintBubble.WHITE_BUBBLE);
		}
		else
		{
			// Describes the most recently selected boost, since selection appends to the end of
			// the list.
			eSkillId skillId = preStageBoostSel[preStageBoostSel.Count-1];
			SkillProperties properties = GameData.Instance.SkillData.GetProperties(skillId);
			boostDescText.SetText(GameData.Instance.SkillData.GetDesc(properties,1), UITextIcon.eHintBubble.WHITE_BUBBLE);
		}
	}

	/// <summary>
	/// Puts the treasure and all-clear icons and at most three star stick sprites into the aligner,
	/// whitens the first starStickCount of them and moves each deco sprite under its star stick
	/// before arranging.
	/// </summary>
	void AlignIcons(int starStickCount, int maxStarStickCount)
	{	
		aligner.Add(treasureboxIcon.gameObject);
		aligner.Add(allClearIcon.gameObject);
		
        int maxCount = Mathf.Min(maxStarStickCount, 3);
		for (int i = 0; i < maxCount; ++i)
		{
			if (i < starStickCount)
			{
				starstickGroup.starstickSprites[i].iconSprite.color = Color.white;
			}
			
			aligner.Add(starstickGroup.starstickSprites[i].gameObject);
			Transform deco_transform = starstickGroup.decoSprites[i].transform;
			
			// Deco sprites are reparented to their star stick at local (0,0,1), one unit along z,
			// so they move with the arranged icon.
			deco_transform.parent = starstickGroup.starstickSprites[i].transform;
			deco_transform.localPosition = Vector3.forward;
		}
		
		aligner.Arrange();
	}
	
	void RefreshBoosts()
	{
		List<BoostDto> boosts = Player.Instance.UserState.Dto.Inventory.PreStageBoosts;
		List<eSkillId> preStageBoostSel = Player.Instance.UserState.PreStageBoostSelection;
		bool isStageLocked = !PlayerHelper.IsPreStageBoostUnlocked(stageId , Player.Instance.UserState.Progression , GameData.Instance.ProgressionData );
		
		// For each boost button, shows owned amount, selection, lock state and cost; an owned
		// boost hides its cost icon.
		for (int i = 0; i < preStageBoostList.GetBoostCount(); ++i)
		{
			UIBoostCollection_Item item = preStageBoostList.GetBoostByIndex(i);
			eSkillId skillId = item.boostId;
			int skillAmount = InventoryHelper.GetBoostAmount(boosts, skillId);
			
			item.icon.Set(skillId, skillAmount);
			
			bool has_amount = (skillAmount > 0);
			bool selected = (preStageBoostSel.IndexOf(skillId) >= 0);
			
			item.SetViusal(selected, has_amount, isStageLocked);
			item.SetCost(!isStageLocked, skillAmount);
			
			// A selected boost with a free use shows one less than the owned amount.
			if(selected && item.hasFree)
				item.SetCost(!isStageLocked,skillAmount - 1);
				
			if (has_amount && item.costIcon != null)
				item.costIcon.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Toggles a boost: selected boosts are deselected; otherwise selection is tried, and a failure
	/// opens the shop for that item and returns without refreshing.
	/// </summary>
	void OnBtnPreStageBoostClick(UIButton src)
	{
		UIBoostCollection_Item boost_item = src as UIBoostCollection_Item;
		if (boost_item == null)
		{
			return;
		}
		
		List<BoostDto> prestage_boosts = Player.Instance.UserState.Dto.Inventory.PreStageBoosts;
		List<eSkillId> preStageBoostSel = Player.Instance.UserState.PreStageBoostSelection;
		// -1 means the boost is not in the selection yet.
		int selectedIndex = preStageBoostSel.IndexOf(boost_item.boostId);
		
		if (selectedIndex != -1)
		{
			DeselectBoostItem(preStageBoostSel, prestage_boosts, boost_item);
		}
		else
		{
			bool selected = SelectBoostItem(preStageBoostSel, prestage_boosts, boost_item);
			
			if (!selected)
			{
				UIPurchaser.OpenWithoutConfirmationBox(boost_item.shopId);
				return;
			}
		}
		
		AudioUtils.FireCustomEvent("ItemSelect");
		Refresh();
		WorldHud.Refresh();
	}

	/// <summary>
	/// Removes the boost from the selection; if it is in purchaseBoostList, payCost goes back to
	/// Coin unless hasFree is set, and the entry is dropped.
	/// </summary>
	void DeselectBoostItem(List<eSkillId> preStageBoostSel, List<BoostDto> prestage_boosts, UIBoostCollection_Item boost_item)
	{
		InventoryDto inventory = Player.Instance.UserState.Dto.Inventory;
		
		//refund item.
		eSkillId skillId = boost_item.boostId;
		preStageBoostSel.Remove(skillId);
		
		if (purchaseBoostList.IndexOf(boost_item) >= 0)
		{
			if (!boost_item.hasFree)
			{
				inventory.Coin += boost_item.payCost;
			}
			
			purchaseBoostList.Remove(boost_item);
			
		}
		boost_item.animation.Stop();
	}
	
	/// <summary>
	/// Selects a boost. With stock on hand nothing is charged; with none it is bought with coins if
	/// the inventory can take -payCost. It returns false, leaving the selection unchanged, for
	/// non-coin pay types or too few coins.
	/// </summary>
	bool SelectBoostItem(List<eSkillId> preStageBoostSel, List<BoostDto> prestage_boosts, UIBoostCollection_Item boost_item)
	{
		InventoryDto inventory = Player.Instance.UserState.Dto.Inventory;
		
		// find item
		eSkillId skillId = boost_item.boostId;
		
		int boostAmount = InventoryHelper.GetBoostAmount(prestage_boosts, skillId);
		
		if (boostAmount <= 0)
		{
			// Only coin-priced boosts can be bought here; any other pay type fails the selection.
			if (boost_item.payType == eItemTypeId.Coin && InventoryHelper.CanAdd(inventory, boost_item.payType, -boost_item.payCost))
			{
				boost_item.PlayBounceAnimation();
				purchaseBoostList.Add(boost_item);
				
				int prevFreeCoin = inventory.FreeCoin;
				
				InventoryHelper.AddCoin(Player.Instance.UserState.Dto.Id, inventory, -boost_item.payCost, false, "PreStageBoostSelection");
				// Example: FreeCoin 100 before the charge and 40 after adds 60 to freeCoinDelta,
				// which OnCancel hands back to FreeCoin.
				freeCoinDelta += (prevFreeCoin - inventory.FreeCoin);
			}
			else
			{
				boost_item.animation.Stop();
				return false;
			}
		}
		else
		{
			// play animation
			boost_item.PlayBounceAnimation();
			// Owned boosts are recorded too, so analytics on Play includes them.
			purchaseBoostList.Add(boost_item);
		}
		
		// select
		if (preStageBoostSel.IndexOf(skillId) == -1)
		{
			// Checked first so a boost reapplied by AutoBoostSelection is not listed twice.
			preStageBoostSel.Add(skillId);
		}
		
		return true;
	}
	
	/// <summary>
	/// This will try adding all items to be used in the beginning of the game
	/// Like the Multiplayer Boost and others. This is to make the code extensible.
	/// If we need to add more items... then increase here.
	/// </summary>
	void AutoBoostSelection()
	{
		List<eSkillId> preStageBoostSel = Player.Instance.UserState.PreStageBoostSelection;
		List<BoostDto> prestage_boosts = Player.Instance.UserState.Dto.Inventory.PreStageBoosts;
		
		// On a locked stage the loaded selection is left as it is, and nothing is charged.
		bool isStageLocked = !PlayerHelper.IsPreStageBoostUnlocked(stageId , Player.Instance.UserState.Progression , GameData.Instance.ProgressionData );
		if (isStageLocked)
		{
			return;
		}
		
		for (int i = 0; i < preStageBoostList.GetBoostCount(); ++i)
		{
			UIBoostCollection_Item item = preStageBoostList.GetBoostByIndex(i);
			eSkillId skillId = item.boostId;
			
			// check if selected
			int selectedIndex = preStageBoostSel.IndexOf(skillId);
			
			if (selectedIndex >= 0)
			{
				// Reapplies a saved selection, which charges coins again for boosts no longer
				// owned.
				bool selected = SelectBoostItem(preStageBoostSel, prestage_boosts, item);
				
				if (!selected)
				{
					// if not selected... you need to remove it from the 
					// prestage boost sel object instead
					preStageBoostSel.Remove(skillId);
				}
			}
		}
		
		WorldHud.Refresh();
		
	}
	/// <summary>
	/// Reverses this visit's boost spending: coin costs go back to Coin, then freeCoinDelta moves
	/// from Coin back to FreeCoin if Coin covers it, and single player elixir is refunded.
	/// </summary>
	void OnCancel()
	{
		InventoryDto inventory = Player.Instance.UserState.Dto.Inventory;
		
		// Walks backward because entries are removed during the loop.
		for (int i = purchaseBoostList.Count -1; i >= 0; --i)
		{			
			UIBoostCollection_Item boost_item = purchaseBoostList[i];

			if (purchaseBoostList.IndexOf(boost_item) >= 0)
			{
				if (!boost_item.hasFree)
				{
					inventory.Coin += boost_item.payCost;
				}
				purchaseBoostList.Remove(boost_item);
			}
		}
		
		// Example: 150 coins paid, 60 of them taken from FreeCoin; Coin gets 150 back, then 60
		// moves from Coin to FreeCoin.
		if (freeCoinDelta > 0 && inventory.Coin >= freeCoinDelta)
		{
			inventory.FreeCoin += freeCoinDelta;
			inventory.Coin -= freeCoinDelta;
		}
		
		if (!World.IsMultiplayer)
		{
			WorldHud.Instance.elixirGroup.RefundElixir();
		}
	}
	
	/// <summary>
	/// Ignores close clicks while a panel transition plays, then calls the base close handler.
	/// </summary>
	void OnBtnCloseClick(UIButton src)
	{
		if (GuiManager.Instance.isPanelTransitionPlaying)
		{
			return;
		}
		
		_OnBtnCloseClick(src);
	}

	void OnBtnLunchboxClick(UIButton src)
	{
		if (GuiManager.Instance.isPanelTransitionPlaying)
		{
			return;
		}

		// Set before the lunch box opens, so the InitLunchbox run on return resets the stage lunch
		// box.
		isLunchBoxClicked = true;

		// The pending stage info request is dropped, since this panel loses focus to the lunch box
		// panel.
		if (stageInfoRequestId != -1)
		{
			Connection.Instance.Server.RemoveRequest(stageInfoRequestId);
			stageInfoRequestId = -1;
		}
		
		GuiManager.Instance.OpenUILunchBox(eGUI_Control.GUI_NORMAL);
	}
	
	/// <summary>
	/// Ignored during transitions. Otherwise it stops the pulse, logs two purchase events per boost
	/// in purchaseBoostList and starts the play path for multiplayer or single player.
	/// </summary>
	void OnBtnPlayClick(UIButton src)
	{
		if ( GuiManager.Instance.isPanelTransitionPlaying ) return;
		
		GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
		if (PlayBtnPulsateAnim != null)
		{
			StopCoroutine(PlayBtnPulsateAnim);
			PlayBtnPulsateAnim = null;
		}
		
		//Analytics Data
		
		for (int i = purchaseBoostList.Count -1; i >= 0; --i)
		{			
			UIBoostCollection_Item boost_item = purchaseBoostList[i];
			
			// Event names have the form PURCHASE_<stage>_<boost>, with a second event
			// PURCHASE_<boost> without the stage.
			TelreVo.Analytics.LogEvent(AnalyticsEvent.Purchase.ToString().ToUpper() + "_" + stageId + "_" +  boost_item.boostId.ToString(), 1);
			TelreVo.Analytics.LogEvent(AnalyticsEvent.Purchase.ToString().ToUpper() + "_" + boost_item.boostId.ToString(), 1);
		}
		
		bool isMultiplayerStage = GameData.Instance.StageData.IsMultiplayerStage(stageId);
		
		// Multiplayer is chosen when either the stage or the current world is multiplayer.
		if (isMultiplayerStage || World.IsMultiplayer )
		{
			OnBtnPlayClickMultiplayer(src);
		}
		else
		{
			OnBtnPlayClickSinglePlayer(src);
		}
	}
	/// <summary>
	/// Disables Play and removes its handler so a second click cannot start twice; input stays off
	/// while the grow animation runs.
	/// </summary>
	void OnBtnPlayClickSinglePlayer(UIButton src)
	{
		enableTransitionOut = false;
		btnPlay.isEnabled = false;
		btnPlay.evClick -= OnBtnPlayClick;
		
		if ( this.gameObject.activeSelf ) 
		{
			//Start animation into full map.
			InputManager.Instance.Enabled = false;
			StartCoroutine(ExpandButtonToScreen());
		}
		
	}
	/// <summary>
	/// Same as the single player path, except global input stays enabled and nothing changes if the
	/// panel is inactive.
	/// </summary>
	void OnBtnPlayClickMultiplayer(UIButton src)
	{
		if ( this.gameObject.activeSelf ) 
		{
			enableTransitionOut = false;
			btnPlay.isEnabled = false;
			btnPlay.evClick -= OnBtnPlayClick;
			
			//Start animation into full map.
			
			StartCoroutine(ExpandButtonToScreen());
		}
		
	}
	
	/// <summary>
	/// Grows the Play button over half a second to fill the screen, tints the background, then asks
	/// the server to start the stage.
	/// </summary>
	IEnumerator ExpandButtonToScreen()
	{
		btnPlay.label.SetActive(false);
		Vector3 localPos = btnPlay.transform.localPosition;
		// z = -20 draws the button in front of the other panel content while it grows.
		localPos.z = -20;
		btnPlay.transform.localPosition = localPos;
		float time = 0.0f;
		float duration = 0.5f;
		
		Vector3 startScale = btnPlay.transform.localScale;
		Vector3 targetScale = new Vector3(10,20,1);
		
        // time is advanced after each yield, so the first frame uses time 0; at 0.25 seconds the
        // scale is halfway between the start scale and (10,20,1).
        while (time < duration)
        {
			btnPlay.transform.localScale = Vector3.Lerp(startScale, targetScale, time / duration);
            yield return new WaitForEndOfFrame();
            time += Time.deltaTime;
        }
		// Snaps to the exact target, since the loop ends before reaching ratio 1.
		btnPlay.transform.localScale = targetScale;
		GuiManager.Instance.GUIBackground.renderer.material.color = Color.red;
		
		TryStageStart();
	}
	
	
	/// <summary>
	/// Marks the game as startable, copies the user state to the offline player unless the
	/// connection stays offline, drops the stage info request and calls the static start. A false
	/// result sets the connection error game state.
	/// </summary>
	void TryStageStart()
	{
		// Set before the request, so canStartGame is already true if the success path pops this
		// panel; the callback then stores the real result.
		canStartGame = true;
		InputManager.Instance.enabled = true;
		if ( !Connection.Instance.IsStayOffline() )
		{
			Player.SyncToOfflinePlayer(Player.Instance.UserState);
		}
		
		if (stageInfoRequestId != -1)
		{
			Connection.Instance.Server.RemoveRequest(stageInfoRequestId);
			stageInfoRequestId = -1;
		}
		
		UIStartStage.TryStageStart(stageId, delegate(bool result)
		{
			canStartGame = result;
			if (!canStartGame)
			{
				GameStateManager.Instance.SetConnectionErrorGameState();
			}
		});
	}
	
	/// <summary>
	/// Shows the wait panel and sends the start request with the saved boost selection. On success
	/// it reloads the player from the response, stores skill costs and friend blocks, closes all
	/// panels and reports true. On failure it stores default skill costs, reports false and closes
	/// all panels.
	/// </summary>
	public static void TryStageStart(eStageId stage_id, Action<bool> resultCallback)
	{
		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE);
		
		List<string> players = null;
		// Only a multiplayer host (CREATE mode) loses free access; single player and joining
		// players keep it.
		bool freeAccess = true;
		
		// make a list of device ids if stage starting a multiplayer stage
		bool isMultiplayerStage = GameData.Instance.StageData.IsMultiplayerStage(stage_id);
		if (isMultiplayerStage)
		{
			// the host does not get free access
			if (World.MultiplayerSelectedMode == (int)World.MULTIPLAYER_SELECTED_MODE.CREATE)
			{
				freeAccess = false;	
			}
			
			// Multiplayer starts send the device ids of every connected player except the local
			// one, matched against the user's id.
			players = new List<string>();
			
			//send all device ids of all players connected
			for (int i = 0; i < MultiplayerManager.Instance.GamePlayers.Count; ++i)
			{
				TelreVo.Multiplayer.NetworkPlayer player = MultiplayerManager.Instance.GamePlayers[i];
				//send other players device ids
				//skip self..
				if (player.PlayerDto.Device == Player.Instance.UserState.Dto.Id)
					continue;
				
				players.Add(player.PlayerDto.Device);
			}
		}
		
		// call TryStageStart with the proper param... freeAccess or players list
		StageUtils.TryStageStart(stage_id, Player.Instance.UserState.PreStageBoostSelection, freeAccess, players, delegate(StageStartResponseDto result)
		{
			// store the result for later use
			UISecretShop.resDto = result;
			
			// Stored on both paths, so the post-start animation knows the stage even after a
			// failed request.
			UIPostStartStageAnimation.StageId = stage_id;

			// NOTE: For some weird reason, calling Player.Instance.InitializeFromServerLocal()
			// is going to reset goldElixirPercent... it might be because of the test user state or something.
			// so we need to restore it after calling InitializeFromServerLocal() by calling it first
			// then we set the variable back to its original value from the result object.
			int tmpGoldElixirPercent = result.GetPlayerResponseDto.Player.GoldElixirPercent;
			GetPlayerResponseDto playerResponse = result.GetPlayerResponseDto;
			
			Player.Instance.InitializeFromServerLocal(playerResponse);
			Player.Instance.UserState.Dto.GoldElixirPercent = tmpGoldElixirPercent;
			
			Notifier.RefreshAllLocalNotifications(playerResponse.Player);
			
			Friends.SetFriendBlockSelection(result.FriendBlockSelection);
			
			//send analytics
			Analytics.LogEvent(AnalyticsEvent.StartStage.ToString().ToUpper() + "_" + stage_id.ToString(), 1);	
			
			// store the skill cost onto the variable so that we can use it
			// when the stage is starting up.
			SkillRank2DiamondCost = (int)result.SkillRank2DiamondCost;
			SkillRank3DiamondCost = (int) result.SkillRank3DiamondCost;
			
			// The wait panel is closed, then all panels are purged, before resultCallback reports
			// success.
			GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
			GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_PURGE_ALL, true);
			
			// A null callback is allowed, as in TutorialStartStage.
			if (resultCallback != null)
			{
				resultCallback(true);
			}
			
			// watch out for additional friends you may have dl'ed from other players
			bool isMultiplayer = GameData.Instance.StageData.IsMultiplayerStage(stage_id);
			if ( isMultiplayer)
			{
				MultiplayerManager.Instance.NewMultiplayerBestFriends = result.NewMultiplayerBestFriends;
			}
			
			Notifier.AddLocalMaintenanceNotification();
		},
		delegate() //on bad response
		{
			UISecretShop.resDto = null;
			UIPostStartStageAnimation.StageId = stage_id;
			
			//Save the skill cost in the variable in case
			SkillRank2DiamondCost = (int) GameDefinitions.DEF_SKILL_RANK_2_DIAMOND_COST;
			// On failure the skill costs fall back to game defaults, so a later StartStage still
			// has values.
			SkillRank3DiamondCost = (int) GameDefinitions.DEF_SKILL_RANK_3_DIAMOND_COST;
			
			// On failure the callback runs before the purge, so a caller's flag is already false
			// when the panels close.
			if (resultCallback != null)
			{
				resultCallback(false);
			}
			
			GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_PURGE_ALL, true);
		}
		);
	}
	/// <summary>
	/// Starts a stage from the tutorial without this panel: it sets lunch box, friend block and
	/// elixir, then pushes an empty panel whose focus triggers the start request and whose pop
	/// starts the stage.
	/// </summary>
	public static void TutorialStartStage(eStageId stage_id)
	{
		Player.Instance.UserState.InitializeStageLunchBox();
		TelreVo.Friends.InitializeDefaultFriendBlock();
		Player.Instance.UserState.ConsumeElixir();
		
		// Captured by both handlers so the request is sent on the first focus only.
		bool stage_started = false;
		
		// go through an empty panel, so that we can attach callbacks
		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_EMPTY, eGUI_Control.GUI_NORMAL, (p) =>
		{
			if (p != null)
			{
				p.evOnFocus += () =>
				{
					if (!stage_started)
					{
						Player.SyncToOfflinePlayer(Player.Instance.UserState);
						UIStartStage.TryStageStart(stage_id, null);
						
						stage_started = true;
					}
				};
				
				p.evOnPopped += () =>
				{
					// The stage starts only when the stored start response exists and reports
					// success.
					if (UISecretShop.resDto != null && 
					    UISecretShop.resDto.status == OperationStatus.Success)
					{
						StartStage(stage_id, 0);
					}
				};
			}
		});
	}

	/// <summary>
	/// Requests the stage's friend data; on success it stores the friends for OnUpdate to show.
	/// </summary>
	void FetchStageInfo()
	{
		// Cleared first so OnUpdate does not show friends left from another stage.
		Player.Instance.UserState.StageFriends = null;
		
		stageInfoRequestId = Connection.Instance.Server.StageInfo(stageId, 
			(response) =>
			{
				// Unity's overloaded null check is true once this component is destroyed, so a
				// late reply is ignored.
				if (this == null)
				{
					return;
				}
				
				StageInfoResponseDto stageInfo = (StageInfoResponseDto)response.Object;
				if (stageInfo.Status != OperationStatus.Success)
				{
					return;
				}
				
				Player.Instance.UserState.StageFriends = stageInfo.Friends;
			},
			(error) =>
			{
				// Returns true only when the panel or its object is gone, false otherwise.
				if (this == null || gameObject == null)
				{
					return true;
				}
				return false;
			});
	}

#region StageCounter
	private void InitializeStageLeaderboard(StageFriendsDto friendsDto)
	{
		// Empty or missing friend lists, and multiplayer stages, leave the leaderboard untouched.
		if (friendsDto == null || friendsDto.Friends == null || friendsDto.Friends.Count == 0)
		{
			return;
		}
		
		// Show no Stage Leaderboard for Multiplayer.
		if( GameData.Instance.StageData.IsMultiplayerStage( stageId ) )
		{
			return;
		}
		
		leaderboard.StageId = stageId;
		// Fill the stage counter with the FriendsDto
		leaderboard.Initialize(friendsDto.Friends);
	}
#endregion
	
#region Connection status callbacks
	/// <summary>
	/// Passes a departing player to the multiplayer manager; disconnects below take the same path.
	/// </summary>
	void OnEventPlayerLeft(TelreVo.Multiplayer.NetworkPlayer pPlayer)
	{
		MultiplayerManager.Instance.NotifyPlayerLeft(pPlayer);
	}
	void OnEventPlayerDisconnected(TelreVo.Multiplayer.NetworkPlayer pPlayer)
	{
		OnEventPlayerLeft(pPlayer);
	}
	
#endregion
#region ScratchableBlink

	/// <summary>
	/// Switches the label between MSG_SCRATCH for onDuration and MSG_SCRATCHED for offDuration; a
	/// loopCount of zero or less loops until stopped or the label is destroyed. As called from
	/// InitScratchable, one cycle lasts 1 + 0.5 = 1.5 seconds.
	/// </summary>
	IEnumerator BlinkScratchableText(UITextMeshShadow textMesh, int loopCount, float onDuration, float offDuration)
	{
		bool looping = loopCount <= 0;

		while (looping || loopCount > 0)
		{
			// Checked after every wait because the label can be destroyed while the coroutine
			// waits.
			if (textMesh == null)
			{
				break;
			}

			textMesh.SetText(eLocalizationId.MSG_SCRATCH);
			yield return new WaitForSeconds(onDuration);

			if (textMesh == null)
			{
				break;
			}

			textMesh.SetText(eLocalizationId.MSG_SCRATCHED);
			yield return new WaitForSeconds(offDuration);

			if (!looping)
			{
				loopCount--;
			}
		}

		if (textMesh != null)
		{
			textMesh.SetActive(true);
		}

		// Cleared on exit so InitScratchable doesn't stop a coroutine that already finished.
		scratchBlinkAnim = null;
	}
	
	/// <summary>
	/// Runs on the first scratch: it stops the blink, hides the label and unsubscribes so it runs
	/// once.
	/// </summary>
	void StopAndHideScratchableText()
	{
		StopCoroutine(scratchBlinkAnim);
		scratchBlinkAnim = null;
		txtScratchable.SetActive(false);
		scratchable.OnFirstScratch -= StopAndHideScratchableText;
	}
	
	#endregion
}

/*
 * Runs the candy event's main panel. Initialize stores the area, hides the bonus wrappers, sets up
 * the shop and computes the character bonus percentage. Unless the event has already run out, it
 * then asks the server for event data, and the reply adds the friend bonus and fills in the play
 * button and the inbox badge. OnPushed and OnPopped attach and detach the button handlers. The
 * four tab buttons switch between shop, inbox and the two candy leaderboards through
 * SetSelectedTab. Update checks the world clock every frame and, once the event end passes,
 * switches the panel into its ended state.
 */
using UnityEngine;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Net;
using TelreVo.Extensions;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;
using System;

public class UIEventMain : UIPanel
{
	public UIButton btnPlay;
	public UITextMeshShadow textEventEnded;
	public UITextMeshShadow textTotalInbox;

	public GameObject wrapperHalf;
	public ex3DSprite wrapperFull;
	public ex3DSprite candyTicket;
	public UIGraphicNumber graphicBonus;
	/// <summary>
	/// The handlers below index this as shop, inbox, friend ranking and world ranking, so the array
	/// needs at least four buttons.
	/// </summary>
	public UIButton[] btnTab;

	public UIProfilePicture playerProfilePicture;
	public UIGraphicNumber playerScore;
	public UIGraphicNumber currentCandy;

	public UIEventShop_Panel shopPanel;
	public UIEventInbox_Panel inboxPanel;
	public UIEventLeaderboard_Panel leaderboardPanel;

	/// <summary>
	/// Index of the selected tab. It starts at 0 after Initialize, so the first shop click is not
	/// treated as a change.
	/// </summary>
	private int currentTab;
	private eAreaId areaId;
	/// <summary>
	/// Bonus percentage passed on to stage selection: the character part from PlayerHelper plus the
	/// friend part once the server replies.
	/// </summary>
	private int multiplierPercentage;
	private int friendMultiplierPercentage;
	/// <summary>
	/// Set once by Update when the clock passes the event end; nothing in this class clears it.
	/// </summary>
	private bool isEventEnd;
	List<GetLeaderboardResponseDto> leaderboardResponseList;
	
	public void Initialize(eAreaId eventAreaId)
	{
		areaId = eventAreaId;
		currentTab = 0;
		friendMultiplierPercentage = 0;
		
		wrapperHalf.SetActive(false);
		wrapperFull.gameObject.SetActive(false);
		candyTicket.gameObject.SetActive(false);
		textEventEnded.SetActive(false);

		shopPanel.Init();

		multiplierPercentage = PlayerHelper.GetCandyEventCharacterMultiplierPercentage(Player.Instance.UserState.Dto, GameData.Instance.CharacterData, CandyEventManager.Instance.MultiplierCharacter, CandyEventManager.Instance.GameEventId);

		// On a fresh panel isEventEnd is false, so the request is made only while the world clock
		// has not passed the end ticks. An ended event skips the call and leaves the play button
		// and inbox badge unset.
		if(isEventEnd || WorldClock.Instance.Ticks <= CandyEventManager.Instance.CandyEventEndTicks)
		{
			SetEventInfo();
		}
	}

	void SetEventInfo()
	{
		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT);
		// The wait panel opened above is closed at the end of this reply handler, whatever the
		// status.
		Connection.Instance.Server.GetEventMain(areaId, eCampaignId.CANDY_EVENT, delegate(Response res) {
			EventResponseDto eventResult = res.Object as EventResponseDto;
			if (eventResult.status == OperationStatus.Success)
			{
				friendMultiplierPercentage = eventResult.MultiplierFriendPercentage;
				// The friend part is added on top of the character part from Initialize, so 20
				// plus 15 gives 35. RefreshPlayButton(true) rebuilds this sum from scratch
				// instead.
				multiplierPercentage += friendMultiplierPercentage;

				RefreshPlayButton();

				RefreshInboxMessageAmount(eventResult.TotalInboxMessage);
				// The count is also stored on the manager, where the world urn reads it for its
				// own badge.
				CandyEventManager.Instance.TotalMessages = eventResult.TotalInboxMessage;
			}
			GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT);
		}, null);
	}

	public override void OnPushed()
	{
		base.OnPushed();

		// The base close handler is replaced by OnBtnCloseClicked, which refreshes the event
		// manager before purging the panel stack.
		btnClose.RemoveEventHandler(this._OnBtnCloseClick);
		btnClose.AddUniqueEventHandler(this.OnBtnCloseClicked);
		btnPlay.AddUniqueEventHandler(this.OnBtnPlayClicked);
		btnTab[0].AddUniqueEventHandler(this.OnBtnShopClicked);
		btnTab[1].AddUniqueEventHandler(this.OnBtnInboxClicked);
		btnTab[2].AddUniqueEventHandler(this.OnBtnFriendRankingClicked);
		btnTab[3].AddUniqueEventHandler(this.OnBtnWorldRankingClicked);
	}

	public override void OnPopped()
	{
		base.OnPopped();

		btnClose.RemoveEventHandler(this.OnBtnCloseClicked);
		btnPlay.RemoveEventHandler(this.OnBtnPlayClicked);
		btnTab[0].RemoveEventHandler(this.OnBtnShopClicked);
		btnTab[1].RemoveEventHandler(this.OnBtnInboxClicked);
		btnTab[2].RemoveEventHandler(this.OnBtnFriendRankingClicked);
		btnTab[3].RemoveEventHandler(this.OnBtnWorldRankingClicked);
	}

	public override void OnPreShow()
	{
		base.OnPreShow();

		// An ended panel re-applies the ended state each time it is shown, instead of loading the
		// profile picture.
		if(isEventEnd == false)
		{
			playerProfilePicture.SetPlayerProfilePicture();
		}
		else
		{
			ShowEventEndResult();
		}
	}

	public void Update()
	{
		// The flag makes the switch to the ended state happen only once, even while the panel
		// stays open.
		if (isEventEnd == false && WorldClock.Instance.Ticks > CandyEventManager.Instance.CandyEventEndTicks) {
			isEventEnd = true;
			ShowEventEndResult();
		}
	}
	
	public virtual void OnListMove()
	{
	}

	/// <summary>
	/// Shows the ended text, hides play and empties all three tab panels. It detaches the tab
	/// handlers so no tab can load data again, then hands off to the manager to show the final rank
	/// results.
	/// </summary>
	void ShowEventEndResult()
	{
		textEventEnded.SetActive(true);
		textEventEnded.SetText(eLocalizationId.UI_CANDY_EVENT_08_4);

		btnPlay.SetActive(false);

		shopPanel.Clear();
		inboxPanel.Clear();
		leaderboardPanel.Clear();

		btnTab[0].RemoveEventHandler(this.OnBtnShopClicked);
		btnTab[1].RemoveEventHandler(this.OnBtnInboxClicked);
		btnTab[2].RemoveEventHandler(this.OnBtnFriendRankingClicked);
		btnTab[3].RemoveEventHandler(this.OnBtnWorldRankingClicked);

		CandyEventManager.Instance.ShowEventLeaderboardResult();
	}

	public void RefreshPlayButton(bool isRefreshMultiplier = false)
	{
		// Pass true after the character setup changes, so the character part is recomputed and
		// added to the stored friend part.
		if(isRefreshMultiplier)
		{
			int characterMultiplierPercentage = PlayerHelper.GetCandyEventCharacterMultiplierPercentage(Player.Instance.UserState.Dto, GameData.Instance.CharacterData, CandyEventManager.Instance.MultiplierCharacter, CandyEventManager.Instance.GameEventId);
			multiplierPercentage = characterMultiplierPercentage + friendMultiplierPercentage;
		}

		InventoryDto inventory = Player.Instance.UserState.Dto.Inventory;

		currentCandy.SetNumber(inventory.Candy);
		playerScore.SetNumber(inventory.CandyAccumulated);
		
		// The bonus graphic shrinks as the digit count grows: 100 or more gives 0.35, 10 to 99
		// gives 0.4, and 0 to 9 gives 0.5.
		if(multiplierPercentage > 99)
		{
			graphicBonus.transform.localScale = Vector3.one * 0.35f;
		}
		else if(multiplierPercentage > 9)
		{
			graphicBonus.transform.localScale = Vector3.one * 0.4f;
		}
		else
		{
			graphicBonus.transform.localScale = Vector3.one * 0.5f;
		}
		
		
		
		// Example: 25 percent with 3 tickets builds "25% + 3", 0 percent with 2 tickets builds " +
		// 2", and 25 percent with no tickets builds "25%". With neither, the full wrapper is shown
		// instead of the half one.
		if(multiplierPercentage > 0 || inventory.CandyTicket > 0)
		{
			wrapperHalf.SetActive(true);
			string str = string.Empty;
			
			if(multiplierPercentage > 0)
			{
				str += multiplierPercentage + "%";
			}
			
			if(inventory.CandyTicket > 0)
			{
				candyTicket.gameObject.SetActive(true);
				str += " + " + inventory.CandyTicket;
			}
			
			graphicBonus.SetNumber(str);
		}
		else
		{
			wrapperFull.gameObject.SetActive(true);
		}
	}

	public void RefreshInboxMessageAmount(int newTotal)
	{
		// Hidden at zero or below, so no "0" badge appears.
		textTotalInbox.SetActive(newTotal > 0);
		if(newTotal > 0)
		{
			textTotalInbox.SetText(newTotal.ToString());
		}
	}

	/// <summary>
	/// Returns true only when tab differs from currentTab, despite the local's name, and callers
	/// treat true as "load this tab". On a change, the chosen button is disabled and its sprite
	/// hidden, the others are enabled, and all three content panels are cleared. Example: from tab
	/// 0, SetSelectedTab(1) enables buttons 0, 2 and 3, disables 1 and returns true.
	/// </summary>
	bool SetSelectedTab(int tab)
	{
		bool isSameTab = false;
		
		if(currentTab != tab)
		{
			for(int i = 0; i < btnTab.Length; ++i)
			{
				bool enable = (i != tab);

				btnTab[i].buttonSprite.gameObject.SetActive(enable);
				btnTab[i].isEnabled = enable;
			}
			currentTab = tab;
			isSameTab = true;
			
			AudioUtils.FireCustomEvent("ItemSelect");
			
			shopPanel.Clear();
			inboxPanel.Clear();
			leaderboardPanel.Clear();
		}

		return isSameTab;
	}

	void OnBtnCloseClicked(UIButton src)
	{
		CandyEventManager.Instance.Refresh();
		GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_EVENT_MAIN, eGUI_Control.GUI_PURGE_ALL);
	}

	void OnBtnPlayClicked(UIButton src)
	{
		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_EVENT_SELECT_STAGE, eGUI_Control.GUI_PURGE_ALL, delegate(UIPanel p) {
			UIEventSelectStage panel = p as UIEventSelectStage;
			panel.Initialize(areaId, multiplierPercentage);
		});
	}

	void OnBtnShopClicked(UIButton src)
	{
		bool isSameTab = SetSelectedTab(0);
		// The shop's Init runs only on an actual tab change and only when isInit reports that the
		// shop is not yet initialized.
		if(isSameTab && shopPanel.isInit == false)
		{
			shopPanel.Init();
		}
	}

	void OnBtnInboxClicked(UIButton src)
	{
		bool isSameTab = SetSelectedTab(1);
		if(isSameTab)
		{
			inboxPanel.Init(this);
		}
	}

	void OnBtnFriendRankingClicked(UIButton src)
	{
		bool isSameTab = SetSelectedTab(2);
		if(isSameTab)
		{
			GetLeaderboard(eRankingId.GRK_CANDY_FRIEND);
		}
	}

	void OnBtnWorldRankingClicked(UIButton src)
	{
		bool isSameTab = SetSelectedTab(3);
		if(isSameTab)
		{
			GetLeaderboard(eRankingId.GRK_CANDY_WORLD);
		}
	}

	void GetLeaderboard(eRankingId rankingId)
	{
		// GUI_KEEP_PREVIOUS_ACTIVE keeps this panel visible under the wait panel while the
		// leaderboard loads.
		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE);
		
		Connection.Instance.Server.GetLeaderboard(rankingId, delegate (Response response) {
			GetLeaderboardResponseDto res = (GetLeaderboardResponseDto)response.Object;
			if(res == null || res.Status != OperationStatus.Success)
			{
				// On a null or failed response the wait panel is closed and nothing else is done.
				GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT);
				return; // do nothing
			}
			
			if(res.Summary != null)
			{
				// A summary in the reply replaces the player's stored one before it is read below.
				// Without one, the previously stored summary is used.
				Player.Instance.UserState.Summary = res.Summary;
			}
			
			GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT);

			// True when the summary's ISO 8601 candy ranking end date differs from the manager's
			// event end date.
			bool isSeasonEnd = Player.Instance.UserState.Summary.CandyRankingEndDate.FromIso8601String() != CandyEventManager.Instance.CandyEventEndDate;
			leaderboardPanel.Initialize(res, isSeasonEnd);
		}, delegate (ErrorResponse error) {
			GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT);
			return false;
		});
	}

}

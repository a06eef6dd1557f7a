/*
 * Places the candy event marker in the world and keeps it reachable when it scrolls off screen.
 * One Initialize overload sets up the pre-event countdown bubble, and the other sets up the event
 * urn and fetches the inbox count. An outside caller must drive Tick for the camera focus, the
 * countdown and the inbox badge. LateUpdate moves the marker each frame: while CurrentPosition
 * lies outside the inset screen width, it is shrunk, given a border and pinned to the screen edge.
 * Tapping an off-screen marker pans the camera to CurrentPosition, and tapping an on-screen one
 * opens the event panel, the campaign popup or the rank results.
 */
using TelreVo;
using TelreVo.Net;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIEventPot : MonoBehaviour
{
	public UIButton btnBorder;
	public ex3DSprite border;
	public ex3DSprite border2;
	public AnimationCurve positionCurve, scaleCurve, rotationCurve;
	float targetTimer;
	
	/// <summary>
	/// Home position set by SetPosition. Screen tests and camera focus use this value, while
	/// transform.position may be moved to the screen edge.
	/// </summary>
	public UnityEngine.Vector3 CurrentPosition { get; private set; }
	
	public UnityEngine.Vector3 CameraFocusPosition { get; set; }

	public bool IsRefresh { get; set; }
	
	private bool isGettingFocus;
	private float focusTime;
	/// <summary>
	/// Seconds a camera focus pan takes; TickCamFocus uses it as the divisor for the lerp factor.
	/// </summary>
	private float focusDuration = 1;
	
	private Rect screenRect;
	/// <summary>
	/// Per-side inset of the visible area in world units, set by SetBorder from the clickable
	/// collider's size.
	/// </summary>
	private Vector2 screenOffset;
	private static readonly Vector3 defaultScale = Vector3.one;
	private static readonly Vector3 offScreenPortraitScale = new Vector3(0.2f, 0.2f, 1f);
	private static readonly Vector3 offScreenLandscapeScale = new Vector3(0.3f, 0.3f, 1f);
	private Vector3 offScreenScale;
	
	// ########## PRE #############
	private FluidUIPanel fluidUiPanel;
	
	// ########## EVENT #############

	public UIButton urnButton;
	public UIButton preEventButton;
	public UITextMeshShadow textTotalInbox;

	public GameObject preEventGroup;
	public GameObject preEventBubbleVisual;
	public GameObject eventGroup;
	public GameObject[] urnFx;

	private bool preEvent;

	// CandyEvent
	public UITextMeshShadow textDayLeft;
	public UIGraphicNumber graphicTotalCandy;

	private CampaignDto preCampaignDto;
	
	/// <summary>
	/// Pre-event mode: shows the bubble and countdown, hides the urn, and shows the player's candy
	/// tickets as a "+N" total.
	/// </summary>
	public void Initialize(CampaignDto preCampaign, long eventStartTicks)
	{
		preCampaignDto = preCampaign;
		
		eventGroup.SetActive(false);
		preEventGroup.SetActive(true);
		preEventBubbleVisual.SetActive(true);
		
		urnButton.SetActive(false);
		
		preEvent = true;

		RefreshCountdown();

		InventoryDto inventory = Player.Instance.UserState.Dto.Inventory;
		graphicTotalCandy.SetNumber("+" + inventory.CandyTicket);
		
		Vector3 scale = new Vector3(0.25f, 1f, 1f);
		SetBorder(preEventGroup.collider2D, scale);

		btnBorder.AddUniqueEventHandler(this.OnBorderClicked);
		preEventButton.AddUniqueEventHandler(this.OnPreEventButtonClicked);
	}

	/// <summary>
	/// Event mode: the urn and the border both open the urn handler. A successful event reply sets
	/// IsRefresh, so the next Tick updates the inbox badge.
	/// </summary>
	public void Initialize(eAreaId eventAreaId, CampaignDto campaign)
	{
		preEventGroup.SetActive(false);
		preEventBubbleVisual.SetActive(false);
		eventGroup.SetActive(true);

		urnButton.SetActive(true);

		preEvent = false;

		Vector3 scale = new Vector3(0.5f, 1f, 1f);
		SetBorder(urnButton.collider2D, scale);

		urnButton.AddUniqueEventHandler(this.OnMagicalUrnButtonClicked);
		btnBorder.AddUniqueEventHandler(this.OnMagicalUrnButtonClicked);

		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT);

		Connection.Instance.Server.GetEventMain(CandyEventManager.Instance.areaId, eCampaignId.CANDY_EVENT, delegate(Response res) {
			EventResponseDto eventResult = res.Object as EventResponseDto;
			GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT);

			if (eventResult.status == OperationStatus.Success)
			{
				CandyEventManager.Instance.TotalMessages = eventResult.TotalInboxMessage;
				IsRefresh = true;
			}
		}, delegate(ErrorResponse error) {
			GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT);
			return false;
		}, true);
	}
	
	void SetBorder(Collider2D col2d, Vector3 scale)
	{
		// Each call subscribes OnOrientationChanged and applies the orientation currently loaded.
		fluidUiPanel = WorldHud.Instance.GetComponentInChildren<FluidUIPanel>();
		fluidUiPanel.OrientationChangedEvent += OnOrientationChanged;
		OnOrientationChanged(fluidUiPanel.loadedOrientation);
		
		transform.localScale = defaultScale;
		// The object is activated while the collider bounds are read, then deactivated again.
		gameObject.SetActive(true);

		screenOffset = new Vector2();
		// The inset is 1.5 times the scaled collider size. For example, a collider 2 units wide
		// with scale.x 0.25 gives an x inset of 0.75.
		screenOffset.x = col2d.bounds.size.x * scale.x * 1.5f;
		screenOffset.y = col2d.bounds.size.y * scale.y * 1.5f;
		gameObject.SetActive(false);
		
		border.color = GameConfig.Instance.elementColors[4];
	}
	
	void OnOrientationChanged(DeviceOrientation orientation)
	{
		// Only LandscapeLeft and Portrait change the off-screen scale; any other orientation keeps
		// the previous value.
		switch (orientation)
		{
		case DeviceOrientation.LandscapeLeft:
			offScreenScale = offScreenLandscapeScale;
			break;
		case DeviceOrientation.Portrait:
			offScreenScale = offScreenPortraitScale;
			break;
		}
		
		// An already shrunk, off-screen marker picks up the new scale at once.
		if (!WithinScreenWidth(CurrentPosition.x))
			transform.localScale = offScreenScale;
	}
	
	public void SetPosition(UnityEngine.Vector3 pos)
	{
		// The current z is kept, so only x and y come from pos.
		pos.z = transform.position.z;
		transform.position = pos;
		CurrentPosition = pos;
	}

	public void ShowEventLeaderboardResult()
	{
		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE);
		
		var leaderboard = new List<GetLeaderboards.Params>();
		leaderboard.Add(new GetLeaderboards.Params { Type = eRankingId.GRK_CANDY_FRIEND, ResultOnly = true });
		leaderboard.Add(new GetLeaderboards.Params { Type = eRankingId.GRK_CANDY_WORLD, ResultOnly = true });
		
		// Both candy leaderboards are requested in one call with ResultOnly set.
		Connection.Instance.Server.GetLeaderboards(leaderboard, new TelreVo.Net.ResponseCallback(delegate (Response response) {
			GetLeaderboardsResponseDto res = (GetLeaderboardsResponseDto)response.Object;
			if(res == null || res.Status != OperationStatus.Success)
			{
				GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT);
				return; // do nothing
			}
			
			if(res.Summary != null)
			{
				Player.Instance.UserState.Summary = res.Summary;
			}
			
			GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT);
			
			List<GetLeaderboardResponseDto> leaderboardResultList = res.ResponseList;
			int count = 0;
			
			for(int i = 0; i < leaderboardResultList.Count; ++i)
			{
				GetLeaderboardResponseDto leaderboardResult = leaderboardResultList[i];
				
				// A result's show flag is cleared before its popup opens, and a popup opens only
				// if the player's own entry is found. The continue below also skips the world
				// check for this result, which cannot match a friend-type result anyway.
				if(leaderboardResult.Leaderboard.Type == eRankingId.GRK_CANDY_FRIEND && leaderboardResult.ShowCandyFriendRankingResult == true)
				{
					leaderboardResult.ShowCandyFriendRankingResult = false;
					
					LeaderboardDto.Entry rankInfo = leaderboardResult.Leaderboard.Entries.Find(delegate (LeaderboardDto.Entry e) {
						return e.PlayerId == leaderboardResult.Summary.PlayerId;
					});
					
					if(rankInfo == null)
					{
						continue;
					}
					
					++count;
					GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_EVENT_RANK_RESULT_POPUP, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, delegate (UIPanel panel) {
						UIEventRankResultPopup newPopup = panel as UIEventRankResultPopup;
						newPopup.Initialize(rankInfo.Rank, leaderboardResult.Leaderboard.Type);
					});
				}

				if(leaderboardResult.Leaderboard.Type == eRankingId.GRK_CANDY_WORLD && leaderboardResult.ShowCandyWorldRankingResult == true)
				{
					leaderboardResult.ShowCandyWorldRankingResult = false;
					
					LeaderboardDto.Entry rankInfo = leaderboardResult.Leaderboard.Entries.Find(delegate (LeaderboardDto.Entry e) {
						return e.PlayerId == leaderboardResult.Summary.PlayerId;
					});
					
					if(rankInfo == null)
					{
						continue;
					}
					
					++count;
					GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_EVENT_RANK_RESULT_POPUP, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, delegate (UIPanel panel) {
						UIEventRankResultPopup newPopup = panel as UIEventRankResultPopup;
						newPopup.Initialize(rankInfo.Rank, leaderboardResult.Leaderboard.Type);
					});
				}
			}

			// count is the number of rank popups opened. If none opened, a single popup with rank
			// 0 and eRankingId.NULL is shown instead.
			if(count == 0)
			{
				GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_EVENT_RANK_RESULT_POPUP, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, delegate (UIPanel panel) {
					UIEventRankResultPopup newPopup = panel as UIEventRankResultPopup;
					newPopup.Initialize(0, eRankingId.NULL);
				});
			}
		}), delegate (ErrorResponse error) {
			return false;
		});
	}

	public void Tick(float dt)
	{
		TickCamFocus(dt);
		RefreshCountdown();
		RefreshTotal();
	}
	
	void LateUpdate()
	{
		TickUpdateOffScreenPosition(Time.deltaTime);
	}
	
	/// <summary>
	/// The badge is redrawn only when IsRefresh is set, and the flag is then cleared, so one
	/// refresh request updates it once.
	/// </summary>
	void RefreshTotal()
	{
		if (IsRefresh)
		{
			IsRefresh = false;
			textTotalInbox.SetActive(CandyEventManager.Instance.TotalMessages > 0);
			if(CandyEventManager.Instance.TotalMessages > 0)
			{
				textTotalInbox.SetText(CandyEventManager.Instance.TotalMessages.ToString());
			}
		}
	}

	/// <summary>
	/// Runs only before the event starts and while the marker is on screen.
	/// </summary>
	void RefreshCountdown()
	{	
		if(CandyEventManager.Instance.isPreCandyEvent == false)
		{
			return;
		}

		if(WithinScreenWidth(CurrentPosition.x) == false)
		{
			return;
		}

		TimeSpan timeLeft = TimeSpan.FromTicks(CandyEventManager.Instance.CandyEventStartTicks - WorldClock.Instance.Ticks);
		Localization loc = GameData.Instance.Localization;
		
		string leftStr = string.Empty;
		// Example: 2 days 4 hours shows "2" plus the day label, and 5 hours 30 minutes shows "5"
		// hours then "30" minutes. 0 hours shows minutes only, clamped at 0 once the start time
		// passes, and 3 hours 0 minutes shows hours only.
		if(timeLeft.Days > 0)
		{
			leftStr = string.Format("{0}{1}", timeLeft.Days, loc.Get(eLocalizationId.UI_TIME_DAY));
		}
		else if(timeLeft.Hours == 0)
		{
			int leftMinutes = timeLeft.Minutes;
			if(leftMinutes < 0) { leftMinutes = 0; }
			leftStr = string.Format("{0}{1}", leftMinutes, loc.Get(eLocalizationId.UI_TIME_MINUTES));
		}
		else if(timeLeft.Minutes > 0)
		{
			leftStr = string.Format("{0}{1} {2}{3}", timeLeft.Hours, loc.Get(eLocalizationId.UI_TIME_HOURS), timeLeft.Minutes, loc.Get(eLocalizationId.UI_TIME_MINUTES));
		}
		else
		{
			leftStr = string.Format("{0}{1}", timeLeft.Hours, loc.Get(eLocalizationId.UI_TIME_HOURS));
		}
		
		textDayLeft.SetText(leftStr);
	}
	
	/// <summary>
	/// Each frame lerps from the camera's current position toward CurrentPosition by focusTime /
	/// focusDuration, so the start point moves as the camera moves. Once the factor reaches 1, the
	/// camera is snapped to the exact target and focusing stops. Example: with dt 0.25, the factors
	/// are 0.25, 0.5, 0.75, then 1, which snaps.
	/// </summary>
	void TickCamFocus(float dt)
	{
		if (!isGettingFocus)
			return;
		
		focusTime += dt;
		
		World.Instance.MoveTo(Vector2.Lerp(World.Instance.worldCamera.transform.position, CurrentPosition, focusTime / focusDuration));
		
		if (focusTime >= focusDuration)
		{
			isGettingFocus = false;
			World.Instance.MoveTo(CurrentPosition);
		}
	}
	
	void TickUpdateOffScreenPosition(float dt)
	{
		UpdateScreenRect();
		
		// Back on screen: a shrunk marker, one with x scale below 1, is restored to its home
		// position and full scale with the border hidden. Event mode also resets the event group's
		// offset and scale and turns the urn effects back on.
		if (WithinScreenWidth(CurrentPosition.x))
		{
			if (transform.localScale.x < defaultScale.x)
			{
				border.gameObject.SetActive(false);
				transform.position = CurrentPosition;
				transform.localScale = defaultScale;
				
				if(preEvent)
				{
					preEventGroup.SetActive(true);
				}
				else
				{
					eventGroup.transform.localPosition = Vector3.forward * 10;
					eventGroup.transform.localScale = Vector3.one;

					foreach(GameObject urn in urnFx)
					{
						urn.SetActive(true);
					}
				}
			}
			return;
		}
		
		// While any GUI panel is open, the off-screen marker is left where it is.
		if (GuiManager.Instance.HasPanelOpen())
			return;
		
		var pos = transform.position;
		
		// Runs only on the first frame off screen, while the border is still hidden. z drops by 50
		// and wraps back to -50 once it reaches -100: for example, z 0 becomes -50, and z -50
		// becomes -100, which resets to -50.
		if (!border.gameObject.activeSelf)
		{
			border.gameObject.SetActive(true);
			
			pos.z -= 50f;
			if (pos.z <= -100f) 
				pos.z = -50f;
			
			transform.localScale = offScreenScale;

			if(preEvent)
			{
				preEventGroup.SetActive(false);
			}
			else
			{
				eventGroup.transform.localPosition = Vector3.forward * (-10);
				eventGroup.transform.localScale = new Vector3(3.333f, 3.333f, 1f);

				foreach(GameObject urn in urnFx)
				{
					urn.SetActive(false);
				}
			}
		}
		
		// The anchor is the screen center moved down 100 pixels, then converted to world space.
		Vector3 center = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
		center.y -= 100;
		center = World.Instance.worldCamera.ScreenToWorldPoint(center);
		
		float dx = CurrentPosition.x - center.x;
		float dy = CurrentPosition.y - center.y;
		// x is pinned to the inset edge on the side of CurrentPosition, and y follows the line
		// from the anchor by similar triangles. Example: anchor (0,0), home (20,5) and xMax 8 give
		// xtarget 8 and ytarget 8 * 5 / 20 = 2, so the marker sits at (8,2). Only x is bounded
		// here; y is not clamped.
		float xtarget = (dx > 0 ? screenRect.xMax : screenRect.xMin) - center.x;
		float ytarget = xtarget * dy / dx;
		
		pos.x = center.x + xtarget;
		pos.y = center.y + ytarget;
		
		transform.position = pos;
		
		// since the border is 3d sprite
		// it does not get mirrored like the rest of the object
		// so we need to force its width
		
		if (dx > 0 && border.width < 0
		    || dx < 0 && border.width > 0)
		{
			var borderWidth = -border.width;
			border.width = borderWidth;
			border2.width = borderWidth;
		}
		
		border.transform.localScale = Vector3.one;
	}

	/// <summary>
	/// Off screen, a tap only starts the camera pan. On screen, it opens the event panel while the
	/// event runs, or shows the rank results once it has ended.
	/// </summary>
	void OnMagicalUrnButtonClicked(UIButton src)
	{
		if (!WithinScreenWidth(CurrentPosition.x))
		{
			isGettingFocus = true;
			focusTime = 0;
		}
		else
		{
			if(CandyEventManager.Instance.HasCandyEventEnded() == false)
			{
				GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_EVENT_MAIN, eGUI_Control.GUI_NORMAL, delegate(UIPanel p) {
					UIEventMain panel = p as UIEventMain;
					panel.Initialize(CandyEventManager.Instance.areaId);
				});
			}
			else
			{
				ShowEventLeaderboardResult();
			}
		}
	}
	
	void OnPreEventButtonClicked(UIButton src)
	{
		if (!WithinScreenWidth(CurrentPosition.x))
		{
			isGettingFocus = true;
			focusTime = 0;
		}
		else
		{
			CampaignManager.instance.PopUpCampaign(preCampaignDto);
		}
	}
	
	/// <summary>
	/// The pre-event border always starts the pan, whether or not the marker is on screen.
	/// </summary>
	void OnBorderClicked(UIButton src)
	{
		isGettingFocus = true;
		focusTime = 0;
	}
	
	/// <summary>
	/// Converts the screen corners to world space and insets each side by screenOffset. The y
	/// bounds are stored but WithinScreenWidth tests only x.
	/// </summary>
	void UpdateScreenRect()
	{
		var screen0 = new Vector3(0, 0, 0);
		var screen1 = new Vector3(Screen.width, Screen.height, 0);
		screen0 = World.Instance.worldCamera.ScreenToWorldPoint(screen0);
		screen1 = World.Instance.worldCamera.ScreenToWorldPoint(screen1);
		
		screenRect.xMin = screen0.x + screenOffset.x;
		screenRect.yMin = screen0.y + screenOffset.y;
		screenRect.xMax = screen1.x - screenOffset.x;
		screenRect.yMax = screen1.y - screenOffset.y;
	}
	
	bool WithinScreenWidth(float x)
	{
		if (x < screenRect.xMin || x > screenRect.xMax)
		{
			return false;
		}
		return true;
	}
	
}

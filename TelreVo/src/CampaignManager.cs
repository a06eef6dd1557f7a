using System;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Net;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;

/// <summary>
/// Holds the campaigns the server sent and shows the ongoing ones, one popup after another.
/// The wait screen shown while the list loads closes when it arrives; CampaignLoaded fires then,
/// CampaignNone when there was nothing to show, and
/// CampaignComplete when the showing is over (after CampaignNone too).
/// </summary>
public class CampaignManager
{
	private static CampaignManager _instance;

	public static CampaignManager instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new CampaignManager();
			}
			return _instance;
		}
	}

	public event VoidEventHandler CampaignLoaded;
	public event VoidEventHandler CampaignComplete;
	public event VoidEventHandler CampaignNone;

	/// <summary>
	/// True once the ongoing campaigns were shown in this session.
	/// </summary>
	public bool Shown { get; private set; }

	private List<CampaignDto> campaigns = new List<CampaignDto>();
	private Queue<CampaignDto> toShow = new Queue<CampaignDto>();

	private static DateTime Now
	{
		get { return WorldClock.Instance != null ? WorldClock.Instance.Now : DateTime.UtcNow; }
	}

	public List<CampaignDto> GetActiveCampaigns()
	{
		DateTime now = Now;
		return campaigns.FindAll(c => CampaignHelper.IsCampaignActive(c, now));
	}

	public CampaignDto GetCampaign(eCampaignId id)
	{
		return GetActiveCampaigns().Find(c => c.CampaignId == id);
	}

	public bool HasCampaign(eCampaignId id)
	{
		return GetCampaign(id) != null;
	}

	/// <summary>
	/// The beginner sale is offered until the player's first purchase under it, which the player's
	/// CampaignParam records.
	/// </summary>
	public bool HasBeginnerCampaign(PlayerDto player)
	{
		Dictionary<string, object> param = player.CampaignParam as Dictionary<string, object>;
		return HasCampaign(eCampaignId.BEGINNER_SALE) && (param == null || !param.ContainsKey(eCampaignId.BEGINNER_SALE.ToString()));
	}

	/// <summary>
	/// Shows the ongoing campaigns the player didn't ask to hide, once a session.
	/// </summary>
	public void ShowOngoingCampaignOnce()
	{
		if (Shown)
		{
			Fire(CampaignComplete);
			return;
		}
		Shown = true;
		LoadAndShow(false);
	}

	/// <summary>
	/// Shows every ongoing campaign, the hidden ones too.
	/// </summary>
	public void ShowOngoingCampaignForce()
	{
		LoadAndShow(true);
	}

	public void PopUpCampaign(CampaignDto campaign)
	{
		toShow.Clear();
		toShow.Enqueue(campaign);
		ShowNext();
	}

	private void LoadAndShow(bool force)
	{
		Connection.Instance.Server.GetCampaigns(delegate(Response response)
		{
			GetCampaignResponseDto dto = response.Object as GetCampaignResponseDto;
			campaigns = dto != null && dto.Campaigns != null ? dto.Campaigns : new List<CampaignDto>();
			if (GuiManager.Instance != null)
				GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
			Fire(CampaignLoaded);

			toShow.Clear();
			foreach (CampaignDto campaign in GetActiveCampaigns())
			{
				if (!string.IsNullOrEmpty(campaign.BannerUri) && (force || !IsIgnored(campaign)))
				{
					toShow.Enqueue(campaign);
				}
			}
			if (toShow.Count == 0)
			{
				Fire(CampaignNone);
				Fire(CampaignComplete);
				return;
			}
			ShowNext();
		});
	}

	private void ShowNext()
	{
		if (toShow.Count == 0)
		{
			Fire(CampaignComplete);
			return;
		}
		CampaignDto campaign = toShow.Dequeue();
		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_CAMPAIGN, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, delegate(UIPanel panel)
		{
			UICampaign popup = (UICampaign)panel;
			popup.CampaignDto = campaign;
			popup.SetIgnore(IsIgnored(campaign));
			popup.Title.SetText(campaign.BannerMsg);
			popup.CampaignContainer.LoadBanner(campaign.BannerUri);
			UIPanel.PanelEventHandler onPopped = null;
			onPopped = delegate
			{
				popup.evOnPopped -= onPopped;
				ShowNext();
			};
			popup.evOnPopped += onPopped;
		});
	}

	/// <summary>
	/// UICampaign keeps, per campaign hash, the time "don't show again" was checked (MinValue once
	/// unchecked).
	/// </summary>
	private static bool IsIgnored(CampaignDto campaign)
	{
		Dictionary<string, string> ignored = PlayerPreference.GetHash(PlayerPreference.ePreferences.ignoreCampaign);
		string when;
		if (ignored == null || !ignored.TryGetValue(CampaignHelper.CampaignHash(campaign), out when))
		{
			return false;
		}
		DateTime date;
		return DateTime.TryParse(when, out date) && date != DateTime.MinValue;
	}

	private static void Fire(VoidEventHandler handler)
	{
		if (handler != null)
		{
			handler();
		}
	}
}

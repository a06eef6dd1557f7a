/*
 * Holds the state of the candy event campaign and drives the urn widget that shows it. The
 * singleton is created on first access. Initialize checks the pre-event campaign first: if that
 * campaign has a start date, it shows the urn as a countdown and stops there. Otherwise it reads
 * the candy event campaign's area, multiplier characters, event id, drop probability and end time.
 * HasCandyEventEnded compares the world clock and the player's ranking end date with that end
 * time, and ShowEventLeaderboardResult, HideUrn and Tick act on the urn accordingly.
 */
using System;
using TelreVo.Extensions;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;
using UnityEngine;

public class CandyEventManager
{
    private static CandyEventManager _Instance = null;
    public static CandyEventManager Instance
    {
        get
        {
            if (_Instance == null)
            {
                CandyEventManager.CreateInstance();
            }
            return _Instance;
        }
    }

    public static void CreateInstance()
    {
        if (_Instance == null)
        {
            _Instance = new CandyEventManager();
            _Instance.isPreCandyEvent = false;
        }
    }

    public eAreaId areaId { get; private set; }
    public int[] MultiplierCharacter { get; private set; }
    public string GameEventId { get; private set; }
    public long CandyEventStartTicks { get; private set; }
    public long CandyEventEndTicks { get; private set; }
    public DateTime CandyEventEndDate { get; private set; }

    public bool isPreCandyEvent { get; private set; }

	public int CandyDropProbability { get; private set; }

    public int TotalMessages { get; set;}
    
    public UIEventPot MagicalUrn;
    /// <summary>
    /// Gates Tick. It is set when Initialize shows the urn for either campaign and cleared when the
    /// leaderboard result is shown or the urn is hidden.
    /// </summary>
    private bool isUrnActive = false;

    public void Initialize(UIEventPot pot)
    {
        MagicalUrn = pot;
        // The urn starts hidden and is shown only by one of the campaign branches below.
        if (MagicalUrn != null)
            MagicalUrn.gameObject.SetActive(false);

        //for now always look at the coming waypoint event to get start state
        var campaignDto = CampaignManager.instance.GetCampaign(eCampaignId.PRE_CANDY_EVENT);
        if (campaignDto != null)
        {
            var startDateTimeString = CampaignHelper.GetCampaignParamString(campaignDto, "eventStartDate");
            // An empty start date falls through to the candy event campaign check.
            if (startDateTimeString != string.Empty)
            {
                var ticks = startDateTimeString.FromIso8601String().Ticks;

                isPreCandyEvent = true;
                CandyEventStartTicks = ticks;
                if (MagicalUrn != null)
                {
                    MagicalUrn.SetPosition(new Vector3(650, -770, 0)); 
                    MagicalUrn.Initialize(campaignDto, ticks);
                    MagicalUrn.gameObject.SetActive(true);
                }

                isUrnActive = true;

                // Returning here means this call does not read the candy event campaign while the
                // pre-event campaign has a start date, so areaId, the end time and the other event
                // values are not set.
                return;
            }
        }

        campaignDto = CampaignManager.instance.GetCampaign(eCampaignId.CANDY_EVENT);

        if (campaignDto != null)
        {
            //here is candy event campaign
            areaId = CampaignHelper.GetCampaignAreaId(campaignDto);
            // A campaign with no area id leaves the urn hidden and the event values unset.
            if (areaId != eAreaId.NULL)
            {
                isPreCandyEvent = false;
                MultiplierCharacter = CampaignHelper.GetCampaignMultiplierCharacter(campaignDto);
                GameEventId = CampaignHelper.GetCampaignParamString(campaignDto, "gameEventId");
                // The game definition value is passed as the default for when the campaign does
                // not supply this parameter.
                CandyDropProbability = CampaignHelper.GetCampaignParam(campaignDto, "DEF_CANDY_DROP_PROBABILITY", (int)GameDefinitions.DEF_CANDY_DROP_PROBABILITY);
                CandyEventEndTicks = campaignDto.EndDate.FromIso8601String().Ticks;
                CandyEventEndDate = campaignDto.EndDate.FromIso8601String();

                if (MagicalUrn != null)
                {
                    MagicalUrn.SetPosition(new Vector3(468, -990, 0));
                    MagicalUrn.Initialize(areaId, campaignDto);
                    MagicalUrn.gameObject.SetActive(true);
                }
                isUrnActive = true;
            }
        }
    }

    public bool HasCandyEventEnded()
    {
        var summary = Player.Instance.UserState.Summary;
        // The event counts as ended when the clock is past the event end. It also counts as ended
        // when the player has a ranking end date that differs from ClaimCandyWorldRewardStatsId
        // and falls before this event's end.
        if (WorldClock.Instance.Ticks > CandyEventEndTicks ||
            (summary.CandyRankingEndDate != null && summary.CandyRankingEndDate != summary.ClaimCandyWorldRewardStatsId && summary.CandyRankingEndDate.FromIso8601String().Ticks < CandyEventEndTicks))
        {
            return true;
        }

        return false;
    }

    public void ShowEventLeaderboardResult()
    {
        // Ticking stops only when the event has ended and the leaderboard result is handed to the
        // urn.
        if (MagicalUrn != null && HasCandyEventEnded())
        {
            isUrnActive = false;
            MagicalUrn.ShowEventLeaderboardResult();
        }
    }
    
    public void HideUrn()
    {
        if (MagicalUrn != null)
        {
            // The urn is hidden only while it is visible and the clock is past the stored end
            // time.
            if (MagicalUrn.gameObject.activeSelf && WorldClock.Instance.Ticks > CandyEventEndTicks)
            {
                isUrnActive = false;
                MagicalUrn.gameObject.SetActive(false);
            }
        }   
    }
    
    public void Tick(float dt)
    {
        if (isUrnActive)
        {
            MagicalUrn.Tick(dt);
        }
    }
    
    public void Refresh()
    {
        if (MagicalUrn != null)
        {
            MagicalUrn.IsRefresh = true;
        }
    }
}

/*
 * Base for leaderboard panels: it keeps the latest leaderboard response in Dto, copies that
 * response's player summary into the player's user state, refreshes the world HUD when the
 * response is a final result, and shows a countdown to the next reset. The countdown is redrawn on
 * push, on each UI update and after every handled response.
 */
using System;
using UnityEngine;
using TelreVo;
using TelreVo.Extensions;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;

public class UILeaderboard : UIPanel
{
    public GameObject timeGroup;
    public UITextMeshShadow resetTime;

    protected GetLeaderboardResponseDto Dto { get; set; }

    public virtual void Initialize(GetLeaderboardResponseDto dto = null)
    {
        Dto = dto;
        isEnableUpdateUICallBack = true;
    }

    public override void OnPushed()
    {
        base.OnPushed();
        UpdateTimeLeft();
    }

    public override void OnUIUpdate()
    {
        base.OnUIUpdate();

        UpdateTimeLeft();
    }

    public virtual void OnListMove()
    {
    }

    protected virtual void HandleResponse(GetLeaderboardResponseDto dto)
    {
        Dto = dto;

        if (dto != null && dto.Summary != null)
        {
            Player.Instance.UserState.Summary = dto.Summary;
        }

        if (dto != null && dto.IsResult)
            WorldHud.Refresh();

        UpdateTimeLeft();
    }

    protected void UpdateTimeLeft()
    {
        // With no response or a failed status, the countdown group is hidden and no date is
        // parsed.
        if (Dto == null || Dto.Status != OperationStatus.Success) {
            timeGroup.SetActive(false);
            return;
        }

        DateTime nextResetDate = Dto.Leaderboard.NextResetDate.FromIso8601String();
        DateTime now = new DateTime(WorldClock.Instance.Ticks, DateTimeKind.Utc);
        // Clamping to the current clock keeps the shown span at zero instead of negative once the
        // reset time has passed.
        if (nextResetDate < now) {
            nextResetDate = now;
        }

        // Result responses hide the countdown group, though the text is still written.
        timeGroup.SetActive(!Dto.IsResult);
        resetTime.SetText(StringUtils.FormatTimeString(nextResetDate - new DateTime(WorldClock.Instance.Ticks, DateTimeKind.Utc), string.Empty, true)); 
    }
}

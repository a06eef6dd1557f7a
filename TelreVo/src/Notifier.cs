/*
 * Schedules Android local notifications and keeps an in-game list of the pending ones, all in
 * static state shared by every caller. RefreshAllLocalNotifications cancels everything, then
 * schedules a daily-login reminder and, while a refill is still pending, a refill reminder. Each
 * reminder goes through ScheduleLocalNotification, which posts to the device and records the
 * entry. Update is meant to be called repeatedly: it runs the deferred refresh requested by
 * Refresh once, then prunes entries whose trigger time has passed. The maintenance method instead
 * shows a one-time message box, remembered in player preferences.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

public class Notifier
{
    /// <summary>
    /// False only between a Refresh call and the next Update, which sets it back to true and reruns
    /// the local additions once.
    /// </summary>
    static bool isUpdated = true;

    /// <summary>
    /// Entries scheduled since the last Clear whose trigger time may still be ahead; expired ones
    /// are pruned by UpdateInGameNotifications.
    /// </summary>
    static List<Notification> notifications = new List<Notification>();

    public static void Update()
    {
        RefreshNotifications();

        UpdateInGameNotifications();
    }

    public static void Clear()
    {
        // Cancels device notifications as well as the in-memory list, so callers that reschedule
        // start from nothing.
        AndroidNative.CancelAllNotifications();
        notifications.Clear();
    }

    public static void Refresh()
    {
        isUpdated = false;
    }

    private static void ScheduleLocalNotification(long triggerTicks, long ticksNow, string text, string action, string title, bool inGameOnly = false)
    {
        // A trigger at or before now is dropped entirely, neither posted to the device nor
        // tracked.
        if (triggerTicks <= ticksNow)
        {
            return;
        }
        // Delay in whole seconds, truncated: a trigger 90.7 seconds ahead gives 90.
        int time = (int)(TimeSpan.FromTicks(triggerTicks - ticksNow).TotalSeconds);
        // With inGameOnly set, the device notification is skipped but the entry is still added to
        // the list.
        if (!inGameOnly)
        {
            AndroidNative.ShowNotification(time, text, action, title);
        }

        notifications.Add(new Notification(triggerTicks, text, action));
    }

    /// <summary>
    /// Adds miscellaneous notifications (no DTO available) i.e. flat time-based ones
    /// </summary>
    private static void AddLocalNotifications()
    {
    }


    public static void RefreshAllLocalNotifications(PlayerDto dto)
    {
        // Clearing first keeps repeated calls from stacking duplicate notifications.
        Clear();

        // silently schedule all local notifications
        AddDailyLoginNotification();
        {
            // if refills are on, post in-game notifications...
            var refillTicks = dto.Inventory.ElixirRefillTicks;
            // The remaining time is measured on WorldClock and later added to UtcNow. If the two
            // tick values are equal the delta is 0, the trigger equals now, and
            // ScheduleLocalNotification drops it.
            if (WorldClock.Instance.Ticks <= refillTicks)
            {
                AddSodaRefillMaxNotification(refillTicks - WorldClock.Instance.Ticks);
            }
        }
    }

    public static void AddSodaRefillMaxNotification(long ticksLeftToMax)
    {
        var now = DateTime.UtcNow.Ticks;
        var gameData = GameData.Instance;
        string dailyLoginTitle = gameData.Localization.Get(eLocalizationId.MSG_GEM_REFILL_TIME_OUT);
        string dailyLoginText = gameData.Localization.Get(eLocalizationId.MSG_SODA_REFILL_TIPS);
        ScheduleLocalNotification(now + ticksLeftToMax, now, dailyLoginText, dailyLoginTitle, "PIKO");
    }

    public static void AddDailyLoginNotification()
    {
        var now = DateTime.UtcNow.Ticks;
        // One day is 864,000,000,000 ticks of 100 ns each, so the reminder fires 24 hours after
        // this call.
        var triggerTicks = TimeSpan.FromDays(1f).Ticks;

        var gameData = GameData.Instance;
        string dailyLoginTitle = gameData.Localization.Get(eLocalizationId.MSG_GEM_REFILL_TIME_OUT);
        string dailyLoginText = gameData.Localization.Get(eLocalizationId.MSG_DAILY_LOGIN_TIPS);

        var treasureHint = GetRandomTreasureHintFromClearedStage();
        // The hint is empty when no qualifying stage exists, and then the plain login text is
        // kept.
        if (!string.IsNullOrEmpty(treasureHint))
        {
            dailyLoginText = dailyLoginText + "\n" + treasureHint;
        }

        ScheduleLocalNotification(now + triggerTicks, now, dailyLoginText, dailyLoginTitle, "PIKO");
    }

    private static string GetRandomTreasureHintFromClearedStage()
    {
        var progression = Player.Instance.UserState.Progression;

        var clearedAreaStages = new List<ProgressionStageDto>();
        for (int progressionIndex = 0; progressionIndex < progression.Count; ++progressionIndex)
        {
            var d = progression[progressionIndex];
            for (int unlockedStageIndex = 0; unlockedStageIndex < d.UnlockedStages.Count; ++unlockedStageIndex)
            {
                var s = d.UnlockedStages[unlockedStageIndex];

                // Substring convention
                // AREA stages contain AREA. BONUS stages contain BONUS
                if (!s.Id.ToString().Contains("AREA")) continue;
                if (s.Id.ToString().Contains("BONUS")) continue;

                // Stages with the TreasureChest flag set are skipped, so hints only come from
                // stages where it is false.
                if (s.TreasureChest) continue;

                clearedAreaStages.Add(s);
            }
        }

        if (clearedAreaStages.Count == 0)
        {
            return string.Empty;
        }

        // The int overload of Random.Range excludes the upper bound, so with 3 stages the index is
        // 0, 1 or 2.
        var randomStage = clearedAreaStages[UnityEngine.Random.Range(0, clearedAreaStages.Count)];

        var loc = GameData.Instance.Localization;

        var stageName = loc.Get("MSG_NAME_" + randomStage.Id.ToString());

        var treasureHint = loc.GetTreasureHint(randomStage.Id);

        var randomHintTemplate = loc.Get(eLocalizationId.MSG_RANDOM_HINT);

        // The template receives the stage name as argument 0 and the hint as argument 1.
        randomHintTemplate = string.Format(randomHintTemplate, stageName, treasureHint);

        return  randomHintTemplate;
    }

    public static void AddLocalMaintenanceNotification()
    {
        long maintenanceTicks = Player.Instance.MaintenanceTicks;
        // Zero means no maintenance is announced.
        if (maintenanceTicks == 0L)
        {
            return;
        }
        bool checkForRepeatNotice = PlayerPreference.HasKey(PlayerPreference.ePreferences.maintenanceNoticeTicks);
        if (false != checkForRepeatNotice)
        {
            // The stored value is the ticks as a decimal string, so a match means this exact
            // maintenance time was already shown.
            checkForRepeatNotice = PlayerPreference.Get(PlayerPreference.ePreferences.maintenanceNoticeTicks) == maintenanceTicks.ToString();
        }

        // maintenance data not updated while last time's notice is displayed.
        if (false != checkForRepeatNotice)
        {
            return;
        }

        // update the localstorage record
        PlayerPreference.Set(PlayerPreference.ePreferences.maintenanceNoticeTicks, maintenanceTicks.ToString());
        // IF canceled or already maintained, Do Nothing

        long currentTicks = DateTime.UtcNow.Ticks;
        // The preference is written before this check, so a maintenance time already in the past
        // is remembered too and is not rechecked until the ticks change.
        if (maintenanceTicks < currentTicks)
        {
            return;
        }

        var gameData = GameData.Instance;
        var msgTemplate = gameData.Localization.Get(eLocalizationId.LANG_SERVER_MAINTAINANCE_TIP);

        // IF still in maintenance, show remaining time(ticks) to finish.
        long remainingMaintenanceTicks = maintenanceTicks - currentTicks;
        TimeSpan remainingtimespan = TimeSpan.FromTicks(remainingMaintenanceTicks);
        // The remaining time fills the template's first placeholder.
        msgTemplate = string.Format(msgTemplate, StringUtils.FormatTimeString(remainingtimespan, string.Empty, true));

        // The box keeps the previous panel active and hides the extra info, cancel and close
        // controls, leaving only the notice title and text.
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_MESSAGE_BOX, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, (newPanel) =>
        {
            var messageBox = newPanel as UIMessageBox;
            messageBox.extraInfo.SetActive(false);
            messageBox.title.SetText(gameData.Localization.Get(eLocalizationId.GUI_MESSAGE_BOX_TITLE_NOTICE), UITextIcon.eHintBubble.WHITE_BUBBLE);
            messageBox.text.SetText(msgTemplate, UITextIcon.eHintBubble.WHITE_BUBBLE);
            messageBox.btnCancel.SetActive(false);
            messageBox.btnClose.SetActive(false);
        });
    }

    private static void AddLocalComeBackAndPlayNotification()
    {
    }

    private static void RefreshNotifications()
    {
        if (isUpdated)
        {
            return;
        }

        // The flag is set before the work, so one Refresh yields exactly one run.
        isUpdated = true;

        AddLocalNotifications();
    }

    private static void UpdateInGameNotifications()
    {
        // remove expired notifications

        var now = DateTime.UtcNow.Ticks;

        // Walks backwards so RemoveAt does not shift entries not yet visited.
        for (int i = notifications.Count - 1; i >= 0; --i)
        {
            var n = notifications[i];

            // Entries due exactly now are removed too, matching ScheduleLocalNotification, which
            // never adds them.
            if (n.TriggerTicks <= now)
            {
                notifications.RemoveAt(i);
            }
        }
    }
}

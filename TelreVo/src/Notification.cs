/*
 * Plain data record for one scheduled notification: its trigger time in ticks, display text, and
 * action string.
 */
using System;


public class Notification
{
    public Notification(long triggerTicks, string text, string action)
    {
        TriggerTicks = triggerTicks;
        Text = text;
        Action = action;
    }

    public long TriggerTicks { get; set; }
    public string Text { get; set; }
    public string Action { get; set; }
}

using System;
using System.Collections;
using UnityEngine;
using TelreVo.Game.Shared;

/// <summary>
/// The elixir gauge of the map HUD: one icon per elixir the player can hold, filled up to the
/// amount held, and the time left until the next one regenerates.
/// </summary>
public class UIHudElixirGroup : MonoBehaviour
{
    public UIElixirIcon[] icons;
    public UITextMeshShadow timerText;

    public float flyDuration = 0.5f;

    private float resolveTimer = 0f;

    void Start()
    {
        Refresh();
    }

    void Update()
    {
        // Regeneration is worked out once a second.
        resolveTimer -= Time.deltaTime;
        if (resolveTimer > 0f) return;
        resolveTimer = 1f;

        if (Player.Instance == null || Player.Instance.UserState == null || Player.Instance.UserState.Dto == null)
            return;

        int before = PlayerHelper.GetTotalElixir(Player.Instance.UserState.Dto);
        PlayerHelper.ResolveElixir(Player.Instance.UserState.Dto, WorldClock.Instance.Ticks);
        if (before != PlayerHelper.GetTotalElixir(Player.Instance.UserState.Dto))
            Refresh();
        else
            RefreshTimer();
    }

    public void Refresh(bool animate = false, float delay = 0f)
    {
        if (animate && gameObject.activeInHierarchy)
        {
            StartCoroutine(RefreshDelayed(delay));
            return;
        }

        if (Player.Instance == null || Player.Instance.UserState == null || Player.Instance.UserState.Dto == null)
            return;

        int total = PlayerHelper.GetTotalElixir(Player.Instance.UserState.Dto);
        float coinLevel = Mathf.Clamp01(Player.Instance.UserState.Dto.GoldElixirPercent / 100.0f);
        for (int i = 0; i < icons.Length; ++i)
        {
            if (icons[i] == null) continue;
            if (i < total)
                icons[i].SetFilled(coinLevel);
            else
                icons[i].SetEmpty();
        }
        RefreshTimer();
    }

    IEnumerator RefreshDelayed(float delay)
    {
        if (delay > 0f)
            yield return new WaitForSeconds(delay);
        Refresh();
    }

    /// <summary>
    /// Shows m:ss until the next elixir, or nothing while the gauge is full.
    /// </summary>
    private void RefreshTimer()
    {
        if (timerText == null) return;

        long refill = Player.Instance.UserState.Dto.Inventory.ElixirRefillTicks;
        if (refill == 0)
        {
            timerText.SetText(string.Empty);
            return;
        }
        long block = TimeSpan.FromSeconds(GameDefinitions.DEF_ELIXIR_REGEN_TIMER).Ticks;
        long left = (refill - WorldClock.Instance.Ticks) % block;
        if (left <= 0) left += block;
        TimeSpan span = TimeSpan.FromTicks(left);
        timerText.SetText(string.Format("{0}:{1:00}", (int)span.TotalMinutes, span.Seconds));
    }

    /// <summary>
    /// Spends one elixir; a copy of the last full icon flies to target while the gauge drops. Without
    /// any, the out-of-elixir panel opens.
    /// </summary>
    public IEnumerator ConsumeElixir(Vector3 target)
    {
        int total = PlayerHelper.GetTotalElixir(Player.Instance.UserState.Dto);
        Player.Instance.UserState.ConsumeElixir();

        int idx = Mathf.Min(total, icons.Length) - 1;
        if (idx >= 0 && icons[idx] != null)
        {
            UIElixirIcon fly = Instantiate(icons[idx]) as UIElixirIcon;
            fly.transform.parent = icons[idx].transform.parent;
            fly.transform.position = icons[idx].transform.position;
            fly.transform.localScale = icons[idx].transform.localScale;
            Refresh();
            yield return StartCoroutine(fly.MoveToTarget(target, flyDuration));
            Destroy(fly.gameObject);
        }
        else
        {
            Refresh();
            // Nothing to spend: the player may ask friends for elixir or buy some.
            if (total == 0)
                GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_OUT_OF_ELIXIR);
        }
    }

    /// <summary>
    /// Gives back the elixir spent on a stage that was not started.
    /// </summary>
    public void RefundElixir()
    {
        Player.Instance.UserState.RefundElixir(false);
        Refresh(true, 0f);
    }
}

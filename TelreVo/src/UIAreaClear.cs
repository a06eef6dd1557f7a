/*
 * Shows the area-clear celebration. On show it reports the area as completed to the server behind
 * a wait panel. Whether that call succeeds or fails, it then plays the panel animation and spawns
 * one flag per completed stage of the area. Flags are cloned from a template one at a time, each
 * scaling in on its own coroutine, then slide together to one point and are destroyed.
 * CollectTicket is a separate sequence that flies the ticket to the gacha button and then opens
 * the gacha screen.
 */
using System;
using System.Collections;
using TelreVo.Game.Shared;
using UnityEngine;
using TelreVo;

public class UIAreaClear : UIPanel
{
    public GameObject container;
    public SpriteRenderer flag;
    public float padding;

    public AnimationCurve flagScaleInCurve;
    public AnimationCurve flagCollectCurve;
    public float flagScaleInDuration;
    public float flagShowInterval;
    public float flagCollectDuration;

    public Transform getRibbon;
    public Transform ticket;
    public Transform ticketCollectTarget;
    public GameObject ticketCollectFx;
    public AnimationCurve ticketCollectPosCurveX;
    public AnimationCurve ticketCollectPosCurveY;
    public AnimationCurve ticketCollectScaleCurve;
    public float ticketCollectDuration;

    private int stageCount = 0;
    private Transform[] flags;
    private eAreaId areaId;

    public static void Open(eAreaId areaId)
    {
        // The cast result is used without a check, so the panel registered for GUI_AREA_CLEAR must
        // be a UIAreaClear.
        UIAreaClear ui = GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_AREA_CLEAR
            , eGUI_Control.GUI_PURGE_ALL) as UIAreaClear;
        ui.Initialize(areaId);
    }

    public void Initialize(eAreaId areaId)
    {
        ticketCollectTarget = WorldHud.Instance.btnGacha.transform;
        // Flag count is the number of completed stages this area has in the player's progression,
        // read once here.
        stageCount = PlayerHelper.GetCompletedStagesByArea(areaId, Player.Instance.UserState.Progression).Count;
        this.areaId = areaId;
    }
    
    public override void OnShow()
    {
        SendReward();
    }

    /// <summary>
    /// Both callbacks close the wait panel and start the show, so the celebration runs even when
    /// the call fails; only a successful response overwrites the local monster gacha ticket count
    /// with the server's value.
    /// </summary>
    private void SendReward() 
    {
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE);
        Connection.Instance.Server.AreaCompleted(areaId, response => {
            var argument = response.Object as TelreVo.Game.ServiceModel.Dtos.AreaCompletedResponseDto;
            if (argument != null && argument.status == TelreVo.Game.ServiceModel.Dtos.OperationStatus.Success)
            {
                TelreVo.Game.ServiceModel.Dtos.InventoryDto result = Player.Instance.UserState.Dto.Inventory;
                result.MonsterGachaTicket = argument.monsterGachaTicketCount;
            }
            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL);
            StartShow();
        }, 
        error => {
            GuiManager.Instance.CloseUIPanel( eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL );
            StartShow();
            return false;
        });
    }

    public void TicketAppearAudio()
    {
        AudioUtils.FireCustomEvent("TreasureBoxResult01");
    }

    void StartShow()
    {
        container.SetActive(true);
        AudioUtils.FireCustomEvent("AreaClearStinger");
        animation.Play();

        ShowFlags(stageCount);
    }

    public void ShowFlags(int flagCount)
    {
        // Allocated before the coroutine starts because CollectFlags later walks this array by its
        // full length.
        flags = new Transform[flagCount];
        StartCoroutine(ShowFlagsCR(flagCount));
    }

    public void CollectTicket()
    {
        StartCoroutine(CollectTicketCR());
    }

    IEnumerator CollectTicketCR()
    {
        Vector3 getScale = getRibbon.localScale;
        Vector3 scale = ticket.localScale;
        Vector3 startPos = ticket.position;
        Vector3 endPos = ticketCollectTarget.position;
        // The ticket and the effect stay at the ticket's own depth; only x and y travel.
        endPos.z = startPos.z;

        ticketCollectFx.transform.position = endPos;
        ticketCollectFx.SetActive(false);

        float t = 0;
        while(t<1)
        {
            t += Time.deltaTime / ticketCollectDuration;
            // Adding this frame's step moved t from at most 0.4 to above it, which happens on
            // exactly one frame, so the sound fires once even with uneven frame times.
            if(t > 0.4f && t <= 0.4f + Time.deltaTime / ticketCollectDuration)
                AudioUtils.FireCustomEvent("MapSealBreakTail01");
            // Sampling at t*2 runs the ribbon's curve twice as fast, so it reaches its end at t =
            // 0.5 while the ticket is still moving.
            getRibbon.localScale = getScale * ticketCollectScaleCurve.Evaluate(t*2);
            Vector3 pos = Vector3.forward * startPos.z;
            // The x target is 250 units right of the button while y lands on it; separate curves
            // let x and y progress at different rates.
            pos.x = TelreVo.Math.Utils.Lerp(startPos.x, endPos.x+250, ticketCollectPosCurveX.Evaluate(t)); 
            pos.y = TelreVo.Math.Utils.Lerp(startPos.y, endPos.y, ticketCollectPosCurveY.Evaluate(t)); 
            ticket.position = pos;
            ticket.localScale = scale * ticketCollectScaleCurve.Evaluate(t);
            yield return null;
        }

        ticket.localScale = Vector3.zero;
        ticketCollectFx.SetActive(true);

        // Half-second pause after the effect appears, before panels are closed and the gacha panel
        // is opened.
        for(t = 0; t < 1; t += Time.deltaTime / 0.5f)
        {
            yield return null;
        }

        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL);
        WorldHud.Refresh();

        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_GACHA, eGUI_Control.GUI_NORMAL, delegate(UIPanel panel)
        {
            UIGacha ui = panel as UIGacha;
            if(ui != null)
                ui.ForceHeroMonsterGachaScreen = -1;
        }, 
        "TransitionCircleTeethBg", delegate(UITransition tr)
        {
            UITransitionPackageWithBg ui = tr as UITransitionPackageWithBg;
            if(ui != null)
            {
                ui.gachaBg.Refresh(2);
            }
        });
    }

    IEnumerator ShowFlagsCR(int flagCount)
    {
        // Each slot is the sprite width plus padding on both sides, and startOffset centres the
        // row on x = 0: for 3 flags 100 wide, startOffset = -100 * (1.5 - 0.5) = -100, giving x =
        // -100, 0, 100. With zero flags nothing spawns and CollectFlags runs on an empty array.
        float flagWidth = flag.bounds.size.x + padding * 2;
        float startOffset = -flagWidth * (flagCount / 2.0f - 0.5f);

        float t = 0;
        for (t = 0; t < 1; t += Time.deltaTime / 1.5f)
        {
            yield return null;
        }

        for (int i=0; i < flagCount; i++) {
            // Counts down from 1, so each flag waits flagShowInterval seconds before it appears.
            for (t = 1; t > 0; t -= Time.deltaTime / flagShowInterval)
            {
                yield return null;
            }

            Vector3 pos = new Vector3(startOffset + flagWidth * i, -200, flag.transform.position.z);

            var flagClone = (GameObject.Instantiate(flag.gameObject, pos, 
                Quaternion.identity) as GameObject).transform;
            
            flags[i] = flagClone;
            flagClone.gameObject.SetActive(true);

            StartCoroutine(ScaleFlagIn(flagClone));
        }

        // Started right after the last clone, so that clone's scale-in may still be running during
        // CollectFlags' half-second wait.
        StartCoroutine(CollectFlags());
    }

    /// <summary>
    /// The first sample is one frame's step above 0, and the last may land slightly past 1 because
    /// t is stepped before it is evaluated.
    /// </summary>
    IEnumerator ScaleFlagIn(Transform flagClone)
    {
        AudioUtils.FireCustomEvent("GachaInstallmentBounce");

        float t = 0;
        while (t < 1)
        {
            t += Time.deltaTime / flagScaleInDuration;
            flagClone.localScale = Vector3.one * flagScaleInCurve.Evaluate(t);
            yield return null;
        }
    }

    IEnumerator CollectFlags()
    {
        float t = 0;
        for (t = 0; t < 1; t += Time.deltaTime / 0.5f)
        {
            yield return null;
        }

        // Start positions are snapshotted so each lerp runs from a fixed origin rather than from
        // the already moved position.
        Vector3[] pos = new Vector3[flags.Length];
        for (int i = 0; i < flags.Length; i++)
        {
            pos[i] = flags[i].position;
        }

        Vector3 endPos = new Vector3(0, -200, -1);
        t = 0;
        while (t < 1)
        {
            t += Time.deltaTime / flagCollectDuration;
            // Same crossing test as in CollectTicketCR, so the sound plays once as t passes 0.5.
            if (t > 0.5f && t <= 0.5f + Time.deltaTime / flagCollectDuration)
                AudioUtils.FireCustomEvent("AreaClearFlagGet");

            for (int i = 0; i < flags.Length; i++)
            {
                flags[i].position = TelreVo.Math.Utils.Lerp(pos[i], endPos, flagCollectCurve.Evaluate(t));
            }
            yield return null;
        }

        // Only the clones are destroyed; the template flag is left as it was.
        for (int i = 0; i < flags.Length; i++)
        {
            Destroy(flags[i].gameObject);
        }
    }
}

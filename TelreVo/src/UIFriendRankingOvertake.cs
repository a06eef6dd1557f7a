/*
 * Plays the scene shown when the player passes a friend in the weekly ranking. OnPreShow clones
 * the item template twice: the friend's entry goes above the panel and the player's entry below
 * it. OnShow shows the reward bag when a Reward is set and starts BeginScene. After one second,
 * BeginScene swaps the two entries along opposite curved paths over half a second, then plays
 * fireworks, the title and a bounce. OnClose destroys both clones.
 */
using System.Collections;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Game.ServiceModel;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo.Math;
using UnityEngine;

public class UIFriendRankingOvertake : UIPanel
{
    public RankingUpDto WeeklyRankingUp { get; set; }
    public LeaderboardDto.MilestoneReward Reward { get; set; }

    public GameObject title;
    public GameObject rewardBag;
    public UITextMeshShadow rewardAmount;
    public ParticleSystem fireworkPrefab;
    public ParticleSystem fireworkSidePrefab;

    public UIFriendRankingOvertake_Item itemTemplate;

    public UIButton shareBtn;

    /// <summary>
    /// World offsets from the panel's position for the two entries' starting places.
    /// </summary>
    static readonly Vector3 TopPosOffset = new Vector3(0, 265f, 0);
    static readonly Vector3 BottomPosOffset = new Vector3(0, -200f, 0);

    /// <summary>
    /// Pushes the midpoints of the two paths in opposite x directions, right for the top entry and
    /// left for the bottom one, so the entries pass beside each other.
    /// </summary>
    static readonly Vector3 TopMidPosOffset = new Vector3(100f, 0, 0);
    static readonly Vector3 BottomMidPosOffset = new Vector3(-100f, 0, 0);

    public UIFriendRankingOvertake_Item topItem;
    public UIFriendRankingOvertake_Item bottomItem;

    public Animation bounceAnimation;

    public override void OnPreShow()
    {
        base.OnPreShow();

        Initialize();
    }

    public override void OnShow()
    {
        base.OnShow();

        if (Reward != null)
        {
            rewardBag.SetActive(true);
            rewardAmount.SetText(Reward.Amount.ToString());
        }
        else
        {
            rewardBag.SetActive(false);
        }

        StartCoroutine(BeginScene());
    }

    public override void OnClose()
    {
        base.OnClose();

        Destroy(this.topItem.gameObject);
        Destroy(this.bottomItem.gameObject);
    }

    private UIFriendRankingOvertake_Item CreateItem(Vector3 pos, RankingUpDto.Entry entry)
    {
        // The clone is parented to this panel before Initialize sets its entry and position.
        var item = (UIFriendRankingOvertake_Item)Instantiate(itemTemplate);
        item.transform.SetParent(this.transform);
        item.Initialize(entry, pos);
        
        return item;
    }

    IEnumerator BeginScene()
    {
        yield return new WaitForSeconds(1);
        
        var splines = CreateSplines();

        // The half-second timer drives t from 0 to 1 for both paths and both Lerp calls.
        Timer timer = default(Timer);
        timer.Set(0.5f);

        AudioUtils.FireCustomEvent("BlockLoading");
        while (!timer.IsFinished)
        {
            timer.Update(Time.deltaTime);
            float t = timer.Normalized();
            this.topItem.Position =     Spline.InterpConstantSpeed(splines[0], t);
            this.bottomItem.Position =  Spline.InterpConstantSpeed(splines[1], t);
            this.topItem.Lerp(t);
            this.bottomItem.Lerp(t);

            yield return new WaitForEndOfFrame();
        }

        GameObject firework1 = ObjectPool.Instance.SpawnObject(fireworkSidePrefab.gameObject, Vector3.zero, transform);
        firework1.transform.localPosition = Vector3.zero;

        GameObject firework2 = ObjectPool.Instance.SpawnObject(fireworkPrefab.gameObject, Vector3.zero, transform);
        firework2.transform.localPosition = Vector3.zero;
        AudioUtils.FireCustomEvent("ConfettiBlast");

        this.title.SetActive(true);
        // Sets the end positions explicitly once the timer finishes.
        this.topItem.Position =     Spline.InterpConstantSpeed(splines[0], 1);
        this.bottomItem.Position =  Spline.InterpConstantSpeed(splines[1], 1);
        this.bounceAnimation.Play();
        AudioUtils.FireCustomEvent("Bubble00", 0.5f);
    }

    private void Initialize()
    {
        Vector3 PosTop = transform.position + TopPosOffset;
        Vector3 PosBottom = transform.position + BottomPosOffset;

        // The friend starts on top and the player at the bottom; BeginScene swaps them, so the
        // player ends on top.
        this.topItem = CreateItem(PosTop, WeeklyRankingUp.Friend);
        this.bottomItem = CreateItem(PosBottom, WeeklyRankingUp.Me);

        this.topItem.name = "ItemTop";
        this.bottomItem.name = "ItemBottom";

        var local = GameData.Instance.Localization;

        this.shareBtn.AddUniqueEventHandler(
            Social.CreateShareHandler(
                "http://games.example/",
                local.Get(eLocalizationId.Common_LetsPlayTogether),
                local.GetWithArgs(eLocalizationId.FriendCell_Win_Subtitle, WeeklyRankingUp.Me.Name, WeeklyRankingUp.Friend.Name),
                local.Get(eLocalizationId.Common_Message1),
                Connection.Instance.CdnUrl + "Facebook/FB_Post_RankingUp.png",
                delegate
                {
                    // After sharing, the share button hides, the close button moves to the panel's
                    // x position, and the share reward request is sent.
                    this.shareBtn.SetActive(false);
                    btnClose.SetPosX(this.transform.position.x);

                    Connection.Instance.Server.SendWeeklyRankOvertakeShareReward(null, null);
                }));
        // The share button shows only while the FRIEND_RANKING_EXTRA campaign exists.
        this.shareBtn.SetActive(CampaignManager.instance.GetCampaign(eCampaignId.FRIEND_RANKING_EXTRA) != null);

        AudioUtils.FireCustomEvent("FriendRankingBeat");
    }

    private Spline.Path[] CreateSplines()
    {
        Spline.Path[] paths = new Spline.Path[2];
        paths[0] = new Spline.Path();
        paths[1] = new Spline.Path();

        // Midpoint of the two entries, with the top entry's depth.
        var mid = .5f * (this.topItem.Position + this.bottomItem.Position);
        mid.z = topItem.Position.z;

        paths[0].path = new Vector3[]{
            this.topItem.Position,
            mid + TopMidPosOffset,
            this.bottomItem.Position,
        };

        paths[1].path = new Vector3[] {
            this.bottomItem.Position,
            mid + BottomMidPosOffset,
            this.topItem.Position,
        };

        // Every point of the bottom entry's path is shifted 20 lower in z, so the two entries
        // travel at different depths.
        for (int i = 0; i < paths[1].path.Length; ++i)
        {
            paths[1].path[i].z -= 20;
        }

        return paths;
    }
}

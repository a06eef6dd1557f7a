/*
 * Builds and plays an end-of-stage lineup scene in which the player's block characters charge
 * along a scrolling row of monster icons taken from the stage's monster waves. Init gathers the
 * block, stopper, monster and ranked-friend items into one list, and LineUpItems sorts that list
 * and lays it out left to right. AllowScroll then lets OnUpdate drive the auto scroll, which hits
 * each sorted item in turn as the block reaches it, spawning coins for defeated monsters. Once
 * every item has been passed, EndScrollMovement plays a win or lose ending, an optional enemy
 * revival and level-up sequence, and finally hands control to manual dragging. Coin payouts are
 * split by SetCoinReceived and reported per coin through CoinCollectEvent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

public class UIResult_Lineup : UIBoxCommon {
	private const float playerRankStartClipRandian = -0.8f;
	private const float playerRankEndClipRandian = Mathf.PI;
	private const float playerRankDeltaClipRandian = playerRankEndClipRandian - playerRankStartClipRandian;

    /// <summary>
    /// Set in the inspector, but none of the code in this class reads it.
    /// </summary>
    public Vector2 padding = new Vector2(5f, 5f);
    public bool verticalAligned = false;
 	/// <summary>
 	/// Added to the scroll speed once per frame while auto scrolling, so the speed grows by this
 	/// amount each frame rather than per second.
 	/// </summary>
 	public float autoScrollAccel = 30f;
 	/// <summary>
 	/// Speed cap checked before each acceleration step, so the speed can pass it by up to one
 	/// autoScrollAccel: 2990 becomes 3020.
 	/// </summary>
 	public float autoScrollMaxSpeed = 3000f;

	public UIResult_ParallaxBackground parallaxBg;
	public UIEntity background;

	/// <summary>
	/// Icon of the main character of the player's first lunch box; its parent transform is the
	/// anchor the whole block moves with.
	/// </summary>
	public UICharacterIcon myBlockMain;
	public UICharacterIcon myBlockSub;
	public exAtlas atlas;

	public UIResult_LineupItem[] iconStars;
    public UIResult_LineupItem iconAllClear;
    public UIResult_LineupItem iconTreasure;
    public UIResult_LineupItem iconStarHint;
    public UIResult_LineupItem iconRankedFriend;
    public UITextMeshShadow hintStar;
    public UITextMeshShadow hintTreasure;
	public Transform targetCoin;
	public Transform[] targetStar;
    public Transform targetAllClear;
    public Transform targetTreasure;
    public ex3DSprite shadow;
    public string collectedStarSpriteName;
    public string collectedAllClearSpriteName;
    public string collectedTreasureSpriteName;
    public ex3DSprite enemyLevelUpImage;
    public ex3DSprite stageClearImage;
    public SpriteRenderer rankedFriendSpriteRenderer;
    public UITextMeshShadow rankedFriendName;
    public UITextMeshShadow rankedFriendScore;
    public UITextMeshShadow rankedFriendRank;
    public UITextMeshShadow rankedFriendRankTh;
    public UITextMeshShadow myBlockRank;
    public UITextMeshShadow myBlockRankTh;
    public ParticleSystem nonCollectedVfx;


    /// <summary>
    /// Set in the inspector, but none of the code in this class reads it.
    /// </summary>
    public Transform anchorStartTreasure;
    /// <summary>
    /// Transform of the flag bearer chosen in InitMonsters; the all-clear flag icon starts next to
    /// it.
    /// </summary>
    private Transform anchorStartFlag;

    public ex3DSprite PoleExtra;
    public ex3DSprite PoleExtraShadow;
    public AnimationCurve PoleGrowthCurve;

    /// <summary>
    /// Every lineup item created by Init, in creation order; LineUpItems copies it into
    /// sortedItems, and Refresh destroys everything in it except the ranked-friend icon.
    /// </summary>
    private List<UIResult_LineupItem> items = new List<UIResult_LineupItem>();
    /// <summary>
    /// Layout and hit order of the items; the auto scroll walks it by itemIndex, and its first and
    /// last entries bound manual dragging.
    /// </summary>
    private UIResult_LineupItem[] sortedItems;
    /// <summary>
    /// Index in sortedItems of the next item the block has not yet reached.
    /// </summary>
    private int itemIndex = 0;
    /// <summary>
    /// Set by AllowScroll and cleared by EndScrollMovement; together with allowManualScroll it
    /// decides whether OnUpdate advances the auto scroll.
    /// </summary>
    private bool allowScroll = false;
    /// <summary>
    /// While true, UpdateScrollMovement returns at once, freezing the scroll during a flag-stopper
    /// sequence.
    /// </summary>
    private bool pauseAutoScroll = false;
    /// <summary>
    /// Set at the very end of the ending coroutine; once true, auto scrolling stops and OnDrag
    /// passes drags to the base scroll view.
    /// </summary>
    private bool allowManualScroll = false;
    /// <summary>
    /// Controls how hard the scroll brakes on each hit: the speed drops to autoScrollAccel times
    /// minus this value, so -15 with the defaults.
    /// </summary>
    private float autoScrollDamp = 0.5f;
    private float currentScrollSpeed = 0;
    /// <summary>
    /// Coins paid per coin animation, computed by SetCoinReceived from the total and the number of
    /// dead monsters.
    /// </summary>
    private int coinPerMonster = 0;
    private int coinReceived = 0;
    /// <summary>
    /// Lineup items for monsters that are both dead and collected, kept index-aligned with
    /// monsterDead so the level-up sequence can pair each icon with its monster data.
    /// </summary>
    private List<UIResult_LineupItem> monsterDeadItems = new List<UIResult_LineupItem>();
    /// <summary>
    /// Items for monsters that survived; a non-empty list makes the ending play the lose branch.
    /// </summary>
    private List<UIResult_LineupItem> monsterAliveItems = new List<UIResult_LineupItem>();
    /// <summary>
    /// Extra items that the lose branch swallows into the first surviving monster and spits back
    /// out.
    /// </summary>
    private List<UIResult_LineupItem> collectedItems = new List<UIResult_LineupItem>();
    private List<StageMonster> monsterDead = new List<StageMonster>();
    private Transform myMainBlockShadow;
    private Transform myMainBlockAnchor;
    private Transform mySubBlockAnchor;
    private Transform mySubBlockShadow;
    /// <summary>
    /// Read by MoveCollectionToStartLocation and the revival step; Init resets it to false.
    /// </summary>
    private bool showNewStarStickUnlocked = false;
    /// <summary>
    /// Computed in Init; when true and some monster died, the ending revives and levels up the dead
    /// monsters.
    /// </summary>
    private bool showEnemiesRevival = false;
	/// <summary>
	/// Handle of the star-anchor coroutine, so MonsterLevelupSequence starts that animation only
	/// once.
	/// </summary>
	private Coroutine showStarAnchorAnim;
	/// <summary>
	/// Mid-bosses are drawn at twice the normal icon size and bosses at four times; InitMonsters
	/// also lifts each one by its y scale times 9 units.
	/// </summary>
	private readonly static Vector3 midBossScale = new Vector3(2f, 2f, 1f);
	private readonly static Vector3 bossScale = new Vector3(4f, 4f, 1f);

	/// <summary>
	/// Each value indexes animClips, so the inspector array must list the clips in exactly this
	/// order; None has no clip and makes PlayAnimation do nothing.
	/// </summary>
	private enum AnimClip {
		ChargeStart = 0
	  , ChargeEnd
	  , ChargeLose
      , ChargeWin
      , SubChase
      , SubLose
      , SubWin
      , EnemyKill0
      , EnemyKill1
      , EnemyRevive
      , Idle
      , None
	};

	/// <summary>
	/// Localised rank postfixes picked by GetRankTerm; only these four entries exist, so larger
	/// indices are clamped to the last one.
	/// </summary>
	private static eLocalizationId[] LocSuffixes = new eLocalizationId[] { eLocalizationId.RankingNumPostfix0, eLocalizationId.RankingNumPostfix1, eLocalizationId.RankingNumPostfix2, eLocalizationId.RankingNumPostfix3, };

	public AnimationClip[] animClips;
    /// <summary>
    /// Time since the current charge began; while the ChargeStart clip plays, scrolling waits until
    /// this passes a quarter of the clip's length.
    /// </summary>
    private float myBlockChargeTime = 0;
    /// <summary>
    /// Referenced when the star hint is shown during the revival step; nothing in this class
    /// assigns it.
    /// </summary>
    private UIResult_LineupItem nonCollected;
    /// <summary>
    /// Count of star sticks collected, reset by Init; CoShowStarAnchor uses it to pick which star
    /// slot to pulse.
    /// </summary>
    private int totalCollectedStar = 0;

	/// <summary>
	/// Raised once per coin that finishes its flight, with that coin's share of the received total.
	/// </summary>
	public event CoinCollectedHandler CoinCollectEvent;

	public delegate void CoinCollectedHandler(int coin);

    public override string debugName() { return "UIResult_Lineup"; }


	/// <summary>
	/// Rebuilds the whole lineup from Stage.Current; the steps run in a fixed order because
	/// InitMonsters must pick the flag bearer before LineUpItems can place the flag, and the ranked
	/// friend must be in items before sorting. The resDto argument is not read here.
	/// </summary>
	public void Init(StageClearResponseDto resDto) {
        StageLogic stage = Stage.Current.Logic;
        bool gotTreasure = Stage.Current.GotTreasureBox;
        bool gotFlag = Stage.Current.GotLeaderFlag;
        int maxStarStick = Stage.Current.Logic.MaxStarStickCount;
        int spawnedStarStick = Stage.Current.Logic.SpawnedStarStickCount;
        int collectedStar = Stage.Current.StarStickCount;

        // Reset here so that Refresh, which calls Init again, starts the star count from zero.
        totalCollectedStar = 0;

		InitMyBlock();
		InitMonsters();

        bool isLastWave = false;
        // Takes the last entry of the stage's setups; the current setup counts as the last wave
        // when both objects give the same hash code.
        var lastWave = Stage.Current.Resource.Setups[Stage.Current.Resource.Setups.Count - 1];
        if (lastWave != null) {
            var setupId = Stage.Current.Setup.GetHashCode();
            var waveId = lastWave.GetHashCode();
            if (setupId == waveId) {
                isLastWave = true;
            }
        }

        // Each of these counts as collected if an earlier run already got it or this run picked it
        // up.
        var hasCollectedAllStarInStage = stage.OldProgressionTreasureBox || gotTreasure;
        var hasCollectedFlagInStage = stage.OldProgressionAllclear || gotFlag;
        showNewStarStickUnlocked = false;
        // Revival is shown only when the treasure and the flag are both collected, every available
        // star stick spawned, there are at most three star sticks, and this is not the last wave.
        showEnemiesRevival = hasCollectedAllStarInStage
            && hasCollectedFlagInStage
            && spawnedStarStick == maxStarStick
            && maxStarStick <= 3
            && !isLastWave;

        InitRankedFriend();
		LineUpItems();

        var showHint = true;

        // Passing the negation of showHint sets the treasure hint text but leaves the hint hidden.
        InitTreasureHint(!showHint);

        shadow.gameObject.SetActive(false);

        // Flags the box for the base class's refresh.
        dirty = true;
	}

	/// <summary>
	/// Sets up the player's block from the first lunch box selection, with a shadow under each
	/// character at a fixed local offset below its anchor.
	/// </summary>
	private void InitMyBlock() {
        // The main and sub character ids are looked up in the inventory; a null result skips that
        // character's setup.
        var block = Player.Instance.UserState.Dto.LunchBoxSelection[0];
        var inv = Player.Instance.UserState.Dto.Inventory;
        var hero = InventoryHelper.GetCharacter(inv, block.MainCharacter);
        var helper = InventoryHelper.GetCharacter(inv, block.SubCharacter);

        if (hero != null) {
            myMainBlockAnchor = myBlockMain.transform.parent;
            myBlockMain.Set(hero.Id, hero.Level, hero.SkillLevel, UICharacterIconSetOptions.None, false, false, false);
            // AddShadow parents the shadow to the anchor and positions it; the lines after it then
            // override the scale and position.
            myMainBlockShadow = AddShadow(myMainBlockAnchor, myBlockMain.GetComponent<SpriteRenderer>().sprite.bounds.size).transform;
            myMainBlockShadow.transform.parent = myMainBlockAnchor;
            myMainBlockShadow.transform.localScale = Vector3.one;
            myMainBlockShadow.transform.localPosition = new Vector3(0,-45,1);
        }

        if (helper != null) {
            mySubBlockAnchor = myBlockSub.transform.parent;
			myBlockSub.Set(helper.Id, helper.Level, helper.SkillLevel, UICharacterIconSetOptions.None, false, false, false);
            mySubBlockShadow = AddShadow(mySubBlockAnchor, myBlockSub.GetComponent<SpriteRenderer>().sprite.bounds.size).transform;
            mySubBlockShadow.transform.parent = mySubBlockAnchor;
            mySubBlockShadow.transform.localScale = Vector3.one;
            mySubBlockShadow.transform.localPosition = new Vector3(0, -37,1);
        } else {
            myBlockSub.gameObject.SetActive(false);
        }

		// A Stopper item is added after the block so that the layout has one item ahead of all the
		// monsters.
		InitStopper(UIResult_LineupItem.LineupSeq.Stopper);
	}

	/// <summary>
	/// Clones the item template as an invisible stopper whose size comes from the main character's
	/// sprite, and adds it to items.
	/// </summary>
	private void InitStopper(UIResult_LineupItem.LineupSeq seq) {
		var go = Instantiate(itemObject.gameObject) as GameObject;
		go.transform.parent = background.transform;
		var item = go.GetComponent<UIResult_LineupItem>();

        item.SeqId = seq;
        item.boundingSize = myBlockMain.sprite.sprite.bounds.size;
        // The bounding width becomes minus half the sprite width: a 60-unit sprite gives -30.
        item.boundingSize.x = -item.boundingSize.x / 2;
		item.Target = this.transform;
        // LineUpItems adds OffsetX to this item's spacing, leaving a gap of two character widths
        // before it.
        item.OffsetX = myBlockMain.sprite.sprite.bounds.size.x * 2;

		items.Add(item);
	}

    /// <summary>
    /// Creates one lineup item per monster across all waves, splitting dead-and-collected monsters
    /// from all others, then picks the flag bearer.
    /// </summary>
    private void InitMonsters() {
        UIResult_LineupItem item = null;
        UIResult_LineupItem lastItem = null;
        var waveRes = Stage.Current.MonsterWaves;
        if (waveRes != null) {
            for (int i = 0; i < waveRes.Count; i++) {
                var wave = waveRes[i];
                for (int j = 0; j < wave.Monsters.Count; j++) {
                    var monster = wave.Monsters[j];
                    // Only monsters that are both dead and collected count as defeated; any other
                    // monster goes into the alive list.
                    if (monster.IsDead && monster.IsCollected) {
                        monsterDead.Add(monster);
                        item = CreateItem(monster, UIResult_LineupItem.LineupSeq.DeadMonster);
                        // Each defeated monster pays coins when the block hits it: the item's hit
                        // event starts SpawnCoin.
                        item.OnHitEvent += SpawnCoin;

						if(monster.IsMidBoss) {
							item.transform.localScale = midBossScale;
							// Enlarged icons are lifted by their scale times 9, 18 units for a
							// mid-boss, so their bottom stays near the common ground line.
							item.transform.localPosition += Vector3.up * midBossScale.y * 9;
						} else if(monster.isBoss) {
							item.transform.localScale = bossScale;
							item.transform.localPosition += Vector3.up * bossScale.y * 9;
						}

                        monsterDeadItems.Add(item);
                    } else {
                        lastItem = CreateItem(monster, UIResult_LineupItem.LineupSeq.AliveMonster);
						if(monster.IsMidBoss) {
							lastItem.transform.localScale = midBossScale;
							lastItem.transform.localPosition += Vector3.up * midBossScale.y * 9;
						} else if(monster.isBoss) {
							lastItem.transform.localScale = bossScale;
							lastItem.transform.localPosition += Vector3.up * bossScale.y * 9;
						}

                        monsterAliveItems.Add(lastItem);
                    }
                }
            }
        }
        // The flag bearer is the last surviving monster if any survive; otherwise it is the last
        // defeated one, and a DeadFlagStopper is added so the scroll halts for the flag capture.
        if (lastItem != null) {
            lastItem.SeqId = UIResult_LineupItem.LineupSeq.AliveFlagBearer;
            anchorStartFlag = lastItem.transform;
        } else if (item != null) {
            item.SeqId = UIResult_LineupItem.LineupSeq.DeadFlagBearer;
            anchorStartFlag = item.transform;
            InitStopper(UIResult_LineupItem.LineupSeq.DeadFlagStopper);
        }
        // The template is hidden after cloning; CreateItem activates each clone itself.
        itemObject.SetActive(false);
    }

    private bool IsMidBoss(List<StageMonsterWaveResource> waveRes, int waveId, int monsterSeqId) {
        if (waveRes.Count <= waveId) {
            return false;
        }
        if (waveRes[waveId].Monsters.Count <= monsterSeqId) {
            return false;
        }
        var monsterRes = waveRes[waveId].Monsters[monsterSeqId];
        return !monsterRes.IsBoss && monsterRes.Radius > 0;
    }

    private bool IsBoss(List<StageMonsterWaveResource> waveRes, int waveId, int monsterSeqId) {
        if (waveRes.Count <= waveId) {
            return false;
        }
        if (waveRes[waveId].Monsters.Count <= monsterSeqId) {
            return false;
        }
        var monsterRes = waveRes[waveId].Monsters[monsterSeqId];
        return monsterRes.IsBoss;
    }

    private void InitCollection(UIResult_LineupItem item, bool hasInStage, bool hasUnlocked, bool hasCollectedNow, bool hasCollectBefore = false, string collectedSpriteName = "", Transform target = null, UIResult_LineupItem.ItemType typeId = UIResult_LineupItem.ItemType.Flag) {
        item.SetActive(hasInStage);
        if (!hasInStage) {
            return;
        }
        
        if (typeId == UIResult_LineupItem.ItemType.StarStick) {
            if (hasCollectedNow || hasCollectBefore) {
                ++totalCollectedStar;
            }
        }

        if (hasCollectBefore) {
            var newTarget = Instantiate(item.gameObject) as GameObject;
            newTarget.transform.parent = target.parent;
            newTarget.transform.localPosition = target.localPosition + Vector3.back;
            newTarget.GetComponent<UIResult_LineupItem>().pole.gameObject.SetActive(false);

            
            target.gameObject.SetActive(false);
            item.SetActive(false);
            return;
        }
        item.UpdateBoundFromEx3DSprite();
        item.SeqId = hasCollectedNow ? UIResult_LineupItem.LineupSeq.CollectedItem : UIResult_LineupItem.LineupSeq.NonCollectedItem;
        item.IsNewlyCollected = !hasCollectBefore && hasCollectedNow;
        if (hasCollectBefore && !hasCollectedNow) {
            item.SeqId = UIResult_LineupItem.LineupSeq.NonCollectedOldItem;
        }
        item.IsUnlocked = hasUnlocked;
        item.Target = target;
        item.TypeId = typeId;

        if (hasUnlocked) {
            collectedItems.Add(item);
            items.Add(item);
        }
    }


    private void ShowOnlyOneNonCollectedItem() {
        if (monsterAliveItems.Count > 0) {
            return;
        }

        var nonCollectedItems = new List<UIResult_LineupItem>();
        for (int i = 0; i < collectedItems.Count; i++) {
            if (collectedItems[i].SeqId == UIResult_LineupItem.LineupSeq.NonCollectedItem) {
                nonCollectedItems.Add(collectedItems[i]);
            }
        }

        nonCollectedItems.Sort((a, b) => {
            return a.TypeId.CompareTo(b.TypeId);
        });

        if (nonCollectedItems.Count >= 2
            && nonCollectedItems[0].TypeId == UIResult_LineupItem.ItemType.Treasure
            && nonCollectedItems[1].TypeId == UIResult_LineupItem.ItemType.StarStick) {
            var item = nonCollectedItems[0];
            nonCollectedItems[0] = nonCollectedItems[1];
            nonCollectedItems[1] = item;
        }

        // Remove needless items;
        for (int i = nonCollectedItems.Count - 1; i >= 1; --i) {
            var item = nonCollectedItems[i];
            nonCollectedItems.RemoveAt(i);
            collectedItems.Remove(item);
            items.Remove(item);
            Destroy(item.gameObject);
        }

        if (nonCollectedItems.Count > 0) {
            Transform tr = nonCollectedItems[0].transform;

            var vfx = Instantiate(nonCollectedVfx.gameObject) as GameObject;
            vfx.transform.parent = tr;
            vfx.transform.localPosition = Vector3.forward;
            vfx.layer = tr.gameObject.layer;
            vfx.particleSystem.Play();

            if (nonCollectedItems[0].TypeId == UIResult_LineupItem.ItemType.Treasure
                || nonCollectedItems[0].TypeId == UIResult_LineupItem.ItemType.StarStick
                || nonCollectedItems[0].TypeId == UIResult_LineupItem.ItemType.StarStickHint) {
                nonCollected = nonCollectedItems[0];
                if (nonCollected.TypeId != UIResult_LineupItem.ItemType.StarStickHint) {
                   nonCollected.SetBubble();
                }
            }
        }
    }

    /// <summary>
    /// Finds the friend ranked directly above the player on this stage and shows them as a lineup
    /// item; if there is none, the player is treated as first.
    /// </summary>
    private void InitRankedFriend() {
        var stageFriendsDto = Player.Instance.UserState.StageFriends;
        if (stageFriendsDto == null || stageFriendsDto.Friends == null || stageFriendsDto.Friends.Count == 0) {
            SetPlayerRankFirst();
            return;
        }
        var friends = stageFriendsDto.Friends;
        var playerScore = Stage.Current.Logic.StageScore.TotalScore;
        var friendIndex = -1;
        // Sorts friends by descending score, so list index + 1 is that friend's rank.
        friends.Sort((l, r) => r.Score.CompareTo(l.Score));
        // Scans from the lowest score upward for the first friend who beats the player and is not
        // the player. With scores 900, 700, 500 and a player score of 600, index 2 fails and index
        // 1 matches, so the friend is 2nd and the player 3rd.
        for (int i = friends.Count - 1; i >= 0; --i) {
            if (friends[i].Score > playerScore && friends[i].PlayerId != Player.Instance.UserState.Summary.PlayerId) {
                friendIndex = i;
                break;
            }
        }
        if (friendIndex < 0) {
            SetPlayerRankFirst();
            return;
        }
        Social.LoadFacebookProfilePicture(friends[friendIndex].FacebookProfilePictureId, rankedFriendSpriteRenderer, 256, 256, null);
        var myRank = friendIndex + 1;
        rankedFriendName.SetText(friends[friendIndex].Name);
        rankedFriendScore.SetText(friends[friendIndex].Score, 1.0f);
        rankedFriendRank.SetText(myRank.ToString());
		rankedFriendRankTh.SetText(GetRankTerm(myRank));
        // The player's rank label gets the friend's rank plus one, then stays hidden until
        // EndScrollMovement shows it after a win.
        myBlockRank.SetActive(true);
        myBlockRank.SetText((myRank + 1).ToString());
		myBlockRankTh.SetText(GetRankTerm(myRank + 1));
        myBlockRank.SetActive(false);

        iconRankedFriend.UpdateBoundFromEx3DSprite();
        iconRankedFriend.SeqId = UIResult_LineupItem.LineupSeq.RankedFriend;
        // Spacing gap before the friend icon: four and a half times its width, minus 100 units.
        iconRankedFriend.OffsetX = iconRankedFriend.boundingSize.x * 4.5f - 100;

        items.Add(iconRankedFriend);
    }

    /// <summary>
    /// Hides the friend icon and sets the player's rank postfix for first place, again leaving the
    /// label hidden for now.
    /// </summary>
    private void SetPlayerRankFirst() {
        iconRankedFriend.SetActive(false);
        myBlockRank.SetActive(true);
		myBlockRankTh.SetText(GetRankTerm(1));
        myBlockRank.SetActive(false);
    }

    /// <summary>
    /// Hides the hint when the stage's treasure box has no unlock requirement; otherwise fills in
    /// the stage's treasure hint text and sets its visibility to show.
    /// </summary>
    private void InitTreasureHint(bool show) {
		var treasureReq = Stage.Current.Properties.TreasureBoxActualUnlock;
		if(treasureReq.ReqType == eUnlockRequireType.NULL) {
			hintTreasure.SetActive(false);
			return;
		}

		string hintText = GameData.Instance.Localization.GetTreasureHint(Stage.Current.Resource.Id);

		hintTreasure.SetText(hintText);
		hintTreasure.SetActive(show);
    }

    /// <summary>
    /// Clones the item template under the background at the template's position and the shared item
    /// scale, sets its character, gives it a shadow parented to its icon, and adds it to items.
    /// </summary>
    private UIResult_LineupItem CreateItem(StageMonster monster, UIResult_LineupItem.LineupSeq seqId) {
        var go = Instantiate(itemObject.gameObject) as GameObject;
        go.transform.parent = background.transform;
        go.transform.localScale = GetItemLocalScale();
        go.transform.localPosition = itemObject.transform.localPosition;
        go.transform.rotation = Quaternion.identity;
        
        go.SetActive(true);

        var item = go.GetComponent<UIResult_LineupItem>();

        item.Set(monster.characterId, monster.skillLevel);
        item.SeqId = seqId;

        item.Shadow = AddShadow(go.transform, new Vector2(item.GetRect().width, item.GetRect().height)).transform;
        item.Shadow.parent = item.icon.transform;

        items.Add(item);

        return item;
    }

    /// <summary>
    /// Clones the shadow template under the anchor, half the given height below its origin and as
    /// wide as the given width.
    /// </summary>
    private ex3DSprite AddShadow(Transform anchor, Vector2 size) {
        ex3DSprite newShadow = Instantiate(shadow) as ex3DSprite;
        newShadow.transform.parent = anchor.transform;
        Vector3 pos = Vector3.zero;
        pos.y -= size.y / 2;
        pos.z += 0.1f; // it should be behind the item
        newShadow.transform.localPosition = pos;
        newShadow.width = size.x;

        return newShadow;
    }

    /// <summary>
    /// Removes every Flag, Treasure, StarStick and StarStickHint item from the list, walking
    /// backwards so removals do not skip entries.
    /// </summary>
    private void HackRemoveItems(ref List<UIResult_LineupItem> items) {
        for (int i = items.Count - 1; i >= 0; --i) {
            switch (items[i].TypeId) {
                case UIResult_LineupItem.ItemType.Flag:
                case UIResult_LineupItem.ItemType.Treasure:
                case UIResult_LineupItem.ItemType.StarStick:
                case UIResult_LineupItem.ItemType.StarStickHint:
                    items.RemoveAt(i);
                    break;
            }
        }
    }

    /// <summary>
    /// Sorts the remaining items with their own comparison and places them in a row, each at the
    /// previous one's x plus half of both widths plus its own OffsetX. For example, widths 100 and
    /// 60 with no offset put the next item 80 units further right.
    /// </summary>
    private void LineUpItems() {
        HackRemoveItems(ref items);

		sortedItems = items.ToArray();
		System.Array.Sort(sortedItems);
        // An extra gap of one block width, or three if there is no ranked friend, is added once,
        // before the first item whose SeqId is NonCollectedItem.
        float offset = myBlockMain.sprite.sprite.bounds.size.x;
        if (!iconRankedFriend.activeSelf()) {
            offset *= 3;
        }


        // The first item takes the template's x but keeps its own y; every item keeps its own
        // height, which preserves the boss lift applied in InitMonsters.
        var rootPos = itemObject.transform.localPosition;
        rootPos.y = sortedItems[0].transform.localPosition.y;
        sortedItems[0].transform.localPosition = rootPos;
        // RootPos stores each item's laid-out position for the animations that later return items
        // to their places.
        sortedItems[0].RootPos = rootPos;

        UnparentPole(sortedItems[0]);

		for (int i = 1; i < sortedItems.Length; i++) {
			var prevItem = sortedItems[i - 1];
			rootPos = prevItem.transform.localPosition;
			rootPos.x += (prevItem.GetRect().width + sortedItems[i].GetRect().width) / 2 + sortedItems[i].OffsetX;
			if (sortedItems[i].SeqId == UIResult_LineupItem.LineupSeq.NonCollectedItem && offset != 0) {
                rootPos.x += offset;
                offset = 0;
            }
			rootPos.y = sortedItems[i].transform.localPosition.y;
			sortedItems[i].transform.localPosition = rootPos;
            sortedItems[i].RootPos = rootPos;

            UnparentPole(sortedItems[i]);
		}

        MoveCollectionToStartLocation();
    }

    /// <summary>
    /// Takes the item out of the clipping group and moves its pole, if it has one, to the item's
    /// parent, so the pole stays put while the item moves and the pole is still clipped.
    /// </summary>
    private void UnparentPole(UIResult_LineupItem item) {
        exClipping clipping = GetComponent<exClipping>();
        clipping.Remove(item.gameObject);
        if (item.pole != null) {
            item.pole.parent = item.transform.parent;
            clipping.Add(item.pole.gameObject);
        }
    }

    /// <summary>
    /// Puts the collectables at their starting positions: the flag beside its bearer, the treasure
    /// pole hidden when the treasure is locked, and the star hint 300 units above its slot.
    /// </summary>
    private void MoveCollectionToStartLocation() {
		if (!iconTreasure.IsUnlocked) {
			UnparentPole(iconTreasure);
			iconTreasure.pole.gameObject.SetActive(false);
		}

        if (anchorStartFlag != null) {
            iconAllClear.transform.position = anchorStartFlag.position + new Vector3(40, 50, 0);
            // While monsters survive, the flag stays with its bearer, so its pole is hidden.
            if (monsterAliveItems.Count > 0) {
                iconAllClear.pole.gameObject.SetActive(false);
            }
        }

        if (showNewStarStickUnlocked) {
            Vector3 start = iconStarHint.RootPos;
            start.y += 300;
            iconStarHint.transform.localPosition = start;
        }
    }

	/// <summary>
	/// Starts the auto scroll, playing the charge animation on the main character and the chase
	/// animation on the sub character if there is one.
	/// </summary>
	public void AllowScroll() {
		allowScroll = true;
        if (mySubBlockAnchor != null) {
            PlayAnimation(myBlockSub.animation, AnimClip.SubChase);
        }
        PlayAnimation(myBlockMain.animation, AnimClip.ChargeStart);
	}

	/// <summary>
	/// Advances the auto scroll by one frame and triggers the next sorted item once the main block
	/// comes within one sprite width of it.
	/// </summary>
	private void UpdateScrollMovement(float deltaT) {

        if (pauseAutoScroll) {
            return;
        }

		// Passing the last item ends the run; this also happens at once if the row is empty of
		// unhit items.
		if (itemIndex >= sortedItems.Length) {
			EndScrollMovement();
			return;
		}

        myBlockChargeTime += deltaT;
        
        // At the start of a charge, the scroll holds still for the first quarter of the charge
        // clip.
        if (IsAnimationPlaying(myBlockMain.animation, AnimClip.ChargeStart) && myBlockChargeTime < myBlockMain.animation.clip.length / 4) {
            return;
        }
        
        if (myMainBlockAnchor.position.x >= sortedItems[itemIndex].transform.position.x - myBlockMain.sprite.bounds.size.x) {
			if (autoScrollDamp > 0) {
				// Each hit brakes the scroll: with the defaults the speed drops to -15, and the
				// acceleration below brings it to +15 in the same frame.
				currentScrollSpeed = autoScrollAccel * -autoScrollDamp;
			}
            var stopAnimation = false;
			switch (sortedItems[itemIndex].SeqId) {
			case UIResult_LineupItem.LineupSeq.DeadMonster:
                    sortedItems[itemIndex].Shadow.gameObject.SetActive(false);
                    PlayAnimation(sortedItems[itemIndex].icon.animation, AnimClip.EnemyKill0);
                    sortedItems[itemIndex].icon.RelaseRank4Vfx();
					break;				
			// A dead flag bearer's stopper pauses the scroll while the item after it in sorted
			// order plays its capture sequence.
			case UIResult_LineupItem.LineupSeq.DeadFlagStopper:
                    pauseAutoScroll = true;
                    StartCoroutine(PlayStopToChargeWin(sortedItems[itemIndex + 1]));
					break;

			default:
				break;
			}
            if (!stopAnimation) {
                sortedItems[itemIndex].OnHit();
            }
			itemIndex++;
		}

		if (currentScrollSpeed < autoScrollMaxSpeed) {
			currentScrollSpeed += autoScrollAccel;
		}

		// The content moves left by the current speed times the frame time, which makes the block
		// appear to run right.
		scrollView.MoveChildren(new Vector2(-currentScrollSpeed * deltaT, 0));
	}

	private void SpawnCoin(Vector3 from) {
		StartCoroutine(CoSpawnCoin(from));
	}

	/// <summary>
	/// Clones the coin icon, flies it along a curve from the hit point to the coin target in one
	/// second, then pays out that coin's share.
	/// </summary>
	private IEnumerator CoSpawnCoin(Vector3 from) {
        Transform tCoin = (Transform)Instantiate(targetCoin);
		tCoin.parent = targetCoin.parent;
		tCoin.localScale = targetCoin.localScale;
        // Moving the start one unit toward the camera keeps the coin drawn in front of the item it
        // comes from.
        from.z--;
		AudioUtils.FireCustomEvent("CoinGet");
        yield return StartCoroutine(TransformUtils.PathTo(tCoin, TransformUtils.GetCurvePath(from, targetCoin.position), 1f, EasingType.Quadratic));
		if(CoinCollectEvent != null) {
			// Each coin pays at most the remaining total, so the payouts add up to exactly what
			// was received. With 10 coins and 3 monsters the share is 4, giving payouts of 4, 4
			// and 2, and any extra coins pay 0.
			int coin = Mathf.Min(coinPerMonster, coinReceived);
			coinReceived -= coin;
			CoinCollectEvent(coin);
		}
	}


	/// <summary>
	/// Must run before coins land, since CoSpawnCoin reads both values; with no dead monsters the
	/// share is 0.
	/// </summary>
	public void SetCoinReceived(int coin) {
		coinReceived = coin;
		// Rounding up the share means earlier coins pay full shares and the last one takes the
		// rest.
		this.coinPerMonster = monsterDead.Count > 0 ? Mathf.CeilToInt((float)coinReceived / monsterDead.Count) : 0;
	}

	/// <summary>
	/// Shows the star slot chosen by the collected-star count and pulses its scale up to four times
	/// and back over half a second; if the count is past the last slot, nothing happens.
	/// </summary>
	private IEnumerator CoShowStarAnchor() {
		Transform tr = null;
		var index = totalCollectedStar;
		if (index < targetStar.Length) {
			tr = targetStar[index];
		}
		if (tr == null) {
			yield break;
		}

		tr.gameObject.SetActive(true);
		var path = TransformUtils.GetDirectPath(new[] { tr.localScale, tr.localScale * 4, tr.localScale });
		StartCoroutine(TransformUtils.LocalScalePathTo(tr, path, 0.5F, EasingType.Quadratic));
	}

    /// <summary>
    /// Returns the flag icon to its laid-out position along a curve over 0.3 seconds.
    /// </summary>
    private void FlagToPole() {
        StartCoroutine(TransformUtils.LocalPathTo(iconAllClear.transform, TransformUtils.GetCurvePath(iconAllClear.transform.localPosition, iconAllClear.RootPos), 0.3f, EasingType.Quadratic));
    }

    private IEnumerator TreasureToPole() {
        pauseAutoScroll = true;
        hintTreasure.SetActive(true);
        iconTreasure.transform.parent = iconTreasure.pole.parent;
        yield return StartCoroutine(TransformUtils.LocalPathTo(iconTreasure.transform, TransformUtils.GetCurvePath(iconTreasure.transform.localPosition, iconTreasure.RootPos), 0.5f, EasingType.Quadratic));
        if (iconTreasure.SeqId == UIResult_LineupItem.LineupSeq.CollectedItem) {
            iconTreasure.MoveToTarget();
        }
        pauseAutoScroll = false;
    }

    /// <summary>
    /// Capture sequence for a dead flag bearer: plays its second kill animation, moves the flag to
    /// its pole, spawns its coin and clears its event listeners so the regular hit does not pay
    /// again. It then resets the charge timer and resumes scrolling.
    /// </summary>
    private IEnumerator PlayStopToChargeWin(UIResult_LineupItem flagHolder) {
        flagHolder.Shadow.gameObject.SetActive(false);
        PlayAnimation(flagHolder.icon.animation, AnimClip.EnemyKill1);
        flagHolder.icon.RelaseRank4Vfx();
        FlagToPole();
        SpawnCoin(flagHolder.transform.position);
        flagHolder.ClearEventListener();
        myBlockChargeTime = 0;
        pauseAutoScroll = false;
        yield return null;
    }

	/// <summary>
	/// Stops the auto scroll and starts the ending; the sub animation is switched to play once so
	/// its looping chase ends.
	/// </summary>
	public void EndScrollMovement() {
		allowScroll = false;
        if (mySubBlockAnchor != null) {
            myBlockSub.animation.wrapMode = WrapMode.Once;
        }
        // After a win, the player's rank label is moved to the friend rank label's height at the
        // block's x and parented to the block so it travels with it.
        if (monsterAliveItems.Count == 0) {
            var pos = rankedFriendRank.transform.position;
            pos.x = myMainBlockAnchor.position.x;
            myBlockRank.transform.position = pos;
            myBlockRank.transform.parent = myMainBlockAnchor;
            myBlockRank.SetActive(true);
        }
        myBlockChargeTime = 0;
        PlayAnimation(myBlockMain.animation, AnimClip.ChargeEnd);
        StartCoroutine(CoEndScrollMovement());
	}

    /// <summary>
    /// Shakes the monster, reveals the item, shakes the item, then lifts it 60 units over half a
    /// second.
    /// </summary>
    private IEnumerator SpitItem(GameObject item, GameObject monster) {
        yield return StartCoroutine(TransformUtils.LocalShake(monster.transform, 5, 5, 0.5f, 0.033f));
        item.SetActive(true);
        yield return StartCoroutine(TransformUtils.LocalShake(item.transform, 3, 3, 0.3f, 0.033f));
        var oldPos = item.transform.position;
        var pos = oldPos;
        pos.y += 60;
        yield return StartCoroutine(TransformUtils.MoveTo(item.transform, item.transform.position, pos, 0.5f));
    }

    /// <summary>
    /// Grows the extra pole from 0 to 80 units tall over half a second, shaped by PoleGrowthCurve;
    /// the final assignment pins the exact end height.
    /// </summary>
    private IEnumerator GrowPole() {
        float duration = 0.5f;
        float time = 0;
        
        float start = 0;
        float end = 80;

        while (time / duration < 1) {
            time += Time.deltaTime;
            float speed = PoleGrowthCurve.Evaluate(time / duration);
            float height = Mathf.Lerp(start, end, speed);
            PoleExtra.height = height;
            yield return new WaitForEndOfFrame();
        }
        PoleExtra.height = 80;
    }

    /// <summary>
    /// Plays the lose branch when monsters survive and the win branch otherwise, then runs the
    /// shared revival and the hand-over to manual scrolling.
    /// </summary>
    private IEnumerator CoEndScrollMovement() {
        if (monsterAliveItems.Count > 0) {
            myMainBlockShadow.gameObject.SetActive(false);
            PlayAnimation(myBlockMain.animation, AnimClip.ChargeLose);
            myBlockMain.RelaseRank4Vfx();
            if (mySubBlockAnchor != null) {
                mySubBlockShadow.gameObject.SetActive(false);
                PlayAnimation(myBlockSub.animation, AnimClip.SubLose);
                myBlockSub.RelaseRank4Vfx();
            }
            // Waits for the ChargeLose clip, which PlayAnimation just made the current clip.
            yield return new WaitForSeconds(myBlockMain.animation.clip.length);

            // Record their parent object and move them to a temp place
            var parent = new Transform[collectedItems.Count];
            var position = new Vector3[collectedItems.Count];
            int index = 0;
            foreach (var item in collectedItems) {
                parent[index] = item.transform.parent;
                position[index] = item.transform.position;
                index++;
                // One at a time, each item is reparented next to the first surviving monster,
                // flown into it and hidden.
                item.transform.parent = monsterAliveItems[0].transform.parent;
                yield return StartCoroutine(TransformUtils.PathTo(item.transform, TransformUtils.GetCurvePath(item.transform.position, monsterAliveItems[0].transform.position), 0.5f, EasingType.Quadratic));
                item.SetActive(false);
            }

            // The flag follows the surviving flag bearer from now on.
            foreach (var monster in monsterAliveItems) {
                if (monster.SeqId == UIResult_LineupItem.LineupSeq.AliveFlagBearer) {
                    iconAllClear.transform.parent = monster.transform;
                    break;
                }
            }

            // Only the item in slot 0 is spat back out; if that is the treasure, the first star
            // stick is swapped into that slot so a star is preferred.
            if (collectedItems.Count > 0) {
                int i = 0;
                if (collectedItems[i].TypeId == UIResult_LineupItem.ItemType.Treasure) {
                    for (int j = 1; j < collectedItems.Count; j++) {
                        if (collectedItems[j].TypeId == UIResult_LineupItem.ItemType.StarStick) {
                            var swapItem = collectedItems[i];
                            collectedItems[i] = collectedItems[j];
                            collectedItems[j] = swapItem;
                            var swapParent = parent[i];
                            parent[i] = parent[j];
                            parent[j] = swapParent;
                            var swapPosition = position[i];
                            position[i] = position[j];
                            position[j] = swapPosition;
                            break;
                        }
                    }
                }
                yield return StartCoroutine(SpitItem(collectedItems[i].gameObject, monsterAliveItems[0].gameObject));
                collectedItems[i].transform.parent = parent[i];

                bool isClonePole = false;
                
                // Newly collected items and the flag go on to a pole: the first transform named
                // pole, in hierarchy order, to the right of the surviving monster, skipping the
                // ranked friend's pole at the same x. The target is 105 units above the pole.
                if (collectedItems[i].IsNewlyCollected || collectedItems[i].TypeId == UIResult_LineupItem.ItemType.Flag) {
                    // Find pole
                    var transforms = monsterAliveItems[0].transform.parent.GetComponentsInChildren<Transform>();
                    GameObject pole = null;
                    foreach (var t in transforms) {
                        if (t.gameObject.name == "pole") {
                            if (t.gameObject.transform.position.x > monsterAliveItems[0].transform.position.x) {
                                if (iconRankedFriend.activeSelf()) {
                                    if (iconRankedFriend.transform.position.x == t.gameObject.transform.position.x) {
                                        continue;
                                    }
                                }
                                pole = t.gameObject;
                                break;
                            }
                        }
                    }
                    if (pole != null) {
                        var newPos = pole.transform.position;
                        newPos.y += 105;
                        newPos.z = position[i].z;
                        position[i] = newPos;
                        collectedItems[i].transform.parent = pole.transform.parent;
                    } else {
                        isClonePole = true;
                        var nextPos = monsterAliveItems[0].transform.position;
                        nextPos.x += 300;
                        nextPos.y -= 55;
                        PoleExtra.transform.position = nextPos;
                        collectedItems[i].transform.parent = PoleExtra.transform.parent;
                    }
                }

                if (isClonePole) {
                    PoleExtraShadow.gameObject.SetActive(true);
                    var newPos = PoleExtra.transform.position;
                    if (collectedItems[i].TypeId == UIResult_LineupItem.ItemType.StarStick) {
                        // On the grown pole a star stick sits 70 units up and other items 105
                        // units up; in every case the item keeps its recorded depth.
                        newPos.y += 70;
                    } else {
                        newPos.y += 105;
                    }
                    newPos.z = position[i].z;
                    position[i] = newPos;
                    PoleExtra.width = 12;
                    yield return StartCoroutine(GrowPole());
                }
                if (collectedItems[i].TypeId == UIResult_LineupItem.ItemType.Flag) {
                    // The flag is shifted 29 units right of the target.
                    position[i].x += 29;
                }
                yield return StartCoroutine(TransformUtils.PathTo(collectedItems[i].transform, TransformUtils.GetCurvePath(monsterAliveItems[0].transform.position, position[i]), 0.5f, EasingType.Quadratic));
                collectedItems[i].transform.position = position[i];
                if (collectedItems[i].TypeId == UIResult_LineupItem.ItemType.StarStick || collectedItems[i].TypeId == UIResult_LineupItem.ItemType.Treasure) {
                    collectedItems[i].SetBubble();
                }
                // If the item ends up past the last sorted item, that item is moved to the item's
                // position so the drag limit in OnDrag still reaches it.
                UIResult_LineupItem lastItem = sortedItems[sortedItems.Length - 1];
                if (collectedItems[i].transform.position.x > lastItem.transform.position.x) {
                    sortedItems[sortedItems.Length - 1].transform.position = collectedItems[i].transform.position;
                }
            }
        } else {
            // Win: the block slides to world x 0 over half a second and idles, then the
            // stage-clear image pops from zero to 1.5 times its size and settles at normal size.
            var startPos = myMainBlockAnchor.position;
            var endPos = startPos;
            endPos.x = 0;
            yield return StartCoroutine(TransformUtils.MoveTo(myMainBlockAnchor, startPos, endPos, 0.5f));
            PlayAnimation(myBlockMain.animation, AnimClip.Idle);
            if (mySubBlockAnchor != null) {
                myBlockSub.animation.wrapMode = WrapMode.Loop;
                PlayAnimation(myBlockSub.animation, AnimClip.Idle);
            }
            stageClearImage.gameObject.SetActive(true);
            var overScale = new Vector3(1.5f, 1.5f, 1);
            yield return StartCoroutine(TransformUtils.LocalScaleTo(stageClearImage.transform, Vector3.zero, overScale, 0.3f));
            StartCoroutine(TransformUtils.LocalScaleTo(stageClearImage.transform, overScale, Vector3.one, 0.2f));
        }

        // The block is reparented under the background so that later scrolling moves it along with
        // the lineup.
        myMainBlockAnchor.parent = background.transform;

        // The revival needs at least one defeated monster, which also keeps monsterDeadItems
        // non-empty for ScrollReverse.
        if (showEnemiesRevival && monsterDead.Count > 0) {

            if (iconStarHint.IsUnlocked && showNewStarStickUnlocked) {
                iconStarHint.SetActive(true);
                nonCollected.SetBubble();
                yield return StartCoroutine(TransformUtils.LocalMoveTo(iconStarHint.transform, iconStarHint.transform.localPosition - Vector3.forward, iconStarHint.RootPos - Vector3.forward, 1.0f));
            }

            yield return StartCoroutine(MonsterLevelupSequence());
        }

        foreach (var monster in monsterAliveItems) {
            monster.BeHappy();
        }

        // Setting this flag stops OnUpdate's auto scroll and lets OnDrag scroll by hand.
        allowManualScroll = true;
    }

    /// <summary>
    /// Scrolls back toward the first defeated monster while reviving the defeated monsters from
    /// last to first, starting one every 0.3 seconds.
    /// </summary>
    private IEnumerator MonsterLevelupSequence() {
        StartCoroutine(ScrollReverse());
		if(showStarAnchorAnim == null) {
			showStarAnchorAnim = StartCoroutine(CoShowStarAnchor());
		}

        for (int i = monsterDeadItems.Count - 1; i >= 0; --i) {
            // Both lists are filled together in InitMonsters, so the same index gives the icon and
            // its stage monster.
            StartCoroutine(MonsterLevelUpAnimation(monsterDeadItems[i], monsterDead[i]));
            yield return new WaitForSeconds(0.3f);
        }
    }

    /// <summary>
    /// Plays the revive clip, waits for it, restores the monster, then shows a clipped level-up
    /// image. The image fades in while rising 100 units over half a second, holds for a second,
    /// then fades out while dropping 50 units, ending 50 units above where it started.
    /// </summary>
    private IEnumerator MonsterLevelUpAnimation(UIResult_LineupItem monster, StageMonster stageMonster) {

        monster.icon.transform.localRotation = Quaternion.identity;
        monster.Shadow.gameObject.SetActive(true);
        PlayAnimation(monster.iconAnim, AnimClip.EnemyRevive);
        yield return new WaitForSeconds(monster.iconAnim.clip.length);
        monster.Revive(stageMonster.characterId, stageMonster.skillLevel);
        
        var clipper = GetComponent<exClipping>();

        var levelUpImage = Instantiate(enemyLevelUpImage) as ex3DSprite;
        levelUpImage.transform.parent = monster.transform;
        levelUpImage.transform.localPosition = Vector3.zero;
        levelUpImage.SetClip(clipper);


        float time = 0;
        float duration = 0.5f;
        Vector3 targetPos = levelUpImage.transform.localPosition;
        targetPos.y += 100;
        StartCoroutine(TransformUtils.LocalMoveTo(levelUpImage.transform, levelUpImage.transform.localPosition, targetPos, duration));

        Color startColor = Color.clear;
        Color endColor = Color.white;
        levelUpImage.color = startColor;
        levelUpImage.gameObject.SetActive(true);
        while (time < duration) {
            levelUpImage.color = Color.Lerp(startColor, endColor, time/duration);
            yield return new WaitForEndOfFrame();
            time += Time.deltaTime;
        }
        levelUpImage.color = endColor;
        yield return new WaitForSeconds(1.0f);

        targetPos.y -= 50;
        StartCoroutine(TransformUtils.LocalMoveTo(levelUpImage.transform, levelUpImage.transform.localPosition, targetPos, duration));
        
        time = 0;
        duration = 0.5f;
        startColor = Color.white;
        endColor = Color.clear;
        levelUpImage.color = startColor;
        while (time < duration) {
            levelUpImage.color = Color.Lerp(startColor, endColor, time / duration);
            yield return new WaitForEndOfFrame();
            time += Time.deltaTime;
        }
        levelUpImage.color = endColor;
        levelUpImage.gameObject.SetActive(false);

        PlayAnimation(monster.iconAnim, AnimClip.Idle);
    }

    /// <summary>
    /// Moves the content right at 300 units per second until the first defeated monster reaches
    /// world x 0 or beyond.
    /// </summary>
    private IEnumerator ScrollReverse() {
        Transform currentTr = monsterDeadItems[0].transform;
        while (currentTr.position.x < 0) {
            yield return new WaitForEndOfFrame();
            scrollView.MoveChildren(new Vector2(300 * Time.deltaTime, 0));
        }
    }

	/// <summary>
	/// Destroys every item except the scene-owned friend icon, removing poles from clipping before
	/// destroying them, then rebuilds through Init and refreshes the scroll view and GUI cache.
	/// </summary>
	public void Refresh(StageClearResponseDto resDto) {
		exClipping clipping = GetComponent<exClipping>();
		foreach (var item in items) {
			if (item == iconRankedFriend) {
				continue;
			}
			if (item.pole != null) {
				clipping.Remove(item.pole.gameObject);
				Destroy(item.pole.gameObject);
			}
			Destroy(item.gameObject);
		}
		items.Clear();
		monsterDeadItems.Clear();
		monsterAliveItems.Clear();
		monsterDead.Clear();
		Init(resDto);
		scrollView.RefreshView();
		GuiManager.Instance.RefreshCache();
	}

	/// <summary>
	/// Every release is reported as handled.
	/// </summary>
	public override bool OnUp(Vector2 pos, bool cancel, Vector2 delta) {
		return true;
	}

	/// <summary>
	/// Before manual scrolling, every drag is swallowed. Afterwards, dragging left stops once the
	/// last item is left of world x -300, and dragging right stops once the first item is right of
	/// x 300.
	/// </summary>
	public override bool OnDrag(Vector2 pos, Vector2 delta) {
        if (allowManualScroll) {
            if (delta.x < 0) {
                UIResult_LineupItem lastItem = sortedItems[sortedItems.Length - 1];
                if (lastItem.transform.position.x < -300) {
                    return true;
                }
            } else if (delta.x > 0) {
                UIResult_LineupItem firstItem = sortedItems[0];
                if (firstItem.transform.position.x > 300) {
                    return true;
                }
            }
            return base.OnDrag(pos, delta);
        }
		return true;
	}

	/// <summary>
	/// Auto scrolling runs only between AllowScroll and the hand-over to manual scrolling; the
	/// parallax background follows the background's x every frame.
	/// </summary>
	public override void OnUpdate(float deltaT) {
		if (allowScroll && !allowManualScroll) {
			UpdateScrollMovement(deltaT);
		}
        parallaxBg.AnchorX = background.transform.localPosition.x;

        base.OnUpdate(deltaT);
	}

    /// <summary>
    /// Treats the whole content width as travelled at autoScrollMaxSpeed: 6000 units at 3000 gives
    /// 2 seconds.
    /// </summary>
    public float GetEstimatedTime() {
        return scrollView.ContentSize.x / (autoScrollMaxSpeed);
    }

	/// <summary>
	/// Swaps in the clip for the given enum value and plays it; a null animation or None is
	/// ignored.
	/// </summary>
	private void PlayAnimation(Animation anim, AnimClip clipId) {
		if (anim == null || clipId == AnimClip.None) {
			return;
		}
		anim.clip = animClips[(int)clipId];
		anim.Play();
	}

	/// <summary>
	/// Without a clip id, reports whether anything is playing; with one, reports true only when
	/// that exact clip is the current one and is playing.
	/// </summary>
	private bool IsAnimationPlaying(Animation anim, AnimClip clipId = AnimClip.None) {
		if (clipId == AnimClip.None) {
			return anim.isPlaying;
		} else {
			if (animClips[(int)clipId] != anim.clip) {
				return false;
			}
			return anim.isPlaying;
		}
	}

	/// <summary>
	/// Turns a rank into an index into LocSuffixes. Rank 1 gives 0 and rank 3 gives 2; rank 5 gives
	/// 4, clamped to 3. Above 21, only the last digit of rank minus one is used, so rank 22 gives
	/// 1. The chosen text is formatted with an empty argument.
	/// </summary>
	private string GetRankTerm(int rank) {
		int suffixIndex = (rank - 1 > 20 ? (rank - 1) % 10 : rank - 1);
		suffixIndex = Mathf.Clamp(suffixIndex, 0, LocSuffixes.Length - 1);
		return string.Format( GameData.Instance.Localization.Get(LocSuffixes[suffixIndex]),string.Empty);
	}
}

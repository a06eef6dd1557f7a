/*
 * Covers a board block with a lock that matching groups must hit JetsLeft times before the hidden
 * block goes back onto the board; if the countdown timer expires first, the lock flies to the HUD
 * stage timer and takes time off. Tick drives a per-block State machine for top-level locks, and a
 * big lock also drives its ring of child locks through TickChild. Matches arrive through
 * OnGroupMatched and OnGroupRemoved, which Initialize subscribes to Stage.Current.Logic and
 * DestroyLock or countdown expiry unsubscribe. When the lock carries a Monster, breaking it starts
 * a tap phase instead: OnTouchSlot counts taps on the slot or its neighbours up to a critical hit
 * that damages the monster, then the block frees itself after bandaid and critical-label
 * animations. Static helpers scan the board's active slots and remover list to find or count lock
 * tap blocks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
    public class LockTapBlock : BossTapBlock
    {
        /// <summary>
        /// Phases the Tick switch runs. An ordinary lock goes Hidden, MoveIntoPosition, Countdown,
        /// then DestroyLock. A monster lock goes from Countdown to BreakIce and Tap, then to
        /// BreakBandaid and ShowCritical after a critical tap, or to RemoveBandaid when the tap
        /// time runs out.
        /// </summary>
        public enum State
        {
            Hidden,
            MoveIntoPosition,
            Countdown,
            BreakIce,
            DestroyLock,
            Tap,
            RemoveBandaid,
            BreakBandaid,
            ShowCritical,
        }

        /// <summary>
        /// Travel speed in world units per second; move durations are distance / MaxSpeed, so a
        /// 500-unit flight takes 0.5 s. It is also the upper bound of a spinning lock's vertical
        /// distance.
        /// </summary>
        private const float MaxSpeed = 1000f;
        /// <summary>
        /// Phase speed of the shake sine, in radians per second, right after StartShake;
        /// UpdateShake drops it to 2 once the amplitude has decayed. It is also the camera shake
        /// strength for a paying tap.
        /// </summary>
        private const float MaxShakeSpeed = 20f;
        /// <summary>
        /// Shake amplitude lost per second, so a shake that starts at amplitude 1 reaches 0 after
        /// 0.4 s. DisplayTapCount also passes it to the damage label.
        /// </summary>
        private const float ShakeAmplitudeDelta = 2.5f;
        /// <summary>
        /// Also reused as the 0.2 s BreakIce duration and as the alpha flicker depth in
        /// UpdateFlashChildren.
        /// </summary>
        private const float MinShakeAmplitude = 0.2f;
        /// <summary>
        /// Extra sprite scale at full shake amplitude; also the camera shake duration on expiry and
        /// the delay before the critical coin fountain.
        /// </summary>
        private const float MaxShakeScale = 0.4f;
        /// <summary>
        /// Wobble scale left over when the shake amplitude is 0, and the low end of the child pulse
        /// lerp.
        /// </summary>
        private const float MaxIdleScale = 0.1f;
        /// <summary>
        /// Largest sprite displacement in world units at full shake amplitude.
        /// </summary>
        private const float MaxShakePosOffset = 60f;
        private const float ChildFlashDuration = 1f;
        /// <summary>
        /// Length of one child pulse; childScaleTimer is rearmed with it every time it finishes
        /// while children flash.
        /// </summary>
        private const float ChildScaleDuration = 0.33333334f;

        /// <summary>
        /// Divisor that turns JetsLeft into the peak child pulse factor in UpdateFlashChildren.
        /// </summary>
        private static readonly float MaxJets = 3f;
        /// <summary>
        /// Resting scale of the lock sprite, reached at the end of MoveIntoPosition and restored
        /// after countdown expiry.
        /// </summary>
        private static readonly Vector3 GooScale = new Vector3(0.75f, 0.75f, 1f);
        /// <summary>
        /// The bandaid grows from this scale at 0 taps to BandaidToScale at CriticalTapCount taps.
        /// </summary>
        private static readonly Vector3 BandaidFromScale = new Vector3(0.6f, 0.6f, 1f);
        private static readonly Vector3 BandaidToScale = new Vector3(1f, 1f, 1f);
        /// <summary>
        /// The critical label is drawn at this scale times the pop and shake factor from
        /// TickShowCritical.
        /// </summary>
        private static readonly Vector3 CriticalScale = new Vector3(7f, 7f, 1f);
        /// <summary>
        /// The critical label rises from CriticalFromPos to CriticalToPos over ShowCritical, eased
        /// by t squared.
        /// </summary>
        private static readonly Vector3 CriticalFromPos = new Vector3(0f, 90f, -67f);
        private static readonly Vector3 CriticalToPos = new Vector3(0f, 270f, -67f);
        /// <summary>
        /// The tap icon slides along this path as the tap count rises toward CriticalTapCount.
        /// </summary>
        private static readonly Vector3 CriticalTapFromPos = new Vector3(40f, 40f, -67f);
        private static readonly Vector3 CriticalTapToPos = new Vector3(140f, 140f, -67f);
        /// <summary>
        /// Bounds passed to RangeInt in Initialize to pick how many taps pay coins.
        /// </summary>
        private static readonly int TapCoinClaimLimitMin = 3;
        private static readonly int TapCoinClaimLimitMax = 5;
        /// <summary>
        /// The tap that brings tapCount to exactly this value is the critical hit; earlier taps
        /// count as misses.
        /// </summary>
        private static readonly int CriticalTapCount = 20;
        /// <summary>
        /// Fraction of the monster's health points added to the critical hit's damage.
        /// </summary>
        private static readonly float CriticalTapDamagePercentage = 0.2f;
        private static readonly int CriticalTapCoinBonus = 75;
        /// <summary>
        /// White at zero alpha, the target of the hint fade in UpdateHint.
        /// </summary>
        private static readonly Color ClearColor = new Color(1f, 1f, 1f, 0f);

        /// <summary>
        /// Indexed by JetsLeft clamped to 0..3, gives how far each child lock sits from the parent
        /// lock toward its own slot: 0.6 with 3 jets left, 0.25 with 2, and 0 (on the parent) with
        /// 1 or 0.
        /// </summary>
        private static readonly float[] JetLeftPositionT = new float[]{
            0f,
            0f,
            0.25f,
            0.6f
        };
        
        /// <summary>
        /// Static scratch list shared by every instance; UpdateOutline fills it and clears it again
        /// in the same call.
        /// </summary>
        private static List<Slot> flashSlots = new List<Slot>(32);

        /// <summary>
        /// Matches still needed to break the lock; set from ReqJetCount in Initialize, lowered by
        /// OnGroupMatched or OnChildMatched, and forced to 0 by DestroyLock.
        /// </summary>
        public int JetsLeft
        {
            get;
            private set;
        }

        // Block hidden beneath the lock.
        public Block LockedBlock
        {
            get;
            private set;
        }

        // Whether the lock expired.
        public bool IsAutoCleared
        {
            get;
            private set;
        }

        /// <summary>
        /// Chain sprites; InitializeChains shows chain i only while i &lt; JetsLeft - 1, so 3 jets
        /// left shows chains 0 and 1.
        /// </summary>
        public SpriteRenderer[] chains;

        public LockTapBlock() : base(BlockType.BTY_LOCK_TAP)
        {
        }

        /// <summary>
        /// Shown only during the Tap state, where it slides with tap progress.
        /// </summary>
        public GameObject TapIcon;

        public Transform bandaidAnchor;
        public Animation bandaidAnim;
        public GameObject bandaid;
        public SpriteRenderer bandaidSprite;

        /// <summary>
        /// Handed to the monster as its damage label while this lock holds it; StartCriticalTap or
        /// countdown expiry restores the monster's own label.
        /// </summary>
        public UIDamageAmount damageLabel;
        public Transform damageLabelAnchor;

        /// <summary>
        /// Its texture is picked by language in SetupCriticalLabel and it is animated in
        /// TickShowCritical.
        /// </summary>
        public ex3DSprite criticalLabel;
        public ex3DSprite hint;
        public exTextureInfo hintEN;
        public exTextureInfo hintJA;

        /// <summary>
        /// Current phase; Tick, TickChild, DestroyAllTapBlocks and the event handlers all branch on
        /// it.
        /// </summary>
        public State state;
        /// <summary>
        /// Reused by each phase: move duration, auto-clear countdown, BreakIce growth, BreakBandaid
        /// wait and ShowCritical length.
        /// </summary>
        private Timer timer;
        /// <summary>
        /// Holds off the start of the move in TickMoveIntoPosition; InitializeMoveToPosition sets
        /// it.
        /// </summary>
        private Timer delayTimer;
        /// <summary>
        /// Runs the 5 s tap window, then the 0.5 s bandaid removal.
        /// </summary>
        private Timer tapTimer;
        /// <summary>
        /// Read only by TickChild; it latches true once the stage is in Play and is cleared while
        /// an enemy wave spawns.
        /// </summary>
        private bool isEnabled;

        /// <summary>
        /// The group whose match broke the lock; OnGroupRemoved waits for this exact group's
        /// removal before it flags destruction.
        /// </summary>
        private Group unlockGroup;
        /// <summary>
        /// Set once the lock may really be destroyed; TickDestroyLock waits for it, and OnRemoved
        /// returns early for children that have it set.
        /// </summary>
        private bool triggerDestroy;
        /// <summary>
        /// Shake amplitude from 0 to 1; StartShake sets it to 1 and UpdateShake lowers it to
        /// minShakeAmplitudeT.
        /// </summary>
        private float shakeAmplitudeT;
        private float minShakeAmplitudeT;
        /// <summary>
        /// Shake phase in radians, wrapped to 0..2π in UpdateShake and shared by the sprite, locked
        /// block and chain motion.
        /// </summary>
        private float shakeT;
        /// <summary>
        /// Unit direction of the shake offset in the XY plane, or zero for no directional motion.
        /// </summary>
        private Vector3 shakeDir;
        private float shakeSpeed;

        /// <summary>
        /// World position of the lock sprite when Initialize ran. It is the anchor for child lerps,
        /// for the locked block's wobble, and for the slot SpawnBlock returns the block to.
        /// </summary>
        private Vector3 originalLockPos;
        private Vector3 fromPos;
        /// <summary>
        /// Backing field of toPos; writing it directly skips the spriteOffset update.
        /// </summary>
        private Vector3 _toPos;
        /// <summary>
        /// Resting position of the lock sprite. The setter also stores that point in this
        /// transform's local space as spriteOffset, so every assignment goes through the property.
        /// </summary>
        private Vector3 toPos
        {
            get
            {
                return _toPos;
            }
            set
            {
                _toPos = value;
                spriteOffset = transform.InverseTransformPoint(_toPos);
            }
        }

        /// <summary>
        /// Seconds left of monster shake after a paying tap; TickTap counts it down.
        /// </summary>
        private float tapShakeTimer;
        /// <summary>
        /// Paying taps so far, compared against tapCoinClaimLimit in SpawnTapCoins.
        /// </summary>
        private int tapCoinClaimCount;
        private int tapCoinClaimLimit = 10;
        /// <summary>
        /// Coins per paying tap; Initialize sets it to 15.
        /// </summary>
        private int tapCoinAmountPerTouch = 0;
        /// <summary>
        /// Taps counted in the current tap window; TickBreakIce resets it to 0.
        /// </summary>
        private int tapCount;

        // This block is a child of another block.
        private bool IsChild
        {
            get;
            set;
        }

        /// <summary>
        /// Stage id recorded in Initialize; event handlers ignore events while a different stage is
        /// current.
        /// </summary>
        private eStageId BelongStageId;

        private Transform criticalLabelTransform;
        /// <summary>
        /// Delays the critical coin fountain by 0.4 s inside ShowCritical.
        /// </summary>
        private Timer criticalCoinTimer;
        private Timer iceBreakTimer;
        private Timer scaleTimer;
        private Timer childScaleTimer;
        private Timer childFlashTimer;
        /// <summary>
        /// Every 0.08 s it picks a new target angle for the critical label's rocking.
        /// </summary>
        private Timer criticalShakeTimer;
        private float criticalFromAngle;
        private float criticalToAngle;
        /// <summary>
        /// Runs a 0.15 s pulse on the bandaid after each accepted tap.
        /// </summary>
        private Timer tapFeedbackTimer;

        /// <summary>
        /// Ring locks around a big lock, created by AddChildBlocks. It stays null for ordinary
        /// locks, so every use checks for null first.
        /// </summary>
        private List<LockTapBlock> Children
        {
            get;
            set;
        }

        /// <summary>
        /// The lock sprite's transform, cached in Initialize.
        /// </summary>
        private Transform cachedLockTransform;
        /// <summary>
        /// The sprite's local offset with z zeroed, added whenever the sprite is placed at a world
        /// position.
        /// </summary>
        private Vector3 lockOffset;
        /// <summary>
        /// State of the bandaid clip, kept so TickTap can change its playback speed.
        /// </summary>
        private AnimationState bandaidAnimationState;

        /// <summary>
        /// Neighbour slots emptied by BreakSurroundingBlocks; they stay locked until
        /// DestroyOnSuccess unlocks them.
        /// </summary>
        private List<Slot> LockedSlots = new List<Slot>();

        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Returns the first lock tap block in activeSlots order that carries a Monster, or null
        /// when none does.
        /// </summary>
        public static LockTapBlock FindCriticalTapBlock()
        {
            List<Slot> slots = Stage.Current.Board.activeSlots;

            for (int i = 0; i < slots.Count; ++i)
            {
                Slot slot = slots[i];

                // Skips empty slots and blocks of other types, so the cast below always gets a
                // LockTapBlock.
                if (null == slot ||
                    null == slot.block ||
                    slot.block.Type != BlockType.BTY_LOCK_TAP)
                {
                    continue;
                }

                LockTapBlock tapBlock = slot.block as LockTapBlock;
                if (null != tapBlock.Monster)
                {
                    return tapBlock;
                }
            }

            return null;
        }

        /// <summary>
        /// True when no lock outside group would still need matches. A lock that is neither in
        /// group nor pending removal blocks the answer unless its JetsLeft is 0; a lock inside a
        /// pending remover group blocks it when JetsLeft &gt; 0. Locks inside group itself are not
        /// checked.
        /// </summary>
        public static bool IsLastTapBlock(Group group)
        {
            List<Slot> slots = Stage.Current.Board.activeSlots;
            List<BlockRemover> removerList = Stage.Current.Board.removerList.removers;

            for (int i = 0; i < slots.Count; ++i)
            {
                Slot slot = slots[i];

                if (null == slot ||
                    null == slot.block ||
                    slot.block.Type != BlockType.BTY_LOCK_TAP)
                {
                    continue;
                }

                LockTapBlock tapBlock = slot.block as LockTapBlock;
                // A lock already in the matching group or queued for removal is judged by the
                // second loop, not here.
                if (!group.Contains(tapBlock) &&
                    !IsBlockInRemoverList(tapBlock))
                {
                    if (tapBlock.JetsLeft == 0)
                    {
                        continue;
                    }

                    return false;
                }
            }

            // Also look at the remover list.
            for (int i = 0; i < removerList.Count; ++i)
            {
                List<Group> groups = removerList[i].groups;

                for (int j = 0; j < groups.Count; ++j)
                {
                    Group g = groups[j];

                    for (int k = 0; k < g.blocks.Count; ++k)
                    {
                        Block block = g.blocks[k].block;

                        if (null == block ||
                            block.Type != BlockType.BTY_LOCK_TAP)
                        {
                            continue;
                        }

                        LockTapBlock tapBlock = block as LockTapBlock;
                        if (tapBlock.JetsLeft > 0)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// True when any group of any pending remover contains block.
        /// </summary>
        private static bool IsBlockInRemoverList(Block block)
        {
            List<BlockRemover> removerList = Stage.Current.Board.removerList.removers;

            for (int i = 0; i < removerList.Count; ++i)
            {
                List<Group> groups = removerList[i].groups;

                for (int j = 0; j < groups.Count; ++j)
                {
                    Group g = groups[j];

                    if (g.Contains(block))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Sets up a big monster lock on this slot with a ring of child locks around it. It returns
        /// false, after unsubscribing the match events Initialize added, when any ring slot cannot
        /// take a child. The call order matters: Initialize caches originalLockPos and the sprite
        /// transform, InitializeBigCenterBlock creates Children and fromPos, and AddChildBlocks
        /// uses both.
        /// </summary>
        public bool InitializeBig(Block block,
                                  float autoClearDuration,
                                  int reqJetCount,
                                  StageMonster monster)
        {
            Monster = monster;

            LockedBlock = block;
            LockedBlock.Position = Position;
            InitializeChains(false);

            // TimeReduction is the number of seconds AddTime removes when this lock's countdown
            // expires.
            BlockProps_BTY_LOCK_TAP props = new BlockProps_BTY_LOCK_TAP
            {
                ReqJetCount = reqJetCount,
                TimeReduction = 3f,
                AutoClearDuration = autoClearDuration,
                isGimmick = false
            };

            // The sprite must be active before Initialize caches its transform and position.
            sprite.gameObject.SetActive(true);
            Initialize(BlockId.BBS_LOCK_TAP, props);

            InitializeBigCenterBlock(Slot.hc);
            // Radius 1 places one child in every neighbour direction; with reqJetCount <= 1 no
            // children are made and the call succeeds.
            if (!AddChildBlocks(Slot.hc, 1, reqJetCount))
            {
                Stage.Current.Logic.GroupMatchedEvent -= OnGroupMatched;
                Stage.Current.Logic.GroupRemovedEvent -= OnGroupRemoved;
                return false;
            }

            // Applies the scale for the freshly reset shake state before the first tick.
            UpdateScale();
            SetCriticalTap(monster);
            AudioUtils.FireCustomEvent("EnemySpawn01");
            AudioUtils.FireCustomEvent("LockBlockSpawn1");

            // Routes the monster's damage numbers to this lock's label, drawn at double size.
            monster.damageLabel = damageLabel;
            damageLabel.textObject.gameObject.transform.localScale = new Vector3(2f, 2f, 1f);

            // Clears neighbour slots that may still be listed from an earlier use of this pooled
            // block.
            LockedSlots.Clear();
            // Leaves the lock and its children Hidden until SetActive(true) moves them to
            // MoveIntoPosition.
            SetActive(false);
            return true;
        }

        /// <summary>
        /// Makes this a ring child over the block already in its slot. A child has no monster and
        /// no countdown; it only moves in, and its parent decides when it breaks. It unsubscribes
        /// its own match events, because the parent routes child matches through ContainsChildren.
        /// </summary>
        public void InitializeAsChild(Block block,
                                      Vector3 fromPos,
                                      Vector3 parentOriginalLockPos,
                                      int reqJetCount = 3)
        {
            Monster = null;

            LockedBlock = block;
            LockedBlock.Position = Position;

            BlockProps_BTY_LOCK_TAP props = new BlockProps_BTY_LOCK_TAP
            {
                ReqJetCount = reqJetCount,
                TimeReduction = 0f,
                AutoClearDuration = 0f,
                isGimmick = false
            };

            InitializeChains(false);

            Initialize(BlockId.BBS_LOCK_TAP, props);

            // Set after Initialize, because Initialize resets IsChild to false.
            IsChild = true;

            UpdateScale();

            // With the default reqJetCount of 3 the factor is 0.6, so the child rests 60% of the
            // way from the parent's lock toward its own slot.
            float t = JetLeftPositionT[Mathf.Clamp(JetsLeft, 0, JetLeftPositionT.Length - 1)];
            // originalLockPos here is the child's own, cached by Initialize a few lines above.
            toPos = Vector3.Lerp(parentOriginalLockPos, originalLockPos, t);

            this.fromPos = fromPos;
            if (null != cachedLockTransform)
            {
                cachedLockTransform.position = fromPos;
            }

            sprite.gameObject.SetActive(true);
            Stage.Current.Logic.GroupMatchedEvent -= OnGroupMatched;
            Stage.Current.Logic.GroupRemovedEvent -= OnGroupRemoved;

            state = State.MoveIntoPosition;
            // For example, a child 300 units from its start point arrives in 0.3 s.
            float duration = Vector3.Distance(fromPos, toPos) / MaxSpeed;
            timer.Set(duration);
        }

        /// <summary>
        /// Sets up a lock that flies in from fromPos, after an optional delay, and lands on this
        /// block. With moveLockedBlock set, the hidden block travels with it and grows from zero
        /// scale.
        /// </summary>
        public bool InitializeMoveToPosition(Block block,
                                             int reqJetCount,
                                             float autoClearDuration,
                                             Vector3 fromPos,
                                             bool moveLockedBlock = false,
                                             float delayDuration = 0f)
        {
            this.moveLockedBlock = moveLockedBlock;

            LockedBlock = block;
            // The hidden block's depth is kept so the lerped positions in TickMoveIntoPosition do
            // not change its z.
            lockedBlockPosZ = LockedBlock.Position.z;
            LockedBlock.Position = moveLockedBlock ? fromPos : Position;

            BlockProps_BTY_LOCK_TAP props = new BlockProps_BTY_LOCK_TAP
            {
                ReqJetCount = reqJetCount,
                TimeReduction = 3f,
                AutoClearDuration = autoClearDuration,
                isGimmick = false
            };

            sprite.gameObject.SetActive(true);

            InitializeChains();
            Initialize(BlockId.BBS_LOCK_TAP, props);
            UpdateScale();
            SetActive(false);

            if (null != cachedLockTransform)
            {
                // The flight target is the sprite's resting position captured by Initialize.
                toPos = cachedLockTransform.position;
            }

            // The start point is offset like the sprite and keeps the sprite's depth, so the
            // flight stays in one plane.
            this.fromPos = fromPos + lockOffset;
            if (null != cachedLockTransform)
            {
                this.fromPos.z = cachedLockTransform.position.z;
                cachedLockTransform.position = this.fromPos;
            }

            sprite.gameObject.SetActive(true);

            // The duration uses the fromPos argument, without lockOffset, so it is distance / 1000
            // seconds.
            float duration = Vector3.Distance(fromPos, toPos) / MaxSpeed;
            timer.Set(duration);
            delayTimer.Set(delayDuration);

            // The hint stays hidden during the flight; TickMoveIntoPosition shows it on arrival
            // for non-child locks.
            hint.gameObject.SetActive(false);

            // The chains stay hidden during the flight; TickMoveIntoPosition shows them on arrival
            // when there are no children or at most one jet is left.
            InitializeChains(false);
            state = State.MoveIntoPosition;
            return true;
        }

        /// <summary>
        /// Resets this pooled block for a new use. It loads JetsLeft and the countdown from the
        /// lock properties, creates or keeps the hidden block and copies its Id, sets the lock's
        /// block flags, caches the sprite's position and offset, and subscribes to match events.
        /// Callers then override the state and positions it leaves.
        /// </summary>
        public override void Initialize(BlockId id, BlockProperties props)
        {
            BelongStageId = Stage.Current.Resource.Id;
            IsChild = false;

            if (null != props)
            {
                // isGimmick is forced to true whatever the caller passed, before the base class
                // sees the properties.
                props.isGimmick = true;

                BlockProps_BTY_LOCK_TAP typedProps = (BlockProps_BTY_LOCK_TAP)props;
                JetsLeft = typedProps.ReqJetCount;
                timer.Set(typedProps.AutoClearDuration);

                // A zero or negative AutoClearDuration disables the countdown, so the lock can
                // only be broken by matches.
                if (typedProps.AutoClearDuration <= 0f)
                {
                    timer.IsEnabled = false;
                }
            }

            base.Initialize(BlockId.BBS_LOCK_TAP, props);

            // Keeps a LockedBlock the caller already assigned; otherwise allocates one from the
            // properties.
            LockedBlock = InitializeLockedBlock();
            if (null != LockedBlock)
            {
                // The lock takes the hidden block's Id, so OnGroupMatched accepts only groups of
                // that block's colour or colourless groups.
                Id = LockedBlock.Id;
            }

            IsAutoCleared = false;

            InitializeConnectors();

            // Matching follows the hidden block so the lock can join groups of its colour; with no
            // hidden block it is enabled.
            IsMatchingEnabled = null != LockedBlock ? LockedBlock.IsMatchingEnabled : true;
            CanSwap = false;
            CanDetonate = true;
            CanDrag = false;
            CanDrop = false;
            CanSelect = false;
            CanBeTakenByMonster = false;
            AllowFallThrough = true;
            IsLocked = true;

            // Default phase; the various Initialize entry points replace it afterwards.
            state = State.Countdown;

            isEnabled = false;

            cachedLockTransform = sprite.transform;
            if (null != cachedLockTransform)
            {
                // The offset's z is zeroed so adding it to world positions never changes depth.
                lockOffset = cachedLockTransform.localPosition;
                lockOffset.z = 0f;

                originalLockPos = cachedLockTransform.position;
            }

            // Cleared first, then recomputed by the toPos assignment at the end of this method.
            spriteOffset = Vector3.zero;

            UpdateVisualState();

            shakeDir = Vector3.zero;
            shakeT = 0f;
            shakeAmplitudeT = 0f;

            triggerDestroy = false;

            TapIcon.SetActive(false);
            bandaid.SetActive(false);

            InitializeHintText();

            Stage.Current.Logic.GroupMatchedEvent += OnGroupMatched;
            Stage.Current.Logic.GroupRemovedEvent += OnGroupRemoved;
            tapCoinAmountPerTouch = 15;
            // Picks how many of the upcoming taps pay coins.
            tapCoinClaimLimit = Stage.Current.Rand.RangeInt(TapCoinClaimLimitMin, TapCoinClaimLimitMax);
            // scaleTimer stays off until the last 3 seconds of the countdown.
            scaleTimer.Set(0f);
            scaleTimer.IsEnabled = false;

            // Both ends of the move start at the block position until a caller sets real ones.
            toPos = Position;
            fromPos = Position;
        }

        /// <summary>
        /// Besides the base setup, moves the damage label anchor up by 160 world units on every
        /// call and redirects the monster's damage label to this lock.
        /// </summary>
        public override void SetCriticalTap(StageMonster monster)
        {
            base.SetCriticalTap(monster);

            Vector3 pos = damageLabelAnchor.transform.position;
            pos.y += 160f;
            damageLabelAnchor.transform.position = pos;

            monster.damageLabel = damageLabel;
            damageLabel.textObject.gameObject.transform.localScale = new Vector3(2f, 2f, 1f);

            SetupCriticalLabel();
        }

        /// <summary>
        /// Switches from the broken lock to the tap phase. It cancels skills and hides the skill
        /// bar until TickRemoveBandaid shows it again, frees the hidden block with its break
        /// effect, restores the monster's own damage label, and starts a 0.2 s BreakIce that grows
        /// the bandaid from zero.
        /// </summary>
        public void StartCriticalTap()
        {
            Stage.Current.CancelAllSkills();
            Hud.Instance.skillBar.SetActive(false);

            if (null != LockedBlock)
            {
                if (LockedBlock.BreakVfx)
                {
                    LockedBlock.BreakFx();
                    AudioUtils.FireCustomEvent("BlockBreak");
                }

                // The hidden block is freed here for good, so LockedBlock stays null for the rest
                // of the tap phases and Tick relies on StayActive to keep running.
                LockedBlock.Slot.visual.ShowBg(false);
                BlockPool.Instance.Free(LockedBlock);
                LockedBlock = null;
            }

            Monster.damageLabel = Monster.originalDamageLabel;
            damageLabel.textObject.gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
            hint.gameObject.SetActive(false);

            bandaid.SetActive(true);
            bandaidAnim.Stop();
            // The bandaid starts at zero scale; TickBreakIce grows its anchor.
            bandaid.transform.localScale = Vector3.zero;

            sprite.gameObject.SetActive(false);
            Slot.visual.Show(false, true);
            Slot.visual.ShowBg(false);
            tapShakeTimer = 0f;

            timer.Set(MinShakeAmplitude);
            state = State.BreakIce;
        }

        /// <summary>
        /// Hides the lock or starts its move-in, and passes the same call on to every child.
        /// Activating needs a non-null LockedBlock, because its connections are cleared here.
        /// </summary>
        public override void SetActive(bool active)
        {
            base.SetActive(active);

            state = active ? State.MoveIntoPosition : State.Hidden;
            if (active)
            {
                LockedBlock.SetConnections(0);
            }

            sprite.gameObject.SetActive(active);

            if (null == Children)
            {
                return;
            }

            for (int i = 0; i < Children.Count; ++i)
            {
                LockTapBlock child = Children[i];
                child.SetActive(active);
            }
        }

        /// <summary>
        /// Handles a match that touched one of the ring children. It arms the child flash that
        /// UpdateFlashChildren plays, flings a spinning lock from each child, then spends one jet.
        /// </summary>
        public void OnChildMatched(Group unlockGroup)
        {
            if (null == Children || Children.Count == 0)
            {
                return;
            }

            childFlashTimer.Set(0f);
            SpawnChildrenSpinningLocks();
            JetsLeft--;
        }

        /// <summary>
        /// Progress from 0 to 1 of the bandaid removal animation, or 0 in any other state.
        /// </summary>
        public float RemoveBandaidT()
        {
            return (state == State.RemoveBandaid) ?
                tapTimer.Normalized() :
                0f;
        }

        /// <summary>
        /// Handles a board touch during the tap phase. Only touches on this slot or a neighbour
        /// count, and only in the Tap state with a monster. Taps 1 to 19 are missed attacks that
        /// show the running count; tap 20 deals damage equal to 20 times the hero's attack power
        /// plus 20% of the monster's health points. For example, attack power 50 and health 1000
        /// give 1000 + 200 = 1200.
        /// </summary>
        public void OnTouchSlot(Slot slot)
        {
            // Touch events from another current stage are ignored.
            if (Stage.Current.Resource.Id != BelongStageId)
            {
                return;
            }

            if (!CheckTapBandaid(slot))
            {
                return;
            }

            SpawnTapCoins();
            tapFeedbackTimer.Set(0.15f);
            tapCount += 1;

            bool isCriticalHit = (tapCount == CriticalTapCount);
            // Only the critical tap lets the monster take damage; for the others TakeDamageEnabled
            // is false while OnMissedAttack runs.
            Monster.TakeDamageEnabled = isCriticalHit;
            DamageMetadata dmgInfo = new DamageMetadata
            {
                AttackGroup = new Group(),
                AllClearDamage = false,
                Source = isCriticalHit ? DamageSource.TAP_CRITICAL : DamageSource.TAP,
                EnableDamageLabel = false,
                HitPosition = Position,
            };

            Stage logic = Stage.Current;
            // The damage source is the main hero template for the player's block id.
            StageHero otherHero = CharacterPool.Instance.GetHeroTemplate(logic.MyBlockId, CharacterRole.Main);
            float damagePoints = CriticalTapCount * otherHero.CalculateAttackPower(Monster) +
                                 Monster.LevelProps.healthPoints * CriticalTapDamagePercentage;

            if (isCriticalHit)
            {
                Monster.OnDamage(otherHero, damagePoints, Monster.Position, dmgInfo);
                DisplayDamage((int)damagePoints);
            }
            else
            {
                Monster.OnMissedAttack(otherHero, damagePoints, Monster.Position, dmgInfo);
                DisplayTapCount(tapCount);
            }

            // A monster killed by this tap also drops one more batch of tap coins.
            if (Monster.IsDead)
            {
                AudioUtils.FireCustomEvent("EnemyRapidTapSuccess");
                UIFlyingCoin.CreateCoins(Position, tapCoinAmountPerTouch, true);
            }

            // Cancels the board's slot touch so the tap does not continue as a board touch.
            logic.Board.CancelSlotTouch();

            if (isCriticalHit)
            {
                TapIcon.SetActive(false);

                // Starts the critical label's rocking from a random target angle between -30 and
                // 30 degrees.
                criticalShakeTimer.Set(0f);
                criticalToAngle = Stage.Current.Rand.RangeFloat(-30f, 30f);
                criticalLabel.gameObject.SetActive(false);
                criticalLabelTransform.localPosition = CriticalFromPos;
                TapIcon.transform.localPosition = CriticalTapFromPos;

                BoardVfx.Instance.cameraShake.Shake(MaxShakePosOffset, 1f);
                bandaidSprite.gameObject.SetActive(false);
                bandaidAnim.Stop();

                SimulationRandom random = Stage.Current.Rand;
                // RangeInt(0, 2) * 2 - 1 maps 0 to -1 and 1 to +1, so the bandaid flies 300 to 600
                // units to the left or the right.
                float xRange = random.RangeFloat(300f, 600f) * ((random.RangeInt(0, 2) * 2) - 1);
                float yDist = random.RangeFloat(1200f, 1800f);
                float dur = random.RangeFloat(0.5f, 0.8f);
                bandaidSprite.transform.localScale = new Vector3(6f, 6f, 1f);
                StageLockClear.CreateFlyOffscreen(bandaidSprite, Position, xRange, yDist, 360f, dur);

                AudioUtils.FireCustomEvent("EnemyTitanOakCriticalHit");
                AudioUtils.FireCustomEvent("EnemyTitanOakDamageShake");
                // Clears the ring of valid element blocks around the slot and locks those slots
                // until DestroyOnSuccess.
                BreakSurroundingBlocks();

                iceBreakTimer.Set(0.3f);
                // A zero timer lets BreakBandaid hand over to ShowCritical on the next tick;
                // leaving Tap also makes CheckTapBandaid reject any further touches.
                timer.Set(0f);
                state = State.BreakBandaid;
            }
        }

        /// <summary>
        /// Marks the lock as broken by unlockGroup and hides it. GroupRemovedEvent stays subscribed
        /// so OnGroupRemoved can see that group's removal and set triggerDestroy, which
        /// TickDestroyLock waits for.
        /// </summary>
        public void Unlock(Group unlockGroup)
        {
            IsMatchingEnabled = false;
            this.unlockGroup = unlockGroup;
            Stage.Current.Logic.GroupMatchedEvent -= OnGroupMatched;

            sprite.gameObject.SetActive(false);
            SetConnections(0);
            state = State.DestroyLock;
        }

        /// <summary>
        /// Starts a shake that pushes the lock away from fromPos: the direction is the unit vector
        /// from fromPos to the lock sprite, flattened to XY, or zero when the two points coincide.
        /// The amplitude starts at 1 and decays to 0 in 0.4 s.
        /// </summary>
        public void StartShake(Vector3 fromPos)
        {
            Vector3 dir = Vector3.zero;

            if (null != cachedLockTransform)
            {
                dir = cachedLockTransform.position - fromPos;
            }

            float d = Vector3.SqrMagnitude(dir);
            shakeDir = Vector3.zero;

            if (d != 0f)
            {
                shakeDir = dir.normalized;
                shakeDir.z = 0f;
            }

            shakeT = 0f;
            shakeAmplitudeT = 1f;
            minShakeAmplitudeT = 0f;
            shakeSpeed = MaxShakeSpeed;
            AudioUtils.FireCustomEvent("LockBlockShake");
        }

        /// <summary>
        /// Flings a decorative copy of the lock sprite. Vertical distance is 800 to 1000, duration
        /// 1.5 to 2 s, scale 0.7 to 0.85, and the copy spins three full turns per second of
        /// duration.
        /// </summary>
        private void SpawnSpinningLock(Vector3 position, float xRange)
        {
            float yDist = Stage.Current.Rand.RangeFloat(800f, MaxSpeed);
            float duration = Stage.Current.Rand.RangeFloat(1.5f, 2f);
            float scale = Stage.Current.Rand.RangeFloat(0.7f, 0.85f);
            StageLockClear.Create(sprite, position, xRange, yDist, -300f, duration * 360f * 3f, duration, scale);
        }

        public void SpawnSpinningLock()
        {
            // The horizontal range is 300 to 600 units, to a random side.
            SpawnSpinningLock(Position, Stage.Current.Rand.RangeFloat(300f, 600f) * ((Stage.Current.Rand.RangeInt(0, 2) * 2) - 1));
        }

        /// <summary>
        /// Match handler; it always returns true. Matches touching a child are sent to
        /// OnChildMatched. Otherwise the group must contain this lock and have its Id or no Id.
        /// While children remain, the lock's own hits only stop the shake. Without children each
        /// hit spends a jet, and the last one either starts the tap phase, when a monster is
        /// attached, or unlocks.
        /// </summary>
        private bool OnGroupMatched(Group group)
        {
            // Only a lock in Countdown can be hit; moving, hidden or breaking locks ignore
            // matches.
            if (state != State.Countdown)
            {
                return true;
            }

            if (Stage.Current.Resource.Id != BelongStageId)
            {
                return true;
            }

            // Child matches are checked before the colour test, so they use each child's own Id in
            // ContainsChildren.
            if (ContainsChildren(group))
            {
                OnChildMatched(group);
                return true;
            }

            // Only a group of this block's colour, or a colourless group (BlockId.NULL), can hit
            // the lock.
            if (group.id != Id && group.id != BlockId.NULL)
            {
                return true;
            }

            if (!group.Contains(this))
            {
                return true;
            }

            // Stops the hidden block's shake when the lock is hit.
            EnableShake(false, 0f, -1f);
            if (null != Children && Children.Count != 0)
            {
                return true;
            }

            JetsLeft -= 1;
            if (JetsLeft > 0)
            {
                // With jets left the children are pulled inward or the extra chains are flung off.
                UpdateVisualState();
                return true;
            }

            SpawnSpinningLock();
            AudioUtils.FireCustomEvent("Bubble00");

            // When a monster is waiting for the last lock and nothing else still needs jets, it
            // goes to SetCriticalTap here and is cleared, so only one lock receives it.
            if (null != BossTapBlock.LastBlockMonster && IsLastTapBlock(group))
            {
                SetCriticalTap(BossTapBlock.LastBlockMonster);
                BossTapBlock.LastBlockMonster = null;
            }

            if (null != Monster)
            {
                StartCriticalTap();
            }
            else
            {
                Unlock(group);
            }

            return true;
        }

        /// <summary>
        /// Keeps the lock alive when a group that contains it is removed: DestroyOnFree is turned
        /// off and the slot points back at this block. Children already flagged by their parent
        /// skip this and go away.
        /// </summary>
        public override void OnRemoved(Group group, int blockIndex, int subBlockIndex)
        {
            base.OnRemoved(group, blockIndex, subBlockIndex);

            if (IsChild && triggerDestroy)
            {
                return;
            }

            EnableShake(false, 0f, -1f);
            DestroyOnFree = false;
            if (null != Slot)
            {
                Slot.block = this;
            }
            AudioUtils.FireCustomEvent("Bubble01");
        }

        /// <summary>
        /// Finishes an unlock. Once no jets remain and the removed group is the one that broke the
        /// lock, it sets triggerDestroy, reports the unlock to the logic, and unsubscribes itself;
        /// TickDestroyLock then calls DestroyLock.
        /// </summary>
        private bool OnGroupRemoved(Group group)
        {
            if (Stage.Current.Resource.Id != BelongStageId)
            {
                return true;
            }

            if (JetsLeft > 0 || group != unlockGroup)
            {
                return true;
            }

            unlockGroup = null;
            triggerDestroy = true;
            Stage.Current.Logic.OnBlockUnlocked(null, this);
            Stage.Current.Logic.GroupRemovedEvent -= OnGroupRemoved;
            return true;
        }

        /// <summary>
        /// Per-frame update for top-level locks only; children run through TickChild from their
        /// parent. It runs during Play while the hidden block exists and is in place, or in any tap
        /// phase, where the hidden block has already been freed.
        /// </summary>
        public override void Tick(float dt)
        {
            if (IsChild)
            {
                return;
            }

            // Read as Play failing, or (no hidden block or not in place) while not in a StayActive
            // state.
            if (Stage.Current.State != StageState.Play ||
                (null == LockedBlock || !IsInPlace) && !StayActive())
            {
                return;
            }

            base.Tick(dt);

            switch (state)
            {
                case State.Hidden:
                {
                    break;
                }
                case State.MoveIntoPosition:
                {
                    TickMoveIntoPosition(dt);
                    break;
                }

                case State.Countdown:
                {
                    TickCountdown(dt);
                    break;
                }

                case State.BreakIce:
                {
                    TickBreakIce(dt);
                    break;
                }

                case State.DestroyLock:
                {
                    TickDestroyLock(dt);
                    break;
                }

                case State.Tap:
                {
                    TickTap(dt);
                    break;
                }

                case State.RemoveBandaid:
                {
                    TickRemoveBandaid(dt);
                    break;
                }

                case State.BreakBandaid:
                {
                    TickBreakBandaid(dt);
                    break;
                }

                case State.ShowCritical:
                {
                    TickShowCritical(dt);
                    break;
                }

                default:
                {
                    break;
                }
            }

            // The tap and critical phases own the visuals, so outline flashing, shake, child
            // updates and connections pause during them.
            if (state != State.ShowCritical &&
                state != State.BreakBandaid &&
                state != State.Tap)
            {
                UpdateOutline();
                UpdateShake(dt);
                UpdateFlashChildren(dt);
                UpdateConnections();
                TickChildren(dt);
                flashSlots.Clear();
            }

            // The damage label keeps ticking in every state so monster damage numbers animate.
            if (null != damageLabel)
            {
                damageLabel.Tick(dt);
            }
        }

        /// <summary>
        /// States that keep Tick running after the hidden block is gone.
        /// </summary>
        private bool StayActive()
        {
            return
                state == State.Tap ||
                state == State.BreakIce ||
                state == State.BreakBandaid ||
                state == State.RemoveBandaid ||
                state == State.ShowCritical;
        }

        /// <summary>
        /// Per-frame update a parent runs for each child. isEnabled is cleared while an enemy wave
        /// spawns and set again in Play, so it holds its last value in any other stage state. Only
        /// the move-in and destroy phases act here, followed by shake, connections and the hidden
        /// block's own tick.
        /// </summary>
        public void TickChild(float dt)
        {
            isEnabled &= !(Stage.Current.State == StageState.SpawnEnemyWave);
            isEnabled |= Stage.Current.State == StageState.Play;

            // Returns when disabled, or when the hidden block is missing or not in place and the
            // state is not Tap.
            if (!isEnabled || (null == LockedBlock || !IsInPlace) && state != State.Tap)
            {
                return;
            }

            base.Tick(dt);
            switch (state)
            {
                case State.Hidden:
                {
                    break;
                }

                case State.MoveIntoPosition:
                {
                    TickMoveIntoPosition(dt);
                    break;
                }

                case State.DestroyLock:
                {
                    TickDestroyLock(dt);
                    break;
                }

                default:
                {
                    break;
                }
            }

            UpdateShake(dt);
            UpdateConnections();

            if (null != LockedBlock)
            {
                LockedBlock.Tick(dt);
            }
        }

        /// <summary>
        /// Called from Tick, so children advance only while the parent is ticking outside the tap
        /// phases.
        /// </summary>
        private void TickChildren(float dt)
        {
            if (null == Children || Children.Count == 0)
            {
                return;
            }
            for (int i = 0; i < Children.Count; ++i)
            {
                LockTapBlock child = Children[i];
                child.TickChild(dt);
            }
        }

        /// <summary>
        /// Waits out delayTimer, then moves the sprite from fromPos to toPos while it grows from
        /// zero to GooScale. On arrival it shows the hint and chains as allowed, switches to
        /// Countdown with the full auto-clear time, shakes the lock away from its start point, and
        /// parents the hidden block under this block.
        /// </summary>
        private void TickMoveIntoPosition(float dt)
        {
            delayTimer.Update(dt);
            if (!delayTimer.IsFinished)
            {
                return;
            }

            timer.Update(dt);
            if (timer.IsFinished)
            {
                hint.gameObject.SetActive(!IsChild);
                if ((null == Children || JetsLeft <= 1))
                {
                    if (!IsChild)
                    {
                        InitializeChains();
                    }
                }
                state = State.Countdown;
                // The countdown restarts here at full length, so time spent moving in is not
                // deducted.
                float autoClearDuration = ((BlockProps_BTY_LOCK_TAP)Props).AutoClearDuration;
                timer.Set(autoClearDuration);
                timer.IsEnabled = autoClearDuration > 0f;
                // The shake points from the start of the flight to the lock, so the lock bounces
                // as it lands.
                StartShake(fromPos);

                sprite.transform.position = toPos;
                // A block that travelled with the lock lands on the exact target and keeps its own
                // depth.
                if (moveLockedBlock)
                {
                    Vector3 pos = toPos;
                    pos.z = lockedBlockPosZ;
                    LockedBlock.Position = pos;
                    LockedBlock.cachedTransform.localScale = Vector3.one;
                }

                if (null != LockedBlock)
                {
                    LockedBlock.transform.parent = cachedTransform;
                }

                return;
            }

            // At t = 0.5 the sprite sits halfway along the path at scale 0.375 in x and y.
            float t = timer.Normalized();
            if (null != cachedLockTransform)
            {
                Vector3 pos = Vector3.Lerp(fromPos, toPos, t);
                cachedLockTransform.position = pos + lockOffset;
                cachedLockTransform.localScale = Vector3.Lerp(Vector3.zero, GooScale, t);
                if (moveLockedBlock)
                {
                    Vector3 blockPos = pos;
                    blockPos.z = lockedBlockPosZ;
                    LockedBlock.Position = blockPos;
                    LockedBlock.cachedTransform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, t);
                }
            }
        }

        /// <summary>
        /// Runs the auto-clear countdown; nothing happens when the timer is disabled. In the last 3
        /// seconds scaleTimer pulses the lock every second and shakes it and its children toward
        /// the stage timer. On expiry a top-level lock unsubscribes, sends a projectile to the
        /// stage timer that subtracts TimeReduction, destroys itself, and reports failure to the
        /// monster's skill.
        /// </summary>
        private void TickCountdown(float dt)
        {
            if (!timer.IsEnabled)
            {
                return;
            }

            UpdateHint();

            timer.Update(dt);
            if (timer.TimeLeft < 3f)
            {
                if (!scaleTimer.IsEnabled)
                {
                    scaleTimer.IsEnabled = true;
                }

                scaleTimer.Update(dt);
                if (scaleTimer.IsFinished)
                {
                    scaleTimer.Set(1f);
                    // The argument is this position mirrored away from the HUD timer, so the shake
                    // direction points toward the timer.
                    StartShake(Position + (Position - Hud.Instance.stageTimer.transform.position));
                    ShakeChildren();
                }
            }

            if (!timer.IsFinished)
            {
                return;
            }

            // Children never expire on their own; their parent's expiry destroys them through
            // DestroyLock.
            if (IsChild)
            {
                return;
            }

            Stage.Current.Logic.GroupMatchedEvent -= OnGroupMatched;
            Stage.Current.Logic.GroupRemovedEvent -= OnGroupRemoved;
            cachedLockTransform.localScale = GooScale;

            // The time penalty and its projectile are skipped when the stage logic disables timer
            // reductions from gimmicks.
            if (!Stage.Current.Logic.DisableTimeReductionByGimmick)
            {
                BlockProps_BTY_LOCK_TAP props = (BlockProps_BTY_LOCK_TAP)Props;

                StageProjectile.Create(sprite, Position, Hud.Instance.stageTimer.transform.position, 2200f, 0.3f, delegate(StageProjectile proj)
                {
                    // Compared with dt of the frame in which the lock expired, so the sound plays
                    // only while the projectile has been alive for less than that.
                    if (proj.timer.CurrentTime < dt)
                    {
                        AudioUtils.FireCustomEvent("LockBlockShake");
                    }

                    if (proj.timer.IsFinished)
                    {
                        proj.CachedTransform.localScale = Vector3.one;

                        Stage.Current.Logic.AddTime(-props.TimeReduction);
                        // The floating text shows the penalty, for example "-3", and is skipped
                        // for a zero penalty.
                        if ( props.TimeReduction != 0f )
                            Hud.Instance.SpawnFloatingText("-" + props.TimeReduction.ToString(), proj.toPos, Color.red, 1f, false);

                        AudioUtils.FireCustomEvent("LockBlockSplode");

                        Transform splode = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombSplode, proj.toPos).transform;
                        splode.localScale = Vector3.one;

                        BoardVfx.Instance.cameraShake.Shake(4f, MaxShakeScale);
                        Hud.Instance.ScreenFlash(new Color(1f, 0f, 0f, 0.6f), 0.5f);
                    }
                    else
                    {
                        float t = proj.timer.Normalized();
                        // 5.6 * (t - t²) is 0 at both ends and peaks at t = 0.5 with 1.4, so the
                        // projectile swells and shrinks in flight.
                        Vector3 size = Vector3.one * 1.4f * 4f * (-t * t + t);
                        size.z = 1f;
                        proj.CachedTransform.localScale = size;
                    }
                });
            }

            IsAutoCleared = true;
            DestroyLock();

            // A lock without its own monster still reports to the pending last-block monster, if
            // any.
            StageMonster monster = (null != Monster ? Monster : BossTapBlock.LastBlockMonster);
            if (null != monster)
            {
                if (null != monster.Skill)
                {
                    monster.Skill.OnFail();
                }
                monster.damageLabel = monster.originalDamageLabel;
            }
        }

        /// <summary>
        /// Clears every other monsterless lock still in Countdown on each tick, and grows the
        /// bandaid anchor to BandaidFromScale along t² over 0.2 s. It then sets up the 5 s tap
        /// window: tap count reset, tap icon shown, bandaid clip playing, touch handler subscribed.
        /// </summary>
        private void TickBreakIce(float dt)
        {
            DestroyAllTapBlocks();
            timer.Update(dt);
            if (!timer.IsFinished)
            {
                float t = timer.Normalized();
                bandaidAnchor.localScale = Vector3.Lerp(Vector3.zero, BandaidFromScale, t * t);
                return;
            }

            Slot.visual.Show(false, true);
            Slot.visual.ShowBg(false);
            tapCount = 0;
            TapIcon.SetActive(true);
            TapIcon.transform.localPosition = CriticalTapFromPos;

            bandaidAnim.Play("LockTapBlockBandaid");
            bandaidAnimationState = bandaidAnim["LockTapBlockBandaid"];
            bandaidAnimationState.speed = 1f;
            bandaidAnchor.localScale = BandaidFromScale;

            // Removing before adding leaves exactly one subscription even if this runs more than
            // once.
            Stage.Current.Logic.TouchSlotEvent -= OnTouchSlot;
            Stage.Current.Logic.TouchSlotEvent += OnTouchSlot;
            // The feedback pulse stays off until the first accepted tap sets it.
            tapFeedbackTimer.IsEnabled = false;

            tapTimer.Set(5f);
            state = State.Tap;
        }

        /// <summary>
        /// Keeps shaking the broken lock until triggerDestroy is set, then destroys it.
        /// </summary>
        private void TickDestroyLock(float dt)
        {
            UpdateShake(dt);

            if (!triggerDestroy)
            {
                return;
            }

            DestroyLock();
        }

        /// <summary>
        /// Animates the tap window. The monster shakes while tapShakeTimer is positive. The bandaid
        /// grows with tap progress, for example 10 of 20 taps gives scale 0.8, and a tap makes it
        /// spring to about 1.8 times that for 0.15 s. In the last 1.5 s the bandaid clip speeds up
        /// as 1 + s², reaching 2 at the end; when the window closes the bandaid is removed.
        /// </summary>
        private void TickTap(float dt)
        {
            tapShakeTimer -= dt;
            if (tapShakeTimer > 0)
            {
                Monster.shakeRange = 5f;
            }

            tapFeedbackTimer.Update(dt);
            tapTimer.Update(dt);
            if (!tapTimer.IsFinished)
            {
                float fbt = tapFeedbackTimer.Normalized();
                float t = (float)tapCount / (float)CriticalTapCount;
                float scaleFb = tapFeedbackTimer.IsEnabled ?
                    1f + 0.8f * (-fbt * fbt + 1f) :
                    1f;

                float fromRatio = tapTimer.Duration - 1.5f;
                float toRatio = tapTimer.Duration;
                // s is 0 until 3.5 s have elapsed and 1 at 5 s; at 4.25 s it is 0.5, giving speed
                // 1.25.
                float tStartSpeedChange = Mathf.Clamp01((tapTimer.CurrentTime - fromRatio) /
                                                        (toRatio - fromRatio));

                bandaidAnimationState.speed = 1f +
                                               tStartSpeedChange * tStartSpeedChange;
                
                bandaidAnchor.localScale = Vector3.Lerp(BandaidFromScale, BandaidToScale, t) * scaleFb;
                TapIcon.transform.localPosition = Vector3.Lerp(CriticalTapFromPos, CriticalTapToPos, t);
                return;
            }

            // The window ran out without a critical hit, so the bandaid spins away over 0.5 s.
            tapTimer.Set(0.5f);
            state = State.RemoveBandaid;
            AudioUtils.FireCustomEvent("TutorialCharFlies02");
        }

        /// <summary>
        /// Spins the bandaid through 1080 degrees, three turns, while shrinking it to zero over 0.5
        /// s. It then brings back the skill bar, spawns the disappear effect at particle depth, and
        /// ends through DestroyOnSuccess.
        /// </summary>
        private void TickRemoveBandaid(float dt)
        {
            tapTimer.Update(dt);
            if (tapTimer.IsFinished)
            {
                Hud.Instance.skillBar.SetActive(true);

                Vector3 effectPos = Position;
                effectPos.z = UIDepthDefinition.IceBreakParticle;
                ObjectPool.Instance.SpawnObject(BoardVfx.Instance.secretDoorDisappear, effectPos);

                DestroyOnSuccess();
                AudioUtils.FireCustomEvent("CleanerBombDestroy");
                return;
            }

            float t = RemoveBandaidT();
            float tap = (float)tapCount / (float)CriticalTapCount;
            float tfb = tapFeedbackTimer.Normalized();
            float sfb = tapFeedbackTimer.IsEnabled ?
                1f + 0.8f * (-tfb * tfb + 1f) :
                1f;

            bandaidAnchor.localRotation = Quaternion.Euler(0f, 0f, 1080f * t);

            bandaidAnchor.localScale = Vector3.Lerp(BandaidFromScale, BandaidToScale, tap) * sfb * (1f - t);
        }

        /// <summary>
        /// Waits for timer, which the critical tap set to 0, then starts the 1.5 s ShowCritical
        /// with the coin fountain due after 0.4 s.
        /// </summary>
        private void TickBreakBandaid(float dt)
        {
            timer.Update(dt);
            if (timer.IsFinished)
            {
                criticalCoinTimer.Set(MaxShakeScale);

                timer.Set(1.5f);
                state = State.ShowCritical;

                return;
            }
        }

        /// <summary>
        /// Animates the critical label and ends through DestroyOnSuccess after 1.5 s. The coin
        /// fountain fires once after 0.4 s. The label rises along t², rocks toward a new random
        /// angle every 0.08 s with the range shrinking by (1 - t), and its scale combines a shake
        /// squash with a pop near the start.
        /// </summary>
        private void TickShowCritical(float dt)
        {
            timer.Update(dt);
            if (timer.IsFinished)
            {
                criticalLabel.gameObject.SetActive(false);
                DestroyOnSuccess();
                return;
            }

            criticalCoinTimer.Update(dt);
            if (criticalCoinTimer.IsEnabled && criticalCoinTimer.IsFinished)
            {
                criticalCoinTimer.IsEnabled = false;
                UIFlyingCoin.CreateCoinFountain(Position,
                                                666f,
                                                2000f,
                                                2500f,
                                                CriticalTapCoinBonus,
                                                2f,
                                                1.2f);
            }

            float t = timer.Normalized();

            criticalShakeTimer.Update(dt);
            if (criticalShakeTimer.IsFinished)
            {
                criticalFromAngle = criticalToAngle;
                // New targets shrink with progress: at t = 0.5 the range is ±15 degrees.
                criticalToAngle = Stage.Current.Rand.RangeFloat(-30f, 30f) * (1f - t);
                criticalShakeTimer.Set(0.08f);
            }

            criticalLabelTransform.localPosition = Vector3.Lerp(CriticalFromPos, CriticalToPos, t * t);
            float shakeT = criticalShakeTimer.Normalized();
            float iAngle = Mathf.LerpAngle(criticalFromAngle, criticalToAngle, shakeT);
            criticalLabelTransform.localRotation = Quaternion.Euler(0, 0, iAngle);

            // With f = clamp01(5t), the pop term 4(f - f²) peaks at 1 when t = 0.1, doubling the
            // label's size, and is 0 from t = 0.2 on.
            float finishScale = Mathf.Clamp01(t * 5f);
            float s = 1f -
                     1.6f *
                     (-shakeT * shakeT + shakeT) *
                     (1f - t) +
                     4f * (-finishScale * finishScale + finishScale);
            criticalLabelTransform.localScale = CriticalScale * s;
        }

        /// <summary>
        /// Breaks the lock for good. It unsubscribes match events, frees this block to the pool,
        /// puts the hidden block back into the slot at originalLockPos, sets JetsLeft to 0, flings
        /// off every chain still showing, and destroys the children.
        /// </summary>
        public void DestroyLock()
        {
            Stage.Current.Logic.GroupMatchedEvent -= OnGroupMatched;
            Stage.Current.Logic.GroupRemovedEvent -= OnGroupRemoved;

            DestroyOnFree = true;
            BlockPool.Instance.Free(this);
            SpawnBlock(LockedBlock);
            LockedBlock = null;
            JetsLeft = 0;
            // With JetsLeft at 0 the test i >= -1 holds for every index, so every active chain
            // flies off.
            BreakChains();
            DestroyChildren();
        }

        /// <summary>
        /// Returns the existing hidden block, or allocates and initializes one from the lock
        /// properties and parents it under this block; without properties it returns the current
        /// value.
        /// </summary>
        private Block InitializeLockedBlock()
        {
            if (null == Props || null != LockedBlock)
            {
                return LockedBlock;
            }

            BlockProps_BTY_LOCK_TAP props = (BlockProps_BTY_LOCK_TAP)Props;
            Block block = null;

            block = BlockPool.Instance.Allocate(
                props.Block.Type,
                props.Block.Id,
                Position,
                BlockProperties.Create(
                    props.Block.Type,
                    props.Block.PropsJson),
                initialize: true);

            block.transform.parent = cachedTransform;
            return block;
        }

        public override void OnFree()
        {
            base.OnFree();
        }

        /// <summary>
        /// Returns the hidden block to the board at the slot under originalLockPos, unlocks that
        /// slot, shakes the block and adds gimmick score. Nothing happens without a block or
        /// without a slot there.
        /// </summary>
        private void SpawnBlock(Block block)
        {
            if (null == block)
            {
                return;
            }

            Slot slot = Stage.Current.Board.GetSlot(HexUtils.WorldToHex(originalLockPos));
            if (null == slot)
            {
                return;
            }

            block.ClearAdditiveColor(true);
            block.EnableShake(true, 5f, 1f);
            block.Slot = slot;
            block.transform.parent = transform.parent;
            slot.block = block;
            slot.isLocked = false;
            Stage.Current.AddGimmickScore(eGimmickId.BTY_GMK_LOCK_TAP);
        }

        /// <summary>
        /// With children, pulls each child toward the parent by the JetLeftPositionT factor for the
        /// remaining jets, for example 0.25 with 2 left, and stops the child's shake. Without
        /// children, resets the lock's scale and flings off chains the jet count no longer covers;
        /// with 2 jets left, chains from index 1 up go.
        /// </summary>
        private void UpdateVisualState()
        {
            if (null != Children && Children.Count > 0)
            {
                float t = JetLeftPositionT[Mathf.Clamp(JetsLeft, 0, JetLeftPositionT.Length - 1)];
                for (int i = 0; i < Children.Count; ++i)
                {
                    LockTapBlock child = Children[i];
                    
                    if (null != child && null != child.cachedLockTransform)
                    {
                        child.toPos = Vector3.Lerp(originalLockPos, child.originalLockPos, t);
                        child.cachedLockTransform.position = child.toPos + lockOffset;
                        child.EnableShake(false, 0f, -1f);
                    }
                }
            }
            else
            {
                cachedLockTransform.localScale = GooScale;
                BreakChains();
            }
        }

        /// <summary>
        /// Advances the shake and places the sprite at toPos plus up to 60 units along shakeDir,
        /// scaled by amplitude. When the amplitude reaches its floor the shake drops to idle: speed
        /// 2, no direction, and only the small wobble from UpdateScale remains. In Countdown and
        /// DestroyLock the hidden block also wobbles around originalLockPos, and the chains follow
        /// it.
        /// </summary>
        private void UpdateShake(float dt)
        {
            if (null == LockedBlock)
            {
                return;
            }

            if (state == State.MoveIntoPosition)
            {
                return;
            }

            shakeT += dt * shakeSpeed;
            // Wrapping keeps the phase in 0..2π so the float never grows large over a long
            // countdown.
            if (shakeT > 2f * Mathf.PI)
            {
                shakeT -= 2f * Mathf.PI;
            }

            shakeAmplitudeT -= ShakeAmplitudeDelta * dt;
            if (shakeAmplitudeT <= minShakeAmplitudeT)
            {
                minShakeAmplitudeT = 0f;
                shakeSpeed = 2f;
                shakeAmplitudeT = minShakeAmplitudeT;
                shakeDir = Vector3.zero;
            }

            UpdateScale();

            Vector3 toPos = this.toPos;
            Vector3 pos = toPos + ((0.5f * Mathf.Sin(shakeT) + 0.5f) * shakeDir) *
                          (shakeAmplitudeT * MaxShakePosOffset);

            if (null != cachedLockTransform)
            {
                pos.z = cachedLockTransform.position.z;
                cachedLockTransform.position = pos + lockOffset;
            }

            if (state == State.Countdown || state == State.DestroyLock)
            {
                float z = LockedBlock.Position.z;
                // Without children, diff is (1, 1) so the hidden block circles by 2 units (5% more
                // in y); with children it follows the unit vector from the lock to the block.
                Vector3 diff = (null == Children || Children.Count == 0) ? Vector3.one : (LockedBlock.Position - pos).normalized;
                diff.z = 0f;
                // The hidden block takes 30% of the lock's directional offset, so it lags behind
                // the lock.
                Vector3 posOffset = 0.3f * (0.5f * Mathf.Sin(shakeT) + 0.5f) * shakeDir * shakeAmplitudeT *
                    MaxShakePosOffset;
                posOffset.x += diff.x * 2f * Mathf.Sin(shakeT);
                posOffset.y += diff.y * 2f * 1.05f * Mathf.Cos(shakeT);
                posOffset.z = 0f;

                Vector3 blockPos = originalLockPos + posOffset;
                blockPos.z = z;
                LockedBlock.Position = blockPos;
                UpdateChains(posOffset, shakeT);
            }
        }

        /// <summary>
        /// Plays the child flash that OnChildMatched arms. Each ChildScaleDuration pulse flickers
        /// the children's alpha between 0.6 and 1.0, four cycles per pulse, and swings them
        /// outward. The swing runs from factor 0.1 at the pulse ends to 0.35 * (JetsLeft + 1) / 3
        /// mid-pulse, 0.35 with 2 jets left. When the flash ends, the children are unlocked if at
        /// most one jet remains, their colour is reset, and their positions are recomputed.
        /// </summary>
        private void UpdateFlashChildren(float dt)
        {
            if (!childFlashTimer.IsEnabled)
            {
                return;
            }

            childFlashTimer.Update(dt);
            if (childFlashTimer.IsFinished)
            {
                childFlashTimer.IsEnabled = false;
                if (JetsLeft <= 1)
                {
                    UnlockChildren(unlockGroup);
                }

                SetChildrenColor(Color.white);
                UpdateVisualState();
                return;
            }

            childScaleTimer.Update(dt);
            float t = childScaleTimer.Normalized();
            Color color = Color.white;
            color.a = MinShakeAmplitude * Mathf.Cos(25.132742f * t) + 0.8f;
            if (childScaleTimer.IsFinished)
            {
                childScaleTimer.Set(ChildScaleDuration);
            }

            if (null != Children && Children.Count > 0)
            {
                float s = Mathf.Lerp(MaxIdleScale, 0.35f * (JetsLeft + 1) / MaxJets, 4f * (-t * t + t));
                for (int i = 0; i < Children.Count; ++i)
                {
                    LockTapBlock child = Children[i];
                    child.toPos = Vector3.Lerp(originalLockPos, child.originalLockPos, s);
                    child.sprite.color = color;

                    if (null != child.LockedBlock)
                    {
                        child.LockedBlock.EnableShake(true, 5f, 0.5f);
                    }
                }
            }
        }

        /// <summary>
        /// Tints every child's lock sprite; nothing happens without children.
        /// </summary>
        private void SetChildrenColor(Color color)
        {
            if (null == Children || Children.Count == 0)
            {
                return;
            }

            for (int i = 0; i < Children.Count; ++i)
            {
                LockTapBlock child = Children[i];
                child.sprite.color = color;
            }
        }

        /// <summary>
        /// Sets the sprite scale to GooScale plus a sine wobble. At full amplitude the extra scale
        /// swings up to 0.4, at rest up to 0.1, and y runs on a cosine 5% larger. During the final
        /// countdown each scaleTimer cycle adds a dip: the factor 2(l³ - l²) + 1 falls from 1 to
        /// about 0.70 at l = 2/3 and returns to 1 once a third of the cycle has passed.
        /// </summary>
        private void UpdateScale()
        {
            float wobbleX = (0.5f * Mathf.Sin(shakeT) + 0.5f) *
                       (shakeAmplitudeT * MaxShakeScale + MaxIdleScale * (1f - shakeAmplitudeT));
            float wobbleY = (0.5f * Mathf.Cos(shakeT) + 0.5f) *
                        (shakeAmplitudeT * MaxShakeScale + MaxIdleScale * (1f - shakeAmplitudeT)) * 1.05f;

            float scaleOpenEffect = 1f;
            if (scaleTimer.IsEnabled)
            {
                float l = 1f - Mathf.Clamp(scaleTimer.Normalized() * 3f, 0f, 1f);
                scaleOpenEffect = 2f * (l * l * l - l * l) + 1f;
            }

            Vector3 scale = scaleOpenEffect * (GooScale + new Vector3(wobbleX, wobbleY, 0f));
            scale.z = 1f;

            if (null != cachedLockTransform)
            {
                cachedLockTransform.localScale = scale;
            }
        }

        /// <summary>
        /// Places child locks on the hex ring of the given radius around centerHc, one per step,
        /// starting from the radius neighbour in direction 4 and walking radius steps in each
        /// direction. It first checks every ring slot, so either all children are placed or none.
        /// Each child wraps the block already in its slot, becomes that slot's block, and moves in
        /// from this lock's fromPos.
        /// </summary>
        private bool AddChildBlocks(HexCoord centerHc, int radius, int reqJetCount)
        {
            if (reqJetCount <= 1)
            {
                return true;
            }

            if (!CheckValidChildren(centerHc, radius))
            {
                return false;
            }

            Board board = Stage.Current.Board;
            HexCoord start = HexUtils.GetNeighbourRadius(centerHc, 4, radius);
            for (int direction = 0; direction < HexUtils.MaxNeighbours; ++direction)
            {
                for (int i = 0; i < radius; ++i)
                {
                    Slot newSlot = board.GetSlot(start);
                    LockTapBlock newBlock = BlockPool.Instance.Allocate(BlockType.BTY_LOCK_TAP, BlockId.BBS_LOCK_TAP, newSlot.Position, null, false) as LockTapBlock;
                    newBlock.IsInPlace = true;
                    newBlock.InitializeAsChild(newSlot.block, fromPos, originalLockPos);
                    newSlot.block = newBlock;
                    newBlock.Slot = newSlot;
                    Children.Add(newBlock);

                    start = HexUtils.GetNeighbour(start, direction);
                }
            }

            return true;
        }

        private void InitializeBigCenterBlock(HexCoord centerHc)
        {
            // Children must exist before AddChildBlocks adds to it; this also marks the lock as a
            // big lock for every Children null check.
            Children = new List<LockTapBlock>();

            HexCoord hc = HexUtils.GetNeighbourRadius(centerHc, 5, 1);
            Vector3 lockFromPos = HexUtils.HexToWorld(ref hc);

            // The lock lands on its own cached position with z shifted by -0.5, after starting one
            // hex away in direction 5.
            toPos = originalLockPos + Vector3.forward * -0.5f;
            fromPos = lockFromPos;
            if (null != cachedLockTransform)
            {
                cachedLockTransform.position = fromPos + lockOffset;
            }

            float duration = Vector3.Distance(fromPos, toPos) / MaxSpeed;
            timer.Set(duration);
        }

        /// <summary>
        /// Walks the same ring as AddChildBlocks and fails on the first slot IsValidSlot rejects.
        /// </summary>
        private bool CheckValidChildren(HexCoord centerHc, int radius)
        {
            Board board = Stage.Current.Board;
            HexCoord start = HexUtils.GetNeighbourRadius(centerHc, 4, radius);
            for (int direction = 0; direction < HexUtils.MaxNeighbours; ++direction)
            {
                for (int i = 0; i < radius; ++i)
                {
                    Slot slot = board.GetSlot(start);
                    if (!IsValidSlot(slot))
                    {
                        return false;
                    }

                    start = HexUtils.GetNeighbour(start, direction);
                }
            }

            return true;
        }

        /// <summary>
        /// Flags each child for destruction, unlocks and destroys it, then empties the list so the
        /// parent counts as childless from now on.
        /// </summary>
        private void UnlockChildren(Group unlockGroup)
        {
            if (null == Children)
            {
                return;
            }

            for (int i = 0; i < Children.Count; ++i)
            {
                LockTapBlock child = Children[i];
                child.triggerDestroy = true;
                child.Unlock(unlockGroup);
                child.DestroyLock();
            }

            Children.Clear();
            flashSlots.Clear();
        }

        /// <summary>
        /// Destroys each child's lock, which puts the block it covered back on the board, then
        /// empties the list.
        /// </summary>
        private void DestroyChildren()
        {
            if (null == Children)
            {
                return;
            }

            for (int i = 0; i < Children.Count; ++i)
            {
                LockTapBlock child = Children[i];
                child.DestroyLock();
            }

            Children.Clear();
        }

        /// <summary>
        /// A slot qualifies only when it is unlocked and holds an in-place, unlocked, detonatable
        /// element block.
        /// </summary>
        private bool IsValidSlot(Slot slot)
        {
            return
                null != slot &&
                !slot.isLocked &&
                null != slot.block &&
                slot.block.IsInPlace &&
                !slot.block.IsLocked &&
                slot.block.CanDetonate &&
                StageLogic.IsElementBlockId(slot.block.Id);
        }

        /// <summary>
        /// True when the group contains any child whose Id matches the group's Id, or any child at
        /// all when the group has no Id.
        /// </summary>
        private bool ContainsChildren(Group group)
        {
            if (null == Children || null == group)
            {
                return false;
            }

            for (int i = 0; i < Children.Count; ++i)
            {
                LockTapBlock block = Children[i];
                if (group.id != block.Id && group.id != BlockId.NULL)
                {
                    continue;
                }

                if (group.Contains(block))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// When set, the hidden block travels and grows along with the lock during
        /// MoveIntoPosition.
        /// </summary>
        private bool moveLockedBlock;
        /// <summary>
        /// The hidden block's z, kept while its position is lerped.
        /// </summary>
        private float lockedBlockPosZ;

        /// <summary>
        /// Plays the tap sound on every accepted tap, but only the first tapCoinClaimLimit taps
        /// flash the monster, shake it for 1 s, pay coins and shake the camera. With a limit of 4,
        /// taps 1 to 4 pay 15 coins each, 60 in total.
        /// </summary>
        private void SpawnTapCoins()
        {
            AudioUtils.FireCustomEvent("EnemyRapidTap");

            if (tapCoinClaimCount >= tapCoinClaimLimit)
            {
                return;
            }

            Monster.FlashHit();
            tapShakeTimer = 1f;
            UIFlyingCoin.CreateCoins(Position, tapCoinAmountPerTouch, true);
            BoardVfx.Instance.cameraShake.Shake(MaxShakeSpeed, 0.3f);
            tapCoinClaimCount++;
        }

        private void ResetTapCoins()
        {
            tapCoinClaimCount = Mathf.Min(tapCoinClaimCount, TapCoinClaimLimitMax);
        }

        /// <summary>
        /// Accepts a touch only in the Tap state with a monster, and only on this slot or one of
        /// its neighbours. The neighbour walk starts one step out in direction 4 and steps once in
        /// each direction, going round the ring.
        /// </summary>
        private bool CheckTapBandaid(Slot slot)
        {
            if (state != State.Tap || null == Monster)
            {
                return false;
            }

            if (Slot == slot)
            {
                return true;
            }

            HexCoord hc = HexUtils.GetNeighbourRadius(Slot.hc, 4, 1);

            for (int i = 0; i < HexUtils.MaxNeighbours; ++i)
            {
                hc = HexUtils.GetNeighbour(hc, i);

                if (slot.hc == hc)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Copies this lock's edge flags onto the hidden block, except when hidden or with no
        /// block.
        /// </summary>
        private void UpdateConnections()
        {
            if (null == LockedBlock || state == State.Hidden)
            {
                return;
            }

            LockedBlock.SetConnections(currentEdgeFlag);
        }

        /// <summary>
        /// Each child shakes toward the HUD stage timer, with the same mirrored-point trick used in
        /// TickCountdown.
        /// </summary>
        private void ShakeChildren()
        {
            if (null == Children)
            {
                return;
            }

            for (int i = 0; i < Children.Count; i++)
            {
                LockTapBlock child = Children[i];
                child.StartShake(child.Position + (child.Position - Hud.Instance.stageTimer.transform.position));
            }
        }

        /// <summary>
        /// Shows the critical damage with the label's flash.
        /// </summary>
        private void DisplayDamage(int amount)
        {
            damageLabel.gameObject.SetActive(true);
            damageLabel.Play(0, amount, UIDamageAmount.eLabel.None, 1.8f, 4f, damageLabelAnchor);
            damageLabel.Flash();
        }

        /// <summary>
        /// Shows the running tap count in the damage label.
        /// </summary>
        private void DisplayTapCount(int count)
        {
            damageLabel.gameObject.SetActive(true);
            damageLabel.Play(0, count, UIDamageAmount.eLabel.None, 0.5f, ShakeAmplitudeDelta, damageLabelAnchor);
        }

        /// <summary>
        /// Caches the label transform that TickShowCritical animates and picks the Japanese or
        /// English critical texture from the damage label.
        /// </summary>
        private void SetupCriticalLabel()
        {
            criticalLabelTransform = criticalLabel.gameObject.transform;

            if (GameData.Instance.currentLanguage == eLanguages.ja)
            {
                criticalLabel.textureInfo = damageLabel.CriticalJA;
            }
            else
            {
                criticalLabel.textureInfo = damageLabel.CriticalEN;
            }
        }

        /// <summary>
        /// Ends a monster lock. It unsubscribes touches, frees this block, hides the tap visuals,
        /// tells the monster's skill it succeeded, and unlocks the neighbour slots emptied by
        /// BreakSurroundingBlocks.
        /// </summary>
        private void DestroyOnSuccess()
        {
            Stage.Current.Logic.TouchSlotEvent -= OnTouchSlot;

            DestroyOnFree = true;
            BlockPool.Instance.Free(this);

            TapIcon.SetActive(false);
            bandaid.SetActive(false);
            ResetTapCoins();
            if (null != Monster)
            {
                Monster.Skill.OnSuccess();
            }

            for (int i = 0; i < LockedSlots.Count; ++i)
            {
                LockedSlots[i].isLocked = false;
            }
            LockedSlots.Clear();
        }

        /// <summary>
        /// Flings a spinning lock from each child that still covers a block, outward to the side of
        /// the parent that child is on.
        /// </summary>
        private void SpawnChildrenSpinningLocks()
        {
            SimulationRandom random = Stage.Current.Rand;
            for (int i = 0; i < Children.Count; ++i)
            {
                LockTapBlock child = Children[i];
                if (null == child.LockedBlock || null == child.gameObject)
                {
                    continue;
                }

                float xRange = child.Position.x < Position.x ?
                    random.RangeFloat(-600f, -300f) :
                    random.RangeFloat(300f, 600f);
                SpawnSpinningLock(child.Position, xRange);
            }
        }

        /// <summary>
        /// Plays the break effect, then clears every neighbour holding a valid element block. Each
        /// one gets an ice-break effect in its block colour, is freed, and has its slot locked and
        /// hidden; the slot is remembered for DestroyOnSuccess.
        /// </summary>
        private void BreakSurroundingBlocks()
        {
            AudioUtils.FireCustomEvent("BlockBreak");
            BreakFx();

            Board board = Stage.Current.Board;
            HexCoord start = HexUtils.GetNeighbourRadius(Slot.hc, 4, 1);
            LockedSlots.Clear();
            for (int direction = 0; direction < HexUtils.MaxNeighbours; ++direction)
            {
                // The inner loop runs once per direction and steps start after it, so the walk
                // visits each neighbour once.
                for (int i = 0; i < 1; ++i, start = HexUtils.GetNeighbour(start, direction))
                {
                    Slot slot = board.GetSlot(start);
                    if (!IsValidSlot(slot))
                    {
                        continue;
                    }

                    Vector3 fxBreakPosition = slot.block.Position;
                    GameObject breakFx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxBreakBlock,
                                                                         fxBreakPosition + Vector3.forward * -10f);
                    breakFx.GetComponent<IceBreak>().SetColor(GameConfig.Instance.GetBlockIdColor(slot.block.Id));

                    slot.block.DestroyOnFree = true;
                    BlockPool.Instance.Free(slot.block);
                    slot.isLocked = true;
                    slot.visual.Show(false, true);
                    slot.visual.ShowBg(false);
                    LockedSlots.Add(slot);
                }
            }
        }

        private void InitializeHintText()
        {
            if (GameData.Instance.currentLanguage == eLanguages.ja)
            {
                hint.textureInfo = hintJA;
            }
            else
            {
                hint.textureInfo = hintEN;
            }
        }

        /// <summary>
        /// Flashes the connected same-match area under this lock and each child. isRecursiveLocked
        /// serves as the visited mark during the fill, and every marked slot is unmarked before
        /// returning.
        /// </summary>
        private void UpdateOutline()
        {
            flashSlots.Clear();

            FlashMatches(Slot, flashSlots);

            if (null != Children)
            {
                for (int i = 0; i < Children.Count; ++i)
                {
                    LockTapBlock child = Children[i];
                    FlashMatches(child.Slot, flashSlots);
                }
            }

            for (int i = 0; i < flashSlots.Count; ++i)
            {
                flashSlots[i].isRecursiveLocked = false;
            }

            flashSlots.Clear();
        }

        /// <summary>
        /// Depth-first fill. It flashes and marks slot, adds it to slots, and recurses into
        /// unmarked neighbours whose blocks match slot's block. An empty slot is flashed and added
        /// but not spread from.
        /// </summary>
        private void FlashMatches(Slot slot, List<Slot> slots)
        {
            if (null == slot)
            {
                return;
            }

            slot.visual.FlashOverlay();
            slot.isRecursiveLocked = true;

            HexCoord hc = slot.hc;
            slots.Add(slot);

            if (null == slot.block)
            {
                return;
            }

            Board board = Stage.Current.Board;
            for (int direction = 0; direction < HexUtils.MaxNeighbours; ++direction)
            {
                HexCoord otherHc = HexUtils.GetNeighbour(hc.q, hc.r, direction);
                Slot otherSlot = board.GetSlot(otherHc);

                if (null != otherSlot &&
                    !otherSlot.isRecursiveLocked &&
                    null != otherSlot.block &&
                    otherSlot.block.IsMatch(slot.block))
                {
                    FlashMatches(otherSlot, slots);
                }
            }
        }

        /// <summary>
        /// Fades the hint from white to clear between 1.7 s and 2.0 s of countdown time, for
        /// example half faded at 1.85 s, and hides it from 2.0 s on.
        /// </summary>
        private void UpdateHint()
        {
            if (!hint.gameObject.activeSelf)
            {
                return;
            }

            if (timer.CurrentTime >= 2f)
            {
                hint.gameObject.SetActive(false);
            }

            float t = Mathf.Clamp01((timer.CurrentTime - 1.7f) / (2f - 1.7f));
            hint.color = Color.Lerp(Color.white, ClearColor, t);
        }

        /// <summary>
        /// Shows chain i only when show is set and i &lt; JetsLeft - 1; any other call hides every
        /// chain.
        /// </summary>
        private void InitializeChains(bool show = true)
        {
            for (int i = 0; i < chains.Length; ++i)
            {
                chains[i].gameObject.SetActive(show && i < JetsLeft - 1);
            }
        }

        /// <summary>
        /// Flings each active chain that the jet count no longer covers to a random side, 300 to
        /// 600 units across and 1200 to 1800 up, over 0.5 to 0.8 s.
        /// </summary>
        private void BreakChains()
        {
            SimulationRandom random = Stage.Current.Rand;
            for (int i = 0; i < chains.Length; ++i)
            {
                if (chains[i].gameObject.activeSelf && i >= JetsLeft - 1)
                {
                    chains[i].gameObject.SetActive(false);

                    float xRange = random.RangeFloat(300f, 600f) * ((random.RangeInt(0, 2) * 2) - 1);
                    float yDist = random.RangeFloat(1200f, 1800f);
                    float dur = random.RangeFloat(0.5f, 0.8f);
                    StageLockClear.CreateFlyOffscreen(chains[i], Position, xRange, yDist, 360f, dur);
                }
            }
        }

        /// <summary>
        /// Moves every active chain to (1, 1) plus the hidden block's wobble offset, keeping its
        /// depth, and rocks it between 0 and 3 degrees. Chain i oscillates at (i + 1) * 0.5 times
        /// the shake phase.
        /// </summary>
        private void UpdateChains(Vector3 posOffset, float angle)
        {
            for (int i = 0; i < chains.Length; ++i)
            {
                if (!chains[i].gameObject.activeSelf)
                {
                    continue;
                }

                Transform chainTransform = chains[i].transform;
                float z = chainTransform.localPosition.z;
                float scalePeriod = (i + 1) * 0.5f;
                Vector3 pos = Vector3.one + posOffset;
                pos.z = z;

                chainTransform.localPosition = pos;
                chainTransform.localRotation = Quaternion.Euler(
                    0f, 0f,
                    3f * (0.5f * Mathf.Sin(angle * scalePeriod) + 0.5f));
            }
        }

        /// <summary>
        /// Clears every other lock on the board that has no monster and is still in Countdown. Each
        /// one is flagged, unlocked with this block's unlockGroup and destroyed, which puts its
        /// hidden block back; TickBreakIce calls this on every tick.
        /// </summary>
        private void DestroyAllTapBlocks()
        {
            List<Slot> slots = Stage.Current.Board.activeSlots;

            for (int i = 0; i < slots.Count; ++i)
            {
                Slot slot = slots[i];

                if (null == slot ||
                    null == slot.block ||
                    slot.block.Type != BlockType.BTY_LOCK_TAP)
                {
                    continue;
                }

                LockTapBlock tapBlock = slot.block as LockTapBlock;
                if (null != tapBlock.Monster)
                {
                    continue;
                }

                if (tapBlock.state != State.Countdown)
                {
                    continue;
                }

                tapBlock.triggerDestroy = true;
                tapBlock.Unlock(unlockGroup);
                tapBlock.DestroyLock();
            }
        }
    }
}

/*
 * Drives one enemy on the hex board as a per-frame state machine: Tick dispatches on state to the
 * spawn flight, idle movement and skills, snipe flights (BitchSlapped and Toss), the concussed
 * tap-for-coins phase, revival and final collection. Damage enters through OnDamage, which picks a
 * path by state; InflictDamage lowers health, keeps a running damage total for the label and hands
 * a lethal hit to SlayMonster, which leads through WaitForGaugeConcuss to DeadToCollect or, when
 * the death is final, through WaitForGaugeDie to DieForReal. The hit reflex magnitude and
 * direction together with shakeRange set the face's local offset and tilt each frame, while
 * bitchSlapFinalHC and the slot flag markedAsMonsterDestination reserve a landing hex during a
 * flight. Initialize caches the animation states that the ticks read, so it has to run before
 * Tick.
 */
using System.Collections.Generic;
using TelreVo.Game.Shared;
using TelreVo.Multiplayer;
using CharacterId = TelreVo.Game.Shared.eCharacterId;
using ElementTypeId = TelreVo.Game.Shared.eElementTypeId;
using UnityEngine;
using TelreVo.Math;
namespace TelreVo {
    public class StageMonster : StageCharacter {
        /// <summary>
        /// Normal is the single flight used by non-boss spawns; bosses go through BossIntro,
        /// BossOut and BossIn in that order, each phase's tick switching to the next one.
        /// </summary>
        public enum SpawnState
        {
            Normal = 0,
            BossIntro,
            BossOut,
            BossIn
        }

        /// <summary>
        /// The numeric order of these values matters: InflictDamage compares the state with
        /// DeadToCollect, so only the states declared before it can be slain by a hit without an
        /// attacker.
        /// </summary>
        public enum State {
          Idle,
          WaitToSpawn,
          SpawnBossJumpUp,
          Spawn,
          WaitForBoard,
          FlagAnimating,
          DeadToCollect,
          Collected, // Not part of game anymore
          BitchSlapped,
          Toss,
          MultiBitchSlapped,
          WaitForGaugeConcuss,
          WaitForGaugeDie,
          WaitToShrink,
          Recovering,
          SkillManaged,
          CriticalBossHit,
          Count
        }

        public enum MultiplayerSpawnState {
            MSS_IDLE,
            MSS_APEX_TO_CENTER,
            MSS_CENTER_TO_RIGHT,
            MSS_LEFT_TO_ROCKETPOS,
            MSS_COUNT,
        }
        
        public StageCharacterAnimationEventHandler animationEventHandler;
        public float scale = 1.0f;
        /// <summary>
        /// Unit direction of the last hit in the screen plane; together with LastHitReflexMagnitude
        /// (0 to 1, decaying in TickHitReflex) it drives the face offset. A positive magnitude also
        /// blocks block attaching and makes IsStationary false.
        /// </summary>
        private Vector3     _LastHitReflexDirection;
        private float       LastHitReflexMagnitude = 0;
        /// <summary>
        /// Offset is the reflex curve at the current magnitude, times 40, times the direction: if
        /// the curve gives 0.5 at magnitude 1 and the hit pushes right, the face moves 20 units
        /// right. It is zero once the reflex has ended or when the hit came from straight below.
        /// </summary>
        public Vector3      HitPositionOffset
        {
            get
            {
                if (LastHitReflexMagnitude <= 0 || LastHitReflexDirection == Vector3.up)
                {
                    return Vector3.zero;
                }

                return (BoardVfx.Instance.hitReflexCurve.Evaluate(LastHitReflexMagnitude)) * MaxHitReflexDistance * LastHitReflexDirection;
            }
        }

        /// <summary>
        /// Setting the direction also resets the spring value to plus or minus right by the sign of
        /// x (Mathf.Sign(0) is 1), so TickHitReflex then springs the face's up vector from sideways
        /// back toward the anchor's up, giving a tilt on each hit.
        /// </summary>
        private Vector3 LastHitReflexDirection
        {
            get
            {
                return _LastHitReflexDirection;
            }
            set
            {
                _LastHitReflexDirection = value;
                springValue = Vector3.right * Mathf.Sign(value.x);
            }
        }

        public           FXMonsterPocket       itemPocket;

        public HealthBar           healthBar;
        public MonsterSkill        Skill;
        public SkillTrigger       skillTrigger;
        public MonsterMovement     movement;
        public bool                MovementDisabled = false;
        public UIDamageAmount      damageLabel;
        public UIDamageAmount      originalDamageLabel;

        public Collider2D          touchCollider;

        public HealthBar           HealthBarInterface;
        
        private GameObject         auxFxReference;
        public exTextureInfo       levelUpTexInfo;

        /// <summary>
        /// Amplitude of the random face jitter in local units; TickShake lowers it by 20 per second
        /// and parks it at -1 when done, so a negative value means no shake. Initialize sets the
        /// per-hit range to 3 to 5 for bosses and 10 to 17 for others.
        /// </summary>
        public float               shakeRange = 0;
        private float              minShakeRange;
        private float              maxShakeRange;
        public Animation           faceAnimator = null;
        /// <summary>
        /// Blocks the monster has swallowed; OnAttach releases any held block before adding a new
        /// one, so at most one is held at a time.
        /// </summary>
        public List<Block>         specialBlocks = new List<Block>();
        public MonsterShield       Shield { get; set; }
        public bool                IsIdle { get { return state == State.Idle; } }

        public bool IsHidden { get; set; }
        public GameObject shadow;
        public Transform  offsetAnchor;
        public bool       IsAttackInProgress { get { return isAttackInProgress; } }

        public event VoidEventHandler BeforeActivateInBoard;

        public override bool IsCollected { get { return state == State.Collected; } }
        public bool BitchSlapEnabled { get; set; }
        public int StartingWaveIndex { get; set; }
        public int StartingSlotIndex { get; set; }
        public bool IsLeader { get; set; }
        public GameObject elementFx { get; private set; }
        public float maxHealth { get; set; }
        public State state { get; private set; }
        public bool diedFromElementalAttack { get; set; }
        public bool diedFromJetDamage { get; private set; }
        /// <summary>
        /// True during the spawn flight once its clock reaches 0.75; the spawn ticks use it to stop
        /// a boss moving and to let a mid boss reach at least full scale.
        /// </summary>
        public bool AtSpawnApex { get { return state == State.Spawn && spawnInTime >= 0.75f; } }
        public Group PreviousSnipeAttackerGroup { get; private set; }
        public bool SkillManagedDeath { get; set; }
        public int MaxReviveCount { get; set; }
        public float HealthPercent { get { return Health / maxHealth; } }

        AnimationState idleInactive = null;
        AnimationState dead = null;
        AnimationState select = null;
        AnimationState swallowBomb = null;
        AnimationState squash = null;
        AnimationState recovery = null;
        AnimationState monsterHit = null;

        private float mpSpawnTick;
        public  Vector3 mpSpawnDest = new Vector3();
        /// <summary>
        /// Clock shared by every spawn phase and reset at each phase change;
        /// TickWaitForGaugeConcuss also zeroes it.
        /// </summary>
        private float   spawnInTime     = 0.0f;
        private Vector3 startSpawnPosition;
        public Vector3 endSpawnPosition;
        /// <summary>
        /// -1, 0 or 1; multiplies the spin from the rotation curve, so 0 gives a spawn without
        /// spin.
        /// </summary>
        private int     spawnRotationDirection = 0;
        private float   spawnWaitDuration     = 0.0f;
        private HitVfx  elementHitVfx;

        /// <summary>
        /// Transform scale for x and y set in Initialize and applied by ActivateInBoard and the
        /// spawn ticks; SpawnDiscard lowers it to 0.8. The mid-boss value multiplies the animator
        /// scale in SetAnimatorScale.
        /// </summary>
        public static float DefaultScale          = 2.38f;
        public static float MidBossDefaultScale   = 1.68f; // NOTE: Only for those who has switcher between big and small form.

        private static float ShieldDefaultScale = 0.55f;

        private bool   isAttackInProgress = false;
        private UIFlyingLeaderFlag   leaderFlag       = null;
        /// <summary>
        /// Local offsets of the anchor for non-boss monsters, 30 units up for normal ones and 65
        /// for mid bosses.
        /// </summary>
        private static Vector3 PositionOffsetNormal   = new Vector3(0f, 30f, 0f);
        public  static Vector3 PositionOffsetMidBoss = new Vector3(0f, 65f, 0f);
        /// <summary>
        /// Snipe flight tuning: flight time is distance divided by JumpSpeed, face and shadow spin
        /// at RotateSpeed, and the hop peaks at MaxJumpHeight.
        /// </summary>
        private static float   JumpSpeed              = 400f; // world units/s
        private static float   RotateSpeed            = 1440f; // degrees/s
        private static float   MaxJumpHeight          = 700f;

        private GameObject glow;
        private Color      colorSetter;
        private float      totalDamage;
        private bool       canAttachToBlocks = false;
        private Vector3    setter;
        private static float    SpawnInterval       = 1.2f;
        /// <summary>
        /// Static, so one buffer serves every monster; its contents are only meaningful right after
        /// FindAvailableJumpSlot refills it.
        /// </summary>
        private static int    [] tmpIndices          = new int[HexUtils.MaxSlots];
        /// <summary>
        /// Animator scale targets indexed by hitScalerIndex; idle playback and movement run at 1
        /// divided by the chosen value, so 0.4 means 2.5 times faster.
        /// </summary>
        private static float[] HitScaler          = new float[2] { 1.0f, 0.4f };
        /// <summary>
        /// One row per revival, giving the range of levels gained; its length of 2 becomes
        /// MaxReviveCount. Integer Random.Range excludes the upper bound, so the first revival adds
        /// 1 or 2 levels and the second 4 to 19.
        /// </summary>
        private static int[][] ReviveMinMaxTable = new int[][] { new int[] { 1, 3 }, new int[] { 4, 20 } };
        private const  float   ShieldWobbleSpeed = 2.1f;
        private const  float   ShieldIdleWobbleScale = 0.08f;
        private const  float   MaxHitReflexDistance = 40f;
        private const float HitFlashDurationNormal = 0.5f;
        private const float HitFlashDurationRecovery = 0.2f;
        private const float ShrinkDuration = 2f;
        private const float OnDeadCooldown = 1f;
        private const float ShrinkHealthCutoff = 0.2f;

        /// <summary>
        /// Length of the red hit flash: 0.5 s normally, 2 s once the final death is pending, and
        /// 0.2 s for the repeating flash while a dead monster heals.
        /// </summary>
        private float HitFlashDuration = HitFlashDurationNormal;
        /// <summary>
        /// Toss physics: gravity in units per second squared, extra upward speed added per hit
        /// during a toss, and the starting upward speed.
        /// </summary>
        private float tossAcceleration = -1800.0f;
        private float tossHitAdditive = 500.0f;
        private float tossHeight = 1500.0f;
        private Timer bitchSlapTimer = new Timer();
        private float bitchSlapAngle = 0.0f;
        /// <summary>
        /// Landing hex of the current snipe flight; its slot stays marked as a monster destination
        /// until landing, which keeps other flights from choosing it.
        /// </summary>
        private HexCoord bitchSlapFinalHC;
        private Vector3 shadowLocalPos;
        private Transform cachedShadowTransform;
        private Vector3 faceAnimatorOffset;
        private Vector3 faceAnimatorReflexOffset;
        /// <summary>
        /// Tried in order by TickUI to bring the tap finger on screen; each hand rotation is used
        /// together with the text rotation at the same index.
        /// </summary>
        private static float[] FingerRotationOptions = {
          0,
          80f,
          160f,
          240f
        };
        private static float[] FingerTextRotationOptions = {
          180f,
          180f,
          0,
          0
        };
        /// <summary>
        /// Groups whose hits still count toward totalDamage; DamageAccumulator prunes the disabled
        /// ones and restarts the total when none are left.
        /// </summary>
        private List<Group> previousAttackerGroups;
        private float deadDelayTimer;
        private bool wasDropping;
        private float hitFlashTimer;
        private int hitScalerIndex;
        private bool requestToShrink;
        private float shrinkTimer;
        private float healthBarOriginalScale;
        public float currentAnimatorScale;
        private float shrinkSpeedMultiplier;
        private float recoverTick;
        private const int DeadCoinClaimLimitMin = 3;
        private const int DeadCoinClaimLimitMax = 3;
        private float stepTimer = 0.0f;
        public GameObject bandaid      = null;
        public GameObject exclamation  = null;
        public Animation  finger       = null;
        public Transform  fingerTapText;
        /// <summary>
        /// Static lock shared by all monsters so only one dead monster shows the tap finger at a
        /// time; HasFingerLock records whether this instance holds it.
        /// </summary>
        private static bool FingerLock = false;
        private bool HasFingerLock = false;
        public UIGraphicNumber levelUpFrom  = null;
        public UIGraphicNumber levelUpTo    = null;
        public Animation       levelUp      = null;
        public Transform       handAnchor;
        
        /// <summary>
        /// Health regained during the dead phase, 0 to maxHealth; reaching full sets
        /// RequestRecover, which TickDead turns into Recovering.
        /// </summary>
        private float          RecoveredHealth       = 0f;
        private bool           RequestRecover        = false;
        private float          OnDeadCooldownTimer;
        
        private Vector3 lastPosition;
        /// <summary>
        /// State to return to when a snipe flight lands; it is only saved when the monster is not
        /// already flying, so chained slaps land back in the state from before the first one.
        /// </summary>
        private State preBitchState = State.Idle;
        private float bitchDelayTimer = 0;
        private int bitchHitCycle = 0;
        private float bitchDamageCumulative = 0;
        private Vector3 nextMultiBitchDestination;
        private Vector3 startMultiBitchPosition;
        private Vector3 tossVector = new Vector3();
        private Vector3 tossTeleportDestination;
        private float tossTeleportTimer;
        private float tossEulerZ;
        private bool  bitchSlamIntoBoss = false;
        /// <summary>
        /// When not Null, every slap and teleport goes to this hex instead of a searched one.
        /// </summary>
        public HexCoord BitchSlapForcedDestination = HexCoord.Null;
        public bool UseRandomBitchSlapDestination;
        
        public HitVfx activeHitVfx;
        private bool OldBitchSlapEnabled = false;
        private int DeadHintStep = 0;

        SwapAnimation midBossSwapAnimation = new SwapAnimation();
        private SpawnState spawnState = SpawnState.Normal;
        private bool DeadCoinBegin = false;
        private int DeadCoinClaimCount = 0;
        private int DeadCoinClaimLimit = DeadCoinClaimLimitMin;
        private int DeadCoinAmountPerTouch = 0;
        private bool DeadFlash = false;
        private float DeadCoinDuration = 5.0f;
        /// <summary>
        /// Seconds before health regeneration resumes; OnDamage sets it to ShrinkDuration, 2 s, on
        /// every hit to a living monster.
        /// </summary>
        private float RecoverDelay = 0;
        /// <summary>
        /// Up vector applied to the face, driven by a spring toward offsetAnchor.up in
        /// TickHitReflex; the reflex direction setter knocks it sideways.
        /// </summary>
        private Vector3 springValue;
        private Vector3 springVelocity;
        private bool spawnAudioPlayed = false;
        private MonsterMovement_BossCriticalHit bossCriticalHitMovement;
        /// <summary>
        /// Number of revivals so far; compared with MaxReviveCount to decide whether a death is
        /// final and whether KO coins are paid.
        /// </summary>
        private int reviveCount = 0;
        public Vector3          BlockSpawnPosition;

        public StageMonster() {
        }

        public          float MidBossBaseScale { get; set; }

        /// <summary>
        /// After the base load the state is reset to Idle and the face's animation event handler is
        /// given a reference to this monster; the mid-boss base scale is set here and again in
        /// Initialize.
        /// </summary>
        public override void Load(CharacterId characterId, int level, int skillLevel, bool isBoss, CharacterRole role, BlockId blockId) {
            base.Load(characterId, level, skillLevel, isBoss, role, blockId);

            state = State.Idle;

            if (faceAnimator != null) {
                animationEventHandler = faceAnimator.gameObject.GetComponent<StageCharacterAnimationEventHandler>();
                animationEventHandler.monster = this;
            }

            MidBossBaseScale = MidBossDefaultScale;
        }

        public override void LoadFace() {
            // The face index comes from the skill data for the enemy skill and skill level; bosses
            // load the Face_Boss_ image and other monsters the Face_ image of that index.
            int faceIndex = GameData.Instance.SkillData.GetFaceIndex(CharProps.enemySkillId, skillLevel);

            string path = isBoss ? string.Format("Characters/{0}/Images/Face_Boss_{1}.png", characterId, faceIndex)
                                                     : string.Format("Characters/{0}/Images/Face_{1}.png",         characterId, faceIndex);
            face.sprite = ResourcesManager.Load<Sprite>(path);
        }

        /// <summary>
        /// The unmultiplied value is stored in currentAnimatorScale, which TickHitReflex re-applies
        /// when a reflex ends; mid bosses get it times MidBossBaseScale, so 1.0 becomes 1.68 on x
        /// and y while z stays 1.
        /// </summary>
        public void SetAnimatorScale(float scale) {
            currentAnimatorScale = scale;

            setter.z = 1.0f;
            setter.x = setter.y = IsMidBoss ? MidBossBaseScale * scale : scale;
            faceAnimator.transform.localScale = setter;
        }

        public override void Initialize(Slot slot) {
            originalDamageLabel = damageLabel;
            MidBossBaseScale = MidBossDefaultScale;
            // With two rows in the revive table, a monster can be revived twice; DieForReal,
            // Collect and InflictDamage compare reviveCount with this.
            MaxReviveCount = ReviveMinMaxTable.Length;
            SkillManagedDeath = false;
            base.Initialize(slot);

            // A monster placed from a slot records that slot's position and is detached from the
            // slot's block, clearing any parent block link.
            if (slot != null) {
                this.BlockSpawnPosition = slot.Position;

                OnDetach(slot.block);
            }

            scale = DefaultScale;
            hitScalerIndex = 0;
            requestToShrink = false;
            currentAnimatorScale = 1.0f;
            shrinkSpeedMultiplier = 1.0f;

            // Mid bosses size both the animator, through the 1.68 base, and the transform here;
            // other monsters get their transform scale later in ActivateInBoard or the spawn
            // ticks.
            if (IsMidBoss) {
                SetAnimatorScale(currentAnimatorScale);

                Vector3 monsterScale = CachedTransform.localScale;
                monsterScale.x = scale;
                monsterScale.y = scale;
                CachedTransform.localScale = monsterScale;
            }

            TakeDamageEnabled = true;
            OldBitchSlapEnabled = BitchSlapEnabled = true;
            CanImpact = true;

            shakeRange = 0;
            // Each hit picks a shake amplitude between these bounds: 3 to 5 for bosses, 10 to 17
            // for others.
            minShakeRange = isBoss ? 3.0f : 10.0f;
            maxShakeRange = isBoss ? 5.0f : 17.0f;

            // Picks the first element, in enum order from just after NULL through ETY_LIGHT, that
            // has a positive attack bonus against this monster's element; if none has one,
            // weakAgainstElement keeps its previous value. That element later selects hit effects,
            // critical-hit sounds and death sounds.
            for (int i = (int)ElementTypeId.NULL + 1; i <= (int)ElementTypeId.ETY_LIGHT; i++) {
                if (GameData.Instance.CharacterData.GetElementAttackBonus((ElementTypeId)i, ElementType) > 0) {
                    weakAgainstElement = (ElementTypeId)i;
                    break;
                }
            }

            // maxHealth starts at the loaded health; the bar is set up with 100 for mid bosses and
            // 150 for others and stays hidden until ActivateInBoard shows it.
            maxHealth = Health;
            healthBar.Initialize(Health, false, IsMidBoss ? 100 : 150, ElementType, face.transform);
            healthBar.gameObject.SetActive(false);

            if (Skill != null) {
                Skill.Initialize(this);
            }

            if (skillTrigger != null) {
                skillTrigger.Initialize();
            }

            face.color = Color.white;
            face.enabled = false;
            shadow.SetActive(false);

            // Bosses do not run the face animator; they get their own movement for critical tap
            // hits, which ActivateBossCriticalHit starts and TickCriticalBossHit advances.
            if (isBoss) {
                faceAnimator.enabled = false;
                bossCriticalHitMovement = new MonsterMovement_BossCriticalHit(this, null, level);
            }

            // Cached once here; idle, death, squash, absorb, recovery and hit playback all go
            // through these states.
            idleInactive = faceAnimator["EnemyBounceInactive"];
            dead = faceAnimator["EnemyDead"];
            select = faceAnimator["EnemySelect"];
            squash = faceAnimator["EnemySquash"];
            swallowBomb = faceAnimator["EnemyAbsorb"];
            recovery = faceAnimator["EnemyRecoverSlam"];
            monsterHit = faceAnimator["EnemyHitShake"];

            IsLeader = false;
            EnableAttachToBlocks(true);

            // Monsters whose movement trigger is automatic start moving at once; the others wait
            // for their movement to be activated elsewhere.
            if (CharProps.movementTriggerType == eMovementTriggerType.MTT_AUTO && movement != null) {
                movement.Activate();
            }

            isAttackInProgress  = false;
            wasDropping         = false;
            // Starting the flash timer at its full duration means no red flash is running.
            hitFlashTimer       = HitFlashDuration;

            if (!isBoss) {
                offsetAnchor.localPosition = IsMidBoss ? PositionOffsetMidBoss : PositionOffsetNormal;
            }

            previousAttackerGroups = new List<Group>();
            // Both bounds are 3, so the integer Random.Range returns 3: the third tap in the dead
            // phase is the last one that pays.
            DeadCoinClaimLimit     = UnityEngine.Random.Range(DeadCoinClaimLimitMin, DeadCoinClaimLimitMax);
            // Window of 1 to 5 seconds in which dead-phase taps still pay coins; TickDead only
            // counts it down after the first tap.
            DeadCoinDuration = UnityEngine.Random.Range(1.0f, 5.0f);
            // Starting the teleport timer at the full duration makes TickToss skip the teleport
            // hop until Teleport sets it back to zero.
            tossTeleportTimer = GameConfig.Instance.MonsterTossTeleportDuration;
            touchCollider.enabled = false;
            reviveCount = 0;
            BitchSlapForcedDestination = HexCoord.Null;
            UseRandomBitchSlapDestination = false;
            // The shadow's local position is cached because a snipe flight moves the shadow along
            // the ground; landing puts it back.
            cachedShadowTransform = shadow.transform;
            shadowLocalPos        = cachedShadowTransform.localPosition;
            Frozen = false;
            DeadHintStep = 0;
            spawnAudioPlayed = false;
        }

        public override void Shutdown() {
            // Marks the monster Collected and hidden, shuts down and drops its skill trigger,
            // skill, movement, boss movement and shield, and then throws out any swallowed block.
            // Because these references become null, any later call sees no skill or movement.
            base.Shutdown();

            state = State.Collected;
            HealthBarInterface = null;
            Health = 0;
            gameObject.SetActive(false);

            if (skillTrigger != null) {
                skillTrigger.Shutdown();
                skillTrigger = null;
            }

            if (Skill != null) {
                Skill.Shutdown();
                Skill = null;
            }

            if (movement != null) {
                movement.Shutdown();
                movement = null;
            }

            if (bossCriticalHitMovement != null) {
                bossCriticalHitMovement.Shutdown();
                bossCriticalHitMovement = null;
            }

            if (Shield != null) {
                Shield.Destroy();
                Shield = null;
            }

            ReleaseEatenBlocks();
        }

        public void ClearAndStopAllAnimations() {
            // Rewind and Sample apply the first frame of the clips before Stop, so the face does
            // not stay in a mid-animation pose; reflex and tilt are cleared as well.
            faceAnimator.Rewind();
            faceAnimator.Sample();
            faceAnimator.Stop();

            LastHitReflexMagnitude = 0;
            faceAnimator.transform.up = Vector3.up;
        }

        public bool TryEnableTakeDamage() {
            // Damage is only re-enabled when neither the movement nor the skill refuses it; a
            // missing movement or skill counts as allowing it. Returns whether damage was enabled.
            bool canTakeDamage = (movement == null || movement.IsTakeDamageAllowed()) && (null == Skill || Skill.IsTakeDamageAllowed());

            if (!canTakeDamage) {
                return false;
            }

            TakeDamageEnabled = true;
            return true;
        }

        public bool IsStationary() {
            return LastHitReflexMagnitude <= 0 && state == State.Idle;
        }

        /// <summary>
        /// Unparents each swallowed block and resets its scale; during play each one is also
        /// launched from the monster as a flying item with a random speed factor of 0.75 to 1 and a
        /// bounce. The list and the pocket display are emptied afterwards, so a second call finds
        /// nothing to release.
        /// </summary>
        public void ReleaseEatenBlocks() {
            Vector3 uiPosition = Position;
            uiPosition.z = UIDepthDefinition.StageElements;

            for (int i = 0, n = specialBlocks.Count; i < specialBlocks.Count; i++) {
                Block block = specialBlocks[i];

                if (block.cachedTransform == null) {
                    continue;
                }

                block.cachedTransform.parent = null;
                block.cachedTransform.localScale = Vector3.one;

                // No flying item is created while the stage is shutting down.
                if (Stage.Current.State != StageState.Shutdown) {
                    float xDir      = UnityEngine.Random.Range(-i / n, i / n) * n * 200.0f;
                    UIFlyingMonsterItem flyingItem = UIFlyingMonsterItem.Create(uiPosition, uiPosition, (Vector3.right * xDir), Stage.Current.Rand.RangeFloat(0.75f, 1.0f), 0.5f, block);
                    flyingItem.PlayBoing(0.5f, 2f);
                }
            }

            specialBlocks.Clear();
            itemPocket.Clear();
        }

        public override void OnAttach(Block block) {
            if (null == block) {
                return;
            }

            // The block is told the monster sits above it whether or not it gets swallowed.
            block.OnBelowMonster(this);
            // The type of the block already held is excluded, so a monster never takes a second
            // block of the same type.
            BlockType excludeBlockType = specialBlocks.Count > 0 ? specialBlocks[0].Type : BlockType.NULL;

            // Only a living monster swallows a takeable block on an unlocked slot: the held block
            // is released first, any swap animation of the new block is cancelled, and the block
            // leaves its slot for the pocket.
            if (block.CanBeTakenByMonster && !block.Slot.isLocked && block.Type != excludeBlockType && !IsDead) {
                PlaySwallowBombAnim();
                ReleaseEatenBlocks();
                
                Stage.Current.Board.CancelBlockSwapAnimation(block);
                block.Slot.block = null;

                block.Slot.isLocked = false;
                block.Slot.visual.ShowBg(false);
                itemPocket.Set(block);
                specialBlocks.Add(block);

                // EnableAttachToBlocks(false) detaches the monster from every block it rests on;
                // the previous flag is put back so attaching can happen again on a later frame.
                bool wasAttachable = canAttachToBlocks;
                EnableAttachToBlocks(false);
                canAttachToBlocks = wasAttachable;
            } else if (!isBoss) {
                block.AllowFallThrough = false;
            }
        }

        public override void OnDetach(Block block) {
            // Breaks the parent link from both sides and drops the given block from Blocks; unlike
            // EnableAttachToBlocks it does not call DetachCharacter.
            if (ParentBlock != null) {
                ParentBlock.ChildBlocks = null;
            }

            ParentBlock = null;

            if (Blocks != null) {
                Blocks.Remove(block);
            }
        }

        public override void SetActive(bool enable) {
            base.SetActive(enable);

            // The skill is disabled whenever the monster is deactivated and re-enabled when it is
            // activated.
            if (Skill != null) {
                Skill.IsDisabled = !enable;
            }
        }

        public void EnableAttachToBlocks(bool enable) {
            canAttachToBlocks = enable;

            // The walk runs from the end because DetachCharacter can remove entries from Blocks;
            // after each detach the index is clamped to the new last entry. The parent block is
            // skipped in the loop and detached afterwards.
            if (!enable) {
                for (int i = (Blocks.Count - 1); i >= 0; --i) {
                    Block block = Blocks[i];

                    if (block != ParentBlock) {
                        block.DetachCharacter();
                        block.ParentBlock = null;
                        i = Mathf.Min(i, Blocks.Count - 1);
                    }
                }

                if (ParentBlock != null) {
                    ParentBlock.DetachCharacter();
                    ParentBlock = null;
                }
            }
        }

        public void PlayIdleAnim(bool resetTime = false) {
            if (isBoss) {
                return; // boss has no idle anim
            }
 
            // Dead monsters never switch to idle here, and an idle clip that is already playing is
            // left alone so its position in the clip is kept.
            if (IsDead || (faceAnimator == null)) {
                return;
            }

            if (faceAnimator.clip == idleInactive.clip && faceAnimator.isPlaying) {
                return;
            }

            // Without resetTime the idle state's time is set to the global time; with it, the
            // state's current time is left as it is.
            if (!resetTime) {
                idleInactive.time = Time.time;
            }

            faceAnimator.clip = idleInactive.clip;
            faceAnimator.Play();
        }

        private void PlayDeathAnim() {
            if (faceAnimator == null) {
                return;
            }

            faceAnimator.Stop();
            // The face is turned 270 degrees about z for the death clip; TickDead restarts this
            // whenever the death clip has stopped.
            face.transform.localRotation = Quaternion.Euler(0f, 0f, 270f);
            faceAnimator.clip = dead.clip;
            faceAnimator.Play(dead.name);
        }

        public void SetMovementActive(bool active) {
            if (movement == null) {
                return;
            }

            // MovementDisabled overrides any request to activate. On deactivation the slot under
            // the monster loses its movement-occupied flag, which FindAvailableJumpSlot checks.
            movement.IsActive = active && !MovementDisabled;

            if (!active) {
                Slot slot = Stage.Current.Board.GetSlot(HexUtils.WorldToHex(Position));

                if (slot != null) {
                    slot.IsOccupiedByMonsterMovement = false;
                }
            }
        }

        public void JetBlockLock() {
            // Used when a jet block locks the monster: it squashes, and a non-boss monster also
            // stops moving.
            PlaySquashAnim();

            if (!isBoss) {
                SetMovementActive(false);
            }
        }

        public void PlaySquashAnim() {
            // Squash plays once on layer 1 above the base clip; the call does nothing while the
            // squash clip is the animator's default clip.
            if (faceAnimator.clip == squash.clip) {
                return;
            }

            squash.layer = 1;
            squash.wrapMode = WrapMode.Once;
            faceAnimator.Play(squash.name);
        }

        public void PlaySwallowBombAnim() {
            // Played once on layer 1; OnTouch restarts it on each paying tap in the dead phase and
            // OnAttach plays it when a block is swallowed.
            swallowBomb.layer = 1;
            swallowBomb.wrapMode = WrapMode.Once;
            faceAnimator.Play(swallowBomb.name);
        }

        public void SetOnPlayerInput() {
            if (movement != null && !movement.IsActive) {
                // we want to manually respawn the monster on touch, so we delay the movement until later
                return;
            }
        }

        public void SpawnInBoard(bool bActivateHealthBar = true) {
            // ActivateInBoard parks the monster in WaitForBoard; this variant goes straight to
            // Idle instead of waiting for OnBoardReady.
            ActivateInBoard(bActivateHealthBar);
            state = State.Idle;
        }

        public void ActivateInBoard(bool bActivateHealthBar = true) {
            // Shows the monster at full transform scale, enables touch and triggers the touchdown
            // block animation. The state becomes WaitForBoard, in which Tick does nothing until
            // OnBoardReady moves it to Idle.
            face.enabled = true;

            if (bActivateHealthBar) {
                healthBar.gameObject.SetActive(true);
            }

            gameObject.SetActive(true);
            CachedTransform.localScale = new Vector3(scale, scale, 1.0f);

            IsHidden = false;

            state = State.WaitForBoard;
            touchCollider.enabled = true;
            animationEventHandler.TriggerMonsterTouchdownBlockAnimation();
        }

        public void OnBoardReady() {
            // Blends to idle over 0.2 s. Non-boss monsters show their shadow and get a depth from
            // their height; bosses keep their z.
            faceAnimator.Blend(idleInactive.name, 1.0f, 0.2f);
            setter = Position;

            if (!isBoss) {
                shadow.SetActive(true);
                setter.z = CalculateDepth();
            }

            Position = setter;
            state = State.Idle;
        }

        public Vector3 GetSnapToHexWorldPosition() {
            // World position of the centre of the hex under the monster.
            return HexUtils.SnapToHexToWorld(Position);
        }

        public void SpawnDiscard(int spawnIndex) {
            // Same setup as Spawn, but the monster is shrunk to 0.8 and spawnState is left as it
            // was.
            scale = 0.8f;
            endSpawnPosition                = CachedTransform.position;
            spawnInTime                     = 0.0f;
            // Monsters of a wave leave one after another: index 0 starts at once, index 2 after
            // 2.4 s.
            spawnWaitDuration               = spawnIndex * SpawnInterval;
            face.enabled                    = false;
            faceAnimator.Stop();
            state                           = State.WaitToSpawn;
            // Integer Random.Range excludes the upper bound, so the spin direction is -1, 0 or 1.
            spawnRotationDirection          = Random.Range(-1, 2);
        }

        public void Spawn(int spawnIndex) {
            endSpawnPosition       = CachedTransform.position;
            spawnInTime            = 0.0f;
            spawnWaitDuration      = spawnIndex * SpawnInterval;
            face.enabled           = false;
            faceAnimator.Stop();
            state                          = State.WaitToSpawn;
            spawnRotationDirection = Random.Range(-1, 2);
            spawnState = SpawnState.Normal;
            
            // Bosses take the three-phase boss flight and end at the boss movement depth.
            if (isBoss) {
                endSpawnPosition.z = UIDepthDefinition.BossMovement;
                spawnState = SpawnState.BossIntro;
            }
        }

        public void SpawnFromPositionToPosition(Vector3 vStartPos, Vector3 vEndPos) {
            // Flies from a given start instead of the wave lineup after one SpawnInterval of 1.2
            // s; in multiplayer SpawnWait keeps the x and y of this start and only sets its z.
            startSpawnPosition         = vStartPos;
            endSpawnPosition       = vEndPos;
            spawnInTime            = 0.0f;
            spawnWaitDuration      = SpawnInterval;
            face.enabled           = false;
            faceAnimator.Stop();
            state                          = State.WaitToSpawn;
            spawnRotationDirection = Random.Range(-1, 2);
            spawnState = SpawnState.Normal;
            
            if (isBoss) {
                endSpawnPosition.z = UIDepthDefinition.BossMovement;
                spawnState         = SpawnState.BossIntro;
            }
        }

        public void SkipSpawn() {
            // Finishes a spawn at once: dequeues the monster from the wave lineup, shows its
            // health bar and puts it at its end position without rotation. A visible monster is
            // then activated, or handed to BeforeActivateInBoard listeners in FlagAnimating, a
            // state Tick leaves untouched; a hidden one is only placed.
            Hud.Instance.GetWaveLineUp().Dequeue(this);
            this.HealthBarInterface.gameObject.SetActive(true);
            CachedTransform.position = endSpawnPosition;
            CachedTransform.localRotation = Quaternion.identity;
            Hud.Instance.enemyWaveLabel.HideName();

            if (!IsHidden) {
                if (BeforeActivateInBoard != null) {
                    state = State.FlagAnimating;
                    BeforeActivateInBoard();
                } else {
                    ActivateInBoard();
                }
            }
        }

        private void SpawnWait(float dt) {
            // spawnInTime measures the staggered wait first; when it passes spawnWaitDuration it
            // restarts at 0 as the flight clock.
            spawnInTime += dt;
            
            if (spawnInTime > spawnWaitDuration) {
                spawnInTime = 0;
                if (!ReferenceEquals(this.face, null))
                    this.face.enabled = true;
                state = State.Spawn;
                
                // In multiplayer the start keeps its earlier x and y; the progress bar icon of the
                // latest wave is darkened unless that wave is the last one, since the id must be
                // below Count - 1.
                if (Stage.Current.IsMultiplayer == true) {
                    if (Hud.Instance.WaveSequencer != null) {
                        int waveId = Hud.Instance.WaveSequencer.LatestWaveId;

                        if (waveId > -1 && waveId < Stage.Current.MonsterWaves.Count - 1) {
                            MultiplayerWaveProgressBar.Instance.DarkenMonsterIcon(waveId);
                        }
                    }
                    
                    startSpawnPosition.z = -250.0f;
                }
                else {
                    // In single player the flight starts from the monster's place in the wave
                    // lineup.
                    CachedTransform.position = Hud.Instance.GetWaveLineUp().Dequeue(this);
                    startSpawnPosition = CachedTransform.position;
                    startSpawnPosition.z = -250.0f;
                }

                AudioUtils.FireCustomEvent("EnemySpawn");
            }
        }
        private void SpawnTick(float dt)
        {
            switch( spawnState )
            {
                // Normal spawns run at 1.5 times real time, so their 2-unit clock ends after about
                // 1.33 s; the boss phases run at real time.
                case SpawnState.Normal: SpawnNormalTick    ( dt * 1.50f ); break;
                case SpawnState.BossIntro: SpawnBossIntroTick ( dt ); break;
                case SpawnState.BossOut: SpawnBossOutTick   ( dt ); break;
                case SpawnState.BossIn: SpawnBossTick      ( dt ); break;
            }
        }
        private void SpawnBossIntroTick(float dt)
        {
            // For 2 s of spawnInTime the boss grows to 0.3 of the scale curve and moves from its
            // start toward a point 50 units of z below the intro depth, but only while the
            // position curve is at or below its half way and before the 0.75 apex time. After that
            // it holds where it is and its rotation is no longer updated.
            if( spawnInTime < 2.0f )
            {
                spawnInTime += dt;

                Vector3 dest = Vector3.forward * UIDepthDefinition.MonsterIntro;

                if( spawnInTime < 1.6f  )
                {
                    float t     = spawnInTime / 1.6f;
                          float p       = BoardVfx.Instance.spawnInPositionDT.Evaluate( t );
                    
                    // Reach center in half.       (completedT, timeToHalfCompleteT)
                    if ( p <= 0.5f && !AtSpawnApex ) {
                        float s = BoardVfx.Instance.spawnInScaleDT.Evaluate(t) * 0.3f;
                        setter.Set(scale * s, scale * s, 1.0f);
                        CachedTransform.localScale = setter;
                        Vector3 topCenter = dest;
                        // p / 0.5 maps the first half of the position curve onto the whole lerp: p
                        // = 0.25 puts the boss half way.
                        CachedTransform.position = Vector3.Lerp( startSpawnPosition,
                                                                 topCenter - Vector3.forward * 50.0f,
                                                                 p / 0.5f );
                    } else {
                        return;
                    }

                    float      r         = BoardVfx.Instance.spawnInRotationDT.Evaluate( t );
                    setter.Set(0.0f, 0.0f, r * spawnRotationDirection);
                    CachedTransform.localRotation = Quaternion.Euler(setter);
                }
            }
            else
            {
                // After 2 s BossOut starts from wherever the intro left the boss.
                spawnState         = SpawnState.BossOut;
                startSpawnPosition = CachedTransform.position;
                spawnInTime        = 0.0f;
            }
        }
        private void SpawnBossOutTick(float dt)
        {
            // Over 0.4 s the boss is pulled 1800 units up at the intro depth. When the phase ends
            // the full transform scale is restored and BossIn starts with spawnInTime at exactly
            // 0.
            if( spawnInTime < 0.4f )
            {
                spawnInTime += dt;
                setter = Vector3.Slerp(startSpawnPosition, startSpawnPosition + Vector3.up * 1800.0f, spawnInTime / 0.4f);
                setter.z = UIDepthDefinition.MonsterIntro;
                CachedTransform.position = setter;

                if( spawnInTime >= 0.4f )
                {
                    spawnState   = SpawnState.BossIn;
                    spawnInTime  = 0.0f;
                    CachedTransform.localScale = new Vector3(scale, scale, 1.0f);
                
                    AudioUtils.FireCustomEvent("EnemyTitanOakRevive");
                }
            }
        }
        private void SpawnBossTick(float dt)
        {
            // spawnInTime is exactly 0 only on the first BossIn tick, because BossOut leaves it at
            // 0 and the time is added below, so the camera shakes once.
            if( spawnInTime == 0.0f )
            {
                BoardVfx.Instance.cameraShake.Shake(5.0f, 6.0f);
            }

            if( spawnInTime < 4.0f )
            {
                spawnInTime += dt;

                // Over 4 s the boss rises from 1800 units below the origin to its end position,
                // with up to 10 units of random jitter each frame; afterwards a visible boss is
                // activated without its health bar or handed to BeforeActivateInBoard listeners.
                setter = Vector3.Lerp(Vector3.up * -1800.0f, endSpawnPosition, spawnInTime / 4.0f);
                setter += (Vector3)Random.insideUnitCircle * 10.0f;
                setter.z = UIDepthDefinition.BossMovement;
                CachedTransform.position = setter;
            }
            else if ( !IsHidden )
            {
                if( BeforeActivateInBoard != null )
                {
                    state = State.FlagAnimating;
                    BeforeActivateInBoard();
                }
                else
                {
                    ActivateInBoard(false);
                }
            }
        }
        private void SpawnNormalTick(float dt)
        {
            // On the spawn clock, 0 to 1.6 is the flight, 1.6 to 2.0 the landing settle, and past
            // 2.0 the activation. A hidden monster is switched off and set Idle once the clock
            // reaches 1.6, so it never reaches the board.
            if( spawnInTime < 2.0f )
            {
                spawnInTime += dt;

                if( IsHidden == true && spawnInTime >= 1.6f )
                {
                    this.gameObject.SetActive(false);

                    this.state = State.Idle;
                    return;
                }


                Vector3 endPosLocal = endSpawnPosition;
                Vector3 dest = Vector3.forward * UIDepthDefinition.MonsterIntro;

                if( spawnInTime > 0.0f )
                {
                    if( spawnInTime < 1.6f  )
                    {
                        float t     = spawnInTime / 1.6f;
                        float s;
                        
                        if (IsMidBoss == true) {//middle bosses are bigger, so their spawn scale is halved to end up with roughly the same result
                            s = 0.5f * BoardVfx.Instance.spawnInScaleDT.Evaluate(t);
                            if (AtSpawnApex == true)//max of number for a little bounce on midboss spawn
                                s = Mathf.Max(s, 1.0f);
                        }
                        else {
                            s = BoardVfx.Instance.spawnInScaleDT.Evaluate(t);}

                        setter.Set(scale * s, scale * s, 1.0f);
                        CachedTransform.localScale = setter;
                        
                        // First half of the position curve: lerp from the start toward a
                        // top-centre point 50 units of z below the intro depth, lowered 100 units
                        // in portrait and 200 otherwise. Second half: lerp from the origin at
                        // intro depth toward the end position at intro depth, where (p - 0.5) /
                        // 0.5 maps p = 0.75 to half way.
                        float p     = BoardVfx.Instance.spawnInPositionDT.Evaluate( t );

                        // Reach center in half.       (completedT, timeToHalfCompleteT)
                        if ( p <= 0.5f )
                        {
                            bool portraitScreenRes = (FluidUICamera.GetFluidUICamera().currentOrientation == DeviceOrientation.Portrait || FluidUICamera.GetFluidUICamera().currentOrientation == DeviceOrientation.PortraitUpsideDown);
                            Vector3 topCenter = portraitScreenRes == true ? (dest + (Vector3.down * 100.0f)) : (dest + (Vector3.down * 200.0f));
                            
                            CachedTransform.position = Vector3.Lerp( startSpawnPosition,
                                                                  topCenter - Vector3.forward * 50.0f,
                                                                  p / 0.5f );

                        }
                        else
                        {
                            CachedTransform.position = Vector3.Lerp( dest, (endPosLocal + dest), (p - 0.5f) / 0.5f );
                        }

                        float      r         = BoardVfx.Instance.spawnInRotationDT.Evaluate( t );
                        setter.Set(0.0f, 0.0f, r * spawnRotationDirection);
                        CachedTransform.localRotation = Quaternion.Euler(setter);
                    }
                    else
                    {
                        // Landing settle: the health bar is shown, the monster jitters around its
                        // end position by up to 25 units fading to none as l goes from 0 to 1
                        // (clock 1.6 to 2.0, so 1.8 gives l = 0.5), and the bar's animator is
                        // scaled between 1 and 3 by the boing curve.
                        if( !this.HealthBarInterface.gameObject.activeSelf )
                        {
                            this.HealthBarInterface.gameObject.SetActive(true);
                        }

                        float l = (spawnInTime - 1.6f) / (2.0f - 1.6f);
                        
                        Vector3 randomOffsetPos = UnityEngine.Random.insideUnitSphere;
                        randomOffsetPos.z = 0.0f;
                        CachedTransform.position = endPosLocal + Vector3.Lerp( randomOffsetPos * 25.0f,
                                                                Vector3.zero,
                                                                l ) + dest ;
                        
                        CachedTransform.localRotation = Quaternion.identity;
                        Hud.Instance.enemyWaveLabel.HideName();

                        float      r         = BoardVfx.Instance.genericBoingNormalized.Evaluate( l );

                        if( this.HealthBarInterface.animator != null )
                        {
                            this.HealthBarInterface.animator.localScale = Vector3.Lerp( Vector3.one, Vector3.one * 3f, r );
                        }
                        
                        // The landing sound fires once per instance until Initialize clears the
                        // flag again.
                        if ( !spawnAudioPlayed ) {
                            AudioUtils.FireCustomEvent("EnemySpawn01");
                            spawnAudioPlayed = true;
                        }
                    }
                }
            }
            else if ( !IsHidden )
            {
                if( BeforeActivateInBoard != null )
                {
                    this.state = State.FlagAnimating;
                    BeforeActivateInBoard();
                }
                else
                {
                    // Mid bosses are activated without their health bar.
                    ActivateInBoard( !this.IsMidBoss );
                }
            }
        }

        private void TickIdle(float dt) {
            // Idle work only runs while the idle clip is the animator's clip and, for a monster
            // that can drop, only once its parent block is in place.
            if (faceAnimator.clip != idleInactive.clip) {
                return;
            }

            if (ParentBlock != null && CanDrop(CharProps.behaviourProps) && !ParentBlock.IsInPlace) {
                return;
            }

            // A pending shrink request stops the face animation and clears reflex and offset
            // before WaitToShrink takes over; otherwise movement ticks at the shrink speed
            // multiplier and the skill trigger ticks.
            if (requestToShrink) {
                requestToShrink = false;
                state = State.WaitToShrink;
                faceAnimator.Stop();
                faceAnimator.transform.up = Vector3.up;
                LastHitReflexMagnitude = 0;
                faceAnimator.transform.localPosition = Vector3.zero;
                AudioUtils.FireCustomEvent("EnemyShrink");
            } else {
                if (!ReferenceEquals(movement, null))
                    movement.Tick(dt * shrinkSpeedMultiplier);

                if (skillTrigger != null)
                    skillTrigger.Tick(dt);
            }
        }

        private void TickShrink(float dt) {
            // Runs at 1.5 times real time, so the 2-unit ShrinkDuration lasts about 1.33 s, and
            // only updates in steps of 0.035 scaled seconds. The scale pulses between the hit
            // scaler plus extraT and the hit scaler along a sine of period 0.25, with extraT
            // falling from 1 to 0: at index 0 and a timer of 1.0, extraT is 0.5 and the scale
            // swings between 1.5 and 1.
            float shrinkFactor = 1.5f;
            shrinkTimer += dt * shrinkFactor;
            stepTimer += dt * shrinkFactor;

            if (stepTimer < 0.035f) {
                return;
            }

            stepTimer = 0;

            float a = 0.5f * Mathf.Sin(8.0f * shrinkTimer * Mathf.PI) + 0.5f;
            float extraT = Mathf.Lerp(1f, 0f, shrinkTimer / ShrinkDuration);
            float currentScale = Mathf.Lerp(HitScaler[hitScalerIndex] + extraT, HitScaler[hitScalerIndex], a);
            SetAnimatorScale(currentScale);

            // When done, idle resumes at the target scale, and idle playback and movement speed
            // become 1 divided by the hit scaler: index 1 (0.4) would make them 2.5 times faster.
            if (shrinkTimer >= ShrinkDuration) {
                state = State.Idle;
                SetAnimatorScale(HitScaler[hitScalerIndex]);
                faceAnimator.Play();
                SpawnDust(true);
                faceAnimator.transform.up = Vector3.up;
                faceAnimator.transform.localPosition = Vector3.zero;
                LastHitReflexMagnitude = 0;
                shrinkSpeedMultiplier = 1f / HitScaler[hitScalerIndex];
                idleInactive.speed = shrinkSpeedMultiplier;
            }
        }

        private void TickDeathShake(float dt) {
            // Sets the amplitude to half the minimum, 5 for monsters and 1.5 for bosses; being set
            // again each frame, it keeps the face trembling despite TickShake's decay.
            shakeRange = minShakeRange * 0.5f;
        }

        private void WaitForGaugeDie(float duration) {
            // The final death gets a 2 s red flash; the delay is stored for TickWaitForGaugeDie,
            // which counts it down.
            state = State.WaitForGaugeDie;
            HitFlashDuration = 2.0f;
            deadDelayTimer = duration;
        }

        private void TickWaitForGaugeConcuss(float dt) {
            // A monster with no revive left keeps trembling while its health bar animates;
            // otherwise, or once the bar stops, it enters DeadToCollect. Entry resets scale, shake
            // and reflex, plays the band-aid effect, starts a 1 s cooldown during which IsImmune
            // is true, spawns a disappear effect and fixes the coins paid per dead tap.
            bool canRecover = reviveCount < MaxReviveCount;

            if (!canRecover && !ReferenceEquals(HealthBarInterface, null) && HealthBarInterface.IsAnimating) {
                TickDeathShake(dt);
                return;
            }

            if (!ReferenceEquals(face, null))
                face.transform.localScale = Vector3.one;

            shakeRange = 0;
            LastHitReflexMagnitude = 0;
            state = State.DeadToCollect;
            spawnInTime = 0.0f;
            faceAnimator.transform.up = Vector3.up;
            SetAnimatorScale(1);
            PlayDeadEffect();
            OnDeadCooldownTimer = OnDeadCooldown;
            GameObject disappearFx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.secretDoorDisappear, face.transform.position - Vector3.forward, null);
            disappearFx.particleSystem.Play();
            DeadCoinAmountPerTouch = (int)GameDefinitions.DEF_COIN_ON_DEAD_MONSTER_TAP;
            DeadFlash = false;
        }

        private void TickWaitForGaugeDie(float dt) {
            // The delay is counted down, but on its first tick this already either passes the
            // death to the skill as SkillManaged or calls DieForReal.
            deadDelayTimer -= dt;
            TickDeathShake(dt);

            if (SkillManagedDeath) {
                state = State.SkillManaged;
                return;
            }

            DieForReal();
        }

        private void TickDead(float dt) {
            // Dead-phase tick: pauses the play timer through MonsterDeadPause, holds the monster
            // on the centre of its hex at the height-based depth, counts down the post-death
            // cooldown and restarts the death loop if it has stopped.
            Stage.Current.PlayTimer.MonsterDeadPause = true;

            setter = GetSnapToHexWorldPosition();
            setter.z = CalculateDepth();
            Position = setter;

            if (OnDeadCooldownTimer > 0) {
                OnDeadCooldownTimer -= dt;
            }

            if (faceAnimator.clip == dead.clip && !faceAnimator.isPlaying) {
                Debug.Log("[StageMonster] FORCE PLAY DEATH LOOP");
                PlayDeathAnim();
            }

            if (RequestRecover && Stage.Current.Logic.UnbrokenSnipeChainCount == 0) { // wait until snipe chain ends
                // Entering Recovering: the recovery clip is set up with zero speed so
                // TickRecovering can advance its time by hand, charge effects go on the face and
                // health bar, and the level-up display shows the current level and the level after
                // revival. The level gain comes from this revival's row of ReviveMinMaxTable, so
                // reviveCount is used as the row index.
                state = State.Recovering;
                AudioUtils.FireCustomEvent("EnemyRespawnWarning");
                AudioUtils.FireCustomEvent("EnemyRapidTapFail0");
                faceAnimator.Stop();
                faceAnimator.transform.up = Vector3.up;
                SetAnimatorScale(1);
                hitScalerIndex = 0;
                recovery.time = 0.0f;
                recovery.enabled = true;
                recovery.weight = 1.0f;
                recovery.normalizedSpeed = 0.0f;
                faceAnimator.clip = recovery.clip;
                bandaid.SetActive(false);
                exclamation.SetActive(false);
                elementFx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxCharging, face.transform.position - (Vector3.forward * 25.0f), face.transform);
                elementFx.particleSystem.Play();
                auxFxReference = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxCharging, healthBar.transform.position - (Vector3.forward * 20.0f), null);
                auxFxReference.particleSystem.Play();
                shakeRange = 5;
                levelUp.gameObject.SetActive(true);
                levelUp.Play();
                levelUpFrom.SetNumber(level);
                RequestedLevelUpDelta = UnityEngine.Random.Range(ReviveMinMaxTable[reviveCount][0], ReviveMinMaxTable[reviveCount][1]);
                levelUpTo.SetNumber(level + RequestedLevelUpDelta);
            }

            // The tap window only counts down after the first tap, limiting how long further taps
            // pay.
            if (DeadCoinBegin && DeadCoinDuration > 0) {
                DeadCoinDuration -= dt;
            }

            // Once DeadFlash is on, a new red flash starts as soon as the previous one ends, so
            // with the 0.2 s recovery duration the face blinks about five times a second.
            if (DeadFlash && hitFlashTimer > HitFlashDuration) {
                // redflash
                FlashHit();
                AudioUtils.FireCustomEvent("EnemyAngerGaugeFill");
            }

            // Healing from empty takes 15 s of running play timer: each second adds maxHealth /
            // 15, clamped to maxHealth. With maxHealth 300 that is 20 per second, reaching 40%
            // (120) after 6 s.
            float unbrokenAmount = maxHealth / 15.0f * dt;

            //   only recover while the play timer is running
            if( Stage.Current.PlayTimer.IsPaused == false )
            { RecoveredHealth = Mathf.Clamp(RecoveredHealth + unbrokenAmount, 0, this.maxHealth); }

            float percent = RecoveredHealth / maxHealth;

            //  different recover animations
            //     The being healed animation is up to 40%
            if (percent > 0.4f && this.bandaid.activeSelf) {
                // Past 40% the band-aid gives way to the exclamation mark and the repeating red
                // flash with the short recovery duration.
                this.bandaid.SetActive(false);
                this.exclamation.SetActive(true);
                DeadFlash = true;
                HitFlashDuration = HitFlashDurationRecovery;
            }

            // With hint level 1 on, two tutorial texts appear 100 units below the face, one past
            // 30% and one past 60%; DeadHintStep keeps each to once per dead phase.
            if( Stage.Current.Rules.GetHintLevel(1) )
            {   
                if ( percent > 0.30f && DeadHintStep == 0 )
                {
                    DeadHintStep++;

                    float yPos = face.transform.position.y - 100.0f;
                    Hud.Instance.textFlasher.Play( GameData.Instance.Localization.Get(  eLocalizationId.LE_TUTO_FLY_ENEMY_MESSAGE_5_1) , yPos  );
                }
                
                if ( percent > 0.60f && DeadHintStep == 1 )
                {
                    DeadHintStep++;
                    float yPos = face.transform.position.y - 100.0f;
                    Hud.Instance.textFlasher.Play( GameData.Instance.Localization.Get(  eLocalizationId.LE_TUTO_FLY_ENEMY_MESSAGE_5_2) , yPos  );
                }
            }

            //    Update the health bar with the recovered health
            HealthBarInterface.RecoverHealth( Mathf.Min(RecoveredHealth, maxHealth) );

            // Full recovered health only sets RequestRecover; the switch to Recovering waits for a
            // later tick with no snipe chain running.
            if( RecoveredHealth >= this.maxHealth && !RequestRecover )
            {
                RequestRecover = true;
            }
        }

        /// <summary>
        /// Keeps the recovered fraction when the maximum changes during the dead phase: 150 of 300
        /// becomes 200 of a new 400. maxHealth itself is left unchanged here.
        /// </summary>
        public void UpdateRecoveredHealthPercentWithNewMaxHealth(float newMaxHealth) {
            if (state != State.DeadToCollect) {
                return;
            }

            float percent = RecoveredHealth / maxHealth;
            RecoveredHealth = percent * newMaxHealth;
        }

        private void UpdateBitchSlappedOnDamage() {
            // While the slap timer's normalised value is below 0.5, each hit passes minus 5% of
            // the remaining time to the timer: with 0.8 s left that is -0.04.
            if (bitchSlapTimer.Normalized() < 0.5f) {
                bitchSlapTimer.Add(-bitchSlapTimer.TimeLeft * 0.05f);
            }
        }

        private void HandleBitchSlapOnDamage() {
            // A hit during a toss adds 500 units per second of upward speed.
            if (state == State.Toss) {
                tossVector = tossVector + (Vector3.up * tossHitAdditive);
            }
        }

        private void TickToss(float dt) {
            // Toss has two phases. While the teleport timer is below the configured duration the
            // monster hops from lastPosition to the teleport target on a sine arc: at t = 0.5 it
            // is a full MonsterTossTeleportHeight above the straight line and its animator is
            // scaled up by the full MonsterTossTeleportScaleAdditive. After that one ballistic
            // step runs and the state becomes BitchSlapped.
            if (tossTeleportTimer < GameConfig.Instance.MonsterTossTeleportDuration) {
                tossTeleportTimer += dt;
                float t = tossTeleportTimer / GameConfig.Instance.MonsterTossTeleportDuration;
                setter = Vector3.Lerp(lastPosition, tossTeleportDestination, t);
                float h = Mathf.Sin(t * Mathf.PI);
                setter.y += h * GameConfig.Instance.MonsterTossTeleportHeight;
                Position = setter;
                SetAnimatorScale(1 + GameConfig.Instance.MonsterTossTeleportScaleAdditive * h);

                if (tossTeleportTimer >= GameConfig.Instance.MonsterTossTeleportDuration) {
                    lastPosition = tossTeleportDestination;
                    Position = tossTeleportDestination;
                    SetAnimatorScale(1);
                }
            } else {
                // Ballistic step: gravity of -1800 units per second squared changes the velocity,
                // the monster may not sink below its last height, and the velocity is zeroed once
                // its height plus the face height plus 100 passes the top of the HUD camera's
                // view.
                setter = tossVector;
                tossVector = setter + Vector3.up * tossAcceleration * dt;
                Position = Position + tossVector * dt;

                if (Position.y < lastPosition.y) {
                    setter = Position;
                    setter.y = lastPosition.y;
                    Position = setter;
                }

                Vector3 hudBounds = Hud.Instance.camera2d.ViewportToWorldPoint(Vector3.one);

                if (Position.y + face.bounds.size.y + 100.0f > hudBounds.y) {
                    tossVector = Vector3.zero;
                }

                // The face spins one full turn scaled by the snipe rotation curve, on top of the
                // plus or minus 40 degree tilt picked in Teleport.
                bitchSlapTimer.Update(dt);
                face.transform.localRotation = Quaternion.Euler(0f, 0f, tossEulerZ + (360.0f * BoardVfx.Instance.heroSnipeRotationCurve.Evaluate(bitchSlapTimer.Normalized())));
                lastPosition = Position;
                // The slap flight takes over from here: the old landing hex is released and a new
                // one chosen and reserved, a dead monster aiming at another idle monster; if no
                // slot is found the old hex is used again.
                state = State.BitchSlapped;
                Stage.Current.Board.GetSlot(bitchSlapFinalHC).markedAsMonsterDestination = false;
                Slot finalTarget = IsDead ? FindAndMarkMonsterSlapDestination(PreviousSnipeAttackerGroup) : FindSlapDestination(PreviousSnipeAttackerGroup);
                if (finalTarget == null) {
                    finalTarget = Stage.Current.Board.GetSlot(bitchSlapFinalHC);
                }
                finalTarget.markedAsMonsterDestination = true;
                bitchSlapFinalHC = finalTarget.hc;
            }
        }

        private void TickBitchSlapped(float dt) {
            // The play timer stays paused during the flight only if the monster was dead or
            // recovering before the slap.
            Stage.Current.PlayTimer.MonsterDeadPause = preBitchState == State.Recovering || preBitchState == State.DeadToCollect;
            bitchSlapTimer.Update(dt);

            if (!bitchSlapTimer.IsFinished) {
                bitchSlapAngle += dt * RotateSpeed;
                float t = bitchSlapTimer.Normalized();
                // Parabolic hop: 700 * 4 * (t - t squared) peaks at 700 when t = 0.5 and is 525 at
                // t = 0.25 or 0.75. The ground position moves linearly from lastPosition to the
                // landing hex, face and shadow spin at 1440 degrees per second, and the shadow
                // stays on the ground point without the height.
                float jumpH = MaxJumpHeight * 4 * (-t * t + t);
                Vector3 initialPos = HexUtils.HexToWorld(bitchSlapFinalHC.q, bitchSlapFinalHC.r);
                initialPos.z = lastPosition.z;
                Vector3 tgtPos2d = Vector3.Lerp(lastPosition, initialPos, t);
                Quaternion rot = Quaternion.Euler(0f, 0f, bitchSlapAngle);
                Vector3 shadowCenter = tgtPos2d;
                tgtPos2d.y += jumpH;
                setter = tgtPos2d;
                setter.z = CalculateDepth();
                Position = setter;
                cachedShadowTransform.position = shadowCenter;
                cachedShadowTransform.localRotation = rot;
                face.transform.localRotation = rot;
            }
            else {
                // Landing: rotations and shadow are reset, the health bar returns, the hex
                // reservation is dropped, the monster snaps to the hex centre at its depth and the
                // anchor's z is zeroed.
                face.transform.localRotation = Quaternion.identity;
                cachedShadowTransform.localRotation = Quaternion.identity;
                cachedShadowTransform.localPosition = shadowLocalPos;
                healthBar.Enable(true);
                Stage.Current.Board.GetSlot(bitchSlapFinalHC).markedAsMonsterDestination = false;
                setter = HexUtils.HexToWorld(bitchSlapFinalHC.q, bitchSlapFinalHC.r);
                setter.z = CalculateDepth();
                Position = setter;
                setter = offsetAnchor.localPosition;
                setter.z = 0.0f;
                offsetAnchor.localPosition = setter;

                // If another monster, or the boss, is on the landing hex it takes damage and this
                // monster bounces on; the rest of the landing is skipped.
                if (HandleSlamIntoMonster()) {
                    return;
                }

                animationEventHandler.TriggerMonsterLandingBlockAnimation();
                animationEventHandler.TriggerMonsterTouchdownBlockAnimation();
                // Returns to the state from before the slap, so a dead monster lands back in
                // DeadToCollect and replays its death loop.
                state = preBitchState;

                // The old parent block is dropped; CheckAttachToBlock finds a new one from the
                // landing hex.
                if (ParentBlock != null) {
                    ParentBlock.DetachCharacter();
                    Blocks.Remove(ParentBlock);
                }

                ParentBlock = null;

                if (state == State.DeadToCollect) {
                    face.transform.localRotation = Quaternion.identity;
                    faceAnimator.transform.up = Vector3.up;
                    PlayDeathAnim();
                } else {
                    face.transform.localRotation = Quaternion.identity;
                    SetAnimatorScale(HitScaler[hitScalerIndex]);
                    PlayIdleAnim();
                }

                BoardVfx.Instance.cameraShake.Shake(40.0f, 0.5f);
                AudioUtils.FireCustomEvent("EnemySnipe02");
                shadow.SetActive(true);
                Vector3 offset = face.transform.position + (Vector3.down * 150.0f) - (Vector3.forward * 10.0f);
                ObjectPool.Instance.SpawnObject(BoardVfx.Instance.circleDustGeneric, offset);

                // Only a monster whose movement is still active gets its movement restarted,
                // damage re-enabled and attaching turned back on.
                if (movement != null && movement.IsActive) {
                    movement.Activate();
                    TakeDamageEnabled = true;
                    EnableAttachToBlocks(true);
                }
            }
        }

        private bool HandleSlamIntoMonster() {
            // The target is the boss when bitchSlamIntoBoss is set (and the flag is cleared),
            // otherwise a monster other than this one on the landing hex. Damage is attack power
            // times the attacking group's block count times 2: power 10 after a 4-block group
            // deals 80, and without a group the count is 1. The monster then starts a new 1 s
            // flight to a fresh destination, or the same hex if none is found, and returns true.
            Stage stage = Stage.Current;
            StageMonster targetMonster = null;

            if (bitchSlamIntoBoss) {
                targetMonster = stage.Logic.FindBoss();
                bitchSlamIntoBoss = false;
            } else {
                targetMonster = stage.Logic.FindMonsterByHexCoord(bitchSlapFinalHC, this);
            }

            if (targetMonster == null) {
                return false;
            }

            float multiplier = PreviousSnipeAttackerGroup != null ? PreviousSnipeAttackerGroup.blocks.Count : 1;

            float damage = (float)LevelProps.attackPower * multiplier * 2;
            DamageMetadata meta = new DamageMetadata();
            meta.AttackGroup = new Group();
            meta.Source = DamageSource.SNIPESLAM;
            targetMonster.OnDamage(this, damage, Position, meta);
            AudioUtils.FireCustomEvent("SuperBlockAttackHit");
            AudioUtils.FireCustomEvent("BlockChargeTail");
            AudioUtils.FireCustomEvent("EnemySnipe01");
            AudioUtils.FireCustomEvent("BlockChargeSnipe");
            bitchSlapTimer.Set(1.0f);
            lastPosition = Position;
            state = State.BitchSlapped;
            stage.Board.GetSlot(bitchSlapFinalHC).markedAsMonsterDestination = false;
            Slot newDestination = FindSlapDestination(PreviousSnipeAttackerGroup);
            if (newDestination == null) {
                newDestination = stage.Board.GetSlot(bitchSlapFinalHC);
            }
            newDestination.markedAsMonsterDestination = true;
            bitchSlapFinalHC = newDestination.hc;
            return true;
        }

        public void SpawnDust(bool front) {
            ObjectPool.Instance.SpawnObject(BoardVfx.Instance.circleDustGeneric, front ? face.transform.position - (Vector3.forward * 10.0f) : face.transform.position - (Vector3.forward * 10.0f));
        }

        private void TickHealthRecover(float dt) {
            // Regeneration waits out RecoverDelay after a hit, stops while dead, and in single
            // player also while the play timer is paused. Each second adds maxHealth divided by
            // the level's recovery duration, taken as at least 1 s: 200 health and a 10 s duration
            // give 20 per second.
            if (RecoverDelay > 0) {
                RecoverDelay -= dt;
                return;
            }

            if (IsDead)
                return;
            
            if (Stage.Current.PlayTimer.IsPaused && Stage.Current.IsMultiplayer == false)
                return;

            float recoveryDuration = Mathf.Max(CharProps.levelProps[level].recoveryDuration, 1.0f);
            float amount = maxHealth / recoveryDuration * dt;
            Health = Mathf.Clamp(Health + amount, 0, maxHealth);

            if (null != HealthBarInterface) {
                HealthBarInterface.SetHealth(Health);
            }

            // Above 20% health a monster using a hit scaler other than the first returns to normal
            // size and speed.
            if ( hitScalerIndex != 0 && HealthPercent > 0.2f) {
                hitScalerIndex = 0;
                shrinkSpeedMultiplier = HitScaler[hitScalerIndex];
                SetAnimatorScale(shrinkSpeedMultiplier);
                idleInactive.speed = shrinkSpeedMultiplier;
            }
        }

        private bool CanCheckAttach() {
            // Attaching is only checked for non-boss monsters with no reflex left, attaching
            // enabled, and a state outside the listed transient ones; Idle, DeadToCollect, Toss
            // and SkillManaged still qualify.
            return !isBoss && LastHitReflexMagnitude <= 0 && canAttachToBlocks && state != State.BitchSlapped && state != State.Spawn && state != State.WaitToSpawn && state != State.FlagAnimating &&
                state != State.WaitForGaugeDie && state != State.WaitForGaugeConcuss && state != State.Collected && state != State.Recovering && state != State.WaitForBoard && state != State.WaitToShrink;
        }

        public bool Frozen { get; private set; }
        public int RequestedLevelUpDelta { get; private set; }

        public void Freeze(bool enable) {
            // Freezing stops every face animation and blocks slapping, saving the previous slap
            // flag to restore on unfreeze; while Frozen, Tick runs only flash, UI, shield and
            // multiplayer regeneration.
            Frozen = enable;

            if (enable) {
                foreach (AnimationState st in faceAnimator) {
                    st.speed = 0.0f;
                }

                OldBitchSlapEnabled = BitchSlapEnabled;
                BitchSlapEnabled = false;
            } else {
                foreach (AnimationState st in faceAnimator) {
                    st.speed = 1.0f;
                }

                BitchSlapEnabled = OldBitchSlapEnabled;
            }
        }

        public void CreateShield() {
            // At most one shield is created; TickShield shows it whenever damage is disabled.
            if (Shield != null) {
                return;
            }

            Shield = MonsterShield.Create(this, ShieldDefaultScale, ShieldIdleWobbleScale, ShieldWobbleSpeed, face.transform);
        }

        public override void Tick(float dt) {
            // Flash, UI and shield update every frame, even when frozen; multiplayer calls
            // regeneration here in any state, while single player only does so when Idle.
            TickFlash(dt);
            TickUI(dt);
            TickShield(dt);

            if (Stage.Current.IsMultiplayer == true) {
                TickHealthRecover(dt);
            }

            if (Frozen) {
                return;
            }

            itemPocket.Tick(dt);

            if (movement != null) {
                movement.TickAlways(dt);
            }

            if (CanCheckAttach()) {
                CheckAttachToBlock(dt);
            }

            // States that return skip the skill tick and the depth update below; Idle,
            // WaitToShrink, Collected, SkillManaged and CriticalBossHit fall through to them.
            switch (state) {
                case State.Idle:
                    TickShake(dt);
                    TickHitReflex(dt);
                    TickIdle(dt);

                    if (Stage.Current.IsMultiplayer == false) {
                        TickHealthRecover(dt);
                    }

                    break;
                case State.WaitToShrink:
                    TickShrink(dt);
                    break;
                case State.DeadToCollect:
                    // During the 1 s cooldown after entering the dead phase, shake and reflex are
                    // held.
                    if (OnDeadCooldownTimer <= 0) {
                        TickShake(dt);
                        TickHitReflex(dt);
                    }
                    
                    TickDead(dt);
                    return;
                case State.WaitForGaugeConcuss:
                    TickShake(dt);
                    TickWaitForGaugeConcuss(dt);
                    return;
                case State.WaitForGaugeDie:
                    TickShake(dt);
                    TickHitReflex(dt);
                    TickWaitForGaugeDie(dt);
                    return;
                case State.Collected:
                    TickShake(dt);
                    break;
                case State.WaitForBoard:
                case State.FlagAnimating:
                    return;
                case State.WaitToSpawn:
                    SpawnWait(dt);
                    return;
                case State.Spawn:
                    SpawnTick(dt);
                    return;
                case State.BitchSlapped:
                    TickShake(dt);
                    TickBitchSlapped(dt);
                    return;
                case State.Toss:
                    TickToss(dt);
                    TickShake(dt);
                    return;
                case State.Recovering:
                    TickRecovering(dt);
                    return;
                case State.SkillManaged:
                    TickShake(dt);
                    break;
                case State.CriticalBossHit:
                    TickCriticalBossHit(dt);
                    break;
            }

            if (!ReferenceEquals(Skill, null))
                Skill.Tick(dt);

            // Non-boss monsters get their depth from their height each frame, so depth follows y
            // as they move.
            if (!isBoss) {
                setter = Position;
                setter.z = CalculateDepth();
                Position = setter;
            }
        }

        private void TickShield(float dt) {
            if (Shield != null) {
                Shield.Enable(!TakeDamageEnabled);
                Shield.Tick(dt);
            }
        }

        private void TickUI(float dt) {
            // If the tap finger is outside a 0.9 viewport margin, the four rotations are tried in
            // order and the first that brings it on screen is kept; if none does, the last one
            // stays.
            if (finger.gameObject.activeSelf && !GameUtils.IsInViewport(Hud.Instance.camera2d, finger.transform.position, 0.9f)) {
                for (int i = 0; i < FingerRotationOptions.Length; i++) {
                    float up = FingerRotationOptions[i];
                    setter.Set(0.0f, 0.0f, up);
                    handAnchor.transform.localRotation = Quaternion.Euler(setter);
                    up = FingerTextRotationOptions[i];
                    setter.Set(0.0f, 0.0f, up);
                    fingerTapText.localRotation= Quaternion.Euler(setter);


                    if (GameUtils.IsInViewport(Hud.Instance.camera2d, finger.transform.position, 0.9f)) {
                        break;
                    }
                }
            }

            // The first dead monster to find the static lock free takes it and shows the finger,
            // following whether input is enabled; it releases the lock and hides the finger when
            // it leaves DeadToCollect.
            if (state == State.DeadToCollect) {
                if (!FingerLock && !HasFingerLock) {
                    FingerLock = true;
                    HasFingerLock = true;
                }

                if (HasFingerLock) {
                    finger.gameObject.SetActive(InputManager.Instance.Enabled);
                }
            } else {
                if (HasFingerLock) {
                    finger.gameObject.SetActive(false);
                    FingerLock = false;
                }

                HasFingerLock = false;
            }

            // The level-up display is hidden in every state except Recovering.
            if (state != State.Recovering) {
                if (levelUp.gameObject.activeSelf) {
                    levelUp.gameObject.SetActive(false);
                }
            }

            damageLabel.Tick(dt);
        }

        /// <summary>
        /// This will update only the shake, these logics are for remote players.
        /// </summary>
        public void TickMultiplayer(float dt) {
            // Only WaitForGaugeDie does any work here; the spawn states are listed but do nothing.
            switch (state) {
                case State.WaitForGaugeDie:
                    TickShake(dt);
                    TickHitReflex(dt);

                    TickWaitForGaugeDie(dt);
                    break;
                case State.WaitToSpawn:
                    break;
                case State.Spawn:
                    break;
            }
        }

        public void TickMultiplayerForWes(float dt) {
            // Advances only the spawn wait and the spawn flight; every other state is left
            // untouched.
            switch (state) {
                case State.WaitToSpawn:
                    SpawnWait(dt);
                    break;
                case State.Spawn:
                    SpawnTick(dt);
                    break;
            }
        }

        public bool IsAt(HexCoord hc) {
            // A boss covers every hex within Radius of the hex under its centre; other monsters
            // only the hex under their position.
            if (isBoss == true) {
                return HexUtils.IsInRadius(HexUtils.WorldToHex(Position), Radius, hc);
            }
            return hc == HexUtils.WorldToHex(Position);
        }

        bool IsBitchSlapCandidate(Slot slot) {
            // A landing hex must exist, be unreserved, not be the parent block's slot, hold an
            // active block of a jump destination type, have no other monster, and pass both the
            // movement's and the stage's checks.
            if (slot == null) {
                return false;
            }

            if (slot.markedAsMonsterDestination) {
                return false;
            }

            if (ParentBlock != null && slot == ParentBlock.Slot) {
                return false;
            }

            if (slot.block == null || !slot.block.gameObject.activeSelf) {
                return false;
            }

            if (!GameUtils.IsJumpDestinationType(slot.block.Type)) {
                return false;
            }

            if (HasAnyOtherMonster(slot.hc)) {
                return false;
            }

            if (movement != null && !movement.IsBitchSlapCandidate(slot)) {
                return false;
            }

            if (!Stage.Current.IsValidBitchSlapSlot(slot)) {
                return false;
            }

            return true;
        }

        private bool HasAnyOtherMonster(HexCoord hc) {
            // Compares only the hex under each monster's position, so a boss counts at its centre
            // hex alone.
            List<StageMonster> monsters = Stage.Current.Monsters;

            for (int i = 0; i < monsters.Count; i++) {
                if (monsters[i] == this) {
                    continue;
                }

                if (HexUtils.WorldToHex(monsters[i].Position) == hc) {
                    return true;
                }
            }

            return false;
        }

        public HexCoord GetSlapDestination() {
            // Null whenever the monster is not in a snipe flight or toss.
            if (state == State.BitchSlapped || state == State.Toss) {
                return bitchSlapFinalHC;
            } else {
                return HexCoord.Null;
            }
        }

        private Slot FindAndMarkMonsterSlapDestination(Group attackGroup) {
            // A dead monster is thrown at the first idle non-boss monster in the stage list; the
            // slot is returned without a mark, which the callers set. With no such monster it
            // falls back to FindSlapDestination.
            Stage stage = Stage.Current;

            for (int i = 0; i < stage.Monsters.Count; i++) {
                StageMonster target = stage.Monsters[i];
                if (target == null || target == this || !target.IsIdle || target.isBoss) {
                    continue;
                }

                AudioUtils.FireCustomEvent("TutorialCharFlies02");

                return stage.Board.GetSlot(HexUtils.WorldToHex(target.Position));
            }

            return FindSlapDestination(attackGroup);
        }

        private Slot FindSlapDestination(Group attackGroup) {
            // Order of choice: the forced destination, then a random free jump slot in random
            // mode, then candidate hexes next to the attacking group, then any candidate among
            // active slots, and finally any active slot at random even if it fails the checks. A
            // hex next to several group blocks is added once per neighbour, so it is drawn more
            // often; in random mode the result can be null.
            List<Slot> bitchSlapCandidates = new List<Slot>();
            Board board = Stage.Current.Board;

            if (BitchSlapForcedDestination != HexCoord.Null) {
                return board.GetSlot(BitchSlapForcedDestination);
            } else if (UseRandomBitchSlapDestination) {
                return FindAvailableJumpSlot();
            } else {
                if (attackGroup != null) {
                    for (int i = 0; i < attackGroup.blocks.Count; ++i) {
                        BlockInfo blockInfo = attackGroup.blocks[i];

                        for (int j = 0; j < HexUtils.MaxNeighbours; j++) {
                            HexCoord nhc = HexUtils.GetNeighbour(blockInfo.hc, j);

                            // Hexes inside the attacking group are never targets.
                            if (attackGroup.Contains(nhc)) {
                                continue;
                            }

                            // The neighbour must belong to an active slot.
                            if (null == board.activeSlots.Find((Slot activeSlot) => { return activeSlot.hc == nhc; })) {
                                continue;
                            }

                            Slot slot = board.GetSlot(nhc);

                            if (IsBitchSlapCandidate(slot)) {
                                bitchSlapCandidates.Add(slot);
                            }
                        }
                    }
                }

                if (bitchSlapCandidates.Count == 0) {
                    for (int i = 0; i < board.activeSlots.Count; i++) {
                        Slot slot = board.activeSlots[i];

                        if (!IsBitchSlapCandidate(slot)) {
                            continue;
                        }

                        bitchSlapCandidates.Add(slot);
                    }
                }

                if (bitchSlapCandidates.Count == 0) {
                    return board.activeSlots[Random.Range(0, board.activeSlots.Count)];
                }

                return bitchSlapCandidates[Random.Range(0, bitchSlapCandidates.Count)];
            }
        }

        public void BitchSlap(int unbrokenJetCount, Group attackGroup, HexCoord source) {
            // Skill and movement are told of the slap even when it is then refused for a collected
            // monster, disabled slapping or a boss.
            if (null != Skill) {
                Skill.OnBitchSlap();
            }

            if (movement != null)
                movement.OnBitchSlap();

            if (state == State.Collected) {
                return;
            }

            // A frozen monster is unfrozen and made slappable again before the checks below.
            if (Frozen) {
                Freeze(false);
                OldBitchSlapEnabled = BitchSlapEnabled = true;
            }

            if (!BitchSlapEnabled) {
                return;
            }

            if (isBoss) {
                return;
            }

            // A slap during a flight releases the old landing reservation and keeps preBitchState
            // from before the first slap; otherwise the current state is saved for the landing.
            if (state == State.BitchSlapped || state == State.Toss) {
                Slot slot = Stage.Current.Board.GetSlot(bitchSlapFinalHC);
                slot.markedAsMonsterDestination = false;
            } else {
                preBitchState = state;
            }

            Slot finalTarget = IsDead ? FindAndMarkMonsterSlapDestination(attackGroup) : FindSlapDestination(attackGroup);

            if (null == finalTarget) {
                return;
            }

            finalTarget.markedAsMonsterDestination = true;
            bitchSlapFinalHC = finalTarget.hc;
            bitchSlapAngle = 0;
            float distance = Vector3.Distance(Position, HexUtils.HexToWorld(ref bitchSlapFinalHC));
            // The flight lasts distance / 400 s: 600 units take 1.5 s.
            bitchSlapTimer.Set(distance / JumpSpeed);
            healthBar.Enable(false);
            tossVector = Vector3.up * tossHeight;
            // The reflex starts at full strength, pointing toward the landing hex.
            LastHitReflexMagnitude = 1.0f;
            Vector3 reflexDirection = (HexUtils.HexToWorld(finalTarget.hc.q, finalTarget.hc.r) - Position).normalized;
            reflexDirection.z = 0;
            LastHitReflexDirection = reflexDirection;
            SetAnimatorScale(1);

            if (source != HexCoord.Zero && source != HexCoord.Null) {
                setter = HexUtils.HexToWorld(ref source);
                Teleport(setter);
            }

            lastPosition = Position;
            Hud.Instance.RequestComboText(base.transform, Position, unbrokenJetCount);
            PreviousSnipeAttackerGroup = attackGroup;
            shadow.SetActive(false);

            AudioUtils.FireCustomEvent("EnemySnipe");

            if (Stage.Current.Logic.CanGetCandy()) {
                UIFlyingEventCurrency.CreateElements(Position, 1, -3600f, Hud.Instance.CandyBag, eFlyingEventCurrencyVisual.CANDY, "EnemyTitanOakCriticalHit");
            }

            faceAnimator.Stop();
            state = State.BitchSlapped;

            // Slapping a concussed monster pays the snipe coin amount.
            if (IsDead) {
                UIFlyingCoin.CreateCoins(Position, (int)GameDefinitions.DEF_COIN_ON_DEAD_MONSTER_SNIPE);
            }
        }

        public void Teleport(Vector3 to) {
            // Sets up a toss toward the given point, or the forced destination if one is set, at
            // the current depth; preBitchState is saved unless the monster is already flying. The
            // face is tilted by -40 or +40 degrees and the reflex raised to at least 0.4.
            if (state == State.Collected) {
                return;
            }

            if (!BitchSlapEnabled) {
                return;
            }

            if (state != State.Toss && state != State.BitchSlapped) {
                preBitchState = state;
            }

            if (BitchSlapForcedDestination != HexCoord.Null) {
                to = HexUtils.HexToWorld(ref BitchSlapForcedDestination);
            }

            state = State.Toss;
            lastPosition = Position;
            setter = to;
            setter.z = Position.z;
            tossTeleportDestination = setter;
            bitchSlapTimer.Set(1.0f);
            tossVector = Vector3.up * tossHeight;
            tossTeleportTimer = 0.0f;
            float[] tossOptions = {-40f, 40f};
            tossEulerZ = tossOptions[UnityEngine.Random.Range(0, 2)];
            face.transform.localRotation = Quaternion.Euler(0f, 0f, tossEulerZ);
            LastHitReflexMagnitude = Mathf.Max(LastHitReflexMagnitude, 0.4f);
        }

        private bool IsPlayingSelect() {
            return faceAnimator.clip == select.clip;
        }

        private void TickHitReflex(float dt) {
            // The reflex decays by 1.2 per second, so a full hit settles in about 0.83 s; at zero
            // the face offset is cleared and the stored animator scale re-applied. The spring then
            // pulls the face's up vector back toward the anchor's up.
            if (LastHitReflexMagnitude > 0) {
                LastHitReflexMagnitude -= dt * 1.2f;

                if ((LastHitReflexMagnitude <= 0) && !ReferenceEquals(faceAnimator, null)) {
                    Vector3 v = faceAnimator.transform.localPosition;
                    v.x = 0;
                    v.y = 0;
                    v.z = faceAnimator.transform.localPosition.z;
                    faceAnimator.transform.localPosition = v;
                    SetAnimatorScale(currentAnimatorScale);
                    LastHitReflexMagnitude = 0;
                }

                // The reflex offset is written here only when no shake is running; TickShake adds
                // it to the jitter otherwise.
                if (shakeRange < 0 && !ReferenceEquals(faceAnimator, null)) {
                    faceAnimator.transform.localPosition = HitPositionOffset;
                }
            }

            TelreVo.Math.Utils.Spring(ref springValue, ref springVelocity, offsetAnchor.up, 0.05f /* spring duration, approx seconds */, 25f /* spring strength */, dt);

            if (null != faceAnimator) {
                faceAnimator.transform.up = springValue;
            }
        }

        private void TickShake(float dt) {
            // shakeRange falls by 20 per second, so 17 lasts 0.85 s and a boss's 3 lasts 0.15 s.
            // At zero it is parked at -1, which makes later calls return at once, and the face is
            // re-centred if no reflex remains. While shaking, the face gets a random x and y
            // offset within the range, drawn from the stage's random source, plus the reflex
            // offset.
            if (shakeRange < 0) {
                return;
            }

            shakeRange -= 20 * dt;

            if (shakeRange <= 0) {
                shakeRange = -1;

                if (LastHitReflexMagnitude <= 0) {
                    if (!ReferenceEquals(faceAnimator, null)) {
                        faceAnimator.transform.localPosition = Vector3.zero;
                    }

                    LastHitReflexMagnitude = 0;
                }

                return;
            }

            SimulationRandom rand = Stage.Current.Rand;
            setter.Set(rand.RangeFloat(-shakeRange, shakeRange), rand.RangeFloat(-shakeRange, shakeRange), 0.0f);
            setter += HitPositionOffset;
            setter.z = 0.0f;
            faceAnimator.transform.localPosition = setter;
        }

        private void TickFlash(float dt) {
            // Fades the face from red to white over HitFlashDuration after FlashHit zeroes the
            // timer; the active hit effect is dropped once its Tick returns false.
            if (null != activeHitVfx && !activeHitVfx.Tick(dt))
                activeHitVfx = null;

            if (hitFlashTimer < HitFlashDuration) {
                hitFlashTimer += dt;
                face.color = Color.Lerp(Color.red, Color.white, hitFlashTimer / HitFlashDuration);

                if (hitFlashTimer >= HitFlashDuration) {
                    face.color = Color.white;
                }
            }
        }

        public void FlashHit() {
            hitFlashTimer = 0;
        }

        public override void OnAttackerLocked(StageCharacter attacker) {
        }

        public void DisplayDamage(int amount, bool flash, float scale, int bonusBlocks, DamageMetadata meta) {
            // Nothing is shown when damage is disabled, the amount is zero, the metadata turns
            // labels off or the monster is collected. Combo, all-clear and charged-jet damage use
            // 2.5 times the normal z scale, and the label is moved to the high-priority shake
            // depth.
            if (!TakeDamageEnabled) {
                return;
            }

            if (amount == 0) {
                return;
            }

            if (!meta.EnableDamageLabel) {
                return;
            }

            if (state == State.Collected) {
                return;
            }

            UIDamageAmount.eLabel label = UIDamageAmount.eLabel.None;
            float zScale = meta.Source == DamageSource.MPSKILLCOMBO || meta.Source == DamageSource.ALLCLEAR || meta.Source == DamageSource.CHARGEDJET ? 2.5f : 1.0f;

            damageLabel.gameObject.SetActive(true);
            damageLabel.Play((int)meta.FollowOnBonusDamage, amount, label, zScale, scale, transform);
            setter = damageLabel.transform.position;
            setter.z = UIDepthDefinition.MonsterShakeHighPriority;
            damageLabel.transform.position = setter;

            if (flash) {
                damageLabel.Flash();
            }
        }

        public bool IsImmune() {
            // Immune while recovering, while waiting for the concussion, and for 1 s after
            // entering the dead phase.
            return this.state == State.Recovering || this.state == State.WaitForGaugeConcuss            ||
                   OnDeadCooldownTimer > 0;
        }

        public void AddAttackGroup(Group group) {
            previousAttackerGroups.Add(group);
        }

        private void DamageAccumulator(float attackPower, DamageMetadata meta) {
            // Keeps totalDamage as a running sum while attacks overlap. Unless the current group
            // was charged, null or disabled groups are pruned; if none remain, the hit is not
            // all-clear damage and blocks may fall, the total restarts. Example: hits of 30 and 20
            // from groups still enabled show 50; once both are disabled, a hit of 10 shows 10.
            bool hasCharge = meta.AttackGroup != null && meta.AttackGroup.WasCharged;

            if (null != meta && null != previousAttackerGroups && !hasCharge) {
                for (int i = previousAttackerGroups.Count - 1; i >= 0; --i) {
                    if ((null == previousAttackerGroups[i]) || !previousAttackerGroups[i].isEnabled) {
                        previousAttackerGroups.RemoveAt(i);
                    }
                }
            }

            if (null != meta) {
                if (previousAttackerGroups.Count == 0 && meta.Source != DamageSource.ALLCLEAR && Stage.Current.Board.BlockFallingEnabled) {
                    totalDamage = 0;
                }

                AddAttackGroup(meta.AttackGroup);
            }

            totalDamage += attackPower;
        }

        private void HandleDeadOnDamage(StageCharacter attacker, float attackPower, DamageMetadata meta) {
            // Hits on a dead monster leave health alone: they add to the label total, shake the
            // face within the hit range and show the element effect when the attacker's element is
            // the weak one.
            DamageAccumulator(attackPower, meta);
            shakeRange = Stage.Current.Rand.RangeFloat(minShakeRange, maxShakeRange);

            if (null != meta) {
                bool bonusApplied = meta.FirstHitBonusDamage > 0.0f || meta.FollowOnBonusDamage > 0.0f;
                int bonusBlocks = meta.AttackGroup == null ? 0 : meta.AttackGroup.TechnicalBonusBlocks;
                DisplayDamage((int)totalDamage, bonusApplied, 2.0f, bonusBlocks, meta);
            }

            if (null != attacker && attacker.ElementType == weakAgainstElement) {
                SpawnElementHitVfx(attacker.ElementType);
            }
        }

        private void RecoverFromConcuss() {
            // Revival raises the level by the requested delta, clamped to the last level entry,
            // and takes that level's health as the new maximum: level 5 with a delta of 2 becomes
            // level 7 when the table has at least 8 entries. Health is full, dead-phase values are
            // cleared and reviveCount grows, so after two revivals the next death is final.
            face.transform.localRotation    = Quaternion.identity;

            int maxLevel = CharProps.levelProps.Count - 1;
            level = Mathf.Clamp(level + RequestedLevelUpDelta, 0, maxLevel);
            maxHealth = CharProps.levelProps[level].healthPoints;
            LevelProps = CharProps.levelProps[level];

            OnDeadCooldownTimer     = 0.0f;
            Health                  = maxHealth;
            state                   = State.Idle;
            HealthBarInterface.SetHealth(maxHealth);
            RecoveredHealth         = 0.0f;
            RequestRecover          = false;
            diedFromElementalAttack = false;
            isAttackInProgress      = false;

            // Only regular monsters get their health bar rebuilt for the new maximum.
            if( isBoss == false && IsMidBoss == false )
            {
                HealthBarInterface.Initialize( Health, false, 150.0f, this.ElementType );
            }

            hitScalerIndex = 0;
            shrinkSpeedMultiplier = 1;
            requestToShrink = false;
            idleInactive.speed = shrinkSpeedMultiplier;
            PlayIdleAnim();
            Stage.Current.OnMonsterRevived(this);
            DeadCoinClaimCount = Mathf.Min(DeadCoinClaimCount, DeadCoinClaimLimitMax);
            DeadCoinBegin = false;
            reviveCount++;
            DeadHintStep = 0;
        }
        public override void OnDamage(StageCharacter attacker, float attackPower, Vector3 attackPosition, DamageMetadata meta) {
            // The first hit with an attacker marks an attack in progress; InflictDamage clears it
            // and reports the last hero hit.
            if (attacker != null && !isAttackInProgress && attacker != null) {
                Stage.Current.Logic.OnAttackedByFirstHero(this);
                isAttackInProgress = true;
            }

            if( TakeDamageEnabled == true )
            {
                // Reflex only while damage is enabled: it points from the attack toward the
                // monster and grows by 0.7 per hit up to 1, so two quick hits reach full strength;
                // a hit from straight below sets 1 at once.
                Vector3 reflexDirection = (Position - attackPosition).normalized;
                reflexDirection.z = 0;
                LastHitReflexDirection = reflexDirection;

                if (LastHitReflexDirection == Vector3.up) {
                    LastHitReflexMagnitude = 1;
                } else {
                    LastHitReflexMagnitude = Mathf.Clamp(LastHitReflexMagnitude + 0.7f, 0, 1);
                }

                if (attacker != null) {
                    if (attacker.ElementType == weakAgainstElement) {
                        if (meta.Source == DamageSource.HERO && attacker.role == CharacterRole.Main) {
                            Vector3 displayPosition = face.transform.position;
                            displayPosition.z = UIDepthDefinition.CountHint;
                            Hud.Instance.RequestDamageHitText(displayPosition, false, true);
                        }

                        AudioUtils.FireCustomEvent("AttackCriticalHit");
                    } else {
                        AudioUtils.FireCustomEvent("EnemyOnHit");
                    }
                }

            }
            // Recovering monsters only add to the label and shake, dead ones go through
            // HandleDeadOnDamage, and living ones take real damage with regeneration paused for 2
            // s.
            if (state == State.Recovering) {
                DamageAccumulator(attackPower, meta);
                shakeRange = Stage.Current.Rand.RangeFloat(minShakeRange, maxShakeRange);
            } else if (IsDead) {
                HandleDeadOnDamage(attacker, attackPower, meta);
            } else {
                InflictDamage(null, attacker, attackPower, attackPosition, meta, false);
                RecoverDelay = ShrinkDuration;
            }

            HandleBitchSlapOnDamage();
            UpdateBitchSlappedOnDamage();

            // A hit from a group that dealt no jet damage pays coins: the snipe amount for
            // all-clear damage, the tap amount otherwise.
            if (meta != null && meta.AttackGroup != null && !meta.AttackGroup.DidJetDamage) {
                if (meta.AllClearDamage) {
                    UIFlyingCoin.CreateCoins(Position, (int)GameDefinitions.DEF_COIN_ON_DEAD_MONSTER_SNIPE);
                } else {
                    UIFlyingCoin.CreateCoins(Position, (int)GameDefinitions.DEF_COIN_ON_DEAD_MONSTER_TAP);
                }
            }
        }

        public override void OnMissedAttack(StageCharacter attacker, float attackPower, Vector3 attackPosition, DamageMetadata meta) {
            // Only acts while damage is disabled, when the shield is shown.
            if (TakeDamageEnabled) {
                return;
            }
            AudioUtils.FireCustomEvent("ShieldHit");
            Stage.Current.Logic.OnMonsterMissedAttack(this, attacker, attackPower, meta);
        }

        private void UpdateCoinElixirReward(bool snipeLand, Vector3 hitPosition) {
            // Pays 30 coins at the hit point, one unit of z in front of the face, while coin time
            // remains.
            if (Stage.Current.PlayTimer.CoinLeftTime <= 0) {
                return;
            }
            hitPosition.z = face.transform.position.z - 1;
            UIFlyingCoin.CreateCoins(hitPosition, 30);
        }

        public void InflictDamage(TelreVo.Multiplayer.NetworkPlayer attackerPlayer, StageCharacter attacker, float attackPower, Vector3 attackPosition, DamageMetadata meta, bool bGottaDamage = false, bool bCallbackHealthChanged = true, bool bCallbackMonsterDamaged = true) {
            // The skill may scale the damage first, and the label shows the accumulated total
            // before health changes. bGottaDamage forces the health loss even when the monster is
            // immune or damage is disabled.
            if (null != Skill) {
                attackPower *= Skill.GetDamageModifier(attacker);
            }

            DamageAccumulator(attackPower, meta);
            DisplayDamage((int)totalDamage, true, 2.0f, meta.AttackGroup != null ? meta.AttackGroup.TechnicalBonusBlocks : 0, meta);

            if (bGottaDamage || !this.IsImmune() && this.TakeDamageEnabled) {
                Health -= attackPower;
            }

            if (bCallbackMonsterDamaged) {
                Stage.Current.Logic.OnMonsterDamaged(this, attacker, attackPower, meta);
            }

            // The boost only decides whether a kill counts as elemental; a monster weak against
            // all elements looks it up with its own weak element.
            float elementalBoost = 0.0f;

            if (attacker != null) {
                if (IsWeakAgainstAllElement) {
                    elementalBoost = GameData.Instance.CharacterData.GetElementAttackBonus(weakAgainstElement, ElementType);
                } else {
                    elementalBoost = GameData.Instance.CharacterData.GetElementAttackBonus(attacker.ElementType, ElementType);
                }

                if (attacker.ElementType == weakAgainstElement) {
                    SpawnElementHitVfx(attacker.ElementType);
                }
            }

            if (attacker != null && attacker.SpawnSuperBlockDamageFx) {
                ObjectPool.Instance.SpawnObject(BoardVfx.Instance.superBlockAttack.gameObject, face.transform.position - (Vector3.forward * 10.0f));
            }

            if (bCallbackHealthChanged && null != HealthBarInterface && HealthBarInterface.gameObject.activeInHierarchy) {
                HealthBarInterface.AddDamage(Health, bCallbackMonsterDamaged);
            }

            // When this monster is targeted and has no revive left, a lethal hit leaves it at 0.1
            // health; otherwise the last-hero callback runs and a surviving monster commits the
            // bar damage.
            bool isTargeted = Stage.Current.IsTargeted(this, attacker);
            bool revivable = reviveCount < MaxReviveCount;

            if (!isTargeted || revivable) {
                if (attacker != null && isAttackInProgress) {
                    Stage.Current.Logic.OnAttackedByLastHero(this);
                    isAttackInProgress = false;
                }

                if (Health > 0) {
                    UpdateHealthBar();
                }
            } else if (Health <= 0) {
                Health = 0.1f;
            }

            // A death counts as from jet damage when there is no metadata or group, or when this
            // monster is among the group's jet targets and the group is not an auto match.
            bool diedFromJetDamage = meta == null || meta.AttackGroup == null
                                                                           || (meta.AttackGroup.JetDamageTargets != null && meta.AttackGroup.JetDamageTargets.Contains(this)
                                                                                                                         && !meta.AttackGroup.isAutoMatch);
            // A survivor plays the squash for slam damage and the hit shake otherwise; a boss hit
            // by a critical tap starts its critical-hit movement.
            if (Health > 0) {
                if (TakeDamageEnabled) {
                    if (meta != null && meta.Source == DamageSource.SNIPESLAM) {
                        PlaySquashAnim();
                    } else {
                        PlayHit();
                    }
                    

                    if (this.isBoss && meta.Source == DamageSource.TAP_CRITICAL)
                    {
                        this.ActivateBossCriticalHit();
                    }
                }
            } else {
                UpdateHealthBar();

                if (attacker == null) {
                    // Without an attacker, only Idle, WaitToSpawn, SpawnBossJumpUp, Spawn,
                    // WaitForBoard and FlagAnimating lie before DeadToCollect and can be slain.
                    if (state < State.DeadToCollect)
                    {
                        SlayMonster(null, false, ElementTypeId.NULL, meta);
                    }
                } else {
                    // With an attacker, a slay that moves the monster into Collected is reported
                    // as a multiplayer collection.
                    StageMonster.State beforeSlayState = this.state;
                    SlayMonster(attacker, elementalBoost > 0, attacker.ElementType, meta);
                    StageMonster.State afterSlayState = this.state;

                    if( beforeSlayState != afterSlayState && afterSlayState == State.Collected )
                        Stage.Current.Logic.OnMultiplayerMonsterCollectedByMe(this);
                }

                // The death is final for bosses, monsters out of revives, skill-managed deaths, or
                // when tapping monsters is disabled: WaitForGaugeDie replaces the concussion state
                // SlayMonster set.
                if (isBoss || reviveCount >= MaxReviveCount || SkillManagedDeath || !Stage.Current.Rules.GetMonsterTapEnabled()) {
                    if (attacker != null) {
                        Stage.Current.Logic.OnMultiplayerMonsterCollectedByMe(this);
                    }

                    this.diedFromJetDamage = diedFromJetDamage;
                    WaitForGaugeDie(1.0f);
                    faceAnimator.Stop();
                    face.transform.localScale = Vector3.one;
                }
            }
        }

        private void AwardScore(int score) {
            // Records the score as monster damage and spawns its score element at the origin.
            StageScore.Record scoreRecord = Stage.Current.Logic.StageScore.RequestRecord();
            scoreRecord.SetMonsterScore(score, StageScore.eScoreSource.MonsterDamage);
            Stage.Current.SpawnScoreElement(scoreRecord, Vector3.zero);
        }

        private void UpdateHealthBar() {
            if (null != HealthBarInterface) {
                HealthBarInterface.CommitDamage();
            }
        }

        StageDeadMonster GetDeadMonsterVfx() {
            // Picks the death visual for the weak element, falling back to the normal one.
            switch (weakAgainstElement) {
                case ElementTypeId.ETY_FIRE:
                    return BoardVfx.Instance.DeadMonsterFire;
                case ElementTypeId.ETY_WATER:
                    return BoardVfx.Instance.DeadMonsterWater;
                case ElementTypeId.ETY_TREE:
                    return BoardVfx.Instance.DeadMonsterNature;
                case ElementTypeId.ETY_DARK:
                    return BoardVfx.Instance.DeadMonsterDark;
                case ElementTypeId.ETY_LIGHT:
                    return BoardVfx.Instance.DeadMonsterLight;
                default:
                    return BoardVfx.Instance.DeadMonsterNormal;
            }
        }

        void PlayHit() {
            // The hit shake plays once on layer 1 above the base clip.
            this.monsterHit.layer = 1;
            this.monsterHit.wrapMode = WrapMode.Once;
            this.faceAnimator.Play(this.monsterHit.name);
        }

        private void PlayDeadEffect() {
            // White screen flash, band-aid on and the BandAidIn clip played once; reflex and shake
            // are cleared so the face is still at the start of the dead phase.
            Hud.Instance.ScreenFlash(Color.white, 1.0f);
            bandaid.SetActive(true);
            AudioUtils.FireCustomEvent("EnemyConcussed");
            faceAnimator.transform.localScale = Vector3.one;
            faceAnimator.transform.up = Vector3.up;
            faceAnimator.Stop();
            faceAnimator["BandAidIn"].wrapMode = WrapMode.Once;
            faceAnimator.Play("BandAidIn");
            LastHitReflexMagnitude = 0.0f;
            shakeRange = 0;
        }

        private void SlayMonster(StageCharacter attacker, bool elementalAttack, ElementTypeId attackerElementType, DamageMetadata meta) {
            // Ignored for a monster already dead or collected. A monster slain mid-flight is first
            // put on its landing hex and that hex's reservation released. It then enters
            // WaitForGaugeConcuss, commits the bar for non-bosses and informs the stage and the
            // skill.
            if (state == State.DeadToCollect) {
                return;
            }

            if (state == State.Collected) {
                return;
            }

            if (state == State.BitchSlapped || state == State.Toss) {
                Vector3 pos = HexUtils.HexToWorld(bitchSlapFinalHC.q, bitchSlapFinalHC.r);
                Slot finalTarget = Stage.Current.Board.GetSlot(bitchSlapFinalHC);
                finalTarget.markedAsMonsterDestination = false;
                Position = setter = pos;
                setter.z = CalculateDepth();
                Position = setter;
            }

            state = State.WaitForGaugeConcuss;
            diedFromElementalAttack = elementalAttack;

            if (!isBoss && null != HealthBarInterface) {
                HealthBarInterface.CommitDamage();
            }

            Stage.Current.OnMonsterKilled(this, attacker, diedFromElementalAttack, meta);

            if (null != Skill) {
                Skill.OnMonsterKilled(meta);
            }
        }

        public void Kill() {
            // Removes the monster at once with no death sequence, coins or sound, reporting it
            // collected without an elemental death.
            UpdateHealthBar();
            state = State.Collected;
            Stage.Current.OnMonsterCollected(this, false);
            Shutdown();
        }
        
        public void MultiplayerRemoteKill() {
            // Remote removal: shutdown and death dust only, with no collection callback.
            Shutdown();

            ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxDeathDust, Position);
        }

        public void DieForReal() {
            // KO feedback only after the last revival; collection and shutdown run before the
            // sound. An elemental death picks a sound by weak element, and dark, having no case,
            // uses the default.
            if (reviveCount >= MaxReviveCount) {
                Hud.Instance.RequestKOFeedback(Position);
            }

            UpdateHealthBar();
            Collect();
            Shutdown();
            string audioId = "EnemyTapDie";

            if (diedFromElementalAttack) {
                switch (weakAgainstElement) {
                    case ElementTypeId.ETY_FIRE:
                        audioId = "EnemyTapDieFire";
                        break;
                    case ElementTypeId.ETY_LIGHT:
                        audioId = "EnemyTapDieLight";
                        break;
                    case ElementTypeId.ETY_WATER:
                        audioId = "EnemyTapDieWater";
                        break;
                    case ElementTypeId.ETY_TREE:
                        audioId = "EnemyTapDieTree";
                        break;
                }
            }


            AudioUtils.FireCustomEvent(audioId);
        }

        public void SpawnElementHitVfx(ElementTypeId attackElement, float timeToLive = 1.5f) {
            // Keeps one hit effect per monster: a different element releases the current one, the
            // same element reuses it, and the kept effect is re-initialised with the new time to
            // live. Nothing happens while damage or slapping is disabled, and an element without a
            // case spawns nothing.
            if (!TakeDamageEnabled || !BitchSlapEnabled) {
                return;
            }

            GameObject elementHitVfxGo = null;
            Vector3 attackPosition = face.transform.position - (Vector3.forward * 10.0f);

            
            if (activeHitVfx != null && activeHitVfx.elementId != attackElement) {
                ObjectPool.Instance.ReleaseObject(activeHitVfx.gameObject);
                activeHitVfx = null;
            }

            if (activeHitVfx == null) {
                //Load the appearance of the element
                switch (attackElement) {
                    case ElementTypeId.ETY_FIRE:
                        elementHitVfxGo = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.monsterHitFire.gameObject, attackPosition);
                        AudioUtils.FireCustomEvent("CriticalAttackFire");
                        break;
                    case ElementTypeId.ETY_WATER:
                        elementHitVfxGo = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.monsterHitWater.gameObject, attackPosition);
                        AudioUtils.FireCustomEvent("CriticalAttackWater");
                        break;
                    case ElementTypeId.ETY_TREE:
                        elementHitVfxGo = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.monsterHitNature.gameObject, attackPosition);
                        AudioUtils.FireCustomEvent("CriticalAttackTree");
                        break;
                    case ElementTypeId.ETY_DARK:
                        elementHitVfxGo = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.monsterHitDark.gameObject, attackPosition);
                        AudioUtils.FireCustomEvent("CriticalAttackDark");
                        break;
                    case ElementTypeId.ETY_LIGHT:
                        elementHitVfxGo = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.monsterHitLight.gameObject, attackPosition);
                        AudioUtils.FireCustomEvent("CriticalAttackLight");
                        break;
                }
                
                if( elementHitVfxGo )
                {
                    activeHitVfx = elementHitVfxGo.GetComponent<HitVfx>();
                }
            }

            if (activeHitVfx != null) {
                activeHitVfx.Initialize(face.sprite.texture, this, face, attackElement);
                activeHitVfx.timeToLive = timeToLive;
            }
        }

        public void SpawnElementEndVfx() {
            // Only monsters weak against water leave the secondary ice effect.
            if (weakAgainstElement != ElementTypeId.ETY_WATER) {
                return;
            }

            ObjectPool.Instance.SpawnObject(BoardVfx.Instance.deathSecondaryIce, this.transform.position - (Vector3.forward * 10.0f));
        }

        public void SetHintScale(bool enable, bool jump, bool reset) {
            // A glow sits 20 units in front of the monster while enabled; reset swaps an existing
            // glow for a new one at the current position.
            if (enable) {
                if (reset && glow != null) {
                    ObjectPool.Instance.ReleaseObject(glow);
                    glow = null;
                }

                if (glow == null) {
                    glow = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.activeGlow, Position + Vector3.forward * -20.0f);
                }
            }

            else if (glow != null) {
                ObjectPool.Instance.ReleaseObject(glow);
                glow = null;
            }
        }

        public bool CanJetDamage(Group group) {
            // A jet cannot hit a collected, boss, unslappable, flying, dying, recovering or immune
            // monster, nor one standing on a transformation block of the group.
            if (IsCollected) {
                return false;
            }

            if (isBoss) {
                return false;
            }

            if (!BitchSlapEnabled) {
                return false;
            }

            if (state == State.BitchSlapped) {
                return false;
            }

            if (state == State.Recovering || state == State.WaitForGaugeConcuss|| state == State.WaitForGaugeDie) {
                return false;
            }

            if (IsImmune()) {
                return false;
            }

            if (group.id != BlockId.NULL) {
                BlockInfo blockType = group.GetBlockInfo(HexUtils.WorldToHex(Position));

                if (blockType != null && blockType.type == BlockType.BTY_TRANSFORMATION) {
                    return false;
                }
            }

            return true;
        }

        public void OnJetDamage(bool didContainDragBlock, int unbrokenJetCount, Group attackGroup, HexCoord source) {
            // Swallowed blocks are released first unless the monster is dead. A charged group
            // deals its snipe damage times the charged multiplier as charged-jet damage, with
            // WasCharged false during the calculation and true again afterwards. The element
            // effect plays when the source block has the weak element, then the monster is slapped
            // and its shake stopped.
            if (!IsDead) {
                ReleaseEatenBlocks();
            }

            if (IsCollected) {
                return;
            }

            if (attackGroup.WasCharged) {
                attackGroup.WasCharged = false;
                float chargeDamage = 0f;
                float dmg = attackGroup.CalculateTotalSnipeDamage(this, out chargeDamage) * GameDefinitions.DEF_CHARGED_ATTACK_MULTIPLIER;
                attackGroup.WasCharged = true;
                DamageMetadata meta = new DamageMetadata();
                meta.AttackGroup = attackGroup;
                meta.JetDamageCount = unbrokenJetCount;
                meta.Source = DamageSource.CHARGEDJET;
                OnDamage(null, (int)dmg, Position, meta);
                DisplayDamage((int)dmg, false, 2.0f, 0, meta);
            }

            Slot slot = Stage.Current.Board.GetSlot(source);

            if (slot != null && slot.block != null && slot.block.ElementType() == weakAgainstElement) {
                SpawnElementHitVfx(weakAgainstElement);
            }

            BitchSlap(unbrokenJetCount, attackGroup, source);
            shakeRange = 0;
        }

        public void OnTouch() {
            // Taps only matter in the dead phase during play. Each tap up to the claim limit
            // within the tap window pays coins with an absorb pulse, shake and flash; with the
            // limit of 3, taps one and two play the rapid-tap sound and tap three the success
            // sound. The next tap, or any tap after the window runs out, ends the monster for good
            // and pays once more.
            if (Stage.Current.State != StageState.Play) {
                return;
            }

            if (state == State.DeadToCollect) {
                DeadCoinBegin = true;

                if (DeadCoinClaimCount < DeadCoinClaimLimit && DeadCoinDuration > 0) {
                    if (DeadCoinClaimCount < DeadCoinClaimLimit - 1) {
                        AudioUtils.FireCustomEvent("EnemyRapidTap");
                    } else {
                        AudioUtils.FireCustomEvent("EnemyRapidTapSuccess");
                    }
                    faceAnimator.Stop(swallowBomb.name);
                    face.transform.localRotation = Quaternion.Euler(0f, 0f, 270f);
                    PlaySwallowBombAnim();
                    UIFlyingCoin.CreateCoins(Position, DeadCoinAmountPerTouch);
                    BoardVfx.Instance.cameraShake.Shake(20.0f, 0.3f);
                    FlashHit();
                    DeadCoinClaimCount++;
                } else {
                    diedFromJetDamage = false;

                    DieForReal();
                    
                    UIFlyingCoin.CreateCoins(Position, DeadCoinAmountPerTouch);
                    Stage.Current.Logic.OnMultiplayerMonsterCollectedByMe(this);
                }
            }
        }

        private void Collect() {
            // Final collection: reports to the stage, restores the face material, adds a
            // dead-monster visual at the dead-monster depth and pays KO coins when no revive
            // remains; flashed texts and the damage label are cleared.
            state = State.Collected;
            Stage.Current.OnMonsterCollected(this, diedFromElementalAttack);
            Vector3 uiPosition = Vector3.forward * UIDepthDefinition.DeadMonster;

            HitVfx.RestoreElementHitMaterial(face, weakAgainstElement);
            
            Stage.Current.AddDeadMonster(BoardVfx.Instance.DeadMonsterNormal, transform.position + uiPosition, this);

            if (reviveCount >= MaxReviveCount) {
                int hackCoinValue = (int)GameDefinitions.DEF_COIN_ON_DEAD_MONSTER_KO;
                Stage.Current.AddCoins(hackCoinValue, Position, 50);
            }

            Hud.Instance.textFlasher.ClearAll();
            damageLabel.Hide(0, true);
        }

        private bool EqualXY(Vector3 left, Vector3 right) {
            // Exact comparison of x and y only; z is ignored.
            return left.x == right.x && left.y == right.y;
        }

        private void CheckAttachToBlock(float dt) {
            // A parent whose slot is gone or whose hex holds another monster is dropped.
            // wasDropping is cleared when x and y match the parent's and set again whenever the
            // monster can swap or drop; while set, the monster is moved onto the parent block's
            // position.
            CharacterBehaviourProperties props = CharProps.behaviourProps;

            if (ParentBlock != null) {
                if (null == ParentBlock.Slot) {
                    ParentBlock = null;
                    return;
                }

                StageMonster other = Stage.Current.Logic.FindMonsterByHexCoord(ParentBlock.Slot.hc);

                if ((other != null) && (other != this)) {
                    ParentBlock = null;
                    return;
                }

                if (wasDropping && EqualXY(Position, ParentBlock.Position)) {
                    wasDropping = false;
                }

                if (props.canSwap || CanDrop(props)) {
                    wasDropping = true;
                }

                if (wasDropping) {
                    Position = ParentBlock.Position;
                }
            }

            if (state == State.Collected) {
                return;
            }

            HexCoord center = HexUtils.WorldToHex(Position);
            Slot slot = Stage.Current.Board.GetSlot(center);

            if (null == slot) {
                return;
            }

            // Every check detaches all blocks except the parent, then offers the block under the
            // monster's hex as the new parent.
            for (int i = (Blocks.Count - 1); i >= 0; --i) {
                Block block = Blocks[i];

                if (block != ParentBlock) {
                    block.DetachCharacter();
                    block.ParentBlock = null;
                    i = Mathf.Min(i, Blocks.Count - 1);
                }
            }

            UpdateParentBlock(slot.block, props.canSwap, props.canDrop);
        }

        public float CalculateDepth() {
            // In play and pending-continue, depth is (y - 500) * 0.01, so y 700 gives 2 and y 300
            // gives -2; in other stage states it is fixed at -50.
            if (Stage.Current.State == StageState.Play || Stage.Current.State == StageState.PendingContinue) {
                return (Position.y - 500.0f) * 0.01f;
            } else {
                return -50.0f;
            }
        }

        private bool CheckMidBossSwap() {
            // For a swapping mid boss, the first running block swap from the end of the list whose
            // block lies within the boss's radius detaches the boss from all its blocks and starts
            // a SwapAnimation by the same offset as that swap.
            CharacterBehaviourProperties props = CharProps.behaviourProps;

            if (!props.canSwap || !IsMidBoss) {
                return false;
            }

            Board board = Stage.Current.Board;
            List<BlockSwapAnimation> baseAnimations = board.blockSwapAnimations;

            if (baseAnimations.Count == 0) {
                return false;
            }

            HexCoord center = HexUtils.WorldToHex(Position);
            for (int i = (baseAnimations.Count - 1); i >= 0; --i) {
                BlockSwapAnimation currentAnimation = baseAnimations[i];
                Block block = currentAnimation.swapBlock;

                if (null == block) {
                    continue;
                }

                if (!HexUtils.IsInRadius(center, Radius, HexUtils.WorldToHex(block.Position))) {
                    continue;
                }

                for (int j = (Blocks.Count - 1); j >= 0; --j) {
                    Block b = Blocks[j];

                    if (b != ParentBlock) {
                        b.DetachCharacter();
                        b.ParentBlock = null;
                        j = Mathf.Min(j, Blocks.Count - 1);
                    }
                }

                if (ParentBlock != null) {
                    ParentBlock.DetachCharacter();
                    ParentBlock = null;
                }

                midBossSwapAnimation.Initialize(this, currentAnimation.swapToPos - currentAnimation.swapFromPos);
                return true;
            }

            return false;
        }

        private void UpdateParentBlock(Block checkBlock, bool canSwap, bool canDrop) {
            // A swapping monster keeps its current parent, and a dropping one keeps it until it is
            // in place. The new block must be in place, on an unlocked slot and not under another
            // monster before it is attached and added to Blocks.
            if ((null == checkBlock) || (checkBlock == ParentBlock)) {
                return;
            }

            if (ParentBlock != null) {
                if (canSwap) {
                    return;
                }

                if (canDrop && !ParentBlock.IsInPlace) {
                    return;
                }

                ParentBlock.DetachCharacter();
                ParentBlock = null;
            }

            if (!checkBlock.IsInPlace) {
                return;
            }

            if (checkBlock.Slot != null) {
                if (checkBlock.Slot.isLocked) {
                    return;
                }

                StageMonster other = Stage.Current.Logic.FindMonsterByHexCoord(checkBlock.Slot.hc);

                if ((other != null) && (other != this)) {
                    return;
                }
            }

            ParentBlock = checkBlock;
            ParentBlock.AttachCharacter(this);

            if (ParentBlock != null) {
                Blocks.Add(ParentBlock);
            }
        }

        private void CheckAttachMidBossToBlocks(HexCoord centerHc) {
            // Visits Radius hexes in each of the 6 directions, starting from the hex
            // GetNeighbourRadius returns for direction 4, so Radius 2 visits 12 hexes. In-place
            // blocks there are attached with the monster's parent block as their parent, and the
            // list is then cleaned and sorted.
            if (!IsMidBoss) {
                return;
            }

            Board board = Stage.Current.Board;
            HexCoord hc = HexUtils.GetNeighbourRadius(centerHc, 4, Radius);

            const int SetSize = 6;

            for (int d = 0; d < SetSize; d++) {
                for (int i = 0; i < Radius; i++, hc = HexUtils.GetNeighbour(hc, d)) {
                    Slot slot = board.GetSlot(hc);

                    if ((null == slot) || slot.isLocked) {
                        continue;
                    }

                    Block block = slot.block;

                    if ((null == block) || (block.ParentBlock == ParentBlock) || (block == ParentBlock)) {
                        continue;
                    }

                    if (!block.IsInPlace) {
                        continue;
                    }

                    block.AttachCharacter(this);
                    block.ParentBlock = ParentBlock;
                    Blocks.Add(block);
                }
            }

            SortBlocks();
        }

        private void SortBlocks() {
            // Drops blocks without a slot or already destroyed, then orders by x and, on equal x,
            // by y.
            Blocks.RemoveAll((Block b) => {
                return null == b.Slot || b.IsDestroyed;
            });
            Blocks.Sort((Block l, Block r) => {
                int cpr = l.Position.x.CompareTo(r.Position.x);

                if (cpr != 0) {
                    return cpr;
                }

                return l.Position.y.CompareTo(r.Position.y);
            });
        }

        private bool CanDrop(CharacterBehaviourProperties props) {
            // A monster may drop only when its props allow it and none of its blocks is in place,
            // which holds for an empty list. A monster with a radius must also satisfy r - Radius
            // - 1 >= 0: Radius 2 at r = 3 passes and at r = 2 does not.
            bool canDrop = props.canDrop && Blocks.TrueForAll((Block b) => {
                                                                   return !b.IsInPlace;
                                                               });

            if (Radius == 0) {
                return canDrop;
            }

            return canDrop && (HexUtils.WorldToHex(Position).r - Radius - 1) >= 0;
        }

        private bool IsValidSlotPosition(int q, int r) {
            Slot slot = Stage.Current.Board.GetSlot(q, r);
            return slot != null && slot.isLocked == false;
        }

        public void SpawnNow(bool bActivateHealthBar = true) {
            // Places the monster without the spawn flight. A boss starts 1200 units below the
            // origin with a star burst at its lineup position; other monsters start at their
            // lineup position. SpawnInBoard then leaves it Idle.
            if (!ReferenceEquals(face, null))
                face.enabled = true;

            if (isBoss) {
                Vector3 startposByQueue = Hud.Instance.GetWaveLineUp().Dequeue(this);
                GameObject boss_spawn_star = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.starBurstFx, startposByQueue);
                startSpawnPosition = Vector3.up * -1200.0f;
                CachedTransform.position = startSpawnPosition;
                CachedTransform.localScale = new Vector3(scale, scale, 1.0f);
            } else {
                CachedTransform.position = Hud.Instance.GetWaveLineUp().Dequeue(this);
                startSpawnPosition = CachedTransform.position;
                startSpawnPosition.z = -250.0f;
            }

            AudioUtils.FireCustomEvent("EnemySpawn");
            SpawnInBoard(bActivateHealthBar);
        }

        public int Id { get; set; }

        private void TickRecovering(float dt) {
            // While the level-up animation plays the monster trembles. Then the recovery clip is
            // advanced by hand, the health bar fills with its normalised time and the bar's
            // animator grows from 1 to 2 times; when the clip ends the charge effects are
            // released, the camera shakes and RecoverFromConcuss brings the monster back.
            Stage.Current.PlayTimer.MonsterDeadPause = true;

            if (levelUp.isPlaying) {
                TickDeathShake(dt);
                TickShake(dt);
                return;
            }

            levelUp.gameObject.SetActive(false);

            // The clip time is 0 only on the first step after TickDead set it up, so the revival
            // sound fires once.
            if (recovery.time <= 0f) {
                AudioUtils.FireCustomEvent("EnemyRevived");
            }

            recovery.time += dt;

            if (recovery.time < recovery.length) {
                HealthBarInterface.SetHealth(recovery.normalizedTime * maxHealth);

                if (this.HealthBarInterface.animator != null) {
                    setter = Vector3.Lerp(Vector3.one, Vector3.one * 2f, recovery.normalizedTime);
                    setter.z = 1.0f;
                    this.HealthBarInterface.animator.localScale = setter;
                }
            }
            else {
                ObjectPool.Instance.ReleaseObject(elementFx);
                elementFx = null;
                ObjectPool.Instance.ReleaseObject(auxFxReference);
                auxFxReference = null;

                if (this.HealthBarInterface.animator != null) {
                    this.HealthBarInterface.animator.localScale = Vector3.one;
                }
                
                BoardVfx.Instance.cameraShake.Shake(70.0f, 1.5f);
                RecoverFromConcuss();
            }
        }

        private void TickCriticalBossHit(float dt) {
            // When the boss's critical-hit movement finishes, the boss returns to Idle with normal
            // movement reset and restarted and its skill active again.
            TickShake(dt);
            bossCriticalHitMovement.Tick(dt);

            if (!bossCriticalHitMovement.IsActive) {
                state = State.Idle;
                SetMovementActive(true);
                movement.Reset();
                movement.Activate();
                Skill.IsActive = true;
            }
        }

        private Slot FindAvailableJumpSlot() {
            // Walks the shuffled index buffer and returns the first active slot that is not within
            // one hex of the monster, not flagged as occupied by monster movement and not holding
            // a monster; indices past the active slot count are skipped. Returns null when none
            // fits.
            Stage stage = Stage.Current;
            Board board = stage.Board;
            List<Slot> activeSlots = board.activeSlots;
            StageUtils.GetShuffledIndices(stage, 0, ref tmpIndices);
            HexCoord center = HexUtils.WorldToHex(Position);

            for (int i = 0; i < tmpIndices.Length; i++) {
                int idx = tmpIndices[i];

                if (idx >= activeSlots.Count) {
                    continue;
                }

                Slot slot = activeSlots[idx];

                if ((null == slot) || HexUtils.IsInRadius(center, 1, slot.hc) || slot.IsOccupiedByMonsterMovement || Stage.Current.Logic.FindMonsterByHexCoord(slot.hc) != null) {
                    continue;
                }

                return slot;
            }

            return null;
        }

        public GameObject SnipeMarkVfx { get; private set; }

        public void ClearMarkSnipe() {
            // The reticule is returned to the pool only while it is still active; the reference is
            // dropped either way.
            if ((SnipeMarkVfx != null) && SnipeMarkVfx.activeSelf) {
                ObjectPool.Instance.ReleaseObject(SnipeMarkVfx);
            }

            SnipeMarkVfx = null;
        }

        public void MarkSnipe() {
            // One reticule per monster, parented to the face.
            if (SnipeMarkVfx != null) {
                return;
            }

            SnipeMarkVfx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.targetReticule, face.transform.position - Vector3.forward,
                                                           face.transform);
            SnipeMarkVfx.transform.localScale = Vector3.one;
        }

        private void OnDestroy() {
            // Releases the shared finger lock if this monster holds it, so another dead monster
            // can show the finger.
            if (FingerLock && HasFingerLock) {
                FingerLock = false;
            }
        }

        /// <summary>
        /// Moves a monster by a fixed offset with t rising by 9 per second, finishing in about 0.11
        /// s. A new instance starts as done, so Update does nothing until Initialize runs.
        /// </summary>
        public class SwapAnimation
        {
            bool _IsDone = false;

            public bool IsDone {
                get {
                    return _IsDone;
                }
                private set {
                    _IsDone = value;
                }
            }

            private StageMonster monster;
            private float swapT;
            private Vector3 swapFromPos;
            private Vector3 swapToPos;

            public SwapAnimation() {
                IsDone = true;
            }

            public void Initialize(StageMonster monster, Vector3 deltaPos) {
                IsDone = false;
                this.monster = monster;
                swapFromPos = monster.Position;
                swapToPos = swapFromPos + deltaPos;
                swapT = 0;
            }

            public void Update(float dt) {
                if (IsDone) {
                    return;
                }

                swapT += 9 * dt;

                if (swapT >= 1) {
                    monster.Position = swapToPos;
                    swapT = 0;
                    IsDone = true;
                } else {
                    monster.Position = Vector3.Lerp(swapFromPos, swapToPos, swapT);
                }
            }
        }

        void ActivateBossCriticalHit() {
            // Only bosses have the critical-hit movement; starting it stops normal movement and
            // the skill until TickCriticalBossHit restarts them.
            if ( null == bossCriticalHitMovement )
            {
                return;
            }

            state = State.CriticalBossHit;
            SetMovementActive(false);
            this.Skill.IsActive = false;
            bossCriticalHitMovement.Reset();
            bossCriticalHitMovement.Activate();
        }
    }
}

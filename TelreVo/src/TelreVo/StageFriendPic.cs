/*
 * Represents a networked friend on the stage board as a character whose face sprites, bubbles and
 * bars show that player's state, built by CreateNewInstance from the player's broadcast summary.
 * Each frame Tick runs one of three animation states (idle bobbing, sliding between hexes, or a
 * lunge toward a monster and back) and then advances the friend's skill, which freezes board input
 * and falling blocks while it is active. The integer ChargeState holds bit flags for a two-sided
 * cooperative charge: each side charges once, and when both have charged the value flips to ready
 * for both, after which each side uses up its own ready bit. The OnPlayer callbacks drive death,
 * rescue progress, healing and attacks, with Health set to 1 or 100 to gate moving and attacking.
 */
using System.Collections;
using UnityEngine;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Multiplayer;
using NetworkPlayer = TelreVo.Multiplayer.NetworkPlayer;

namespace TelreVo
{
    public class StageFriendPic : StageCharacter
    {
        public NetworkPlayer Player { set; get; }

        // 0x01: Charge happened for me.
        // 0x02: Charge happened for friend.
        // 0x04: Ready for me
        // 0x08: Ready for friend
        public enum FriendChargeState
        {
            None    = 0,
            /// <summary>
            /// Each value's bit in ChargeState is 1 &lt;&lt; (value - 1), so ChargeByMe to
            /// ReadyForFriend give 1, 2, 4 and 8, and the same value indexes FriendCoopIndicator in
            /// ChargeUpdateVisual.
            /// </summary>
            ChargeByMe = 1,
            ChargeByFriend = 2,
            ReadyForMe = 3,
            ReadyForFriend = 4,

            Count,
        }
        const float ClosestZ = -100f;
        /// <summary>
        /// Main and sub hero fields are filled only in CreateNewInstance; the skill ids come from
        /// the game's character data rather than from the broadcast.
        /// </summary>
        public eCharacterId MainCharId { private set; get; }
        public eSkillId MainCharSkillId { private set; get; }
        public int MainCharLevel { private set; get; }
        public int MainCharSkillLevel { private set; get; }

        public eCharacterId SubCharId { private set; get; }
        public eSkillId SubCharSkillId { private set; get; }
        public int SubCharLevel { private set; get; }
        public int SubCharSkillLevel { private set; get; }
        
        /// <summary>
        /// Animation state run by Tick; Move and DirectAttack return to Idle when their timers
        /// complete. OnPlayerAttack starts only from Idle, while MoveToHexCoord can replace any
        /// state.
        /// </summary>
        enum State
        {
            Idle,
            Move,
            DirectAttack,
            
            Count,
        }
        State animState = State.Idle;
        /// <summary>
        /// Bit set of FriendChargeState masks, starting at 0; change it through the Charge methods
        /// so that ChargeUpgradeReady and ChargeUpdateVisual run.
        /// </summary>
        public int ChargeState = 0;
        Skill friendSkill;
        /// <summary>
        /// Full length in seconds of one lunge: half going out to the monster, half coming back.
        /// </summary>
        static float MaxAttackTick = 0.5f;
        float attackTick = 0f;
        StageMonster attackTarget;

        /// <summary>
        /// InitialBlockPos stays at the spawn hex; FromBlockPos is the hex the friend rests on and
        /// ToBlockPos the target of the current move, and the two are equal when no move is
        /// pending.
        /// </summary>
        public HexCoord InitialBlockPos { private set; get; }
        public HexCoord FromBlockPos { private set; get; }
        public HexCoord ToBlockPos { private set; get; }
        /// <summary>
        /// Used as a speed in world units per second: a move lasts distance / 1600 seconds, so an
        /// 800-unit hop takes 0.5 s.
        /// </summary>
        static float MaxMoveTick = 1600f;
        float moveTick = 0f;

        public GameObject FaceMain;
        public GameObject FaceSub;

        public GameObject RescueBubble;
        public GameObject CollectBubble;
        
		/// <summary>
		/// Indexed by FriendChargeState value; index 0 is only ever hidden.
		/// </summary>
		public GameObject [] FriendCoopIndicator;
		
        /// <summary>
        /// rescueBar counts blocks toward rescue while the player is down, and healthBar shows the
        /// health percent otherwise; Initialize, OnPlayerDie and OnPlayerHealed keep exactly one of
        /// them visible.
        /// </summary>
        public HealthBar rescueBar;
        public HealthBar healthBar;
        
        /// <summary>
        /// A friend never counts as collected.
        /// </summary>
        public override bool IsCollected
        {
            get 
            { 
                return false;   
            }
        }
        /// <summary>
        /// True once OnPlayerDie sets Health to exactly 1; CreateNewInstance and OnPlayerHealed set
        /// 100, which clears it.
        /// </summary>
        public virtual bool NeedRescue
        {
            get
            {
                return Health <= 1f;
            }
        }
        
        public override void Initialize(Slot slot)
        {
            base.Initialize(slot);

            // Starts in the healthy layout: health bar visible, rescue bar and bubble hidden.
            healthBar.gameObject.SetActive(true);
            healthBar.Initialize(MultiplayerStageGameState.MaxElixirRemaining);

            rescueBar.gameObject.SetActive(false);
            RescueBubble.SetActive(false);
        
            // These local positions are the rest points TickIdle bobs around and the offsets
            // TickDirectAttack uses, so they must be captured before the first Tick.
            vecFaceMainPosition = FaceMain.transform.localPosition;
            vecFaceSubPosition = FaceSub.transform.localPosition;
            vecRescueBubblePosition = RescueBubble.transform.localPosition;
        
            // All three hexes start at the spawn slot, so TickMove sees no pending move.
            InitialBlockPos = slot.hc;
            FromBlockPos = slot.hc;
            ToBlockPos = slot.hc;
            // Builds the skill from CharProps and skillLevel as they stand at this moment;
            // CreateNewInstance calls Load before Initialize.
            skillCreate();
        }

        public override void Shutdown()
        {
            base.Shutdown();
            // The skill is shut down and dropped, so any later SkillActivate or TickFriendSkill
            // call does nothing.
            if(friendSkill != null) {
                friendSkill.Shutdown();
            }
            friendSkill = null;
        }

        Vector3 vecFaceMainPosition;
        Vector3 vecFaceSubPosition;
        Vector3 vecRescueBubblePosition;

        /// <summary>
        /// Freezes the board while a skill runs: no input, no falling, zero drop speed, and the
        /// dark overlay shown. Each entry is paired with ExitSkillMode, either at once in
        /// SkillActivate or when TickFriendSkill sees the skill end.
        /// </summary>
        void EnterSkillMode()
        {
            Stage.Current.Board.InputEnabled = false;
            Stage.Current.Board.BlockFallingEnabled = false;
            Stage.Current.Board.BlockDropVelocity = 0;
            Hud.Instance.darkField.gameObject.SetActive(true);
        }
        void ExitSkillMode()
        {
            Stage.Current.Board.InputEnabled = true;
            Stage.Current.Board.BlockFallingEnabled = true;
            // Restores falling at a drop velocity of 55 * 100 = 5500.
            Stage.Current.Board.BlockDropVelocity = 55f * 100f;
            Hud.Instance.darkField.gameObject.SetActive(false);
        }
        public override void Tick(float dt)
        {
            switch(animState) {
                case State.Idle:
                    TickIdle(dt);
                    break;
                case State.Move:
                    TickMove(dt);
                    break;
                case State.DirectAttack:
                    TickDirectAttack(dt);
                    break;
            }
            // The skill advances every frame, whatever the animation state.
            TickFriendSkill(dt);
        }
        void TickFriendSkill(float dt)
        {
            if(friendSkill != null && friendSkill.IsActive) {
                friendSkill.Tick(dt);
                // Checked after the tick, so the frame that ends the skill also unfreezes the
                // board.
                if(!friendSkill.IsActive) {
                    ExitSkillMode();
                }
            }
        }
        void TickIdle(float dt)
        {
            // Only one thing bobs: the rescue bubble first, then the collect bubble, otherwise
            // both faces. The offset is 30 units times the value from Hud.GetCommonSine.
            if(RescueBubble.activeSelf)
            {
                RescueBubble.transform.localPosition = vecRescueBubblePosition + 30f * Vector3.up * Hud.Instance.GetCommonSine();
            }
            else if(CollectBubble.activeSelf)
            {
                // The collect bubble bobs around the rescue bubble's rest position, not its own.
                CollectBubble.transform.localPosition = vecRescueBubblePosition + 30f * Vector3.up * Hud.Instance.GetCommonSine();
            }
            else
            {
                FaceMain.transform.localPosition = vecFaceMainPosition + 30f * Vector3.up * Hud.Instance.GetCommonSine();
                FaceSub.transform.localPosition = vecFaceSubPosition + 30f * Vector3.up * Hud.Instance.GetCommonSine();
            }
        }
        void TickMove(float dt)
        {
            if(ToBlockPos != FromBlockPos) {
                moveTick += dt;
                HexCoord toHex = ToBlockPos;
                HexCoord fromHex = FromBlockPos;
                Vector3 toPos = HexUtils.HexToWorld(ref toHex);
                // Both ends take the z of FaceMain's rest local position.
                toPos.z = vecFaceMainPosition.z;
                Vector3 fromPos = HexUtils.HexToWorld(ref fromHex);
                fromPos.z = vecFaceMainPosition.z;

                Vector3 dist = toPos - fromPos;
                float maxDist = dist.magnitude;
                // Duration of this hop in seconds; for example 800 units / 1600 = 0.5 s, and at
                // moveTick 0.25 the object is halfway.
                float maxTick = maxDist / MaxMoveTick;
                Vector3 curDist = moveTick/maxTick*dist;
                // On arrival the position snaps to the target and FromBlockPos catches up, so the
                // next move starts from here.
                if(moveTick >= maxTick) {
                    animState = State.Idle;
                    FromBlockPos = ToBlockPos;
                    transform.position = toPos;
                } else {
                    transform.position = fromPos + curDist;
                }
            } else {
                // A move to the hex the friend already rests on ends at once.
                animState = State.Idle;
            }
        }
        void TickDirectAttack(float dt)
        {
            attackTick += dt;
            // Without a target nothing moves, but the timer still runs to the end check below.
            if(attackTarget != null) {
                // With MaxAttackTick 0.5, each leg lasts 0.25 s; at attackTick 0.125 the faces are
                // halfway to the monster, and at 0.375 they are halfway back.
                float maxAttackTick = MaxAttackTick / 2f;
                if(attackTick < maxAttackTick) {
                    // Outward leg: the faces go from the home hex toward the monster's current
                    // position, so they follow a monster that moves.
                    HexCoord fromPos = FromBlockPos;
                    Vector3 monsterPos = attackTarget.transform.position;
                    monsterPos.z = vecFaceMainPosition.z;
                    Vector3 targetpos = HexUtils.HexToWorld(ref fromPos);
                    targetpos.z = vecFaceMainPosition.z;
                    
                    Vector3 localDist = (monsterPos - targetpos);
                    Vector3 curDist = attackTick/maxAttackTick*localDist;
                    FaceMain.transform.position = targetpos + curDist;
                    // FaceSub keeps its rest local offset added to FaceMain's world position.
                    FaceSub.transform.position = targetpos + curDist + vecFaceSubPosition;
                }else {
                    // Return leg: the faces go from the monster back to the home hex.
                    HexCoord fromPos = FromBlockPos;
                    Vector3 targetpos = HexUtils.HexToWorld(ref fromPos);
                    targetpos.z = vecFaceMainPosition.z;

                    Vector3 monsterPos = attackTarget.transform.position;
                    monsterPos.z = vecFaceMainPosition.z;
                    
                    Vector3 localDist = (targetpos - monsterPos);
                    Vector3 curDist = (attackTick - maxAttackTick)/maxAttackTick*localDist;
                    FaceMain.transform.position = monsterPos + curDist;
                    FaceSub.transform.position = monsterPos + curDist + vecFaceSubPosition;                

                }
            }

            // With or without a target, after 0.5 s both faces snap home and the state returns to
            // Idle.
            if(attackTick >= MaxAttackTick) {
                animState = State.Idle;
                HexCoord fromPos = FromBlockPos;
                Vector3 targetpos = HexUtils.HexToWorld(ref fromPos);
                targetpos.z = vecFaceMainPosition.z;
                FaceMain.transform.position = targetpos;
                FaceSub.transform.position = targetpos + vecFaceSubPosition;
            }
        }
        
        /// <summary>
        /// Builds a friend from the player's broadcast summary at board hex (q, r). Returns null,
        /// before anything is instantiated, when the board has no slot there.
        /// </summary>
        public static StageFriendPic CreateNewInstance(StageCharacter baseFriendTemplate, int q, int r, NetworkPlayer pPlayer)
        {
            PlayerSummaryDto pDeviceData = NetworkPlayer.ParseBroadcastData(pPlayer.Device.BroadcastData);

            int mainCharacterId = (int)pDeviceData.MainHero.Id;
            int mainCharacterLevel = pDeviceData.MainHero.Level;
            int mainCharacterSkillLevel = pDeviceData.MainHero.SkillLevel;

            int subCharacterId = (int)pDeviceData.SubHero.Id;
            int subCharacterLevel = pDeviceData.SubHero.Level;
            int subCharacterSkillLevel = pDeviceData.SubHero.SkillLevel;

            string szFacebookId = pDeviceData.FacebookId;

            Slot slot = Stage.Current.Board.GetSlot(q, r);
            if (null == slot)
            {
                return null;
            }

            Vector3 vPos = slot.Position;
            vPos.z = ClosestZ;
            
            StageFriendPic friendPic = GameObject.Instantiate(baseFriendTemplate) as StageFriendPic;
            // Health starts at 100, so NeedRescue is false.
            friendPic.Health = 100.0f;
            // Gives a block sitting on the slot a back-link to the slot if it lacks one.
            if (slot.block != null && (slot.block.Slot == null)) {
                slot.block.Slot = slot;
            }

            friendPic.MainCharId = (eCharacterId)mainCharacterId;
            friendPic.MainCharLevel = mainCharacterLevel;
            friendPic.MainCharSkillId = GameData.Instance.CharacterData.GetProperties(friendPic.MainCharId).skillId;
            friendPic.MainCharSkillLevel = mainCharacterSkillLevel;

            friendPic.SubCharId = (eCharacterId)subCharacterId;
            friendPic.SubCharLevel = subCharacterLevel;
            friendPic.SubCharSkillId = GameData.Instance.CharacterData.GetProperties(friendPic.SubCharId).skillId;
            friendPic.SubCharSkillLevel = subCharacterSkillLevel;
 
            // Load is given only the main hero; the sub hero is drawn only through
            // loadCharacterPicture.
            friendPic.Load(friendPic.MainCharId, friendPic.MainCharLevel, friendPic.MainCharSkillLevel,false, CharacterRole.Main, BlockId.NULL);
            friendPic.face.color=Color.white;
            friendPic.Initialize(slot);
            friendPic.Player = pPlayer;

            friendPic.SetActive(true);

            
            // Requests the Facebook picture into the face renderer at 256x256. The first callback
            // hides FaceSub, and the second shows both hero faces through loadCharacterPicture.
            Social.LoadFacebookProfilePicture(szFacebookId, friendPic.face, 256, 256, 
            delegate(string fbId, SpriteRenderer renderer, Texture texture) {
                friendPic.FaceSub.SetActive(false);
            }, delegate(string fbId, SpriteRenderer renderer, Texture texture) {
                friendPic.loadCharacterPicture();
            });
            friendPic.SetActive(true);
            return friendPic;
        }
        /// <summary>
        /// Touches the GameObject only when its active flag would change; the base implementation
        /// is not called.
        /// </summary>
        public override void SetActive (bool enable)
        {
            bool activeFriend = enable;
            if (activeFriend != gameObject.activeSelf) {
                gameObject.SetActive (activeFriend);
            }
        }

        /// <summary>
        /// Shows both face objects and fills each SpriteRenderer with its hero's face, chosen by
        /// id, skill id and skill level.
        /// </summary>
        public void loadCharacterPicture() {
            FaceMain.SetActive(true);
            SpriteRenderer spriteMain = FaceMain.GetComponent<SpriteRenderer>();
            StageCharacter.LoadFaceIntoSprite(spriteMain, MainCharId, MainCharSkillId, MainCharSkillLevel, false);
            FaceSub.SetActive(true);
            SpriteRenderer spriteSub = FaceSub.GetComponent<SpriteRenderer>();
            StageCharacter.LoadFaceIntoSprite(spriteSub, SubCharId, SubCharSkillId, SubCharSkillLevel, false);
        }

        /// <summary>
        /// Maps a flag state to its bit: ChargeByMe 1, ChargeByFriend 2, ReadyForMe 4,
        /// ReadyForFriend 8. Every caller in this class passes one of those four values.
        /// </summary>
        public static int ChargeStateGetMask(StageFriendPic.FriendChargeState state)
        {
            int iStateValue = 0x01 << ((int)state - 1);
            return iStateValue;
        }
        /// <summary>
        /// These static tests check one bit of any charge value; for example,
        /// ChargeStateIsReadyForMe(12) and ChargeStateIsReadyForFriend(12) are both true.
        /// </summary>
        public static bool ChargeStateIsChargedByMe(int iChargeState)
        {
            int iMask = StageFriendPic.ChargeStateGetMask(StageFriendPic.FriendChargeState.ChargeByMe);
            return ((iChargeState & iMask) != 0);
        }

        public static bool ChargeStateIsChargedByFriend(int iChargeState)
        {
            int iMask = StageFriendPic.ChargeStateGetMask(StageFriendPic.FriendChargeState.ChargeByFriend);
            return ((iChargeState & iMask) != 0);
        }

        public static bool ChargeStateIsReadyForMe(int iChargeState)
        {
            int iMask = StageFriendPic.ChargeStateGetMask(StageFriendPic.FriendChargeState.ReadyForMe);
            return ((iChargeState & iMask) != 0);
        }

        public static bool ChargeStateIsReadyForFriend(int iChargeState)
        {
            int iMask = StageFriendPic.ChargeStateGetMask(StageFriendPic.FriendChargeState.ReadyForFriend);
            return ((iChargeState & iMask) != 0);
        }

        /// <summary>
        /// Returns -1 while either ready bit is set, 1 when it newly sets the ChargeByMe bit, and 0
        /// if that bit was already set. For example, 0 becomes 1 and returns 1, and a repeat
        /// returns 0; once the friend also charges, 3 becomes 12 and further calls return -1.
        /// </summary>
        public int ChargeCollaborationByMe()
        {
            int iMaskChargeByMe = StageFriendPic.ChargeStateGetMask(StageFriendPic.FriendChargeState.ChargeByMe);
            int iMaskReadyByMe = StageFriendPic.ChargeStateGetMask(StageFriendPic.FriendChargeState.ReadyForMe);
            int iMaskReadyByFriend = StageFriendPic.ChargeStateGetMask(StageFriendPic.FriendChargeState.ReadyForFriend);
            if ((ChargeState & iMaskReadyByMe) != 0 || (ChargeState & iMaskReadyByFriend) != 0)
            {
                return -1;
            }
            else if ((ChargeState & iMaskChargeByMe) == 0)
            {
                ChargeState |= iMaskChargeByMe;
                // The upgrade runs before the visual refresh, so the indicator shows the ready
                // state within the same call.
                ChargeUpgradeReady();
                ChargeUpdateVisual();
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Mirror of ChargeCollaborationByMe for the ChargeByFriend bit, with the same -1, 0 and 1
        /// results.
        /// </summary>
        public int ChargeCollaborationByFriend()
        {
            int iMaskChargeByFriend = StageFriendPic.ChargeStateGetMask(StageFriendPic.FriendChargeState.ChargeByFriend);
            int iMaskReadyByMe = StageFriendPic.ChargeStateGetMask(StageFriendPic.FriendChargeState.ReadyForMe);
            int iMaskReadyByFriend = StageFriendPic.ChargeStateGetMask(StageFriendPic.FriendChargeState.ReadyForFriend);
            if ((ChargeState & iMaskReadyByMe) != 0 || (ChargeState & iMaskReadyByFriend) != 0)
            {
                return -1;
            }
            else if ((ChargeState & iMaskChargeByFriend) == 0)
            {
                ChargeState |= iMaskChargeByFriend;
                ChargeUpgradeReady();
                ChargeUpdateVisual();
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Consumes only the ReadyForMe bit, for example turning 12 into 8; it returns false and
        /// changes nothing if the bit was not set. New charging stays blocked until both ready bits
        /// are used and ChargeState is back to 0.
        /// </summary>
        public bool ChargeUseByMe()
        {
            int iMaskReadyForMe = StageFriendPic.ChargeStateGetMask(StageFriendPic.FriendChargeState.ReadyForMe);
            if ((ChargeState & iMaskReadyForMe) == 0)
            {
                return false;
            }

            int iReverseMaskReadyForMe = ~iMaskReadyForMe;
            ChargeState &= iReverseMaskReadyForMe;
            ChargeUpdateVisual();
            return true;
        }

        /// <summary>
        /// Mirror of ChargeUseByMe for ReadyForFriend, for example turning 12 into 4.
        /// </summary>
        public bool ChargeUseByFriend()
        {
            int iMaskReadyForFriend = StageFriendPic.ChargeStateGetMask(StageFriendPic.FriendChargeState.ReadyForFriend);
            if ((ChargeState & iMaskReadyForFriend) == 0)
            {
                return false;
            }

            int iReverseMaskReadyForFriend = ~iMaskReadyForFriend;
            ChargeState &= iReverseMaskReadyForFriend;
            ChargeUpdateVisual();
            return true;
        }

        /// <summary>
        /// When both charge bits are set and no ready bit is, replaces the whole value with
        /// ReadyForMe | ReadyForFriend = 12, dropping the charge bits, and returns whether it did
        /// so.
        /// </summary>
        private bool ChargeUpgradeReady()
        {
            int iMaskChargeByMe = StageFriendPic.ChargeStateGetMask(StageFriendPic.FriendChargeState.ChargeByMe);
            int iMaskChargeByFriend = StageFriendPic.ChargeStateGetMask(StageFriendPic.FriendChargeState.ChargeByFriend);
            int iMaskReadyByMe = StageFriendPic.ChargeStateGetMask(StageFriendPic.FriendChargeState.ReadyForMe);
            int iMaskReadyByFriend = StageFriendPic.ChargeStateGetMask(StageFriendPic.FriendChargeState.ReadyForFriend);
            if ((ChargeState & iMaskReadyByMe) != 0 || (ChargeState & iMaskReadyByFriend) != 0)
            {
                return false;
            }
            else if ((ChargeState & iMaskChargeByMe) != 0 && (ChargeState & iMaskChargeByFriend) != 0)
            {
                ChargeState = (iMaskReadyByMe | iMaskReadyByFriend);
                return true;
            }
            return false;
        }

        public void ChargeUpdateVisual()
        {
            // Hides every indicator first, so at most one is left visible.
            for (int i = 0; i < FriendCoopIndicator.Length; ++i)
            {
                if (FriendCoopIndicator[i] != null) {
                    FriendCoopIndicator[i].SetActive(false);
                }
            }
            // Priority is ready for me, charged by me, ready for friend, then charged by friend.
            // The chosen index equals the enum value, so ChargeState 8 shows index 4 and 0 shows
            // none.
            int iIndicatorIndex = -1;
            if (ChargeStateIsReadyForMe(ChargeState))
            {
                iIndicatorIndex = 3;
            }
            else if (ChargeStateIsChargedByMe(ChargeState))
            {
                iIndicatorIndex = 1;
            }
            else if (ChargeStateIsReadyForFriend(ChargeState))
            {
                iIndicatorIndex = 4;
            }
            else if (ChargeStateIsChargedByFriend(ChargeState))
            {
                iIndicatorIndex = 2;
            }
            
            // The index is skipped if the array is too short or that entry is empty.
            if (iIndicatorIndex > 0 && FriendCoopIndicator.Length > iIndicatorIndex)
            {
                if (FriendCoopIndicator[iIndicatorIndex] != null)
                {
                    FriendCoopIndicator[iIndicatorIndex].SetActive(true);
                }
            }
        }
        void skillCreate() {
            friendSkill = Skill.Create(CharProps.skillId, skillLevel, true, false);
        }
        /// <summary>
        /// Does nothing while a skill is running. The skill is aimed at the hex under this friend
        /// with the skill's own rank; if it finishes inside Activate, the board is unfrozen at
        /// once, otherwise TickFriendSkill does it.
        /// </summary>
        public void SkillActivate() {
            if(friendSkill != null && !friendSkill.IsActive) {
            	EnterSkillMode();
                friendSkill.Activate(friendSkill.Rank, HexUtils.WorldToHex(this.Position));
                if(!friendSkill.IsActive) {
                    ExitSkillMode();
                }
            }
        }
        /// <summary>
        /// Ignored while the friend needs rescue. Otherwise a new move toward hcto replaces
        /// whatever state is running, and it always starts from FromBlockPos rather than the
        /// current drawn position.
        /// </summary>
        public void MoveToHexCoord(HexCoord hcto)
        {
            if(NeedRescue == false)
            {
                moveTick = 0f;
                ToBlockPos = hcto;
                animState = State.Move;
            }
        }

        #region Scout Battle
        public static int MaxRescueHelpBubbleLevel = 4;
        /// <summary>
        /// Number of growth steps AnimateHelp plays; it resets this to 0 when done.
        /// </summary>
        public int rescueHelpBubbleLevel = 0;
        public void SayHelp()
        {
        }

        /// <summary>
        /// Coroutine that grows animatedObject one level per fAnimTime seconds until it has stepped
        /// rescueHelpBubbleLevel times. It then holds for fDisplayTime, optionally hides the
        /// object, and resets both help levels to 0.
        /// </summary>
        IEnumerator AnimateHelp(GameObject animatedObject, bool bDeactivate, float fAnimTime, float fDisplayTime)
        {
            int iCurrentLevel = 0;
            float fTime = 0.0f;
            // If the target level is 0 at the start, the object is not scaled and only the hold
            // runs.
            while (iCurrentLevel != rescueHelpBubbleLevel)
            {
                fTime += Time.deltaTime;
                if (fTime >= fAnimTime)
                {
                    fTime = 0.0f;
                    ++iCurrentLevel;
                }

                float fScaleIncrement = 0.5f;
                float fScaleStart = (iCurrentLevel + 1) * fScaleIncrement;
                float fScaleEnd = (iCurrentLevel + 2) * fScaleIncrement;
                // Level n scales from (n+1)*0.5 to (n+2)*0.5. With t = fTime * 2 clamped by Lerp,
                // each step's growth finishes in 0.5 s; for example, level 0 goes from 0.5 to 1.0,
                // and the next level starts at that same 1.0.
                float fScale = Mathf.Lerp(fScaleStart, fScaleEnd, fTime * 2.0f);
                Vector3 vScale = new Vector3(fScale, fScale, 1.0f);
                animatedObject.transform.localScale = vScale;
                yield return new WaitForEndOfFrame();
            }
            yield return new WaitForSeconds(fDisplayTime);

            if (bDeactivate)
            {
                animatedObject.SetActive(false);
            }

            rescueHelpBubbleLevel = 0;
            Hud.Instance.RescueHelpButtonLevel = 0;
        }
        private GameObject rescueHelpBubble = null;
        
        public void SayThanks()
        {
        }
        
        /// <summary>
        /// Returns any previous thanks bubble to the pool before requesting a new one, so at most
        /// one is held. The shown bubble is only deactivated after fDisplayTime and is released on
        /// the next call.
        /// </summary>
        IEnumerator AnimateThanks(float fDisplayTime)
        {
            if (rescueThanksBubble != null)
            {
                ObjectPool.Instance.ReleaseObject(rescueThanksBubble);
            }
            
            Vector3 vPos = this.Position;
            // Uses the same UI depth value as the dead-monster coins.
            vPos.z = UIDepthDefinition.DeadMonsterCoins;
            rescueThanksBubble = Hud.Instance.RequestRescueThanksBubble(vPos, this.transform);
            
            yield return new WaitForSeconds(fDisplayTime);
            rescueThanksBubble.SetActive(false);
        }
        private GameObject rescueThanksBubble = null;

        /// <summary>
        /// Attacks on the friend leave Health alone; its health changes only through the OnPlayer
        /// callbacks.
        /// </summary>
        public override void OnDamage(StageCharacter attacker, float attackPower, Vector3 attackPosition, DamageMetadata meta)
        {
            // NOTE: IMPORTANT!!! super.OnDamage() 구문이 삭제 되었음을 유의할것.
            // this is special function. i will not do anything for this.
        }

        public void OnPlayerDie()
        {
            if (FaceMain != null)
            {
            	// The main face is tipped 90 degrees about z; OnPlayerHealed turns it back to 0.
            	FaceMain.transform.localRotation = Quaternion.AngleAxis(90, Vector3.forward);
            }
                
            // Health of 1 makes NeedRescue true, which blocks MoveToHexCoord and OnPlayerAttack.
            Health = 1f;
            // The rescue bar counts blocks from 0 up to NetworkPlayer.MaxBlocksToHeal and is fed
            // by OnPlayerHealing.
            rescueBar.Initialize(NetworkPlayer.MaxBlocksToHeal);
            rescueBar.SetHealth(0.0f);
            rescueBar.gameObject.SetActive(true);
            
            RescueBubble.SetActive(true);
            
            healthBar.gameObject.SetActive(false);
        }

        public void OnPlayerHealed(float fHealedPercent)
        {
            if (FaceMain != null)
            {
            	FaceMain.transform.localRotation = Quaternion.AngleAxis(0, Vector3.forward);
            }
                
            // Health of 100 clears NeedRescue, so moves and attacks are accepted again.
            Health = 100f;
            
            rescueBar.gameObject.SetActive(false);
            RescueBubble.SetActive(false);
            CollectBubble.SetActive(false);
            
            // fHealedPercent becomes the health bar's value.
            healthBar.SetHealth(fHealedPercent);
            healthBar.gameObject.SetActive(true);
            
            Vector3 vCoinPos = this.Position;
            vCoinPos.z = UIDepthDefinition.DeadMonsterCoins;
            // Spawns 20 flying coins at the friend's position.
            UIFlyingCoin.CreateCoins(vCoinPos, 20, true);
            
            SayThanks();
        }

        public void OnPlayerHealing(int iBlockCount, int iTotalBlockCount)
        {
            // Adds the newly contributed block count to the rescue bar.
            rescueBar.AddHealth(iBlockCount);
        }

        public void OnPlayerHealthChanged(int iPrevPercent, int iCurrentPercent)
        {
            // Passes the integer percent straight to the health bar.
            healthBar.SetHealth(iCurrentPercent);
        }
 
        public void OnPlayerAttack(NetworkPlayer pAttacker, StageMonster pMonster, int iDamage, int iCurrentHealth)
        {
            // A lunge starts only when the friend is idle and does not need rescue; a request
            // during a move or a lunge is dropped, not queued.
            if ((animState != State.Idle) || NeedRescue)
            {
                return;
            }
            
            attackTick = 0f;
            attackTarget = pMonster;
            animState = State.DirectAttack;
        }
        #endregion // Scout Battle
    
    }
}

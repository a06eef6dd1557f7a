/*
 * Owns the multiplayer rocket row. Initialize spawns one MultiplayerStageFriend per peer from a
 * prefab, binds each to a network player and lays them out for the current device orientation. It
 * also re-lays them whenever the UI camera reports an orientation change. Slot 0 belongs to the
 * local player and stays hidden. In the other slots, the local player's own index is filled with
 * the player at index 0, so every remote peer is shown once. Lookups by device id, hero and
 * element search stageFriends. Shutdown and OnDestroy detach the event handlers and clear the
 * static Instance.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Game.Shared;
using TelreVo.Multiplayer;

namespace TelreVo
{
    public class MultiplayerStageFriendController : MonoBehaviour
    {
        /// <summary>
        /// Static handle set in Awake and Initialize, and nulled in OnDestroy and Shutdown.
        /// </summary>
        public static MultiplayerStageFriendController Instance { get; private set; }
        public MultiplayerSkillComboHud SkillComboHud;
        public ex3DSprite spriteSkillComboBanner;
        public ex3DSprite spriteSkillComboChance;
        public ex3DSprite spriteSkillComboSuccess;
        public ex3DSprite spriteSkillComboSuccessLevel;
        public UIGraphicNumber uinumSkillComboLevel;
        public UIGraphicNumber uinumSkillComboCountdown;
        public ParticleSystem effectComboSuccess;
        public UIGraphicNumber SkillChainTime;
        public List<NetworkPlayer> SkillRoster { get; private set; }

        /// <summary>
        /// Must be preallocated with at least MaximumPeers entries, since
        /// instantiateNewStageFriends writes into it by index.
        /// </summary>
        public MultiplayerStageFriend[] stageFriends;

        public MultiplayerStageFriend stageFriendsPrefab;
        public GameObject MultiplayerStageFriendAnchor_Portrait;
        public GameObject MultiplayerStageFriendAnchor_Landscape;
        /// <summary>
        /// UTC tick count at which the current skill window started; 0 or less means no window is
        /// running.
        /// </summary>
        private long skillStartTime = -1;
        /// <summary>
        /// Skill window length in seconds; Initialize sets it to 20.
        /// </summary>
        public static long skillTimeout = -1;
        public System.Action onEventSkillTimeout { get; set; }

        public MPSingleTakeWaveAnimator singletakeComponent;
        public MPMultitakeWaveAnimator multitakeComponent;
        public MPBosstakeWaveAnimator bosstakeComponent;

        /// <summary>
        /// Publishing the instance in Awake lets other components reach it before Initialize runs.
        /// </summary>
        void Awake() {
            Instance = this;
        }

        public void Tick(float dt)
        {
            SkillComboHud.Tick(dt);
        }

        public void SetActive(bool active) {
            if (stageFriends == null)
                return;

            for(int i = 0; i < stageFriends.Length; ++i) {
                stageFriends[i].SetActive(active);
            }
        }

        /// <summary>
        /// Runs a skill countdown measured from skillStartTime in wall-clock UTC ticks. When the
        /// elapsed whole seconds pass skillTimeout, skillStartTime is set to 0 so the timeout fires
        /// only once. Only the server role then sends the skill-end message, and every peer raises
        /// onEventSkillTimeout. SkillChainTime shows the raw remainder, while the combo countdown
        /// is clamped at 0. For example, with a 20 s timeout and 23 s elapsed, they show -3 and 0.
        /// </summary>
        private void Update_Unused() {
            if (skillStartTime > 0) {
                long elapsedSkillTicks = DateTime.UtcNow.Ticks - skillStartTime;
                long elapsedSkillSeconds = elapsedSkillTicks / MultiplayerStageGameState.TickToSeconds;
                if (elapsedSkillSeconds > MultiplayerStageFriendController.skillTimeout) {
                    skillStartTime = 0;
                    // End skill if the current player is host. Other peasants can't manage the game centrally.
                    if (MultiplayerManager.Instance.CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER) {
                        MultiplayerManager.Instance.SendActSkillEnd();
                    }
                    if (onEventSkillTimeout != null)
                        onEventSkillTimeout();
                }
                SkillChainTime.SetNumber((int) (MultiplayerStageFriendController.skillTimeout - elapsedSkillSeconds));

                int iCountdown = (int) (MultiplayerStageFriendController.skillTimeout - elapsedSkillSeconds);
                if (iCountdown < 0) {
                    iCountdown = 0;
                }
                uinumSkillComboCountdown.SetNumber(iCountdown);
            }
        }

        public void OnGameEventSkillEnd(System.Collections.Generic.List<NetworkPlayer> skillCasters) {
        }

        /// <summary>
        /// Drops the skill-end subscription made in Initialize, so the manager does not call back
        /// into a destroyed component.
        /// </summary>
        void OnDestroy() {
            MultiplayerManager.Instance.onGameEventSkillEnd -= OnGameEventSkillEnd;
            Instance = null;
        }
        /// <summary>
        /// Undoes Initialize: it detaches the orientation handler and destroys every spawned
        /// rocket.
        /// </summary>
        public void Shutdown() {
            FluidUICamera.GetFluidUICamera().onOrientationChange -= OnOrientationChange;
            uninstantiateNewStageFriends();

            Instance = null;
        }

        private void OnOrientationChange(DeviceOrientation orientation) {
            RefreshRocketsPosition();
        }

        /// <summary>
        /// Places slots 1 and up; slot 0, the local player, is left where it is. Landscape stacks
        /// them in a column at x = 200 with y of 150, 50, -50 and -150 under the landscape anchor.
        /// Portrait and every other orientation line them up at y = -320 with x of -225, -75, 75
        /// and 225 under the portrait anchor. Slot i uses entry i - 1, so the array can hold at
        /// most five slots. Each rocket's monster anchor is then refreshed for the same
        /// orientation.
        /// </summary>
        private void RefreshRocketsPosition()
        {
            DeviceOrientation orientation = FluidUICamera.GetFluidUICamera().currentOrientation;
            if (orientation == DeviceOrientation.LandscapeLeft || orientation == DeviceOrientation.LandscapeRight)
            {
                int[] yPositions = new int[] {150, 50, -50, -150 };
                int x = 200;
                for (int i = 1; i < stageFriends.Length; ++i)
                {
                    Vector3 vPosition = new Vector3(x, yPositions[i - 1]);
                    stageFriends[i].transform.parent = MultiplayerStageFriendAnchor_Landscape.transform;
                    stageFriends[i].transform.localPosition = vPosition;
                    stageFriends[i].RefreshMonsterAnchorPosition(orientation);
                }
            } 
            else 
            {

                int[] xPositions = new int[] { -225, -75, 75, 225 };
                int y = -320;
                for (int i = 1; i < stageFriends.Length; ++i)
                {
                    Vector3 vPosition = new Vector3(xPositions[i - 1], y);
                    stageFriends[i].transform.parent = MultiplayerStageFriendAnchor_Portrait.transform;
                    stageFriends[i].transform.localPosition = vPosition;
                    stageFriends[i].RefreshMonsterAnchorPosition(orientation);
                }
            }
        }

        /// <summary>
        /// Fills slots 0 to MaximumPeers - 1 with fresh prefab copies. It also registers each
        /// rocket and its monster anchor with the single-take wave animator, whose arrays must be
        /// at least as long.
        /// </summary>
        private void instantiateNewStageFriends()
        {
            for (int i = 0; i < MultiplayerManager.Instance.MaximumPeers; ++i)
            {
                stageFriends[i] = Instantiate(stageFriendsPrefab) as MultiplayerStageFriend;
                singletakeComponent.StageFriends[i] = stageFriends[i];
                singletakeComponent.RocketAnchors[i] = stageFriends[i].MonsterAnchor.gameObject;
            }
        }

        /// <summary>
        /// Clears the same index range that instantiateNewStageFriends fills; empty slots are
        /// skipped.
        /// </summary>
        private void uninstantiateNewStageFriends()
        {
            // The rocket objects are destroyed and their references dropped here.
            for (int i = 0; i < MultiplayerManager.Instance.MaximumPeers; ++i)
            {
                if (stageFriends[i] != null)
                    Destroy(stageFriends[i].gameObject);
                stageFriends[i] = null;
            }
        }

        /// <summary>
        /// Rockets are created even in single-player, and there the controller and HUD rocket item
        /// are hidden before returning. In multiplayer, the HUD item takes the local main hero's
        /// element colour. The skill state is reset and the skill-end event subscribed. Each remote
        /// slot is then bound, the layout applied and the combo HUD initialised.
        /// </summary>
        public void Initialize() {
            Instance = this;

            instantiateNewStageFriends();
 
            if (Stage.Current.IsMultiplayer)
            {
                gameObject.SetActive(true);
                Hud.Instance.MultiplayerRocketItem.gameObject.SetActive(true);
                eElementTypeId curElementType = GameData.Instance.CharacterData.GetProperties(MultiplayerManager.Instance.CurrentPlayer.PlayerDto.MainHero.Id).elementType;
                Hud.Instance.MultiplayerRocketItem.SetElementColor(curElementType);

            }
            else
            {
                gameObject.SetActive(false);
                Hud.Instance.MultiplayerRocketItem.gameObject.SetActive(false);
                return;
            }
            skillStartTime = -1;
            skillTimeout = 20L;
            SkillRoster = new List<NetworkPlayer>();
            MultiplayerManager.Instance.onGameEventSkillEnd += OnGameEventSkillEnd;
            MultiplayerManager.Instance.DebugPrintNetworkPlayer(MultiplayerManager.Instance.GamePlayers);

            // Setting the active of this player's Rocket
            stageFriends[0].SetActive(false);

            // The hidden slot 0 is still bound to the local player, so lookups by device id and
            // hero reach the local player's data.
            stageFriends[0].Initialize(MultiplayerManager.Instance.CurrentPlayer);

            // Slots with no player at that index are hidden. The slot at the local player's own
            // index is given player 0 instead. For example, if the local player has index 2, slot
            // 2 shows player 0, so no peer appears twice and none is left out.
            for (int i = 1; i < stageFriends.Length; ++i) {
                NetworkPlayer tPlayer = MultiplayerManager.Instance.getNetworkPlayerByPlayerIndex(i, MultiplayerManager.Instance.GamePlayers);
                if (tPlayer == null) {
                    stageFriends[i].SetActive(false);
                }
                else
                {
                    stageFriends[i].SetActive(true);
                    if (i == MultiplayerManager.Instance.CurrentPlayer.PlayerIndex) {
                        NetworkPlayer admin = MultiplayerManager.Instance.getNetworkPlayerByPlayerIndex(0, MultiplayerManager.Instance.GamePlayers);
                        stageFriends[i].Initialize(admin);
                    } else {
                        stageFriends[i].Initialize(tPlayer);
                    }

                }
            }

            FluidUICamera.GetFluidUICamera().onOrientationChange += OnOrientationChange;

            RefreshRocketsPosition();
            SkillComboHud.Initialize();
        }

        /// <summary>
        /// Linear search for the first rocket whose player id equals the string; it returns null
        /// for null or empty input, or when nothing matches. Slots without a bound player are
        /// skipped.
        /// </summary>
        public MultiplayerStageFriend getStageFriendByDeviceId(string szDeviceId)
        {
            MultiplayerStageFriend pResult = null;

            if (szDeviceId == null || szDeviceId.Length == 0)
                return pResult;

            for (int i = 0; i < stageFriends.Length; ++i)
            {
                if (stageFriends[i] == null || stageFriends[i].Player == null)
                    continue;
                if (stageFriends[i].Player.PlayerId.Equals(szDeviceId))
                {
                    pResult = stageFriends[i];
                    break;
                }
            }
            return pResult;
        }

        /// <summary>
        /// Only consulted in multiplayer; otherwise it reports false. It returns the IsDead flag of
        /// the first rocket whose main hero matches, and false if none does.
        /// </summary>
        public bool IsHeroDead(eCharacterId eId)
        {
            bool bResult = false;
            if (Stage.Current.IsMultiplayer)
            {
                for (int i = 0; i < stageFriends.Length; ++i)
                {
                    if (stageFriends[i] == null)
                        continue;

                    if (stageFriends[i].MainHeroId == eId)
                    {
                        bResult = stageFriends[i].IsDead;
                        break;
                    }
                }
            }
            return bResult;
        }

        /// <summary>
        /// Builds an array indexed by element type. If two rockets share an element, the later slot
        /// overwrites the earlier one. Elements with no rocket stay null.
        /// </summary>
        public MultiplayerStageFriend[] GetStageFriendsByElementType() {
            MultiplayerStageFriend[] results = new MultiplayerStageFriend[(int)eElementTypeId.COUNT];
            for (int idx = 0; idx < stageFriends.Length; idx++) {
                if(stageFriends[idx] != null) {
                    results[(int)stageFriends[idx].ElementType] = stageFriends[idx];
                }
            }

            return results;
        }
    }
}

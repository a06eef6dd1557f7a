/*
 * Drives one player's rocket display in a multiplayer stage: it shows that player's two hero
 * faces, tints the rocket by element and mirrors their health, death and healing on two time bars.
 * Initialize binds a NetworkPlayer and must run before the health callbacks, because OnPlayerDie
 * reads Player and MainHeroId. Death and healing also flip the matching hero blocks on the current
 * board, and IsDead keeps repeated death events from redoing that work. Tick advances a small
 * per-rocket spawn state machine, and the fly-in/out animations pick their clip from the screen's
 * aspect.
 */
using System;
using UnityEngine;
using System.Diagnostics;
using TelreVo;
using TelreVo.Game.Shared;
using TelreVo.Multiplayer;
using Debug = UnityEngine.Debug;

namespace TelreVo
{
    public class MultiplayerStageFriend : MonoBehaviour
    {
        /// <summary>
        /// Phases stepped by Tick; SSS_COUNT only counts the phases and has no handler of its own.
        /// </summary>
        public enum SpawnState
        {
            SSS_SNAPMONSTER     = 0,
            SSS_LEFT_TO_ROCKETPOS    = 1,
            SSS_COUNT           = 2
        }

        public SpawnState spawnState { get; set; }
        public NetworkPlayer Player { get; private set; }
        public MultiplayerFriendResultState.ResultScoreData ResultData { get; set; }
        public int CurrentWaveId { get; set; }

        /// <summary>
        /// Seconds spent so far in the snap phase; reset to 0 when that phase ends.
        /// </summary>
        private float mpSpawnTick = 0;

        private float attackTick = 0;
        private StageMonster attackTarget = null;

        private Vector3 vecPosRocketOriginal;
        public MultiplayerTimeBar   CircleTimeBar;
        public MultiplayerHorizontalTimeBar StageTimer;
        public bool IsDead { get; private set; }
        public SpriteRenderer SpriteMainHero;
        public SpriteRenderer SpriteSubHero;
        public SpriteRenderer SpriteSkillIndicator;
        public SpriteRenderer SpriteProfilePicture;

        public ex3DSprite rocketBelt;
        public ex3DSprite profileOutline;

        public eCharacterId MainHeroId { get; private set; }
        public eCharacterId SubHeroId { get; private set; }
        public eElementTypeId ElementType { get; private set; }

        public UITextMeshShadow textBossIndicator;
        public ParticleSystem particleBossIndicator;
        public GameObject RocketObject;
        public GameObject SkillActivateAnchor;
        public GameObject SkillActivatePrefab;
        private GameObject skillActivateEffect;
        public GameObject LeftGameIndicator;
        public Transform MonsterAnchor;

        public UIButton btnTouchIndicator;
        /// <summary>
        /// Any landscape orientation puts the monster anchor at (200, 0); every other value,
        /// including face up, face down and unknown, gets (0, -120).
        /// </summary>
        public void RefreshMonsterAnchorPosition(DeviceOrientation orientation)
        {
            if (orientation == DeviceOrientation.LandscapeLeft || orientation == DeviceOrientation.LandscapeRight) {
                int x = 200;
                int y = 0;
                MonsterAnchor.localPosition = new Vector3(x, y);
            } else {
                int x = 0;
                int y = -120;
                MonsterAnchor.localPosition = new Vector3(x, y);
            }
        }

        /// <summary>
        /// Dispatches on spawnState; states with no case, such as SSS_COUNT, do nothing.
        /// </summary>
        public void Tick(float dt)
        {
            switch (spawnState)
            {
                case SpawnState.SSS_SNAPMONSTER:
                    TickSnapMonster(dt);
                    break;
                case SpawnState.SSS_LEFT_TO_ROCKETPOS:
                    TickLeftToRocketPos(dt);
                    break;
            }
        }

        /// <summary>
        /// Sweeps the rocket from x = -1000 to x = 1000 in world space over five seconds of
        /// accumulated dt, then moves on to SSS_LEFT_TO_ROCKETPOS. For example, after 2.5 s the
        /// fraction is 0.5 and the rocket sits at the origin. Lerp clamps the fraction, so one
        /// large dt that overshoots 5 s still lands exactly at x = 1000.
        /// </summary>
        private void TickSnapMonster(float dt)
        {
            Vector3 vecFrom = Vector3.left * 1000f;
            Vector3 vecTo = Vector3.right * 1000f;

            mpSpawnTick += dt;
            RocketObject.transform.position = Vector3.Lerp(vecFrom, vecTo, mpSpawnTick/5f);
            if (mpSpawnTick >= 5f) {
                mpSpawnTick = 0;
                spawnState = SpawnState.SSS_LEFT_TO_ROCKETPOS;
            }
        }


        private void TickLeftToRocketPos(float dt)
        {
        }

        /// <summary>
        /// Binds this rocket to a player and resets its display. A null player hides the rocket,
        /// yet ResultData is still built and IsDead still cleared. The rocket for the local player
        /// (matched by PlayerId) hides both timers and the profile picture. For any other player,
        /// the Facebook picture is loaded at 256 by 256.
        /// </summary>
        public void Initialize(NetworkPlayer player)
        {
            CircleTimeBar.Initialize();
            StageTimer.Initialize(Stage.Current.PlayTimer.Duration);
            this.Player = player;

            // Reset first so a rocket with no player reports the default element to
            // GetStageFriendsByElementType.
            ElementType = default(eElementTypeId);
            ResultData = new MultiplayerFriendResultState.ResultScoreData(player);
            if (this.Player != null)
            {

                SpriteMainHero.gameObject.SetActive(true);
                SpriteSubHero.gameObject.SetActive(true);

                MainHeroId = this.Player.PlayerDto.MainHero.Id;
                SubHeroId = this.Player.PlayerDto.SubHero.Id;
                ElementType = GameData.Instance.CharacterData.GetCharacterElementType(this.Player.PlayerDto.MainHero.Id);

                StageCharacter.LoadFaceIntoSprite(SpriteMainHero, this.Player.PlayerDto.MainHero.Id, GameData.Instance.CharacterData.GetProperties(this.Player.PlayerDto.MainHero.Id).skillId, this.Player.PlayerDto.MainHero.SkillLevel);
                StageCharacter.LoadFaceIntoSprite(SpriteSubHero, this.Player.PlayerDto.SubHero.Id, GameData.Instance.CharacterData.GetProperties(this.Player.PlayerDto.SubHero.Id).skillId, this.Player.PlayerDto.SubHero.SkillLevel);

                SetElementColor(ElementType);

                if (!this.Player.PlayerId.Equals(MultiplayerManager.Instance.CurrentPlayer.PlayerId)) {
                    Social.LoadFacebookProfilePicture(this.Player.PlayerDto.FacebookId, SpriteProfilePicture, 256, 256);
                } 
                else
                {
                    CircleTimeBar.gameObject.SetActive(false);
                    StageTimer.gameObject.SetActive(false);
                    SpriteProfilePicture.gameObject.SetActive(false);
                }
                
            }
            else 
            {
                SetActive(false);
            }
            
            // AddUniqueEventHandler is used so that calling Initialize again does not register the
            // handler twice.
            if (btnTouchIndicator != null) {
                btnTouchIndicator.AddUniqueEventHandler(new UIButton.ButtonEventHandler(OnTouchIndicator));
            }
            
            IsDead = false;
        }

        /// <summary>
        /// The belt takes the element's HSL colour and the profile outline takes the darker element
        /// colour, so both follow the main hero's element.
        /// </summary>
        private void SetElementColor(eElementTypeId elementType)
        {
            Vector4 vHSLColor = (Vector4)ElementColor.GetHSLColor(elementType);
            rocketBelt.color = vHSLColor;
            profileOutline.color = ElementColor.GetDarkElementColor(elementType);
        }

        private void loadFacebookProfilePic(string szFacebookId)
        {
            Social.LoadFacebookProfilePicture(szFacebookId, SpriteProfilePicture, 256, 256);
        }


        /// <summary>
        /// Toggles the skill effect: the first touch spawns it under SkillActivateAnchor, and the
        /// next touch destroys it.
        /// </summary>
        private void OnTouchIndicator_spawnparticle(UIButton btn) {
            if (skillActivateEffect == null) {
                skillActivateEffect = Instantiate(SkillActivatePrefab, SkillActivateAnchor.transform.position, SkillActivateAnchor.transform.localRotation) as GameObject;
                skillActivateEffect.transform.parent = SkillActivateAnchor.transform;

            } 
            else {
                Destroy(skillActivateEffect);
                skillActivateEffect = null;
            }
        }


        private void OnTouchIndicator(UIButton btn) {

        }

        /// <summary>
        /// Both bars are given the new percentage on a 0 to 100 scale; iPrevPercent is not read.
        /// </summary>
        public void OnPlayerHealthChanged(int iPrevPercent, int iCurrentPercent)
        {
            CircleTimeBar.SetHealthBarPercentage(iCurrentPercent, 100);
            StageTimer.SetHealthBarPercentage(iCurrentPercent, 100f);
        }

        /// <summary>
        /// The IsDead guard makes repeated death events no-ops. Health drops to 0 and the rescue
        /// bars fill by the blocks already cleared. For example, with a maximum of 10 and 7 still
        /// to heal, each bar shows 3 of 10. The face is tipped 90 degrees about z, and every board
        /// hero block whose hero matches MainHeroId is switched to its dead look.
        /// </summary>
        public void OnPlayerDie()
        {
            if (IsDead)
                return;

            CircleTimeBar.SetHealthBarPercentage(0, 100);
            CircleTimeBar.SetRescueBarPercentage(NetworkPlayer.MaxBlocksToHeal - Player.BlocksToHeal, NetworkPlayer.MaxBlocksToHeal);
            StageTimer.SetHealthBarPercentage(0f, 100f);
            StageTimer.SetRescueBarPercentage(NetworkPlayer.MaxBlocksToHeal - Player.BlocksToHeal, NetworkPlayer.MaxBlocksToHeal);

            if (SpriteMainHero != null)
            {
                SpriteMainHero.transform.localRotation = Quaternion.AngleAxis(90f, Vector3.forward);
            }
            

            foreach (Slot slot in Stage.Current.Board.Slots) {
                HeroBlock block = slot.block as HeroBlock;
                if (block == null) {
                    continue;
                }

                if (block.Hero.characterId == MainHeroId) {
                    block.SetTransformHeroDie(true);
                }
            }

            IsDead = true;
        }

        /// <summary>
        /// Only iTotalBlockCount is used, taken as the blocks still needed. The bar shows
        /// MaxBlocksToHeal minus that count, so the bar fills as the count falls.
        /// </summary>
        public void OnPlayerHealing(int iBlockCount, int iTotalBlockCount)
        {
            CircleTimeBar.SetRescueBarPercentage(NetworkPlayer.MaxBlocksToHeal - iTotalBlockCount, NetworkPlayer.MaxBlocksToHeal);
            StageTimer.SetRescueBarPercentage(NetworkPlayer.MaxBlocksToHeal - iTotalBlockCount, NetworkPlayer.MaxBlocksToHeal);
        }

        /// <summary>
        /// Undoes OnPlayerDie: it restores the health bars, the face rotation and the board blocks,
        /// then clears IsDead. The percentage is truncated, so 99.7 shows as 99. It runs without
        /// checking whether the player was dead.
        /// </summary>
        public void OnPlayerHealed(float fHealedPercent)
        {
            CircleTimeBar.SetHealthBarPercentage((int)fHealedPercent, 100);
            StageTimer.SetHealthBarPercentage((int)fHealedPercent, 100f);

            if (SpriteMainHero != null)
            {
                SpriteMainHero.transform.localRotation = Quaternion.AngleAxis(0f, Vector3.forward);
            }

            foreach (Slot slot in Stage.Current.Board.Slots) {
                HeroBlock block = slot.block as HeroBlock;
                if (block == null) {
                    continue;
                }

                if (block.Hero.characterId == MainHeroId) {
                    block.SetTransformHeroDie(false);
                }
            }

            IsDead = false;
        }

        public void OnPlayerAttack(NetworkPlayer pAttacker, StageMonster pMonster, int iDamage, int iCurrentHealth)
        {
        }

        /// <summary>
        /// Idempotent: showing when the effect exists, or hiding when none exists, changes nothing.
        /// The spawned effect is parented to the anchor so it follows the rocket. The reference is
        /// cleared at once, while Unity destroys the object at the end of the frame.
        /// </summary>
        public void showSkillActivateEffect(bool bShow)
        {
            if (bShow) {
                if (skillActivateEffect == null) {
                    skillActivateEffect = Instantiate(SkillActivatePrefab, SkillActivateAnchor.transform.position, SkillActivateAnchor.transform.localRotation) as GameObject;
                    skillActivateEffect.transform.parent = SkillActivateAnchor.transform;
                }
            } else {
                if (skillActivateEffect != null) {
                    Destroy(skillActivateEffect);
                }
                skillActivateEffect = null;
            }
        }

        /// <summary>
        /// Only touches the GameObject when the state actually changes.
        /// </summary>
        public virtual void SetActive(bool enable) {

            if (enable != gameObject.activeSelf) {
                gameObject.SetActive(enable);
            }
        }


        /// <summary>
        /// A screen wider than tall picks the left fly-out clip; otherwise it picks the right one.
        /// The Animation is returned so the caller can wait on it.
        /// </summary>
        public Animation PlayAnimationFlyout()
        {
            string szAnimName = (Screen.width > Screen.height)? "MPStageRocketFlyOutLeft" : "MPStageRocketFlyOutRight";
            this.animation.Play(szAnimName);
            return this.animation;
        }

        /// <summary>
        /// Chooses the landscape or portrait fly-in clip by the same width-versus-height test.
        /// </summary>
        public Animation PlayAnimationFlyin()
        {
            string szAnimName = (Screen.width > Screen.height)? "MPStageRocketFlyInLandscape" : "MPStageRocketFlyInPortrait";
            this.animation.Play(szAnimName);
            return this.animation;
        }

        /// <summary>
        /// The particle system may be absent and is null-checked. The text indicator is always
        /// toggled and must be assigned.
        /// </summary>
        public void EnableBossIndicator(bool bEnable) {
            if (bEnable) {
                if (particleBossIndicator != null) {
                    particleBossIndicator.Play();
                }
            } else {
                if (particleBossIndicator != null) {
                    particleBossIndicator.Stop();
                }
            }

            textBossIndicator.SetActive(bEnable);
        }

        /// <summary>
        /// The left-game indicator and the stage timer are kept mutually exclusive: showing one
        /// hides the other.
        /// </summary>
        public void EnableLeftGameIndicator(bool bEnable) {
            if (bEnable) {
                LeftGameIndicator.SetActive(true);
                StageTimer.gameObject.SetActive(false);
            } else {
                LeftGameIndicator.SetActive(false);
                StageTimer.gameObject.SetActive(true);
            }
        }
    }
}

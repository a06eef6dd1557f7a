/*
 * Holds the friend skill on the board and plays a short portrait intro before activating it.
 * Releasing the block cancels other skills, enters skill mode and starts the intro. Tick keeps
 * pulsing the block's scale and moves the intro through FlyUp, FlyOut and FlyBy, each timed by
 * flyTime. On the tick after the intro reaches Done, the block activates FriendSkill at its own
 * rank on the block's hex, releases the idle effect and frees itself.
 */
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
    public class FriendSkillBlock : Block
    {
        static readonly Vector3 idleMinScale = new Vector3(0.85f, 0.85f, 1);

        /// <summary>
        /// FlyUp path in local space; the z value keeps the portrait at skill-screen depth.
        /// </summary>
        static readonly Vector3 introFlyUpStartLocalPos = new Vector3(0, 0, UIDepthDefinition.SkillScreenVfx);
        static readonly Vector3 introFlyUpEndLocalPos = new Vector3(0, 200, UIDepthDefinition.SkillScreenVfx);
        static readonly Vector3 introFlyUpStartScale = new Vector3(0, 0, 1);
        static readonly Vector3 introFlyUpEndScale = new Vector3(2, 2, 1);
        /// <summary>
        /// Final stretched scale reached at the end of FlyOut and kept through FlyBy.
        /// </summary>
        static readonly Vector3 introFlyByScale = new Vector3(8, 10, 1);

        public Skill FriendSkill { get; set; }

        /// <summary>
        /// Durations in seconds for FlyUp, FlyOut and FlyBy; the whole intro takes 2 s.
        /// </summary>
        const float flyupDuration = 0.5f;
        const float flyoutDuration = 0.5f;
        const float flybyDuration = 1;

        float idleTime;
        float idleDuration = 0.5f;
        int scaleDir = 1;

        public UICharacterIcon flybyFace;
        GameObject fxIdle;

        enum IntroState
        {
            None,
            FlyUp,
            FlyOut,
            FlyBy,
            Done,
        }
        
        IntroState introState;
        float flyTime;

        /// <summary>
        /// World position of the portrait at the end of FlyUp; FlyOut starts from here.
        /// </summary>
        Vector3 lastIntroStatePostion;

        public FriendSkillBlock()
            :base(BlockType.BTY_FRIEND_SKILL_ACTIVATE)
        {
        }

        public override void Initialize(BlockId id, BlockProperties props)
        {
            base.Initialize(id, props);
            FriendSkill = Stage.Current.FriendSkill;
            IsMatchingEnabled = false;
            CanDetonate = false;
            Vector3 effectPos = Position;
            effectPos.z = effectPos.z + 1;
            fxIdle = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxFeverBombIdle, effectPos, cachedTransform, null);
        }

        /// <summary>
        /// The scale pulse keeps running during the intro and is applied before the intro step.
        /// </summary>
        public override void Tick(float dt)
        {
            idleTime += dt * scaleDir;
            if (idleTime >= idleDuration)
                scaleDir = -1;
            if (idleTime <= 0)
                scaleDir = 1;
            transform.localScale = Vector3.Lerp(idleMinScale, Vector3.one, Mathf.Clamp01(idleTime / idleDuration));

            base.Tick(dt);

            switch (introState)
            {
                case IntroState.FlyUp: TickIntroFlyUp(dt); break;
                case IntroState.FlyOut: TickIntroFlyOut(dt); break;
                case IntroState.FlyBy: TickIntroFlyBy(dt); break;
                case IntroState.Done: ActivateSkill(); break;
            }
        }

        public override void OnRelease()
        {
            // Once the intro has started, a monster can no longer take the block.
            CanBeTakenByMonster = false;
            Stage.Current.CancelAllSkills();

            SkillBar.EnterSkillMode();

            StartIntroAnimation();
        }

        void ActivateSkill()
        {
            FriendSkill.Activate(FriendSkill.Rank, HexUtils.WorldToHex(Position));
            FriendSkill = null;

            ObjectPool.Instance.ReleaseObject(fxIdle);
            Stage.Current.Board.FreeBlock(this);
        }

        void StartIntroAnimation()
        {
            introState = IntroState.FlyUp;

            // The portrait comes from the BBS_FRIEND main hero template: a rental egg uses the egg
            // sprite, otherwise the hero's character id and skill level are used.
            var hero = CharacterPool.Instance.GetHeroTemplate(BlockId.BBS_FRIEND, CharacterRole.Main);

            if (hero.IsRentalEgg) // 우정 스킬 발동 출력 오류 버그 수정 - 임대했을때의 에그로 프리뷰 가능하도록 수정
            {
                StageCharacter.LoadRentalEggIntoSprite(flybyFace.sprite);
            }
            else
            {
                flybyFace.Set(hero.characterId, hero.skillLevel, false);
            }
            
            // Resets the portrait to the FlyUp start pose: local (0, 0), zero scale, no rotation.
            flybyFace.transform.localPosition = introFlyUpStartLocalPos;
            flybyFace.transform.localScale = introFlyUpStartScale;
            flybyFace.transform.rotation = Quaternion.identity;
            flybyFace.gameObject.SetActive(true);

            flyTime = 0;

            AudioUtils.FireCustomEvent("SkillActivate1");
        }

        void TickIntroFlyUp(float dt)
        {
            flyTime += dt;
            // percent is clamped to 1 on the tick the phase ends, so the portrait lands exactly on
            // the end pose. Time past the duration is dropped because flyTime restarts at 0.
            float percent = flyTime / flyupDuration;

            if (percent >= 1)
            {
                percent = 1;
                flyTime = 0;

                introState = IntroState.FlyOut;

                // The skill text plays once, on the tick FlyUp ends.
                Hud.Instance.skillBar.PlaySkillText(FriendSkill, FriendSkill.Rank);
            }

            flybyFace.transform.localPosition = Vector3.Lerp(introFlyUpStartLocalPos, introFlyUpEndLocalPos, percent);
            flybyFace.transform.localScale = Vector3.Lerp(introFlyUpStartScale, introFlyUpEndScale, percent);

            // Updated on every FlyUp tick so that FlyOut starts from the last FlyUp position.
            lastIntroStatePostion = flybyFace.transform.position;
        }

        void TickIntroFlyOut(float dt)
        {
            flyTime += dt;
            float percent = flyTime / flyoutDuration;

            if (percent >= 1)
            {
                percent = 1;
                flyTime = 0;

                introState = IntroState.FlyBy;
            }

            // The target is twice the main icon's world position; an icon at (100, 50) gives (200,
            // 100).
            var end = Hud.Instance.characterMainIcon.transform.position * 2;
            end.z = UIDepthDefinition.SkillScreenVfx;
            flybyFace.transform.position = Vector3.Lerp(lastIntroStatePostion, end, percent);
            flybyFace.transform.localScale = Vector3.Lerp(introFlyUpEndScale, introFlyByScale, percent);
            // Points the portrait's up axis along its travel direction.
            flybyFace.transform.rotation = Quaternion.LookRotation(Vector3.forward, end - lastIntroStatePostion);
        }

        void TickIntroFlyBy(float dt)
        {
            flyTime += dt;
            float percent = flyTime / flybyDuration;

            if (percent >= 1)
            {
                percent = 1;
                flyTime = 0;

                introState = IntroState.Done;
            }

            // Flies along a line through the origin, from 2× to −3× the icon position; with the
            // icon at (100, 50) that is (200, 100) to (−300, −150).
            var start = Hud.Instance.characterMainIcon.transform.position * 2;

            var end = Hud.Instance.characterMainIcon.transform.position * -3;
            start.z = end.z = UIDepthDefinition.SkillScreenVfx;

            flybyFace.transform.position = Vector3.Lerp(start, end, percent);
            flybyFace.transform.rotation = Quaternion.LookRotation(Vector3.forward, end - start);
        }
    }
}

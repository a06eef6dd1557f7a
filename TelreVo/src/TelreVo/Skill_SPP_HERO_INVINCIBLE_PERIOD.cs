/*
 * Runs a timed invincibility period in three phases, each advanced by TickFunction. First a
 * 2-second screen effect plays, and ActivateFunction sets its character sprites to the skill
 * owner's face. Then, over 0.5 seconds, AnimateSoldier flies SoldierWorld toward a point above the
 * stage timer while SoldierLocal shrinks from scale 2 to 0.5. Finally a countdown of rank
 * parameter 0 seconds runs, with DisableTimeReductionByGimmick set, the background tinted gray and
 * a timer label shown by the stage timer. When the countdown ends, the soldier is restored and
 * Deactivate clears the flag, tint and label and resets the phase timers.
 */
using UnityEngine;

using TelreVo.Game.Shared;

namespace TelreVo
{
    public class Skill_SPP_HERO_INVINCIBLE_PERIOD : Skill
    {
        /// <summary>
        /// Phase timers: screenFxDuration holds the opening effect's seconds left and
        /// animateDuration the flight's; Deactivate restores both.
        /// </summary>
        float screenFxDuration = 2;
        float animateDuration = 0.5F;
        float animateLength = 0.5F;
        /// <summary>
        /// Countdown seconds, which stay zero until the flight ends and rank parameter 0 is read.
        /// </summary>
        private float duration = 0;

        UIGraphicNumber timer;
        SpriteRenderer sr;

        private readonly static Color timerColor = new Color(98 / 255.0F, 216 / 255.0F, 1.0F);

        private bool IsAnimate = false;
        private bool IsFinallyStart = false;
        private GameObject SoldierWorld;
        private GameObject SoldierLocal;
        private Vector3 startPos = new Vector3();
        private Vector3 targetPos = new Vector3();

        public Skill_SPP_HERO_INVINCIBLE_PERIOD(SkillProperties props, int level) : base(props, level) { }

        /// <summary>
        /// Progress comes from animateDuration, which TickFunction lowers before each call: after
        /// 0.2 s of the 0.5 s, animateDuration is 0.3 and t is 0.4. On the last tick t can pass 1,
        /// and Vector3.Lerp clamps it there, so the soldier ends on targetPos at half scale.
        /// </summary>
        public void AnimateSoldier(float dt)
        {
            SoldierWorld.transform.position = Vector3.Lerp(startPos, targetPos, (animateLength - animateDuration) / animateLength);
            SoldierLocal.transform.localScale = Vector3.Lerp(new Vector3(2F, 2F, 1F), new Vector3(0.5F, 0.5F, 1F), (animateLength - animateDuration) / animateLength);
        }
        
        /// <summary>
        /// Builds the countdown label only once: a graphic number with two localized text shadows
        /// and a sliced gray ribbon, parented to the HUD stage timer. The null check makes later
        /// activations reuse these objects.
        /// </summary>
        void InitialTextObjects()
        {
            if (timer != null) return;

            // Create.
            timer = (MonoBehaviour.Instantiate(Resources.Load<GameObject>("UI/Stage/GraphicNumber")) as GameObject).GetComponent<UIGraphicNumber>();
            timer.name = "skillTimer";

            var textSkill = CreateTextMeshShadow("skillText", timer.transform, new Vector3(0, -20, 0), TextAnchor.UpperRight, 30, eLocalizationId.Lock_InvinsibleTime);
            var textTimer = CreateTextMeshShadow("timerSec", timer.transform, new Vector3(0, -30, 0), TextAnchor.LowerLeft, 30, eLocalizationId.UI_Countdown_Second);
            
            // Set transform.
            timer.transform.parent = Hud.Instance.stageTimer.transform;
            timer.transform.localPosition = new Vector3(130, 10, UIDepthDefinition.SkillScreenVfx);
            timer.transform.localScale = new Vector3(1.2F, 1.2F, 1F);

            timer.SetNumberType(UIGraphicNumber.NumberType.Load, false);
            timer._alignment = TextAlignment.Right;
            timer.SetNumber(88);
            timer.SetColor(timerColor);
            
            // 바탕색.
            var timerLabelBack = (ex3DSprite)MonoBehaviour.Instantiate(Hud.Instance.darkField);
            timerLabelBack.name = "skillTimerBg";
            timerLabelBack.textureInfo = Hud.Instance.iconTreasureBox.atlas.GetTextureInfoByName("ribbon_Gray");
            timerLabelBack.spriteType = exSpriteType.Sliced;
            timerLabelBack.width = 300;
            timerLabelBack.height = 170;
            timerLabelBack.color = Color.white;
            timerLabelBack.gameObject.SetActive(true);

            timerLabelBack.transform.parent = timer.transform;
            timerLabelBack.transform.localPosition = new Vector3(-60, -35, 2);
            timerLabelBack.transform.localScale = Vector3.one;

            // Initial visibility.
            timer.gameObject.SetActive(false);
        }

        protected override void ActivateFunction()
        {
            base.ActivateFunction();

            if (ActiveScreenVfx != null)
            {
                var pas = ActiveScreenVfx.GetComponent<OnParticleStartAnim>();
                if (pas != null)
                {
                    pas.character.GetComponent<SpriteRenderer>().sprite = this.SkillOwner.face.sprite;
                    for (int i = 0; i < pas.characterFx.Length; i++)
                        pas.characterFx[i].GetComponent<SpriteRenderer>().sprite = this.SkillOwner.face.sprite;
                }

                SoldierWorld = ActiveScreenVfx.transform.FindChild("SoldierWorld").gameObject;
                if (SoldierWorld != null)
                {
                    SoldierLocal = SoldierWorld.transform.FindChild("SoldierLocal").gameObject;
                }
                AudioUtils.FireCustomEvent("CactusDigAppear", 0.2f);
                AudioUtils.FireCustomEvent("SuperBlockAttackHit", 0.2f); 
                AudioUtils.FireCustomEvent("MPEnemySpawn01", 0.2f);
            }
        }

        protected override void Deactivate()
        {
            // Lets gimmick time reduction resume and removes the gray tint applied when the
            // countdown started.
            Stage.Current.Logic.DisableTimeReductionByGimmick = false;

            TintBackground(Color.white);
            
            screenFxDuration = 2.0f;
            animateDuration = 0.5f;

            timer.gameObject.SetActive(false);

            RemoveScreenBorderVisual();
            base.Deactivate();
        }

        public override void TickFunction(float dt)
        {
            base.TickFunction(dt);

            // The phases run strictly in order: the screen effect until screenFxDuration reaches
            // zero, then the flight while IsAnimate holds, then the countdown once IsFinallyStart
            // is set.
            if (screenFxDuration > 0)
            {
                screenFxDuration -= dt;
                if (screenFxDuration <= 0)
                {
                    if (SoldierWorld != null)
                    {
                        IsAnimate = true;
                        // The start is moved 100 units toward negative z, and the target sits 376
                        // units above the stage timer, also offset by -100 in z.
                        this.startPos = SoldierWorld.transform.position;
                        this.startPos.z += -100F;
                        this.targetPos = Hud.Instance.stageTimer.transform.position + new Vector3(0, 376, -100); 
                    }
                }
            }
            else if (IsAnimate && animateDuration > 0)
            {
                animateDuration -= dt;
                AnimateSoldier(dt);
                if (animateDuration <= 0)
                {
                    IsAnimate = false;
                    IsFinallyStart = true;
                    SoldierWorld.SetActive(false);
                    // Initialize.
                    InitialTextObjects();

                    // The period length is read only now, so the countdown starts after both
                    // opening phases.
                    duration = GetParam(Rank, 0).GetFloat();
                    Stage.Current.Logic.DisableTimeReductionByGimmick = true;

                    Stage.Current.Board.InputEnabled = true;
                    Stage.Current.Logic.IsBlockMatchingEnabled = true;
                    Hud.Instance.darkField.gameObject.SetActive(false);
                    TintBackground(Color.gray);
                    
                    AudioUtils.FireCustomEvent("RankResultOvertake1"); 
                    AudioUtils.FireCustomEvent("SkillSlash01");
                    timer.gameObject.SetActive(true);

                }
            }
            else if (duration > 0 && IsFinallyStart)
            {
                var oldTime = duration;

                duration -= dt;

                // The label shows whole seconds truncated, so a 5-second period shows 4 after the
                // first tick.
                timer.SetNumber((int)duration);

                // A tick sound plays each time the whole-second part drops, as from 3.02 to 2.98.
                // The final step below zero usually adds none, because (int) truncates toward
                // zero: 0.5 and -0.1 both give 0.
                if ((int) duration < (int) oldTime)
                {
                    AudioUtils.FireCustomEvent("MPSkillComboChanceCountdown");
                }

                if (duration <= 0)
                {
                    // Puts the soldier back at the effect's origin at scale 2, its opening pose
                    // for the next activation.
                    SoldierWorld.SetActive(true);
                    SoldierWorld.transform.localPosition = Vector3.zero; 
                    SoldierLocal.transform.localScale = new Vector3(2F, 2F, 1F);
                    Deactivate();

                }
            }
        }
    }
}

/*
 * Refunds play time spent since a baseline. Activation, and each drag end while charges remain,
 * spend one charge in ResetPlayTime. ResetPlayTime measures how far the timer has fallen below
 * forCurrentSkill and hands that time back through TickRecover over about two seconds, with
 * effects on the stage timer. Drag starts move the baselines: forNextSkill follows the timer while
 * charges remain and becomes the next activation's baseline if some are left. Once charges are
 * gone, forCurrentSkill itself follows the timer. When charges are spent and the refund is paid
 * out, a half-second exit starts.
 */
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
    /// <summary>
    /// [스트링]
    /// 3번 사용할 동안 쌓인 시간 + 현재 시간 
    /// 
    /// [기능]
    /// 활성화 하면 Count 만큼 블럭을 드래그 할 경우 스킬 횟수 1회 감소.
    /// 이동한 횟수 만큼 쌓인 시간 + 현재 시간 을 회수해서 다시 현재 시간에 추가함
    /// 
    /// [변수]
    /// nCount = 허용량
    /// </summary>
    /// 
    public class Skill_SPP_RESET_TIME : Skill
    {
        /// <summary>
        /// Charges left, set from rank parameter 0 and spent in ResetPlayTime.
        /// </summary>
        int count;
        float delayToExit;
        /// <summary>
        /// Time-left value that the refund is measured from; it starts at the full duration.
        /// </summary>
        float forCurrentSkill;
        /// <summary>
        /// Candidate baseline for the next activation, adopted only if charges are left over when
        /// it activates.
        /// </summary>
        float forNextSkill;
        /// <summary>
        /// Refund still to pay out; elixirRecover keeps the full amount so the payout rate stays
        /// fixed.
        /// </summary>
        float deltaElixirRecover;
        float elixirRecover;
        /// <summary>
        /// Set by a drag end that spent a charge, so the next drag start does not overwrite
        /// forNextSkill.
        /// </summary>
        bool isRecoveredBySkill;
        int rank;
		
        #region added
        SpriteRenderer face;
        Transform faceTr;
        Transform faceVfx;
        Transform barVfx;
        Vector3 originalDarkfieldPos;
        Vector3 originalStageTimerPos;
        #endregion
		
        public Skill_SPP_RESET_TIME(SkillProperties props, int level)
            :base(props, level)
        {
            // Both baselines start at the full timer duration, so the first refund covers all time
            // spent so far.
            forCurrentSkill = forNextSkill = Stage.Current.PlayTimer.Duration;
            Stage.Current.Board.BeginDragBlockEvent += OnBeginDragBlock;
            Stage.Current.Board.EndDragBlockEvent += OnEndDragBlock;

            #region added
            faceTr = ((GameObject)MonoBehaviour.Instantiate(CharacterPool.Instance.baseHeroTemplate.gameObject, Vector3.zero, Quaternion.identity)).transform;
            faceTr.gameObject.SetActive(true);
            face = faceTr.GetComponentInChildrenFast<SpriteRenderer>();
            faceTr.gameObject.SetActive(false);
            // These positions are put back in Deactivate after Activate changes the depth of both
            // HUD objects.
            originalDarkfieldPos = Hud.Instance.darkField.transform.position;
            originalStageTimerPos = Hud.Instance.stageTimer.transform.position;
            #endregion
        }
		
        public override void Shutdown()
        {
            base.Shutdown();
            Stage.Current.Board.BeginDragBlockEvent -= OnBeginDragBlock;
            Stage.Current.Board.EndDragBlockEvent -= OnEndDragBlock;
        }
		
        /// <summary>
        /// With no charges left, the baseline follows the timer at each drag start; with charges,
        /// forNextSkill does unless the previous drag already set it.
        /// </summary>
        void OnBeginDragBlock(Slot slot)
        {
            if ( count <= 0 ) {
                forCurrentSkill = Stage.Current.PlayTimer.TimeLeft;
            }
            else if ( !isRecoveredBySkill ) {
                forNextSkill = Stage.Current.PlayTimer.TimeLeft;
            }
            isRecoveredBySkill = false;
        }
		
        /// <summary>
        /// Each drag end while charges remain records the time left and spends a charge on a
        /// refund.
        /// </summary>
        void OnEndDragBlock(Slot slot, bool didMatch, bool didDragMatch)
        {
            if (count > 0)
            {
                forNextSkill = Stage.Current.PlayTimer.TimeLeft;
                isRecoveredBySkill = true;
                ResetPlayTime();
            }
        }
		
        public override void Tick(float dt)
        {
            base.Tick(dt);
			
            if (delayToExit > 0)
            {
                delayToExit -= dt;
				
                if (delayToExit <= 0.0f)
                {
                    Deactivate();
                }
			
                return;
            }
			
            #region added
            TickRecover(dt);
            #endregion
        }
		
        public override void Activate(int rank, HexCoord lastBlockHc)
        {
            if (IsActive)
                return;
            
            base.Activate(rank, lastBlockHc);
            
            this.rank = rank;
            face.sprite = this.SkillOwner.face.sprite;

            // If the last activation left charges unspent, its tracked forNextSkill becomes the
            // new baseline.
            if (count > 0) {
                forCurrentSkill = forNextSkill;
            }
            count = GetParam(rank, 0).GetInt();
            Stage.Current.Board.InputEnabled = true;
            Stage.Current.Board.BlockFallingEnabled = true;
            Stage.Current.Board.BlockDropVelocity = 5500f;
            Hud.Instance.darkField.gameObject.SetActive(false);
			
            UIDepthDefinition.SetDepth(Hud.Instance.darkField.transform, UIDepthDefinition.SkillScreenVfx * 5.0f);
            UIDepthDefinition.SetDepth(Hud.Instance.stageTimer.transform, UIDepthDefinition.SkillScreenVfx * 6.0f);
			
            deltaElixirRecover = 0.0f;
            elixirRecover = 0.0f;

            delayToExit = 0f;
            // Activation itself spends one charge, so with a count of 3 two drag refunds remain.
            ResetPlayTime();

            #region added
            TintBackground(Color.yellow);
            faceTr.parent = Hud.Instance.stageTimer.transform;
            faceTr.localPosition = new Vector3(-100f, -100f, -2f);
            faceTr.gameObject.SetActive(true);
            #endregion
        }
		
        protected override void Deactivate()
        {
            #region added
            Hud.Instance.darkField.transform.position = originalDarkfieldPos;
            Hud.Instance.stageTimer.transform.position = originalStageTimerPos;
            TintBackground(Color.white);
            faceTr.gameObject.SetActive(false);
            #endregion
            base.Deactivate();
        }
		
        void ResetPlayTime()
        {
            if (count <= 0)
                return;
			
            --count;
            UpdateHint(rank, count);
			
            // A refund still paying out from the previous charge is granted in full before the new
            // one is computed.
            if (deltaElixirRecover > 0.0f)
            {
                Stage.Current.Logic.AddTime(deltaElixirRecover);
            }

            // For example, a baseline of 60 with 45 seconds left gives a 15-second refund.
            deltaElixirRecover = forCurrentSkill - Stage.Current.PlayTimer.TimeLeft;
            elixirRecover = deltaElixirRecover;

            #region added
            faceVfx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.JoinSparklesFX, faceTr.position, null, null).transform;
			faceVfx.parent = null;
            faceVfx.localScale = Vector3.one;
            faceVfx.particleSystem.startLifetime = 1.0f;
            faceVfx.particleSystem.loop = false;
            if (barVfx != null)
                ObjectPool.Instance.ReleaseObject(barVfx.gameObject);
            barVfx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.mushroomGoldFlickerFx, faceTr.position, null, null).transform;
            barVfx.parent = Hud.Instance.stageTimer.transform;
            barVfx.localScale = new Vector3(0.1f, 0.1f, 1.0f);
            #endregion
        }
		
        /// <summary>
        /// While nothing is owed, it hides the effects and starts the exit once charges are gone;
        /// otherwise it pays out part of the refund and moves the bar effect.
        /// </summary>
        void TickRecover(float dt)
        {
            if (deltaElixirRecover <= 0.0f)
            {
                #region added
                if (barVfx != null)
                {
                    ObjectPool.Instance.ReleaseObject(barVfx.gameObject);
                    barVfx = null;
                }
                #endregion
				
                Hud.Instance.darkField.gameObject.SetActive(false);
                if (count <= 0 && delayToExit <= 0.0f)
                    delayToExit = 0.5f;

                return;
            }

            #region added
            if (Hud.Instance.darkField.gameObject.activeSelf == false)
            {
                Hud.Instance.darkField.gameObject.SetActive(true);
            }
            #endregion
            // Pays elixirRecover / 2 per second, so any refund finishes in about two seconds; a
            // 15-second refund at 60 fps adds 0.125 seconds per frame, capped by what remains.
            float amount = elixirRecover * dt * 0.5f;
            amount = Mathf.Min(amount, deltaElixirRecover);
            deltaElixirRecover -= amount;
            Stage.Current.Logic.AddTime(amount);
			
            #region added
            // The bar effect travels a 110-unit circle around the timer, one lap per full
            // duration: a full or empty timer puts it at (0, -110), three quarters left at (110,
            // 0), half at (0, 110) and a quarter at (-110, 0).
            float percent = Stage.Current.PlayTimer.TimeLeft / Stage.Current.PlayTimer.Duration;
            float theta = Mathf.PI * (2.0f * percent + 0.5f);
            float x = 110.0f * Mathf.Cos(theta);
            float y = -110.0f * Mathf.Sin(theta);
            Vector3 srcPos = new Vector3(x, y, UIDepthDefinition.SkillScreenVfx);
            barVfx.localPosition = srcPos;
            #endregion
        }
    }
}

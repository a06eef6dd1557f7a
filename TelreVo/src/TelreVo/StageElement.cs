/*
 * Base class for timed objects on a stage. Initialize records the transform, the hex coordinate
 * and the owning stage, and sets the default flags. Tick hides the object while another stage is
 * current and shows it again on return. The overrides shown here return true from Tick once they
 * are done, while the base always returns true.
 */
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
    public class StageElement
        : MonoBehaviour
    {
        public Transform CachedTransform { get; set; }

        protected HexCoord hc;
        public HexCoord Hc { get { return this.hc; } set { hc = value; } }

        protected eStageId ParentStageId { get; set; }
        public bool PersistOnStageDone { get; set; }
        public bool AutoRemoveByTick { get; set; }

        public bool WaitBeforeGameOver { get; set; }

        /// <summary>
        /// Locked unless a subclass overrides this.
        /// </summary>
        public virtual bool IsLocked
        {
            get
            {
                return true;
            }
        }

        public virtual void Initialize(params object[] args)
        {
            this.CachedTransform = transform;
            this.Hc = HexUtils.WorldToHex(this.CachedTransform.position);
            this.PersistOnStageDone = false;
            // Subclasses that must outlive the stage or manage their own removal change these
            // flags after calling base.
            this.AutoRemoveByTick = true;
            this.ParentStageId = Stage.Current.Resource.Id;
        }

        public virtual void Shutdown()
        {
        }

        public virtual bool Tick(float dt)
        {
            // Overrides that do not call base lose this stage-based show and hide toggling.
            if (Stage.Current.Resource.Id != ParentStageId && gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
            else if (Stage.Current.Resource.Id == ParentStageId && !gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            return true;
        }

        public virtual bool IsDeadMonster()
        {
            return false;
        }

        public virtual bool IsStage3CoreItem()
        {
            return false;
        }

        public virtual bool IsRequiredWaitToFinish()
        {
            return false;
        }
    }
}

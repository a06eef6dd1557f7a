/*
 * Implements a block that neither matches nor detonates and pulses its scale while idle. When
 * touched, it freezes the stage: the play timer, block matching and monster movement are disabled,
 * and a paused countdown starts. Tick keeps pulsing and, once the countdown runs, updates the
 * label until the timer finishes. It then calls Done to lift the freeze and asks the board to free
 * the block. OnFree calls Done again when the block was touched, so the freeze is also lifted if
 * the block is freed before the countdown ends.
 */
using UnityEngine;

using TelreVo.Game.Shared;

namespace TelreVo
{
    public class TimeStopBlock : Block
    {
        public UITextMeshShadow label = null;

        Timer timer;
        float idleTime;
        GameObject fxIdle;
        /// <summary>
        /// Direction of the idle pulse, +1 growing or -1 shrinking.
        /// </summary>
        int scaleDir = 1;
        bool activated;

        float idleDuration = 0.5f;
        static readonly Vector3 idleMinScale = new Vector3(0.85f, 0.85f, 1f);

        public TimeStopBlock()
        : base(BlockType.BTY_TIME_STOP)
        {
            activated = false;
        }

        protected override void Awake()
        {
            base.Awake();
        }

        public override void Initialize(BlockId id, BlockProperties props)
        {
            base.Initialize(id, props);

            IsMatchingEnabled = false;
            CanDetonate = false;
            
            timer.Set(GameDefinitions.DEF_BLOCK_TIME_STOP_DURATION);
            // Loaded with the full duration but held until OnTouch unpauses it.
            timer.Pause(true);
            label.gameObject.SetActive(false);

            var fxPos = Position;
            // The idle effect sits one unit further along z than the block.
            fxPos.z++;
            fxIdle = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxFeverBombIdle, fxPos, cachedTransform, null);
        }

        public override void Tick(float dt)
        {
            base.Tick(dt);

            // idleTime swings between 0 and idleDuration; for example, 0.48 plus dt 0.05 gives
            // 0.53, which flips the direction, and the clamp keeps the lerp factor at 1 for that
            // frame.
            idleTime += dt * scaleDir;
            if (idleTime >= idleDuration) {
                scaleDir = -1;
            }
            else if (idleTime <= 0f) {
                scaleDir = 1;
            }
            
            transform.localScale = Vector3.Lerp(idleMinScale, Vector3.one, Mathf.Clamp01(idleTime / idleDuration));

            // The scale pulse runs every frame, but the countdown only advances after a touch.
            if (timer.IsPaused) {
                return;
            }

            timer.Update(dt);
            if (timer.IsFinished) {
                Done();
                Stage.Current.Board.FreeBlock(this);
            }
            else {
                // The "0.0" format shows one decimal, so 2.34 seconds reads "2.3".
                label.SetText(timer.TimeLeft.ToString("0.0"));
            }
        }

        void Done()
        {
            var stage = Stage.Current;
            stage.Logic.IsBlockMatchingEnabled = true;
            stage.PlayTimer.IsEnabled = true;
            stage.SetAllMonstersMoveEnabled(true);
        }

        public override void OnFree()
        {
            base.OnFree();

            if (activated) {
                Done();
            }
        }

        public override void OnTouch()
        {
            // Set before the stage freeze so monsters can no longer take this block once it is
            // active.
            CanBeTakenByMonster = false;
            activated = true;

            var stage = Stage.Current;
            stage.PlayTimer.IsEnabled = false;
            stage.Logic.IsBlockMatchingEnabled = false;
            stage.SetAllMonstersMoveEnabled(false);

            timer.Pause(false);

            label.SetText(timer.TimeLeft.ToString("0.0"));
            label.gameObject.SetActive(true);

            // The idle effect is released once the countdown begins.
            ObjectPool.Instance.ReleaseObject(fxIdle);
        }
    }
}

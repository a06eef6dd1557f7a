/*
 * Sucks a block, a stage element or a bare sprite into a black hole. Over half a second the object
 * eases from its start point to the hole, spins one turn and shrinks to nothing, and then it is
 * disposed of. Each Create overload spawns the pooled hole object at the hole position and calls
 * Initialize with exactly one of the three sources. Shutdown returns the captured block or element
 * to its pool and fires the optional callback once.
 */
using UnityEngine;
using TelreVo;
using System;

namespace TelreVo
{
    public class StageBlackHoleObject
        : StageElement
    {
        public SpriteRenderer sprite;

        /// <summary>
        /// This is the transform being animated: the hole's own sprite child by default, or else
        /// the captured block's or element's transform.
        /// </summary>
        public Transform CachedObjectTransform { get; set; }

        private Block block;
        private StageElement stageElement;
        /// <summary>
        /// The target scale shrinks x and y to zero while keeping z at 1.
        /// </summary>
        private static Vector3 ToScale = new Vector3(0f, 0f, 1f);
        private Vector3 fromPos;
        private Vector3 fromScale;
        private Action onDestroyed;
        private Timer timer;

        public static StageBlackHoleObject Create(Block block,
                                                  Vector3 holePosition,
                                                  Vector3 objectPosition,
                                                  Vector3 scale)
        {
            var spawnObject = ObjectPool.Instance.SpawnObject(BlockPool.Instance.blackHoleObject, holePosition);

            var black_hole = (StageBlackHoleObject)spawnObject.GetComponent<StageElement>();
            // This overload passes no completion callback.
            black_hole.Initialize(block, null, null, holePosition, objectPosition, scale, null);

            return black_hole;
        }

        public static StageBlackHoleObject Create(StageElement stageElement,
                                                  Vector3 holePosition,
                                                  Vector3 objectPosition,
                                                  Vector3 scale,
                                                  Action onDestroyed = null)
        {
            var spawn_object = ObjectPool.Instance.SpawnObject(BlockPool.Instance.blackHoleObject, holePosition);
            var black_hole = (StageBlackHoleObject)spawn_object.GetComponent<StageElement>();

            black_hole.Initialize(null, stageElement, null, holePosition, objectPosition, scale, onDestroyed);

            // The element is taken off the stage's element list so the stage no longer ticks it.
            // From here this black hole owns it and shuts it down.
            Stage.Current.Elements.Remove(stageElement);

            return black_hole;
        }

        public static StageBlackHoleObject Create(Sprite sprite,
                                                  Vector3 holePosition,
                                                  Vector3 objectPosition,
                                                  Vector3 scale,
                                                  Action onDestroyed = null)
        {
            var spawn_object = ObjectPool.Instance.SpawnObject(BlockPool.Instance.blackHoleObject, holePosition);

            var black_hole = (StageBlackHoleObject)spawn_object.GetComponent<StageElement>();
            black_hole.Initialize(null, null, sprite, holePosition, objectPosition, scale, onDestroyed);

            return black_hole;
        }

        public void Initialize(Block block,
                               StageElement stageElement,
                               Sprite sprite,
                               Vector3 holePosition,
                               Vector3 objectPosition,
                               Vector3 scale,
                               Action onDestroyed)
        {
            base.Initialize();
            this.onDestroyed = onDestroyed;

            CachedTransform = transform;
            CachedObjectTransform = this.sprite.transform;
            
            if (block != null)
            {
                CachedObjectTransform = block.cachedTransform;
            }
            else if (stageElement != null)
            {
                CachedObjectTransform = stageElement.transform;
            }
            
            // For block and element sources the passed sprite is null, which blanks the hole's own
            // sprite.
            this.sprite.sprite = sprite;
            this.block = block;
            this.stageElement = stageElement;

            CachedTransform.rotation = Quaternion.identity;
            
            // The object snaps to its start pose, which is remembered for the interpolation in
            // Tick.
            CachedObjectTransform.position = objectPosition;
            CachedObjectTransform.localScale = scale;
            
            fromPos = objectPosition;
            fromScale = scale;

            timer.Set(0.5f);

            AudioUtils.FireCustomEvent("StageBlackhole");
        }

        public override void Shutdown()
        {
            base.Shutdown();

            if (block != null)
            {
                BlockPool.Instance.Free(block);
                block = null;
            }

            if (stageElement != null)
            {
                stageElement.Shutdown();
                ObjectPool.Instance.ReleaseObject(stageElement.gameObject);
                stageElement = null;
            }

            if (onDestroyed != null)
            {
                onDestroyed();
                // Clearing the callback makes it run at most once.
                onDestroyed = null;
            }
        }

        public override bool Tick(float dt)
        {
            timer.Update(dt);

            float alpha = timer.Normalized();
            // Squaring the progress eases the motion in. Halfway through the 0.5 s, alpha is 0.25,
            // so the object is a quarter of the way to the hole and at three quarters of its start
            // scale on x and y.
            alpha *= alpha;
            // The hole's current position is read on every tick, so the object follows the hole if
            // it moves.
            CachedObjectTransform.position = Vector3.Lerp(fromPos, CachedTransform.position, alpha);
            CachedObjectTransform.localRotation = Quaternion.Euler(0f, 0f, 360f * alpha);
            CachedObjectTransform.localScale = Vector3.Lerp(fromScale, ToScale, alpha);

            return timer.IsFinished;
        }
    }
}

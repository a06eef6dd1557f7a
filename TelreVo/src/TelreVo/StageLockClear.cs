/*
 * Throws a copy of a sprite along a spinning arc that ends either with an explosion effect or
 * quietly at the end of its path. Both factories add a pooled element and build a three-point
 * spline whose middle point is the midpoint of start and end, raised by height. Initialize lands
 * the sprite a random distance at or below its start height; InitializeFlyOffscreen aims at y
 * -1200 and sets the explode threshold to 2. FlyingTick advances t by deltaT per second, explodes
 * once t reaches explodeT and otherwise finishes when t reaches 1.
 */
namespace TelreVo
{
    using Game.Shared;
    using UnityEngine;

    public class StageLockClear : StageElement
    {
        public SpriteRenderer sprite;
        public Vector3 fromPos;
        public Vector3 toPos;
        private float maxHeight;
        private float explodeT;
        private float t;
        private float angle;
        private float angVel;

        private Spline.Path path;
        private float deltaT;

        public static StageLockClear Create(SpriteRenderer sprite, Vector3 from, float xRange, float height, float yMin, float angVel, float deltaT, float explodeT)
        {
            StageLockClear se = (StageLockClear)Stage.Current.AddElement(BlockPool.Instance.stageLockClear, from);
            se.Initialize(sprite, from, xRange, height, yMin, angVel, deltaT, explodeT);

            return se;
        }

        public static StageLockClear CreateFlyOffscreen(
                SpriteRenderer sprite, Vector3 from, float xRange,
                float height, float angVel, float deltaT)
        {
            StageLockClear se = (StageLockClear)Stage.Current.AddElement(BlockPool.Instance.stageLockClear, from);
            se.InitializeFlyOffscreen(sprite, from, xRange, height, angVel, deltaT);

            return se;
        }

        public void Initialize(SpriteRenderer sprite, Vector3 from, float xRange, float height, float yMin, float angVel, float deltaT, float explodeT)
        {
            // The given renderer is only read from. Its sprite and scale are copied onto this
            // element's own renderer, which is then parented at this element's origin.
            this.sprite.sprite = sprite.sprite;
            this.sprite.transform.parent = CachedTransform;
            this.sprite.transform.localPosition = Vector3.zero;
            this.sprite.transform.localScale = sprite.transform.localScale;

            CachedTransform.position = from;

            SimulationRandom random = Stage.Current.Rand;
            this.fromPos = from;
            this.fromPos.z = UIDepthDefinition.StageElements;

            this.toPos = this.fromPos;
            toPos.x += xRange;
            // The landing y is the start y plus a random value between yMin and 0. A negative yMin
            // lets the sprite land up to that far below its start.
            toPos.y += random.RangeFloat(yMin, 0.0f);
            toPos.z = UIDepthDefinition.StageElements;

            // For example, a flight from (0,0) to (100,-20) with height 50 gives a middle point of
            // (50,-10) + (0,50) = (50,40).
            Vector3 mid = 0.5f * (this.fromPos + this.toPos) + height * Vector3.up;

            this.path = new Spline.Path();
            path.path = new Vector3[] { this.fromPos, mid, this.toPos };

            t = 0.0f;
            this.deltaT = deltaT;
            this.explodeT = explodeT;

            // A RangeInt result of 0 gives -1 and a result of 1 gives +1, which picks the spin
            // direction.
            this.angVel = angVel * (random.RangeInt(0, 2) * 2 - 1);

            CachedTransform.position = this.fromPos;
        }

        public void InitializeFlyOffscreen(
                SpriteRenderer sprite, Vector3 from, float xRange, float height,
                float angVel, float deltaT)
        {
            this.sprite.sprite = sprite.sprite;
            this.sprite.transform.parent = CachedTransform;
            this.sprite.transform.localPosition = Vector3.zero;
            this.sprite.transform.localScale = sprite.transform.localScale;

            CachedTransform.position = from;

            SimulationRandom random = Stage.Current.Rand;
            this.fromPos = from;
            this.fromPos.z = UIDepthDefinition.StageElements;

            this.toPos = this.fromPos;
            toPos.x += xRange;
            // The end point goes to a fixed world y of -1200, whatever the start height.
            this.toPos.y = -1200;
            toPos.z = UIDepthDefinition.StageElements;

            Vector3 mid = 0.5f * (this.fromPos + this.toPos) + height * Vector3.up;

            this.path = new Spline.Path();
            path.path = new Vector3[] { this.fromPos, mid, this.toPos };

            t = 0.0f;
            this.deltaT = deltaT;
            // With explodeT 2 the flight normally ends at t = 1 without the explosion effect. To
            // trigger it, t would have to jump from below 1 to 2 within one tick; with deltaT 1,
            // that needs a frame longer than a second.
            this.explodeT = 2;

            this.angVel = angVel * (random.RangeInt(0, 2) * 2 - 1);

            CachedTransform.position = this.fromPos;
        }

        public override bool Tick(float dt)
        {
            return FlyingTick(dt);
        }

        private bool FlyingTick(float dt)
        {
            // t moves deltaT per second. For example, deltaT 2 covers the whole path in half a
            // second.
            t += deltaT * dt;
            // The explosion check runs first, so an explodeT below 1 cuts the flight short with an
            // effect at the current position.
            if (t >= explodeT)
            {
                Vector3 pos = CachedTransform.position;
                pos.z = UIDepthDefinition.StageElements;
                ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxLockBlockRemovedByPlayer, pos);
                return true;
            }

            CachedTransform.position = Spline.InterpConstantSpeed(path, t, EasingType.Linear, true, true); 

            angle += dt * angVel;
            // Spin builds up in degrees around z, at angVel degrees per second.
            CachedTransform.localRotation = Quaternion.Euler(0, 0, angle);

            return (t >= 1f) ? true : false;
        }
    }
}

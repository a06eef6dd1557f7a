/*
 * Moves a visual from a monster toward a board slot over a time set by distance and speed, then
 * calls back once it lands. The factories pack the visual, slot, speed, callback and an orient
 * flag into an array whose order matches how Initialize reads args 0 to 4. During the flight the
 * target slot is locked and its block is held in ToBlock; landing puts the block back before the
 * callback runs. CreateBlockArc switches the motion to a spinning parabolic arc after Initialize
 * has reset it to straight.
 */
namespace TelreVo
{
    using UnityEngine;

    public class StageMonsterProjectile : StageElement
    {
        public Vector3 from;
        public Vector3 to;
        public GameObject Visual { get; set; }
        public Slot ToSlot { get; set; }
        public Block ToBlock { get; set; }
        public Transform CachedVisualTransform { get; set; }
        public Block ReplacementBlock { get; set; }
        public float ArcHeight { get; set; }

        private System.Action<StageMonsterProjectile> HitCallback { get; set; }

        private Timer timer;

        enum Trajectory { Straight, Arc }
        private Trajectory trajectory;

        private float rotateAngle;
        /// <summary>
        /// Spin speed on the arc path in degrees per second: 1260 degrees is three and a half turns
        /// per second.
        /// </summary>
        private static float RotateSpeed = 1260.0f;

        public static StageMonsterProjectile Create(GameObject visual, Vector3 from, Slot toSlot, float speed, System.Action<StageMonsterProjectile> hitCallback)
        {
            StageMonsterProjectile se = (StageMonsterProjectile)Stage.Current.AddElement(BlockPool.Instance.stageMonsterProjectile, from, new object[] { visual, toSlot, speed, hitCallback, false });

            return se;
        }

        public static StageMonsterProjectile CreateOrientTowards(GameObject visual, Vector3 from, Slot toSlot, float speed, System.Action<StageMonsterProjectile> hitCallback)
        {
            StageMonsterProjectile se = (StageMonsterProjectile)Stage.Current.AddElement(BlockPool.Instance.stageMonsterProjectile, from, new object[] { visual, toSlot, speed, hitCallback, true });

            return se;
        }

        public static StageMonsterProjectile CreateBlockArc(Block replacementBlock, Vector3 from, Slot toSlot, float height, float speed, System.Action<StageMonsterProjectile> hitCallback)
        {
            StageMonsterProjectile projectile = (StageMonsterProjectile)Stage.Current.AddElement(
                BlockPool.Instance.stageMonsterProjectile,
                from,
                new object[] { replacementBlock.gameObject, toSlot, speed, hitCallback, false });
            // This call must come after AddElement, because Initialize sets the trajectory to
            // Straight.
            projectile.InitializeArcWithBlock(replacementBlock, height);

            return projectile;
        }

        public override void Initialize(params object[] args)
        {
            base.Initialize(args);

            trajectory = Trajectory.Straight;
            rotateAngle = 0;

            Visual = (GameObject)args[0];
            if (Visual != null)
            {
                CachedVisualTransform = Visual.transform;
            }

            from = transform.position;
            // Start and end share a depth one less than MonsterFace.
            from.z = UIDepthDefinition.MonsterFace - 1f;

            ToSlot = (Slot)args[1];
            to = this.ToSlot.Position;
            to.z = UIDepthDefinition.MonsterFace - 1f;

            float speed = (float)args[2];

            // Flight time is distance divided by speed. For example, 300 units at speed 600 gives
            // 0.5 seconds.
            float life = Vector3.Distance(from, to) / speed;
            timer.Set(life);

            HitCallback = (System.Action<StageMonsterProjectile>)args[3];
            bool orientTowardsTarget = (bool)args[4];
            if (orientTowardsTarget)
            {
                // Orientation turns the visual's up axis from the start toward the slot once. It
                // does not turn again during the flight.
                CachedVisualTransform.localRotation = Quaternion.LookRotation(Vector3.forward, to - from);
            }

            // The slot is locked and emptied for the flight. Tick restores both on landing.
            ToSlot.isLocked = true;
            ToBlock = ToSlot.block;
            ToSlot.block = null;
        }

        public void InitializeArcWithBlock(Block replacementBlock, float height)
        {
            ReplacementBlock = replacementBlock;
            ArcHeight = height;
            trajectory = Trajectory.Arc;
        }

        public override bool Tick(float dt)
        {
            timer.Update(dt);

            if (null != Visual)
            {
                switch (trajectory)
                {
                    case Trajectory.Straight:
                        CachedVisualTransform.position = Vector3.Lerp(from, to, timer.Normalized());
                        break;
                    case Trajectory.Arc:
                        UpdateArcTrajectory(dt);
                        break;
                    default:
                        break;
                }
            }

            if (timer.IsFinished)
            {
                if (null != Visual)
                {
                    // Landing snaps the visual to the slot's own position, including its z, and
                    // clears any arc spin.
                    CachedVisualTransform.position = this.ToSlot.Position;
                    if (trajectory == Trajectory.Arc)
                    {
                        CachedVisualTransform.localRotation = Quaternion.identity;
                    }
                }

                ToSlot.isLocked = false;
                ToSlot.block = ToBlock;

                // The callback runs after the original block is back in the slot.
                HitCallback(this);
                return true;
            }

            return false;
        }

        private void UpdateArcTrajectory(float dt)
        {
            rotateAngle += RotateSpeed * dt;

            var distAlongArc = timer.Normalized();
            // The lift follows the parabola 4h(d - d²): it is zero at both ends and equals h at d
            // = 0.5. With h = 100 and d = 0.25, the lift is 75.
            var height = this.ArcHeight * 4f * (-distAlongArc * distAlongArc + distAlongArc);
            var position = Vector3.Lerp(from, to, distAlongArc);
            position.y += height;
            CachedVisualTransform.position = position;
            CachedVisualTransform.localRotation = Quaternion.Euler(0, 0, rotateAngle);
        }
    }
}

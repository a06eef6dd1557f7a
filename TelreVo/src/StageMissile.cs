/*
 * Flies a missile sprite along a three-point spline from a launch point, through a point beyond
 * the last board row, to either a monster or a fixed position, speeding up each tick. Each Create
 * adds a pooled element through the stage and then runs the matching Initialize, which builds the
 * path and chooses how the flight ends. Tick advances the path parameter and, on arrival, either
 * hands the missile to a caller-supplied callback or detonates a circular blast on the board.
 * Detonate passes the hit slot and the detonation groups to InitializeBombVfx, which places the
 * explosion and glow effects.
 */
using TelreVo;
using TelreVo.Game.Shared;
using System;
using System.Collections.Generic;
using UnityEngine;

public class StageMissile : StageElement
{
    public SpriteRenderer missile;
    /// <summary>
    /// Spline control points. Index 2 is the end point, which Tick rewrites on every tick while a
    /// living target exists.
    /// </summary>
    private Spline.Path path;
    private StageMonster target;
    private int blastRadius;
    /// <summary>
    /// Path parameter from 0 (launch) to 1 (arrival). The speed field is its rate per second, not a
    /// speed in world units.
    /// </summary>
    private float t;
    private float speed;

    private Transform cachedTransform;

    private Action<StageMissile> onHit;
    private GameObject trail;
    /// <summary>
    /// Seconds that Tick waits before moving. Only the no-target Initialize leaves this unchanged,
    /// so that case first waits out whatever remains of it. Tick zeroes it once it has run out.
    /// </summary>
    private float delayLaunch = 0.6f;

    /// <summary>
    /// For missiles that hit a monster or explode where they are. onHit stays null, so arrival runs
    /// Detonate with the given radius.
    /// </summary>
    public static StageMissile Create(Vector3 from, StageMonster target, int blastRadius, Sprite missileSprite)
    {
        StageMissile se = (StageMissile)Stage.Current.AddElement(BlockPool.Instance.stageMissile, from, target, blastRadius, missileSprite);
        se.Initialize(from, target, blastRadius, missileSprite);

        return se;
    }

    /// <summary>
    /// For missiles aimed at a point with no blast. The Vector2 target becomes a Vector3 whose z
    /// Initialize overwrites, and arrival calls onHit instead of Detonate.
    /// </summary>
    public static StageMissile Create(Vector3 from, Vector2 targetPos, Sprite missileSprite, Action<StageMissile> onHit)
    {
        StageMissile se = (StageMissile)Stage.Current.AddElement(BlockPool.Instance.stageMissile, from);
        se.Initialize(from, targetPos, missileSprite, onHit);

        return se;
    }

    public void Initialize(Vector3 from, StageMonster target, int blastRadius, Sprite missileSprite)
    {
        cachedTransform = gameObject.transform;
        trail = null;

        base.Initialize(null);
        this.target = target;
        this.blastRadius = blastRadius;
        missile.sprite = missileSprite;
        this.onHit = null;

        // With no target, the path is the single launch point and t starts at 1. The first Tick
        // after the launch delay therefore arrives at once, and Detonate fires at the launch
        // position.
        if (null == target)
        {
            this.t = 1.0f;
            this.speed = 0;

            path = new Spline.Path();
            path.path = new Vector3[] { from };
        }
        else
        {
            t = 0;
            speed = 1f;

            // All control points share the UFO depth, so the spline never moves in z.
            from.z = UIDepthDefinition.UFO;
            Vector3 to = target.Position;
            to.z = UIDepthDefinition.UFO;

            // The middle control point is built from hc.q and the row one past HexUtils.MaxRows.
            // This bends the flight through a point beyond the last row before it turns toward the
            // target.
            Vector3 mid = HexUtils.HexToWorld(hc.q, HexUtils.MaxRows + 1);
            mid.z = UIDepthDefinition.UFO;

            path = new Spline.Path();
            path.path = new Vector3[] { from, mid, to };

            // Both effects sit 0.1 below the launch point in z. The tail is parented to this
            // missile's transform, so it follows the flight until Detonate releases it.
            Vector3 missileTailPos = from;
            missileTailPos.z -= .1f;

            trail = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxMissileTail, missileTailPos, cachedTransform);
            ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxMissileLaunch, missileTailPos);
            // Targeted missiles start moving on their first Tick.
            delayLaunch = 0;
        }

        AudioUtils.FireCustomEvent("StageHomingMissile");
    }

    public void Initialize(Vector3 from, Vector3 targetPos, Sprite missileSprite, Action<StageMissile> onHit)
    {
        trail = null;
        cachedTransform = gameObject.transform;
        base.Initialize(null);
        this.target = null;
        this.blastRadius = 0;
        missile.sprite = missileSprite;
        this.onHit = onHit;
        this.delayLaunch = 0;

        t = 0;
        speed = 1f;

        from.z = UIDepthDefinition.UFO;
        Vector3 to = targetPos;
        to.z = UIDepthDefinition.UFO;

        Vector3 mid = HexUtils.HexToWorld(hc.q, HexUtils.MaxRows + 1);
        mid.z = UIDepthDefinition.UFO;

        path = new Spline.Path();
        path.path = new Vector3[] { from, mid, to };

        AudioUtils.FireCustomEvent("StageHomingMissile");
    }

    public override bool Tick(float dt)
    {
        delayLaunch -= dt;
        if (delayLaunch > 0)
        {
            return false;
        }
        delayLaunch = 0;
        // Homing: while the target lives, the end point follows its current position. Once the
        // target dies, the last copied position is kept.
        if (null != target && !target.IsDead)
        {
            path.path[2] = target.Position;
            path.path[2].z = UIDepthDefinition.UFO;
        }

        Vector3 pos = cachedTransform.position;
        // Speed grows by 0.6 per second before t advances. Starting at speed 1, t reaches 1 after
        // roughly 0.8 seconds, because τ + 0.3τ² = 1 gives τ ≈ 0.8.
        speed += 0.6f * dt;
        this.t += speed * dt;
        // Arrival snaps the missile to the path end instead of overshooting, and returning true
        // reports that the missile is finished.
        if (t >= 1.0f)
        {
            cachedTransform.position = Spline.InterpConstantSpeed(path, 1.0f, EasingType.Linear);
            // Points the sprite's up axis along the step just taken, measured from the position
            // before this tick.
            cachedTransform.rotation = Quaternion.LookRotation(Vector3.forward, (cachedTransform.position - pos).normalized);

            // Point-targeted missiles leave the outcome to the callback. All others blast the
            // board.
            if (null != onHit)
            {
                onHit.Invoke(this);
            }
            else
            {
                Detonate();
            }

            return true;
        }

        cachedTransform.position = Spline.InterpConstantSpeed(path, t, EasingType.Linear);
        cachedTransform.rotation = Quaternion.LookRotation(Vector3.forward, (cachedTransform.position - pos).normalized);

        return false;
    }

    private void Detonate()
    {
        // The blast is centred on the hex under the missile's current position. A position with no
        // slot ends Detonate with no blast.
        HexCoord hc = HexUtils.WorldToHex(cachedTransform.position);

        Board board = Stage.Current.Board;
        Slot slot = board.GetSlot(hc);

        if (null == slot)
        {
            return;
        }

        BombDetonator detonator = new BombDetonator();

        // The centre slot is flagged to be ignored when it holds no block or is locked.
        detonator.IgnoreCenterSlot = null == slot.block || slot.isLocked;

        detonator.radius = this.blastRadius;
        detonator.pattern = BlockDetonator.Pattern.Circle;

        List<Group> groups = detonator.Detonate(slot, 0.0f);
		
        AudioUtils.FireCustomEvent("BombBuildup");
        
        BoardVfx.Instance.cameraShake.Shake(10, .5f);
        
        // Only targeted missiles spawn a trail, and their onHit is null, so they reach this
        // release unless the blast hex had no slot.
        ObjectPool.Instance.ReleaseObject(this.trail);
        this.trail = null;

        InitializeBombVfx(slot, groups);
    }

    private void InitializeBombVfx(Slot centerSlot, List<Group> groups)
    {
        // No groups means nothing was hit, so no explosion effect is shown.
        if (null == groups || groups.Count == 0)
        {
            return;
        }

        Transform bomb = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombSplode, centerSlot.Position).transform;
        // Explosion scale grows by 0.75 for each radius step above 1. Radius 1 gives scale 1, and
        // radius 3 gives 1 + 2 × 0.75 = 2.5.
        bomb.localScale = Vector3.one * (1 + (this.blastRadius - 1) * 0.75f);

        for (int i = 0; i < groups.Count; ++i)
        {
            Group group = groups[i];

            if (null == group || null == group.blocks || group.blocks.Count == 0)
            {
                continue;
            }

            List<BlockInfo> blocks = group.blocks;
            for (int j = 0; j < blocks.Count; ++j)
            {
                BlockInfo binfo = blocks[j];

                if (null == binfo || null == binfo.block)
                {
                    continue;
                }

                Block block = binfo.block;
                // Each hit block gets a glow offset to the BombGlow depth and parented to its
                // sprite, so the glow moves with the block; the block also starts shaking.
                block.BombGlow = ObjectPool.Instance.SpawnObject(
                        BoardVfx.Instance.bombGlow,
                        block.Position + Vector3.forward * UIDepthDefinition.BombGlow);
                block.BombGlow.transform.parent = block.sprite.transform;
                block.EnableShake(true, 5, -1);
            }
        }
    }
}

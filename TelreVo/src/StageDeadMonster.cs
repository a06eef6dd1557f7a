/*
 * Animates a defeated monster's remains after death, then reports itself finished so it can be
 * removed. Initialize copies the monster's face, scale and position, picks a random upward launch
 * velocity, spawns the coin reward and records any elemental death. Tick then takes one of three
 * paths. Bosses run a Hit, Shake, Explode sequence driven by bossTimer; a lightning death adds
 * periodic hit flashes; every other death simply arcs under doubled gravity until it leaves the
 * screen. The boss path keeps the explosion effect in vfx so ShakeBoss moves it together with the
 * sprite.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Game.Shared;
using System;

public class StageDeadMonster : StageElement
{
    public SpriteRenderer sprite;
    public ParticleSystem particleFace;
    public GameObject particles;

    private StageMonster Monster;
    private Transform cacheTransform;
    private float t;
    /// <summary>
    /// In the fall, x and y move the remains, while z is reused as the per-second growth of the x
    /// and y scale.
    /// </summary>
    private Vector3 velocity;
    /// <summary>
    /// Scratch vector used for scale writes.
    /// </summary>
    private Vector3 setter;
    private float lightningTimer;
    private eElementTypeId deathByElement;

    private Timer bossTimer;
    private Vector3 bossFromPos;
    private Vector3 bossToPos;
    private GameObject vfx;
    private BossState bossState;

    public void Initialize(int coinReward, StageMonster monster)
    {
        base.Initialize();

        Monster = monster;

        t = 2.0f;

        //if we have a particle system for the face, set it up
        if (particleFace)
        {
            particleFace.renderer.material.mainTexture = monster.face.sprite.texture;
        }

        //if we have a face sprite, then update it
        if (sprite)
        {
            sprite.sprite = Monster.face.sprite;
            sprite.material = BoardVfx.Instance.stageMonsterMat;
        }

        cacheTransform = transform;
        cacheTransform.localPosition = Vector3.zero;

        var position = monster.Position;
        position.z = UIDepthDefinition.DeadMonster;
        cacheTransform.position = position;
        cacheTransform.localScale = Monster.transform.localScale;

        // The int overload of Random.Range excludes its upper bound, so horizontal drift falls in
        // [-100, 99] and upward speed in [450, 699]. The z value of 3 grows the scale by 3 per
        // second at first.
        velocity = new Vector3(
                    UnityEngine.Random.Range(-100, 100),
                    UnityEngine.Random.Range(450, 700),
                    3.0f
            );

        // This keeps the remains alive past the end of the stage and turns off the automatic
        // removal that the base Initialize enables.
        this.PersistOnStageDone = true;
        this.AutoRemoveByTick = false;

        deathByElement = eElementTypeId.NULL;

        if (particleSystem != null)
        {
            particleSystem.Play();
        }

        // Only an elemental kill records an element, and ETY_LIGHT later selects the lightning
        // tick.
        if (monster.diedFromElementalAttack)
        {
            deathByElement = monster.weakAgainstElement;
        }

        if (coinReward > 0)
        {
            AddCoins(coinReward);
        }

        // Bosses skip the launch. They reset to DefaultScale with particles off and fly from the
        // monster's position to the origin, at dead-monster depth, over one second.
        if (monster.isBoss)
        {
            bossTimer.Set(1f);
            bossState = BossState.Hit;
            particles.SetActive(false);
            sprite.transform.localScale = Vector3.one;
            cacheTransform.localScale = new Vector3(StageMonster.DefaultScale, StageMonster.DefaultScale, 1f);
            bossFromPos = Monster.Position;
            bossToPos = Vector3.zero;
            bossToPos.z = UIDepthDefinition.DeadMonster;
        }
    }

    private void InitializeElementFace(eElementTypeId weakAgainstElement)
    {
        switch (weakAgainstElement)
        {
            case eElementTypeId.ETY_FIRE:
                sprite.material = BoardVfx.Instance.stageMonsterMatFire;
                break;

            case eElementTypeId.ETY_TREE:
                sprite.material = BoardVfx.Instance.stageMonsterMatTree;
                break;
        }
    }

    public void AddCoins(int coinDelta)
    {
        Vector3 pos = transform.position;
        pos.z = UIDepthDefinition.DeadMonsterCoins;
        UIFlyingCoin.CreateCoins(pos, coinDelta, true);
    }

    public override bool Tick(float dt)
    {
        // Bosses are checked first, so they never take the lightning path.
        if (Monster.isBoss)
        {
            return TickBoss(dt);
        }

        if (deathByElement == eElementTypeId.ETY_LIGHT)
        {
            return TickLightning(dt);
        }
        else
        {
            return TickNormal(dt);
        }
    }

    private bool TickLightning(float dt)
    {
        // A light hit effect spawns each time the countdown runs out, and the countdown then
        // rearms for one second. Movement itself is the same as in TickNormal.
        lightningTimer -= dt;
        if (lightningTimer <= 0f)
        {
            lightningTimer = 1f;
            ObjectPool.Instance.SpawnObject(BoardVfx.Instance.monsterHitLight.gameObject, transform.position - Vector3.forward * 10f);
        }

        return TickNormal(dt);
    }

    private bool TickNormal(float dt)
    {
        t -= dt;

        //update position
        var position = cacheTransform.position + (velocity * dt);
        // Depth is pinned, so the moving remains stay at dead-monster depth.
        position.z = UIDepthDefinition.DeadMonster;
        cacheTransform.position = position;

        //update rotation
        cacheTransform.localEulerAngles += Vector3.forward * velocity.x * 2f * dt;
        
        //update scale
        setter = cacheTransform.localScale;
        // Scale grows by velocity.z per second, and because velocity also decays, the growth slows
        // over time.
        setter.x += velocity.z * dt;
        setter.y += velocity.z * dt;
        cacheTransform.localScale = setter;

        //update velocity
        velocity *= 0.99f;
        // Damping is applied once per tick rather than per second, so its strength depends on how
        // many ticks run. Gravity is scaled by dt and doubled.
        velocity += Physics.gravity * 2f * dt;

        //despawn if we fall off the screen
        var pos = cacheTransform.position;
        // With a sprite, the tested point is pulled 30% toward the origin, so the remains must
        // travel farther before they count as off screen. For example, at x = 1000 the check uses
        // 700.
        if (sprite) pos *= 0.7f;

        // Returns true, ending the element, once the tested point leaves the view of the 2D HUD
        // camera.
        return (!GameUtils.IsInViewport(Hud.Instance.camera2d, pos));
    }

    private bool TickBoss(float dt)
    {
        switch (bossState)
        {
            case BossState.Hit:
                TickBossHit(dt);
                break;
            case BossState.Shake:
                TickBossShake(dt);
                break;
            case BossState.Explode:
                return TickBossExplode(dt);
            default:
                break;
        }
        // Hit and Shake never finish, so only Explode can return true.
        return false;
    }

    private void TickBossHit(float dt)
    {
        bossTimer.Update(dt);

        if (bossTimer.IsFinished)
        {
            // Snaps to the exact end pose so the shake starts at the origin, at DefaultScale and
            // with no spin.
            bossTimer.Set(0.5f);
            bossState = BossState.Shake;
            cacheTransform.position = bossToPos;
            setter.Set(StageMonster.DefaultScale, StageMonster.DefaultScale, 1f);
            cacheTransform.localScale = setter;
            cacheTransform.localRotation = Quaternion.identity;
            AudioUtils.FireCustomEvent("BossDeathTitanOak");

            return;
        }

        // Alpha follows the timer's normalized progress, and the position eases in with alpha
        // squared. The scale factor 2.5(alpha² − alpha) + 1 dips from 1 to 0.375 at alpha 0.5 and
        // returns to 1, while the body spins one full turn.
        var alpha = bossTimer.Normalized();
        cacheTransform.position = Vector3.Lerp(bossFromPos, bossToPos, alpha * alpha);
        var scale = StageMonster.DefaultScale * (2.5f * (alpha * alpha - alpha) + 1f);
        setter.Set(scale, scale, 1f);
        cacheTransform.localScale = setter;
        cacheTransform.localRotation = Quaternion.Euler(0f, 0f, 360f * alpha);
    }

    private void TickBossShake(float dt)
    {
        bossTimer.Update(dt);

        if (bossTimer.IsFinished)
        {
            // The explosion lasts 8 seconds and its effect spawns one unit lower in z than the
            // boss. The zero-range call recenters the sprite and effect.
            bossTimer.Set(8f);
            bossState = BossState.Explode;
            var position = bossToPos;
            position.z--;
            vfx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxBossDeathExplode, position);
            vfx.transform.localScale = Vector3.one;
            ShakeBoss(dt, 0f);
            return;
        }

        var alpha = bossTimer.Normalized();
        // The shake amplitude falls linearly from 80 to 0 over the half second.
        ShakeBoss(dt, 80f * (1f - alpha));
    }

    private bool TickBossExplode(float dt)
    {
        bossTimer.Update(dt);

        var alpha = bossTimer.Normalized();
        // The shake now builds with alpha squared, up to 50.
        ShakeBoss(dt, 50f * alpha * alpha);

        // The remains stay visible until 7.16 seconds. After that the object is hidden, and the
        // element finishes when the 8-second timer completes.
        if (bossTimer.CurrentTime < 7.16f)
        {
            return false;
        }

        if (gameObject.activeSelf)
        {
            gameObject.SetActive(false);
        }

        return bossTimer.IsFinished;
    }

    private void ShakeBoss(float dt, float shakeRange)
    {
        // A zero or negative range recenters the sprite and effect instead of shaking them.
        if (shakeRange <= 0f)
        {
            sprite.transform.localPosition = Vector3.zero;
            
            if (vfx != null)
            {
                vfx.transform.localPosition = sprite.transform.localPosition;    
            }

            return;
        }

        // The offset comes from the stage's random source and is a point in a square of half-width
        // shakeRange. The sprite and the effect share the same offset.
        var rand = Stage.Current.Rand;
        var position = new Vector3();
        position.x = rand.RangeFloat(-shakeRange, shakeRange);
        position.y = rand.RangeFloat(-shakeRange, shakeRange);
        position.z = 0f;
        sprite.transform.localPosition = position;

        if (vfx != null)
        {
            vfx.transform.localPosition = position;
        }
    }

    public override bool IsDeadMonster()
    {
        return true;
    }

    private enum BossState
    {
        Hit = 0,
        Shake = 1,
        Explode = 2,
    }
}

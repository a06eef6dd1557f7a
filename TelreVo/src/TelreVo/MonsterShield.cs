/*
 * Wraps a pooled shield effect attached to a monster. Create spawns it at scale 0 and subscribes
 * to missed-attack events, and Destroy releases the object and unsubscribes. Each Tick first
 * applies idle and impact wobble to the scale, then animates the shield up or down toward the
 * state set by Enable. Rising takes 0.1 s, moves the shield from 50 units below to its rest point,
 * and ends with an impact wobble. A missed attack on its own monster also triggers an impact
 * wobble.
 */
using UnityEngine;

namespace TelreVo {
    public class MonsterShield
    {
        private const float AnimDuration = 0.1f;
        /// <summary>
        /// Local position at scale 0; UpdateShieldUpDown lerps from here to zero.
        /// </summary>
        private static Vector3 ShieldDownPosition = new Vector3(0f, -50f, 0f);

        public float ShieldDefaultScale { get; set; }

        /// <summary> wobble 할 건데, x y z에 넣을거 다르게 할 수 있지만 일단 x만 쓸거임 </summary>
        private Vector3 scaleVec;
        private float idleWobbleSpeed;
        private float idleWobbleScale;
        private float impactWobbleScale;

        private GameObject vfx;
        private Transform cachedTransform;

        public float Scale
        {
            get { return scaleVec.x; }
            // Writes a uniform scale. UpdateWobble then overwrites localScale with the wobbled
            // vector, and scaleVec keeps the base value.
            set { scaleVec.x = scaleVec.y = scaleVec.z = value; cachedTransform.localScale = scaleVec; }
        }
        public Vector3 Position
        {
            get { return cachedTransform.position; }
            set { cachedTransform.position = value; }
        }
        public Vector3 LocalPosition
        {
            get { return cachedTransform.localPosition; }
            set { cachedTransform.localPosition = value; }
        }
        public Transform Parent
        {
            get { return cachedTransform.parent; }
            set { cachedTransform.parent = value; }
        }

        /// <summary>
        /// Idle wobble phase in radians, wrapped below 2π.
        /// </summary>
        private float idleWobleAng;
        private Timer impactWobbleTimer;

        public StageMonster Monster { get; private set; }

        public bool EnableMissWobble { get; set; }

        /// <summary> 얘는 시작 시점이랑 끝 시점에 스케일이 점차 변해서 나타나거나 사라짐 </summary>
        public bool EnableUpDownAnimation { get; set; }

        /// <summary>
        /// Seconds into the up/down animation, clamped to [0, AnimDuration].
        /// </summary>
        private float timer;
        private bool isEnabled;

        public static MonsterShield Create(StageMonster monster, float scale, float idleWobbleScale, float idleWobbleSpeed, Transform parent)
        {
            MonsterShield inst = new MonsterShield();
            inst.vfx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxShield, Vector3.zero, parent, null);
            inst.cachedTransform = inst.vfx.transform;
            Vector3 pos = inst.cachedTransform.localPosition;
            pos.z = 0f;
            inst.cachedTransform.localPosition = pos;

            inst.EnableUpDownAnimation = true;

            inst.ShieldDefaultScale = scale;

            inst.LocalPosition = Vector3.zero;
            // Starts hidden and disabled; nothing shows until Enable(true) and subsequent Ticks.
            inst.Scale = 0f;

            inst.idleWobbleSpeed = idleWobbleSpeed;
            inst.idleWobbleScale = idleWobbleScale;
            inst.impactWobbleScale = 1f;

            inst.Monster = monster;
            inst.EnableMissWobble = true;
            inst.isEnabled = false;

            // Removing first keeps the handler from being registered twice on the shared event.
            Stage.Current.Logic.MonsterMissedAttackEvent -= inst.OnMonsterMissedAttack;
            Stage.Current.Logic.MonsterMissedAttackEvent += inst.OnMonsterMissedAttack;
            return inst;
        }

        public void Destroy()
        {
            // The null guard lets a second call skip the release.
            if(vfx != null)
            {
                ObjectPool.Instance.ReleaseObject(vfx);
                vfx = null;
            }

            Stage.Current.Logic.MonsterMissedAttackEvent -= OnMonsterMissedAttack;
        }

        public void SetVisible(bool visible)
        {
            if(vfx != null)
            {
                // Calls SetActive only when visibility actually changes.
                if(vfx.activeSelf == visible)
                {
                    return;
                }

                vfx.SetActive(visible);
            }
        }

        public void Tick(float dt)
        {
            UpdateWobble(dt);
            UpdateShieldUpDown(dt);
        }

        public void Enable(bool enable)
        {
            // Only sets the target; UpdateShieldUpDown moves the scale toward it on later Ticks.
            isEnabled = enable;
        }

        public void SetImpactWobble(float scale, float minDuration, float maxDuration, bool activationAudio = true)
        {
            impactWobbleScale = scale;
            // The duration is drawn at random between the two bounds.
            impactWobbleTimer.Set(Stage.Current.Rand.RangeFloat(minDuration, maxDuration));

            if (activationAudio)
                AudioUtils.FireCustomEvent("CriticalAttackLightLoop");
        }

        private void UpdateWobble(float dt)
        {
            // While up/down animation is on, wobble waits until the shield is at full scale.
            if(EnableUpDownAnimation && Scale != ShieldDefaultScale)
            {
                return;
            }

            impactWobbleTimer.Update(dt);

            idleWobleAng += dt * idleWobbleSpeed;
            if(idleWobleAng > Mathf.PI * 2f)
                idleWobleAng -= Mathf.PI * 2f;

            float normalizedImpactTimer = impactWobbleTimer.Normalized();
            // With n the timer's Normalized value, the impact term is the sine wave times (1−n)
            // times impactWobbleScale, so it vanishes when n reaches 1.
            float impost = 0.5f * Mathf.Sin((60f - 20f * normalizedImpactTimer) * normalizedImpactTimer + 30f) + 0.5f;
            impost = impost * (1f - normalizedImpactTimer) * impactWobbleScale;

            float wobbleScaleX = (0.5f * Mathf.Sin(idleWobleAng) + 0.5f) * idleWobbleScale + impost;
            float wobbleScaleY = (0.5f * Mathf.Cos(idleWobleAng) + 0.5f) * idleWobbleScale + impost;
            Vector3 vecImp = scaleVec + new Vector3(wobbleScaleX, wobbleScaleY, wobbleScaleX);

            // A zero Scale gives zero localScale, so wobble never makes a lowered shield visible.
            cachedTransform.localScale = Scale != 0f ? vecImp : Vector3.zero;
        }

        private void UpdateShieldUpDown(float dt)
        {
            // Nothing to do when the animation is off, or when the shield already matches its
            // target (full when enabled, zero when disabled).
            if(false == EnableUpDownAnimation || (isEnabled && Scale == ShieldDefaultScale) || (isEnabled == false && Scale == 0f))
            {
                return;
            }

            float mod = isEnabled ? 1f : -1f;
            // Example: with dt 0.05 while enabled, t becomes 0.5, so the scale is half the default
            // and local y is −25.
            timer = Mathf.Clamp(timer + mod * dt, 0f, AnimDuration);
            float t = timer / AnimDuration;

            // Fires once per rise: on the next Tick Scale equals the default and the method
            // returns early.
            if(t >= 1f && Scale != ShieldDefaultScale)
            {
                SetImpactWobble(0.15f, 0.6f, 0.7f);
            }

            Scale = Mathf.Lerp(0f, ShieldDefaultScale, t);
            LocalPosition = Vector3.Lerp(ShieldDownPosition, Vector3.zero, t);
        }

        private void OnMonsterMissedAttack(StageMonster monster, StageCharacter attacker, float damage, DamageMetadata meta)
        { 
            // Ignored when miss wobble is off, the shield is at zero scale, or the event concerns
            // another monster.
            if(false == EnableMissWobble || Scale == 0f || Monster != monster)
            { 
                return;
            }

            SetImpactWobble(0.15f, 0.5f, 1f);
        }
    }
}

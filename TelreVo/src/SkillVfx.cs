/*
 * Plays a pooled skill effect in two phases driven by Update. First the sprite glides from its
 * start local position and scale to the origin at unit scale over 0.25 s. It then hides and the
 * particle plays for 0.4 s, after which the transform is reset and the object goes back to
 * ObjectPool. Initialize with a parent also copies its sprite and rotates the sub-particle colours
 * from the prepared element's hue to the parent's.
 */
using UnityEngine;

using TelreVo;
using TelreVo.Game.Shared;

public class SkillVfx : MonoBehaviour {
    private const float TravelDuration = 0.25f;
    private const float ParticleDuration = 0.4f;

    public SpriteRenderer face;
    public ParticleSystem vfxParticle;
    public ParticleSystem[] vfxSubParticles;

    /// <summary>
    /// Element whose hue the sub-particle colours currently carry, so pooled reuse only shifts
    /// again when the element changes.
    /// </summary>
    public eElementTypeId particleElementPrepared;

    private Vector3 startPosition;
    private Vector3 startScale;

    private float timer;

    enum State
    {
        sprite,
        particle,
    }

    private State state;

    public void Initialize(StageCharacter parent)
    {
        face.sprite = parent.face.sprite;
        face.gameObject.SetActive(true);

        startPosition = face.transform.localPosition;
        startScale = face.transform.localScale;

        state = State.sprite;

        // hue/color shift the particle
        if (particleElementPrepared != parent.ElementType)
        {
            Color baseColor = GameConfig.Instance.GetElementColor(particleElementPrepared);
            Color hueColor = GameConfig.Instance.GetElementColor(parent.ElementType);
            float hueShift = FindHue(hueColor) - FindHue(baseColor);
            HueShift(hueShift);
            particleElementPrepared = parent.ElementType;
        }
    }

    public void Initialize()
    {
        face.gameObject.SetActive(true);

        startPosition = face.transform.localPosition;
        startScale = face.transform.localScale;

        state = State.sprite;
    }

    /// <summary>
    /// Hue angle in radians: red (1,0,0) gives atan2(0, 2) = 0, green (0,1,0) gives atan2(√3, −1) =
    /// 2π/3.
    /// </summary>
    float FindHue(Color c)
    {
        return Mathf.Atan2(Mathf.Sqrt(3) * (c.g - c.b), 2 * c.r - c.g - c.b);
    }

    void HueShift(float delta)
    {
        for (int i = 0; i < vfxSubParticles.Length; i++)
        {
            Color c = vfxSubParticles[i].startColor;
            vfxSubParticles[i].startColor = ApplyRodriguesRotation(c, delta);
        }
    }

    /// <summary>
    /// Rotates the RGB vector about the grey axis (1,1,1)/√3, which keeps r+g+b fixed and turns the
    /// hue by angle; alpha is left as it was.
    /// </summary>
    private Color ApplyRodriguesRotation(Color current, float angle)
    {
        Vector3 componentVector = Vector3.zero;
        for (int i = 0; i < 3; i++)
        {
            componentVector[i] = current[i];
        }

        Vector3 k = Vector3.one.normalized;
        float cos = Mathf.Cos(angle);
        float sin = Mathf.Sin(angle);
        Vector3 vHue = componentVector * cos + Vector3.Cross(k, componentVector) * sin +
                       k * Vector3.Dot(k, componentVector) * (1 - cos);

        for (int i = 0; i < 3; i++)
        {
            current[i] = vHue[i];
        }

        return current;
    }

    void Update()
    {
        switch (state)
        {
            case State.sprite:
                TickSprite(Time.deltaTime);
                break;
            case State.particle:
                TickParticle(Time.deltaTime);
                break;
        }
    }


    private void TickSprite(float dt)
    {
        timer += Time.deltaTime;
        face.transform.localPosition = Vector3.Slerp(startPosition, Vector3.zero, timer/TravelDuration);
        face.transform.localScale = Vector3.Slerp(startScale, Vector3.one, timer/TravelDuration);
        if(timer >= TravelDuration)
        {
            vfxParticle.gameObject.SetActive(true);
            vfxParticle.Play(true);

            state = State.particle;
            // The timer is zeroed at the end of each phase, which is what starts the next pooled
            // use at zero; Initialize does not reset it.
            timer = 0;

            face.gameObject.SetActive(false);
        }
    }

    private void TickParticle(float dt)
    {
        timer += Time.deltaTime;
        if (timer >= ParticleDuration)
        {
            vfxParticle.gameObject.SetActive(false);
            timer = 0;
            face.transform.localPosition = startPosition;
            face.transform.localScale = startScale;

            ObjectPool.Instance.ReleaseObject(this.gameObject);
        }
    }
}

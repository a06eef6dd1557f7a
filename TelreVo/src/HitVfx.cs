/*
 * Drives a pooled hit effect that sits on a StageCharacter's face. Initialize copies the parent's
 * face sprite and colour, swaps in an element material, starts particles and may hide the parent's
 * face behind a textured particle face. The owner calls Tick each frame to jitter the particle
 * face, count down the lifetime, fade the distortion value, blend the face colour and copy the
 * parent's position, rotation and scale. Tick returns false once it has handed the object back to
 * ObjectPool, and OnDisable shows the parent's face again and restores the default material.
 */
using System;

using TelreVo;
using TelreVo.Game.Shared;

using UnityEngine;

[ExecuteInEditMode]
public class HitVfx : MonoBehaviour
{
    public SpriteRenderer face;
    public ParticleSystemRenderer particleFace;
    public ParticleSystem cacheParticleSystem;
    public bool followRotation;
    public bool followScale;
    /// <summary>
    /// Scratch vector shared by the particle jitter, the follow position in Tick and the reset in
    /// OnDisable.
    /// </summary>
    private Vector3 pos, setter;
    private StageCharacter followParent;
    public float timeToLive;
    public float timeToShowFace;
    private float liveTimer, timeToShowFaceTimer;
    public bool faceColorOverTime;
    public Color faceColorStart,faceColorEnd;
    public float faceColorDuration;
    private float faceColorTimer;
    // touch-up effect
    public float fireDuration;
    /// <summary>
    /// Overwritten by ElementSpecificInitialize with timeToLive minus fireDuration whenever face is
    /// set, so the inspector value only matters without a face.
    /// </summary>
    public float fireFadeTime;
    private float fireTimer;
    private int firePropId;

    public eElementTypeId elementId { get; private set; }

    /// <summary>
    /// Swaps in the element's board material and sets DistortionAmount to 1; elements not listed
    /// here get no change at all.
    /// </summary>
    public static void SetElementHitMaterial(SpriteRenderer face, eElementTypeId element)
    {
        int prop = Shader.PropertyToID("DistortionAmount");
        switch (element)
        {
            case eElementTypeId.ETY_FIRE:
                face.material = BoardVfx.Instance.stageMonsterMatFire;
                face.material.SetFloat(prop, 1f);
                break;
            case eElementTypeId.ETY_WATER:
                face.material = BoardVfx.Instance.stageMonsterMatWater;
                face.material.SetFloat(prop, 1f);
                break;
            case eElementTypeId.ETY_DARK:
                face.material = BoardVfx.Instance.stageMonsterMatDark;
                face.material.SetFloat(prop, 1f);
                break;
            case eElementTypeId.ETY_TREE:
                face.material = BoardVfx.Instance.stageMonsterMatTree;
                face.material.SetFloat(prop, 1f);
                break;
            case eElementTypeId.ETY_LIGHT:
                face.material = BoardVfx.Instance.stageMonsterMatLight;
                face.material.SetFloat(prop, 1f);
                break;
        }
    }

    /// <summary>
    /// Only fire animates: time wraps back to 0 at 1 second and DistortionAmount follows
    /// sin(π·time), so 0.25 gives about 0.71 and 0.5 gives 1, then it falls back toward 0.
    /// </summary>
    public static void UpdateElementalHitMaterial(SpriteRenderer face, StageCharacter character, eElementTypeId element, ref float time, float dt)
    {
        switch (element)
        {
            case eElementTypeId.ETY_FIRE:
                time += dt;
                time = time >= 1f ? 0 : time;
                int prop = Shader.PropertyToID("DistortionAmount");
                face.material.SetFloat(prop, Mathf.Clamp01(Mathf.Sin(Mathf.PI * time)));
                break;
        }
    }
    
    /// <summary>
    /// Puts the default stage material back for the five element types; any other element leaves
    /// the material alone.
    /// </summary>
    public static void RestoreElementHitMaterial(SpriteRenderer face, eElementTypeId element)
    {
        switch (element)
        {
            case eElementTypeId.ETY_FIRE:
            case eElementTypeId.ETY_TREE:
            case eElementTypeId.ETY_WATER:
            case eElementTypeId.ETY_DARK:
            case eElementTypeId.ETY_LIGHT:
                face.material = BoardVfx.Instance.stageMonsterMat;
                break;
        }
    }

    public void Initialize(Texture2D tex, StageCharacter parent, SpriteRenderer parentFace, eElementTypeId element)
    {
        elementId = element;
        if (parentFace != null)
        {
            face = parentFace;
            face.gameObject.SetActive(true);
            face.sprite = parent.face.sprite;
            face.color = parent.face.color;
        }

        followParent = parent;
        liveTimer = 0;
        // Counts down in Tick before the parent's face is reactivated; Initialize hides that face
        // further down when a particle face texture is given.
        timeToShowFaceTimer = timeToShowFace;
        faceColorTimer = 0;
        // init our options..
        if (followRotation)
            transform.rotation = followParent.face.transform.rotation;

        if (followScale)
        {
            setter = followParent.face.transform.lossyScale;
            setter.z = 1;
            transform.localScale = setter;
        }

        if (cacheParticleSystem != null)
            cacheParticleSystem.Play(true);

        ElementSpecificInitialize();

        if (particleFace != null && tex != null)
        {
            particleFace.gameObject.SetActive(true);
            particleFace.material.mainTexture = tex;

            // The textured particle face replaces the character's sprite until timeToShowFace runs
            // out or the effect is disabled.
            parent.face.gameObject.SetActive(false);
        }
    }

    void ElementSpecificInitialize()
    {
        // Setup particles.
        if (particleFace != null)
        {
            switch (elementId)
            {
                case eElementTypeId.ETY_TREE:
                case eElementTypeId.ETY_WATER:
                case eElementTypeId.ETY_DARK:
                case eElementTypeId.ETY_LIGHT:
                    pos = particleFace.transform.localPosition;
                    break;
            }
        }

        if (face != null)
        {
            SetElementHitMaterial(face, elementId);
            // material effect: inner flow after touch-up
            firePropId = Shader.PropertyToID("DistortionAmount");
            fireTimer = 0;
            // The fade takes whatever lifetime is left after the full-strength phase: timeToLive 1
            // and fireDuration 0.4 give a 0.6 second fade.
            fireFadeTime = timeToLive - fireDuration;
        }
    }

    public bool Tick(float dt)
    {
        if (particleFace != null)
        {
            // Light, dark, water and tree effects get a new random offset of up to 8 units on x
            // and y every frame.
            if (elementId == eElementTypeId.ETY_LIGHT || elementId == eElementTypeId.ETY_DARK || elementId == eElementTypeId.ETY_WATER || elementId == eElementTypeId.ETY_TREE)
            {
                pos.x = UnityEngine.Random.Range(-8f, 8f);
                pos.y = UnityEngine.Random.Range(-8f, 8f);
                pos.z = 0;
                particleFace.transform.localPosition = pos;
            }
        }

        // With timeToLive at or below zero, or after CancelTimeToLive, this check never passes and
        // Tick releases the effect only when the parent is collected.
        if (liveTimer < timeToLive)
        {
            liveTimer += dt;
            if (liveTimer >= timeToLive)
            {
                // release back to the object pool if at maximum duration..
                ObjectPool.Instance.ReleaseObject(gameObject);
                // False tells the caller the object is already back in the pool, so it should stop
                // ticking it.
                return false;
            }
        }

        UpdateFire(dt);
        UpdateFaceColor(dt);

        if (followParent != null)
        {
            if (timeToShowFaceTimer > 0f)
            {
                timeToShowFaceTimer -= dt;
                if (timeToShowFaceTimer <= 0f)
                {
                    followParent.face.gameObject.SetActive(true);
                }
            }

            pos = followParent.face.transform.position;
            pos.z--;    // so it shows above the character's face

            transform.position = pos;

            if (followRotation)
                transform.rotation = followParent.face.transform.rotation;

            if (followScale)
            {
                setter = followParent.face.transform.lossyScale;
                setter.z = 1;
                transform.localScale = setter;
            }

            if (followParent.IsCollected)
            {
                // release back to the object pool as it's no longer needed
                ObjectPool.Instance.ReleaseObject(gameObject);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// DistortionAmount stays at 1 for fireDuration seconds, then falls linearly to 0 over
    /// fireFadeTime: with 0.4 and 0.6, a fireTimer of 0.7 gives 1 − 0.3/0.6 = 0.5. A fireDuration
    /// of zero or less turns this off.
    /// </summary>
    private void UpdateFire(float dt)
    {
        if (fireDuration <= 0)
            return;

        if (fireTimer > fireDuration + fireFadeTime)
            return;

        fireTimer += dt;
        if (fireTimer > fireDuration)
            face.material.SetFloat(firePropId, Mathf.Clamp01(1 - ((fireTimer - fireDuration) / fireFadeTime)));
    }

    private void UpdateFaceColor(float dt)
    {
        if (!faceColorOverTime || face == null)
            return;

        // A zero duration returns here on the first frame, so the colour is never touched.
        if (faceColorTimer >= faceColorDuration)
            return;

        faceColorTimer += dt;
        face.color = Color.Lerp(faceColorStart, faceColorEnd, Mathf.Clamp01(faceColorTimer/faceColorDuration));
        if (faceColorTimer >= faceColorDuration)
            face.color = faceColorEnd;
    }

    public void CancelTimeToLive()
    {
        liveTimer = timeToLive;
    }

    void OnDisable()
    {
        if (particleFace != null)
        {
            // Clears the jitter offset in x and y only; z keeps whatever pos last held.
            if (elementId == eElementTypeId.ETY_LIGHT || elementId == eElementTypeId.ETY_DARK || elementId == eElementTypeId.ETY_WATER || elementId == eElementTypeId.ETY_TREE)
            {
                pos.x = 0;
                pos.y = 0;
                particleFace.transform.localPosition = pos;
            }
        
            // The parent's face is shown again only on this path, which is also the only one where
            // Initialize can hide it.
            if (followParent != null)
                followParent.face.gameObject.SetActive(true);
        }

        if (followParent != null)
        {
            RestoreElementHitMaterial(face, elementId);
        }
    }
}

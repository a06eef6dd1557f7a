/*
 * Plays a looping procedural dance on a UI object. Each frame it samples shared curves from
 * CurveHelper and applies them as offsets from the pose captured when the dance starts. An
 * optional shadow follows in x and squashes opposite to the body. While a legacy Animation is
 * playing the dance stands aside and recaptures the pose afterwards. Stop blends to the rest pose
 * and then disables the component, and OnDisable restores the captured pose.
 */
using UnityEngine;

public class UICharacterDance : MonoBehaviour
{
    public Transform shadow;

    private Vector3 shadowStartPos;
    private Vector3 shadowStartScale;

    private Vector3 tempShadowPos;
    private Vector3 tempShadowScale;

    private Vector3 startPos;
    private Vector3 startScale;
    private Quaternion startRot;

    private Vector3 tempPos;
    private Vector3 tempScale;
    private Quaternion tempRot;

    private float timeOffset;

    private CurveHelper curves;
    private float duration;
    private float t;

    private bool init = false;

    private float stopTimer;
    private float stopDuration;
    private bool stop = false;

	// Use this for initialization
	void Start ()
    {
        curves = CurveHelper.Instance;
        // The loop length is the time of the last key of the X position curve, and every curve is
        // sampled over this same length.
        duration = curves.UICharacterDancePosX.keys[curves.UICharacterDancePosX.length-1].time;
        // A random phase in [0, duration) keeps several dancers out of step.
        timeOffset = Random.Range(0, duration);
	}

    void Initialise()
    {
        startPos = transform.localPosition;
        startScale = transform.localScale;
        startRot = transform.localRotation;

        if (shadow)
        {
            shadowStartPos = shadow.localPosition;
            shadowStartScale = shadow.localScale;
        }

        init = true;
    }

    void OnDisable()
    {
        if (!init)
            return;

        transform.localPosition = startPos;
        transform.localScale = startScale;
        transform.localRotation = startRot;

        if (shadow)
        {
            shadow.localPosition = shadowStartPos;
            shadow.localScale = shadowStartScale;
        }
    }

    /// <summary>
    /// stopTimer falls from 1 to 0 over duration seconds, and 1 - stopTimer is the weight of the
    /// blend toward rest.
    /// </summary>
    public void Stop(float duration = 0.5f)
    {
        stop = true;
        stopTimer = 1;
        stopDuration = duration;
    }

	// Update is called once per frame
	void Update ()
    {
        if (animation != null && animation.isPlaying)
        {
            // Clearing init makes the pose be recaptured from wherever the animation leaves the
            // object once it stops.
            init = false;
            return;
        }

	    if(!init)
            Initialise();

        // The offset is added after the modulo, so t spans [0, 2 * duration): duration 2, offset
        // 1.5 and Time.time 3.2 give t = 2.7, past the last key, where each curve's wrap mode
        // decides the value.
        t = (Time.time % duration) + timeOffset;

        // Position offsets are scaled by the start scale, so a larger object moves proportionally
        // further.
        tempPos.x = curves.UICharacterDancePosX.Evaluate(t) * (startScale.x);
        tempPos.y = curves.UICharacterDancePosY.Evaluate(t) * (startScale.y);
        tempPos.z = curves.UICharacterDancePosZ.Evaluate(t) * (startScale.z);

        tempScale.x = curves.UICharacterDanceScaleX.Evaluate(t) * (startScale.x);
        tempScale.y = curves.UICharacterDanceScaleY.Evaluate(t) * (startScale.y);
        tempScale.z = curves.UICharacterDanceScaleZ.Evaluate(t) * (startScale.z);

        // Curve values go straight into the quaternion's components, and the result is applied on
        // top of startRot.
        tempRot.x = curves.UICharacterDanceRotX.Evaluate(t);
        tempRot.y = curves.UICharacterDanceRotY.Evaluate(t);
        tempRot.z = curves.UICharacterDanceRotZ.Evaluate(t);
        tempRot.w = curves.UICharacterDanceRotW.Evaluate(t);

        if (stop)
        {
            // With stopDuration 0.5, after 0.25 s stopTimer is 0.5 and the pose is halfway to zero
            // offset, start scale and identity rotation.
            stopTimer -= Time.deltaTime / stopDuration;

            float correction = Mathf.Clamp01(1 - stopTimer);
            tempPos = Vector3.Lerp(tempPos, Vector3.zero, correction);
            tempScale = Vector3.Lerp(tempScale, startScale, correction);
            tempRot = Quaternion.Slerp(tempRot, Quaternion.identity, correction);
        }

        transform.localPosition = startPos + tempPos;
        transform.localScale = tempScale;
        transform.localRotation = startRot * tempRot;

        if(shadow)
        {
            // The shadow follows x only; its y and z offsets stay zero.
            tempShadowPos.x = curves.UICharacterDancePosX.Evaluate(t) * (shadowStartScale.x);

            tempShadowScale.x = curves.UICharacterDanceScaleX.Evaluate(t) * (shadowStartScale.x);
            // Shadow height mirrors the body as (2 - scaleY) times the start height, so a body
            // stretched to 1.1 gives a shadow at 0.9.
            tempShadowScale.y = (1+(1 - curves.UICharacterDanceScaleY.Evaluate(t))) * (shadowStartScale.y);

            if (stop)
            {
                float correction = Mathf.Clamp01(1 - stopTimer);
                tempShadowPos = Vector3.Lerp(tempShadowPos, Vector3.zero, correction);
                tempShadowScale = Vector3.Lerp(tempShadowScale, shadowStartScale, correction);
            }

            shadow.localPosition = shadowStartPos + tempShadowPos;
            shadow.localScale = tempShadowScale;
        }

        // Disabling here triggers OnDisable, which snaps back to the captured start pose.
        if(stop && stopTimer <= 0)
        {
            stop = false;
            enabled = false;
        }
	}
}

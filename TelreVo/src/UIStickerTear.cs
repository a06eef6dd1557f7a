/*
 * Tears a single clipped sticker cover. Awake registers both sprites with the clipper and records
 * the full width. StartTearAnimation runs a coroutine that shrinks the clip width by 3000 units
 * per second while the tear sprite moves left by twice that distance and up to 280 units. When the
 * width reaches zero it raises AnimationEndEvent. The object is not destroyed afterwards.
 */
using UnityEngine;
using System.Collections;

public class UIStickerTear : MonoBehaviour
{
    public ex3DSprite coverSprite;
    public ex3DSprite coverTear;
    public exClipping coverClipper;

    private float fullLength;
    private float transitionLength;
    private float transitionSpeed;
    private float rootTearPosX;

    public bool test = false;

    public event AnimationEndEventHandler AnimationEndEvent;

    #region MonoBehaviour methods
    void Awake()
    {
        coverClipper.Add(coverSprite);
        coverClipper.Add(coverTear);
        // Read after both sprites are added, so it holds the uncut clip width.
        fullLength = coverClipper.width;
        rootTearPosX = coverTear.transform.localPosition.x;
        transitionLength = 0;
        transitionSpeed = 3000;
    }
    #endregion

    #region Tear
    public void StartTearAnimation()
    {
        StartCoroutine(Tear());
    }

    IEnumerator Tear()
    {
        Vector3 pos = Vector3.zero;

        // Stops once the width drops to zero or below; at 60 fps each frame removes 50 units.
        while (coverClipper.width > 0)
        {
            transitionLength += transitionSpeed * Time.deltaTime;
            coverClipper.width = fullLength - transitionLength;

            pos = coverTear.transform.localPosition;
            pos.x = rootTearPosX - (transitionLength * 2);
            pos.y = (transitionLength / fullLength) * (280);
            coverTear.transform.localPosition = pos;

            yield return new WaitForEndOfFrame();
        }
        TearDone();
    }

    void TearDone()
    {
        if (AnimationEndEvent != null)
        {
            AnimationEndEvent();
        }
    }
    #endregion

    public delegate void AnimationEndEventHandler();
}

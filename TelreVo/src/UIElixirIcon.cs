/*
 * Draws a two-part fill gauge from two sprites, each cut by its own clipping rectangle: the plain
 * sprite fills from the bottom and the gold sprite sits above it, its clip offset by the plain
 * height. The SetFilled variants turn a level into those two clip heights, keeping
 * goldHeightOffset aside for the gold part. Initialise must run first because every height is
 * derived from totalHeight; Start runs it, and SetFilled runs it again while totalHeight is still
 * 0. The coroutines move and scale both sprites together, and ScaleToTarget rescales the clips
 * from the heights cached by Initialise or the last SetFilled.
 */
using System.Collections;
using UnityEngine;

public class UIElixirIcon : MonoBehaviour
{
    public UITextMeshShadow FillPercent;
    public ex3DSprite sprite;
    public exClipping spriteClipping;
    public ex3DSprite goldSprite;
    public exClipping goldSpriteClipping;

    public float goldHeightOffset = 0f;
    /// <summary>
    /// Full height of the plain sprite as read by Initialise; 0 means Initialise has not run yet.
    /// </summary>
    private float totalHeight = 0f;
    /// <summary>
    /// Clip heights at full scale; ScaleToTarget multiplies them by the animated y scale.
    /// </summary>
    private float spriteClippingHeight = 0f;
    private float goldSpriteClippingHeight = 0f;

    /// <summary>
    /// Handle of the running flight, kept so that a new flight can stop it before starting.
    /// </summary>
    private Coroutine flyingAnim = null;

    private void Start()
    {
        Initialise();
    }

    public void Initialise()
    {
        totalHeight = sprite.height;
        spriteClipping.Add(sprite);
        goldSpriteClipping.Add(goldSprite);
        spriteClippingHeight = spriteClipping.height;
        goldSpriteClippingHeight = goldSpriteClipping.height;
    }

    void OnValidate() {
    }

    public void SetEmpty()
    {
        sprite.gameObject.SetActive(false);
        goldSprite.gameObject.SetActive(false);
    }

    public void SetFilled(float coinLevel)
    {
        if( totalHeight == 0f ) {
            Initialise();
        }
        sprite.gameObject.SetActive(true);
        goldSprite.gameObject.SetActive(true);
        if ( FillPercent != null ) {
            if ( coinLevel > 0f ) {
                FillPercent.SetActive(true);
                // A level of 0.25 becomes "25%".
                FillPercent.SetText( string.Format( "{0}%", coinLevel * 100 ) );
            } else {
                FillPercent.SetActive(false);
            }
        }
        // Any positive level gives the plain part height 0, so the gold clip covers everything;
        // with totalHeight 100, offset 10 and level 0, the plain part is 90 and gold is 100 - 90 +
        // 10 = 20.
        float spriteHeight = (totalHeight - goldHeightOffset) * (coinLevel > 0f ? 0 : 1);
        spriteClipping.height = spriteHeight;
        goldSpriteClipping.offset = new Vector2(0f, spriteHeight);
        goldSpriteClipping.height = totalHeight - spriteHeight + goldHeightOffset;
        // Cached so that later scale animations start from these heights.
        spriteClippingHeight = spriteClipping.height;
        goldSpriteClippingHeight = goldSpriteClipping.height;
    }

    public void SetFilledPartial( float coinLevel, float partial )
    {
        sprite.gameObject.SetActive(true);
        goldSprite.gameObject.SetActive(true);

        // With totalHeight 100, offset 10, coinLevel 0.3 and partial 0.9, coinFill is 0.7, so
        // plain = 90 * 0.7 = 63; partial then drops to 0.2, and gold = 18 starting at 63. With
        // partial 0.5 the plain part is 45 and gold is 0. totalHeight is used unchecked, and the
        // cached clip heights are left unchanged.
        float coinFill = 1f - Mathf.Clamp01( coinLevel );
        float spriteHeight = (totalHeight - goldHeightOffset) * Mathf.Min( coinFill, partial );
        partial -= coinFill;

        spriteClipping.height = spriteHeight;
        goldSpriteClipping.offset = new Vector2(0f, spriteHeight);
        goldSpriteClipping.height = partial < 0f ? 0f : (totalHeight - goldHeightOffset) * partial;
    }

    public void SetFilledPartialWithoutGold( float partial )
    {
        sprite.gameObject.SetActive(true);
        // Uses the full height without goldHeightOffset and leaves the gold sprite as it is.
        spriteClipping.height = totalHeight * partial;
    }

    public void SetFilledPartialWithGold( float coinLevel, float partial )
    {
        sprite.gameObject.SetActive(true);
        goldSprite.gameObject.SetActive(true);

        // The offset is added on top of the scaled gold share; with totalHeight 100, offset 10,
        // coinLevel 0.5 and partial 1, gold is 55 and the plain part below it is 45.
        float goldHeight = ( coinLevel * partial * ( totalHeight - goldHeightOffset ) ) + goldHeightOffset;
        float sprHeight = totalHeight - goldHeight;
        goldSpriteClipping.offset = new Vector2( 0f, sprHeight );
        goldSpriteClipping.height = goldHeight;
        spriteClipping.height = sprHeight;
    }

    public IEnumerator ReturnToSource(float duration)
    {
        // For the first half, the sprites grow from their scale to the icon's own scale while
        // fading in; for the second half they fly back.
        yield return StartCoroutine(ScaleToTarget(sprite.transform.localScale, this.transform.localScale, 0f, 1f, duration * 0.5f));

        if (flyingAnim != null)
        {
            StopCoroutine(flyingAnim);
        }
        // The assignment stores the handle while the yield waits for the flight to end, so the
        // object is switched off only afterwards.
        yield return flyingAnim = StartCoroutine(MoveToTarget(sprite.transform.position, this.transform.position, duration * 0.5f));
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Moves an image from its current position to the specified target.
    /// </summary>
    /// <param name="target">Position where the image will be heading towards.</param>
    /// <param name="duration">The duration in seconds of the total journey.</param>
    public IEnumerator MoveToTarget(UnityEngine.Vector3 target, float duration)
    {
        if (flyingAnim != null)
        {
            StopCoroutine(flyingAnim);
        }
        // Activated first because a coroutine cannot start on an inactive object; the flight takes
        // the first half, then a scale to five times the icon's scale with a fade-out takes the
        // second.
        this.gameObject.SetActive(true);
        yield return flyingAnim = StartCoroutine(MoveToTarget(this.transform.position, target, duration * 0.5f));
        yield return StartCoroutine(ScaleToTarget(transform.localScale, transform.localScale * 5, 1f, 0f, duration * 0.5f));
    }
    
    private IEnumerator MoveToTarget(Vector3 from, Vector3 target, float duration)
    {
        // The three-point path runs from start to end, bending through a point beside their
        // midpoint that is offset by dir with x and y swapped, times 0.4. From (0,0) to (100,0),
        // dir is (-100,0), so the bend point is (50,-40).
        var path = new Spline.Path();
        path.path = new Vector3[3];
        path.path[0] = from;
        path.path[2] = target;

        Vector3 dir = path.path[0] - path.path[2];
        Vector3 offset_dir = new Vector3(dir.y, dir.x, 0);

        UnityEngine.Vector3 midDelta = (path.path[0] + path.path[2]) * 0.5f;
        path.path[1] = midDelta + (offset_dir * 0.4f);

        float time = 0;
        // Samples the path at time/duration once per frame; a duration of 0 or less skips the
        // loop, and the lines after it snap straight to the target.
        while (time < duration)
        {
            Vector3 pos = Spline.Interp(path, time / duration);
            sprite.transform.position = pos;
            goldSprite.transform.position = pos;

            yield return new WaitForEndOfFrame();
            time += Time.deltaTime;
        }

        sprite.transform.position = target;
        goldSprite.transform.position = target;
    }

    private IEnumerator ScaleToTarget(Vector3 from, Vector3 target, float alphaFrom, float alphaTo, float duration)
    {
        var path = new Spline.Path();
        path.path = new Vector3[3];
        path.path[0] = from;
        path.path[2] = target;
        // The middle point is 0.3 times the sum of the endpoints, not their midpoint; for a scale
        // from 1 to 5 it lies at 1.8.
        path.path[1] = (path.path[0] + path.path[2]) * 0.3f;

        float time = 0;
        Color color = Color.white;
        while (time < duration)
        {
            float mid = time / duration;
            Vector3 scale = Spline.Interp(path, mid);
            sprite.transform.localScale = scale;
            goldSprite.transform.localScale = scale;
            // Clip heights follow the y scale so that the visible fill keeps its proportion.
            spriteClipping.height = spriteClippingHeight * scale.y;
            goldSpriteClipping.height = goldSpriteClippingHeight * scale.y;

            float alpha = Mathf.Lerp(alphaFrom, alphaTo, mid);
            color = Color.white;
            color.a = alpha;
            sprite.color = color;
            goldSprite.color = color;

            yield return new WaitForEndOfFrame();
            time += Time.deltaTime;
        }

        // Ends on exact values, since the loop stops before time reaches duration.
        sprite.transform.localScale = target;
        goldSprite.transform.localScale = target;
        spriteClipping.height = spriteClippingHeight * target.y;
        goldSpriteClipping.height = goldSpriteClippingHeight * target.y;
        color = Color.white;
        color.a = alphaTo;
        sprite.color = color;
        goldSprite.color = color;
    }
}

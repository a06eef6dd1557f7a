/*
 * Stretches a sprite to cover the orthographic view of the fluid UI camera, once at start and, if
 * autoRefresh is set, again every frame. Refresh takes the camera's visible width and height,
 * multiplies them by scaleX and scaleY, divides both by this object's lossy x scale, swaps them
 * when isRotated is set, and writes each one to the sprite only if its width or height flag is on.
 */
using UnityEngine;

public class UIBorderFullscreen : MonoBehaviour
{
    public ex3DSprite sprite; //this should be the sprite that will be adjusted to occupy the screen.
    public bool autoRefresh = false;

    public float scaleX = 1.0f;
    public float scaleY = 1.0f;
    public bool isRotated;

    public bool width = true;
    public bool height = true;

    void Start()
    {
        Refresh();
    }

    void Update()
    {
        if (!autoRefresh) return;

        Refresh();
    }

    public void Refresh()
    {
        if (sprite == null) return;

        var cam = FluidUICamera.GetFluidUICamera();
        if (cam == null) return;

        var target_cam = cam.gameObject.GetComponent<Camera>();

        var local_scale_x = this.transform.lossyScale.x;

        // Example: orthographicSize 5, aspect 1.5, scaleX 1 and lossy x scale 0.01 give 5 * 1.5 *
        // 2 / 0.01 = 1500. The height below is also divided by the x scale, not the y scale.
        var w = target_cam.orthographicSize * target_cam.aspect * 2f * scaleX / local_scale_x;
        var h = target_cam.orthographicSize * 2f * scaleY / local_scale_x;
        if (isRotated)
        {
            var temp = w;
            w = h;
            h = temp;
        }

        if (width)
        {
            if (autoRefresh)
            {
                // In per-frame mode the size is only written when it differs by more than half a
                // unit, so an unchanged size is not reassigned every frame.
                if (Mathf.Abs(sprite.width - w) > 0.5f)
                {
                    sprite.width = w;
                }
            }
            else
            {
                sprite.width = w;
            }
        }

        if (height)
        {
            if (autoRefresh)
            {
                if (Mathf.Abs(sprite.height - h) > 0.5f)
                {
                    sprite.height = h;
                }
            }
            else
            {
                sprite.height = h;
            }
        }
    }
}

/*
 * Moves a pointer sprite back and forth between two points to show the player a drag, in front of
 * the tutorial UI; hiding it stops the animation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Net;
using TelreVo.Game.ServiceModel.Dtos;

public class TutorialPointer : MonoBehaviour
{
    public ex3DSprite pointerSprite;

    /// <summary>
    /// Coroutines are stopped only on hiding, since the drag coroutine never ends by itself.
    /// </summary>
    public void SetActive(bool is_active)
    {
        if (gameObject.activeSelf != is_active)
        {
            if (!is_active)
                StopAllCoroutines();
            gameObject.SetActive(is_active);
        }
    }

    public void StartDragAnimation(HexCoord start_hc, HexCoord end_hc)
    {
        Vector3 start_pos = HexUtils.HexToWorld(ref start_hc);
        Vector3 end_pos = HexUtils.HexToWorld(ref end_hc);
        StartCoroutine(DragAnimation(start_pos, end_pos, false));
    }

    public IEnumerator DragAnimation(Vector3 start_pos, Vector3 end_pos, bool enable_reverse)
    {
        // One unit below the controller's z, so Instance creates the controller if it is missing.
        float z = TutorialController.Instance.zValue - 1f;
        start_pos.z = z;
        end_pos.z = z;
        transform.position = start_pos;
        float speed = 250f;
        float elapsed = 0f;
        // At 250 units per second, a 500-unit drag takes 2 seconds before elapsed resets.
        float duration = (end_pos - start_pos).magnitude / speed;
        bool is_forward = true;
        float blend = 0f;
        while (true)
        {
            elapsed += Time.deltaTime;
            blend = Mathf.Clamp01(elapsed / duration);
            if (!is_forward)
                blend = 1f - blend;
            transform.position = Vector3.Lerp(start_pos, end_pos, blend);
            // Without reversal the pointer jumps back to the start each cycle; with it, direction
            // flips and the pointer swings back and forth.
            if (elapsed >= duration)
            {
                elapsed = 0f;
                if (enable_reverse)
                    is_forward = !is_forward;
            }
            yield return null;
        }
    }
}

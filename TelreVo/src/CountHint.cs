/*
 * Shows a pop-up number at a source position. Set places it and resets the animation, and SetCount
 * changes the number shown. Each Tick with a frame delta lifts the label along a bounce curve for
 * 0.3 seconds, then hides it.
 */
using UnityEngine;

public class CountHint : MonoBehaviour
{
    private const float PopDuration = 0.3f;
    private const float PopHeight = 100.0f;

    public UITextMeshShadow textCount;

    float timer;
    int count;

    public void Tick(float dt)
    {
        if (this.timer >= PopDuration)
        {
            return;
        }

        this.timer += dt;

        Vector3 offset = Vector3.one;
        // The curve is sampled at timer/0.3, so at timer 0.15 it reads the halfway point, then
        // scaled by 100 units of height.
        offset.y = TelreVo.BoardVfx.Instance.genericBoing.Evaluate(this.timer / PopDuration) * PopHeight;
        offset.z = UIDepthDefinition.CountHint;

        this.textCount.transform.localPosition = offset;

        if (this.timer >= PopDuration)
        {
            this.Release();
        }
    }

    public void Set(Transform source, int count)
    {
        this.transform.position = source.position;
        this.transform.localScale = Vector3.one;
        this.textCount.transform.localPosition = Vector3.zero;
        this.timer = 0;
        this.textCount.gameObject.SetActive(count > 0);
        this.SetCount(count);
    }

    public void Release()
    {
        this.textCount.gameObject.SetActive(false);
    }

    public void SetCount(int count)
    {
        // An unchanged count leaves timer alone, so repeated calls do not restart the pop. A new
        // count restarts the pop and hides the label when the count is zero or below.
        if(this.count == count)
        {
            return;
        }

        this.timer = 0;
        this.textCount.gameObject.SetActive(count > 0);
        this.count = count;

        this.textCount.SetText(count.ToString());
    }
}

/*
 * Turns a horizontal drag of the first touch into left or right swipe callbacks, and draws
 * feedback while the drag is in progress. Initialise attaches each handler both to its on-screen
 * button and to the matching swipe event, then resets the bars and indicators. Every Update first
 * collapses the two feedback bars and pins their parents to the screen edges, then rescales them
 * from the current drag, so the bars only show while a tracked touch is present. A swipe fires on
 * release once the drag passes a tenth of the screen width.
 */
using UnityEngine;
using TelreVo;

public class UISwipe : MonoBehaviour
{
    [SerializeField] UIButton buttonLeft;
    [SerializeField] UIButton buttonRight;
    [SerializeField] Transform scrollForward;
    [SerializeField] Transform scrollBack;
    [SerializeField] ex3DSprite indicatorLeft;
    [SerializeField] ex3DSprite indicatorRight;

    public event UIButton.ButtonEventHandler swipeLeft;     
    public event UIButton.ButtonEventHandler swipeRight;     

    /// <summary>
    /// Screen position where the tracked touch began; the drag distance is measured from here.
    /// </summary>
    Vector2 touchPos = new Vector2();
    bool dragging = false;
    public Color baseColor;
    public Color highlightColor;

	public void Initialise(UIButton.ButtonEventHandler left, UIButton.ButtonEventHandler right)
    {
		indicatorLeft.color = baseColor;
		indicatorRight.color = baseColor;
        AddLeftEventHandler(left);
        AddRightEventHandler(right);
        scrollForward.localScale = new Vector3(0,1,1);
        scrollBack.localScale = new Vector3(0,1,1);
	}
    void OnDisable() 
    {
        // Clears a drag in progress, so a touch that began before the component was disabled is
        // not tracked after it is re-enabled.
        dragging = false;
    }
	void AddRightEventHandler(UIButton.ButtonEventHandler func)
    {
        buttonRight.AddUniqueEventHandler(func);
        // The right handler is attached to swipeLeft, which Update raises for a leftward drag.
        // Removing it before adding it keeps at most one copy of func on the event.
        if (swipeLeft == null) swipeLeft += func;
        else
        {
            swipeLeft -= func;
            swipeLeft += func;
        }
    }
    void AddLeftEventHandler(UIButton.ButtonEventHandler func)
    {
        buttonLeft.AddUniqueEventHandler(func);
        if (swipeRight == null) swipeRight += func;
        else
        {
            swipeRight -= func;
            swipeRight += func;
        }        
    }
	void Update () 
	{
        scrollForward.localScale = new Vector3(0,1,1);
        scrollBack.localScale = new Vector3(0,1,1);
        // Viewport (1, 0.5) is the right edge at mid-height and (0, 0.5) is the left edge; the z
        // of 10 is the distance in front of the first GUI camera.
        scrollForward.parent.position = GuiManager.Instance.cameras[0].ViewportToWorldPoint(new Vector3(1,.5f,10));
        scrollBack.parent.position = GuiManager.Instance.cameras[0].ViewportToWorldPoint(new Vector3(0,.5f,10));

        for (int i=0; i<InputManager.Instance.Touches.Count; i++)
        {
            DrTouch t = InputManager.Instance.Touches[i];
            // Only touches with fingerId 0 are tracked.
            if (t.fingerId != 0) continue;
            
            if (t.phase == UnityEngine.TouchPhase.Began)
            {
                touchPos = t.position;
                dragging = true;
            }
            if (!dragging) continue;

            float dis = (t.position - touchPos).x;
            // A leftward drag grows scrollForward and a rightward drag grows scrollBack, each
            // reaching full width at a tenth of the screen. On a 1080-pixel screen the threshold
            // is 108, so a drag of -54 gives scrollForward a scale of 0.5.
            scrollForward.localScale = new Vector3(Mathf.Clamp01(-dis / (Screen.width / 10)), 1, 1);
            scrollBack.localScale = new Vector3(Mathf.Clamp01(dis / (Screen.width / 10)), 1, 1);
            indicatorLeft.color = scrollBack.localScale.x < 1 ? baseColor : highlightColor;
            indicatorRight.color = scrollForward.localScale.x < 1 ? baseColor : highlightColor;
            if (dis != 0 && dragging)
            {
                if (t.phase == UnityEngine.TouchPhase.Ended || t.phase == UnityEngine.TouchPhase.Canceled)
                {
                    dragging = false;
                    // Fires only on the frame the touch ends or is cancelled. The rightward case
                    // passes buttonLeft as the source and the leftward case passes buttonRight.
                    if (dis > Screen.width / 10 && swipeRight != null) swipeRight.Invoke(buttonLeft);
                    if (dis < -Screen.width / 10 && swipeLeft != null) swipeLeft.Invoke(buttonRight);
                }
            }
        }
    }
}

/*
 * Shows either one of two screens alone or both side by side, each inside its own clipping region.
 * Awake registers each screen and its floor with its clipping and caches the average clipping
 * width. Refresh then lays out the chosen mode.
 */
using UnityEngine;

public class UISplitScreen : MonoBehaviour {
    public Transform leftScreen;
    public Transform rightScreen;

    public GameObject leftScreenFloor;
    public GameObject rightScreenFloor;

    public exClipping leftClipping;
    public exClipping rightClipping;
    public float splitDistance;

    private float clippingWidth;

    int selection {
        get;
        set;
    }

	public void Awake() {
        leftClipping.Add(leftScreen.gameObject);
        rightClipping.Add(rightScreen.gameObject);

        leftClipping.Add(leftScreenFloor);
        rightClipping.Add(rightScreenFloor);


        // With both clippings 400 wide, clippingWidth is 400, and mode 0 places them at -200 and
        // 200 so they meet at the center.
        clippingWidth = (leftClipping.width + rightClipping.width) * 0.5f;
    }

    /// <summary>
    /// 1 shows only the left screen and 2 only the right, centered at the origin with floors
    /// hidden. 0 shows both with floors, screens shifted by ±splitDistance. Any other value only
    /// records the selection.
    /// </summary>
    public void Refresh(int sel) {
        selection = sel;
        
        switch (selection) {
            case 1:
                leftScreen.gameObject.SetActive(true);
                leftClipping.gameObject.SetActive(true);
                leftScreen.localPosition = Vector3.zero;
                leftClipping.transform.localPosition = Vector3.zero;

                rightScreen.gameObject.SetActive(false);
                rightClipping.gameObject.SetActive(false);

                leftScreenFloor.SetActive(false);
                rightScreenFloor.SetActive(false);
                break;
        case 2:
                rightScreen.gameObject.SetActive(true);
                rightClipping.gameObject.SetActive(true);
                rightScreen.localPosition = Vector3.zero;
                rightClipping.transform.localPosition = Vector3.zero;

                leftScreen.gameObject.SetActive(false);
                leftClipping.gameObject.SetActive(false);

                leftScreenFloor.SetActive(false);
                rightScreenFloor.SetActive(false);
                break;
        case 0:
                rightScreen.gameObject.SetActive(true);
                rightClipping.gameObject.SetActive(true);
                leftScreen.gameObject.SetActive(true);
                leftClipping.gameObject.SetActive(true);

                leftScreenFloor.SetActive(true);
                rightScreenFloor.SetActive(true);

                leftScreen.localPosition = new Vector3(-splitDistance, 0f, 0f);
                leftClipping.transform.localPosition = new Vector3(-clippingWidth / 2, 0f, 0f);

                rightScreen.localPosition = new Vector3(splitDistance, 0f, 0f);
                rightClipping.transform.localPosition = new Vector3(clippingWidth / 2, 0f, 0f);
                break;
        }
    }
}

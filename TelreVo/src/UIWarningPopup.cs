/*
 * Shows a warning popup with a title, a description, an optional atlas image, an optional
 * countdown and an optional OK button, all set by Show. Update counts the timer down each frame
 * while its label is active. It also raycasts the first touch when it begins, but only if a
 * camera, a callback and an active OK button exist. Hitting OK calls the callback once, disables
 * its collider and enlarges it; the next Show that passes a callback restores both.
 */
using UnityEngine;
using System;
using TelreVo;

public class UIWarningPopup : MonoBehaviour
{
    public UITextMeshShadow title;
    public UITextMeshShadow desc;
    public UITextMeshShadow timer;
    public UIButton btnOK;
    private float timeLeft;

    public Camera currentCamera{get;set;}
    public ex3DSprite mainImg;
    public exAtlas imgAtlas;

    public delegate void OnOKHandler();

    public OnOKHandler onOKClicked;

    private bool okPressed;
    private Vector3 okScale;



    void Update()
    {
        if (timer.gameObject.activeSelf)
        {
            timeLeft -= Time.deltaTime;
            // Rebuilds the countdown text every frame from the remaining seconds.
            timer.SetText(StringUtils.FormatTimeString(TimeSpan.FromSeconds((double)timeLeft), string.Empty, true));
        }

        if (currentCamera != null 
            && onOKClicked != null 
            && btnOK.gameObject.activeSelf 
            && Input.touchCount > 0)
        {
            // Only the first touch is checked, and only in its Began phase.
            Touch touch = Input.GetTouch(0);
            switch (touch.phase)
            {
                case TouchPhase.Began:
                    CheckOKButton(touch.position);
                    break;
            }
        }
    }

    void CheckOKButton(Vector2 cur_pos)
    {
        Ray ray = currentCamera.ScreenPointToRay(cur_pos);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, float.PositiveInfinity))
        {
            GameObject retObj = hit.collider.gameObject;

            // The collider hit must be the OK button's own object; a hit on a child does not
            // count.
            if (retObj == btnOK.gameObject)
            {
                onOKClicked();
                // The collider is turned off right after the callback, so a second touch cannot
                // fire it twice; Show turns it back on.
                btnOK.gameObject.collider.enabled = false;
                Vector3 prevScale = btnOK.transform.localScale;
                okScale = prevScale;
                okPressed = true;
                // x and y are set to 1.2 outright while z is kept; the previous scale is saved in
                // okScale for Show to restore.
                prevScale.x = 1.2f;
                prevScale.y = 1.2f;
                btnOK.transform.localScale = prevScale;
            }
        }
    }


    public void Show(string title_str, string desc_str, string imgName = "", float time_to_reboot = -1f, OnOKHandler okCallback = null)
    {
        float sx = base.transform.localScale.x;

        title.SetText(title_str);
        // The wrap width follows the popup's x scale, so a scale of 0.5 gives 350.
        desc.SetText(desc_str, 700f*sx, null);

        // With no image name or no atlas, the previous image stays.
        if (!string.IsNullOrEmpty(imgName)
            &&imgAtlas != null)
        {
            exTextureInfo ti = imgAtlas.GetTextureInfoByName(imgName);
            mainImg.textureInfo = ti;
        }

        // A time of zero or less hides the countdown.
        if(time_to_reboot > 0f)
        {
            timer.gameObject.SetActive(true);
            timer.SetText(StringUtils.FormatTimeString(TimeSpan.FromSeconds((double)time_to_reboot), string.Empty, true));
            timeLeft = time_to_reboot;
        }
        else
        {
            timer.gameObject.SetActive(false);
        }

        if (okCallback == null)
        {
            // A null callback hides the button. onOKClicked keeps its old value, but Update
            // requires the button to be active.
            btnOK.gameObject.SetActive(false);
        }
        else
        {
            onOKClicked = okCallback;
            // Restores the collider and scale only if the previous OK press changed them.
            if (okPressed)
            {
                btnOK.gameObject.collider.enabled = true;
                btnOK.transform.localScale = okScale;
                okPressed = false;
            }
            btnOK.gameObject.SetActive(true);
        }
    }
}

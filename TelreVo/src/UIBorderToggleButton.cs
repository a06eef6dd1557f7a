/*
 * Toggle button that shows either the on or the off object for its state, plus an inactive object
 * that replaces both while the button is disabled.
 */
using UnityEngine;

public class UIBorderToggleButton : UIButton
{
    public GameObject on;
    public GameObject off;
    public GameObject inactive;
    /// <summary>
    /// Starts true, so Disable(false) before any SetState call shows the on object.
    /// </summary>
    private bool lastState = true;

    public override string debugName()
    {
        return "UIBorderToggleButton";
    }

    public override void Start()
    {
        base.Start();
    }

    public void SetState(bool on)
    {
        lastState = on;
        this.on.SetActive(on);
        off.SetActive(!on);
        
        // Setting a state clears the disabled look and re-enables input, but only when an inactive
        // object is assigned.
        if (inactive != null)
        {
            inactive.SetActive(false);
            isEnabled = true;
        }
    }

    public void Disable(bool disable)
    {
        inactive.SetActive(disable);
        isEnabled = !disable;

        // Restores the last SetState value when leaving the disabled state.
        on.SetActive(!disable && lastState);
        off.SetActive(!disable && !lastState);
    }
}

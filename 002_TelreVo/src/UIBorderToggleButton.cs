using UnityEngine;

public class UIBorderToggleButton : UIButton
{
    public GameObject on;
    public GameObject off;
    public GameObject inactive;

    public override string debugName()
    {
        return "UIBorderToggleButton";
    }

    public override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Shows exactly one of on/off; having an inactive object also means leaving the disabled
    /// state.
    /// </summary>
    public void SetState(bool on)
    {
        this.on.SetActive(on);
        off.SetActive(!on);
        
        if (inactive != null)
        {
            inactive.SetActive(false);
            isEnabled = true;
        }
    }

    /// <summary>
    /// Requires inactive to be assigned. With disable true, both on and off are hidden.
    /// </summary>
    public void Disable(bool disable)
    {
        inactive.SetActive(disable);
        isEnabled = !disable;

        // Here on is the field, so this compares the GameObject to null rather than reading the
        // last SetState value.
        on.SetActive(!disable && on);
        off.SetActive(!disable && !on);
    }
}

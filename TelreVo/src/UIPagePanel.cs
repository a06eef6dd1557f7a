/*
 * Base for one tab's content: pageName becomes the tab's label id, and UIPage calls the three
 * empty virtual hooks.
 */
using UnityEngine;

public class UIPagePanel : UIEntity
{
    [UIEnumSearchBox]
    public string pageName;
    public UIPagePanel()
        : base()
    {
    }

	public override string debugName()
	{
		return "UIPagePanel";
	}

    public virtual void OnShow()
    {
    }
    public virtual void OnStartPreLoad()
    {
    }
    public virtual void OnEndPreLoad()
    {
    }
}

/*
 * Tab button whose look marks selection: SetBorder swaps its background sprite between two texture
 * names from the atlas and switches the label skin to black when selected and white when not.
 * Start turns off the button animation after base setup.
 */
using UnityEngine;

public class UIPageButton : UIButton
{
    public string activeBorder;
    public string inactiveBorder;

    public int pageId;

    public UIPageButton()
      : base()
    {
    }

    public override string debugName()
    {
        return "UIPageButton";
    }

    public override void Start()
    {
        base.Start();

        isAnimate = false;
    }
    /// <summary>
    /// Without an ex3DSprite component nothing changes, not even the label color.
    /// </summary>
    public void SetBorder( bool isActive )
    {
        ex3DSprite bgSprite = GetComponent< ex3DSprite >();
        if ( bgSprite == null ) return;

        if ( isActive )
        {
            exTextureInfo texInfo = atlas.GetTextureInfoByName( activeBorder );
            bgSprite.textureInfo = texInfo;
            label.SetSkinColor( UITextMeshShadow.SkinColor.Black );
            label.Refresh();
        }
        else
        {
            exTextureInfo texInfo = atlas.GetTextureInfoByName( inactiveBorder );
            bgSprite.textureInfo = texInfo;
            label.SetSkinColor( UITextMeshShadow.SkinColor.White );
            label.Refresh();
        }
    }
}

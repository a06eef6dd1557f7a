/*
 * Shows the multi-jet badge for a count from 2 to 6 with a matching image and sound; any other
 * count is ignored.
 */
using UnityEngine;

public class UIMultiColorJet : MonoBehaviour
{
    public ex3DSprite sprite;
    public exTextureInfo[] texInfo;

    public void SetValue(int val)
    {
        if (val < 2 || val > 6)
        {
            return;
        }

        // The image index is the count minus 2, so a count of 4 uses texInfo[2] and fires
        // MultiJetQuad.
        sprite.textureInfo = texInfo[val - 2];
        animation.Play();

        switch (val)
        {
            case 2:
                AudioUtils.FireCustomEvent("MultiJetDouble");
                break;
            case 3:
                AudioUtils.FireCustomEvent("MultiJetTriple");
                break;
            case 4:
                AudioUtils.FireCustomEvent("MultiJetQuad");
                break;
            case 5:
                AudioUtils.FireCustomEvent("MultiJetQuintuple");
                break;
            case 6:
                AudioUtils.FireCustomEvent("MultiJetSextuple");
                break;
        }
    }
}

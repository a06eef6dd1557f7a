/*
 * Swaps a sprite image by value tier and replays the animation when the shown tier changes.
 */
using UnityEngine;

public class UIManyJet : UIStageElementAnim
{
    public ex3DSprite sprite;
    public exTextureInfo[] texInfo;

    private exTextureInfo currentTexInfo;
    private int currentValue;

    public void SetValue(int val)
    {
        exTextureInfo texInfo = GetTexInfo(val);
        if (null == texInfo)
        {
            return;
        }

        // Within one tier a larger value is ignored and does not update currentValue: after 55, a
        // value of 60 returns here, while 70 changes tier and replays.
        if (texInfo == currentTexInfo && val > currentValue)
        {
            return;
        }

        currentValue = val;
        currentTexInfo = texInfo;
        sprite.textureInfo = currentTexInfo;
        animation.Play();
    }

    private exTextureInfo GetTexInfo(int val)
    {
        // Thresholds 40, 50, 70, 100, 150, 200 and 300 map to entries 0 to 6, so 120 gives entry
        // 3; below 40 it returns null and SetValue changes nothing.
        exTextureInfo texInfo = null;

        if (val >= 300)
        {
            texInfo = this.texInfo[6];
        }
        else if (val >= 200)
        {
            texInfo = this.texInfo[5];
        }
        else if (val >= 150)
        {
            texInfo = this.texInfo[4];
        }
        else if (val >= 100)
        {
            texInfo = this.texInfo[3];
        }
        else if (val >= 70)
        {
            texInfo = this.texInfo[2];
        }
        else if (val >= 50)
        {
            texInfo = this.texInfo[1];
        }
        else if (val >= 40)
        {
            texInfo = this.texInfo[0];
        }

        return texInfo;
    }

    private exTextureInfo GetTexInfoTest(int val)
    {
        // Uses the same mapping with lower thresholds, from 10 to 70 in steps of 10.
        exTextureInfo texInfo = null;

        if (val >= 70)
        {
            texInfo = this.texInfo[6];
        }
        else if (val >= 60)
        {
            texInfo = this.texInfo[5];
        }
        else if (val >= 50)
        {
            texInfo = this.texInfo[4];
        }
        else if(val >= 40)
        {
            texInfo = this.texInfo[3];
        }
        else if (val >= 30)
        {
            texInfo = this.texInfo[2];
        }
        else if(val >= 20)
        {
            texInfo = this.texInfo[1];
        }
        else if (val >= 10)
        {
            texInfo = this.texInfo[0];
        }

        return texInfo;
    }
}

/*
 * Each time the object is enabled, picks a random sprite name from the Japanese or English list by
 * current language and shows it from the atlas.
 */
using UnityEngine;

public class UISnipeHitText : MonoBehaviour
{
    public string[] SpriteEN;
    public string[] SpriteJA;
    public ex3DSprite Visual ;
    public exAtlas Atlas;

    void OnEnable()
    {
        string[] SpriteStrs = null;
        if (GameData.Instance.currentLanguage == TelreVo.Game.Shared.eLanguages.ja)
            SpriteStrs = SpriteJA;
        else
            SpriteStrs = SpriteEN;

        string spriteTitle = SpriteStrs[Random.Range(0, SpriteStrs.Length)];
        this.Visual.textureInfo = Atlas.GetTextureInfoByName(spriteTitle);
    }
}

/*
 * On Start, when the language isn't en, swaps this object's sprite to a language-specific frame.
 * It uses the assigned atlas or loads one from Resources, looks up imageName, and unloads an atlas
 * it loaded itself.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Game.Shared;

public class UILocalisedGraphicText: MonoBehaviour
{
    public exAtlas atlas;
    public string imageName;

    static eLanguages defaultLanguage = eLanguages.en;

    public void Start()
    {
        var lang = GameData.Instance.Localization.Language;
        var localised_atlas = atlas;

        if (lang != defaultLanguage)
        {
            var localised_sprite = GetComponent<ex3DSprite>();
            if (localised_atlas == null)
            {
                // The resource path is UI/Text/ followed by the sprite texture's name, an
                // underscore and the language enum's name.
                var localised_path = localised_sprite.textureInfo.texture.name + "_" + lang.ToString();
                localised_atlas = Resources.Load("UI/Text/" + localised_path) as exAtlas;
            }

            if (localised_atlas != null)
            {
                if (string.IsNullOrEmpty(imageName))
                {
                    // A blank imageName defaults to the sprite's frame name plus the same language
                    // suffix, and it is stored for later use.
                    imageName = localised_sprite.textureInfo.name + "_" + lang.ToString();
                }

                var localised_texinfo = localised_atlas.GetTextureInfoByName(imageName);
                if (localised_texinfo != null)
                {
                    localised_sprite.textureInfo = localised_texinfo;
                }

                // Only an atlas loaded here is unloaded; one assigned in the inspector is kept.
                if (atlas == null && localised_atlas != null)
                {
                    Resources.UnloadAsset(localised_atlas);
                }
            }
        }
    }
}

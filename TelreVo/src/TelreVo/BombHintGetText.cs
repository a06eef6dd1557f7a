/*
 * At Awake, picks a Japanese or English texture for a sprite based on the current language. It
 * fills the hint label with localized bonus text formatted with a count, and Start shows it with a
 * count of 1.
 */
using UnityEngine;



using TelreVo.Game.Shared;

namespace TelreVo
{
    public class BombHintGetText : MonoBehaviour
    {
        public ex3DSprite text;
        public exTextureInfo en;
        public exTextureInfo ja;

        public UITextMeshShadow hint;

        private void Awake()
        {
            // Every language other than Japanese falls back to the English texture.
            if(GameData.Instance.currentLanguage == eLanguages.ja){
                this.text.textureInfo = this.ja;
            } else{
                this.text.textureInfo = this.en;
            }
            
            this.text.gameObject.SetActive(true);
        }

        void Start()
        {
            this.SetCount(1);
        }

        public void SetCount(int count)
        {
            var message = GameData.Instance.Localization.Get(eLocalizationId.BONUS_CANDY_BOMB);

            message = string.Format(message, count);

            this.hint.SetText(message);
        }
    }
}

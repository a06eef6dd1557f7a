/*
 * One tile in the gacha candidate list. Initialize fills the icon and shows unowned characters as
 * black silhouettes marked CLICKABLE, while owned ones are AVAILABLE. It also shows the optional
 * "new" label and starts a pulsing animation. Clicking clears the label on this tile and opens the
 * collection panel on top, preset to this character's detail page.
 */
using UnityEngine;

using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;

public class UIGacha_CandidateItem : UIEntity 
{
    public UICharacterIcon characterIcon;
    public UITextMeshShadow descText;
    public ex3DSprite newSprite;
    public UIButton btnItem;

    eCharacterId charId;
    UICollection_CharacterItem.eCollectionStat collectionStat;
    bool isShowNewLabel;

    public void Initialize(eCharacterId char_id, CharacterDto charDto, bool isShowNew)
    {
        charId = char_id;
        isShowNewLabel = isShowNew;

        // Owned characters show their skill level; unowned ones default to 1.
        characterIcon.Set(char_id, 1, (charDto != null) ? charDto.SkillLevel : 1, UICharacterIconSetOptions.None);

        if(charDto == null) {
            characterIcon.sprite.color = Color.black;
            collectionStat = UICollection_CharacterItem.eCollectionStat.CLICKABLE;
        }
        else {
            collectionStat = UICollection_CharacterItem.eCollectionStat.AVAILABLE;
        }

        newSprite.gameObject.SetActive(isShowNew);
        btnItem.AddUniqueEventHandler(OnItemClick);

        // Pulsates between normal scale and 1.05 x 1.1 scale, with 2f passed as the timing
        // argument.
        StartCoroutine(TransformUtils.AnimPulsate(transform, Vector3.one, new Vector3(1.05f,1.1f,1f), 2f));
    }

    public void OnItemClick(UIButton btn)
    {
        if(isShowNewLabel) {
            newSprite.gameObject.SetActive(false);
            isShowNewLabel = false;
        }

        GuiManager.Instance.OpenUIPanel(
            eGUI_Id.GUI_COLLECTION,
            eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE,
            delegate(UIPanel p)
            {
                p.enableTransitionIn = false;
                p.enableTransitionOut = false;
                // This direct cast throws if the opened panel is not a UICollection.
                var collectionPanel = (UICollection)p;
                collectionPanel.characterDetail.characterId = charId;
                collectionPanel.characterDetail.collectionStat = collectionStat;
				collectionPanel.characterDetail.isFromGachaList = true;
                collectionPanel.isOpenDetail = true;
            }, null, null);
    }
}

/*
 * A collection grid button that stores a character id for lookups and fills its icon as a player
 * character or as an enemy.
 */
using TelreVo.Game.Shared;
using UnityEngine;

public class UICharacterCollection_Item : UIButton
{
    public eCharacterId id;
    public UICharacterIcon icon;

    public void Set(eCharacterId char_id, int char_lv, int skill_lv)
    {
        id = char_id;
        icon.Set(id, char_lv, skill_lv, UICharacterIconSetOptions.None, false, false, true);
    }

    public void SetEnemy(eCharacterId char_id, int char_lv, int skill_lv)
    {
        id = char_id;
        icon.SetEnemy(id, char_lv, skill_lv, UICharacterIconSetOptions.None, false, false, true);
    }
}

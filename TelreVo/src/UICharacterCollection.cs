/*
 * Builds a scrolling grid of character buttons from a list of ids and the player's inventory.
 * SetCharacterList appends one item per id, lets an optional callback adjust each item, and hooks
 * clicks that open the info panel for that character. Items can be looked up by index or by their
 * id field, and Clear destroys all items.
 */
using System;
using System.Collections.Generic;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using UnityEngine;

public class UICharacterCollection : UIGrid
{
    public override void Start()
    {
        // Needs a UIScrollView on the same object; it is refreshed once on start.
        var scroll_view = GetComponent<UIScrollView>();
        scroll_view.RefreshView(false);
    }

    public void SetCharacterList(List<eCharacterId> charList, Action<UICharacterCollection_Item> func = null)
    {
        var inventory = Player.Instance.UserState.Dto.Inventory;
        foreach (var charId in charList)
        {
            var obj = Append();
            var item = obj.GetComponent<UICharacterCollection_Item>();
            var charDto = InventoryHelper.GetCharacter(inventory, charId);

            // Characters missing from the inventory show level 0 and skill level 1.
            int level = 0;
            int skillLevel = 1;
            if (charDto != null)
            {
                level = charDto.Level;
                skillLevel = charDto.SkillLevel;
            }

            item.Set(charId, level, skillLevel);

            // Runs after Set, so the callback can change the item after its default setup.
            if (func != null) func(item);

            item.evClick += OnItemClick;
        }
    }

    private void OnItemClick(UIButton btn)
    {
        var item = btn as UICharacterCollection_Item;
        if (item == null) return;
        // Opens the info panel, keeps the previous panel active, and shows the clicked icon's
        // character.
        var panel = GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_INFO, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE) as UIInfo;
        panel.SetCharacter(item.icon.characterId);
    }

    public int GetCharacterCount()
    {
        return _list.Count;
    }

    public UICharacterCollection_Item GetCharacterByIndex(int idx)
    {
        if (idx < 0 || idx >= _list.Count)
            return null;

        return _list[idx] as UICharacterCollection_Item;
    }

    public UICharacterCollection_Item GetCharacter(eCharacterId charId)
    {
        // Returns the first match, so when ids repeat only the first item is found.
        UIEntity item = _list.Find(delegate(UIEntity item_)
        {
            var c = item_ as UICharacterCollection_Item;
            // Matches on the item's id field, which SetCharacterList, Set and SetEnemy assign.
            return c != null && c.id == charId;
        });
        return item as UICharacterCollection_Item;
    }

    public override void Clear()
    {
        if (scrollView != null) scrollView.Clear();
        for (int i = 0; i < _list.Count; i++)
        {
            var item = _list[i];
            if (item != null)
            {
                item.SetActive(false);
                // Items are deactivated first because Unity's Destroy takes effect later, not
                // immediately.
                Destroy(item.gameObject);
            }
        }
        _list.Clear();
    }
}

/*
 * Pairs a character id with its inventory record, or with a blank record when the id is NULL.
 */
using UnityEngine;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

public class Character
{
	public Character(eCharacterId id)
	{
		Id = id;

		if (Id != eCharacterId.NULL) {
			Dto = InventoryHelper.GetCharacter(Player.Instance.UserState.Dto.Inventory, id);
		} else {
			Dto = new CharacterDto();
		}
	}

	public eCharacterId Id { get; set; }
	public CharacterDto Dto { get; set; }
}

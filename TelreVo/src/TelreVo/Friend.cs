/*
 * Wraps a friend's details DTO and copies its favourite flag into its own property so it can
 * change independently; Progression is not set by the constructor and stays null until assigned.
 */
using UnityEngine;
using System.Collections.Generic;

using TelreVo.Game.ServiceModel.Dtos;
 
namespace TelreVo
{
	public class Friend
	{
		public Friend( FriendDetailsDto dto ) {
			Dto = dto;
			IsFavourite = dto.IsFavourite;
		}
		
		public FriendDetailsDto Dto { get; set; }
		
		public List<ProgressionDto> Progression { get; set; }	//< 領域攻略状況
		
		public bool IsFavourite { get; set; }	//< You配下のReproに于いてお気に入りかどうか
	}
	
}

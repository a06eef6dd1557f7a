/*
 * One lunch box slot that pairs an element type with a main character and a sub character.
 */
using System;
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
	[Serializable]
	public class LunchBoxItemDto
	{
		public eElementTypeId ElementType { get; set; }
		public eCharacterId MainCharacter { get; set; }
		public eCharacterId SubCharacter { get; set; }
	}
}

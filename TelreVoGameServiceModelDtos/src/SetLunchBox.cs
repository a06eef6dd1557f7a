/*
 * Submits lunch box items and decorations as two lists, both null unless set.
 */
using System.Collections.Generic;

namespace TelreVo.Game.ServiceModel.Dtos
{
	public class SetLunchBox
	{
		public List<LunchBoxItemDto> LunchBoxSelection { get; set; }
		public List<DecorationDto> DecorationSelection { get; set; }
	}
}

/*
 * Editor-exposed drop settings: a float chance and an integer count.
 */
using TelreVo.Game.Shared;

namespace TelreVo
{
	public class EntityDropProps : EntityProperties
	{
		[EditorFloat("Chance", 0)]
		public float Chance{ get; set; }

		[EditorInt("Count", 0)]
		public int Count{ get; set; }
	}
}

/*
 * Returns the selected item as an int together with an operation status.
 */
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
	public class RouletteSpinResponseDto 
	{
		public int SelectedItem { get; set; }
		public OperationStatus status { get; set; }
	}
}

namespace TelreVo
{
	public partial class Skill_SPP_JET_DRAG_BLOCK
	{
		/// <summary>Indices of this skill's level params.</summary>
		public enum Param
		{
			Count = 0,
		}
	}
}

namespace TelreVo
{
	public partial class Skill_SPP_JET_DIAGONAL_LINE
	{
		/// <summary>Indices of this skill's level params.</summary>
		public enum Param
		{
			Time = 0,
			Width = 1,
		}
	}
}

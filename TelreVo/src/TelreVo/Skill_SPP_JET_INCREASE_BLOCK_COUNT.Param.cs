namespace TelreVo
{
	public partial class Skill_SPP_JET_INCREASE_BLOCK_COUNT
	{
		/// <summary>Indices of this skill's level params.</summary>
		public enum Param
		{
			Time = 0,
		}
	}
}

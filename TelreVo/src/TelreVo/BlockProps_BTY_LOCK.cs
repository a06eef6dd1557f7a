using TelreVo.Game.Shared;
using System;

namespace TelreVo
{
	/// <summary>
	/// Lock properties: seconds before the lock clears itself, play time taken when it does,
	/// matches (1 to 3 in the editor) needed to free it, and the held block to create.
	/// </summary>
	public class BlockProps_BTY_LOCK : BlockProperties
	{
		/// <summary>
		/// Describes the held block; PropsJson is parsed by BlockProperties.Create for this Type
		/// when the lock allocates it.
		/// </summary>
		public class InternalBlock
		{
			public BlockType Type { get; set; }
			public BlockId Id { get; set; }
			public string PropsJson { get; set; }
		}
		
		/// <summary>
		/// 자동으로 락 삭제되기까지 걸리는 시간 (초).
		/// </summary>
		/// <value>The auto clear duration.</value>
		[EditorFloat( "AutoClearDuration", 0f )]
		public float AutoClearDuration{ get; set; }

		/// <summary>
		/// 락 삭제시 줄어드는 시간.
		/// </summary>
		/// <value>The time reduction.</value>
		[EditorFloat( "Time Reduction", 0f )]
		public float TimeReduction{ get; set; }

		/// <summary>
		/// Padlock 을 클리어하는데 필요한 제트의 숫자
		/// </summary>
		/// <value>The req jet count.</value>
		[EditorIntSlider( "Jets to Clear", 1, 3 )]
		public int ReqJetCount{ get; set; }

		/// <summary>
		/// 초기화 할 때 content 블록 정보.
		/// </summary>
		/// <value>The block.</value>
		public InternalBlock Block{ get; set; }
	}
}

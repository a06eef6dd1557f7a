using TelreVo.Game.Shared;
using System;

namespace TelreVo
{
	/// <summary>
	/// Same fields as BlockProps_BTY_LOCK: auto-clear seconds, time reduction, matches (1 to 3) to
	/// free it, and the held block to create.
	/// </summary>
	public class BlockProps_BTY_LOCK_TAP : BlockProperties
	{
		/// <summary>
		/// Held block description; PropsJson holds the properties for that Type.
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

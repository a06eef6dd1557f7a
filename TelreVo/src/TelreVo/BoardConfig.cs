using UnityEngine;

namespace TelreVo
{
	/// <summary>
	/// Scene settings of the board: the anchors of both boards (the second one serves the secret
	/// stage), the slot template and the swap motion.
	/// </summary>
	public class BoardConfig : MonoBehaviour
	{
		public Transform boardAnchor;
		public Transform blocksAnchor;
		public Transform slotsAnchor;
		public Transform boardAnchor2;
		public Transform blocksAnchor2;
		public Transform slotsAnchor2;
		public Slot slotTemplate;
		public AnimationCurve swapMotionT = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
		public Color JoinToDragGroupHighlightColor = Color.white;

		public static BoardConfig Instance { get; private set; }

		void Awake()
		{
			Instance = this;
		}

		void OnDestroy()
		{
			if (Instance == this)
				Instance = null;
		}
	}
}

// Stand-in for the Unity engine: Touch (made by the host or a test through Host.AddTouch).
namespace UnityEngine
{
	public struct Touch
	{
		internal int m_FingerId;
		internal Vector2 m_Position;
		internal Vector2 m_PositionDelta;
		internal TouchPhase m_Phase;

		public int fingerId { get { return m_FingerId; } }
		public Vector2 position { get { return m_Position; } }
		public Vector2 deltaPosition { get { return m_PositionDelta; } }
		public TouchPhase phase { get { return m_Phase; } }
	}
}

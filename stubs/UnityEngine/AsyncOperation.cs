// Stand-in for the Unity engine: AsyncOperation (done once the frame loop has carried it out).
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal bool m_Done;

		public bool isDone { get { return m_Done; } }
		public float progress { get { return m_Done ? 1f : 0f; } }
	}
}

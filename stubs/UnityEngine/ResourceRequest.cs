// Stand-in for the Unity engine: ResourceRequest.
namespace UnityEngine
{
	public sealed class ResourceRequest : AsyncOperation
	{
		internal Object m_Asset;

		public Object asset { get { return m_Asset; } }
	}
}

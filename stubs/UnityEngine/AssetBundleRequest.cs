// Stand-in for the Unity engine: AssetBundleRequest.
namespace UnityEngine
{
	public sealed class AssetBundleRequest : AsyncOperation
	{
		internal Object m_Asset;

		public Object asset { get { return m_Asset; } }
	}
}

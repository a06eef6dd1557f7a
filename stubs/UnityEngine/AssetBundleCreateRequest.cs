// Stand-in for the Unity engine: AssetBundleCreateRequest.
namespace UnityEngine
{
	public sealed class AssetBundleCreateRequest : AsyncOperation
	{
		internal AssetBundle m_Bundle;

		public AssetBundle assetBundle { get { return m_Bundle; } }
	}
}

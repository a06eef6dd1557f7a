// Stand-in for the Unity engine: AssetBundleRequest.
namespace UnityEngine
{
	public sealed class AssetBundleRequest : AsyncOperation
	{
	}
}

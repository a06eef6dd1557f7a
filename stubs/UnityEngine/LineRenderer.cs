// Stand-in for the Unity engine: LineRenderer.
namespace UnityEngine
{
	public sealed class LineRenderer : Renderer
	{
	}
}

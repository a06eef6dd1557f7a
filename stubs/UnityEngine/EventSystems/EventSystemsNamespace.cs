// Stand-in for the Unity engine: the UnityEngine.EventSystems namespace, which the files name in a using only.
namespace UnityEngine.EventSystems
{
	internal static class EventSystemsNamespace
	{
	}
}

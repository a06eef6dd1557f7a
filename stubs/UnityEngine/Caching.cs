// Stand-in for the Unity engine: Caching (the cache of downloaded asset bundles, kept in memory).
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Caching
	{
		internal static Dictionary<string, KeyValuePair<int, byte[]>> s_Cache = new Dictionary<string, KeyValuePair<int, byte[]>>();

		public static bool ready { get { return true; } }

		public static bool IsVersionCached(string url, int version)
		{
			KeyValuePair<int, byte[]> entry;
			return s_Cache.TryGetValue(url, out entry) && entry.Key == version;
		}
	}
}

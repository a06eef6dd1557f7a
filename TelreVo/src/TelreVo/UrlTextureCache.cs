/*
 * Holds up to 50 textures keyed by URL, each stamped with the time it was last read or added. Add
 * skips URLs whose texture is already cached. When the cache is full, Add first removes the entry
 * with the oldest stamp, so the least recently used texture goes first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TelreVo
{
	public static class UrlTextureCache
	{
		class Entry
		{
			public Entry(Texture texture)
			{
				RequestedTicks = DateTime.UtcNow.Ticks;
				Texture = texture;
			}

			public long RequestedTicks { get; set; }
			public Texture Texture { get; set; }
		}

		const int MaxEntries = 50;
		static Dictionary<string, Entry> cache = new Dictionary<string, Entry>(MaxEntries);

		static bool IsFull { get { return cache.Count >= MaxEntries; } }

		public static Texture Get(string url)
		{
			Entry entry = null;
			if (!cache.TryGetValue(url, out entry)) return null;
			entry.RequestedTicks = DateTime.UtcNow.Ticks;
			return entry.Texture;
		}

		public static void Add(string url, Texture texture)
		{
			// Get also refreshes the stamp, so adding a URL again counts as a use.
			if (Get(url) != null) return;
			CleanUp();
			cache.Add(url, new Entry(texture));
		}

		static void CleanUp()
		{
			if (!IsFull) return;

			var oldestUrl = default(string);
			var oldestTicks = long.MaxValue;
			foreach (var item in cache)
			{
				var entry = item.Value;
				var ticks = entry.RequestedTicks;
				if (ticks >= oldestTicks) continue;

				oldestUrl = item.Key;
				oldestTicks = ticks;
			}

			if (!string.IsNullOrEmpty(oldestUrl)) cache.Remove(oldestUrl);
		}
	}
}

using System;
using UnityEngine;

namespace TelreVo
{
	/// <summary>
	/// Small helpers shared by the game: enum parsing, clamping, shuffles, url parts, child lookup
	/// and the device id.
	/// </summary>
	public static class DrUtils
	{
		private const string UdidKey = "DR_UDID";

		/// <summary>
		/// Parses an enum member by name (or number); false, and the default value, when it fails.
		/// </summary>
		public static bool GetEnum<T>(out T value, string name, bool logWarning = true)
		{
			object parsed;
			if (!string.IsNullOrEmpty(name) && Enum.TryParse(typeof(T), name.Trim(), false, out parsed))
			{
				value = (T)parsed;
				return true;
			}
			if (logWarning)
			{
				Debug.LogWarning("DrUtils.GetEnum: no " + typeof(T).Name + " named '" + name + "'");
			}
			value = default(T);
			return false;
		}

		public static int Clamp(int value, int min, int max)
		{
			return value < min ? min : (value > max ? max : value);
		}

		public static float Clamp(float value, float min, float max)
		{
			return value < min ? min : (value > max ? max : value);
		}

		/// <summary>
		/// The numbers from start up to (not including) end, in a random order.
		/// </summary>
		public static void GetShuffledIndices(int start, int end, out int[] indices)
		{
			indices = new int[System.Math.Max(end - start, 0)];
			for (int i = 0; i < indices.Length; i++)
			{
				indices[i] = start + i;
			}
			for (int i = indices.Length - 1; i > 0; i--)
			{
				int j = UnityEngine.Random.Range(0, i + 1);
				int swap = indices[i];
				indices[i] = indices[j];
				indices[j] = swap;
			}
		}

		/// <summary>
		/// The x of item index in a row of count items spaced apart, centred on zero.
		/// </summary>
		public static float GetXAlignPosition(int count, int index, float spacing)
		{
			return (index - (count - 1) * 0.5f) * spacing;
		}

		/// <summary>
		/// The unescaped value of key in a url query ("?r=abc&amp;c=line"); null when it isn't there.
		/// </summary>
		public static string GetUrlEncodedKey(string query, string key)
		{
			if (string.IsNullOrEmpty(query))
			{
				return null;
			}
			foreach (string pair in query.TrimStart('?').Split('&'))
			{
				int eq = pair.IndexOf('=');
				string name = eq < 0 ? pair : pair.Substring(0, eq);
				if (Uri.UnescapeDataString(name) == key)
				{
					return eq < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
				}
			}
			return null;
		}

		public static string UrlEncode(string text)
		{
			return Uri.EscapeDataString(text);
		}

		/// <summary>
		/// The first child of parent with that name, searched through every level when recursive.
		/// </summary>
		public static GameObject FindChildWithName(Transform parent, string name, bool recursive = false)
		{
			for (int i = 0; i < parent.childCount; i++)
			{
				Transform child = parent.GetChild(i);
				if (child.name == name)
				{
					return child.gameObject;
				}
			}
			if (recursive)
			{
				for (int i = 0; i < parent.childCount; i++)
				{
					GameObject found = FindChildWithName(parent.GetChild(i), name, true);
					if (found != null)
					{
						return found;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The id of this install: made once and kept in the player prefs.
		/// </summary>
		public static string DetectUDID()
		{
			string udid = PlayerPrefs.GetString(UdidKey);
			if (string.IsNullOrEmpty(udid))
			{
				udid = Guid.NewGuid().ToString("N");
				PlayerPrefs.SetString(UdidKey, udid);
				PlayerPrefs.Save();
			}
			return udid;
		}
	}
}

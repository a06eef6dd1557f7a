// Stand-in for the Unity engine: Resources (assets the host registered, else files under Host.ResourcesPath; .view files: ViewLoader).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		internal static Dictionary<string, Func<Object>> s_Registered = new Dictionary<string, Func<Object>>();
		static Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();
		static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg" };
		static readonly string[] AudioExtensions = { ".wav", ".mp3", ".ogg" };

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object asset;
			if (!s_Loaded.TryGetValue(path, out asset) || asset == null)
			{
				asset = Find(path);
				if (asset == null)
					return null;
				s_Loaded[path] = asset;
			}
			// Any image can come back as a Sprite here, made on first request with a centred pivot
			// and 100 pixels per unit, whereas Unity gives null unless the texture was imported as
			// a sprite.
			if (systemTypeInstance == typeof(Sprite) && asset is Texture2D)
			{
				Object sprite;
				if (!s_Loaded.TryGetValue(path + ":Sprite", out sprite) || sprite == null)
					s_Loaded[path + ":Sprite"] = sprite = As(asset, typeof(Sprite));
				return sprite;
			}
			return As(asset, systemTypeInstance);
		}

		public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
		/// <summary>
		/// The request is already finished when returned, whereas Unity's LoadAsync loads in the
		/// background over later frames.
		/// </summary>
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			ResourceRequest r = new ResourceRequest();
			r.m_Asset = Load(path, type);
			r.m_Done = true;
			return r;
		}

		/// <summary>
		/// Nothing is unloaded here and the operation comes back already done, unlike Unity, which
		/// frees assets no longer referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			op.m_Done = true;
			return op;
		}

		/// <summary>
		/// Only cache entries holding this object are dropped, whereas Unity unloads the asset from
		/// memory.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (KeyValuePair<string, Object> p in new List<KeyValuePair<string, Object>>(s_Loaded))
				if (ReferenceEquals(p.Value, assetToUnload))
					s_Loaded.Remove(p.Key);
		}

		static Object Find(string path)
		{
			Func<Object> load;
			if (s_Registered.TryGetValue(path, out load))
			{
				Loop.assetDepth++;
				try
				{
					return load();
				}
				finally
				{
					Loop.assetDepth--;
				}
			}
			if (string.IsNullOrEmpty(Host.ResourcesPath))
				return null;
			string dir = Path.Combine(Host.ResourcesPath, Path.GetDirectoryName(path) ?? "");
			string name = Path.GetFileName(path);
			if (!Directory.Exists(dir))
				return null;
			List<string> files = new List<string>();
			foreach (string f in Directory.GetFiles(dir))
				if (Path.GetFileNameWithoutExtension(f) == name && !f.EndsWith(".meta"))
					files.Add(f);
			if (files.Count == 0)
				return null;
			files.Sort(StringComparer.Ordinal);
			if (files[0].EndsWith(".view"))
			{
				Loop.assetDepth++;
				try
				{
					return ViewLoader.Load(files[0]);
				}
				finally
				{
					Loop.assetDepth--;
				}
			}
			return FromBytes(name, Path.GetExtension(files[0]), File.ReadAllBytes(files[0]), typeof(Object));
		}

		// Makes an asset of a file's bytes: an image gives a Texture2D (or a Sprite), a sound an AudioClip,
		// a font a Font (with its material, as an imported font has), anything else a TextAsset.
		internal static Object FromBytes(string name, string extension, byte[] data, Type type)
		{
			extension = extension.ToLowerInvariant();
			Object asset;
			if (Array.IndexOf(ImageExtensions, extension) >= 0 && type != typeof(TextAsset))
			{
				Texture2D tex = new Texture2D(0, 0, TextureFormat.RGBA32, false);
				tex.LoadImage(data);
				asset = tex;
			}
			else if (Array.IndexOf(AudioExtensions, extension) >= 0 || type == typeof(AudioClip))
				asset = new AudioClip();
			else if (extension == ".ttf" || extension == ".otf" || type == typeof(Font))
				asset = new Font() { material = new Material((Shader)null) };
			else
			{
				TextAsset text = new TextAsset();
				text.m_Bytes = data;
				asset = text;
			}
			asset.name = name;
			return As(asset, type);
		}

		static Object As(Object asset, Type type)
		{
			if (type.IsInstanceOfType(asset))
				return asset;
			GameObject go = asset as GameObject;
			if (go != null && typeof(Component).IsAssignableFrom(type))
				return go.GetComponent(type);
			Texture2D tex = asset as Texture2D;
			if (tex != null && type == typeof(Sprite))
				return Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
			return null;
		}

		internal static void Reset()
		{
			s_Loaded.Clear();
			s_Registered.Clear();
		}
	}
}

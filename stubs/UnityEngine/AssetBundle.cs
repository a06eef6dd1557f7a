// Stand-in for the Unity engine: AssetBundle, here a zip archive whose entries are the assets, named by file name.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		Dictionary<string, KeyValuePair<string, byte[]>> m_Entries = new Dictionary<string, KeyValuePair<string, byte[]>>();
		Dictionary<string, Object> m_Loaded = new Dictionary<string, Object>();

		/// <summary>
		/// Unlike Unity's own bundle format, the data must be a zip archive, and entries with the
		/// same file name in another folder or with another extension overwrite each other.
		/// </summary>
		internal static AssetBundle FromBytes(byte[] data)
		{
			try
			{
				AssetBundle bundle = new AssetBundle();
				using (ZipArchive zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
					foreach (ZipArchiveEntry e in zip.Entries)
					{
						if (e.FullName.EndsWith("/"))
							continue;
						MemoryStream ms = new MemoryStream();
						using (Stream s = e.Open())
							s.CopyTo(ms);
						bundle.m_Entries[Path.GetFileNameWithoutExtension(e.Name)] = new KeyValuePair<string, byte[]>(Path.GetExtension(e.Name), ms.ToArray());
					}
				return bundle;
			}
			catch (InvalidDataException)
			{
				Debug.LogError("The asset bundle can't be loaded: it isn't a bundle.");
				return null;
			}
		}

		public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
		{
			AssetBundleCreateRequest r = new AssetBundleCreateRequest();
			r.m_Bundle = FromBytes(binary);
			r.m_Done = true;
			return r;
		}

		public static AssetBundle CreateFromFile(string path)
		{
			return File.Exists(path) ? FromBytes(File.ReadAllBytes(path)) : null;
		}

		public Object Load(string name, Type type)
		{
			KeyValuePair<string, byte[]> entry;
			if (!m_Entries.TryGetValue(name, out entry))
				return null;
			string key = name + ":" + type.Name;
			Object asset;
			if (!m_Loaded.TryGetValue(key, out asset))
				m_Loaded[key] = asset = Resources.FromBytes(name, entry.Key, entry.Value, type);
			return asset;
		}

		public AssetBundleRequest LoadAsync(string name, Type type)
		{
			AssetBundleRequest r = new AssetBundleRequest();
			Load(name, type);
			r.m_Done = true;
			return r;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
				foreach (Object o in m_Loaded.Values)
					if (o != null)
						o.m_Destroyed = true;
			m_Loaded.Clear();
			m_Entries.Clear();
		}
	}
}

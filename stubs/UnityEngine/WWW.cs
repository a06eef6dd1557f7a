// Stand-in for the Unity engine: WWW (real HTTP through HttpClient, in the background).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWW : IDisposable
	{
		static readonly HttpClient s_Client = new HttpClient();
		static readonly List<Task> s_Pending = new List<Task>();
		const int NetworkWaitSeconds = 30;

		volatile bool m_Done;
		string m_Error;
		byte[] m_Bytes = new byte[0];
		Dictionary<string, string> m_Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		AssetBundle m_Bundle;
		int m_CacheVersion = -1;

		public readonly string url;

		public WWW(string url) : this(url, (byte[])null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			Start(postData, headers);
		}

		WWW(string url, int cacheVersion)
		{
			this.url = url;
			m_CacheVersion = cacheVersion;
		}

		void Start(byte[] postData, Dictionary<string, string> headers)
		{
			Task t = Task.Run(() => Send(postData, headers));
			lock (s_Pending)
				s_Pending.Add(t);
		}

		async Task Send(byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				if (url.StartsWith("file://"))
				{
					m_Bytes = File.ReadAllBytes(new Uri(url).LocalPath);
					return;
				}
				HttpRequestMessage req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null)
					req.Content = new ByteArrayContent(postData);
				if (headers != null)
					foreach (KeyValuePair<string, string> h in headers)
						if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
							req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
				using (HttpResponseMessage resp = await s_Client.SendAsync(req))
				{
					m_Bytes = await resp.Content.ReadAsByteArrayAsync();
					// Unity on the device gives the header names in capitals, and the status line as "STATUS".
					m_Headers["STATUS"] = "HTTP/" + resp.Version + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
					foreach (var h in resp.Headers)
						m_Headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					foreach (var h in resp.Content.Headers)
						m_Headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					if (!resp.IsSuccessStatusCode)
						m_Error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
				}
				if (m_Error == null && m_CacheVersion >= 0)
					lock (Caching.s_Cache)
						Caching.s_Cache[url] = new KeyValuePair<int, byte[]>(m_CacheVersion, m_Bytes);
			}
			catch (Exception e)
			{
				m_Error = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
			finally
			{
				m_Done = true;
			}
		}

		// Waits (in real time, up to NetworkWaitSeconds) for the requests in flight, so that a frame
		// sees every answer to a request made in an earlier frame and runs repeat.
		internal static void WaitForPending()
		{
			Task[] tasks;
			lock (s_Pending)
			{
				tasks = s_Pending.ToArray();
				s_Pending.Clear();
			}
			if (tasks.Length > 0)
				Task.WaitAll(tasks, TimeSpan.FromSeconds(NetworkWaitSeconds));
			lock (s_Pending)
				foreach (Task t in tasks)
					if (!t.IsCompleted)
						s_Pending.Add(t);
		}

		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			WWW w = new WWW(url, version);
			KeyValuePair<int, byte[]> cached;
			bool hit;
			lock (Caching.s_Cache)
				hit = Caching.s_Cache.TryGetValue(url, out cached) && cached.Key == version;
			if (hit)
			{
				w.m_Bytes = cached.Value;
				w.m_Done = true;
			}
			else
				w.Start(null, null);
			return w;
		}

		public bool isDone { get { return m_Done; } }
		/// <summary>
		/// Progress jumps straight from 0 to 1 in this stub, unlike Unity, which reports the
		/// fraction downloaded so far.
		/// </summary>
		public float progress { get { return m_Done ? 1f : 0f; } }
		public string error { get { return m_Done ? m_Error : null; } }
		public byte[] bytes { get { return m_Done ? m_Bytes : new byte[0]; } }
		public Dictionary<string, string> responseHeaders { get { return m_Done ? m_Headers : new Dictionary<string, string>(); } }

		public AssetBundle assetBundle
		{
			get
			{
				if (m_Bundle == null && m_Done && m_Error == null)
					m_Bundle = AssetBundle.FromBytes(m_Bytes);
				return m_Bundle;
			}
		}

		/// <summary>
		/// Dispose does nothing in this stub, unlike Unity, where it aborts a request still running
		/// and frees its resources.
		/// </summary>
		public void Dispose() { }
	}
}

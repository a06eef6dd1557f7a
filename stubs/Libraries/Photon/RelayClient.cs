// Stands in for the network under Photon's client and the nearby-messages plug-in: calls to the relay of the game server's stand-in, whose address is the Url of the game's connection.json.
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

namespace ExitGames.Client.Photon.LoadBalancing
{
	internal class RelayEvent
	{
		public byte Code;
		public int Sender;
		public string NickName;
		public byte[] Data;
	}

	internal class RelayReply
	{
		public int Actor;
		public int MaxPlayers;
		public List<RelayEvent> Players = new List<RelayEvent>();
		public List<RelayEvent> Events = new List<RelayEvent>();
		public List<byte[]> Messages = new List<byte[]>();
	}

	internal static class RelayClient
	{
		private static readonly HttpClient http = new HttpClient();

		/// <summary>
		/// The relay's address, or null when connection.json names no Url (no relay: nothing is reached).
		/// </summary>
		internal static string Url
		{
			get
			{
				string path = Path.Combine(Application.persistentDataPath ?? "", "connection.json");
				if (!File.Exists(path))
				{
					return null;
				}
				Dictionary<string, string> settings = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path));
				string url;
				return settings != null && settings.TryGetValue("Url", out url) && !string.IsNullOrEmpty(url) ? url.TrimEnd('/') + "/" : null;
			}
		}

		/// <summary>
		/// POSTs the request to the relay's call of that name; null when there is no relay or it can't be reached.
		/// </summary>
		internal static RelayReply Call(string name, object request)
		{
			string url = Url;
			if (url == null)
			{
				return null;
			}
			try
			{
				StringContent body = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
				HttpResponseMessage response = http.PostAsync(url + "json/reply/" + name, body).Result;
				return response.IsSuccessStatusCode ? JsonConvert.DeserializeObject<RelayReply>(response.Content.ReadAsStringAsync().Result) : null;
			}
			catch (System.AggregateException)
			{
				return null;
			}
		}
	}
}

// Stands in for the game's server process: `dotnet run --project stubs/GameServer -- <port> [Resources folder] [campaigns file]`.
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using JsonFx.Json;
using TelreVo.Game.ServiceModel.Dtos;

namespace TelreVo.Server
{
	public static class Program
	{
		/// <summary>
		/// Serves until stopped (Ctrl+C). The game data comes from the repository's
		/// TelreVo/Resources unless another folder is given; the CDN files from stubs/GameServer/cdn; the campaigns
		/// on offer (none without it) from a JSON list of the game's CampaignDto, such as stubs/GameServer/campaigns.json.
		/// </summary>
		public static void Main(string[] args)
		{
			string root = AppContext.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "TelreVo.sln")))
			{
				root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
			}
			string resources = args.Length > 1 ? args[1] : Path.Combine(root, "TelreVo", "Resources");
			GameServer server = new GameServer(resources, Path.Combine(root, "stubs", "GameServer", "cdn"));
			if (args.Length > 2)
				server.Store.Campaigns.AddRange(JsonReader.Deserialize<List<CampaignDto>>(File.ReadAllText(args[2])));
			server.Start(int.Parse(args[0]));
			Console.WriteLine("Game server stand-in on " + server.Url + " (CDN " + server.Url + "cdn/), game data version " + server.Data.Version + " from " + resources);
			new ManualResetEvent(false).WaitOne();
		}
	}
}

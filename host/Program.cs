// The engine's part for the game: sets the Resources folder and the data dir, builds each scene from its views,
// loads MicroBootstrap and runs frames between the commands typed on standard input.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using Billing;
using TelreVo.Game.Shared;
using UnityEngine;

namespace GameHost
{
	static class Program
	{
		static readonly string[] SceneNames = { "MicroBootstrap", "Boot", "SplashLoader", "Loader", "Main", "NormalStage", "MultiplayerMain" };

		static int Main(string[] args)
		{
			string dataDir = Path.GetFullPath(args.Length > 0 ? args[0] : "data");
			Directory.CreateDirectory(dataDir);
			// Views name the types of the game and of the libraries: their assemblies are loaded before the first view.
			foreach (AssemblyName name in typeof(Program).Assembly.GetReferencedAssemblies())
				Assembly.Load(name);
			Host.ResourcesPath = FindResources();
			Host.PersistentDataPath = dataDir;
			// Unity seeds Random anew at each launch; a second argument seeds it, so that two games started side by
			// side can draw differently (0 when not given, so runs repeat).
			if (args.Length > 1)
				UnityEngine.Random.seed = int.Parse(args[1], CultureInfo.InvariantCulture);
			// The app store sells the game's in-app products: the shop rows paid with money, at their price in dollars.
			foreach (ShopData.ShopItem item in ProtoBuf.Serializer.Deserialize<ShopData>(new MemoryStream(Resources.Load<TextAsset>("GameData/ShopData").bytes)).data)
				if (item.payType == eItemTypeId.IAP)
					BillingStore.AddProduct(ShopData.ShopIdToIAP(item.id), item.payAmount.ToString(CultureInfo.InvariantCulture), "USD");
			foreach (string name in SceneNames)
			{
				string scene = name;
				Host.RegisterScene(scene, () => BuildScene(scene));
			}
			Application.LoadLevel("MicroBootstrap");
			Host.Frame();
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				Console.WriteLine("> " + line);
				try
				{
					if (!Commands.Run(line.Trim()))
						break;
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("Exception: " + e);
				}
			}
			Host.Quit();
			return 0;
		}

		// A scene is every view under Resources/Scenes/<scene>/, instantiated in name order, each root keeping its name.
		static void BuildScene(string scene)
		{
			string dir = Path.Combine(Host.ResourcesPath, "Scenes", scene);
			if (!Directory.Exists(dir))
				return;
			string[] files = Directory.GetFiles(dir, "*.view");
			Array.Sort(files, StringComparer.Ordinal);
			foreach (string file in files)
			{
				GameObject view = Resources.Load<GameObject>("Scenes/" + scene + "/" + Path.GetFileNameWithoutExtension(file));
				GameObject root = (GameObject)UnityEngine.Object.Instantiate(view);
				root.name = view.name;
			}
		}

		static string FindResources()
		{
			for (string dir = AppContext.BaseDirectory; dir != null; dir = Path.GetDirectoryName(dir))
			{
				string res = Path.Combine(dir, "TelreVo", "Resources");
				if (Directory.Exists(res))
					return res;
			}
			return Path.GetFullPath(Path.Combine("TelreVo", "Resources"));
		}
	}
}

// Stands in for the service's copy of the game data: the same Resources files as the client, read into the game's own tables.
using System;
using System.IO;
using Ionic.Zip;
using TelreVo.Game.Shared;

namespace TelreVo.Server
{
	/// <summary>
	/// GameData/GameData (base64 of a zip of protobuf tables) and the version in
	/// Build/_TelreVoVersion ("…r&lt;n&gt;"), found as Resources finds them: any extension.
	/// Without the GameData file the tables stay empty and the clients keep their bundled data.
	/// </summary>
	public class ServerGameData
	{
		public readonly GameDataCommon Tables = new GameDataCommon();
		public int Version { get; private set; }
		/// <summary>
		/// The zip as the client's GameDataDto carries it.
		/// </summary>
		public string Data { get; private set; }
		/// <summary>
		/// The shop's items (GameData/ShopData, protobuf), as the client reads them.
		/// </summary>
		public readonly ShopData Shop = new ShopData();

		public ServerGameData(string resourcesFolder)
		{
			string version = Find(resourcesFolder, "Build", "_TelreVoVersion");
			if (version != null)
			{
				Version = int.Parse(File.ReadAllText(version).Trim().Split('r')[1]);
			}
			string shop = Find(resourcesFolder, "GameData", "ShopData");
			if (shop != null)
			{
				Shop = ProtoBuf.Serializer.Deserialize<ShopData>(new MemoryStream(File.ReadAllBytes(shop)));
			}
			string data = Find(resourcesFolder, "GameData", "GameData");
			if (data == null)
			{
				Console.WriteLine("No game data under " + resourcesFolder);
				return;
			}
			Data = File.ReadAllText(data).Trim();
			using (ZipFile zip = ZipFile.Read(new MemoryStream(Convert.FromBase64String(Data))))
			{
				Tables.ProgressionData = GameData.LoadProtoBuf<ProgressionData>(zip, "GameData/Progression");
				Tables.StageData = GameData.LoadProtoBuf<StageData>(zip, "GameData/StageData");
				Tables.CharacterData = GameData.LoadCharacterData(zip);
				Tables.PlayerData = GameData.LoadProtoBuf<PlayerData>(zip, "GameData/Player");
				Tables.SkillData = GameData.LoadProtoBuf<SkillData>(zip, "GameData/Skill");
				Tables.RewardPackData = GameData.LoadProtoBuf<RewardPackData>(zip, "GameData/RewardPack");
				Tables.ItemTypeData = GameData.LoadProtoBuf<ItemTypeData>(zip, "GameData/ItemTypeData");
				Tables.MissionData = GameData.LoadProtoBuf<MissionData>(zip, "GameData/MissionData");
				Tables.UnlockRequireTypeData = GameData.LoadProtoBuf<UnlockRequireTypeData>(zip, "GameData/UnlockRequireType");
				Tables.StampData = GameData.LoadProtoBuf<StampData>(zip, "GameData/StampData");
				Tables.SnipeBonusData = GameData.LoadProtoBuf<SnipeBonusData>(zip, "GameData/SnipeComboBonus");
			}
		}

		static string Find(string resourcesFolder, string folder, string name)
		{
			string directory = Path.Combine(resourcesFolder, folder);
			if (!Directory.Exists(directory))
			{
				return null;
			}
			string[] files = Directory.GetFiles(directory, name + ".*");
			Array.Sort(files, StringComparer.Ordinal);
			return files.Length > 0 ? files[0] : null;
		}
	}
}

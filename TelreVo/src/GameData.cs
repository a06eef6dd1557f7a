/*
 * Holds game data in a singleton and manages where it comes from: the data bundled with the app, a
 * cached copy stored as JSON in player preferences, and server data. CreateInstance runs first; it
 * builds the font size lookup and makes the cache match the bundled data version.
 * StartLoadFromServer later picks between cached, bundled and server data and hands the result to
 * ResourcesManager. Protobuf files are read from Resources or from zip entries. Language choice
 * and a per-instance font cache keyed by font settings live here too.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Ionic.Zip;
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using DarkTonic.MasterAudio;

public class GameData : GameDataCommon
{
    public delegate void OnLoadProgress(float progress);

    /// <summary>
    /// Checked by LoadClientOnlyData, which skips loading and reports full progress at once when it
    /// is true.
    /// </summary>
    private bool LoadedBody = false;
    float TotalSteps;
    float progress;

    [NonSerialized]
    public Dictionary<string, FontSizeElement> FontSizeMapping = new Dictionary<string, FontSizeElement>();
    /// <summary>
    /// Maps a key built from font name, size, character size and style to a per-font Hashtable; see
    /// GetFontCache.
    /// </summary>
    private Hashtable fontsCache = new Hashtable();

    public static GameData Instance { get; private set; }

    public bool hasRegisteredPushNotification { get; set; }
    public eLanguages currentLanguage { get; set; }
    public eLanguages preferredLanguage { get; set; }
    public FontSizeTable fontSizeTable { get; set; }
    public Localization Localization { get; set; }
    public bool IsReady { get; set; }

    public static void CreateInstance()
    {
        // Only the first call builds the instance; later calls leave it untouched.
        if (GameData.Instance == null)
        {
            GameData.Instance = new GameData();
            GameData.Instance.hasRegisteredPushNotification = false;
            GameData.Instance.currentLanguage = eLanguages.en;
            GameData.Instance.preferredLanguage = eLanguages.en;

            GameData.Instance.fontSizeTable = Resources.Load<FontSizeTable>("UI/Font/_FontSizeTable");
            GameData.Instance.progress = 0.0f;
            if (GameData.Instance.fontSizeTable != null)
            {
                // Later table entries with the same name overwrite earlier ones in the mapping.
                foreach (FontSizeElement element in GameData.Instance.fontSizeTable.sizeTable)
                {
                    GameData.Instance.FontSizeMapping[element.name] = element;
                }
            }

            ProtoBuf.Serializer.FlushPool();
            GameData.Instance.IsReady = false;

            // The cache is kept only when its version equals the bundled one, in either direction:
            // a cached version 12 with bundled version 11 is replaced by bundled data too. A
            // bundled version of 0 clears the cache first.
            int bundledGameDataVersion = GetBundledGameDataVersion();

            // If bundled game data has version zero, it might be corrupted
            // or the app is using some local test data.
            if (bundledGameDataVersion == 0)
            {
                DeleteCachedGameData();
            }

            GameDataDto gameDataDto = GetCachedGameData();
            if (gameDataDto == null || gameDataDto.Version != bundledGameDataVersion)
            {
                gameDataDto = CreateBundledGameDataDto();
                SetCachedGameData(gameDataDto);
            }
        }
    }

    public static int GetActiveGameDataVersion()
    {
        GameDataDto gameDataDto = GetCachedGameData();
        // Reports the cached data's version when a readable cache exists, otherwise the bundled
        // version.
        return (gameDataDto != null) ? gameDataDto.Version : GetBundledGameDataVersion();
    }

    public void LoadClientOnlyData(OnLoadProgress callback = null)
    {
        if (LoadedBody)
        {
            if (callback != null)
            {
                callback(1.0f);
            }
            return;
        }

        this.progress = 0.0f;
        // With one step, the single ShopData load reports progress 1 / 1 = 1.0 to the callback.
        this.TotalSteps = 1.0f; // Number of objects to load

        try
        {
            this.ShopData = LoadProtoBuf<ShopData>("GameData/ShopData");
            if (callback != null)
            {
                callback((this.progress += 1.0f) / this.TotalSteps);
            }
        }
        catch (Exception e)
        {
            // On failure the game enters an error state and the callback receives no progress.
            GameStateManager.Instance.SetErrorGameState("Protobuf Data Error - ", e.Message, "OK");
            return;
        }
    }

    public void StartLoadFromServer(GameDataDto serverDto, ResourcesManager.OnLoadProgress callback = null)
    {
        GameDataDto gameDataDto = GetCachedGameData();
        if ((gameDataDto == null) || (gameDataDto.Data == null))
        {
            gameDataDto = CreateBundledGameDataDto();
        }

        // Any version difference, not only a higher server version, makes the server data replace
        // the current data and be cached. For example, with cached version 12 and server version
        // 11, the server copy is used. A null serverDto keeps the cached or bundled copy.
        if ((serverDto != null) && (serverDto.Version != gameDataDto.Version))
        {
            gameDataDto = serverDto;
            SetCachedGameData(gameDataDto);
        }

        if (gameDataDto == null)
        {
            GameStateManager.Instance.SetErrorGameState("Game Data Error", "No Data", "OK");
            return;
        }

        ResourcesManager.Instance.StartLoadServerGameData(gameDataDto, callback);
    }

    private void LoadProgressionData(ZipFile zip)
    {
        this.ProgressionData = LoadProtoBuf<ProgressionData>(zip, "GameData/Progression");
    }

    private void LoadStageData(ZipFile zip)
    {
        this.StageData = LoadProtoBuf<StageData>(zip, "GameData/StageData");
    }

    public static CharacterData LoadCharacterData()
    {
        return LoadProtoBuf<CharacterData>(@"GameData/CharacterData");
    }

    public static CharacterData LoadCharacterData(ZipFile zip)
    {
        return LoadProtoBuf<CharacterData>(zip, @"GameData/CharacterData");
    }

    public static T LoadProtoBuf<T>(ZipFile zip, string path)
    {
        using (MemoryStream m = new MemoryStream())
        {
            // Entries are looked up by file name without folder or extension, so
            // GameData/Progression reads the entry Progression.
            ZipEntry e = zip[Path.GetFileNameWithoutExtension(path)];
            e.Extract(m);
            // Extract leaves the stream positioned at its end; rewinding lets the deserializer
            // read from the start.
            m.Seek(0, SeekOrigin.Begin);

            return ProtoBuf.Serializer.Deserialize<T>(m);
        }
    }

    public static T LoadProtoBuf<T>(string path)
    {
        // Returns default(T), which is null for class types, when the resource is missing; the
        // asset is unloaded after deserializing.
        TextAsset protoFile = Resources.Load<TextAsset>(path);
        if (null == protoFile)
        {
            return default(T);
        }
        MemoryStream memoryStream = new MemoryStream(protoFile.bytes);
        T result = ProtoBuf.Serializer.Deserialize<T>(memoryStream);
        Resources.UnloadAsset(protoFile);
        memoryStream.Close();
        memoryStream.Dispose();
        return result;
    }

    /// <summary>
    /// Picks currentLanguage in this order: the preferred language if its bundle is local; else the
    /// stored previous language, if it parses, is not any and its bundle is local; else English.
    /// When the preferred language differs from currentLanguage, its bundle is requested as well,
    /// without switching to it here.
    /// </summary>
    public void CheckPreferredLanguage()
    {
        preferredLanguage = GetPreferredLanguage();

        if(ResourcesManager.Instance.IsLanguageBundleAvailableLocal(preferredLanguage) == true)
        {
          currentLanguage = preferredLanguage;
        }
        else
        {
          eLanguages previousLanguage = eLanguages.en;
          if (PlayerPrefs.HasKey(PlayerPreference.ePreferences.previousLanguage.ToString()))
          {
              string storedLanguage = PlayerPrefs.GetString(PlayerPreference.ePreferences.previousLanguage.ToString());
              try
              {
                  previousLanguage = (eLanguages)Enum.Parse(typeof(eLanguages), storedLanguage);
              }
              catch (Exception)
              {
                  previousLanguage = eLanguages.en;
              }
          }
          if (previousLanguage == eLanguages.any || !ResourcesManager.Instance.IsLanguageBundleAvailableLocal(previousLanguage))
          {
              previousLanguage = eLanguages.en;
          }

          currentLanguage = previousLanguage;
        }

        ResourcesManager.Instance.RequestLanguageBundle(currentLanguage);
        if(currentLanguage != preferredLanguage)
        {
          ResourcesManager.Instance.RequestLanguageBundle(preferredLanguage);
        }
    }

    public static eLanguages GetPreferredLanguage()
    {
        eLanguages preferredLanguage;

        // A stored value that fails to parse falls back to the device language without overwriting
        // the stored value. When nothing is stored, the device language is saved so later calls
        // read it back.
        if (PlayerPreference.HasKey(PlayerPreference.ePreferences.language))
        {
            string storedLanguage = PlayerPrefs.GetString(PlayerPreference.ePreferences.language.ToString());
            try
            {
                preferredLanguage = (eLanguages)Enum.Parse(typeof(eLanguages), storedLanguage);
            }
            catch (Exception)
            {
                preferredLanguage = Languages.GetDeviceLanguageCode();
            }
        }
        else
        {
            preferredLanguage = Languages.GetDeviceLanguageCode();
            PlayerPreference.Set(PlayerPreference.ePreferences.language, preferredLanguage.ToString());
        }

        return preferredLanguage;
    }

    public bool Initialize()
    {
        return InitializeLanguage();
    }

    /// <summary>
    /// Returns false if building Localization for currentLanguage throws; a missing stored country
    /// code falls back to SG.
    /// </summary>
    private bool InitializeLanguage()
    {
        try
        {
            Localization = new Localization(currentLanguage);
        }
        catch (Exception)
        {
            return false;
        }

        string countryCode = PlayerPrefs.GetString ("DR_CountryCode");
        if (string.IsNullOrEmpty (countryCode)) 
        {
            countryCode = "SG";
        }
        Localization.SetDeviceCountryCode (countryCode);

        return true;
    }

    public void FlushFontCache()
    {
        fontsCache.Clear();
    }

    public Hashtable GetFontCache(string fontName, int fontSize, float charSize = 0f, FontStyle fontStyle = FontStyle.Normal)
    {
        // Example: font Main, size 24, charSize 1.7 and Bold give the key Main_24_1_1. charSize is
        // truncated, so 1.2 and 1.9 share one entry. The inner Hashtable is created on first
        // request and kept until FlushFontCache.
        string key = string.Format("{0}_{1}_{2}_{3}", fontName, fontSize, (int)charSize, (int)fontStyle);

        if (!fontsCache.Contains(key))
        {
            fontsCache.Add(key, new Hashtable());
        }

        return (Hashtable)fontsCache[key];
    }

    private static GameDataDto CreateBundledGameDataDto()
    {
        // The data text comes from GameData/GameData, while the version is read from a separate
        // file by GetBundledGameDataVersion.
        TextAsset textAsset = Resources.Load<TextAsset>("GameData/GameData");
        return new GameDataDto
        {
            Version = GetBundledGameDataVersion(),
            Data = textAsset.text
        };
    }

    private static GameDataDto GetCachedGameData()
    {
        // Returns null when no cache is stored or its JSON cannot be read, which makes callers
        // fall back to bundled data.
        if (!PlayerPreference.HasKey(PlayerPreference.ePreferences.gameData))
        {
            return null;
        }

        try
        {
            return JSONWrapper.Deserialize<GameDataDto>(PlayerPreference.Get(PlayerPreference.ePreferences.gameData));
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static void SetCachedGameData(GameDataDto gameData)
    {
        // Errors while serializing or storing are swallowed, so callers get no signal that caching
        // failed.
        try
        {
            PlayerPreference.Set(PlayerPreference.ePreferences.gameData, JSONWrapper.Serialize<GameDataDto>(gameData));
        }
        catch (Exception)
        {
        }
    }

    private static void DeleteCachedGameData()
    {
        PlayerPreference.Delete(PlayerPreference.ePreferences.gameData);
    }

    private static int GetBundledGameDataVersion()
    {
        try
        {
            // Takes the number after the first 'r' in the trimmed version text: r42 gives 42, and
            // r42r7 also gives 42. A missing file, a missing 'r' or a non-numeric part gives 0,
            // which CreateInstance treats as a reason to clear the cache.
            TextAsset textAsset = Resources.Load("Build/_TelreVoVersion") as TextAsset;
            string version = textAsset.text.Trim();
            return int.Parse(version.Split(new char[] { 'r' })[1]);
        }
        catch (Exception)
        {
            return 0;
        }
    }
}

/// <summary>
/// Event data carrying a loader's progress, state and error.
/// </summary>
public class LoaderEventArgs : EventArgs
{
    public float Progress    { get; set; }
    public LoaderState State { get; set; }
    public LoaderError Error { get; set; }
}

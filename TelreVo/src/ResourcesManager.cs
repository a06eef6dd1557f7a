/*
 * Loads game assets and data for the running scene through a single static Instance. Object loads
 * look in asset bundle files extracted under AssetCacheDir, then fall back to Resources. Requested
 * bundle URLs, used here for language bundles, are queued and fetched one at a time: Update starts
 * the Downloader coroutine, checks its result on later frames and makes at most three attempts per
 * URL. A separate flow reads a JSON manifest, downloads the zips it lists, extracts them into the
 * cache and writes a version marker. Another coroutine fills GameData from a base64 zip. Both
 * flows report progress through one shared static LoaderEventArgs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TelreVo;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Text;
using Ionic.Zip;
using ProtoBuf;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;

public class ResourcesManager : MonoBehaviour
{
    
    /// <summary>
    /// Created in Awake by the first instance only; ReleaseAll calls its Release.
    /// </summary>
    public AudioResourcesManager Audio { get; set;}
    #region Monster Bundle Stuff

    /// <summary>
    /// Queue of URLs waiting to be fetched; Update takes from index 0, so requests are served in
    /// the order they were made.
    /// </summary>
    List<string> RequestURLs = new List<string>();
    /// <summary>
    /// One key per requested URL. A null value means the fetch is pending or its latest attempt
    /// failed. After three failed attempts the key is removed, and IsLanguageBundleFailed reads
    /// that as failure.
    /// </summary>
    Dictionary<string, AssetBundle> AllBundles = new Dictionary<string, AssetBundle>();

    /// <summary>
    /// Non-null only while a web download is in progress; GetDownloaderProgress reads it.
    /// </summary>
    WWW DynamicWWW = null;
    /// <summary>
    /// True from the start of Downloader until its end; while it is set, Update does not judge the
    /// result.
    /// </summary>
    bool IsDownloaderRunning = false;
    AssetBundleCreateRequest StaticBundleAsync = null;
    int RetryCount = 0;
    /// <summary>
    /// Empty means no URL is being fetched; Update then takes the next one from the queue.
    /// </summary>
    string CurrentRequestURL = string.Empty;

    #endregion

    // SDF Font related
    Dictionary<string, Material> fontMaterialCache = new Dictionary<string, Material>();

    #region original TelreVo asset downloading stuffs

    /// <summary>
    /// Static, so it is shared by every instance. Keys are paths relative to AssetCacheDir, and
    /// each file is opened at most once until UnloadAssetBundles clears the map.
    /// </summary>
    private static Dictionary<string, AssetBundleReference> assetBundleRefs = new Dictionary<string, AssetBundleReference>();

    /// <summary>
    /// Progress accumulated over all listed zips. Each zip's download adds half of its 1/count
    /// share, and extraction adds its uncompressed bytes over the manifest total, times 0.5.
    /// </summary>
    float assetDownloadProgress;
    /// <summary>
    /// Cleared before each extraction and set back to true only when WriteAssetBundleToCache runs
    /// to its end, so the download loop can tell that an extraction aborted.
    /// </summary>
    bool assetBundleExtractSuccess;

    #endregion

    #region monster game stuff

    /// <summary>
    /// The one object that every progress callback receives; each CreateProgressArgs or
    /// SetProgressError call overwrites it, so a callee that keeps a reference sees later changes.
    /// </summary>
    static LoaderEventArgs progressArgs = new LoaderEventArgs();

    #endregion

    // ------------------------------ Monster Methods
    #region Monster Methods

    public static ResourcesManager Instance { get; private set; }

    /// <summary>
    /// Ends with a slash; relative paths are appended to it by plain concatenation.
    /// </summary>
    public static string AssetCacheDir { get; private set; }

    /// <summary>
    /// Stays 0 until the cache check or a complete download succeeds, then holds the manifest
    /// version.
    /// </summary>
    public static int AssetBundleVersion { get; private set; }

    /// <summary>
    /// Only the first instance claims Instance and sets these statics; any later instance leaves
    /// them as they are. The global _SDF vector set here is a default that SetupSDFParameter
    /// replaces later.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;

            AssetBundleVersion = 0;
            AssetCacheDir = Application.persistentDataPath + "/AssetCache/";

            // SDF
            Vector4 sdfParam = new Vector4(0.5f, 0.51f, 0.4f, 0.002f);
            Shader.SetGlobalVector("_SDF", sdfParam);

            Audio = new AudioResourcesManager();
        }
    }

    #region Monster Asset Load, Unload Methods

    /// <summary>
    /// Needs Instance from Awake. Returns null for a reference type T when neither the cache nor
    /// Resources has the asset.
    /// </summary>
    public static T Load<T>(string path)
    {
        object obj = Instance.LoadInternal(path, typeof(T));
        return (T)obj;
    }

    /// <summary>
    /// Runs the load on Instance's coroutine. op only receives isOk = true; the loaded object is
    /// not passed back through it.
    /// </summary>
    public static IEnumerator LoadAsync<T>(string path, DrAsyncOperation op)
    {
        yield return Instance.StartCoroutine(Instance.LoadAsyncInternal(path, typeof(T), op));
    }

    public static void Unload(UnityEngine.Object obj)
    {

        Resources.UnloadAsset(obj);
    }

    UnityEngine.Object LoadInternal(string path, Type type)
    {
        // Tries the cached bundle file AssetCacheDir + path first. Only on null does it fall back
        // to Resources with the extension dropped, e.g. "UI/Icon.png" becomes "UI/Icon".
        UnityEngine.Object obj = LoadFromAssetBundle(path, type);
        return obj == null ? Resources.Load(System.IO.Path.ChangeExtension(path, null), type) : obj;
    }

    IEnumerator LoadAsyncInternal(string path, Type type, DrAsyncOperation op)
    {
        LoadFromAssetBundleAsync(path, type);
        op.isOk = true;
        yield return new WaitForEndOfFrame();
    }

    #endregion

    /// <summary>
    /// Only pending entries (null values) make this false. An empty dictionary gives true, and
    /// entries removed after failing do not block it.
    /// </summary>
    public bool AllBundlesReady()
    {
        foreach (KeyValuePair<string, AssetBundle> kp in AllBundles)
        {
            if (kp.Value == null)
            {
                return false;
            }
        }
        return true;
    }

    public bool IsBundleReady(string url)
    {
        AssetBundle b = null;
        if (AllBundles.TryGetValue(url, out b))
        {
            if (b != null)
            {
                return true;
            }
        }
        return false;
    }

    public void RequestAssetBundle(string url)
    {
        // Requesting a URL that is already pending or loaded does nothing. A URL that was removed
        // after failing or unloading is queued again.
        if (AllBundles.ContainsKey(url))
        {
            return;
        }

        // Catches a URL that is still queued after UnloadAllAssetBundles cleared the dictionary.
        if (RequestURLs.IndexOf(url) != -1)
        {
            return;
        }

        RequestURLs.Add(url);
        // The null placeholder makes IsBundleReady report false and IsLanguageBundleFailed report
        // false until the fetch ends.
        AllBundles.Add(url, null);
    }

    public void UnloadAllAssetBundles()
    {
        foreach (KeyValuePair<string, AssetBundle> kp in AllBundles)
        {
            if (kp.Value != null)
            {
                // Unload(true) also destroys objects already loaded from the bundle.
                kp.Value.Unload(true);
            }
        }
        // Also drops pending placeholders, so their later results count as failures.
        AllBundles.Clear();
    }

    public void UnloadAssetBundle(string url)
    {
        AssetBundle b = null;
        if (AllBundles.TryGetValue(url, out b))
        {
            if (b != null)
            {
                b.Unload(true);
            }

            // The key is removed even while a fetch for it is pending.
            AllBundles.Remove(url);
        }
    }

    public void ReleaseAll()
    {
        fontMaterialCache.Clear();
        UnloadAllAssetBundles();

        Audio.Release();
    }

    public string GetLanguageBundleURL(eLanguages eLang)
    {
        // Builds CdnUrl + "Assets/Android/" + enum name + ".bytes"; for a value named Foo that is
        // ".../Assets/Android/Foo.bytes".
        string url = Connection.Instance.CdnUrl + "Assets/";

        url += "Android/";
            
        return url + eLang.ToString() + ".bytes";
    }

    public string GetResourceBundlePath()
    {
        // Folder under Resources where a bundle may ship inside the build as a TextAsset.
        return "Platform/Android/Bundles/";
    }

    public bool IsLanguageBundleAvailableLocal(eLanguages eLang)
    {
        string bundle_path = GetLanguageBundleURL(eLang);

        // Keeps the text after the last slash or backslash. LastIndexOfAny gives -1 when there is
        // none, so +1 keeps the whole string. The extension is then cut, e.g. ".../Foo.bytes"
        // becomes "Foo".
        string static_bundle_name = bundle_path.Substring(bundle_path.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
        int dot_idx = static_bundle_name.LastIndexOf('.');
        if (dot_idx != -1)
        {
            static_bundle_name = static_bundle_name.Substring(0, dot_idx);
        }
        TextAsset bundle_asset = Resources.Load(GetResourceBundlePath() + static_bundle_name, typeof(TextAsset)) as TextAsset;

        if (bundle_asset != null)
        {
            return true; // loacl assets is avaible
        }
        // Otherwise checks Unity's cache for this URL at the current game data version.
        return Caching.IsVersionCached(bundle_path, GetBundleVersion());
    }

    public bool IsLanguageBundleReady(eLanguages eLang)
    {
        string url = GetLanguageBundleURL(eLang);
        return IsBundleReady(url);
    }

    public bool IsLanguageBundleFailed(eLanguages eLang)
    {
        string url = GetLanguageBundleURL(eLang);
        // True whenever there is no entry: after three failed attempts, but also when the bundle
        // was never requested or has been unloaded.
        return !AllBundles.ContainsKey(url);
    }

    public void RequestLanguageBundle(eLanguages eLang)
    {
        string url = GetLanguageBundleURL(eLang);
        RequestAssetBundle(url);
    }

    public void UnloadAllOtherLanguageBundle(eLanguages eLang)
    {
        // Walks enum values 0 to 9 and unloads each except eLang; URLs that were never requested
        // are skipped by UnloadAssetBundle.
        for (int i = 0; i < 10; i++)
        {
            if (i == (int)eLang)
            {
                continue;
            }
            else
            {
                string url = GetLanguageBundleURL((eLanguages)i);
                UnloadAssetBundle(url);
            }
        }
    }

    public Font GetCurrentFont(bool isDynamic, bool isSDF)
    {
        string lang_str = GameData.Instance.Localization.LanguageStr;
        string font_name = GameData.Instance.fontSizeTable.GetFont(GameData.Instance.Localization.Language);
        // A dynamic font gets no suffix; a static one gets "_<lang>_sdf" for SDF or "_<lang>_bm"
        // otherwise.
        string postfix_str = string.Empty;
        if (!isDynamic && isSDF)
        {
            postfix_str = "_" + lang_str + "_sdf";
        }
        if (!isDynamic && !isSDF)
        {
            postfix_str = "_" + lang_str + "_bm";
        }

        string bundle_path = GetLanguageBundleURL(GameData.Instance.Localization.Language);
        // The indexer throws KeyNotFoundException if the current language's bundle was never
        // requested or was removed; it returns null while the bundle is still pending.
        AssetBundle bundle_asset = AllBundles[bundle_path];
        if (bundle_asset == null)
        {
            return null;
        }
        return bundle_asset.Load(font_name + postfix_str, typeof(Font)) as Font;
    }

    public LanguageTable GetLanguageDB(eLanguages eLang)
    {
        string bundle_path = GetLanguageBundleURL(eLang);
        AssetBundle bundle_asset = AllBundles[bundle_path];
        if (bundle_asset == null)
        {
            return null;
        }
        // The table is stored in the bundle as a TextAsset named after the enum value and holds
        // protobuf bytes for LanguageTable.
        TextAsset entity_asset = bundle_asset.Load(eLang.ToString(), typeof(TextAsset)) as TextAsset;
        MemoryStream ms = new MemoryStream(entity_asset.bytes);

        LanguageTable localization_table = Serializer.Deserialize<LanguageTable>(ms);
        ms.Close();
        ms.Dispose();

        return localization_table;
    }

    public Material GetSDFFontMaterial(Material source, string lang, bool has_shadow, bool drop_shadow)
    {
        // The key encodes language and flags, e.g. lang "en", has_shadow true, drop_shadow false
        // gives "en_1_0" and the _Outline shader. source is not part of the key, so a later call
        // with another source gets back the material holding the first texture.
        string mat_key = lang + "_" + (has_shadow ? 1 : 0) + "_" + (drop_shadow ? 1 : 0);
        Material mat = null;
        if (fontMaterialCache.TryGetValue(mat_key, out mat))
        {
            return mat;
        }

        string shader_name = "Geisha/FontSDF";
        if (has_shadow)
        {
            if (drop_shadow)
            {
                shader_name += "_Shadow";
            }
            else
            {
                shader_name += "_Outline";
            }
        }
        mat = new Material(Shader.Find(shader_name));

        mat.mainTexture = source.mainTexture;

        fontMaterialCache.Add(mat_key, mat);
        return mat;
    }

    /// <summary>
    /// Example with the defaults thickness 3 and textureSize 1000: w = 0.003, y = min(0.5 + 0.045,
    /// 0.95) = 0.545, z = max(0.5 - 0.3, 0.05) = 0.2, and x stays 0.495. y reaches its cap at
    /// thickness 30, and z reaches its floor at thickness 4.5.
    /// </summary>
    public void SetupSDFParameter(eLanguages lang)
    {
        Vector4 sdfParam = new Vector4(0.495f, 0.51f, 0.4f, 0.002f);

        // The lookup key follows the same "_<lang>_sdf" pattern as the static SDF font names in
        // GetCurrentFont.
        string font_key = GameData.Instance.fontSizeTable.GetFont(lang) + "_" + lang.ToString() + "_sdf";
        float thickness = 3;
        int textureSize = 1000;
        FontSizeElement fontElement = null;
        if (GameData.Instance.FontSizeMapping.TryGetValue(font_key, out fontElement))
        {
            thickness = fontElement.thickness;
            textureSize = fontElement.textureSize;
        }

        sdfParam.w = (thickness / (float)textureSize); // texture size.
        sdfParam.y = Mathf.Min((0.5f + thickness * 0.015f), 0.95f);
        sdfParam.z = Mathf.Max((0.5f - thickness * 0.1f), 0.05f);
        Shader.SetGlobalVector("_SDF", sdfParam);
    }

    /// <summary>
    /// The same version is used for the Unity cache check and for LoadFromCacheOrDownload, so a new
    /// version number makes previously cached bundles count as missing.
    /// </summary>
    int GetBundleVersion()
    {

        return GameDataCommon.Version;

    }

    /// <summary>
    /// Serves CurrentRequestURL. A copy bundled under Resources with the same file name is
    /// preferred and built from memory. Otherwise the bundle comes from Unity's cache or the
    /// network. On a web error the entry stays null, and Update counts that as a failed attempt.
    /// </summary>
    IEnumerator Downloader()
    {
        IsDownloaderRunning = true;

        // Unity's cache must be ready before LoadFromCacheOrDownload can be used.
        while (!Caching.ready)
        {
            yield return null;
        }

        string static_bundle_name = CurrentRequestURL.Substring(CurrentRequestURL.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
        int dot_idx = static_bundle_name.LastIndexOf('.');
        if (dot_idx != -1)
        {
            static_bundle_name = static_bundle_name.Substring(0, dot_idx);
        }
        TextAsset bundle_asset = Resources.Load(GetResourceBundlePath() + static_bundle_name, typeof(TextAsset)) as TextAsset;
        if (bundle_asset != null && bundle_asset.bytes != null)
        {
            StaticBundleAsync = AssetBundle.CreateFromMemory(bundle_asset.bytes);
            while (!StaticBundleAsync.isDone)
            {
                yield return null;
            }
            AllBundles[CurrentRequestURL] = StaticBundleAsync.assetBundle;
            StaticBundleAsync = null;
        }
        else
        {
            DynamicWWW = WWW.LoadFromCacheOrDownload(CurrentRequestURL, GetBundleVersion());
            yield return DynamicWWW;
            if (DynamicWWW == null)
            {
                GameStateManager.Instance.SetConnectionErrorGameState();
                yield return null;
            }
            else if (!String.IsNullOrEmpty(DynamicWWW.error))
            {
                // Leaves the entry null so that Update retries.
                DynamicWWW.Dispose();
                DynamicWWW = null;
            }
            else
            {
                AllBundles[CurrentRequestURL] = DynamicWWW.assetBundle;
                DynamicWWW.Dispose();
                DynamicWWW = null;
            }
        }

        // Clearing the flag lets the next Update call inspect AllBundles for the result.
        IsDownloaderRunning = false;
        yield return null;
    }

    public float GetDownloaderProgress()
    {
        // Also 0 when the bundle was built from a copy under Resources, since no web request
        // exists then.
        if (DynamicWWW == null)
        {
            return 0f;
        }
        else
        {
            return DynamicWWW.progress;
        }
    }

    /// <summary>
    /// A per-frame state machine. When idle it dequeues a URL and starts Downloader. While
    /// Downloader runs it waits. Afterwards it either finishes or retries. Trace for a URL that
    /// keeps failing: attempt 1 sets RetryCount to 1, attempt 2 sets it to 2, attempt 3 sets it to
    /// 3, which is not below 3, so the entry is removed. That is three attempts in total.
    /// </summary>
    void Update()
    {
        if (String.IsNullOrEmpty(CurrentRequestURL))
        {
            if (RequestURLs.Count > 0)
            {
                CurrentRequestURL = RequestURLs[0];
                RequestURLs.RemoveAt(0);
                RetryCount = 0;
                // An empty queued URL leaves CurrentRequestURL empty, so the next frame dequeues
                // the following entry.
                if (!String.IsNullOrEmpty(CurrentRequestURL))
                {
                    // Other coroutines on this component, such as asset download and game data
                    // loading, keep running.
                    StartCoroutine(Downloader());
                }
            }
        }
        else
        {
            if (IsDownloaderRunning)
            {
                return;
            }

            if (AllBundles[CurrentRequestURL] == null)
            {
                RetryCount++;
                if (RetryCount < 3)
                {
                    if (!String.IsNullOrEmpty(CurrentRequestURL))
                    {
                        StartCoroutine(Downloader());
                    }
                }
                else
                {
                    // Removing the key is how the failure becomes visible to
                    // IsLanguageBundleFailed.
                    AllBundles.Remove(CurrentRequestURL);
                    CurrentRequestURL = string.Empty;
                }
            }
            else
            {
                CurrentRequestURL = string.Empty;
            }
        }
    }

    #endregion

    #region Download Asset Bundles
    /// <summary>
    /// Unloads every bundle opened from cache files, including their loaded objects. Returns
    /// Unity's unload-unused operation so the caller can wait for it.
    /// </summary>
    public static AsyncOperation UnloadAssetBundles()
    {
        foreach (KeyValuePair<string, AssetBundleReference> entry in assetBundleRefs)
        {
            entry.Value.Bundle.Unload(true);
        }
        assetBundleRefs.Clear();
        return Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Receives the shared progressArgs object, not a fresh copy.
    /// </summary>
    public delegate void OnLoadProgress(LoaderEventArgs args);

    public void StartLoadServerGameData(GameDataDto gameDataDto, ResourcesManager.OnLoadProgress progressCallback)
    {
        StartCoroutine(LoadServerGameData(gameDataDto, progressCallback));
    }

    public void StartAssetBundleDownload(ResourcesManager.OnLoadProgress progressCallback)
    {
        StartCoroutine(BeginAssetBundleDownload(progressCallback));
    }

    /// <summary>
    /// The manifest comes from FallbackCdnUrl with trailing slashes trimmed and ".nocache/"
    /// appended, so a base "X/" becomes "X.nocache/Assets/Android/Assets.json". The zips themselves
    /// come from CdnUrl.
    /// </summary>
    IEnumerator BeginAssetBundleDownload(ResourcesManager.OnLoadProgress progressCallback)
    {
        string noCacheBaseUrl = Connection.Instance.FallbackCdnUrl.TrimEnd('/') + ".nocache/";
        AssetsVersionDto assets;
        using (WWW www = new WWW(noCacheBaseUrl + GetAssetUrl("Assets.json")))
        {
            while (!www.isDone)
            {
                // Reports 0 progress every frame while the manifest downloads.
                progressCallback.Invoke(CreateProgressArgs(0f, LoaderState.Downloading));
                yield return new WaitForEndOfFrame();
            }

            bool isSuccess = string.IsNullOrEmpty(www.error);
            if (!isSuccess)
            {
                progressCallback.Invoke(SetProgressError(LoaderError.DownloadError));
                yield break;
            }

            assets = JSONWrapper.Deserialize<AssetsVersionDto>(Encoding.UTF8.GetString(www.bytes));
        }

        yield return StartCoroutine(DownloadAssetBundles("Assets", assets, progressCallback));
    }

    // monster version of LoadServerGameData
    IEnumerator DownloadAssetBundles(string assetName, AssetsVersionDto assets, ResourcesManager.OnLoadProgress progressCallback)
    {
        // Zips are listed in the manifest under CdnUrl. They are skipped when the version marker
        // matches; otherwise the cache is wiped, each zip is downloaded and extracted in turn, and
        // the marker is written last.
        progressCallback.Invoke(CreateProgressArgs(0f, LoaderState.Downloading));

        Directory.CreateDirectory(AssetCacheDir);
        AssetBundleVersion = 0;

        // The name only keys the marker file: for version 7 the marker is AssetCacheDir +
        // "Assets_7.zip.version" and holds "7".
        string assetPath = assetName + "_" + assets.Version + ".zip";
        string baseUrl = Connection.Instance.CdnUrl;

        if (IsAssetBundleCached(assetPath, assets.Version))
        {
            progressCallback.Invoke(CreateProgressArgs(1f, LoaderState.Downloading));
            AssetBundleVersion = assets.Version;

            yield break;
        }

        try
        {
            // On a cache miss the whole cache folder goes, including older markers and extracted
            // files; errors are ignored. Extraction recreates the folders it needs.
            Directory.Delete(AssetCacheDir, true);
        }
        catch (Exception ex)
        {
            // nop
        }

        assetDownloadProgress = 0f;
        // With zero paths the loop is skipped, the flag stays true and the marker is still
        // written.
        int assetCount = assets.Paths.Count;

        assetBundleExtractSuccess = true;

        for (int i = 0; i < assetCount; i++)
        {
            string assetUrl = baseUrl + GetAssetUrl(assets.Paths[i]);

            // Before each download it waits two frames, unloads unused assets and runs a full
            // garbage collection, freeing memory before the next zip's bytes arrive.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            AsyncOperation res = Resources.UnloadUnusedAssets();
            while (!res.isDone)
            {
                yield return new WaitForEndOfFrame();
            }
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();

            // Stops when the previous extraction aborted before finishing.
            if (!assetBundleExtractSuccess)
            {
                break;
            }

            using (WWW www = new WWW(assetUrl))
            {
                long freeSpace = DiskSpace.FreeSpace;
                long initialFreeSpace = freeSpace;

                do
                {
                    freeSpace = DiskSpace.FreeSpace;
                    // Checked every frame of the download against the value reported by
                    // DiskSpace.FreeSpace.
                    if (freeSpace < 100000) // not enough space
                    {
                        progressCallback.Invoke(SetProgressError(LoaderError.NotEnoughStorage));
                        yield break;
                    }

                    if (www.error != null)
                    {
                        progressCallback.Invoke(SetProgressError(LoaderError.DownloadError));
                        yield break;
                    }

                    // estimated progress
                    float currProgress = (www.progress / assetCount) * 0.5f;

                    progressCallback.Invoke(
                        CreateProgressArgs(
                            Mathf.Min(assetDownloadProgress + currProgress, 0.999f),
                            LoaderState.Downloading
                        )
                    );

                    yield return new WaitForEndOfFrame();
                } while (!www.isDone);

                // With 4 zips this adds 0.125 once the download finishes.
                assetDownloadProgress += (1f / assetCount) * 0.5f;
                assetBundleExtractSuccess = false;

                // Extraction runs as a nested coroutine, and this loop resumes only when it ends,
                // successfully or not.
                yield return StartCoroutine(WriteAssetBundleToCache(www, assets, progressCallback));
            }
        }

        if (!assetBundleExtractSuccess)
        {
            progressCallback.Invoke(SetProgressError(LoaderError.DownloadError));
            yield break;
        }

        // The marker is written only after every zip extracted, so an interrupted run leaves no
        // marker and the next run downloads again.
        if (!WriteAssetBundleCacheVersion(assetPath, assets.Version))
        {
            progressCallback.Invoke(SetProgressError(LoaderError.WriteError));
            yield break;
        }

        // CreateProgressArgs resets Error on every call, so only an error recorded after the last
        // one reaches this branch.
        if (progressArgs.Error != LoaderError.None)
        {
            progressCallback.Invoke(progressArgs);
        }
        else
        {
            progressCallback.Invoke(CreateProgressArgs(1f, LoaderState.Idle));
            AssetBundleVersion = assets.Version;
        }

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        System.GC.Collect();
        System.GC.WaitForPendingFinalizers();
    }

    /// <summary>
    /// Decodes the base64 payload as a zip and reads 11 tables in order, yielding a frame after
    /// each. After the third table, progress is 3/11 ≈ 0.27. IsReady is false from the start and
    /// becomes true only after all tables load; an exception ends the coroutine with it still
    /// false.
    /// </summary>
    IEnumerator LoadServerGameData(GameDataDto gameDataDto, ResourcesManager.OnLoadProgress callback)
    {

        float progress = 0f;
        float totalSteps = 11.0f;

        using (MemoryStream inputMs = new MemoryStream(Convert.FromBase64String(gameDataDto.Data)))
        using (ZipFile zip = ZipFile.Read(inputMs))
        {
            GameData.Instance.IsReady = false;

            GameData.Instance.ProgressionData = GameData.LoadProtoBuf<ProgressionData>(zip, "GameData/Progression");
            callback(CreateProgressArgs(++progress / totalSteps, LoaderState.Loading));
            yield return new WaitForEndOfFrame();

            GameData.Instance.StageData = GameData.LoadProtoBuf<StageData>(zip, "GameData/StageData");
            callback(CreateProgressArgs(++progress / totalSteps, LoaderState.Loading));
            yield return new WaitForEndOfFrame();

            GameData.Instance.CharacterData = GameData.LoadCharacterData(zip);
            callback(CreateProgressArgs(++progress / totalSteps, LoaderState.Loading));
            yield return new WaitForEndOfFrame();

            GameData.Instance.PlayerData = GameData.LoadProtoBuf<PlayerData>(zip, "GameData/Player");
            callback(CreateProgressArgs(++progress / totalSteps, LoaderState.Loading));
            yield return new WaitForEndOfFrame();

            GameData.Instance.SkillData = GameData.LoadProtoBuf<SkillData>(zip, "GameData/Skill");
            callback(CreateProgressArgs(++progress / totalSteps, LoaderState.Loading));
            yield return new WaitForEndOfFrame();

            GameData.Instance.RewardPackData = GameData.LoadProtoBuf<RewardPackData>(zip, "GameData/RewardPack");
            callback(CreateProgressArgs(++progress / totalSteps, LoaderState.Loading));
            yield return new WaitForEndOfFrame();

            GameData.Instance.ItemTypeData = GameData.LoadProtoBuf<ItemTypeData>(zip, "GameData/ItemTypeData");
            callback(CreateProgressArgs(++progress / totalSteps, LoaderState.Loading));
            yield return new WaitForEndOfFrame();

            GameData.Instance.MissionData = GameData.LoadProtoBuf<MissionData>(zip, "GameData/MissionData");
            callback(CreateProgressArgs(++progress / totalSteps, LoaderState.Loading));
            yield return new WaitForEndOfFrame();

            GameData.Instance.UnlockRequireTypeData = GameData.LoadProtoBuf<UnlockRequireTypeData>(zip, "GameData/UnlockRequireType");
            callback(CreateProgressArgs(++progress / totalSteps, LoaderState.Loading));
            yield return new WaitForEndOfFrame();

            GameData.Instance.StampData = GameData.LoadProtoBuf<StampData>(zip, "GameData/StampData");
            callback(CreateProgressArgs(++progress / totalSteps, LoaderState.Loading));
            yield return new WaitForEndOfFrame();

            GameData.Instance.SnipeBonusData = GameData.LoadProtoBuf<SnipeBonusData>(zip, "GameData/SnipeComboBonus");
            callback(CreateProgressArgs(++progress / totalSteps, LoaderState.Loading));
            yield return new WaitForEndOfFrame();

            // Created empty rather than read from the zip, and not counted as a progress step.
            GameData.Instance.RouletteData = new RouletteData();

            GameData.Instance.IsReady = true;
            callback(CreateProgressArgs(1f, LoaderState.Idle));

            yield return null;
        }
    }

    /// <summary>
    /// Opens AssetCacheDir + path once and keeps it in assetBundleRefs. A file that fails to open
    /// returns null and is not recorded, so a later call tries again.
    /// </summary>
    TelreVo.AssetBundleReference GetAssetBundleRef(string path)
    {
        AssetBundleReference bundleRef = null;
        if (!assetBundleRefs.TryGetValue(path, out bundleRef))
        {
            string assetPath = AssetCacheDir + path;
            AssetBundle bundle = AssetBundle.CreateFromFile(assetPath);
            if (null == bundle)
            {
                return null;
            }

            bundleRef = new TelreVo.AssetBundleReference()
            {
                Bundle = bundle
            };
            assetBundleRefs.Add(path, bundleRef);
        }

        return bundleRef;
    }

    UnityEngine.Object LoadFromAssetBundle(string path, Type type)
    {
        TelreVo.AssetBundleReference bundleRef = GetAssetBundleRef(path);
        if (bundleRef == null)
        {
            return null;
        }

        // The asset inside the bundle is named after the file, e.g. "ui/star.bundle" loads "star".
        return bundleRef.Bundle.Load(Path.GetFileNameWithoutExtension(path), type);
    }

    AssetBundleRequest LoadFromAssetBundleAsync(string path, Type type)
    {
        TelreVo.AssetBundleReference bundleRef = GetAssetBundleRef(path);
        if (bundleRef == null)
        {
            return null;
        }

        // Returns null when the bundle file is missing, otherwise a request the caller can wait
        // on.
        return bundleRef.Bundle.LoadAsync(Path.GetFileNameWithoutExtension(path), type);
    }

    string GetAssetUrl(string relativePath)
    {

        // Relative path inside the CDN, shared by the manifest and the zip URLs.
        return "Assets/Android/" + relativePath;

    }

    /// <summary>
    /// Reads the downloaded bytes as an in-memory zip and writes each file entry to AssetCacheDir +
    /// its name, overwriting existing files. Progress is uncompressed bytes over the manifest's
    /// TotalUncompressedSize.
    /// </summary>
    IEnumerator WriteAssetBundleToCache(WWW www, AssetsVersionDto assets, ResourcesManager.OnLoadProgress progressCallback)
    {

        using (MemoryStream inputMs = new MemoryStream(www.bytes))
        using (ZipFile zip = ZipFile.Read(inputMs))
        {
            long freeSpace = DiskSpace.FreeSpace;
            long totalSpaceUsed = 0;

            for (int i = 0; i < zip.Count; i++)
            {
                ZipEntry e = zip[i];
                if (e.IsDirectory)
                {
                    continue;
                }
                // GetFullPath resolves ".." segments, so an entry such as "../x" lands outside the
                // cache and is skipped.
                string entryPath = Path.GetFullPath(AssetCacheDir + e.FileName);
                if (!IsInsideAssetCacheDir(entryPath))
                {
                    continue;
                }
                string dir = System.IO.Path.GetDirectoryName(entryPath);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                using (FileStream entryFs = new FileStream(entryPath, FileMode.Create))
                {
                    e.Extract(entryFs);
                    totalSpaceUsed += e.UncompressedSize;
                }

                // Compares against free space measured before extraction began. The check runs
                // after each write, so the entry that crosses the limit is already on disk when
                // this stops with the flag still false.
                if (totalSpaceUsed > freeSpace)
                {
                    progressCallback.Invoke(SetProgressError(LoaderError.NotEnoughStorage));
                    yield break;
                }

                // Example: 400 bytes written out of a total of 1000 adds 0.2. The total spans all
                // zips, so their sum adds up to 0.5 when the manifest figure matches.
                float currProgress = ((float)totalSpaceUsed / (float)assets.TotalUncompressedSize) * 0.5f;
                progressCallback.Invoke(
                    CreateProgressArgs(
                        Mathf.Min(assetDownloadProgress + currProgress, 0.999f),
                        LoaderState.Extracting
                    )
                );

                yield return new WaitForEndOfFrame();
            }

            // Commits this zip's extraction share so the next zip builds on it.
            assetDownloadProgress = Mathf.Min(assetDownloadProgress + ((float)totalSpaceUsed / (float)assets.TotalUncompressedSize) * 0.5f, 0.999f);
        }

        // Reached only when no entry ran out of space.
        assetBundleExtractSuccess = true;

        yield return null;
    }

    /// <summary>
    /// A trailing separator is added to the root so a sibling such as "AssetCache2/..." does not
    /// pass as a prefix match of "AssetCache". The comparison is ordinal and therefore
    /// case-sensitive.
    /// </summary>
    static bool IsInsideAssetCacheDir(string fullPath)
    {
        string root = Path.GetFullPath(AssetCacheDir);
        if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
        {
            root += Path.DirectorySeparatorChar;
        }
        return fullPath.StartsWith(root, StringComparison.Ordinal);
    }

    bool WriteAssetBundleCacheVersion(string assetPath, int version)
    {

        // The marker holds the version as plain text. On a write exception the shared args get
        // WriteError and false is returned.
        string versionPath = GetAssetVersionPath(assetPath);
        try
        {
            File.WriteAllText(versionPath, version.ToString());
            return true;
        }
        catch (Exception)
        {
            SetProgressError(LoaderError.WriteError);
            return false;
        }

    }

    bool IsAssetBundleCached(string assetPath, int version)
    {

        string versionPath = GetAssetVersionPath(assetPath);
        try
        {
            // A missing file, a read failure or text that is not an integer all count as not
            // cached.
            return File.Exists(versionPath) && version == int.Parse(File.ReadAllText(versionPath));
        }
        catch (Exception)
        {
            // nop
            return false;
        }

    }

    string GetAssetCachePath(string assetPath)
    {

        return AssetCacheDir + assetPath;

    }

    string GetAssetVersionPath(string assetPath)
    {

        return GetAssetCachePath(assetPath) + ".version";

    }

    static LoaderEventArgs CreateProgressArgs(float progress, LoaderState state, LoaderError error = LoaderError.None)
    {

        // Overwrites all three fields, so any earlier error is cleared unless one is passed in.
        progressArgs.Progress = progress;
        progressArgs.Error = error;
        progressArgs.State = state;

        return progressArgs;

    }

    static LoaderEventArgs SetProgressError(LoaderError error)
    {
        try
        {
            // Progress becomes 1 when any version marker exists and 0 when the cache folder is
            // missing; otherwise it keeps its last value.
            string[] versionFiles = System.IO.Directory.GetFiles(AssetCacheDir, "*.version");
            if (versionFiles.Length > 0)
            {
                progressArgs.Progress = 1f;
            }
        }
        catch (DirectoryNotFoundException dirEx)
        {
            progressArgs.Progress = 0f;
        }

        progressArgs.Error = error;
        progressArgs.State = LoaderState.Error;

        return progressArgs;

    }

    #endregion
}

/*
 * Sets up game audio: one persistent AudioListener and two MasterAudio playlists, main and puzzle,
 * filled with the clips named by the constants here. Load runs first. It replaces any listener it
 * made earlier, disables an AudioListener already in the scene, creates a new one that survives
 * scene loads, and then rebuilds both playlists. Songs are added either as clips loaded at once or
 * as resource-file entries that MasterAudio loads by path. Release stops all MasterAudio sound,
 * destroys the listener and unloads the two clips this class keeps.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class AudioResourcesManager
{
  /// <summary>
  /// Names passed to MasterAudio.GrabPlaylist; LoadMusic clears and refills the playlists with
  /// these names each time it runs.
  /// </summary>
  public const string PlaylistNameMain = "bgm.of.full.course.main";
  public const string PlaylistNamePuzzle = "bgm.of.full.course.puzzle";
  public const string PlaylistControllerName = "PlaylistController";

  // Main テーマ
  // マップBGM
  public const string ClipNameMapLoop = "BGM_MAP_DEFAULT_00";
  /// <summary>
  /// Clip and transition names are resource file names under the Audio/ folder, which
  /// AddSongToPlaylist prefixes. ClipNameTutorialLoop is added to both playlists.
  /// </summary>
  public const string ClipNameMultiplayerMap = "BGM_MAP_MULTIPLAYER_00";
  // ボックス画面BGM
  public const string ClipNameBentoBox = "BGM_BOX_BENTO_00";
  public const string ClipNameBentoBoxLoop = "BGM_BOX_BENTO_01";
  // タイトル画面BGM
  public const string ClipNameTitleDisplay = "SE_TITLE_DISPLAY_00";
  // ガチャ画面BGM 
  public const string ClipNameGacha = "BGM_GACHA_SCREEN_00";
  public const string ClipNameTutorialLoop = "BGM_STAGE_TUTORIAL_01";


  // Puzzle テーマ
  // ゲームBGM
  public const string ClipNameTutorial = "BGM_STAGE_TUTORIAL_00";
  public const string ClipNameNormal = "BGM_STAGE_NORMAL_00";
  public const string ClipNameMultiplayer = "BGM_STAGE_MULTIPLAYER_00";
  public const string ClipNameMultiplayerLoop = "BGM_STAGE_MULTIPLAYER_01";
  public const string ClipNameBoss = "BGM_STAGE_BOSS_00";
  public const string ClipNameBonus = "BGM_STAGE_BONUS_00";
  public const string ClipNameSecret = "BGM_STAGE_SECRET_00";
  public const string ClipNameFever = "BGM_STAGE_FEVERTIME_00";
  public const string ClipNameFeverEnd = "BGM_STAGE_FEVERTIME_01";
  // リザルト画面のBGM
  public const string ClipNameResult = "BGM_STAGE_RESULT_SCREEN_00";
  // ステージクリアSE
  public const string ClipNameStageClearNormal = "SE_STAGE_CLEAR_NORMAL_00";
  public const string ClipNameStageClearBoss = "SE_STAGE_CLEAR_BOSS_00";
  // ゲームオーバーSE
  public const string ClipNameStageGameOver00 = "SE_STAGE_GAME_OVER_00";
  public const string ClipNameStageGameOver01 = "SE_STAGE_GAME_OVER_01";
  // ゲームスローダウンSE
  public const string ClipNameStageTimeAlert00 = "BGM_STAGE_TIME_ALERT_00";

  // トランジションSE
  public const string TransitionAudioStage = "SE_STAGE_START_STINGER_00";
  public const string TransitionAudioMultiplayerStage = "SE_STAGE_START_MULTIPLAYER_STINGER_00";
  public const string TransitionAudioBoss = "ST_STAGE_BOSS_TRANSITION_00";

  /// <summary>
  /// Kept so that Release can unload them; the other clips loaded here are referenced only through
  /// the playlists.
  /// </summary>
  private AudioClip mainBgm;
  private AudioClip puzzleBgm;
  public GameObject Listener { get; private set;}
  /// <summary>
  /// Instantiated at most once per manager; later calls to LoadMapSoundGroup return without loading
  /// again.
  /// </summary>
  private GameObject mapSoundGroup;

  public static float FeverEndDuration { get; private set; }

  public AudioResourcesManager()
  {

  }

  public void Load()
  {
    if (null != Listener)
    {
      GameObject.Destroy(Listener);
    }

    // FindObjectOfType returns a single listener, so only that one is disabled, leaving the new
    // GlobalListener as the active one.
    AudioListener globalListener = GameObject.FindObjectOfType<AudioListener>();
    if (globalListener != null)
    {
      globalListener.enabled = false;
    }

    Listener = new GameObject("GlobalListener", typeof(AudioListener));
    GameObject.DontDestroyOnLoad(Listener);

    this.LoadMusic();
  }

  public void LoadMapSoundGroup()
  {
    if (mapSoundGroup != null)
    {
      return;
    }

    // The prefab is loaded through ResourcesManager, and a copy of it is instantiated and
    // activated.
    GameObject soundGroup = ResourcesManager.Load<GameObject>("Audio/MapSoundGroup.prefab");
    mapSoundGroup = (GameObject)GameObject.Instantiate(soundGroup);
    mapSoundGroup.SetActive(true);
  }

  private void LoadMusic()
  {
    /* メインテーマ */
    MasterAudio.Playlist playlist = MasterAudio.GrabPlaylist(PlaylistNameMain);
    // Clearing first keeps repeated Load calls from adding each song twice. Override mode with a
    // crossfade time of zero switches songs with no crossfade.
    playlist.MusicSettings.Clear();
    playlist.crossfadeMode = MasterAudio.Playlist.CrossfadeTimeMode.Override;
    playlist.crossFadeTime = 0.0f;
    /* マップBGM */  this.mainBgm = AddSongToPlaylist(AudioResourcesManager.ClipNameMapLoop, AudioResourcesManager.PlaylistNameMain);
    /* ボックスBGM */ AddSongToPlaylist(AudioResourcesManager.ClipNameBentoBox, AudioResourcesManager.PlaylistNameMain, false);
    /* ボックスBGM */ AddSongToPlaylist(AudioResourcesManager.ClipNameBentoBoxLoop, AudioResourcesManager.PlaylistNameMain);
    /* タイトルBGM */ AddSongToPlaylist(AudioResourcesManager.ClipNameTitleDisplay, AudioResourcesManager.PlaylistNameMain, false);
    /* カシャカシャBGM */ AddSongToPlaylist(AudioResourcesManager.ClipNameGacha, AudioResourcesManager.PlaylistNameMain);
    /* チュートリアルBGM（ループ）*/ AddSongToPlaylist(AudioResourcesManager.ClipNameTutorialLoop, AudioResourcesManager.PlaylistNameMain);
    /* ステージマルチプレイ */ AddSongToPlaylist(AudioResourcesManager.ClipNameMultiplayerMap, AudioResourcesManager.PlaylistNameMain);

    /* ステージゲームサウンド */
    playlist = MasterAudio.GrabPlaylist(PlaylistNamePuzzle);
    // Same reset as for the main playlist, applied before the puzzle songs are added.
    playlist.MusicSettings.Clear();
    playlist.crossfadeMode = MasterAudio.Playlist.CrossfadeTimeMode.Override;
    playlist.crossFadeTime = 0.0f;
    /* ノーマル */ puzzleBgm = AddSongToPlaylist(AudioResourcesManager.ClipNameNormal, AudioResourcesManager.PlaylistNamePuzzle);
    /* マルチプレイスタート */ AddSongToPlaylist(AudioResourcesManager.ClipNameMultiplayer, PlaylistNamePuzzle, false, MasterAudio.AudioLocation.ResourceFile);
    /* マルチプレイループ */ AddSongToPlaylist(AudioResourcesManager.ClipNameMultiplayerLoop, AudioResourcesManager.PlaylistNamePuzzle, true);
    /* ボス */ AddSongToPlaylist(AudioResourcesManager.ClipNameBoss, AudioResourcesManager.PlaylistNamePuzzle);
    /* ボーナス */ AddSongToPlaylist(AudioResourcesManager.ClipNameBonus, AudioResourcesManager.PlaylistNamePuzzle);
    /* シークレット */ AddSongToPlaylist(AudioResourcesManager.ClipNameSecret, AudioResourcesManager.PlaylistNamePuzzle);
    /* フィーバー */ AddSongToPlaylist(AudioResourcesManager.ClipNameFever, AudioResourcesManager.PlaylistNamePuzzle);
    /* リザルト */ AddSongToPlaylist(AudioResourcesManager.ClipNameResult, AudioResourcesManager.PlaylistNamePuzzle, false, MasterAudio.AudioLocation.ResourceFile);
    /* ステージノーマルクリア */ AddSongToPlaylist(AudioResourcesManager.ClipNameStageClearNormal, AudioResourcesManager.PlaylistNamePuzzle, false, MasterAudio.AudioLocation.ResourceFile);
    /* ステージボスクリア */ AddSongToPlaylist(AudioResourcesManager.ClipNameStageClearBoss, AudioResourcesManager.PlaylistNamePuzzle, false, MasterAudio.AudioLocation.ResourceFile);
    /* ステージゲームオーバー */ AddSongToPlaylist(AudioResourcesManager.ClipNameStageGameOver00, AudioResourcesManager.PlaylistNamePuzzle, false, MasterAudio.AudioLocation.ResourceFile);
    /* ステージゲームオーバー */ AddSongToPlaylist(AudioResourcesManager.ClipNameStageGameOver01, AudioResourcesManager.PlaylistNamePuzzle, false, MasterAudio.AudioLocation.ResourceFile);
    /* ピンチ */ AddSongToPlaylist(AudioResourcesManager.ClipNameStageTimeAlert00, AudioResourcesManager.PlaylistNamePuzzle);
    /* チュートリアル */  AddSongToPlaylist(AudioResourcesManager.ClipNameTutorial, AudioResourcesManager.PlaylistNamePuzzle, false, MasterAudio.AudioLocation.ResourceFile);
    /* チュートリアル（ループ）*/ AddSongToPlaylist(AudioResourcesManager.ClipNameTutorialLoop, AudioResourcesManager.PlaylistNamePuzzle, true, MasterAudio.AudioLocation.ResourceFile);

    // Adds the map loop clip, already loaded for the main playlist, to the puzzle playlist as the
    // same clip object. This relies on mainBgm having been set earlier in this method.
    MasterAudio.AddSongToPlaylist(AudioResourcesManager.PlaylistNamePuzzle, mainBgm);

    // Start and boss transition stingers are registered as non-looping resource-file entries at
    // the end of the puzzle playlist.
    AddSongToPlaylist(AudioResourcesManager.TransitionAudioStage, AudioResourcesManager.PlaylistNamePuzzle, false, MasterAudio.AudioLocation.ResourceFile);
    AddSongToPlaylist(AudioResourcesManager.TransitionAudioMultiplayerStage, AudioResourcesManager.PlaylistNamePuzzle, false, MasterAudio.AudioLocation.ResourceFile);
    AddSongToPlaylist(AudioResourcesManager.TransitionAudioBoss, AudioResourcesManager.PlaylistNamePuzzle, false, MasterAudio.AudioLocation.ResourceFile);

    // Global MasterAudio settings, applied after both playlists are built: the playlist master
    // volume and the multiplier used while music is ducked.
    MasterAudio.PlaylistMasterVolume = 0.63f;
    MasterAudio.Instance.DuckedVolumeMultiplier = 0.17f;
  }

  /// <summary>
  /// Clip mode loads the clip immediately and returns it. ResourceFile mode only adds a
  /// MusicSetting holding the Audio/ path for MasterAudio to load later, and returns null. With
  /// default arguments the song is a looping, preloaded clip. Example: ClipNameBoss resolves to
  /// Audio/BGM_STAGE_BOSS_00.
  /// </summary>
  private AudioClip AddSongToPlaylist(string path, string playlistName, bool loop = true, MasterAudio.AudioLocation audioLoc = MasterAudio.AudioLocation.Clip)
  {
      string filePath = "Audio/" + path;
      AudioClip bgm = null;

      switch (audioLoc)
      {
          case MasterAudio.AudioLocation.Clip:
              bgm = Resources.Load<AudioClip>(filePath);
              MasterAudio.AddSongToPlaylist(playlistName, bgm, loop);
              break;
          case MasterAudio.AudioLocation.ResourceFile:
              var playlist = MasterAudio.GrabPlaylist(playlistName);
              // If the playlist is not found, nothing is added and null is returned.
              if (playlist == null)
              {
                  return bgm;
              }
              var setting = new MusicSetting
              {
                  songName = path,
                  resourceFileName = (filePath),
                  audLocation = MasterAudio.AudioLocation.ResourceFile,
                  isExpanded = true,
                  isLoop = loop,
                  pitch = 1f,
                  volume = 1f
              };
              playlist.MusicSettings.Add(setting);
              break;
      }
      return bgm;
  }

  /// <summary>
  /// Unloads only mainBgm and puzzleBgm. A later Load builds a new listener and refills the
  /// playlists, loading those clips again.
  /// </summary>
  public void Release()
  {
    MasterAudio.StopEverything();

    if (null != Listener)
    {
      GameObject.Destroy(Listener);
    }
    Resources.UnloadAsset(this.mainBgm);
    Resources.UnloadAsset(this.puzzleBgm);
  }
}

/*
 * Collects shared enums, integer ids and delegate signatures used across several namespaces,
 * covering analytics events, stage flow, board input, block attribute flags, damage sources,
 * languages, network callbacks, and settings enums for load balancing, chat, byte order, native
 * dialogs and the Adjust SDK. None of it holds state or runs logic. What matters to a maintainer
 * is the numeric values: some enums give explicit numbers, some end in a count member equal to the
 * number of members before it, and the flag enums combine bitwise.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace TelreVo
{
  /// <summary>
  /// No values are given, so StartStage is 0 through QuitStage at 27, and inserting a member
  /// renumbers every member after it.
  /// </summary>
  public enum AnalyticsEvent
  {
    StartStage,
    ElixerSent,
    InviteSent,
    TreasureBox,
    AllClear,
    StarStick,
    Coins,
    Score,
    InApp,
    CharacterUse,
    SkillUse,
    Gacha,
    GameOver,
    ClearStage,
    Purchase,
    CoinAdd,
    CoinUse,
    DiamondAdd,
    DiamondUse,
    TicketAdd,
    TicketUse,
    CandyAdd,
    CandyUse,
    CandyTicketAdd,
    CandyTicketUse,
    SalePurchase,
    ClearStageSend,
    QuitStage
  }
}

namespace TelreVo
{
  public delegate void VoidEventHandler();
  public delegate void ValueIntEventHandler(int value);
  public delegate void ValueIntGroupEventHandler(int value, Group group);
  public delegate void ValueBoolEventHandler(bool value);
  public delegate void ValueFloatEventHandler(float value);
  public delegate void PositionEventHandler(Vector3 position);
  public delegate void PositionValueEventHandler(Vector3 position, float value);
  /// <summary>
  /// With several subscribers, invoking a delegate that returns a value gives back only the last
  /// handler's result; BlockEventHandler below behaves the same way.
  /// </summary>
  public delegate bool GroupEventHandler(Group group);
  public delegate void GroupsEventHandler(List<Group> groups);
  public delegate void UnlockEventHandler();
  public delegate void BoardEventHandler();
  public delegate void SwapStageEventHandler(Stage from, Stage to);
  public delegate void SlotEventHandler(Slot slot);
  public delegate void SlotBoolEventHandler(Slot slot, bool state);
  public delegate void SlotListEventHandler(List<Slot> slots);
  public delegate void GameObjectEventHandler(GameObject obj);
  public delegate void GroupBlocksRemovedEventHandler(Group group, int removedCount);
  public delegate void BlockUnlockedEventHandler(Group group, Block block);
  public delegate void MatchStreakEventHandler(int streak, Block block);
  public delegate void BlockRemovedEventHandler(Group group, Block block, DamageMetadata meta);
  public delegate void PendingBlockEventHandler(int column, Block block);
  public delegate void EndDragEventHandler(Slot slot, bool didMatch, bool didDragMatch);
  public delegate void BeginAddNewBlocksHandler();
  public delegate void BombDetonateEventHandler(Slot slot, DamageMetadata meta);
  public delegate Block BlockEventHandler(Block block);
  public delegate void DragGroupRefresh(List<Block> blocks);
}

namespace TelreVo
{
  public enum StageState
  {
    /// <summary>
    /// Numbered explicitly from 0 to 15, so reordering these lines does not change any state's
    /// value.
    /// </summary>
    Intro = 0,
    Play = 1,
    SpawnEnemyWave = 2,
    WaitEnemyInPlace = 3,
    ShowHint = 4,
    ShowMultiplayerFriends = 5,
    ShowPurchasedBombs = 6,
    LastHitEnemyDeath = 7,
    WaitForStageFinished = 8,
    StageClearAnimation = 9,
    ElixirFinished = 10,
    PendingContinue = 11,
    GameOver = 12,
    Result = 13,
    Shutdown = 14,
    MultiplayerWaitForAssignWave = 15
  }
}

namespace TelreVo
{
  public static class PresentId
  {
    /// <summary>
    /// Character, Coins and Block take 0 to 2 and Count is 3, so a valid id satisfies 0 &lt;= id
    /// &lt; Count, while Empty at -1 falls outside that range.
    /// </summary>
    public const int Character = 0;
    public const int Coins = 1;
    public const int Block = 2;
    public const int Count = 3;
    public const int Empty = -1;
  }
}

namespace TelreVo
{
  public enum BoardInputState
  {
    WaitForInput,
    Drag,
    /// <summary>
    /// NumStates is 2, the number of real states before it.
    /// </summary>
    NumStates
  }
}

namespace TelreVo
{
  public enum eCoinVisualType
  {
    COIN,
    BIG_COIN,
    COIN_BAG,
    RANDOM
  }
}

namespace TelreVo
{
  public enum CharacterRole
  {
    Main,
    Sub,
    /// <summary>
    /// Count is 2 for Main and Sub; None comes after it at 3, so a loop running up to Count never
    /// reaches None.
    /// </summary>
    Count,
    None
  }
}

namespace TelreVo
{
  [Flags]
  public enum BlockAttributes
  {
    /// <summary>
    /// Every named value is a single bit, so values are combined with | and tested with &amp;; for
    /// example, CanMatch | CanSwap is 0x6. HasFlag(None) is always true because None is 0.
    /// </summary>
    None = 0x0,
    CanMatch = 0x2,
    CanSwap = 0x4,
    AllowFallThrough = 0x8,
    CanDrop = 0x10,
    CanDetonate = 0x20,
    CanDrag = 0x40,
    CanSelect = 0x80,
    CanBeTakenByMonster = 0x100
  }
}

namespace TelreVo
{
  public enum DamageSource
  {
    NULL,
    JET,
    CHARGEDJET,
    HERO,
    BOMB,
    ALLCLEAR,
    SKILL,
    SNIPESLAM,
    AUTOMATCH,
    SNIPE,
    SNIPEAPPEND,
    TAP,
    TAP_CRITICAL,
    MPSKILLCOMBO,
    BLACK_HOLE,
    /// <summary>
    /// NULL is 0, the default value of the enum; COUNT is 15, the number of sources before it.
    /// </summary>
    COUNT
  }
}

namespace TelreVo.Game.Shared
{
  public enum eLanguages
  {
    en,
    ja,
    ko,
    zh_cn,
    zh_tw,
    id,
    th,
    ru,
    ar,
    hi,
    /// <summary>
    /// COUNT is 10 for the ten languages listed before it, and any comes after it at 11.
    /// </summary>
    COUNT,
    any
  }
}

namespace TelreVo.Net
{
  public delegate bool ErrorCallback(TelreVo.Game.ServiceModel.Dtos.ErrorResponse response);
  public delegate bool GlobalErrorCallback(Request request, TelreVo.Game.ServiceModel.Dtos.ErrorResponse response);
  public delegate void ResponseCallback(Response response);
  public delegate void MessageCallback(string message);
}

namespace ExitGames.Client.Photon.Chat
{
  /// <summary>
  /// This enum has the same byte values as the one in the LoadBalancing namespace, but the two are
  /// distinct types, so passing one where the other is expected needs a cast.
  /// </summary>
  public enum CustomAuthenticationType : byte
  {
    Custom = 0,
    Steam = 1,
    Facebook = 2,
    None = 255 // 0xFF
  }
}

namespace ExitGames.Client.Photon.LoadBalancing
{
  public enum LobbyType : byte
  {
    Default = 0,
    SqlLobby = 2,
    AsyncRandomLobby = 3
  }

  public enum JoinType
  {
    CreateRoom,
    JoinRoom,
    JoinRandomRoom,
    JoinOrCreateRoom
  }

  [Flags]
  public enum PropertyTypeFlag : byte
  {
    None = 0,
    Game = 1,
    Actor = 2,
    /// <summary>
    /// Equals 0x03, the union of the Game and Actor bits.
    /// </summary>
    GameAndActor = Actor | Game, // 0x03
  }

  public enum ReceiverGroup : byte
  {
    Others = 0,
    All = 1,
    MasterClient = 2,
  }

  public enum JoinMode : byte
  {
    Default = 0,
    CreateIfNotExists = 1,
    Rejoin = 2,
    RejoinOnly = 3,
  }

  public enum MatchmakingMode : byte
  {
    FillRoom = 0,
    SerialMatching = 1,
    RandomMatching = 2,
  }

  public enum CustomAuthenticationType : byte
  {
    Custom = 0,
    Steam = 1,
    Facebook = 2,
    None = byte.MaxValue

  }
}

namespace MiscUtil.Conversion
{
  public enum Endianness
  {
    /// <summary>
    /// Little-endian - the least significant byte is first.
    /// </summary>
    LittleEndian,
    /// <summary>
    /// Big-endian - the least significant byte is last.
    /// </summary>
    BigEndian
  }
}

namespace NativeDialogModes
{
  public enum eModes
  {
    WEBVIEW_DIALOG_MODE,
    FAST_APP_SWITCH_SHARE_DIALOG
  }
}

namespace com.adjust.sdk
{
  public enum AdjustEnvironment
  {
    Sandbox,
    Production
  }

  public enum AdjustLogLevel
  {
    /// <summary>
    /// Numbering starts at 1, so default(AdjustLogLevel), which is 0, is not a named member.
    /// </summary>
    Verbose = 1,
    Debug = 2,
    Info = 3,
    Warn = 4,
    Error = 5,
    Assert = 6
  }
}

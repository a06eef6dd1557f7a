using UnityEngine;
using System;
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

/// <summary>
/// Player
/// </summary>
public class Player
{
	#region Private Constructor

	/// <summary>
	/// Private constructor
	/// This instance can only be created 
	/// with CreateInstance static method
	/// in singleton stage
	/// </summary>
	private Player()
	{
		UserState = new PlayerState();
	}

	#endregion

	#region Singleton Instance

	/// <summary>
	/// Instance of the singleton class
	/// </summary>
	public static Player Instance { get; private set; }

	#endregion

	public PlayerState UserState { get; set; }
	public bool HasNewlyUnlockedStar { get; set; }

	public long MaintenanceTicks { get; private set; }

	#region Public Creation/Initialize Method

	/// <summary>
	/// Creates the Singleton instance
	/// </summary>
	public static void CreateInstance()
	{
		if (Instance == null)
			Instance = new Player();
	}

	/// <summary>
	/// Initialize when the game has been connected to the server
	/// </summary>
	/// <param name="dto">Player data</param>
	public void InitializeFromServerLocal(GetPlayerResponseDto dto)
	{
		// Server data replaces the whole state first, so the offline save written next mirrors
		// what the server sent.
		UserState.InitializeFromServer(dto);
		Player.SyncToOfflinePlayer(UserState);
		// Taken only from the server response; offline loads never set it.
		MaintenanceTicks = dto.MaintenanceTicks;
	}

	#endregion

	#region Offline Player

	/// <summary>
	/// Gets the offline player.
	/// </summary>
	/// <returns>The get offline player.</returns>
	public static GetPlayerResponseDto GetOfflinePlayer()
	{
		// Returns null when no offline save exists, so callers must handle a first launch without
		// a server.
		if (PlayerPreference.HasKey(PlayerPreference.ePreferences.offlinePlayerState)) {
			return LoadLocalPlayerState();
		}

		return null;
	}



	/// <summary>
	/// Syncs to the offline player.
	/// </summary>
	/// <param name="state">State.</param>
	public static void SyncToOfflinePlayer(PlayerState state)
	{
		var for_save = JSONWrapper.Serialize(state);
		PlayerPreference.Set(PlayerPreference.ePreferences.offlinePlayerState, for_save);
	}

	#endregion


	#region Local Player State

	/// <summary>
	/// Creates the local player state.
	/// </summary>
	/// <returns>The local player state.</returns>
	public static GetPlayerResponseDto CreateLocalPlayerState()
	{
		PlayerState state = new PlayerState();

		// The fresh state's Dto.Id is "Default", so a brand-new offline player starts with that
		// id.
		state.Dto = PlayerHelper.CreatePlayerStartState(state.Dto.Id, GameData.Instance.CharacterData);
		// Saved at once so the next offline launch loads this state instead of creating another.
		SyncToOfflinePlayer(state);
		return GenerateResponse(state);
	}

	/// <summary>
	/// Loads the local player state.
	/// </summary>
	/// <returns>The local player state.</returns>
	static GetPlayerResponseDto LoadLocalPlayerState()
	{
		string save_data = PlayerPreference.Get(PlayerPreference.ePreferences.offlinePlayerState);
		PlayerState state = null;

		try {
			state = JSONWrapper.Deserialize<PlayerState>(save_data);

			// A save whose first unlocked stage is NONE is treated as corrupt and sent to the same
			// recovery path as a parse failure.
			if (state.Progression[0].UnlockedStages[0].Id == eStageId.NULL) {
				throw new Exception();
			}
					
		} catch (Exception e) {
			// The unreadable save is copied aside before a new start state overwrites the main
			// key.
			PlayerPreference.Set(PlayerPreference.ePreferences.offlinePlayerStateBackup, save_data);
			return CreateLocalPlayerState();
		}

		// Upgrades run only on a save that loaded cleanly; a freshly created state skips them.
		VersionControl.UpgradePlayerDto(state.Dto);
		VersionControl.UpgradeProgressionDto(state.Dto.Id, state.Progression);

		// Only a successful load of an existing save forces offline mode.
		Connection.Instance.SetStayOffline();

		return GenerateResponse(state);
	}
	/// <summary>
	/// ServerTicks comes from the device clock because no server is involved.
	/// </summary>
	static GetPlayerResponseDto GenerateResponse(PlayerState state)
	{
		return new GetPlayerResponseDto {
			Player = state.Dto,
			Status = OperationStatus.Success,
			Progression = state.Progression,
			ServerTicks = DateTime.UtcNow.Ticks,
			Summary = state.Summary
		};
	}

	#endregion

}

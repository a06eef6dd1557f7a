using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo;


/// <summary>
/// Stateless helpers that read and change player progression, lineup, roulette, elixir and
/// character data. Progression is a list of ProgressionDto, one per area. Each area keeps its
/// unlocked event area names as strings, and its unlocked stages, rewards and sealed characters as
/// lists.
/// </summary>
public static class PlayerHelper
{
	/// <summary>
	/// If it is editor than the player will get all possible stages unlocked.
	/// Mainly for testing level design
	/// </summary>
	public static bool IsRunFromEditor = false;
	
	/// <summary>
	/// Returns true if the event area is in any of the unlocked progressions 
	/// </summary>
	public static bool IsEventAreaAvailable( eEventAreaId eventArea , List<ProgressionDto> progression )
	{
		// A null progression counts as no unlocked event areas.
		if ( progression == null )
			return false;

		string szEvenArea = eventArea.ToString() ;
		for ( int index = 0; index < progression.Count ; ++index )
		{
			ProgressionDto areaProgressionDto = progression[index];
			if ( !areaProgressionDto.UnlockedEventAreas.Contains( szEvenArea ) )
				continue;
			
			return true ;
		}
				
		return false;
	}

    /// <summary>
    /// Creates the default tutorial progression
    /// </summary>
    public static List<ProgressionDto> CreateTutorialProgression()
    {
        List<ProgressionDto> progress = new List<ProgressionDto>();

        ProgressionDto areaProgress = new ProgressionDto();
        progress.Add( areaProgress );
        areaProgress.AreaId = eAreaId.ABS_AREA01_00;
        areaProgress.UnlockedStages = new List<ProgressionStageDto>();

        // First stage unlocked for tutorial
        areaProgress.UnlockedStages.Add( new ProgressionStageDto{ Id= eStageId.SBS_AREA01_TUTORIAL_STAGE01 } );
        return progress;
    }

	/// <summary>
	/// Gets the progression stats.
	/// </summary>
	/// <param name="totalStars">Total stars.</param>
	/// <param name="totalTreasure">Total Treasure.</param>
	/// <param name="totalAllClear">Total All Clear.</param>
	/// <param name="progression">Progression.</param>
	public static void GetProgressionStats( out int totalStars,out int totalTreasure,out int totalAllClear,List<ProgressionDto> progression)
	{
		// progression and each area's UnlockedStages must be non-null. A null list throws here.
		totalStars = totalTreasure = totalAllClear = 0;

		foreach (ProgressionDto area in progression) {
			foreach (ProgressionStageDto stage in area.UnlockedStages) {
				totalStars+=( stage.StarStickCount );
				totalTreasure+=( stage.TreasureChest ? 1 : 0 );
				totalAllClear+=( stage.AllMonsterDefeated ? 1 : 0 );
			}
		}
	}

	/// <summary>
	/// Gets the stage attempts.
	/// </summary>
	/// <returns>The attempts.</returns>
	/// <param name="stageId">Stage identifier.</param>
	/// <param name="progression">Progression.</param>
	public static int GetAttempts( eStageId stageId , List<ProgressionDto> progression)
	{
		ProgressionStageDto dto = GetStageDto(stageId, progression);
		return (dto == null ? 0 : dto.Attempts);
	}

	/// <summary>
	/// Gets the stage rank.
	/// </summary>
	/// <returns>The stage rank.</returns>
	/// <param name="stageId">Stage identifier.</param>
	/// <param name="progression">Progression.</param>
	public static int GetStageRank( eStageId stageId, List<ProgressionDto> progression)
	{
		ProgressionStageDto dto = GetStageDto(stageId, progression);
		return GetStageRank(dto);
	}

	/// <summary>
	/// Gets the stage rank by providing a stage dto.
	/// Use this when you don't want to do a foreach searching each time you get the stage rank.
	/// </summary>
	/// <returns>The stage rank.</returns>
	/// <param name="stageDto">Stage dto.</param>
	public static int GetStageRank( ProgressionStageDto stageDto )
	{
		// The stage rank is the star count only when both the treasure and the all-clear are
		// earned. Otherwise it is 0.
		if (stageDto == null)
			return 0;
		if (stageDto.TreasureChest == false)
			return 0;
		if (stageDto.AllMonsterDefeated == false)
			return 0;
		return stageDto.StarStickCount;
	}

	/// <summary>
	/// Gets the state dto.
	/// </summary>
	/// <returns>The state dto.</returns>
	/// <param name="stageId">Stage identifier.</param>
	/// <param name="progression">Progression.</param>
	public static ProgressionStageDto GetStageDto( eStageId stageId , List<ProgressionDto> progression)
	{
		foreach (ProgressionDto area in progression)
		{
			// Areas are searched in list order, and the first area holding the stage wins.
			ProgressionStageDto dto = area.UnlockedStages.Find( e=> e.Id == stageId );
			if ( dto != null ) return dto;
		}

		// Maybe the player will destroy this code if it is returning a new stage dto 
		if ( IsRunFromEditor )
			return new ProgressionStageDto{ Id = stageId } ;

		return null;
	}

	public static T GetInnerFromEventArea<T>( eEventAreaId eventArea , ProgressionData progressionData )
	{
		// Any other T leaves the type as NA, so only entries of type NA can match.
		eEventAreaTypeId type = eEventAreaTypeId.NA;
		if ( typeof( T ) == typeof( eStageId ) )
			type = eEventAreaTypeId.Stage;
		else if ( typeof( T ) == typeof( eCharacterId ) )
			type = eEventAreaTypeId.SealedCharacter;
		else if ( typeof( T ) == typeof( eRewardPackId ) )
			type = eEventAreaTypeId.Reward;

		foreach ( var area in progressionData.areas )
		{
			foreach ( var ej in area.unlocks )
			{
				if ( ej.eventAreaId != eventArea )
					continue;

				if ( ej.eventType != type )
					continue;

				// Enum.Parse throws if eventId is not a member of T. The first matching entry in
				// table order wins.
				return (T)Enum.Parse( typeof(T) , ej.eventId );
			}
		}
		return default( T );
	}

	public static eEventAreaId GetEventAreaFromInner<T>( T value , ProgressionData progressionData )
	{
		// For any other T, the name stays empty and the type stays NA.
		string name = string.Empty;
		Type t = typeof( T );
		eEventAreaTypeId type = eEventAreaTypeId.NA;
		if ( t == typeof( eStageId ) )
		{
			name = value.ToString();
			type = eEventAreaTypeId.Stage;
		}
		else if ( t == typeof( eCharacterId ) )
		{
			name = value.ToString();
			type = eEventAreaTypeId.SealedCharacter;
		}
		else if ( t == typeof( eRewardPackId ) )
		{
			name = value.ToString();
			type = eEventAreaTypeId.Reward;
		}

		foreach ( var area in progressionData.areas )
		{
			foreach ( var ej in area.unlocks )
			{
				if ( ej.eventType != type )
					continue;
	
				if ( ej.eventId != name )
					continue;

				return ej.eventAreaId;
			}
		}
		return eEventAreaId.NULL;
	}

	/// <summary>
	/// Gets the completed stages.
	/// </summary>
	/// <returns>The completed stages.</returns>
	/// <param name="areaId">Area identifier.</param>
	/// <param name="progression">Progression.</param>
	public static List<ProgressionStageDto> GetCompletedStagesByArea( eAreaId areaId , List<ProgressionDto> progression )
	{
		List<ProgressionStageDto> list = new List<ProgressionStageDto>();
		for ( int areaIndex = 0 ; areaIndex < progression.Count ; areaIndex ++ )
		{
            if( progression[ areaIndex ].AreaId != areaId )
                continue;

            for( int stageIndex = 0 ; stageIndex < progression[ areaIndex ].UnlockedStages.Count ; stageIndex ++ )
			{
                if( progression[ areaIndex ].UnlockedStages[ stageIndex ].AllMonsterDefeated == true )
                    list.Add( progression[ areaIndex ].UnlockedStages[ stageIndex ] );
            }
		}

		return list;
	}
	/// <summary>
	/// Gets the stage for multiplayer
	/// </summary>
	/// <param name="areaId">Area identifier.</param>
	/// <param name="stageList">Stage list.</param>
	public static List<StageResource> GetStageByArea( string areaId , List<StageResource> stageList)
	{
		int iLen = stageList.Count;
		// A plain substring match. Example: area "1" also matches stages containing SBS_AREA10.
		string stageName = "SBS_AREA" + areaId;
		List<StageResource> list = new List<StageResource>();
		for(int i=0; i<iLen; ++i)
		{
			if(stageList[i].Id.ToString().Contains(stageName))
			{
				list.Add(stageList[i]);
			}
		}
		return list;
	}

	public static bool IsBonusStageAvailable( PlayerDto playerDto )
	{
		MissionDto mission = playerDto.Mission;
		if ( mission == null )
			return false;

		// Available only while the mission target is reached and the reward is unclaimed.
		return mission.currentValue >= mission.requiredValue && mission.claimed == false;
	}

	public static bool IsPreStageBoostUnlocked( eStageId stageId , List<ProgressionDto> progression, ProgressionData progressionData )
	{
		// These stages have the pre-stage boost locked until the first attempt. Every other stage
		// has it unlocked from the start.
		bool bBoostStage = 
				stageId == eStageId.SBS_AREA01_NORMAL_STAGE01 || 
				stageId == eStageId.SBS_AREA01_NORMAL_STAGE05 || 
				stageId == eStageId.SBS_AREA03_NORMAL_STAGE05  || 
				stageId == eStageId.SBS_AREA01_NORMAL_STAGE09 || 
				stageId == eStageId.SBS_AREA02_NORMAL_STAGE01;

		int iAttempts = GetAttempts( stageId , progression );
		return iAttempts > 0 || !bBoostStage ;
	}

	public static eStageId GetNextStageId ( List<ProgressionDto> progression, eStageId stageId, ProgressionData progressionData )
	{
		List<eEventAreaId> unlockedAreas = GetNewlyUnlockedEventAreas( progressionData , stageId.ToString() , false , progression );
		for ( int index = 0; index < unlockedAreas.Count; ++index )
		{
			eEventAreaId areaId = unlockedAreas[ index ];

			eStageId openStageId = GetInnerFromEventArea<eStageId>( areaId , progressionData );
			if ( openStageId != eStageId.NULL )
				return openStageId;
		}

		return eStageId.NULL;
	}

	public static eStageId MultiplayerGetFarthestStage(List<ProgressionDto> progression, StageData stageData )
	{
		// Areas and stages are searched from the end of the list, so the last one added counts as
		// farthest. A stage missing from stageData ends the search with NA instead of being
		// skipped.
		for ( int areaIndex = progression.Count - 1 ; areaIndex >= 0 ; --areaIndex )
		{
			List<ProgressionStageDto> unlocked = progression[ areaIndex ].UnlockedStages;
			for ( int stageIndex = unlocked.Count - 1; stageIndex >= 0; --stageIndex )
			{
				StageResource stage = stageData.Stages.Find( e => e.Id == unlocked[ stageIndex ].Id );
				if ( stage == null )
					return eStageId.NULL;
				
				if ( stage.Type != eStageTypeId.STY_MULTIPLAYER )
					continue;

				return unlocked[ stageIndex ].Id;
			}
		}
		return eStageId.NULL;
	}

	public static eStageId MultiplayerGetFarthestClearedStage(List<ProgressionDto> progression, StageData stageData )
	{
		for ( int areaIndex = progression.Count - 1 ; areaIndex >= 0 ; --areaIndex )
		{
			List<ProgressionStageDto> unlocked = progression[ areaIndex ].UnlockedStages;
			for ( int stageIndex = unlocked.Count - 1; stageIndex >= 0; --stageIndex )
			{
				if ( unlocked[ stageIndex ].AllMonsterDefeated == false )
					continue;

				StageResource stage = stageData.Stages.Find( e => e.Id == unlocked[ stageIndex ].Id );
				if ( stage == null )
					return eStageId.NULL;
				
				if ( stage.Type != eStageTypeId.STY_MULTIPLAYER )
					continue;

				return unlocked[ stageIndex ].Id;
			}
		}
		return eStageId.NULL;
	}


	public static eStageId GetFarthestStage( List<ProgressionDto> progression, StageData stageData, bool bIncludeMultiplayer = false )
	{
		for ( int areaIndex = progression.Count - 1 ; areaIndex >= 0 ; --areaIndex )
		{
			List<ProgressionStageDto> unlocked = progression[ areaIndex ].UnlockedStages;
			for ( int stageIndex = unlocked.Count - 1; stageIndex >= 0; --stageIndex )
			{
				StageResource stage = stageData.Stages.Find( e => e.Id == unlocked[ stageIndex ].Id );
				if ( stage == null )
					return eStageId.NULL;

				// Bonus and other stage types are passed over. Multiplayer stages count only when
				// asked for.
				if ( stage.Type == eStageTypeId.STY_NORMAL ||
				     stage.Type == eStageTypeId.STY_BOSS || 
				     ( bIncludeMultiplayer && stage.Type == eStageTypeId.STY_MULTIPLAYER ) ) 
					return unlocked[ stageIndex ].Id;
			}
		}
		return eStageId.NULL;
	}

	public static eStageId GetFarthestClearedStage( List<ProgressionDto> progression , StageData stageData , bool bIncludeMultiplayer = false )
	{
		List<ProgressionStageDto> unlocked = null;
		for ( int areaIndex = progression.Count - 1 ; areaIndex >= 0 ; --areaIndex )
		{
			unlocked = progression[ areaIndex ].UnlockedStages;
			// Picks the last area, counting from the end of the list, that has any cleared stage.
			// Only that area is searched afterwards.
			if ( unlocked.Exists( u => u.AllMonsterDefeated == true ) == true )
				break;
		}
		
		for ( int stageIndex = unlocked.Count - 1; stageIndex >= 0; --stageIndex )
		{
			if ( unlocked[ stageIndex ].AllMonsterDefeated == false )
				continue;

			StageResource stage = stageData.Stages.Find( e => e.Id == unlocked[ stageIndex ].Id );
			if ( stage == null )
				return eStageId.NULL;

			if ( stage.Type == eStageTypeId.STY_NORMAL || stage.Type == eStageTypeId.STY_BOSS || ( bIncludeMultiplayer && stage.Type == eStageTypeId.STY_MULTIPLAYER ) )
				return unlocked[ stageIndex ].Id;
		}
		
		return eStageId.NULL;
	}

	/// <summary>
	/// Example: In the case that the player last visited stage 25, but
	/// he doesn't collect the reward yet, the farthest stage should still
	/// be 25, rather than 26
	/// </summary>
	/// <returns>The new farthest stage.</returns>
	/// <param name="progression">Progression.</param>
	/// <param name="stageData">Stage data.</param>
	public static eStageId GetNewFarthestStage( List<ProgressionDto> progression, StageData stageData, bool ignoreCoinReward = false )
	{
		eStageId stageId = GetFarthestStage( progression , stageData , false );
		if ( stageId == eStageId.NULL )
			return eStageId.NULL;

		ProgressionStageDto dto = GetStageDto( stageId, progression );
		// The stage id came from progression, so the lookup finds its dto. Once the coin reward
		// for that stage is collected, NA tells the caller there is no new farthest stage to show.
		if ( dto.CollectedCoinReward && !ignoreCoinReward )
			return eStageId.NULL;
		
		return stageId;
	}

	/// <summary>
	/// Gets the farthest stage an unlocked stage available for this instance.
	/// Or it will return a boss/normoal stage if the player haven't unlocked
	/// all the stages on the right side.
	/// In the case that the player cleared the 17th, but the 18th haven't
	/// been unlocked, this will return 17
	/// </summary>
	/// <returns>The farthest available unlocked stage.</returns>
	/// <param name="progression">Progression.</param>
	/// <param name="stageData">Stage data.</param>
	public static eStageId GetFarthestUnlockedStage( List<ProgressionDto> progression, ProgressionData progressionData, StageData stageData, params eStageTypeId [] stageTypes )
	{
		eStageId stageId = GetFarthestStage( progression , stageData , false );

		// fallback to the first stage
		if ( stageId == eStageId.NULL )
			return eStageId.NULL;
		

		ProgressionStageDto dto = GetStageDto( stageId, progression );
		// Once the farthest stage's coin reward is collected, that stage is returned as is,
		// without looking further back.
		if ( dto.CollectedCoinReward )
			return stageId;
		
		//get the corresponding area data
		string stageIdStr = stageId.ToString();
		
		int iArea;
		int iUnlock = 0;
		
		for ( iArea = 0; iArea < progressionData.areas.Count ; ++iArea )
		{
			AreaData area = progressionData.areas[ iArea ];
			bool bFound = false;
			for ( iUnlock = 0 ; iUnlock < area.unlocks.Count ; ++iUnlock  )
			{
				EventArea eventArea = area.unlocks[ iUnlock ];
				if ( eventArea.eventType != eEventAreaTypeId.Stage )
					continue;	//not a SBS_STAGE event area
				
				if ( eventArea.eventId == stageIdStr )
				{
					//minus one to get last event area
					iUnlock = DrUtils.Clamp( iUnlock - 1, 0, iUnlock ); //in case, will not over bound
					bFound = true;
					break;
				}
			}		

			if ( bFound )
				break;
		}

		// Walks backwards through the unlock table from the found spot, across earlier areas,
		// until a stage of one of the requested types turns up. Each earlier area is searched from
		// its last entry.
		for ( ; iArea >= 0 ; --iArea )
		{
			AreaData area = progressionData.areas[ iArea ];
			for ( ; iUnlock >= 0 ; --iUnlock  )
			{
				EventArea eventArea = area.unlocks[ iUnlock ];
				if ( eventArea.eventType != eEventAreaTypeId.Stage )
					continue;	//not a SBS_STAGE event area
				
				//convert to stage id
				eStageId stage_id = (eStageId)Enum.Parse( typeof( eStageId ) , eventArea.eventId );
				// FindStage must find every stage named in the unlock table, since sr.Type is read
				// without a null check.
				StageResource sr = stageData.FindStage( stage_id );
				for( int i = 0; i < stageTypes.Length; i++ ){
					if( sr.Type == stageTypes[i] ){
						return stage_id;
					}
				}
			}
			iUnlock = area.unlocks.Count - 1;
		}
		
		return eStageId.NULL;
	}

	public static eStageId GetFarthestClearedStage( List<ProgressionDto> progression, ProgressionData progressionData, StageData stageData, params eStageTypeId [] stageTypes )
	{
		eStageId stageId = GetFarthestClearedStage( progression , stageData );

		// fallback to the first stage
		if ( stageId == eStageId.NULL )
			return eStageId.NULL;
		

		ProgressionStageDto dto = GetStageDto( stageId, progression );
		if ( dto.CollectedCoinReward )
			return stageId;
		
		//get the corresponding area data
		string stageIdStr = stageId.ToString();
		
		int iArea;
		int iUnlock = 0;
		
		for ( iArea = 0; iArea < progressionData.areas.Count ; ++iArea )
		{
			AreaData area = progressionData.areas[ iArea ];
			bool bFound = false;
			for ( iUnlock = 0 ; iUnlock < area.unlocks.Count ; ++iUnlock  )
			{
				EventArea eventArea = area.unlocks[ iUnlock ];
				if ( eventArea.eventType != eEventAreaTypeId.Stage )
					continue;	//not a SBS_STAGE event area
				
				if ( eventArea.eventId == stageIdStr )
				{
					// When the match is the first entry, this gives -1. The inner loop then does
					// not run, and the search goes on from the previous area.
					iUnlock -= 1; //minus one to get last event area
					bFound = true;
					break;
				}
			}		
			
			if ( bFound )
				break;
		}
		
		for ( ; iArea >= 0 ; --iArea )
		{
			AreaData area = progressionData.areas[ iArea ];
			for ( ; iUnlock >= 0 ; --iUnlock  )
			{
				EventArea eventArea = area.unlocks[ iUnlock ];
				if ( eventArea.eventType != eEventAreaTypeId.Stage )
					continue;	//not a SBS_STAGE event area
				
				//convert to stage id
				eStageId stage_id = (eStageId)Enum.Parse( typeof( eStageId ) , eventArea.eventId );
				StageResource sr = stageData.FindStage( stage_id );
				for( int i = 0; i < stageTypes.Length; i++ ){
					if( sr.Type == stageTypes[i] ){
						return stage_id;
					}
				}
			}
			iUnlock = area.unlocks.Count - 1;
		}
		
		return eStageId.NULL;
	}

	/// <summary>
	/// Counts the cleared normal and boss stages.
	/// </summary>
	/// <returns>The number of cleared stages.</returns>
	/// <param name="progression">Progression.</param>
	/// <param name="stageData">Stage data.</param>
	public static int GetStageClearedCount( List<ProgressionDto> progression, StageData stageData )
	{
		int count = 0;

		List<ProgressionStageDto> unlocked = null;
		for ( int areaIndex = progression.Count - 1; areaIndex >= 0; --areaIndex )
		{
			unlocked = progression[ areaIndex ].UnlockedStages;
			// Every area is counted. The Exists check only skips areas with nothing cleared.
			if ( unlocked.Exists( u => u.AllMonsterDefeated == true ) == true ) 
			{
				for ( int stageIndex = unlocked.Count - 1 ; stageIndex >= 0; --stageIndex )
				{
					if ( unlocked[ stageIndex].AllMonsterDefeated == false )
						continue;

					StageResource STAGE = stageData.Stages.Find( e => e.Id == unlocked[ stageIndex ].Id );
					// Unlike the farthest-stage searches, a stage missing from stageData is
					// skipped here rather than ending the count.
					if ( STAGE == null )
						continue;

					if ( STAGE.Type == eStageTypeId.STY_NORMAL || STAGE.Type == eStageTypeId.STY_BOSS )
						count++;
				}
			}
		}
		
		return count;
	}

	public static eStageId GetRandomStage( List<ProgressionDto> progression, StageData stageData )
	{
		// Only the first area is checked for being empty. A later empty area simply adds no
		// stages.
		if ( progression.Count == 0 || progression[0].UnlockedStages.Count == 0 )
			return eStageId.NULL;

		//create a random seed
		System.Random _random = new System.Random( ( int )DateTime.UtcNow.Ticks );

		List<ProgressionStageDto> myStages = new List<ProgressionStageDto>();
		foreach( ProgressionDto overview in progression )
		{
			List<ProgressionStageDto> list = overview.UnlockedStages.FindAll( stage_dto => {
				StageResource stage = stageData.Stages.Find( e => e.Id == stage_dto.Id );
				return ( stage != null && ( stage.Type == eStageTypeId.STY_NORMAL || stage.Type == eStageTypeId.STY_BOSS ) );
			});
			myStages.AddRange( list );
		}

		//check errornus memory
		if( myStages.Count == 0 ){
			return eStageId.NULL;
		}

		int randomIndex = _random.Next( myStages.Count );	
		return myStages[ randomIndex ].Id;
	}

	public static eAreaId GetRandomArea( List<ProgressionDto> progression )
	{
		if ( progression.Count == 0 )
			return eAreaId.NULL;
	
		//create a random seed
		System.Random _random = new System.Random( ( int ) DateTime.UtcNow.Ticks );
		int randomIndex = _random.Next( progression.Count );
		return progression[ randomIndex ].AreaId;
	}
	
	public static void OnClearStage( List<ProgressionDto> progression, eStageId stageId , GameDataCommon gameData , ProgressionData progressionData , RewardPackData rewardPacks , bool isEvent = false )
	{
		// The isEvent flag changes how unlock requirements are matched; see
		// GetNewlyUnlockedEventAreas.
		List<eEventAreaId> unlockedAreas = GetNewlyUnlockedEventAreas( progressionData , stageId.ToString() , isEvent , progression );

		for ( int index = 0; index < unlockedAreas.Count; ++index )
		{
			eEventAreaId ea = unlockedAreas[ index ];

			//SBS_AREA0
			eAreaId belongArea = GetAreaFromEventArea( ea , progressionData );
			// Unlocks in areas that are not live are dropped entirely, including their event area
			// names.
			if ( GameDataCommon.IsLiveArea( belongArea ) == false )          
				continue;

			ProgressionDto targetEvent = progression.Find(e => e.AreaId == belongArea);
			// The area gets a progression entry the first time something in it unlocks.
			if ( null == targetEvent )
			{
				targetEvent = new ProgressionDto { AreaId = belongArea };
				progression.Add( targetEvent );
			}
			AreaData areaData = progressionData.areas.Find(e => e.areaId == belongArea);
			EventArea areaEventData = areaData.unlocks.Find(e => e.eventAreaId == ea);

			// The event area name is recorded before the type checks, so it stays unlocked even
			// when the stage below is skipped.
			if (targetEvent.UnlockedEventAreas.Contains(ea.ToString()) == false)
				targetEvent.UnlockedEventAreas.Add(ea.ToString());

			//SBS_AREA0_NEW_STAGE1
			if ( areaEventData.eventType == eEventAreaTypeId.Stage )
			{
				// Has it already been unlocked?
				if ( targetEvent.UnlockedStages.Exists(e=>e.Id.ToString() == areaEventData.eventId ) == false )
				{
					// This new unlocked stage is a SBS_STAGE#        
					eStageId newStageId = (eStageId)Enum.Parse( typeof( eStageId ) , areaEventData.eventId );
					// Multiplayer stages that are not live are not added. The continue moves on to
					// the next unlocked event area.
					if ( gameData.StageData.IsMultiplayerStage( newStageId ) == true )
					{
						if ( GameDataCommon.IsLiveMultiplayerStage( newStageId ) == false )
							continue;
					}
					
					targetEvent.UnlockedStages.Add( new ProgressionStageDto { Id = newStageId } );
				}       
			}
                
			//SBS_AREA0_NEW_REWARD1
			else if ( areaEventData.eventType == eEventAreaTypeId.Reward )
			{
				// Has it already been unlocked?
				if ( targetEvent.UnlockedRewards.Exists(e=>e.Id.ToString() == areaEventData.eventId) == false )
				{
					// This new reward stage is a SBS_AREA0_REWARD0_*
					// Pre-roll the Reward right here and store it into progression
					eRewardPackId rewardPackId = (eRewardPackId)Enum.Parse( typeof( eRewardPackId ) , areaEventData.eventId );
					targetEvent.UnlockedRewards.Add( PlayerHelper.PreRollProgressionReward( rewardPackId , rewardPacks ) );
				}
			}
            
			//SBS_PRACTICE0
			else if ( areaEventData.eventType == eEventAreaTypeId.SealedCharacter )
			{
				// The default is overwritten when the parse succeeds. If the id does not parse,
				// nothing is added.
				eCharacterId characterId = eCharacterId.CBS_CHAR_FOOD_HERO_002;
				if ( DrUtils.GetEnum<eCharacterId>(out characterId , areaEventData.eventId , false ) )
				{
					// This new sealed hero is a SBS_H_NEW0X
					if( targetEvent.UnlockedSealedCharacters.Exists(e=>e.Id == characterId) == false )
						targetEvent.UnlockedSealedCharacters.Add( new ProgressionSealedCharacterDto { Id = characterId } );
				}
			}
		}
	}

	public static bool OnMissionComplete( List<ProgressionDto> progression, ProgressionData progressionData , StageData stageData )
	{
		bool unlockedEventArea = false;
		for ( int iArea = 0 ; iArea < progression.Count ; ++iArea )
		{
			ProgressionDto areaProgression = progression[ iArea ];
		
			AreaData areaData = progressionData.areas.Find(e => e.areaId == areaProgression.AreaId);
			for ( int iUnlock = 0; iUnlock < areaData.unlocks.Count ; ++iUnlock )
			{
				EventArea areaEventData = areaData.unlocks[ iUnlock ];

				if ( areaEventData.eventType != eEventAreaTypeId.Stage )
					continue;
				
				// A stage entry with no requirements, or with NA as its first requirement type,
				// counts as a bonus stage candidate.
				if ( areaEventData.unlockRequirements.Count > 0 && areaEventData.unlockRequirements[ 0 ].typeId != eUnlockRequireType.NULL )
					continue;
			
				// This new bonus stage is a SBS_STAGE0_*

				eStageId stage_id = (eStageId)Enum.Parse( typeof( eStageId ) , areaEventData.eventId );

				//check whether it is a bonus stage
				StageResource stageResource = stageData.FindStage( stage_id );
				if( stageResource != null && stageResource.Type == eStageTypeId.STY_BONUS  )
				{
					if ( areaProgression.UnlockedEventAreas.Contains( areaEventData.eventAreaId.ToString())==false )
					{
						areaProgression.UnlockedEventAreas.Add( areaEventData.eventAreaId.ToString() );
						unlockedEventArea = true;
					}

					if ( areaProgression.UnlockedStages.Exists(e=>e.Id==stage_id) == false )
					{
						// Bonus stages are added with the coin reward already marked collected.
						// The return value reports whether anything new was added.
						areaProgression.UnlockedStages.Add( new ProgressionStageDto{ Id = stage_id , CollectedCoinReward = true } );
						unlockedEventArea = true;
					}
				}
			}
		}
		return unlockedEventArea;

	}

	public static eAreaId GetEventAreaId()
	{
		return eAreaId.ABS_EVENT01_AREA01_00;
	}

	/// <summary>
	/// Gets the completed event stage.
	/// </summary>
	/// <returns>The completed event stage.</returns>
	/// <param name="areaId">Area id.</param>
	/// <param name="progression">Progression.</param>
	public static List<ProgressionStageDto> GetCompletedEventStage( eAreaId areaId , List<ProgressionDto> progression )
	{
		List<ProgressionStageDto> list = new List<ProgressionStageDto>();

		for ( int areaIndex = 0; areaIndex < progression.Count; areaIndex++ )
		{
			if ( progression[ areaIndex ].AreaId != areaId )
				continue;

			for ( int stageIndex = 0; stageIndex < progression[ areaIndex ].UnlockedStages.Count; stageIndex++ )
			{
				if ( progression[ areaIndex ].UnlockedStages[ stageIndex ].AllMonsterDefeated == true )
					list.Add( progression[ areaIndex ].UnlockedStages[ stageIndex ] );
			}
		}

		return list;
	}

	/// <summary>
	/// Gets the unlocked event stage.
	/// </summary>
	/// <returns>The unlocked event stage.</returns>
	/// <param name="areaId">Area id.</param>
	/// <param name="progression">Progression.</param>
	public static List<ProgressionStageDto> GetUnlockedEventStage( eAreaId areaId, List<ProgressionDto> progression )
	{
		for ( int areaIndex = 0; areaIndex < progression.Count; areaIndex++ )
		{
			if ( progression[ areaIndex ].AreaId != areaId )
				continue;

			return progression[ areaIndex ].UnlockedStages;
		}
		return new List<ProgressionStageDto>();
	}

	/// <summary>
	/// Gets the index from a string representing the eStageId
	/// e.g. 	SBS_STAGE11 => 11
	/// 		-1 if there is no stage number
	/// </summary>
	/// <returns>The stage index.</returns>
	/// <param name="str">String.</param>
	public static int GetStageIndex( string str )
	{
		// Takes the first STAGE followed by digits anywhere in the name. Example:
		// SBS_GUMBALL_STAGE01 gives 1, because int.Parse drops the leading zero.
		System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex( @"STAGE\d+" );
		string trim = regex.Match( str ).ToString();

		if ( string.IsNullOrEmpty( trim ) == true )
			return -1;

		return int.Parse( trim.Remove( 0, "STAGE".Length ) );
	}

	/// <summary>
	/// Gets the random event stage.
	/// </summary>
	/// <returns>The random event stage.</returns>
	/// <param name="areaId">Area id.</param>
	/// <param name="progression">Progression.</param>
	public static eStageId GetRandomEventStage( eAreaId areaId , List<ProgressionDto> progression , StageData stageData , int stageRank )
	{
		if ( progression.Count == 0 || progression[0].UnlockedStages.Count == 0 )
			return eStageId.NULL;

	
		// Each stageRank covers a window of five stage numbers. Example: rank 3 covers stages 11
		// to 15.
		int maxStageId = stageRank * 5;
		int minStageId = maxStageId - 5 + 1;

		List<ProgressionStageDto> myStages = new List<ProgressionStageDto>();

		for( int areaIndex = 0; areaIndex < progression.Count; areaIndex++ )
		{
			if( progression[areaIndex].AreaId != areaId )
				continue;
			
			for( int stageIndex = 0; stageIndex < progression[areaIndex].UnlockedStages.Count; stageIndex++ )
			{
				int stageIdIndex = GetStageIndex( progression[areaIndex].UnlockedStages[stageIndex].Id.ToString() );
                // Stage names with no number give -1, which is outside every window from rank 1
                // up.
                if( stageIdIndex < minStageId || stageIdIndex > maxStageId )
                    continue;
				
				myStages.Add( progression[areaIndex].UnlockedStages[stageIndex] );
				
				// The first uncleared stage in the window is returned straight away, in list
				// order. A random pick is made only when every stage in the window is already
				// cleared.
				if( progression[areaIndex].UnlockedStages[stageIndex].AllMonsterDefeated == false )
					return progression[areaIndex].UnlockedStages[stageIndex].Id;
			}
		}

		if ( myStages.Count == 0 )
			return eStageId.NULL;
	
		//create a random seed
		System.Random _random = new System.Random( ( int ) DateTime.UtcNow.Ticks );
		int randomIndex = _random.Next( myStages.Count );
		return myStages[randomIndex].Id;
	}

	public static int GetRepopTimeByEventId( eAreaId areaId , string eventId, ProgressionData data )
	{
		AreaData areaData = data.areas.Find(e=>e.areaId==areaId);
		return areaData.unlocks.Find(e=>e.eventId==eventId).repopCooldownSec;
	}

	/// <summary>
	/// Pre-roll the reward. Choose ONE based on Drop Rate
	/// </summary>
	public static ProgressionRewardDto PreRollProgressionReward( eRewardPackId id, RewardPackData rewardPacks )
	{
		// The reward is rolled once when it is unlocked and stored in progression, so later reads
		// do not reroll it.
		ProgressionRewardDto reward = new ProgressionRewardDto();

		reward.Id = id;
		reward.RewardType = eItemTypeId.NULL;
		// If the rates add up to less than the roll, no item matches. The reward keeps RewardType
		// NA.
		reward.RewardResetTicks = 0;

		RewardPackProperties rewardPack = rewardPacks.GetProperties( id );
		// Uses the default time-based seed, so rolls made close together can match.
		System.Random _random = new System.Random();
		
		// Rolls a number from 0 to 100 and walks the cumulative drop rates, so dropRate values are
		// read as percentages. Example with rates 30, 50 and 20: a roll of 45 passes 30 and falls
		// within 80, so the second item is chosen.
		float randomRate = (float)_random.NextDouble() * 100f;
		float dropRate = 0;

		foreach ( RewardPackItem item in rewardPack.rewards )
		{
			dropRate += item.dropRate;
			if ( randomRate <= dropRate )
			{
				reward.RewardType = item.itemType;
				reward.RewardAmount = item.itemNum;
				reward.RewardId = item.itemId;
				break;
			}
		}

		return reward;
	}

	/// <summary>
	/// Checks if the player will rank up.
	/// </summary>
	/// <returns><c>true</c>, if play did rank up, <c>false</c> otherwise.</returns>
	/// <param name="stats">Stats.</param>
	public static bool PlayerDidRankUp( PlayerStageClearStatsDto stats )
	{
		if ( stats.ToLevel > stats.FromLevel )
			return true;

		return false;
	}
	
	/// <summary>
	/// Create the start progression. This will be a list of ProgressionDto
	/// </summary>
	/// <returns>The player start progression.</returns>
	public static ProgressionDto CreatePlayerStartProgression()
	{
		ProgressionDto dto = new ProgressionDto{ AreaId = eAreaId.ABS_AREA01_00 };
		dto.UnlockedEventAreas.Add( eEventAreaId.SBS_AREA01_NEW_STAGE01.ToString() );
		dto.UnlockedStages.Add( new ProgressionStageDto{ Id = eStageId.SBS_AREA01_NORMAL_STAGE01 } );
		return dto;
	}
	
	public static ProgressionDto CreateCandyEventProgression()
	{
		ProgressionDto dto = new ProgressionDto{ AreaId = eAreaId.ABS_EVENT01_AREA01_00 };
		dto.UnlockedEventAreas.Add( eEventAreaId.SBS_EVENT01_AREA01_NEW_STAGE01.ToString() );
		dto.UnlockedStages.Add( new ProgressionStageDto{ Id = eStageId.SBS_EVENT01_STAGE01 } );
		return dto;
	}
	/// <summary>
	/// Try to get the multiplayer progression dto
	/// </summary>
	/// <returns>The find multiplayer progression.</returns>
	/// <param name="allDtos">All dtos.</param>
	public static ProgressionDto MultiplayerFindMultiplayerProgression( List<ProgressionDto> allDtos )
	{
		if ( allDtos == null )
			return null;

		return allDtos.Find( p => p.AreaId == eAreaId.ABS_MULTIPLAYER_AREA01_00 );
	}

	/// <summary>
	/// Create the multiplayer progression dto
	/// </summary>
	/// <returns>The start progression.</returns>
	public static ProgressionDto MultiplayerCreateStartProgression()
	{
		ProgressionDto dto = new ProgressionDto{ AreaId = eAreaId.ABS_MULTIPLAYER_AREA01_00 };
		dto.UnlockedEventAreas.Add( eEventAreaId.SBS_MULTIAREA01_NEW_STAGE01.ToString() );
		dto.UnlockedStages.Add( new ProgressionStageDto{ Id = eStageId.SBS_MULTIPLAYER_STAGE01 } );
		return dto;
	}

	/// <summary>
	/// Adds the initial stages if they are missing.
	/// Returns the same instance that the parameter is given.
	/// </summary>
	/// <returns>The ensure initial stages unlocked.</returns>
	/// <param name="multiplayerDto">Multiplayer dto.</param>
	public static ProgressionDto MultiplayerEnsureInitialStagesUnlocked( ProgressionDto multiplayerDto )
	{
		//check that multiplayer event area is unlocked, this is required
		string szMultiplayerEventArea = eEventAreaId.SBS_MULTIAREA01_NEW_STAGE01.ToString();
		if ( multiplayerDto.UnlockedEventAreas.Find(p => p == szMultiplayerEventArea) == null )
		{
			multiplayerDto.UnlockedEventAreas.Add( eEventAreaId.SBS_MULTIAREA01_NEW_STAGE01.ToString() );
		}
		if ( multiplayerDto.UnlockedStages.Find(p => p.Id == eStageId.SBS_MULTIPLAYER_STAGE01 ) == null )
			multiplayerDto.UnlockedStages.Add( new ProgressionStageDto{ Id = eStageId.SBS_MULTIPLAYER_STAGE01 } );
		return multiplayerDto;
	}

	/// <summary>
	/// Selects a character and adds it to the lunch box.
	/// This will also make sure that the character is added
	/// to the first loadout
	/// </summary>
	/// <param name="dto">Dto.</param>
	/// <param name="charId">Char identifier.</param>
	/// <param name="charData">Char data.</param>
	public static void SelectCharacter( PlayerDto dto , eCharacterId charId , CharacterData charData )
	{
		// The first loadout slot always ends up holding the selected character as its main.
		InventoryHelper.CreateCharacter( dto.Inventory , charId , 1 );
		
		CharacterProperties charProp = charData.GetProperties( charId );
		eElementTypeId startType = charProp.elementType;
		
		// force the first selected character to stand in the first slot (Main Slot)
		int characterSlotIndex = dto.LunchBoxSelection.FindIndex(	item => item.ElementType == startType );
		
		// Swaps the slot for this element into index 0. When the slot is already first or no slot
		// matches, nothing moves, but slot 0 still gets the character.
		if ( characterSlotIndex > 0 )
		{
			//move the first selected character to main slot
			LunchBoxItemDto boxItem = dto.LunchBoxSelection[ characterSlotIndex ];
			dto.LunchBoxSelection[ characterSlotIndex ] = dto.LunchBoxSelection[ 0 ];
			dto.LunchBoxSelection[ 0 ] = boxItem;
		}
		
		dto.LunchBoxSelection[ 0 ].MainCharacter = charId;
	}

	/// <summary>
	/// Creates a player dto in its initial state
	/// </summary>
	/// <returns>The player start state.</returns>
	/// <param name="id">Player identifier.</param>
	/// <param name="charData">Char data.</param>
	public static PlayerDto CreatePlayerStartState( string id , CharacterData charData )
	{
		PlayerDto newDto = new PlayerDto { Id = id , Class = 1 };

		newDto.LunchBoxSelection = CreateDefaultLunchBoxSelection();
		InventoryHelper.AddElixir( id , newDto.Inventory , (int)GameDefinitions.DEF_PLAYER_STARTING_ELIXIR , true , "CreatePlayerStartState" );
		InventoryHelper.AddCoin( id , newDto.Inventory , (int)GameDefinitions.DEF_PLAYER_STARTING_COIN , true ,  "CreatePlayerStartState" );
		InventoryHelper.AddDiamond( id , newDto.Inventory , (int)GameDefinitions.DEF_PLAYER_STARTING_DIAMOND , true , "CreatePlayerStartState" );

		return newDto;
	}

	/// <summary>
	/// Gets the area from stage.
	/// </summary>
	/// <returns>The area from stage.</returns>
	/// <param name="stageId">Stage identifier.</param>
	/// <param name="progressionData">Progression data.</param>
	public static eAreaId GetAreaFromStage( string stageId , ProgressionData progressionData )
	{
		// Enum.Parse throws if the string is not a stage id.
		eStageId stage = (eStageId)Enum.Parse( typeof( eStageId ) , stageId );
		return GetAreaFromStage( stage , progressionData );
	}

	public static eAreaId GetAreaFromStage( eStageId stageId , ProgressionData progressionData )
	{
		foreach( AreaData area in progressionData.areas )
		{
			// The first area whose unlock table lists the stage is returned.
			if ( area.unlocks.Exists( e => e.eventType == eEventAreaTypeId.Stage && e.eventId == stageId.ToString() ) )
				return area.areaId;
		}
		// should not get to this point
		return eAreaId.NULL;
	}

	public static eAreaId GetAreaFromEventArea( eEventAreaId eventAreaId , ProgressionData progressionData )
	{
		foreach ( AreaData areaData in progressionData.areas )
		{
			if ( areaData.unlocks.Find(e => e.eventAreaId == eventAreaId) != null )
				return areaData.areaId;
		}
		// should not get to this point
		return eAreaId.NULL;
	}

	#region Bonus Stage


	public static eStageId GetBonusStageInArea( eAreaId area_id , ProgressionData progressionData , StageData stageData )
	{
		foreach( AreaData area in progressionData.areas )
		{
			if ( area.areaId != area_id )
				continue;

			foreach( EventArea eventArea in area.unlocks )
			{
				if ( eventArea.eventType != eEventAreaTypeId.Stage )
					continue;

				// Same rule as OnMissionComplete, so both agree on which stage is the area's bonus
				// stage.
				if ( eventArea.unlockRequirements.Count > 0 && eventArea.unlockRequirements[ 0 ].typeId != eUnlockRequireType.NULL )
					continue;

				eStageId stage_id = (eStageId)Enum.Parse( typeof( eStageId ) , eventArea.eventId );
				StageResource stageResource = stageData.FindStage( stage_id );

				if ( stageResource != null && stageResource.Type == eStageTypeId.STY_BONUS )
					return stage_id;
			}
		}
		return eStageId.NULL;
	}

	#endregion


	/// <summary>
	/// When the player unlock a new stage, we look for new unlocked areas depending
	/// on that stage.
	/// </summary>
	/// <returns>The newly unlocked event areas.</returns>
	/// <param name="data">Data.</param>
	/// <param name="cleared">Cleared.</param>
	public static List<eEventAreaId> GetNewlyUnlockedEventAreas( ProgressionData data , string cleared , bool isEvent, List<ProgressionDto> progression )
	{
		// Returns the event areas that clearing the stage named cleared would open. This is only a
		// query; OnClearStage applies the result.
		List<eEventAreaId> list = new List<eEventAreaId>();

		for ( int iArea = 0; iArea < data.areas.Count; ++iArea )
		{
			AreaData area = data.areas[ iArea ];

			List<ProgressionStageDto> unlockedList = new List<ProgressionStageDto>();
			if ( isEvent )
			{
				// get a list of currently unlocked stages for the area
				for ( int i = 0; i < progression.Count; i++ )
				{
					if( progression[i].AreaId == area.areaId )
					{
						unlockedList = progression[i].UnlockedStages;
						break;
					}
				}
			}

			for ( int index = 0; index < area.unlocks.Count; ++index )
			{
				EventArea unlock = area.unlocks[ index ];

				//check whether it is already unlocked
				if ( isEvent && unlockedList.Find( p => p.Id.ToString() == unlock.eventId ) != null )
					continue;

				int unlocked = 0;
				int total = 0;
				for ( int requireIndex = 0; requireIndex < unlock.unlockRequirements.Count; requireIndex++ )
				{
					UnlockRequireData requireData = unlock.unlockRequirements[ requireIndex ];

					if ( requireData.typeId != eUnlockRequireType.URT_STAGE_CLEAR_ID )
						continue;

					// In normal mode, one StageClear requirement whose first parameter is the
					// cleared stage is enough. The entry is added once and the rest of its
					// requirements are ignored.
					if ( isEvent == false )
					{
						if ( requireData.param[ 0 ] == cleared )
						{
							list.Add( unlock.eventAreaId );
							break;
						}

						continue;
					}

					// Get all currently unlocked stages

					for ( int iParams = 0; iParams < requireData.param.Length; iParams++ )
					{
						// Blank parameters are padding and do not count toward the total.
						if ( String.IsNullOrEmpty( requireData.param[ iParams ] ) )
							continue;

						total++;

						if ( requireData.param[ iParams ] == cleared ) //cleared is the name of the recently "cleared" stage
						{
							unlocked++;
							continue;
						}

						// In the case that there are some other stages that
						// we have cleared already, but they have not unlocked the new stage yet
						// Example: The stage unlock rule is: (s1,s2,s3,s4)
						// Imagine the player has cleared s1, s2, s4
						// where cleared is s4
						// When the said player clears s3 now, we need to check through progression
						// to see that s1, s2 and s4 are still cleared.
						if ( unlockedList.Find( p => p.Id.ToString() == requireData.param[ iParams ] && p.AllMonsterDefeated == true ) != null )
						{
							unlocked++;
						}
					}
				}

				//only add to list after all required stages are completed
				if ( total > 0 && unlocked == total )
					list.Add( unlock.eventAreaId );
			}
		}

		return list;
	}

	#region Lunch Box related code
	
	/// <summary>
	/// Creates the default lunch box selection.
	/// </summary>
	/// <returns>The default lunch box selection.</returns>
	public static List<LunchBoxItemDto> CreateDefaultLunchBoxSelection()
	{
		List<LunchBoxItemDto> result = new List<LunchBoxItemDto>();
		// Creates one slot for each element value from 1 to 5, so a default selection always has
		// five slots in that order.
		for ( int iElem = 1; iElem < (int)eElementTypeId.COUNT; ++iElem )
		{
			eElementTypeId elemType = ( eElementTypeId ) iElem;
			LunchBoxItemDto sel = new LunchBoxItemDto();
			sel.ElementType = elemType;
			sel.MainCharacter = eCharacterId.NULL;
			sel.SubCharacter = eCharacterId.NULL;
			result.Add( sel );
		}
		return result;
	}

	/// <summary>
	/// Automatically add to character to the lunch box 
	/// </summary>
	/// <returns><c>true</c>, if add character to lunch box was automaticalled, <c>false</c> otherwise.</returns>
	/// <param name="sel">Sel.</param>
	/// <param name="charId">Char identifier.</param>
	public static bool AutoAddCharacterToLunchBox( List<LunchBoxItemDto> sel , eCharacterId charId , CharacterData charData )
	{
		if ( charId == eCharacterId.NULL )
			return false;

		CharacterProperties charProp = charData.GetProperties( charId );
		for ( int i = 0 ; i < sel.Count ; ++i )
		{
			LunchBoxItemDto item = sel[ i ];
			if ( item.ElementType == charProp.elementType )
			{
				// The return value reports whether the first slot changed, not whether any slot
				// changed.
				bool bHasChanged = ( i == 0 );
				// A full slot, with both a main and a sub, takes no more characters.
				if ( item.MainCharacter != eCharacterId.NULL && item.SubCharacter != eCharacterId.NULL  )
					return false;
				
				// Fill in main box first
				if ( item.MainCharacter == eCharacterId.NULL && item.SubCharacter == eCharacterId.NULL  )
				{
					item.MainCharacter = charId;
					return bHasChanged;
				}
				
				if ( item.MainCharacter == eCharacterId.NULL && item.SubCharacter != eCharacterId.NULL  )
				{
					// A lone sub moves up to main, but the new character is not placed. The caller
					// gets back the same changed flag.
					item.MainCharacter = item.SubCharacter;
					item.SubCharacter = eCharacterId.NULL;
					return bHasChanged;
				}
				
				//check the main character type, if they are different
				CharacterProperties mainCharProp = charData.GetProperties( item.MainCharacter );
				// The sub slot is filled only when the new character and the main differ in
				// hero-or-monster kind. Two of the same kind leave the slot unchanged.
				if ( CharacterData.IsHero( charProp.type ) != CharacterData.IsHero( mainCharProp.type ) )
				{
					item.SubCharacter = charId;
					return bHasChanged;
				}
				break;
			}
		}

		return false;
	}

	/// <summary>
	/// Counts the heroes or monsters in the lunch box
	/// </summary>
	/// <returns>The number of matching characters.</returns>
	/// <param name="sel">Sel.</param>
	/// <param name="is_hero">If set to <c>true</c> is hero.</param>
	public static int GetLunchBoxCharacterCount( List<LunchBoxItemDto> sel, bool is_hero, CharacterData charData )
	{
		int ret_num = 0;
		for ( int i = 0 ; i < sel.Count ; ++i )
		{
			LunchBoxItemDto item = sel[ i ];
			eCharacterId charId = item.MainCharacter;
			// Each slot counts at most once. The sub is checked only when the main is empty or of
			// the other kind.
			if( charId != eCharacterId.NULL && is_hero == charData.IsHero( charId ) )
			{
				ret_num++;
			}else{
				charId = item.SubCharacter;
				if( charId != eCharacterId.NULL )
				{
					if( is_hero == charData.IsHero( charId ) )
						ret_num++;
				}
			}
		}
		
		return ret_num;
	}

	/// <summary>
	/// Remove all characters which are not used by the player
	/// </summary>
	/// <returns><c>true</c>, if lunch box selection was validated, <c>false</c> otherwise.</returns>
	/// <param name="invDto">Player inventory.</param>
	/// <param name="sel">Lunch box selection.</param>
	public static bool ValidateLunchBoxSelection( InventoryDto invDto , List<LunchBoxItemDto> sel )
	{
		bool validated = true;
		foreach ( LunchBoxItemDto item in sel )
		{
			// Clears slots holding characters the inventory no longer has. Returns false when
			// anything was cleared.
			if ( item.MainCharacter != eCharacterId.NULL && invDto.Characters.Find( c => c.Id == item.MainCharacter ) == null )
			{
				item.MainCharacter = eCharacterId.NULL;
				validated = false;
			}
			if ( item.SubCharacter != eCharacterId.NULL && invDto.Characters.Find( c => c.Id == item.SubCharacter ) == null )
			{
				item.SubCharacter = eCharacterId.NULL;
				validated = false;
			}
		}
		return validated;
	}

	/// <summary>
	/// Validates the decoration selection. Always succeeds.
	/// </summary>
	/// <returns>Always <c>true</c>.</returns>
	/// <param name="invDto">Player inventory.</param>
	/// <param name="sel">Decoration selection.</param>
	public static bool ValidateDecorationSelection( InventoryDto invDto , List<DecorationDto> sel )
	{
		return true;
	}

	/// <summary>
	/// Checks if a character is in the lunch box.
	/// </summary>
	/// <returns><c>true</c>, if character in lunch box was ised, <c>false</c> otherwise.</returns>
	/// <param name="sel">Sel.</param>
	/// <param name="charId">Char identifier.</param>
	public static bool IsCharacterInLunchBox( List<LunchBoxItemDto> sel, eCharacterId charId )
	{
		if ( charId == eCharacterId.NULL )
			return false;

		foreach( LunchBoxItemDto item in sel )
		{
			if ( item.MainCharacter == charId )
				return true;

			if ( item.SubCharacter == charId )
				return true;
		}

		return false;
	}

	/// <summary>
	/// Workaround to clone a selection that we are using, so that we can revert on cancel
	/// </summary>
	/// <returns>The lunch box.</returns>
	/// <param name="sel">Sel.</param>
	public static List<LunchBoxItemDto> CloneLunchBox( List<LunchBoxItemDto> sel )
	{
		List<LunchBoxItemDto> result = new List<LunchBoxItemDto>();
		foreach ( LunchBoxItemDto item in sel )
		{
			// A member-by-member copy, so editing the clone leaves the live selection unchanged.
			result.Add( new LunchBoxItemDto { ElementType = item.ElementType, MainCharacter = item.MainCharacter, SubCharacter = item.SubCharacter } );
		}
		return result;
	}

	/// <summary>
	/// Workaround to clone a selection that we are using, so that we can revert on cancel
	/// </summary>
	/// <returns>The lunch box.</returns>
	/// <param name="sel">Sel.</param>
	public static List<DecorationDto> CloneDecorationSelection( List<DecorationDto> sel )
	{
		List<DecorationDto> result = new List<DecorationDto>();
		foreach ( DecorationDto item in sel )
		{
			result.Add( new DecorationDto { BoostId = item.BoostId, Amount = item.Amount, SlotIndex = item.SlotIndex, LocalPos = item.LocalPos } );
		}
		return result;
	}

	/// <summary>
	/// Compares the decoration selection.
	/// </summary>
	/// <returns><c>true</c>, if decoration selection was compared, <c>false</c> otherwise.</returns>
	/// <param name="sel1">Sel1.</param>
	/// <param name="sel2">Sel2.</param>
	public static bool CompareDecorationSelection( List<DecorationDto> sel1 , List<DecorationDto> sel2 )
	{
		if ( sel1.Count != sel2.Count )
			return false;
		
		for ( int i = 0 ; i < sel1.Count ; ++i )
		{
			DecorationDto item1 = sel1[ i ];
			DecorationDto item2 = sel2[ i ];
			// Items are compared in order, so the same items in a different order count as
			// different.
			if ( item1.BoostId != item2.BoostId || item1.Amount != item2.Amount || item1.SlotIndex != item2.SlotIndex || item1.LocalPos != item2.LocalPos )
				return false;
		}
		return true;
	}

	/// <summary>
	/// Compare two lunchbox object
	/// </summary>
	/// <returns><c>true</c>, if lunch box was compared, <c>false</c> otherwise.</returns>
	/// <param name="sel1">Sel1.</param>
	/// <param name="sel2">Sel2.</param>
	public static bool CompareLunchBox( List<LunchBoxItemDto> sel1 , List<LunchBoxItemDto> sel2 )
	{
		if ( sel1.Count != sel2.Count )
			return false;
		
		for ( int i = 0 ; i < sel1.Count ; ++i )
		{
			LunchBoxItemDto item1 = sel1[ i ];
			LunchBoxItemDto item2 = sel2[ i ];
			if ( item1.ElementType != item2.ElementType || item1.MainCharacter != item2.MainCharacter || item1.SubCharacter != item2.SubCharacter )
				return false;
		}
		return true;
	}
	#endregion

	#region Roulette System Related Code


	public static bool OnGetRouletteItem( string playerId , InventoryDto invDto , int spinTimes , int item_idx , RouletteData rouletteData )
	{
		// current reward
		int currentRewardPrice = invDto.RouletteCoin;

		// trigger name
		string triggerName = "RouletteSpin_" + spinTimes.ToString();

		// Increase Spin Times
		if ( spinTimes >= 0 )
		{
			// The caller's spin count must equal the stored one. A repeated or out-of-order spin
			// request fails before any diamonds are taken.
			if ( spinTimes != invDto.RouletteSpinTimes )
				return false;

			// Reduce Diamond
			int cost = rouletteData.GetRouletteCost( spinTimes , invDto.RouletteCoin );
			// Checks the diamond deduction can be made before spending. On failure, the pot and
			// spin count stay unchanged.
			if ( InventoryHelper.CanAdd( invDto , eItemTypeId.Diamond , -cost ) == false )
				return false;

			InventoryHelper.AddDiamond( playerId , invDto , -cost , false , triggerName );
			List<RouletteItemProperty> rolet_items = rouletteData.GetRouletteItems( spinTimes );
			float multiplier = rolet_items[ item_idx ].multiplier;
			// The pot is scaled by the chosen slot's multiplier and cut to an int. Example: 1000
			// coins with a multiplier of 1.5 give 1500, and 0.33 gives 330.
			invDto.RouletteCoin = (int)(currentRewardPrice * multiplier);
			invDto.RouletteSpinTimes += 1;
			return true;
		}
		return false;
	}

	/// <summary>
	/// 룰렛이 종료된다.
	/// 준비된 코인을 모두 획득하고 RouletteCoin값을 초기화한다.
	/// </summary>
	/// <returns><c>true</c>, if roulette end was oned, <c>false</c> otherwise.</returns>
	/// <param name="invDto">Inventory dto.</param>
	/// <param name="playerId">Player identifier.</param>
	public static bool OnRouletteEnd( string playerId , InventoryDto invDto )
	{
		int currentRewardPrice = invDto.RouletteCoin;

		// trigger name
		string triggerName = "RouletteEnd";

		// The flag on AddCoin is true only when the roulette ends with no paid spins.
		if ( invDto.RouletteSpinTimes == 0 ) { //최초 룰렛 무료
			InventoryHelper.AddCoin( playerId , invDto , currentRewardPrice , true , triggerName );
		} else {
			InventoryHelper.AddCoin( playerId , invDto , currentRewardPrice , false , triggerName );
		}
		// Resetting the pot and spin count after paying out keeps the next round from paying the
		// same pot again.
		invDto.RouletteCoin = 0;
		invDto.RouletteSpinTimes = 0;

		return ( currentRewardPrice > 0 );
	}

	#endregion

	#region StarStick related code
	public static int GetAllStarStickCount( List<ProgressionDto> progression )
	{
		int starCount = 0;
		foreach ( ProgressionDto area in progression )
		{
			starCount += GetAreaStarStickCount( area );
		}
		return starCount;
	}

	/// <summary>
	/// Gets the area star stick count.
	/// </summary>
	/// <returns>The area star stick count.</returns>
	/// <param name="areaId">Area identifier.</param>
	/// <param name="progression">Progression.</param>
	public static int GetAreaStarStickCount( eAreaId areaId, List<ProgressionDto> progression )
	{
		ProgressionDto area = progression.Find( a => a.AreaId == areaId );
		return GetAreaStarStickCount(area);
	}

	/// <summary>
	/// Gets the area star stick count.
	/// </summary>
	/// <returns>The area star stick count.</returns>
	/// <param name="area">Area progression.</param>
	public static int GetAreaStarStickCount( ProgressionDto area )
	{
		if ( area == null )
			return 0;
		
		int star = 0;

		foreach ( ProgressionStageDto stage in area.UnlockedStages )
		{
			star += GetStageStarStickCount( stage );
		}

		return star;
	}
	
	/// <summary>
	/// Gets the stage star stick count.
	/// </summary>
	/// <returns>The stage star stick count.</returns>
	/// <param name="stageId">Stage identifier.</param>
	/// <param name="progression">Progression.</param>
	public static int GetStageStarStickCount( eStageId stageId , List<ProgressionDto> progression )
	{
		ProgressionStageDto stageDto = GetStageDto( stageId , progression );
		return GetStageStarStickCount( stageDto );
	}
	
	/// <summary>
	/// Gets the stage star stick count.
	/// </summary>
	/// <returns>The stage star stick count.</returns>
	/// <param name="stageDto">Stage dto.</param>
	public static int GetStageStarStickCount( ProgressionStageDto stageDto )
	{
		return ( stageDto == null ? 0 : stageDto.StarStickCount );
	}

	#endregion


	#region can unlock related code

	public static bool CanUnlock( PlayerDto playerDto , List<ProgressionDto> progression , eUnlockRequireType reqType , string[] values , ProgressionData progressionData )
	{

		switch( reqType )
		{
			case eUnlockRequireType.NULL:
                return true;
            case eUnlockRequireType.URT_SEALED_CHAR_REQ_COUNT:
				// Enum.Parse throws if values[0] is not an event area id.
				eEventAreaId eventAreaId = (eEventAreaId)Enum.Parse( typeof( eEventAreaId ) , values[0] ); // heros area
				eCharacterId sealedHero = PlayerHelper.GetInnerFromEventArea<eCharacterId>( eventAreaId , progressionData );
				
				// Already owning the hero meets the requirement, whatever the progression says.
				if ( playerDto.Inventory.Characters.Exists( e=>e.Id == sealedHero ) )
                   return true;

				if ( PlayerHelper.IsEventAreaAvailable( eventAreaId , progression ) == false )
					return false;

				//is the sealed hero unlocked?
				foreach( ProgressionDto area in progression )
				{
					ProgressionSealedCharacterDto list = area.UnlockedSealedCharacters.Find( e=>e.Id == sealedHero );
					if ( list != null )
                    return list.Claimed;
            }
			return false;
            case eUnlockRequireType.URT_STAGE_CLEAR_ID:
				// Enum.Parse throws if values[0] is not a stage id.
				eStageId stageId = (eStageId)Enum.Parse( typeof(eStageId) , values[0] );
				ProgressionStageDto stageDto = GetStageDto( stageId, progression );
				return ( stageDto != null && stageDto.AllMonsterDefeated);
        }
        
		return false;
	}
	#endregion


	#region Boost item HW
	/// <summary>
	/// Last block of the elixir and unknown amount of time has passed.
	/// This method will find how much time left for the last block,
	/// and the amount of blocks left.
	/// </summary>
	public static void GetLastElixirBlockRemainTicks( long fullEndTicks , long nowTicks , out long remainTicks , out int blocksLeft )
	{
		// Works out how much of the current regen block is left before the refill point. Example
		// with a 300 second block (3,000,000,000 ticks) and 7,000,000,000 ticks to go: regenCount
		// is 2, blocksLeft is 3, and remainTicks is 1,000,000,000, the part of the block now
		// running.
		long ticksPerBlock = TimeSpan.FromSeconds( GameDefinitions.DEF_ELIXIR_REGEN_TIMER ).Ticks;
		long ticksDiff = fullEndTicks - nowTicks;
		// Under one block to go, the rest is the final block. A zero or negative difference also
		// lands here and gives blocksLeft 1.
		if(ticksDiff < ticksPerBlock)
		{
			blocksLeft = 1;
			remainTicks = ticksDiff;
		}
		else
		{
			long regenCount = ticksDiff / ticksPerBlock;
			// whole count of blocks
			blocksLeft = (int)regenCount + 1;

			// first part of the block
			remainTicks = ticksDiff - regenCount * ticksPerBlock;
		}
	}

	public static float GetCoinElixir( PlayerDto dto )
	{
		float percent = dto.GoldElixirPercent / 100f;
		// Turns the stored percent into a 0-to-1 fraction. Example: 150 becomes 1, and -10 becomes
		// 0.
		return DrUtils.Clamp( percent = percent , 0f , 1f );
	}
	
	public static int GetTotalElixir( PlayerDto dto )
	{
		return dto.Inventory.Elixir + dto.Inventory.FreeElixir;
	}

	/// <summary>
	/// ElixirRefillTicks is the moment the elixir counts as full again. A value of 0 means no
	/// refill is pending. The elixir count is rebuilt from how many whole blocks still lie between
	/// now and that moment.
	/// </summary>
	public static void ResolveElixir( PlayerDto Dto , long nowTicks )
	{
		int totalElixir = GetTotalElixir( Dto );
		// At or above the starting amount, no regen runs. The refill point is cleared so a later
		// consume starts a fresh timer.
		if ( totalElixir >= GameDefinitions.DEF_PLAYER_STARTING_ELIXIR )
		{
			Dto.Inventory.ElixirRefillTicks = 0;
			return;
		}

		long ticksRemaining = Dto.Inventory.ElixirRefillTicks - nowTicks;
		// The refill moment has passed, so the elixir tops up to exactly the starting amount in
		// one step.
		if ( ticksRemaining <= 0 )
		{
			Dto.Inventory.ElixirRefillTicks = 0;
			InventoryHelper.AddHandleFreeVsPaid( Dto.Id , Dto.Inventory , eItemTypeId.ElixirFree , (int)GameDefinitions.DEF_PLAYER_STARTING_ELIXIR - totalElixir , "Regen" );
			return;
		}

		//should not be larger than full amount
		long ticksPerBlock = TimeSpan.FromSeconds( GameDefinitions.DEF_ELIXIR_REGEN_TIMER ).Ticks;
		// At or under one block remaining, one elixir counts as missing.
		long blocksLeft = 1;
		if ( ticksRemaining > ticksPerBlock )
		{
			// Counts the block now running as one still missing. Example with a 300 second block
			// and 700 seconds left: 700/300 = 2, plus 1 gives 3 missing elixir.
			blocksLeft = ( ticksRemaining / ticksPerBlock ) + 1;
			// Caps the missing count at the full amount, so expectedElixir can never go below
			// zero.
			blocksLeft = (long)DrUtils.Clamp( (float)blocksLeft , 0f , (float)(int)GameDefinitions.DEF_PLAYER_STARTING_ELIXIR );
		}

		// Example: a full amount of 5 with 3 blocks missing means the player should hold 2 by now.
		// If they hold 1, refillCount is 1 and one elixir is granted.
		int expectedElixir = (int)GameDefinitions.DEF_PLAYER_STARTING_ELIXIR - (int)blocksLeft;
		int refillCount = expectedElixir - totalElixir;
		if ( refillCount > 0 )
			InventoryHelper.AddHandleFreeVsPaid( Dto.Id , Dto.Inventory , eItemTypeId.ElixirFree , refillCount , "Regen" );

		//if we actually have elixir that are not generated by the regen elapsed time, then lets count backwards by using the ticks
		else if ( refillCount < 0 ) 
		{
			ResyncElixirRefillTick( Dto , refillCount * -1 );
		}
	}

	/// <summary>
	/// Resyncs the elixir refill tick in case the player has item that are not = to GameDefinitions.DEF_PLAYER_STARTING_ELIXIR
	/// For example: A new player gets 5 elixir items in his inventory. 
	/// </summary>
	/// <param name="Dto">Dto.</param>
	/// <param name="elixirNotFromRegen">Elixir not from regen.</param>
	public static void ResyncElixirRefillTick( PlayerDto Dto , int elixirNotFromRegen )
	{
		// Moves the refill point one block earlier for each elixir not produced by regen. Example:
		// two extra elixir with a 300 second block bring it 600 seconds closer. It stops at 0,
		// which reads as no pending refill.
		long regenTick = Dto.Inventory.ElixirRefillTicks;
		for ( int i = 0 ; i < elixirNotFromRegen ; ++i )
		{
			regenTick -= TimeSpan.FromSeconds( GameDefinitions.DEF_ELIXIR_REGEN_TIMER ).Ticks;
			if ( regenTick < 0 )
			{
				regenTick = 0;
				break;
			}
		}

		Dto.Inventory.ElixirRefillTicks = regenTick;
	}


	/// <summary>
	/// Consume one elixir from player's inventory, taking into account regen tick
	/// </summary>		
	public static bool ConsumeElixir( PlayerDto Dto, long nowTicks , string source )
	{
		// Nothing is consumed at zero, and the timer is left alone.
		int elix = GetTotalElixir( Dto );
		if ( elix <= 0 )
			return false;

		InventoryHelper.AddHandleFreeVsPaid( Dto.Id , Dto.Inventory , eItemTypeId.Elixir , -1 , source );
		elix = GetTotalElixir( Dto );
		// Each elixir spent below the full amount pushes the refill point one block later. The
		// first one spent from full starts the timer one block from now.
		if ( elix < GameDefinitions.DEF_PLAYER_STARTING_ELIXIR )
		{
			if ( Dto.Inventory.ElixirRefillTicks == 0 )
			{
				Dto.Inventory.ElixirRefillTicks = nowTicks + TimeSpan.FromSeconds( GameDefinitions.DEF_ELIXIR_REGEN_TIMER ).Ticks;
			}
			else
			{
				Dto.Inventory.ElixirRefillTicks += TimeSpan.FromSeconds( GameDefinitions.DEF_ELIXIR_REGEN_TIMER ).Ticks;
			}
		}
		return true;
	}

	public static void RefundElixir( PlayerDto Dto , bool isFree , long nowTicks , string source )
	{
		// Reverses ConsumeElixir by pulling the refill point back one block. If the refund brings
		// the total back to full, the timer is cleared.
		InventoryHelper.AddHandleFreeVsPaid( Dto.Id , Dto.Inventory , isFree ? eItemTypeId.ElixirFree : eItemTypeId.Elixir , 1 , source );
		int elix = GetTotalElixir( Dto );
		if ( elix < GameDefinitions.DEF_PLAYER_STARTING_ELIXIR )
		{
			if ( Dto.Inventory.ElixirRefillTicks != 0 )
			{
				Dto.Inventory.ElixirRefillTicks -= TimeSpan.FromSeconds( GameDefinitions.DEF_ELIXIR_REGEN_TIMER ).Ticks;
			}
		}
		else
		{
			Dto.Inventory.ElixirRefillTicks = 0;
		}
	}

	#endregion

	public static bool HasElementCharacter( PlayerDto player , eElementTypeId element , CharacterData charData )
	{
		for ( int iChar = 0 ; iChar < player.Inventory.Characters.Count ; ++iChar )
		{
			CharacterDto charDto = player.Inventory.Characters[ iChar ];
			if ( charData.GetCharacterElementType( charDto.Id ) == element )
			{
				return true;
			}
		}
		return false;
	}


	public static CharacterLevelUpDto GetInboxCharacterXp( PlayerDto player , eCharacterId characterId, int xp , int totalRankValue , CharacterData charData )
	{
		CharacterDto dto = InventoryHelper.GetCharacter( player.Inventory , characterId );
		if ( dto == null )
			return new CharacterLevelUpDto();

		CharacterProperties cp = charData.GetProperties( characterId );
		if ( cp == null )
			return new CharacterLevelUpDto();

		// The reachable level is the lower of the character's own cap and the cap given by
		// totalRankValue.
		int maxLevel = Math.Min( charData.GetMaxLevel( cp ) , charData.GetMaxLevelFromCharacterRankValueCount( totalRankValue , cp.type ) );
		CharacterRequireProperties reqProperty = charData.GetRequireProperties( cp , dto.Level );
		if ( reqProperty == null )
			return new CharacterLevelUpDto();

		int fromLevel = dto.Level;
		int fromXp = dto.XP;
		int fromMaxXp = reqProperty.reqXP;

		int tempXP = dto.XP + xp;
		int tempMaxXp = reqProperty.reqXP;

		// Spends XP on as many levels as the current requirement row and maxLevel allow. Leftover
		// XP stays in tempXP.
		while ( tempXP >= reqProperty.reqXP && dto.Level < maxLevel )
		{
			tempXP -= reqProperty.reqXP;
			dto.Level++;
			reqProperty = charData.GetRequireProperties( cp , dto.Level );
			if ( reqProperty == null )
			{
				// No requirement row exists for the new level, so the level step is undone. The
				// character stays at the last level that has data.
				dto.Level--;
				break;
			}
			tempMaxXp = reqProperty.reqXP;
		}
		// At the cap, no XP is stored, so XP cannot pile up past max level.
		dto.XP = ( dto.Level >= maxLevel ) ? 0 : Math.Max( 0 , tempXP );

		return new CharacterLevelUpDto
		{
			Id = characterId,
			FromLevel = fromLevel,
			ToLevel = dto.Level,
			FromXp = fromXp,
			ToXp = dto.XP,
			FromMaxXp = fromMaxXp,
			MaxXp = tempMaxXp
		};
	}
	
	public static void AddCharacterXp( PlayerDto player , eCharacterId characterId , int xp , SkillData skillData , CharacterData charData , List<CharacterLevelUpDto> levelUpCharacters , float xpBoost = 0f , int flagBonus = 0 , float scoreBonusXp = 0f )
	{
		if ( characterId == eCharacterId.NULL )
			return;

		//minimize level up operation if possible 
		int obj_plus_flagBonus = xp + flagBonus;
		// Returning here skips the inventory lookup and adds no level-up record when there is no
		// XP to grant.
		if ( obj_plus_flagBonus == 0 )
			return;

		// apply boost xp
		int xpBoostAmount = (int)(obj_plus_flagBonus * xpBoost);
		int scoreBonusXpAmount = (int)(obj_plus_flagBonus * scoreBonusXp);

		//find character retrieve xp from dto
		CharacterDto dto = InventoryHelper.GetCharacter( player.Inventory , characterId );
		if( dto == null )
			return;

		//find character properties
		CharacterProperties cp = charData.GetProperties( characterId );
		if ( cp == null )
			return;

		//calculate maximum level
		int maxCharacterRank = InventoryHelper.GetCharacterMaxLevelByType( player.Inventory , cp.type , charData , skillData );
		// The level cap also depends on the whole inventory for this character type, so owning
		// other characters can raise it.
		int maxLevel = Math.Min( charData.GetMaxLevel( cp ) , maxCharacterRank );

		//already at max level
		if( dto.Level >= maxLevel )
		{
			// A character already at the cap still gets a result row so the result screen can list
			// it. The row shows zero XP progress but keeps the boost breakdown.
			int xpNeeded = charData.GetCharacterLevelMaxXP( characterId , dto.Level );
			levelUpCharacters.Add( new CharacterLevelUpDto{ Id = characterId, FromLevel = dto.Level , ToLevel = dto.Level , FromXp = 0 , ToXp = 0 , FromMaxXp = xpNeeded , MaxXp = xpNeeded , BoostXp = xpBoostAmount , ScoreBonusXp = scoreBonusXpAmount , BlockCountXp = xp , FlagBonusXp = flagBonus } );

            return;
		}

		CharacterRequireProperties reqProperty = charData.GetRequireProperties( cp , dto.Level );
		if ( reqProperty == null )
			return;

		int fromLevel = dto.Level;
		int fromXp = dto.XP;
		int fromMaxXp = reqProperty.reqXP;
        
		int tempXP = dto.XP + obj_plus_flagBonus + xpBoostAmount + scoreBonusXpAmount;
		int tempMaxXp = reqProperty.reqXP;

		// Try to level up as much as possible with the temp xp
		while ( tempXP >= reqProperty.reqXP && dto.Level < maxLevel )
		{
			tempXP -= reqProperty.reqXP;
			dto.Level++;
			CharacterRequireProperties nextReq = charData.GetRequireProperties( cp , dto.Level );
			// When the next level has no requirement data, the level step and its XP are undone,
			// and the character stays at the last level that has data.
			if ( nextReq == null )
			{
				tempXP += reqProperty.reqXP;
				dto.Level--;
				break;
			}
			reqProperty = nextReq;
		}

		// Set the remaining xp to be stored in the dto
		dto.XP = dto.Level >= maxLevel ? 0 : Math.Max( 0 , tempXP );

		levelUpCharacters.Add( new CharacterLevelUpDto{ Id = characterId, FromLevel = fromLevel , ToLevel = dto.Level , FromXp = fromXp , ToXp = dto.XP , FromMaxXp = fromMaxXp , MaxXp = reqProperty.reqXP  , BoostXp = xpBoostAmount , ScoreBonusXp = scoreBonusXpAmount , BlockCountXp = xp , FlagBonusXp = flagBonus});
	}
	#region SelectCharacterData.AddRandomCharacter related code
	
	/// <summary>
	/// Finds the element character in available characters according to random indices.
	/// </summary>
	/// <returns>The element character.</returns>
	/// <param name="charData">Char data.</param>
	/// <param name="elementType">Element type.</param>
	/// <param name="availableCharacters">Available characters.</param>
	/// <param name="randomIndices">Random indices.</param>
	public static eCharacterId FindRandomElementCharacter( CharacterData charData , eElementTypeId elementType , List<eCharacterId> availableCharacters , int[] randomIndices )
	{
		if( randomIndices == null )
			return eCharacterId.NULL;
		
		// randomIndices must hold at least as many valid indexes as availableCharacters has
		// entries. Each index selects a character to try in turn.
		for ( int iRandIndex = 0 ; iRandIndex < availableCharacters.Count ; ++iRandIndex )
		{
			int selectedIndex = randomIndices[ iRandIndex ];
			eCharacterId selCharId = availableCharacters[ selectedIndex ];
			eElementTypeId selElemType = charData.GetProperties( selCharId ).elementType;
			if ( selElemType == elementType )
			{
				return selCharId;
			}
		}

		return eCharacterId.NULL;
	}
	
	#endregion

	public static void OnFinishTutorial( PlayerDto playerDto , string tutorial_name )
	{
		// Empty names are ignored, and a tutorial already listed is not added twice.
		if ( string.IsNullOrEmpty( tutorial_name ) == false && playerDto.FinishedTutorials.IndexOf( tutorial_name ) == -1 )
		{
			playerDto.FinishedTutorials.Add( tutorial_name );
		}
	}

	public static void MakeFriendsFromMultiplayerGame( MultiplayerStageClear result )
	{
	}
	public static void CalculateMultiplayerReward( MultiplayerStageClear result , ref MultiplayerStageClearResponseDto response , GameDataCommon gameData )
	{
		// score 계산
		for ( int i = 0 ; i < result.resultData.Count ; ++i )
		{
			MultiplayerStageClear.ResultData resData = result.resultData[ i ];

			MultiplayerStageClearPlayerDto plDto = new MultiplayerStageClearPlayerDto();
			plDto.PlayerId = resData.PlayerID;
			plDto.PlayerIndex= resData.PlayerIndex;

			plDto.BlockClearCount = resData.BlockClearCount;
			plDto.BlockClearCountScore = resData.BlockClearCount;

			plDto.FlagGetCount = resData.FlagGetCount;
			plDto.FlagGetCountScore = resData.FlagGetCount > 0 ? (int)GameDefinitions.DEF_MULTIPLAYER_FLAG_GET_SCORE : 0;

			plDto.DeadPenalty = resData.DeadPenalty;
			// The death penalty is half the block score, rounded down by the shift. Example: a
			// block score of 9 gives 4.
			plDto.DeadPenaltyScore = resData.DeadPenalty == 0 ? 0 : (plDto.BlockClearCountScore >> 1);
			
			plDto.TotalScore = plDto.BlockClearCountScore + plDto.DamageDoneScore + plDto.EnemyTapCountScore + plDto.FlagGetCountScore - plDto.DeadPenaltyScore;
		
			response.result.Add( plDto );
		}

		//sort the result before saving


		//calculate result		
		response.result.Sort(delegate (MultiplayerStageClearPlayerDto lhs, MultiplayerStageClearPlayerDto rhs) 
		                     {
			if ( lhs == null || rhs == null )
				return 0;
			// Highest TotalScore first. A null entry compares equal to anything.
			return rhs.TotalScore - lhs.TotalScore;
		} );

		//add ranking
		int iRankStart = 1;
		// With exactly five players, the winner gets ranking type 0, which maps to the DIAMOND
		// box. With any other count, ranking types start at 1, so first place maps to GOLD.
		if ( response.result.Count == 5 )
		{
			iRankStart = 0;
		}

		for ( int i = 0 ; i < response.result.Count ; ++i )
		{
			MultiplayerStageClearPlayerDto plDto = response.result[ i ];
			plDto.RankingOrder = i + 1;
			// RankingOrder is always 1-based. RankingType is the key passed on to
			// CalculateMultiplayerRewardPackId.
			plDto.RankingType = i + iRankStart;
		}
	}

	/// <summary>
	/// Calculates the multiplayer reward pack id
	/// </summary>
	/// <returns>The multiplayer reward pack identifier.</returns>
	/// <param name="stageId">Stage identifier.</param>
	/// <param name="iRankingType">Ranking type.</param>
	public static eRewardPackId CalculateMultiplayerRewardPackId( eStageId stageId , int iRankingType )
	{
		eRewardPackId rewardPackId = eRewardPackId.GRP_MTP_BOX_000;
		string szRank = "WOOD";

		// Ranking types outside 0..4 keep the WOOD default.
		switch ( iRankingType )
		{
		   case 0:
		      szRank = "DIAMOND";
			break;
		   case 1:
		      szRank = "GOLD";
			break;
		   case 2:
		      szRank = "SILVER";
			break;
		   case 3:
		      szRank = "BRONZE";
			break;
		   case 4:
		      szRank = "WOOD";
			break;
		}
		// Drops the first four characters of the stage name. Example: SBS_MULTISTAGE1 with rank
		// GOLD builds GRP_MULTISTAGE1_GOLD_BOX_000. Names with no matching enum member fall back
		// to SBS_MTP_BOX_000.
		string sRewardPack = "GRP_"+stageId.ToString().Substring(4)+"_" + szRank + "_BOX_000";
		if ( !DrUtils.GetEnum<eRewardPackId>( out rewardPackId , sRewardPack , false ) )
		{
			rewardPackId = eRewardPackId.GRP_MTP_BOX_000;
		}

		return rewardPackId;
	}

	#region SelectCharacterData.AddRandomCharacter related code

	public static List<StampItemProperty> GetFilteredStampDataByVolume( int volumeId , StampData stampData, params eItemTypeId[] filter )
	{
		List<StampItemProperty> filteredList = new List<StampItemProperty>();
		for( int i = 0; i < stampData.rows.Count; i++ ){
			if ( stampData.rows[ i ].volume == volumeId )
			{
				if( stampData.rows[ i ].rewardTypeId == eItemTypeId.NULL )
					continue;

				//in the case the filter parameter is null, we just select from all available reward types
				if( filter.Length == 0 ){
					filteredList.Add( stampData.rows[ i ] );
				}else{
					for( int j = 0; j < filter.Length; j++ ){
						if( stampData.rows[ i ].rewardTypeId == filter[j] ){
							filteredList.Add( stampData.rows[ i ] );
						}
					}
				}
			}
		}

		return filteredList;
	}

	public static bool CheckShouldPromptGacha( PlayerDto dto, int coinDelta )
	{
		if ( coinDelta < 0 )
			return false;
		
		if ( dto.FinishedTutorials.Contains( "FREE_HERO_GACHA" ) == false )
			return false;

		int TotalCoin = dto.Inventory.FreeCoin + dto.Inventory.Coin;
		
		bool shouldShow = false;
		
		// Prompts only when this gain crosses a cost threshold. The total must now be strictly
		// above the cost and was strictly below it before. Example: a hero cost of 10000, a total
		// of 10500 and a gain of 1000 means the total was 9500, so the prompt shows.
		if ( TotalCoin > GameDefinitions.DEF_GACHA_COIN_COST_HERO && TotalCoin - coinDelta < GameDefinitions.DEF_GACHA_COIN_COST_HERO )
		{
			shouldShow = true;
		}

		if (shouldShow)
			return true;

		// The monster threshold is checked only when the hero threshold was not crossed.
		if ( TotalCoin > GameDefinitions.DEF_GACHA_COIN_COST_MONSTER && TotalCoin - coinDelta < GameDefinitions.DEF_GACHA_COIN_COST_MONSTER )
		{
			shouldShow = true;
		}


		return shouldShow;
	}

	public static void CheckCanGacha( bool isOpenDirectly )
	{
        InventoryDto inv = Player.Instance.UserState.Dto.Inventory;
		int totalCoin = inv.Coin + inv.FreeCoin;
        bool bShouldPrompt = false;
        bool isHeroGacha = false;
		// The monster range is tested first. A total inside both ranges that has not seen the
		// monster popup prompts for monsters.
		if ( World.isSeenMonsterGachaPopup == false && totalCoin >= 30000 && totalCoin <= 40000 )
		{
			bShouldPrompt = true;
		}
		else if ( World.isSeenHeroGachaPopup == false && totalCoin >= 10000 && totalCoin <= 20000 )
		{
			bShouldPrompt = true;
			isHeroGacha = true;
		}
		if ( bShouldPrompt )
		{ 
			// Opening directly shows the panel now. Otherwise it is queued as a sequence so it
			// opens after whatever is already queued.
			if ( isOpenDirectly )
			{
				GuiManager.Instance.OpenUIPanel( eGUI_Id.GUI_GACHA_TIME , eGUI_Control.GUI_NORMAL , p =>
				{
					var dlg = p as UIGachaTime;
					dlg.Initialize( isHeroGacha,false );
				} );
			}
			else
			{
				var seq = new GUIOpenSequence( eGUI_Id.GUI_NULL );
				seq.StartAction = () =>
				{
					GuiManager.Instance.OpenUIPanel( eGUI_Id.GUI_GACHA_TIME , eGUI_Control.GUI_NORMAL , p =>
			       	{
						var dlg = p as UIGachaTime;
						dlg.Initialize( isHeroGacha,false );
					} );
				};
				SequenceManager.Instance.InsertSequence( seq );
			}
		}
	}

    #endregion

    #region ####### candy event related code #######
    /// <summary>
    /// get total character multiplier percentage.
    /// </summary>
    /// <returns></returns>
    public static int GetCandyEventCharacterMultiplierPercentage( PlayerDto dto , CharacterData charData , int[] multiplierChar , string gameEventId)
	{
		int res = 0;
		// Comparing with string.Empty lets a null gameEventId through.
		if (multiplierChar != null && gameEventId != string.Empty) {
			for (int i = 0; i < dto.LunchBoxSelection.Count; ++i) {
				LunchBoxItemDto item = dto.LunchBoxSelection [i];

				if (item.MainCharacter != eCharacterId.NULL) {
					CharacterProperties prop = charData.GetProperties (item.MainCharacter);
					if (prop.gameEventId == gameEventId) {
						// multiplierChar is indexed by the character type value, so it needs an
						// entry for every type value that can occur.
						res += multiplierChar [(int)prop.type];
					}
				}
				if (item.SubCharacter != eCharacterId.NULL) {
					CharacterProperties prop = charData.GetProperties (item.SubCharacter);
					if (prop.gameEventId == gameEventId) {
						res += multiplierChar [(int)prop.type];
					}
				}
			}
		}
		return  res;
	}

    #endregion
    
	public static bool HasUnlockedCharge( PlayerDto dto, CharacterData charData, SkillData skillData )
	{
		return true;
	}
}

/*
 * Prepares the multiplayer area map. It fills the inherited stageIdArray with the ids of the
 * multiplayer stages for the player's multiplayer progression, in list order, and
 * bossCharacterArray with the monster icons of the first five planets. Only then does it call the
 * base Initialize.
 */
using UnityEngine;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;
using System.Collections.Generic;
public class UIMultiplayerAreaMap : UIAreaMap
{	
	public MonsterGooPlanet[] monstergooplanet;
	
	private void initializeStageIdArray() {
		ProgressionDto multiplayerDto = PlayerHelper.MultiplayerFindMultiplayerProgression(Player.Instance.UserState.Progression);
		List<StageResource> stageResourceList = GameData.Instance.StageData.GetAllMultiplayerStages(multiplayerDto);
		
		stageIdArray = new eStageId[stageResourceList.Count];
		
		for (int i=0; i<stageResourceList.Count; ++i) {
			StageResource stageResource = stageResourceList[i];
			stageIdArray[i] = stageResource.Id;
		}
	}
	
	private void initializeBossCharacterArray() {
		// The size is fixed at five, so monstergooplanet needs at least five entries.
		bossCharacterArray = new SpriteRenderer[5];
		
		for (int i=0; i<bossCharacterArray.Length; ++i) {
			bossCharacterArray[i] = monstergooplanet[i].monsterIcon;
		}
	}
	
	public override void Initialize(int areaIdx)
	{		
		initializeStageIdArray();
		initializeBossCharacterArray();
		
		base.Initialize(areaIdx);
	}
}

/*
 * Fills one event leaderboard row with the rating, the rank, the first rank reward and a profile
 * picture, and highlights the row when it belongs to the local player. Other players' profiles are
 * set only when player details were found for them.
 */
using UnityEngine;


using TelreVo;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;

public class UIEventLeaderboard_Item : UIEntity, ISocialEntity
{
	private LeaderboardDto.Entry entry;

	public ex3DSprite bgYou;

	public UIProfilePicture profile;

	public UIGraphicNumber score;
	public UIRank rankDisplay;

	private CharacterDto mainDto;
	private CharacterDto subDto;

	#region implement ISocialEntity
	// not used
	public string facebookId { get; set; }
	#endregion

	public void OnCreate (LeaderboardDto.Entry entry, GetLeaderboardResponseDto.PlayerDetailsDto playerDetails, Vector2 viewSize)
	{
		// Skips rebinding the same entry object. OnRemove clears entry, so a recycled row always
		// binds again.
		if(this.entry == entry)
			return;
		this.entry = entry;

		mainDto = entry.MainCharacter;
		subDto = entry.SubCharacter;

		score.SetNumber(entry.Rating);
		rankDisplay.Initialize(entry.Rank);

		SetRankRewards ();

		// Me or Not
		if(Player.Instance.UserState.Summary.PlayerId != entry.PlayerId) {
			if(playerDetails != null)
				profile.SetFriendProfile(playerDetails.FacebookProfilePictureId, playerDetails.Name, mainDto.Id, mainDto.SkillLevel, subDto.Id, subDto.SkillLevel);
		} else {
			profile.SetPlayerProfile();
		}

		bgYou.gameObject.SetActive(Player.Instance.UserState.Summary.PlayerId == entry.PlayerId);
	}

	public void OnRemove()
	{
		entry = null;

		profile.UploadCharacterIcon();
	}
		
	private void SetRankRewards()
	{
		if (null == entry.Rewards || 0 == entry.Rewards.Count)
			return;

		// At most one reward is shown: with three rewards, only Rewards[0] reaches rankDisplay.
		int rewardCount = Mathf.Min (1, entry.Rewards.Count);
		for(int i = 0; i < rewardCount; ++i) {
			LeaderboardDto.Reward reward = entry.Rewards [i];
			rankDisplay.SetReward(reward.ItemType, reward.Amount, reward.ItemId);
		}
	}
}

using UnityEngine;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo;

/// <summary>
/// One bar of the friend rank popup: the rank, the player's team and name and picture; the bar of
/// the player is highlighted.
/// </summary>
public class UIFriendRankBar : UIEntity
{
	public UITextMeshShadow rankText;
	public UITextMeshShadow playerName;
	public SpriteRenderer profilePicture;
	public UICharacterIcon mainCharacter;
	public UICharacterIcon subCharacter;
	public GameObject highlight;
	public GameObject sparkles;

	private Texture defaultProfileTexture;

	public void SetRank(int rank, bool isPlayer)
	{
		rankText.SetText(rank.ToString());
		if (highlight != null)
			highlight.SetActive(isPlayer);
	}

	/// <summary>
	/// No main character leaves the bar empty. An icon outside the clipped view (viewSize around the
	/// bar's parent) gets no rank 4 effect, as it would not be clipped.
	/// </summary>
	public void SetCharacters(CharacterDto main, CharacterDto sub, Vector2 viewSize)
	{
		SetCharacter(mainCharacter, main, viewSize);
		SetCharacter(subCharacter, sub, viewSize);
		if (main == null)
		{
			playerName.SetText(string.Empty);
			if (profilePicture != null)
				profilePicture.gameObject.SetActive(false);
		}
	}

	private void SetCharacter(UICharacterIcon icon, CharacterDto character, Vector2 viewSize)
	{
		if (icon == null) return;

		if (character == null || character.Id == eCharacterId.NULL)
		{
			icon.gameObject.SetActive(false);
			return;
		}

		float posY = (transform.localPosition.y + icon.transform.localPosition.y) * transform.lossyScale.y;
		bool inView = posY >= -viewSize.y / 2 && posY <= viewSize.y / 2;
		icon.gameObject.SetActive(true);
		icon.Set(character.Id, character.Level, character.SkillLevel, UICharacterIconSetOptions.None, false, true, inView);
	}

	/// <summary>
	/// Name and picture of playerId from the leaderboard's player details; the player reads "You".
	/// </summary>
	public void SetProfile(GetLeaderboardResponseDto dto, string playerId)
	{
		if (profilePicture != null && defaultProfileTexture == null && profilePicture.sprite != null)
			defaultProfileTexture = profilePicture.sprite.texture;

		if (Player.Instance.UserState.Summary.PlayerId == playerId)
		{
			playerName.SetText(GameData.Instance.Localization.Get(eLocalizationId.You));
			return;
		}

		GetLeaderboardResponseDto.PlayerDetailsDto details = (dto.PlayerDetails == null) ? null : dto.PlayerDetails.Find(p => p.PlayerId == playerId);
		if (details == null)
		{
			playerName.SetText(string.Empty);
			return;
		}

		playerName.SetText(details.Name);
		if (profilePicture != null)
		{
			profilePicture.gameObject.SetActive(true);
			Social.LoadCachedFacebookProfilePicture(this, details.FacebookProfilePictureId, profilePicture, defaultProfileTexture);
		}
	}
}

/*
 * Shows the friend-leaderboard result after the player's rank changes. Open opens the panel
 * through GuiManager and passes it the leaderboard response and the player's entry index, which
 * Initialize stores. OnPreShow reads the player's rank from that entry and fills the rank bars
 * with the neighbouring entries, leaving targetRank and isPlayerInLastPlace set. OnShow then uses
 * those two fields to choose the bar animation. Both show steps rely on the values Initialize
 * stored.
 */
using UnityEngine;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

public class UIFriendRankResultPopup : UIPanel {
	public UITextMeshShadow title;
	public UITextIcon description;

	public Animation barAnim;

	public UIFriendRankBar[] friendRankBars;

	public GameObject fireworkSidePrefab;
	public GameObject fireworkPrefab;

	public GameObject trophy;

	float timer;

	int targetRank;

	bool enabledSparkles;

	bool isPlayerInLastPlace;

	int playerIndex;

	GetLeaderboardResponseDto Dto;

	public static void Open(GetLeaderboardResponseDto Dto, int playerIndex)
	{
		UIFriendRankResultPopup popup = (UIFriendRankResultPopup)GuiManager.Instance.OpenUIPanel( eGUI_Id.GUI_FRIEND_RANK_RESULT_POPUP, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE );
		popup.Initialize(Dto, playerIndex);
	}

	public void Initialize(GetLeaderboardResponseDto Dto, int playerIndex)
	{
		this.Dto = Dto;
		this.playerIndex = playerIndex;
	}
	
	public override void OnPreShow()
	{
		AudioUtils.FireCustomEvent("FriendRankingBeat");

		// spawn firework VFX
		SpawnFireworkVfx(fireworkSidePrefab);


		// title
		eLocalizationId localizationId = eLocalizationId.UiFriend_Pv_FriendRank_PhFrRankChange_2;

		TelreVo.Localization localization = GameData.Instance.Localization;

		title.SetText(localization.Get(localizationId));
		

		// friend ranks
		targetRank = Dto.Leaderboard.Entries[playerIndex].Rank;

		exClipping clipping = barAnim.GetComponent<exClipping>();


		// Bar 0 shows the entry ranked just above the player, so it is hidden when the player is
		// first, and the trophy is shown instead.
		friendRankBars[0].SetActive(targetRank != 1);
		trophy.SetActive(targetRank == 1);


		// Sets Friend Ranking

		for(int i=0; i<friendRankBars.Length; i++)
		{
			if (friendRankBars[i].activeSelf() == false)
				continue;

			// Only the first active bar gets its sparkles switched on, because the flag stays true
			// once set.
			if (enabledSparkles == false)
			{
				friendRankBars[i].sparkles.SetActive(true);
				enabledSparkles = true;
			}

			// Bar i shows rank targetRank + i - 1, so bar 1 is always the player. For example,
			// rank 3 gives bars ranked 2, 3 and 4, and only bar 1 is marked with true.
			friendRankBars[i].SetRank(targetRank + i - 1, (i==1));

			// set character
			if(playerIndex+i-1 >= Dto.Leaderboard.Entries.Count)
			{
				// When the neighbour index runs past the last entry, the bar gets no characters or
				// profile. The last-place flag ends up reflecting only the last active bar
				// checked.
				friendRankBars[i].SetCharacters(null, null, new Vector2(clipping.width, clipping.height));
				isPlayerInLastPlace = true;
			}
			else
			{
				friendRankBars[i].SetCharacters(Dto.Leaderboard.Entries[playerIndex+i-1].MainCharacter, Dto.Leaderboard.Entries[playerIndex+i-1].SubCharacter, new Vector2(clipping.width, clipping.height));
				friendRankBars[i].SetProfile(Dto, Dto.Leaderboard.Entries[playerIndex+i-1].PlayerId);
				isPlayerInLastPlace = false;
			}
		}

		// Only ranks 5 and below get the promotion hint; otherwise the description is hidden.
		if(targetRank > 4)
		{
			eLocalizationId localizationIdPromo = eLocalizationId.UiFriend_Pv_FriendRank_PhFrRankPromo;
			description.SetText(localizationIdPromo, UITextIcon.eHintBubble.WHITE_BUBBLE);
		}
		else
			description.SetActive(false);
	}

	public override void OnShow()
	{
		// spawn firework VFX
		SpawnFireworkVfx (fireworkPrefab);

		if(targetRank == 1)
		{
			barAnim.Play("FriendRankBarsJumpIn2");
		}
		else if(isPlayerInLastPlace)
		{
			barAnim.Play("FriendRankBarsJumpIn1Last");
		}
		else
		{
			barAnim.Play("FriendRankBarsJumpIn1");
		}
	}

	void SpawnFireworkVfx(GameObject prefab)
	{
		// The spawned effect's direct children take the panel's layer; deeper descendants keep
		// their own layer.
		GameObject fireworkVfx = ObjectPool.Instance.SpawnObject(prefab, Vector3.zero, transform);

		fireworkVfx.transform.localPosition = Vector3.zero;

		int childCount = fireworkVfx.transform.childCount;

		int layer = this.gameObject.layer;

		for (int i = 0; i < childCount; i++)
			fireworkVfx.transform.GetChild (i).gameObject.layer = layer;
	}
}

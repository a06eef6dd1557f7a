/*
 * Plays the player rank-up celebration for the stats assigned before showing. OnPreShow sets up
 * everything hidden: the share button, the block's main and sub icons, the old level, the elixir
 * vials and the bonus rows in the aligner. It also records in displayFlag which bonus rows apply.
 * OnShow starts OnCoShow, which bounces the level to its new value, fills and gilds the vials,
 * then pops in the max-elixir row and each flagged row. RefreshElixirVials sets fillingElixirIndex
 * and FillElixir consumes it, so they must run in that order.
 */
using System.Collections;
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using UnityEngine;

/// <summary>
/// Show player rank up information.
/// </summary>
public class UIPlayerRankUp : UIPanel
{
	public UICharacterIcon myBlockMain;
	public UICharacterIcon myBlockSub;
	public GameObject titleText;
	public UIGraphicNumber textStatus;
	public UITextMeshShadow textBonusFrame;
	public UITextIcon textBonusFrameExplain;
	public UITextMeshShadow textMaxElixir;
	public UITextMeshShadow textBonusElixir;
	public UITextMeshShadow textBonusMedal;
	public UIElixirIcon[] iconElixirs;
	public ParticleSystem starEffect;
	public ParticleSystem rankupEffectPrefab;
	public ParticleSystem fireworkPrefab;
	public ParticleSystem fireworkSidePrefab;
	public UIAlignHorizontal aligner;
	public UIButton shareButton;

	private Spline.Path path;
	/// <summary>
	/// Bit 0x01 marks the elixir-bonus row and bit 0x02 the medal row. Both are set in OnPreShow
	/// and read in OnCoShow.
	/// </summary>
	private short displayFlag;
	/// <summary>
	/// Index of the first vial still empty. It starts at the clamped old elixir total.
	/// </summary>
	private int fillingElixirIndex;
	private int elixirBonus;

	/// <summary>
	/// Must be set before OnPreShow, which reads FromLevel, ToLevel, ToGoldElixir and MedalReward.
	/// </summary>
	public PlayerStageClearStatsDto stats { get; set; }
	
	public override void OnPreShow()
	{
		base.OnPreShow();

		shareButton.SetText(eLocalizationId.Id_UI_SHARE);
		Localization loca = GameData.Instance.Localization;
		// The last argument is a callback that hides the share button when the share handler
		// invokes it.
		shareButton.AddUniqueEventHandler(Social.CreateShareHandler("http://telrevo.example/",
			loca.Get(eLocalizationId.Id_UI_ACHIEVEMENT_WIN_RANK_TITLE),
			loca.GetWithArgs
			(
					eLocalizationId.Id_UI_ACHIEVEMENT_WIN_RANK_DESC,
				 	Player.Instance.UserState.Summary.Name, stats.ToLevel
			),

			loca.Get(eLocalizationId.Id_UI_ACHIEVEMENT_TOPBRIGHTLEFT),
			Connection.Instance.CdnUrl + "Facebook/FB_Post_PlayerCLassUp.png",
			() => shareButton.SetActive(false)
			));


		BlockId blk = Stage.Current.MyBlockId;

		StageCharacter main = CharacterPool.Instance.GetHeroTemplate(blk, CharacterRole.Main);
		StageCharacter sub = CharacterPool.Instance.GetHeroTemplate(blk, CharacterRole.Sub);
		if (main != null)
		{
			myBlockMain.Set(main.characterId, main.level, main.skillLevel);
		}
		// The sub icon shows only if a sub template exists and is set in the lunchbox; otherwise
		// it is hidden.
		if (sub != null && InventoryHelper.IsCharacterSetInLunchbox(sub.characterId, Player.Instance.UserState.Dto))
		{
			myBlockSub.Set(sub.characterId, sub.level, sub.skillLevel);
		}
		else
		{
			myBlockSub.gameObject.SetActive(false);
		}
		
		btnClose.SetText(eLocalizationId.LABEL_OK);
		
		titleText.SetActive(false);
		textStatus.SetNumber(stats.FromLevel);
		// Starts at half size to match the first keyframe, 0.5, of BounceLvl.
		textStatus.transform.localScale = Vector3.one * 0.5f;
		textBonusFrame.SetText(eLocalizationId.Id_UI_ELIXIR_TANK_UPGRADE);
		RefreshElixirVials();
		
		// For example, ToGoldElixir 3 gives a bonus of 30. A zero bonus leaves the row out of the
		// aligner and the flag unset.
		elixirBonus = stats.ToGoldElixir * 10;
		// Rows join the aligner before being hidden, so Arrange reserves places for rows that only
		// appear later. The max-elixir row is always included.
		aligner.Add(textMaxElixir.transform.parent.gameObject);
		textMaxElixir.transform.parent.gameObject.SetActive(false);
		
		if (elixirBonus != 0)
		{
			textBonusElixir.SetText(elixirBonus.ToString());
			aligner.Add(textBonusElixir.transform.parent.gameObject);
			displayFlag |= 0x01;
		}
		textBonusElixir.transform.parent.gameObject.SetActive(false);

		if (stats.MedalReward != 0)
		{
			textBonusMedal.SetText(stats.MedalReward);
			aligner.Add(textBonusMedal.transform.parent.gameObject);
			displayFlag |= 0x02;
		}
		textBonusMedal.transform.parent.gameObject.SetActive(false);
		
		aligner.Arrange();
		
		// After arranging, each aligned row is moved one unit toward -z.
		foreach (Transform t in aligner.Anchor)
		{
			Vector3 localPos = t.localPosition;
			--localPos.z;
			t.localPosition = localPos;
		}
		
		// Scale keyframes for Bounce: normal, overshoot to 4, squash to 0.1, then back to 1.
		path = new Spline.Path();
		path.path = new Vector3[4];
		path.path[0] = Vector3.one;
		path.path[1] = Vector3.one * 4;
		path.path[2] = Vector3.one * 0.1f;
		path.path[3] = Vector3.one;
		
		starEffect.Stop(true);
	}
	
	public override void OnShow()
	{
		base.OnShow();
		
		Localization loca = GameData.Instance.Localization;
		string text = loca.Get(eLocalizationId.Id_UI_ELIXIR_TANK_UPGRADE_DESC);
		// The second line, about the gacha, is added only for a positive bonus.
		if (elixirBonus > 0)
		{
			text += "\n" + string.Format(loca.Get(eLocalizationId.Id_UI_ELIXIR_TANK_UPGRADE_DESC_TO_GACHA), elixirBonus);
		}
		textBonusFrameExplain.SetText(text, UITextIcon.eHintBubble.WHITE_BUBBLE);
		textBonusFrameExplain.SetActive(false);
		
		AudioUtils.FireCustomEvent(CustomAudioEvents.RankUp);
		StartCoroutine(OnCoShow());
	}
	
	private IEnumerator OnCoShow()
	{
		yield return StartCoroutine(BounceLvl(textStatus.transform, 0.8f));
		yield return StartCoroutine(FillElixir());
		
		textBonusFrameExplain.SetActive(true);
		
		textMaxElixir.transform.parent.gameObject.SetActive(true);
		AudioUtils.FireCustomEvent(CustomAudioEvents.GachaInstallmentWink);
		yield return StartCoroutine(Bounce(textMaxElixir.transform.parent, 0.8f));
		
		if ((displayFlag & 0x01) > 0)
		{
			textBonusElixir.transform.parent.gameObject.SetActive(true);
			AudioUtils.FireCustomEvent(CustomAudioEvents.GachaInstallmentWink);
			yield return StartCoroutine(Bounce(textBonusElixir.transform.parent, 0.8f));
		}
		if ((displayFlag & 0x02) > 0)
		{
			textBonusMedal.transform.parent.gameObject.SetActive(true);
			AudioUtils.FireCustomEvent(CustomAudioEvents.GachaInstallmentWink);
			yield return StartCoroutine(Bounce(textBonusMedal.transform.parent, 0.8f));
		}
	}
	
	/// <summary>
	/// Splits duration into two halves, so 0.8 gives 0.4 each. The first half grows 0.5 to 1.2,
	/// then the number switches to ToLevel at the peak. The second half settles both the level and
	/// the title back to 1 while shaking; only the shake is awaited, and it has the same length.
	/// </summary>
	private IEnumerator BounceLvl(Transform obj, float duration)
	{
		float lvlDuration = duration / 2f;
		Spline.Path lvlPath = TransformUtils.GetDirectPath(new Vector3[] { new Vector3(0.5f, 0.5f, 1f),
			new Vector3(0.8f, 0.8f, 1f), new Vector3(1.2f, 1.2f, 1f)});
		
		yield return StartCoroutine(TransformUtils.LocalScalePathTo(obj, lvlPath, lvlDuration, EasingType.Quadratic, true));
		textStatus.SetNumber(stats.ToLevel);

		titleText.SetActive(true);
		starEffect.Play();
		
		ObjectPool.Instance.SpawnObject(fireworkPrefab.gameObject, Vector3.zero, transform, null).transform.localPosition = Vector3.zero;
		ObjectPool.Instance.SpawnObject(fireworkSidePrefab.gameObject, Vector3.zero, transform, null).transform.localPosition = Vector3.zero;
		ObjectPool.Instance.SpawnObject(rankupEffectPrefab.gameObject, Vector3.zero, titleText.transform, null).transform.localPosition = Vector3.zero;
		myBlockMain.transform.parent.parent.animation.Play();
		myBlockSub.transform.parent.parent.animation.Play();
		
		lvlPath = TransformUtils.GetDirectPath(new Vector3[] { new Vector3(1.2f, 1.2f, 1f),
			new Vector3(0.9f, 0.9f, 1f), Vector3.one});
		
		StartCoroutine(TransformUtils.LocalScalePathTo(obj, lvlPath, lvlDuration, EasingType.Quadratic, true));
		StartCoroutine(TransformUtils.LocalScalePathTo(titleText.transform, lvlPath, lvlDuration, EasingType.Quadratic, true));
		yield return StartCoroutine(TransformUtils.LocalShake(obj, 10f, 10f, lvlDuration, 0.033f));
	}
	
	private IEnumerator Bounce(Transform obj, float duration)
	{
		float time = 0f;
		// time/duration runs from 0 to 1 over the whole bounce, and the star burst spawns at the
		// midpoint. Scale is forced to one at the end because the last frame stops short of
		// duration.
		while (time < duration / 2f)
		{
			obj.localScale = Spline.Interp(path, time / duration, EasingType.Quadratic, true);
			yield return new WaitForEndOfFrame();
			time += Time.deltaTime;
		}
		
		ObjectPool.Instance.SpawnObject(BoardVfx.Instance.starBurstFx, obj.position, null, null);
		while (time < duration)
		{
			obj.localScale = Spline.Interp(path, time / duration, EasingType.Quadratic, true);
			yield return new WaitForEndOfFrame();
			time += Time.deltaTime;
		}
		obj.localScale = Vector3.one;
	}
	
	private IEnumerator FillElixir()
	{
		int length = iconElixirs.Length;
		float duration = 0.3f;
		// Needs iconElixirs to hold at least DEF_PLAYER_STARTING_ELIXIR entries.
		for (int i = 0; i < GameDefinitions.DEF_PLAYER_STARTING_ELIXIR; i++)
		{
			iconElixirs[i].gameObject.SetActive(true);
		}
		yield return new WaitForSeconds(0.5f);
		
		int startFillIndex = fillingElixirIndex;
		// Fills each vial that is still empty in turn, 0.3 s per vial.
		while (fillingElixirIndex < GameDefinitions.DEF_PLAYER_STARTING_ELIXIR)
		{
			AudioUtils.FireCustomEvent(CustomAudioEvents.GachaStart01);
			float time = 0f;
			while (time < duration)
			{
				iconElixirs[fillingElixirIndex].SetFilledPartialWithoutGold(time / duration);
				yield return new WaitForEndOfFrame();
				time += Time.deltaTime;
			}
			iconElixirs[fillingElixirIndex].SetFilledPartialWithoutGold(1f);
			fillingElixirIndex++;
		}
		
		yield return new WaitForSeconds(0.5f);
		
		// Now walks back down to the first vial this coroutine filled. slotIndex counts from the
		// end of the array, so only the last icon gets the coin level. Other vials are skipped
		// without waiting, as is the last one when its coin level is 0. Example: with 5 icons, 5
		// starting and an old total of 3, indexes 3 and 4 fill, then index 4 (slot 0) gilds and
		// index 3 (slot 1) is skipped.
		--fillingElixirIndex;
		while (fillingElixirIndex >= startFillIndex)
		{
			int slotIndex = length - fillingElixirIndex - 1;
			float coinLevel = 0f;
			if (slotIndex == 0)
			{
				coinLevel = PlayerHelper.GetCoinElixir(Player.Instance.UserState.Dto);
			}
			if (coinLevel <= 0f)
			{
				--fillingElixirIndex;
				continue;
			}
			
			
			
			float time = 0f;
			
			AudioUtils.FireCustomEvent(CustomAudioEvents.GachaInstallmentWink);
			
			while (time < duration)
			{
				iconElixirs[fillingElixirIndex].SetFilledPartialWithGold(1f, time / duration);
				yield return new WaitForEndOfFrame();
				time += Time.deltaTime;
			}
			iconElixirs[fillingElixirIndex].SetFilled(1f);
			--fillingElixirIndex;
		}
		yield return new WaitForSeconds(1f);
		
		// Every icon shrinks at once, and the one-second wait covers the 0.5 s shrink.
		foreach (UIElixirIcon elixir in iconElixirs)
		{
			StartCoroutine(TransformUtils.LocalScaleTo(elixir.transform, elixir.transform.localScale, Vector3.zero, 0.5f));
		}
		
		yield return new WaitForSeconds(1f);
	}
	
	private void RefreshElixirVials()
	{
		int elixir = Stage.Current.Logic.OldTotalElixir;
		// An old total above DEF_PLAYER_STARTING_ELIXIR is clamped to it, which leaves FillElixir
		// nothing to fill.
		int filled = Mathf.Min(elixir, (int)GameDefinitions.DEF_PLAYER_STARTING_ELIXIR);
		int length = iconElixirs.Length;
		fillingElixirIndex = filled;
		
		for (int i = 0; i < length; ++i)
		{
			iconElixirs[i].Initialise();
			if (i < filled)
			{
				int slot = length - i - 1;
				// Only the last icon receives the coin elixir level; all other filled icons
				// receive 0.
				iconElixirs[i].SetFilled(slot == 0 ? PlayerHelper.GetCoinElixir(Player.Instance.UserState.Dto) : 0f);
			}
			else
			{
				iconElixirs[i].SetEmpty();
			}
			// All vials start hidden; FillElixir reveals the starting ones.
			iconElixirs[i].gameObject.SetActive(false);
		}
	}
}

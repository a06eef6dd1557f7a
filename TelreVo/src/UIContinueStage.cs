using UnityEngine;
using TelreVo;
using TelreVo.Game.Shared;

/// <summary>
/// Offered when the time of a stage runs out: buying the continue item (the shop item flagged for
/// continuing) gives itemAmount seconds more and applies its boost, and the stage plays on.
/// Closing the panel without buying ends the stage in defeat.
/// </summary>
public class UIContinueStage : UIPanel
{
	public UIButton btnContinue;
	public UITextMeshShadow priceText;
	public UITextMeshShadow timeText;

	private ShopData.ShopItem continueItem;
	private bool continued;

	public override void OnPushed()
	{
		base.OnPushed();
		continued = false;
		if (btnContinue != null)
			btnContinue.AddUniqueEventHandler(OnBtnContinueClick);
	}

	public override void OnPopped()
	{
		if (btnContinue != null)
			btnContinue.evClick -= OnBtnContinueClick;

		if (!continued)
			GiveUp();

		base.OnPopped();
	}

	public override void OnPreShow()
	{
		base.OnPreShow();

		bool multiplayer = Stage.Current != null && Stage.Current.IsMultiplayer;
		continueItem = GameData.Instance.ShopData.data.Find(item => multiplayer ? item.continueMultiplayerStageFlag : item.continueStageFlag);

		if (btnContinue != null)
			btnContinue.SetActive(continueItem != null);
		if (continueItem != null)
		{
			if (priceText != null)
				priceText.SetText(((int)continueItem.payAmount).ToString());
			if (timeText != null)
				timeText.SetText("+" + continueItem.itemAmount);
		}
	}

	private void OnBtnContinueClick(UIButton src)
	{
		if (continueItem == null) return;

		UIPurchaser.OpenWithConfirmationBox(continueItem.id, OnContinuePurchased, null, null, true);
	}

	private void OnContinuePurchased(eShopId shop_id)
	{
		Stage stage = Stage.Current;
		if (stage == null || stage.State != StageState.PendingContinue)
			return;

		continued = true;

		eSkillId skillId;
		if (DrUtils.GetEnum(out skillId, continueItem.itemId))
			StageUtils.ApplySkill(skillId, null);
		stage.Logic.AddTime(continueItem.itemAmount);
		stage.State = StageState.Play;
		stage.Logic.SetPauseStageTimer(false);
		stage.SkillBar.Skill.SetSkillLock(false, Skill.SkillLockSource.StageEnd);
		Hud.Instance.EnablePauseButton(true);
		// The purchaser is still on top here; this panel closes when it has the focus again.
	}

	public override void OnFocus()
	{
		base.OnFocus();
		if (continued)
			GuiManager.Instance.CloseUIPanel(GUI_Id, eGUI_Control.GUI_NORMAL, true);
	}

	/// <summary>
	/// The defeat that the stage waited for while the offer was open.
	/// </summary>
	private void GiveUp()
	{
		Stage stage = Stage.Current;
		if (stage == null || stage.State != StageState.PendingContinue)
			return;

		stage.State = StageState.GameOver;
		stage.Score = 0;
		stage.Logic.StageScore.Clear();
		Hud.Instance.ShatterElixirBottle();
		Hud.Instance.GetWaveLineUp().gameObject.SetActive(false);
		stage.Board.OnGameOver();
	}
}

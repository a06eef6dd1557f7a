/*
 * Shows a floating popup for one score record. The label reads a plus sign and the score, and the
 * combo image uses the Japanese texture when the language is Japanese and the English one
 * otherwise. A dust effect spawns at the start, and the popup follows a four-point path for 1.2
 * seconds. Only on arrival does the star burst appear and the score get added to the stage logic.
 */
using UnityEngine;

public class UIFlyingScore : UIStageElement
{
	/// <summary>
	/// Offsets from the start: up 200, then back to 100, before the path heads to the destination,
	/// all at floating-text depth.
	/// </summary>
	private static readonly Vector3[] flightPathUp = new Vector3[]
	{
		new Vector3(0f, 200f, UIDepthDefinition.FloatingText),
		new Vector3(0f, 100f, UIDepthDefinition.FloatingText)
	};

	public UIGraphicNumber scoreLabel;

	public UITextMeshShadow descLabel;

	public ex3DSprite comboImage;

	public exTextureInfo comboImageEn;

	public exTextureInfo comboImageJa;

	public static UIFlyingScore Create(StageScore.Record record, Vector3 from, Vector3 to)
	{
		UIFlyingScore flyingScore = TelreVo.Stage.Current.AddElement(TelreVo.BoardVfx.Instance.blockScoreFx, from, new object[]
		{
			to
		}) as UIFlyingScore;
		flyingScore.Initialize(record, from, to);
		return flyingScore;
	}

	public void Initialize(StageScore.Record record, Vector3 fromPosition, Vector3 destination)
	{
		this.descLabel.SetActive(true);
		this.descLabel.SetText("+" + record.score.ToString());
		if (GameData.Instance.currentLanguage == TelreVo.Game.Shared.eLanguages.ja)
		{
			this.comboImage.textureInfo = this.comboImageJa;
		}
		else
		{
			this.comboImage.textureInfo = this.comboImageEn;
		}
		// The dust spawns 50 units back along z from the start point.
		ObjectPool.Instance.SpawnObject(TelreVo.BoardVfx.Instance.circleDustGeneric, fromPosition - Vector3.forward * 50f, null, null);
		Vector3[] path = new Vector3[]
		{
			fromPosition,
			fromPosition + UIFlyingScore.flightPathUp[0],
			fromPosition + UIFlyingScore.flightPathUp[1],
			destination
		};
		// Scoring happens in the completion callback, so the stage receives the points only after
		// the flight ends.
		base.Play(path, EasingType.Linear, true, false, 1.2f, 0f, delegate
		{
			ObjectPool.Instance.SpawnObject(TelreVo.BoardVfx.Instance.starBurstFx, destination, null, null);
			TelreVo.Stage.Current.Logic.AddScore(record);
		}, null);
	}
}

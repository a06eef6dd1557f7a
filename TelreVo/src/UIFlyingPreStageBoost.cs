/*
 * Drops a pre-stage boost block into its pending slot with accelerating speed. Initialize picks
 * the column and places the block 400 units above the slot. Tick then runs the fall, snaps the
 * block into the slot, registers it as that column's pending block and spawns an appearance
 * effect. A column of -1 means no slot was found: the block is freed and Tick finishes at once.
 */
using UnityEngine;

public class UIFlyingPreStageBoost : TelreVo.StageElement
{
	private static UnityEngine.GameObject prefab;

	/// <summary>
	/// World y of the target slot. The fall ends on the first frame the block reaches or passes it.
	/// </summary>
	private float yTargetPos;

	private int column;

	private TelreVo.Block block;

	public static UIFlyingPreStageBoost Create(TelreVo.Block block)
	{
		if (UIFlyingPreStageBoost.prefab == null)
		{
			UIFlyingPreStageBoost.prefab = (Resources.Load("UI/Stage/FlyingPreStageBoost") as GameObject);
		}
		UIFlyingPreStageBoost boostElement = TelreVo.Stage.Current.AddElement(UIFlyingPreStageBoost.prefab, Vector3.zero, new object[0]) as UIFlyingPreStageBoost;
		boostElement.Initialize(block);
		return boostElement;
	}

	public void Initialize(TelreVo.Block block)
	{
		this.block = block;
		this.column = TelreVo.StageUtils.GetValidPendingColumn(null);
		if (this.column == -1)
		{
			Debug.LogError("[UIFlyingPreStageBoost] Failed to add pending block to column");
			TelreVo.BlockPool.Instance.Free(block);
			return;
		}
		Vector3 dropPosition = TelreVo.HexUtils.HexToWorld(this.column, TelreVo.StageUtils.GetValidPendingRow(this.column));
		this.yTargetPos = dropPosition.y;
		dropPosition.y += 400f;
		block.Position = dropPosition;
	}

	public override bool Tick(float dt)
	{
		if (this.column == -1)
		{
			return true;
		}
		// Speed grows by 7000 per second. From rest at dt 0.02, the block moves 2.8 units in the
		// first frame and 5.6 in the second.
		this.block.Speed += 7000f * dt;
		Vector3 position = this.block.Position;
		position.y -= this.block.Speed * dt;
		this.block.Position = position;
		if (this.block.Position.y > this.yTargetPos)
		{
			return false;
		}
		this.block.Speed = 0f;
		// The last step can pass below the slot, so the block is snapped onto the recomputed slot
		// position.
		Vector3 slotPosition = TelreVo.HexUtils.HexToWorld(this.column, TelreVo.StageUtils.GetValidPendingRow(this.column));
		this.block.Position = slotPosition;
		TelreVo.Stage.Current.Logic.AddPendingBlockToColumn(this.column, this.block);
		ObjectPool.Instance.SpawnObject(TelreVo.BoardVfx.Instance.bombAppear, slotPosition, null, null);
		return true;
	}

	/// <summary>
	/// Reports that this element must be waited for until it finishes.
	/// </summary>
	public override bool IsRequiredWaitToFinish()
	{
		return true;
	}
}

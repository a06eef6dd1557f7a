/*
 * Turns an existing block into a flying element. The path runs from a start point, through three
 * fixed offsets above it, to the incoming-hint slot of a pending column. On arrival the block is
 * handed to the stage logic as that column's pending block. The prefab is loaded from Resources
 * once and cached. If no pending column is available, the block is returned to the pool and no
 * flight starts.
 */
using UnityEngine;

public class UIFlyingMonsterItem : UIStageElement
{
	/// <summary>
	/// Offsets from the start point, each also shifted by the caller's offset: first up 150 and
	/// slightly left, then drifting further left at 100 up.
	/// </summary>
	private static readonly Vector3[] flightPath = new Vector3[]
	{
		new Vector3(-10f, 150f, 0f),
		new Vector3(-25f, 100f, 0f),
		new Vector3(-50f, 100f, 0f)
	};

	private static GameObject prefab;

	public static UIFlyingMonsterItem Create(Vector3 spawnPos, Vector3 from, Vector3 offset, float duration, float delay, TelreVo.Block block)
	{
		if (UIFlyingMonsterItem.prefab == null)
		{
			UIFlyingMonsterItem.prefab = (Resources.Load("UI/Stage/FlyingMonsterItem") as GameObject);
		}
		UIFlyingMonsterItem flyingItem = TelreVo.Stage.Current.AddElement(UIFlyingMonsterItem.prefab, spawnPos, new object[0]) as UIFlyingMonsterItem;
		flyingItem.Initialize(from, offset, duration, delay, block);
		return flyingItem;
	}

	public void Initialize(Vector3 from, Vector3 offset, float duration, float delay, TelreVo.Block block)
	{
		// The block's own GameObject becomes this element's visual, so it is reparented under this
		// transform and placed at the start point.
		this.elementVisual = block.gameObject;
		this.elementVisual.SetActive(true);
		this.elementVisual.transform.parent = base.transform;
		this.elementVisual.transform.localPosition = Vector3.zero;
		this.elementVisual.transform.position = from;
		base.Initialize(new object[0]);
		base.PersistOnStageDone = false;
		// The column is picked before the flight so the path can end on its hint slot. The
		// completion callback captures that same column.
		int validPendingColumn = TelreVo.StageUtils.GetValidPendingColumn(block);
		if (validPendingColumn == -1)
		{
			Debug.LogError("[UIFlyingMonsterItem] Failed to add pending block to column");
			TelreVo.BlockPool.Instance.Free(block);
			return;
		}
		Vector3 position = TelreVo.Hud.Instance.incomingHintSlots[validPendingColumn].transform.position;
		Vector3[] path = new Vector3[]
		{
			from,
			from + UIFlyingMonsterItem.flightPath[0] + offset,
			from + UIFlyingMonsterItem.flightPath[1] + offset,
			from + UIFlyingMonsterItem.flightPath[2] + offset,
			position
		};
		// Linear over the given duration after the delay. The block joins the column only once the
		// flight completes.
		base.Play(path, EasingType.Linear, false, false, duration, delay, delegate
		{
			TelreVo.Stage.Current.Logic.AddPendingBlockToColumn(validPendingColumn, block);
		}, null);
	}

	public override void Shutdown()
	{
		base.Shutdown();
		// Drops the reference to the block's GameObject after the base shutdown.
		this.elementVisual = null;
	}
}

/*
 * Places bombs on randomly chosen hero-block slots of the current board in two timed phases. Each
 * placer fills a shuffled list of every board slot index, counts the eligible slots by calling
 * GetNextSlot until it returns null, then rewinds its scan cursor so the ticked phases walk the
 * same shuffled order. The caller drives Tick each frame. In SelectBlock, one slot is picked per
 * interval, its block is lifted to the hint depth and the hint animation plays. When no slot is
 * left, ReplaceBomb spawns a bomb into each selected slot in selection order and then sets IsDone,
 * which the caller polls.
 */
using UnityEngine;
using System.Collections.Generic;
using TelreVo.Game.Shared;





namespace TelreVo
{
public class RandomSlotBombPlacer
{

	public bool IsDone { get; private set; }
	
    /// <summary>
    /// Eligible slots found by the constructor's counting pass, capped at targetBombs; for example,
    /// a target of 3 with 5 eligible hero slots gives 3.
    /// </summary>
    public int numBombs { get; private set; }

	private int[] slotIndices;
	private int currentIndex;
	private int targetBombs;	/// 배치해야할 목표 폭탄수
	private int spawnedBombs;	/// 현재 올라온 폭탄수
    private float timer;		/// 다음 폭탄 배치 타이머
	private float spawnInterval;	/// 다음 폭탄 배치 간격
	/// <summary>
	/// Filled only by OldTick, which hands it to a BlockRemover once selection runs out.
	/// </summary>
	private Group group;

	private List<Slot> selectedSlots;
	private int	spawnIndex;

	private State state;


	public RandomSlotBombPlacer(int targetBombs, float spawnInterval)
	{
		IsDone = false;
		this.spawnInterval = spawnInterval;
		this.targetBombs = targetBombs;

		var stage = Stage.Current;
		currentIndex = 0;

		slotIndices = new int[HexUtils.Columns * HexUtils.MaxRows];
		StageUtils.GetShuffledIndices(stage, defaultTypeIndMask, ref slotIndices);

		var slot = GetNextSlot();
		while (null != slot)
		{
			numBombs++;
			slot = GetNextSlot();
		}

		// The counting pass advanced both currentIndex and spawnedBombs. Without this reset the
		// ticked phases would start at the end of the array with the quota already used.
		currentIndex = 0;
		spawnedBombs = 0;

		group = new Group();
		group.id = BlockId.NULL;
		group.blocks = new List<BlockInfo>(64);

		state = State.SelectBlock;
		selectedSlots = new List<Slot>();
	}


	public void Tick(float dt)
	{
		switch (state)
		{
		case State.SelectBlock:		TickSelectBlock(dt);		break;
		case State.ReplaceBomb:		TickReplaceBomb(dt);		break;
		}
	}
	/// <summary>
	/// timer starts at zero, so the first call selects at once; later selections wait spawnInterval
	/// each. Chosen blocks lose their connections and wait in selectedSlots for ReplaceBomb.
	/// </summary>
	private void TickSelectBlock(float dt)
	{
		timer -= dt;
		if (timer > 0) return;

		var slot = GetNextSlot();
		if (null == slot)
		{
			// 선택이 완료되었음. 폭탄으로 바꿔야 하는 시점
			state = State.ReplaceBomb;
			timer = spawnInterval;
			return;
		}
		
		selectedSlots.Add(slot);

		var pos = slot.block.Position;
		pos.z = UIDepthDefinition.BombHint;
		slot.block.Position = pos;

		slot.block.SetConnections(0);

		// 힌트 애니메이션을 재생합니다
		slot.block.anchor.animation.Play("BubbleOpen");

		timer = spawnInterval;
	}
	/// <summary>
	/// Waits one spawnInterval after selection ends, then spawns a BBS_BOMB into the next selected
	/// slot. Because timer is zeroed after each spawn, the remaining bombs follow on consecutive
	/// ticks, and IsDone is set on the tick after the last one.
	/// </summary>
	private void TickReplaceBomb(float dt)
	{
		timer -= dt;
		if (IsDone || timer > 0) return;

		if (spawnIndex == selectedSlots.Count)
		{
			IsDone = true;
			return;
		}

		Slot slot = selectedSlots[spawnIndex++];
		
		Stage.Current.Logic.SpawnBomb(BlockType.BTY_BOMB, BlockId.BBS_BOMB, slot);

		slot.isLocked = false;
		
		var pos = slot.Position;
		pos.z = UIDepthDefinition.FinalRandomBombPlacement;
		slot.block.Position = pos;
		pos.z -= 10;
		timer = 0f;
	}

	#region OldTick
	/// <summary>
	/// Single-phase variant. Each interval it locks the next slot, parents a bomb glow under the
	/// block sprite, shakes the block and adds it to group with its pick order as clear priority.
	/// When no slot is left, it queues the whole group on the board as one BlockRemover.
	/// </summary>
	public void OldTick(float dt)
	{
		timer -= dt;
		if (IsDone || timer > .0f) return;

		var slot = GetNextSlot();
		if (null == slot)
		{
			IsDone = true;

			BlockRemover remover = new BlockRemover();

			List<Group> groups = new List<Group>();
			groups.Add(group);
			remover.Initialize(groups, false, 0.2f, BlockRemover.Options.NONE);
			Stage.Current.Board.AddBlockRemover(remover);
			return;
		}

		slot.isLocked = true;
		slot.block.BombGlow = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombGlow, slot.block.Position - Vector3.forward * 5, null, null);
		slot.block.BombGlow.transform.parent = slot.block.sprite.transform;
		slot.block.EnableShake(true, 5, -1);
		slot.block.SetConnections(0);
		slot.block.ClearPriority = currentIndex;


		BlockInfo info = new BlockInfo(slot, 0.2f);
		info.clearDelaySeconds = 0f;
		group.blocks.Add(info);

		var pos = slot.block.Position;
		pos.z = UIDepthDefinition.FinalRandomBombPlacement;
		slot.block.Position = pos;
		// Adding rather than assigning carries the previous frame's overshoot into the next
		// interval.
		timer += spawnInterval;
	}
	#endregion

	const int defaultTypeIndMask = 0;
	/// <summary>
	/// Skips null, locked, block-less and non-BTY_HERO slots. Each accepted slot counts toward
	/// targetBombs, and the scan returns null at the quota or at the end of the index array.
	/// </summary>
	Slot GetNextSlot()
	{
		Slot slot = null;

		while (spawnedBombs < targetBombs && currentIndex < HexUtils.Columns * HexUtils.MaxRows)
		{
			slot = Stage.Current.Board.Slots[slotIndices[currentIndex++]];
			if (null == slot || slot.isLocked || null == slot.block || slot.block.Type != BlockType.BTY_HERO)
			{
				slot = null;
				continue;
			}

			spawnedBombs++;

			return slot;
		}

		return null;
	}

	enum State
	{
		SelectBlock = 0,
		ReplaceBomb,
	}
}


/// <summary>
/// 스킬보너스가 있을때 구슬 주머니에서 사용자 스킬을 추출해 보여주는 곳.
/// </summary>
public class SkillBonusBombPlacer
{
	public bool IsDone { get; private set; }

	int[] slotIndices;
	int currentIndex;
	BlockId rewardBomb;
	float timer;
	float spawnInterval;
	int totalBombs;


	List<Slot> selectedSlots;				/// 폭탄으로 변경될 표적 slot
	int spawnIndex;							/// 선택된 Slot의 Spawn index
	State state;


	public SkillBonusBombPlacer(int rank, float duration)
	{
		IsDone = false;

		slotIndices = new int[HexUtils.Columns * HexUtils.MaxRows];
		StageUtils.GetShuffledIndices(Stage.Current, 0, ref slotIndices);

		rewardBomb = BlockId.BBS_BOMB;
		var slot = GetNextSlot();
		while (null != slot)
		{
			totalBombs++;
			slot = GetNextSlot();
		}

		currentIndex = 0;
		// The duration is split over totalBombs + 1 intervals: 3 s with 2 matching slots gives 1 s
		// each, and with none the whole duration is one interval.
		spawnInterval = duration / (totalBombs + 1);
		
		// 스킬랭크에 따른 숨겨진 스킬구슬
		if (rank == 2)
		{
			// Rank 2 gives BBS_SUPER_BOMB and rank 3 gives BBS_ULTRA_BOMB; any other rank keeps
			// BBS_BOMB.
			rewardBomb = BlockId.BBS_SUPER_BOMB;
		}
		else if( rank == 3)
		{
			rewardBomb = BlockId.BBS_ULTRA_BOMB;
		}

		state = State.SelectBlock;
		selectedSlots = new List<Slot>();
	}

	public void Tick(float dt)
	{
		switch(state)
		{
		case State.SelectBlock :
			TickSelectBlock(dt);
			break;
		case State.ReplaceBomb :
			TickReplaceBomb(dt);
			break;
		}
	}

	void TickSelectBlock(float dt)
	{
		timer -= dt;
		if( timer > .0f ) return;

		var slot = GetNextSlot();
		if( null == slot )
		{
			// 선택이 완료되었음. 폭탄으로 바꿔야 하는 시점
			state = State.ReplaceBomb;
			timer = spawnInterval;
			return;
		}

		selectedSlots.Add( slot );

		var pos = slot.block.Position;
		pos.z = UIDepthDefinition.BombHint;
		slot.block.Position = pos;

		slot.block.SetConnections(0);

		// 힌트 애니메이션을 재생합니다
		slot.block.anchor.animation.Play("BubbleOpen");

		timer = spawnInterval;
	}

	/// <summary>
	/// timer counts up here and enters at spawnInterval. The first bomb therefore spawns on the
	/// next tick, later ones every spawnInterval, and IsDone follows one interval after the last.
	/// </summary>
	void TickReplaceBomb(float dt)
	{
		if( IsDone ) return;

		if( timer < spawnInterval )
		{
			timer += dt;
			return;
		}
		timer = 0;

		if( spawnIndex == selectedSlots.Count )
		{
			IsDone = true;
			return;
		}

		Slot slot = selectedSlots[spawnIndex++];
		
		Stage.Current.Logic.SpawnBomb(BlockType.BTY_BOMB, rewardBomb, slot);

		slot.isLocked = false;

		var pos = slot.Position;
		pos.z = UIDepthDefinition.FinalRandomBombPlacement;
		slot.block.Position = pos;
		pos.z--;
		
		AudioUtils.FireCustomEvent("BlockCommonTap");
	}

	/// <summary>
	/// Unlike the random placer it has no quota. It returns every unlocked hero slot whose block Id
	/// equals Stage.Current.MyBlockId.
	/// </summary>
	Slot GetNextSlot()
	{
		Slot slot = null;
		BlockId myBlockId = Stage.Current.MyBlockId;

		while (currentIndex < HexUtils.Columns * HexUtils.MaxRows)
		{
			slot = Stage.Current.Board.Slots[slotIndices[currentIndex++]];
			if (null == slot || slot.isLocked || null == slot.block || slot.block.Type != BlockType.BTY_HERO)
			{
				slot = null;
				continue;
			}
			// 자기 종족에 속하지 않은 구슬은 무시합니다
			if (slot.block.Id != myBlockId)
				continue;

			return slot;
		}

		return null;
	}





	enum State
	{
		SelectBlock,
		ReplaceBomb,
	}
}


}

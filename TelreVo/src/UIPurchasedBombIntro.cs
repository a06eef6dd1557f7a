/*
 * Plays the pre-stage intro for purchased boosts as a small state machine. Begin builds one item
 * for each block a selected spawn boost produces, plus an icon for each of the character XP and
 * bomb replace boosts. It then starts them flying in from the left into a centered grid of up to
 * two rows. Tick, called with the frame time, advances FlyIn, then Wait, then FlyUp, where blocks
 * rise off screen and icons move to the HUD bonus anchor. When every item has arrived, OnFinish
 * destroys the blocks, parks the icons and sets IsDone.
 */
using UnityEngine;

using System.Collections.Generic;
using TelreVo;
using TelreVo.Game.Shared;

public class UIPurchasedBombIntro
{
	/// <summary>
	/// One animated object. Its time counts up through a phase once its delay has run down to zero,
	/// and startPosition is where that phase's lerp begins.
	/// </summary>
	public class Item
	{
		public GameObject icon { get; set; }
		public float time { get; set; }
		public float delay { get; set; }
		public Vector3 startPosition { get; set; }
		public ItemType type { get; set; }
	}

	public enum ItemType
	{
		Bomb,
		CharXPIcon,
		BombReplaceIcon,
	}

	enum State
	{
		FlyIn,
		Wait,
		FlyUp,
	}

	const int MaxPerRow = 6;
	const float DistanceBetweenItem = 170.0f;
	const float FlyInDuration = 0.8f;

	public bool IsDone { get; private set; }
	List<Item> items;

	State state;
	/// <summary>
	/// Countdown for the Wait phase. Begin sets it to FlyInDuration plus 0.4, which is 1.2 seconds,
	/// and it runs down only after every item has landed.
	/// </summary>
	float waitTimer;

	Vector3 charXPIconDestination;
	Vector3 bombUpgradeIconDestination;

	/// <summary>
	/// Counts the selected boosts, plus one each when the stage logic has an XP boost or bomb
	/// replace. A single spawn boost can yield several blocks in Begin, so this need not equal the
	/// item count.
	/// </summary>
	int GetTotalCount()
	{
		List<eSkillId> boosts = Player.Instance.UserState.PreStageBoostSelection;
		int count = boosts.Count;

		if (Stage.Current.Logic.CharacterXPBoost > 0)
		{
			count++;
		}

		if (Stage.Current.Logic.EnableBombReplace)
		{
			count++;
		}

		return count;
	}

	public void Begin()
	{
		items = new List<Item>();

		List<eSkillId> boosts = Player.Instance.UserState.PreStageBoostSelection;

		for (int i = 0; i < boosts.Count; i++) 
		{
			CreateBlockItems(boosts[i], ref items);
		}

		if (HasBoost(eSkillId.BoosterSep_CharXP)) 
		{
			Item item = new Item();
			item.type = ItemType.CharXPIcon;
			item.icon = Object.Instantiate(BoardVfx.Instance.charXPIcon, Vector3.zero, Quaternion.identity) as GameObject;
			ObjectPool.Instance.SpawnObject(BoardVfx.Instance.starSparklesFX, Vector3.zero, item.icon.transform);
			items.Add(item);

			// The icon's destination is the settings bonus anchor, with z forced to -301, the
			// depth the row layout uses.
			charXPIconDestination = Hud.Instance.btnSettingsBonusAnchor.transform.position;
			charXPIconDestination.z = -301.0f;
		}

		if (HasBoost(eSkillId.BoosterSep_BombReplace))
		{
			Item item = new Item();
			item.type = ItemType.BombReplaceIcon;
			item.icon = Object.Instantiate(BoardVfx.Instance.bombReplaceIcon, Vector3.zero, Quaternion.identity) as GameObject;

			ObjectPool.Instance.SpawnObject(BoardVfx.Instance.starSparklesFX, Vector3.zero, item.icon.transform);

			items.Add(item);

			bombUpgradeIconDestination = Hud.Instance.btnSettingsBonusAnchor.transform.position;
			bombUpgradeIconDestination.z = -301.0f;
		}

		// With nothing to show, the intro completes at once without starting the fly-in.
		if (items.Count == 0) {
			IsDone = true;
		}else{
			IsDone = false;
			waitTimer = FlyInDuration + 0.4f;
			state = State.FlyIn;
			BeginFlyIn();
		}
	}

	bool HasBoost(eSkillId skillId)
	{
		List<eSkillId> boosts = Player.Instance.UserState.PreStageBoostSelection;
		return boosts.Contains(skillId);
	}

	void CreateBlockItems(eSkillId skill, ref List<Item> items)
	{
		SkillProperties sp = GameData.Instance.SkillData.GetProperties(skill);
		if (sp == null)
		{
			return;
		}
		
		if (sp.PartId == eSkillPartId.PS_BOOST_BLOCK_SPAWN){
			// Always reads level 1's parameters in order: block id, count, block type.
			List<SkillParam> p = sp.LevelProps[1].Params; // p == param
			BlockId blockId = p[0].GetEnum<BlockId>();
			int count = p[1].GetInt();
			BlockType blockType = p[2].GetEnum<BlockType>();

			for (int i = 0; i < count; i++) {
				var block = BlockPool.Instance.Allocate(blockType, blockId, Vector3.zero, null);
				ObjectPool.Instance.SpawnObject(BoardVfx.Instance.starSparklesFX, block.Position, block.transform);
				Item item = new Item();
				item.icon = block.gameObject;
				item.type = ItemType.Bomb;
				items.Add(item);
			}
		}
		
		if (sp.PartId == eSkillPartId.PS_BOOST_MULTI_SPAWN){
			List<SkillParam> p = sp.LevelProps[1].Params;
			BlockId[] blockIds = p[0].GetEnumArray<BlockId>();
			int[] count = p[1].GetIntArray();
			BlockType[] blockTypes = p[2].GetEnumArray<BlockType>();
			// The parameters are parallel arrays, and the loop stops at the shorter of the id and
			// count arrays.
			for(int j = 0; j < blockIds.Length && j < count.Length; j++){
				for (int i = 0; i < count[j]; i++) {
					var block = BlockPool.Instance.Allocate(blockTypes[j], blockIds[j], Vector3.zero, null);
					ObjectPool.Instance.SpawnObject(BoardVfx.Instance.starSparklesFX, block.Position, block.transform);
					Item item = new Item();
					item.icon = block.gameObject;
					item.type = ItemType.Bomb;
					items.Add(item);
				}
			}
		}
	}

	public void Tick(float dt)
	{
		switch (state)
		{
		case State.FlyIn:
			TickFlyIn(dt);
			break;

		case State.Wait:
			waitTimer -= dt;
			if (waitTimer < 0)
			{
				BeginFlyUp();
				state = State.FlyUp;
			}
			break;

		case State.FlyUp:
			TickFlyUp(dt);
			break;
		}
	}

	void TickFlyIn(float dt)
	{
		bool finished = true;
		for (int i = 0; i < items.Count; i++) 
		{
			// if this object not finish the fly-in
			if (items[i].time < FlyInDuration)
			{
				finished = false;

				// Each item holds still until its own delay runs out, which staggers the motion.
				// The phase ends only when every item's time has reached FlyInDuration.
				if (items[i].delay > 0)
				{
					items[i].delay -= dt;
				}
				else
				{
					items[i].time += dt;
					// The curve is sampled at progress time/0.8, and its value blends from the
					// start point to the grid slot given by GetPosition.
					float a = BoardVfx.Instance.hitReflexCurve.Evaluate(items[i].time/FlyInDuration);
					items[i].icon.transform.position = Vector3.Lerp(items[i].startPosition, GetPosition(items.Count, i), a);
				}
			}
		}

		if (finished)
		{
			state = State.Wait;
		}
	}

	void TickFlyUp(float dt)
	{
		bool finished = true;
		for (int i = 0; i < items.Count; i++) 
		{
			// Fly-up reuses FlyInDuration, 0.8 seconds, as its length.
			if (items[i].time < FlyInDuration)
			{
				finished = false;
				if (items[i].delay > 0)
				{
					items[i].delay -= dt;
				}
				else
				{
					items[i].time += dt;
					float a = BoardVfx.Instance.hitReflexCurve.Evaluate(items[i].time/FlyInDuration);
					if (items[i].type == ItemType.Bomb)
					{
						// Blocks rise 1200 units straight up from where they landed, while the two
						// icon types head to their HUD destinations.
						items[i].icon.transform.position = Vector3.Lerp(items[i].startPosition, items[i].startPosition + Vector3.up*1200.0f, a);
					}
					else if (items[i].type == ItemType.CharXPIcon)
					{
						items[i].icon.transform.position = Vector3.Lerp(items[i].startPosition, charXPIconDestination, a);
					}
					else if (items[i].type == ItemType.BombReplaceIcon)
					{
						items[i].icon.transform.position = Vector3.Lerp(items[i].startPosition, bombUpgradeIconDestination, a);
					}
				}
			}
		}

		// IsDone stays false while any item is still moving; OnFinish runs on the tick where all
		// of them have arrived.
		IsDone = finished;

		if (IsDone) {
			OnFinish ();
		}
	}

	void OnFinish()
	{
		Hud.Instance.darkField.gameObject.SetActive(false);

		for (int i = 0; i < items.Count; i++) 
		{
			// Blocks are destroyed. Icons stay on screen, pulled forward to z -10, and the bonus
			// anchor is activated.
			if (items[i].type == ItemType.Bomb)
			{
				Object.Destroy(items[i].icon);
			}
			else
			{
				Hud.Instance.btnSettingsBonusAnchor.SetActive(true);
				Vector3 pos = items[i].icon.transform.position;
				pos.z = -10.0f;
				items[i].icon.transform.position = pos;
			}
		}

		items.Clear();
		
		AudioUtils.FireCustomEvent("SpawnElixirBomb", 0.5f);
	}

	void BeginFlyIn()
	{
		for (int i = 0; i < items.Count; i++) 
		{
			// Each item starts 1000 units to the left, at its row's height.
			Vector3 position = new Vector3(-1000.0f, GetYOffset(items.Count, i), -301.0f);
			items[i].startPosition = position;
			items[i].icon.transform.position = position;
			items[i].time = 0;
			// A delay of 0.2 × (count − i) launches the last item first. With 3 items the delays
			// are 0.6, 0.4 and 0.2 seconds, and the same delay times each item's spawn sound.
			items[i].delay = 0.2f*(items.Count-i);

			AudioUtils.FireCustomEvent("LockBlockSpawn2", items[i].delay);
		}
	}

	void BeginFlyUp()
	{
		for (int i = 0; i < items.Count; i++) 
		{
			// Fly-up starts from wherever fly-in left each item, with a shorter stagger of 0.1 ×
			// (count − i).
			items[i].startPosition = items[i].icon.transform.position;
			items[i].time = 0;
			items[i].delay = 0.1f*(items.Count-i);
		}
		AudioUtils.FireCustomEvent("TutorialCharFlies00");
	}

	public static Vector3 GetPosition(int total, int index)
	{
		float y = GetYOffset(total, index);
		float x = GetXOffset (total, index);
		return new Vector3 (x, y, -301.0f);
	}

	/// <summary>
	/// Centers a row on x 0 with 170 units between items, so three items sit at -170, 0 and 170.
	/// With more than six, the first six span -425 to 425, and the rest form a second row centered
	/// on its own count; items 6 and 7 of eight sit at -85 and 85.
	/// </summary>
	static float GetXOffset(int total, int index)
	{
		if (total <= MaxPerRow) {
			return -(((float)total - 1.0f) / 2.0f * DistanceBetweenItem) + index * DistanceBetweenItem;
		}
		else {
			int column = (index >= MaxPerRow) ? index - MaxPerRow : index;
			int rowCount = (index >= MaxPerRow) ? total - MaxPerRow : MaxPerRow;
			return -(((float)rowCount - 1.0f) / 2.0f * DistanceBetweenItem) + column * DistanceBetweenItem;
		}
	}

	/// <summary>
	/// Fewer than six items share y 0; otherwise the first six sit at -85 and the rest at 85.
	/// </summary>
	static float GetYOffset(int total, int index)
	{
		if (total < MaxPerRow) {
			return 0.0f;
		} else if (index < MaxPerRow) {
			return -85.0f;
		} else {
			return 85.0f;
		}
	}
}

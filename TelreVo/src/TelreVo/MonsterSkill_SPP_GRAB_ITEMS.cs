using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
	public class MonsterSkill_SPP_GRAB_ITEMS : MonsterSkill
	{
		class Item
		{
			public Vector2 fromPos;
			public Block block;
			public float t;
			public float speed;
			public GameObject fx;
		}

		public GameObject grabFxPrefab;
		int maxItems;
		Item[] items;
		int numItems;
		int[] indices = new int[HexUtils.MaxSlots];

		public override void Initialize(StageMonster monster)
		{
			base.Initialize(monster);

			SkillLevelProperties levelProps = Props.LevelProps[monster.skillLevel];
			maxItems = levelProps.Params[0].GetInt();
			// Item objects are created once here and reused on every activation.
			items = new Item[maxItems];
			for(int i = 0; i < maxItems; ++i)
				items[i] = new Item();
		}

		public override void OnMonsterKilled(DamageMetadata meta)
		{
			base.OnMonsterKilled(meta);

			IsActive = false;

			for(int i = 0; i < numItems; ++i)
			{
				Item item = items[i];
				item.block.gameObject.SetActive(false);
				Monster.specialBlocks.Add(item.block);
			}

			numItems = 0;
		}

		public override void Activate()
		{
			base.Activate();

			GrabItems();
			// The skill stays inactive when nothing eligible was grabbed.
			IsActive = (numItems != 0);
		}

		public override void Tick(float dt)
		{
			base.Tick(dt);
			if(!IsActive) return;

			// Runs backward because ReleaseItem moves the last active item into slot i, and that
			// item has already been advanced this tick.
			for(int i = numItems - 1; i >= 0; --i)
			{
				Item item = items[i];

				// Speed gains 2 per second, and the block moves linearly from its start to the
				// monster.
				item.speed += 2f * dt;
				item.t += item.speed * dt;

				if(item.t >= 1f)
				{
					item.block.gameObject.SetActive(false);
					ObjectPool.Instance.ReleaseObject(item.fx);
					item.fx = null;
					Monster.specialBlocks.Add(item.block);

					ReleaseItem(i);
				}
				else
				{
					item.block.Position = Vector3.Lerp(item.fromPos, Monster.Position, item.t);
				}
			}

			IsActive = (numItems != 0);
		}

		void GrabItems()
		{
			Stage stage = Stage.Current;
			Board board = stage.Board;

			StageUtils.GetShuffledIndices(stage, 0, ref indices);

			numItems = 0;

			for(int i = 0; i < indices.Length; ++i)
			{
				Slot slot = board.Slots[indices[i]];
				// Only an in-place, unlocked block that can be taken by a monster, in an unlocked
				// slot, qualifies.
				if(null == slot || slot.isLocked || null == slot.block || !slot.block.IsInPlace || !slot.block.CanBeTakenByMonster || slot.block.IsLocked) 
					continue;

				Block block = slot.block;
				block.cachedTransform.parent = null;
				block.Slot.block = null;

				float distance = Vector3.Distance(Monster.Position, block.Position);
				float t = Mathf.Clamp(distance / (HexUtils.Columns * HexUtils.ColumnSpacing), 0f, 1f);

				Item item = items[numItems++];

				item.fromPos = block.Position;
				item.block = block;
				item.t = 0f;
				// A nearby block starts at speed 5; one a full board width or more away starts at
				// 1.
				item.speed = Mathf.Lerp(1f, 5f, 1f - t);

				Vector3 fromPos = item.fromPos;
				fromPos.z = UIDepthDefinition.StageElements;
				item.fx = ObjectPool.Instance.SpawnObject(grabFxPrefab, fromPos, block.cachedTransform);
				ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombAppear, fromPos);

				// Stops once the preallocated array is full.
				if(numItems >= maxItems) break;
			}
		}

		void ReleaseItem(int index)
		{
			Item item = items[index];
			// Swaps the released item with the last active one, keeping active entries packed at
			// the front.
			items[index] = items[--numItems];
			items[numItems] = item;
		}
	}
}

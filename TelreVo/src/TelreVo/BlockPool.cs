/*
 * Reuses board blocks per BlockType. Allocate first pops an inactive block from that type's free
 * stack, and otherwise copies a template that is found in blockTemplates or loaded from Resources
 * and cached there. Either way the block is reparented, placed, reactivated and reset before it is
 * optionally initialised. Free reverses this: it calls OnFree, marks the block destroyed and then
 * destroys it or parks it on its type's stack. Other code reaches the pool through the static
 * Instance that Awake sets.
 */
using System.Collections.Generic;
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
	/// <summary>
	/// Makes the board's blocks from one template per BlockType and takes them back. A freed block
	/// is destroyed when its DestroyOnFree is set, else kept inactive for the next Allocate of its
	/// type. Also holds the templates of the stage elements.
	/// </summary>
	public class BlockPool : MonoBehaviour
	{
		public List<Block> blockTemplates = new List<Block>();
		public Transform blocksParentTransform;

		public GameObject stageProjectile;
		public GameObject stageMonsterProjectile;
		public GameObject stageMissile;
		public GameObject stageLockClear;
		public GameObject stageChampagne;
		public GameObject stageJetSlideTemplate;
		public GameObject stageTransitionTemplate;
		public GameObject blackHoleObject;
		public GameObject switchFloor;
		public GameObject ufoTemplate;
		public GameObject treasureTemplate;
		public GameObject starTemplate;
		public GameObject hiddenFloorTemplate;
		public GameObject hiddenDoorTemplate;
		public GameObject hiddenStairsTemplate;

		/// <summary>
		/// Holds only inactive blocks whose IsDestroyed is true. A type's stack is created on the
		/// first Free of that type, so a type that has never been freed has no entry here.
		/// </summary>
		Dictionary<BlockType, Stack<Block>> freeBlocks = new Dictionary<BlockType, Stack<Block>>();

		public static BlockPool Instance { get; private set; }

		void Awake()
		{
			// The last pool to wake becomes Instance. OnDestroy clears it only while it still
			// points here, so destroying an older pool cannot null out a newer one.
			Instance = this;
		}

		void OnDestroy()
		{
			if (Instance == this)
				Instance = null;
		}

		public Block FindTemplate(BlockType type)
		{
			// Linear search in which null entries are skipped and the first template of a matching
			// type wins, even if two templates share a type.
			for (int i = 0; i < blockTemplates.Count; ++i)
			{
				if (blockTemplates[i] != null && blockTemplates[i].Type == type)
					return blockTemplates[i];
			}
			return null;
		}

		/// <summary>The template of a type, loaded from Resources "Blocks/&lt;type&gt;" when the scene holds none.</summary>
		public Block Load(BlockType type)
		{
			Block template = FindTemplate(type);
			if (template != null)
				return template;
			// The path is built from the enum's name, e.g. "Blocks/" followed by the type name. A
			// prefab without a Block component returns null and is not cached, so every Load of
			// that type goes back to Resources.
			GameObject prefab = Resources.Load("Blocks/" + type) as GameObject;
			if (prefab == null)
				return null;
			template = prefab.GetComponent<Block>();
			if (template != null)
				blockTemplates.Add(template);
			return template;
		}

		public Block Allocate(BlockType type, BlockId id, Vector3 position, BlockProperties props = null, bool initialize = true, Slot slot = null)
		{
			Block block = null;
			Stack<Block> stack;
			if (freeBlocks.TryGetValue(type, out stack))
			{
				// Pops until it finds a non-null entry. Unity objects destroyed elsewhere compare
				// equal to null, so such stale entries are thrown away here rather than reused.
				while (stack.Count > 0 && block == null)
					block = stack.Pop();
			}
			if (block == null)
			{
				Block template = Load(type);
				if (template == null)
				{
					Debug.LogError("BlockPool: no template for " + type);
					return null;
				}
				// Unity names a copy "<name>(Clone)", so the name is reset to the template's name.
				block = (Block)Object.Instantiate(template);
				block.name = template.name;
			}

			// A reused block still carries its previous parent, position, flags and slot. These
			// resets run on every allocation, and clearing IsDestroyed lets Free accept the block
			// again.
			block.transform.parent = blocksParentTransform;
			block.transform.position = position;
			block.gameObject.SetActive(true);
			block.IsDestroyed = false;
			block.IsInPlace = false;
			block.Slot = slot;
			// With initialize false the block is handed back without Initialize being called, so
			// the caller has to initialise it with its id and props.
			if (initialize)
				block.Initialize(id, props);
			return block;
		}

		public void Free(Block block)
		{
			// IsDestroyed is set by the first Free, so a second Free of the same block returns
			// here and the block is never pushed twice.
			if (block == null || block.IsDestroyed)
				return;
			block.OnFree();
			block.IsDestroyed = true;
			block.Slot = null;
			// Blocks with DestroyOnFree set never enter a free stack, so each of their Allocate
			// calls instantiates a new copy.
			if (block.DestroyOnFree)
			{
				Object.Destroy(block.gameObject);
				return;
			}
			block.gameObject.SetActive(false);
			Stack<Block> stack;
			if (!freeBlocks.TryGetValue(block.Type, out stack))
			{
				stack = new Stack<Block>();
				freeBlocks[block.Type] = stack;
			}
			stack.Push(block);
		}
	}
}

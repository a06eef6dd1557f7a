/*
 * Turns eligible hero blocks on the board into coin blocks worth the rank's first parameter, and
 * shows two stacks of 20 coin visuals that shrink with each MatchGroupsJet event. Activation
 * queues the hero blocks behind locked slots and converts them after 0.3 seconds; later
 * BlocksAddedEvent calls convert new hero blocks at once. The rank's second parameter sets how
 * many MatchGroupsJet events the skill lasts. When those run out, TickFunction waits 0.5 seconds
 * and then for an idle board before Deactivate, which unlocks any still-queued slots and resets
 * the stack count.
 */
namespace TelreVo {
	using UnityEngine;
	using System.Collections.Generic;
	using TelreVo.Game.Shared;

	//< Skill ------------------------------------------------------------------------------------------------------------<//
	public class Skill_SPP_SPAWN_COIN_ROUND : Skill {
		/// <summary>
		/// Coins per stack, and also the size of both stack arrays.
		/// </summary>
		private static int displayCoinCount = 20;

		private int count = 0;
		private int coinValue = 10;
		private float delayToExit = 0f;
		private float delayTimer = 0f;
		/// <summary>
		/// One past the index of the top visible coin in each stack; reset to displayCoinCount on
		/// Deactivate.
		/// </summary>
		private int remainCoinCount = Skill_SPP_SPAWN_COIN_ROUND.displayCoinCount;
		/// <summary>
		/// Coins removed from each stack per MatchGroupsJet event, so the stacks empty over the
		/// skill's count.
		/// </summary>
		private int amountToDestroy = 0;
		private GameObject coinUnit = null;

		private GameObject[] coinStackLeft = new GameObject[Skill_SPP_SPAWN_COIN_ROUND.displayCoinCount];
		private GameObject[] coinStackRight = new GameObject[Skill_SPP_SPAWN_COIN_ROUND.displayCoinCount];
		/// <summary>
		/// Hero blocks waiting for conversion; their slots stay locked until CreateCoin or
		/// Deactivate unlocks them.
		/// </summary>
		private List<Block> convertList = new List<Block>();

		private static GameObject LoadVisual() {
			return Resources.Load("Skills/Visual/SBS_SKILL00_CHAR_FOOD_HERO_043_COUNT_RANK1") as GameObject;
		}

		private bool specialHandlingChecked = false;
		private void SpecialHandling() {
			// The flag makes this run at most once per instance.
			if(specialHandlingChecked) return;
			specialHandlingChecked = true;
			eSkillId targetId = (eSkillId) System.Enum.Parse(typeof(eSkillId), "SBS_SKILL00_CHAR_CANDY_MONSTER_011");
			SpecialReloadVisual(targetId);
		}

		/// <summary>
		/// 270 - 180 gives a 90 degree turn about z, applied to both stacks in landscape.
		/// </summary>
		Quaternion rotated = Quaternion.Euler(0f, 0f, 270f-180);
		Quaternion originalRot = Quaternion.Euler(0f, 0f, 0f);
		Vector3 coinLeftPosOffset = new Vector3(50f, 48f, 0f);
		Vector3 coinLeftPosOffsetLandscape = new Vector3(-50f, -48f, 0f);
		Vector3 coinRightPosOffset = new Vector3(-50f, 48f, 0f);

		public Skill_SPP_SPAWN_COIN_ROUND (SkillProperties props, int level) : base (props, level) {
			Debug.Log("Construct success");
		}


		/// <summary>
		/// Only the left stack root is reparented and moved; the right root keeps its anchor and
		/// offset and only turns. Orientations other than the three listed leave the transforms as
		/// they are.
		/// </summary>
		public void OnOrientationChanged(DeviceOrientation orientation) {
				switch(orientation) {
				case UnityEngine.DeviceOrientation.LandscapeLeft:
				case UnityEngine.DeviceOrientation.LandscapeRight:
					coinStackLeft[0].transform.parent = AnchorTransforms[(int)Anchor.TopLeft];
					coinStackLeft[0].transform.localPosition = coinLeftPosOffsetLandscape;
					coinStackLeft[0].transform.localRotation = rotated;
					coinStackRight[0].transform.localRotation = rotated;
					break;
				case UnityEngine.DeviceOrientation.Portrait:
					coinStackLeft[0].transform.parent = AnchorTransforms[(int)Anchor.MidLeft];
					coinStackLeft[0].transform.localPosition = coinLeftPosOffset;
					coinStackLeft[0].transform.localRotation = originalRot;
					coinStackRight[0].transform.localRotation = originalRot;
					break;
				}
		}


		public override void TickFunction (float dt) {
			base.TickFunction(dt);

			// While this delay runs, neither the queued conversion nor the exit countdown
			// advances.
			if(delayTimer > 0f) {
				delayTimer -= dt;
				return;
			}

			// Converts the whole queue in one tick once the delay set by AddCoinToBoard has
			// passed.
			if(convertList.Count > 0) {
				for(int i = convertList.Count - 1; i >= 0; --i) {
					CreateCoin(coinValue, convertList[i]);
				}
				convertList.Clear();
				AudioUtils.FireCustomEvent("MPSkillComboLevelUp");
				AudioUtils.FireCustomEvent("CoinGet00");
			}

			if(delayToExit > 0f) {
				delayToExit -= dt;
				if(delayToExit <= 0f) {
					if(!Stage.Current.Board.IsIdle) {
						delayToExit = 0.001f; // 0.001부터 다시 시작한다.
						return;
					}
					Deactivate();
				}
				return;
			}
		}

		protected override void ActivateFunction () {
			convertList.Clear();
			base.ActivateFunction();
			fluidUIPanel = Hud.Instance.GetComponentInChildren<FluidUIPanel>();
			coinValue = GetParam(Rank, 0).GetInt();
			count = GetParam(Rank, 1).GetInt();
			// Example: a count of 3 gives ceil(20 / 3) = 7 coins per event, so the stacks go 20,
			// 13, 6 and the third event empties them.
			amountToDestroy = Mathf.CeilToInt((float)displayCoinCount / (float)count);
			if(amountToDestroy >= 20) {
				amountToDestroy = 20;
			}
			delayToExit = 0f;
			Stage.Current.Board.InputEnabled = false;
			Stage.Current.Logic.IsBlockMatchingEnabled = true;
			Hud.Instance.darkField.gameObject.SetActive(false);
			Stage.Current.Board.MatchGroupsJetEvent += OnMatchGroupsJet;
			// Removing before adding keeps a single subscription across activations, because
			// Deactivate does not remove this handler; HandleBlocksAddedEvent checks IsActive
			// instead.
			Stage.Current.Logic.BlocksAddedEvent -= HandleBlocksAddedEvent;
			Stage.Current.Logic.BlocksAddedEvent += HandleBlocksAddedEvent;

			// Activation uses the delayed path, which locks slots.
			AddCoinToBoard(true);

			LoadAnchor();
			
			
			// Visual
			coinStackLeft[0] = GameObject.Instantiate(ActiveScreenVfx, Vector3.zero, Quaternion.identity) as GameObject;
			coinStackRight[0] = GameObject.Instantiate(ActiveScreenVfx, Vector3.zero, Quaternion.identity) as GameObject;
			coinStackLeft[0].transform.parent = AnchorTransforms[(int)Anchor.MidLeft];
			coinStackRight[0].transform.parent = AnchorTransforms[(int)Anchor.MidRight];
			coinStackLeft[0].transform.localPosition = coinLeftPosOffset;
			coinStackRight[0].transform.localPosition =	coinRightPosOffset;

			fluidUIPanel.OrientationChangedEvent += OnOrientationChanged;
			// Applies the orientation loaded at activation, so the layout fits before any change
			// event arrives.
			OnOrientationChanged(fluidUIPanel.loadedOrientation);

			Stage.Current.Board.InputEnabled = true;
			for(int i = 1; i < displayCoinCount; ++i) {
				// Each coin sits 96 units above the one below it in its root's space: index 1 at
				// 96, index 19 at 1824.
				Vector3 offset = new Vector3(0, i * 96, 0);
				
				coinStackLeft[i] =
					ObjectPool.Instance.SpawnObject(ActiveScreenVfx, Vector3.zero, coinStackLeft[0].transform) as GameObject;
				coinStackRight[i] =
					ObjectPool.Instance.SpawnObject(ActiveScreenVfx, Vector3.zero, coinStackRight[0].transform) as GameObject;
				
				coinStackLeft[i].transform.localPosition = Vector3.zero;
				coinStackRight[i].transform.localPosition = Vector3.zero;
				coinStackLeft[i].transform.localPosition += offset;
				coinStackRight[i].transform.localPosition += offset;
			}
			ActiveScreenVfx.SetActive(false);
		}

		private FluidUIPanel fluidUIPanel = null;


		private void UpdateCoinStack(int amountToDestroy) {
			// Releases the top amountToDestroy coins of each stack. Example: with remainCoinCount
			// 6 and an amount of 7, indices 5 down to 0 are released, and i = 7 is skipped because
			// its index would be -1.
			if(amountToDestroy > 0 && amountToDestroy <= Skill_SPP_SPAWN_COIN_ROUND.displayCoinCount) {
				for(int i = amountToDestroy; i > 0; --i) {
					if(remainCoinCount - i >= 0) {
						ObjectPool.Instance.ReleaseObject(coinStackLeft[remainCoinCount - i]);
						ObjectPool.Instance.ReleaseObject(coinStackRight[remainCoinCount - i]);
					}
				}
				remainCoinCount -= amountToDestroy;
			}
		}

		private void HandleBlocksAddedEvent() {
			// The subscription outlives Deactivate, so this guard stops inactive instances from
			// converting blocks.
			if(!IsActive) return;
			AddCoinToBoard();
		}
		private void OnMatchGroupsJet(List<Group> groups) {
			if(!IsActive) return;
			if(count <= 0) return;

			UpdateCoinStack(amountToDestroy);
			count--;
			UpdateHint(Rank, coinValue, count);
			// Last event: starts the 0.5 second exit countdown.
			if(count <= 0) {
				delayToExit = 0.5f;
			}
		}
		protected override void Deactivate () {
			for(int i = convertList.Count - 1; i >= 0; --i) {
				convertList[i].Slot.isLocked = false;
			}
			convertList.Clear();
			RemoveScreenBorderVisual();
			remainCoinCount = displayCoinCount;
			Stage.Current.Board.MatchGroupsJetEvent -= OnMatchGroupsJet;
			fluidUIPanel.OrientationChangedEvent -= OnOrientationChanged;
			base.Deactivate();
		}

		private void AddCoinToBoard(bool withVfx = false) {
			Slot[] slots = Stage.Current.Board.Slots;
			Stage.Current.Board.InputEnabled = false;
			for(int i = 0; i < slots.Length; ++i) {
				// Skips locked slots, empty slots, non-hero blocks and locked blocks.
				if(slots[i].isLocked) continue;
				Block block = slots[i].block;
				if(block == null) continue;
				if(block.Type != BlockType.BTY_HERO) continue;
				if(block.IsLocked) continue;

				if(withVfx) {
					if(block.Slot != null) {
						// Locking the slot holds the block until the delayed conversion.
						block.Slot.isLocked = true;
					}
					convertList.Add(block);
				} else {
					CreateCoin(coinValue, block);
				}
			}
			if(withVfx) {
				delayTimer = 0.3f;
			}
			Stage.Current.Board.InputEnabled = true;
		}

		private void CreateCoin(int amount, Block block) {
			Slot situated = block.Slot;
			if(situated == null) return;

			// Id, position and IsInPlace are read before FreeBlock, so the coin takes the hero's
			// place in the same slot and state.
			BlockId id = block.Id;
			Vector3 position = block.Position;
			bool inPlace = block.IsInPlace;

			situated.FreeBlock();
			BlockProps_BTY_COIN props = BlockProperties.Create(BlockType.BTY_COIN, null) as BlockProps_BTY_COIN;
			// Rank 3 uses the big coin visual; the value comes from amount in every case.
			props.Type = (Rank == 3) ? eCoinVisualType.BIG_COIN : eCoinVisualType.COIN;

			block = BlockPool.Instance.Allocate(BlockType.BTY_COIN, id, position, props,
			                                    true, // add collider
			                                    situated);
			block.IsInPlace = inPlace;
			situated.block = block;
			situated.isLocked = false;
			
			(block as CoinBlock).CustomCoinValue = amount;
		}
	}
}

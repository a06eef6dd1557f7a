/*
 * Locks blocks on the board for a limited time when the skill runs in mode 1. After activation,
 * the first touch on a selectable slot starts the countdown and walks the board from that slot,
 * locking up to slotCount blocks. Each lock marks its slot as counted empty and adds a dark hex
 * that appears after a short delay. TickFunction reveals pending hexes and runs the countdown;
 * when the countdown ends, Deactivate unhooks the board events and calls RemoveLocks to undo every
 * lock. A board-cleared event also drops all locks.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TelreVo
{
	public class Skill_SPP_BLOCK_INVISIBLE : Skill
	{
		/// <summary>
		/// Pairs a lock hex with the time left before TickFunction makes it visible.
		/// </summary>
		class ShowLockHex
		{
			public Transform hex;
			public float countDown;
		}
		
		int mode;
		float duration;
		int slotCount;
		bool isJet;
		/// <summary>
		/// Delay in seconds copied into each new ShowLockHex, so a hex appears this long after its
		/// slot is locked.
		/// </summary>
		float countDown = 0.5f;
		List<Slot> lockSlots = new List<Slot>();
		List<Transform> hexList = new List<Transform>();
		List<ShowLockHex> showLockHexList = new List<ShowLockHex>();
		/// <summary>
		/// Stays true from activation until the first accepted touch, so the countdown in
		/// TickFunction does not run before the player picks a slot.
		/// </summary>
		bool pause;
		UIGraphicNumber timer;

		public Skill_SPP_BLOCK_INVISIBLE(Game.Shared.SkillProperties props, int level) : base(props, level) { }

		private static readonly Vector3 hexScale = new Vector3(200f, 200f, 1f);
		private static readonly Color hexColor = new Color(0f, 0f, 0f, 0.5f);
		private static readonly Color timerColor = new Color(98f / 255f, 216f / 255f, 1f, 1f);

		protected override void ActivateFunction()
		{
			base.ActivateFunction();
			InitialTextObjects();

			mode = GetParam(Rank, 0).GetInt();
			duration = GetParam(Rank, 1).GetFloat();
			slotCount = GetParam(Rank, 2).GetInt();
			pause = true;

			// In any mode other than 1 the parameters are read but no events are hooked, so no
			// touch is handled and the timer never starts.
			if (mode != 1)
			{
				return;
			}

			//	initial
			lockSlots.Clear();
			hexList.Clear();
			showLockHexList.Clear();

			// hacky haaaaaaacksss!!
			Stage.Current.Board.InputEnabled = true;
			Stage.Current.Logic.IsBlockMatchingEnabled = true;

			Hud.Instance.darkField.gameObject.SetActive(false);
			Stage.Current.Board.TouchSlotEvent += OnTouchSlotEvent;
			Stage.Current.Logic.BoardClearedEvent += OnBoardClearedEvent;

			TintBackground(Color.green);
		}

		protected override void Deactivate()
		{
			Stage.Current.Board.TouchSlotEvent -= OnTouchSlotEvent;
			Stage.Current.Logic.BoardClearedEvent -= OnBoardClearedEvent;

			if (null != timer)
			{
				timer.SetActive(false);
			}

			RemoveLocks();
			TintBackground(Color.white);
			base.Deactivate();
		}

		void InitialTextObjects()
		{
			// The timer, with its text and background, is built once and kept across activations;
			// later calls return here.
			if (null != timer)
			{
				return;
			}
			
			timer = ((GameObject)GameObject.Instantiate(Resources.Load<GameObject>("UI/Stage/GraphicNumber"))).GetComponent<UIGraphicNumber>();
			timer.name = "skillTimer";
			CreateTextMeshShadow("skillText", timer.transform, new Vector3(0, -20, 0), TextAnchor.UpperRight, 30, Game.Shared.eLocalizationId.UI_Pulao_Rampasan_Berapa);
			CreateTextMeshShadow("timerSec", timer.transform, new Vector3(0, -30, 0), TextAnchor.LowerLeft, 30, Game.Shared.eLocalizationId.UI_Countdown_Second);
			timer.transform.parent = Hud.Instance.stageTimer.transform;
			timer.transform.localPosition = new Vector3(130, 10, UIDepthDefinition.SkillScreenVfx);
			timer.transform.localScale = new Vector3(1.2f, 1.2f, 1);
			timer.SetNumberType(UIGraphicNumber.NumberType.Load, false);
			timer._alignment = TextAlignment.Right;
			timer.SetNumber(88);
			timer.SetColor(timerColor);

			var bg = (ex3DSprite)GameObject.Instantiate(Hud.Instance.darkField);
			bg.name = "skillTimerBg";
			bg.textureInfo = Hud.Instance.iconTreasureBox.atlas.GetTextureInfoByName("ribbon_Gray");
			bg.spriteType = exSpriteType.Sliced;
			bg.width = 300;
			bg.height = 170;	//	w:h = 1.7647 : 1
			bg.color = Color.white;
			bg.gameObject.SetActive(true);
			bg.transform.parent = timer.transform;
			bg.transform.localPosition = new Vector3(-60, -35, 2);
			bg.transform.localScale = Vector3.one;

			// Hidden until OnTouchSlotEvent shows it on the first accepted touch.
			timer.gameObject.SetActive(false);
		}

		void RemoveLocks()
		{
			for (int i = 0; i < lockSlots.Count; i++)
			{
				lockSlots[i].IsCountedAsEmpty = false;
			}
			lockSlots.Clear();

			for (int i = 0; i < hexList.Count; i++)
			{
				GameObject.Destroy(hexList[i].gameObject);
			}
			hexList.Clear();
			// Clearing this drops reveals still pending, whose hexes were destroyed just above.
			showLockHexList.Clear();
		}

		public override void TickFunction(float dt)
		{
			base.TickFunction(dt);

			// Walks backwards so RemoveAt does not skip the entry after a removed one.
			for (int i = showLockHexList.Count - 1; i >= 0 ; i--)
			{
				showLockHexList[i].countDown -= dt;
				if (showLockHexList[i].countDown <= 0)
				{
					showLockHexList[i].hex.gameObject.SetActive(true);
					showLockHexList[i].hex = null;
					showLockHexList.RemoveAt(i);
				}
			}

			// Example: with duration 10 and dt 0.02, the first tick shows 9 because the cast to
			// int truncates 9.98; Deactivate runs on the tick that takes duration to zero or
			// below.
			if(!pause)
			{
				duration -= dt;
				timer.SetNumber((int)duration);
				if (duration <= 0)
				{
					Deactivate();
					return;
				}
			}
		}

		void OnBoardClearedEvent()
		{
			RemoveLocks();
			// hacky haaaaaaacksss!!
			InputManager.Instance.Touches.Clear();
		}

		void OnTouchSlotEvent(Slot slot)
		{
			if (slotCount <= 0)
			{
				return;
			}

			Board board = Stage.Current.Board;
			// Puts the board in drag state and ends the drag at once, so the touch does not stay
			// active as a drag.
			board.InputState = BoardInputState.Drag;
			board.EndDragInput();

			// A touch on a slot that cannot be locked is ignored without starting the timer or
			// using up slotCount.
			if (!CanSelect(slot))
			{
				return;
			}

			pause = false;

			timer.SetActive(true);

			timer.SetNumber((int)duration);

			ObjectPool.Instance.SpawnObject(BoardVfx.Instance.circleDustGeneric, timer.transform.position, timer.transform);

			// Scans every slot once, starting at the touched one, and locks selectable slots until
			// slotCount runs out; example with slotCount 3: the touched slot and the next two
			// selectable slots in scan order are locked.
			Slot first = slot;
			do
			{
				if (slotCount <= 0)
				{
					break;
				}

				if (CanSelect(slot))
				{
					SelectSlot(slot);
					slotCount--;

					// A super block also locks each selectable neighbour within radius 1, and
					// these extra locks do not reduce slotCount.
					switch (slot.block.Type)
					{
						case Game.Shared.BlockType.BTY_SUPER_BLOCK:
							{
								List<HexCoord> _neighbours = HexUtils.GetNeighbours(slot.hc, 1, true);
								for (int i = 0; i < _neighbours.Count; ++i)
								{
									Slot neighbourSlot = board.GetSlot(_neighbours[i]);
									if (CanSelect(neighbourSlot))
									{
										SelectSlot(neighbourSlot);
									}
								}
							}
							break;
						default:
							break;
					}
				}

				HexCoord hc = slot.hc;
				hc.r++;
				// Moves to the next row, then to row 0 of the next column, and wraps from the last
				// column to column 0, so the scan stops when it comes back to first.
				if (hc.r >= HexUtils.NumRows(hc.q))
				{
					hc.r = 0;
					hc.q++;
					if (hc.q >= HexUtils.Columns)
					{
						hc.q = 0;
					}
				}
				slot = board.GetSlot(hc);

			} while (slot != first);

			AudioUtils.FireCustomEvent("BlockTapTree");
			Stage.Current.Logic.CheckBoardIsCleared();

			UpdateHint(Rank, mode, duration, slotCount);
		}

		bool CanSelect(Slot slot)
		{
			// Slots already in lockSlots are rejected, so no slot is locked twice.
			if (null == slot ||
				slot.isLocked ||
				null == slot.block ||
				slot.block.Type == Game.Shared.BlockType.NULL ||
				lockSlots.Contains(slot))
			{
				return false;
			}
			return true;
		}

		void SelectSlot(Slot slot)
		{
			// Undone by RemoveLocks, which resets this flag for every slot in lockSlots.
			slot.IsCountedAsEmpty = true;
			lockSlots.Add(slot);

			PlayBlockVisual(Rank, slot.block);

			Transform tr = HexUtils.CreateHexMesh();
			Vector3 hexPosition = slot.Position;
			hexPosition.z = slot.block.Position.z - 10f;
			tr.position = hexPosition;
			tr.localScale = hexScale;
			tr.renderer.material.color = hexColor;
			hexList.Add(tr);
			// Created hidden; TickFunction shows it once its ShowLockHex countdown reaches zero.
			tr.gameObject.SetActive(false);

			ShowLockHex showLockHex = new ShowLockHex();
			showLockHex.hex = tr;
			showLockHex.countDown = countDown;
			showLockHexList.Add(showLockHex);
		}
	}
}

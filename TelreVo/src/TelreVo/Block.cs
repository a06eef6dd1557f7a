using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TelreVo
{
	[SelectionBase]
	public class Block : MonoBehaviour
	{
		// Creation, destruction.
		public Block(BlockType type) { Type = type; }
		//"z-fighting" with the grid. This little change lets us visibly overlap
		//without actually affecting the final value.
		private const float SelectedZ = -15.5f;
		/// <summary>
		/// Length of the selection scale curve in seconds. selectScaleTimer at or above this value
		/// means no animation is running, which is why Initialize and RefreshScale set it to this
		/// value.
		/// </summary>
		private const float SelectScaleDuration = 0.2f;
		public SpriteRenderer sprite;
		public MatchStreakVisual matchStreakVisual;
		public Vector3 spriteOffset;
		private BlockId _Id;
		public Transform anchor;
		public JoinHint joinHintFx;
		// Instance properties.
		public static Vector3 ConnectedBlockScale = new Vector3(1.1f, 1.1f, 1);
		public static Vector3 NonConnectedBlockScale = new Vector3(1.0f, 1.0f, 1);
		private static Vector3 SelectedBlockScale = new Vector3(1.25f, 1.25f, 1f);
		protected Color color;
		private float shakeRange, shakeDuration;
		public Timer flashTimer;
		/// <summary>
		/// Anchor depth restored once the block is no longer selected, undoing the SelectedZ offset
		/// applied by PlaySelectScale.
		/// </summary>
		private static float IdleZ = 0f;
		protected Vector3 IdleScale = NonConnectedBlockScale;
		protected Color flashColor;
		protected bool flashIceOnly;
		private int flashCount, maxFlashCount;
		protected Vector3 cachedLocalScale;
		private float selectScaleTimer = SelectScaleDuration;
		public Animation anim;
		private int animHash;
		bool SelectedScaleOn;
		/// <summary>
		/// Attributes captured on the latest AttachCharacter. DetachCharacter writes them back only
		/// when they are not NONE, so attaching a second character overwrites the first backup.
		/// </summary>
		private BlockAttributes backupAttributesOnCharacterAttached;
		private AnimationCurve selectionAnimCurve = null;

		public BlockType Type { get; set; }

		public BlockId Id
		{
			get { return _Id; }
			// Setting Id also overwrites Id2. Any separate Id2 value must therefore be assigned
			// after Id.
			set { _Id = value; Id2 = value; }
		}

		public BlockId Id2 { get; set; }
		public BlockProperties Props { get; set; }
		public BlockAttributes Attributes { get; set; }
		public BlockDetonator Detonator { get; set; }
		public GameObject BombGlow { get; set; }
		/// Indicates if this tile has been placed onto the board or not.  Some
		/// tiles on the board can be lazy-loaded during gameplay; for example,
		/// give monsters tiles above them IsInPlace=false to prevent them from
		/// falling until the monsters swap or move.
		public bool IsInPlace { get; set; }

		public bool IsLocked { get; set; }

		/// Indicates if you can match this tile with another or not.  In most
		/// cases the answer is "yes" (for normal tiles) or "no" (for monsters).
		public bool IsMatchingEnabled
		{
			get { return (Attributes & BlockAttributes.CanMatch) != 0; }
			set { if (value) { Attributes |= BlockAttributes.CanMatch; } else { Attributes &= ~BlockAttributes.CanMatch; } }
		}

		/// Indicates if you can swap this tile with another or not.  Usually
		/// yes, but this could be set to false to immobilize monsters, or to
		/// temporarily prevent you from swapping a heavy block.
		public bool CanSwap
		{
			get { return (Attributes & BlockAttributes.CanSwap) != 0; }
			set { if (value) { Attributes |= BlockAttributes.CanSwap; } else { Attributes &= ~BlockAttributes.CanSwap; } }
		}

		/// Indicates if this block passes through matches for slots below. 핵융합 지뢰
		public bool AllowFallThrough
		{
			get { return (Attributes & BlockAttributes.AllowFallThrough) != 0; }
			set { if (value) { Attributes |= BlockAttributes.AllowFallThrough; } else { Attributes &= ~BlockAttributes.AllowFallThrough; } }
		}

		/// Indicates if this block goes through slotless spots. 
		public bool CanDrop
		{
			get { return (Attributes & BlockAttributes.CanDrop) != 0; }
			set { if (value) { Attributes |= BlockAttributes.CanDrop; } else { Attributes &= ~BlockAttributes.CanDrop; } }
		}

		/// Indicates if this block can be detonated (by you or by other tiles).
		public bool CanDetonate
		{
			get { return (Attributes & BlockAttributes.CanDetonate) != 0; }
			set { if (value) { Attributes |= BlockAttributes.CanDetonate; } else { Attributes &= ~BlockAttributes.CanDetonate; } }
		}

		/// Indicates if you can drag this tile around on the board.
		public bool CanDrag
		{
			get { return (Attributes & BlockAttributes.CanDrag) != 0; }
			set { if (value) { Attributes |= BlockAttributes.CanDrag; } else { Attributes &= ~BlockAttributes.CanDrag; } }
		}

		/// Indicates if you can select this tile on the board.
		public bool CanSelect
		{
			get { return (Attributes & BlockAttributes.CanSelect) != 0; }
			set { if (value) { Attributes |= BlockAttributes.CanSelect; } else { Attributes &= ~BlockAttributes.CanSelect; } }
		}

		/// Indicates if this tile can be automatically selected by monsters
		/// as they jump over it.
		public bool CanBeTakenByMonster
		{
			get { return (Attributes & BlockAttributes.CanBeTakenByMonster) != 0; }
			set { if (value) { Attributes |= BlockAttributes.CanBeTakenByMonster; } else { Attributes &= ~BlockAttributes.CanBeTakenByMonster; } }
		}

		public float Speed { get; set; }

		public Vector3 Position 
		{
			get { return cachedTransform.position; }
			set { cachedTransform.position = value; }
		}

		public int MatchStreakBonus { get; protected set; }

		/// If this block monster is scheduled to be removed, OnRemove is called
		/// with a sequence ID starting at 0 and incrementing by 1 for each
		/// block monsters removed.  Give blocks different sequence indices if
		/// you want them to hatch at different times during the group.
		public int RemoveSequenceIndex { get; set; }
		
		/// 제거 시 우선 순위 일치하면 블록 종류에 대한 거대한 블록이 제거한다.
		public int ClearPriority { get; set; }

		/// This is true if this block has any connections to adjacent blocks
		public bool IsConnected { get { return currentEdgeFlag != 0; } }

		/// This is true if this block is has been freed and can't be interacted
		public bool IsDestroyed { get; set; }
    
		/// Remove 되고 Fx 를 생성해야 하는지 여부
		public bool BreakVfx { get; set; }
    
		/// This is a reference to the slot this block occupies
		public Slot Slot { get; set; }

		/// Cached reference to the transform, avoid calls to get_transform().
		public Transform cachedTransform { get; set; }

		/// Parent block for items that aren't associated with any
		/// one block, such as a bag.
		public Block ParentBlock { get; set; }

		public List<Block> ChildBlocks { get; set; }

		public List<StageCharacter> Characters { get; set; }

		public bool DestroyOnFree { get; set; }

		public bool shakeEnabled { get; private set; }

		/// Element에 따른 break Fx Prefab
		public GameObject breakElementFxRef { get; protected set; }

		public GameObject FireFx { get; set; }

		public GameObject ChargeFx { get; set; }

		/// <summary>
		/// Bit i set means connector i is shown. Initialize sets -1, an "unknown" state that makes
		/// the next SetConnections call never skip. IsConnected treats -1 as connected.
		/// </summary>
		public int currentEdgeFlag { get; private set; }

		public int ConnectionLayer { get; set; }

		public GameObject hintGroup { get; set; }

		#region HARMONY_GAMEOVER_COIN_AND_ELIXIR
		public int coinRewardOnRemoved { get; set; }
		public float elixirRewardOnRemoved { get; set; }
		public float coinElixirRewardOnRemoved { get; set; }
		public float elixirPoisonOnRemoved { get; set; }
		public List<StageFriendPic> friendRescueOnRemoved_ByStageFriendPic { get; set; }
		public MultiplayerStageFriend stageFriendRescueOnRemoved { get; set; }
		#endregion

		/// 초기화에 사용
		/// false : ... 스테이지 생성 시
		/// true  : ... 스킬 사용에 의해 생성되는 경우(데드락 제거, 클리어 부활 등)
		public bool wasFeverSpawn { get; set; }
		public bool matchedScoreGiven { get; set; }
		public bool wasReplaceBlock { get; set; }
		public bool wasSkillModified { get; set; }


		protected virtual void Awake()
		{
			cachedTransform = gameObject.transform;
			cachedLocalScale = sprite.transform.localScale;
		}

		public virtual void Initialize(BlockId id, BlockProperties props)
		{
			// Placeholder ids such as friend emoji or random elements are resolved before anything
			// else reads Id. This matters because the colour, the connectors and the break Fx are
			// all keyed on the resolved id.
			id = RemapSpecialId(id);

			this.Id = id;
			Props = props;

			// Resets the ability flags on every Initialize. CanMatch is not among the defaults, so
			// matching stays off until it is enabled explicitly.
			SetDefaultAttributes();

			DestroyOnFree = true;
			IsLocked = false;
			ParentBlock = null;
			Characters = new List<StageCharacter>();
			color = GameConfig.Instance.GetBlockIdColor(id);
			sprite.color = color;
			Speed = 0;

			MatchStreakBonus = 0;

			// Forces the next SetConnections to apply, even when it is called with 0.
			currentEdgeFlag = -1;
			flashTimer.Set(0);

			anim = anchor.GetComponent<Animation>();

			InitializeConnectors();

			coinRewardOnRemoved = 0;
			elixirRewardOnRemoved = 0;
			coinElixirRewardOnRemoved = 0;
			elixirPoisonOnRemoved = 0;
			BreakVfx = true;

			selectScaleTimer = SelectScaleDuration;

			InitializeVfx();
		}

		#region 코인 오브젝트 재사용
		public void AddCoins(int coinDelta)
		{
			Vector3 worldPosition = this.Position;
			worldPosition.z = UIDepthDefinition.StageElements;

			for (int i = 0; i < coinDelta; i++)
			{
				// The spread grows with the coin index. For coinDelta=4 and i=2, the range is
				// (-0.5, 0.5)*800, giving up to 400 units sideways. The first coin (i=0) always
				// gets distance 0.
				float distance = UnityEngine.Random.Range((float)-i / (float)coinDelta, (float)i / (float)coinDelta) * coinDelta * 200;
				UIFlyingCoin.Create(worldPosition, worldPosition, Vector3.right * distance,
									Stage.Current.Rand.RangeFloat(0.75f, 1), 0.5f, coinDelta);
			}
		}
		#endregion

		public void AnimDropLand()
		{
			if (!anim)
				return;

			anim.Play("DropLandSolid");
			AudioUtils.FireCustomEvent("BlockFallHit");
		}

		/// True if this block is "in place" and both it and the target block
		/// allow matching (for checking whether two tiles are the same for
		/// matching purposes).
		public bool IsMatch(Block b)
		{
			// Matching is symmetric only in part: only this block must be in place, and either id
			// of the other block may equal this block's Id. Both blocks must have matching
			// enabled.
			return IsInPlace && IsMatchingEnabled && b.IsMatchingEnabled && (b.Id == Id || b.Id2 == Id || b.Id2 == Id2);
		}

		public Color GetColor()
		{
			return color;
		}
		

		public bool IsFlashing()
		{
			// A flash counts as active until the timer ends and every repeat requested by count
			// has also played.
			return !flashTimer.IsFinished || flashCount < maxFlashCount;
		}

		public virtual void AdditiveFlash(Color addColor, float duration, bool iceOnly = false, int count = 1)
		{
            flashTimer.Set(duration);
			// Alpha is zeroed so the additive tint never changes the sprite's transparency.
			addColor.a = 0f;
			flashColor = color + addColor;
			flashIceOnly = iceOnly;
			flashCount = 1;
			maxFlashCount = count;
		}

		public void SetAdditiveColor(Color additive)
		{
			flashTimer.Set(0);
			flashColor = color + additive;
			flashIceOnly = false;
			// ClampForever keeps the glow colour held until ClearAdditiveColor releases it.
			flashTimer.ClampForever = true;
		}

		public void ClearAdditiveColor(bool force = false)
		{
			if (force)
			{
				sprite.color = color;
				for (int i = 0; i < Connectors.Count; i++)
				{
					BlockConnector conn = Connectors[i];
					conn.sprite.color = sprite.color;
					conn.fillSprite.color = sprite.color;
				}
			}

			// An unfinished glow is not cut off. The timer restarts at SelectScaleDuration and
			// then fades back to the base colour through UpdateFlash.
			if (!flashTimer.IsFinished)
			{
				flashTimer.Set(SelectScaleDuration);
				flashTimer.ClampForever = false;
			}
		}

		public virtual void OnTouch()
		{
			// A block must allow both dragging and selecting before a touch can switch the board
			// into drag input.
			if (!CanDrag || !CanSelect) return;
			Stage.Current.Board.InputState = BoardInputState.Drag;

			OnSelectScale();
			EnableGlow(true);
		}

		public virtual void Tick(float dt)
		{
		}

		public void AttachCharacter(StageCharacter character)
		{
			backupAttributesOnCharacterAttached = this.Attributes;
			character.OnAttach(this);
			Characters.Add(character);
		}

		public void DetachCharacter()
		{
			for (int i = 0; i < Characters.Count; i++)
			{
				StageCharacter c = Characters[i];
				c.OnDetach(this);
			}
			Characters.Clear();

			// A NONE backup is taken to mean nothing was saved, so the current attributes are
			// kept.
			if(backupAttributesOnCharacterAttached!=BlockAttributes.None)
				this.Attributes = backupAttributesOnCharacterAttached;
		}

		public virtual void OnEndDrag(Slot dropSlot)
		{
		}

		public virtual void OnTap()
		{
		}

		public virtual void OnRelease()
		{
			SelectedScaleOn = false;
			RefreshScale();
		}

		public virtual void OnSwap()
		{
		}

		public virtual void OnRemoved(Group group, int blockIndex, int subBlockIndex)
		{
			if (BombGlow)
			{
				ObjectPool.Instance.ReleaseObject(BombGlow);
				BombGlow = null;
			}

			if (coinRewardOnRemoved > 0)
			{
				Stage.Current.AddCoins(coinRewardOnRemoved, Position, 50);
			}

			if (elixirRewardOnRemoved > 0)
			{
				Stage.Current.AddElixir(elixirRewardOnRemoved, Position);
			}

			if (coinElixirRewardOnRemoved > 0)
			{
				Stage.Current.AddCoinElixir(coinElixirRewardOnRemoved, Position);
			}

			if (elixirPoisonOnRemoved > 0)
			{
				Stage.Current.AddElixir(-elixirPoisonOnRemoved, Position);
			}

			// For a removed block, every reward field above zero fires its own payout, so a single
			// block can grant several rewards at once.
			if (stageFriendRescueOnRemoved != null) // 찢어졌으면 엘릭서 날라가기
			{
				Stage.Current.AddRescueElixir(null, group, Position, stageFriendRescueOnRemoved.transform.position);
			}

			if ((friendRescueOnRemoved_ByStageFriendPic != null) &&
				(friendRescueOnRemoved_ByStageFriendPic.Count > 0) )
			{
				for (int i = 0; i < friendRescueOnRemoved_ByStageFriendPic.Count; ++i)
				{
					var pic = friendRescueOnRemoved_ByStageFriendPic[i];
					Stage.Current.AddRescueElixir(pic, group, Position, pic.Position);
				}
			} 
			
			if(BreakVfx)
			{
				BreakFx();
				AudioUtils.FireCustomEvent("BlockBreak");
			}

			if (hintGroup)
			{
				ObjectPool.Instance.ReleaseObject(hintGroup);
				hintGroup = null;
			}

			// The attributes held before a character was attached are restored here, after the
			// rewards and the Fx.
			DetachCharacter();

			if (FireFx != null)
			{
				ObjectPool.Instance.ReleaseObject(FireFx);
				FireFx = null;
			}

			if (ChargeFx != null)
			{
				ObjectPool.Instance.ReleaseObject(ChargeFx);
				ChargeFx = null;
			}
		}
		
		public virtual void OnBelowMonster(StageMonster monster)
		{
		}

		public void BreakFx()
		{
			// ios 퍼포먼스 문제로 인해 한개의 prefab 에 파괴 effect 를 여러개 넣었던거 분리 
			// UNITY_ANDROID or UNITY_IPHONE 매크로 처리 시 StageMaker 미리보기시 문제 발생함.
			GameObject go = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxBreakBlock, cachedTransform.position + Vector3.forward * -10f);
			Color breakColor = GameConfig.Instance.GetBlockIdColor(Id);
			IceBreak ice = go.GetComponent<IceBreak>();
			ice.SetColor(breakColor);

			AudioUtils.FireCustomEvent("iceBreak");
		}

		public virtual void OnRemovedMatchStreak(Group group, int blockIndex, int subBlockIndex) { }

		public virtual void OnFree()
		{
			if (matchStreakVisual != null)
			{
				matchStreakVisual.SetActive(false);
			}

			if (ChildBlocks != null)
			{
				for (int i = 0; i < ChildBlocks.Count; i++)
				{
					Block b = ChildBlocks[i];
					// ChildBlocks holds this block itself (see BeginAddChildBlocks), so it is
					// skipped here to avoid freeing the block from inside its own OnFree.
					if (b == this || b.IsDestroyed) continue;
					BlockPool.Instance.Free(b);
				}
			}

			if (hintGroup != null)
			{
				ObjectPool.Instance.ReleaseObject(hintGroup);
				hintGroup = null;
			}

			if (BombGlow)
			{
				ObjectPool.Instance.ReleaseObject(BombGlow);
				BombGlow = null;
			}

			ParentBlock = null;
		}
		
		public virtual void Update()
		{
			float dt = Time.deltaTime;
			UpdateShake(dt);
			UpdateFlash(dt);
			UpdateSelection(dt);
		}

		public virtual void AddMatchStreakBonus(int bonus, bool spawnFlyingSub, bool forceAllow) { }
		public virtual void OnMatchStreakSubAbsorb() { }

		public void EnableShake(bool enable, float range, float duration = -1)
		{
			shakeEnabled = enable;
			shakeRange = range;
			shakeDuration = duration;
			if (!enable)
			{
				Vector3 p = Vector3.zero;
				p.z = sprite.transform.localPosition.z;
				sprite.transform.localPosition = p;
			}
		}

		public void EnableGlow(bool enable)
		{
			if (enable) SetAdditiveColor(Color.white);
			else ClearAdditiveColor();
		}

		public void BeginAddChildBlocks()
		{
			if (ChildBlocks == null) ChildBlocks = new List<Block>();
			ChildBlocks.Clear();
			ChildBlocks.Add(this);
		}

		public void EndAddChildBlocks()
		{
			// The children are ordered left to right by x, then bottom to top by y for equal x.
			ChildBlocks.Sort(delegate (Block l, Block r)
			{
				int xCompare = l.Position.x.CompareTo(r.Position.x);
				if (xCompare != 0) return xCompare;
				return l.Position.y.CompareTo(r.Position.y);
			});
		}

		public void SetConnections(int edgeFlags)
		{
			// Skipping an unchanged flag value prevents the scale from being reset during a select
			// animation.
			if (edgeFlags == currentEdgeFlag) return;

			for (int i = 0; i < Connectors.Count; i++)
			{
				if (i < Connectors.Count - 1)
					Connectors[i].ShowFill((edgeFlags & (1 << i)) != 0 && (edgeFlags & (1 << (i + 1))) != 0);
				else
					Connectors[i].ShowFill(false);
				Connectors[i].Show((edgeFlags & (1 << i)) != 0);
			}

			if (edgeFlags > 0) SetConnectedScale();
			else SetIdleScale();

			currentEdgeFlag = edgeFlags;
		}

		public void SetPossibleConnections(int edgeFlags)
		{
			if (joinHintFx != null) joinHintFx.Show(edgeFlags);
		}

		public void RefreshJointHintFx()
		{
			if (joinHintFx != null) joinHintFx.Show(currentEdgeFlag);
		}

		void SetDefaultAttributes()
		{
			Attributes =
				BlockAttributes.CanSwap | BlockAttributes.CanDrop |
				BlockAttributes.CanDetonate | BlockAttributes.CanDrag |
				BlockAttributes.CanSelect | BlockAttributes.CanBeTakenByMonster;
		}

		void UpdateShake(float dt)
		{
			if (!shakeEnabled) return;
			float z = sprite.transform.localPosition.z;
			Vector3 offset = spriteOffset;
			// A duration of -1 means the shake runs until it is disabled. Any other value counts
			// down, and the amplitude shrinks with the time remaining.
			if (shakeDuration != -1)
			{
				shakeDuration -= dt;
				if (shakeDuration <= 0)
				{
					shakeEnabled = false;
					offset.z = z;
					sprite.transform.localPosition = offset;
					return;
				}
			}
			offset += (UnityEngine.Random.insideUnitSphere * shakeRange * (shakeDuration != -1 ? shakeDuration : 1));
			offset.z = z;
			sprite.transform.localPosition = offset;
		}

		void UpdateFlash(float dt)
		{
			if (flashTimer.IsFinished) return;
			flashTimer.Update(dt);
			sprite.color = Color.Lerp(flashColor, color, flashTimer.Normalized());
			for (int i = 0; i < Connectors.Count; i++)
			{
				BlockConnector conn = Connectors[i];
				conn.sprite.color = sprite.color;
				conn.fillSprite.color = sprite.color;
			}
			// Each repeat replays the same timer until flashCount reaches maxFlashCount. With
			// count=3, the flash plays three times.
			if (flashTimer.IsFinished && flashCount < maxFlashCount)
			{
				++flashCount;
				flashTimer.Reset();
			}
		}

		public void OnSelectScale()
		{
			if (!CanSelect)
				return;

			IdleScale = SelectedBlockScale;
			SelectedScaleOn = true;
			PlaySelectScale();
		}

		public void SetConnectedScale()
		{
			anchor.transform.localScale = ConnectedBlockScale;
		}
		public void SetIdleScale()
		{
			anchor.transform.localScale = IdleScale;
		}

		public void SetCharacterHint(bool enable, bool jump, bool reset)
		{
			if ((Characters != null) && (Characters.Count > 0))
			{
				for (int i = 0; i < Characters.Count; i++)
				{
					StageCharacter character = Characters[i];
					StageMonster monster = character as StageMonster;
					if (monster == null)
						continue;
					if ((monster.IsDead) || (monster.IsCollected))
						continue;
					monster.SetHintScale(enable, jump, reset);
				}
			}
		}

		public void PlayScaleOneShot(float zDepth = SelectedZ)
		{
			PlaySelectScale(zDepth);
		}

		void PlaySelectScale(float zDepth = SelectedZ)
		{
			selectionAnimCurve = BoardVfx.Instance.blockSelectionAdditiveScale;
			selectScaleTimer = 0;
			Vector3 p = anchor.transform.localPosition;
			p.z = zDepth;
			anchor.transform.localPosition = p;
		}

		public void PlayMonsterLandingScale()
		{
			PlayScaleOneShot(0);
			// The landing curve is assigned after PlayScaleOneShot, so it replaces the selection
			// curve that call loads.
			selectionAnimCurve = BoardVfx.Instance.monsterLandingBlockScale;
		}

		public void ResetSelectScale()
		{
			SelectedScaleOn = false;
			RefreshScale();
		}

		private void RefreshScale()
		{
			if (sprite == null) return; // this can happen if selecting a bomb with isn't initialized
			selectScaleTimer = SelectScaleDuration;
			IdleScale = SelectedScaleOn == true ? SelectedBlockScale : NonConnectedBlockScale;
			if (currentEdgeFlag > 0) SetConnectedScale();
			else SetIdleScale();
			if (!SelectedScaleOn)
			{
				Vector3 p = anchor.transform.localPosition;
				p.z = IdleZ;
				anchor.transform.localPosition = p;
			}
		}

		void UpdateSelection(float dt)
		{
			if (selectScaleTimer < SelectScaleDuration)
			{
				float curveLevel = selectionAnimCurve.Evaluate(selectScaleTimer);
				Vector3 scale = cachedLocalScale;
				// The curve value is the absolute x/y scale of the anchor, not a factor applied to
				// cachedLocalScale.
				scale.x = curveLevel;
				scale.y = curveLevel;
				scale.z = 1;

				selectScaleTimer += dt;
				if (selectScaleTimer >= SelectScaleDuration)
				{
					// At the end of the animation the resting scale is applied instead of the
					// final curve sample.
					RefreshScale();
				}
				else
				{
					anchor.transform.localScale = scale;
				}
			}
			else if (!SelectedScaleOn)
			{
				Vector3 p = anchor.transform.localPosition;
				p.z = IdleZ;
				anchor.transform.localPosition = p;
			}
		}

		public virtual void ShowCrack(bool show)
		{
		}

		public virtual eElementTypeId ElementType()
		{
			return StageLogic.GetElementFromBlockId(Id);
		}

		public List<BlockConnector> Connectors = new List<BlockConnector>();
		protected void InitializeConnectors()
		{
			Color c = GameConfig.Instance.GetBlockIdColor(Id);
			// Any exception during connector setup is swallowed, so the connectors set up before
			// it keep their state and the block still initializes.
			try
			{
				for (int i = 0; i < Connectors.Count; i++)
				{
					BlockConnector bc = Connectors[i];
					// A connector with no parent is taken to be a prefab reference. It is replaced
					// by a copy parented under the anchor.
					if (null == bc.transform.parent)
					{
						Connectors[i] = Instantiate(Connectors[i]) as BlockConnector;
						Connectors[i].transform.parent = anchor.transform;
					}

					// Only the first three connectors receive positions. The 0, -60 and -120
					// degree rotations match three hex edges.
					if (i == 0)
					{
						Connectors[i].transform.localPosition = new Vector3(0, 2.5f, UIDepthDefinition.BlockConnectors);
						Connectors[i].transform.localEulerAngles = Vector3.zero;
					}
					if (i == 1)
					{
						Connectors[i].transform.localPosition = new Vector3(2.0f, 2.0f, UIDepthDefinition.BlockConnectors);
						Connectors[i].transform.localEulerAngles = Vector3.forward * -60.0f;
					}
					if (i == 2)
					{
						Connectors[i].transform.localPosition = new Vector3(2.0f, 0.0f, UIDepthDefinition.BlockConnectors);
						Connectors[i].transform.localEulerAngles = Vector3.forward * -120.0f;
					}

					Connectors[i].sprite.color = c;
					Connectors[i].sprite.enabled = false;
					Connectors[i].fillSprite.enabled = false;
				}

				if (joinHintFx != null)
				{
					if (null == joinHintFx.transform.parent)
					{
						joinHintFx = Instantiate(joinHintFx) as JoinHint;
						joinHintFx.transform.parent = sprite.transform;
						joinHintFx.transform.localPosition = Vector3.zero;
					}
				}
			}
			catch (Exception)
			{
			}
		}

		protected BlockId RemapSpecialId(BlockId id)
		{
			// if emoji - replace with friend pic
			// if RandomElement - replace with an element
			BlockId result = id;

			if (id == BlockId.BBS_MYBLOCK)
			{
				result = Stage.Current.MyBlockId;
			}
			else if (id == BlockId.BBS_RANDOM)
			{
				BlockDesc blockDesc = Stage.Current.Logic.GetRandomDropBlock();
				result = blockDesc.Id;
			}
			else if ((id == BlockId.BBS_FIXED_RANDOM_1) ||
					 (id == BlockId.BBS_FIXED_RANDOM_2) ||
					 (id == BlockId.BBS_FIXED_RANDOM_3) ||
					 (id == BlockId.BBS_FIXED_RANDOM_4))
			{
				BlockDesc blockDesc = Stage.Current.Logic.GetFixedRandomBlock(id);
				result = blockDesc.Id;
			}
			
			return result;
		}

		protected virtual void InitializeVfx()
		{
			try
			{
			switch (Id)
			{
			case BlockId.BBS_FIRE: breakElementFxRef = BoardVfx.Instance.fxBreakFire; break;
			case BlockId.BBS_WATER: breakElementFxRef = BoardVfx.Instance.fxBreakWater; break;
			case BlockId.BBS_TREE: breakElementFxRef = BoardVfx.Instance.fxBreakNature; break;
			case BlockId.BBS_DARK: breakElementFxRef = BoardVfx.Instance.fxBreakDark; break;
			case BlockId.BBS_LIGHT: breakElementFxRef = BoardVfx.Instance.fxBreakLight; break;
			}
			}
			catch (Exception)
			{
			}
		}

		public virtual bool CheckSlotIsDropSuitable(HexCoord hc)
		{
			return true;
		}

	}
}

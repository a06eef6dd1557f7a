/*
 * Draws the multiplayer wave track on the HUD: one icon per wave's first monster laid along a bar
 * with the boss on its own anchor, one icon per network player under the wave it has reached, and
 * item markers at the non-boss waves. Initialize builds every icon and list and must run before
 * any other call, since most lists stay null until then. Callers queue player advances with
 * StartProgressPlayer and must call Tick every frame. Tick runs a state machine that plays one
 * queued move at a time: the bar is pulled to screen centre, the player's icon slides, the bar
 * returns, and once the local player is at the boss every boss-wave icon jumps down to landing
 * slots. StartPlayerFlyIn runs a separate intro that flies all player icons across the screen onto
 * the bar, and landed players can later fly at the boss through StartPlayerAttackBoss.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelreVo.Multiplayer;
using TelreVo.Game.Shared;
using NetworkPlayer = TelreVo.Multiplayer.NetworkPlayer;

namespace TelreVo {

	public class MultiplayerWaveProgressBar : MonoBehaviour {
		public ex3DSprite SpriteBar;
		public GameObject AnchorBoss;
		public GameObject AnchorMonsters;
		public GameObject AnchorPlayers;
		/// <summary>
		/// Scales for ordinary wave and player icons and for the boss icon; the boss scale goes
		/// only to the icon at the last wave index.
		/// </summary>
		public static Vector3 VectorCharIconScale = new Vector3(0.8f, 0.8f, 1f);
		public static Vector3 VectorBossIconScale = new Vector3(1.5f, 1.5f, 1f);

		public UICharacterIcon PrefabMonsterIcon;
		public MultiplayerWaveItemIndicator PrefabItemIndicator;

		public State CurrentState { get; private set; }

		/// <summary>
		/// Spacing between neighbouring non-boss wave icons, computed by repositionMonsterIcons and
		/// reused by repositionPlayerIcons so a player icon lines up under the icon of its wave.
		/// </summary>
		float widthPerMonster;
		/// <summary>
		/// Wave icons in wave order; the last one is the boss.
		/// </summary>
		List<UICharacterIcon> MonsterIcons = new List<UICharacterIcon>();
		List<PlayerWaveEntry> PlayerWaveIcons;
		/// <summary>
		/// One marker per non-boss wave.
		/// </summary>
		List<MultiplayerWaveItemIndicator> ItemIndicatorIcons;

		/// <summary>
		/// Players that finished moving to the boss but have not yet jumped to the landing slots;
		/// TickJumpPlayersInBoss moves them all into PlayerInLanding.
		/// </summary>
		List<PlayerWaveEntry> PlayerInBossWave;
		/// <summary>
		/// Players shown at the landing slots below the bar; only these can fly at the boss through
		/// StartPlayerAttackBoss.
		/// </summary>
		List<PlayerWaveEntry> PlayerInLanding;
		/// <summary>
		/// FIFO queue of pending moves; TickIdle takes index 0 into CurrentMovement, so moves play
		/// in the order StartProgressPlayer queued them.
		/// </summary>
		List<PlayerMoveEntry> PlayerMovements;
		/// <summary>
		/// The move being animated, or null when none; it is cleared only when the bar has returned
		/// or the boss jump has finished.
		/// </summary>
		PlayerMoveEntry CurrentMovement;
		/// <summary>
		/// These per-slot arrays have MaximumPeers entries: boss-anchor slots indexed by
		/// BossReachIndex, landing slots by BossLandingIndex, and intro start and centre points by
		/// slot.
		/// </summary>
		Vector3[] PlayerPositionInBossAnchor;
		/// <summary>
		/// Scale of landed icons, set when the boss jump finishes; FlyAttackBoss starts and ends at
		/// this scale.
		/// </summary>
		Vector3 VectorPlayerLandingScale;
		Vector3[] VectorPlayerLanding;
		Vector3[] VectorPlayerFlyinStart;
		Vector3[] VectorPlayerFlyinCenterPos;

		/// <summary>
		/// Each fTick field counts seconds spent in its state and each Total is that state's
		/// duration; their ratio is the progress fed to splines and lerps.
		/// </summary>
		float fTickProgressFriendMinion;
		float fTickProgressFriendMinionTotal = 0.5f;
		/// <summary>
		/// Icon scale beside the boss on the bar and at the landing slots.
		/// </summary>
		Vector3 vScaleInBossAnchor = new Vector3(0.45f, 0.45f, 1f);
		Vector3 vScaleInLandingAnchor = new Vector3(1.5f, 1.5f, 1f);

		float fTickProgressFriendBoss;
		float fTickProgressFriendBossTotal = 0.5f;

		/// <summary>
		/// Bar scale and world position while it is pulled to screen centre, chosen by orientation.
		/// </summary>
		Vector3 vBarCenterScale = new Vector3(1.5f, 1.5f, 1f);
		Vector3 vBarCenterPosPortrait = new Vector3(-80f, 200f, UIDepthDefinition.BringToFront);
		Vector3 vBarCenterPosLandscape = new Vector3(0f, -40f, UIDepthDefinition.BringToFront);
		public AnimationCurve BarToCenterScaleCurve;
		/// <summary>
		/// Reused path objects whose points are rebuilt on every TickMoveBarToCenter call.
		/// </summary>
		Spline.Path BarToCenterPosSpline = new Spline.Path();
		Spline.Path BarToCenterScaleSpline = new Spline.Path();
		float fTickMoveBarToCenter;
		float fTickMoveBarToCenterTotal = 0.5f;
		float fTickMoveBarToHud;
		/// <summary>
		/// Seconds the bar stays at centre before moving back, so the finished move stays visible.
		/// </summary>
		float fTickMoveBarToHudDelay = 1f;
		float fTickMoveBarToHudTotal = 0.5f;

		float fTickJumpPlayersInBoss;
		float fTickJumpPlayersInBossTotal = 0.5f;

		float fTickPlayerFlyToCenter;
		float fTickPlayerFlyToCenterTotal = 2f;
		float fTickPlayerFlyToHud;
		float fTickPlayerFlyToHudTotal = 0.5f;

		/// <summary>
		/// Bar sprite width, or 0 when no sprite is assigned, which makes all icon spacing 0.
		/// </summary>
		public float Width {
			get {
				float fWidth = 0f;
				if (SpriteBar != null) {
					fWidth = SpriteBar.width;
				}
				return fWidth;
			}
		}

		/// <summary>
		/// Set by Awake and set back to null by OnDestroy.
		/// </summary>
		public static MultiplayerWaveProgressBar Instance {
			get;
			set;
		}

		void Awake() {
			Instance = this;
		}

		void OnDestroy() {
			Instance = null;
		}

		/// <summary>
		/// Expects waves to match Stage.Current.MonsterWaves, because the boss scale test compares
		/// against that list's last index; each wave is shown by its first monster only. There is
		/// one item indicator for each wave but the last.
		/// </summary>
		public void Initialize(List<MonsterWave> waves, List<NetworkPlayer> players) {
			MonsterIcons = new List<UICharacterIcon>();
			PlayerWaveIcons = new List<PlayerWaveEntry>();
			ItemIndicatorIcons = new List<MultiplayerWaveItemIndicator>();

			PlayerInBossWave = new List<PlayerWaveEntry>();
			PlayerInLanding = new List<PlayerWaveEntry>();
			PlayerMovements = new List<PlayerMoveEntry>();
			PlayerPositionInBossAnchor = new Vector3[MultiplayerManager.Instance.MaximumPeers];
			VectorPlayerLanding = new Vector3[MultiplayerManager.Instance.MaximumPeers];
			VectorPlayerFlyinStart = new Vector3[MultiplayerManager.Instance.MaximumPeers];
			VectorPlayerFlyinCenterPos = new Vector3[MultiplayerManager.Instance.MaximumPeers];

			for (int i = 0; i < waves.Count; i++) {
				MonsterWave MW = waves[i];
				StageMonster StgM = MW.Monsters[0];
				addMonsterIcon(StgM.characterId, StgM.level, StgM.skillLevel);
				if (i == Stage.Current.MonsterWaves.Count - 1) {
					MonsterIcons[i].transform.localScale = VectorBossIconScale;
				} else {
					MonsterIcons[i].transform.localScale = VectorCharIconScale;
				}
			}
			for (int i = 0; i < players.Count; i++) {
				NetworkPlayer p = players[i];
				addPlayerIcon(p);
				PlayerWaveIcons[i].PlayerIcon.transform.localScale = VectorCharIconScale;
			}
			for (int i = 0; i < waves.Count - 1; ++i) {
				addWaveItemIndicator();
			}
			// Icons are created visible, so they are hidden here; refreshPositions then recomputes
			// spacing from the full list, since each addMonsterIcon laid out only a partial one.
			HideAllMonsterIcons();
			HideAllPlayerIcons();
			refreshPositions();
			// Lays everything out again on every orientation change.
			FluidUICamera.GetFluidUICamera().onOrientationChange += OnOrientationChange;
		}

		void OnOrientationChange (DeviceOrientation orientation) {
			refreshPositions();
		}

		/// <summary>
		/// Both tables give landing-slot viewport fractions: slot 0 is the screen middle, kept for
		/// the local player, and slots 1 to 4 spread outward, mirrored between orientations. They
		/// hold five entries, so MaximumPeers must not exceed five. Order matters below: monster
		/// icons set widthPerMonster before player icons use it, and item markers read monster
		/// world positions.
		/// </summary>
		public void refreshPositions() {
			float[] charPortraitPos = new float[5] {
				0.5f, 0.167f, 0.334f, 0.667f, 0.834f
			};
			float[] charLandscapePos = new float[5] {
				0.5f, 0.834f, 0.667f, 0.334f, 0.167f
			};
			DeviceOrientation orientation = FluidUICamera.GetFluidUICamera().currentOrientation;
			// In landscape the bar moves under the landscape container and its sprite turns 90
			// degrees; each landing slot keeps the anchor's x and z and takes y from its viewport
			// fraction.
			if (orientation == DeviceOrientation.LandscapeLeft || orientation == DeviceOrientation.LandscapeRight) {
				this.transform.parent = Hud.Instance.MultiplayerWaveProgressBar_Landscape.transform;
				this.SpriteBar.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
				for (int i = 0; i < VectorPlayerLanding.Length; i++) {
					VectorPlayerLanding[i] = Hud.Instance.MultiplayerCharLanding_Landscape.position;
					VectorPlayerLanding[i].y = Hud.Instance.camera2d.ViewportToWorldPoint(new Vector3(0f, charLandscapePos[i], 0f)).y;
				}
			} else {
				// In portrait each landing slot keeps the anchor's y and z and takes x from its
				// viewport fraction.
				this.transform.parent = Hud.Instance.MultiplayerWaveProgressBar_Portrait.transform;
				this.SpriteBar.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
				for (int i = 0; i < VectorPlayerLanding.Length; i++) {
					VectorPlayerLanding[i] = Hud.Instance.MultiplayerCharLanding_Portrait.position;
					VectorPlayerLanding[i].x = Hud.Instance.camera2d.ViewportToWorldPoint(new Vector3(charPortraitPos[i], 0f, 0f)).x;
				}
			}
			// Resets the bar in its new container; a running bar animation sets the position again
			// on its next Tick.
			this.transform.localPosition = Vector3.zero;
			repositionMonsterIcons();
			repositionPlayerIcons();
			repositionItemIndicatorIcons();
		}

		void addMonsterIcon(eCharacterId charId, int level, int skillLevel) {
			UICharacterIcon charIcon = Instantiate(PrefabMonsterIcon) as UICharacterIcon;
			charIcon.SetEnemy(charId, skillLevel, false);
			MonsterIcons.Add(charIcon);
			repositionMonsterIcons();
		}

		/// <summary>
		/// Other players show their main hero; the local player gets an empty character with a
		/// large label. For every entry the label text is then set to the player's name, replacing
		/// the localized You text. WaveIndex starts at the player's PlayerIndex, and BossReachIndex
		/// is -1 until the player heads to the boss.
		/// </summary>
		void addPlayerIcon(NetworkPlayer player) {
			UICharacterIcon charIcon = Instantiate(PrefabMonsterIcon) as UICharacterIcon;
			if (!IsCurrentPlayer(player)) {
				charIcon.Set(player.PlayerDto.MainHero.Id, player.PlayerDto.MainHero.SkillLevel, false);
			} else {
				charIcon.Set(eCharacterId.NULL, 0, false);
				if (charIcon.youText != null) {
					charIcon.youText.SetActive(true);
					charIcon.youText.SetCharacterSize(48f);
					charIcon.youText.SetText(GameData.Instance.Localization.Get(eLocalizationId.You));
					charIcon.youText.transform.localPosition = Vector3.zero;
				}
			}
			PlayerWaveEntry pwe = new PlayerWaveEntry();
			pwe.Player = player;
			pwe.WaveIndex = player.PlayerIndex;
			pwe.PlayerIcon = charIcon;
			pwe.BossReachIndex = -1;
			pwe.PlayerIcon.youText.SetActive(true);
			pwe.PlayerIcon.youText.SetText(pwe.Player.GetPlayerNameByIndex());
			PlayerWaveIcons.Add(pwe);
			repositionPlayerIcons();
		}

		void addWaveItemIndicator() {
			MultiplayerWaveItemIndicator waveIndicator = Instantiate(PrefabItemIndicator) as MultiplayerWaveItemIndicator;
			ItemIndicatorIcons.Add(waveIndicator);
		}

		/// <summary>
		/// Non-boss icons are spaced from the bar's left edge with Count-2 gaps, so the last
		/// non-boss icon lands on the right edge; the boss sits at AnchorBoss's origin. Example:
		/// Width 400 and 6 icons give spacing 100 and x = -200, -100, 0, 100, 200, then the boss.
		/// With exactly 2 icons the spacing is the full width. Landscape turns each icon -90
		/// degrees about z.
		/// </summary>
		void repositionMonsterIcons() {
			if (MonsterIcons.Count == 2) {
				widthPerMonster = Width;
			} else {
				widthPerMonster = Width / (MonsterIcons.Count-2);
			}
			float xMarker = Width / -2f;
			for (int i = 0; i < MonsterIcons.Count; i++) {
				UICharacterIcon UICharacter = MonsterIcons[i];
				if (i == MonsterIcons.Count - 1) {
					UICharacter.transform.parent = AnchorBoss.transform;
					UICharacter.transform.localPosition = Vector3.zero;
				} else {
					UICharacter.transform.parent = AnchorMonsters.transform;
					UICharacter.transform.localPosition = new Vector3(xMarker + i*widthPerMonster, 0f);
				}
			}
			DeviceOrientation orientation = FluidUICamera.GetFluidUICamera().currentOrientation;
			if (orientation == DeviceOrientation.LandscapeLeft || orientation == DeviceOrientation.LandscapeRight) {
				for (int i = 0; i < MonsterIcons.Count; i++) {
					MonsterIcons[i].transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -90f));
				}
			} else {
				for (int i = 0; i < MonsterIcons.Count; i++) {
					MonsterIcons[i].transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
				}
			}
		}

		/// <summary>
		/// Uses the widthPerMonster left by repositionMonsterIcons, so it must run after it.
		/// Players counted as at the boss, including those still moving there, keep their position;
		/// landed players are then moved into the landing container at their slot.
		/// </summary>
		void repositionPlayerIcons() {
			float xMarker = Width / -2f;
			for (int i = 0; i < PlayerWaveIcons.Count; i++) {
				PlayerWaveEntry PW = PlayerWaveIcons[i];
				PW.PlayerIcon.transform.parent = AnchorPlayers.transform;
				if (IsPlayerInBoss(PW.Player)) {
					continue;
				}
				PW.PlayerIcon.transform.localPosition = new Vector3(xMarker + PW.WaveIndex*widthPerMonster, 0f);
			}
			DeviceOrientation orientation = FluidUICamera.GetFluidUICamera().currentOrientation;
			if (orientation == DeviceOrientation.LandscapeLeft || orientation == DeviceOrientation.LandscapeRight) {
				for (int i = 0; i < PlayerWaveIcons.Count; i++) {
					PlayerWaveIcons[i].PlayerIcon.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -90f));
				}
				for (int i = 0; i < PlayerInLanding.Count; i++) {
					PlayerInLanding[i].PlayerIcon.transform.parent = Hud.Instance.MultiplayerCharLanding_Landscape;
					PlayerInLanding[i].PlayerIcon.transform.position = VectorPlayerLanding[PlayerInLanding[i].BossLandingIndex];
				}
			} else {
				for (int i = 0; i < PlayerWaveIcons.Count; i++) {
					PlayerWaveIcons[i].PlayerIcon.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
				}
				for (int i = 0; i < PlayerInLanding.Count; i++) {
					PlayerInLanding[i].PlayerIcon.transform.parent = Hud.Instance.MultiplayerCharLanding_Portrait;
					PlayerInLanding[i].PlayerIcon.transform.position = VectorPlayerLanding[PlayerInLanding[i].BossLandingIndex];
				}
			}
		}

		/// <summary>
		/// Marker i sits on the bar sprite at wave icon i's coordinate along the bar and the bar's
		/// own coordinate across it, one z unit below the bar.
		/// </summary>
		void repositionItemIndicatorIcons() {
			DeviceOrientation orientation = FluidUICamera.GetFluidUICamera().currentOrientation;
			if (orientation == DeviceOrientation.LandscapeLeft || orientation == DeviceOrientation.LandscapeRight) {
				for (int i = 0; i < ItemIndicatorIcons.Count; i++) {
					Vector3 pos = GetMonsterPositionAt(i);
					MultiplayerWaveItemIndicator waveIndicator = ItemIndicatorIcons[i];
					waveIndicator.transform.parent = SpriteBar.gameObject.transform;
					waveIndicator.transform.position = new Vector3(waveIndicator.transform.parent.position.x, pos.y, waveIndicator.transform.parent.position.z - 1f);
				}
			} else {
				for (int i = 0; i < ItemIndicatorIcons.Count; i++) {
					Vector3 pos = GetMonsterPositionAt(i);
					MultiplayerWaveItemIndicator waveIndicator = ItemIndicatorIcons[i];
					waveIndicator.transform.parent = SpriteBar.gameObject.transform;
					waveIndicator.transform.position = new Vector3(pos.x, waveIndicator.transform.parent.position.y, waveIndicator.transform.parent.position.z - 1f);
				}
			}
		}

		/// <summary>
		/// Fills boss-anchor slots for the first count players around the boss: slot 0 centred,
		/// slots 1 and 2 at 45 left and right, slots 3 and 4 at 90, all 32 above the boss position
		/// in AnchorMonsters space. Example: count 3 with the boss at (200,0) gives (200,32),
		/// (155,32), (245,32), and the remaining slots are zeroed. A count of zero or less falls
		/// back to CountPlayerInBoss.
		/// </summary>
		void recalculateFriendInBossIcons(int iPlayerInBossCount = -1) {
			int iCurrentCount = (iPlayerInBossCount > 0) ? iPlayerInBossCount : CountPlayerInBoss();
			Vector3 vLocalBossAnchorPos = GetPlayerLocalPositionAt(Stage.Current.MonsterWaves.Count - 1);

			float width = 45f;
			float heightOffset = 32f;
			for (int i = 0; i < PlayerPositionInBossAnchor.Length; i++) {
				if (i < iCurrentCount) {
					switch (i) {
						case 0: PlayerPositionInBossAnchor[i] = new Vector3(vLocalBossAnchorPos.x, vLocalBossAnchorPos.y + heightOffset, vLocalBossAnchorPos.z); break;
						case 1: PlayerPositionInBossAnchor[i] = new Vector3(vLocalBossAnchorPos.x - width, vLocalBossAnchorPos.y + heightOffset, vLocalBossAnchorPos.z); break;
						case 2: PlayerPositionInBossAnchor[i] = new Vector3(vLocalBossAnchorPos.x + width, vLocalBossAnchorPos.y + heightOffset, vLocalBossAnchorPos.z); break;
						case 3: PlayerPositionInBossAnchor[i] = new Vector3(vLocalBossAnchorPos.x - 2f*width, vLocalBossAnchorPos.y + heightOffset, vLocalBossAnchorPos.z); break;
						case 4: PlayerPositionInBossAnchor[i] = new Vector3(vLocalBossAnchorPos.x + 2f*width, vLocalBossAnchorPos.y + heightOffset, vLocalBossAnchorPos.z); break;
					}
				} else {
					PlayerPositionInBossAnchor[i] = Vector3.zero;
				}
			}
		}

		/// <summary>
		/// Snapshots the world position of each boss-wave icon before the jump, because
		/// TickJumpPlayersInBoss moves and reparents them and needs a fixed start.
		/// </summary>
		void recordJumpToLandingStartPoint() {
			for (int i = 0; i < PlayerInBossWave.Count; i++) {
				PlayerInBossWave[i].VecAnchorInBoss = PlayerInBossWave[i].PlayerIcon.transform.position;
			}
		}

		/// <summary>
		/// Hides when bHide is true and shows when false. An index inside
		/// Stage.Current.MonsterWaves touches only that icon; any other index, including the
		/// default -1, applies to all.
		/// </summary>
		public void HideAllMonsterIcons(bool bHide = true, int iIndex = -1) {
			if (iIndex >= 0 && iIndex < Stage.Current.MonsterWaves.Count) {
				MonsterIcons[iIndex].gameObject.SetActive(!bHide);
			} else {
				for (int i = 0; i < MonsterIcons.Count; i++) {
					MonsterIcons[i].gameObject.SetActive(!bHide);
				}
			}
		}

		public void HideAllPlayerIcons(bool bHide = true) {
			for (int i = 0; i < PlayerWaveIcons.Count; i++) {
				PlayerWaveIcons[i].PlayerIcon.gameObject.SetActive(!bHide);
			}
		}

		/// <summary>
		/// Counts players at the boss or with a current or queued move to it.
		/// </summary>
		public int CountPlayerInBoss() {
			int iCount = 0;
			for (int i = 0; i < PlayerWaveIcons.Count; i++) {
				bool bOnBoss = IsPlayerInBoss(PlayerWaveIcons[i].Player);
				if (bOnBoss) {
					iCount += 1;
				}
			}
			return iCount;
		}

		/// <summary>
		/// Treats a player as at the boss as soon as a move there is current or queued, not only
		/// after it arrives. StartProgressPlayer relies on this to ignore further moves and to give
		/// each arrival the next BossReachIndex. A null or unknown player gives false.
		/// </summary>
		public bool IsPlayerInBoss(NetworkPlayer pPlayer) {
			if (pPlayer == null) { return false; }
			PlayerWaveEntry pwe = PlayerWaveIcons.Find(p => p.Player.PlayerId == pPlayer.PlayerId);
			if (pwe == null) { return false; }
			bool bOnBoss = pwe.WaveIndex == Stage.Current.MonsterWaves.Count - 1;
			bool bOnMove = false;
			if (CurrentMovement != null &&
				CurrentMovement.PlayerEntry.Player.PlayerId == pPlayer.PlayerId &&
				CurrentMovement.WaveIdTo == Stage.Current.MonsterWaves.Count - 1
			) {
				bOnMove = true;
			}
			for (int i = 0; i < PlayerMovements.Count; i++) {
				PlayerMoveEntry PM = PlayerMovements[i];
				if (PM.PlayerEntry.Player.PlayerId == pPlayer.PlayerId &&
					PM.WaveIdTo == Stage.Current.MonsterWaves.Count - 1
				) {
					bOnMove = true;
				}
			}
			return (bOnBoss || bOnMove);
		}

		/// <summary>
		/// Compares by PlayerId against the manager's local player.
		/// </summary>
		public bool IsCurrentPlayer(NetworkPlayer pPlayer) {
			if (pPlayer == null) { return false; }
			return MultiplayerManager.Instance.CurrentPlayer.PlayerId.Equals(pPlayer.PlayerId);
		}

		/// <summary>
		/// Marks a non-boss wave by shrinking its icon to half and, when it has a SpriteRenderer,
		/// tinting it black; boss and out-of-range indices are ignored.
		/// </summary>
		public void DarkenMonsterIcon(int iWaveId) {
			if (iWaveId < 0 || iWaveId >= Stage.Current.MonsterWaves.Count-1) {
				return;
			}
			UICharacterIcon monster = MonsterIcons[iWaveId];
			monster.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			SpriteRenderer littleOrcSpriteRenderer = monster.gameObject.GetComponent<SpriteRenderer>();
			if (littleOrcSpriteRenderer != null) {
				littleOrcSpriteRenderer.color = Color.black;
			}
		}

		/// <summary>
		/// World position of wave icon i, or zero outside the list.
		/// </summary>
		public Vector3 GetMonsterPositionAt(int iIndex) {
			if (iIndex < 0 || iIndex >= MonsterIcons.Count) {
				return Vector3.zero;
			}
			return MonsterIcons[iIndex].transform.position;
		}

		/// <summary>
		/// Player-row position under wave i: the wave icon's coordinate along the bar, with the
		/// cross-bar coordinate (x in landscape, y in portrait) taken from AnchorPlayers.
		/// </summary>
		public Vector3 GetPlayerPositionAt(int iIndex) {
			Vector3 vPos = GetMonsterPositionAt(iIndex);
			DeviceOrientation orientation = FluidUICamera.GetFluidUICamera().currentOrientation;
			if (orientation == DeviceOrientation.LandscapeLeft || orientation == DeviceOrientation.LandscapeRight) {
				vPos.x = AnchorPlayers.transform.position.x;
			} else {
				vPos.y = AnchorPlayers.transform.position.y;
			}
			return vPos;
		}

		/// <summary>
		/// Returns positions in AnchorMonsters space for every index. The boss lives under
		/// AnchorBoss, so it is briefly reparented to AnchorMonsters to read its local position
		/// there and then put back; Unity's parent setter keeps world position, so the icon does
		/// not move on screen.
		/// </summary>
		public Vector3 GetMonsterLocalPositionAt(int iIndex) {
			if (iIndex < 0 || iIndex >= MonsterIcons.Count) {
				return Vector3.zero;
			}
			if (iIndex == MonsterIcons.Count - 1) { // Boss
				MonsterIcons[iIndex].transform.parent = AnchorMonsters.transform;
				Vector3 pos = MonsterIcons[iIndex].transform.localPosition;
				MonsterIcons[iIndex].transform.parent = AnchorBoss.transform;
				return pos;
			} else { // Monster
				return MonsterIcons[iIndex].transform.localPosition;
			}
		}

		/// <summary>
		/// Player moves use the same AnchorMonsters-space positions as the wave icons.
		/// </summary>
		public Vector3 GetPlayerLocalPositionAt(int iIndex) {
			return GetMonsterLocalPositionAt(iIndex);
		}

		/// <summary>
		/// Returns null when the player was not passed to Initialize; pPlayer must not be null.
		/// </summary>
		public PlayerWaveEntry GetPlayerEntry(NetworkPlayer pPlayer) {
			return PlayerWaveIcons.Find(p => p.Player.PlayerId == pPlayer.PlayerId);
		}

		/// <summary>
		/// First entry whose WaveIndex matches, or null.
		/// </summary>
		public PlayerWaveEntry GetPlayerEntryByWaveId(int iWaveId) {
			return PlayerWaveIcons.Find(p => p.WaveIndex == iWaveId);
		}

		/// <summary>
		/// Lays out centre points 0.16 viewport apart around the middle of the screen at height
		/// 0.5, with start points 2 viewport widths further left, off screen. Example: 4 players
		/// span 0.48, so centre x is 0.26, 0.42, 0.58, 0.74 and start x runs from -1.74 to -1.26.
		/// Each entry's FlyToHud path then arcs from its centre point through a point 350 up and
		/// 100 left of its bar target.
		/// </summary>
		public void StartPlayerFlyIn() {
			float fPlayerIntervalViewPortSpace = 0.16f; // Last Player Flew To 0.5f 
			int iCount = PlayerWaveIcons.Count;
			float fTotalViewPortLen = (iCount - 1) * fPlayerIntervalViewPortSpace;
			float fTotalViewPortStart = 0f - 0.5f * fTotalViewPortLen;
			Vector3 vCenterPos = Vector3.zero;
			DeviceOrientation orientation = FluidUICamera.GetFluidUICamera().currentOrientation;
			if (orientation == DeviceOrientation.LandscapeLeft || orientation == DeviceOrientation.LandscapeRight) {
				vCenterPos = vBarCenterPosLandscape;
			} else {
				vCenterPos = vBarCenterPosPortrait;
			}
			Vector3 vStartPosUIViewport, vCenterPosUIViewport;

			for (int i = 0; i < PlayerWaveIcons.Count; i++) {
				vStartPosUIViewport = new Vector3(-1.5f + fTotalViewPortStart + i * fPlayerIntervalViewPortSpace, 0.5f, 0.5f);
				vCenterPosUIViewport = new Vector3(0.5f + fTotalViewPortStart + i * fPlayerIntervalViewPortSpace, 0.5f, 0.5f);
				VectorPlayerFlyinStart[i] = Hud.Instance.camera2d.ViewportToWorldPoint(vStartPosUIViewport);
				VectorPlayerFlyinCenterPos[i] = Hud.Instance.camera2d.ViewportToWorldPoint(vCenterPosUIViewport);
				VectorPlayerFlyinStart[i].z = vCenterPos.z;
				VectorPlayerFlyinCenterPos[i].z = vCenterPos.z;

				Vector3 vFlyToHudTargetPos = GetPlayerPositionAt(PlayerWaveIcons[i].WaveIndex);
				Vector3 vMidAirDir = ((vFlyToHudTargetPos + Vector3.up * 350f) + Vector3.left * 100f);
				PlayerWaveIcons[i].FlyToHudSpline = new Spline.Path();
				PlayerWaveIcons[i].FlyToHudSpline.path = new Vector3[3]{
					VectorPlayerFlyinCenterPos[i], vMidAirDir, vFlyToHudTargetPos
				};
			}

			// Shows the player icons that Initialize hid; the intro timer starts from the zero
			// that TickPlayerFlyToHud leaves it at.
			HideAllPlayerIcons(false);
			Hud.Instance.darkField.gameObject.SetActive(true);
			CurrentState = State.PlayerFlyToCenter;
			AudioUtils.FireCustomEvent("LockBlockSpawn2");
		}

		/// <summary>
		/// Queues a move of the player from its current wave to waveId, along a path that dips 200
		/// units below the midpoint of the two positions. Ignored for players already at or bound
		/// for the boss. The player must be one passed to Initialize.
		/// </summary>
		public void StartProgressPlayer(NetworkPlayer player, int waveId) {
			if (IsPlayerInBoss(player)) { return; }
			PlayerWaveEntry pwe = GetPlayerEntry(player);
			PlayerMoveEntry pme = new PlayerMoveEntry();
			pme.PlayerEntry = pwe;
			pme.WaveIdFrom = pwe.WaveIndex;
			pme.WaveIdTo = waveId;
			Vector3 vStartPos = GetPlayerLocalPositionAt(pme.WaveIdFrom);
			Vector3 vEndPos = GetPlayerLocalPositionAt(pme.WaveIdTo);
			Vector3 vMid = 0.5f * (vStartPos + vEndPos) + 200f * Vector3.down;
			if (waveId == Stage.Current.MonsterWaves.Count - 1) {
				// Boss
				int iBossReachIndex = CountPlayerInBoss();
				recalculateFriendInBossIcons(iBossReachIndex + 1);
				vEndPos = PlayerPositionInBossAnchor[iBossReachIndex];

				pme.PlayerEntry.BossReachIndex = iBossReachIndex;
				// Landing slot 0 is kept for the local player. Others take their reach index when
				// the local player is already at the boss, since it then holds one of the lower
				// reach indices, or reach index + 1 while slot 0 is still free. Example: with the
				// local player not there, the first other arrival gets reach 0 and landing slot 1.
				if (IsCurrentPlayer(pme.PlayerEntry.Player)) {
					pme.PlayerEntry.BossLandingIndex = 0;
				} else {
					bool bCurrReachedBoss = IsPlayerInBoss(MultiplayerManager.Instance.CurrentPlayer);
					if (bCurrReachedBoss) {
						pme.PlayerEntry.BossLandingIndex = iBossReachIndex;
					} else {
						pme.PlayerEntry.BossLandingIndex = iBossReachIndex + 1;
					}
				}
			}
			pme.ProgressSpline = new Spline.Path();
			pme.ProgressSpline.path = new Vector3[3]{
				vStartPos, vMid, vEndPos
			};
			PlayerMovements.Add(pme);
		}

		/// <summary>
		/// Only landed players other than the local player fly at the boss; anyone not in
		/// PlayerInLanding is ignored.
		/// </summary>
		public void StartPlayerAttackBoss(NetworkPlayer player, StageMonster monster, int iDamage) {
			if (!IsPlayerInBoss(player)) { return; }
			if (IsCurrentPlayer(player)) { return; }
			PlayerWaveEntry pwe = PlayerInLanding.Find(p => p.Player.PlayerId.Equals(player.PlayerId));
			if (pwe != null) {
				StartCoroutine(FlyAttackBoss(pwe, monster, iDamage));
			}
		}

		/// <summary>
		/// Runs on one clock across three phases: from 0 to 0.5 s the icon rises 1250 units
		/// (leftward in landscape) and grows to three times the landing scale; from 0.5 to 0.75 s
		/// it dives to the monster with its up axis facing it; from 0.75 to 1 s it continues to a
		/// point 1250 units from the world origin along that direction. Each phase loop runs at
		/// least one frame.
		/// </summary>
		public IEnumerator FlyAttackBoss(PlayerWaveEntry bossPlayer, StageMonster monster, int damage) {
			Vector3 vStartPos = bossPlayer.PlayerIcon.transform.position;
			Vector3 vMidAir = vStartPos + Vector3.up * 1250f;
			Vector3 vEnemyPos = monster.CachedTransform.position;
			Vector3 vEnemyDir = (vEnemyPos - vMidAir).normalized;
			Vector3 vEndPos = vEnemyDir * 1250f;
			// Relies on VectorPlayerLandingScale, which is set when the boss jump completes; only
			// landed players reach this coroutine through StartPlayerAttackBoss.
			Vector3 vStartScale = VectorPlayerLandingScale;
			Vector3 vMidAirScale = new Vector3(vStartScale.x * 3f, vStartScale.y * 3f, 1f);
			vStartPos.z = UIDepthDefinition.MonsterShakeHighPriority;
			vMidAir.z = UIDepthDefinition.MonsterShakeHighPriority;
			vEndPos.z = UIDepthDefinition.MonsterShakeHighPriority;
			DeviceOrientation orientation = FluidUICamera.GetFluidUICamera().currentOrientation;
			if (orientation == DeviceOrientation.LandscapeLeft || orientation == DeviceOrientation.LandscapeRight) {
				vMidAir = vStartPos + Vector3.left * 1250f;
				vEnemyDir = (vEnemyPos - vMidAir).normalized;
				vEndPos = vEnemyDir * 1250f;
			}
			float fTime = 0f;
			float fTimeToMidAir = 0.5f;
			float fTimeToEnemy = 0.75f;
			float fTimeToEndPos = 1f;
			do {
				bossPlayer.PlayerIcon.transform.position = Math.Utils.Lerp(vStartPos, vMidAir, fTime / fTimeToMidAir);
				bossPlayer.PlayerIcon.transform.localScale = Math.Utils.Lerp(vStartScale, vMidAirScale, fTime / fTimeToMidAir);
				fTime += Time.deltaTime;
				yield return new WaitForEndOfFrame();
			} while (fTime < fTimeToMidAir);
			do {
				bossPlayer.PlayerIcon.transform.rotation = Quaternion.LookRotation(forward: Vector3.forward, upwards: vEnemyDir);
				bossPlayer.PlayerIcon.transform.position = Math.Utils.Lerp(vMidAir, vEnemyPos, (fTime - fTimeToMidAir) / (fTimeToEnemy - fTimeToMidAir));
				fTime += Time.deltaTime;
				yield return new WaitForEndOfFrame();
			} while (fTime < fTimeToEnemy);
			// At the end of the dive the impact is reported through OnMissedAttack with
			// tap-critical metadata at the monster's position.
			DamageMetadata meta = new DamageMetadata();
			meta.AttackGroup = new Group();
			meta.AllClearDamage = false;
			meta.Source = DamageSource.TAP_CRITICAL;
			meta.EnableDamageLabel = true;
			meta.HitPosition = vEnemyPos;
			monster.OnMissedAttack(null, 0f, vEnemyPos, meta);
			// Damage of 20 or less shows no number; TakeDamageEnabled is forced on only around
			// DisplayDamage and then restored.
			if (!IsCurrentPlayer(bossPlayer.Player) && damage > 20) {
				bool bEnabled = monster.TakeDamageEnabled;
				monster.TakeDamageEnabled = true;
				monster.DisplayDamage(damage, true, 2f, 0, meta);
				monster.TakeDamageEnabled = bEnabled;
			}
			do {
				bossPlayer.PlayerIcon.transform.rotation = Quaternion.LookRotation(forward: Vector3.forward, upwards: vEnemyDir);
				bossPlayer.PlayerIcon.transform.position = Math.Utils.Lerp(vEnemyPos, vEndPos, (fTime - fTimeToEnemy) / (fTimeToEndPos - fTimeToEnemy));
				fTime += Time.deltaTime;
				yield return new WaitForEndOfFrame();
			} while (fTime < fTimeToEndPos);
			// Returns the icon upright to its landing slot at landing scale.
			bossPlayer.PlayerIcon.transform.rotation = Quaternion.LookRotation(forward: Vector3.forward, upwards: Vector3.up);
			bossPlayer.PlayerIcon.transform.position = VectorPlayerLanding[bossPlayer.BossLandingIndex];
			bossPlayer.PlayerIcon.transform.localScale = vStartScale;
			yield return null;
		}

		/// <summary>
		/// Must be called once per frame with that frame's delta, or nothing animates; each state's
		/// handler advances its own timer and picks the next state.
		/// </summary>
		public void Tick(float dt) {
			switch (CurrentState) {
			case State.Idle: TickIdle(dt); break;
			case State.ProgressFriend: TickProgressFriend(dt); break;
			case State.MoveBarToCenter: TickMoveBarToCenter(dt); break;
			case State.MoveBarToHud: TickMoveBarToHud(dt); break;
			case State.JumpPlayersInBoss: TickJumpPlayersInBoss(dt); break;

			case State.PlayerFlyToCenter: TickPlayerFlyToCenter(dt); break;
			case State.PlayerFlyToHud: TickPlayerFlyToHud(dt); break;
			}
		}

		/// <summary>
		/// Starts the next queued move: timers are reset, the HUD is darkened and the bar heads to
		/// centre whether or not the mover is the local player. A move that is already current goes
		/// straight to ProgressFriend.
		/// </summary>
		void TickIdle(float dt) {
			if (CurrentMovement == null) {
				if (PlayerMovements.Count > 0) {
					fTickProgressFriendBoss = 0f;
					fTickProgressFriendMinion = 0f;
					CurrentMovement = PlayerMovements[0];
					PlayerMovements.RemoveAt(0);
					fTickMoveBarToCenter = 0f;
					AudioUtils.FireCustomEvent("MPEnemySpawn00");
					if (!IsCurrentPlayer(CurrentMovement.PlayerEntry.Player)) {
						Hud.Instance.MultiplayerDarkFieldHighPriority(true, Hud.DarkFieldColor);
						fTickMoveBarToCenter = 0f;
						CurrentState = State.MoveBarToCenter;
					} else {
						Hud.Instance.MultiplayerDarkFieldHighPriority(true, Hud.DarkFieldColor);
						CurrentState = State.MoveBarToCenter;
					}
				}
			} else {
				CurrentState = State.ProgressFriend;
			}
		}

		/// <summary>
		/// Boss moves also shrink the icon and join the boss list; other moves only slide.
		/// </summary>
		void TickProgressFriend(float dt) {
			if (CurrentMovement == null) {
				CurrentState = State.Idle;
				return;
			}
			// This Movement is Boss
			if (CurrentMovement.WaveIdTo == Stage.Current.MonsterWaves.Count - 1) {
				TickProgressFriendBoss(dt);
			} else {
				TickProgressFriendMinion(dt);
			}
		}

		/// <summary>
		/// The sound plays on the first tick because the timer is reset to exactly zero before this
		/// state. After 0.5 s the move is committed by writing WaveIdTo into the entry, then the
		/// bar returns.
		/// </summary>
		void TickProgressFriendMinion(float dt) {
			if (fTickProgressFriendMinion == 0f) {
				AudioUtils.FireCustomEvent("GachaStart01");
			}
			fTickProgressFriendMinion += dt;
			float fT = fTickProgressFriendMinion / fTickProgressFriendMinionTotal;
			CurrentMovement.PlayerEntry.PlayerIcon.transform.localPosition = Spline.Interp(CurrentMovement.ProgressSpline, fT, EasingType.Linear, true, true);
			if (fT >= 1f) {
				CurrentMovement.PlayerEntry.WaveIndex = CurrentMovement.WaveIdTo;
				CurrentState = State.MoveBarToHud;
			}
		}

		/// <summary>
		/// Like the minion move, but it also shrinks the icon from 1 to 0.45 for its slot beside
		/// the boss and adds the entry to PlayerInBossWave so a later jump can carry it to its
		/// landing slot. Every outcome goes to MoveBarToHud.
		/// </summary>
		void TickProgressFriendBoss(float dt) {
			if (fTickProgressFriendBoss == 0f) {
				AudioUtils.FireCustomEvent("GachaStart01");
			}
			fTickProgressFriendBoss += dt;
			float fT = fTickProgressFriendBoss / fTickProgressFriendBossTotal;
			CurrentMovement.PlayerEntry.PlayerIcon.transform.localPosition = Spline.Interp(CurrentMovement.ProgressSpline, fT, EasingType.Linear, true, true);
			CurrentMovement.PlayerEntry.PlayerIcon.transform.localScale = Math.Utils.Lerp(Vector3.one, vScaleInBossAnchor, fT, false);
			if (fT >= 1f) {
				CurrentMovement.PlayerEntry.WaveIndex = CurrentMovement.WaveIdTo;
				PlayerInBossWave.Add(CurrentMovement.PlayerEntry);
				if (IsPlayerInBoss(MultiplayerManager.Instance.CurrentPlayer)) {
					if (IsCurrentPlayer(CurrentMovement.PlayerEntry.Player)) { // Current Player reach boss
						fTickMoveBarToHud = 0f;
						CurrentState = State.MoveBarToHud;
					} else { // Other player reach boss when current player is in boss
						fTickMoveBarToHud = 0f;
						CurrentState = State.MoveBarToHud;
					}
				} else {
					if (IsCurrentPlayer(CurrentMovement.PlayerEntry.Player)) {
						CurrentState = State.MoveBarToHud;
					} else { // Other player reach boss when current player is not boss
						CurrentState = State.MoveBarToHud;
					}
				}
			}
		}

		/// <summary>
		/// The path from the HUD container through a point 350 below the centre to the centre is
		/// rebuilt every tick, so orientation changes are followed. Scale x and y pass through 2.25
		/// on the way to 1.5. Progress is elapsed time over 0.5 s, but the state ends only at 2,
		/// after 1 s, when the move timers are reset.
		/// </summary>
		void TickMoveBarToCenter(float dt) {
			fTickMoveBarToCenter += dt;
			float fT = fTickMoveBarToCenter / fTickMoveBarToCenterTotal;
			Vector3 vCenterPos = Vector3.zero;
			DeviceOrientation orientation = FluidUICamera.GetFluidUICamera().currentOrientation;
			if (orientation == DeviceOrientation.LandscapeLeft || orientation == DeviceOrientation.LandscapeRight) {
				vCenterPos = vBarCenterPosLandscape;
			} else {
				vCenterPos = vBarCenterPosPortrait;
			}
			Vector3 vBarHudPos = this.transform.parent.position;
			Vector3 vBarCenterPos = vCenterPos;
			Vector3 vBarMidPos = vBarCenterPos + Vector3.down * 350f;
			BarToCenterPosSpline.path = new Vector3[3]{
				vBarHudPos, vBarMidPos, vBarCenterPos
			};
			BarToCenterScaleSpline.path = new Vector3[3]{
				Vector3.one, vBarCenterScale * 1.5f, vBarCenterScale
			};
			base.gameObject.transform.position = Spline.Interp(BarToCenterPosSpline, fT, EasingType.Linear, true, true);
			base.gameObject.transform.localScale = Spline.Interp(BarToCenterScaleSpline, fT, EasingType.Linear, true, true);
			if (fT >= 2f) {
				fTickMoveBarToHud = 0f;
				fTickProgressFriendBoss = 0f;
				fTickProgressFriendMinion = 0f;
				CurrentState = State.ProgressFriend;
			}
		}

		/// <summary>
		/// Progress is negative for the first 1 s of delay and reaches 1 after 1.5 s, lerping from
		/// the centre point back to the container, where the bar is then snapped. If this move
		/// reached the boss and the local player is at the boss, every icon waiting there jumps to
		/// the landing slots; otherwise the dark field is cleared and the move ends. Players
		/// reaching the boss before the local player therefore wait beside it on the bar.
		/// </summary>
		void TickMoveBarToHud(float dt) {
			fTickMoveBarToHud += dt;
			float fT = (fTickMoveBarToHud - fTickMoveBarToHudDelay) / fTickMoveBarToHudTotal;
			Vector3 vCenterPos = Vector3.zero;
			DeviceOrientation orientation = FluidUICamera.GetFluidUICamera().currentOrientation;
			if (orientation == DeviceOrientation.LandscapeLeft || orientation == DeviceOrientation.LandscapeRight) {
				vCenterPos = vBarCenterPosLandscape;
			} else {
				vCenterPos = vBarCenterPosPortrait;
			}
			base.gameObject.transform.position = Math.Utils.Lerp(vCenterPos, this.transform.parent.position, fT);
			base.gameObject.transform.localScale = Math.Utils.Lerp(vBarCenterScale, Vector3.one, fT);
			if (fT >= 1f) {
				fTickProgressFriendMinion = 0f;
				base.gameObject.transform.localPosition = Vector3.zero;
				base.gameObject.transform.localScale = Vector3.one;
				if (CurrentMovement.WaveIdTo == Stage.Current.MonsterWaves.Count - 1 &&
					IsPlayerInBoss(MultiplayerManager.Instance.CurrentPlayer))
				{
					fTickJumpPlayersInBoss = 0f;
					recordJumpToLandingStartPoint();
					CurrentState = State.JumpPlayersInBoss;
				} else {
					Hud.Instance.MultiplayerDarkFieldHighPriority(false, Hud.DarkFieldColor);
					CurrentMovement = null;
					CurrentState = State.Idle;
				}
			}
		}

		/// <summary>
		/// Over 0.5 s each waiting icon moves from its snapshot to its landing slot and grows from
		/// 0.45 to 1.5. The slot's cross coordinate is replaced by the landing container's current
		/// one, and icons are reparented to that container on every tick.
		/// </summary>
		void TickJumpPlayersInBoss(float dt) {
			fTickJumpPlayersInBoss += dt;
			float fT = fTickJumpPlayersInBoss / fTickJumpPlayersInBossTotal;
			Vector3 vBossPos, vLandPos;
			DeviceOrientation orientation = FluidUICamera.GetFluidUICamera().currentOrientation;
			for (int i = 0; i < PlayerInBossWave.Count; i++) {
				vBossPos = PlayerInBossWave[i].VecAnchorInBoss;
				vLandPos = VectorPlayerLanding[PlayerInBossWave[i].BossLandingIndex];
				if (orientation == DeviceOrientation.LandscapeLeft || orientation == DeviceOrientation.LandscapeRight) {
					PlayerInBossWave[i].PlayerIcon.transform.parent = Hud.Instance.MultiplayerCharLanding_Landscape;
					vLandPos.x = Hud.Instance.MultiplayerCharLanding_Landscape.position.x;
				} else {
					PlayerInBossWave[i].PlayerIcon.transform.parent = Hud.Instance.MultiplayerCharLanding_Portrait;
					vLandPos.y = Hud.Instance.MultiplayerCharLanding_Portrait.position.y;
				}
				PlayerInBossWave[i].PlayerIcon.transform.position = Math.Utils.Lerp(vBossPos, vLandPos, fT);
				PlayerInBossWave[i].PlayerIcon.transform.localScale = Math.Utils.Lerp(vScaleInBossAnchor, vScaleInLandingAnchor, fT);
			}
			// The waiting icons become landed. The local player's icon is hidden, and its label is
			// renamed, shrunk to size 36, moved out of the icon to 20 units below the lunchbox
			// front at 25 lower z than its new parent, and left inactive. Other players keep their
			// icon and show their name label, also moved out of the icon, so it stays at the slot
			// when the icon later flies at the boss.
			if (fT >= 1f) {
				PlayerInLanding.AddRange(PlayerInBossWave);
				PlayerInBossWave.Clear();
				VectorPlayerLandingScale = vScaleInLandingAnchor;
				for (int i = 0; i < PlayerInLanding.Count; i++) {
					PlayerWaveEntry pwe = PlayerInLanding[i];
					if (IsCurrentPlayer(pwe.Player)) {
						pwe.PlayerIcon.gameObject.SetActive(false);
						string name = pwe.Player.GetPlayerNameByIndex(false);
						pwe.PlayerIcon.youText.gameObject.SetActive(false);
						pwe.PlayerIcon.youText.SetText(name);
						pwe.PlayerIcon.youText.transform.parent = pwe.PlayerIcon.transform.parent;
						pwe.PlayerIcon.youText.SetCharacterSize(36f);
						Vector3 anchor = Hud.Instance.myBlockGroup.lunchboxFront.transform.position;
						anchor.y -= 20f;
						anchor.z = pwe.PlayerIcon.youText.transform.parent.position.z - 25f;
						pwe.PlayerIcon.youText.transform.position = anchor;
					} else {
						string name = pwe.Player.GetPlayerNameByIndex(false);
						pwe.PlayerIcon.youText.gameObject.SetActive(true);
						pwe.PlayerIcon.youText.SetText(name);
						pwe.PlayerIcon.youText.transform.parent = pwe.PlayerIcon.transform.parent;
					}
				}
				Hud.Instance.MultiplayerDarkFieldHighPriority(false, Hud.DarkFieldColor);
				CurrentMovement = null;
				CurrentState = State.Idle;
			}
		}

		/// <summary>
		/// Slot i goes to the entry whose WaveIndex is i; entries with no matching index are not
		/// moved. Easing comes from BoardVfx's hitReflexCurve. Progress is elapsed time over 2 s,
		/// but the state ends at 1.5, after 3 s.
		/// </summary>
		void TickPlayerFlyToCenter(float dt) {
			fTickPlayerFlyToCenter += dt;
			float fT = fTickPlayerFlyToCenter / fTickPlayerFlyToCenterTotal;
			for (int i = 0; i < PlayerWaveIcons.Count; i++) {
				PlayerWaveEntry pwe = GetPlayerEntryByWaveId(i);
				if (pwe != null) {
					float fTCurve = BoardVfx.Instance.hitReflexCurve.Evaluate(fT);
					pwe.PlayerIcon.transform.position = Math.Utils.Lerp(VectorPlayerFlyinStart[i], VectorPlayerFlyinCenterPos[i], fTCurve);
				}
			}
			if (fT >= 1.5f) {
				fTickPlayerFlyToHud = 0f;
				CurrentState = State.PlayerFlyToHud;
				AudioUtils.FireCustomEvent("EnemyComing");
			}
		}

		/// <summary>
		/// After 0.5 s along each entry's FlyToHud path both intro timers are reset, so the intro
		/// can run again, and the bar goes idle.
		/// </summary>
		void TickPlayerFlyToHud(float dt) {
			fTickPlayerFlyToHud += dt;
			float fT = fTickPlayerFlyToHud / fTickPlayerFlyToHudTotal;
			for (int i = 0; i < PlayerWaveIcons.Count; i++) {
				PlayerWaveEntry pwe = GetPlayerEntryByWaveId(i);
				if (pwe != null) {
					pwe.PlayerIcon.transform.position = Spline.Interp(pwe.FlyToHudSpline, fT, EasingType.Linear, true, true);
				}
			}
			if (fT >= 1f) {
				fTickPlayerFlyToCenter = 0f;
				fTickPlayerFlyToHud = 0f;
				CurrentState = State.Idle;
			}
		}

		/// <summary>
		/// Idle, ProgressFriend, the two bar moves and JumpPlayersInBoss form the queued-move
		/// cycle; the two Player states form the intro.
		/// </summary>
		public enum State {
			Idle, ProgressFriend, MoveBarToCenter, MoveBarToHud, JumpPlayersInBoss,
			PlayerFlyToCenter, PlayerFlyToHud
		}

		/// <summary>
		/// Per-player track state: WaveIndex is the wave the icon sits under, BossReachIndex the
		/// arrival order at the boss and its slot in PlayerPositionInBossAnchor, BossLandingIndex
		/// the slot in VectorPlayerLanding, VecAnchorInBoss the jump's start, and FlyToHudSpline
		/// the intro's last leg.
		/// </summary>
		public class PlayerWaveEntry {
			public NetworkPlayer Player;
			public int WaveIndex;
			public UICharacterIcon PlayerIcon;
			public int BossReachIndex;
			public int BossLandingIndex;
			public Vector3 VecAnchorInBoss;
			public Spline.Path FlyToHudSpline;
		}

		/// <summary>
		/// One queued advance; ProgressSpline is applied as the icon's local position, from
		/// WaveIdFrom to WaveIdTo.
		/// </summary>
		public class PlayerMoveEntry {
			public PlayerWaveEntry PlayerEntry;
			public int WaveIdFrom;
			public int WaveIdTo;
			public Spline.Path ProgressSpline;
		}

	}
}

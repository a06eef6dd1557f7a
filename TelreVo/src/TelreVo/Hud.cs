/*
 * Drives the stage HUD from Stage.Current. Initialize resets cached display values, sets up child
 * widgets, subscribes to the skill bar's charge event, fills the wave line-up, places the
 * incoming-column hints and fills the labels. Tick runs every frame: it rewrites labels only when
 * stage values change, advances child widgets, rebuilds the board outline when requested, fades
 * the screen flash and counts down the finger hint. Shutdown undoes the subscription, clears the
 * outline and releases tracked pooled texts, and it does nothing unless Initialize ran first.
 */
using System.Collections.Generic;
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
	/// <summary>
	/// The stage HUD: score, coins and block count, the elixir timer, skill and fever bars, wave
	/// line-up, dark field, screen flash and the short feedback texts of the board. Set up in the
	/// stage scene; Initialize binds it to Stage.Current and Tick keeps it in step.
	/// </summary>
	public class Hud : MonoBehaviour
	{
		/// <summary>
		/// 60% opaque black, applied to the dark field by Initialize. The Deep variant is 85%
		/// opaque.
		/// </summary>
		public static readonly Color DarkFieldColor = new Color(0f, 0f, 0f, 0.6f);
		public static readonly Color DarkFieldColorDeep = new Color(0f, 0f, 0f, 0.85f);

		/// <summary>
		/// Seconds a non-looping finger hint stays up before Tick releases it.
		/// </summary>
		const float FingerHintDuration = 3f;

		public Camera camera2d;
		public Transform topAnchor;
		public Transform leftAnchor;
		public Transform rightAnchor;
		public GameObject bgCenterTop;
		public GameObject bgCenterBot;
		public GameObject blocksAnchor;
		public Animation boardAnchorAnimator;
		public Animation boardAnchor2Animator;
		public GameObject StageBackground;

		public ex3DSprite darkField;
		public SpriteRenderer screenFlash;
		public HudStageTimer stageTimer;
		public HudSkillBar skillBar;
		public HudFeverBar feverBar;
		public HealthBar healthBar;
		public DragCountHint dragHint;
		public UIWaveLineUp waveLineUp;
		public UIWaveLineUp secretWaveLineUp;
		/// <summary>Indexed by UIWaveLineUp.Anchors.</summary>
		public Transform[] waveLineUpAnchors;
		public UIEnemyWaveLabel enemyWaveLabel;
		public UIHudMyBlock myBlockGroup;
		public UIStarStickGroup starstickGroup;
		public HudScoreProgress scoreProgress;
		public VictoryJumpAnimation victoryJumpAnimation;
		public UIGenericTextFlasher textFlasher;
		public UISecretStageFlasher secretStageFlasher;
		public UIGraphicNumber scoreLabel;
		public UIGraphicNumber coinsLabel;
		public UIGraphicNumber currentBlockCount;
		public SimpleTextAnimator ComboFeedbackShared;
		public SimpleTextAnimator scoreEXPBonus;
		public UITextIcon skillHintText;
		public ParticleSystem skillHintVfx;
		public ex3DSprite iconTreasureBox;
		public UIMultiStateIcon iconAllClear;
		public Animation TimesUp;
		public Animation KOBackground;
		public Animation goldSoda;
		public GameObject stageClearSplash;
		public GameObject starStreamEffect;
		public GameObject btnSettings;
		public GameObject btnSettingsBonusAnchor;
		public GameObject btnFriendRequestHelp;
		public GameObject countdown;
		public GameObject characterMainIcon;
		public GameObject characterSubIcon;
		public UIButton FullScreenTapHandler;
		public Transform FullScreenTapFinger;
		public GameObject fingerHint;
		public GameObject helpBubble;
		public GameObject monsterBubble;
		public GameObject rescueThanksBubble;
		public GameObject floatingText;
		public GameObject hitText;
		public GameObject weakHitText;
		public GameObject LuckySprite;
		public Transform CandyBag;
		public GameObject starAppearVFX;
		public GameObject starGetVFX;
		public GameObject starWaitVFX;
		public AnimationCurve genericScaleAppear = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.3f, 1f));
		/// <summary>
		/// One hint per board column, indexed by column q.
		/// </summary>
		public GameObject[] incomingHintSlots = new GameObject[HexUtils.Columns];
		public UIMultiplayerRocket MultiplayerRocketItem;
		public GameObject MultiplayerWaveProgressBar_Portrait;
		public GameObject MultiplayerWaveProgressBar_Landscape;
		public Transform MultiplayerCharLanding_Portrait;
		public Transform MultiplayerCharLanding_Landscape;
		public GameObject multiplayerWaitRescue;
		public GameObject multiplayerContinue;

		/// <summary>
		/// Created by Initialize when no instance exists yet, and kept across later Initialize
		/// calls.
		/// </summary>
		public BlocksOutline boardOutline;
		public WaveSequencer WaveSequencer { get; set; }
		public bool RequestBoardOutlineRefresh { get; set; }
		public int RescueHelpButtonLevel { get; set; }
		public bool IsInitialized { get; private set; }

		public static Hud Instance { get; private set; }

		/// <summary>
		/// Grows by dt every Tick and feeds GetCommonSine.
		/// </summary>
		float commonSineTime;
		float screenFlashTimer;
		float screenFlashDuration;
		Color screenFlashColor;
		float fingerHintTimer;
		/// <summary>
		/// A value of -1 makes the first UpdateLabels write every label, unless the stage value
		/// itself is -1.
		/// </summary>
		int shownScore = -1;
		int shownCoins = -1;
		int shownBlockCount = -1;
		/// <summary>
		/// The colour saved before high priority is captured only when priority is switched on from
		/// off.
		/// </summary>
		bool darkFieldHighPriority;
		Color darkFieldColorBefore;
		UIWaveLineUp activeWaveLineUp;
		/// <summary>
		/// Grows by one for each tracked text spawned, and is emptied only by Shutdown, which
		/// releases the entries back to ObjectPool.
		/// </summary>
		List<GameObject> spawnedTexts = new List<GameObject>();

		void Awake()
		{
			Instance = this;
			activeWaveLineUp = waveLineUp;
		}

		void OnDestroy()
		{
			if (Instance == this)
				Instance = null;
		}

		public void Initialize()
		{
			Stage stage = Stage.Current;
			// An existing outline is reused and only cleared and hidden.
			boardOutline = boardOutline ?? new BlocksOutline();
			boardOutline.Clear();
			boardOutline.Enable(false);
			// The outline is drawn on the next Tick, not here.
			RequestBoardOutlineRefresh = true;
			shownScore = shownCoins = shownBlockCount = -1;
			screenFlashTimer = 0f;
			fingerHintTimer = 0f;
			darkFieldHighPriority = false;
			RescueHelpButtonLevel = 0;

			if (darkField != null)
			{
				darkField.color = DarkFieldColor;
				darkField.gameObject.SetActive(false);
			}
			if (screenFlash != null)
				screenFlash.gameObject.SetActive(false);
			if (stageTimer != null)
				stageTimer.Initialize();
			if (feverBar != null)
				feverBar.Initialize();
			if (scoreProgress != null)
				scoreProgress.Init();
			if (myBlockGroup != null && stage != null)
				myBlockGroup.Initialize();
			if (dragHint != null && stage != null)
				dragHint.Initialize(stage.Logic);
			if (skillBar != null && stage != null && stage.SkillBar != null)
			{
				skillBar.Initialize(stage.SkillBar.Skill);
				// Each Initialize adds another subscription. Calling it twice without Shutdown
				// makes OnSkillCharged run twice per charge.
				stage.SkillBar.SkillChargedEvent += OnSkillCharged;
			}
			activeWaveLineUp = waveLineUp;
			if (activeWaveLineUp != null && stage != null && stage.MonsterWaves != null)
				activeWaveLineUp.Populate(stage.MonsterWaves);
			if (TimesUp != null)
				TimesUp.gameObject.SetActive(false);
			if (stageClearSplash != null)
				stageClearSplash.SetActive(false);
			RegisterIncomingColumns();
			SetEnablePendingSlots(false);
			IsInitialized = true;
			// This runs after IsInitialized is set, so the labels show the stage values at once
			// instead of waiting for the first Tick.
			UpdateLabels();
		}

		public void Shutdown()
		{
			// Without a prior Initialize there is nothing to undo.
			if (!IsInitialized)
				return;
			Stage stage = Stage.Current;
			if (feverBar != null)
				feverBar.Shutdown();
			if (dragHint != null && stage != null)
				dragHint.Shutdown(stage.Logic);
			if (skillBar != null)
				skillBar.Shutdown();
			// This unsubscribes from whichever stage is current now, so Shutdown must run while
			// the stage that Initialize saw is still Stage.Current.
			if (stage != null && stage.SkillBar != null)
				stage.SkillBar.SkillChargedEvent -= OnSkillCharged;
			if (boardOutline != null)
			{
				boardOutline.Clear();
				boardOutline.Enable(false);
			}
			for (int i = 0; i < spawnedTexts.Count; ++i)
			{
				// Assumes ObjectPool.Instance still exists when any tracked text is non-null.
				if (spawnedTexts[i] != null)
					ObjectPool.Instance.ReleaseObject(spawnedTexts[i]);
			}
			spawnedTexts.Clear();
			WaveSequencer = null;
			IsInitialized = false;
		}

		/// <summary>The stage skill's charge moved: the rank buttons follow it, their bars starting from rest.</summary>
		void OnSkillCharged(Vector3 position)
		{
			// The position is ignored, and the skill bar is always told 1f with true.
			skillBar.OnSkillChanged(1f, true);
		}

		public void Tick(float dt)
		{
			commonSineTime += dt;
			UpdateLabels();
			if (stageTimer != null)
				stageTimer.Tick(dt);
			if (dragHint != null)
				dragHint.Tick(dt);
			if (scoreProgress != null)
				scoreProgress.Tick(dt);
			if (myBlockGroup != null)
				myBlockGroup.Tick(dt);

			// The flag is cleared inside RefreshBoardOutline, so each request rebuilds the outline
			// once.
			if (RequestBoardOutlineRefresh)
				RefreshBoardOutline();

			if (screenFlashTimer > 0f)
			{
				screenFlashTimer = Mathf.Max(0f, screenFlashTimer - dt);
				if (screenFlash != null)
				{
					Color c = screenFlashColor;
					// Alpha falls linearly to zero. For example, a flash alpha of 0.8 with
					// duration 0.5 and 0.25 s left gives 0.4. The flash object is hidden on the
					// frame the timer reaches 0.
					c.a *= screenFlashDuration > 0f ? screenFlashTimer / screenFlashDuration : 0f;
					screenFlash.color = c;
					screenFlash.gameObject.SetActive(screenFlashTimer > 0f);
				}
			}

			// A timer of 0 means the hint loops, so it never auto-releases and stays until
			// ReleaseFingerHint is called.
			if (fingerHintTimer > 0f)
			{
				fingerHintTimer -= dt;
				if (fingerHintTimer <= 0f)
					ReleaseFingerHint();
			}
		}

		void UpdateLabels()
		{
			Stage stage = Stage.Current;
			if (stage == null)
				return;
			// Each label is written only when its stage value differs from the one last shown.
			if (shownScore != stage.Score)
			{
				shownScore = stage.Score;
				if (scoreLabel != null)
					scoreLabel.SetNumber(shownScore);
				if (scoreProgress != null)
					scoreProgress.SetScore(shownScore);
			}
			if (shownCoins != stage.Coins)
			{
				shownCoins = stage.Coins;
				if (coinsLabel != null)
					coinsLabel.SetNumber(shownCoins);
			}
			if (shownBlockCount != stage.CurrentBlocksCleared)
			{
				shownBlockCount = stage.CurrentBlocksCleared;
				if (currentBlockCount != null)
					currentBlockCount.SetNumber(shownBlockCount);
			}
		}

		/// <summary>Outlines the slots of the current board that take part in play.</summary>
		void RefreshBoardOutline()
		{
			RequestBoardOutlineRefresh = false;
			Stage stage = Stage.Current;
			if (stage == null || stage.Board == null || stage.Board.activeSlots == null)
				return;
			// Clear, then SetPoints, then Draw, using the current active slots in white.
			boardOutline.Clear();
			boardOutline.SetPoints(stage.Board.activeSlots, Color.white);
			boardOutline.Draw();
		}

		public void OnStageDone()
		{
			if (fingerHint != null)
				fingerHint.SetActive(false);
			if (dragHint != null)
				dragHint.ClearAllHints();
			EnablePauseButton(false);
		}

		public void EnablePauseButton(bool enable)
		{
			if (btnSettings != null)
				btnSettings.SetActive(enable);
		}

		public GameObject GetBlocksAnchor()
		{
			if (blocksAnchor != null)
				return blocksAnchor;
			// Falls back to BoardConfig's anchor when this HUD has none assigned.
			return BoardConfig.Instance.blocksAnchor.gameObject;
		}

		/// <summary>The animator of the board that is playing now (the second one on a secret stage).</summary>
		public Animation GetBoardAnimator()
		{
			Stage stage = Stage.Current;
			bool second = stage != null && stage.Rules != null && stage.Rules.IsSecretStage();
			// The second animator is used only on a secret stage and only when it is assigned.
			return second && boardAnchor2Animator != null ? boardAnchor2Animator : boardAnchorAnimator;
		}

		/// <summary>A sine shared by everything that bobs on the HUD, so they bob together.</summary>
		public float GetCommonSine()
		{
			// The period is one second. For example, at a commonSineTime of 0.25 this returns
			// sin(π/2) = 1.
			return Mathf.Sin(commonSineTime * Mathf.PI * 2f);
		}

		public UIWaveLineUp GetWaveLineUp()
		{
			return activeWaveLineUp;
		}

		/// <summary>The HUD point that the wave line-up lays its icons out from (Root), brings them in from (Entry), parks the rest at (Home).</summary>
		public Transform GetWaveLineUpAnchor(UIWaveLineUp.Anchors anchor)
		{
			int index = (int)anchor;
			// Falls back in order to the assigned anchor, then the active line-up's transform,
			// then this HUD's own transform.
			if (waveLineUpAnchors != null && index < waveLineUpAnchors.Length && waveLineUpAnchors[index] != null)
				return waveLineUpAnchors[index];
			return activeWaveLineUp != null ? activeWaveLineUp.transform : transform;
		}

		/// <summary>Shows the line-up of the given stage's waves (the secret stage has its own).</summary>
		public void SwapWaveLineUp(Stage stage)
		{
			// A secret stage uses the secret line-up only when one is assigned, otherwise the
			// normal one.
			UIWaveLineUp next = stage.Rules != null && stage.Rules.IsSecretStage() && secretWaveLineUp != null ? secretWaveLineUp : waveLineUp;
			// If the line-up is already showing, it is not repopulated.
			if (next == activeWaveLineUp)
				return;
			if (activeWaveLineUp != null)
				activeWaveLineUp.gameObject.SetActive(false);
			activeWaveLineUp = next;
			activeWaveLineUp.gameObject.SetActive(true);
			if (stage.MonsterWaves != null)
				activeWaveLineUp.Populate(stage.MonsterWaves);
		}

		public void HighlightLastTouchBlock()
		{
			Stage stage = Stage.Current;
			if (stage == null || stage.Board == null || dragHint == null)
				return;
			Block block = stage.Board.lastTouchBlock;
			if (block != null && !block.IsDestroyed)
				dragHint.AssignBlock(block);
		}

		public void SetEnablePendingSlots(bool enable)
		{
			for (int i = 0; i < incomingHintSlots.Length; ++i)
			{
				// A hint is shown only when enabled and its column is valid.
				if (incomingHintSlots[i] != null)
					incomingHintSlots[i].SetActive(enable && IsColumnValid(i));
			}
		}

		/// <summary>Places the incoming-block hints above the top slot of each column of the board.</summary>
		public void RegisterIncomingColumns()
		{
			for (int q = 0; q < incomingHintSlots.Length && q < HexUtils.Columns; ++q)
			{
				if (incomingHintSlots[q] == null)
					continue;
				// The row passed is the column's row count, one past the last row index.
				Vector3 p = HexUtils.HexToWorld(q, HexUtils.NumRows(q));
				p.z = UIDepthDefinition.CountHint;
				incomingHintSlots[q].transform.position = p;
			}
		}

		bool IsColumnValid(int q)
		{
			Stage stage = Stage.Current;
			// Without board column data every column counts as valid. A column index past the end
			// of ValidColumns counts as invalid.
			if (stage == null || stage.Board == null || stage.Board.ValidColumns == null)
				return true;
			return q < stage.Board.ValidColumns.Length && stage.Board.ValidColumns[q];
		}

		public void ScreenFlash(Color color, float duration)
		{
			screenFlashColor = color;
			// With duration 0 the timer never runs, so Tick neither fades nor hides the flash.
			screenFlashDuration = screenFlashTimer = duration;
			if (screenFlash != null)
			{
				screenFlash.color = color;
				screenFlash.gameObject.SetActive(true);
			}
		}

		public void FlashText(string text, float duration)
		{
			if (textFlasher != null)
				textFlasher.Play(text);
		}

		public void FlashSecretStage(bool hasTreasure)
		{
			if (secretStageFlasher != null)
				secretStageFlasher.Play(hasTreasure);
		}

		public void ShatterElixirBottle()
		{
			if (stageTimer != null)
				stageTimer.Shatter();
		}

		public void ShowMyBlock(bool show)
		{
			if (myBlockGroup != null)
				myBlockGroup.gameObject.SetActive(show);
		}

		public void OnTreasureBoxAdded()
		{
			if (iconTreasureBox != null)
			{
				iconTreasureBox.gameObject.SetActive(true);
				// Requires both ObjectPool.Instance and BoardVfx.Instance to be set.
				ObjectPool.Instance.SpawnObject(BoardVfx.Instance.starBurstFx, iconTreasureBox.transform.position);
			}
		}

		/// <summary>A text that rises from position and fades (stays in place when rise is false).</summary>
		public void SpawnFloatingText(string text, Vector3 position, Color color, float duration = 1f, bool rise = true)
		{
			if (floatingText == null)
				return;
			position.z = UIDepthDefinition.FloatingText;
			GameObject go = ObjectPool.Instance.SpawnObject(floatingText, position);
			UIFloatingText ft = go.GetComponent<UIFloatingText>();
			if (ft != null)
			{
				if (rise)
					ft.OneShot(text, color, duration);
				else
					ft.SetText(text, true);
			}
			// The text is tracked for Shutdown even when it has no UIFloatingText component.
			spawnedTexts.Add(go);
		}

		public void RequestComboText(Transform parent, Vector3 position, int comboCount)
		{
			// A combo count below 2, such as 1, shows nothing.
			if (ComboFeedbackShared == null || comboCount < 2)
				return;
			ComboFeedbackShared.gameObject.SetActive(true);
			ComboFeedbackShared.graphicNumItemA.SetNumber(comboCount);
			// The position is moved only when a parent is given. Otherwise the shared text keeps
			// where it was last placed.
			if (parent != null)
				ComboFeedbackShared.transform.position = new Vector3(position.x, position.y, UIDepthDefinition.FloatingText);
		}

		/// <summary>Shows the hit label over a damaged monster: the weak-element one for a hit on its weakness.</summary>
		public void RequestDamageHitText(Vector3 position, bool isJet, bool isWeak)
		{
			GameObject prefab = isWeak ? weakHitText : hitText;
			if (prefab == null)
				return;
			position.z = UIDepthDefinition.FloatingText;
			// The text is raised by half a cell height above the given position.
			spawnedTexts.Add(ObjectPool.Instance.SpawnObject(prefab, position + Vector3.up * HexUtils.HalfHeight));
		}

		public void RequestKOFeedback(Vector3 position)
		{
			if (KOBackground != null)
				KOBackground.Play();
			ObjectPool.Instance.SpawnObject(BoardVfx.Instance.starBurstFx, position);
		}

		public void RequestHelpBubble(Vector3 position)
		{
			if (helpBubble == null)
				return;
			position.z = UIDepthDefinition.FloatingText;
			GameObject go = ObjectPool.Instance.SpawnObject(helpBubble, position);
			spawnedTexts.Add(go);
		}

		public GameObject RequestRescueThanksBubble(Vector3 position, Transform parent)
		{
			if (rescueThanksBubble == null)
				return null;
			// The caller keeps this instance. It is not added to spawnedTexts, so Shutdown does
			// not release it.
			return ObjectPool.Instance.SpawnObject(rescueThanksBubble, position, parent);
		}

		/// <summary>Points a finger at a monster and shows its speech bubble.</summary>
		public void RequestFinger(StageMonster monster, bool showBubble, bool loop)
		{
			if (fingerHint != null)
			{
				fingerHint.SetActive(true);
				// The monster must not be null, since its Position is read.
				Vector3 p = monster.Position;
				p.z = UIDepthDefinition.FloatingText;
				fingerHint.transform.position = p;
			}
			if (showBubble && monsterBubble != null)
			{
				monsterBubble.SetActive(true);
				monsterBubble.transform.position = monster.Position + Vector3.up * HexUtils.Height;
			}
			// Looping sets the timer to 0, which Tick treats as having no countdown.
			fingerHintTimer = loop ? 0f : FingerHintDuration;
		}

		public void ReleaseFingerHint()
		{
			fingerHintTimer = 0f;
			if (fingerHint != null)
				fingerHint.SetActive(false);
			if (monsterBubble != null)
				monsterBubble.SetActive(false);
		}

		public bool HasActiveMonsterBubble()
		{
			return monsterBubble != null && monsterBubble.activeSelf;
		}

		/// <summary>Puts the dark field above everything of the board (or back) with the given colour.</summary>
		public void MultiplayerDarkFieldHighPriority(bool enable, Color color)
		{
			if (darkField == null)
				return;
			// The original colour is saved only on the switch from off to on, so enabling again
			// does not overwrite it with the high-priority colour.
			if (enable && !darkFieldHighPriority)
				darkFieldColorBefore = darkField.color;
			darkFieldHighPriority = enable;
			darkField.color = enable ? color : darkFieldColorBefore;
			darkField.gameObject.SetActive(enable);
			// Enabling lifts the field to five times the skill-screen effect depth; disabling
			// resets its depth to 0.
			UIDepthDefinition.SetDepth(darkField.transform, enable ? UIDepthDefinition.SkillScreenVfx * 5f : 0f);
		}

		public void MultiplayerWaitRescueBegin()
		{
			if (multiplayerWaitRescue != null)
				multiplayerWaitRescue.SetActive(true);
		}

		public void MultiplayerWaitRescueEnd()
		{
			if (multiplayerWaitRescue != null)
				multiplayerWaitRescue.SetActive(false);
		}

		public void MultiplayerSendContinue()
		{
			if (multiplayerContinue != null)
				multiplayerContinue.SetActive(true);
			// Sending continue also hides the wait-for-rescue panel.
			MultiplayerWaitRescueEnd();
		}
	}
}

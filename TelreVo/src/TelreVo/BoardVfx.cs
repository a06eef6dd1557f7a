/*
 * Collects the board's effect prefabs, per-element materials and tuning curves as inspector
 * references, and other code reaches them through the static Instance. The prefabs are spawned
 * through ObjectPool. Load spawns and immediately releases one copy of each listed prefab, and
 * skips this when no ObjectPool exists yet.
 */
using UnityEngine;

namespace TelreVo
{
	/// <summary>
	/// The board's effect prefabs and curves, set in the stage scene. Effects are spawned through
	/// ObjectPool; Load warms the pool with the ones every stage uses.
	/// </summary>
	public class BoardVfx : MonoBehaviour
	{
		public CameraShake cameraShake;
		public Behaviour midCenterAnchor;
		public GameObject MonsterGooSplat;
		public GameObject bombHintGet;
		public GameObject coinBombReward;

		/// <summary>
		/// One dead-monster effect for normal monsters and one per element. The per-element effect
		/// fields (DeadMonster*, fxBreak*, fxHitImpact*, monsterHit*) name that element Nature,
		/// while the material fields name it Tree.
		/// </summary>
		public StageDeadMonster DeadMonsterNormal;
		public StageDeadMonster DeadMonsterFire;
		public StageDeadMonster DeadMonsterWater;
		public StageDeadMonster DeadMonsterNature;
		public StageDeadMonster DeadMonsterDark;
		public StageDeadMonster DeadMonsterLight;
		/// <summary>
		/// stageMonsterMat serves normal monsters, and each element has its own variant.
		/// </summary>
		public Material stageMonsterMat;
		public Material stageMonsterMatFire;
		public Material stageMonsterMatTree;
		public Material stageMonsterMatWater;
		public Material stageMonsterMatDark;
		public Material stageMonsterMatLight;
		/// <summary>
		/// Every curve defaults to a straight ramp from (0,0) to (1,1) with slope 1 at both ends,
		/// so y = x on [0,1]. Values saved in the scene replace these defaults.
		/// </summary>
		public AnimationCurve hitReflexCurve = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
		public AnimationCurve spawnInScaleDT = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
		public AnimationCurve spawnInRotationDT = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
		public AnimationCurve spawnInPositionDT = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
		public AnimationCurve genericBoing = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
		public AnimationCurve genericBoingNormalized = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
		public AnimationCurve heroJumpCurve = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
		public AnimationCurve heroSnipeRotationCurve = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
		public AnimationCurve monsterLandingBlockScale = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
		public AnimationCurve blockSelectionAdditiveScale = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
		public AnimationCurve blockSelectionShift = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
		public AnimationCurve cameraShakeX = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
		public AnimationCurve cameraShakeY = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
		public GameObject AllClearFX;
		public GameObject JoinSparklesFX;
		public GameObject activeGlow;
		public GameObject blockFire;
		public GameObject blockScoreFx;
		public GameObject bombAppear;
		public GameObject bombGlow;
		public GameObject bombReplaceIcon;
		public GameObject bombSplode;
		public GameObject charXPIcon;
		public GameObject circleDustGeneric;
		public GameObject circleDust3FX;
		public GameObject deathSecondaryIce;
		public GameObject flyingLeaderFlag;
		public GameObject flyingLeaderFlagNew;
		public GameObject flyingString;
		public GameObject fxAppendBlockGlow;
		public GameObject fxAppendCount;
		public GameObject fxBlackHole;
		public GameObject fxBlackHoleDisappear;
		public GameObject fxBossDeathExplode;
		public GameObject fxBossWarCry;
		public GameObject fxBreakBlock;
		public GameObject fxBreakDark;
		public GameObject fxBreakFire;
		public GameObject fxBreakLight;
		public GameObject fxBreakNature;
		public GameObject fxBreakWater;
		public GameObject fxCactusWarp;
		public GameObject fxChampagneBottle;
		public GameObject fxChampagneCork;
		public GameObject fxChargeBar;
		public GameObject fxChargedLite;
		public GameObject fxCharging;
		public GameObject fxCleanerBomb;
		public GameObject fxDeathDust;
		public GameObject fxDetonateFeverBomb;
		public GameObject fxFeverBombIdle;
		public GameObject fxGenericRainbow;
		public GameObject fxGlowCrack;
		public GameObject fxHintLine;
		/// <summary>
		/// Five hit impacts, one per element, with no normal variant. The monsterHit set below adds
		/// a Normal one.
		/// </summary>
		public GameObject fxHitImpactDark;
		public GameObject fxHitImpactFire;
		public GameObject fxHitImpactLight;
		public GameObject fxHitImpactNature;
		public GameObject fxHitImpactWater;
		public GameObject fxHitMid;
		public GameObject fxLockBlockRemove;
		public GameObject fxLockBlockRemovedByPlayer;
		public GameObject fxMissileLaunch;
		public GameObject fxMissileTail;
		public GameObject fxMonsterJumpLandGoo;
		public GameObject fxNormalAttackEnd;
		public GameObject fxOpenPresentBox;
		public GameObject fxShield;
		public GameObject fxSkillCharged;
		public GameObject fxSnipeHeroGlow;
		public GameObject fxSnipeHitFeedbackLite;
		public GameObject fxWarpSmoke;
		public GameObject graphicNumber;
		public GameObject monsterHitDark;
		public GameObject monsterHitFire;
		public GameObject monsterHitLight;
		public GameObject monsterHitNature;
		public GameObject monsterHitNormal;
		public GameObject monsterHitWater;
		public GameObject multiJetScreenFX;
		public GameObject mushroomGoldFlickerFx;
		public GameObject newCharacterUnlockFX;
		public GameObject secretDoorDisappear;
		public GameObject spiralStarLoopFX;
		public GameObject starBurstFx;
		public GameObject starBurstSimpleFx;
		public GameObject starSparklesFX;
		public GameObject superBlockAttack;
		public GameObject targetReticule;
		public GameObject textTechnicalBonus;
		public GameObject endFireworks;

		/// <summary>
		/// Set in Awake and cleared in OnDestroy only while it still points here. When two
		/// instances exist, the last to wake wins.
		/// </summary>
		public static BoardVfx Instance { get; private set; }

		void Awake()
		{
			Instance = this;
		}

		void OnDestroy()
		{
			if (Instance == this)
				Instance = null;
		}

		/// <summary>
		/// Spawns and releases one copy of each effect that every stage uses, so the first match
		/// does not instantiate them.
		/// </summary>
		public void Load()
		{
			// Without an ObjectPool instance the warm-up is skipped entirely.
			if (ObjectPool.Instance == null)
				return;
			// Only these prefabs are warmed. To warm another effect, add it to this array;
			// unassigned entries are skipped.
			GameObject[] prefabs = { bombSplode, bombAppear, bombGlow, fxBreakBlock, fxBreakFire, fxBreakWater, fxBreakNature, fxBreakDark, fxBreakLight, starBurstFx, circleDustGeneric, fxDeathDust };
			for (int i = 0; i < prefabs.Length; ++i)
			{
				if (prefabs[i] == null)
					continue;
				// Each copy is spawned at the origin and released in the same call, so nothing
				// stays visible.
				GameObject go = ObjectPool.Instance.SpawnObject(prefabs[i], Vector3.zero);
				ObjectPool.Instance.ReleaseObject(go);
			}
		}
	}
}

/*
 * Implements the shared machinery behind each skill. Create resolves a skill's properties and
 * concrete subclass, can preload per-rank prefab tables from Resources, and binds the owning hero.
 * Subclasses override ActivateFunction and TickFunction and call the Play*Visual helpers, which
 * index the VisualTemplate and VisualElementTemplate tables by rank 1 to 4 and spawn through
 * ObjectPool. Power and rank figures come from Props.LevelProps, indexed by Level. A flags field
 * records which sources currently lock the skill. SetSkillLock also shows or hides the HUD skill
 * bar and can force deactivation, and Tick halts the skill while any lock is held.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TelreVo;
using TelreVo.Game.Shared;

namespace TelreVo
{
	/// <summary>
	/// Base for every ability. Create builds the subclass named "TelreVo.Skill_" plus PartId by
	/// reflection, and Tick drives the state: Activate waits for an idle board, then
	/// ActivateFunction runs TickFunction each frame.
	/// </summary>
	public class Skill 
	{
		/// <summary>
		/// Drives Tick: Activate waits for an idle board, ActivateFunction ticks the subclass, and
		/// Deactivate does nothing.
		/// </summary>
		protected enum State
		{
			Activate,
			ActivateFunction,
			Deactivate,
		}
		
		/// <summary>
		/// Column index into each rank row of VisualTemplate. COUNT sizes those rows, so adding a
		/// category adds one more prefab lookup per rank.
		/// </summary>
		public enum eVisualCategory
		{
			SCREEN,
			BLOCK,
			SOURCE,
			TARGET,
			CHARFALL,

			COUNT,
		}

		/// <summary>
		/// Each value is a distinct bit, so several lock sources can be held at once and released
		/// independently.
		/// </summary>
		[Flags]
		public enum SkillLockSource
		{
			None			= 0,
			Fever			= 1 << 0,
			AllClear		= 1 << 1,
			SecretStage		= 1 << 2,
			StageEnd		= 1 << 3,
			WaveIntro		= 1 << 4,
			Tutorial		= 1 << 5,
		}

        /// <summary>
        /// Hex position of the last block when the skill was activated, stored by Activate for
        /// subclasses.
        /// </summary>
        protected HexCoord lastBlockHc;
        protected GameObject ActiveScreenVfx;
        /// <summary>
        /// Reused vector for setting the local position in PlayBlockVisual.
        /// </summary>
        private Vector3 setter;
        public bool IsActive { get; protected set; }
		public SkillProperties Props { get; private set; }
		public int Level { get; private set; }
		
		public int Rank
		{
			get
			{
				// Level is used directly as the index into LevelProps, so it must be a valid list
				// index.
				return Props.LevelProps[Level].Rank;
			}
		}

		public int MaxRank
		{
			get
			{
				return Props.LevelProps[Props.LevelProps.Count-1].Rank;
			}
		}

		/// <summary>
		/// Gauge capacity at the highest level. For example, ReqRankGaugeValue 300 and
		/// DeductRankGaugeValue 50 give 250.
		/// </summary>
		public float MaxPower
		{
			get
			{
				// The max value is taken from the max level properties.
				SkillLevelProperties lastSkillItem = Props.LevelProps[Props.LevelProps.Count-1];
				return lastSkillItem.ReqRankGaugeValue - lastSkillItem.DeductRankGaugeValue;
			}
		}
		
		/// <summary>
		/// Same calculation as MaxPower, but for the current Level rather than the last entry.
		/// </summary>
		public float MaxRankPower
		{
			get
			{
				SkillLevelProperties skillItem = Props.LevelProps[Level];
				return skillItem.ReqRankGaugeValue - skillItem.DeductRankGaugeValue;
			}
		}

		/// <summary>
		/// Set to 0 by the constructor. SkillBar takes the larger of this and MaxRankPower as its
		/// gauge limit.
		/// </summary>
		public float AutoMaxRankPower { get; private set; }

		protected bool IsFriendSkill { get; private set; }
        protected StageHero SkillOwner { get; private set; }
        protected BlockId SkillOwnerBlockId { get; private set; }
        protected Transform[] AnchorTransforms { get; private set; }
		protected State SkillState { get; private set; }

		/// <summary>
		/// Jagged table indexed [rank][eVisualCategory]. Slot 0 stays null and ranks 1 to 4 are
		/// filled. It is null unless Create was called with hasVisual true, and every Play*Visual
		/// helper reads it.
		/// </summary>
		public GameObject[][] VisualTemplate { get; private set; }
        /// <summary>
        /// Indexed [rank][eElementTypeId]. Slot 0 is null, and rank 1 holds the same NULL-element
        /// prefab in every column.
        /// </summary>
        public GameObject[][] VisualElementTemplate { get; private set; }

		public Skill(SkillProperties props, int level)
        {
			Props = props;
			Level = level;
			AutoMaxRankPower = 0f;
		}

		public virtual void Shutdown()
		{
		}

		/// <summary>
		/// Returns null when the id has no properties. Otherwise it always returns a skill.
		/// </summary>
		public static Skill Create(eSkillId id, int level, bool hasVisual, bool isFriendSkill)
		{
			SkillProperties props = GameData.Instance.SkillData.GetProperties(id);
			
			if (props == null)
			{
				return null;
			}
			
			Skill skill = null;
			
			try
			{
				var args = new object[] { props, level };
				string skillType = "TelreVo.Skill_" + props.PartId;
				// Looks up the type by name in the "Assembly-CSharp" assembly, with case ignored,
				// and passes (props, level) to its constructor.
				skill = (Skill)Activator.CreateInstance("Assembly-CSharp", skillType, true, System.Reflection.BindingFlags.CreateInstance, null,args, null, null).Unwrap();
			}
			catch (Exception)
			{
				// Just create a spear as a stand-in for stuff that has been de-listed
				id = eSkillId.SPP_JET_VERTICAL_LINE;
				props = GameData.Instance.SkillData.GetProperties(id);
				skill = new Skill_SPP_JET_VERTICAL_LINE(props, level);
			}

			if (hasVisual == true)
			{
                // Five slots so that ranks 1 to 4 can be indexed directly. VisualMaxRank 4 tells
                // LoadVisualTemplate to fill slots 1 to 4.
                skill.VisualTemplate = new GameObject[5][];
                skill.VisualTemplate = LoadVisualTemplate(skill.VisualTemplate, id, 4);

                skill.VisualElementTemplate = new GameObject[5][];
                skill.VisualElementTemplate[1] = new GameObject[(int)eElementTypeId.COUNT];
                for (int k = 0; k < (int)eElementTypeId.COUNT; ++k)
                {
                    // Each element column at rank 1 loads the same NULL-element prefab.
                    skill.VisualElementTemplate[1][k] = LoadElementVisual(eElementTypeId.NULL, 1);
                }

                for (int i = 2; i < 5; ++i)
				{
                    skill.VisualElementTemplate[i] = new GameObject[(int)eElementTypeId.COUNT];
					for (int j = 0; j < (int)eElementTypeId.COUNT; ++j)
					{
						skill.VisualElementTemplate[i][j] = LoadElementVisual((eElementTypeId)j, i);

						if (skill.VisualElementTemplate[i][j] == null &&
							i > 1)
						{
							// A missing element prefab inherits the one from the rank below. For
							// example, if FIRE_RANK3 is absent, rank 3 reuses rank 2's entry,
							// which may itself be the rank-1 NULL visual.
							skill.VisualElementTemplate[i][j] = skill.VisualElementTemplate[i - 1][j];
						}
					}
				}
			}

            // Friend skills are tied to the BBS_FRIEND block, and the player's own skills to the
            // stage's current block. The owner hero is then looked up for that block in the Main
            // role.
            skill.SkillOwnerBlockId = isFriendSkill ? BlockId.BBS_FRIEND : Stage.Current.MyBlockId;
			skill.IsFriendSkill = isFriendSkill;
			skill.SkillOwner = CharacterPool.Instance.GetHeroTemplate(skill.SkillOwnerBlockId, CharacterRole.Main);

			return skill;
		}

		/// <summary>
		/// Fills ranks 1 to VisualMaxRank for every category. A missing prefab inherits the
		/// previous rank's entry. At rank 1 it falls back to the GENERIC_{category}_RANK1 resource,
		/// which can also be null.
		/// </summary>
		private static GameObject[][] LoadVisualTemplate(GameObject[][] VisualTemplate, eSkillId id, int VisualMaxRank)
		{
            for (int i = 1; i < VisualMaxRank + 1; ++i) // Start from rank 1.
			{
				VisualTemplate[i] = new GameObject[(int)eVisualCategory.COUNT];
				for (int j = 0; j < (int)eVisualCategory.COUNT; ++j)
				{
					VisualTemplate[i][j] = LoadVisual((eVisualCategory)j, id, i);

					if (VisualTemplate[i][j] == null)
					{
						if (i > 1)
						{
							VisualTemplate[i][j] = VisualTemplate[i - 1][j];
						}
						else if (i == 1)
						{
							VisualTemplate[i][j] = LoadGenericVisual((eVisualCategory)j, i);
						}
					}
				}
			}

            return VisualTemplate;
		}
		
		private static GameObject LoadVisual(eVisualCategory category, eSkillId id, int rank)
		{
			// For example, SOURCE at rank 2 loads "Skills/Visual/{id}_SOURCE_RANK2", where {id} is
			// the enum name.
			string resPath = string.Format("Skills/Visual/{0}_{1}_RANK{2}", id, category, rank);

			return Resources.Load(resPath) as GameObject;
		}

		private static GameObject LoadElementVisual(eElementTypeId element, int rank)
		{
			string resPath = string.Format("Skills/Visual/{0}_RANK{1}", element, rank);

			return Resources.Load(resPath) as GameObject;
		}
		
		private static GameObject LoadGenericVisual(eVisualCategory category, int rank)
		{
			string resPath = string.Format("Skills/Visual/GENERIC_{0}_RANK{1}", category, rank);
			
			return Resources.Load(resPath) as GameObject;
		}

        /// <summary>
        /// Rebuilds the per-rank table in place for another skill id. It needs VisualTemplate to
        /// already be allocated.
        /// </summary>
        protected void SpecialReloadVisual(eSkillId skillId)
        {
            VisualTemplate = LoadVisualTemplate(VisualTemplate, skillId, 4);
        }

		protected GameObject SpawnBlockVisual(int rank)
		{
			GameObject go = VisualTemplate[rank][(int)eVisualCategory.BLOCK];
            return SpawnVfx(go);
		}
		
		/// <summary>
		/// Returns null when the rank has no BLOCK prefab. Otherwise it parents the effect to the
		/// block, centred at the skill VFX depth, and starts its particle system if it has one.
		/// </summary>
		protected GameObject PlayBlockVisual(int rank, Block parent)
		{
			GameObject go = SpawnBlockVisual(rank);
			
			if (go != null)
			{
				go.transform.parent = parent.cachedTransform;
                setter.Set(0, 0, UIDepthDefinition.SkillScreenVfx);
                go.transform.localPosition = setter;

				ParticleSystem particle = go.GetComponent<ParticleSystem>();

				if (particle != null)
				{
					particle.Play();
				}
			}

			return go;
		}

		protected GameObject PlaySourceVisual(int rank, StageCharacter parent)
		{
			GameObject template = VisualTemplate[rank][(int)eVisualCategory.SOURCE];
            GameObject go = SpawnVfx(template);

			if (go != null)
			{
				go.transform.position = parent.face.transform.position;
			}
			
			return go;
		}

		protected GameObject PlayTargetVisual(int rank, StageCharacter parent)
		{
			GameObject template = VisualTemplate[rank][(int)eVisualCategory.TARGET];
            GameObject go = SpawnVfx(template);

			if (go != null)
			{
				go.transform.position = parent.face.transform.position;

				ParticleScaler particleScaler = go.GetComponent<ParticleScaler>();
				if (particleScaler != null)
				{
					// The scale is copied from the character only when the effect has a
					// ParticleScaler component.
					go.transform.localScale = parent.transform.localScale;
				}
			}
			
			return go;
		}

		protected GameObject PlayScreenVisual(int rank)
		{
			GameObject template = VisualTemplate[rank][(int)eVisualCategory.SCREEN];
			return SpawnVfx(template);
		}

		/// <summary>
		/// Needs ActiveScreenVfx, which ActivateFunction creates. The first anchor reuses that
		/// object and every later anchor spawns a new copy of the SCREEN visual. Passing no anchors
		/// hides ActiveScreenVfx instead.
		/// </summary>
		protected void PlayScreenSideVisual(int rank, float posOffset, float rotOffset, params Anchor[] anchors)
		{
			if (ActiveScreenVfx == null)
			{
				return;
			}
			
			if (extraScreenVfx == null)
			{
				extraScreenVfx = new List<GameObject>(4);
			}
			
			// The list is emptied without releasing the objects it held.
			extraScreenVfx.Clear();
			
			LoadAnchor();

			if (anchors.Length == 0)
			{
				ActiveScreenVfx.SetActive(false);
				return;
			}
			
			for (int i = 0; i < anchors.Length; ++i)
			{
				GameObject vfx = extraScreenVfx.Count > 0 ? PlayScreenVisual(rank) : ActiveScreenVfx;
				
				// The Anchor value is used directly as the index into AnchorTransforms, so the
				// enum order must match the panel's array.
				int index = (int)anchors[i];
				Vector3 pos = anchorCenter;
				
				switch (anchors[i])
				{
					case Anchor.TopLeft:
					case Anchor.MidLeft:
					case Anchor.BotLeft:
						{
							// Left anchors shift right and right anchors shift left. Anchors not
							// listed here keep x at 0, so each offset moves the effect inward from
							// its screen edge.
							pos.x += posOffset;
						}
						break;
						
					case Anchor.TopRight:
					case Anchor.MidRight:
					case Anchor.BotRight:
						{
							pos.x -= posOffset;
						}
						break;
				}
				
				switch (anchors[i])
				{
					case Anchor.BotLeft:
					case Anchor.BotCenter:
					case Anchor.BotRight:
						{
							// Bottom anchors shift up and top anchors shift down. For example,
							// TopLeft with posOffset 2 lands at (2, -2, depth).
							pos.y += posOffset;
						}
						break;

					case Anchor.TopLeft:
					case Anchor.TopCenter:
					case Anchor.TopRight:
						{
							pos.y -= posOffset;
						}
						break;
				}

				vfx.transform.parent = AnchorTransforms[index];
				vfx.transform.localPosition = pos;
				// Points the effect's up axis along -pos, back toward its anchor edge or corner,
				// and then adds rotOffset degrees about z. In the TopLeft example, up faces toward
				// the top-left.
				vfx.transform.localRotation = Quaternion.LookRotation(Vector3.forward, -pos) * Quaternion.Euler(0f, 0f, rotOffset);
				extraScreenVfx.Add(vfx);
			}
		}

		protected void RemoveScreenBorderVisual()
		{
			if (extraScreenVfx != null)
			{
				for (int i=0; i<extraScreenVfx.Count; ++i)
				{
					GameObject vfx = extraScreenVfx[i];
					if ( vfx!=null && vfx!=ActiveScreenVfx )
					{
						// ActiveScreenVfx is normally element 0 of this list. It is skipped here
						// and released once below.
						ObjectPool.Instance.ReleaseObject(extraScreenVfx[i]);
                        extraScreenVfx[i] = null;
					}
				}

				extraScreenVfx.Clear();
			}

			// Safe to call when no screen visual is active, because the shared effect is released
			// only when it exists.
			if (ActiveScreenVfx == null)
			{
				return;
			}

			ObjectPool.Instance.ReleaseObject(ActiveScreenVfx);
			ActiveScreenVfx = null;
		}

		/// <summary>
		/// Spawns with no parent at (0, 0, SkillScreenVfx). A null template returns null, which
		/// every caller checks before use.
		/// </summary>
		private GameObject SpawnVfx(GameObject template)
		{
			if (template != null)
			{
                return ObjectPool.Instance.SpawnObject(template, Vector3.forward * UIDepthDefinition.SkillScreenVfx, null, null);
			}
			
			return null;
		}

		public void PlayElementVisual(Transform parent, eElementTypeId element, int rank)
		{
            GameObject go = VisualElementTemplate[rank][(int)element];
            if (go != null)
            {
                // Spawns one unit further along z than the parent and as its child. The result is
                // not returned.
                GameObject vfx = ObjectPool.Instance.SpawnObject(go, parent.position + Vector3.forward, parent, null);
                vfx.transform.localScale = Vector3.zero;
            }
		}

		public GameObject PlayCharFallVisual(StageCharacter stageChar, Vector3 pos, int rank)
		{
			GameObject template = VisualTemplate[rank][(int)eVisualCategory.CHARFALL];
            GameObject go = SpawnVfx(template);

			if (go != null)
			{
				go.transform.position = pos + Vector3.forward * UIDepthDefinition.SkillScreenVfx;

				SkillVfx vfx = go.GetComponent<SkillVfx>();
				// The spawned CHARFALL prefab must carry a SkillVfx component, which is bound to
				// the falling character.
				vfx.Initialize(stageChar);
			}

			return go;
		}

		// Activate, called when the bar is filled to proper rank and waiting for user activation.
		public virtual void Activate(int rank, HexCoord lastBlockHc)
		{
			IsActive = true;
			this.lastBlockHc = lastBlockHc;
			SkillState = State.Activate;

		}

		// IsActive now, now activate the actual function.
		protected virtual void ActivateFunction()
		{
			SkillState = State.ActivateFunction;
			// The screen visual uses this skill's own Rank property, not the rank passed to
			// Activate.
			ActiveScreenVfx = PlayScreenVisual(Rank);
			ShowHint(true);
		}
		
		protected virtual void Deactivate()
		{
			// Restores board input, block matching and the stage timer through the static
			// SkillBar. SkillState is not changed here.
			SkillBar.ExitSkillMode();

			IsActive = false;
			ShowHint(false);
		}

		public virtual void ForceDeactivate()
		{
			// The state is set first so that any further Tick calls do no work.
			SkillState = State.Deactivate;
			Deactivate();
		}

		public virtual void Tick(float dt)
		{
			if ( IsLocked() )
			{
				// Any held lock parks the skill at Deactivate. Only a new Activate call moves it
				// out again.
				SkillState = State.Deactivate;
				return;
			}

			switch (SkillState)
			{
				case State.Activate:
					// ActivateFunction is retried every frame until the board reports idle.
					if (Stage.Current.Board.IsIdle)
					{
						ActivateFunction();
					}
                    break;
                case State.ActivateFunction:
					TickFunction(dt);
                    break;
			}
		}

		public virtual void TickFunction(float dt) { }
		
		public virtual void ActivateAbility(HexCoord lastBlockHc)
		{
			IsActive = true;
		}

		public SkillParam GetParam(int rank, int paramIndex)
		{
			List<SkillParam> skillParams = Props.LevelProps[Level].Params;
			return skillParams[paramIndex];
		}
		
		/// <summary>
		/// Uses the current level's deduction, unless that level's rank is above the requested one.
		/// In that case it uses the highest level properties for the requested rank. For example, a
		/// gauge value of 200 for the rank and a deduction of 30 give 170.
		/// </summary>
		public float GetRankReqPower(int rank)
		{
			SkillLevelProperties skillLevel = Props.LevelProps[Level];

			if (skillLevel.Rank > rank)
			{
				skillLevel = SkillData.GetMaxLevelPropertiesForRank(Props, rank);
			}

			return SkillData.GetGagueValueForRank(Props, rank) - skillLevel.DeductRankGaugeValue;
		}

		protected void ShowHint(bool show)
		{
			UITextIcon textIcon = Hud.Instance.skillHintText;
			
			if (show)
			{
				string hint = GameData.Instance.SkillData.GetHint(Props, Level);

				// An empty hint hides the bubble and skips the fly-in animation and sound.
				if (string.IsNullOrEmpty(hint))
				{
					textIcon.SetActive(false);
					return;
				}

				textIcon.SetActive(true);
				textIcon.SetText(hint, UITextIcon.eHintBubble.WHITE_BUBBLE);
				
				// The per-line particle effects are built once per skill, from the line count of
				// the first hint shown, and are reused after that.
				if (hintVfx == null)
				{
					Vector2 size = (Vector2)textIcon.GetSize();
					int lines = textIcon.GetLineCount();
					float lineHeight = size.y / lines;
					// Starts at the centre of the top line. For example, a height of 60 with 2
					// lines gives lineHeight 30, so the effects sit at y 15 and then y -15.
					Vector3 pos = new Vector3(0, (size.y - lineHeight) / 2f, 10f);
					// Scales the effect's x to the text width, with 1000 units of width mapping to
					// a scale of 1.
					Vector3 scale = new Vector3(size.x / 1000f, 1, 1);
					
					hintVfx = new ParticleSystem[lines];
					
					for (int i = 0; i < lines; ++i)
					{
						hintVfx[i] = UnityEngineExtends.Instantiate(Hud.Instance.skillHintVfx.gameObject).particleSystem;
						hintVfx[i].transform.parent = textIcon.transform;
						hintVfx[i].transform.localPosition = pos;
						hintVfx[i].transform.localRotation = Quaternion.identity;
						hintVfx[i].transform.localScale = scale;
						pos.y -= lineHeight;
					}
				}
				
				textIcon.transform.parent.animation.Play("SkillTextFlyIn");
				
				AudioUtils.FireCustomEvent("TutorialTextZoom");
			}
			else
			{
				textIcon.transform.parent.animation.Play("SkillTextFlyOut");

				AudioUtils.FireCustomEvent("TutorialTextZoom");
			}
		}

		protected void UpdateHint(int rank, params object[] param)
		{
			UITextIcon textIcon = Hud.Instance.skillHintText;
			string hintStr = GameData.Instance.SkillData.GetRawHint(Props, rank);
			// The raw hint is a composite format string. Its {n} placeholders are filled from
			// param in order.
			hintStr = string.Format(hintStr, param);
			textIcon.SetText(hintStr, UITextIcon.eHintBubble.WHITE_BUBBLE);
		}

        protected void TintBackground(Color color)
        {
            SpriteRenderer back = (SpriteRenderer)Hud.Instance.StageBackground.renderer;
            back.color = color;
        }
		
		public void SetSkillLock(bool skillLock, SkillLockSource source)
		{
			if ( skillLock )
			{
				// For example, Fever and then Tutorial give bits 0b100001. Clearing Fever leaves
				// Tutorial, so the skill stays locked.
				isLocked = isLocked | source;
			}
			else
			{
				isLocked = isLocked & ~source;
			}

			// Runs only when the bar's visibility disagrees with the lock state. It then hides the
			// bar and disables auto charge while locked, and does the opposite when unlocked.
			if (Hud.Instance.skillBar.gameObject.activeSelf == IsLocked())
			{
				Hud.Instance.skillBar.gameObject.SetActive(!IsLocked());
				Stage.Current.Logic.DisableAutoSkillCharge = IsLocked();
			}

			// A SecretStage change ends skill mode even when that source is being released.
			if (IsLocked() || source == SkillLockSource.SecretStage)
			{
				if (SkillBar.IsInSkillMode)
				{
					ForceDeactivate();
				}
			}
		}

		public bool IsLocked()
		{
			return isLocked != SkillLockSource.None;
		}
		
		protected void LoadAnchor()
		{
			// Anchor transforms are fetched from the HUD's FluidUIPanel once and cached for later
			// calls.
			if (AnchorTransforms == null)
			{
				FluidUIPanel panel = Hud.Instance.GetComponentInChildrenFast<FluidUIPanel>();
				AnchorTransforms = panel.GetAnchorTransforms();
			}
		}

		/// <summary>
		/// All screen-side effects start from the anchor's origin at the skill VFX depth.
		/// </summary>
		private static readonly Vector3 anchorCenter = new Vector3(0, 0, UIDepthDefinition.SkillScreenVfx);

		/// <summary>
		/// Screen-side effects currently placed. Element 0 is normally ActiveScreenVfx.
		/// </summary>
		protected List<GameObject> extraScreenVfx;
		private ParticleSystem[] hintVfx;
		private SkillLockSource isLocked = SkillLockSource.None;

		public UITextMeshShadow CreateTextMeshShadow(string name, Transform parent, Vector3 localPos, TextAnchor anchor, int charSize, eLocalizationId locId)
		{
			GameObject go = new GameObject(name);
			// The object is kept inactive while the component is added and configured, then
			// switched on before the localized text is set.
			go.SetActive(false);
			UITextMeshShadow txt = go.AddComponent<UITextMeshShadow>();
			go.transform.parent = parent;
			go.transform.localPosition = localPos;
			go.transform.localScale = Vector3.one;
			
			txt._anchor = anchor;
			txt.dropShadow = false;
			txt.SetCharacterSize(charSize);
			txt.SetSkinColor(UITextMeshShadow.SkinColor.PuzzleTimerBlue);
			go.SetActive(true);
			
			Localization localization = GameData.Instance.Localization;
			txt.SetText(localization.Get(locId));
			
			return txt;
		}
	}
}

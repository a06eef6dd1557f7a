/*
 * Accumulates an elixir percentage over activations and pays it out against the stage timer when
 * time is nearly up. The constructor subscribes OnTimeChanged to stage time changes and builds the
 * hint: a flying elixir sprite under the stage timer, with a text label and six hidden copies.
 * Each Activate adds the rank parameter to accBonus and updates the label. Tick restarts the
 * screen effect after a delay and uses two chained timers to deactivate. When 0.1 seconds or less
 * remain, OnTimeChanged converts the bonus into time, and the six copies burst outward and back by
 * coroutine. Shutdown removes the subscription.
 */
using UnityEngine;
using System.Collections;
using TelreVo.Game.Shared;

namespace TelreVo {

	public class Skill_SPP_ADD_BONUS_ELIXIR : Skill {

		/// <summary>
		/// Compared with the main hero's character id; a different hero triggers a visual reload.
		/// </summary>
		private const string SpecialHandlingChar = "CBS_CHAR_CANDY_MONSTER_004";

		/// <summary>
		/// 하드코딩된 부분, 1초를 기다리고 비주얼 파티클을 교체한 뒤 2초 뒤에 삭제.
		/// </summary>
		private float screenVfxDelay = 1f;

		/// <summary>
		/// 도넛모양이 완전히 펴진 뒤 기다리는 시간
		/// </summary>
		private float delayToExit;

		/// <summary>
		/// 도넛모양이 완전히 펴진 뒤 확장되길 기다리는 시간
		/// </summary>
		private float delayTimer;

		/// <summary>
		/// 회복으로 받은 엘릭서 %
		/// </summary>
		private int accBonus;


		/// <summary>
		/// 엘릭서 통이 날아가는 비주얼
		/// </summary>
		private ex3DSprite elixirTearDrop;

		/// <summary>
		/// 엘릭서 통에 붙는 플로팅
		/// </summary>
		private UITextMeshShadow elixirText;

		/// <summary>
		/// 엘릭서 통이 열리는 비주얼
		/// </summary>
		private ex3DSprite[] elixirExpandEffect;

		/// <summary>
		/// 엘릭서가 통이 열릴 때 퍼지는 비주얼
		/// </summary>
		private Vector3[] elixirExpandPos;

		/// <summary>
		/// 블럭 보상을 연출되도록 한다.
		/// </summary>
		private bool toPlayElixirBlockEffect;

		/// <summary>
		/// 상태
		/// </summary>
		private enum RecoverState
		{
			Idle = 0,

			/// <summary>
			/// 엘릭서 통이 열리는 상태
			/// </summary>
			Expand = 1,

			/// <summary>
			/// 엘릭서 통이 완전히 열려 정지해 있는 상태
			/// </summary>
			Pause = 2,

			/// <summary>
			/// 엘릭서 통이 닫히는 상태
			/// </summary>
			Contract = 3
		}

		private RecoverState state;
		/// <summary>
		/// Makes SpecialHandling run only once per instance, at the first Activate.
		/// </summary>
		private bool specialHandlingChecked;

		public Skill_SPP_ADD_BONUS_ELIXIR(Game.Shared.SkillProperties props, int level)
		:base(props, level)
		{
			Stage.Current.Logic.StageTimeChangedEvent += OnTimeChanged;
			CreateElixirHint();
		}

		public override void Shutdown()
		{
			base.Shutdown ();
			Stage.Current.Logic.StageTimeChangedEvent -= OnTimeChanged;
		}

		private void SpecialHandling()
		{
			if(specialHandlingChecked)
				return;
			else
				specialHandlingChecked = true;

			var hero = CharacterPool.Instance.GetHeroTemplate(SkillOwnerBlockId, CharacterRole.Main);

			if( hero.characterId.ToString() == SpecialHandlingChar)
				return;

			// System.Enum.Parse throws if eSkillId has no member with this name.
			eSkillId specialSkill = (eSkillId)System.Enum.Parse(typeof(eSkillId), "SBS_SKILL00_CHAR_CANDY_MONSTER_004");
				
			SpecialReloadVisual(specialSkill);

		}

		private void CreateElixirHint()
		{
			var resource = Resources.Load<UIStageElement>("UI/Stage/FlyingElixir");
			// The prefab is spawned only to take its elementVisual sprite. The sprite is detached,
			// and the rest is destroyed at once.
			UIStageElement newElement = ObjectPool.Instance.SpawnObject(resource.gameObject, Vector3.zero, null, null).GetComponent<UIStageElement>();
			elixirTearDrop = newElement.elementVisual.GetComponent<ex3DSprite>();
			elixirTearDrop.transform.parent = null;
			GameObject.DestroyImmediate(newElement.gameObject);


			//초기화
			Transform dropTr = elixirTearDrop.transform;

			//엘릭서가 튕겨져나온다.
			elixirExpandEffect = new ex3DSprite[6];
			elixirExpandPos = new Vector3[6];
			float radian = 2 * Mathf.PI;
			float expandDistance = 150;
			// The six offsets are evenly spaced 60 degrees apart on a circle of radius 150. For
			// example, i = 1 gives (75, about 129.9), at the SkillScreenVfx depth.
			for(int i = 0; i < 6; ++i)
			{
				elixirExpandEffect[i] = ObjectPool.Instance.SpawnObject(elixirTearDrop.gameObject, dropTr.position, Hud.Instance.stageTimer.transform, null).GetComponent<ex3DSprite>();
				float newRadian = radian * i / 6;
				elixirExpandPos[i] = new Vector3(Mathf.Cos(newRadian) * expandDistance, Mathf.Sin(newRadian) * expandDistance, UIDepthDefinition.SkillScreenVfx);
			}

			elixirTearDrop.anchor = Anchor.MidRight;

			// A component added to an inactive object does not run Awake or OnEnable until
			// activation, so both run after these fields are assigned.
			GameObject textObj = new GameObject();
			textObj.SetActive(false);
			elixirText = textObj.AddComponent<UITextMeshShadow>();
			elixirText._alignment = TextAlignment.Left;
			elixirText._anchor = TextAnchor.MiddleLeft;
			elixirText._characterSize = 50;
			textObj.SetActive(true);
			
			// This starting label is replaced with accBonus at every Activate.
			elixirText.SetText("15%");
			elixirText.transform.parent = elixirTearDrop.transform;


			elixirTearDrop.transform.parent = Hud.Instance.stageTimer.transform;
			elixirTearDrop.transform.localPosition = new Vector3(200, -75, 0);

			// The copies move to the sprite's new world position under the stage timer, then stay
			// hidden until the payout.
			for(int i = 0; i < 6; ++i)
			{
				elixirExpandEffect[i].transform.position = dropTr.position;
				elixirExpandEffect[i].gameObject.SetActive(false);
			}
			elixirTearDrop.gameObject.SetActive(false);
		}

		public override void Tick(float dt)
		{
			base.Tick(dt);

			// The exit countdown takes precedence over everything else in Tick and ends in
			// Deactivate.
			if(0 < delayToExit)
			{
				delayToExit -= dt;
				if(0 >= delayToExit)
				{
					Deactivate();
				}

				return;
			}

			// Once the 2 second delayTimer set below runs out, the 0.5 second exit countdown
			// starts, about 2.5 seconds after the screen effect plays.
			if(0 < delayTimer)
			{
				delayTimer -= dt;
				if(0 >= delayTimer)
				{
					delayToExit = 0.5f;
				}
			}

			// While the screen effect is not playing, screenVfxDelay counts down from the 0.5 set
			// in Activate before the effect is played under the stage timer.
			if(false == ActiveScreenVfx.particleSystem.isPlaying)
			{
				screenVfxDelay-= dt;
				if(0 >= screenVfxDelay)
				{
					ActiveScreenVfx.SetActive(true);
					ActiveScreenVfx.particleSystem.Play();
					ActiveScreenVfx.transform.parent = Hud.Instance.stageTimer.transform;

					delayTimer = 2;
				}
			}

			// Keeps the effect at half the timer's current scale on every tick.
			ActiveScreenVfx.transform.localScale = Hud.Instance.stageTimer.transform.localScale / 2f;
		}

		public override void Activate(int rank, HexCoord lastBlockHc)
		{
			if(IsActive)
				return ;

			SpecialHandling();

			ObjectPool.Instance.ReleaseObject(ActiveScreenVfx);

			base.Activate(rank, lastBlockHc);
			// The bonus accumulates across activations; parameters of 10 and 15 give 25 and a
			// label of 25%.
			accBonus += GetParam(rank, 0).GetInt();
			Hud.Instance.stageTimer.Flash(1f);
			
			delayToExit = 0f;
			delayTimer = 0f;
			screenVfxDelay = 0.5f;
			
			if(false == elixirTearDrop.gameObject.activeSelf)
			{
				elixirTearDrop.gameObject.SetActive(true);	
			}
			
			elixirText.SetText(accBonus + "%");
		}

		private void OnTimeChanged(float dt)
		{
			// After a payout, accBonus is zero, so later time events do nothing until the next
			// Activate.
			if(0 >= accBonus)
				return;

			if(0.1f >= Stage.Current.PlayTimer.TimeLeft)
			{
				// For example, a Duration of 60 and an accBonus of 25 give 15, which is passed to
				// Add as -15. The bonus is then cleared so it is paid only once.
				float accTime = Stage.Current.PlayTimer.Duration * accBonus / 100f;
				Stage.Current.PlayTimer.Add(-accTime);
				accBonus = 0;

				
				ObjectPool.Instance.ReleaseObject(ActiveScreenVfx);
				ActiveScreenVfx = null;

				elixirTearDrop.gameObject.SetActive(false);

				// Only the first of the six coroutines to finish reads this flag as true and
				// spawns the block visual.
				toPlayElixirBlockEffect = true;
				for(int i = 0 ; i < elixirExpandEffect.Length; ++i)
				{
					elixirExpandEffect[i].transform.position = elixirTearDrop.transform.position;
					elixirExpandEffect[i].gameObject.SetActive(true);
					// Each coroutine runs on its own sprite's component.
					elixirExpandEffect[i].StartCoroutine(AnimElixirEffect(elixirExpandEffect[i].transform, elixirExpandPos[i]));
				}
			}			
		}

		private IEnumerator AnimElixirEffect(Transform elixirTr, Vector3 targetPos)
		{
			float time = 0;
			float duration = 0.1f;

			Vector3 startPos = elixirTr.position;
			// The target is an offset from the parent's world position, which is the stage timer.
			Vector3 endPos = elixirTr.parent.position + targetPos;

			// Each movement lasts 0.1 seconds, out and then back after a 0.2 second hold. Time
			// advances after the yield, so the last interpolation step can stop short of the end
			// point.
			while(time < duration)
			{
				elixirTr.position = Vector3.Lerp(startPos, endPos , time / duration);
				yield return new WaitForEndOfFrame();
				time += Time.deltaTime;
			}

			yield return new WaitForSeconds(0.2f);

			time = 0;
			startPos = elixirTr.position;
			endPos = elixirTr.parent.position;
			while(time < duration)
			{
				elixirTr.position = Vector3.Lerp(startPos, endPos , time / duration);
				yield return new WaitForEndOfFrame();
				time += Time.deltaTime;
			}

			if(toPlayElixirBlockEffect)
			{
				toPlayElixirBlockEffect = false;
				GameObject vfxObj = SpawnBlockVisual(1);
				for(int i = 0; i < vfxObj.transform.childCount; ++i)
				{
					Transform vfx = vfxObj.transform.GetChild(i);
					// Children whose names contain "block" are hidden; the rest of the effect
					// plays at the stage timer.
					if(vfx.name.Contains("block"))
					{
						vfx.gameObject.SetActive(false);
					}
				}
				vfxObj.transform.position = Hud.Instance.stageTimer.transform.position;
				vfxObj.particleSystem.Play();
			}
			
			elixirTr.gameObject.SetActive(false);
		}
	}
}

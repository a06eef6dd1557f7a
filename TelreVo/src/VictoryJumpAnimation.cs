using UnityEngine;

/// <summary>
/// Victory animation that moves the main and sub character icons from the HUD to the screen centre.
/// It can later shrink them into the level-up UI.
/// </summary>
public class VictoryJumpAnimation : MonoBehaviour
{
	/// <summary>
	/// 메인 캐릭터가 붙어 있는 앵커. 올라가는 동안 이동합니다
	/// </summary>
	public Transform mainAnchor;
	public Transform subAnchor;

	/// <summary>
	/// 메인 캐릭터가 붙어 있는 최종 목적지 위치(도시락 속의 밥 초상)
	/// </summary>
	public Transform mainAnimator;
	public Transform subAnimator;

	private float translateDuration;
	private float translateTimer;
	public AnimationCurve mainTranslateProgress;
	public AnimationCurve subTranslateProgress;
	public AnimationCurve moveToCharacterLevelUpProgress;

	private Vector3 mainStartPosition;
	private Vector3 subStartPosition;
	public Transform mainDestinationOffset;
	public Transform subDestinationOffset;

	private bool beginJump;
	
	private System.Action<float> tickFunc;
	public bool IsDone { get; private set; }

	private System.Action completeCallback;
	
	private Vector3 targetScale;
	private Transform targetPosition;

	// 도시락 커버 앞뒤 스프라이트
	public ex3DSprite bentoCoverBack;
	public ex3DSprite bentoCoverFront;
	
	void Awake()
	{
		IsDone = false;
	}
	
	void SetBentoBoxColor()
	{
		Vector4 bentoColor = (Vector4)ElementColor.GetHSLColor(TelreVo.Stage.Current.MyBlockElement);
		bentoCoverBack.color = bentoColor;
		bentoCoverFront.color = bentoColor;
		// 빨간색으로 되어 있는. 원래 서브 보너스 게이지 옆에 붙 볶음밥을 집어넣는 곳이다
		TelreVo.Hud.Instance.myBlockGroup.lunchboxBack.gameObject.SetActive(false);
		TelreVo.Hud.Instance.myBlockGroup.lunchboxFront.gameObject.SetActive(false);
	}

	public void Hide ()
	{
		gameObject.SetActive(false);
		TelreVo.Hud.Instance.stageClearSplash.SetActive(false);
	}
	
	public void Play()
	{
		SetBentoBoxColor();
		var hud = TelreVo.Hud.Instance;

		
		translateTimer = 0f;
		// The move lasts as long as the longer of the two curves, so neither is cut short.
		translateDuration = CurveHelper.Instance.GetDuration(mainTranslateProgress);
		translateDuration = Mathf.Max(translateDuration, CurveHelper.Instance.GetDuration(subTranslateProgress));

		gameObject.SetActive(true);

		var anim = animation;
		anim.Play();

		translateTimer = 0f;
		IsDone = false;
		beginJump = false;

		hud.myBlockGroup.mainDanceAnimator.enabled = hud.myBlockGroup.subDanceAnimator.enabled = false;

		// Start positions are captured before reparenting, so the anchors begin exactly where the
		// icons were.
		mainStartPosition = hud.characterMainIcon.transform.position;
		subStartPosition = hud.characterSubIcon.transform.position;

		mainAnchor.position = mainStartPosition;
		subAnchor.position = subStartPosition;

		hud.characterMainIcon.transform.SetParent(mainAnimator.transform);

		hud.characterSubIcon.transform.SetParent(subAnimator.transform);

		// Movement waits until the animation event sets beginJump.
		tickFunc = TranslateIntoBento;
	}

	/// <summary>
	/// 도시락에 사용했던 재료가 레벨업 UI로 이동하는 연출에 사용된다
	/// </summary>
	/// <param name="position"></param>
	/// <param name="scale"></param>
	/// <param name="callback"></param>
	public void ShrinkToCharacterLevelUp(Transform position, Vector3 scale, System.Action callback)
	{
		completeCallback = callback;
		translateTimer = 0;
		translateDuration = 0.5f;
		IsDone = false;
		targetPosition = position;
		targetScale = scale;
		mainStartPosition = transform.position;
		TelreVo.Hud.Instance.stageClearSplash.SetActive(false);
		tickFunc = ShrinkToCharacterXP;
	}

	public void Tick(float dt)
	{
		if (tickFunc != null)
		{
			tickFunc(dt);
		}
	}

	/// <summary>
	/// 도시락에 사용했던 재료가 레벨업 UI로 이동하는 연출에 사용된다
	/// </summary>
	/// <param name="dt"></param>
	void ShrinkToCharacterXP(float dt)
	{
		// Early return keeps the callback from firing more than once after completion.
		if (translateTimer >= translateDuration)
			return;

		translateTimer += dt;
		// t can slightly exceed 1 on the last frame. The curve is evaluated there as is.
		float t = translateTimer / translateDuration;
		float p = moveToCharacterLevelUpProgress.Evaluate(t);

		Vector3 pos = Vector3.Lerp(mainStartPosition, targetPosition.position, p);
		transform.position = pos;
		pos = Vector3.Lerp(Vector3.one, targetScale, p);
		transform.localScale = pos;

		if (translateTimer >= translateDuration)
		{
			IsDone = true;
			if (completeCallback != null)
			{
				completeCallback();
			}
			gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// 승리연출시 화면 중앙에 캐릭터 이미지를 보여줄때 사용하는 이동 애니메이션.
	/// 도시락에 들어가는 연출이 아니다
	/// </summary>
	/// <param name="dt"></param>
	void TranslateIntoBento(float dt)
	{
		if (!beginJump)
		{
			return;
		}

		// Once the move finishes, IsDone follows the legacy animation, so it becomes true only
		// after that clip stops.
		if (translateTimer > translateDuration)
		{
			IsDone = !animation.isPlaying;

			return;
		}
		
		translateTimer += dt;

		float t = translateTimer/translateDuration;
		float p = mainTranslateProgress.Evaluate(t);

		// Destinations are local positions of the offset transforms, used directly as world
		// targets for the anchors.
		var pos = Vector3.Lerp(mainStartPosition, GetMainDestination(), p);
		mainAnchor.position = pos;

		p = subTranslateProgress.Evaluate(t);
		pos = Vector3.Lerp(subStartPosition, GetSubDestination(), p);
		subAnchor.position = pos;

		// Shows the splash and plays its sound only once, on the first frame at or past the end.
		if(t >= 1f && TelreVo.Hud.Instance.stageClearSplash.activeSelf == false)
		{
			TelreVo.Hud.Instance.stageClearSplash.SetActive(true);

			// 소리 재생
			AudioUtils.FireCustomEvent("StageClearSplash");
		}
	}

	Vector3 GetMainDestination()
	{
		if (Player.Instance.UserState.DidHaveMySub == false)
		{
			// 서브가 없으면 메인이 가로 가운데에 위치한다
			Vector3 v = mainDestinationOffset.localPosition;
			// Zeroing x centres the main icon horizontally when there is no sub.
			v.x = 0;
			return v;
		}
		else
		{
			// 서브가 있으면 지정된 위치를 그대로 사용한다.
			return mainDestinationOffset.localPosition;
		}
	}

	Vector3 GetSubDestination()
	{
		return subDestinationOffset.localPosition;
	}

	/// <summary>
	/// 캐릭터 도착 지점에 따른 연출 애니메이션 호출
	/// </summary>
	void AnimationEventBeginJump()
	{
		// Called by an animation event. Until then TranslateIntoBento does nothing.
		beginJump = true;
	}
}

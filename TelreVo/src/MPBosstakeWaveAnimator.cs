/*
 * Runs a modal cutscene in which a stage boss carries away friends' rockets, as a single-instance
 * component whose Update drives a small state machine. InitializeWithStageId must run first, since
 * it loads the boss face and creates the friend and rocket lists that every later call reads.
 * StartBossTakeAnimationForFriend records a friend, pauses the stage and enters the left-to-center
 * state. Tick then moves through three timed phases (rockets fly in under the boss, boss and
 * rockets leave right, friends fly back) and finishes by unpausing. The phases share m_fTime and
 * the rocket positions cached between them.
 */
using UnityEngine;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Game.Shared;
using TelreVo.Math;

public class MPBosstakeWaveAnimator : MonoBehaviour
{
	/// <summary>
	/// Tick acts only on the three MBWA_FRIEND_* states; in any other state it does nothing.
	/// </summary>
	public enum State
	{
		MBWA_START,
		MBWA_ME_FURBALL,
		MBWA_FRIEND_BOSS_LEFT_TO_CENTER,
		MBWA_FRIEND_BOSS_ROCKETS_CENTER_TO_RIGHT,
		MBWA_FRIEND_RETURN_TO_HUD,
		MBWA_DONE
	}

	public SpriteRenderer SpriteBossFace;
	public ex3DSprite SpriteBossIncomingLabel;
	public GameObject[] RocketAnchor;
	public AnimationCurve rocketCenterInPosCurve;
	public AnimationCurve rocketCenterInScaleCurveX;
	public AnimationCurve rocketCenterInScaleCurveY;
	public AnimationCurve rocketCenterOutPosCurve;
	public AnimationCurve rocketCenterOutScaleCurveX;
	public AnimationCurve rocketCenterOutScaleCurveY;
	public AnimationCurve bossCenterOutPosCurve;
	public AnimationCurve bossCenterOutRotCurve;

	/// <summary>
	/// Set only by the first Awake while it is still null, but OnDestroy clears it for any
	/// instance.
	/// </summary>
	public static MPBosstakeWaveAnimator Instance { get; private set; }
	public State CurrentState { get; private set; }


	eStageId m_eStageId;                            /// 스테이지 고유 Id 
	eCharacterId m_eBossId;                         /// 보스툭의 캐릭터 Id    
	public int m_iBossLevel;                        /// 보스툭의 레벨
	eSkillId m_eBossSkillId;                        /// 보스툭의 스킬 Id
	int m_iBossSkillLevel = 0;                      /// 보스툭의 스킬 레벨
	/// <summary>
	/// Z value given to every position computed in the tick phases.
	/// </summary>
	float m_fZDepth = -310;

	List<MultiplayerStageFriend> takenFriendList;
	List<GameObject> rocketList;

	float m_fTime;
	/// <summary>
	/// Half the boss sprite's width, recomputed on every left-to-center tick and reused as the
	/// rocket spacing when they leave.
	/// </summary>
	float m_fDistanceBetweenRocket;

	Animation m_pAnimFurball;

	Animation m_pAnimBossLeftToCenter;
	
	Animation m_pAnimFriendFlyOut;

	Animation m_pAnimFriendReturnToHud;


	Vector3 m_vecBossCenterPos;
	Vector3 m_vecBossRightPos;
	Vector3 m_vecRocketRightPos;
	Vector3[] m_vecRocketsCenterPos;

	/// <summary>
	/// Local scale of the first instantiated rocket, applied to every later copy.
	/// </summary>
	Vector3 m_vecRocketScale;


	#region test
	public void TestStartAnimatingEnterBoss ()
	{
		SpriteBossFace.gameObject.SetActive(true);
		
		for (int nCounter = 0; nCounter<RocketAnchor.Length; ++nCounter)
		{
			RocketAnchor[nCounter].SetActive(true);
		}

		Animation animation = gameObject.GetComponent<Animation>();
		animation.Play("MpBossFurball");
	}

	#endregion


	void Awake()
	{
		if(Instance == null)
		{
			Instance = this;

			CurrentState = State.MBWA_START;
		}
	}  
	
	void OnDestroy()
	{
		Instance = null;
	}
	
	/// <summary>
	/// Calling this again replaces both lists and drops earlier friends; the lists are created even
	/// when FindBoss fails, but then no face is loaded.
	/// </summary>
	public void InitializeWithStageId(eStageId stageId)
	{
		m_eStageId = stageId;

		bool bFind = StageUtils.FindBoss(m_eStageId, out m_eBossId, out m_iBossLevel, out m_eBossSkillId, out m_iBossSkillLevel);
		if(bFind)
		{
			StageCharacter.LoadFaceIntoSprite(SpriteBossFace, m_eBossId, m_eBossSkillId, m_iBossSkillLevel, true);
		}

		takenFriendList = new List<MultiplayerStageFriend>();
		rocketList = new List<GameObject>();

	}

	public int GetEngagedCount()
	{
		return takenFriendList.Count;
	}

	/// <summary>
	/// Ends dragging and pauses the stage; ExitModal undoes the pause and dark field when the
	/// return phase ends.
	/// </summary>
	void EnterModal ()
	{
		Stage.Current.Board.EndDragInput();
		Stage.Current.Pause = true;

		Hud.Instance.MultiplayerDarkFieldHighPriority(true, Hud.DarkFieldColorDeep);
	}
	
	void ExitModal ()
	{
		Stage.Current.Pause = false;

		Hud.Instance.MultiplayerDarkFieldHighPriority(false, Hud.DarkFieldColor);
	}

	/// <summary>
	/// Shows one anchor per rocket taken so far, e.g. 4 anchors and 2 rockets leave anchors 0 and 1
	/// on and 2 and 3 off.
	/// </summary>
	public void StartBossTakeAnimationForMe()
	{
		SpriteBossFace.gameObject.SetActive(true);
	
		for (int nCounter = 0; nCounter < RocketAnchor.Length; ++nCounter)
		{
			if(nCounter < rocketList.Count)
			{
				RocketAnchor[nCounter].SetActive(true);
			}
			else
			{
				RocketAnchor[nCounter].SetActive(false);
			}
		}

		m_pAnimFurball = gameObject.GetComponent<Animation>();
		m_pAnimFurball.Play("MpBossFurball");
	}

	/// <summary>
	/// Does nothing when the friend or its rocket is null or every anchor is used; the new copy
	/// goes to the anchor indexed by the count before this friend is added.
	/// </summary>
	public void StartBossTakeAnimationForFriend(MultiplayerStageFriend pFriend)
	{
		if(pFriend == null || pFriend.RocketObject == null)
		{
			return;
		}
		else if(takenFriendList.Count >= RocketAnchor.Length)
		{
			return;
		}

		GameObject rocket = (GameObject)Instantiate(pFriend.RocketObject);
		GameObject rocketAnchor = RocketAnchor[takenFriendList.Count];
		rocket.transform.parent = rocketAnchor.transform;
		rocket.transform.localPosition = Vector3.zero;
		// Only the first copy keeps its prefab scale; later copies are forced to match it.
		if(takenFriendList.Count == 0)
		{
			m_vecRocketScale = rocket.transform.localScale;
		}
		else
		{
			rocket.transform.localScale = m_vecRocketScale;
		}
		rocket.transform.localRotation = Quaternion.identity;

		for (int nCounter = 0; nCounter < RocketAnchor.Length; ++nCounter)
		{
			RocketAnchor[nCounter].SetActive(false);
		}

		SpriteBossFace.gameObject.SetActive(true);

		m_pAnimBossLeftToCenter = gameObject.GetComponent<Animation>();
		m_pAnimBossLeftToCenter.Play("MPBossLeftToCenter");
		AudioUtils.FireCustomEvent("MPEnemySpawn00");

		// Runs before the Add below, so it replays the fly-out and hides the boss indicator only
		// for friends taken earlier; the new friend's fly-out animation is kept for the tick
		// phase.
		for (int nCounter = 0; nCounter < takenFriendList.Count; ++nCounter)
		{
			takenFriendList[nCounter].EnableBossIndicator(false);
			takenFriendList[nCounter].PlayAnimationFlyout();
		}

		m_pAnimFriendFlyOut = pFriend.PlayAnimationFlyout();

		rocketList.Add(rocket);
		takenFriendList.Add(pFriend);

		m_fTime = 0.0f;

		CurrentState = State.MBWA_FRIEND_BOSS_LEFT_TO_CENTER;

		EnterModal();
	}

	/// <summary>
	/// At exactly four friends this replays the sequence without adding a rocket or entering modal
	/// mode; otherwise it defers to the normal path.
	/// </summary>
	public void TestStartBossTakeAnimationForFriend(MultiplayerStageFriend pFriend)
	{
		if(takenFriendList.Count == 4)
		{
			for (int nCounter = 0; nCounter < RocketAnchor.Length; ++nCounter)
			{
				RocketAnchor[nCounter].SetActive(false);
			}
			
			SpriteBossFace.gameObject.SetActive(true);
			
			m_pAnimBossLeftToCenter = gameObject.GetComponent<Animation>();
			m_pAnimBossLeftToCenter.Play("MPBossLeftToCenter");
			
			for (int nCounter = 0; nCounter < takenFriendList.Count; ++nCounter)
			{
				takenFriendList[nCounter].PlayAnimationFlyout();
			}
			
			m_pAnimFriendFlyOut = pFriend.PlayAnimationFlyout();
			
			m_fTime = 0.0f;
			
			CurrentState = State.MBWA_FRIEND_BOSS_LEFT_TO_CENTER;
		}
		else
		{
			StartBossTakeAnimationForFriend(pFriend);
		}
	}

	void Update ()
	{
		Tick(Time.deltaTime);
	}

	/// <summary>
	/// Public so the sequence can also be stepped with an external delta instead of Update.
	/// </summary>
	public void Tick (float dt)
	{
		switch(CurrentState)
		{
		case State.MBWA_FRIEND_BOSS_LEFT_TO_CENTER:
			TickBossLeftToCenter(dt);
			break;
		case State.MBWA_FRIEND_BOSS_ROCKETS_CENTER_TO_RIGHT:
			TickBossRocketsCenterToRight(dt);
			break;
		case State.MBWA_FRIEND_RETURN_TO_HUD:
			TickFriendReturnToHud(dt);
			break;
		}	
	}

	void TickBossLeftToCenter (float dt)
	{
		if(!m_pAnimFriendFlyOut.isPlaying)
		{
		}

		// m_fTime stays at zero until the boss slide animation stops, so the fly-in timing starts
		// from that moment.
		if(!m_pAnimBossLeftToCenter.isPlaying)
		{
			///시작하자마자 브라방보스로 보스로 당겨지는 사운드 출력
			if(m_fTime < dt)
			{
				AudioUtils.FireCustomEvent("TotalGachaUpWrapperFlyIn");
			}



			float param_total_time = 1.0f;
			float t = m_fTime / param_total_time;

			m_fDistanceBetweenRocket = SpriteBossFace.sprite.bounds.size.x * 0.5f;
			
			float bossHalfHeight = SpriteBossFace.sprite.bounds.size.y * 0.5f;

			Vector3 rocketLeftPos = Vector3.left * (float)Screen.width * 3.0f - Vector3.up * bossHalfHeight + Vector3.forward * m_fZDepth;
			Vector3 rocketCenterPos = Vector3.zero - Vector3.up * bossHalfHeight + Vector3.forward * m_fZDepth;

			// Centers the row, e.g. 3 friends with spacing d shift the center right by d, giving
			// targets at d, 0 and -d.
			rocketCenterPos += Vector3.right * (float)(takenFriendList.Count - 1) * (m_fDistanceBetweenRocket*0.5f);
				
			m_vecRocketsCenterPos = new Vector3 [takenFriendList.Count];

			for (int nCounter = 0; nCounter<takenFriendList.Count ; ++nCounter)
			{
				// The start offset accumulates, so with spacing d the rockets start 0, d and 3d
				// further left.
				rocketLeftPos += Vector3.left * (float)nCounter * m_fDistanceBetweenRocket;
				m_vecRocketsCenterPos[nCounter] = rocketCenterPos + Vector3.left * (float)nCounter * m_fDistanceBetweenRocket;

				// t can pass 1 on the last tick, so it is clamped before the curves are evaluated.
				float f_t = Mathf.Clamp01(t);

				takenFriendList[nCounter].RocketObject.transform.position = TelreVo.Math.Utils.Lerp(rocketLeftPos, m_vecRocketsCenterPos[nCounter], rocketCenterInPosCurve.Evaluate(f_t), false);
				takenFriendList[nCounter].RocketObject.transform.localScale = new Vector3(rocketCenterInScaleCurveX.Evaluate(f_t), rocketCenterInScaleCurveY.Evaluate(f_t), 1.0f);
			}

			// 이동 끝남
			if(t > 1.0f)
			{
				m_fTime = 0.0f;

				m_vecBossCenterPos = SpriteBossFace.transform.position;
				m_vecBossCenterPos.z = m_fZDepth;
				m_vecBossRightPos = Vector3.right * (float)Screen.width * 6.0f - Vector3.up * SpriteBossFace.transform.position.y + Vector3.forward * m_fZDepth;
				m_vecRocketRightPos = Vector3.right * (float)Screen.width * 6.0f - Vector3.up * bossHalfHeight + Vector3.forward * m_fZDepth;
				
				CurrentState = State.MBWA_FRIEND_BOSS_ROCKETS_CENTER_TO_RIGHT;

				AudioUtils.FireCustomEvent("MPEnemySpawn03");

			}
			// 이동 중
			else
			{	
				m_fTime += dt;
			}
		}
	}

	void TickBossRocketsCenterToRight (float dt)
	{
		float param_total_time = 1.0f;
		float t = m_fTime / param_total_time;
		
		SpriteBossFace.transform.position	   = TelreVo.Math.Utils.Lerp(m_vecBossCenterPos,	m_vecBossRightPos,	bossCenterOutPosCurve.Evaluate(t),	false);
		Quaternion q = Quaternion.Euler(0.0f, 0.0f, 45.0f);
		SpriteBossFace.transform.localRotation = Quaternion.Lerp(Quaternion.identity, q, bossCenterOutRotCurve.Evaluate(t));
		

		for (int nCounter = 0; nCounter <takenFriendList.Count; ++nCounter)
		{
			Vector3 fromRocketPos = m_vecRocketsCenterPos[nCounter];
			// Friend 0 gets the largest offset, e.g. 3 friends land 3d, 2d and d right of the
			// rocket endpoint.
			Vector3 toRocketPos = m_vecRocketRightPos + Vector3.right * (float)(takenFriendList.Count - nCounter) * m_fDistanceBetweenRocket;
			takenFriendList[nCounter].RocketObject.transform.position = TelreVo.Math.Utils.Lerp(fromRocketPos, toRocketPos, rocketCenterOutPosCurve.Evaluate(t), false);
			takenFriendList[nCounter].RocketObject.transform.localScale = new Vector3(rocketCenterInScaleCurveX.Evaluate(t), rocketCenterInScaleCurveY.Evaluate(t), 1.0f);
		}
		
		if(t > 1.0f)
		{
			for (int nFriendCounter=0; nFriendCounter<takenFriendList.Count; ++nFriendCounter)
			{
				// Only the last friend's fly-in animation is kept, and the next phase waits on
				// that one alone.
				m_pAnimFriendReturnToHud = takenFriendList[nFriendCounter].PlayAnimationFlyin();
			}
			
			m_fTime = 0.0f;
			CurrentState = State.MBWA_FRIEND_RETURN_TO_HUD;
		}

		// Also runs on the tick that switches state, but the return phase does not read m_fTime.
		m_fTime += dt;
	}

	void TickFriendReturnToHud (float dt)
	{
		// Once the kept fly-in stops, boss indicators come back on for all taken friends and the
		// stage resumes.
		if(!m_pAnimFriendReturnToHud.isPlaying)
		{
			for (int nFriendCounter=0; nFriendCounter<takenFriendList.Count; ++nFriendCounter)
			{
				takenFriendList[nFriendCounter].EnableBossIndicator(true);
			}

			CurrentState = State.MBWA_DONE;

			ExitModal();
		}
	}
}

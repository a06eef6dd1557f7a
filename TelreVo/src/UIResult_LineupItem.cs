/*
 * Drives one icon in a result-screen lineup: a monster, flag, treasure or star stick that is
 * sorted, reacts to hits and plays coroutine animations. CompareTo orders items by LineupSeq and
 * then by ItemType. OnHit branches on SeqId: a collected item flies toward Target, and a stopper
 * tells the UIResult_Lineup on Target to end scrolling. In both cases subscribers to OnHitEvent
 * then receive the item's world position. BeHappy, Revive and the fly routines move the transform
 * and reparent Shadow while they run. SetBubble starts a pulsate coroutine, and MoveToTarget stops
 * it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Game.Shared;

public class UIResult_LineupItem : UIEntity, IComparable
{
	public enum ItemType
	{
		None = 0,
		Monster,
		Flag,
		Treasure,
		StarStick,
		StarStickHint,
	}

	/// <summary>
	/// The declaration order is the sort order used by CompareTo, so reordering members reorders
	/// the lineup.
	/// </summary>
	public enum LineupSeq
	{
		None = 0,
		DeadMonster,
		DeadFlagStopper,
		DeadFlagBearer,
		CollectedItem,
		NonCollectedOldItem,
		Stopper,
		AliveMonster,
		AliveFlagBearer,
		RankedFriend,
		NonCollectedItem,
	}

	public delegate void OnHitHandler(Vector3 pos);
	public event OnHitHandler OnHitEvent;

    public UICharacterIcon icon;
	public Animation iconAnim;
	public Transform pole;
	public UITextMeshShadow scoreHint;
	public UITextMeshShadow textBubble;
	public ex3DSprite bubble;

	public Transform Shadow { get; set; }
	public Transform Target { get; set; }
	public Vector3 RootPos { get; set; }
	public float OffsetX { get; set; }

	public ItemType TypeId { get; set; }
	public LineupSeq SeqId { get; set; }
	public bool IsNewlyCollected { get; set; }
	public bool IsUnlocked { get; set; }
	public bool IsBubbleSet { get; private set; }

	public float tiltMaxSpeed = 300f;
	public float tiltAcceleration = 10f;

	private Coroutine pulsateAnim = null;
	
	/// <summary>
	/// Casts directly, so a non-lineup object throws InvalidCastException. Example: DeadMonster (1)
	/// against Stopper (6) gives -5, so the dead monster sorts first. Ties inside CollectedItem or
	/// NonCollectedItem fall back to TypeId, so Flag (2) sorts before Treasure (3). Any other tie
	/// returns 0.
	/// </summary>
	public int CompareTo(object other)
	{
		UIResult_LineupItem item = (UIResult_LineupItem) other;	
		int result = SeqId - item.SeqId;
		
		if (result == 0)
		{
			if (SeqId == LineupSeq.CollectedItem || SeqId == LineupSeq.NonCollectedItem)
			{
				result = TypeId - item.TypeId;
			}
		}
		return result;
	}

	public void Set(eCharacterId charId, int skill_lv)
	{
		icon.Set(charId, 1, skill_lv, UICharacterIconSetOptions.None, false, false, true);
		// Copies the icon sprite's bounds into boundingSize, which is inherited from UIEntity, so
		// the lineup can size this item.
		Bounds bounds = icon.sprite.sprite.bounds;
		base.boundingSize = bounds.size;
	}

	public void SetBubble()
	{
		// already set or not
		if (!IsBubbleSet)
		{
			bubble.gameObject.SetActive(true);

			// set ( TEXT )
			if (TypeId == ItemType.Treasure)
			{
				textBubble.SetText(eLocalizationId.Stage_Item_TreasureBox);
			}
			else
			{
				// Every type other than Treasure gets star stick text. The variant depends on
				// whether the current stage has spawned any star sticks yet.
				eLocalizationId id = Stage.Current.Logic.SpawnedStarStickCount == 0 ? eLocalizationId.Stage_Item_StarStick : eLocalizationId.Stage_Item_StarStick_2;
				textBubble.locId = id.ToString();
				textBubble.SetText(id);
			}

			// set ( BUBBLE )
			bubble.customSize = true;
			bubble.height = 130f;
			// The bubble width follows the rendered text: text width plus one character size plus
			// 100 units of padding.
			bubble.width = textBubble.GetSize().x + textBubble._characterSize + 100f;

			// pulsate
			Pulsate(ref pulsateAnim);

			// already set
			IsBubbleSet = true;
		}
	}
	
	/// <summary>
	/// Only shows or hides the bubble and leaves IsBubbleSet alone, so a hidden bubble is not
	/// reshown by a later SetBubble.
	/// </summary>
	public void ToggleBubble(bool isShow)
	{
		if (bubble != null)
		{
			bubble.gameObject.SetActive(isShow);
		}
	}

	public void UpdateBoundFromEx3DSprite()
	{
		// Replaces boundingSize with the width and height of the ex3DSprite on this same object.
		ex3DSprite sprite = GetComponent<ex3DSprite>();
		boundingSize.x = sprite.width;
		boundingSize.y = sprite.height;
	}

	public void OnHit()
	{
		switch (SeqId)
		{
			case LineupSeq.CollectedItem : MoveToTarget(); break;
			case LineupSeq.Stopper : EndScroll(); break;
		}
		
		if (OnHitEvent != null)
		{
			OnHitEvent(transform.position);
		}
	}
	
	public void BeHappy()
	{
		StartCoroutine(CoBeHappy());
	}
	
	/// <summary>
	/// Loops forever until the MonoBehaviour stops it. Shadow is moved to the parent so it does not
	/// inherit the sway rotation, and it follows only the x position. The rotation blend and the x
	/// blend (±100 units) ping-pong through [0,1]. Example: moveMid starts at 0.5 and rises 0.05
	/// per frame, so it passes 1 after 11 frames and reverses. At each reversal the rotation resets
	/// and the idle clip plays before swaying resumes.
	/// </summary>
	private IEnumerator CoBeHappy()
	{
		Shadow.parent = transform.parent;

		// Items scaled above 3 on x count as bosses and sway only ±0.25 instead of ±1 in look
		// direction.
		bool isBoss = (transform.localScale.x > 3f);
		Vector3 rotateStart = new Vector3(isBoss ? -0.25f : -1f, 1f, 0f);
		Vector3 rotateEnd = new Vector3(isBoss ? 0.25f : 1f, 1f, 0f);
		float rotateMid = 0.5f;
		float rotateSpeed = UnityEngine.Random.Range(0.1f, 0.25f);

		Vector3 moveStart = transform.localPosition + new Vector3(-100f, 0f, 0f);
		Vector3 moveEnd = transform.localPosition + new Vector3(100f, 0f, 0f);
		float moveMid = 0.5f;
		float moveSpeed = 0.05f;
		
		while (true)
		{
			rotateMid += rotateSpeed;
			// The speed flips only after the value leaves [0,1]; Vector3.Lerp clamps t, so the
			// small overshoot does not over-rotate.
			if (rotateMid < 0f || rotateMid > 1f)
			{
				rotateSpeed *= -1f;
			}

			moveMid += moveSpeed;
			if (moveMid < 0f || moveMid > 1f)
			{
				moveSpeed *= -1f;
				transform.rotation = Quaternion.identity;
				yield return StartCoroutine(WaitForAnim(iconAnim, "ResultHeroIdle", 666f / 1000f));
			}

			Vector3 lookDir = Vector3.Lerp(rotateStart, rotateEnd, rotateMid);
			transform.rotation = Quaternion.LookRotation(Vector3.forward, lookDir);

			Vector3 newPos = Vector3.Lerp(moveStart, moveEnd, moveMid);
			transform.localPosition = newPos;
			newPos.y = Shadow.localPosition.y;
			newPos.z = Shadow.localPosition.z;
			Shadow.localPosition = newPos;
			
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Plays a clip at a chosen speed and waits roughly its scaled length. Example: a 1 s clip at
	/// speed 0.666 waits about 1.5 s. The local position is saved and restored afterwards, so any
	/// displacement from the clip does not persist.
	/// </summary>
	private IEnumerator WaitForAnim(Animation anim, string clipName, float speed = 1)
	{
		Vector3 pos = anim.transform.localPosition;
		
		anim[clipName].normalizedSpeed = speed;
		float time = anim[clipName].length / speed;

		anim.Stop();
		anim.Play(clipName);
		
		while (time > 0)
		{
			time -= Time.deltaTime;
			yield return null;
		}
		
		anim.Stop();	
		anim.transform.localPosition = pos;
	}
	
	public void Revive(eCharacterId charId, int skillLvl)
	{
		StartCoroutine(CoRevive(charId, skillLvl));
	}
	
	/// <summary>
	/// Eases the rotation back to identity over 0.3 s, then hops up 150 units and back along a
	/// 3-point spline over 0.5 s. At the apex (half the duration) the icon is swapped for a higher
	/// visual rank. The item finally snaps to its start position and takes Shadow back as a child.
	/// </summary>
	private IEnumerator CoRevive(eCharacterId charId, int skillLvl)
	{
		Shadow.parent = transform.parent;
		Quaternion rotFrom = transform.rotation;

		float time = 0f;
		float duration = 0.3f;
		while (time < duration)
		{
			transform.rotation = Quaternion.Lerp(rotFrom, Quaternion.identity, time/duration);

			time += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}

		transform.rotation = Quaternion.identity;

		// position animation
		Spline.Path path = new Spline.Path();
		path.path = new Vector3[3];
		path.path[0] = path.path[2] = transform.localPosition;
		path.path[1] = path.path[0] + new Vector3(0f, 150f, 0f);

		time = 0; 
		duration = 0.5f;

		while (time < duration/2)
		{
			transform.localPosition = Spline.Interp(path, time/duration, EasingType.Linear, true, true);
			yield return new WaitForEndOfFrame();
			time += Time.deltaTime;
		}

		// grade
		eSkillId skillId = GameData.Instance.CharacterData.GetProperties(charId).skillId;
		int visualRank = GameData.Instance.SkillData.GetVisualRank(skillId, skillLvl);
		// Raises the rank by one and clamps it to 1–4. Example: rank 4 stays 4, and rank 0 becomes
		// 1.
		visualRank = Mathf.Clamp(visualRank += 1, 1, 4);
		// The icon is set with the lowest skill level for that rank, not the original skillLvl.
		int skillMinLv = GameData.Instance.SkillData.GetMinLevelForViusalRank(skillId, visualRank);
       	icon.Set(charId.ToString(), skillMinLv);

		// position animation
		while (time < duration)
		{
			transform.localPosition = Spline.Interp(path, time/duration, EasingType.Linear, true, true);
			yield return new WaitForEndOfFrame();
			time += Time.deltaTime;
		}
		transform.localPosition = path.path[2];
		Shadow.parent = transform;
	}

	public void MoveToTarget()
	{
		// Without a Target the hit does nothing, and the pulsate keeps running.
		if (Target == null)
		{
			return;
		}

		if (IsNewlyCollected)
		{
			// Clears the sprite's clip and reparents to Target's parent, so the flight path runs
			// in the same space as Target.
			GetComponent<ex3DSprite>().SetClip(null);
			transform.parent = Target.parent;

			StartCoroutine(FlyNewlyCollectedItem());			
		}
		else
		{
			StartCoroutine(FlyOldCollectedItem());
		}
		
		if (pulsateAnim != null)
		{
			StopCoroutine(pulsateAnim);
		}
	}
	
	private IEnumerator FlyNewlyCollectedItem()
	{
		// Target is hidden only after the 1 s curved flight finishes.
		yield return StartCoroutine(transform.PathTo(transform.GetCurvePath(transform.position, Target.position), 1f, EasingType.Quadratic, true, true));		
		Target.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Rises 100 units over 1 s, then bursts and shows the score hint. The hint is empty for types
	/// other than Flag, Treasure and StarStick. The hint then fades over 1 s while the item rises
	/// another 200 units.
	/// </summary>
	private IEnumerator FlyOldCollectedItem()
	{
		Vector3 startPos = transform.localPosition;
		Vector3 endPos = startPos;
		
		// 1. move up.
		endPos.y += 100f;
		yield return StartCoroutine(transform.LocalMoveTo(startPos, endPos, 1.00f));
		
		// 2. more up and out.
		startPos = endPos;
		endPos.y += 200f;
		
		ex3DSprite spr = GetComponent<ex3DSprite>();
		exClipping clipper = spr.clip;
		if(clipper == null)
		    clipper = transform.parent.parent.GetComponent<exClipping>(); // for stopper clip
		
		string scoreStr = String.Empty;
		switch (TypeId)
		{
			case ItemType.Flag : scoreStr = GameDefinitions.DEF_SCORE_ALLCLEAR_ADD_AMT.ToString(); break;
			case ItemType.Treasure : scoreStr = GameDefinitions.DEF_SCORE_TREASUREBOX_ADD_AMT.ToString(); break;
			case ItemType.StarStick : scoreStr = GameDefinitions.DEF_SCORE_STARSTICK_ADD_AMT.ToString(); break;
		}
		ObjectPool.Instance.SpawnObject(BoardVfx.Instance.starBurstFx, transform.position);
		scoreHint.gameObject.SetActive(true);
		scoreHint.SetText(scoreStr);

		clipper.Add(this.gameObject);
		// The object is added to the clipper and its own sprite is disabled, so the rising item is
		// drawn through that clipper.
		spr.enabled = false;
		
		yield return new WaitForSeconds(1);
		StartCoroutine(FadeAlpha(scoreHint, 1, 1, 0));

		yield return StartCoroutine(transform.LocalMoveTo(startPos, endPos, 1));
	}

	/// <summary>
	/// Lerps the text alpha and the alpha of its first child ex3DSprite together. The end values
	/// are set after the loop so the final frame is exact. A duration of 0 skips the loop entirely.
	/// </summary>
	public IEnumerator FadeAlpha(UITextMeshShadow tms, float duration, float startAlpha, float endAlpha)
	{
		ex3DSprite sprite = tms.GetComponentInChildren<ex3DSprite>();
		
		float time = 0f;
		Color startColor = sprite.color;
		Color endColor = startColor;
		startColor.a = startAlpha;
		endColor.a = endAlpha;
		
		while (time < duration)
		{
			float mid = time/duration;
			tms.SetAlpha(Mathf.Lerp(startAlpha, endAlpha, mid));
			sprite.color = Color.Lerp(startColor, endColor, mid);

			yield return new WaitForEndOfFrame();
			time += Time.deltaTime;
		}
		
		tms.SetAlpha(endAlpha);
		sprite.color = endColor;
	}
	
	private void EndScroll()
	{
		// Requires Target to carry a UIResult_Lineup.
		Target.GetComponent<UIResult_Lineup>().EndScrollMovement();
	}

	public void ClearEventListener()
	{
		OnHitEvent = null;
	}

	/// <summary>
	/// Stops the previous routine first and writes the new one back through ref, so the field
	/// always holds the latest pulsate. The scale pulses between 1 and 1.25 on x and y, with z kept
	/// at 1.
	/// </summary>
	private void Pulsate(ref Coroutine routine)
	{
		if (routine != null)
		{
			StopCoroutine(routine);
		}
		
		routine = StartCoroutine(transform.AnimPulsate(Vector3.one, new Vector3(1.25f, 1.25f, 1f), 2.25f));
	}
}

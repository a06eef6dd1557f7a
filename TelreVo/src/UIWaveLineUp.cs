/*
 * Shows upcoming enemies as a row of icons: at most four stand in the line, and the rest wait in a
 * queue whose size is shown on a counter along with a home marker. Each spawned icon is a Node
 * that flies along a spline from the entry anchor, jiggles, and then sits in the line. Update
 * ticks every Node each frame and moves queued Nodes into the line when a slot frees. Dequeue
 * removes the line icon matching a given StageMonster and returns its position, and
 * PrimeForDequeue marks such an icon beforehand. Icon targets come from the HUD anchors in single
 * player and from the wave progress bar in multiplayer.
 */
using UnityEngine;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Game.Shared;

public class UIWaveLineUp : MonoBehaviour 
{
	private const float Width = 90.0f;
	private const int MaxCharacters = 4;
	public GameObject characterPrefab;
	public GameObject leaderFlag;
	/// <summary>
	/// Length of the fly-in curve, read by every Node on each tick while flying; zero means no
	/// fly-in.
	/// </summary>
	private float FlyInDuration;
	private Vector3 setter;
	private List<Node> lineup;
	private List<Node> queue;
	public AnimationCurve flyScaleCurve, flyInSpeedCurve, jiggleCurve;
	public Transform home;
	public UITextMeshShadow excessCounter;
	public GameObject burstPrefab;
	public enum Anchors {
		Root,
		Entry,
		Home,
		Position,
	}
	public GameObject container;

	private void Awake()
	{
		lineup = new List<Node>();
		queue = new List<Node>();
		FlyInDuration = CurveHelper.Instance.GetDuration(flyInSpeedCurve);
		waitSync = true;
	}
	/// <summary>
	/// True when every lineup Node is Ready or InLine, relying on the order of State; an empty
	/// lineup gives true.
	/// </summary>
	public bool AllReady()
	{
		for (int i = 0; i < lineup.Count; i++)
			if (lineup[i].state < Node.State.Ready)
				return false;
		return true;
	}
	public bool waitSync { get; set; }
	private void Update()
	{
		// A lineup Node that becomes Ready is put in line at once; lineup Nodes use slots 0 to 3.
		for (int i = 0; i < lineup.Count; i++)
		{
			lineup[i].Tick(Time.deltaTime, GridFinalPosition(i));
			if (lineup[i].state == Node.State.Ready)
			{
				lineup[i].OnEnter();
				lineup[i].state = Node.State.InLine;
			}
		}
		// Fills free slots from the front of the queue. The counter shows what remains, and the
		// home marker is hidden once the queue is empty.
		while (lineup.Count < MaxCharacters &&
			queue.Count > 0)
		{
			//add to lineup
			var cur = queue[0];
			queue.RemoveAt(0);
			lineup.Add(cur);
			cur.OnEnter();
			//last lineup with remaining queue
			if (queue.Count > 0)
				excessCounter.SetText(queue.Count.ToString());
			else
				home.gameObject.SetActive(false);
		}
		//excess for display only
		for (int i = 0; i < queue.Count; i++)
		{
			queue[i].Tick(Time.deltaTime, GridFinalPosition(MaxCharacters + i));
		}
		//excess token is dynamic
		var h = TelreVo.Hud.Instance;
		// Re-read every frame so the marker follows the HUD anchor.
		home.position = h.GetWaveLineUpAnchor(Anchors.Home).position;
	}

	/// <summary>
	/// Restarts the bounce on the front wave's icons each time the object is enabled.
	/// </summary>
	private void OnEnable()
	{
		// initiate pulsating
		PrimeNextWave();
	}

	public void WaitSyncRelease()
	{
		waitSync = false;
	}

	/// <summary>
	/// All waves are spawned in one pass from the entry anchor, using the monster's position across
	/// all waves as the index. Setting the duration to zero afterwards makes every later spawn skip the
	/// fly-in.
	/// </summary>
	public void Populate(List<MonsterWave> waves)
	{
		int index = 0;
		for (int waveIndex = 0; waveIndex < waves.Count; waveIndex++)
		{
			for (int m = 0; m < waves[waveIndex].Monsters.Count; m++)
			{
				var monster = waves[waveIndex].Monsters[m];
				SpawnIn(null, monster.characterId, monster.skillLevel, Hud.Instance.GetWaveLineUpAnchor(Anchors.Entry).position, index++ , waveIndex, false);
			}
		}
		// Tick reads FlyInDuration on every frame, so the Nodes just spawned here also skip the
		// fly-in and snap to their target on their first tick.
		FlyInDuration = 0.0f;
	}
	/// <summary>
	/// index sets the end of the path and decides whether the Node joins the line (under 4) or the
	/// queue. summary, when given, is the icon whose on-screen size the new sprite copies.
	/// </summary>
	public void SpawnIn(UICharacterIcon summary, eCharacterId character, int skill, Vector3 startPosition, int index, int wave, bool leader)
	{
        AudioUtils.FireCustomEvent("EnemyComing");
		GameObject go = Instantiate(characterPrefab, startPosition, Quaternion.identity) as GameObject;
		go.SetActive(true);
		UICharacterIcon icon = go.GetComponent<UICharacterIcon>();
		icon.SetEnemy(character, skill, false);
		
		if (summary != null)
			icon.sprite.transform.localScale = GetScaleRatio(icon.sprite, summary.sprite);

		var cur = new Node()
		{
			icon = icon,
			entryStartPosition = Hud.Instance.GetWaveLineUpAnchor(Anchors.Entry).position,
			parent = this,
			startPosition = startPosition,
			index = index,
			wave = wave,
		};
		// A three-point path: the start, a point 150 up and 100 left of the target, and the target
		// at the start's depth, giving an arc into place.
		cur.path = new Spline.Path();
		var final = GridFinalPosition(index);
		final.z = startPosition.z;
		cur.path.path = new Vector3[]
		{
			startPosition,
			final + Vector3.up * 150.0f + Vector3.left * 100.0f,
			final,
		};
        if (index < MaxCharacters)
			lineup.Add(cur);
		else
		{
			queue.Add(cur);
			excessCounter.SetText(queue.Count.ToString());
		}
	}

	/// <summary>
	/// Picks the first line icon for this monster that has no bubble showing, so repeated calls for
	/// identical monsters mark different icons. Vector3.zero means no match.
	/// </summary>
	public Vector3 PrimeForDequeue(StageMonster monster)
	{
		Node target = null;
		for (int i = 0; i < lineup.Count; i++)
		{
			if (lineup[i].icon.bubble.activeSelf)
				continue;
			if (monster.characterId == lineup[i].icon.characterId &&
				monster.skillLevel == lineup[i].icon.skillLevel)
			{
				target = lineup[i];
				break;
			}
		}
		if (target == null)
			return Vector3.zero;
		target.icon.wobble = true;
		target.icon.bubble.SetActive(true);
		target.icon.bubble.animation.Play(PlayMode.StopAll);

		return target.icon.transform.position;
	}

	/// <summary>
	/// Bounces every line icon whose wave is not later than the front icon's wave, each at a random
	/// speed from 1 to 1.3 so they fall out of step.
	/// </summary>
	private void PrimeNextWave()
	{
		if (lineup.Count == 0)
			return;
		var wave = lineup[0].wave;
		for (int i = 0; i < lineup.Count; i++)
		{
			if (lineup[i].wave > wave)
				continue;
			var state = lineup[i].icon.animation["EnemyIconBounceInactive"];
			state.blendMode = AnimationBlendMode.Blend;
			lineup[i].icon.animation.Play();
			state.speed = Random.Range(1.0f, 1.3f);
		}
	}

	/// <summary>
	/// Removes the first line icon for this monster, whether or not its bubble is showing, and
	/// returns where it was, or Vector3.zero when none matches. The freed slot is refilled from the
	/// queue on the next Update.
	/// </summary>
	public Vector3 Dequeue(StageMonster monster)
	{
		Node target = GetFirst(monster);
		if (target == null)
			return Vector3.zero;
		var position = target.icon.transform.position;
		Destroy(target.icon.gameObject);
		lineup.Remove(target);

		PrimeNextWave();

		return position;
	}

	public void SetVisible(bool bVisible)
	{
		container.gameObject.SetActive(bVisible);
	}

	private Node GetFirst(StageMonster monster)
	{
		for (int i = 0; i < lineup.Count; i++)
		{
			if (monster.characterId == lineup[i].icon.characterId &&
			    monster.skillLevel == lineup[i].icon.skillLevel)
				return lineup[i];
		}
		return null;
	}
	/// <summary>
	/// Returns Vector3.one when no stage is running. In single player, slot i lies i times 90 units
	/// along -forward from the root anchor, so slot 2 is 180 units back; indexes above 4 use the
	/// home marker.
	/// </summary>
	private Vector3 GridFinalPosition(int index)
	{
		if (Stage.Current == null) return Vector3.one;

		if (Stage.Current.IsMultiplayer)
		{
			return MultiplayerWaveProgressBar.Instance.GetMonsterPositionAt(index);
		}
		else
		{
			if (index > MaxCharacters)
				return home.position;
        
			var root = Hud.Instance.GetWaveLineUpAnchor(Anchors.Root);
			return root.position + -root.forward * index * Width;
		}

	}
	/// <summary>
	/// Returns the x and y scale that make sr1's sprite as large as sr2's scaled sprite, with z set
	/// to 1. For example, sr2 at 64 px wide, 100 px per unit and scale 1 is 0.64 wide; sr1 at 128
	/// px wide and 100 px per unit then gives x 0.5.
	/// </summary>
	private Vector3 GetScaleRatio(SpriteRenderer sr1, SpriteRenderer sr2)
	{
		Vector3 setter = Vector3.forward;
		var size2 = sr2.transform.localScale;
		size2.x *= (sr2.sprite.textureRect.width / sr2.sprite.pixelsPerUnit);
		size2.y *= (sr2.sprite.textureRect.height / sr2.sprite.pixelsPerUnit);
		setter.x = size2.x / (sr1.sprite.textureRect.width / sr1.sprite.pixelsPerUnit);
		setter.y = size2.y / (sr1.sprite.textureRect.height / sr1.sprite.pixelsPerUnit);
		return setter;
	}
	
	class Node
	{
		public enum State
		{
			FlyIn,
			Jiggle,
			Ready,
			InLine
		}
		public float time;
		public Vector3 velocity;
		public UICharacterIcon icon;
		public State state;
		public Vector3 startPosition;
		public Vector3 entryStartPosition;
		public Vector3 setter;
		public UIWaveLineUp parent;
		public int index;
		public int wave;
		public Vector3[] points;
		public Spline.Path path;

		/// <summary>
		/// A Node advances through FlyIn, Jiggle and Ready, and the owner moves Ready Nodes to
		/// InLine. With FlyInDuration at zero the spline block is skipped, and the first tick with
		/// positive dt snaps the icon to targetPosition.
		/// </summary>
		public void Tick(float dt, Vector3 targetPosition)
		{
			Vector3 iconScale = Vector3.one;
			switch (state)
			{
			case State.FlyIn:
				var srt = icon.sprite.transform;
				if (parent.FlyInDuration > 0.0f)
				{
					float ratio = time / parent.FlyInDuration;
					float rateFac = parent.flyInSpeedCurve.Evaluate(ratio);
					icon.transform.position = Spline.Interp(path, ratio, EasingType.Linear, true, true);
					if(Stage.Current.IsMultiplayer)
					{
						// In multiplayer the boss scale is used when wave equals the stage's wave
						// count.
						if(wave == Stage.Current.MonsterWaves.Count)
							iconScale = TelreVo.MultiplayerWaveProgressBar.VectorBossIconScale;
						else
							iconScale = TelreVo.MultiplayerWaveProgressBar.VectorCharIconScale;
					}
					// Eases the sprite scale toward its target as the flight progresses.
					srt.localScale = Vector3.Lerp(srt.localScale, iconScale, ratio);
					var scaleFac = parent.flyScaleCurve.Evaluate(rateFac);
					setter.x = 0.75f;
					setter.y = scaleFac * 1.5f;
					setter.z = 1.0f;
				}
				time += dt;
				if (time > parent.FlyInDuration)
				{
					icon.transform.position = targetPosition;
					if(Stage.Current.IsMultiplayer)
					{
						srt.localScale = iconScale;
					}
					else
						srt.localScale = Vector3.one;

                    // Queued Nodes finish hidden at the home marker and go straight to Ready, with
                    // the counter showing their place past the line; for example, index 6 shows 3.
                    if (index >= MaxCharacters)
                    {
                        icon.gameObject.SetActive(false);
                        parent.home.gameObject.SetActive(true);
                        parent.excessCounter.SetText((index - MaxCharacters + 1).ToString());
                        setter.x = setter.y = 0.75f;
						if(!Stage.Current.IsMultiplayer)
							icon.transform.localScale = setter;
						state = State.Ready;
					}
					else
					{
						time = 0.0f;
						state = State.Jiggle;
					}
					if(!( Stage.Current.IsMultiplayer))	// 멀티에서 숫자 있어서 Burst 효과 미표시
						Instantiate(parent.burstPrefab, icon.transform.position, Quaternion.identity);
					else
					{
						icon.gameObject.SetActive(false);
						MultiplayerWaveProgressBar.Instance.HideAllMonsterIcons(false, wave);
					}
					icon.transform.parent = parent.container.transform;	// 몬스터 등장 시 루트 씬에 몬스터가 위치하도록 설정.
				}
				break;
			case State.Jiggle:
				time += dt;
				// The y scale follows the jiggle curve for 0.5 seconds, then both axes settle at
				// 0.75; in multiplayer the scale is left untouched.
				float f = parent.jiggleCurve.Evaluate(time);
				setter = icon.transform.localScale;
				setter.x = 0.75f;
				setter.y = f;
				if (time >= 0.5f)
				{
					setter.x = setter.y = 0.75f;
					state = State.Ready;
				}
				if(!Stage.Current.IsMultiplayer)
					icon.transform.localScale = setter;
				break;
			case State.Ready:
				break;
			case State.InLine:
				// velocity is kept per Node, so SmoothDamp eases across frames with a 0.1 second
				// smoothing time.
				icon.transform.position = Vector3.SmoothDamp(icon.transform.position, targetPosition, ref velocity, 0.1f);
				icon.transform.rotation = Quaternion.identity;
				break;
			}
		}

		/// <summary>
		/// Shows the icon and puts it in line; it is called both for Ready Nodes and for Nodes
		/// moved in from the queue.
		/// </summary>
		public void OnEnter()
		{
			icon.gameObject.SetActive(true);
			state = State.InLine;
		}
	}
}

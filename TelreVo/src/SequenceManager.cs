/*
 * Runs queued sequences one at a time from an externally called OnUpdate and turns off world HUD
 * input while they run. StartSequence enables processing. Each update then does one of three
 * things: it pulls the next queued item and starts it, it ticks the current item until IsDone, or,
 * when the queue is empty, it stops and restores input. Starting and ticking happen on separate
 * updates, so a started sequence gets its first Tick on the next update.
 */
using System.Collections.Generic;
using UnityEngine;

public class SequenceManager : MonoBehaviour
{
	public static SequenceManager Instance { get; private set; }
	public List<BaseSequence> AllSequences { get { return allSequences; } }
	public BaseSequence CurrentSequence { get { return currentSequence; } }

	private List<BaseSequence> allSequences = new List<BaseSequence>();
	private BaseSequence currentSequence;
	private bool IsEnabled;

	void Awake()
	{
		if (Instance == null)
		{
			Instance = this;
			return;
		}

		Debug.LogError("[SequenceManager] Multiple instance detected!");
	}

	public bool SequenceFinished() { return allSequences.Count == 0 && currentSequence == null; }

	public void OnUpdate(float dt)
	{
		if (!IsEnabled)
			return;

		if (currentSequence == null)
		{
			if (allSequences.Count > 0)
			{
				// Items are taken from the front of the list. InsertSequence pushes to the front,
				// so an inserted item runs as soon as the current one finishes.
				currentSequence = allSequences[0];
				allSequences.RemoveAt(0);
				currentSequence.StartSequence();
			}
			else
			{
				IsEnabled = false;
				WorldHud.Instance.inputEnabled = true;
			}
		}
		else
		{
			currentSequence.Tick(dt);
			if (currentSequence.IsDone)
				currentSequence = null;
		}
	}

	public void AddSequence(BaseSequence seq)
	{
		if (seq == null)
			return;

		allSequences.Add(seq);
	}

	public void InsertSequence(BaseSequence seq)
	{
		if (seq == null)
			return;

		allSequences.Insert(0, seq);
	}

	public void StartSequence()
	{
		IsEnabled = true;

		WorldHud.Instance.inputEnabled = false;
	}

	public void Clear(){
		currentSequence = null;
		allSequences.Clear();
		IsEnabled = false;
	}

	public T GetSequence<T>() where T : class
	{	
		// Only an exact runtime type matches, so subclasses of T are not found. The running
		// sequence is checked before the queue.
		if (currentSequence != null && currentSequence.GetType() == typeof(T))
			return currentSequence as T;

		return allSequences.Find(s => s.GetType() == typeof(T)) as T;
	}

	public bool HasSequence<t>()
	{
		// Unlike GetSequence, this looks only at queued sequences, not at the one currently
		// running.
		return (Instance.AllSequences.Exists(s => s.GetType() == typeof(t)));
	}
}

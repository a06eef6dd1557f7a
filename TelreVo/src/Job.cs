using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A coroutine run on the JobManager that can be paused, unpaused and killed. Child jobs run one
/// after another once the job's own coroutine ends (start), or all beside it (startConcurrently).
/// jobComplete is raised once everything has ended; its bool is true when the job was killed.
/// </summary>
public class Job {

	public event Action<Job, bool> jobComplete;

	/// <summary>
	/// When false the coroutine takes its first step on the frame after start, so a job started
	/// paused never steps.
	/// </summary>
	public bool startOnFirstFrame = false;

	private IEnumerator _coroutine;
	private bool _running;
	private bool _paused;
	private bool _killed;
	private List<Job> _childJobs;

	public Job(IEnumerator coroutine) {
		_coroutine = coroutine;
	}

	public void start() {
		_running = true;
		JobManager.Instance.StartCoroutine(doWork(false));
	}

	public void startConcurrently() {
		_running = true;
		JobManager.Instance.StartCoroutine(doWork(true));
	}

	/// <summary>
	/// Runs the job inside a coroutine: a caller that yields on it waits until the job completes.
	/// </summary>
	public IEnumerator startAsCoroutine() {
		_running = true;
		return doWork(false);
	}

	public void kill() {
		_killed = true;
		_running = false;
		_paused = false;
		if (_childJobs != null) {
			_childJobs.ForEach(j => j.kill());
		}
	}

	public void pause() {
		_paused = true;
		if (_childJobs != null) {
			_childJobs.ForEach(j => j.pause());
		}
	}

	public void unpause() {
		_paused = false;
		if (_childJobs != null) {
			_childJobs.ForEach(j => j.unpause());
		}
	}

	public void addChildJob(Job childJob) {
		if (_childJobs == null) {
			_childJobs = new List<Job>();
		}
		_childJobs.Add(childJob);
	}

	public Job createAndAddChildJob(IEnumerator coroutine) {
		Job job = new Job(coroutine);
		addChildJob(job);
		return job;
	}

	private IEnumerator doWork(bool concurrent) {
		if (!startOnFirstFrame) {
			yield return null;
		}

		if (concurrent && _childJobs != null && _running) {
			foreach (Job child in _childJobs.ToArray()) {
				child.start();
			}
		}

		while (_running) {
			if (_paused) {
				yield return null;
			} else if (_coroutine != null && _coroutine.MoveNext()) {
				yield return _coroutine.Current;
			} else {
				break;
			}
		}

		if (_childJobs != null) {
			if (concurrent) {
				while (_running && _childJobs.Exists(j => j._running)) {
					yield return null;
				}
			} else {
				// The count is read each time: a child added while the job runs is run too.
				for (int i = 0; i < _childJobs.Count && _running; i++) {
					Job child = _childJobs[i];
					child.start();
					while (child._running) {
						yield return null;
					}
				}
			}
		}

		_running = false;
		if (jobComplete != null) {
			jobComplete(this, _killed);
		}
	}
}

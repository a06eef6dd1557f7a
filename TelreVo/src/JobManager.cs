using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Tracks every job created through it so that Pause and Unpause reach all of them. Each job
/// removes itself when it completes.
/// </summary>
public class JobManager : MonoBehaviour  {

	/// <summary>
	/// Static Refernce for JobManager
	/// </summary>
	public static JobManager Instance {
		get {
			// Unity's bool test is also false for a destroyed instance, so that instance gets
			// replaced.
			if (!_instance) {
				_instance = (JobManager)FindObjectOfType(typeof(JobManager));
				
				if (!_instance) {
					GameObject obj = new GameObject("JobManager");
					_instance = obj.AddComponent<JobManager>();
				}
			}
			return _instance;
		}
	}
	private static JobManager _instance = null;
	
	/// <summary>
	/// HELPER METHODS
	/// </summary>
	/// <returns>The <see cref="Job"/>.</returns>
	/// <param name="coroutine">Coroutine.</param>
	
	/// create a job and add it to the controller's jobs
	public static Job Create(IEnumerator coroutine) {
		Job job = new Job(coroutine);
		job.jobComplete += (j, b) => Jobs.Remove(job);
		Jobs.Add(job);
		return job;
	}
	
	
	
	/// create a job, add it to the controller's jobs, and start it immediately
	public static Job CreateAndStart(IEnumerator coroutine) {
		Job job = new Job(coroutine);
		job.jobComplete += (j, b) => Jobs.Remove(job);
		Jobs.Add(job);
		job.start();
		return job;
	}
	
	/// <summary>
	/// Remove does nothing if the job already left the list on completion.
	/// </summary>
	public static void Kill(Job job) {
		Jobs.Remove(job);
		job.kill();
	}
	
	/// <summary>
	/// A null argument passes the other job through. Otherwise job2 runs as a child of job1.
	/// </summary>
	public static Job AssignOrAdd(Job job1, Job job2) {
		if (job1 == null) {
			return job2;
		} else if (job2 == null) {
			return job1;
		} else {
			job1.addChildJob(job2);
			return job1;
		}
	}
	
	public static void Pause() {
		Jobs.ForEach(j => j.pause());
	}
	
	public static void Unpause() {
		Jobs.ForEach(j => j.unpause());
	}
	
	
	private static List<Job> Jobs = new List<Job>();
	
	///////////////////////////////
	void OnApplicationQuit () {	
		Jobs.Clear();
		Jobs = null;
		_instance = null;
	}
}

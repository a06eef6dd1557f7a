/*
 * Returns a particle effect to ObjectPool once it finishes, polling every 0.25 s from Update and
 * calling OnDelete first. OnDisable stops and clears the effect and resets the timer, so a
 * recycled effect starts fresh.
 */
using UnityEngine;

public class OnParticleEndDelete : MonoBehaviour
{
	public ParticleSystem particle;
	
	public delegate void DeleteCallback(ParticleSystem ps);
	public DeleteCallback OnDelete;
	
	private float t;
	
	void CheckAlive()
	{
		if(null == particle || !particle.IsAlive(true) || (!particle.loop && t > TotalLifetime()))
		{
			if( null != OnDelete)
				OnDelete(particle);
			ObjectPool.Instance.ReleaseObject(gameObject);
		}
	}
	
	void OnDisable()
	{
		if(particle != null)
		{
			particle.Stop();
			particle.Clear();			
		}
		t = 0;
	}
	
	void Update()
	{
		if(!IsInvoking())
			Invoke("CheckAlive", 0.25f);
		t += Time.deltaTime;
	}
	
	/// <summary>
	/// Takes the longest startLifetime + duration over this object and its children, so 0.5 + 2
	/// beats 0.5 + 1 and gives 2.5.
	/// </summary>
	public float TotalLifetime()
	{
		float lifetime = 0;
		foreach(ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
		{
			if(ps.startLifetime + ps.duration > lifetime)
				lifetime = ps.startLifetime + ps.duration;
		}
		return lifetime;
	}
	
	public void ManualRelease()
	{
		if( null != OnDelete)
			OnDelete(particle);
		ObjectPool.Instance.ReleaseObject(gameObject);
	}
}

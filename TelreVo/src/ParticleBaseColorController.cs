/*
 * Keeps a base start color for each listed particle system and multiplies it by one shared tint,
 * so changing the tint recolors every registered system without losing its own color. Entries are
 * added or removed for a GameObject's child systems or one system at a time, or rebuilt from this
 * object's children. Awake applies the current tint once.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParticleBaseColorController : MonoBehaviour {
	
	[System.Serializable]
	public class ParticleInfo
	{
		public ParticleSystem particle;
		public Color color;
	}
	
	[SerializeField] protected Color color_               = Color.white;
	public List<ParticleInfo> particleInfos               = new List<ParticleInfo>();
	
	/// <summary>
	/// Setting a different tint writes base color times tint to each entry's startColor; base (1,
	/// 0.5, 0, 1) with tint (0.5, 0.5, 0.5, 1) gives (0.5, 0.25, 0, 1). Setting an equal value does
	/// nothing.
	/// </summary>
	public Color color
	{
		get
		{
			return color_;
		}
		set
		{
			if(color_ != value)
			{
				color_ = value;
	
				for(int i=0; i < particleInfos.Count; i++)
				{
					ParticleInfo info = particleInfos[i];
					info.particle.startColor = info.color * color_;
					Debug.Log("COLOR:" + info.color);
				}
			}
		}
	}

	void Awake () {
		// The component is switched off at once, but the tint is still applied below.
		enabled = false;
		
		for(int i=0; i < particleInfos.Count; i++)
		{
			ParticleInfo info = particleInfos[i];
			info.particle.startColor = info.color * color_;
			Debug.Log("AwakeCOLOR:" + info.particle.startColor);
		}
	}
	
	public void EnableParticle(bool _enabled)
	{
		for(int i=0; i < particleInfos.Count; i++)
		{
			ParticleInfo info = particleInfos[i];
			info.particle.enableEmission = _enabled;
		}
	}
	
	public void RegisterColor(GameObject _go)
	{
		ParticleSystem[] particles = _go.GetComponentsInChildren<ParticleSystem>();
		
		for(int i=0; i < particles.Length; i++)
		{
			RegisterColor(particles[i]);
		}
	}
	
	/// <summary>
	/// Takes the system's current startColor as its base. If the system is already listed, every
	/// matching entry is updated; otherwise a new entry is added.
	/// </summary>
	public void RegisterColor(ParticleSystem _particle)
	{
		bool check = false;
		
		for(int i=0; i<particleInfos.Count; i++)
		{
			ParticleInfo info = particleInfos[i];
			if(info.particle == _particle)
			{
				info.color = _particle.startColor;
				check = true;
			}
		}
		
		if(!check)
		{
			ParticleInfo info = new ParticleInfo();
			info.particle     = _particle;
			info.color        = _particle.startColor;
			particleInfos.Add( info );
		}
	}
	
	public void UnregisterColor(GameObject _go)
	{
		ParticleSystem[] particles = _go.GetComponentsInChildren<ParticleSystem>();
		
		for(int i=0; i < particles.Length; i++)
		{
			UnregisterColor(particles[i]);
		}
	}
	
	/// <summary>
	/// Removes only the first entry for this system.
	/// </summary>
	public void UnregisterColor(ParticleSystem _particle)
	{
		for(int i=0; i<particleInfos.Count; i++)
		{
			if(particleInfos[i].particle == _particle)
			{
				particleInfos.RemoveAt(i);
				break;
			}
		}
	}
	
	/// <summary>
	/// Discards all entries and lists every child system, each with its current startColor as its
	/// base.
	/// </summary>
	public void RegisterAllChildren()
	{
		particleInfos.Clear();
		ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>();
		for(int i=0; i < particles.Length; i++)
		{
			ParticleInfo info = new ParticleInfo();
			ParticleSystem particle = particles[i];
			info.particle     = particle;
			info.color        = particle.startColor;
			particleInfos.Add( info );
		}
	}
	
	/// <summary>
	/// Walks backwards so that removals do not skip entries.
	/// </summary>
	public void RemoveNullParticles()
	{
		for(int i=particleInfos.Count -1; i >= 0; i--)
		{
			if( particleInfos[i].particle == null )
			{
				particleInfos.RemoveAt(i);
			}
		}
	}
}

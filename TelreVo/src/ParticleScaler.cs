/*
 * Keeps particle size, speed and gravity proportional to the larger of the reference transform's
 * world x and y scale, in play mode and edit mode. It rescales by the ratio of the new factor to
 * the last applied one, both when enabled and whenever the transform reports a change.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ParticleScaler : MonoBehaviour
{
	public	Transform			refTransform;
	public	ParticleSystem[] 	particleSystems;
	
	[SerializeField, HideInInspector]
	private float currentScaleFactor = 1.0f;
	
	private void Awake()
	{
		if(!refTransform)
		{
			refTransform = transform;
		}
		if( particleSystems == null || particleSystems.Length == 0)
			particleSystems = GetComponentsInChildren<ParticleSystem>();
	}
	
	void OnEnable()
	{
		ScaleParticleSystem();
	}
	
	void Update()
	{
		if(refTransform.hasChanged)
		{
			// Clearing the flag means the next rescale only happens after another change to the
			// transform.
			refTransform.hasChanged = false;
			
			ScaleParticleSystem();
		}
	}

	public void ScaleParticleSystem()
	{
		float newScaleFactor = Mathf.Max(refTransform.lossyScale.x, refTransform.lossyScale.y);
		
		if(particleSystems != null)
		{
			// Applies only the change since the last call: going from scale 1 to 2 doubles
			// startSize, and then going to 1.5 multiplies it by 0.75.
			float delta = newScaleFactor / currentScaleFactor;
			for(int i=0; i< particleSystems.Length; i++)
			{
				ParticleSystem ps = particleSystems[i];
				if( ps != null)
				{
					ps.startSize      *= delta;
					ps.startSpeed     *= delta;
					ps.gravityModifier*= delta;
				}
			}
		}
		
		currentScaleFactor = newScaleFactor;
	}
}

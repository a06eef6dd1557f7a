/*
 * Holds an inspector-assigned array of particle systems for other components to read.
 */
using UnityEngine;

public class ParticleList : MonoBehaviour
{
	public ParticleSystem[] particleSystems;
}

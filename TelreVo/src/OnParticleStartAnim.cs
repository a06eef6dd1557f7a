/*
 * Enables the Animator on rootNode when this component wakes.
 */
using UnityEngine;

public class OnParticleStartAnim : MonoBehaviour
{
	public ParticleSystem particle;
	public GameObject character;
	public GameObject[] characterFx;
	public GameObject rootNode;
	
	void Awake () 
	{
		rootNode.GetComponent<Animator>().enabled = true;
	}
}

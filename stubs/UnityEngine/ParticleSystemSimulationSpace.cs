// Stand-in for the Unity engine: ParticleSystemSimulationSpace.
namespace UnityEngine
{
	public enum ParticleSystemSimulationSpace
	{
		Local = 0,
	}
}

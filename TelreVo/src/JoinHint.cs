/*
 * Plays a set of edge-hint particle effects picked by a bit mask, then hides them all after three
 * seconds. Bit i of the mask turns effect i on or off.
 */
using UnityEngine;
using Hashtable = System.Collections.Hashtable;


public class JoinHint : MonoBehaviour
{
	public ParticleSystem[] joinHintFx;
	private const float MaxLifetime = 3f;
	/// <summary>
	/// Starts at -1 so the first call always proceeds. A repeat call with the same flags does
	/// nothing, even after AutoDisable has hidden the effects.
	/// </summary>
	private int currentFlags = -1;

	public void Show(int edgeFlags)
	{
		if (currentFlags == edgeFlags)
			return;

		currentFlags = edgeFlags;

		if (0 == edgeFlags)
			return;

		for (int i = 0; i < joinHintFx.Length; i++)
		{
			// Each effect is shown only when its bit is set. For example, flags 5 (binary 101)
			// show effects 0 and 2 and hide effect 1.
			joinHintFx[i].gameObject.SetActive((edgeFlags & (1 << i)) == 0 ? false : true);
			joinHintFx[i].Play();
		}

		// Cancelling first restarts the three-second timer, so a new hint always gets its full
		// lifetime.
		CancelInvoke();
		Invoke("AutoDisable", MaxLifetime);
	}

	private void AutoDisable()
	{
		for (int i = 0; i < joinHintFx.Length; i++)
		{
			joinHintFx[i].Stop();
			joinHintFx[i].gameObject.SetActive(false);
		}
	}
		
	private void OnDestroy()
	{
		CancelInvoke();
	}
}

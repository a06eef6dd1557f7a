/*
 * Spawns spawnElement, unparented, at root's position. One variant adds a camera shake before the
 * spawn and a named audio event after it.
 */
using UnityEngine;

public class OnAnimationEndSpawn : MonoBehaviour
{
	public GameObject root;
	public GameObject spawnElement;
	
	void OnDeleteEvent()
	{
		ObjectPool.Instance.SpawnObject(spawnElement, root.transform.position, null);
	}
	
	void MultiplayerTreasureSlam()
	{
		TelreVo.BoardVfx.Instance.cameraShake.Shake(20.0f, 0.3f);
		ObjectPool.Instance.SpawnObject(spawnElement, root.transform.position, null);
		AudioUtils.FireCustomEvent("RankResultOvertake1");
	}
}

/*
 * Either returns root to the object pool or only hides this object.
 */
using UnityEngine;

public class OnAnimationEndDelete : MonoBehaviour
{
	public GameObject root;
	
	void OnDeleteEvent()
	{
		ObjectPool.Instance.ReleaseObject(root);
	}
	
	void OnDisableEvent()
	{
		gameObject.SetActive(false);
	}
}

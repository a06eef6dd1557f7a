// Stands in for the Android native plug-in's Singletone<T>: the one component of its type, made on first use and kept across scenes.
using UnityEngine;

public class Singletone<T> : EventDispatcher where T : MonoBehaviour
{
	private static T _instance;
	private static bool _isDestroyed;

	public static T instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = Object.FindObjectOfType(typeof(T)) as T;
				if (_instance == null)
				{
					GameObject gameObject = new GameObject(typeof(T).Name);
					Object.DontDestroyOnLoad(gameObject);
					_instance = gameObject.AddComponent<T>();
				}
				_isDestroyed = false;
			}
			return _instance;
		}
	}

	public static bool IsDestroyed
	{
		get { return _isDestroyed; }
	}

	protected virtual void OnDestroy()
	{
		_instance = null;
		_isDestroyed = true;
	}
}

// Stands in for ex2D's exClipping: the rect that clips the sprites and objects added to it, with their clipped materials.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class exClipping : MonoBehaviour
{
	public float width = 100.0f;
	public float height = 100.0f;
	public Vector2 offset = Vector2.zero;

	private List<exSpriteBase> sprites = new List<exSpriteBase>();
	private List<GameObject> objects = new List<GameObject>();
	private Dictionary<KeyValuePair<Shader, Texture>, Material> clippedMaterials = new Dictionary<KeyValuePair<Shader, Texture>, Material>();

	public void Add(exSpriteBase sprite)
	{
		if (sprite == null || sprite.clip == this)
		{
			return;
		}
		if (sprite.clip != null)
		{
			sprite.clip.Remove(sprite);
		}
		sprite.clip = this;
		sprites.Add(sprite);
	}

	/// <summary>
	/// Clips every sprite of the object and its children, and tells each of their components by OnAddClipping.
	/// </summary>
	public void Add(GameObject gameObject)
	{
		if (gameObject == null)
		{
			return;
		}
		foreach (exSpriteBase sprite in gameObject.GetComponentsInChildren<exSpriteBase>(true))
		{
			Add(sprite);
		}
		if (!objects.Contains(gameObject))
		{
			objects.Add(gameObject);
		}
		Notify(gameObject, "OnAddClipping", this);
	}

	public void Remove(exSpriteBase sprite, bool clipDestroyed = false)
	{
		if (sprite == null || sprite.clip != this)
		{
			return;
		}
		sprite.clip = null;
		sprites.Remove(sprite);
	}

	/// <summary>
	/// Unclips the object's sprites and tells its components by OnRemoveClipping(clipDestroyed).
	/// </summary>
	public void Remove(GameObject gameObject, bool clipDestroyed = false)
	{
		if (gameObject == null)
		{
			return;
		}
		foreach (exSpriteBase sprite in gameObject.GetComponentsInChildren<exSpriteBase>(true))
		{
			Remove(sprite, clipDestroyed);
		}
		objects.Remove(gameObject);
		Notify(gameObject, "OnRemoveClipping", clipDestroyed);
	}

	/// <summary>
	/// The clipping's material for that shader and texture, made once and shared.
	/// </summary>
	public Material GetClippedMaterial(Shader shader, Texture texture)
	{
		KeyValuePair<Shader, Texture> key = new KeyValuePair<Shader, Texture>(shader, texture);
		Material material;
		if (!clippedMaterials.TryGetValue(key, out material) || material == null)
		{
			material = new Material(shader);
			material.mainTexture = texture;
			clippedMaterials[key] = material;
		}
		return material;
	}

	public void AddClippedMaterial(Material material, Texture texture)
	{
		clippedMaterials[new KeyValuePair<Shader, Texture>(material.shader, texture)] = material;
	}

	void OnDestroy()
	{
		foreach (exSpriteBase sprite in sprites.ToArray())
		{
			if (sprite != null)
			{
				sprite.clip = null;
			}
		}
		sprites.Clear();
		foreach (GameObject gameObject in objects.ToArray())
		{
			if (gameObject != null)
			{
				Notify(gameObject, "OnRemoveClipping", true);
			}
		}
		objects.Clear();
	}

	private static void Notify(GameObject gameObject, string methodName, object argument)
	{
		foreach (MonoBehaviour behaviour in gameObject.GetComponentsInChildren<MonoBehaviour>(true))
		{
			MethodInfo method = behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[] { argument.GetType() }, null);
			if (method != null)
			{
				method.Invoke(behaviour, new object[] { argument });
			}
		}
	}
}

/*
 * Each frame it moves this object onto attachTransform's position. The target is converted into
 * GUI space unless it sits on the "Gui" layer. The object keeps its own z and adds only the x and
 * y offset. It can copy the target's x scale as a uniform scale and hide itself after
 * selfDisableTime seconds.
 */
using UnityEngine;

public class UIAttachHighlight : MonoBehaviour
{
	public Transform attachTransform;
	public bool updateScale;
	public Vector3 offset = Vector3.zero;
	/// <summary>
	/// A value of zero or below disables the self-hide; the timer only advances while
	/// attachTransform is set.
	/// </summary>
	public float selfDisableTime = -1.0f;

	float disableTimer = 0.0f;
	void Update()
	{
		if (attachTransform != null)
		{
			Vector3 t_transform = attachTransform.position;

			if (World.Instance != null)
			{
				if(attachTransform.gameObject.layer != LayerMask.NameToLayer("Gui"))
					t_transform = World.Instance.WorldToGuiTranform(t_transform);
			}

			t_transform.z = transform.position.z;

			t_transform.x += offset.x;
			t_transform.y += offset.y;

			transform.position = t_transform;

			float attach_scale = attachTransform.localScale.x;
			if(updateScale)
				transform.localScale = new Vector3(attach_scale, attach_scale, attach_scale);

			if (selfDisableTime > 0.0f)
			{
				disableTimer += Time.deltaTime;
				if (disableTimer >= selfDisableTime)
				{
					// The timer is reset before deactivating, so the next activation counts from
					// zero again.
					disableTimer = 0.0f;
					gameObject.SetActive(false);
				}
			}
		}
	}
}

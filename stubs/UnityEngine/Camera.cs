// Stand-in for the Unity engine: Camera (projection maths; renders nothing).
using System;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		/// <summary>
		/// Both values are fixed here, where Unity lets field of view and near clip plane be set.
		/// </summary>
		const float FieldOfView = 60f;
		const float NearClipPlane = 0.3f;

		public float orthographicSize = 5f;
		/// <summary>
		/// Unity's cameras are perspective by default; here they are orthographic unless this is
		/// set.
		/// </summary>
		public bool orthographic = true;
		public int cullingMask = -1;
		public Color backgroundColor = new Color(0.192f, 0.302f, 0.475f, 0f);

		public bool isOrthoGraphic { get { return orthographic; } }
		public float aspect { get { return (float)Screen.width / Screen.height; } }

		public static Camera main
		{
			get
			{
				foreach (GameObject go in Loop.objects)
					if (!go.m_Destroyed && go.tag == "MainCamera" && go.activeInHierarchy)
					{
						Camera c = go.GetComponent<Camera>();
						if (c != null && c.enabled)
							return c;
					}
				return null;
			}
		}

		// Half the view's width and height at distance z in front of the camera.
		Vector2 HalfExtents(float z)
		{
			float h = orthographic ? orthographicSize : z * (float)Math.Tan(FieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(h * aspect, h);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector2 half = HalfExtents(position.z);
			Vector3 local = new Vector3((position.x - 0.5f) * 2f * half.x, (position.y - 0.5f) * 2f * half.y, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 half = HalfExtents(local.z);
			if (half.x == 0f || half.y == 0f)
				return new Vector3(0.5f, 0.5f, local.z);
			return new Vector3(local.x / (2f * half.x) + 0.5f, local.y / (2f * half.y) + 0.5f, local.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			if (orthographic)
				return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, NearClipPlane)), transform.forward);
			return new Ray(transform.position, ScreenToWorldPoint(new Vector3(position.x, position.y, 1f)) - transform.position);
		}
	}
}

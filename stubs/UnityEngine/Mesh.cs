// Stand-in for the Unity engine: Mesh (vertex data kept; bounds from the vertices).
namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public int[] triangles = new int[0];
		public Color[] colors = new Color[0];
		public Vector2[] uv2 = new Vector2[0];
		public Bounds bounds;

		public int vertexCount { get { return vertices.Length; } }

		public void RecalculateBounds()
		{
			if (vertices.Length == 0)
			{
				bounds = new Bounds();
				return;
			}
			Bounds b = new Bounds(vertices[0], Vector3.zero);
			foreach (Vector3 v in vertices)
				b.Encapsulate(v);
			bounds = b;
		}

		public void RecalculateNormals() { }
		public void Optimize() { }
	}
}

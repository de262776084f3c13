// A stand-in for the Unity engine: meshes, renderers and materials (nothing is drawn).
using System;

namespace UnityEngine
{
	/// <summary>The getters give copies, as Unity's do; an unset array reads as empty.</summary>
	public class Mesh : Object
	{
		private Vector3[] verts = new Vector3[0], norms = new Vector3[0];
		private Vector2[] uvs = new Vector2[0];
		private Color[] cols = new Color[0];
		private int[] tris = new int[0];
		private Vector4[] tans = new Vector4[0];

		public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = (Vector3[])value.Clone(); } }
		public Vector3[] normals { get { return (Vector3[])norms.Clone(); } set { norms = (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])uvs.Clone(); } set { uvs = (Vector2[])value.Clone(); } }
		public Color[] colors { get { return (Color[])cols.Clone(); } set { cols = (Color[])value.Clone(); } }
		public Vector4[] tangents { get { return (Vector4[])tans.Clone(); } set { tans = (Vector4[])value.Clone(); } }

		public int[] triangles
		{
			get { return (int[])tris.Clone(); }
			set
			{
				foreach (int i in value)
					if (i < 0 || i >= verts.Length) throw new ArgumentException("Mesh.triangles: an index is out of the vertices' range");
				tris = (int[])value.Clone();
			}
		}

		/// <summary>Each vertex gets the normalised sum of its triangles' face normals.</summary>
		public void RecalculateNormals()
		{
			norms = new Vector3[verts.Length];
			for (int i = 0; i + 2 < tris.Length; i += 3)
			{
				Vector3 a = verts[tris[i]];
				Vector3 n = Vector3.Cross(verts[tris[i + 1]] - a, verts[tris[i + 2]] - a).normalized;
				for (int k = 0; k < 3; k++) norms[tris[i + k]] += n;
			}
			for (int i = 0; i < norms.Length; i++) norms[i] = norms[i].normalized;
		}
	}

	public class MeshFilter : Component
	{
		private Mesh theMesh;

		/// <summary>A mesh is made on the first read.</summary>
		public Mesh mesh
		{
			get { return theMesh ?? (theMesh = new Mesh()); }
			set { theMesh = value; }
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		private Material shared;
		private bool owned;

		/// <summary>Reading gives this renderer's own copy of the assigned material, as Unity does.</summary>
		public Material material
		{
			get
			{
				if (!owned && shared != null)
				{
					shared = new Material(shared);
					owned = true;
				}
				return shared;
			}
			set
			{
				shared = value;
				owned = false;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class Material : Object
	{
		public Texture mainTexture;

		public Material(string name) { this.name = name; }

		public Material(Material source)
		{
			name = source.name;
			mainTexture = source.mainTexture;
		}

		/// <summary>Nothing is drawn, so no texture but the main one is kept.</summary>
		public void SetTexture(string property, Texture texture) { }
	}
}

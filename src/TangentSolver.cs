using UnityEngine;

/// <summary>
/// Works out each vertex's tangent from the triangles' positions and UVs, with the handedness of
/// the bitangent in w. A mesh without UVs is left without tangents.
/// </summary>
public static class TangentSolver {
	
	public static void Solve(Mesh theMesh){
		Vector3[] vertices = theMesh.vertices;
		Vector3[] normals = theMesh.normals;
		Vector2[] uvs = theMesh.uv;
		int[] triangles = theMesh.triangles;
		if(uvs.Length < vertices.Length){
			return;
		}
		
		Vector3[] tan1 = new Vector3[vertices.Length];
		Vector3[] tan2 = new Vector3[vertices.Length];
		for(int a = 0; a + 2 < triangles.Length; a += 3){
			int i1 = triangles[a];
			int i2 = triangles[a+1];
			int i3 = triangles[a+2];
			Vector3 e1 = vertices[i2] - vertices[i1];
			Vector3 e2 = vertices[i3] - vertices[i1];
			float s1 = uvs[i2].x - uvs[i1].x;
			float s2 = uvs[i3].x - uvs[i1].x;
			float t1 = uvs[i2].y - uvs[i1].y;
			float t2 = uvs[i3].y - uvs[i1].y;
			float area = s1*t2 - s2*t1;
			// a triangle with no area in UV space adds nothing
			float r = area == 0 ? 0 : 1.0f/area;
			Vector3 sdir = (e1*t2 - e2*t1)*r;
			Vector3 tdir = (e2*s1 - e1*s2)*r;
			tan1[i1] += sdir; tan1[i2] += sdir; tan1[i3] += sdir;
			tan2[i1] += tdir; tan2[i2] += tdir; tan2[i3] += tdir;
		}
		
		Vector4[] tangents = new Vector4[vertices.Length];
		for(int i = 0; i < vertices.Length; i++){
			Vector3 n = normals[i];
			Vector3 t = (tan1[i] - n*Vector3.Dot(n, tan1[i])).normalized;
			float w = Vector3.Dot(Vector3.Cross(n, tan1[i]), tan2[i]) < 0 ? -1.0f : 1.0f;
			tangents[i] = new Vector4(t.x, t.y, t.z, w);
		}
		theMesh.tangents = tangents;
	}
}

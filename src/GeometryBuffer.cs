/*
 * Collects parsed vertices, UVs and normals in shared lists, and face corners per named object,
 * then turns them into Unity meshes. Positions, UVs, normals and faces are pushed first;
 * PopulateMeshes then centres and rescales every vertex in place. After that it gives each face
 * corner its own vertex and splits each object into child mesh pieces under the GameObject passed
 * for it. Trace reports counts and flags, including whether normals were recalculated, which is
 * only known after PopulateMeshes has run.
 */
using UnityEngine;
using System.Collections.Generic;

public class GeometryBuffer{
	
	/// <summary>
	/// Three corners per triangle in read order, each corner indexing into the buffer's shared
	/// vertex, UV and normal lists.
	/// </summary>
	private class ObjectData{
		public string name;
		public List<FaceIndices> allFaces;
		
		public ObjectData(){
			allFaces = new List<FaceIndices>();
		}
	}
	
	/// <summary>
	/// Starts with one object named "default", so faces pushed before any object name still have a
	/// place.
	/// </summary>
	private List<ObjectData> objects;
	
	public List<Vector3>vertices;
	public List<Vector2>uvs;
	public List<Vector3>normals;
	
	/// <summary>
	/// Object that PushFace appends to; it is always the last entry in objects.
	/// </summary>
	private ObjectData current;
	/// <summary>
	/// Only read by Trace, to report that polygons were split into triangles.
	/// </summary>
	public bool triangulated;
	/// <summary>
	/// Written inside PopulateMeshes for each object in turn, so it holds the result for the last
	/// object built.
	/// </summary>
	private bool recalcNorms;
	
	public GeometryBuffer(){
		objects = new List<ObjectData>();
		ObjectData defObj = new ObjectData();
		defObj.name = "default";
		objects.Add(defObj);
		current = defObj;
		
		vertices = new List<Vector3>();
		uvs = new List<Vector2>();
		normals = new List<Vector3>();
	}
	
	/// <summary>
	/// An object with no faces is dropped before the new one is added, so a faceless "default" does
	/// not count in numObjects. Two names in a row also leave only the second.
	/// </summary>
	public void PushObject(string name){
		// if empty, delete and reset
		if(current.allFaces.Count == 0){
			objects.Remove(current);
		}
		ObjectData newObj = new ObjectData();
		newObj.name = name;
		objects.Add(newObj);
		current = newObj;
	}
	
	public void PushVertex(Vector3 v){
		vertices.Add(v);
	}
	
	public void PushUV(Vector2 v){
		uvs.Add(v);
	}
	
	public void PushNormal(Vector3 v){
		normals.Add(v);
	}
	
	/// <summary>
	/// Indices are not checked here; PopulateMeshes looks them up later.
	/// </summary>
	public void PushFace(FaceIndices f){
		current.allFaces.Add(f);
	}
	
	/// <summary>
	/// The UV warning compares raw list lengths. For example, 8 vertices and 4 UVs warn, even if
	/// corners share UVs.
	/// </summary>
	public string Trace(){
		string s = "\n~~~ Object Details: ~~~\n";
		
		s +=  "Objects: " + objects.Count + " ( ";
		foreach( ObjectData o in objects){
			s += o.name + " ";
		}
		s += ") \n";
		
		s += "Verts: " + vertices.Count + "\n";
		
		if(triangulated){
			s +="This .obj has polygonal faces, they are triangulated when loaded \n";
		}
		if(recalcNorms){
			s += "normals have been calculated, for best results include normals when exporting your model\n";
		}
		
		if(uvs.Count < vertices.Count){
			s += "\n ! WARNING ! - some vertices may not have UV co-ordinates";
		}
		
		
		return s;
	}
	
	
	
	/// <summary>
	/// PopulateMeshes needs exactly this many GameObjects.
	/// </summary>
	public int numObjects{
		get{
			return objects.Count;
		}
	}
	
	public bool isEmpty{
		get{
			return (vertices.Count == 0);
		}
	}
	
	public bool hasUVs{
		get{
			return (uvs.Count > 0);
		}
	}
	
	public bool hasNormals{
		get{
			return normals.Count > 0;
		}
	}
	
	
	
	/// here's the important function ...
	public void PopulateMeshes( GameObject[] gs, Material theMat ){
		// A count mismatch returns before any vertex is moved or any mesh is made.
		if(gs.Length != numObjects){
			return;
		}
		
		// scale bounds 
		
		Vector3 savedMax = new Vector3(float.MinValue,float.MinValue,float.MinValue);
		// Min and max start at opposite extremes, so the first vertex sets both.
		Vector3 savedMin = new Vector3(float.MaxValue,float.MaxValue,float.MaxValue);
		
		for( int i = 0; i < vertices.Count; i++){
			if(vertices[i].x > savedMax.x){
				savedMax.x = vertices[i].x;
			}
			if(vertices[i].y > savedMax.y){
				savedMax.y = vertices[i].y;
			}
			if(vertices[i].z > savedMax.z){
				savedMax.z = vertices[i].z;
			}
			if(vertices[i].x < savedMin.x){
				savedMin.x = vertices[i].x;
			}
			if(vertices[i].y < savedMin.y){
				savedMin.y = vertices[i].y;
			}
			if(vertices[i].z < savedMin.z){
				savedMin.z = vertices[i].z;
			}
		}
		
		
		// Middle of the bounding box, e.g. x from -2 to 6 gives a centre x of 2.
		Vector3 centre = savedMax - (savedMax-savedMin)*0.5f;
		
		for( int i = 0; i < vertices.Count; i++){
			vertices[i] = vertices[i] - centre;
		}
		
		// After centring, this becomes the largest absolute coordinate, e.g. x in -4..4 and y in
		// -1..1 gives 4.
		float biggy = 0;
		for( int i = 0; i < vertices.Count; i++){
			if(vertices[i].x > biggy){
				biggy = vertices[i].x;
			}
			if(vertices[i].y > biggy){
				biggy = vertices[i].y;
			}
			if(vertices[i].z > biggy){
				biggy = vertices[i].z;
			}
			if(vertices[i].x < -biggy){
				biggy = -vertices[i].x;
			}
			if(vertices[i].y < -biggy){
				biggy = -vertices[i].y;
			}
			if(vertices[i].z < -biggy){
				biggy = -vertices[i].z;
			}
		}
		
		// The largest extent maps to 1.2: biggy 4 gives newScale 0.3, so a coordinate of 4 becomes
		// 1.2. The shared list is changed in place.
		float newScale = ( 1.0f / biggy ) *1.2f;
		
		for( int i = 0; i < vertices.Count; i++){
			vertices[i] *= newScale;
		}
		
		// objects[o] is paired with gs[o] by position.
		for( int o = 0; o < gs.Length; o++){  // assume order is the same, because this is done programmatically
			ObjectData myObj = objects[o];
			// A lone object is called "Imported Mesh" unless the file named it.
			if(gs.Length == 1){gs[o].name="Imported Mesh";}
			if(myObj.name != "default"){
				gs[o].name = myObj.name;
			}
			// Every face corner gets its own entry with no sharing, so 100 triangles give 300
			// vertices. UVs and normals are fetched by each corner's own indices.
			Vector3 [] theVerts = new Vector3[myObj.allFaces.Count];
			Vector2 [] theUVs = new Vector2[myObj.allFaces.Count];
			Vector3 [] theNorms = new Vector3[myObj.allFaces.Count];
			
			int countInFace = 0;
			foreach(FaceIndices t in myObj.allFaces){
				theVerts[countInFace] = vertices[t.vi];
				if(hasUVs){theUVs[countInFace] = uvs[t.vu];}
				if(hasNormals){theNorms[countInFace] = normals[t.vn];}
				countInFace++;
			}
			
			// The triangle list is just 0,1,2,… because corners are already stored as consecutive
			// triangles.
			int[] submesh = new int[myObj.allFaces.Count];
			
			for(int i = 0; i < submesh.Length; i++){
				submesh[i] = i;  //sequential, remember this is the original triangles in the order read
			}
				
			// One piece per started 65001 corners, and at least one. 70000 corners give 1 + 1 = 2
			// pieces of 65001 and 4999; 65001 corners give one. 65001 is a multiple of 3, so no
			// triangle is split across pieces, and each piece stays under the 16-bit index limit
			// of Unity meshes.
			int numSubs = 1 + (submesh.Length-1)/65001;
			Debug.Log("DECIDED MESH COUNT SHOULD BE " + numSubs );
			
			// now, split into submeshe - keeping triangles as is, as the original relationship is implicit
			int allSoFar = 0;
			int expectedNum = 0;
			
			recalcNorms = false;
			
			// Normals are rebuilt by Unity when the file gave none.
			if(!hasNormals || theNorms.Length < theVerts.Length){
				recalcNorms = true;
			}
			
			// Each piece takes the next slice of corners. cultMesh copies from the start of
			// submesh, so each piece's triangle indices run from 0 against its own vertex array.
			for(int z = 0; z <numSubs;z++){
				if(z==numSubs-1){
					expectedNum = submesh.Length - allSoFar;
				}else{
					expectedNum = 65001;
				}
				int [] cultMesh = new int[expectedNum];
				Vector3 [] cultVerts= new Vector3[expectedNum];
				Vector2 [] cultUVs= new Vector2[expectedNum];
				Vector3 [] cultNorms= new Vector3[expectedNum];
				for(int cm = 0; cm < expectedNum; cm++){
					cultMesh[cm] = submesh[cm] ;
					cultVerts[cm] = theVerts[cm+allSoFar];
					if(hasUVs){
						cultUVs[cm] = theUVs[cm+allSoFar];
					}
					
					if(hasNormals){
						cultNorms[cm] = theNorms[cm+allSoFar];
					}
				}
				
				// Pieces are children of the object's GameObject, so its transform moves them all.
				GameObject newPiece = new GameObject();
				newPiece.transform.parent = gs[o].transform;
				newPiece.AddComponent<MeshFilter>();
				newPiece.AddComponent<MeshRenderer>();
				
				Mesh ourMesh = newPiece.GetComponent<MeshFilter>().mesh;
				
				
				ourMesh.vertices = cultVerts;
				
				if(hasUVs){
					ourMesh.uv = cultUVs;
				}
				if(hasNormals){
					ourMesh.normals = cultNorms;
				}
				
				// Vertices are assigned before triangles, so every index is within the vertex
				// count when the triangles are set.
				ourMesh.triangles = cultMesh ;
				
				// This runs after triangles are set, because recalculation needs them.
				if(recalcNorms){
					ourMesh.RecalculateNormals();
				}
				
				TangentSolver.Solve(ourMesh);
				
				newPiece.renderer.material = theMat;
				
				// Moves the offset into the corner arrays for the next piece.
				allSoFar +=65001;
				
			}
		}
		
	}
}

using UnityEngine;
using System;
using System.IO;
using System.Globalization;
using System.Collections.Generic;


/// <summary>
/// Parses an OBJ file into a GeometryBuffer and builds the result as children of this object.
/// </summary>
public class OBJ : MonoBehaviour {
	
	// keywords for .OBJ file parsing
	private const string O = "o";
	private const string G = "g";
	private const string V = "v";
	private const string VT = "vt";
	private const string VN = "vn";
	private const string F = "f";
	
	public string objPath;
	public bool flipX;
	public bool flipY;
	public bool flipZ;
	
	GeometryBuffer buffer;
	int vertCount;
	
	public Material theMat;
	
	public int texWidth = 1024;
	public int texHeight = 1024;
	
	private float xScalar=1, yScalar=1, zScalar = 1;
	
	private static Dictionary<string, int> h;
	
	public OBJ(){
	}
		
	// Use this for initialization
	void Start () {
		// Kept across scene loads so the loaded model is still present after the dialog moves on
		// to the next level.
		DontDestroyOnLoad(this.gameObject);
	}
	
	public void Load( string path ){
		
		vertCount = 0;
		foreach( Transform t in transform){
			// Destroy takes effect at the end of the frame, so the old children still exist while
			// the new ones are built.
			Destroy (t.gameObject);
		}
		
		buffer = new GeometryBuffer();
		
		if(File.Exists(path)){
			
			StreamReader f = File.OpenText(path);
				
			string data = f.ReadToEnd();
			
			f.Close();
			
			SetGeometryData(data);
				
			Build();
		
		}else{
			print ("FILE NO EXISTY");
		}
		
	}
	
	void SetGeometryData( string data ){
		
		string[] lines = data.Split("\n".ToCharArray() );
		
		int flipCounter = 0;
		
		if(flipX){
			xScalar = -1;
			flipCounter++;
		}else{
			xScalar = 1;
		}
		if(flipY){
			yScalar = -1;
			flipCounter++;
		}else{
			yScalar = 1;
		}
		if(flipZ){
			zScalar = -1;
			flipCounter++;
		}else{
			zScalar = 1;
		}
		
		// normals will still point in the original direction, so flip these too
		
		bool invertWinding = false;
		
		// Mirroring on an odd number of axes reverses triangle winding. Flipping Z alone gives 1,
		// so winding is inverted; flipping X and Z gives 2, so it is not.
		if(flipCounter == 1 || flipCounter == 3){  // if this is odd, flip winding, to keep up with the change in normals..
			invertWinding = true;
		}
		

		for( int l = 0; l < lines.Length; l++){

			string curLine = string.Empty;
			
			bool lastCharSpace = false;
			
			// Collapses runs of spaces to one, so Split below yields no empty tokens. Tabs are not
			// collapsed.
			for( int c = 0; c < lines[l].Length; c++){
				string incChar = lines[l].Substring(c,1);
				if(incChar == " "){
					if(!lastCharSpace){
						curLine += lines[l].Substring(c,1);
					}
					lastCharSpace = true;
				}else{
					curLine += lines[l].Substring(c,1);
					lastCharSpace = false;
				}
			}
			
			// check for comments
			if(curLine.IndexOf("#") != -1){
				curLine = curLine.Substring(0, curLine.IndexOf("#"));
			}
			
			// sometimes you get an extra space at the end - but not nice to spec, so have to remove it (with a "\r")
			curLine = curLine.TrimEnd();
			
			string[] splitLine = curLine.Split(" ".ToCharArray());
			
			
			
			// "g" groups are ignored, so only "o" starts a new mesh object. Unknown keywords fall
			// through.
			switch(splitLine[0]){
				case O:
					buffer.PushObject( (splitLine[1]).Trim() );
					break;
				case G:
					break;
				case V:
					buffer.PushVertex(
						new Vector3( MakeFloat( splitLine[1] )*xScalar, 
									MakeFloat( splitLine[2] )*yScalar,
									MakeFloat( splitLine[3] )*zScalar
						)	
					);
					break;
				case VT:  //uv
					// UVs are not flipped; only positions and normals follow the axis flips.
					buffer.PushUV( new Vector2( MakeFloat(splitLine[1]), MakeFloat(splitLine[2])  )  );
					break;
				case VN:  // normals
					buffer.PushNormal( new Vector3( MakeFloat(splitLine[1])*xScalar, MakeFloat(splitLine[2])*yScalar, MakeFloat(splitLine[3])*zScalar )  );
					break;
				case F:
					int theOrder = 0;
					if(splitLine.Length>4){
						buffer.triangulated = true;
					}
					
					// Fan triangulation from the first corner: n corners give n-2 triangles. A
					// quad a b c d gives (a,b,c),(a,c,d), or (a,c,b),(a,d,c) when winding is
					// inverted.
					for(int i = 1; i < splitLine.Length-2; i++){
						
						string[] thisSegment = splitLine[1].Trim().Split( "/".ToCharArray() );
						FaceIndices fi;
						
						fi = new FaceIndices();
						
						// the only required one, assume 1 = 0
						fi.vi = MakeInt(thisSegment[0])-1; // assume there's always one ...      
						
						// An empty slot, as in "3//7", leaves the UV index unset while still
						// reading the normal.
						if(thisSegment.Length>1 && thisSegment[1] != string.Empty){
							fi.vu = MakeInt(thisSegment[1])-1;
						}
						if(thisSegment.Length>2 && thisSegment[2] != string.Empty){
							fi.vn = MakeInt(thisSegment[2])-1;
						}

						buffer.PushFace(fi);
						// Counted once per corner, so this grows by 3 for each triangle.
						vertCount++;
						
						
						theOrder = i+1;  // this corrects clockwise / anti clockwise. Normals will still be different, as they are not inverted.
						if(invertWinding){ theOrder = i+2; }
						
						thisSegment = splitLine[theOrder].Trim().Split( "/".ToCharArray() );
						
						fi = new FaceIndices();
						
						// the only required one, assume 1 = 0
						fi.vi = MakeInt(thisSegment[0])-1; // assume there's always one ...      
						
						if(thisSegment.Length>1 && thisSegment[1] != string.Empty){
							fi.vu = MakeInt(thisSegment[1])-1;
						}
						if(thisSegment.Length>2 && thisSegment[2] != string.Empty){
							fi.vn = MakeInt(thisSegment[2])-1;
						}
						
						buffer.PushFace(fi);
						vertCount++;
						
						
						theOrder = i+2; // this corrects clockwise / anti clockwise. Normals will still be different, as they are not inverted.
						if(invertWinding){ theOrder = i+1; }  
						
						thisSegment = splitLine[theOrder].Trim().Split( "/".ToCharArray() );	
						
					
						fi = new FaceIndices();
						
						// the only required one, assume 1 = 0
						fi.vi = MakeInt(thisSegment[0])-1; // assume there's always one ...      
						
						if(thisSegment.Length>1 && thisSegment[1] != string.Empty){
							fi.vu = MakeInt(thisSegment[1])-1;
						}
						if(thisSegment.Length>2 && thisSegment[2] != string.Empty){
							fi.vn = MakeInt(thisSegment[2])-1;
						}
						
						buffer.PushFace(fi);	
						vertCount++;
					
					}
					break;
			}
		}
		
		print ("VERTCOUNT :"+vertCount);
		
	}
	
	float MakeFloat( string v){
		// Fixed culture, so "." is always the decimal separator whatever the system locale is.
		return Convert.ToSingle( v.Trim(), new CultureInfo("en-US")  );
	}
	
	int MakeInt( string v){
		return Convert.ToInt32( v.Trim(), new CultureInfo("en-US")  );
	}
	
	void Build(){
		
		// One GameObject per buffer object, created in buffer order; PopulateMeshes relies on that
		// order.
		GameObject[] objects = new GameObject[buffer.numObjects];
		
		for(int i = 0; i < buffer.numObjects; i++){
			GameObject newObj = new GameObject();
			newObj.transform.parent = gameObject.transform;
			newObj.transform.localEulerAngles = new Vector3(0,0,0);
			newObj.transform.localScale = new Vector3(1,1,1);
			
			
			
			objects[i] = newObj;
		}
		
		buffer.PopulateMeshes(objects, theMat);
		
		// Needs a scene object named "ObjectLoadDialog"; the Continue button is enabled only after
		// a build.
		GameObject.Find ("ObjectLoadDialog").GetComponent<ObjectLoadDialog>().Output( objPath+"\n" +buffer.Trace() );  
		GameObject.Find ("ObjectLoadDialog").GetComponent<ObjectLoadDialog>().allowContinue = true;
	}
}

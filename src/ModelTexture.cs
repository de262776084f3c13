using UnityEngine;

public class ModelTexture : MonoBehaviour
{
	
	public Stexture2D stexComplete;		// combination of visible layers
	public Texture2D texComplete;	// texturemap for currently visible layers
	public Texture2D normalTex;			// normalmap
	public Texture2D baseIcon;	// base texture icon
	public Stexture2D baseTexture;	// base texture
	
	private int marginSize = 5;		// pixels to check for unseen uv faces and add margins to, higher value may result in slower loading time
	private const float occlusionRange = 0.004f; // distance between screenspace fragment and projected depth map depth that is considered 'occluded'
	
	public Texture2D[] refTextures = new Texture2D[0];	// reference image textures
	public string[] refNames = new string[0];			// reference image names
	
	public void AddReferenceTexture(Texture2D refTexIn, string refNameIn)
	{
		// create an expanded reference texture array
		Texture2D[] newRefTextures = new Texture2D[ refTextures.Length + 1];
		string[] newRefNames = new string[ refNames.Length + 1];
		
		int j;
		for ( j=0; j<refTextures.Length; j++)
		{
			newRefTextures[j] = refTextures[j];
			newRefNames[j] = refNames[j];
		}
		
		newRefTextures[refTextures.Length] = refTexIn;
		newRefNames[refNames.Length] = refNameIn;
		
		refTextures = new Texture2D[newRefTextures.Length];
		refNames = new string[newRefNames.Length];

		for ( j=0; j<refTextures.Length; j++)
		{
			refTextures[j] = newRefTextures[j];
			refNames[j] = newRefNames[j];
		}
	}
	
	public void RemoveReferenceTexture(int removalIndex)
	{
		print ("REMOVE REFERENCE TEXTURE HERE!");
		Texture2D[] newRefTextures = new Texture2D[ refTextures.Length-1];
		string[] newRefNames = new string[ refNames.Length-1];
		int j=0;
		int k=0;
		
		for (j=0; j<refTextures.Length; j++)
		{
			// Once the removed index is passed, k becomes -1, so later entries shift down by one
			// slot.
			if ( j != removalIndex )
			{
				newRefTextures[j+k] = refTextures[j];
				newRefNames[j+k] = refNames[j];
			}
			else
			{
				k=-1;
			}
			
		}
		
		refTextures = new Texture2D[newRefTextures.Length];
		refNames = new string[newRefNames.Length];
		
		for ( j=0; j<refTextures.Length; j++)
		{
			refTextures[j] = newRefTextures[j];
			refNames[j] = newRefNames[j];
		}
	}
	
	public void GenerateMargins()
	{	
		// Each main screen has its own settings object; this one outlives the scene it came from.
		settingsScript = GameObject.Find("_Settings").GetComponent<SettingsControl>();
		//first let's ensure all faces are fully visible
		for ( var i=0; i<tris.Length; i++)
		{
			depthColor[i] = Color.white;
		}
		
		//then feed in world uv projections
		int wid = 0;
		Vector3[] wUVs = new Vector3[tris.Length];
		GameObject OBJ = GameObject.Find("OBJ");
		Vector2[] wUV;
		// wUVs is filled in the same object and child order as InitializeMeshes, so the offsets
		// line up with tris.
		foreach ( Transform tObject in OBJ.transform)
		{
			foreach ( Transform tMesh in tObject)
			{
				wUV = tMesh.GetComponent<MeshFilter>().mesh.uv;
				for ( var i=0; i<wUV.Length; i++ )
				{
					wUVs[wid+i].x = wUV[i].x;
					wUVs[wid+i].y = wUV[i].y;
				}
				wid += wUV.Length;
			}
		}
		
		tempMeshes = SplitMesh(wUVs, null, depthColor, localnorms, tris);
		projectScript.CreateUVSpaceModel(tempMeshes);
		projectScript.SetRenderersOn();
		
		waitFrames = 5;
		actionState = "MARGIN_CREATE";
	}
	
	public void Start()
	{
		// The component survives scene loads, and the initialised flag stops Start from
		// overwriting textures set up earlier by Initialize.
		DontDestroyOnLoad(this);
		settingsScript = GameObject.Find("_Settings").GetComponent<SettingsControl>();
		
		if ( !initialised )
		{
			width = texComplete.width;
			height = texComplete.height;
			
			baseTexture = new Stexture2D(width, height);
			stexComplete = new Stexture2D(width, height);
			
			tempStex = new Stexture2D(width, height);
			
			marginMask = new int[width*height];
			builtMargins = false;
		
			Color pix;
	
			for (var x=0; x<width; x++)
			{
				for (var y=0; y<height; y++)
				{
					pix = texComplete.GetPixel(x,y);
					
					baseTexture.SetPixel(x,y,pix);
					stexComplete.SetPixel(x,y,pix);
				}
			}
			
			baseIcon = new Texture2D(60,60, TextureFormat.ARGB32, false);
			MakeIcon(texComplete, baseIcon);
		
			initialised = true;
		}
	}
	
	public void InitializeMeshes()
	{
		int triSum = 0;
		foreach ( Transform tObject in GameObject.Find("OBJ").transform)
		{
			foreach (Transform tChild in tObject)
			{
				triSum += tChild.GetComponent<MeshFilter>().mesh.triangles.Length;
			}
		}
		
		tris = new int[triSum];
		localverts = new Vector3[tris.Length];
		localnorms = new Vector3[localverts.Length];
		vertDepth = new float[localverts.Length];
		depthColor = new Color[localverts.Length];
		normalDot = new float[localverts.Length];
		normalColor = new Color[localverts.Length];
		BFCuvspaceverts = new Vector3[localverts.Length];
	
		// tris is just 0..n-1, so each triangle corner gets its own vertex slot; all per-vertex
		// arrays share this length.
		for (var j=0; j<tris.Length; j++)
		{
			tris[j] = j;
			localnorms[j] = - Vector3.forward;
		}
	}
	
	public void Initialize(Texture2D sourceTexture)
	{
		width = sourceTexture.width;
		height = sourceTexture.height;
		
		baseTexture = new Stexture2D(width, height);
		texComplete = new Texture2D(width, height, TextureFormat.ARGB32, false);
		stexComplete = new Stexture2D(width, height);
		
		tempStex = new Stexture2D(width, height);
			
		marginMask = new int[width*height];
		builtMargins = false;
		
		Color pix;
		
		for (var x=0; x<width; x++)
		{
			for (var y=0; y<height; y++)
			{
				pix = sourceTexture.GetPixel(x,y);
				
				baseTexture.SetPixel(x,y,pix);
				stexComplete.SetPixel(x,y,pix);
				texComplete.SetPixel(x,y,pix);
			}
		}
		
		texComplete.Apply();
		
		baseIcon = new Texture2D(60,60, TextureFormat.ARGB32, false);
		MakeIcon(texComplete, baseIcon);
		
		initialised = true;
	}
	
	string actionState = "ready";
	
	public SnapshotScript[] snapshots;
	public int currentSnapshot;
	
	public void AddSnapshot()
	{
		if (snapshots == null)
		{
			snapshots = new SnapshotScript[0];
		}
		
		GameObject newSnap = new GameObject();
		newSnap.transform.parent = transform;
		newSnap.name = "Snapshot_"+(snapshots.Length+1);
		newSnap.AddComponent<SnapshotScript>();
		
		SnapshotScript[] newSnapshots = new SnapshotScript[ snapshots.Length+1 ];
		
		for ( var j=0; j<snapshots.Length; j++)
		{
			newSnapshots[j] = snapshots[j];
		}
		
		newSnapshots[newSnapshots.Length-1] = newSnap.GetComponent<SnapshotScript>();
		
		snapshots = new SnapshotScript[newSnapshots.Length];
		
		for ( var j=0; j<snapshots.Length; j++)
		{
			snapshots[j] = newSnapshots[j];
		}
		
		
		currentSnapshot = snapshots.Length -1;
		
		snapshots[currentSnapshot].localuvs = new Vector2[localverts.Length];		// 3D model -> UV space
		
		snapshots[currentSnapshot].uvspaceverts = new Vector3[localverts.Length];
		
		snapshots[currentSnapshot].occlude = settingsScript.occlude;
		snapshots[currentSnapshot].cullBackfaces = settingsScript.cullBackfaces;
		
		snapshots[currentSnapshot].cullDepth = false;
		snapshots[currentSnapshot].minDepth = 0;
		snapshots[currentSnapshot].maxDepth = 1;
		
		snapshots[currentSnapshot].cullNormals = false;
		snapshots[currentSnapshot].minNormal = 0;
		snapshots[currentSnapshot].maxNormal = 1;
		
		snapshots[currentSnapshot].normalFade = 0;
		snapshots[currentSnapshot].depthFade = 0;
		
		snapshots[currentSnapshot].iconTex = new Texture2D(60,60, TextureFormat.ARGB32, false);
		
		snapshots[currentSnapshot].texComplete = new Stexture2D(width, height);
		snapshots[currentSnapshot].projectedTexture = new Stexture2D(width, height);
		
		snapshots[currentSnapshot].occlusionMask = new bool[width*height];
		snapshots[currentSnapshot].depthTextureA = new float[width*height];
		
		snapshots[currentSnapshot].backfaceMask = new bool[width*height];
		snapshots[currentSnapshot].normalTexture = new float[width*height];
		
		RotateScript cam = GameObject.Find("CamOrigin").GetComponent<RotateScript>();
		
		snapshots[currentSnapshot].rotness = cam.rotness;
		snapshots[currentSnapshot].posness = cam.posness;
		snapshots[currentSnapshot].distness = cam.distness;
		
		snapshots[currentSnapshot].ortho = projectScript.ortho;
		snapshots[currentSnapshot].fov = projectScript.fov;
		snapshots[currentSnapshot].orthoSize = projectScript.orthoSize;
	}
	
	/// <summary>
	/// Removes the layer and destroys its object. If it was current, the selection steps down one
	/// (from layer 0 it stays); either way it is clamped to the last remaining index.
	/// </summary>
	public void RemoveSnapshot(int snapshotIndex, bool rebuild)
	{
		SnapshotScript[] newSnaps = new SnapshotScript[snapshots.Length-1];
		
		int add = 0;
		
		for ( var j=0; j<snapshots.Length; j++)
		{
			if ( j == snapshotIndex )
			{
				Destroy(snapshots[j].gameObject);
				add = 1;
			}
			else
			{
				newSnaps[j-add] = snapshots[j];
			}
		}
		
		snapshots = new SnapshotScript[snapshots.Length-1];
		
		for ( var j=0; j<snapshots.Length; j++)
		{
			snapshots[j] = newSnaps[j];
		}
		
		// Removing layer 0 while it is current keeps the selection at 0, the layer that moved down;
		// with no layers left the clamp gives -1.
		if ( snapshotIndex == currentSnapshot && currentSnapshot > 0 )
		{
			currentSnapshot--;
		}
		if ( currentSnapshot > snapshots.Length-1 )
		{
			currentSnapshot = snapshots.Length-1;
		}
		
		if ( rebuild )
		{
			BuildSnapshots (snapshotIndex);
		}
	}
	
	public void MergeVisibleSnapshots()
	{
		if ( snapshots == null ) return;
		if ( snapshots.Length == 0 ) return;
		
		// The current composite becomes the new base, so dropping every layer afterwards leaves
		// the look the same.
		baseTexture.CopyFromTexture(texComplete);
		
		for ( var j=0; j<snapshots.Length; j++)
		{
			Destroy(snapshots[j].gameObject);
		}
		
		snapshots = new SnapshotScript[0];
		currentSnapshot = 0;
		MakeIcon(texComplete, baseIcon);
	}
	
	public void MoveSnapshotDown (int snapshotIndex)
	{
		if ( snapshotIndex <= 0 )
			return;
		
		SnapshotScript tempSnap = snapshots[snapshotIndex];
		snapshots[snapshotIndex] = snapshots[snapshotIndex-1];
		snapshots[snapshotIndex-1] = tempSnap;
		
		BuildSnapshots (snapshotIndex-1);
	}
	
	public void MoveSnapshotUp (int snapshotIndex)
	{
		if ( snapshotIndex >= snapshots.Length-1 )
			return;
		
		SnapshotScript tempSnap = snapshots[snapshotIndex];
		snapshots[snapshotIndex] = snapshots[snapshotIndex+1];
		snapshots[snapshotIndex+1] = tempSnap;
		
		BuildSnapshots (snapshotIndex);
	}
	
	public void PositionCamAtSnapshot(int snapshotIndex)
	{
		RotateScript cam = GameObject.Find("CamOrigin").GetComponent<RotateScript>();
		cam.rotness = snapshots[snapshotIndex].rotness;
		cam.posness = snapshots[snapshotIndex].posness;
		cam.distness = snapshots[snapshotIndex].distness;
	}
	
	public void HideSnapshot (int snapshotIndex)
	{
		snapshots[snapshotIndex].hidden = !snapshots[snapshotIndex].hidden;
		// Rebuild starts one layer below so the toggled layer's own cached composite is not used
		// as the starting point.
		BuildSnapshots (snapshotIndex-1);
	}
	
	public void BuildSnapshots (int startingSnapshot)
	{
		stexComplete = new Stexture2D(width, height);
		
		int currentSnap = startingSnapshot;
		bool buildFound = false;
		// Walk back from the starting layer to the nearest visible layer below it and reuse its
		// cached result, so only the layers from there upward are re-blended; with none visible,
		// blending restarts from the base texture.
		while ( !buildFound )
		{
			if (currentSnap>0)
			{
				if (!snapshots[currentSnap-1].hidden)
				{
					stexComplete.CopyFromStexture(snapshots[currentSnap-1].texComplete);
					startingSnapshot = currentSnap;
					buildFound = true;
				}
			}
			else
			{
				stexComplete.CopyFromStexture(baseTexture);
				startingSnapshot = 0;
				buildFound = true;
			}
			currentSnap--;
		}
		
		Color thisPixel;
		Color thisProjection;
		
		bool usePixel = true;
		
		int x = 0;
		int y = 0;
				
		float normalFactor = 1;
		float depthFactor = 1;
		float normalMaxFactor = 0;
		float depthMaxFactor = 0;
		
		for ( var j=startingSnapshot; j<snapshots.Length; j++)
		{
			x = 0;
			y = 0;
			
			if (snapshots[j].normalFade > 0)
			{	normalMaxFactor = 1/snapshots[j].normalFade;	}
			else
			{	normalMaxFactor = 0;	}
			if (snapshots[j].depthFade > 0)
			{	depthMaxFactor = 1/snapshots[j].depthFade;	}
			else
			{	depthMaxFactor = 0;	}
			
			// x and y are advanced but never read within this loop; blending works on the flat
			// index i only.
			for (var i=0; i<stexComplete.colours.Length; i++)
			{
				//choose the lower pixel to operate on
				
				thisPixel = stexComplete.colours[i];
				thisProjection = snapshots[j].projectedTexture.colours[i];
				
				x++;
				if ( x == stexComplete.width )
				{
					x = 0;
					y++;
				}
				
				normalFactor = 1;
				depthFactor = 1;
					
				usePixel = true;
				//now we need to decide whether or not we should use the pixel, depending on settings either the lower or upper pixel may win out
				if (!snapshots[j].hidden)
				{
					// A fully transparent lower pixel is never painted over.
					if ( thisPixel.a == 0 ) usePixel = false;
				
					//depth culling
					if ( snapshots[j].cullDepth )
					{
						if ( snapshots[j].depthTextureA[i] > snapshots[j].maxDepth && snapshots[j].depthTextureA[i] >= snapshots[j].maxDepth + snapshots[j].depthFade )
						{	usePixel = false;	}
						if ( snapshots[j].depthTextureA[i] < snapshots[j].minDepth )
						{	usePixel = false;	}
					
						// Inside the fade band just past maxDepth the texel is kept and its
						// weight falls linearly from 1 at maxDepth toward 0 at maxDepth+depthFade;
						// with depthFade 0.1, a depth 0.05 past the limit gives 1-0.05*10 = 0.5.
						if ( snapshots[j].depthTextureA[i] >= snapshots[j].maxDepth && snapshots[j].depthTextureA[i] < snapshots[j].maxDepth + snapshots[j].depthFade )
						{
							depthFactor = snapshots[j].depthTextureA[i] - snapshots[j].maxDepth;
							depthFactor *= -depthMaxFactor;
							depthFactor++;
						}
					}
				
					//normals culling
					if ( snapshots[j].cullNormals )
					{
						if ( snapshots[j].normalTexture[i] > snapshots[j].maxNormal && snapshots[j].normalTexture[i] >= snapshots[j].maxNormal + snapshots[j].normalFade )
						{	usePixel = false;	}
						if ( snapshots[j].normalTexture[i] < snapshots[j].minNormal )
						{	usePixel = false;	}
						
						// Same linear fade for normals: with normalFade 0.2 and a value 0.1 above
						// maxNormal the factor is 1-0.1*5 = 0.5.
						if ( snapshots[j].normalTexture[i] >= snapshots[j].maxNormal && snapshots[j].normalTexture[i] < snapshots[j].maxNormal + snapshots[j].normalFade )
						{
							normalFactor = snapshots[j].normalTexture[i] - snapshots[j].maxNormal;
							normalFactor *= -normalMaxFactor;
							normalFactor++;
						}
					}
				
					//occlusion culling
					if ( snapshots[j].occlude )
					{
						if ( snapshots[j].occlusionMask[i] )
						{	usePixel = false;	}
					}
				
					//backfacing
					if ( snapshots[j].cullBackfaces )
					{
						if ( snapshots[j].backfaceMask[i] )
						{	usePixel = false;	}
					}
				}
				else
				{
					usePixel = false;
				}
				
				if ( usePixel )
				{
					// Projection alpha is scaled by both fade factors, then the projected colour
					// is blended over the lower pixel and the result stored fully opaque.
					thisProjection.a *= normalFactor*depthFactor;
					thisProjection.r = (1-thisProjection.a) * thisPixel.r + thisProjection.a*thisProjection.r;
					thisProjection.g = (1-thisProjection.a) * thisPixel.g + thisProjection.a*thisProjection.g;
					thisProjection.b = (1-thisProjection.a) * thisPixel.b + thisProjection.a*thisProjection.b;
					thisProjection.a = 1.0f;
					
					stexComplete.colours[i] = thisProjection;
				}
			}
			
			//all done, apply margins over the top
			for ( var i=0; i<marginMask.Length; i++)
			{
				if ( settingsScript.drawMargins && marginMask[i] != 0 )
				{
					// Each margin texel takes the colour of the covered texel recorded in
					// marginMask, so this must run after the layer is blended or the margins would
					// copy stale colours.
					stexComplete.colours[i] = stexComplete.colours[marginMask[i]];
				}
			}
			
			// Each layer caches the composite up to and including itself; later rebuilds start
			// from these caches, so they must be kept current for every layer from
			// startingSnapshot on.
			snapshots[j].texComplete.CopyFromStexture(stexComplete);
		}
		
		texComplete = stexComplete.AsTexture();
		foreach ( Transform child in GameObject.Find("OBJ").transform)
		{
			if ( child.GetComponent<MeshScript>().texIndex == -1 )
			{
				foreach (Transform grandchild in child)
				{
					grandchild.renderer.material.mainTexture = texComplete;
				}
			}
		}
		
		actionState = "ready";
		projectScript.actionState = "ready";
		
	}
	
	public void ApplyProjectedTexture()
	{
		BuildSnapshots(currentSnapshot);
	}
	
	public void TakeNewSnapshot()
	{
		//First, create a new snapshot with current snapshot as default settings
		
		AddSnapshot();
		
		//now that defaults have been copied across, take the snapshot
		
		ProjectNow();
	}
	
	public UnityEngine.Mesh[] GetSnapshotUVMesh(int snapshotIndex)
	{
		return SplitMesh(snapshots[snapshotIndex].uvspaceverts, snapshots[snapshotIndex].localuvs, normalColor, localnorms, tris);
	}
	
	public int[] tris;
	
	public Vector3[] localverts;
	public Vector3[] localnorms;
	public float[] vertDepth;
	public Color[] depthColor;
	public float[] normalDot;
	public Color[] normalColor;
	
	public Vector3[] BFCuvspaceverts;
	
	public void ProjectNow()
	{
		
		//take the screen shot from the UV cam perspective
		// The capture texture is reused by the next snapshot, so each layer keeps a copy of its own.
		Stexture2D capture = new Stexture2D(settingsScript.snapshotResolution, settingsScript.snapshotResolution);
		capture.CopyFromTexture(projectScript.TakeSnapshotTexture());
		snapshots[currentSnapshot].snapshotTexture = capture.AsTexture();
		MakeIcon(snapshots[currentSnapshot].snapshotTexture, snapshots[currentSnapshot].iconTex);
		
		if ( projectScript.debugYo )
		{
			GameObject.Find("01SNAPSHOT").renderer.material.mainTexture = snapshots[currentSnapshot].snapshotTexture;
		}
		
		float time1 = Time.realtimeSinceStartup;
		
		//build up model from selected pieces
		int triSum = 0;
		foreach ( Transform tObject in GameObject.Find("OBJ").transform)
		{
			if ( tObject.GetComponent<MeshScript>().selected && !tObject.GetComponent<MeshScript>().hidden && tObject.GetComponent<MeshScript>().texIndex == -1 )
			{
				foreach (Transform tChild in tObject)
				{
					triSum += tChild.GetComponent<MeshFilter>().mesh.triangles.Length;
				}
			}
		}
		
		int[] selectedTris = new int[triSum];
		Vector2[] uvs = new Vector2[ triSum ];
		Vector3[] verts = new Vector3[ triSum ];
		Vector3[] norms = new Vector3[ triSum ];
		
		int tid = 0;
		int osT = 0;
		foreach ( Transform tObject in GameObject.Find("OBJ").transform)
		{
			if ( tObject.GetComponent<MeshScript>().selected && !tObject.GetComponent<MeshScript>().hidden && tObject.GetComponent<MeshScript>().texIndex == -1 )
			{
				foreach (Transform tChild in tObject)
				{
					Mesh tMesh = tChild.GetComponent<MeshFilter>().mesh;
					int[] tMeshTris = tMesh.triangles;
					Vector2[] tMeshUVs = tMesh.uv;
					Vector3[] tMeshVerts = tMesh.vertices;
					Vector3[] tMeshNorms = tMesh.normals;
					
					for (var j=0; j<tMeshTris.Length; j++)
					{
						// Indices are offset by the number of triangle entries already copied,
						// matching the flat per-corner layout of uvs, verts and norms. The
						// per-corner arrays are indexed by triangle-list position, not vertex
						// number.
						selectedTris[tid] = tMeshTris[j]+osT;
						uvs[tid] = tMeshUVs[j];
						verts[tid] = tMeshVerts[j];
						norms[tid] = tMeshNorms[j];
						tid++;
					}
					
					osT += tMeshTris.Length;
				}
			}
		}
		
		int v1 = 0;
		int v2 = 1;
		int v3 = 2;
		
		Vector3 pnt;
		Vector3 pnt2;
		Vector3 pnt3;
		
		float aspect = 1.0f / (Screen.height - Screen.height*0.1f);
		float uvAspect = 1.0f / (Screen.width - Screen.width*0.325f);
		
		float m1 = 0; float m2 = 0; float m3 = 0; float m4 = 0;
		float thisArea = 0.0f;
		
		bool inView = false;
		
		GameObject OBJ = GameObject.Find("OBJ");
		for (var i=0; i<selectedTris.Length; i+=3) {
		
			//now grab the world position of the corners
			pnt = projectScript.snapshotCamera.camera.WorldToViewportPoint(OBJ.transform.TransformPoint(verts[selectedTris[i]]));
			pnt2 = projectScript.snapshotCamera.camera.WorldToViewportPoint(OBJ.transform.TransformPoint(verts[selectedTris[i+1]]));
			pnt3 = projectScript.snapshotCamera.camera.WorldToViewportPoint(OBJ.transform.TransformPoint(verts[selectedTris[i+2]]));
			
			//store the depth
			vertDepth[v1] = pnt.z;
			vertDepth[v2] = pnt2.z;
			vertDepth[v3] = pnt3.z;
			
			inView = false;
			
			// A triangle counts as in view if any corner lies inside the viewport and more than
			// 0.3 in front of the camera; partly visible triangles are kept whole.
			if ( pnt.z > 0.3f && pnt.x > 0 && pnt.x < 1 && pnt.y > 0 && pnt.y < 1 )
				inView = true;
			if ( pnt2.z > 0.3f && pnt2.x > 0 && pnt2.x < 1 && pnt2.y > 0 && pnt2.y < 1 )
				inView = true;
			if ( pnt3.z > 0.3f && pnt3.x > 0 && pnt3.x < 1 && pnt3.y > 0 && pnt3.y < 1 )
				inView = true;
			
			
			//for the copy of the 2D coordinates, remove z
			pnt.z = 0;
			pnt2.z = 0;
			pnt3.z = 0;
				
			if (inView)
			{
				localverts[v1].x = pnt.x;
				localverts[v1].y = pnt.y;
				
				localverts[v2].x = pnt2.x;
				localverts[v2].y = pnt2.y;
				
				localverts[v3].x = pnt3.x;
				localverts[v3].y = pnt3.y;
				
				normalDot[v1] = Vector3.Dot(projectScript.transform.forward, OBJ.transform.TransformDirection(norms[selectedTris[i]]));
				normalDot[v2] = Vector3.Dot(projectScript.transform.forward, OBJ.transform.TransformDirection(norms[selectedTris[i+1]]));
				normalDot[v3] = Vector3.Dot(projectScript.transform.forward, OBJ.transform.TransformDirection(norms[selectedTris[i+2]]));
				
				localverts[v1].z = vertDepth[v1];
				localverts[v2].z = vertDepth[v2];
				localverts[v3].z = vertDepth[v3];
			
				snapshots[currentSnapshot].localuvs[v1].x = localverts[v1].x;
				snapshots[currentSnapshot].localuvs[v1].y = localverts[v1].y;
				snapshots[currentSnapshot].localuvs[v2].x = localverts[v2].x;
				snapshots[currentSnapshot].localuvs[v2].y = localverts[v2].y;
				snapshots[currentSnapshot].localuvs[v3].x = localverts[v3].x;
				snapshots[currentSnapshot].localuvs[v3].y = localverts[v3].y;
			
				snapshots[currentSnapshot].uvspaceverts[v1].x = uvs[selectedTris[i]].x;
				snapshots[currentSnapshot].uvspaceverts[v1].y = uvs[selectedTris[i]].y;
				snapshots[currentSnapshot].uvspaceverts[v2].x = uvs[selectedTris[i+1]].x;
				snapshots[currentSnapshot].uvspaceverts[v2].y = uvs[selectedTris[i+1]].y;
				snapshots[currentSnapshot].uvspaceverts[v3].x = uvs[selectedTris[i+2]].x;
				snapshots[currentSnapshot].uvspaceverts[v3].y = uvs[selectedTris[i+2]].y;
				
				BFCuvspaceverts[v1] = snapshots[currentSnapshot].uvspaceverts[v1];
				BFCuvspaceverts[v2] = snapshots[currentSnapshot].uvspaceverts[v2];
				BFCuvspaceverts[v3] = snapshots[currentSnapshot].uvspaceverts[v3];
				
				m1 = pnt3.x - pnt.x;
				m2 = pnt3.y - pnt.y;
				m3 = pnt3.x - pnt2.x;
				m4 = pnt3.y - pnt2.y;
				
				// Cross product of the edges (pnt3-pnt) and (pnt3-pnt2); its sign gives the
				// winding as seen by the snapshot camera.
				thisArea = (m1*m4)-(m2*m3);
			
				//we hide backfaces by setting their uv coords to critically negative, so we can ignore them in the mask texture applied to reprojected result
				if (thisArea > 0)
				{
					BFCuvspaceverts[v1].x = -5;
					BFCuvspaceverts[v2].x = -5;
					BFCuvspaceverts[v3].x = -5;
				}
				
				// Kept triangles are packed to the front of the per-vertex arrays, so v1..v3
				// advance only for triangles in view.
				v1 += 3;
				v2 += 3;
				v3 += 3;
			}
		}
		
		// The remaining slots are filled with out-of-range values (depth -9999, coordinates -1) so
		// stale data from an earlier snapshot is not rendered.
		for (var i=v1; i<tris.Length; i+=3) {
			vertDepth[v1] = -9999.0f;
			vertDepth[v2] = -9999.0f;
			vertDepth[v3] = -9999.0f;
			
			localverts[v1].x = -1.0f;
			localverts[v1].y = -1.0f;
			
			localverts[v2].x = -1.0f;
			localverts[v2].y = -1.0f;
			
			localverts[v3].x = -1.0f;
			localverts[v3].y = -1.0f;
			
			snapshots[currentSnapshot].localuvs[v1].x = 0.0f;
			snapshots[currentSnapshot].localuvs[v1].y = 0.0f;
			snapshots[currentSnapshot].localuvs[v2].x = 0.0f;
			snapshots[currentSnapshot].localuvs[v2].y = 0.0f;
			snapshots[currentSnapshot].localuvs[v3].x = 0.0f;
			snapshots[currentSnapshot].localuvs[v3].y = 0.0f;
			
			snapshots[currentSnapshot].uvspaceverts[v1].x = -1.0f;
			snapshots[currentSnapshot].uvspaceverts[v1].y = -1.0f;
			snapshots[currentSnapshot].uvspaceverts[v2].x = -1.0f;
			snapshots[currentSnapshot].uvspaceverts[v2].y = -1.0f;
			snapshots[currentSnapshot].uvspaceverts[v3].x = -1.0f;
			snapshots[currentSnapshot].uvspaceverts[v3].y = -1.0f;
			
			v1 += 3;
			v2 += 3;
			v3 += 3;
		}
		
		//now, build colours from depths
		float nearest = 99999;
		float furthest = -99999;
		for (var i=0; i<tris.Length; i++)
		{
			// Only depths above -0.1 count, which skips the -9999 filler when finding the near and
			// far range.
			if (vertDepth[i] > -0.1f)
			{
				if (vertDepth[i] < nearest)
				{	nearest = vertDepth[i];	}
				if (vertDepth[i] > furthest)
				{	furthest = vertDepth[i];	}
			}
		}
		
		for (var i=0; i<tris.Length; i++)
		{
			vertDepth[i] -= nearest;
		}
		
		furthest -= nearest;
		nearest = 0;
		// Depths are shifted so the nearest is 0 and scaled so the furthest is 1; for depths 2 to
		// 6, a vertex at 4 maps to 0.5. If all kept depths are equal, furthest is 0 and they all
		// stay 0.
		float norma = ( furthest > 0 ) ? 1.0f / furthest : 1.0f;
		
		Color untouched;
		untouched = new Color();
		untouched.a = 1;
		
		for (var i=0; i<tris.Length; i++)
		{
			if (vertDepth[i] > -0.1f)
			{
				vertDepth[i] -= nearest;
				vertDepth[i] *= norma;
				depthColor[i] = untouched;
				depthColor[i].r = vertDepth[i];
				depthColor[i].g = vertDepth[i];
				depthColor[i].b = vertDepth[i];
			}
		}
		
		for (var i=0; i<tris.Length; i++)
		{
			// A dot product in -1..1 is mapped to 0..1 so it can be stored as a grey colour;
			// facing straight down the projector's forward axis gives 1, side-on gives 0.5.
			normalDot[i] += 1;
			normalDot[i] *= 0.5f;
			normalColor[i] = untouched;
			normalColor[i].r = normalDot[i];
			normalColor[i].g = normalDot[i];
			normalColor[i].b = normalDot[i];
		}
		
		projectScript.ignoreChange = true;
		
		//now, we have a depth value for each pixel, mapped in UV space with the same UVs as the source
		//we can use it to later produce an occlusion mask for reprojection, i.e. if the depth is out of range as verified by UV depth map, do not draw that pixel
	
		waitFrames = 5;
		actionState = "DEPTHMASK_PREP";
		projectScript.actionState = "prepping";
		
		float timediff = Time.realtimeSinceStartup-time1;
		print ("finished in "+ timediff);
	}
	
	UnityEngine.Mesh tempMesh;
	UnityEngine.Mesh[] tempMeshes;
	
	UnityEngine.Mesh[] SplitMesh (Vector3[] vertArray, Vector2[] uvArray, Color[] colourArray, Vector3[] normalArray, int[] triArray)
	{
		// Determine how many meshes need to be created.  The maximum number of vertices
		// allowed for any given Mesh object is 65536/65535 + 1 for local mesh
		int meshCount = 1 + (triArray.Length-1)/65001;
		
		// Create the new mesh objects
		var splitMeshes = new UnityEngine.Mesh[meshCount];
		
		int[] newTris;
		Vector3[] newVertice;
		Vector2[] newUvs;
		Vector3[] newNormals;
		Color[] newColours;
		
		
		int allSoFar = 0;
		int toadd = 0;

		
		for ( var i = 0; i < meshCount; ++i )
		{

			if ( i == (meshCount-1) )
			{
				//at the last split
				toadd = triArray.Length - allSoFar;
			}
			else
			{
				toadd = 65001;
			}
			
			newTris = new int[toadd];
			newVertice = new Vector3[toadd];
			newUvs = new Vector2[toadd];
			newNormals = new Vector3[toadd];
			newColours = new Color[toadd];
			
			for ( var j = 0; j < toadd; ++j )
			{
				// Triangle indices restart at 0 for each chunk, matching the chunk-local vertex
				// arrays; this relies on tris holding 0,1,2,... as set up by InitializeMeshes.
				newTris[j] = triArray[j];
				newVertice[j] = vertArray[j+allSoFar];
				if ( uvArray != null )
				{
					newUvs[j] = uvArray[j+allSoFar];
				}
				newNormals[j] = normalArray[j+allSoFar];
				newColours[j] = colourArray[j+allSoFar];
			}
			
			splitMeshes[i] = new UnityEngine.Mesh ();
			
			splitMeshes[i].vertices = newVertice;
			splitMeshes[i].normals = newNormals;
			if ( uvArray != null )
			{
				splitMeshes[i].uv = newUvs;
			}
			splitMeshes[i].colors = newColours;
			splitMeshes[i].triangles = newTris;
			
			allSoFar += 65001;
		
		}
		
		return splitMeshes;
		
	}

	SettingsControl settingsScript;

	void Update()
	{
		// Each render step sets waitFrames and returns here only after that many frames, giving
		// the cameras time to render the mesh just built before its output is read back.
		if ( waitFrames > 0 )
		{
			waitFrames--;
			
			if ( waitFrames == 0 )
			{
				// The projection pipeline is a chain of states: each PREP builds a mesh for the
				// camera and each RENDER reads the result, ending in IMPORT_PREP which opens the
				// image editor.
				if ( actionState == "MARGIN_CREATE" )
				{
					//grab our screenspace view
					tempStex.colours = projectScript.GetRenderTexture();
					
					//now, and this is a biggun, we have to find the distance to the nearest non-empty pixel and do some voodoo to store its index in our margin mask
					for ( var i=0; i< width*height; i++ )
					{
						marginMask[i] = 0;
					}
					
					int maxDist = marginSize*4;
					bool foundMinimum = false;
					
					int foundx = 0;
					int foundy = 0;
					int thisDist = 0;
					int px = 0;
					int py = 0;
					int count = 0;
					
					for ( int x=0; x< width; x++)
					{
						for ( int y=0; y< height; y++)
						{
							// Alpha below 0.5 marks a texel that no UV face covered; only those
							// get a margin source, and covered texels keep 0 in the mask.
							if ( tempStex.colours[y*width + x].a < 0.5f )
							{
								//this pixel is empty!
								maxDist = marginSize*4;
								foundMinimum = false;
								// The search window runs from x-marginSize up to x+marginSize-1,
								// so with marginSize 5 it covers 10x10 texels and is one texel
								// short on the high side.
								for ( px=x-marginSize; px<x+marginSize; px++)
								{
									for (py=y-marginSize; py<y+marginSize; py++)
									{
										if ( px >= 0 && py >=0 && px < width && py < height && tempStex.colours[py*width + px].a > 0.5f )
										{
											//this non-empty pixel is closest yet
											thisDist = makePositive(x-px) + makePositive(y-py);
											if ( thisDist < maxDist )
											{
												maxDist = thisDist;
												foundx = px;
												foundy = py;
												foundMinimum = true;
											}
										}
									}
								}
								
								//coming out of this loop we need to indicate in the mask which non-empty pixel to copy from when making the texture
								if ( foundMinimum ) 
								{
									// The stored value is the flat index of the source texel, for
									// example x 2, y 3 in a 1024-wide map gives 3*1024+2. Zero
									// means "no margin", so texel 0 can never act as a margin
									// source.
									marginMask[y*width + x] = foundy * width + foundx;
									count ++;
								}
								
							}
							else
							{
								//don't need a margin
							}
						}
					}
					
					print ( count+" margin pixels found");
					
					builtMargins = true;
					projectScript.SetRenderersOff();
					actionState = "ready";
				}
				else if ( actionState == "DEPTHMASK_PREP" )
				{
					//split the uv mapped mesh into arrays and generate a mesh out of the screenspace
					tempMeshes = SplitMesh(snapshots[currentSnapshot].uvspaceverts, snapshots[currentSnapshot].localuvs, depthColor, localnorms, tris);
					projectScript.CreateUVSpaceModel(tempMeshes);
					projectScript.SetRenderersOn();
					
					waitFrames = 5;
					actionState = "DEPTHMASK_RENDER";
				}
				else if ( actionState == "DEPTHMASK_RENDER" )
				{
					snapshots[currentSnapshot].depthTextureA = projectScript.GetRenderTextureDepths();
					
					if ( projectScript.debugYo )
					{
						for ( var j=0; j<tempStex.colours.Length; j++)
						{
							tempStex.colours[j] = new Color(snapshots[currentSnapshot].depthTextureA[j], snapshots[currentSnapshot].depthTextureA[j], snapshots[currentSnapshot].depthTextureA[j], 1.0f);
						}
						
						GameObject.Find("02DEPTH").renderer.material.mainTexture = tempStex.AsTexture();
					}
					
					waitFrames = 2;
					actionState = "SCREENDEPTH_PREP";
				}
				else if ( actionState == "SCREENDEPTH_PREP" )
				{
					//split the uv mapped mesh into arrays and generate a mesh out of the screenspace
					tempMeshes = SplitMesh(localverts, snapshots[currentSnapshot].localuvs, depthColor, localnorms, tris);
					projectScript.CreateScreenspaceModel(tempMeshes);
					
					// The culling mask chooses which layers the UV camera draws for this pass;
					// screenspace and UV-projected depth passes use different layers.
					projectScript.uvCam.camera.cullingMask = 512;
					
					waitFrames = 5;
					actionState = "SCREENDEPTH_RENDER";
				}
				else if ( actionState == "SCREENDEPTH_RENDER" )
				{
					// tempStexFloats is kept after this state and read again in OCCLUSIONMASK,
					// which compares it against the projected depths.
					tempStexFloats = projectScript.GetRenderTextureDepths();
					
					for ( var j=0; j<tempStex.colours.Length; j++)
					{
						tempStex.colours[j] = new Color(tempStexFloats[j], tempStexFloats[j], tempStexFloats[j], 1.0f);
					}
					
					if ( projectScript.debugYo )
					{
						GameObject.Find("03SCREENDEPTH").renderer.material.mainTexture = tempStex.AsTexture();
					}
					
					waitFrames = 2;
					actionState = "DEPTHPROJECTED_PREP";
				}
				else if ( actionState == "DEPTHPROJECTED_PREP" )
				{
					//split the uv mapped mesh into arrays and generate a mesh out of the screenspace
					tempMeshes = SplitMesh(snapshots[currentSnapshot].uvspaceverts, snapshots[currentSnapshot].localuvs, depthColor, localnorms, tris);
					projectScript.CreateScreenspaceModel(tempMeshes);
					projectScript.SetUVMeshMat(projectScript.flatColorMat);
					projectScript.SetUVMeshTex(tempStex.AsTexture());
					projectScript.uvCam.camera.cullingMask = 256;
					waitFrames = 5;
					actionState = "DEPTHPROJECTED_RENDER";
				}
				else if ( actionState == "DEPTHPROJECTED_RENDER" )
				{
					tempStexFloats = projectScript.GetRenderTextureDepths();
					
					if ( projectScript.debugYo)
					{
						for ( var j=0; j<tempStex.colours.Length; j++)
						{
							tempStex.colours[j] = new Color(tempStexFloats[j], tempStexFloats[j], tempStexFloats[j], 1.0f);
						}
						
						GameObject.Find("03UVSCREENDEPTH").renderer.material.mainTexture = tempStex.AsTexture();
					}
					
					waitFrames = 2;
					actionState = "OCCLUSIONMASK";
				}
				else if ( actionState == "OCCLUSIONMASK" )
				{
					//Now, the depths of the UV texture and the projection-space textures should ALMOST be comparable
					//we want to see whether any of the pixels are now occluded from view and need not be projected
					//so run through the textures and build an occlusion mask, which we'll apply have at the projection stage
					
					for ( var j=0; j<snapshots[currentSnapshot].occlusionMask.Length; j++)
					{
						// A texel is occluded when the depth it had in UV space and the depth seen
						// from the snapshot camera differ by more than occlusionRange either way;
						// both arrays share the width*height texel layout.
						if ( snapshots[currentSnapshot].depthTextureA[j] < tempStexFloats[j]-occlusionRange || snapshots[currentSnapshot].depthTextureA[j] > tempStexFloats[j]+occlusionRange )
						{
							//occluded!
							snapshots[currentSnapshot].occlusionMask[j] = true;
						}
						else
						{
							//not occluded
							snapshots[currentSnapshot].occlusionMask[j] = false;
						}
					}
					
					if ( projectScript.debugYo )
					{
						for ( var j=0; j<snapshots[currentSnapshot].occlusionMask.Length; j++)
						{
							if ( snapshots[currentSnapshot].occlusionMask[j] )
							{
								tempStex.colours[j] = Color.white;
							}
							else
							{
								tempStex.colours[j] = Color.black;
							}
						}
					
						GameObject.Find("04OCCLUSIONMASK").renderer.material.mainTexture = tempStex.AsTexture();
					}
					
					waitFrames = 2;
					actionState = "NORMALMASK_PREP";
				}
				else if ( actionState == "NORMALMASK_PREP" )
				{
					//split the uv mapped mesh into arrays and generate a mesh out of the screenspace
					tempMeshes = SplitMesh(snapshots[currentSnapshot].uvspaceverts, snapshots[currentSnapshot].localuvs, normalColor, localnorms, tris);
					projectScript.CreateUVSpaceModel(tempMeshes);
					waitFrames = 5;
					actionState = "NORMALMASK_RENDER";
				}
				else if ( actionState == "NORMALMASK_RENDER" )
				{
					snapshots[currentSnapshot].normalTexture = projectScript.GetRenderTextureDepths();
					
					if ( projectScript.debugYo)
					{
						for ( var j=0; j<tempStex.colours.Length; j++)
						{
							tempStex.colours[j] = new Color(snapshots[currentSnapshot].normalTexture[j], snapshots[currentSnapshot].normalTexture[j], snapshots[currentSnapshot].normalTexture[j], 1.0f);
						}
						
						GameObject.Find("05NORMALMASK").renderer.material.mainTexture = tempStex.AsTexture();
					}
					
					
					waitFrames = 2;
					actionState = "BACKFACEMASK_PREP";
				}
				else if ( actionState == "BACKFACEMASK_PREP" )
				{
					//split the uv mapped mesh into arrays and generate a mesh out of the screenspace
					tempMeshes = SplitMesh(BFCuvspaceverts, snapshots[currentSnapshot].localuvs, normalColor, localnorms, tris);
					projectScript.CreateUVSpaceModel(tempMeshes);
					waitFrames = 5;
					actionState = "BACKFACEMASK_RENDER";
				}
				else if ( actionState == "BACKFACEMASK_RENDER" )
				{
					// Backface-coded triangles were moved off the UV sheet, so texels with alpha
					// below 0.1 were not reached by any front-facing triangle and are masked.
					tempStex.colours =  projectScript.GetRenderTexture();
					
					if ( projectScript.debugYo)
					{
						for ( var j=0; j<tempStex.colours.Length; j++)
						{
							if ( tempStex.colours[j].a < 0.1f )
							{
								tempStex.colours[j] = Color.white;
								snapshots[currentSnapshot].backfaceMask[j] = true;
							}
							else
							{
								tempStex.colours[j] = Color.black;
								snapshots[currentSnapshot].backfaceMask[j] = false;
							}
						}
					}
					else
					{
						for ( var j=0; j<tempStex.colours.Length; j++)
						{
							if ( tempStex.colours[j].a < 0.1f )
							{
								snapshots[currentSnapshot].backfaceMask[j] = true;
							}
							else
							{
								snapshots[currentSnapshot].backfaceMask[j] = false;
							}
						}
					}
					
					if ( projectScript.debugYo)
					{
						GameObject.Find("06BACKFACEMASK").renderer.material.mainTexture = tempStex.AsTexture();
					}
					
					
					waitFrames = 2;
					actionState = "IMPORT_PREP";
				}
				else if ( actionState == "IMPORT_PREP" )
				{
					tempMeshes = SplitMesh(snapshots[currentSnapshot].uvspaceverts, snapshots[currentSnapshot].localuvs, normalColor, localnorms, tris);
					projectScript.CreateUVSpaceModel(tempMeshes);
					projectScript.SetUVMeshMat(projectScript.flatColorMat);
					
					projectScript.SetRenderersOff();
					
					projectScript.actionState = "editing";
					
					actionState = "editing";
					
					Destroy (projectScript.screenspaceModel);
					
					projectScript.OpenImageEditor();
				}
			}
		}
	}
	
	Texture2D FloatsAsTex( float[] floatArray)
	{
		Texture2D bTex = new Texture2D(width, height);
		
		// Fills column by column (x outer), so floatArray is read in x-major order, unlike the
		// y*width+x layout used elsewhere.
		int k=0;
		for(var i=0; i<width; i++)
		{
			for(var j=0; j<height; j++)
			{
				bTex.SetPixel(i,j, new Color(floatArray[k], floatArray[k], floatArray[k]));
				k++;
			}
		}
		
		return bTex;
	}
	
	private int makePositive(int intIn)
	{
		if ( intIn >= 0 )
			return intIn;
			
		return (intIn*-1);
	}
	
	public void MakeIcon(Texture2D texSource, Texture2D texTarget)
	{
		var x = 0;
		var y = 0;
		
		for ( var s=0; s<60; s++)
		{
			for ( var t=0; t<60; t++)
			{
				// Nearest-sample downscale to 60x60: for a 1024-wide source, icon column 30 reads
				// source column 512.
				x = (int)Mathf.Round(( (float)s/60) * texSource.width);
				y = (int)Mathf.Round(( (float)t/60) * texSource.height);
				
				texTarget.SetPixel(s,t, texSource.GetPixel(x,y));
			}
		}
		
		texTarget.Apply();
	}
	
	Texture2D tempTex;
	float[] tempStexFloats;
	
	Stexture2D tempStex;
	
	public int width; public int height;
	
	private bool initialised = false;
	
	public ProjectScript projectScript;
	
	private int[] marginMask;
	private bool builtMargins = false;
	
	private int waitFrames = 0;
}

/*
 * Runs a projection-painting loop. It renders square snapshots from a camera that rides on this
 * object and writes them to ActiveSnapshot.png under the configured snapshot path. It then opens
 * that file in an external image editor and watches the file's write time each frame so that
 * edited images are reloaded. A reloaded image is put on UV-layout meshes, read back from uvRender
 * after a frame delay, and handed to the ModelTexture component as projected colours. Control
 * passes through the actionState string and the waitFrames countdown: OnGUI or WaitForRequest sets
 * a state and a count, and Update acts when the count reaches zero. This component and
 * ModelTexture keep references to each other, wired in Start.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;

public class ProjectScript : MonoBehaviour {

	/// <summary>
	/// Field of view pushed to both the main and snapshot cameras; the GUI slider keeps it between
	/// 30 and 100.
	/// </summary>
	public float fov = 60.0f;
	/// <summary>
	/// Orthographic size for both cameras; the GUI slider keeps it between 0.1 and 2.
	/// </summary>
	public float orthoSize = 1.0f;
	public GameObject theModel;
	public GameObject theMirrorModel;

	//stores the list of meshes to project from
	private GameObject[] modelList;
	/// <summary>
	/// Parallel to modelList: entry i is the MeshScript of modelList[i], and AddModel grows both
	/// arrays together.
	/// </summary>
	private MeshScript[] meshScriptList;

	//these create the uv space that the snapshots are drawn to
	private GameObject uvProjectionModel;
	/// <summary>
	/// Second copy of the UV layout with z scale -1, built alongside uvProjectionModel in
	/// CreateUVSpaceModel.
	/// </summary>
	private GameObject uvProjectionModelFlipped;
	private GameObject[] uvMarginModels;

	//used when projecting from screenspace
	public GameObject screenspaceModel;

	public bool debugYo;

	/// <summary>
	/// When lighting is on, SetLighting picks litWrapMat if this is true and litMat otherwise.
	/// </summary>
	public bool wrappedLighting = true;

	/// <summary>
	/// texBlack, texWhite and texGrad draw the cull/fade bars in the layers panel; texBlack also
	/// highlights the current snapshot row.
	/// </summary>
	public Texture2D texGrad;
	public Texture2D texBlack;
	public Texture2D texWhite;

	/// <summary>
	/// CPU-side texture sized to texScript.width by texScript.height, filled from uvRender by
	/// ReadPixels.
	/// </summary>
	private Texture2D renderedTexture;
	/// <summary>
	/// Read back from snapshotRender; recreated whenever the snapshot resolution changes so the two
	/// sizes match.
	/// </summary>
	private Texture2D snapshotTexture;

	/// <summary>
	/// Square target of the snapshot camera, with a side of settingsScript.snapshotResolution.
	/// </summary>
	public RenderTexture snapshotRender;
	/// <summary>
	/// Replaced in Start by a freshly built camera object, so any inspector value is discarded.
	/// </summary>
	public GameObject snapshotCamera;
	public RenderTexture uvRender;
	/// <summary>
	/// Used in Start without a null check, so it has to be assigned before the scene starts.
	/// </summary>
	public GameObject uvCam;

	//states the projection behaviour
	public bool ortho = false;
	/// <summary>
	/// Found by name in Start; holds the snapshots, reference textures and the composite
	/// texComplete.
	/// </summary>
	private ModelTexture texScript;
	private SettingsControl settingsScript;

	//used when loading changed snapshot
	private FileInfo currentImageInfo;
	/// <summary>
	/// Write time seen on the previous frame; Update compares each frame's value against it.
	/// </summary>
	private DateTime lastImageChange;
	/// <summary>
	/// Set by the Edit button so that the file write it makes itself is consumed once instead of
	/// being reloaded as an edit.
	/// </summary>
	public bool ignoreChange = false;

	//used to control when things happen
	public string actionState = "ready"; //ready, editing, projecting, etc..
	/// <summary>
	/// Frame countdown; Update runs the work for actionState on the frame it drops from 1 to 0.
	/// </summary>
	public int waitFrames = 0;

	//shader types used on the mesh
	public Material flatColorMat;
	/// <summary>
	/// flatColorMat is used unlit, litMat and litWrapMat for lighting, and vertColorMat on
	/// generated layout meshes.
	/// </summary>
	public Material litMat;
	public Material litWrapMat;
	public Material vertColorMat;

	//used to check if changes have been made
	private float lastNormalCull;
	/// <summary>
	/// Each of these four holds a slider's value from just before the slider call in the current
	/// GUI pass, so a change can be found after it.
	/// </summary>
	private float lastNormalFade;
	private float lastDepthCull;
	private float lastDepthFade;
	/// <summary>
	/// Set while a cull slider is dragged; Update clears it on mouse release and rebuilds the
	/// current snapshot once.
	/// </summary>
	private bool sliderChange = false;
	/// <summary>
	/// Sampled in Update so OnGUI can tell a drag from other slider changes.
	/// </summary>
	private bool mouseDown = false;
	
	/// <summary>
	/// Shown under the toolbar; OpenImageEditor sets it before launching and clears it only on
	/// success.
	/// </summary>
	private String errorOutput = String.Empty;
	
	/// <summary>
	/// Kept between calls and reused while the editor path is unchanged.
	/// </summary>
	private System.Diagnostics.Process proc;




	/// <summary>
	/// One of "settings", "meshes" or "layers"; picks the right-hand panel.
	/// </summary>
	private string guiPanel = "settings";

	/// <summary>
	/// "checking" while waiting for a change, "loading" once a new write time has been seen.
	/// </summary>
	private string snapshotFileLookerState = "checking";

	private Color32[] returnCols;
	private float[] returnDepths;

	/// <summary>
	/// Scroll positions kept per panel across GUI passes.
	/// </summary>
	Vector2 layerScrollVector = new Vector2(0, 0);
	Vector2 settingScrollVector = new Vector2(0, 0);
	Vector2 meshesScrollVector = new Vector2(0, 0);
	
	/// <summary>
	/// Binds each camera to its render target and enables it; used before snapshot and load passes,
	/// with SetRenderersOff undoing it afterwards.
	/// </summary>
	public void SetRenderersOn()
	{
		snapshotCamera.camera.targetTexture = snapshotRender;
		uvCam.camera.targetTexture = uvRender;
		uvCam.camera.enabled = true;
		snapshotCamera.camera.enabled = true;
	}

	public void SetRenderersOff()
	{
		snapshotCamera.camera.targetTexture = null;
		uvCam.camera.targetTexture = null;
		uvCam.camera.enabled = false;
		snapshotCamera.camera.enabled = false;
	}

	/// <summary>
	/// DirectoryInfo.Parent is null for a path with no parent, such as a drive root, and then
	/// reading FullName throws.
	/// </summary>
	private String GetParentDirectory(String thePath)
	{
		DirectoryInfo di = new DirectoryInfo(thePath);
		return di.Parent.FullName;
	}

	// Use this for initialization
	void Start () {
	
		// texScript and its back reference are set before the model loop because AddModel reads
		// texScript.texComplete.
		texScript = GameObject.Find("ModelTexture").GetComponent<ModelTexture>();
		texScript.projectScript = this;

		settingsScript = GameObject.Find("_Settings").GetComponent<SettingsControl>();

		// Each direct child of "OBJ" becomes one model; that child's own children carry the
		// renderers.
		foreach(Transform child in GameObject.Find("OBJ").transform)
		{
			AddModel(child.gameObject);
		}

		//getting image detais
		string activeSnapshotPath = settingsScript.snapshotPath + "/ActiveSnapshot.png";
		// Recording the current write time first keeps an existing file from counting as changed
		// on the first Update.
		currentImageInfo = new FileInfo(activeSnapshotPath);
		lastImageChange = currentImageInfo.LastWriteTime;

		//setup the camera
		snapshotCamera = new GameObject();
		snapshotCamera.AddComponent<Camera>();
		snapshotCamera.transform.position = transform.position;
		snapshotCamera.transform.rotation = transform.rotation;
		snapshotCamera.transform.parent = transform;
		// A mask of 1 selects layer 0 only, so the layout meshes on layers 8 and 9 do not show up
		// in snapshots.
		snapshotCamera.camera.cullingMask = 1;

		// An aspect of 1 matches the square snapshotRender.
		snapshotCamera.camera.aspect = 1.0f;

		snapshotCamera.camera.nearClipPlane = 0.01f;
		snapshotCamera.camera.backgroundColor = settingsScript.snapshotBG;

		//create the texture that will be used by the camera
		snapshotRender = new RenderTexture(settingsScript.snapshotResolution,
		                                   settingsScript.snapshotResolution,
		                                   24,
		                                   RenderTextureFormat.ARGB32);
		snapshotRender.useMipMap = false;
		snapshotRender.Create();


		//create the texture that will be used by the snapshot camera
		uvRender = new RenderTexture(texScript.width, texScript.height, 24, RenderTextureFormat.ARGB32);
		uvRender.useMipMap = false;
		uvRender.Create();

		//setting the camera to be the same ratio as the texture
		uvCam.camera.aspect = 1.0f;
		
		//these textures contain the correct resolution to render into from the uvRender and screenspace camera
		renderedTexture = new Texture2D(texScript.width, texScript.height, TextureFormat.ARGB32, false);
		snapshotTexture = new Texture2D(settingsScript.snapshotResolution, settingsScript.snapshotResolution, TextureFormat.ARGB32, false);

		// Both cameras share projection mode and FOV so that a snapshot matches what the main view
		// shows.
		camera.orthographic = ortho;
		snapshotCamera.camera.orthographic = ortho;

		camera.fieldOfView = fov;
		snapshotCamera.camera.fieldOfView = fov;

		//we will pre-create the Margins planes here
		texScript.InitializeMeshes();
		texScript.GenerateMargins();


	
	}

	// Update is called once per frame
	void Update ()
	{
		// Read here and used by OnGUI's slider checks later in the frame.
		mouseDown = Input.GetKey("mouse 0");
		// The rebuild waits until the drag ends, so the snapshot is rebuilt once per drag and not
		// once per slider step.
		if(sliderChange == true)
		{
			if(Input.GetKey("mouse 0") == false)
			{
				sliderChange = false;
				texScript.BuildSnapshots(texScript.currentSnapshot);
			}
		}
		// The square aspect is set again every frame.
		snapshotCamera.camera.aspect = 1.0f;
		uvCam.camera.aspect = 1.0f;
		
		//getting image detais
		string activeSnapshotPath = settingsScript.snapshotPath + "/ActiveSnapshot.png";
		// Two-phase change detection: a write time that differs from last frame moves the looker
		// to "loading", and the file is loaded only on a later frame whose write time equals the
		// previous one. For example, if the times go T0, T1, T1, the second frame sets "loading"
		// and the third loads, so a load waits until the time has held steady for a frame.
		currentImageInfo = new FileInfo(activeSnapshotPath);
		if(lastImageChange != currentImageInfo.LastWriteTime)
		{
			if(snapshotFileLookerState == "checking")
			snapshotFileLookerState = "loading";
		}
		else if(lastImageChange == currentImageInfo.LastWriteTime && snapshotFileLookerState == "loading")
		{
			
			// A file that has vanished is skipped, and the looker still returns to "checking".
			if(File.Exists(activeSnapshotPath) == true)
			{
				// Consumes exactly one detected change, the one caused by the Edit button's own
				// save.
				if(ignoreChange == true)
				{
					ignoreChange = false;
				}
				else
				{
					print("IMAGE CHANGED, LETS LOAD IT!");
					SetRenderersOn();
					// LoadSnapshot only starts a coroutine; on success WaitForRequest sets
					// waitFrames to 5, and the readback below then runs in the "loading" state.
					LoadSnapshot();
					actionState = "loading";
				}
			}
			
			snapshotFileLookerState = "checking";
		}
		// Refreshed every frame so the next frame compares against this one.
		lastImageChange = currentImageInfo.LastWriteTime;
		
		// The work only fires when a positive count reaches zero; a count already at 0 does
		// nothing.
		if(waitFrames > 0)
		{
			waitFrames --;
			if(waitFrames == 0)
			{
				if(actionState == "loading")
				{
					print("WAITED A FEW FRAMES, LETS PROJECT!");

					// By now uvRender holds the UV layout textured with the loaded image, and its
					// pixels become the current snapshot's projected colours.
					texScript.snapshots[texScript.currentSnapshot].projectedTexture.colours = GetRenderTexture();

					texScript.ApplyProjectedTexture();

					SetRenderersOff();
				}
				else if(actionState == "SNAPSHOTTING")
				{

					//set these to true to get actual picture on the mesh when writing the texture
					texScript.TakeNewSnapshot();

					// The captured image is written to ActiveSnapshot.png so the external editor
					// can open it.
					Texture2D snapshot = texScript.snapshots[texScript.currentSnapshot].snapshotTexture;


					SaveSnapshot(snapshot);
					// The optional lighting pass renders with lit materials and no texture, so the
					// second image holds only shading, three frames later.
					if(settingsScript.lit == true)
					{
						SetLighting(true, false);
						actionState = "LIGHTSNAPSHOTTING";
						waitFrames = 3;
					}
				}
				else if(actionState == "LIGHTSNAPSHOTTING")
				{
					// Reads snapshotRender, writes ActiveSnapshotLighting.png, and then restores
					// the user's lighting choice with textures on.
					Texture2D snapshot = TakeSnapshotTexture();
					
					SaveLightingSnapshot(snapshot);
					SetLighting(settingsScript.lit, true);
				}
			}
		}
	}
	
	/// <summary>
	/// Sets the material of every renderer under every model. Lighting picks a lit or wrapped-lit
	/// material, otherwise flat. With TextureOn, a mesh whose texIndex is -1 gets the composite
	/// texComplete and any other index gets refTextures[texIndex]. In pro mode an existing
	/// normalTex is also bound as _BumpMap.
	/// </summary>
	public void SetLighting(bool lightingOn, bool TextureOn)
	{
		for(int i = 0; i < modelList.Length; i ++)
		{
			foreach(Transform child in modelList[i].transform)
			{
				if(lightingOn == true)
				{
					if(wrappedLighting)
						child.renderer.material = litWrapMat;
					else
						child.renderer.material = litMat;
				}
				else
					child.renderer.material = flatColorMat;
				
				if(TextureOn == true)
				{
					if(modelList[i].GetComponent<MeshScript>().texIndex == -1)
					{
						child.renderer.material.mainTexture = texScript.texComplete;
					}
					else
					{
						child.renderer.material.mainTexture = texScript.refTextures[modelList[i].GetComponent<MeshScript>().texIndex];
					}
				}
				else
					child.renderer.material.mainTexture = null;

				if(settingsScript.isPro == true)
				{
					if(texScript.normalTex != null)
					{
						child.renderer.material.SetTexture("_BumpMap", GameObject.Find("ModelTexture").GetComponent<ModelTexture>().normalTex);
					}
				}
			}
		}
		
	}


	void OnGUI()
	{
		// The toolbar is only live in the "ready" state; other states show a status label instead.
		if(actionState == "ready")
		{
			if (GUI.Button(
				new Rect(2, 2, 120, Screen.height * 0.1f - 2),
				"Take Snapshot!"))
			{
				// Cameras on, flat unlit textured materials, and a three-frame countdown, after
				// which Update captures the snapshot.
				SetRenderersOn();
				SetLighting(false, true);
				
				actionState = "SNAPSHOTTING";
				waitFrames = 3;

				guiPanel = "layers";
			}
			
			// Both cameras are switched only when the toggle actually changed.
			bool prevOrtho = ortho;
			ortho = GUI.Toggle(new Rect(125,10, 100,20), ortho, "Orthographic");
			if(prevOrtho != ortho)
			{
				camera.orthographic = ortho;
				snapshotCamera.camera.orthographic = ortho;
			}
			
			// Only the slider for the current mode is shown, but both values are kept and pushed
			// to the cameras.
			if(!ortho)
			{
				fov = GUI.HorizontalSlider(new Rect(155, 35, 100, 20), fov, 30, 100);
				GUI.Label(new Rect(125, 30, 100, 20), "FOV:");
			}
			else
			{
				orthoSize = GUI.HorizontalSlider(new Rect(155, 35, 100, 20), orthoSize, 0.1f, 2);
				GUI.Label(new Rect(125, 30, 100, 20), "Size:");
			}
			
			// The FOV and size are pushed every GUI call, so both cameras always agree.
			camera.fieldOfView = fov;
			snapshotCamera.camera.fieldOfView = fov;
			camera.orthographicSize = orthoSize;
			snapshotCamera.camera.orthographicSize = orthoSize;
			
			// The lighting toggle exists only in pro mode and re-applies materials, with textures,
			// when it flips.
			if(settingsScript.isPro == true)
			{
				bool prevLit = settingsScript.lit;
				settingsScript.lit = GUI.Toggle(new Rect(235,10, 100,20), settingsScript.lit, "Lighting");
				
				if(prevLit != settingsScript.lit)
				{
					if(settingsScript.lit)
						SetLighting(true, true);
					else
						SetLighting(false, true);

				}
			}
		}
		else if(actionState == "editing")
		{
			// "editing" is entered when a snapshot load fails; Cancel returns to "ready".
			GUILayout.Label("Waiting for snapshot image to change...");
			if (GUILayout.Button("Cancel"))
			{
				actionState = "ready";
			}
		}

		else
		{
			GUILayout.Label(actionState);
		}
		
		
		GUILayout.Label(errorOutput);

		// The right panel starts at 67.5% of the screen width; at 1280 pixels wide that is x = 864
		// with a width of 416.
		float guiLeft = Screen.width * 0.675f;
		float guiWidth = Screen.width - guiLeft;

		if(GUI.Button(
			new Rect(guiLeft - 128, 2, 60, Screen.height * 0.1f - 2),
			"Save\nTexture"))
		{
			// PNG export is attempted only for ARGB32 or RGB24 textures; other formats make the
			// button do nothing.
			if(texScript.texComplete.format == TextureFormat.ARGB32 || texScript.texComplete.format == TextureFormat.RGB24)
			{
				Texture2D theWriteTex = texScript.texComplete;
				byte[] theWriteBytes = theWriteTex.EncodeToPNG();
				
				MonoBehaviour.print(GetParentDirectory(settingsScript.snapshotPath) + "/OutputTexture.png");
				
				// Writes OutputTexture.png into the snapshot folder, after passing the path
				// through FileStuff.ReplaceAllSlashes.
				File.WriteAllBytes(FileStuff.ReplaceAllSlashes(settingsScript.snapshotPath + "/OutputTexture.png", "/"), theWriteBytes);
			}
		}
		
		
		if(GUI.Button(
			new Rect(guiLeft - 64, 2, 60, Screen.height * 0.1f - 2),
			"Merge\nSnaps"))
		{
			texScript.MergeVisibleSnapshots();
		}
		
		// Three tabs, each 32% of the panel width, at 0%, 33% and 66%; the active one is marked
		// with > < and each sets guiPanel.
		if(guiPanel == "layers")
		{
			if (GUI.Button(new Rect(guiLeft, 0, guiWidth * 0.32f, 30),
				">Snapshots<"))
			{
				guiPanel = "layers";
			}
		}
		else
		{
			if (GUI.Button(new Rect(guiLeft, 0, guiWidth * 0.32f, 30),
				"Snapshots"))
			{
				guiPanel = "layers";
			}
		}

		if(guiPanel == "meshes")
		{
			if (GUI.Button(new Rect(guiLeft + guiWidth * 0.33f, 0, guiWidth * 0.32f, 30),
				">Meshes<"))
			{
				guiPanel = "meshes";
			}
		}
		else
		{
			if (GUI.Button(new Rect(guiLeft + guiWidth * 0.33f, 0, guiWidth * 0.32f, 30),
				"Meshes"))
			{
				guiPanel = "meshes";
			}
		}

		if(guiPanel == "settings")
		{
			if (GUI.Button(new Rect(guiLeft + guiWidth * 0.66f, 0, guiWidth * 0.32f, 30),
				">Settings<"))
			{
				guiPanel = "settings";
			}
		}
		else
		{
			if (GUI.Button(new Rect(guiLeft + guiWidth * 0.66f, 0, guiWidth * 0.32f, 30),
				"Settings"))
			{
				guiPanel = "settings";
			}
		}
		
		float listHeight = Screen.height - 30;

		// This outer area is closed by the final EndArea at the end of OnGUI, whichever panel is
		// drawn.
		GUILayout.BeginArea(new Rect(guiLeft, 30, guiWidth, listHeight));

		if(guiPanel == "settings")
		{
			// The settings content has a fixed height of 600 pixels inside the scroll view.
			settingScrollVector = GUI.BeginScrollView(
				new Rect(0, 0, guiWidth, listHeight),
				settingScrollVector,
				new Rect(0, 0, guiWidth - 20, 600));

			GUILayout.BeginArea(new Rect(0, 0, guiWidth - 20, 600));

			GUILayout.Label("Image Editor:");
			settingsScript.editorPath = GUILayout.TextField(settingsScript.editorPath);
			
			GUILayout.Label(String.Empty);

			GUILayout.Label("Path for active snapshot:");
			settingsScript.snapshotPath = GUILayout.TextField(settingsScript.snapshotPath);

			GUILayout.Label(String.Empty);
			GUILayout.Label("Background Colour:");
			// Background sliders are applied to both cameras on every pass, not only on change.
			settingsScript.snapshotBG.r = GUILayout.HorizontalSlider(settingsScript.snapshotBG.r, 0, 1.0f);
			settingsScript.snapshotBG.g = GUILayout.HorizontalSlider(settingsScript.snapshotBG.g, 0, 1.0f);
			settingsScript.snapshotBG.b = GUILayout.HorizontalSlider(settingsScript.snapshotBG.b, 0, 1.0f);
			camera.backgroundColor = settingsScript.snapshotBG;
			snapshotCamera.camera.backgroundColor = settingsScript.snapshotBG;

			if(settingsScript.isPro == true)
			{
				
				GUILayout.Label(String.Empty);
				bool prevWrapped = wrappedLighting;
				wrappedLighting = GUILayout.Toggle(wrappedLighting, "Wrapped Lighting");

				if(prevWrapped != wrappedLighting)
				{
					if(settingsScript.lit)
						SetLighting(true, true);
					else
						SetLighting(false, true);
				}

			}
			
			GUILayout.Label(String.Empty);
			settingsScript.drawMargins = GUILayout.Toggle(settingsScript.drawMargins, "Draw Margins");

			GUILayout.Label(String.Empty);
			GUILayout.Label("snapshot Resolution:");
			// Each press cycles the resolution 256, 512, 1024, then 2048 and 4096 in pro mode,
			// then back to 256. Without pro, 1024 wraps to 256. A value outside this list is left
			// unchanged, but the textures are still rebuilt.
			if(GUILayout.Button(settingsScript.snapshotResolution.ToString() + " X " +   settingsScript.snapshotResolution.ToString()))
			{
				if(settingsScript.snapshotResolution == 256)
				{
					settingsScript.snapshotResolution = 512;
				}
				else if(settingsScript.snapshotResolution == 512)
				{
					settingsScript.snapshotResolution = 1024;
				}
				else if(settingsScript.snapshotResolution == 1024)
				{
					if(settingsScript.isPro)
						settingsScript.snapshotResolution = 2048;
					else
						settingsScript.snapshotResolution = 256;
				}
				else if(settingsScript.snapshotResolution == 2048)
				{
					if(settingsScript.isPro)
						settingsScript.snapshotResolution = 4096;
					else
						settingsScript.snapshotResolution = 256;
				}
				else if(settingsScript.snapshotResolution == 4096)
				{
					settingsScript.snapshotResolution = 256;
				}


				// The old target is destroyed before it is replaced; if the new size cannot be
				// created, the resolution falls back to 256 and a 256 target is made instead.
				Destroy(snapshotRender);


				//create the texture that will be used by the camera
				snapshotRender = new RenderTexture(settingsScript.snapshotResolution, settingsScript.snapshotResolution, 24, RenderTextureFormat.ARGB32);
				snapshotRender.useMipMap = false;
				
				if(!snapshotRender.Create())
				{
					MonoBehaviour.print("Failed creating snapshot at resolution " + settingsScript.snapshotResolution);
					//backup and set to key.
					settingsScript.snapshotResolution = 256;
					snapshotRender = new RenderTexture(settingsScript.snapshotResolution, settingsScript.snapshotResolution, 24, RenderTextureFormat.ARGB32);
					snapshotRender.useMipMap = false;
					snapshotRender.Create();
				}
				// The camera is retargeted, and snapshotTexture is rebuilt at the same size so
				// that TakeSnapshotTexture's ReadPixels matches.
				snapshotCamera.camera.targetTexture = snapshotRender;
				
				Destroy(snapshotTexture);
				snapshotTexture = new Texture2D(settingsScript.snapshotResolution, settingsScript.snapshotResolution, TextureFormat.ARGB32, false);
			}

			GUILayout.Label(String.Empty);
			GUILayout.Label("Default snapshot settings:");
			
			settingsScript.occlude = GUILayout.Toggle(settingsScript.occlude, "Occlude Geometry");
			settingsScript.cullBackfaces = GUILayout.Toggle(settingsScript.cullBackfaces, "Cull Backfaces");
			
			GUILayout.Label(String.Empty);
			if (GUILayout.Button("Save Settings"))
			{
				settingsScript.SaveSettings();
			}
			if (GUILayout.Button("Set Settings to Default"))
			{
				// Defaults are saved straight away so they persist.
				settingsScript.SetToDefaults();
				settingsScript.SaveSettings();
			}
			
			GUILayout.Label(String.Empty);
			
			if (GUILayout.Button("Pixexix website"))
			{
				Application.OpenURL("http://pixexix.example");
			}
			if (GUILayout.Button("Pixexix documentation"))
			{
				Application.OpenURL("http://pixexix.example/documentation.html");
			}

			GUILayout.EndArea();

			GUI.EndScrollView();
		}
		
		else if(guiPanel == "meshes")
		{
			// Scroll content height is modelList.Length * 23 + 20, with mesh rows 23 pixels apart
			// below a header row at 28; four meshes give 112.
			meshesScrollVector = GUI.BeginScrollView(
				new Rect(0, 0, guiWidth, listHeight),
				meshesScrollVector,
				new Rect(0, 0, guiWidth - 20, modelList.Length * 23 + 20));
			
			GUILayout.BeginArea(new Rect(0, 0, guiWidth - 20, modelList.Length * 23 + 28));
			
			if (GUI.Button(new Rect(2, 0 * 23, 143, 20),
			               "All Meshes"))
			{
				//toggle all
				bool allOn = true;
				for(int k = 0; k < modelList.Length; k ++)
				{
					if(meshScriptList[k].selected == false)
					{
						allOn = false;
					}
				}
				if(allOn == true)
				{
					for(int k = 0; k < modelList.Length; k ++)
					{
						meshScriptList[k].selected = false;
					}
				}
				else
				{
					for(int k = 0; k < modelList.Length; k ++)
					{
						meshScriptList[k].selected = true;
					}
				}
			}

			if(GUI.Button(new Rect(150, 0*23, 70, 20), 
			              "Visibility"))
			{
				// state stays true only when no mesh is hidden; then all are hidden, and if any is
				// hidden, all are shown.
				bool state = true;
				for(int k = 0; k < modelList.Length; k ++)
				{
					if(meshScriptList[k].hidden)
					{
						state = false;
					}
				}
				if(state == true)
				{
					for(int k = 0; k < modelList.Length; k ++)
					{
						meshScriptList[k].hidden = true;
						foreach(Transform child in modelList[k].transform)
						{
							child.renderer.enabled = false;
						}
					}
				}
				else
				{
					for(int k = 0; k < modelList.Length; k ++)
					{
						meshScriptList[k].hidden = false;
						foreach(Transform child in modelList[k].transform)
						{
							child.renderer.enabled = true;
						}
					}
				}
			}
			
			for(int i = 0; i < modelList.Length; i ++)
			{
				meshScriptList[i].selected = GUI.Toggle(new Rect(2, 28 + i * 23, 150, 20), meshScriptList[i].selected, modelList[i].name);
				
				if(meshScriptList[i].hidden == false)
				{
					//Hide
					if(GUI.Button(new Rect(134, 28 + 0 + i * 23, 60, 20), "Hide"))
					{
						meshScriptList[i].hidden = true;
						foreach(Transform child in modelList[i].transform)
						{
							child.renderer.enabled = false;
						}
					}
				}
				else
				{
					//Show
					if(GUI.Button(new Rect(134, 28 + 0 + i * 23, 60, 20), "Show"))
					{
						meshScriptList[i].hidden = false;
						foreach(Transform child in modelList[i].transform)
						{
							child.renderer.enabled = true;
						}
					}
				}
				
				bool textureChanged = false;
				// texIndex runs from -1, meaning the composite texComplete, to refTextures.Length
				// - 1. "<" is offered only above -1 and ">" only below the last index, so with two
				// reference textures the index steps -1, 0, 1.
				if(meshScriptList[i].texIndex > -1)
				{
					if(GUI.Button(new Rect(200, 28 + 0 + i * 23, 20, 20), "<"))
					{
						meshScriptList[i].texIndex -= 1;
						textureChanged = true;
					}
				}
				if(meshScriptList[i].texIndex < texScript.refTextures.Length - 1)
				{
					if(GUI.Button(new Rect(220, 28 + 0 + i * 23, 20, 20), ">"))
					{
						meshScriptList[i].texIndex += 1;
						textureChanged = true;
					}
				}
				if(textureChanged == true)
				{
					//Tex
					
					if(meshScriptList[i].texIndex > -1)
					{
						foreach(Transform child in modelList[i].transform)
						{
							child.renderer.material.mainTexture = texScript.refTextures[meshScriptList[i].texIndex];
						}
					}
					else
					{
						foreach(Transform child in modelList[i].transform)
						{
							child.renderer.material.mainTexture = texScript.texComplete;
						}
					}
				}
			}
			
			GUILayout.EndArea();

			GUI.EndScrollView();
		}
		else if(guiPanel == "layers")
		{
			// Each snapshot row is 70 pixels tall, plus one row for the base texture, with a
			// minimum height of 310; five snapshots give 420.
			int HEIGHT = 70;
			
			int rows = 0;
			
			int guiHeight = 310; //okay this can be bigger, but no smaller than window size
			//check sizing
			if(texScript.snapshots != null)
			{
				guiHeight = texScript.snapshots.Length * HEIGHT + HEIGHT;
			}
			if(guiHeight < 310)
				guiHeight = 310;
			
			// The scroll view stops 200 pixels short of the bottom, which holds the current
			// snapshot's settings.
			layerScrollVector = GUI.BeginScrollView(
				new Rect(0, 0, guiWidth, listHeight - 200),
				layerScrollVector,
				new Rect(0, 0, guiWidth - 20, guiHeight));
			
			
			
			if(texScript.snapshots != null)
			{
				// Walking the array backwards puts the last snapshot at the top of the list.
				for(int i = texScript.snapshots.Length - 1; i > -1; i --)
				{
					if(i == texScript.currentSnapshot)
					{
						GUI.DrawTexture(
							new Rect(1, rows * HEIGHT - 4, guiWidth, HEIGHT - 2),
							texBlack);
					}
					
					GUI.DrawTexture(
						new Rect(5, rows*HEIGHT, HEIGHT - 10, HEIGHT - 10),
						texScript.snapshots[i].iconTex);
					
					// Acts like a radio button: switching a row on selects it, and switching the
					// current row off changes nothing because only true is handled.
					bool viewState = false;
					if(texScript.currentSnapshot == i)
					{
						viewState = true;
					}
					viewState = GUI.Toggle(new Rect(70, rows*HEIGHT, 200, 15), viewState, texScript.snapshots[i].gameObject.name);
					//toggle selection
					if(viewState == true)
					{
						
						if(texScript.currentSnapshot != i)
						{
							texScript.currentSnapshot = i;
						}
					}

					if(texScript.snapshots.Length > 0)
					{
						if(GUI.Button(
							new Rect(60, rows*HEIGHT + 20, 20, 20),
							"/\\"))
						{
							texScript.MoveSnapshotUp(i);
						}
						if(GUI.Button(
							new Rect(60, rows * HEIGHT + 40, 20, 20),
							"\\/"))
						{
							texScript.MoveSnapshotDown(i);
						}

					}

					//edit button
					if (GUI.Button(new Rect(80, rows * HEIGHT + 20, 80, 20), "Edit"))
					{
						// Edit builds the UV layout for this snapshot, selects it, and saves its
						// image with ignoreChange set so that save is not reloaded. It then opens
						// the external editor; the user's later save is what Update picks up and
						// projects.
						CreateUVSpaceModel(texScript.GetSnapshotUVMesh(i));
						SetUVMeshMat(flatColorMat);

						texScript.currentSnapshot = i;
						ignoreChange = true;
						SaveSnapshot(texScript.snapshots[texScript.currentSnapshot].snapshotTexture);

						OpenImageEditor();
					}

					if (GUI.Button(new Rect(80, rows * HEIGHT + 40, 80, 20), "Copy View"))
					{
						// Restores projection settings and camera pose from the snapshot; the FOV
						// and size reach the cameras on the next GUI pass in the "ready" state.
						ortho = texScript.snapshots[i].ortho;
						fov = texScript.snapshots[i].fov;
						orthoSize = texScript.snapshots[i].orthoSize;

						camera.orthographic = ortho;
						snapshotCamera.camera.orthographic = ortho;
						texScript.PositionCamAtSnapshot(i);
					}

					//hide/unhide
					string visibilityText = "Hide";
					if(texScript.snapshots[i].hidden == true)
					{
						visibilityText = "Unhide";
					}
					if (GUI.Button(new Rect(160, rows * HEIGHT + 20, 80, 20), visibilityText))
					{
						texScript.HideSnapshot(i);
					}

					//remove
					if (GUI.Button(new Rect(160, rows * HEIGHT + 40, 80, 20), "Delete"))
					{
						texScript.RemoveSnapshot(i, true);
					}
					
					rows ++;
				}
			}
			
			//add mesh option
			GUI.DrawTexture(
				new Rect(5, rows*HEIGHT, 60, 60),
				texScript.baseIcon);
			
			GUI.Label(new Rect(70, rows*HEIGHT, 200, 40), "Base Texture");
			
			bool NoSnapshots = false;
			if(texScript.snapshots != null)
			{
				if(texScript.snapshots.Length == 0)
				{
					NoSnapshots = true;
				}
			}
			else
			{
				NoSnapshots = true;
			}

			if(NoSnapshots == true)
			{
				if (GUI.Button(
					new Rect(70, rows*HEIGHT + 20, 80, 20),
					"Change"))
				{
					Application.LoadLevel("texLoad");
				}
			}
			
			
			
			GUI.EndScrollView();
			
			// The bottom 200 pixels edit the current snapshot; every toggle change rebuilds it at
			// once.
			GUILayout.BeginArea(new Rect(0, listHeight - 200, guiWidth, 200));
			
			
			if(texScript.snapshots != null && texScript.snapshots.Length > 0)
			{
				texScript.snapshots[texScript.currentSnapshot].gameObject.name = GUI.TextField(
					new Rect(2, 10, guiWidth - 4, 25),
					texScript.snapshots[texScript.currentSnapshot].gameObject.name);
				
				bool prevToggle = texScript.snapshots[texScript.currentSnapshot].occlude;
				texScript.snapshots[texScript.currentSnapshot].occlude = GUI.Toggle(
					new Rect(2, 40, guiWidth * 0.5f - 4, 15),
					texScript.snapshots[texScript.currentSnapshot].occlude,
					"Occlude Geometry");
				if(prevToggle != texScript.snapshots[texScript.currentSnapshot].occlude)
				{
					texScript.BuildSnapshots(texScript.currentSnapshot);
				}
				prevToggle = texScript.snapshots[texScript.currentSnapshot].cullBackfaces;
				texScript.snapshots[texScript.currentSnapshot].cullBackfaces = GUI.Toggle(
					new Rect(guiWidth * 0.5f, 40, 200, 15),
					texScript.snapshots[texScript.currentSnapshot].cullBackfaces,
					"Cull Backfaces");
				if(prevToggle != texScript.snapshots[texScript.currentSnapshot].cullBackfaces)
				{
					texScript.BuildSnapshots(texScript.currentSnapshot);
				}
				
				prevToggle = texScript.snapshots[texScript.currentSnapshot].cullDepth;
				texScript.snapshots[texScript.currentSnapshot].cullDepth = GUI.Toggle(
					new Rect(2, 60, 200, 15),
					texScript.snapshots[texScript.currentSnapshot].cullDepth,
					"Cull Depth");
				if(prevToggle != texScript.snapshots[texScript.currentSnapshot].cullDepth)
				{
					texScript.BuildSnapshots(texScript.currentSnapshot);
				}
				
				// maxDepth is kept at or above minDepth by pulling minDepth down; for example, min
				// 0.6 with max dragged to 0.4 sets min to 0.4.
				lastDepthCull = texScript.snapshots[texScript.currentSnapshot].maxDepth;
				texScript.snapshots[texScript.currentSnapshot].maxDepth = GUI.HorizontalSlider(
					new Rect(2, 80, guiWidth - 4, 15),
					texScript.snapshots[texScript.currentSnapshot].maxDepth,
					0,
					1);
				if(texScript.snapshots[texScript.currentSnapshot].maxDepth < texScript.snapshots[texScript.currentSnapshot].minDepth)
				{
					texScript.snapshots[texScript.currentSnapshot].minDepth = texScript.snapshots[texScript.currentSnapshot].maxDepth;
				}
				
				lastDepthFade = texScript.snapshots[texScript.currentSnapshot].depthFade;
				texScript.snapshots[texScript.currentSnapshot].depthFade = GUI.HorizontalSlider(
					new Rect(2, 100, guiWidth - 4, 15),
					texScript.snapshots[texScript.currentSnapshot].depthFade,
					0,
					1);
				
				// The bar is black across the full width, white from 0 to maxDepth * guiWidth,
				// then a gradient of width depthFade * guiWidth. With guiWidth 400, maxDepth 0.5
				// and depthFade 0.25, white covers 0 to 200 and the gradient 200 to 300.
				float grad1_x = 0;
				float grad2_x = texScript.snapshots[texScript.currentSnapshot].maxDepth * guiWidth;
				float grad3_x = texScript.snapshots[texScript.currentSnapshot].depthFade * guiWidth;
				float grad_width = guiWidth;
				GUI.DrawTexture(
					new Rect(grad1_x, 115, grad_width, 5),
					texBlack);
				GUI.DrawTexture(
					new Rect(grad1_x, 115, grad2_x, 5),
					texWhite);
				GUI.DrawTexture(
					new Rect(grad2_x, 115, grad3_x, 5),
					texGrad);
				
				prevToggle = texScript.snapshots[texScript.currentSnapshot].cullNormals;
				texScript.snapshots[texScript.currentSnapshot].cullNormals = GUI.Toggle(
					new Rect(2, 130, 200, 15),
					texScript.snapshots[texScript.currentSnapshot].cullNormals,
					"Cull Normal");
				if(prevToggle != texScript.snapshots[texScript.currentSnapshot].cullNormals)
				{
					texScript.BuildSnapshots(texScript.currentSnapshot);
				}
				
				lastNormalCull = texScript.snapshots[texScript.currentSnapshot].maxNormal;
				texScript.snapshots[texScript.currentSnapshot].maxNormal = GUI.HorizontalSlider(
					new Rect(2, 150, guiWidth - 4, 15),
					texScript.snapshots[texScript.currentSnapshot].maxNormal,
					0,
					1);
				if(texScript.snapshots[texScript.currentSnapshot].maxNormal < texScript.snapshots[texScript.currentSnapshot].minNormal)
				{
					texScript.snapshots[texScript.currentSnapshot].minNormal = texScript.snapshots[texScript.currentSnapshot].maxNormal;
				}
				
				lastNormalFade = texScript.snapshots[texScript.currentSnapshot].normalFade;
				texScript.snapshots[texScript.currentSnapshot].normalFade = GUI.HorizontalSlider(
					new Rect(2, 170, guiWidth - 4, 15),
					texScript.snapshots[texScript.currentSnapshot].normalFade,
					0,
					1);
				
				grad1_x = 0;
				grad2_x = texScript.snapshots[texScript.currentSnapshot].maxNormal * guiWidth;
				grad3_x = texScript.snapshots[texScript.currentSnapshot].normalFade * guiWidth;
				grad_width = guiWidth;
				GUI.DrawTexture(
					new Rect(grad1_x, 190, grad_width, 5),
					texBlack);
				GUI.DrawTexture(
					new Rect(grad1_x, 190, grad2_x, 5),
					texWhite);
				GUI.DrawTexture(
					new Rect(grad2_x, 190, grad3_x, 5),
					texGrad);
				
				
				// A slider change only flags sliderChange when its cull option is on and the mouse
				// is held; the rebuild is left to Update on release.
				if(lastNormalCull != texScript.snapshots[texScript.currentSnapshot].maxNormal || lastNormalFade != texScript.snapshots[texScript.currentSnapshot].normalFade)
				{
					if(texScript.snapshots[texScript.currentSnapshot].cullNormals == true)
					{
						if(mouseDown == true)
						{
							sliderChange = true;
						}
					}
				}
				if(lastDepthCull != texScript.snapshots[texScript.currentSnapshot].maxDepth || lastDepthFade != texScript.snapshots[texScript.currentSnapshot].depthFade)
				{
					if(texScript.snapshots[texScript.currentSnapshot].cullDepth == true)
					{
						if(mouseDown == true)
						{
							sliderChange = true;
						}
					}
				}
			}
			
			GUILayout.EndArea();
		}
		
		
		GUILayout.EndArea();
		
		
	}

	/// <summary>
	/// Appends a model, first adding a MeshScript if it has none. Both arrays are copied into
	/// arrays one longer, so two models become three, and the new entry goes last. A model already
	/// in the list returns early and leaves the arrays untouched. Each child then gets the flat
	/// material and the composite texture.
	/// </summary>
	private void AddModel(GameObject addingModel)
	{
		if(modelList == null)
		{
			modelList = new GameObject[0];
		}
		if(meshScriptList == null)
		{
			meshScriptList = new MeshScript[0];
		}
		
		if(addingModel.GetComponent<MeshScript>() == null)
		{
			addingModel.AddComponent<MeshScript>();
		}
		
		GameObject[] tempModels = new GameObject[modelList.Length + 1];
		MeshScript[] tempMeshScripts = new MeshScript[meshScriptList.Length + 1];
		for(int i = 0; i < modelList.Length; i ++)
		{
			if(addingModel == modelList[i])
			{
				return;
			}
			tempModels[i] = modelList[i];
			tempMeshScripts[i] = meshScriptList[i];
		}
		tempModels[tempModels.Length - 1] = addingModel;
		tempMeshScripts[tempModels.Length - 1] = addingModel.GetComponent<MeshScript>();
		
		modelList = new GameObject[tempModels.Length];
		meshScriptList = new MeshScript[tempModels.Length];
		for(int i = 0; i < modelList.Length; i ++)
		{
			modelList[i] = tempModels[i];
			meshScriptList[i] = tempMeshScripts[i];
		}
		
		
		foreach(Transform child in addingModel.transform)
		{
			
			child.renderer.material = flatColorMat;
			child.renderer.material.mainTexture = texScript.texComplete;
		}

		
	}

	/// <summary>
	/// Replaces any earlier screenspace model with one child per mesh on layer 9 using the
	/// vertex-colour material. Each child is shifted by -0.5 in x and y, so points spanning 0 to 1
	/// land between -0.5 and 0.5.
	/// </summary>
	public void CreateScreenspaceModel(Mesh[] theMeshes)
	{
		if(screenspaceModel != null)
		{
			Destroy(screenspaceModel);
		}
		screenspaceModel = new GameObject();
		screenspaceModel.name = "Mesh_ScreenspaceDepths";
		
		//init
		for(int i = 0; i < theMeshes.Length; i ++)
		{
			GameObject tempModel = new GameObject();
			tempModel.transform.parent = screenspaceModel.transform;
			tempModel.transform.position -= new Vector3(0.5f, 0.5f, 0);
			
			tempModel.layer = 9;
			tempModel.AddComponent<MeshRenderer>();
			tempModel.AddComponent<MeshFilter>();
			tempModel.GetComponent<MeshFilter>().mesh = theMeshes[i];
			tempModel.renderer.material = vertColorMat;
			
		}
		
	}

	/// <summary>
	/// Builds two layer-8 copies of the given meshes, shifted like the screenspace model.
	/// WaitForRequest finds them by the names "Mesh_UVlayout" and "Mesh_UVlayoutFLIPPED", so those
	/// names must stay. The second copy's z scale of -1 mirrors it and reverses triangle winding,
	/// so faces culled in one copy face the other way in the other.
	/// </summary>
	public void CreateUVSpaceModel(Mesh[] theMeshes)
	{
		if(uvProjectionModel != null)
		{
			Destroy(uvProjectionModel);
		}
		uvProjectionModel = new GameObject();
		uvProjectionModel.name = "Mesh_UVlayout";
		
		//init
		for(int i = 0; i < theMeshes.Length; i ++)
		{
			GameObject tempModel = new GameObject();
			tempModel.transform.parent = uvProjectionModel.transform;
			tempModel.transform.position -= new Vector3(0.5f, 0.5f, 0);
			
			tempModel.layer = 8;
			tempModel.AddComponent<MeshRenderer>();
			tempModel.AddComponent<MeshFilter>();
			tempModel.GetComponent<MeshFilter>().mesh = theMeshes[i];
			tempModel.renderer.material = vertColorMat;
			
		}
		
		if(uvProjectionModelFlipped != null)
		{
			Destroy(uvProjectionModelFlipped);
		}
		uvProjectionModelFlipped = new GameObject();
		uvProjectionModelFlipped.name = "Mesh_UVlayoutFLIPPED";
		
		//init
		for(int i = 0; i < theMeshes.Length; i ++)
		{
			GameObject tempModel = new GameObject();
			tempModel.transform.parent = uvProjectionModelFlipped.transform;
			tempModel.transform.position -= new Vector3(0.5f, 0.5f, 0);
			tempModel.transform.localScale = new Vector3(1,1,-1);
			tempModel.layer = 8;
			tempModel.AddComponent<MeshRenderer>();
			tempModel.AddComponent<MeshFilter>();
			tempModel.GetComponent<MeshFilter>().mesh = theMeshes[i];
			tempModel.renderer.material = vertColorMat;
			
		}
		
	}

	/// <summary>
	/// ReadPixels updates only the CPU copy; Apply is not called, so the GPU copy of
	/// renderedTexture is left as it was. RenderTexture.active stays set to uvRender afterwards.
	/// </summary>
	public Texture2D GetRenderTex2D()
	{
		RenderTexture.active = uvRender;
		renderedTexture.ReadPixels(new Rect(0, 0, texScript.width, texScript.height), 0, 0);
		
		return renderedTexture;
	}
	
	/// <summary>
	/// Reads uvRender into renderedTexture and returns its pixels as Color32, ordered left to right
	/// and bottom to top as GetPixels32 gives them.
	/// </summary>
	public Color32[] GetRenderTexture()
	{
		if(returnCols == null)
		{
			returnCols = new Color32[texScript.width * texScript.height];
		}
		
		RenderTexture.active = uvRender;
		renderedTexture.ReadPixels(new Rect(0, 0, texScript.width, texScript.height), 0, 0);
		
		returnCols = renderedTexture.GetPixels32();
		
		return returnCols;
	}
	
	/// <summary>
	/// Returns the red channel as the depth value. For a square texture, entry i holds column i mod
	/// width of row i / width; for example, on a 4 by 4 texture, entry 6 reads pixel (2, 1), the
	/// same order as GetPixels.
	/// </summary>
	public float[] GetRenderTextureDepths()
	{
		returnDepths = new float[texScript.width * texScript.height];
		
		RenderTexture.active = uvRender;
		renderedTexture.ReadPixels(new Rect(0, 0, texScript.width, texScript.height), 0, 0);
		
		int i = 0;
		for(int x = 0; x < texScript.width; x ++)
		{
			for(int y = 0; y < texScript.height; y ++)
			{
				returnDepths[i] = renderedTexture.GetPixel(y,x).r;
				i ++;
			}
		}
		
		return returnDepths;
	}
	
	/// <summary>
	/// Both layout copies must exist, which means CreateUVSpaceModel has to run first.
	/// </summary>
	public void SetUVMeshMat(Material setMat)
	{
		foreach(Transform child in uvProjectionModel.transform)
		{
			child.renderer.material = setMat;
		}
		foreach(Transform child in uvProjectionModelFlipped.transform)
		{
			child.renderer.material = setMat;
		}
	}

	public void SetUVMeshTex(Texture2D setTex)
	{
		foreach(Transform child in uvProjectionModel.transform)
		{
			child.renderer.material.mainTexture = setTex;
		}
		foreach(Transform child in uvProjectionModelFlipped.transform)
		{
			child.renderer.material.mainTexture = setTex;
		}
	}
	
	/// <summary>
	/// Sets the composite texture on every renderer of every model, whatever model is passed in.
	/// </summary>
	public void UpdateReliantTextures(GameObject changedModel)
	{
		for(int i = 0; i < modelList.Length; i ++)
		{
			foreach(Transform child in modelList[i].transform)
			{
				child.renderer.material.mainTexture = texScript.texComplete;
			}
		}
	}

	public void OpenImageEditor()
	{
		// An empty editor path does nothing; otherwise the error text stays unless Start reports
		// success, and a Win32Exception from a bad path is caught and leaves the message showing.
		if(settingsScript.editorPath != String.Empty)
		{
			bool result = false;
			errorOutput = "ERROR OPENING APPLICATION" + "\n-check the path is correct";
			if(proc == null || proc.StartInfo.FileName != settingsScript.editorPath)
			{
				proc = new System.Diagnostics.Process();
			}
			proc.StartInfo.FileName = settingsScript.editorPath;
			// The snapshot path is wrapped in quotes so that paths with spaces reach the editor as
			// one argument.
			proc.StartInfo.Arguments = '"' + settingsScript.snapshotPath + "/ActiveSnapshot.png" + '"';
			proc.StartInfo.Arguments = FileStuff.ReplaceAllSlashes(proc.StartInfo.Arguments, "/");
			
			try
			{
				result = proc.Start();
			}
			catch(System.ComponentModel.Win32Exception)
			{
			}
			
			if(result == true)
			{
				errorOutput = String.Empty;
			}
		}
	}

	/// <summary>
	/// ReadPixels copies the whole square into the shared snapshotTexture and Apply uploads it;
	/// every call returns the same instance.
	/// </summary>
	public Texture2D TakeSnapshotTexture()
	{
		RenderTexture.active = snapshotRender;
		
		snapshotTexture.ReadPixels(new Rect(0, 0, settingsScript.snapshotResolution, settingsScript.snapshotResolution), 0, 0);

		snapshotTexture.Apply();
		
		return snapshotTexture;
	}

	/// <summary>
	/// Overwrites ActiveSnapshot.png, which is the file Update watches, so every call here produces
	/// a detected change.
	/// </summary>
	private void SaveSnapshot(Texture2D theTexture)
	{
		byte[] encodedTex = theTexture.EncodeToPNG();
		string path = settingsScript.snapshotPath + "/ActiveSnapshot.png";
		
		MonoBehaviour.print("writing :" + path);
		System.IO.File.WriteAllBytes(path, encodedTex);
	}
	
	
	private void SaveLightingSnapshot(Texture2D theTexture)
	{
		byte[] encodedTex = theTexture.EncodeToPNG();
		string path = settingsScript.snapshotPath + "/ActiveSnapshotLighting.png";
		
		MonoBehaviour.print("writing :" + path);
		System.IO.File.WriteAllBytes(path, encodedTex);
	}

	private void LoadSnapshot()
	{
		string path = "file://" + settingsScript.snapshotPath + "/ActiveSnapshot.png";
		path = FileStuff.ReplaceAllSlashes(path, "/");
		Debug.Log("Loading: " + path);
		Debug.Log("snapshotPath is: " + settingsScript.snapshotPath);
		WWW www = new WWW(path);
		StartCoroutine(WaitForRequest(www));
	}

	/// <summary>
	/// On success the image replaces the current snapshot's texture and refreshes its icon, and a
	/// one-pixel transparent black border is written; a 512 by 512 image gets 2044 such pixels.
	/// With clamp wrapping, samples outside the image then repeat that transparent edge and not
	/// image colours. The image is put on both UV layouts, and waitFrames = 5 has Update read
	/// uvRender.
	/// </summary>
	IEnumerator WaitForRequest(WWW www)
	{
		yield return www;
		
		// check for errors
		if (www.error == null)
		{
			Debug.Log("Snapshot loaded OK!");
			
			SetRenderersOn();
			
			
			// The replaced picture belongs to this layer alone.
			Destroy(texScript.snapshots[texScript.currentSnapshot].snapshotTexture);
			texScript.snapshots[texScript.currentSnapshot].snapshotTexture = www.texture;
			texScript.MakeIcon(texScript.snapshots[texScript.currentSnapshot].snapshotTexture, texScript.snapshots[texScript.currentSnapshot].iconTex);
			
			Color alphaCol = Color.black;
			alphaCol.a = 0;
			int theWidth = texScript.snapshots[texScript.currentSnapshot].snapshotTexture.width;
			int theHeight = texScript.snapshots[texScript.currentSnapshot].snapshotTexture.height;
			for(int x = 0; x < theWidth; x ++)
			{
				for(int y = 0; y < theHeight; y ++)
				{
					if(x == 0 || x == theWidth - 1 || y == 0 || y == theHeight - 1)
					{
						texScript.snapshots[texScript.currentSnapshot].snapshotTexture.SetPixel(x, y, alphaCol);
							
					}
				}
			}
			
			
			texScript.snapshots[texScript.currentSnapshot].snapshotTexture.Apply();
			texScript.snapshots[texScript.currentSnapshot].snapshotTexture.wrapMode = TextureWrapMode.Clamp;
			
			foreach(Transform child in GameObject.Find("Mesh_UVlayout").transform)
			{
				child.renderer.material.mainTexture = texScript.snapshots[texScript.currentSnapshot].snapshotTexture;
			}
			foreach(Transform child in GameObject.Find("Mesh_UVlayoutFLIPPED").transform)
			{
				child.renderer.material.mainTexture = texScript.snapshots[texScript.currentSnapshot].snapshotTexture;
			}
			
			waitFrames = 5;
		}
		else
		{
			Debug.Log("Error loading snapshot: " + www.error);
			// Back to waiting for the next change of the file.
			SetRenderersOff();
			actionState = "editing";
		}

		// The request is disposed after either branch.
		www.Dispose();
		
	}




}

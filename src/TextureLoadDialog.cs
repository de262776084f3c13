/*
 * Draws an immediate-mode file browser for picking image files and passes the chosen path to the
 * TEX component, which loads it as a texture, a normal map or a reference image. Start finds the
 * settings, ModelTexture and TEX objects by name, sets the texture path to a default image beside
 * the data folder, and lists the last loaded directory. OnGUI redraws three areas every frame: a
 * preview with Reset and Continue buttons, a directory list whose buttons rebuild the path arrays,
 * and a message area with removable reference thumbnails. Continue stores the current directory in
 * settings and saves it before loading the "sceney" scene.
 */
using UnityEngine;

public class TextureLoadDialog : MonoBehaviour {
	private TEX texLoader;
	public string directoryPath = string.Empty;
	private string currentDirectory = "C:\\";
	private string[] dirs;
	private string[] files;
	/// <summary>
	/// These match dirs and files index by index. Every navigation step rebuilds all four arrays
	/// together so OnGUI can read them with the same i.
	/// </summary>
	private string[] shortdirs;
	private string[] shortfiles;
	private string[] rootDirectories;
	private string[] imageExtensions;
	private Vector2 dirScroll = new Vector2(0.0f, 0.0f);
	private string theMessage = string.Empty;
	public bool allowContinue = true;
	private SettingsControl settingsScript;
	/// <summary>
	/// Set by Select Normalmap. While set, Load and Reset use the normal-map calls and the
	/// Reference buttons are hidden. This class never clears it.
	/// </summary>
	private bool loadingNormals = false;
	private ModelTexture modelTexture;
	/// <summary>
	/// Replaces the previous message instead of appending to it.
	/// </summary>
	public void Output(string theOutput) {
		theMessage="\n"+theOutput;
	}
	void Start () {
		settingsScript = GameObject.Find("_Settings").GetComponent<SettingsControl>();
		modelTexture = GameObject.Find("ModelTexture").GetComponent<ModelTexture>();
		texLoader = GameObject.Find ("TEX").GetComponent<TEX>();
		texLoader.texPath = FileStuff.GetParentDirectory(Application.dataPath)+"/DefaultTexture.png";
		currentDirectory = settingsScript.lastLoadedDirectory;
		dirs = FileStuff.GetDirectories (currentDirectory);
		files = FileStuff.GetFiles (currentDirectory);
		imageExtensions = new string[6];
		imageExtensions[0] = "png";
		imageExtensions[1] = "PNG";
		imageExtensions[2] = "jpg";
		imageExtensions[3] = "JPG";
		imageExtensions[4] = "jpeg";
		imageExtensions[5] = "JPEG";

		// Filtering happens before shortening, so shortfiles lines up with the filtered files
		// array.
		files = FileStuff.CullByExtension(files,imageExtensions);

		shortdirs = FileStuff.shortenPaths(dirs);
		shortfiles = FileStuff.shortenPaths(files);
		rootDirectories = FileStuff.FindRoots();

	}
	

	void OnGUI() {
		float backColH = Screen.height * 0.47f;
		float backColW = Screen.width * 0.4f;
		GUILayout.BeginArea(new Rect(0.0f, 0.0f, backColW, backColH));//Back Column
		GUILayout.Label("Select Texture:");
		if(!loadingNormals) {
			// The square side is backColH*0.5156-20, centred horizontally. For a 1600x1000 screen,
			// backColH is 470, so the side is about 222, and backColW is 640, so x is about 209.
			GUI.DrawTexture(new Rect(backColW*.5f-((backColH*.5156f-20)*.5f), 20.0f, backColH*.5156f-20.0f, backColH*.5156f-20.0f), texLoader.loadedTexture);
		} else if(texLoader.loadedTexture != null) {
			GUI.DrawTexture(new Rect(backColW*.5f-((backColH*.5156f-20)*.5f), 20.0f, backColH*.5156f-20.0f, backColH*.5156f-20.0f), texLoader.loadedTexture);
		}
		if(GUI.Button(new Rect(backColW*.05f, backColH*.58437f, backColW*.9f, backColH*.0937f), "Reset")) {
			// Only texture mode turns allowContinue back on.
			if(!loadingNormals) {
				texLoader.ResetTex();
				allowContinue = true;
			} else {
				texLoader.ResetNormalTex();
			}
		}
		if(allowContinue) {
			// Non-pro users, or a pro user already choosing a normal map, get one wide Continue
			// button. Otherwise the width is split between Select Normalmap and Continue.
			if(!settingsScript.isPro || loadingNormals) {
				if(GUI.Button(new Rect(backColW*.025f, backColH*.6875f, backColW*.95f, backColH-backColH*.7f), "Continue...")) {
					settingsScript.lastLoadedDirectory = currentDirectory;
					settingsScript.SaveSettings();
					Application.LoadLevel("sceney");
				}
			} else {
				if(GUI.Button(new Rect(backColW*.025f, backColH*.6875f, backColW*.95f*.5f, backColH-backColH*.7f), "Select Normalmap")) {
					loadingNormals = true;
					texLoader.loadedTexture = null;
				}
				if(GUI.Button(new Rect(backColW*.5f, backColH*.6875f, backColW*.95f*.5f, backColH-backColH*.7f), "Continue...")) {
					settingsScript.lastLoadedDirectory = currentDirectory;
					settingsScript.SaveSettings();
					Application.LoadLevel("sceney");
				}
			}
		}
		GUILayout.EndArea();
		
		backColH = Screen.height * 0.6667f;
		backColW = Screen.width * 0.6f;
		GUILayout.BeginArea(new Rect(Screen.width * 0.4f, 0.0f, backColW, backColH));//Right Column
		
		for(int i=0;i<rootDirectories.Length;i++) {
			// Root buttons are right-aligned and 40 px wide each. With 3 roots and backColW 960,
			// they sit at x = 840, 880 and 920.
			if(GUI.Button(new Rect(backColW-rootDirectories.Length*40+i*40, 0, 40, 20), rootDirectories[i])) {
				currentDirectory = rootDirectories[i];
				files = FileStuff.GetFiles(currentDirectory);
				files = FileStuff.CullByExtension(files,imageExtensions);
				dirs = FileStuff.GetDirectories(currentDirectory);
				shortdirs = FileStuff.shortenPaths(dirs);
				shortfiles = FileStuff.shortenPaths(files);
			}
		}
		// Wrapping is switched off only for the path label and then restored, so the other labels
		// still wrap. The label width stops where the root buttons begin.
		GUI.skin.label.wordWrap = false;
		GUI.Label(new Rect(4,0,backColW-rootDirectories.Length*40,20),currentDirectory);
		GUI.skin.label.wordWrap = true;
		
		// The content height covers the two fixed rows (40 px) plus 20 px for each directory and
		// file.
		dirScroll = GUI.BeginScrollView(new Rect(0, 20, backColW, backColH-20), dirScroll, new Rect(0, 0, backColW-20, (dirs.Length+files.Length)*20+40));
		// Row counter in 20 px steps. It starts at 2 to sit below Refresh and Go up.
		int listIt = 2;
		if(GUI.Button(new Rect(0,0,150,20), "Refresh directory")) {
			files = FileStuff.GetFiles(currentDirectory);
			files = FileStuff.CullByExtension(files,imageExtensions);
			dirs = FileStuff.GetDirectories(currentDirectory);
			shortdirs = FileStuff.shortenPaths(dirs);
			shortfiles = FileStuff.shortenPaths(files);
		}
		if(GUI.Button(new Rect(0,20,150,20), "Go up a directory")) {
			currentDirectory = FileStuff.GetParentDirectory(currentDirectory);
			files = FileStuff.GetFiles(currentDirectory);
			files = FileStuff.CullByExtension(files,imageExtensions);
			dirs = FileStuff.GetDirectories(currentDirectory);
			shortdirs = FileStuff.shortenPaths(dirs);
			shortfiles = FileStuff.shortenPaths(files);
		}
		
		for(int i=0;i<dirs.Length;i++) {
			GUI.Label(new Rect(70,listIt*20,420,20),"\\"+shortdirs[i]);
			if(GUI.Button(new Rect(0,listIt*20,60,20), "Open")) {
				currentDirectory = dirs[i];
				files = FileStuff.GetFiles(currentDirectory);
				files = FileStuff.CullByExtension(files,imageExtensions);
				dirs = FileStuff.GetDirectories(currentDirectory);
				shortdirs = FileStuff.shortenPaths(dirs);
				shortfiles = FileStuff.shortenPaths(files);
			}
			listIt++;
		}
		// File rows continue from listIt, after the directory rows.
		for(int i=0;i<files.Length;i++) {
			if(GUI.Button(new Rect(0,listIt*20,40,20), "Load")) {
				texLoader.texPath = files[i];
				if(!loadingNormals)
					texLoader.Load(texLoader.texPath);
				else
					texLoader.LoadNormals(texLoader.texPath);
			}
			
			if(settingsScript.isPro && !loadingNormals) {
				if(GUI.Button(new Rect(40,listIt*20,80,20), "Reference")) {
					texLoader.texPath = files[i];
					// The short file name is passed along with the full path.
					texLoader.LoadReference(texLoader.texPath, shortfiles[i]);
				}
				GUI.Label(new Rect(130,listIt*20,440,20),shortfiles[i]);
			} else {
				GUI.Label(new Rect(50,listIt*20,440,20),shortfiles[i]);
			}
			listIt++;
		}
		GUI.EndScrollView();
		
		GUILayout.EndArea();
		
		GUILayout.BeginArea(new Rect(Screen.width * 0.4f, Screen.height * 0.6667f, Screen.width * 0.6f, Screen.height * 0.4443f));//Message window
		GUILayout.Label("\n\n\n\n"+theMessage);
		// Each reference texture gets a 50 px thumbnail. Its X button removes that texture by the
		// same index i.
		for(int i=0;i<modelTexture.refTextures.Length;i++) {
			GUI.DrawTexture(new Rect(i*50,5,50,50),modelTexture.refTextures[i]);
			if(GUI.Button(new Rect(i*50+20,5,30,20),"X")) {
				modelTexture.RemoveReferenceTexture(i);
			}
		}
		GUILayout.EndArea();
	}
}

/*
 * Runs the model selection screen. On Start it finds the settings object and the OBJ loader by
 * name, loads a default model, and lists folders and .obj files from the last used directory.
 * OnGUI draws three areas: controls for flipping, rotating, resetting and continuing; a file
 * browser; and the loader's report text. Flip changes take effect by reloading the file, while
 * rotations only turn the loader's transform. Continue only appears once allowContinue has been
 * set from outside, and then saves the directory and loads the "texLoad" scene.
 */
using UnityEngine;

public class ObjectLoadDialog : MonoBehaviour {
	
	/// <summary>
	/// The loader calls Output and sets allowContinue on this dialog after each build.
	/// </summary>
	private OBJ objLoader;
	/// <summary>
	/// Short arrays keep the same order as the full-path arrays; every browse action refreshes all
	/// four together so indexes match.
	/// </summary>
	private string[] dirs, files, shortdirs, shortfiles;
	private string theMessage = string.Empty;
	/// <summary>
	/// Only Reset changes this, back to 1.
	/// </summary>
	private float rescale = 1.0f;
	
	public string directoryPath = string.Empty;
	private string currentDirectory = "C:\\"; // current directory that we're browsing
	private string[] rootDirectories; // A:\\ etc  - valid root volumes on this machine
	private string[] objExtensions;
	
	public bool allowContinue = false;
	private SettingsControl settingsScript; // reference to the settings object 
	
	private Vector2 dirScroll = new Vector2(0,0);
	
	/// <summary>
	/// Replaces the previous message instead of appending to it.
	/// </summary>
	public void Output( string theOutput ){
		theMessage = "\n" + theOutput;
	}
	
	// Use this for initialization
	void Start () {
		
		settingsScript = GameObject.Find("_Settings").GetComponent<SettingsControl>();
		
		objLoader = GameObject.Find("OBJ").GetComponent<OBJ>();
		
		objLoader.objPath = FileStuff.GetParentDirectory(Application.dataPath) + "/DefaultModel.obj";
		
		objLoader.Load (objLoader.objPath);
		
		currentDirectory = Application.dataPath;
		
		// The saved directory overrides the data path set just above.
		currentDirectory = settingsScript.lastLoadedDirectory;
		
		dirs = FileStuff.GetDirectories(currentDirectory);
		files = FileStuff.GetFiles(currentDirectory);
		
		objExtensions = new string[2];
		
		// Both spellings are given to the filter so upper and lower case extensions are kept.
		objExtensions[0] = "OBJ";
		objExtensions[1] = "obj";
		
		files = FileStuff.CullByExtension( files, objExtensions ); // leave only OBJ files
	
		shortdirs = FileStuff.shortenPaths(dirs);
		shortfiles= FileStuff.shortenPaths(files);
		rootDirectories = FileStuff.FindRoots(); // root drives on the system
	}
	
	void OnGUI () {
		
		// LH TOP //
		
		float areaH = Screen.height*0.47f;
		float areaW = Screen.width*0.4f;
		
		GUILayout.BeginArea(new Rect(0,0,areaW,areaH));

			GUILayout.Label("Select Model:");
		
			// BUTTONS - scale / Rotation / Flip etc...
			
			if(GUI.Button( new Rect(0,25,areaW*0.32f,30), "Flip X" )){
				// Flips are applied while parsing, so the same file is reloaded to show the
				// change.
				objLoader.flipX = !objLoader.flipX;
				objLoader.Load (objLoader.objPath);
			}
			if(GUI.Button( new Rect(areaW*0.33f,25,areaW*0.32f,30), "Flip Y" )){
				objLoader.flipY = !objLoader.flipY;
				objLoader.Load (objLoader.objPath);
			}
			if(GUI.Button( new Rect(areaW*0.66f,25,areaW*0.32f,30), "Flip Z" )){
				objLoader.flipZ = !objLoader.flipZ;
				objLoader.Load (objLoader.objPath);
			}
			
			// Turns in 90 degree steps, without reloading.
			if(GUI.Button( new Rect(0,60,areaW*0.32f,30), "Rot X" )){
				objLoader.transform.Rotate(90,0,0);
			}
			if(GUI.Button( new Rect(areaW*0.33f,60,areaW*0.32f,30), "Rot Y" )){
				objLoader.transform.Rotate(0,90,0);
			}
			if(GUI.Button( new Rect(areaW*0.66f,60,areaW*0.32f,30), "Rot Z" )){
				objLoader.transform.Rotate(0,0,90);
			}
			
		
		
			// Set on every GUI pass, so the loader's scale always follows rescale.
			objLoader.transform.localScale = new Vector3( rescale,rescale,rescale );
			
			if(GUI.Button( new Rect(areaW*0.05f,areaH*0.58437f,areaW*0.9f,areaH*0.0937f),  "Reset" ) ){
					objLoader.transform.eulerAngles = new Vector3(0,0,0);
					rescale = 1;
					objLoader.transform.localScale = new Vector3( rescale,rescale,rescale );
					objLoader.flipX = false;
					objLoader.flipY = false;
					// Reset leaves Z flipped while clearing X and Y.
					objLoader.flipZ = true;
					objLoader.Load(objLoader.objPath);
			}
			
			if( allowContinue ){
				if(GUI.Button( new Rect(areaW*0.025f, areaH*0.6875f, areaW*0.95f, areaH-areaH*0.7f),  "Continue..." ) ){					
					// Stored so the next Start opens the browser here.
					settingsScript.lastLoadedDirectory = currentDirectory;
					settingsScript.SaveSettings();
					Application.LoadLevel("texLoad");
				}
				
			}
			
		GUILayout.EndArea();
		
		// RH TOP
		
		
		areaH = Screen.height*0.6667f;
		areaW = Screen.width*0.6f;
		
		GUILayout.BeginArea( new Rect( Screen.width*0.4f, 0, areaW, areaH ) );
				
		for( int m =0; m < rootDirectories.Length; m++){
			// Root buttons sit right-aligned in 40 pixel slots, e.g. 3 roots in a 600 wide area at
			// x 480, 520 and 560.
			if( GUI.Button( new Rect( areaW-rootDirectories.Length*40+m*40 , 0, 40, 20 ), rootDirectories[m] ) ){
				currentDirectory = rootDirectories[m];
				files = FileStuff.GetFiles(currentDirectory) ;
				files = FileStuff.CullByExtension( files, objExtensions );
				dirs = FileStuff.GetDirectories(currentDirectory);
				shortdirs = FileStuff.shortenPaths(dirs);
				shortfiles= FileStuff.shortenPaths(files);
			}	
		}
		
		
		GUI.skin.label.wordWrap = false;
		// The width stops short of the root buttons so the path does not run under them.
		GUI.Label(new Rect(4, 0, areaW-rootDirectories.Length*40, 20), currentDirectory);
		GUI.skin.label.wordWrap = true;
		 
		// Content height is 20 per listed entry plus 40 for the two buttons at the top, which is
		// why listIt starts at 2.
		dirScroll = GUI.BeginScrollView( new Rect( 0, 20, areaW, areaH-20 ), dirScroll, 
					new Rect( 0, 0, areaW-20, (dirs.Length+files.Length)*20+40  ) );
		
		int listIt = 2;
		
		if( GUI.Button( new Rect( 0, 0, 150,20 ), "Refresh directory" ) ){
			files = FileStuff.GetFiles(currentDirectory);
			files = FileStuff.CullByExtension( files, objExtensions );
			dirs = FileStuff.GetDirectories(currentDirectory);
			shortdirs = FileStuff.shortenPaths(dirs);
			shortfiles= FileStuff.shortenPaths(files);
		}
		if( GUI.Button( new Rect( 0, 20, 150,20 ), "Go up a directory" ) ){
			currentDirectory = FileStuff.GetParentDirectory(currentDirectory) ;
			files = FileStuff.GetFiles(currentDirectory) ;
			files = FileStuff.CullByExtension( files, objExtensions );
			dirs = FileStuff.GetDirectories(currentDirectory);
			shortdirs = FileStuff.shortenPaths(dirs);
			shortfiles= FileStuff.shortenPaths(files);
		}
		
		// Directories come first and files follow, all sharing one row counter.
		for( int d = 0; d < dirs.Length; d++){
			
			GUI.Label(  new Rect( 70, listIt*20 , 420,20 ),  "\\" + shortdirs[d]  );
			
			if( GUI.Button( new Rect( 0,listIt*20, 60,20 ), "Open" ) ){
				currentDirectory = dirs[d];
				files = FileStuff.GetFiles(currentDirectory) ;
				files = FileStuff.CullByExtension( files, objExtensions );
				dirs = FileStuff.GetDirectories(currentDirectory);
				shortdirs = FileStuff.shortenPaths(dirs);
			shortfiles= FileStuff.shortenPaths(files);
			}
			
			listIt++;
		}
		
		for( int f = 0; f < files.Length; f++){
			if( GUI.Button( new Rect( 0, listIt*20, 40,20 ), "Load" ) ){
				// objPath is stored so that flips and Reset reload this file.
				objLoader.objPath = files[f];
				objLoader.Load( objLoader.objPath ); // load and trace
			}
			GUI.Label(  new Rect( 50, listIt*20 , 440,20 ),  shortfiles[f]  );
			
			listIt++;
		}
		
		GUI.EndScrollView();
		
		GUILayout.EndArea();
			
		// BOTTOM TEXTBOX
		
		GUILayout.BeginArea( new Rect( Screen.width*0.4f, Screen.height*0.6667f , Screen.width*0.6f, Screen.height*0.4443f   ) );
		
			// Shows the path and report that the loader sent through Output.
			GUILayout.Label ( theMessage  );
		
		GUILayout.EndArea();
	}
}

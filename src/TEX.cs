using UnityEngine;
using System.IO;

/// <summary>
/// Loads the pictures chosen in the texture screen: the model's base texture, and in the pro
/// edition its normal map and reference pictures. loadedTexture is the dialog's preview.
/// </summary>
public class TEX : MonoBehaviour {
	
	public string texPath;
	public Texture2D loadedTexture;
	
	private ModelTexture modelTexture;
	private TextureLoadDialog dialog;
	
	void Start () {
		modelTexture = GameObject.Find("ModelTexture").GetComponent<ModelTexture>();
		dialog = GameObject.Find("TextureLoadDialog").GetComponent<TextureLoadDialog>();
		loadedTexture = modelTexture.texComplete;
	}
	
	// null when the file can't be read as a picture
	Texture2D ReadPicture( string path ){
		Texture2D tex = new Texture2D(2, 2);
		if(File.Exists(path) && tex.LoadImage(File.ReadAllBytes(path))){
			return tex;
		}
		return null;
	}
	
	public void Load( string path ){
		Texture2D tex = ReadPicture(path);
		if(tex == null){
			dialog.Output("Could not load " + path + " as a picture");
			dialog.allowContinue = false;
			return;
		}
		loadedTexture = tex;
		modelTexture.Initialize(tex);
		dialog.Output("Loaded " + path + "\n" + tex.width + " x " + tex.height);
		dialog.allowContinue = true;
	}
	
	public void LoadNormals( string path ){
		Texture2D tex = ReadPicture(path);
		if(tex != null){
			modelTexture.normalTex = tex;
			loadedTexture = tex;
		}
	}
	
	public void LoadReference( string path, string name ){
		Texture2D tex = ReadPicture(path);
		if(tex != null){
			modelTexture.AddReferenceTexture(tex, name);
		}
	}
	
	public void ResetTex(){
		texPath = FileStuff.GetParentDirectory(Application.dataPath) + "/DefaultTexture.png";
		Load(texPath);
	}
	
	public void ResetNormalTex(){
		modelTexture.normalTex = null;
		loadedTexture = null;
	}
}

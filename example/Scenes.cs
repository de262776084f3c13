/*
 * Maps the three level names to builder methods that create a level's objects and components when
 * the engine loads it. Each builder first adds a SettingsControl. The main screen's builder also
 * wires a camera rig, a hidden UV camera and the projection script's materials together.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// The three scenes, built in code as their scene files would hold them, and registered with the
/// engine's frame loop under their level names. Materials and GUI textures are blank placeholders.
/// </summary>
public static class Scenes
{
	public const string First = "model";

	public static void Register()
	{
		Engine.Register(First, ModelScreen);
		Engine.Register("texLoad", TextureScreen);
		Engine.Register("sceney", MainScreen);
	}

	static void Settings()
	{
		new GameObject { name = "_Settings" }.AddComponent<SettingsControl>();
	}

	static void ModelScreen()
	{
		Settings();
		new GameObject { name = "OBJ" }.AddComponent<OBJ>().theMat = new Material("Model");
		new GameObject { name = "ObjectLoadDialog" }.AddComponent<ObjectLoadDialog>();
	}

	static void TextureScreen()
	{
		Settings();
		// A ModelTexture found by name is reused, so one that already exists keeps its texture;
		// only when none is found is one made with the default picture.
		if (GameObject.Find("ModelTexture") == null)
		{
			Texture2D asset = new Texture2D(2, 2);
			// The default picture is read from the data folder's parent, and ReadAllBytes throws
			// if it is missing.
			asset.LoadImage(File.ReadAllBytes(FileStuff.GetParentDirectory(Application.dataPath) + "/DefaultTexture.png"));
			new GameObject { name = "ModelTexture" }.AddComponent<ModelTexture>().texComplete = asset;
		}
		new GameObject { name = "TEX" }.AddComponent<TEX>();
		new GameObject { name = "TextureLoadDialog" }.AddComponent<TextureLoadDialog>();
	}

	static void MainScreen()
	{
		Settings();
		GameObject camOrigin = new GameObject { name = "CamOrigin" };
		camOrigin.AddComponent<RotateScript>();
		GameObject mainCamera = new GameObject { name = "Main Camera" };
		// Parenting puts the camera under CamOrigin, whose RotateScript sets each child's local
		// position to (0, 0, -distness) and so holds the camera at that distance from the pivot.
		mainCamera.transform.parent = camOrigin.transform;
		mainCamera.AddComponent<Camera>();

		// Frames the unit UV square, which CreateUVSpaceModel centres on the origin.
		GameObject uvCam = new GameObject { name = "UVCam" };
		uvCam.transform.position = new Vector3(0, 0, -1);
		Camera uv = uvCam.AddComponent<Camera>();
		uv.orthographic = true;
		// A half-height of 0.5 gives a view one unit tall, from -0.5 to 0.5.
		uv.orthographicSize = 0.5f;
		// 256 is 1 << 8, so this camera draws only layer 8.
		uv.cullingMask = 256;
		uv.backgroundColor = new Color(0, 0, 0, 0);
		// Disabled, so it does not render on its own each frame.
		uv.enabled = false;

		ProjectScript project = mainCamera.AddComponent<ProjectScript>();
		project.uvCam = uvCam;
		project.flatColorMat = new Material("FlatColor");
		project.litMat = new Material("Lit");
		project.litWrapMat = new Material("LitWrap");
		project.vertColorMat = new Material("VertColor");
		project.texGrad = new Texture2D(2, 2);
		project.texBlack = new Texture2D(2, 2);
		project.texWhite = new Texture2D(2, 2);

		new GameObject { name = "Light" }.AddComponent<LightRotScript>();
	}
}

using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the program as the start does, in a folder of its own: the default files beside a fresh
/// data folder, the model screen built and one frame run.
/// </summary>
public abstract class Harness : IDisposable
{
	protected readonly string dir;

	protected Harness()
	{
		Engine.Reset();
		dir = Path.Combine(Path.GetTempPath(), "paint-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		Application.dataPath = Path.Combine(dir, "Data");
		foreach (string f in new[] { "DefaultModel.obj", "DefaultTexture.png" })
			File.Copy(Path.Combine(AppContext.BaseDirectory, f), Path.Combine(dir, f));
		Scenes.Register();
		Engine.Load(Scenes.First);
		Frames(1);
	}

	public void Dispose()
	{
		Engine.Reset();
		Directory.Delete(dir, true);
	}

	protected static void Frames(int n)
	{
		for (int i = 0; i < n; i++) Engine.Frame();
	}

	protected static int Index(string text, int from = 0) { return Engine.Controls.FindIndex(from, c => c.text == text); }
	protected static GUIControl Control(int index) { return Engine.Controls[index]; }
	protected static string Labels { get { return string.Join("\n", Engine.Controls.Where(c => c.kind == "Label").Select(c => c.text)); } }

	protected static void Act(string action, string control, string value = null)
	{
		Engine.Queue(action, control, value);
		Frames(2);
	}

	protected static void Click(string control) { Act("click", control); }
	protected static void Click(int index) { Act("click", index.ToString()); }
	protected static void Set(int index, float value) { Act("set", index.ToString(), value.ToString(CultureInfo.InvariantCulture)); }

	protected static T Find<T>(string name) where T : Component { return GameObject.Find(name).GetComponent<T>(); }
	protected static ModelTexture ModelTex { get { return Find<ModelTexture>("ModelTexture"); } }
	protected static ProjectScript Project { get { return Find<ProjectScript>("Main Camera"); } }
	protected static SettingsControl Settings { get { return Find<SettingsControl>("_Settings"); } }
	protected static Mesh Piece(string obj) { return PieceObject(obj).GetComponent<MeshFilter>().mesh; }

	protected static GameObject PieceObject(string obj)
	{
		foreach (Transform o in GameObject.Find("OBJ").transform)
			if (o.gameObject.name == obj)
				foreach (Transform piece in o) return piece.gameObject;
		return null;
	}

	protected string Write(string name, string text)
	{
		string path = Path.Combine(dir, name);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllText(path, text);
		return path;
	}

	/// <summary>A picture of one colour, written as PNG.</summary>
	protected string Picture(string name, int width, int height, Color colour)
	{
		Texture2D tex = new Texture2D(width, height);
		for (int x = 0; x < width; x++)
			for (int y = 0; y < height; y++) tex.SetPixel(x, y, colour);
		string path = Path.Combine(dir, name);
		File.WriteAllBytes(path, tex.EncodeToPNG());
		return path;
	}

	protected static void ToTextures()
	{
		Click("Continue...");
	}

	/// <summary>Goes on through the texture screen to the main screen and lets the margins be built.</summary>
	protected static void ToMain()
	{
		ToTextures();
		Click("Continue...");
		Frames(7);
	}

	/// <summary>Takes a snapshot and runs the projection passes until the editor is waited for.</summary>
	protected static SnapshotScript Snapshot()
	{
		Click("Take Snapshot!");
		Frames(60);
		return ModelTex.snapshots.Last();
	}

	/// <summary>Plays the renderer's part for a layer: its projection and masks, set directly.</summary>
	protected static void Paint(SnapshotScript s, Color colour)
	{
		for (int i = 0; i < s.projectedTexture.colours.Length; i++) s.projectedTexture.colours[i] = colour;
		s.occlusionMask = new bool[s.occlusionMask.Length];
		s.backfaceMask = new bool[s.backfaceMask.Length];
	}
}

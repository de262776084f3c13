/*
 * Drives the program through its screens as a user would, one test per job, each from a fresh
 * Harness that has already shown the model screen. Controls are found by their text in
 * Engine.Controls, often by an offset from a neighbouring label, and acted on through queued
 * actions that each run two frames. Results are read back from the scene's objects, the settings
 * and files written in the test folder. Some steps run extra frames where a load, reload or
 * rebuild takes effect a frame later.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>One test for each job in shared/jobs.md, run from the start.</summary>
public class JobTests : Harness
{
	[Fact]
	public void Job01_DefaultModelIsLoadedAtStart()
	{
		// The default cube gives 36 vertices: 6 faces of 2 triangles with 3 corners each, every
		// corner its own vertex.
		Assert.Equal(36, Piece("Cube").vertices.Length);
		Assert.Contains(Path.Combine(dir, "DefaultModel.obj"), Labels);
		Assert.Contains("Objects: 1 ( Cube )", Labels);
		Assert.NotEqual(-1, Index("Continue..."));
	}

	[Fact]
	public void Job02_BrowseFoldersListingObjFilesOnly()
	{
		// An upper-case extension is used so the listing must match .obj in either case, while the
		// .txt file must be left out.
		Write("sub/a.OBJ", "");
		Write("sub/b.obj", "");
		Write("sub/c.txt", "");
		Click("Refresh directory");
		// A subfolder is listed with a leading backslash. The next click hits the first "Open"
		// control, which is the one for sub.
		Assert.Contains("\\sub", Labels);
		Click("Open");
		// The control just before "Refresh directory" shows the folder currently browsed.
		Assert.Equal(Path.Combine(dir, "sub"), Control(Index("Refresh directory") - 1).text);
		Assert.Contains("a.OBJ", Labels);
		Assert.Contains("b.obj", Labels);
		Assert.DoesNotContain("c.txt", Labels);
		Click("Go up a directory");
		Assert.Contains("DefaultModel.obj", Labels);
		Assert.DoesNotContain("a.OBJ", Labels);
	}

	[Fact]
	public void Job03_LoadObjBuildsOneChildPerObject()
	{
		// Object B's face uses vertex 5 and vertices 1 and 4 from object A, so indices count
		// across the whole file. Its trailing comment must be cut before the face is read. A's
		// quad becomes two triangles.
		Write("two.obj", "# two objects\no A\nv 0 0 0\nv 4 0 0\nv 4 2 0\nv 0 2 0\nvt 0 0\nvt 1 0\nvt 1 1\nvt 0 1\nvn 0 0 1\n" +
			"f 1/1/1 2/2/1 3/3/1 4/4/1\no B\nv -2 0 0\nf 5//1 1//1 4//1 # a comment\n");
		Click("Refresh directory");
		// Each file's load button sits just before its name label. The extra frame lets the load
		// take effect.
		Click(Index("two.obj") - 1);
		Frames(1);
		Assert.Equal(new[] { "A", "B" }, GameObject.Find("OBJ").transform.Cast<Transform>().Select(t => t.gameObject.name));
		Mesh a = Piece("A");
		Assert.Equal(6, a.vertices.Length);
		// centred on x 1, y 1, then scaled so the largest coordinate is 1.2
		Assert.Equal(1.2f, a.vertices.Max(v => v.x), 4);
		// Over both objects x runs from -2 to 4, so after centring the largest magnitude is 3 and
		// the scale is 0.4: x 4 maps to 1.2 and x 0 to -0.4.
		Assert.Equal(-0.4f, a.vertices.Min(v => v.x), 4);
		// A has UVs and normals, so each of its 6 vertices gets a tangent.
		Assert.Equal(6, a.tangents.Length);
		Assert.Equal(3, Piece("B").vertices.Length);
		Assert.Contains(Path.Combine(dir, "two.obj"), Labels);
		Assert.Contains("Objects: 2 ( A B )", Labels);
		Assert.Contains("triangulated", Labels);
	}

	[Fact]
	public void Job04_FlipReloadsMirroredWithInvertedWinding()
	{
		Vector3[] before = Piece("Cube").vertices;
		Click("Flip X");
		Frames(1);
		Vector3[] after = Piece("Cube").vertices;
		Assert.True(Find<OBJ>("OBJ").flipX);
		// Corner 0 only mirrors, while corners 1 and 2 swap places, which inverts the winding.
		Assert.Equal(-before[0].x, after[0].x);
		Assert.Equal(-before[2].x, after[1].x);
		Assert.Equal(-before[1].x, after[2].x);
		Assert.Equal(before[1].y, after[2].y);
	}

	[Fact]
	public void Job05_RotateThenReset()
	{
		Click("Rot X");
		// Rot X turns the OBJ holder by 90 degrees about x; its mesh is left alone.
		Assert.Equal(90, GameObject.Find("OBJ").transform.eulerAngles.x, 1);
		Click("Rot Y");
		Click("Flip X");
		Vector3[] before = Piece("Cube").vertices;
		Click("Reset");
		Frames(1);
		OBJ obj = Find<OBJ>("OBJ");
		Assert.Equal(new Vector3(0, 0, 0), obj.transform.eulerAngles);
		Assert.Equal(new Vector3(1, 1, 1), obj.transform.localScale);
		Assert.False(obj.flipX);
		Assert.False(obj.flipY);
		Assert.True(obj.flipZ);
		// Corner 0 is compared because a winding swap leaves it in place, so only the change in
		// mirroring shows.
		Assert.Equal(-before[0].x, Piece("Cube").vertices[0].x);
		Assert.Equal(-before[0].z, Piece("Cube").vertices[0].z);
	}

	[Fact]
	public void Job06_ContinueSavesFolderAndKeepsModel()
	{
		Write("sub/x.obj", "");
		Click("Refresh directory");
		Click("Open");
		GameObject obj = GameObject.Find("OBJ");
		ToTextures();
		Assert.NotNull(GameObject.Find("TextureLoadDialog"));
		Assert.Null(GameObject.Find("ObjectLoadDialog"));
		// The same OBJ instance survives the change of screen.
		Assert.Same(obj, GameObject.Find("OBJ"));
		Assert.NotNull(Piece("Cube"));
		Assert.Equal(Path.Combine(dir, "sub"), Settings.lastLoadedDirectory);
	}

	[Fact]
	public void Job07_TextureScreenShowsBaseTextureAndListsPictures()
	{
		// Picture extensions are accepted in either case and in both jpeg spellings. The .txt file
		// and the model file must not be listed.
		foreach (string f in new[] { "a.PNG", "b.jpeg", "c.JPG", "d.txt" }) Write(f, "");
		ToTextures();
		// The control after "Select Texture:" shows the texture currently in use.
		Assert.Same(ModelTex.texComplete, Control(Index("Select Texture:") + 1).value);
		foreach (string f in new[] { "DefaultTexture.png", "a.PNG", "b.jpeg", "c.JPG" }) Assert.Contains(f, Labels);
		Assert.DoesNotContain("d.txt", Labels);
		Assert.DoesNotContain("DefaultModel.obj", Labels);
	}

	[Fact]
	public void Job08_LoadPictureOrRefuseAFileThatIsNone()
	{
		Picture("pic.png", 4, 2, new Color(1, 0, 0, 1));
		Write("bad.png", "not a picture");
		ToTextures();
		Click(Index("pic.png") - 1);
		Assert.Equal(4, ModelTex.texComplete.width);
		// (3, 1) is the top-right pixel of the 4 x 2 picture, which must come back as pure red.
		Assert.Equal(new Color32(255, 0, 0, 255), (Color32)ModelTex.texComplete.GetPixel(3, 1));
		Assert.Same(Find<TEX>("TEX").loadedTexture, Control(Index("Select Texture:") + 1).value);
		Assert.Contains("pic.png\n4 x 2", Labels);
		// The stub's LoadImage returns false for these bytes. The texture loaded before must stay,
		// a message must appear, and Continue is hidden until Reset.
		Click(Index("bad.png") - 1);
		Assert.Equal(4, ModelTex.texComplete.width);
		Assert.Contains("Could not load", Labels);
		Assert.Equal(-1, Index("Continue..."));
		Click("Reset");
		Assert.NotEqual(-1, Index("Continue..."));
	}

	[Fact]
	public void Job09_ResetGoesBackToDefaultTexture()
	{
		Picture("pic.png", 4, 2, new Color(1, 0, 0, 1));
		ToTextures();
		Click(Index("pic.png") - 1);
		Click("Reset");
		// 256 is the width of the default texture.
		Assert.Equal(256, ModelTex.texComplete.width);
		Assert.Equal(256, Find<TEX>("TEX").loadedTexture.width);
	}

	[Fact]
	public void Job10_ProNormalMapAndReferencePictures()
	{
		Picture("pic.png", 4, 2, new Color(1, 0, 0, 1));
		ToTextures();
		// Pro-only controls are absent until isPro is set. One frame lets the screen redraw with
		// them.
		Assert.Equal(-1, Index("Select Normalmap"));
		Assert.Equal(-1, Index("Reference"));
		Settings.isPro = true;
		Frames(1);
		Click(Index("pic.png") - 1);
		// With Pro, picking a picture adds it as a reference picture. "X" removes it again.
		Assert.Equal(new[] { "pic.png" }, ModelTex.refNames);
		Assert.NotEqual(-1, Index("X"));
		Click("X");
		Assert.Empty(ModelTex.refTextures);
		// After "Select Normalmap" the next pick becomes the normal map, and the base texture
		// keeps its 256 width.
		Click("Select Normalmap");
		Click(Index("pic.png") - 1);
		Assert.Equal(4, ModelTex.normalTex.width);
		Assert.Equal(256, ModelTex.texComplete.width);
		Click("Reset");
		Assert.Null(ModelTex.normalTex);
	}

	[Fact]
	public void Job11_ContinueSavesFolderAndOpensMainScreen()
	{
		// The empty picture file only makes sub appear in the listing so it can be opened.
		Write("sub/x.png", "");
		ToTextures();
		Click("Open");
		Click("Continue...");
		Frames(1);
		Assert.NotNull(GameObject.Find("Main Camera"));
		Assert.Null(GameObject.Find("TextureLoadDialog"));
		Assert.Equal(Path.Combine(dir, "sub"), Settings.lastLoadedDirectory);
	}

	[Fact]
	public void Job12_MainScreenStartsWithTextureAndMargins()
	{
		ToMain();
		Assert.Same(ModelTex.texComplete, PieceObject("Cube").renderer.material.mainTexture);
		// 36 indices are the cube's 12 triangles, at 3 corners each.
		Assert.Equal(36, ModelTex.tris.Length);
		Assert.NotNull(GameObject.Find("Mesh_UVlayout"));
		// the margin pass has read the UV render and switched the cameras off again
		Assert.False(Project.uvCam.camera.enabled);
		Assert.Equal("ready", Project.actionState);
	}

	[Fact]
	public void Job13_TakeSnapshotSavesItAndStartsTheEditor()
	{
		// A shell script stands in for the image editor and writes the arguments it was started
		// with to args.txt. It needs the execute bit, set on the next line.
		string editor = Write("editor.sh", "#!/bin/sh\necho \"$@\" > \"" + Path.Combine(dir, "args.txt") + "\"\n");
		File.SetUnixFileMode(editor, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
		ToMain();
		Settings.editorPath = editor;
		SnapshotScript s = Snapshot();
		Texture2D saved = new Texture2D(2, 2);
		Assert.True(saved.LoadImage(File.ReadAllBytes(Path.Combine(dir, "ActiveSnapshot.png"))));
		// The saved snapshot is 512 pixels wide, and a pixel near its corner must be flat grey
		// (128, 128, 128).
		Assert.Equal(512, saved.width);
		Assert.Equal(new Color32(128, 128, 128, 255), (Color32)saved.GetPixel(10, 10));
		Assert.Equal("Snapshot_1", s.gameObject.name);
		Assert.Equal(60, s.iconTex.width);
		// 256 * 256 = 65536 entries: one per texel of the 256 x 256 texture.
		Assert.Equal(256 * 256, s.occlusionMask.Length);
		Assert.Equal(256 * 256, s.normalTexture.Length);
		// the back faces of the cube are masked, the faces towards the camera are not
		Assert.Contains(true, s.backfaceMask);
		Assert.Equal("editing", Project.actionState);
		// The editor runs as a separate process, so the test waits up to 50 x 20 ms = 1 s for its
		// output.
		for (int i = 0; i < 50 && !File.Exists(Path.Combine(dir, "args.txt")); i++) System.Threading.Thread.Sleep(20);
		Assert.Contains(Path.Combine(dir, "ActiveSnapshot.png"), File.ReadAllText(Path.Combine(dir, "args.txt")));
		// Without Pro lighting no lighting snapshot is written.
		Assert.False(File.Exists(Path.Combine(dir, "ActiveSnapshotLighting.png")));
	}

	[Fact]
	public void Job14_EditedSnapshotIsLoadedAndProjected()
	{
		ToMain();
		SnapshotScript s = Snapshot();
		Texture2D before = ModelTex.texComplete;
		string path = Picture("ActiveSnapshot.png", 8, 8, new Color(1, 0, 0, 1));
		// Dating the file 5 s ahead makes it newer than the program's own save, so it counts as an
		// edit. 12 frames cover the reload and the projection.
		File.SetLastWriteTime(path, DateTime.Now.AddSeconds(5));
		Frames(12);
		Assert.Equal(8, s.snapshotTexture.width);
		Assert.Equal(0, s.snapshotTexture.GetPixel(0, 0).a);
		Assert.Equal(1, s.snapshotTexture.GetPixel(3, 3).r);
		// The icon is 60 pixels wide, so (30, 30) is its centre.
		Assert.Equal(new Color32(255, 0, 0, 255), (Color32)s.iconTex.GetPixel(30, 30));
		Assert.NotSame(before, ModelTex.texComplete);
		Assert.Equal("ready", Project.actionState);
		Snapshot();
		// Cancel during editing must also return to the ready state.
		Click("Cancel");
		Assert.Equal("ready", Project.actionState);
	}

	[Fact]
	public void Job15_LayerControls()
	{
		ToMain();
		SnapshotScript first = Snapshot();
		Click("Cancel");
		SnapshotScript second = Snapshot();
		Click("Cancel");
		Click(Index("Snapshot_1"));
		Assert.Equal(0, ModelTex.currentSnapshot);
		// Index with a start finds the first "/\" at or after the Snapshot_1 label, that is, the
		// button in this layer's row.
		Click(Index("/\\", Index("Snapshot_1")));
		Assert.Same(first, ModelTex.snapshots[1]);
		Click(Index("\\/", Index("Snapshot_1")));
		Assert.Same(first, ModelTex.snapshots[0]);
		// The only text field renames the current layer.
		Act("type", Engine.Controls.FindIndex(c => c.kind == "TextField").ToString(), "Face");
		Assert.Equal("Face", first.gameObject.name);
		Click(Index("Hide", Index("Face")));
		Assert.True(first.hidden);
		Click("Unhide");
		Assert.False(first.hidden);
		Click("Occlude Geometry");
		Assert.False(first.occlude);
		Click("Cull Depth");
		Texture2D before = ModelTex.texComplete;
		// Queued without the usual two frames, the value is applied after one frame but the
		// composite is rebuilt only on the next, as the two checks show.
		Engine.Queue("set", (Index("Cull Depth") + 1).ToString(), "0.25");
		Frames(1);
		Assert.Equal(0.25f, first.maxDepth);
		Assert.Same(before, ModelTex.texComplete);
		Frames(1);
		Assert.NotSame(before, ModelTex.texComplete);
		Click(Index("Delete", Index("Face")));
		Frames(1);
		// The deleted layer is removed from the list and from the scene, and the name field moves
		// to the remaining layer.
		Assert.Equal(new[] { second }, ModelTex.snapshots);
		Assert.Null(GameObject.Find("Face"));
		Assert.Equal("Snapshot_2", Control(Engine.Controls.FindIndex(c => c.kind == "TextField")).value);
	}

	[Fact]
	public void Job16_MergeMakesTheCompositeTheBase()
	{
		ToMain();
		SnapshotScript s = Snapshot();
		// Paint fills the layer and clears its masks. BuildSnapshots(0) rebuilds the composite
		// from the bottom layer.
		Paint(s, new Color(0, 0, 1, 1));
		ModelTex.BuildSnapshots(0);
		Click("Merge\nSnaps");
		Frames(1);
		Assert.Empty(ModelTex.snapshots);
		Assert.Null(GameObject.Find("Snapshot_1"));
		// After the merge the base itself holds the blue, so a rebuild with no layers left still
		// shows it.
		Assert.Equal(new Color32(0, 0, 255, 255), ModelTex.baseTexture.colours[500]);
		ModelTex.BuildSnapshots(0);
		Assert.Equal(new Color32(0, 0, 255, 255), (Color32)ModelTex.texComplete.GetPixel(10, 10));
	}

	[Fact]
	public void Job17_SaveTextureWritesOutputTexture()
	{
		ToMain();
		Click("Save\nTexture");
		Texture2D saved = new Texture2D(2, 2);
		Assert.True(saved.LoadImage(File.ReadAllBytes(Path.Combine(dir, "OutputTexture.png"))));
		Assert.Equal(256, saved.width);
	}

	[Fact]
	public void Job18_ChangeGoesBackToTextureScreenWhileNoLayers()
	{
		ToMain();
		ModelTexture kept = ModelTex;
		Click("Snapshots");
		// "Change" is offered only while there are no layers. The one snapshot is then deleted to
		// bring it back.
		Assert.NotEqual(-1, Index("Change"));
		Snapshot();
		Assert.Equal(-1, Index("Change"));
		Click("Delete");
		Click("Change");
		Frames(1);
		Assert.NotNull(GameObject.Find("TextureLoadDialog"));
		Assert.Same(kept, ModelTex);
		// The texture screen starts from the current composite, and the ModelTexture is kept.
		Assert.Same(kept.texComplete, Find<TEX>("TEX").loadedTexture);
	}

	[Fact]
	public void Job19_MeshesPanel()
	{
		ToMain();
		MeshScript cube = Find<MeshScript>("Cube");
		Click("Meshes");
		// "All Meshes" toggles selection off for every mesh, and "Cube" selects it again.
		Click("All Meshes");
		Assert.False(cube.selected);
		Click("Cube");
		Assert.True(cube.selected);
		Click("Visibility");
		Assert.True(cube.hidden);
		Assert.False(PieceObject("Cube").renderer.enabled);
		Click("Show");
		Assert.True(PieceObject("Cube").renderer.enabled);
		Click("Hide");
		Assert.True(cube.hidden);
		// ">" appears only once a reference texture exists. It switches the cube to reference 0,
		// and "<" goes back to the composite.
		Assert.Equal(-1, Index(">"));
		Texture2D reference = new Texture2D(4, 4);
		ModelTex.AddReferenceTexture(reference, "ref");
		Click(">");
		Assert.Equal(0, cube.texIndex);
		Assert.Same(reference, PieceObject("Cube").renderer.material.mainTexture);
		Click("<");
		Assert.Same(ModelTex.texComplete, PieceObject("Cube").renderer.material.mainTexture);
	}

	[Fact]
	public void Job20_SettingsPanel()
	{
		ToMain();
		Act("type", (Index("Image Editor:") + 1).ToString(), "/usr/bin/editor");
		Act("type", (Index("Path for active snapshot:") + 1).ToString(), Path.Combine(dir, "snaps"));
		// The first slider after "Background Colour:" is the red component.
		Set(Index("Background Colour:") + 1, 0.2f);
		Click("Draw Margins");
		// The button shows the current size. Without Pro, one click goes from 512 to 1024 and the
		// next wraps to 256.
		Click("512 X 512");
		Click("1024 X 1024");
		Assert.Equal(256, Settings.snapshotResolution);
		Click("Occlude Geometry");
		Assert.Equal(-1, Index("Wrapped Lighting"));
		Click("Save Settings");
		// The saved values must come back when the settings are read again on the texture screen.
		ToTextures();
		SettingsControl loaded = Settings;
		Assert.Equal("/usr/bin/editor", loaded.editorPath);
		Assert.Equal(Path.Combine(dir, "snaps"), loaded.snapshotPath);
		Assert.Equal(0.2f, loaded.snapshotBG.r);
		Assert.False(loaded.drawMargins);
		Assert.False(loaded.occlude);
		Assert.Equal(256, loaded.snapshotResolution);
		Click("Continue...");
		Frames(8);
		// The folder must exist before a snapshot can be saved into it.
		Directory.CreateDirectory(Path.Combine(dir, "snaps"));
		Assert.False(Snapshot().occlude);
		Click("Settings");
		StringWriter output = new StringWriter();
		// Console output is captured, because the two link buttons after "Set Settings to Default"
		// only print OpenURL lines. Standard output is restored afterwards.
		Console.SetOut(output);
		Click(Index("Set Settings to Default") + 2);
		Click(Index("Set Settings to Default") + 3);
		Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
		Assert.Matches("OpenURL: http://\\S+\\nOpenURL: http://\\S+/documentation.html", output.ToString().Replace("\r", ""));
		// The defaults have an empty editor path, margins on and a 512 resolution.
		Click("Set Settings to Default");
		Assert.Equal(string.Empty, Settings.editorPath);
		Assert.True(Settings.drawMargins);
		Assert.Equal(512, Settings.snapshotResolution);
		Settings.isPro = true;
		Frames(1);
		Click("Wrapped Lighting");
		Assert.False(Project.wrappedLighting);
	}

	[Fact]
	public void Job21_ViewOrthographicFovAndSize()
	{
		ToMain();
		Camera snapshotCamera = Project.snapshotCamera.camera;
		// The FOV slider sits just before its label and sets both cameras.
		Set(Index("FOV:") - 1, 40);
		Assert.Equal(40, Project.camera.fieldOfView);
		Assert.Equal(40, snapshotCamera.fieldOfView);
		Click("Orthographic");
		Assert.True(Project.camera.orthographic);
		Assert.True(snapshotCamera.orthographic);
		Vector3 corner = PieceObject("Cube").transform.TransformPoint(Piece("Cube").vertices[0]);
		Vector3 before = snapshotCamera.WorldToViewportPoint(corner);
		Set(Index("Size:") - 1, 2);
		Assert.Equal(2, snapshotCamera.orthographicSize);
		// With an orthographic camera, viewport x is v.x / (size * aspect) * 0.5 + 0.5, so a
		// smaller size moves the corner.
		Assert.NotEqual(before.x, snapshotCamera.WorldToViewportPoint(corner).x);
		Assert.Equal(-1, Index("Lighting"));
		Settings.isPro = true;
		Frames(1);
		Click("Lighting");
		Assert.True(Settings.lit);
		Assert.Equal("LitWrap", PieceObject("Cube").renderer.material.name);
	}

	[Fact]
	public void Job22_MouseTurnsPansAndZoomsTheView()
	{
		ToMain();
		RotateScript view = Find<RotateScript>("CamOrigin");
		Vector3 start = Project.transform.position;
		Input.SetKey("mouse 1", true);
		Input.SetAxis("Mouse X", 2);
		Frames(1);
		Input.SetKey("mouse 1", false);
		// One frame with Mouse X at 2 turns the view 10 degrees, i.e. 5 degrees per unit of axis.
		Assert.Equal(10, view.rotness.y);
		Assert.NotEqual(start.x, Project.transform.position.x);
		Input.SetKey("mouse 2", true);
		Frames(1);
		Input.SetKey("mouse 2", false);
		Assert.NotEqual(0, view.posness.x);
		Input.SetAxis("Mouse X", 0);
		Input.SetAxis("Mouse ScrollWheel", 0.5f);
		Frames(1);
		Input.SetAxis("Mouse ScrollWheel", 0);
		// Scrolling 0.5 sets the distance to 3, so the camera's squared distance from the pivot is
		// 9.
		Assert.Equal(3, view.distness);
		Vector3 fromPivot = Project.transform.position - view.posness;
		Assert.Equal(9, Vector3.Dot(fromPivot, fromPivot), 3);
		SnapshotScript s = Snapshot();
		// A snapshot records the view it was taken from.
		Assert.Equal(view.rotness, s.rotness);
		Assert.Equal(view.posness, s.posness);
		Assert.Equal(3, s.distness);
	}

	[Fact]
	public void Job23_ArrowKeysTurnTheLight()
	{
		ToMain();
		Transform light = GameObject.Find("Light").transform;
		Input.SetAxis("Horizontal", 1);
		Input.SetAxis("Vertical", -0.5f);
		Frames(3);
		// 3 frames x 1 x 2 degrees give 6 about y. 3 x -0.5 x 2 give -3, which reads as 357.
		Assert.Equal(6, light.localEulerAngles.y, 3);
		Assert.Equal(357, light.localEulerAngles.x, 3);
	}
}

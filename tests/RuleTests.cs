/*
 * Checks the rules below the jobs by calling the program's parts directly rather than only through
 * the screens. Models are loaded straight through OBJ.Load with chosen flips, or built in a
 * GeometryBuffer, and FileStuff helpers are called on plain strings. For blending, a layer is
 * painted red over a UV render whose left half is marked covered. The tests then set its masks,
 * depths, normals and fades, call BuildSnapshots and read the composite texel by texel.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules that the jobs rest on: parsing, building, files, blending, layers, settings.</summary>
public class RuleTests : Harness
{
	static readonly Color Red = new Color(1, 0, 0, 1);
	static readonly Color Blue = new Color(0, 0, 1, 1);

	/// <summary>
	/// The flips are set before loading so they are applied as the file is read. One frame lets the
	/// new pieces appear under the name "Imported Mesh".
	/// </summary>
	Mesh LoadObj(string text, bool flipX = false, bool flipY = false, bool flipZ = false)
	{
		OBJ obj = Find<OBJ>("OBJ");
		obj.flipX = flipX;
		obj.flipY = flipY;
		obj.flipZ = flipZ;
		obj.Load(Write("m.obj", text));
		Frames(1);
		return Piece("Imported Mesh");
	}

	const string Pentagon = "v 0 0 0\nv 2 0 0\nv 2 2 0\nv 1 3 0\nv 0 2 0\n";

	[Fact]
	public void ObjPolygonsFanFromTheFirstCornerAndCommentsAreCut()
	{
		// The file mixes trailing spaces, CRLF line ends, a group line, a blank line, doubled
		// spaces and an inline comment, all of which the parser must get past.
		Mesh m = LoadObj("# comment line\r\n" + Pentagon.Replace("\n", " \r\n") + "vn 0 0 1\r\ng group\r\n\r\nf  1//1 2//1   3//1 4//1 5//1 # inline\r\n");
		Vector3[] v = m.vertices;
		// The five-corner face fans into 3 triangles, giving 9 vertices.
		Assert.Equal(9, v.Length);
		// x spans 0 to 2 and y spans 0 to 3, so after centring the largest magnitude is 1.5 and
		// the scale is 1.2 / 1.5 = 0.8.
		float s = 1.2f / 1.5f;
		// corners (1,2,3) (1,3,4) (1,4,5), centred on (1, 1.5, 0)
		Assert.Equal(new[] { -1f, 1, 1, -1, 1, 0, -1, 0, -1 }, v.Select(p => p.x / s).Select(x => (float)System.Math.Round(x, 4)));
		Assert.Equal(new Vector3(0, 0, 1), m.normals[4]);
	}

	[Fact]
	public void WindingIsInvertedOnlyOnAnOddNumberOfFlips()
	{
		string tri = "v 0 0 0\nv 1 0 1\nv 0 1 0\nf 1 2 3\n";
		Vector3[] plain = LoadObj(tri).vertices;
		Vector3[] even = LoadObj(tri, flipX: true, flipZ: true).vertices;
		Vector3[] odd = LoadObj(tri, true, true, true).vertices;
		// Two flips mirror x and z but keep the winding, so corner 1 stays corner 1.
		Assert.Equal(new Vector3(-plain[1].x, plain[1].y, -plain[1].z), even[1]);
		// Three flips are odd, so corners 1 and 2 swap as well as mirroring.
		Assert.Equal(-plain[2].x, odd[1].x);
		Assert.Equal(-plain[1].y, odd[2].y);
	}

	[Fact]
	public void NormalsAreCalculatedWhenTheFileHasNone()
	{
		Mesh m = LoadObj("v 0 0 0\nv 0 1 0\nv 1 0 0\nf 1 2 3\n");
		// With no vn lines the normal comes from the corners: edge (0,1,0) crossed with edge
		// (1,0,0) gives (0,0,-1).
		Assert.All(m.normals, n => Assert.Equal(new Vector3(0, 0, -1), n));
		// The file has no UVs, so no tangents are made.
		Assert.Empty(m.tangents);
		Assert.Contains("normals have been calculated", Labels);
	}

	[Fact]
	public void TangentsFollowTheUVsWithHandedness()
	{
		string quad = "v 0 0 0\nv 1 0 0\nv 0 1 0\nvn 0 0 -1\nvt 0 0\nvt 1 0\nvt 0 1\nvt -1 0\n";
		Vector4 t = LoadObj(quad + "f 1/1/1 3/3/1 2/2/1\n").tangents[0];
		// u grows along +x from corner 1 to corner 2, giving tangent (1,0,0) with handedness -1.
		// Giving corner 2 the UV (-1, 0) reverses u, which flips both.
		Assert.Equal(new Vector4(1, 0, 0, -1), t);
		Vector4 mirrored = LoadObj(quad + "f 1/1/1 3/3/1 2/4/1\n").tangents[0];
		Assert.Equal(new Vector4(-1, 0, 0, 1), mirrored);
	}

	[Fact]
	public void LargeObjectsSplitIntoPiecesOf65001Corners()
	{
		GeometryBuffer buffer = new GeometryBuffer();
		buffer.PushVertex(new Vector3(-10, 0, 0));
		buffer.PushVertex(new Vector3(0, 2, 0));
		buffer.PushVertex(new Vector3(0, 0, 4));
		// 70002 corners cycle through the three vertices.
		for (int i = 0; i < 70002; i++) buffer.PushFace(new FaceIndices { vi = i % 3 });
		GameObject holder = new GameObject();
		Assert.False(buffer.isEmpty);
		buffer.PopulateMeshes(new[] { holder }, new Material("m"));
		Mesh[] pieces = holder.transform.Cast<Transform>().Select(t => t.GetComponent<MeshFilter>().mesh).ToArray();
		// 65001 + 5001 = 70002, and 65001 is a whole 21667 triangles.
		Assert.Equal(new[] { 65001, 5001 }, pieces.Select(p => p.vertices.Length));
		// Triangle indices restart at 0 in each piece.
		Assert.Equal(Enumerable.Range(0, 5001), pieces[1].triangles);
		// centre (-5, 1, 2), largest coordinate 5, so the scale is 0.24
		Assert.Equal(-1.2f, pieces[1].vertices[0].x, 4);
		// Corner 65001 is vertex 0, (-10, 0, 0): (-10 + 5, 0 - 1, 0 - 2) x 0.24 gives (-1.2,
		// -0.24, -0.48).
		Assert.Equal(-0.24f, pieces[1].vertices[0].y, 4);
		Assert.Equal(-0.48f, pieces[1].vertices[0].z, 4);
		Assert.Equal("Imported Mesh", holder.name);
	}

	[Fact]
	public void FileStuffCullsShortensAndReplaces()
	{
		// Only the given extensions count, so "n.Obj" is dropped when only "OBJ" is listed, and
		// "dobj" has no dot and is dropped too.
		Assert.Equal(new[] { "a.obj", "c.OBJ" }, FileStuff.CullByExtension(new[] { "a.obj", "b.png", "c.OBJ", "dobj" }, new[] { "obj", "OBJ" }));
		Assert.Equal(new[] { "m.OBJ" }, FileStuff.CullByExtension(new[] { "m.OBJ", "n.Obj" }, new[] { "OBJ" }));
		// Both slash kinds are cut, and a name with none passes through.
		Assert.Equal(new[] { "b.obj", "d.png", "e" }, FileStuff.shortenPaths(new[] { "/a/b.obj", "C:\\c\\d.png", "e" }));
		Assert.Equal("a_b_c", FileStuff.ReplaceAllSlashes("a/b\\c", "_"));
		Assert.Equal(dir, FileStuff.GetParentDirectory(Application.dataPath));
	}

	/// <summary>The main screen with the margin pass reading a UV render whose left half is covered.</summary>
	SnapshotScript MainWithLayer()
	{
		ToTextures();
		Click("Continue...");
		// The UV camera stays on until the margin pass has read the render. The render is refilled
		// each frame with the left 128 columns of every 256-wide row covered.
		while (Project.uvCam.camera.enabled)
		{
			Color32[] uv = Project.uvRender.pixels;
			for (int i = 0; i < uv.Length; i++) uv[i] = new Color32(0, 0, 0, (byte)(i % 256 < 128 ? 255 : 0));
			Frames(1);
		}
		SnapshotScript s = Snapshot();
		Paint(s, Red);
		return s;
	}

	Color32 Composite(int i)
	{
		return ModelTex.stexComplete.colours[i];
	}

	[Fact]
	public void DepthAndNormalCullWithLinearFade()
	{
		SnapshotScript s = MainWithLayer();
		s.cullDepth = true;
		s.minDepth = 0.1f;
		s.maxDepth = 0.5f;
		s.depthFade = 0.2f;
		// texel 7: past the depth limit, inside the normal fade band, so the depth cull holds
		float[] depths = { 0.05f, 0.3f, 0.6f, 0.8f, 0.3f, 0.3f, 0.3f, 0.8f };
		// Depth, with limits 0.1 to 0.5 and a 0.2 fade: texel 0 at 0.05 falls below the minimum
		// and shows the white base. Texel 1 at 0.3 is fully red. Texel 2 at 0.6 is halfway into
		// the fade, giving (255, 128, 128). Texel 3 at 0.8 is past the fade.
		for (int i = 0; i < depths.Length; i++) s.depthTextureA[i] = depths[i];
		s.cullNormals = true;
		s.maxNormal = 0.5f;
		s.normalFade = 0.5f;
		// Normals, with a 0.5 limit and a 0.5 fade: texel 5 at 0.75 is half faded and texel 6 at 1
		// is fully culled.
		s.normalTexture[5] = 0.75f;
		s.normalTexture[6] = 1;
		s.normalTexture[7] = 0.75f;
		ModelTex.BuildSnapshots(0);
		Assert.Equal(new Color32(255, 255, 255, 255), Composite(0));
		Assert.Equal(new Color32(255, 0, 0, 255), Composite(1));
		Assert.Equal(new Color32(255, 128, 128, 255), Composite(2));
		Assert.Equal(new Color32(255, 255, 255, 255), Composite(3));
		Assert.Equal(new Color32(255, 128, 128, 255), Composite(5));
		Assert.Equal(new Color32(255, 255, 255, 255), Composite(6));
		Assert.Equal(new Color32(255, 255, 255, 255), Composite(7));
	}

	[Fact]
	public void MasksTransparentBaseAndHiddenLayersKeepTheLowerPixel()
	{
		SnapshotScript s = MainWithLayer();
		s.occlusionMask[1] = true;
		s.backfaceMask[2] = true;
		// A transparent base texel stays transparent even under the red layer.
		ModelTex.baseTexture.colours[3] = new Color32(0, 0, 0, 0);
		ModelTex.BuildSnapshots(0);
		Assert.Equal(new Color32(255, 0, 0, 255), Composite(0));
		Assert.Equal(new Color32(255, 255, 255, 255), Composite(1));
		Assert.Equal(new Color32(255, 255, 255, 255), Composite(2));
		Assert.Equal(new Color32(0, 0, 0, 0), Composite(3));
		// With occlusion and backface culling off, the masks no longer hold back the layer.
		s.occlude = false;
		s.cullBackfaces = false;
		ModelTex.BuildSnapshots(0);
		Assert.Equal(new Color32(255, 0, 0, 255), Composite(1));
		Assert.Equal(new Color32(255, 0, 0, 255), Composite(2));
		// Hiding the only layer leaves the base.
		ModelTex.HideSnapshot(0);
		Assert.Equal(new Color32(255, 255, 255, 255), Composite(1));
	}

	[Fact]
	public void MarginsCopyTheNearestCoveredTexel()
	{
		SnapshotScript s = MainWithLayer();
		for (int i = 0; i < s.projectedTexture.colours.Length; i++)
			if (i % 256 >= 128) s.projectedTexture.colours[i] = Blue;
		ModelTex.BuildSnapshots(0);
		int row = 10 * 256;
		// In row 10 the margin copies covered red out as far as column 132, while column 133 keeps
		// the layer's blue. With margins off, column 132 keeps blue too.
		Assert.Equal(new Color32(255, 0, 0, 255), Composite(row + 132));
		Assert.Equal(new Color32(0, 0, 255, 255), Composite(row + 133));
		Settings.drawMargins = false;
		ModelTex.BuildSnapshots(0);
		Assert.Equal(new Color32(0, 0, 255, 255), Composite(row + 132));
	}

	[Fact]
	public void LayersBlendInOrderAndRebuildFromTheLayerBelow()
	{
		SnapshotScript lower = MainWithLayer();
		Click("Cancel");
		SnapshotScript upper = Snapshot();
		Paint(upper, new Color(0, 0, 1, 0.5f));
		ModelTex.BuildSnapshots(0);
		// half the upper layer's blue (alpha 128 of 255) over the lower layer's red
		Assert.Equal(new Color32(127, 0, 128, 255), Composite(0));
		// Each layer keeps its own composite of itself over what lies below it.
		Assert.Equal(new Color32(255, 0, 0, 255), lower.texComplete.colours[0]);
		ModelTex.MoveSnapshotDown(0);
		ModelTex.MoveSnapshotUp(1);
		// The two moves leave the order as lower then upper.
		Assert.Equal(new[] { lower, upper }, ModelTex.snapshots);
		ModelTex.MoveSnapshotUp(0);
		// With the opaque red layer on top, red covers the blue.
		Assert.Equal(new Color32(255, 0, 0, 255), Composite(0));
		ModelTex.HideSnapshot(1);
		// The hidden lower layer drops out, leaving half blue over the white base: (127, 127,
		// 255).
		Assert.Equal(new Color32(127, 127, 255, 255), Composite(0));
		ModelTex.currentSnapshot = 1;
		ModelTex.RemoveSnapshot(1, true);
		// Removing the current top layer moves the selection down to 0, and removing the last
		// layer leaves -1.
		Assert.Equal(0, ModelTex.currentSnapshot);
		Assert.Equal(new Color32(127, 127, 255, 255), Composite(0));
		ModelTex.RemoveSnapshot(0, true);
		Assert.Equal(-1, ModelTex.currentSnapshot);
		Assert.Equal(new Color32(255, 255, 255, 255), Composite(0));
	}

	[Fact]
	public void EditSavesTheLayerAgainWithoutReloadingItsOwnWrite()
	{
		SnapshotScript s = MainWithLayer();
		Click("Cancel");
		// a later snapshot sees another picture; the first layer keeps its own
		Project.snapshotCamera.camera.backgroundColor = Blue;
		Snapshot();
		Click("Cancel");
		string path = Path.Combine(dir, "ActiveSnapshot.png");
		// The file is deleted so that only the Edit can recreate it.
		File.Delete(path);
		Click(Index("Edit", Index("Snapshot_1")));
		Frames(5);
		Texture2D saved = new Texture2D(2, 2);
		Assert.True(saved.LoadImage(File.ReadAllBytes(path)));
		Assert.Equal(new Color32(128, 128, 128, 255), (Color32)saved.GetPixel(10, 10));
		// The program must not take its own write for an edit; it goes back to ready with the same
		// layer.
		Assert.Equal("ready", Project.actionState);
		Assert.Same(s, ModelTex.snapshots[0]);
		Assert.NotNull(GameObject.Find("Mesh_UVlayout"));
	}

	[Fact]
	public void CopyViewBringsBackTheLayersView()
	{
		SnapshotScript s = MainWithLayer();
		Click("Cancel");
		s.rotness = new Vector3(0, 90, 0);
		s.ortho = true;
		s.fov = 45;
		s.orthoSize = 1.5f;
		Click("Copy View");
		Assert.Equal(new Vector3(0, 90, 0), Find<RotateScript>("CamOrigin").rotness);
		Assert.True(Project.snapshotCamera.camera.orthographic);
		Assert.Equal(45, Project.camera.fieldOfView);
		Assert.Equal(1.5f, Project.snapshotCamera.camera.orthographicSize);
		Assert.Equal(-4, Project.transform.position.x, 3);
	}

	[Fact]
	public void OnlySelectedVisibleMeshesAreProjected()
	{
		ToMain();
		SnapshotScript s = Snapshot();
		// seen from the front, some triangles face away and are moved off the UV sheet
		Assert.Contains(ModelTex.BFCuvspaceverts, v => v.x == -5);
		// Front-facing triangles stay on the sheet at x >= 0. Depths span exactly 0 to 1.
		Assert.Contains(ModelTex.BFCuvspaceverts, v => v.x >= 0);
		Assert.Equal(0, ModelTex.depthColor.Min(c => c.r));
		Assert.Equal(1, ModelTex.depthColor.Max(c => c.r));
		Click("Cancel");
		// With the cube deselected, every UV vertex is moved to x = -1.
		Find<MeshScript>("Cube").selected = false;
		s = Snapshot();
		Assert.All(s.uvspaceverts, v => Assert.Equal(-1, v.x));
	}

	[Fact]
	public void AFaceSquareToTheCameraGetsDepthsThatAreNumbers()
	{
		LoadObj("v 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nvt 0 0\nvt 1 0\nvt 1 1\nvt 0 1\nf 1/1 2/2 3/3 4/4\n");
		ToMain();
		Snapshot();
		Assert.All(ModelTex.depthColor, c => Assert.False(float.IsNaN(c.r)));
	}

	[Fact]
	public void ReferencePicturesKeepTheirOrderWhenOneIsRemoved()
	{
		ToTextures();
		foreach (string n in new[] { "a", "b", "c" }) ModelTex.AddReferenceTexture(new Texture2D(2, 2) { name = n }, n);
		ModelTex.RemoveReferenceTexture(1);
		// Names and textures must stay in step after a removal.
		Assert.Equal(new[] { "a", "c" }, ModelTex.refNames);
		Assert.Equal(new[] { "a", "c" }, ModelTex.refTextures.Select(t => t.name));
	}

	[Fact]
	public void ProResolutionCyclesTo4096AndIsProIsNeverSaved()
	{
		ToMain();
		Settings.isPro = true;
		Click("Settings");
		// With Pro the size cycles from 512 through 1024, 2048 and 4096 back to 256. The snapshot
		// render follows it.
		foreach (int r in new[] { 1024, 2048, 4096, 256 })
		{
			Click(Index("snapshot Resolution:") + 1);
			Assert.Equal(r, Settings.snapshotResolution);
		}
		Assert.Equal(256, Project.snapshotRender.width);
		Click("Save Settings");
		Click("Snapshots");
		// Going back to the texture screen reads the settings again: the 256 resolution was saved,
		// but isPro was not.
		Click("Change");
		Assert.False(Settings.isPro);
		Assert.Equal(256, Settings.snapshotResolution);
	}

	[Fact]
	public void ProLightingSnapshotIsSavedToo()
	{
		ToMain();
		Settings.isPro = true;
		Frames(1);
		Click("Lighting");
		Snapshot();
		// Pro lighting writes a second picture beside the snapshot, and the lit material keeps the
		// composite.
		Assert.True(File.Exists(Path.Combine(dir, "ActiveSnapshotLighting.png")));
		Assert.Equal("LitWrap", PieceObject("Cube").renderer.material.name);
		Assert.Same(ModelTex.texComplete, PieceObject("Cube").renderer.material.mainTexture);
	}
}

using UnityEngine;

/// <summary>
/// A texture kept as a plain colour array in rows from the bottom (index y*width+x, the layout of
/// GetPixels32), so layers can be blended without touching the engine's textures.
/// </summary>
public class Stexture2D {
	
	public Color32[] colours;
	public int width;
	public int height;
	
	public Stexture2D(int width, int height){
		this.width = width;
		this.height = height;
		colours = new Color32[width*height];
	}
	
	public void SetPixel(int x, int y, Color colour){
		colours[y*width + x] = colour;
	}
	
	public void CopyFromTexture(Texture2D source){
		colours = source.GetPixels32();
	}
	
	public void CopyFromStexture(Stexture2D source){
		colours = (Color32[])source.colours.Clone();
	}
	
	public Texture2D AsTexture(){
		Texture2D tex = new Texture2D(width, height, TextureFormat.ARGB32, false);
		tex.SetPixels32(colours);
		tex.Apply();
		return tex;
	}
}

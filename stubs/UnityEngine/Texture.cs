// A stand-in for the Unity engine: textures held as pixels (rows from the bottom) and cameras
// that draw nothing.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, ARGB32 = 5 }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum RenderTextureFormat { ARGB32 }

	public class Texture : Object
	{
		public int width, height;
		public TextureWrapMode wrapMode;
		internal Color32[] pixels;

		internal void Fill(Color c)
		{
			Array.Fill(pixels, (Color32)c);
		}
	}

	public class Texture2D : Texture
	{
		public TextureFormat format;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			this.format = format;
			pixels = new Color32[width * height];
		}

		/// <summary>Coordinates outside the texture repeat or clamp as its wrap mode says.</summary>
		private int Index(int x, int y)
		{
			if (wrapMode == TextureWrapMode.Clamp)
				return Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1);
			return (y % height + height) % height * width + (x % width + width) % width;
		}

		public Color GetPixel(int x, int y) { return pixels[Index(x, y)]; }
		public void SetPixel(int x, int y, Color c) { pixels[Index(x, y)] = c; }
		public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }
		public void SetPixels32(Color32[] colors) { pixels = (Color32[])colors.Clone(); }
		public void Apply() { }

		/// <summary>Copies a rectangle of RenderTexture.active to (destX, destY).</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			RenderTexture src = RenderTexture.active;
			for (int y = 0; y < (int)source.height; y++)
			{
				for (int x = 0; x < (int)source.width; x++)
				{
					int sx = (int)source.x + x, sy = (int)source.y + y;
					if (sx < src.width && sy < src.height && destX + x < width && destY + y < height)
						pixels[(destY + y) * width + destX + x] = src.pixels[sy * src.width + sx];
				}
			}
		}

		/// <summary>Where pixel i lies in a picture file's RGBA bytes, whose rows run from the top.</summary>
		private int FileOffset(int i)
		{
			return ((height - 1 - i / width) * width + i % width) * 4;
		}

		/// <summary>PNG becomes ARGB32 and JPEG RGB24; data that is no picture gives false.</summary>
		public bool LoadImage(byte[] data)
		{
			ImageResult img;
			try
			{
				img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
			}
			catch (Exception)
			{
				return false;
			}
			width = img.Width;
			height = img.Height;
			format = data[0] == 0xFF ? TextureFormat.RGB24 : TextureFormat.ARGB32;
			pixels = new Color32[width * height];
			byte[] d = img.Data;
			for (int i = 0; i < pixels.Length; i++)
			{
				int s = FileOffset(i);
				pixels[i] = new Color32(d[s], d[s + 1], d[s + 2], d[s + 3]);
			}
			return true;
		}

		public byte[] EncodeToPNG()
		{
			byte[] d = new byte[pixels.Length * 4];
			for (int i = 0; i < pixels.Length; i++)
			{
				int s = FileOffset(i);
				d[s] = pixels[i].r;
				d[s + 1] = pixels[i].g;
				d[s + 2] = pixels[i].b;
				d[s + 3] = pixels[i].a;
			}
			using (MemoryStream stream = new MemoryStream())
			{
				new ImageWriter().WritePng(d, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
				return stream.ToArray();
			}
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;
		public bool useMipMap;

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
			pixels = new Color32[width * height];
		}

		public bool Create() { return true; }
	}

	/// <summary>
	/// No renderer: an enabled camera with a target texture only clears it to its background colour
	/// each frame. The projection maths is real.
	/// </summary>
	public class Camera : Behaviour
	{
		public RenderTexture targetTexture;
		public int cullingMask = -1;
		public float aspect = (float)Screen.width / Screen.height;
		public float nearClipPlane = 0.3f;
		public Color backgroundColor;
		public bool orthographic;
		public float orthographicSize = 5;
		public float fieldOfView = 60;

		/// <summary>x and y from 0 to 1 across the view, z the distance in front of the camera.</summary>
		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float h = orthographic ? orthographicSize : v.z * (float)Math.Tan(fieldOfView * Math.PI / 360);
			return new Vector3(v.x / (h * aspect) * 0.5f + 0.5f, v.y / h * 0.5f + 0.5f, v.z);
		}
	}
}

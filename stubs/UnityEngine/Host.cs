// A stand-in for the Unity engine: input, screen, time, application, log, saved preferences
// and file:// downloads.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	/// <summary>Keys and axes are set by the start or a test.</summary>
	public static class Input
	{
		internal static readonly HashSet<string> keys = new HashSet<string>();
		internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

		public static bool GetKey(string name) { return keys.Contains(name); }
		public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0; }

		public static void SetKey(string name, bool down)
		{
			if (down) keys.Add(name);
			else keys.Remove(name);
		}

		public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
	}

	public static class Screen
	{
		public static int width { get { return 1024; } }
		public static int height { get { return 768; } }
	}

	public static class Time
	{
		private static readonly Stopwatch clock = Stopwatch.StartNew();
		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
	}

	public static class Application
	{
		internal static readonly string defaultDataPath = Path.Combine(AppContext.BaseDirectory, "Data");

		/// <summary>A settable folder, by default "Data" beside the program.</summary>
		public static string dataPath { get; set; } = defaultDataPath;

		/// <summary>Takes effect at the end of the frame.</summary>
		public static void LoadLevel(string name) { Engine.pendingLevel = name; }

		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
	}

	/// <summary>Kept in a file in the data folder, written by Save.</summary>
	public static class PlayerPrefs
	{
		private static Dictionary<string, string> values;
		private static string loadedFrom;

		private static string FilePath { get { return Path.Combine(Application.dataPath, "PlayerPrefs.txt"); } }

		private static Dictionary<string, string> Values
		{
			get
			{
				if (loadedFrom != FilePath)
				{
					loadedFrom = FilePath;
					values = new Dictionary<string, string>();
					if (File.Exists(FilePath))
					{
						foreach (string line in File.ReadAllLines(FilePath))
						{
							int tab = line.IndexOf('\t');
							if (tab > 0) values[line.Substring(0, tab)] = line.Substring(tab + 1);
						}
					}
				}
				return values;
			}
		}

		public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out string v) ? v : defaultValue; }
		public static void SetString(string key, string value) { Values[key] = value; }
		public static int GetInt(string key, int defaultValue) { return int.Parse(GetString(key, defaultValue.ToString())); }
		public static void SetInt(string key, int value) { SetString(key, value.ToString()); }
		public static float GetFloat(string key, float defaultValue) { return float.Parse(GetString(key, defaultValue.ToString("R", CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture); }
		public static void SetFloat(string key, float value) { SetString(key, value.ToString("R", CultureInfo.InvariantCulture)); }

		public static void Save()
		{
			Directory.CreateDirectory(Application.dataPath);
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> kv in Values) lines.Add(kv.Key + "\t" + kv.Value);
			File.WriteAllLines(FilePath, lines);
		}
	}

	/// <summary>file:// addresses only: the file is read at once, so a yielded WWW is done.</summary>
	public class WWW : IDisposable
	{
		private readonly byte[] bytes;
		public readonly string error;

		public WWW(string url)
		{
			try
			{
				bytes = File.ReadAllBytes(url.StartsWith("file://") ? url.Substring(7) : url);
			}
			catch (Exception e)
			{
				error = e.Message;
			}
		}

		/// <summary>A new texture on each read, as in Unity.</summary>
		public Texture2D texture
		{
			get
			{
				Texture2D t = new Texture2D(2, 2);
				t.LoadImage(bytes);
				return t;
			}
		}

		public void Dispose() { }
	}
}

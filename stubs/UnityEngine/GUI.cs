// A stand-in for the Unity engine: the immediate-mode GUI, recorded instead of drawn. Each pass
// records its controls in order; one queued action is taken by the control it names.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	public class GUIControl
	{
		public string kind, text;
		public object value;

		public override string ToString()
		{
			string v = value is Texture t ? t.width + "x" + t.height : value is float f ? f.ToString(CultureInfo.InvariantCulture) : value?.ToString();
			return kind + " \"" + GUI.Escape(text) + "\"" + (value != null ? " = " + v : string.Empty);
		}
	}

	internal class GUIAction
	{
		public string action, control, value;
	}

	public class GUIStyle
	{
		public bool wordWrap;
	}

	public class GUISkin
	{
		public GUIStyle label = new GUIStyle();
	}

	public static class GUI
	{
		public static GUISkin skin = new GUISkin();
		internal static List<GUIControl> pass = new List<GUIControl>(), last = new List<GUIControl>();
		internal static GUIAction pending, current;
		private static readonly Dictionary<string, string> takes = new Dictionary<string, string> { { "Button", "click" }, { "Toggle", "click" }, { "Slider", "set" }, { "TextField", "type" } };

		internal static string Escape(string text)
		{
			return text?.Replace("\n", "\\n");
		}

		internal static void BeginPass()
		{
			pass = new List<GUIControl>();
			current = pending;
			pending = null;
		}

		internal static void EndPass()
		{
			last = pass;
			if (current != null) Debug.Log("no control " + current.control + " takes " + current.action);
			current = null;
		}

		/// <summary>Records a control and gives it the queued action when the action names it.</summary>
		private static GUIAction Record(string kind, string text, object value)
		{
			pass.Add(new GUIControl { kind = kind, text = text, value = value });
			GUIAction a = current;
			if (a == null || !takes.TryGetValue(kind, out string action) || action != a.action) return null;
			if (a.control != (pass.Count - 1).ToString() && a.control != text && a.control != Escape(text)) return null;
			current = null;
			return a;
		}

		/// <summary>
		/// The rect is ignored, and the result is true only when a queued click names this button,
		/// whereas Unity returns true when the user clicks it.
		/// </summary>
		public static bool Button(Rect position, string text) { return Record("Button", text, null) != null; }
		public static bool Toggle(Rect position, bool value, string text) { return Record("Toggle", text, value) != null ? !value : value; }
		public static void Label(Rect position, string text) { Record("Label", text, null); }
		public static void DrawTexture(Rect position, Texture image) { Record("Texture", string.Empty, image); }

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
		{
			GUIAction a = Record("Slider", string.Empty, value);
			return a == null ? value : System.Math.Clamp(float.Parse(a.value, CultureInfo.InvariantCulture), leftValue, rightValue);
		}

		public static string TextField(Rect position, string text)
		{
			GUIAction a = Record("TextField", string.Empty, text);
			return a == null ? text : a.value;
		}

		/// <summary>
		/// Scrolling is not modelled here: the position comes back unchanged, whereas Unity returns
		/// the position the user has scrolled to.
		/// </summary>
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return scrollPosition; }
		public static void EndScrollView() { }
	}

	/// <summary>Areas only pass through; the controls are recorded as GUI's are.</summary>
	public static class GUILayout
	{
		private static readonly Rect auto = new Rect(0, 0, 0, 0);
		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }
		public static void Label(string text) { GUI.Label(auto, text); }
		public static bool Button(string text) { return GUI.Button(auto, text); }
		public static bool Toggle(bool value, string text) { return GUI.Toggle(auto, value, text); }
		public static float HorizontalSlider(float value, float leftValue, float rightValue) { return GUI.HorizontalSlider(auto, value, leftValue, rightValue); }
		public static string TextField(string text) { return GUI.TextField(auto, text); }
	}
}

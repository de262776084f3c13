// A stand-in for the Unity engine: the frame loop that sends the scripts their messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// The engine's part: levels, frames, deferred destruction and the GUI actions queued by the
	/// start or a test.
	/// </summary>
	public static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Object> destroyQueue = new List<Object>();
		internal static string pendingLevel;
		private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

		public static void Register(string level, Action build)
		{
			scenes[level] = build;
		}

		/// <summary>Destroys every root object not kept by DontDestroyOnLoad, then builds the level.</summary>
		public static void Load(string level)
		{
			foreach (GameObject g in objects.ToArray())
				if (g.transform.parent == null && !g.kept) Remove(g);
			scenes[level]();
		}

		public static void Reset()
		{
			objects.Clear();
			destroyQueue.Clear();
			pendingLevel = null;
			GUI.pending = null;
			GUI.last.Clear();
			Input.keys.Clear();
			Input.axes.Clear();
			Application.dataPath = Application.defaultDataPath;
		}

		/// <summary>The controls of the last OnGUI pass, in the order they were drawn.</summary>
		public static List<GUIControl> Controls { get { return GUI.last; } }

		/// <summary>
		/// Queues one action for the next GUI pass: "click", "set" (a slider) or "type" (a text
		/// field), on a control named by its number in the last pass or by its text.
		/// </summary>
		public static void Queue(string action, string control, string value = null)
		{
			GUI.pending = new GUIAction { action = action, control = control, value = value };
		}

		public static void Frame()
		{
			// A slider is set while the left button is held, as a drag does.
			bool drag = GUI.pending != null && GUI.pending.action == "set" && Input.keys.Add("mouse 0");
			List<MonoBehaviour> behaviours = objects.SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();
			foreach (MonoBehaviour b in behaviours)
			{
				if (b.enabled && !b.started)
				{
					b.started = true;
					Send(b, "Start");
				}
			}
			foreach (MonoBehaviour b in behaviours) if (b.enabled) Send(b, "FixedUpdate");
			foreach (MonoBehaviour b in behaviours) if (b.enabled) Send(b, "Update");
			foreach (MonoBehaviour b in behaviours)
				foreach (IEnumerator routine in b.coroutines.ToArray())
					if (!Run(() => routine.MoveNext())) b.coroutines.Remove(routine);
			GUI.BeginPass();
			foreach (MonoBehaviour b in behaviours) if (b.enabled) Send(b, "OnGUI");
			GUI.EndPass();
			// The renderer is not rebuilt: a camera only clears its target to its background.
			foreach (Camera c in objects.SelectMany(g => g.components).OfType<Camera>())
				if (c.enabled && c.targetTexture != null) c.targetTexture.Fill(c.backgroundColor);
			foreach (GameObject g in destroyQueue.OfType<GameObject>()) Remove(g);
			destroyQueue.Clear();
			if (drag) Input.keys.Remove("mouse 0");
			if (pendingLevel != null)
			{
				string level = pendingLevel;
				pendingLevel = null;
				Load(level);
			}
		}

		private static void Remove(GameObject g)
		{
			foreach (Transform child in g.transform) Remove(child.gameObject);
			g.transform.Detach();
			objects.Remove(g);
		}

		/// <summary>Calls a message by name, private or public, as Unity does.</summary>
		internal static void Send(MonoBehaviour b, string message)
		{
			(Type, string) key = (b.GetType(), message);
			if (!messages.TryGetValue(key, out MethodInfo m))
			{
				m = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				messages[key] = m;
			}
			if (m != null) Run(() => (bool)(m.Invoke(b, null) ?? true));
		}

		/// <summary>An exception in a script is logged and the frame goes on, as in Unity.</summary>
		private static bool Run(Func<bool> call)
		{
			try
			{
				return call();
			}
			catch (Exception e)
			{
				Debug.Log(e is TargetInvocationException ? e.InnerException : e);
				return false;
			}
		}
	}
}

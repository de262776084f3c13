// A stand-in for the Unity engine: objects, components and the transform hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// A Component's name in this stub is its own field, empty unless set, and is not tied to its
	/// GameObject's name as it is in Unity.
	/// </summary>
	public class Object
	{
		public string name = string.Empty;

		/// <summary>Takes effect at the end of the frame, as in Unity.</summary>
		public static void Destroy(Object obj)
		{
			if (obj != null) Engine.destroyQueue.Add(obj);
		}

		/// <summary>On a component this keeps its GameObject.</summary>
		public static void DontDestroyOnLoad(Object obj)
		{
			GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
			// Unity applies DontDestroyOnLoad only to root GameObjects; this stub marks any
			// GameObject, whatever its parent.
			if (go != null) go.kept = true;
		}
	}

	public class GameObject : Object
	{
		public int layer;
		public readonly Transform transform;
		internal readonly List<Component> components = new List<Component>();
		internal bool kept;

		public GameObject()
		{
			name = "New Game Object";
			transform = new Transform();
			transform.gameObject = this;
			components.Add(transform);
			Engine.objects.Add(this);
		}

		public T AddComponent<T>() where T : Component
		{
			T c = (T)Activator.CreateInstance(typeof(T));
			c.gameObject = this;
			components.Add(c);
			if (c is MonoBehaviour mb) Engine.Send(mb, "Awake");
			return c;
		}

		public T GetComponent<T>() where T : Component
		{
			foreach (Component c in components)
				if (c is T t) return t;
			return null;
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }

		public static GameObject Find(string name)
		{
			return Engine.objects.Find(g => g.name == name);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
		public Renderer renderer { get { return gameObject.renderer; } }
		public Camera camera { get { return gameObject.camera; } }
		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal readonly List<IEnumerator> coroutines = new List<IEnumerator>();
		internal bool started;

		public static void print(object message)
		{
			Debug.Log(message);
		}

		/// <summary>Runs to the first yield now, then one step each frame.</summary>
		public void StartCoroutine(IEnumerator routine)
		{
			// Unity's StartCoroutine returns a Coroutine; this stub returns nothing.
			if (routine.MoveNext()) coroutines.Add(routine);
		}
	}

	/// <summary>Local position, rotation and scale under an optional parent.</summary>
	public class Transform : Component, IEnumerable
	{
		private Transform parentT;
		private readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = new Vector3(1, 1, 1);

		/// <summary>Setting it keeps the world position, rotation and scale, as Unity does.</summary>
		public Transform parent
		{
			get { return parentT; }
			set
			{
				Vector3 pos = position, scale = lossyScale;
				Quaternion rot = rotation;
				parentT?.children.Remove(this);
				parentT = value;
				value?.children.Add(this);
				position = pos;
				rotation = rot;
				Vector3 p = value == null ? new Vector3(1, 1, 1) : value.lossyScale;
				localScale = new Vector3(scale.x / p.x, scale.y / p.y, scale.z / p.z);
			}
		}

		public IEnumerator GetEnumerator()
		{
			return new List<Transform>(children).GetEnumerator();
		}

		/// <summary>
		/// Unity exposes lossyScale publicly; here it is private.
		/// </summary>
		private Vector3 lossyScale
		{
			get
			{
				Vector3 p = parentT == null ? new Vector3(1, 1, 1) : parentT.lossyScale;
				return new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z);
			}
		}

		public Vector3 position
		{
			get { return parentT == null ? localPosition : parentT.TransformPoint(localPosition); }
			set { localPosition = parentT == null ? value : parentT.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentT == null ? localRotation : parentT.rotation * localRotation; }
			set { localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 localEulerAngles
		{
			get { return localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public void Rotate(float x, float y, float z)
		{
			localRotation = localRotation * Quaternion.Euler(x, y, z);
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 local = localPosition + localRotation * new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z);
			return parentT == null ? local : parentT.TransformPoint(local);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (parentT != null) p = parentT.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(localRotation) * (p - localPosition);
			return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
		}

		public Vector3 TransformDirection(Vector3 d)
		{
			return rotation * d;
		}

		internal void Detach()
		{
			parentT?.children.Remove(this);
			parentT = null;
		}
	}
}

// Stand-in for the Unity engine API: objects with Unity's "fake null", game objects and components, assets, enums and attributes.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Unity
{
	public static class UnityNamespace { }
}

namespace UnityEngine.Video
{
	public sealed class VideoPlayer : Behaviour { }
}

namespace UnityEngine
{
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
	[Flags]
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
	public enum FindObjectsSortMode { None, InstanceID }
	public enum RuntimePlatform { OSXPlayer, WindowsPlayer, IPhonePlayer, Android, LinuxPlayer, WebGLPlayer }
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Space = 32, Comma = 44, Minus = 45, Period = 46,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		Equals = 61, At = 64,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		KeypadEnter = 271, UpArrow = 273, DownArrow, RightArrow, LeftArrow, F1 = 282, F2, F3, F4
	}

	public class Object
	{
		internal bool destroyed;
		public string name { get; set; } = "";
		public HideFlags hideFlags { get; set; }

		static bool IsNull(Object o) { return o is null || o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			if (a is null || b is null) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object other) { return (other is null || other is Object) && this == (Object)other; }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		/// <summary>
		/// Marks the object destroyed at once, so it compares equal to null right after the call;
		/// Unity defers destruction until after the current Update loop.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (obj is null) return;
			obj.destroyed = true;
			if (obj is GameObject go)
			{
				lock (GameObject.all) GameObject.all.Remove(go);
				foreach (Component c in go.components) c.destroyed = true;
			}
			else if (obj is Component comp && comp.gameObject is not null) comp.gameObject.components.Remove(comp);
		}
		/// <summary>
		/// Does nothing here; Unity keeps the target alive across scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { }
		/// <summary>
		/// The sort mode is ignored here, so results come in the order game objects were created,
		/// each followed by its live components; Unity sorts by instance ID when asked to.
		/// </summary>
		public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
		{
			List<T> found = new List<T>();
			lock (GameObject.all)
				foreach (GameObject go in GameObject.all)
				{
					if (go is T self) found.Add(self);
					foreach (Component c in go.components) if (c is T t && !c.destroyed) found.Add(t);
				}
			return found.ToArray();
		}
	}

	public class GameObject : Object
	{
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		public Transform transform { get; }

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform { gameObject = this, name = name };
			components.Add(transform);
			lock (all) all.Add(this);
		}

		/// <summary>
		/// Runs one parameterless Awake, the nearest up the type chain, right away; Unity would
		/// also call OnEnable and later Start, which this stub never does.
		/// </summary>
		public T AddComponent<T>() where T : Component, new()
		{
			T c = new T { gameObject = this, name = name };
			components.Add(c);
			for (Type t = typeof(T); t != null; t = t.BaseType)
			{
				MethodInfo awake = t.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (awake != null) { awake.Invoke(c, null); break; }
			}
			return c;
		}
		public T GetComponent<T>()
		{
			foreach (Component c in components) if (c is T t) return t;
			return default;
		}
		public T[] GetComponents<T>()
		{
			List<T> found = new List<T>();
			foreach (Component c in components) if (c is T t) found.Add(t);
			return found.ToArray();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
	}

	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;
		public bool isActiveAndEnabled => enabled && !destroyed && !gameObject.destroyed;
	}

	public class MonoBehaviour : Behaviour { }
	public sealed class AudioListener : Behaviour { }
	public sealed class AudioSource : Behaviour
	{
		public bool mute { get; set; }
		public bool isPlaying { get; set; }
		public void Stop() { isPlaying = false; }
	}

	public class Transform : Component
	{
		public Transform parent { get; set; }
		/// <summary>
		/// Only stores the parent; worldPositionStays is ignored, unlike Unity.
		/// </summary>
		public void SetParent(Transform parent, bool worldPositionStays) { this.parent = parent; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class DefaultExecutionOrderAttribute : Attribute
	{
		public DefaultExecutionOrderAttribute(int order) { }
	}

	public sealed class WaitForSecondsRealtime
	{
		public float waitTime { get; set; }
		public WaitForSecondsRealtime(float time) { waitTime = time; }
	}

	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		static Texture2D white;
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public static Texture2D whiteTexture => white ??= new Texture2D(1, 1) { name = "white" };

		internal static Texture2D FromPng(string name, byte[] png)
		{
			bool ok = png.Length >= 24 && png[0] == 0x89 && png[1] == (byte)'P' && png[2] == (byte)'N' && png[3] == (byte)'G';
			return new Texture2D(ok ? BigEndian(png, 16) : 0, ok ? BigEndian(png, 20) : 0) { name = name };
		}
		static int BigEndian(byte[] b, int i) { return b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]; }
	}

	public sealed class Font : Object { }

	public sealed class TextAsset : Object
	{
		public byte[] bytes { get; internal set; }
		public string text => System.Text.Encoding.UTF8.GetString(bytes);
	}
}

// Stand-in for the Unity engine API: Application, Debug, Screen, Time and Input (values the host sets each frame), and a logging Android bridge.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-host-data");
		public static bool isPlaying { get; set; }
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
	}

	public static class Debug
	{
		/// <summary>
		/// Writes to standard output, where Unity writes to its own log.
		/// </summary>
		public static void Log(object message) { Console.Out.WriteLine(message); }
		public static void LogWarning(object message) { Console.Out.WriteLine("[W] " + message); }
		public static void LogError(object message) { Console.Out.WriteLine("[E] " + message); }
		public static void LogException(Exception exception) { Console.Out.WriteLine("[E] " + exception.GetType().Name + ": " + exception.Message); }
	}

	public static class Screen
	{
		static Rect? safe;
		public static int width { get; set; } = 800;
		public static int height { get; set; } = 480;
		public static Rect safeArea
		{
			get { return safe ?? new Rect(0f, 0f, width, height); }
			set { safe = value; }
		}
	}

	public static class Time
	{
		public static float realtimeSinceStartup { get; set; }
		public static int frameCount { get; set; }
	}

	public static class Input
	{
		static readonly bool[] held = new bool[3], down = new bool[3], up = new bool[3];
		public static Vector3 mousePosition { get; set; }
		public static bool GetMouseButton(int button) { return held[button]; }
		public static bool GetMouseButtonDown(int button) { return down[button]; }
		public static bool GetMouseButtonUp(int button) { return up[button]; }
		public static void SetMouseButton(int button, bool held, bool down, bool up)
		{
			Input.held[button] = held;
			Input.down[button] = down;
			Input.up[button] = up;
		}
	}

	public class AndroidJavaObject : IDisposable
	{
		readonly string label;
		internal AndroidJavaObject(string label) { this.label = label; }
		/// <summary>
		/// Only logs the call; Unity would invoke the Java method through JNI.
		/// </summary>
		public void Call(string methodName, params object[] args)
		{
			Debug.Log("[ANDROID] " + label + "." + methodName + "(" + string.Join(", ", args ?? Array.Empty<object>()) + ")");
		}
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
		public T GetStatic<T>(string fieldName)
		{
			// Only currentActivity gives an object, and that one just logs; any other field gives
			// default here, where Unity reads the Java field.
			return fieldName == "currentActivity" ? (T)(object)new AndroidJavaObject("activity") : default;
		}
	}
}

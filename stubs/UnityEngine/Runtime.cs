// Stand-in for the Unity engine's runtime services: Application, Time, Debug, Screen, SystemInfo, GUI and Event.
// The values a device would report (network, screen, texture limit) are settings the host may change.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum LogType { Error, Warning, Log, Exception }

	public static class Application
	{
		/// <summary>Setting: the environment variable UNITY_PERSISTENT_DATA_PATH, else a folder under the temp folder.</summary>
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "vr360-persistent");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>The program's folder (on a device, the installed package).</summary>
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar); } }

		/// <summary>Set by the host, as the device's network would.</summary>
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static bool isPlaying { get { return true; } }
		public static void Quit() { Engine.QuitRequested = true; }

		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		internal static void Log(string message, LogType type) { logMessageReceived?.Invoke(message, string.Empty, type); }
	}

	public static class Debug
	{
		static readonly object sync = new object();
		public static void Log(object message) { Write(message, LogType.Log); }
		public static void LogWarning(object message) { Write(message, LogType.Warning); }
		public static void LogError(object message) { Write(message, LogType.Error); }
		public static void LogException(Exception e) { Write(e, LogType.Exception); }

		static void Write(object message, LogType type)
		{
			string text = message == null ? "Null" : message.ToString();
			lock (sync) Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
			Application.Log(text, type);
		}
	}

	public static class Time
	{
		public static float deltaTime { get; private set; }
		public static float time { get; private set; }
		public static float realtimeSinceStartup { get { return time; } }
		public static int frameCount { get; private set; }
		internal static void Advance(float dt) { deltaTime = dt; time += dt; frameCount++; }
		internal static void Reset() { deltaTime = 0; time = 0; frameCount = 0; }
	}

	public static class Screen
	{
		public static int width { get; set; } = 1920;
		public static int height { get; set; } = 1080;
		public static float dpi { get; set; } = 480;
	}

	public static class SystemInfo
	{
		/// <summary>A host setting, as the device's GPU would report it.</summary>
		public static int maxTextureSize { get; set; } = 4096;
	}

	public enum EventType { MouseDown, MouseUp, Repaint }

	public class Event
	{
		public static Event current { get; internal set; }
		public EventType type;
		public int button;
		public Vector2 mousePosition;
		public bool isMouse { get { return type == EventType.MouseDown || type == EventType.MouseUp; } }
	}

	public static class GUI
	{
		internal static readonly List<Event> events = new List<Event>();

		/// <summary>Host side: a touch on the screen at (x, y) from the top left, pressed and released.</summary>
		public static void Tap(float x, float y)
		{
			events.Add(new Event { type = EventType.MouseDown, mousePosition = new Vector2(x, y) });
			events.Add(new Event { type = EventType.MouseUp, mousePosition = new Vector2(x, y) });
		}

		public static void DrawTexture(Rect position, Texture image) { }
	}
}

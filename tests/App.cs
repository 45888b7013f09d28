using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The app as the start runs it, with frames as fast as they go and one content server for all tests.</summary>
public sealed class App : IDisposable
{
	static readonly string server = ContentServer.Start();
	public readonly Host Host;
	public readonly string DataPath;
	public readonly List<string> Log = new List<string>();

	public App(string dataPath = null, bool start = true)
	{
		DataPath = dataPath ?? Directory.CreateTempSubdirectory("vr360-test").FullName;
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
		Environment.SetEnvironmentVariable("CONTENT_SERVER", server);
		SystemInfo.maxTextureSize = 4096;
		Application.logMessageReceived += OnLog;
		Host = new Host(false);
		if (start) Assert.True(Until(() => Engine.LoadedScene == 1 && Titles().Count(t => t != "") == 9), "the gallery never filled");
	}

	void OnLog(string message, string trace, LogType type) { lock (Log) Log.Add(message); }
	public bool Logged(string part) { lock (Log) return Log.Any(l => l.Contains(part)); }

	public bool Until(Func<bool> condition, float seconds = 60) { return Host.Until(condition, seconds); }
	public void Wait(float seconds) { Host.Wait(seconds); }
	public void Run(string command) { Assert.Equal("", Host.Run(command)); }

	/// <summary>Clicks, then lets the click's quick-fingers pause pass.</summary>
	public void Click(string path) { Run("click " + path); Wait(0.6f); }

	public static GameObject Find(string path) { return GameObject.Find(path) ?? throw new ArgumentException("no object " + path); }
	public static T Get<T>(string path) { return Find(path).GetComponent<T>(); }
	public static string Text(string path) { return Get<Text>(path).text; }
	public static CyradexSceneManager Scene { get { return GameManager.Instance.sceneManager; } }
	public static GalleryInteractiveButton Button(int i) { return Get<GalleryInteractiveButton>("Menu/Gallery" + i); }
	public static List<string> Titles() { return Enumerable.Range(0, 9).Select(i => Text("Menu/Gallery" + i + "/title")).ToList(); }
	public static List<DB_MediaData> Items() { return Enumerable.Range(0, 9).Select(i => Button(i).MediaData).Where(m => m != null).ToList(); }
	public static T Field<T>(object target, string name) { return Scenes.Field<T>(target, name); }

	public static Texture SphereTexture { get { return Get<MeshRenderer>("Sphere").sharedMaterial.mainTexture; } }

	/// <summary>Gazes at gallery item i and presses one of its icons.</summary>
	public void Press(int i, string icon)
	{
		Run("over Menu/Gallery" + i);
		Wait(0.1f);
		Click("Menu/Gallery" + i + "/" + icon);
	}

	/// <summary>Plays gallery item i full screen and waits until it is shown.</summary>
	public void Play(int i)
	{
		Press(i, "playIco");
		Assert.True(Until(() => Scene.SceneState == E_SceneState.FullScreen));
	}

	/// <summary>Quits as the back button does, so the app saves its state.</summary>
	public void Quit()
	{
		Application.Quit();
		Engine.Shutdown();
	}

	public void Dispose()
	{
		Application.logMessageReceived -= OnLog;
		Engine.Reset();
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
	}
}

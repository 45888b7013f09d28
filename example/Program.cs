// The start. It does the engine's part: starts the content server (unless CONTENT_SERVER already names one),
// builds scene 0, runs the frames 60 times a second and reads one command a line from stdin:
//   wait <s>      let s seconds pass
//   over <path>   gaze at an object (a path of object names from the root, such as Menu/Gallery0)
//   out <path>    look away from it
//   click <path>  gaze at it and press the trigger
//   cancel        the cancel button;  back  the headset's back button (it quits the app)
//   tap <x> <y>   touch the screen at x, y pixels from the top left
//   net none|cellular|wifi   the device's network
//   show          the visible texts, the sphere's texture, the video player and the VR mode
//   quit          quit the app
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using VRStandardAssets.Utils;

public class Host
{
	readonly bool _realTime;
	readonly Stopwatch _clock = Stopwatch.StartNew();
	double _nextFrame;
	VRInteractiveItem _gazed;

	/// <summary>A fresh start of the app at scene 0. Without real time, frames run as fast as they can.</summary>
	public Host(bool realTime = true)
	{
		_realTime = realTime;
		Engine.Reset();
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		Engine.RegisterScene(0, Scenes.ConnectionCheck);
		Engine.RegisterScene(1, Scenes.App);
		Engine.LoadScene(0);
	}

	public void Frame()
	{
		if (_realTime)
		{
			_nextFrame = Math.Max(_nextFrame + Engine.FrameTime * 1000, _clock.Elapsed.TotalMilliseconds);
			int sleep = (int)(_nextFrame - _clock.Elapsed.TotalMilliseconds);
			if (sleep > 0) Thread.Sleep(sleep);
		}
		Engine.Step();
		// The ray leaves an object whose collider goes off.
		if (_gazed != null && !Hittable(_gazed.gameObject))
		{
			_gazed.Out();
			_gazed = null;
		}
	}

	static bool Hittable(GameObject go)
	{
		Collider col = go == null ? null : go.GetComponent<Collider>();
		return col != null && col.enabled && go.activeInHierarchy && go.GetComponent<VRInteractiveItem>() != null;
	}

	public void Wait(float seconds)
	{
		float end = Time.time + seconds;
		while (Time.time < end && !Engine.QuitRequested) Frame();
	}

	/// <summary>Runs frames until the condition holds; false when it does not within the seconds given on the clock.</summary>
	public bool Until(Func<bool> condition, float seconds = 60)
	{
		var clock = Stopwatch.StartNew();
		while (!condition())
		{
			if (clock.Elapsed.TotalSeconds > seconds || Engine.QuitRequested) return false;
			Frame();
			if (!_realTime) Thread.Sleep(1);
		}
		return true;
	}

	/// <summary>Runs one command and returns what it prints.</summary>
	public string Run(string line)
	{
		string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
		string arg = words.Length > 1 ? words[1].Trim() : string.Empty;
		switch (words.Length == 0 ? string.Empty : words[0])
		{
			case "": return string.Empty;
			case "wait": Wait(float.Parse(arg, CultureInfo.InvariantCulture)); return string.Empty;
			case "over": return Gaze(arg, false);
			case "click": return Gaze(arg, true);
			case "out":
				var item = GameObject.Find(arg)?.GetComponent<VRInteractiveItem>();
				if (item == null) return "no gaze item at " + arg;
				item.Out();
				if (item == _gazed) _gazed = null;
				return string.Empty;
			case "cancel": GameObject.FindObjectsOfType<VRInput>().FirstOrDefault()?.Cancel(); return string.Empty;
			case "back": GvrViewer.Instance?.PressBack(); return string.Empty;
			case "tap":
				string[] xy = arg.Split(' ');
				GUI.Tap(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
				return string.Empty;
			case "net":
				Application.internetReachability = arg == "none" ? NetworkReachability.NotReachable
					: arg == "cellular" ? NetworkReachability.ReachableViaCarrierDataNetwork : NetworkReachability.ReachableViaLocalAreaNetwork;
				return string.Empty;
			case "show": return Show();
			case "quit": Application.Quit(); return string.Empty;
			default: return "unknown command: " + line;
		}
	}

	/// <summary>The gaze ray falls on the object: only an active one with an enabled collider takes it.</summary>
	string Gaze(string path, bool click)
	{
		GameObject go = GameObject.Find(path);
		if (!Hittable(go)) return "nothing to gaze at at " + path;
		var item = go.GetComponent<VRInteractiveItem>();
		if (item != _gazed)
		{
			item.Over();
			_gazed?.Out();
			_gazed = item;
		}
		if (click)
		{
			item.Down();
			item.Up();
			item.Click();
		}
		return string.Empty;
	}

	public static string PathOf(GameObject go)
	{
		return go.transform.parent == null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;
	}

	public string Show()
	{
		var sb = new StringBuilder();
		foreach (Text t in GameObject.FindObjectsOfType<Text>())
			if (t.isActiveAndEnabled && t.color.a > 0.01f && t.transform.lossyScale.x > 0.001f && !string.IsNullOrEmpty(t.text)
				&& !(t.transform.parent?.GetComponent<VRCameraFade>()?.Alpha <= 0f))
				sb.AppendLine("text " + PathOf(t.gameObject) + ": " + t.text.Replace("\r", "").Replace("\n", " / "));
		var sphere = GameObject.Find("Sphere");
		if (sphere != null)
		{
			Texture tex = sphere.GetComponent<MeshRenderer>().sharedMaterial.mainTexture;
			sb.AppendLine(tex == null ? "sphere: no texture" : ("sphere: " + tex.width + "x" + tex.height + " " + tex.name).TrimEnd());
			var video = sphere.GetComponent<MediaPlayerCtrl>();
			sb.AppendLine("video: " + video.GetCurrentState() + " " + video.Url);
		}
		if (GvrViewer.Instance != null) sb.AppendLine("vr mode: " + (GvrViewer.Instance.VRModeEnabled ? "on" : "off"));
		return sb.ToString();
	}
}

public static class Program
{
	public static void Main()
	{
		if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("CONTENT_SERVER")))
			Environment.SetEnvironmentVariable("CONTENT_SERVER", ContentServer.Start());
		var lines = new BlockingCollection<string>();
		new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null) lines.Add(line);
			lines.CompleteAdding();
		}) { IsBackground = true }.Start();
		var host = new Host();
		// Piped commands apply in their order with no frame between them: frames pass in wait, and while
		// an interactive user has typed nothing.
		bool piped = Console.IsInputRedirected;
		while (!Engine.QuitRequested)
		{
			if (piped ? lines.TryTake(out string line, Timeout.Infinite) : lines.TryTake(out line))
			{
				string output = host.Run(line);
				if (output.Length > 0) Console.Write(output.EndsWith("\n") ? output : output + "\n");
			}
			else if (lines.IsCompleted) Application.Quit();
			else host.Frame();
		}
		Engine.Shutdown();
	}
}

// Stand-in for the Unity engine's player loop: the lifecycle messages, coroutines, destruction and scene loading.
// The host (example/) drives it frame by frame; the project's scripts never call Engine themselves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal int yieldFrame;
		internal float resumeAt = -1;
		internal Coroutine waitFor;
		internal void Stop() { done = true; stack.Clear(); }
	}

	/// <summary>The host's side of the engine: frames, scenes and reset.</summary>
	public static class Engine
	{
		/// <summary>
		/// Every Step advances time by this fixed amount; in Unity a frame's time step is the real
		/// length of the last frame.
		/// </summary>
		public const float FrameTime = 1f / 60f;
		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Object> pendingDestroy = new List<Object>();
		static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
		static bool loading;
		static int pendingScene = -1;

		/// <summary>Bumped by Reset, so work begun before it (such as a web request) is dropped.</summary>
		public static int Generation { get; private set; }
		public static bool QuitRequested { get; internal set; }
		public static int LoadedScene { get; private set; } = -1;
		public static IEnumerable<GameObject> Objects { get { return objects.ToArray(); } }

		public static void RegisterScene(int index, Action build) { scenes[index] = build; }

		/// <summary>Loads a scene now: the old scene's objects go, the builder makes the new ones, then they wake up.</summary>
		public static void LoadScene(int index)
		{
			foreach (GameObject go in objects.Where(o => o.transform.parent == null && !o.keepOnLoad).ToArray())
				Destroy(go, true);
			int first = behaviours.Count;
			loading = true;
			try { scenes[index](); }
			finally { loading = false; }
			LoadedScene = index;
			foreach (MonoBehaviour mb in behaviours.Skip(first).ToArray())
				if (!mb.destroyed && mb.gameObject.activeInHierarchy) Activate(mb);
		}

		internal static void RequestScene(int index) { pendingScene = index; }

		/// <summary>Destroys every object and forgets all state, as a fresh start of the player.</summary>
		public static void Reset()
		{
			Shutdown();
			Generation++;
			coroutines.Clear();
			pendingDestroy.Clear();
			pendingScene = -1;
			LoadedScene = -1;
			QuitRequested = false;
			Time.Reset();
			GUI.events.Clear();
		}

		/// <summary>Ends the player: every object is destroyed, so OnDisable and OnDestroy run.</summary>
		public static void Shutdown()
		{
			foreach (GameObject go in objects.Where(o => o.transform.parent == null).ToArray())
				Destroy(go, true);
			objects.Clear();
			behaviours.Clear();
		}

		/// <summary>Runs one frame: Start, Update, coroutines, LateUpdate, OnGUI, then deferred destruction and scene loads.</summary>
		public static void Step()
		{
			Time.Advance(FrameTime);
			foreach (MonoBehaviour mb in Live())
				if (mb.awoken && !mb.started && mb.isActiveAndEnabled)
				{
					mb.started = true;
					if (Send(mb, "Start") is IEnumerator routine) StartCoroutine(mb, routine);
				}
			// Step sends no FixedUpdate, which Unity's player loop also calls on each physics
			// step.
			foreach (MonoBehaviour mb in Live()) if (mb.started && mb.isActiveAndEnabled) Send(mb, "Update");
			foreach (Coroutine c in coroutines.ToArray()) Tick(c);
			coroutines.RemoveAll(c => c.done);
			foreach (MonoBehaviour mb in Live()) if (mb.started && mb.isActiveAndEnabled) Send(mb, "LateUpdate");
			// Only a Repaint event and the queued ones reach OnGUI; Unity also sends a Layout
			// event ahead of each.
			var guiEvents = new List<Event> { new Event { type = EventType.Repaint } };
			guiEvents.AddRange(GUI.events);
			GUI.events.Clear();
			foreach (Event e in guiEvents)
			{
				Event.current = e;
				foreach (MonoBehaviour mb in Live()) if (mb.started && mb.isActiveAndEnabled) Send(mb, "OnGUI");
			}
			foreach (Object o in pendingDestroy.ToArray()) Destroy(o, true);
			pendingDestroy.Clear();
			if (pendingScene >= 0)
			{
				int scene = pendingScene;
				pendingScene = -1;
				LoadScene(scene);
			}
		}

		static IEnumerable<MonoBehaviour> Live() { return behaviours.ToArray().Where(b => !b.destroyed); }

		internal static void Register(MonoBehaviour mb)
		{
			behaviours.Add(mb);
			if (!loading && mb.gameObject.activeInHierarchy) Activate(mb);
		}

		static void Activate(MonoBehaviour mb)
		{
			if (!mb.awoken)
			{
				mb.awoken = true;
				Send(mb, "Awake");
			}
			if (mb.enabled && !mb.onEnableCalled && !mb.destroyed && mb.gameObject.activeInHierarchy)
			{
				mb.onEnableCalled = true;
				Send(mb, "OnEnable");
			}
		}

		static void Deactivate(MonoBehaviour mb, bool stopCoroutines)
		{
			if (mb.onEnableCalled)
			{
				mb.onEnableCalled = false;
				Send(mb, "OnDisable");
			}
			if (stopCoroutines) StopCoroutines(mb);
		}

		internal static void ActiveChanged(GameObject go)
		{
			if (loading) return;
			foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true))
				if (mb.gameObject.activeInHierarchy) Activate(mb);
				else Deactivate(mb, true);
		}

		internal static void EnabledChanged(MonoBehaviour mb)
		{
			if (loading || !mb.awoken || !mb.gameObject.activeInHierarchy) return;
			if (mb.enabled) Activate(mb);
			else Deactivate(mb, false);
		}

		internal static void Destroy(Object o, bool immediate)
		{
			if (o == null) return;
			if (!immediate)
			{
				pendingDestroy.Add(o);
				return;
			}
			if (o is GameObject go)
			{
				foreach (Transform child in go.transform.children.ToArray()) Destroy(child.gameObject, true);
				foreach (Component c in go.components.ToArray()) if (!(c is Transform)) Destroy(c, true);
				go.transform.parent?.children.Remove(go.transform);
				go.transform.destroyed = true;
				objects.Remove(go);
			}
			else if (o is Component c)
			{
				// Destroying a Transform takes its whole object here; Unity refuses, logs an error
				// and leaves the object in place.
				if (c is Transform) { Destroy(c.gameObject, true); return; }
				if (c is MonoBehaviour mb)
				{
					Deactivate(mb, true);
					if (mb.awoken) Send(mb, "OnDestroy");
					behaviours.Remove(mb);
				}
				c.gameObject.components.Remove(c);
			}
			o.destroyed = true;
		}

		/// <summary>Calls a message on its most derived declaration; an exception is logged and the frame goes on.</summary>
		static object Send(MonoBehaviour mb, string message)
		{
			if (!mb.messages.TryGetValue(message, out MethodInfo method))
			{
				for (Type t = mb.GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
					method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				mb.messages[message] = method;
			}
			if (method == null) return null;
			try { return method.Invoke(mb, null); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			return null;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var c = new Coroutine { owner = owner };
			c.stack.Push(routine);
			Resume(c);
			if (!c.done) coroutines.Add(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in coroutines) if (c.owner == (object)owner) c.Stop();
		}

		static void Tick(Coroutine c)
		{
			if (c.done) return;
			if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.Stop(); return; }
			if (c.yieldFrame >= Time.frameCount) return;
			if (c.waitFor != null && !c.waitFor.done) return;
			if (c.resumeAt >= 0 && Time.time < c.resumeAt) return;
			Resume(c);
		}

		static void Resume(Coroutine c)
		{
			c.waitFor = null;
			c.resumeAt = -1;
			while (!c.done && c.stack.Count > 0)
			{
				IEnumerator top = c.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); c.Stop(); return; }
				if (c.done) return;
				if (!moved)
				{
					c.stack.Pop();
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator nested) { c.stack.Push(nested); continue; }
				if (current is Coroutine other)
				{
					if (other.done) continue;
					c.waitFor = other;
				}
				else if (current is WaitForSeconds wait) c.resumeAt = Time.time + wait.seconds;
				c.yieldFrame = Time.frameCount;
				return;
			}
			c.done = true;
		}
	}
}

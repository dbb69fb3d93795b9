// Stand-in for the Unity engine (UnityEngine): the host program - scene registry, object lifecycle, frame loop, typed commands.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineHost
	{
		// Set by the NGUI stand-in (when the assembly loads) and by the game's start.
		public static Func<string, bool> TapHandler;
		public static Func<string, bool> TypeHandler;
		public static Action<StringBuilder> ShowHandler;
		public static Func<string> ShowHeader;

		public static bool Quit { get; set; }

		// What the device reports to the game. This machine: no network, and the data path is the Assets folder. Only a
		// host's own call (a test start standing in for a device with the installed game) sets other values.
		public static NetworkReachability DeviceReachability = NetworkReachability.NotReachable;
		public static string DeviceDataPath;
		static int s_errorCount;
		public static int ErrorCount => s_errorCount;
		internal static void CountError() => Interlocked.Increment(ref s_errorCount);

		// ---- the scene: live objects and components in creation order
		static readonly List<GameObject> s_objects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		internal static readonly List<Collider2D> s_colliders2D = new List<Collider2D>();
		internal static readonly List<Collider> s_colliders = new List<Collider>();
		internal static readonly List<Camera> s_cameras = new List<Camera>();
		static readonly List<Object> s_destroyQueue = new List<Object>();

		internal static void RegisterObject(GameObject go) => s_objects.Add(go);
		internal static void RegisterComponent(Component c)
		{
			switch (c)
			{
				case MonoBehaviour mb: s_behaviours.Add(mb); break;
				case Collider2D c2: s_colliders2D.Add(c2); break;
				case Collider c3: s_colliders.Add(c3); break;
				case Camera cam: s_cameras.Add(cam); break;
			}
		}
		internal static IEnumerable<GameObject> LiveObjects() { foreach (GameObject go in s_objects.ToArray()) if (!go.m_destroyed) yield return go; }
		internal static IEnumerable<Object> FindLive(Type type)
		{
			foreach (GameObject go in LiveObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) yield return go;
				foreach (Component c in go.m_components.ToArray()) if (type.IsInstanceOfType(c)) yield return c;
			}
		}

		// A template (view) or a clone being built becomes part of the scene; then Awake/OnEnable run.
		internal static void MakeLive(GameObject root)
		{
			List<GameObject> nodes = Subtree(root);
			foreach (GameObject go in nodes)
			{
				go.m_template = false;
				s_objects.Add(go);
				foreach (Component c in go.m_components) RegisterComponent(c);
			}
			Refresh(root);
		}

		static List<GameObject> Subtree(GameObject root)
		{
			List<GameObject> l = new List<GameObject>();
			Stack<Transform> st = new Stack<Transform>();
			st.Push(root.m_transform);
			while (st.Count > 0)
			{
				Transform t = st.Pop();
				l.Add(t.m_gameObject);
				for (int i = t.m_children.Count - 1; i >= 0; i--) st.Push(t.m_children[i]);
			}
			return l;
		}

		// ---- lifecycle: Awake/OnEnable/OnDisable follow the active state (parents first)
		internal static void Refresh(GameObject root)
		{
			foreach (GameObject go in Subtree(root))
				foreach (Component c in go.m_components.ToArray())
					if (c is MonoBehaviour mb) Refresh(mb);
		}

		internal static void Refresh(MonoBehaviour mb)
		{
			GameObject go = mb.m_gameObject;
			if (mb.m_destroyed || go == null || go.m_template) return;
			bool active = go.activeInHierarchy && !go.m_dying;
			if (active && !mb.m_awoken)
			{
				mb.m_awoken = true;
				Call(mb, Callbacks.Of(mb).Awake);
				if (mb.m_destroyed) return;
				active = go.activeInHierarchy && !go.m_dying;
			}
			bool want = active && mb.m_Enabled;
			if (want && !mb.m_onEnabled) { mb.m_onEnabled = true; Call(mb, Callbacks.Of(mb).OnEnable); }
			else if (!want && mb.m_onEnabled) { mb.m_onEnabled = false; Call(mb, Callbacks.Of(mb).OnDisable); }
		}

		internal static object Call(MonoBehaviour mb, MethodInfo m, params object[] args)
		{
			if (m == null) return null;
			try { return m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args.Length == 0 ? null : args, null); }
			catch (Exception e) { Debug.LogException(e); return null; }
		}

		// Message methods found by reflection (any visibility, declared in the class or a base), cached per type.
		internal sealed class Callbacks
		{
			static readonly Dictionary<Type, Callbacks> s_cache = new Dictionary<Type, Callbacks>();
			/// <summary>
			/// Only these messages are looked up, so FixedUpdate, collision and trigger messages
			/// never run here, though Unity calls them.
			/// </summary>
			public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy, OnApplicationQuit;
			internal static Callbacks Of(MonoBehaviour mb)
			{
				Type t = mb.GetType();
				if (s_cache.TryGetValue(t, out Callbacks cb)) return cb;
				cb = new Callbacks();
				foreach (FieldInfo f in typeof(Callbacks).GetFields()) f.SetValue(cb, Find(t, f.Name));
				return s_cache[t] = cb;
			}
			static MethodInfo Find(Type type, string name)
			{
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.Name == name && m.GetParameters().Length == 0 && !m.IsAbstract && !m.ContainsGenericParameters) return m;
				return null;
			}
		}

		// ---- destruction (end of frame, or now)
		internal static void QueueDestroy(Object o)
		{
			if (o != null && !s_destroyQueue.Contains(o)) s_destroyQueue.Add(o);
		}

		internal static void DestroyNow(Object o)
		{
			if (o == null) return;
			if (o is GameObject go)
			{
				if (go.m_dying) return;
				if (go.m_template) { Debug.LogError("Destroying assets is not permitted to avoid data loss."); return; }
				List<GameObject> nodes = Subtree(go);
				foreach (GameObject n in nodes) n.m_dying = true;
				foreach (GameObject n in nodes)
					foreach (Component c in n.m_components.ToArray())
						if (c is MonoBehaviour mb && mb.m_onEnabled) { mb.m_onEnabled = false; Call(mb, Callbacks.Of(mb).OnDisable); }
				foreach (GameObject n in nodes)
					foreach (Component c in n.m_components.ToArray())
						if (c is MonoBehaviour mb && mb.m_awoken) Call(mb, Callbacks.Of(mb).OnDestroy);
				Transform t = go.m_transform;
				t.m_parent?.m_children.Remove(t);
				t.m_parent = null;
				foreach (GameObject n in nodes)
				{
					foreach (Component c in n.m_components) c.m_destroyed = true;
					n.m_destroyed = true;
				}
			}
			else if (o is Component c)
			{
				if (c is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
				if (c is MonoBehaviour mb && !c.m_gameObject.m_template)
				{
					if (mb.m_onEnabled) { mb.m_onEnabled = false; Call(mb, Callbacks.Of(mb).OnDisable); }
					if (mb.m_awoken && !mb.m_destroyed) Call(mb, Callbacks.Of(mb).OnDestroy);
				}
				c.m_gameObject.m_components.Remove(c);
				c.m_destroyed = true;
			}
			else o.m_destroyed = true;
		}

		static void ProcessDestroys()
		{
			while (s_destroyQueue.Count > 0)
			{
				Object[] batch = s_destroyQueue.ToArray();
				s_destroyQueue.Clear();
				foreach (Object o in batch) DestroyNow(o);
			}
			s_objects.RemoveAll(o => o.m_destroyed);
			s_behaviours.RemoveAll(o => o.m_destroyed);
			s_colliders2D.RemoveAll(o => o.m_destroyed);
			s_colliders.RemoveAll(o => o.m_destroyed);
			s_cameras.RemoveAll(o => o.m_destroyed);
		}

		// ---- scenes
		static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
		static readonly List<KeyValuePair<string, KeyValuePair<LoadSceneMode, AsyncOperation>>> s_pendingLoads = new List<KeyValuePair<string, KeyValuePair<LoadSceneMode, AsyncOperation>>>();
		internal static string s_activeScene;

		public static void RegisterScene(string name, Action build) => s_scenes[name] = build;
		/// <summary>
		/// Builds the scene and destroys the old root objects at the call itself; Unity's non-async
		/// scene loading takes effect in the next frame.
		/// </summary>
		public static void LoadScene(string name) => LoadSceneNow(name, LoadSceneMode.Single);

		internal static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode)
		{
			if (!s_scenes.ContainsKey(name))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return null;
			}
			AsyncOperation op = new AsyncOperation();
			s_pendingLoads.Add(new KeyValuePair<string, KeyValuePair<LoadSceneMode, AsyncOperation>>(name, new KeyValuePair<LoadSceneMode, AsyncOperation>(mode, op)));
			return op;
		}

		internal static void LoadSceneNow(string name, LoadSceneMode mode)
		{
			if (!s_scenes.TryGetValue(name, out Action build))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return;
			}
			if (mode == LoadSceneMode.Single)
			{
				foreach (GameObject go in LiveObjects())
					if ((object)go.m_transform.m_parent == null && !go.m_dontDestroyOnLoad) DestroyNow(go);
				s_activeScene = name;
			}
			else if (s_activeScene == null) s_activeScene = name;
			try { build(); }
			catch (Exception e) { Debug.LogException(e); }
		}

		// ---- the frame
		static readonly Stopwatch s_clock = Stopwatch.StartNew();
		static double s_lastFrame = -1;
		static bool s_inFrame;
		internal static double RealTime => s_clock.Elapsed.TotalSeconds;

		public static void Step()
		{
			if (s_inFrame) return;
			s_inFrame = true;
			try
			{
				double now = RealTime;
				double dt = s_lastFrame < 0 ? 1.0 / 60.0 : now - s_lastFrame;
				s_lastFrame = now;
				Time.Advance(dt);
				Input.BeginFrame();
				if (s_pendingLoads.Count > 0)
				{
					var loads = s_pendingLoads.ToArray();
					s_pendingLoads.Clear();
					foreach (var l in loads) { LoadSceneNow(l.Key, l.Value.Key); l.Value.Value.Complete(); }
				}
				RunStarts();
				CallAll(c => c.Update);
				Coroutine.Tick();
				Invoker.Tick();
				CallAll(c => c.LateUpdate);
				GUI.BeginFrame();
				// OnGUI runs once a frame here; Unity calls it once per GUI event, at least for
				// layout and repaint, so several times a frame.
				CallAll(c => c.OnGUI);
				GUI.EndFrame();
				ProcessDestroys();
			}
			finally { s_inFrame = false; }
		}

		static void RunStarts()
		{
			bool any = true;
			while (any)
			{
				any = false;
				foreach (MonoBehaviour mb in s_behaviours.ToArray())
				{
					if (mb.m_started || !mb.m_onEnabled || mb.m_destroyed) continue;
					mb.m_started = true; any = true;
					if (Call(mb, Callbacks.Of(mb).Start) is IEnumerator e && !mb.m_destroyed && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
				}
			}
		}

		static void CallAll(Func<Callbacks, MethodInfo> pick)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
			{
				MethodInfo m = pick(Callbacks.Of(mb));
				if (m != null && mb.m_started && mb.m_onEnabled && !mb.m_destroyed) Call(mb, m);
			}
		}

		static void ApplicationQuit()
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray()) if (!mb.m_destroyed && mb.m_awoken) Call(mb, Callbacks.Of(mb).OnApplicationQuit);
		}

		// Drops every object, scene, time and input state (the hooks stay).
		public static void Reset()
		{
			foreach (GameObject go in s_objects) { go.m_destroyed = true; foreach (Component c in go.m_components) c.m_destroyed = true; }
			s_objects.Clear(); s_behaviours.Clear(); s_colliders2D.Clear(); s_colliders.Clear(); s_cameras.Clear();
			s_destroyQueue.Clear(); s_scenes.Clear(); s_pendingLoads.Clear(); s_activeScene = null;
			Coroutine.Reset(); Invoker.Reset();
			Time.Reset(); Screen.Reset(); Input.Reset(); GUI.Reset(); Resources.Reset(); PlayerPrefs.Reset(); Application.Reset(); Random.Reset();
			s_lastFrame = -1; s_errorCount = 0; Quit = false;
			s_waitUntil = 0; s_nextCommandFrame = 0;
		}

		// ---- the host's device: typed commands between frames, frames paced at 60 a second
		static double s_waitUntil;
		static int s_nextCommandFrame;

		public static void Run(TextReader commands)
		{
			ConcurrentQueue<string> queue = new ConcurrentQueue<string>();
			int ended = 0;
			Thread reader = new Thread(() =>
			{
				try { string line; while ((line = commands.ReadLine()) != null) queue.Enqueue(line); }
				catch (Exception) { }
				Volatile.Write(ref ended, 1);
			}) { IsBackground = true };
			reader.Start();
			double next = RealTime;
			while (!Quit)
			{
				if (Time.frameCount >= s_nextCommandFrame && RealTime >= s_waitUntil && !Input.Busy)
				{
					if (queue.TryDequeue(out string line))
					{
						try { Command(line); }
						catch (Exception e) { Debug.LogException(e); }
					}
					else if (Volatile.Read(ref ended) == 1 && queue.IsEmpty) break;
				}
				if (Quit) break;
				double wait = next - RealTime;
				if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
				next = Math.Max(next + 1.0 / 60.0, RealTime - 0.1);
				Step();
			}
			// Only OnApplicationQuit runs at the end; Unity also runs OnDisable and OnDestroy on
			// live behaviours when the player quits.
			ApplicationQuit();
		}

		// Runs one typed command (see DESIGN.md "The host's device").
		static void Command(string line)
		{
			string[] w = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0 || w[0].StartsWith("#")) return;
			s_nextCommandFrame = Time.frameCount + 1;
			string arg = line.Trim().Substring(w[0].Length).Trim();
			switch (w[0])
			{
				case "quit": Quit = true; return;
				case "wait":
					if (float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float s)) s_waitUntil = RealTime + s;
					else Console.Out.WriteLine("error: wait needs seconds");
					return;
				case "key":
					if (Enum.TryParse(arg, true, out KeyCode k)) Input.QueueKey(k);
					else Console.Out.WriteLine("error: unknown key " + arg);
					return;
				case "drag":
					float[] v = new float[4];
					if (w.Length == 5 && Array.TrueForAll(new[] { 1, 2, 3, 4 }, i => float.TryParse(w[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i - 1])))
						Input.QueueDrag(new Vector2(v[0], v[1]), new Vector2(v[2], v[3]));
					else Console.Out.WriteLine("error: drag needs X1 Y1 X2 Y2");
					return;
				case "tap":
					if (GUI.QueueTap(arg)) return;
					if (TapHandler == null || !TapHandler(arg)) Console.Out.WriteLine("error: no active button " + arg);
					return;
				case "type":
					if (TypeHandler == null || !TypeHandler(arg)) Console.Out.WriteLine("error: no selected input");
					return;
				case "show":
					StringBuilder sb = new StringBuilder();
					string header = ShowHeader?.Invoke();
					if (!string.IsNullOrEmpty(header)) sb.Append(header.TrimEnd('\n')).Append('\n');
					ShowHandler?.Invoke(sb);
					GUI.Show(sb);
					Console.Out.Write(sb.ToString());
					Console.Out.Flush();
					return;
				default: Console.Out.WriteLine("error: unknown command " + w[0]); return;
			}
		}
	}
}

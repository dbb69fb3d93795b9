// Stand-in for the Unity engine (UnityEngine): coroutines, yield instructions, async operations, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	// Unity drives these as nested enumerators: waiting while keepWaiting is true.
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public void Reset() { }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal int m_doneFrame = int.MaxValue;   // the frame from which it is done
		internal void Complete() { m_doneFrame = Math.Min(m_doneFrame, Time.frameCount); }
		public bool isDone => Time.frameCount >= m_doneFrame;
		/// <summary>
		/// Only 0 or 1 here; Unity reports partial progress while loading.
		/// </summary>
		public float progress => isDone ? 1f : 0f;
		public int priority { get; set; }
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object m_asset;
		/// <summary>
		/// Null until done here; in Unity, reading asset before the load ends stalls until it
		/// finishes.
		/// </summary>
		public Object asset => isDone ? m_asset : null;
	}

	public sealed class Coroutine : YieldInstruction
	{
		static readonly List<Coroutine> s_all = new List<Coroutine>();
		readonly MonoBehaviour m_owner;
		readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		object m_wait;
		float m_until;
		int m_frame;
		internal bool m_done;

		Coroutine(MonoBehaviour owner, IEnumerator routine) { m_owner = owner; m_stack.Push(routine); }

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine(owner, routine);
			s_all.Add(c);
			c.Advance();
			return c;
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine c in s_all) if (ReferenceEquals(c.m_owner, owner)) c.m_done = true;
		}

		internal static void Reset() { foreach (Coroutine c in s_all) c.m_done = true; s_all.Clear(); }

		// Resumes the coroutines whose wait is over (after Update, as in Unity).
		internal static void Tick()
		{
			foreach (Coroutine c in s_all.ToArray())
			{
				if (c.m_done) continue;
				if (c.m_owner.m_destroyed || !c.m_owner.gameObject.activeInHierarchy) { c.m_done = true; continue; }
				if (c.Ready()) c.Advance();
			}
			s_all.RemoveAll(c => c.m_done);
		}

		bool Ready()
		{
			if (Time.frameCount <= m_frame) return false;
			if (m_wait is WaitForSeconds) return Time.time >= m_until;
			if (m_wait is Coroutine co) return co.m_done;
			if (m_wait is AsyncOperation op) return op.isDone;
			return true;
		}

		void Advance()
		{
			while (!m_done)
			{
				IEnumerator top = m_stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); m_done = true; return; }
				if (!moved)
				{
					m_stack.Pop();
					if (m_stack.Count == 0) m_done = true;
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested) { m_stack.Push(nested); continue; }
				m_wait = y;
				m_frame = Time.frameCount;
				if (y is WaitForSeconds w) m_until = Time.time + w.m_seconds;
				return;
			}
		}
	}

	internal static class Invoker
	{
		sealed class Entry { public MonoBehaviour target; public string method; public float time, repeat; }
		static readonly List<Entry> s_entries = new List<Entry>();

		internal static void Add(MonoBehaviour t, string method, float time, float repeat) =>
			s_entries.Add(new Entry { target = t, method = method, time = Time.time + time, repeat = repeat });
		internal static void Cancel(MonoBehaviour t, string method) => s_entries.RemoveAll(e => ReferenceEquals(e.target, t) && (method == null || e.method == method));
		internal static bool IsInvoking(MonoBehaviour t, string method) => s_entries.Exists(e => ReferenceEquals(e.target, t) && e.method == method);
		internal static void Reset() => s_entries.Clear();

		internal static void Tick()
		{
			foreach (Entry e in s_entries.ToArray())
			{
				if (e.target.m_destroyed) { s_entries.Remove(e); continue; }
				if (Time.time < e.time || !s_entries.Contains(e)) continue;
				if (e.repeat > 0f) e.time += e.repeat; else s_entries.Remove(e);
				MethodInfo m = null;
				for (Type t = e.target.GetType(); t != null && m == null; t = t.BaseType)
					m = t.GetMethod(e.method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m == null) { Debug.LogError("Trying to Invoke method: " + e.target.GetType().Name + "." + e.method + " couldn't be called."); continue; }
				EngineHost.Call(e.target, m);
			}
		}
	}
}

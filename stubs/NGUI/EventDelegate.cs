// Stand-in for NGUI: EventDelegate, a callback kept in the onClick/onChange/onSubmit/onFinished lists.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// A delegate on a behaviour's method is kept as target and method name too (serialized), so a copy
/// made by Instantiate calls the method on the copied target; other delegates do not survive a copy.
/// </summary>
[System.Serializable]
public class EventDelegate
{
	public delegate void Callback();

	public bool oneShot = false;

	[SerializeField] private MonoBehaviour m_target;
	[SerializeField] private string m_methodName;
	[System.NonSerialized] private Callback m_callback;

	public EventDelegate() { }

	public EventDelegate(Callback call)
	{
		m_callback = call;
		m_target = (call != null) ? call.Target as MonoBehaviour : null;
		m_methodName = (m_target != null) ? call.Method.Name : null;
	}

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		m_target = target;
		m_methodName = methodName;
	}

	private Callback callback
	{
		get
		{
			if (m_callback == null && m_target != null && !string.IsNullOrEmpty(m_methodName))
			{
				// The method is looked up by name on the target's class and its bases, any visibility.
				for (System.Type t = m_target.GetType(); t != null && m_callback == null; t = t.BaseType)
				{
					MethodInfo mi = t.GetMethod(m_methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
					if (mi != null && mi.ReturnType == typeof(void))
					{
						m_callback = (Callback)System.Delegate.CreateDelegate(typeof(Callback), m_target, mi);
					}
				}
			}
			return m_callback;
		}
	}

	/// <summary>Runs the callback; one on a destroyed behaviour is not run.</summary>
	public bool Execute()
	{
		Callback call = callback;
		if (call == null || ((object)m_target != null && m_target == null))
		{
			return false;
		}
		call();
		return true;
	}

	public override bool Equals(object obj)
	{
		if (ReferenceEquals(this, obj))
		{
			return true;
		}
		EventDelegate other = obj as EventDelegate;
		if (other != null)
		{
			if (m_callback != null && other.m_callback != null)
			{
				return m_callback.Equals(other.m_callback);
			}
			return m_target != null && m_target == other.m_target && m_methodName == other.m_methodName;
		}
		Callback otherCall = obj as Callback;
		return otherCall != null && callback != null && callback.Equals(otherCall);
	}

	public override int GetHashCode()
	{
		return (m_methodName != null) ? m_methodName.GetHashCode() : 0;
	}

	/// <summary>Runs every delegate of the list in order; one-shot delegates are removed after running.</summary>
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
		{
			return;
		}
		// A copy, so a callback may add to or remove from the list it is run from.
		foreach (EventDelegate del in list.ToArray())
		{
			if (del == null)
			{
				continue;
			}
			try
			{
				del.Execute();
			}
			finally
			{
				if (del.oneShot)
				{
					list.Remove(del);
				}
			}
		}
	}

	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		if (list == null)
		{
			return null;
		}
		EventDelegate del = new EventDelegate(callback);
		list.Clear();
		list.Add(del);
		return del;
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		if (list == null)
		{
			return null;
		}
		foreach (EventDelegate existing in list)
		{
			if (existing != null && existing.Equals(callback))
			{
				return existing;
			}
		}
		EventDelegate del = new EventDelegate(callback);
		list.Add(del);
		return del;
	}

	public static void Add(List<EventDelegate> list, EventDelegate ev)
	{
		if (list != null && ev != null && !list.Contains(ev))
		{
			list.Add(ev);
		}
	}

	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		if (list != null)
		{
			for (int i = 0; i < list.Count; ++i)
			{
				if (list[i] != null && list[i].Equals(callback))
				{
					list.RemoveAt(i);
					return true;
				}
			}
		}
		return false;
	}
}

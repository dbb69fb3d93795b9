// Stand-in for the Unity engine (UnityEngine): GameObject (components, active state, Find).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal readonly Transform m_transform;
		internal bool m_activeSelf = true;
		internal bool m_template;           // a view (prefab) template or a clone being built: inert, not in the scene
		internal bool m_dontDestroyOnLoad;
		internal bool m_dying;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		internal GameObject(string name, bool template)
		{
			this.name = name;
			m_template = template;
			m_transform = new Transform();
			AttachComponent(m_transform);
			if (!template) EngineHost.RegisterObject(this);
		}

		public GameObject gameObject => this;
		public Transform transform => m_transform;
		public int layer { get; set; }
		/// <summary>
		/// Any string is accepted as a tag here; Unity raises an error when a tag not defined in
		/// its tag manager is set.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public bool isStatic { get; set; }

		public bool activeSelf => m_activeSelf;
		public bool activeInHierarchy => !m_template && !m_destroyed && ActiveChain;
		// Active itself and all its parents (for a template: within the view).
		internal bool ActiveChain
		{
			get { for (Transform t = m_transform; t != null; t = t.m_parent) if (!t.m_gameObject.m_activeSelf) return false; return true; }
		}
		public void SetActive(bool value)
		{
			if (m_activeSelf == value) return;
			m_activeSelf = value;
			if (!m_template) EngineHost.Refresh(this);
		}

		internal void AttachComponent(Component c) { c.m_gameObject = this; m_components.Add(c); }

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type req in new[] { r.m_Type0, r.m_Type1 })
					if (req != null && !req.IsAbstract && GetComponent(req) == null) AddComponent(req);
			Component c = (Component)Cloner.Create(type);
			AttachComponent(c);
			if (!m_template) { EngineHost.RegisterComponent(c); if (c is MonoBehaviour mb) EngineHost.Refresh(mb); }
			return c;
		}

		public T GetComponent<T>() { foreach (Component c in m_components) if (c is T t) return t; return default; }
		public Component GetComponent(Type type) { foreach (Component c in m_components) if (type.IsInstanceOfType(c)) return c; return null; }
		public T[] GetComponents<T>() { List<T> l = new List<T>(); foreach (Component c in m_components) if (c is T t) l.Add(t); return l.ToArray(); }
		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			if (!includeInactive && !ActiveChain) return default;
			T t = GetComponent<T>();
			if (t != null) return t;
			foreach (Transform c in m_transform.m_children)
			{
				t = c.m_gameObject.GetComponentInChildren<T>(includeInactive);
				if (t != null) return t;
			}
			return default;
		}
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) { List<T> l = new List<T>(); Collect(l, includeInactive); return l.ToArray(); }
		void Collect<T>(List<T> l, bool includeInactive)
		{
			if (!includeInactive && !ActiveChain) return;
			foreach (Component c in m_components) if (c is T t) l.Add(t);
			foreach (Transform c in m_transform.m_children) c.m_gameObject.Collect(l, includeInactive);
		}
		public T GetComponentInParent<T>()
		{
			for (Transform t = m_transform; t != null; t = t.m_parent)
			{
				if (!t.m_gameObject.ActiveChain) continue;
				T c = t.m_gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default;
		}

		// Finds an active object by name, or by a path ("A/B", "/Root/B" from a root).
		public static GameObject Find(string name)
		{
			bool fromRoot = name.StartsWith("/");
			string[] parts = name.TrimStart('/').Split('/');
			foreach (GameObject go in EngineHost.LiveObjects())
			{
				if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
				Transform t = go.m_transform; int i = parts.Length - 1;
				while (i > 0 && t.m_parent != null && t.m_parent.name == parts[i - 1]) { t = t.m_parent; i--; }
				if (i == 0 && (!fromRoot || t.m_parent == null)) return go;
			}
			return null;
		}
	}
}

// Stand-in for the Unity engine (UnityEngine): Object (null semantics, Instantiate with serialized-field cloning, Destroy, Find).
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextId;
		internal bool m_destroyed;
		internal int m_id = ++s_nextId;
		string m_name = "";

		public string name { get { return GetName(); } set { SetName(value); } }
		internal virtual string GetName() => m_name;
		internal virtual void SetName(string value) { m_name = value; }
		public int GetInstanceID() => m_id;
		public override string ToString() => name + " (" + GetType().FullName + ")";
		public override bool Equals(object o) => o is Object u ? this == u : o == null && m_destroyed;
		public override int GetHashCode() => m_id;

		// A destroyed object compares equal to null, as in Unity.
		static bool IsNull(Object o) => (object)o == null || o.m_destroyed;
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);

		public static Object Instantiate(Object original) => Cloner.Instantiate(original);
		public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original);

		public static void Destroy(Object obj) => EngineHost.QueueDestroy(obj);
		public static void DestroyImmediate(Object obj) => EngineHost.DestroyNow(obj);
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null) return;
			if (go.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
			go.m_dontDestroyOnLoad = true;
		}

		public static T FindObjectOfType<T>() where T : Object { foreach (Object o in EngineHost.FindLive(typeof(T))) return (T)o; return null; }
		public static T[] FindObjectsOfType<T>() where T : Object { List<T> l = new List<T>(); foreach (Object o in EngineHost.FindLive(typeof(T))) l.Add((T)o); return l.ToArray(); }

		/// <summary>
		/// Only the object's fields are copied, by reference, so an array or other reference field
		/// stays shared with the original. Unity's Instantiate of such an asset gives the copy its
		/// own serialized data.
		/// </summary>
		internal Object CloneAsset() { Object o = (Object)MemberwiseClone(); o.m_destroyed = false; o.m_id = ++s_nextId; o.m_name = m_name + "(Clone)"; return o; }
	}

	// Instantiate: copies a whole hierarchy and its serialized fields, remapping references inside it.
	internal static class Cloner
	{
		static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

		internal static Object Instantiate(Object original)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null) return original.CloneAsset();
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			List<KeyValuePair<Component, Component>> comps = new List<KeyValuePair<Component, Component>>();
			GameObject root = CloneTree(srcGo, map, comps);
			foreach (KeyValuePair<Component, Component> p in comps) CopyFields(p.Key, p.Value, map, 0);
			root.name = srcGo.name + "(Clone)";
			// The clone is a root where the original is in the world.
			root.transform.m_localPosition = srcGo.transform.position;
			root.transform.m_localRotation = srcGo.transform.rotation;
			EngineHost.MakeLive(root);
			map.TryGetValue(original, out Object result);
			return result;
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> comps)
		{
			GameObject go = new GameObject(src.name, true);
			go.m_activeSelf = src.m_activeSelf; go.layer = src.layer; go.tag = src.tag; go.isStatic = src.isStatic;
			Transform t = go.transform, st = src.transform;
			t.m_localPosition = st.m_localPosition; t.m_localRotation = st.m_localRotation; t.m_localScale = st.m_localScale;
			map[src] = go; map[st] = t;
			foreach (Component c in src.m_components)
			{
				if (c is Transform) continue;
				Component n = (Component)Create(c.GetType());
				go.AttachComponent(n);
				map[c] = n; comps.Add(new KeyValuePair<Component, Component>(c, n));
			}
			foreach (Transform child in st.m_children)
			{
				GameObject cc = CloneTree(child.gameObject, map, comps);
				cc.transform.m_parent = t; t.m_children.Add(cc.transform);
			}
			return go;
		}

		// Serialized fields as Unity picks them: public or [SerializeField], instance, not [NonSerialized], of a serializable type; base classes too.
		internal static FieldInfo[] SerializedFields(Type type)
		{
			lock (s_fields)
			{
				if (s_fields.TryGetValue(type, out FieldInfo[] fs)) return fs;
				List<FieldInfo> l = new List<FieldInfo>();
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializable(f.FieldType, 0))
							l.Add(f);
				return s_fields[type] = l.ToArray();
			}
		}

		static bool IsPlainSerializable(Type t) => (t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsAbstract && !t.IsGenericType
			&& !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly;
		static Type ListElement(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

		internal static bool IsSerializable(Type t, int depth)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsValueType && t.Namespace == "UnityEngine") return true;
			if (depth == 0 && t.IsArray && t.GetArrayRank() == 1) return IsSerializable(t.GetElementType(), 1);
			if (depth == 0 && ListElement(t) != null) return IsSerializable(ListElement(t), 1);
			return IsPlainSerializable(t);
		}

		internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo f in SerializedFields(dst.GetType()))	// by the field's declared type, as Unity does
				f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map, depth));
		}

		// Unity keeps no null string, array, list or serializable object in a serialized field.
		internal static object CopyValue(object v, Type type, Dictionary<Object, Object> map, int depth)
		{
			if (v is Object o) return map != null && map.TryGetValue(o, out Object m) ? m : o;
			if (v == null)
			{
				if (type == typeof(string)) return "";
				if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
				if (ListElement(type) != null || (IsPlainSerializable(type) && !type.IsValueType && depth < 7)) return NewDefault(type, depth);
				return null;
			}
			if (type.IsPrimitive || type.IsEnum || v is string) return v;
			if (v is Array a)
			{
				Type et = type.GetElementType() ?? v.GetType().GetElementType();
				Array r = Array.CreateInstance(et, a.Length);
				for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), et, map, depth + 1), i);
				return r;
			}
			if (ListElement(type) != null)
			{
				Type et = ListElement(type);
				IList r = (IList)Activator.CreateInstance(type);
				foreach (object e in (IList)v) r.Add(CopyValue(e, et, map, depth + 1));
				return r;
			}
			if (IsPlainSerializable(type) && depth < 7)
			{
				object r = type.IsValueType ? v : Create(type);
				CopyFields(v, r, map, depth + 1);
				return r;
			}
			return v;
		}

		internal static object NewDefault(Type type, int depth)
		{
			object r = Create(type);
			if (IsPlainSerializable(type)) Normalize(r, depth + 1);
			return r;
		}

		internal static object Create(Type t)
		{
			try { return Activator.CreateInstance(t, true); }
			catch (MissingMethodException) { return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
		}

		// Replaces nulls in serialized fields the way Unity's serializer does.
		internal static void Normalize(object o, int depth)
		{
			foreach (FieldInfo f in SerializedFields(o.GetType()))
				if (f.GetValue(o) == null && !typeof(Object).IsAssignableFrom(f.FieldType))
					f.SetValue(o, CopyValue(null, f.FieldType, null, depth));
		}
	}
}

// Stand-in for the Unity engine (UnityEngine): reads view (prefab) files into inert GameObject templates.
//
// A view is Assets/Resources/<path>.prefab, an XML GameObject tree:
//   <GameObject name="Root" active="true" layer="5|NGUI" tag="MainCamera">
//     <Transform position="x,y,z" rotation="ex,ey,ez" scale="x,y,z"/>    local position, Euler angles, scale (or localPosition,
//                                                                          localEulerAngles, localScale)
//     <Component type="ClassName" enabled="false">                         global namespace, then UnityEngine, then full name (Outer.Inner)
//       <Field name="m_speed" value="2.5"/>                                number, bool, string, enum ("A|B" for flags), "x,y[,z[,w]]" vectors,
//                                                                          colours "r,g,b[,a]" or "#RRGGBB[AA]", rects "x,y,w,h", layer masks by names
//       <Field name="m_target" ref="Panel/Button"/>                        path from the view's root ("." is the root): the GameObject, its
//                                                                          Transform or its component, by the field's type
//       <Field name="m_prefab" resource="Prefabs/UI/Item"/>                Resources.Load of that path for the field's type
//       <Field name="m_names"><Item value="a"/><Item ref="B"/></Field>     arrays and List<T> (Item takes the same attributes, or nested Fields)
//       <Field name="m_settings"><Field name="speed" value="1"/></Field>   a [Serializable] class or struct, field by field
//     </Component>
//     <GameObject name="Panel"> ... </GameObject>                          children, in order
//   </GameObject>
// A Field names a serialized field (public or [SerializeField], base classes too) or else a settable property.
// Templates get no Awake/OnEnable and are not in the scene; Instantiate makes live copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace UnityEngine
{
	internal static class ViewLoader
	{
		static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();
		static readonly CultureInfo INV = CultureInfo.InvariantCulture;

		internal static GameObject Load(string file, string key, Dictionary<string, Object> cache)
		{
			if (cache.TryGetValue(key, out Object done)) return (GameObject)done;
			XElement xml = XDocument.Load(file).Root;
			List<KeyValuePair<Component, XElement>> pending = new List<KeyValuePair<Component, XElement>>();
			GameObject root = Build(xml, null, pending, file);
			cache[key] = root;
			foreach (KeyValuePair<Component, XElement> p in pending)
			{
				SetFields(p.Key, p.Value, root, file);
				Cloner.Normalize(p.Key, 0);
			}
			return root;
		}

		static GameObject Build(XElement e, Transform parent, List<KeyValuePair<Component, XElement>> pending, string file)
		{
			GameObject go = new GameObject((string)e.Attribute("name") ?? "GameObject", true);
			go.m_activeSelf = (string)e.Attribute("active") != "false";
			string layer = (string)e.Attribute("layer");
			if (layer != null) go.layer = int.TryParse(layer, out int l) ? l : LayerMask.NameToLayer(layer);
			if (e.Attribute("tag") != null) go.tag = (string)e.Attribute("tag");
			if ((object)parent != null) { go.transform.m_parent = parent; parent.m_children.Add(go.transform); }
			foreach (XElement c in e.Elements())
			{
				switch (c.Name.LocalName)
				{
					case "Transform":
						Transform t = go.transform;
						string pos = (string)c.Attribute("position") ?? (string)c.Attribute("localPosition");
						string rot = (string)c.Attribute("rotation") ?? (string)c.Attribute("localEulerAngles");
						string scale = (string)c.Attribute("scale") ?? (string)c.Attribute("localScale");
						if (pos != null) t.m_localPosition = (Vector3)Scalar(pos, typeof(Vector3));
						if (rot != null) t.m_localRotation = Quaternion.Euler((Vector3)Scalar(rot, typeof(Vector3)));
						if (scale != null) t.m_localScale = (Vector3)Scalar(scale, typeof(Vector3));
						break;
					case "Component":
						Type type = FindType((string)c.Attribute("type"));
						if (type == null || !typeof(Component).IsAssignableFrom(type)) { Error(file, "no component type " + (string)c.Attribute("type")); break; }
						// One added before through [RequireComponent] and not yet listed is taken, not doubled.
						Component comp = go.m_components.Find(x => x.GetType() == type && !pending.Exists(p => ReferenceEquals(p.Key, x))) ?? go.AddComponent(type);
						if ((string)c.Attribute("enabled") == "false") SetMember(comp, "enabled", false, file);
						pending.Add(new KeyValuePair<Component, XElement>(comp, c));
						break;
					case "GameObject": Build(c, go.transform, pending, file); break;
					default: Error(file, "unknown element " + c.Name.LocalName); break;
				}
			}
			return go;
		}

		static void SetFields(object target, XElement e, GameObject root, string file)
		{
			foreach (XElement f in e.Elements("Field"))
			{
				string name = (string)f.Attribute("name");
				FieldInfo fi = Array.Find(Cloner.SerializedFields(target.GetType()), x => x.Name == name);
				PropertyInfo pi = fi != null ? null : target.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
				if (fi == null && (pi == null || !pi.CanWrite)) { Error(file, "no serialized field " + target.GetType().Name + "." + name); continue; }
				Type t = fi?.FieldType ?? pi.PropertyType;
				try
				{
					object value = Value(f, t, fi != null ? fi.GetValue(target) : null, root, file);
					if (fi != null) fi.SetValue(target, value); else pi.SetValue(target, value);
				}
				catch (Exception ex) { Error(file, target.GetType().Name + "." + name + ": " + ex.Message); }
			}
		}

		static void SetMember(object target, string name, object value, string file)
		{
			PropertyInfo pi = target.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
			if (pi != null && pi.CanWrite) pi.SetValue(target, value); else Error(file, target.GetType().Name + " has no " + name);
		}

		static object Value(XElement f, Type t, object current, GameObject root, string file)
		{
			if ((string)f.Attribute("null") == "true") return null;
			if (f.Attribute("ref") != null) return Ref(root, (string)f.Attribute("ref"), t, file);
			if (f.Attribute("resource") != null)
			{
				Object o = Resources.Load((string)f.Attribute("resource"), t);
				if (o == null) Error(file, "no resource " + (string)f.Attribute("resource") + " of type " + t.Name);
				return o;
			}
			if (f.Attribute("value") != null) return Scalar((string)f.Attribute("value"), t);
			Type et = t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
			if (et != null)
			{
				IList items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
				foreach (XElement item in f.Elements("Item")) items.Add(Value(item, et, null, root, file));
				if (!t.IsArray) return items;
				Array a = Array.CreateInstance(et, items.Count);
				items.CopyTo(a, 0);
				return a;
			}
			object obj = current ?? Cloner.Create(t);
			SetFields(obj, f, root, file);
			return obj;
		}

		static object Ref(GameObject root, string path, Type t, string file)
		{
			Transform tr = path == "" || path == "." ? root.transform : root.transform.Find(path);
			if ((object)tr == null) { Error(file, "no object " + path); return null; }
			if (t == typeof(GameObject) || t == typeof(Object)) return tr.gameObject;
			Component c = tr.gameObject.GetComponent(t);
			if ((object)c == null) Error(file, path + " has no " + t.Name);
			return c;
		}

		internal static object Scalar(string s, Type t)
		{
			if (t == typeof(string)) return s;
			if (t == typeof(bool)) return s == "true" || s == "1" || s == "True";
			if (t.IsEnum) return Enum.Parse(t, s.Replace('|', ','), true);
			if (t.IsPrimitive) return Convert.ChangeType(s, t, INV);
			if (t == typeof(LayerMask)) return (LayerMask)(int.TryParse(s, out int m) ? m : LayerMask.GetMask(s.Split(',', '|').Select(x => x.Trim()).ToArray()));
			if ((t == typeof(Color) || t == typeof(Color32)) && s.StartsWith("#"))
			{
				uint v = uint.Parse(s.Substring(1), NumberStyles.HexNumber);
				if (s.Length == 7) v = v << 8 | 0xFF;
				Color32 c32 = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
				return t == typeof(Color) ? (object)(Color)c32 : c32;
			}
			float[] n = s.Trim('(', ')').Split(',').Select(x => float.Parse(x.Trim(), INV)).ToArray();
			float N(int i, float d = 0f) => i < n.Length ? n[i] : d;
			if (t == typeof(Vector2)) return new Vector2(N(0), N(1));
			if (t == typeof(Vector3)) return new Vector3(N(0), N(1), N(2));
			if (t == typeof(Vector4)) return new Vector4(N(0), N(1), N(2), N(3));
			if (t == typeof(Quaternion)) return n.Length == 4 ? new Quaternion(n[0], n[1], n[2], n[3]) : Quaternion.Euler(N(0), N(1), N(2));
			if (t == typeof(Color)) return new Color(N(0), N(1), N(2), N(3, 1f));
			if (t == typeof(Color32)) return new Color32((byte)N(0), (byte)N(1), (byte)N(2), (byte)N(3, 255f));
			if (t == typeof(Rect)) return new Rect(N(0), N(1), N(2), N(3));
			throw new FormatException("can't read \"" + s + "\" as " + t.Name);
		}

		// A class by name: global namespace first, then UnityEngine, then a full name (nested classes as Outer.Inner).
		internal static Type FindType(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			lock (s_types)
			{
				if (s_types.TryGetValue(name, out Type t)) return t;
				string stubs = typeof(Object).Assembly.GetName().Name;
				Assembly[] asms = AppDomain.CurrentDomain.GetAssemblies()
					.Where(a => a == typeof(Object).Assembly || a.GetReferencedAssemblies().Any(r => r.Name == stubs)).ToArray();
				List<string> names = new List<string> { name, "UnityEngine." + name };
				for (int i = name.LastIndexOf('.'); i > 0; i = name.LastIndexOf('.', i - 1))
					names.Add(name.Substring(0, i) + "+" + name.Substring(i + 1).Replace('.', '+'));
				foreach (string n in names)
					foreach (Assembly a in asms)
						if ((t = a.GetType(n)) != null) return s_types[name] = t;
				return s_types[name] = null;
			}
		}

		static void Error(string file, string message) => Debug.LogError("view " + file + ": " + message);
	}
}

// Stand-in for the Unity engine (UnityEngine): Resources from Assets/Resources (views, text, art placeholders), WWW for file:// URLs, AssetBundle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly string[] TEXT = { ".xml", ".txt", ".json", ".bytes", ".csv", ".html", ".htm", ".yaml" };
		static readonly string[] IMAGE = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".gif", ".bmp" };
		static Dictionary<string, List<string>> s_index;
		static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
		internal static void Reset() { s_index = null; s_cache.Clear(); }

		// Asset files by lower-case path without extension (Unity's Resources paths are case-insensitive).
		static List<string> Files(string path)
		{
			if (s_index == null)
			{
				s_index = new Dictionary<string, List<string>>();
				string root = Path.Combine(Application.assetsPath, "Resources");
				if (Directory.Exists(root))
					foreach (string f in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories))
					{
						string rel = Path.GetRelativePath(root, f).Replace('\\', '/');
						string key = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length).ToLowerInvariant();
						if (!s_index.TryGetValue(key, out List<string> l)) s_index[key] = l = new List<string>();
						l.Add(f);
					}
			}
			return s_index.TryGetValue(path.Trim('/').ToLowerInvariant(), out List<string> files) ? files : null;
		}
		static string WithExt(List<string> files, params string[] exts) => files.Find(f => Array.IndexOf(exts, Path.GetExtension(f).ToLowerInvariant()) >= 0);

		public static Object Load(string path) => Load(path, typeof(Object));
		internal static Object Load(string path, Type type)
		{
			List<string> files = path == null ? null : Files(path);
			if (files == null) return null;
			string key = path.Trim('/').ToLowerInvariant() + "|" + type.FullName;
			if (s_cache.TryGetValue(key, out Object cached)) return cached;
			Object result = null;
			string view = WithExt(files, ".prefab"), text = WithExt(files, TEXT), image = WithExt(files, IMAGE);
			if (view != null && (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
			{
				GameObject template = ViewLoader.Load(view, path.Trim('/').ToLowerInvariant() + "|" + typeof(GameObject).FullName, s_cache);
				result = type == typeof(Object) || type == typeof(GameObject) ? template : (Object)template.GetComponent(type);
			}
			else if (text != null && (type == typeof(Object) || type == typeof(TextAsset)))
				result = new TextAsset { name = Path.GetFileNameWithoutExtension(text), m_bytes = File.ReadAllBytes(text) };
			else if (type == typeof(Object) && image != null) result = Placeholder(typeof(Texture2D), image);
			else if (type == typeof(Object) && WithExt(files, ".mat") != null) result = Placeholder(typeof(Material), files[0]);
			else if (type == typeof(Object) && WithExt(files, ".ttf", ".otf", ".fontsettings") != null) result = Placeholder(typeof(Font), files[0]);
			else if (type != typeof(Object) && type != typeof(GameObject) && type != typeof(TextAsset) && !typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
				result = Placeholder(type, image ?? files[0]);
			return s_cache[key] = result;
		}

		// A blank stand-in for art: the asset type with its name (and a texture's size, read from its image file).
		static Object Placeholder(Type type, string file)
		{
			Object o;
			if (type == typeof(Texture2D))
			{
				Texture2D t = new Texture2D(8, 8, TextureFormat.ARGB32, false);
				t.LoadImage(File.ReadAllBytes(file));
				o = t;
			}
			else if (type == typeof(Material)) o = new Material((Shader)null);
			else o = (Object)Cloner.Create(type);
			o.name = Path.GetFileNameWithoutExtension(file);
			return o;
		}

		// Done on the next frame.
		public static ResourceRequest LoadAsync(string path)
		{
			ResourceRequest r = new ResourceRequest { m_asset = Load(path) };
			r.m_doneFrame = Time.frameCount + 1;
			return r;
		}

		/// <summary>
		/// Completes at once and frees nothing in this stub, unlike Unity, where the operation runs
		/// over later frames and unloads assets that nothing references.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { AsyncOperation op = new AsyncOperation(); op.Complete(); return op; }
	}

	/// <summary>
	/// Every member is empty in this stub: Contains gives false, LoadAsset gives null,
	/// LoadAllAssets gives an empty array and Unload does nothing, unlike Unity, where a bundle
	/// serves the assets built into it.
	/// </summary>
	public class AssetBundle : Object
	{
		public bool Contains(string name) => false;
		public Object LoadAsset(string name, Type type) => null;
		public Object[] LoadAllAssets() => new Object[0];
		public void Unload(bool unloadAllLoadedObjects) { }
	}

	// file:// URLs are read from disk; any other URL fails as on a machine without network.
	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly byte[] m_bytes;
		readonly string m_error;
		public WWW(string url)
		{
			if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				string path = Uri.UnescapeDataString(url.Substring(7));
				if (File.Exists(path)) m_bytes = File.ReadAllBytes(path);
				else m_error = "Couldn't open file " + path;
			}
			else m_error = "Cannot resolve destination host";
		}
		/// <summary>
		/// Always true, because the constructor reads the file at once; in Unity a request stays
		/// pending until its download ends.
		/// </summary>
		public bool isDone => true;
		public override bool keepWaiting => !isDone;
		public string error => m_error;
		public string text => m_bytes == null ? "" : Encoding.UTF8.GetString(m_bytes).TrimStart('\uFEFF');
		public Texture2D texture { get { Texture2D t = new Texture2D(8, 8, TextureFormat.ARGB32, false); t.LoadImage(m_bytes); return t; } }
		public void LoadImageIntoTexture(Texture2D tex) => tex.LoadImage(m_bytes);
		/// <summary>
		/// Always null in this stub, with an error logged when bytes were read, unlike Unity, which
		/// builds the bundle from the downloaded data.
		/// </summary>
		public AssetBundle assetBundle
		{
			get { if (m_bytes != null) Debug.LogError("The AssetBundle can't be loaded because it was not built with the right version or build target."); return null; }
		}
		/// <summary>
		/// The version is ignored and nothing is cached, unlike Unity, which keeps downloaded
		/// bundles in its cache by version.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);
		public static string EscapeURL(string s) => Uri.EscapeDataString(s).Replace("%20", "+");
		public void Dispose() { }
	}
}

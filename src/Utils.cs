using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using UnityEngine;
using HatchWrapper;

using Object = UnityEngine.Object;

/// <summary>
/// Helpers used all over the game: binding children by name, loading resources and data files,
/// string and color formatting, layers, shuffles and weighted picks.
/// </summary>
public static class Utils
{
	//======================================
	// Finding and binding children
	//======================================
	/// <summary>
	/// Searches every descendant of _parent, nearest first, for one named _name; _parent itself is
	/// not a candidate. Logs a warning when nothing is found, unless _warnIfMissing is false, for
	/// callers that treat the child as optional.
	/// </summary>
	public static Transform FindTransform(this Transform _parent, string _name, bool _warnIfMissing = true)
	{
		if(_parent != null) {
			Queue<Transform> pending = new Queue<Transform>();
			pending.Enqueue(_parent);
			while(pending.Count > 0) {
				foreach(Transform child in pending.Dequeue()) {
					if(child.name == _name) return child;
					pending.Enqueue(child);
				}
			}
		}

		if(_warnIfMissing) {
			Debug.LogWarning(string.Format("Utils :: No child named '{0}' under '{1}'", _name, _parent != null ? _parent.name : "null"));
		}
		return null;
	}

	/// <summary>
	/// The GameObject of FindTransform's result, or null.
	/// </summary>
	public static GameObject FindGameObject(Transform _parent, string _name, bool _warnIfMissing = true)
	{
		Transform child = FindTransform(_parent, _name, _warnIfMissing);
		return child != null ? child.gameObject : null;
	}

	/// <summary>
	/// Sets _component to the T on the descendant named _name. When there is no such child or it
	/// has no T, a warning is logged and _component keeps its value.
	/// </summary>
	public static void BindComponent<T>(ref T _component, string _name, Transform _parent) where T : Component
	{
		Transform child = FindTransform(_parent, _name);
		if(child == null) return;

		T component = child.GetComponent<T>();
		if(component == null) {
			Debug.LogWarning(string.Format("Utils :: Child '{0}' under '{1}' has no {2}", _name, _parent.name, typeof(T).Name));
			return;
		}
		_component = component;
	}

	/// <summary>
	/// Sets _object to the descendant named _name; it keeps its value when there is none.
	/// </summary>
	public static void BindGameObject(ref GameObject _object, string _name, Transform _parent)
	{
		Transform child = FindTransform(_parent, _name);
		if(child != null) _object = child.gameObject;
	}

	/// <summary>
	/// Sets _transform to the descendant named _name; it keeps its value when there is none.
	/// </summary>
	public static void BindTransform(ref Transform _transform, string _name, Transform _parent)
	{
		Transform child = FindTransform(_parent, _name);
		if(child != null) _transform = child;
	}

	//======================================
	// Resources and data files
	//======================================
	/// <summary>
	/// Loads the resource at _path (a Resources path, no extension). With _fromAssetBundles the
	/// downloaded asset bundles are looked in first, once they are ready; Resources is the
	/// fallback. Returns null when neither has it.
	/// </summary>
	public static Object GetResource(string _path, bool _fromAssetBundles = true)
	{
		if(_fromAssetBundles && HatchAssetBundlesManager.Instance != null && HatchAssetBundlesManager.Instance.isReady) {
			Object resource = HatchAssetBundlesManager.Instance.GetResource(_path);
			if(resource != null) return resource;
		}
		return Resources.Load(_path);
	}

	/// <summary>
	/// Same as GetResource, for a texture.
	/// </summary>
	public static Texture2D GetTexture(string _path)
	{
		if(HatchAssetBundlesManager.Instance != null && HatchAssetBundlesManager.Instance.isReady) {
			Texture2D texture = HatchAssetBundlesManager.Instance.GetTexture(_path);
			if(texture != null) return texture;
		}
		return Resources.Load(_path) as Texture2D;
	}

	/// <summary>
	/// Reads a data file such as "XML/GameConfig.xml": from the data bundle through
	/// HatchDataFilesManager once it is ready, else (or when the bundle lacks the file) from
	/// Resources. Throws when the file can't be found or parsed.
	/// </summary>
	public static XmlDocument GetXMLDocument(string _path)
	{
		if(HatchDataFilesManager.Instance != null && HatchDataFilesManager.Instance.state == HatchDataFilesManager.State.READY) {
			XmlDocument doc = HatchDataFilesManager.Instance.GetFile(_path);
			if(doc != null) return doc;
		}
		return XMLHelper.LoadResource(_path);
	}

	/// <summary>
	/// Renders the main camera into a _width x _height texture and writes it as a PNG at _path.
	/// </summary>
	public static void TakeScreenshot(int _width, int _height, string _path)
	{
		Camera camera = Camera.main;
		RenderTexture renderTexture = new RenderTexture(_width, _height, 24);
		camera.targetTexture = renderTexture;
		camera.Render();

		RenderTexture.active = renderTexture;
		Texture2D texture = new Texture2D(_width, _height, TextureFormat.RGB24, false);
		texture.ReadPixels(new Rect(0, 0, _width, _height), 0, 0);
		texture.Apply();

		camera.targetTexture = null;
		RenderTexture.active = null;
		File.WriteAllBytes(_path, texture.EncodeToPNG());

		Object.Destroy(renderTexture);
		Object.Destroy(texture);
	}

	//======================================
	// Strings and colors
	//======================================
	/// <summary>
	/// Lower case with everything but letters and digits dropped, so "Solo Raid", "solo_raid" and
	/// "SOLO-RAID" all give "soloraid". Null gives an empty string.
	/// </summary>
	public static string NormalizedString(this string _s)
	{
		if(_s == null) return string.Empty;

		StringBuilder sb = new StringBuilder(_s.Length);
		foreach(char c in _s) {
			if(char.IsLetterOrDigit(c)) sb.Append(char.ToLowerInvariant(c));
		}
		return sb.ToString();
	}

	/// <summary>
	/// "RRGGBB", the form NGUI's [RRGGBB] color markup takes.
	/// </summary>
	public static string ColorToHex(Color32 _color)
	{
		return string.Format("{0:X2}{1:X2}{2:X2}", _color.r, _color.g, _color.b);
	}

	/// <summary>
	/// An amount with thousands separators, e.g. 12345 gives "12,345".
	/// </summary>
	public static string CurrencyString(int _amount)
	{
		return _amount.ToString("N0", CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// A hash of the text that is the same on every run and machine (string.GetHashCode is not),
	/// so it can seed shuffles that players must share.
	/// </summary>
	public static int GetHash(string _s)
	{
		int hash = 0;
		foreach(char c in _s) {
			hash = unchecked(hash * 31 + c);
		}
		return hash;
	}

	/// <summary>
	/// UTC time from milliseconds since 1970-01-01, the server's timestamps.
	/// </summary>
	public static DateTime GetDateTimeFromEpochTime(long _milliseconds)
	{
		return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(_milliseconds);
	}

	//======================================
	// Transforms
	//======================================
	/// <summary>
	/// Puts _root and all its descendants on _layer.
	/// </summary>
	public static void SetLayer(this Transform _root, int _layer)
	{
		_root.gameObject.layer = _layer;
		foreach(Transform child in _root) {
			SetLayer(child, _layer);
		}
	}

	/// <summary>
	/// Same, with the layer given by name.
	/// </summary>
	public static void SetLayer(this Transform _root, string _layerName)
	{
		SetLayer(_root, LayerMask.NameToLayer(_layerName));
	}

	/// <summary>
	/// Mirrors _transform horizontally when _flipped, and undoes any mirroring otherwise; the
	/// scale's size is kept.
	/// </summary>
	public static void FlipTransform(Transform _transform, bool _flipped)
	{
		Vector3 scale = _transform.localScale;
		scale.x = _flipped ? -Mathf.Abs(scale.x) : Mathf.Abs(scale.x);
		_transform.localScale = scale;
	}

	//======================================
	// Random
	//======================================
	/// <summary>
	/// Shuffles the list in place with UnityEngine.Random, so a set seed gives the same order.
	/// </summary>
	public static void ShuffleList<T>(ref List<T> _list)
	{
		for(int i = _list.Count - 1; i > 0; i--) {
			int j = UnityEngine.Random.Range(0, i + 1);
			T item = _list[i];
			_list[i] = _list[j];
			_list[j] = item;
		}
	}

	/// <summary>
	/// Shuffles the array in place with UnityEngine.Random, so a set seed gives the same order.
	/// </summary>
	public static void ShuffleArray<T>(ref T[] _array)
	{
		for(int i = _array.Length - 1; i > 0; i--) {
			int j = UnityEngine.Random.Range(0, i + 1);
			T item = _array[i];
			_array[i] = _array[j];
			_array[j] = item;
		}
	}

	/// <summary>
	/// Picks an index with chance proportional to its weight: weights 0.5 and 1.5 give the second
	/// index three times the chance of the first. Returns -1 for an empty list.
	/// </summary>
	public static int GetRandomItemByProbability(IList<float> _probabilities)
	{
		float total = 0f;
		for(int i = 0; i < _probabilities.Count; i++) {
			total += _probabilities[i];
		}

		float roll = UnityEngine.Random.value * total;
		for(int i = 0; i < _probabilities.Count; i++) {
			roll -= _probabilities[i];
			if(roll < 0f) return i;
		}
		return _probabilities.Count - 1;
	}
}

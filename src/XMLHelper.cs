using System;
using System.Globalization;
using System.IO;
using System.Xml;
using UnityEngine;

/// <summary>
/// Reading of the game's XML data: attribute getters that give the default when the attribute is
/// missing or doesn't parse (numbers and dates in the invariant culture, vectors and rects as
/// "x,y[,z]" and "x,y,width,height"), and loading of documents.
/// </summary>
public static class XMLHelper
{
	//======================================
	// Attributes
	//======================================
	public static string GetAttributeString(this XmlNode _node, string _name, string _default = "")
	{
		XmlAttribute attribute = (_node != null && _node.Attributes != null) ? _node.Attributes[_name] : null;
		return attribute != null ? attribute.Value : _default;
	}

	public static int GetAttributeInt(this XmlNode _node, string _name, int _default = 0)
	{
		int value;
		return int.TryParse(GetAttributeString(_node, _name, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : _default;
	}

	public static float GetAttributeFloat(this XmlNode _node, string _name, float _default = 0f)
	{
		float value;
		return float.TryParse(GetAttributeString(_node, _name, null), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : _default;
	}

	public static bool GetAttributeBool(this XmlNode _node, string _name, bool _default = false)
	{
		bool value;
		return bool.TryParse(GetAttributeString(_node, _name, null), out value) ? value : _default;
	}

	/// <summary>
	/// Times without a zone are taken as UTC, the game's clock.
	/// </summary>
	public static DateTime GetAttributeDateTime(this XmlNode _node, string _name, DateTime _default)
	{
		DateTime value;
		return DateTime.TryParse(GetAttributeString(_node, _name, null), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out value) ? value : _default;
	}

	public static Vector2 GetAttributeVector2(this XmlNode _node, string _name, Vector2 _default)
	{
		float[] values = ParseFloats(GetAttributeString(_node, _name, null), 2);
		return values != null ? new Vector2(values[0], values[1]) : _default;
	}

	public static Vector3 GetAttributeVector3(this XmlNode _node, string _name, Vector3 _default)
	{
		float[] values = ParseFloats(GetAttributeString(_node, _name, null), 3);
		return values != null ? new Vector3(values[0], values[1], values[2]) : _default;
	}

	public static Rect GetAttributeRect(this XmlNode _node, string _name, Rect _default)
	{
		float[] values = ParseFloats(GetAttributeString(_node, _name, null), 4);
		return values != null ? new Rect(values[0], values[1], values[2], values[3]) : _default;
	}

	/// <summary>
	/// The text of the child element _childName, e.g. the "Title" of a message.
	/// </summary>
	public static string GetChildString(this XmlNode _node, string _childName, string _default)
	{
		XmlNode child = _node != null ? _node.SelectSingleNode(_childName) : null;
		return child != null ? child.InnerText : _default;
	}

	//======================================
	// Documents
	//======================================
	/// <summary>
	/// Loads a file from disk, e.g. under Application.persistentDataPath.
	/// </summary>
	public static XmlDocument Load(string _path)
	{
		XmlDocument doc = new XmlDocument();
		doc.Load(_path);
		return doc;
	}

	/// <summary>
	/// Loads a text asset from Resources; the path may carry its file extension, as in
	/// "XML/GameConfig.xml". Throws when there is no such asset.
	/// </summary>
	public static XmlDocument LoadResource(string _path)
	{
		string resourcePath = Path.ChangeExtension(_path, null);
		TextAsset asset = Resources.Load(resourcePath) as TextAsset;
		if(asset == null) {
			throw new FileNotFoundException(string.Format("No XML resource at '{0}'", _path));
		}
		return LoadFromTextAsset(asset);
	}

	public static XmlDocument LoadFromTextAsset(TextAsset _asset)
	{
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(_asset.text);
		return doc;
	}

	//======================================
	// Internal
	//======================================
	/// <summary>
	/// The comma-separated numbers of _s, or null unless there are exactly _count of them.
	/// </summary>
	private static float[] ParseFloats(string _s, int _count)
	{
		if(string.IsNullOrEmpty(_s)) return null;

		string[] parts = _s.Split(',');
		if(parts.Length != _count) return null;

		float[] values = new float[_count];
		for(int i = 0; i < _count; i++) {
			if(!float.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out values[i])) return null;
		}
		return values;
	}
}

/*
 * Loads typed configuration values, lists and dictionaries from an XML document and serves them by
 * name and type through one shared instance. Load resets the stores, reads the document through
 * Utils.GetXMLDocument and hands it to ParseConfig. ParseConfig fills three stores keyed first by
 * element type and then by name, and the Get methods read from those stores. Only int, string,
 * float and bool are supported, and a malformed item is skipped silently rather than failing the
 * whole load.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class Config : MonoBehaviour {
	// CONSTANTS -------------------------------------------------------------------------------------------------
	private const string DEFAULT_PATH = "XML/GameConfig.xml";
	
	// SINGLETON PATTERN -----------------------------------------------------------------------------------------
	private static Config m_instance = null;	
	/// <summary>
	/// Stays null until the first Config has run Awake.
	/// </summary>
	public static Config Instance {
		get { return m_instance; }
	}

	// VARIABLES -------------------------------------------------------------------------------------------------
	private Dictionary<Type, Dictionary<string, System.Object>> m_typedValues;
	/// <summary>
	/// Lists and dictionaries have their own stores, so one name can be used for a value, a list
	/// and a dictionary of the same type without clashing. Their inner values are boxed
	/// List&lt;T&gt; or Dictionary&lt;string, T&gt; objects.
	/// </summary>
	private Dictionary<Type, Dictionary<string, System.Object>> m_typedLists;
	private Dictionary<Type, Dictionary<string, System.Object>> m_typedDictionaries;

	public void Awake() {
		// Only the first Config is kept; a later copy destroys its whole GameObject, not just this
		// component.
		if (m_instance != null) {
			Destroy(gameObject);
		} else {
			// Reset runs before the instance is published, so the getters never see null stores
			// even if Load is never called.
			Reset();
			m_instance = this;
		}
	}

	// PUBLIC METHODS --------------------------------------------------------------------------------------------
	public void Reset() {
		// Rebuilding all three stores drops every entry loaded before. Only the four supported
		// types get a bucket, and the getters rely on that to reject any other type.
		m_typedValues = new Dictionary<Type, Dictionary<string, System.Object>>();
		m_typedValues.Add(typeof(int), new Dictionary<string, System.Object>());
		m_typedValues.Add(typeof(string), new Dictionary<string, System.Object>());
		m_typedValues.Add(typeof(float), new Dictionary<string, System.Object>());
		m_typedValues.Add(typeof(bool), new Dictionary<string, System.Object>());

		m_typedLists = new Dictionary<Type, Dictionary<string, System.Object>>();
		m_typedLists.Add(typeof(int), new Dictionary<string, System.Object>());
		m_typedLists.Add(typeof(string), new Dictionary<string, System.Object>());
		m_typedLists.Add(typeof(float), new Dictionary<string, System.Object>());
		m_typedLists.Add(typeof(bool), new Dictionary<string, System.Object>());

		m_typedDictionaries = new Dictionary<Type, Dictionary<string, System.Object>>();
		m_typedDictionaries.Add(typeof(int), new Dictionary<string, System.Object>());
		m_typedDictionaries.Add(typeof(string), new Dictionary<string, System.Object>());
		m_typedDictionaries.Add(typeof(float), new Dictionary<string, System.Object>());
		m_typedDictionaries.Add(typeof(bool), new Dictionary<string, System.Object>());
	}

	public T GetValue<T>(string key, T defaultValue = default(T)) {
		// A type without a bucket, such as double, returns defaultValue instead of throwing. The
		// cast below holds because each bucket only ever receives values of its own type.
		if(!m_typedValues.ContainsKey(typeof(T))) {
			return defaultValue;
		} else if(m_typedValues[typeof(T)].ContainsKey(key)) {
			return (T)(m_typedValues[typeof(T)][key]);
		} else {
			return defaultValue;
		}
	}

	/// <summary>
	/// Returns the stored list itself, so a caller's changes to it show up in every later GetList
	/// until the next Load. An unknown type or name gives null.
	/// </summary>
	public List<T> GetList<T>(string key) {
		if(!m_typedLists.ContainsKey(typeof(T))) {
			return null;
		} else if(m_typedLists[typeof(T)].ContainsKey(key)) {
			return (List<T>)(m_typedLists[typeof(T)][key]);
		} else {
			return null;
		}
	}

	/// <summary>
	/// Same lookup as GetList: null for an unknown type or name, and the caller receives the stored
	/// dictionary instance.
	/// </summary>
	public Dictionary<string, T> GetDictionary<T>(string key) {
		if(!m_typedDictionaries.ContainsKey(typeof(T))) {
			return null;
		} else if(m_typedDictionaries[typeof(T)].ContainsKey(key)) {
			return (Dictionary<string, T>)(m_typedDictionaries[typeof(T)][key]);
		} else {
			return null;
		}
	}

	public bool Load(string path = DEFAULT_PATH) {
		// Resetting first means a failed load leaves an empty config, not the values of an earlier
		// file.
		Reset();

		XmlDocument doc;
		try {
			doc = Utils.GetXMLDocument(path);
		} catch(Exception) {
			return false;
		}
		
		if(doc == null) {
			return false;
		}

		// Once a document is obtained the result is true, even if every entry in it was skipped.
		return ParseConfig(doc);
	}

	// PRIVATE METHODS -------------------------------------------------------------------------------------------
	private bool ParseConfig(string text) {	
		if(string.IsNullOrEmpty(text)) {
			return false;
		}

		XmlDocument doc = new XmlDocument();
		// With no resolver, external DTDs and entities referenced by the text are not fetched.
		doc.XmlResolver = null;
		try {
			doc.LoadXml(text);
		} catch(Exception) {
			return false;
		}
		return ParseConfig(doc);
	}

	private bool ParseConfig(XmlDocument doc) {
		if(doc == null) {
			return false;
		}

		// An entry needs non-empty type, name and value attributes; for example, type "float",
		// name "Speed" and value "2.5" store 2.5f under Speed in the float bucket.
		foreach(XmlNode entryNode in doc.SelectNodes("Config/Entry")) {
			if( entryNode.Attributes[ "type" ] != null &&
				entryNode.Attributes[ "name" ] != null &&
				entryNode.Attributes[ "value" ] != null &&
				!string.IsNullOrEmpty( entryNode.Attributes[ "type" ].Value ) &&
				!string.IsNullOrEmpty( entryNode.Attributes[ "name" ].Value ) &&
				!string.IsNullOrEmpty( entryNode.Attributes[ "value" ].Value )
			) {
				try {
					// An unknown type string falls to default and is ignored. A repeated name
					// makes Dictionary.Add throw, so the first occurrence wins; an unparsable
					// value also throws, and the catch drops only that entry.
					switch(entryNode.Attributes["type"].Value) {
						case "int":
							m_typedValues[typeof(int)].Add(entryNode.Attributes["name"].Value, int.Parse(entryNode.Attributes["value"].Value, System.Globalization.CultureInfo.InvariantCulture));
							break;
						case "string":
							m_typedValues[typeof(string)].Add(entryNode.Attributes["name"].Value, entryNode.Attributes["value"].Value);
							break;
						case "float":
							// Invariant culture makes "2.5" parse the same on devices whose locale
							// uses a comma as the decimal separator.
							m_typedValues[typeof(float)].Add(entryNode.Attributes["name"].Value, float.Parse(entryNode.Attributes["value"].Value, System.Globalization.CultureInfo.InvariantCulture));
							break;
						case "bool":
							// bool.Parse accepts "true" or "false" in any letter case and throws
							// on forms such as "1" or "yes".
							m_typedValues[typeof(bool)].Add(entryNode.Attributes["name"].Value, bool.Parse(entryNode.Attributes["value"].Value));
							break;
						default:
							break;
					}
				} catch(Exception) {
				}
			}
		}

		// A list needs only type and name; a List element with no children stores an empty list.
		foreach(XmlNode listNode in doc.SelectNodes("Config/List")) {
			if( listNode.Attributes[ "type" ] != null &&
				listNode.Attributes[ "name" ] != null &&
				!string.IsNullOrEmpty( listNode.Attributes[ "type" ].Value ) &&
				!string.IsNullOrEmpty( listNode.Attributes[ "name" ].Value )
			) {
				try {
					switch(listNode.Attributes["type"].Value) {
						case "int":
							// If an item fails to parse, lacks a value attribute, or is a
							// non-element child such as a comment (whose Attributes is null), the
							// exception leaves ParseList and the whole list is dropped, not just
							// that item.
							m_typedLists[typeof(int)].Add(listNode.Attributes["name"].Value, ParseList<int>(listNode));
							break;
						case "string":
							m_typedLists[typeof(string)].Add(listNode.Attributes["name"].Value, ParseList<string>(listNode));
							break;
						case "float":
							m_typedLists[typeof(float)].Add(listNode.Attributes["name"].Value, ParseList<float>(listNode));
							break;
						case "bool":
							m_typedLists[typeof(bool)].Add(listNode.Attributes["name"].Value, ParseList<bool>(listNode));
							break;
						default:
							break;
					}
				} catch(Exception) {
				}
			}
		}

		// Dictionaries follow the same rules as lists, and a key repeated inside one Dict also
		// throws and drops that whole dictionary.
		foreach(XmlNode dictNode in doc.SelectNodes("Config/Dict")) {
			if( dictNode.Attributes[ "type" ] != null &&
				dictNode.Attributes[ "name" ] != null &&
				!string.IsNullOrEmpty( dictNode.Attributes[ "type" ].Value ) &&
				!string.IsNullOrEmpty( dictNode.Attributes[ "name" ].Value )
			) {
				try {
					switch(dictNode.Attributes["type"].Value) {
						case "int":
							m_typedDictionaries[typeof(int)].Add(dictNode.Attributes["name"].Value, ParseDictionary<int>(dictNode));
							break;
						case "string":
							m_typedDictionaries[typeof(string)].Add(dictNode.Attributes["name"].Value, ParseDictionary<string>(dictNode));
							break;
						case "float":
							m_typedDictionaries[typeof(float)].Add(dictNode.Attributes["name"].Value, ParseDictionary<float>(dictNode));
							break;
						case "bool":
							m_typedDictionaries[typeof(bool)].Add(dictNode.Attributes["name"].Value, ParseDictionary<bool>(dictNode));
							break;
						default:
							break;
					}
				} catch(Exception) {
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Returns object so the result fits the boxed store. T only chooses which concrete list to
	/// build, and an unsupported T yields null.
	/// </summary>
	private System.Object ParseList<T>(XmlNode listNode) {
		if(listNode == null) {
			return null;
		}

		if(typeof(T) == typeof(int)) {
			List<int> list = new List<int>();
			foreach(XmlNode itemNode in listNode.ChildNodes) {
				// Every child node is read whatever its element name; only its value attribute is
				// used.
				list.Add(int.Parse(itemNode.Attributes["value"].Value, System.Globalization.CultureInfo.InvariantCulture));
			}
			return list;
		} else if(typeof(T) == typeof(string)) {			
			List<string> list = new List<string>();
			foreach(XmlNode itemNode in listNode.ChildNodes) {
				list.Add(itemNode.Attributes["value"].Value);
			}
			return list;
		} else if(typeof(T) == typeof(float)) {
			List<float> list = new List<float>();
			foreach(XmlNode itemNode in listNode.ChildNodes) {
				list.Add(float.Parse(itemNode.Attributes["value"].Value, System.Globalization.CultureInfo.InvariantCulture));
			}
			return list;
		} else if(typeof(T) == typeof(bool)) {
			List<bool> list = new List<bool>();
			foreach(XmlNode itemNode in listNode.ChildNodes) {
				list.Add(bool.Parse(itemNode.Attributes["value"].Value));
			}
			return list;
		} else {
			return null;
		}
	}

	private System.Object ParseDictionary<T>(XmlNode dictNode) {
		if(dictNode == null) {
			return null;
		}

		if(typeof(T) == typeof(int)) {
			Dictionary<string, int> dict = new Dictionary<string, int>();
			foreach(XmlNode itemNode in dictNode.ChildNodes) {
				// Each child supplies a key and a value attribute, and the key is kept exactly as
				// written.
				dict.Add(itemNode.Attributes["key"].Value, int.Parse(itemNode.Attributes["value"].Value, System.Globalization.CultureInfo.InvariantCulture));
			}
			return dict;
		} else if(typeof(T) == typeof(string)) {			
			Dictionary<string, string> dict = new Dictionary<string, string>();
			foreach(XmlNode itemNode in dictNode.ChildNodes) {
				dict.Add(itemNode.Attributes["key"].Value, itemNode.Attributes["value"].Value);
			}
			return dict;
		} else if(typeof(T) == typeof(float)) {
			Dictionary<string, float> dict = new Dictionary<string, float>();
			foreach(XmlNode itemNode in dictNode.ChildNodes) {
				dict.Add(itemNode.Attributes["key"].Value, float.Parse(itemNode.Attributes["value"].Value, System.Globalization.CultureInfo.InvariantCulture));
			}
			return dict;
		} else if(typeof(T) == typeof(bool)) {
			Dictionary<string, bool> dict = new Dictionary<string, bool>();
			foreach(XmlNode itemNode in dictNode.ChildNodes) {
				dict.Add(itemNode.Attributes["key"].Value, bool.Parse(itemNode.Attributes["value"].Value));
			}
			return dict;
		} else {
			return null;
		}
	}
}

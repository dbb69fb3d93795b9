using UnityEngine;
using System.Xml;
using System.Collections.Generic;

/// <summary>
/// Loads the language list from the settings file, then the player's saved or system language,
/// falling back to the default. Init must run before any lookup, since GetString returns null until
/// then.
/// </summary>
public sealed class StringManager : ManagerBase {
	//------------------------------------------------------------------------//
	// CLASSES																  //
	//------------------------------------------------------------------------//
	public class Language {
		public string id;
		public string name;
		public string nativeName;
		public string unityName;
		public List<string> paths;	// We want to be able to load different strings defs (.e. EasterEgg event, with specific strings)
	}
	
	
	//------------------------------------------------------------------------//
	// MEMBERS																  //
	//------------------------------------------------------------------------//
	const string PATH = "XML/Strings/Strings.xml";
	
	List<string> m_languageIDs;
	Dictionary<string, Language> m_languages;
	
	string m_defaultLanguageID;
	string m_currentLanguageID;
	
	Dictionary<string, string> m_strings;
	
	static StringManager m_instance;
	public static StringManager Instance { get { return m_instance; } }
	
	//------------------------------------------------------------------------//
	// GENERIC METHODS														  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// Called just after creating the game object.
	/// </summary>
	public void Awake() {
		m_instance = this;
	}
		
	public override void Init() {
		// Instantiate structures
		m_languageIDs = new List<string>();
		m_languages = new Dictionary<string, Language>();
		
		// This is null on the first Init, because the default is only known after the list below
		// is parsed.
		m_currentLanguageID = m_defaultLanguageID;
		
		// Load strings from XML file
		XmlDocument xmlDoc;
		try {
			xmlDoc = Utils.GetXMLDocument(PATH);
		} catch(System.Exception e) {
			// Log error message
			UnityEngine.Debug.LogWarningFormat("Failed to load string definitions from '{0}' ({1})", PATH, e.Message);
			// Returning here leaves m_initialized unset and the language list empty, so every
			// lookup returns null.
			return;
		}

		// For each group of definitions, look for specific elements
		foreach(XmlNode o in xmlDoc.SelectNodes("Strings/Language")) {
			Language l = new Language();
			
			// Mandatory attrs
			l.id = XMLHelper.GetAttributeString(o, "id", string.Empty);
			l.name = XMLHelper.GetAttributeString(o, "name", string.Empty);

			// Optional atrrs
			l.nativeName = XMLHelper.GetAttributeString(o, "nativeName", string.Empty);
			l.unityName = XMLHelper.GetAttributeString(o, "unityName", string.Empty);

			// Fields
			l.paths = new List<string>();
			// The first language is taken as default, and any later one marked default overrides
			// it, so the last marked entry wins.
			if(XMLHelper.GetAttributeBool(o, "default", false) || m_languages.Count == 0) {
				// If it's the first language, it will be the default language (in case there are no default = "true" tag)
				m_defaultLanguageID = l.id;
			}
			
			// Each path is an additionnal file to load
			foreach(XmlNode n in o.ChildNodes) {
				// A child without a path attribute adds an empty path, which fails to load and is
				// only logged.
				l.paths.Add(XMLHelper.GetAttributeString(n, "path", string.Empty));
			}
			
			// Add to list
			m_languageIDs.Add(l.id);
			
			// Add to dic
			m_languages.Add(l.id, l);
		}

		// First load language from user's language
		if(string.IsNullOrEmpty(Profile.Instance.meta.language)) {
			// The chosen language is written into the profile, so later runs reuse it instead of
			// detecting again.
			Profile.Instance.meta.language = GetSystemLanguageID();
		}
		
		// If the default itself fails, m_initialized stays false and lookups return null.
		if(!LoadLanguage(Profile.Instance.meta.language)) {
			// Try with default language
			m_initialized = LoadLanguage(m_defaultLanguageID);
		} else {
			m_initialized = true;
		}
	}

	public string GetString(string id) {
		if(!m_initialized || m_strings == null || string.IsNullOrEmpty(id) || !m_strings.ContainsKey(id)) return null;
		return m_strings[id];
	}
	
	/// <summary>
	/// Clears the current texts before checking the id, so an unknown id leaves no texts loaded but
	/// keeps the previous current id. Later files overwrite duplicate ids from earlier ones. A file
	/// that fails is skipped, yet the call still returns true.
	/// </summary>
	public bool LoadLanguage(string id) {
		m_strings = new Dictionary<string, string>();
		
		if(string.IsNullOrEmpty(id) || !m_languages.ContainsKey(id)) return false;
		foreach(string path in m_languages[id].paths) {
			try {
				XmlDocument xmlDoc = Utils.GetXMLDocument(path);
				foreach(XmlNode child in xmlDoc.SelectSingleNode("Strings").ChildNodes) {
					if(child != null && child.Attributes != null && child.Attributes["id"] != null && child.Attributes["text"] != null) {
						// Replace \n in strings
						m_strings[child.Attributes["id"].Value] = child.Attributes["text"].Value.Replace("\\n", "\n");
					}
				}
			} catch(System.Exception e) {
				// Log error message
				UnityEngine.Debug.LogWarningFormat("Failed to load strings from '{0}' ({1})", path, e.Message);
			}
		}
		
		// Saving current language
		m_currentLanguageID = id;
		
		return true;
	}

	public Language GetLanguage(string id) {
		// A null id throws here, because Dictionary keys cannot be null.
		if(!m_languages.ContainsKey(id)) return null;
		return m_languages[id];
	}
	
	public List<string> languageIDs {
		get { return m_languageIDs; }
	}

	public string defaultLanguageID {
		get { return m_defaultLanguageID; }
	}
	
	public string currentLanguageID {
		get { return m_currentLanguageID; }
	}
	
	/// <summary>
	/// Matches an id against the system language enum name, ignoring case, for example "english"
	/// matches English.
	/// </summary>
	string GetSystemLanguageID() {
		foreach(Language l in m_languages.Values) {
			// Unity returns the unity name, we havecustom names, so we need to do this
			if(string.Compare(l.id, Application.systemLanguage.ToString(), System.StringComparison.OrdinalIgnoreCase) == 0) {
				return l.id;
			}
		}
		
		return m_defaultLanguageID;
	}
}

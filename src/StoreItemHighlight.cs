/*
 * Holds one store item's highlight, which is a tag type plus two texts keyed by language ID. It
 * can be built from a GSData payload, which may carry texts for many languages, or from an XML
 * node, which resolves texts only for the language active at construction. The text0 and text1
 * getters look up the current language on every read. With XML-built data, a later language switch
 * therefore reads as empty strings.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

using GameSparks.Core;

//----------------------------------------------------------------------------//
// Members                                                                    //
//----------------------------------------------------------------------------/
/// <summary>
/// Store item highlight data container.
/// Helper container class for easier access to highlight properties.
/// </summary>
public class StoreItemHighlight {
	//------------------------------------------------------------------------//
	// PROPERTIES															  //
    //------------------------------------------------------------------------//
    /// <summary>
    /// Type of the highlight tag.
    /// </summary>
	public enum Type {
		/// <summary>
		/// NONE is -1 so the real tags number from zero. Both constructors fall back to NONE when
		/// the type string is missing or empty.
		/// </summary>
		NONE = -1,
        RIBBON_1,
        RIBBON_2,
        BADGE
	}
    Type m_type;	// Highlight type

    Dictionary<string, string> m_text0;
    Dictionary<string, string> m_text1;


	//------------------------------------------------------------------------//
	// GETTERS AND SETTERS													  //
    //------------------------------------------------------------------------//
    public Type type { get { return m_type; } }
    public string text0 {
        get {
            // Returns empty rather than null when no texts were loaded or the current language has
            // no entry, so callers need no null check.
            return (m_text0 != null && m_text0.ContainsKey(StringManager.Instance.currentLanguageID)) ? m_text0[StringManager.Instance.currentLanguageID] : string.Empty;
        }
    }
    public string text1 {
        get {
            return (m_text1 != null && m_text1.ContainsKey(StringManager.Instance.currentLanguageID)) ? m_text1[StringManager.Instance.currentLanguageID] : string.Empty;
        }
    }

	//------------------------------------------------------------------------//
	// CALLBACKS															  //
    //------------------------------------------------------------------------//
    /// <summary>
    /// Constructor without using XML.
    /// </summary>
    /// <param name="data">Data object containing highlight info.</param>
    public StoreItemHighlight(GSData data) {
        // Type
        if(data.ContainsKey("type") && !string.IsNullOrEmpty(data.GetString("type"))) {
            // Parsing ignores case, so "badge" gives BADGE. A name that is not in the enum makes
            // Enum.Parse throw instead of falling back to NONE.
            m_type = (Type)System.Enum.Parse(typeof(Type), data.GetString("type"), true);
        } else {
            m_type = Type.NONE;
        }

        // Texts
        if (data.ContainsKey("localize") && data.GetGSData("localize") != null && data.GetGSData("localize").BaseData != null) {
            // The dictionaries are created only when a localize block exists. Otherwise both stay
            // null and the getters return empty.
            m_text0 = new Dictionary<string, string>();
            m_text1 = new Dictionary<string, string>();
            foreach(KeyValuePair<string, object> kvp in data.GetGSData("localize").BaseData) {
                string languageID = kvp.Key;
                GSData languageData = data.GetGSData("localize").GetGSData(languageID);
                // A language whose text is absent or empty gets no entry. A language with only
                // text0, for example, reads text1 as empty.
                if (languageData.ContainsKey("text0") && !string.IsNullOrEmpty(languageData.GetString("text0"))) {
                    m_text0.Add(languageID, languageData.GetString("text0"));
                }
                if (languageData.ContainsKey("text1") && !string.IsNullOrEmpty(languageData.GetString("text1"))) {
                    m_text1.Add(languageID, languageData.GetString("text1"));
                }
            }
        }
    }

    /// <summary>
    /// Constructor from a given XMLNode.
    /// </summary>
    /// <param name="node">Node to be parsed to extract highlight info.</param>
    public StoreItemHighlight(XmlNode node) {
        // Type
        string typeString = XMLHelper.GetAttributeString(node, "type", string.Empty);
        m_type = string.IsNullOrEmpty(typeString) ? Type.NONE : (Type)System.Enum.Parse(typeof(Type), typeString, true);

        // Texts
        // Init as empty objects, then try to fill
        m_text0 = new Dictionary<string, string>();
        // Only the current language is stored. The text0 attribute is passed to StringManager as a
        // key, not stored as the text itself.
        m_text0.Add(StringManager.Instance.currentLanguageID, StringManager.Instance.GetString(XMLHelper.GetAttributeString(node, "text0", string.Empty)));

        m_text1 = new Dictionary<string, string>();
        m_text1.Add(StringManager.Instance.currentLanguageID, StringManager.Instance.GetString(XMLHelper.GetAttributeString(node, "text1", string.Empty)));
    }
}

/*
 * Keeps a single instance that loads the arena definitions from an XML resource and looks them up
 * by id. Awake sets the instance and creates the dictionary, so Init must run after it. Init fills
 * the dictionary from the "Arenas/Arena" nodes.
 */
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

public class ArenaManager : ManagerBase
{
    #region Constants
    private const string XML_PATH = "XML/Arenas.xml";
    #endregion

    #region Members
    private Dictionary<string, ArenaProperties> m_arenas;
    #endregion

    #region Properties
    private static ArenaManager m_instance;
    public static ArenaManager Instance
    {
        get
        {
            return m_instance;
        }
    }
    #endregion

    #region Methods
    public void Awake()
    {
        // A later duplicate destroys its own GameObject, so the first instance stays.
        if(m_instance != null)
        {
            Destroy(gameObject);
            return;
        }

        m_arenas = new Dictionary<string, ArenaProperties>();

        m_instance = this;
    }

    public override void Init()
    {
        XmlDocument document;
        // If the document fails to load, the dictionary stays empty and GetProperties returns null
        // for every id.
        try
        {
            document = Utils.GetXMLDocument(XML_PATH);
        }
        catch(System.Exception)
        {
            return;
        }
        XmlNodeList arenaNodes = document.SelectNodes("Arenas/Arena");
        foreach(XmlNode node in arenaNodes)
        {
            ArenaProperties props = new ArenaProperties(node);
            // Arenas with an empty id are skipped. When ids repeat, the first one is kept.
            if(props == null || string.IsNullOrEmpty(props.id) || m_arenas.ContainsKey(props.id))
                continue;
            m_arenas.Add(props.id, props);
        }
    }

    public ArenaProperties GetProperties(string id)
    {
        // Returns null for an empty or unknown id instead of throwing.
        if(string.IsNullOrEmpty(id) || !m_arenas.ContainsKey(id)) return null;
        return m_arenas[id];
    }
    #endregion

    #region Convenience methods
    /// <summary>
    /// Returns the dictionary's live key view, so it reflects later additions.
    /// </summary>
    public Dictionary<string, ArenaProperties>.KeyCollection ids { get { return m_arenas.Keys; }}
    #endregion
}

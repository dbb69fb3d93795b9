/*
 * Loads a pool of tip keys once in Init from the LoadingTip elements in XML, skipping any entry
 * whose "string" attribute is empty. Each GetLoadingTip call picks a random key and translates it
 * through StringManager. If the XML cannot be read, the list stays null and GetLoadingTip returns
 * an empty string instead of failing.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class LoadingTipsManager : ManagerBase {
    private const string XML_PATH = "XML/LoadingTips.xml";

    private List<string> m_loadingTips;

    private static LoadingTipsManager m_instance = null;
    public static LoadingTipsManager Instance {
        get { return m_instance; }
    }

    public void Awake() {
        m_instance = this;
    }

    public override void Init () {
        XmlDocument doc;
        try {
            doc = Utils.GetXMLDocument(XML_PATH);
        } catch (System.Exception) {
            return;
        }

        m_loadingTips = new List<string>();

        XmlNodeList entries = doc.SelectNodes("LoadingTips/LoadingTip");
        foreach(XmlNode entry in entries) {
            string str = XMLHelper.GetAttributeString(entry, "string", string.Empty);
            if(!string.IsNullOrEmpty(str)) {
                m_loadingTips.Add(str);
            }
        }
    }

    public string GetLoadingTip() {
        if(m_loadingTips == null || m_loadingTips.Count <= 0) {
            return string.Empty;
        }

        // Unity's integer Random.Range excludes its upper bound, so with 3 tips the index is 0, 1
        // or 2.
        return StringManager.Instance.GetString(m_loadingTips[Random.Range(0, m_loadingTips.Count)]);
    }
}

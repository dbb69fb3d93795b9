/*
 * Holds one screen node's name, prefab path and creation and destruction modes, read once from XML
 * and exposed read-only; MenuManager keys its screen tables by the name, loads the prefab through
 * Resources and checks the modes on init, hide and level events.
 */
using UnityEngine;
using System.Xml;

public class MenuScreenProperties {
		// Attributes
		private string m_name;
		private string m_prefab;
		private MenuScreen.CreationMode m_creationMode;
		private MenuScreen.DestructionMode m_destructionMode;


		public MenuScreenProperties(XmlNode xml) {
			// Initialize properties from given XML
			m_name				= XMLHelper.GetAttributeString(xml, "name", string.Empty);
			m_prefab			= XMLHelper.GetAttributeString(xml, "prefab", string.Empty);

			// Construction & destruction mode
			m_creationMode		= MenuScreen.ParseCreationMode(XMLHelper.GetAttributeString(xml, "create", string.Empty));
			// A missing create or destroy attribute becomes an empty string, which parses to
			// ON_INIT or ON_QUIT.
			m_destructionMode	= MenuScreen.ParseDestructionMode(XMLHelper.GetAttributeString(xml, "destroy", string.Empty));
		}

		// Getters/Setters
		public string name {
			get { return m_name; }
		}

		public string prefab {
			get { return m_prefab; }
		}

		public MenuScreen.CreationMode creationMode {
			get { return m_creationMode; }
		}

		public MenuScreen.DestructionMode destructionMode {
			get { return m_destructionMode; }
		}
	}

using UnityEngine;
using System.Xml;

/// <summary>
/// Data class for each individual popup's properties.
/// Properties are set from the popup XML file.
/// </summary>
public class PopupProperties {
	//------------------------------------------------------------------------//
	// MEMBERS																  //
	//------------------------------------------------------------------------//
	private string m_name = "";							// Name (to be able to get from manager and for finding)
	/// <summary>
	/// Path for Resources.Load, so it is relative to a Resources folder and has no file extension.
	/// </summary>
	private string m_prefab = "";						// Prefab path to be loaded

	// Menu logic members
	private PopupBase.CreationMode m_creationMode = PopupBase.CreationMode.ON_INIT;				// When to create the popup
	/// <summary>
	/// Both modes keep their defaults if the matching XML attribute is missing, since the parsers
	/// fall back to the same values.
	/// </summary>
	private PopupBase.DestructionMode m_destructionMode = PopupBase.DestructionMode.ON_QUIT;	// When to destroy the popup

	//------------------------------------------------------------------------//
	// MEMBERS GETTERS/SETTERS												  //
	//------------------------------------------------------------------------//
	public string name { 
		get { return m_name; }
	}

	public string prefab { 
		get { return m_prefab; }
	}

	public PopupBase.CreationMode creationMode { 
		get { return m_creationMode; }
	}

	public PopupBase.DestructionMode destructionMode { 
		get { return m_destructionMode; }
	}

	//------------------------------------------------------------------------//
	// METHODS																  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// Constructor with custom params.
	/// </summary>
	/// <param name="xml">XML node containing all popup data.</param>
	public PopupProperties(XmlNode xml) {
		// Grab values from XML
		m_name = XMLHelper.GetAttributeString(xml, "name", string.Empty);
		// A missing prefab attribute leaves an empty path, which makes CreatePopup fail when it
		// instantiates.
		m_prefab = XMLHelper.GetAttributeString(xml, "prefab", string.Empty);

		// Creation/destruction mode
		m_creationMode = PopupBase.ParseCreationMode(XMLHelper.GetAttributeString(xml, "create", string.Empty));
		// Attribute names in the data file are "create" and "destroy", not the enum names.
		m_destructionMode = PopupBase.ParseDestructionMode(XMLHelper.GetAttributeString(xml, "destroy", string.Empty));
	}
}

/*
 * Holds a visual effect's id, path and cache size, read once from an XML node and read-only
 * afterwards.
 */
using UnityEngine;

public class VisualEffectProperties {

	private string m_id;
	private string m_path;
	private int m_cacheSize;


	public VisualEffectProperties( System.Xml.XmlNode xml ) {
		this.m_id = XMLHelper.GetAttributeString( xml , "id" , string.Empty );
		this.m_path = XMLHelper.GetAttributeString( xml , "path" , string.Empty );
		// The defaults passed to XMLHelper are an empty string for id and path and 1 for
		// cacheSize.
		this.m_cacheSize = XMLHelper.GetAttributeInt( xml , "cacheSize" , 1 );
	}

	public string id {
		get { return this.m_id; }
	}

	public string path {
		get { return this.m_path; }
	}

	public int cacheSize {
		get { return this.m_cacheSize; }
	}
}

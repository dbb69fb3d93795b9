/*
 * Loads country codes and their string IDs from an XML file at Init, keys them by normalized code,
 * and resolves a code to a display name through StringManager; a failed load leaves the manager
 * uninitialized. Awake keeps the first instance as the singleton and destroys later ones.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using UnityEngine;

/// <summary>
/// Manages country codes and the corresponding strings that are used across the game when displaying country names.
/// </summary>
public class CountryManager : ManagerBase
{
	private const string XML_PATH = "XML/CountryCodes.xml";

	private Dictionary<string, string> m_countriesByCodes;
	private List<string> m_countryCodes;
	
	private static CountryManager m_instance;
	public static CountryManager Instance
	{
		get { return m_instance; }
	}

	public void Awake()
	{
		if (m_instance == null)
		{
			m_instance = this;
		} 
		else
		{
			Destroy(gameObject);
		}
	}
	
	public override void Init()
	{
		m_countryCodes = new List<string>();
		XmlDocument doc = null;
		try
		{
			doc = Utils.GetXMLDocument(XML_PATH);
		}
		catch (Exception)
		{
			//Handled in Manager class
			return;
		}
		XmlNodeList root = doc.SelectNodes("Countries/Country");
		m_countriesByCodes = new Dictionary<string, string>();
		foreach (XmlNode node in root)
		{
			string code = XMLHelper.GetAttributeString(node, "code", string.Empty);
			string stringID = XMLHelper.GetAttributeString(node, "stringID", string.Empty);

			// Dictionary.Add throws on a repeated normalized code, which stops Init before
			// m_initialized is set.
			m_countriesByCodes.Add(Utils.NormalizedString(code), stringID);
			m_countryCodes.Add(Utils.NormalizedString(code));
		}
		m_initialized = true;
	}

	public string GetName(string code)
	{
		// The code is normalized the same way as in Init; unknown codes yield an empty string.
		if (m_countriesByCodes.ContainsKey(Utils.NormalizedString(code)))
		{
			return StringManager.Instance.GetString(m_countriesByCodes[Utils.NormalizedString(code)]);
		}
		else
		{
			return string.Empty;
		}
	}

	public List<string> GetCodes()
	{
		return m_countryCodes;
	}
}

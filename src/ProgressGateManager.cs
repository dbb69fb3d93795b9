/*
 * Singleton that reads progress-gate definitions from an XML resource during Init and answers
 * whether each gate is open. It uses the value stored in Profile.Instance.progressGates when the
 * profile has one, and otherwise the XML defaultValue. SetOpen ignores unknown IDs and forwards
 * the value to the profile. Only when the profile call returns true does it raise
 * OnProgressGateChanged and, if the gate asks for it, report analytics. Queries before a
 * successful Init return null or false.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class ProgressGateManager : ManagerBase
{
	private const string XML_PATH = "XML/ProgressGates.xml";

	private Dictionary<string, ProgressGateProperties> m_gates;

	private static ProgressGateManager m_instance;
	public static ProgressGateManager Instance
	{
		get
		{
			return m_instance;
		}
	}

	public void Awake()
	{
		// A second instance destroys its own GameObject, so the first one stays registered.
		if( m_instance != null )
		{
			Destroy( gameObject );
			return;
		}

		m_instance = this;
	}

	public override void Init()
	{
		XmlDocument xml = null;

		try
		{
			xml = Utils.GetXMLDocument( XML_PATH );
		}
		catch( System.Exception )
		{
			// If the XML fails to load, m_initialized stays false and m_gates stays null.
			return;
		}

		m_gates = new Dictionary<string, ProgressGateProperties>();

		var gatesXml = xml.SelectNodes( "ProgressGates/ProgressGate" );

		foreach( XmlNode gateXml in gatesXml )
		{
			var gate = new ProgressGateProperties( gateXml );

			// Gates without an id are skipped. For duplicate ids the first definition wins.
			if( gate == null || string.IsNullOrEmpty( gate.id ) || m_gates.ContainsKey( gate.id ) )
			{
				continue;
			}

			m_gates.Add( gate.id, gate );
		}

		m_initialized = true;
	}

	public ProgressGateProperties GetProperties( string id )
	{
		if( !m_initialized || string.IsNullOrEmpty( id ) || !m_gates.ContainsKey( id ) )
		{
			return null;
		}

		return m_gates[ id ];
	}

	public bool IsOpen( string id )
	{
		if( !m_initialized || string.IsNullOrEmpty( id ) || !m_gates.ContainsKey( id ) )
		{
			return false;
		}

		if( !Profile.Instance.progressGates.Contains( id ) )
		{
			return m_gates[ id ].defaultValue;
		}

		return Profile.Instance.progressGates.IsOpen( id );
	}

	public void SetOpen( string id, bool open )
	{
		if( string.IsNullOrEmpty( id ) || !m_gates.ContainsKey( id ) )
		{
			return;
		}

		if( Profile.Instance.progressGates.SetOpen( id, open ) )
		{
			EventManager.RaiseOnProgressGateChanged( id );

			if( m_gates[ id ].reportAnalytics )
			{
				AnalyticsManager.Instance.Report( "progress-gate-changed", "open", open.ToString(), false );
			}
		}
	}

	public void OpenAll()
	{
		// SetOpen never adds or removes entries in m_gates, so looping over its keys while calling
		// it is allowed.
		foreach( var key in m_gates.Keys )
		{
			SetOpen( key, true );
		}
	}
}

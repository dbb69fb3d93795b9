/*
 * Sets the matched flag when a level wave starts whose index equals the "index" attribute. A
 * missing or negative index matches any wave.
 */
using UnityEngine;
using System.Xml;

public class GameConditionWaveStarted : GameConditionEventListener
{
	private int m_index;
	
	//===============================================
	// GC Constructor
	//===============================================
	
	public GameConditionWaveStarted(XmlNode xml) : base(xml)
	{
		// -1 when the attribute is absent, which accepts every wave.
		m_index = XMLHelper.GetAttributeInt(xml, "index", -1);
	}
	
	//===============================================
	// Public Methods
	//===============================================

	public override string GetTypeString()
	{
		return "wavestarted";
	}
	
	protected override void RegisterListeners()
	{
		EventManager.OnLevelWaveStarted += OnLevelWaveStarted;
	}
	
	protected override void ReleaseListeners()
	{
		EventManager.OnLevelWaveStarted -= OnLevelWaveStarted;
	}
	
	private void OnLevelWaveStarted(Level level, int index, bool boss)
	{
		// Level and boss flag are ignored; only the wave index is compared.
		if (index == m_index || m_index < 0)
		{
			m_matched = true;
		}
	}
}

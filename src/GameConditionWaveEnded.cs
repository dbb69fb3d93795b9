/*
 * Sets the matched flag when a level wave ends whose index equals the "index" attribute. A missing
 * or negative index matches the end of any wave.
 */
using UnityEngine;
using System.Xml;

public class GameConditionWaveEnded : GameConditionEventListener
{
	private int m_index;
	
	//===============================================
	// GC Constructor
	//===============================================
	
	public GameConditionWaveEnded(XmlNode xml) : base(xml)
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
		EventManager.OnLevelWaveEnded += OnLevelWaveEnded;
	}
	
	protected override void ReleaseListeners()
	{
		EventManager.OnLevelWaveEnded -= OnLevelWaveEnded;
	}
	
	private void OnLevelWaveEnded(Level level, int index)
	{
		// The level argument is ignored; only the wave index is compared.
		if (index == m_index || m_index < 0)
		{
			m_matched = true;
		}
	}
}

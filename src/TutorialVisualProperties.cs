/*
 * Reads a tutorial step's delay (default 0) and enter and exit animation flags (default true) from
 * an XML node's attributes. It builds one element-properties object per child node through
 * TutorialVisualElementFactory and exposes everything read-only.
 */
using System.Collections.Generic;

public class TutorialVisualProperties {

	private float m_delay;
	private bool m_animateEnter;
	private bool m_animateExit;

	private List<TutorialVisualElementProperties> m_elements;

	public TutorialVisualProperties( System.Xml.XmlNode xml ) {
		m_delay = XMLHelper.GetAttributeFloat( xml, "delay", 0f );
		m_animateEnter = XMLHelper.GetAttributeBool( xml, "animateEnter", true );
		m_animateExit = XMLHelper.GetAttributeBool( xml, "animateExit", true );

		m_elements = new List<TutorialVisualElementProperties>();

		// Every child node is passed to the factory in document order, so the list keeps that
		// order.
		foreach( System.Xml.XmlNode element in xml.ChildNodes ) {
			m_elements.Add( TutorialVisualElementFactory.GetProperties( element ) );
		}
	}

	public float delay {
		get { return m_delay; }
	}

	public bool animateEnter {
		get { return m_animateEnter; }
	}

	public bool animateExit {
		get { return m_animateExit; }
	}

	/// <summary>
	/// Returns the internal list itself, not a copy.
	/// </summary>
	public List<TutorialVisualElementProperties> elements {
		get { return m_elements; }
	}
}

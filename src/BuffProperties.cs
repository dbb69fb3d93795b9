/*
 * Holds the XML-configured fields shared by every buff type: type, duration, display text, images
 * and the name of an active visual effect. Subclasses call this constructor first and then read
 * their own attributes from the same node. BuffFactory relies on type being parsed here just as it
 * parses it, so that GetBuff's casts stay consistent.
 */
using System.Xml;
using UnityEngine;

public class BuffProperties
{
	//------------------------------------------------------------------------/
	// Attributes
	//------------------------------------------------------------------------/
	protected Buff.Type m_type;
	protected int m_duration;
	protected string m_title;
	protected string m_description;
	protected string m_hudImage;
	protected string m_menuImage;
	protected string m_activeVisualEffect;

	//------------------------------------------------------------------------/
	// Properties
	//------------------------------------------------------------------------/
	public BuffProperties(XmlNode xml) {
		// Parsed like in BuffFactory.GetProperties, so the stored type matches the subclass that
		// was constructed.
		m_type = Buff.ParseType(XMLHelper.GetAttributeString(xml, "type", string.Empty));
		// Passes 0 as the default for duration; some buffs, such as the health and mana buffs,
		// ignore this value.
		m_duration = XMLHelper.GetAttributeInt(xml, "duration", 0);
		m_title = XMLHelper.GetAttributeString(xml, "title", string.Empty);
		m_description = XMLHelper.GetAttributeString(xml, "description", string.Empty);
		m_hudImage = XMLHelper.GetAttributeString(xml, "hudImage", string.Empty);
		m_menuImage = XMLHelper.GetAttributeString(xml, "menuImage", string.Empty);
		// A name that DamageBuff hands to VisualEffectManager.Play when it activates.
		m_activeVisualEffect = XMLHelper.GetAttributeString(xml, "activeVisualEffect", string.Empty);
	}

	public Buff.Type type {
		get { return m_type; }
	}

	public int duration {
		get { return m_duration; }
	}

	/// <summary>
	/// A single numeric summary of the buff; subclasses return their factor or amount, and the base
	/// and aiming-assist buffs return 0.
	/// </summary>
	public virtual float value {
		get { return 0f; }
	}

	public string title {
		get { return m_title; }
	}

	public string description {
		get { return m_description; }
	}

	public string hudImage {
		get { return m_hudImage; }
	}

	public string menuImage {
		get { return m_menuImage; }
	}

	public string activeVisualEffect {
		get { return m_activeVisualEffect; }
	}
}

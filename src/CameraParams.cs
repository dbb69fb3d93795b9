/*
 * Holds one camera layer's settings, read from an XML Params node or built in code for the
 * fallback DEFAULT layer. Every value is fixed at construction except shakeModifier, which
 * CameraManager overwrites on every push. One instance can sit in the table and in the stack at
 * once, so that value is shared.
 */
using UnityEngine;
using System.Xml;

public class CameraParams
{
	private CameraManager.Event m_event;
	/// <summary>
	/// A layer needs equal or higher priority than the current top to be pushed or set.
	/// </summary>
	private int m_priority;
	private CameraManager.FocusMode m_focusMode;

	private float m_transitionDuration;
	/// <summary>
	/// Seconds the layer stays on top before auto-popping; 0 or less means it never expires by
	/// time.
	/// </summary>
	private float m_sequenceDuration;
	/// <summary>
	/// Divides the base size: 2 doubles the zoom and 0.5 halves it.
	/// </summary>
	private float m_zoomFactor;

	private float m_panSmoothing;

	private float m_shakeIntensity;
	private float m_shakeDuration;

	/// <summary>
	/// Longest combo that still triggers the layer for attack events; 0 or less means no limit.
	/// </summary>
	private int m_count;

	/// <summary>
	/// Share of the enemy's initial hit points at which impact shake reaches full strength; 0 or
	/// less turns off the scaling.
	/// </summary>
	private float m_damageCap;

	/// <summary>
	/// Runtime multiplier on shakeIntensity, 1 unless a hit handler sets it.
	/// </summary>
	private float m_shakeModifier;

	//---------------------------------------------------------------------------------------------------------------------

	public CameraParams(XmlNode xml)
	{
		// Event & priority
		m_event = CameraManager.ParseEvent(XMLHelper.GetAttributeString(xml, "event"));
		m_priority = XMLHelper.GetAttributeInt(xml, "priority");

		// Focus mode
		m_focusMode = CameraManager.ParseFocusMode(XMLHelper.GetAttributeString(xml, "focusMode"));

		// Transitions
		m_transitionDuration = XMLHelper.GetAttributeFloat(xml, "transitionDuration");
		// Passes -1 as the default, so a layer expires by time only when its XML sets a positive
		// duration.
		m_sequenceDuration = XMLHelper.GetAttributeFloat(xml, "sequenceDuration", -1f);
		m_zoomFactor = XMLHelper.GetAttributeFloat(xml, "zoomFactor");

		// Pan
		m_panSmoothing = XMLHelper.GetAttributeFloat(xml, "panSmoothing");

		// Misc
		m_shakeIntensity = XMLHelper.GetAttributeFloat(xml, "shakeIntensity");
		m_shakeDuration = XMLHelper.GetAttributeFloat(xml, "shakeDuration");
		m_count = XMLHelper.GetAttributeInt(xml, "count");
		m_damageCap = XMLHelper.GetAttributeFloat(xml, "damageCap");

		// Stateless attributes
		m_shakeModifier = 1f;
	}

	//---------------------------------------------------------------------------------------------------------------------

	public CameraParams(CameraManager.Event eventType, float transitionDuration, float zoomFactor)
	{
		// Event & priority
		m_event = eventType;
		// Priority 0, no focus, no shake and no sequence limit, so the code-built layer stays
		// until replaced.
		m_priority = 0;

		// Focus mode
		m_focusMode = CameraManager.FocusMode.NONE;

		// Transitions
		m_transitionDuration = transitionDuration;
		m_sequenceDuration = -1f;
		m_zoomFactor = zoomFactor;

		// Pan
		m_panSmoothing = 0f;

		// Misc
		m_shakeIntensity = 0f;
		m_shakeDuration = 0f;

		m_count = 0;

		m_damageCap = 0f;

		// Stateless attributes
		m_shakeModifier = 1f;
	}

	//---------------------------------------------------------------------------------------------------------------------

	public CameraManager.Event eventType
	{
		get { return m_event; }
	}

	//---------------------------------------------------------------------------------------------------------------------

	public int priority
	{
		get { return m_priority; }
	}

	//---------------------------------------------------------------------------------------------------------------------

	public CameraManager.FocusMode focusMode
	{
		get { return m_focusMode; }
	}

	//---------------------------------------------------------------------------------------------------------------------

	public float transitionDuration
	{
		get { return m_transitionDuration; }
	}

	//---------------------------------------------------------------------------------------------------------------------

	public float sequenceDuration
	{
		get { return m_sequenceDuration; }
	}

	//---------------------------------------------------------------------------------------------------------------------

	public float zoomFactor
	{
		get { return m_zoomFactor; }
	}

	//---------------------------------------------------------------------------------------------------------------------

	public float panSmoothing
	{
		get { return m_panSmoothing; }
	}

	//---------------------------------------------------------------------------------------------------------------------

	public float shakeIntensity
	{
		get { return m_shakeIntensity; }
	}

	//---------------------------------------------------------------------------------------------------------------------

	public float shakeDuration
	{
		get { return m_shakeDuration; }
	}

	//---------------------------------------------------------------------------------------------------------------------

	public int count
	{
		get { return m_count; }
	}

	//---------------------------------------------------------------------------------------------------------------------

	public float damageCap
	{
		get { return m_damageCap; }
	}

	//---------------------------------------------------------------------------------------------------------------------

	public float shakeModifier
	{
		get { return m_shakeModifier; }
		// Written by CameraManager on every push; changing it affects every place holding this
		// instance.
		set { m_shakeModifier = value; }
	}
}

// Stand-in for NGUI: UIButtonColor, a button's state (normal, hover, pressed, disabled) and the colour it gives its target widget.
using UnityEngine;

public class UIButtonColor : UIWidgetContainer
{
	public enum State
	{
		Normal,
		Hover,
		Pressed,
		Disabled,
	}

	/// <summary>The object whose widget takes the state's colour (this object when not set).</summary>
	public GameObject tweenTarget;
	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);

	protected State m_state = State.Normal;
	private bool m_defaultColorSet;
	private Color m_defaultColor;

	public State state
	{
		get { return m_state; }
		set { SetState(value, false); }
	}

	/// <summary>The target widget's colour in the normal state (its colour when first asked).</summary>
	public Color defaultColor
	{
		get
		{
			if (!m_defaultColorSet)
			{
				UIWidget w = targetWidget;
				m_defaultColor = (w != null) ? w.color : Color.white;
				m_defaultColorSet = true;
			}
			return m_defaultColor;
		}
		set
		{
			m_defaultColor = value;
			m_defaultColorSet = true;
		}
	}

	protected UIWidget targetWidget
	{
		get
		{
			GameObject go = (tweenTarget != null) ? tweenTarget : gameObject;
			return go.GetComponent<UIWidget>();
		}
	}

	protected virtual void Awake()
	{
		// Keeps the widget's colour of the normal state before any state change colours it.
		m_defaultColor = defaultColor;
	}

	/// <summary>The press message: pressed while the finger is down, normal again when it lifts.</summary>
	protected virtual void OnPress(bool isPressed)
	{
		if (enabled && m_state != State.Disabled)
		{
			SetState(isPressed ? State.Pressed : State.Normal, false);
		}
	}

	protected virtual void SetState(State state, bool instant)
	{
		if (m_state == state)
		{
			return;
		}
		Color normal = defaultColor;
		m_state = state;
		UIWidget w = targetWidget;
		if (w == null)
		{
			return;
		}
		switch (state)
		{
			case State.Hover: w.color = hover; break;
			case State.Pressed: w.color = pressed; break;
			case State.Disabled: w.color = disabledColor; break;
			default: w.color = normal; break;
		}
	}
}

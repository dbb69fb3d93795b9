/*
 * Renders a clan chat text message as a speech bubble whose side, tint, name label and size depend
 * on who sent it. Create instantiates the prefab, and Init binds the child widgets and wires every
 * child button to OnClick. Show stores the message and calls Refresh, which lays out the bubble,
 * sets the text and sizes the background and collider from the label's height. Update re-renders
 * the timestamp label about once per second, and clicks report the sender id to the callback
 * supplied at creation.
 */
using System;
using UnityEngine;

public class ClanChatScreenTextElement : ClanChatScreenElement
{
	/// <summary>
	/// Extra height added to the text label's height to get the bubble background's height.
	/// </summary>
	private const int BACKGROUND_HEIGHT_OFFET = 120;

	/// <summary>
	/// Extra height added to the text label's height to get the click collider's height, 40 more
	/// than the background.
	/// </summary>
	private const int COLLIDER_HEIGHT_OFFET = 160;

	private const float TIMESTAMP_REFRESH_INTERVAL = 1f;

	private const string PREFAB_PATH = "Prefabs/UI/Clans/Chat/ClanChatScreenTextElement";

	private static readonly Vector3 CONTENT_POSITION_SELF = new Vector3(0f, 0f, 0f);

	/// <summary>
	/// Bubbles from other players sit 117 units left of the local player's bubbles.
	/// </summary>
	private static readonly Vector3 CONTENT_POSITION_OTHER = new Vector3(-117f, 0f, 0f);

	private static readonly Vector3 TAIL_POSITION_SELF = new Vector3(443f, -68f, 0f);

	/// <summary>
	/// Tail position for other players; Refresh also mirrors the tail with an x scale of -1.
	/// </summary>
	private static readonly Vector3 TAIL_POSITION_OTHER = new Vector3(-308f, -68f, 0f);

	private static readonly Color32 COLOR_SELF = new Color32((byte)165, byte.MaxValue, byte.MaxValue, byte.MaxValue);

	private static readonly Color32 COLOR_OTHER = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);

	private ClanChatTextMessage m_message;

	private GameObject m_contentContainer;

	private UISprite m_background;

	private UISprite m_tail;

	private UILabel m_playerNameLabel;

	private UILabel m_timestampLabel;

	private UILabel m_textLabel;

	private BoxCollider m_collider;

	private ClickCallback m_clickCallback;

	/// <summary>
	/// Time of the last timestamp redraw, used by Update to throttle redraws.
	/// </summary>
	private DateTime m_lastTimestampRefresh;

	public static ClanChatScreenTextElement Create(Transform parent, ClickCallback clickCallack)
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(Utils.GetResource(PREFAB_PATH) as GameObject) as GameObject;
		gameObject.transform.parent = parent;
		gameObject.transform.localPosition = Vector3.zero;
		gameObject.transform.localScale = Vector3.one;
		ClanChatScreenTextElement clanChatScreenTextElement = gameObject.AddComponent<ClanChatScreenTextElement>();
		clanChatScreenTextElement.Init(clickCallack);
		return clanChatScreenTextElement;
	}

	public override void Show(ClanChatMessage message)
	{
		m_message = message as ClanChatTextMessage;
		if (m_message == null)
		{
			base.gameObject.SetActive(false);
			return;
		}
		Refresh();
		base.gameObject.SetActive(true);
	}

	public override void Hide()
	{
		m_message = null;
		base.gameObject.SetActive(false);
	}

	public void Update()
	{
		// Redraws only when at least one second has passed, so a relative timestamp stays current
		// without rebuilding the label every frame.
		if ((DateTime.Now - m_lastTimestampRefresh).TotalSeconds >= 1.0)
		{
			RefreshTimestamp();
		}
	}

	public override void Refresh()
	{
		if (m_message == null)
		{
			return;
		}
		// A message counts as the local player's own only when the manager exists and the sender
		// id equals its id; otherwise the other-player layout is used.
		if (GameSparksManager.instance != null && m_message.senderID == GameSparksManager.instance.gsid)
		{
			m_contentContainer.transform.localPosition = CONTENT_POSITION_SELF;
			// The tail scale must be reset here because a reused element may still carry the
			// mirrored scale from an other-player message.
			m_tail.transform.localScale = Vector3.one;
			m_tail.transform.localPosition = TAIL_POSITION_SELF;
			m_background.color = COLOR_SELF;
			m_tail.color = COLOR_SELF;
			// Own messages show a localized label instead of the sender's display name.
			m_playerNameLabel.text = StringManager.Instance.GetString("CLAN_CHAT_TEXT_MESSAGE_YOU");
		}
		else
		{
			m_contentContainer.transform.localPosition = CONTENT_POSITION_OTHER;
			m_tail.transform.localScale = new Vector3(-1f, 1f, 1f);
			m_tail.transform.localPosition = TAIL_POSITION_OTHER;
			m_background.color = COLOR_OTHER;
			m_tail.color = COLOR_OTHER;
			m_playerNameLabel.text = m_message.senderDisplayName;
		}
		RefreshTimestamp();
		m_textLabel.text = m_message.text;
		// The label height must be current before sizing, so the text is assigned first; a 40-unit
		// label gives a 160-unit background.
		m_background.height = m_textLabel.height + 120;
		m_collider.size = new Vector3(m_collider.size.x, (float)m_textLabel.height + 160f, m_collider.size.z);
		// Setting the center to minus half the height makes the box span from the element's origin
		// downward, for example from 0 to -200 for a 200-unit collider.
		m_collider.center = new Vector3(m_collider.center.x, (0f - m_collider.size.y) / 2f, m_collider.center.z);
	}

	public override void OnMessageUpdated(ClanChatMessage message)
	{
	}

	public override ClanChatMessage message
	{
		get
		{
			return m_message;
		}
	}

	private void RefreshTimestamp()
	{
		m_lastTimestampRefresh = DateTime.Now;
		// Resets the throttle clock and formats the message timestamp through the base class.
		m_timestampLabel.text = GetTimestampString(m_message.timestamp);
	}

	private void Init(ClickCallback clickCallack)
	{
		Utils.BindGameObject(ref m_contentContainer, "ContentContainer", base.transform);
		Utils.BindComponent(ref m_background, "Background", base.transform);
		Utils.BindComponent(ref m_tail, "Tail", base.transform);
		Utils.BindComponent(ref m_playerNameLabel, "PlayerNameLabel", base.transform);
		Utils.BindComponent(ref m_timestampLabel, "TimestampLabel", base.transform);
		Utils.BindComponent(ref m_textLabel, "TextLabel", base.transform);
		m_collider = GetComponentInChildren<BoxCollider>();
		m_clickCallback = clickCallack;
		// Buttons on inactive children are included, so all of them report clicks.
		UIButton[] componentsInChildren = GetComponentsInChildren<UIButton>(true);
		foreach (UIButton uIButton in componentsInChildren)
		{
			uIButton.onClick.Add(new EventDelegate(OnClick));
		}
	}

	private void OnClick()
	{
		if (m_clickCallback != null)
		{
			// Passes an empty string instead of a sender id when no message is shown.
			m_clickCallback(this, (m_message != null) ? m_message.senderID : string.Empty);
		}
	}
}

/*
 * Builds one inbox system-message entry inside a UITable and lays it out for the current language.
 * Create instantiates the prefab, names it after the message id and calls Init. Init binds the
 * child widgets, routes the more-info button click to the owner's callback and calls Refresh.
 * Refresh stacks an optional image, the body text and an optional button downward, adding up their
 * heights. It then sizes the background and its collider to fit everything.
 */
using UnityEngine;

[SelectionBase]
public class InboxSystemMessageElement : MonoBehaviour
{
	public delegate void ClickCallback(SystemMessageProperties message);
	
	private	static readonly Color32 BODY_TEXT_NORMAL_COLOR = new Color32(255, 255, 255, 255);
	private static readonly Color32 BODY_TEXT_HIGHLIGHT_COLOR = new Color32(254, 227, 0, 255);
	/// <summary>
	/// This padding is added to the collider's y size only after the collider has been fitted to
	/// the background.
	/// </summary>
	private static readonly Vector3 COLLIDER_SIZE_PADDING = new Vector3(0f, 40f, 0f);

	private const float IMAGE_PADDING_Y = 20f;
	private const float BODY_OFFSET_Y = 0f;
	private const float MORE_INFO_BUTTON_OFFSET_Y = 215f;
	private const float MORE_INFO_BUTTON_PADDING_Y = 90f;
	private const float BACKGROUND_PADDING_Y = 195f;

	private const string DEFAULT_BUTTON_STRING_ID = "POPUP_INBOX_SYSTEM_MESSAGES_MORE_INFO_TEXT";
	private const string PREFAB_PATH = "Prefabs/UI/Inbox/InboxSystemMessageElement";
	
	private SystemMessageProperties m_message;
	
	private ClickCallback 	m_clickCallback;
	
	private UITable			m_parentTable;
	private UITexture		m_background;	// Set in UI editor
	private UILabel			m_titleLabel; // Set in UI editor
	private UITexture		m_image; // Set in UI editor
	private MenuTextureFromHatch m_imageDownloader; // Set in UI editor
	private UILabel			m_bodyLabel; // Set in UI editor
	private UIButton		m_moreInfoButton; // Set in UI editor
	private UILabel			m_moreInfoButtonLabel;
	
	public static InboxSystemMessageElement Create(UITable parentTable, SystemMessageProperties props, ClickCallback clickCallback)
	{
		GameObject obj = Instantiate(Utils.GetResource(PREFAB_PATH) as GameObject) as GameObject;
		obj.transform.parent = parentTable.transform;
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localScale = Vector3.one;
		obj.name = string.Format("{0}", props.id);
		
		InboxSystemMessageElement el = obj.AddComponent<InboxSystemMessageElement>();
		el.Init(parentTable, props, clickCallback);
		return el;
	}
	
	public void Refresh()
	{
		// Refresh returns and keeps the previous layout when there is no message, no entry for the
		// current language, or a null entry.
		if (m_message == null || !m_message.content.ContainsKey(StringManager.Instance.currentLanguageID) || m_message.content[StringManager.Instance.currentLanguageID] == null)
		{
			return;
		}
		
		SystemMessageContent content = m_message.content[StringManager.Instance.currentLanguageID];
		
		// verticalPos adds up how far down the content reaches. Each element is placed at its
		// negated value.
		float verticalPos = 0f;
		m_titleLabel.text = content.title;
		
		if (!string.IsNullOrEmpty(content.imagePath))
		{
			m_image.gameObject.SetActive(true);
			
			m_imageDownloader.Download(content.imagePath);
			
			m_image.width = (int)content.imageSize.x;
			m_image.height = (int)content.imageSize.y;

			m_image.transform.localPosition = Vector3.zero;

			// For example, an image 200 high moves the body down to 220.
			verticalPos += m_image.height + IMAGE_PADDING_Y;
		}
		else
		{
			m_image.gameObject.SetActive(false);
		}
		
		// Escape characters
		string bodyContent = m_message.content[StringManager.Instance.currentLanguageID].body;
		// In the body text, "{" closes the current color and opens the highlight color, and "}"
		// switches back to the normal color. So "Get {50} gems" shows 50 highlighted, and the
		// whole text is wrapped in the normal color.
		bodyContent = bodyContent.Replace("{", "[-][" + NGUIText.EncodeColor(BODY_TEXT_HIGHLIGHT_COLOR) + "]");
		bodyContent = bodyContent.Replace("}", "[-][" + NGUIText.EncodeColor(BODY_TEXT_NORMAL_COLOR) + "]");
		m_bodyLabel.text = string.Format("[{0}]{1}[-]", NGUIText.EncodeColor(BODY_TEXT_NORMAL_COLOR), bodyContent);

		m_bodyLabel.transform.localPosition = new Vector3(m_bodyLabel.transform.localPosition.x, -verticalPos, 0f);
		// Continuing the example, a body label 100 high brings verticalPos to 320.
		verticalPos += m_bodyLabel.height;
		
		if (!string.IsNullOrEmpty(m_message.content[StringManager.Instance.currentLanguageID].buttonURL))
		{
			if (!string.IsNullOrEmpty(m_message.content[StringManager.Instance.currentLanguageID].buttonText))
			{
				m_moreInfoButtonLabel.text = m_message.content[StringManager.Instance.currentLanguageID].buttonText;
			}
			else
			{
				m_moreInfoButtonLabel.text = StringManager.Instance.GetString(DEFAULT_BUTTON_STRING_ID);
			}
			
			m_moreInfoButton.gameObject.SetActive(true);
			// With verticalPos at 320, the button sits at y -535, and verticalPos then grows by 90
			// to 410.
			m_moreInfoButton.transform.localPosition = new Vector3(m_moreInfoButton.transform.localPosition.x, -verticalPos - MORE_INFO_BUTTON_OFFSET_Y, 0f);
			
			verticalPos += MORE_INFO_BUTTON_PADDING_Y;
		}
		else
		{
			m_moreInfoButton.gameObject.SetActive(false);
		}

		// In the example, the background height becomes round(410 + 195) = 605.
		m_background.height = Mathf.RoundToInt(verticalPos + BACKGROUND_PADDING_Y);
		
		// Ensure that the collider is of appropriate size.
		NGUITools.UpdateWidgetCollider(m_background.gameObject);
		
		// Add additional padding to the Collider to enable scrolling
		m_background.GetComponent<BoxCollider>().size += COLLIDER_SIZE_PADDING;
	}
	
	public SystemMessageProperties message
	{
		get { return m_message; }
	}
	
	private void Update()
	{
	}
	
	private void Init(UITable parentTable, SystemMessageProperties props, ClickCallback clickCallback)
	{
		m_parentTable = parentTable;
		m_message = props;
		
		m_clickCallback = clickCallback;
		
		Utils.BindComponent(ref m_background, "Background", transform);
		Utils.BindComponent(ref m_titleLabel, "TitleLabel", transform);
		Utils.BindComponent(ref m_bodyLabel, "BodyLabel", transform);
		Utils.BindComponent(ref m_moreInfoButton, "MoreInfoButton", transform);
		// The button label is searched for under the more-info button, so MoreInfoButton must be
		// bound first.
		Utils.BindComponent(ref m_moreInfoButtonLabel, "Label", m_moreInfoButton.transform);
		Utils.BindComponent(ref m_bodyLabel, "BodyLabel", transform);
		Utils.BindComponent(ref m_image, "ImageTexture", transform);
		Utils.BindComponent(ref m_imageDownloader, "ImageTexture", transform);

		m_moreInfoButton.onClick.Add(new EventDelegate(OnButtonClicked));
		
		Refresh();
	}
	
	private void OnButtonClicked()
	{
		if (m_clickCallback != null)
		{
			m_clickCallback(m_message);
		}
	}
}

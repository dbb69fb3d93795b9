/*
 * A single row in the received-gifts list. Create instantiates the prefab under a parent, adds
 * this component and calls Init. Init binds the child widgets, wires the SendButton click to pass
 * this item to the receive callback, and calls Refresh. Refresh fills in the sender's name, the
 * icon and the localised description, then starts a coroutine that downloads the sender's
 * portrait.
 */
using System.Collections;
using UnityEngine;

[SelectionBase]
public class InboxReceiveGiftPopupItem : MonoBehaviour
{
	public delegate void ReceiveCallback(InboxReceiveGiftPopupItem giftPopupItem);

	private const float ICON_SCALE = 0.6f;

	private const string PREFAB_PATH = "Prefabs/UI/Inbox/InboxReceiveGiftItem";

	private FacebookGift m_gift;

	private UITexture m_portrait;
	private UISprite m_giftIcon;
	private UILabel m_nameLabel;
	private UILabel m_descriptionLabel;
	private UISprite m_background;
	private UIButton m_sendButton;

	private ReceiveCallback m_receiveCallback;

	/// <summary>
	/// Set when the download coroutine ends, whether or not a portrait was loaded.
	/// </summary>
	private bool m_isImageSet;

	public static InboxReceiveGiftPopupItem Create(Transform parent, FacebookGift gift, ReceiveCallback receiveCallback)
	{
		GameObject instance = Object.Instantiate(Utils.GetResource(PREFAB_PATH, true) as GameObject);
		// Resets local position and scale so the row sits at the parent's origin at unit scale.
		instance.transform.parent = parent;
		instance.transform.localPosition = Vector3.zero;
		instance.transform.localScale = Vector3.one;

		InboxReceiveGiftPopupItem item = instance.AddComponent<InboxReceiveGiftPopupItem>();
		item.Init(gift, receiveCallback);

		return item;
	}

	public void Refresh()
	{
		m_nameLabel.text = m_gift.sender.facebookDisplayName;
		if (m_gift.type == FacebookGift.Type.STAMINA)
		{
			m_giftIcon.spriteName = "UI_Store_Icon_Stamina";
			m_giftIcon.MakePixelPerfect();
			m_giftIcon.transform.localScale = Vector3.one * ICON_SCALE;
			// Chooses the singular or plural string key by amount; the amount is format argument
			// 0. Gift types other than stamina and gacha token get an empty description and keep
			// their icon.
			if (m_gift.amount == 1)
				m_descriptionLabel.text = string.Format(StringManager.Instance.GetString("POPUP_INBOX_RECEIVE_GIFTS_SENT_STAMINA__SINGLE_TEXT"), m_gift.amount);
			else
				m_descriptionLabel.text = string.Format(StringManager.Instance.GetString("POPUP_INBOX_RECEIVE_GIFTS_SENT_STAMINA_PLURAL_TEXT"), m_gift.amount);
		}
		else if (m_gift.type == FacebookGift.Type.GACHA_TOKEN)
		{
			m_giftIcon.spriteName = "UI_Gacha_Token_Icon";
			m_giftIcon.MakePixelPerfect();
			m_giftIcon.transform.localScale = Vector3.one * ICON_SCALE;
			if (m_gift.amount == 1)
				m_descriptionLabel.text = string.Format(StringManager.Instance.GetString("POPUP_INBOX_RECEIVE_GIFTS_SENT_GACHA_TOKEN_SINGLE_TEXT"), m_gift.amount);
			else
				m_descriptionLabel.text = string.Format(StringManager.Instance.GetString("POPUP_INBOX_RECEIVE_GIFTS_SENT_GACHA_TOKEN_PLURAL_TEXT"), m_gift.amount);
		}
		else
		{
			m_descriptionLabel.text = string.Empty;
		}

		// Each Refresh starts another download coroutine.
		StartCoroutine(DownloadImage());
		// Names the GameObject after the sender.
		this.name = m_gift.sender.facebookDisplayName;
	}

	public FacebookGift gift
	{
		get { return m_gift; }
	}

	private IEnumerator DownloadImage()
	{
		// Waits a frame at a time until the gift has a sender. Portrait loading is skipped if the
		// gift is null.
		while(m_gift != null && m_gift.sender == null)
			yield return null;

		if (m_gift != null)
		{
			if (!string.IsNullOrEmpty(m_gift.sender.facebookPortraitURL))
			{
				WWW www = new WWW(m_gift.sender.facebookPortraitURL);
				yield return www;
				// On a download error the portrait is left unchanged. Otherwise the image goes
				// into a square RGB24 texture without mipmaps, sized by
				// FriendManager.FRIEND_TEXTURE_SIZE.
				if (string.IsNullOrEmpty(www.error))
				{
					Texture2D tex = new Texture2D(FriendManager.FRIEND_TEXTURE_SIZE, FriendManager.FRIEND_TEXTURE_SIZE, TextureFormat.RGB24, false);
					www.LoadImageIntoTexture(tex);
					m_portrait.mainTexture = tex;
				}
			}
		}

		m_isImageSet = true;
	}

	private void Init(FacebookGift gift, ReceiveCallback sendCallbackback)
	{
		m_gift = gift;
		m_receiveCallback = sendCallbackback;

		Utils.BindComponent<UITexture>(ref m_portrait, "Portrait", transform);
		Utils.BindComponent<UISprite>(ref m_giftIcon, "GiftIcon", transform);
		Utils.BindComponent<UILabel>(ref m_nameLabel, "NameLabel", transform);
		Utils.BindComponent<UILabel>(ref m_descriptionLabel, "DescriptionLabel", transform);
		Utils.BindComponent<UIButton>(ref m_sendButton, "SendButton", transform);
		Utils.BindComponent<UISprite>(ref m_background, "Background", transform);

		// A click calls the stored receive callback with this item, and does nothing if the
		// callback is null.
		m_sendButton.onClick.Add(new EventDelegate(OnReceiveButtonClicked));

		Refresh();
	}

	private void OnReceiveButtonClicked()
	{
		if (m_receiveCallback != null)
		{
			m_receiveCallback(this);
		}
	}
}

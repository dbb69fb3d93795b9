/*
 * Builds and drives one friend row in the send-gift list: a portrait, a name and a check toggle.
 * Create instantiates the row prefab under the given parent, adds this component and calls Init.
 * Init binds the child widgets, hooks the toggle and fills in the name. Enabling the row starts a
 * one-time portrait download. Every toggle change is passed to the owner's callback together with
 * the friend, so the owning tab can keep its select-all toggle in step.
 */
using UnityEngine;
using System.Collections;

[SelectionBase]
public class InboxSendGiftPopupItem : MonoBehaviour
{
	public delegate void ToggleCallback(bool check, FacebookFriend friend);
	
	private const string PREFAB_PATH = "Prefabs/UI/Inbox/InboxSendGiftItem";

	private FacebookFriend			m_friend;
	
	private UITexture				m_portrait; // Set in UI editor
	private UILabel					m_nameLabel; // Set in UI editor
	private UILabel					m_descriptionLabel; // Set in UI editor
	private UISprite				m_background; // Set in UI editor
	private UIToggle				m_toggle;   // Set in UI editor
	private bool					m_isImageSet = false;

	private ToggleCallback			m_toggleCallback;

	public static InboxSendGiftPopupItem Create(Transform parent, FacebookFriend friend, ToggleCallback toggleCallback)
	{
		GameObject obj = Instantiate(Utils.GetResource(PREFAB_PATH) as GameObject) as GameObject;
		obj.transform.parent = parent;
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localScale = Vector3.one;
		
		InboxSendGiftPopupItem el = obj.AddComponent<InboxSendGiftPopupItem>();
		el.Init(friend, toggleCallback);
		return el;
	}
	
	public void Refresh()
	{
		m_nameLabel.text = m_friend.facebookDisplayName;
		
		gameObject.name = m_friend.facebookDisplayName;
	}
	
	public void OnEnable()
	{
		// m_isImageSet stops a second download when the row is disabled and enabled again after a
		// download has already finished.
		if (!m_isImageSet)
		{
			StartCoroutine(DownloadImage());
		}
	}
	
	public void ChangeToggle(bool val)
	{
		m_toggle.value = val;
	}
	
	public bool isChecked
	{
		get { return m_toggle.value; }
	}
	
	public FacebookFriend friend
	{
		get { return m_friend; }
	}
	
	private IEnumerator DownloadImage()
	{
		// This wait is needed because AddComponent in Create runs OnEnable, and so starts this
		// coroutine, before Init has assigned m_friend; the coroutine yields one frame at a time
		// until the friend is set.
		while (m_friend == null)
		{
			yield return null;
		}
		
		if (!string.IsNullOrEmpty(m_friend.facebookPortraitURL))
		{
			WWW	www = new WWW(m_friend.facebookPortraitURL);
			
			yield return www;
			
			if (string.IsNullOrEmpty(www.error))
			{
				// The texture is created at the fixed friend portrait size, and
				// LoadImageIntoTexture then fills it with the downloaded image data.
				Texture2D tex = new Texture2D(FriendManager.FRIEND_TEXTURE_SIZE, FriendManager.FRIEND_TEXTURE_SIZE, TextureFormat.ARGB32, false);
				www.LoadImageIntoTexture(tex);
				m_portrait.mainTexture = tex;
			}
		}
		
		// This flag is set even when the URL is empty or the request returns an error, so a failed
		// portrait is not requested again on a later enable.
		m_isImageSet = true;
	}
	
	private void Init(FacebookFriend friend, ToggleCallback toggleCallbackback)
	{
		m_friend = friend;
		m_toggleCallback = toggleCallbackback;
		
		Utils.BindComponent(ref m_portrait, "Portrait", transform);
		Utils.BindComponent(ref m_nameLabel, "NameLabel", transform);
		Utils.BindComponent(ref m_descriptionLabel, "DescriptionLabel", transform);
		Utils.BindComponent(ref m_toggle, "Toggle", transform);
		Utils.BindComponent(ref m_background, "Background", transform);

		// The callback fires for every value change, both from a click and from ChangeToggle, and
		// passes the new value and this row's friend.
		m_toggle.onChange.Add(new EventDelegate(OnToggleChanged));
		
		Refresh();
	}
	
	private void OnToggleChanged()
	{
		if (m_toggleCallback != null)
		{
			m_toggleCallback(m_toggle.value, m_friend);
		}
	}
}

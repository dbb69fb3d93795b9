/*
 * Shows one clan icon as a clickable texture in the icon picker. Show resolves the id to a texture
 * path and Refresh loads the texture and makes the element visible, while Hide clears both values
 * so Refresh deactivates it and drops the texture. The click callback setter also enables or
 * disables the button, and selecting an icon disables its collider so it can't be clicked again.
 */
using Fabric;
using UnityEngine;

public class ClanIconSelectionElement : MonoBehaviour
{
	public delegate void ClickCallback(ClanIconSelectionElement icon);

	public const string SELECTION_SOUND_ID = "Sound/Menus/ItemSelect";

	public const string DEFUALT_ICON_PORTRAIT = "UI/Clans/UI_Clan_Icon_000";

	private const string PREFAB_PATH = "Prefabs/UI/Clans/ClanIconSelectionElement";

	private string m_iconID;

	private string m_iconPath;

	private ClickCallback m_clickCallback;

	private bool m_selected;

	private UIButton m_button;

	private UITexture m_icon;

	private UITexture m_selectionFrame;

	private BoxCollider m_collider;

	public string iconID
	{
		get
		{
			return m_iconID;
		}
	}

	public bool selected
	{
		get
		{
			return m_selected;
		}
		set
		{
			m_selected = value;
			m_selectionFrame.gameObject.SetActive(m_selected);
			// Disabling the collider instead of the button leaves the selected icon's look
			// unchanged while blocking further clicks.
			m_collider.enabled = !m_selected;
		}
	}

	public ClickCallback clickCallback
	{
		set
		{
			m_clickCallback = value;
			// Without a callback the button is disabled, so the icon shows but does not respond.
			m_button.isEnabled = m_clickCallback != null;
		}
	}

	public static ClanIconSelectionElement Create(Transform parent)
	{
		GameObject gameObject = Object.Instantiate(Utils.GetResource(PREFAB_PATH) as GameObject) as GameObject;
		gameObject.transform.parent = parent;
		gameObject.transform.localPosition = Vector3.zero;
		gameObject.transform.localScale = Vector3.one;
		ClanIconSelectionElement clanIconSelectionElement = gameObject.AddComponent<ClanIconSelectionElement>();
		clanIconSelectionElement.Init();
		return clanIconSelectionElement;
	}

	public void Show(string id)
	{
		m_iconID = id;
		// GetPath falls back to the default icon path for unknown ids, so Show displays an icon
		// for any id.
		m_iconPath = ClanIcons.GetPath(id);
		Refresh();
	}

	public void Hide()
	{
		m_iconID = string.Empty;
		m_iconPath = string.Empty;
		Refresh();
	}

	private void Init()
	{
		m_iconID = string.Empty;
		m_iconPath = string.Empty;
		Utils.BindComponent(ref m_icon, "Icon", base.transform);
		Utils.BindComponent(ref m_selectionFrame, "SelectionFrame", base.transform);
		m_collider = GetComponentInChildren<BoxCollider>(true);
		m_button = GetComponentInChildren<UIButton>(true);
		m_button.onClick.Add(new EventDelegate(OnButtonClicked));
	}

	private void Refresh()
	{
		// Only an empty path, as set by Init and Hide, hides the element.
		if (string.IsNullOrEmpty(m_iconPath))
		{
			m_icon.mainTexture = null;
			base.gameObject.SetActive(false);
			return;
		}
		base.gameObject.SetActive(true);
		m_icon.mainTexture = Utils.GetTexture(m_iconPath) as Texture2D;
		// Each refresh starts deselected; the page selects an icon afterwards through SetSelected.
		selected = false;
	}

	private void OnButtonClicked()
	{
		Fabric.EventManager.Instance.PostEvent(SELECTION_SOUND_ID, EventAction.PlaySound, base.gameObject);
		if (m_clickCallback != null)
		{
			m_clickCallback(this);
		}
	}
}

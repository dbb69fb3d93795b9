/*
 * Shows one clan gift request option, as an evolution material with an amount or as a gacha token,
 * and locks it when the player's rank is too low. Init stores the callback and id, looks up the
 * request's properties and binds the child widgets. Refresh chooses which icon and counter to
 * show, applies the rank lock and resets selection. The selected setter and Refresh share one
 * rule: the button is enabled only when the player meets the required rank and the option is not
 * selected.
 */
using Fabric;
using UnityEngine;

public class ClanGiftRequestSelectionElement : MonoBehaviour
{
	public delegate void ClickCallback(ClanGiftRequestSelectionElement element);

	public const string SELECTION_SOUND_ID = "Sound/Menus/ItemSelect";

	private const string PREFAB_PATH = "Prefabs/UI/Clans/ClanGiftRequestSelectionElement";

	private string m_giftRequestID;

	private ClanGiftRequestProperties m_properties;

	private ClickCallback m_clickCallback;

	private bool m_selected;

	private UIButton m_button;

	private UISprite m_materialIcon;

	private UISprite m_gachaTokenIcon;

	public GameObject m_counterContainer;

	private UILabel m_counterLabel;

	private GameObject m_lockedContainer;

	private UILabel m_lockedLabel;

	private UISprite m_selectionFrame;

	private BoxCollider m_collider;

	public string giftRequestID
	{
		get
		{
			return m_giftRequestID;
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
			// A rank below the requirement keeps the button disabled even when the option is
			// deselected.
			if (Profile.Instance.player.rank < m_properties.requiredRank)
			{
				m_button.isEnabled = false;
			}
			else
			{
				// A selected option cannot be clicked again until it is deselected.
				m_button.isEnabled = !m_selected;
			}
		}
	}

	public static ClanGiftRequestSelectionElement Create(Transform parent, ClickCallback callback, string id)
	{
		GameObject gameObject = Object.Instantiate(Utils.GetResource(PREFAB_PATH) as GameObject) as GameObject;
		gameObject.transform.parent = parent;
		gameObject.transform.localPosition = Vector3.zero;
		gameObject.transform.localScale = Vector3.one;
		ClanGiftRequestSelectionElement clanGiftRequestSelectionElement = gameObject.AddComponent<ClanGiftRequestSelectionElement>();
		clanGiftRequestSelectionElement.Init(callback, id);
		return clanGiftRequestSelectionElement;
	}

	public void Refresh()
	{
		// Missing properties, or a request with no gift, hide the element entirely.
		if (m_properties == null || m_properties.requestedGift == null)
		{
			base.gameObject.SetActive(false);
			return;
		}
		base.gameObject.SetActive(true);
		switch (m_properties.requestedGift.type)
		{
		case ClanGift.Type.EVOLUTION_MATERIAL:
			// The material is looked up by the request's id; when no properties are found the icon
			// keeps its previous sprite but is still shown.
			if (EvolutionMaterialManager.Instance.GetProperties(m_properties.id) != null)
			{
				m_materialIcon.spriteName = EvolutionMaterialManager.Instance.GetProperties(m_properties.id).menuImage;
			}
			m_materialIcon.gameObject.SetActive(true);
			m_gachaTokenIcon.gameObject.SetActive(false);
			// Only evolution materials show a counter, for example "3" for an amount of 3.
			m_counterLabel.text = m_properties.requestedGift.amount.ToString();
			m_counterContainer.gameObject.SetActive(true);
			break;
		case ClanGift.Type.GACHA_TOKEN:
			m_materialIcon.gameObject.SetActive(false);
			m_gachaTokenIcon.gameObject.SetActive(true);
			m_counterContainer.gameObject.SetActive(false);
			break;
		}
		if (Profile.Instance.player.rank < m_properties.requiredRank)
		{
			// The caption receives the required rank plus one, so a required rank of 4 is
			// displayed as 5.
			m_lockedLabel.text = string.Format(StringManager.Instance.GetString("BASE_LOCKED_CAPTION"), m_properties.requiredRank + 1);
			m_lockedContainer.SetActive(true);
			m_button.isEnabled = false;
		}
		else
		{
			m_lockedContainer.SetActive(false);
			m_button.isEnabled = true;
		}
		// Deselecting recomputes the button state with the same rank rule and hides the selection
		// frame.
		selected = false;
	}

	private void Init(ClickCallback callback, string id)
	{
		m_clickCallback = callback;
		m_giftRequestID = id;
		m_properties = ClanGiftManager.Instance.GetGiftRequestProperties(id);
		Utils.BindComponent(ref m_selectionFrame, "SelectionFrame", base.transform);
		Utils.BindComponent(ref m_materialIcon, "MaterialIcon", base.transform);
		Utils.BindComponent(ref m_gachaTokenIcon, "GachaTokenIcon", base.transform);
		Utils.BindGameObject(ref m_counterContainer, "CounterContainer", base.transform);
		// The counter label is searched under the counter container, so the container must be
		// bound first; the same order holds for the locked label.
		Utils.BindComponent(ref m_counterLabel, "CounterLabel", m_counterContainer.transform);
		Utils.BindGameObject(ref m_lockedContainer, "LockedContainer", base.transform);
		Utils.BindComponent(ref m_lockedLabel, "LockedLabel", m_lockedContainer.transform);
		m_button = GetComponentInChildren<UIButton>(true);
		m_button.onClick.Add(new EventDelegate(OnClick));
	}

	private void OnClick()
	{
		// The selection sound plays on every click, before the callback runs.
		Fabric.EventManager.Instance.PostEvent(SELECTION_SOUND_ID, EventAction.PlaySound, base.gameObject);
		if (m_clickCallback != null)
		{
			m_clickCallback(this);
		}
	}
}

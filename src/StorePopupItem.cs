/*
 * Builds and drives one store entry in the UI. A static factory picks a prefab by the item's
 * category, instantiates it under a parent, attaches this component, and binds its child widgets
 * by name. Init wires the widgets, the buy button and the offer end date. Refresh then copies the
 * item's icon, price, title and highlight into those widgets. For targeted offers, the countdown
 * label is recomputed every frame from the end date, and pressing buy passes the item to the
 * callback given at creation.
 */
using UnityEngine;

/// <summary>
/// A single item for sale.
/// </summary>

[SelectionBase]
public class StorePopupItem : MonoBehaviour
{
	/// <summary>
	/// Receives the item whose buy button was pressed; OnBuyButtonClicked passes the stored item
	/// and nothing else.
	/// </summary>
	public delegate void ClickCallback(StoreItem item);

	#region Public members
	/// <summary>
	/// The setter only replaces the field: the widgets keep their old content until Refresh runs,
	/// and the bindings Init chose for the old item's category and type are not redone.
	/// </summary>
	public StoreItem storeItem
	{
		get { return m_item; }
		set { m_item = value; }
	}

	/// <summary>
	/// Overload without a targeted offer, so the stored end date keeps its default DateTime value.
	/// </summary>
	public static StorePopupItem Create(Transform parent, StoreItem item, ClickCallback callback)
	{
		return Create(parent, item, null, callback);
	}

	/// <summary>
	/// Returns null and creates nothing when the item is null or its category has no prefab path.
	/// The instance gets local position zero and scale one under the parent. Init already calls
	/// Refresh, and Refresh runs once more here, so the widgets are filled twice on creation.
	/// </summary>
	public static StorePopupItem Create(Transform parent, StoreItem item, TargetedOffer targetedOffer, ClickCallback callback)
	{
		if (item == null || !PREFAB_PATH.ContainsKey(item.category))
		{
			return null;
		}

		GameObject go = Instantiate(Utils.GetResource(PREFAB_PATH[item.category], true)) as GameObject;
		go.transform.parent = parent;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;

		// The component is added at runtime rather than read from the prefab, so every widget
		// reference has to be found by child name in Init.
		StorePopupItem storePopupItem = go.AddComponent<StorePopupItem>();
		storePopupItem.Init(item, targetedOffer, callback);
		storePopupItem.Refresh();

		return storePopupItem;
	}

	/// <summary>
	/// Runs every frame, but RefreshTimerLabel returns early unless the timer label is bound, the
	/// strings are initialized and the timer container is active.
	/// </summary>
	public void Update()
	{
		// Update timer for targeted offers, if needed
		if (m_item != null && m_item.category == StoreItem.Category.TARGETED_OFFER)
		{
			RefreshTimerLabel();
		}
	}

	/// <summary>
	/// Needs Init to have run first, because the labels and icons it writes are bound there.
	/// </summary>
	public void Refresh()
	{
        // Gold items load their icon through MenuTextureFromHatch using iconPath; every other type
        // uses the item's texture directly and resizes the widget to it.
        if (m_item.type != StoreItem.Type.GOLD)
        {
            m_itemIcon.mainTexture = m_item.icon;
            m_itemIcon.MakePixelPerfect();
        }
        else
       	{
       		m_itemIconFromHatch.Download(m_item.iconPath);
       	}

		if (m_descriptionLabel != null)
		{
			m_descriptionLabel.text = m_item.description;
		}

		m_buyButtonPriceLabel.text = m_item.priceString;

		// With no title, the amount is shown with group separators in the current culture, e.g.
		// 12500 becomes "12,500" where a comma is the group separator.
		if (string.IsNullOrEmpty(m_item.title))
		{
			m_titleLabel.text = string.Format("{0:n0}", m_item.amount);
		}
		else
		{
			m_titleLabel.text = m_item.title;
		}

		// The highlight shows only when the item has one with a type other than NONE and both
		// widgets are bound; Init binds them only for items that have a highlight. A type missing
		// from HIGHLIGHT_SPRITE_NAMES keeps the prefab's sprite.
		if (m_item.highlight != null && m_highlightIcon != null && m_highlightLabel != null && m_item.highlight.type != StoreItemHighlight.Type.NONE)
		{
			if (HIGHLIGHT_SPRITE_NAMES.ContainsKey(m_item.highlight.type))
			{
				m_highlightIcon.spriteName = HIGHLIGHT_SPRITE_NAMES[m_item.highlight.type];
			}

			m_highlightLabel.text = m_item.highlight.text0;
			m_highlightIcon.gameObject.SetActive(true);
			m_highlightLabel.gameObject.SetActive(true);

			// Targeted offers may have a second label
			if (m_item.category == StoreItem.Category.TARGETED_OFFER && m_highlightLabel2 != null)
			{
				m_highlightLabel2.text = m_item.highlight.text1;
				m_highlightLabel2.gameObject.SetActive(true);
			}
		}
		else
		{
			// Each widget is hidden on its own, since any of them may be unbound.
			if (m_highlightIcon != null)
			{
				m_highlightIcon.gameObject.SetActive(false);
			}

			if (m_highlightLabel != null)
			{
				m_highlightLabel.gameObject.SetActive(false);
			}

			if (m_highlightLabel2 != null)
			{
				m_highlightLabel2.gameObject.SetActive(false);
			}
		}

		// Targeted offers have a timer displayed
		if (m_item != null && m_item.category == StoreItem.Category.TARGETED_OFFER)
		{
			RefreshTimerLabel();
		}

		name = m_item.id;
	}
	#endregion

	#region Private members
	/// <summary>
	/// The item on display; Refresh, Update and the click handler all read it.
	/// </summary>
	private StoreItem m_item;

	private UITexture m_itemIcon;
	private UISprite m_currencyIcon;
	private UILabel m_titleLabel;
	private UILabel m_descriptionLabel;
	private UISprite m_highlightIcon;
	private UILabel m_highlightLabel;
	private UILabel m_highlightLabel2;
	private GameObject m_timerContainer;
	private UILabel m_timerLabel;
	private MenuTextureFromHatch m_itemIconFromHatch;
	private UIButton m_buyButton;
	private GameObject m_buyButtonCreditsContainer;
	private GameObject m_buyButtonRealMoneyContainer;
	private UISprite m_buyButtonPriceIcon;
	private UILabel m_buyButtonPriceLabel;

	private ClickCallback m_clickCallback;

	/// <summary>
	/// End of the targeted offer, counted down by RefreshTimerLabel; it stays default(DateTime)
	/// when Create gets no offer.
	/// </summary>
	private System.DateTime m_endDate;

	/// <summary>
	/// Maps a category to its prefab resource path; a category with no entry here makes Create
	/// return null.
	/// </summary>
	private static readonly System.Collections.Generic.Dictionary<StoreItem.Category, string> PREFAB_PATH = new System.Collections.Generic.Dictionary<StoreItem.Category, string>() {
			{ StoreItem.Category.DEFAULT, "Prefabs/UI/Store/StorePopupItem" },
			{ StoreItem.Category.SPECIAL, "Prefabs/UI/Store/StorePopupItemSpecial" },
			{ StoreItem.Category.TARGETED_OFFER, "Prefabs/UI/Store/StorePopupItemTargetedOffer" }
		};

	/// <summary>
	/// Indexed directly in Init for non-targeted items, so the type of every such item needs an
	/// entry here.
	/// </summary>
	private static readonly System.Collections.Generic.Dictionary<StoreItem.Type, string> CURRENCY_ICON_SPRITE_NAMES = new System.Collections.Generic.Dictionary<StoreItem.Type, string>() {
			{ StoreItem.Type.GOLD, "UI_Top_Bar_Icon_Gold" },
			{ StoreItem.Type.STAMINA, "UI_Top_Bar_Icon_Stamina" },
			{ StoreItem.Type.CREDITS, "UI_Top_Bar_Icon_Credit" }
		};


	/// <summary>
	/// Highlight types with no entry here keep whatever sprite the prefab already has.
	/// </summary>
	private static readonly System.Collections.Generic.Dictionary<StoreItemHighlight.Type, string> HIGHLIGHT_SPRITE_NAMES = new System.Collections.Generic.Dictionary<StoreItemHighlight.Type, string>() {
			{ StoreItemHighlight.Type.RIBBON_1, "UI_Store_Item_Badge_00" },
			{ StoreItemHighlight.Type.RIBBON_2, "UI_Store_Item_Badge_01" },
			{ StoreItemHighlight.Type.BADGE, "UI_Store_Item_Badge_02" }
		};

	/// <summary>
	/// Binds widgets by child name and chooses the set by category: targeted offers get a timer
	/// container and label, and every other category gets a currency icon and a description. The
	/// buy button must be bound before the containers under it, and both containers before the
	/// price label that lives in one of them.
	/// </summary>
	private void Init(StoreItem item, TargetedOffer targetedOffer, ClickCallback callback)
	{
		m_item = item;
		m_clickCallback = callback;

		Utils.BindComponent<UITexture>(ref m_itemIcon, "ItemIcon", transform);

		// Targeted offers have some different sprite names
		if (item.category != StoreItem.Category.TARGETED_OFFER)
		{
			Utils.BindComponent<UISprite>(ref m_currencyIcon, "CurrencyIcon", transform);
			Utils.BindComponent<UILabel>(ref m_descriptionLabel, "DescriptionLabel", transform);
		}
		else
		{
			Utils.BindGameObject(ref m_timerContainer, "TimerContainer", transform);
			Utils.BindComponent<UILabel>(ref m_timerLabel, "TimerLabel", m_timerContainer.transform);
		}

		Utils.BindComponent<UILabel>(ref m_titleLabel, "TitleLabel", transform);
		m_itemIconFromHatch = m_itemIcon.gameObject.GetComponent<MenuTextureFromHatch>();
		Utils.BindComponent<UIButton>(ref m_buyButton, "BuyButton", transform);
		Utils.BindGameObject(ref m_buyButtonCreditsContainer, "BuyButtonCreditsContainer", m_buyButton.transform);
		Utils.BindGameObject(ref m_buyButtonRealMoneyContainer, "BuyButtonRealMoneyContainer", m_buyButton.transform);
		Utils.BindComponent<UISprite>(ref m_buyButtonPriceIcon, "ButtonPriceIcon", m_buyButton.transform);
		// The price label is looked up inside the container that the item's price shows in: credits
		// items under the real-money container and everything else under the credits one.
		Utils.BindComponent<UILabel>(ref m_buyButtonPriceLabel, "ButtonPriceLabel", (item.type == StoreItem.Type.CREDITS) ? m_buyButtonRealMoneyContainer.transform : m_buyButtonCreditsContainer.transform);

		// Highlight widgets are bound only when the item has a highlight, which is why Refresh
		// null-checks them.
		if (m_item.highlight != null)
		{
			Utils.BindComponent<UISprite>(ref m_highlightIcon, "HighlightIcon", transform);
			Utils.BindComponent<UILabel>(ref m_highlightLabel, "HighlightLabel", transform);

			// Safe binding, who knows where this method is used (also has checks for the labels' existence)
			if (item.category == StoreItem.Category.TARGETED_OFFER)
			{
				Utils.BindComponent<UILabel>(ref m_highlightLabel2, "HighlightLabel2", transform);
			}
		}

		// Only credits items show the real-money container.
		m_buyButtonCreditsContainer.SetActive(item.type != StoreItem.Type.CREDITS);
		m_buyButtonRealMoneyContainer.SetActive(item.type == StoreItem.Type.CREDITS);

		// Targeted offers have some different sprite names
		if (item.category != StoreItem.Category.TARGETED_OFFER)
		{
			m_currencyIcon.spriteName = CURRENCY_ICON_SPRITE_NAMES[item.type];
			m_currencyIcon.MakePixelPerfect();
		}

		// Adds a handler on each Init call; Create calls Init once per instance.
		m_buyButton.onClick.Add(new EventDelegate(OnBuyButtonClicked));

		if (targetedOffer != null)
		{
			m_endDate = targetedOffer.endDate;
		}

		Refresh();
	}

	/// <summary>
	/// Picks a format by time remaining. With 1 day 5 h 30 min left it passes 1 and 5 to the days
	/// string. With 3 h 20 min it passes only 3 to the hours string. With 45 min 10 s it passes 45
	/// and 10 to the minutes string. At or past the end it passes 0 and 0.
	/// </summary>
	private void RefreshTimerLabel()
	{
		// The timer label is only relevant for targeted offers, and may or may not be active, depending on the time state
		if (m_timerLabel == null || !StringManager.Instance.initialized || !m_timerContainer.activeSelf)
		{
			return;
		}

		// Update time remaining till offer expires
		System.TimeSpan time = m_endDate - OnlineTimeManager.Instance.GetTime();

		// If the offer has already expired, or the date was invalid, display 0 mins
		if (time.TotalSeconds <= 0)
		{
			m_timerLabel.text = string.Format(StringManager.Instance.GetString("SOLO_RAIDS_TIME_REMAINING_MINUTES"), 0, 0);
		}
		// If more than 1 day left, display in days + hrs
		else if (time.TotalDays >= 1)
		{
			m_timerLabel.text = string.Format(StringManager.Instance.GetString("SOLO_RAIDS_TIME_REMAINING_DAYS"), time.Days, time.Hours);
		}
		// If more than 1 hour left, display only hours
		else if (time.TotalHours >= 1)
		{
			m_timerLabel.text = string.Format(StringManager.Instance.GetString("SOLO_RAIDS_TIME_REMAINING_HOURS"), time.Hours);
		}
		// If less than 1 hour left, display mins and seconds
		else
		{
			m_timerLabel.text = string.Format(StringManager.Instance.GetString("SOLO_RAIDS_TIME_REMAINING_MINUTES"), time.Minutes, time.Seconds);
		}
	}

	/// <summary>
	/// Does nothing when no callback was given.
	/// </summary>
	private void OnBuyButtonClicked()
	{
		if (m_clickCallback != null)
		{
			m_clickCallback(m_item);
		}
	}
	#endregion
}

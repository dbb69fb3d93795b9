using UnityEngine;

/// <summary>
/// The bar at the top of the menus. Screens show it in the mode they need:
///   BACK            back button, currencies (a screen below another)
///   NAVIGATION      back button, player rank, currencies (the campaign map)
///   SINGLE_BUTTON   settings button, player rank, currencies (the campaign map while it is the root)
///   SETTINGS        settings button, player profile, currencies (the base screen)
///   CURRENCIES_ONLY currencies (in battle, to pay a revive)
/// Its children, bound by name: "TopBarBackButton" and "TopBarSettingsButton" (UIButton),
/// "TopBarPlayerProfile" (TopBarPlayerProfile and a UIButton), "TopBarPlayerRank"
/// (TopBarPlayerRank), and "TopBarCurrencies" (UIPanel) holding "TopBarGold",
/// "TopBarCredits" and "TopBarStamina", with the buttons "AddGoldButton" and "AddCreditsButton".
/// The buttons work while allowInput is on; while a popup shows, its background covers the bar,
/// all but the currencies when they are on top.
/// </summary>
public class TopBar : MonoBehaviour
{
	public enum Mode
	{
		BACK,
		NAVIGATION,
		SINGLE_BUTTON,
		SETTINGS,
		CURRENCIES_ONLY
	}

	public delegate void CurrencyButtonHandler(string _buttonName);

	private const string BACK_BUTTON = "TopBarBackButton";
	private const string SETTINGS_BUTTON = "TopBarSettingsButton";
	private const string PLAYER_PROFILE = "TopBarPlayerProfile";
	private const string PLAYER_RANK = "TopBarPlayerRank";
	private const string ADD_GOLD_BUTTON = "AddGoldButton";
	private const string ADD_CREDITS_BUTTON = "AddCreditsButton";

	//======================================
	// Members
	//======================================
	// How far up the bar moves at height 1: enough to take it off the screen.
	public float m_hiddenOffset = 200f;

	private GameObject m_backButton;
	private GameObject m_settingsButton;
	private TopBarPlayerProfile m_playerProfile;
	private TopBarPlayerRank m_playerRank;
	private UIPanel m_currenciesPanel;
	private TopBarGold m_gold;
	private TopBarCredits m_credits;
	private TopBarStamina m_stamina;

	private Vector3 m_shownPosition;
	private int m_currenciesDepth;
	private float m_height = 0f;
	private bool m_allowInput = true;
	private bool m_currenciesOnTop = false;
	private CurrencyButtonHandler m_currencyButtonHandler;

	//======================================
	// Singleton
	//======================================
	private static TopBar m_instance = null;
	public static TopBar Instance {
		get { return m_instance; }
	}

	public void Awake()
	{
		// The first instance wins.
		if(m_instance == null) {
			m_instance = this;
		}
	}

	//======================================
	// Properties
	//======================================
	/// <summary>
	/// Whether the bar's buttons respond; screens turn it off during their transitions.
	/// </summary>
	public bool allowInput {
		get { return m_allowInput; }
		set { m_allowInput = value; }
	}

	/// <summary>
	/// Puts the currencies above the popups, so a popup about buying shows them and lets them be
	/// pressed. Every popup turns it off when it shows; those that want it turn it on again.
	/// </summary>
	public bool currenciesOnTop {
		get { return m_currenciesOnTop; }
		set {
			m_currenciesOnTop = value;
			if(m_currenciesPanel == null) return;

			UIPanel popupsPanel = PopupManager.Instance != null ? PopupManager.Instance.GetComponent<UIPanel>() : null;
			m_currenciesPanel.depth = (value && popupsPanel != null) ? popupsPanel.depth + 1 : m_currenciesDepth;
		}
	}

	/// <summary>
	/// How far the bar is moved up out of view: 0 in place, 1 fully hidden. Screens animate it
	/// to clear the view; Show puts it back to 0.
	/// </summary>
	public float height {
		get { return m_height; }
		set {
			m_height = value;
			transform.localPosition = m_shownPosition + new Vector3(0f, m_height * m_hiddenOffset, 0f);
		}
	}

	/// <summary>
	/// Gets the name of a pressed currency button instead of the default (the store at that
	/// currency's tab); null restores the default.
	/// </summary>
	public CurrencyButtonHandler currencyButtonHandler {
		get { return m_currencyButtonHandler; }
		set { m_currencyButtonHandler = value; }
	}

	//======================================
	// Methods
	//======================================
	/// <summary>
	/// Binds the children and wires the buttons; the bar starts hidden.
	/// </summary>
	public void Init()
	{
		Utils.BindGameObject(ref m_backButton, BACK_BUTTON, transform);
		Utils.BindGameObject(ref m_settingsButton, SETTINGS_BUTTON, transform);
		Utils.BindComponent(ref m_playerProfile, PLAYER_PROFILE, transform);
		Utils.BindComponent(ref m_playerRank, PLAYER_RANK, transform);
		Utils.BindComponent(ref m_currenciesPanel, "TopBarCurrencies", transform);
		Utils.BindComponent(ref m_gold, "TopBarGold", transform);
		Utils.BindComponent(ref m_credits, "TopBarCredits", transform);
		Utils.BindComponent(ref m_stamina, "TopBarStamina", transform);

		m_playerProfile.Init();
		m_playerRank.Init();
		m_gold.Init();
		m_credits.Init();
		m_stamina.Init();

		m_shownPosition = transform.localPosition;
		m_currenciesDepth = m_currenciesPanel.depth;

		EventDelegate onClick = new EventDelegate(OnClick);
		foreach(UIButton button in GetComponentsInChildren<UIButton>(true)) {
			button.onClick.Add(onClick);
		}

		Hide();
	}

	/// <summary>
	/// Shows the bar in _mode, in place, with its buttons on and its widgets up to date.
	/// </summary>
	public void Show(Mode _mode)
	{
		bool back = _mode == Mode.BACK || _mode == Mode.NAVIGATION;
		bool settings = _mode == Mode.SETTINGS || _mode == Mode.SINGLE_BUTTON;

		m_backButton.SetActive(back);
		m_settingsButton.SetActive(settings);
		m_playerProfile.gameObject.SetActive(_mode == Mode.SETTINGS);
		m_playerRank.gameObject.SetActive(_mode == Mode.NAVIGATION || _mode == Mode.SINGLE_BUTTON);

		gameObject.SetActive(true);
		height = 0f;
		allowInput = true;
		Refresh();
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Updates every widget from the profile, e.g. after the player's name or portrait changed.
	/// </summary>
	public void Refresh()
	{
		m_playerProfile.Refresh();
		m_playerRank.Refresh();
		m_gold.Refresh();
		m_credits.Refresh();
		m_stamina.Refresh();
	}

	//======================================
	// Callbacks
	//======================================
	/// <summary>
	/// Any of the bar's buttons was clicked (UIButton.current).
	/// </summary>
	private void OnClick()
	{
		string buttonName = UIButton.current.name;
		bool currencyButton = buttonName == ADD_GOLD_BUTTON || buttonName == ADD_CREDITS_BUTTON;

		if(!m_allowInput) return;
		if(PopupManager.Instance != null && PopupManager.Instance.showing && !(currencyButton && m_currenciesOnTop)) return;
		if(TutorialManager.Instance != null && !TutorialManager.Instance.IsButtonAllowed(buttonName)) return;

		MenuScreen screen = MenuManager.Instance.GetCurrentScreen();
		switch(buttonName) {
			case BACK_BUTTON:
				// As the Esc key does: MenuManager asks the screen, which may first play its
				// exit. A screen that is the only one on the stack is asked directly.
				if(!MenuManager.Instance.Back() && screen != null) {
					screen.OnBackNavigation();
				}
				break;

			case SETTINGS_BUTTON:
				PopupManager.Instance.Show("SettingsPopup");
				break;

			case PLAYER_PROFILE:
				PopupManager.Instance.Show("PlayerProfilePopup", null, "self");
				break;

			case PLAYER_RANK:
				PopupManager.Instance.Show("PlayerRankPopup");
				break;

			case ADD_GOLD_BUTTON:
			case ADD_CREDITS_BUTTON:
				if(m_currencyButtonHandler != null) {
					m_currencyButtonHandler(buttonName);
				} else {
					PopupManager.Instance.Show("StorePopup", null, buttonName == ADD_GOLD_BUTTON ? "gold" : "credits");
				}
				break;
		}

		// Tell the world, as screens do for their own buttons (tutorials wait on them).
		if(screen != null) {
			EventManager.RaiseOnMenuButtonPressed(screen, buttonName);
		}
	}
}

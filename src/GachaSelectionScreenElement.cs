using UnityEngine;

//----------------------------------------------------------------------------------------------------------------------//
// Represents a selection menu screen element to activate a gacha machine of a certain type.							//
//----------------------------------------------------------------------------------------------------------------------//
[SelectionBase]
public class GachaSelectionScreenElement : MonoBehaviour 
{
	// Constants
	const float REFRESH_INTERVAL = 0.25f; // Refresh time when showing free per-time button

	// Delegates
	public delegate void ClickCallback(GachaSelectionScreenElement element, bool multiple, int cost);

	// Internal
	private string m_gachaMachineID;
	private GachaMachineProperties m_properties;
	private MenuTextureFromHatch m_banner;
	private GachaSelectionScreenDescription m_description;
	private UILabel m_activateSinglePriceLabel;
	private UILabel m_activateMultiplePriceLabel;
	private UILabel m_activateMultipleButtonLabel;
	private UIButton m_activateSingleButton;
	private UIButton m_activateMultipleButton;
	private UIButton m_activateFreeButton;
	private UIButton[] m_buttons;

	// Locked container
	private GameObject m_lockedContainer;
	private UILabel m_lockedLabel;

	// Free label
	private GameObject m_timerContainer;
	private UILabel m_timerLabel;

	// Callbacks
	private ClickCallback m_clickCallback;
	private float m_lastRefreshTimestamp;

	//------------------------------------------------------------------//
	// STATES															//
	//------------------------------------------------------------------//
	public static GachaSelectionScreenElement Create(Transform parent, string machineID, ClickCallback clickCallback)
	{
		// Instantiate the proper UI prefab
		GachaMachineProperties props = GachaManager.Instance.GetMachineProperties(machineID);
		// Prefab comes from the machine's selectionPrefab; the properties must exist here even
		// though Init tolerates null later.
		GameObject element = Instantiate(Utils.GetResource(props.selectionPrefab, true) as GameObject);

		// Attach it to the parent
		element.transform.parent = parent;
		element.transform.localPosition = Vector3.zero;
		element.transform.localScale = Vector3.one;
		element.name = string.Format("{0}", machineID);

		// Attach selection screen element to it, validate the prefab has what we need and initialize
		GachaSelectionScreenElement script = element.AddComponent<GachaSelectionScreenElement>();
		script.Init(machineID, clickCallback);

		// Done!
		return script;
	}

	//------------------------------------------------------------------//
	// PUBLIC METHODS													//
	//------------------------------------------------------------------//
	/// <summary>
	/// Refreshing methods.
	/// </summary>
	public void Refresh()
	{
		// Keep track of when are we refreshing
		m_lastRefreshTimestamp = Time.realtimeSinceStartup;

		// Check if the player has the rank to unlock this machine
		bool locked = Profile.Instance.player.rank < m_properties.minPlayerRank;

		// Show locked overlay, prompt and disable buttons
		m_lockedLabel.text = string.Format(StringManager.Instance.GetString("GACHA_SELECTION_LOCKED_CAPTION"), m_properties.minPlayerRank + 1);
		m_lockedContainer.SetActive(locked);

		if(m_activateSingleButton != null)
		{
			m_activateSingleButton.isEnabled = !locked;
		}

		if(m_activateMultipleButton != null)
		{
			m_activateMultipleButton.isEnabled = !locked;
		}

		if(m_activateFreeButton != null)
		{
			m_activateFreeButton.isEnabled = !locked;
		}

		// Download banner
		m_banner.Download(m_properties.banner);

		// Refresh description line
		m_description.Refresh(StringManager.Instance.GetString(m_properties.descriptionStringID));

		// Refresh timer visibility and feedback
		RefreshTimer();
	}

	private void RefreshTimer()
	{
		// Check if machine has free per-time
		if(m_properties.freeActivationInterval <= System.TimeSpan.Zero)
		{
			// No, fixed timer: Hide whole timer area and paid button
			m_timerContainer.SetActive(false);
			m_activateFreeButton.gameObject.SetActive(false);
			m_activateSingleButton.gameObject.SetActive((m_properties.activationCostSingle > 0));
		}
		else
		{
			// Yes, is it time to show the action button?
			if(OnlineTimeManager.Instance.GetTime() - Profile.Instance.gacha.GetLastFreeActivation(m_properties.id) >= m_properties.freeActivationInterval)
			{
				// Yes, hide timer and show button
				m_timerContainer.SetActive(false);
				m_activateFreeButton.gameObject.SetActive(true);
				m_activateSingleButton.gameObject.SetActive(false);
			}
			else
			{
				// No, show timer and hide button, live feedback of how much time to wait
				System.TimeSpan nextActivationCountdown = Profile.Instance.gacha.GetLastFreeActivation(m_properties.id) + m_properties.freeActivationInterval - OnlineTimeManager.Instance.GetTime();
				m_timerLabel.text = string.Format("{0}:{1:00}:{2:00}", nextActivationCountdown.Hours, nextActivationCountdown.Minutes, nextActivationCountdown.Seconds);
				m_timerContainer.SetActive(true);

				// Show paid button only if a price is defined
				m_activateFreeButton.gameObject.SetActive(false);
				// With no single price, waiting shows just the countdown with no buy button.
				m_activateSingleButton.gameObject.SetActive((m_properties.activationCostSingle > 0));
			}
		}
	}

	/// <summary>
	/// Machine ID getter.
	/// </summary>
	public string gachaMachineID
	{
		get { return m_gachaMachineID; }
	}

	/// <summary>
	/// Returns the type of currency used for costs in this screen element.
	/// </summary>
	public GachaMachineProperties.CostType costType
	{
		get
		{
			if(m_properties != null)
			{
				return m_properties.activationCostType;
			}
			return GachaMachineProperties.CostType.CREDITS;
		}
	}

	//------------------------------------------------------------------//
	// INTERNAL METHODS													//
	//------------------------------------------------------------------//
	/// <summary>
	/// Initialization method. To be called after instantiating and attaching to the parent.
	/// </summary>
	private void Init(string machineID, ClickCallback clickCallback)
	{
		// Do internal init
		m_gachaMachineID = machineID;
		m_clickCallback = clickCallback;

		// Initialize properties
		m_properties = GachaManager.Instance.GetMachineProperties(m_gachaMachineID);

		// Rebind internal links - will force a crash if not succesful, notifying missing links in the viewer
		Utils.BindComponent(ref m_banner, "Banner", transform);
		Utils.BindComponent(ref m_description, "DescriptionContainer", transform);
		Utils.BindComponent(ref m_activateSinglePriceLabel, "ActivateSinglePriceLabel", transform);
		Utils.BindComponent(ref m_activateMultiplePriceLabel, "ActivateMultiplePriceLabel", transform);
		Utils.BindComponent(ref m_activateMultipleButtonLabel, "ActivateMultipleCaptionLabel", transform);
		Utils.BindComponent(ref m_activateSingleButton, "ActivateSingleButton", transform);
		Utils.BindComponent(ref m_activateMultipleButton, "ActivateMultipleButton", transform);
		Utils.BindComponent(ref m_activateFreeButton, "ActivateFreeButton", transform);
		Utils.BindGameObject(ref m_lockedContainer, "LockedContainer", transform);
		Utils.BindComponent(ref m_lockedLabel, "LockedLabel", m_lockedContainer.transform);
		Utils.BindGameObject(ref m_timerContainer, "TimerContainer", transform);
		Utils.BindComponent(ref m_timerLabel, "TimerLabel", m_timerContainer.transform);

		// Bind buttons' onClick methods
		m_buttons = GetComponentsInChildren<UIButton>();
		foreach(UIButton button in m_buttons)
		{
			// Every child button, locked ones included, routes through OnButtonClicked, which
			// picks the action by the button's object name.
			button.onClick.Add(new EventDelegate(this.OnButtonClicked));
		}

		// Refresh with initial values
		if(m_properties == null)
		{
			return;
		}
		
		// Single prices
		m_activateSinglePriceLabel.text = string.Format("{0:n0}", m_properties.activationCostSingle);
		m_activateMultiplePriceLabel.text = string.Format("{0:n0}", m_properties.activationCostMulti);
		// The multi caption shows the configured pull count, 0 if the config key is absent.
		m_activateMultipleButtonLabel.text = string.Format(StringManager.Instance.GetString("GACHA_SELECTION_BUTTON_ACTIVATE_MULTIPLE"), Config.Instance.GetValue<int>("GachaMultipleActivationCount", 0));

		// Hide buttons if their cost is 0
		if(m_properties.activationCostSingle <= 0)
		{
			m_activateSingleButton.gameObject.SetActive(false);
			m_activateMultipleButton.gameObject.SetActive(false);
		}

		// Initialize text lines
		m_description.Init();
	}

	public void Update()
	{
		// Only update if it's been a certain time since last check
		if(Time.realtimeSinceStartup - m_lastRefreshTimestamp >= REFRESH_INTERVAL && m_properties.freeActivationInterval > System.TimeSpan.Zero)
		{
			m_lastRefreshTimestamp = Time.realtimeSinceStartup;
			RefreshTimer();
		}
	}

	/// <summary>
	/// Callback for every UI button press.
	/// </summary>
	private void OnButtonClicked()
	{
		// Ignore if no callback was specified
		if(m_clickCallback == null)
		{
			return;
		}

		// Check which button should react
		switch(UIButton.current.name)
		{
			case "ActivateSingleButton":
			{
				// Raise select event based on button pressed
				m_clickCallback(this, false, m_properties.activationCostSingle);
			}
			break;

			case "ActivateFreeButton":
			{
				// Just forward the event with no price
				m_clickCallback(this, false, 0);
			}
			break;

			case "ActivateMultipleButton":
			{
				// Raise select event based on button pressed
				m_clickCallback(this, true, m_properties.activationCostMulti);
			}
			break;
		}
	}
}

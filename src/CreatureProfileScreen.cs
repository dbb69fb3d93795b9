using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Profile screen for a single roster slot. It runs an animated state machine like the clan screen,
/// and its exit can either go back or open the upgrade or evolution screen.
/// </summary>
public class CreatureProfileScreen : MenuScreen
{
	// EXPOSED CONSTANTS
	public const float PLATFORM_HEIGHT_START = 0f;
	public const float PLATFORM_HEIGHT_END = 0.5f;

	/// <summary>
	/// The order must match STATE_DURATION, which is indexed by casting the state to int.
	/// </summary>
	private enum State
	{
		PLATFORM_RISING,
		FRAME_ENTERING,
		IDLE,
		FRAME_EXITING,
		TITLE_FADING,
		DONE
	};

	// ANIMATION CONSTANTS
	private static readonly Vector3 FRAME_START_POSITION = new Vector3(0, -1460, 0);
	private static readonly Vector3 FRAME_END_POSITION = new Vector3(0, -430, 0);
	private static readonly Vector3 TEAM_NAVIGATION_PREV_START_POSITION = new Vector3(-320, 0, 0);
	private static readonly Vector3 TEAM_NAVIGATION_PREV_END_POSITION = new Vector3(0, 0, 0);
	private static readonly Vector3 TEAM_NAVIGATION_NEXT_START_POSITION = new Vector3(320, 0, 0);
	private static readonly Vector3 TEAM_NAVIGATION_NEXT_END_POSITION = new Vector3(0, 0, 0);
	/// <summary>
	/// The profile element is placed 60 units below the origin of the frame container, so it moves
	/// with the frame animation.
	/// </summary>
	private static readonly Vector3 PROFILE_ELEMENT_POSITION = new Vector3(0, -60 ,0);

	private static readonly float[] STATE_DURATION = new float[]
	{
		0.5f,	// PLATFORM_RISING
		0.25f,	// FRAME_ENTERING
		0f,		// IDLE
		0.15f,	// FRAME_EXITING
		0.15f,	// TITLE_FADING
		0f,		// DONE
	};

	// DATA
	private State m_state = State.PLATFORM_RISING;
	private float m_timer = 0;
	/// <summary>
	/// Starts as an empty slot so the first OnShow call has something to read when the parameters
	/// do not select a slot.
	/// </summary>
	private ProfileRoster.Slot m_slot = new ProfileRoster.Slot();
	private PetProperties m_petProperties = null;
	private GameObject m_frameContainer = null;
	/// <summary>
	/// An empty value means that leaving this screen goes back. Otherwise it names the screen DONE
	/// will open.
	/// </summary>
	private string m_nextScreen = "";

	// UI
	private UILabel m_titleLabel = null;
	private CreatureProfileElement m_profileElement = null;
	private UISprite m_equippedIndicator = null;
	private UIButton m_sellButton = null;
	private UIButton m_upgradeButton = null;
	private UIButton m_evolveButton = null;
	private GameObject m_evolveButtonIndicator = null;
	GameObject m_teamNavigationContainer = null;
	Transform m_teamNavigationPrevContainer = null;
	Transform m_teamNavigationNextContainer = null;

	//------------------------------------------------------------------//
	// GENERIC METHODS													//
	//------------------------------------------------------------------//
	/// <summary>
	/// Called once at the beginning.
	/// </summary>
	protected override void OnInit() 
	{
		// Search for shared components
		Utils.BindComponent<UILabel>(ref m_titleLabel, "Title", this.transform);
		Utils.BindGameObject(ref m_frameContainer, "FrameContainer", this.transform);
		Utils.BindComponent<UISprite>(ref m_equippedIndicator, "EquippedIndicator", this.transform);
		Utils.BindComponent<UIButton>(ref m_sellButton, "SellButton", this.transform);
		Utils.BindComponent<UIButton>(ref m_upgradeButton, "UpgradeButton", this.transform);
		Utils.BindComponent<UIButton>(ref m_evolveButton, "EvolveButton", this.transform);
		Utils.BindGameObject(ref m_evolveButtonIndicator, "EvolutionIndicator", m_evolveButton.transform);
		Utils.BindGameObject(ref m_teamNavigationContainer, "TeamNavigationContainer", this.transform);
		Utils.BindTransform(ref m_teamNavigationPrevContainer, "TeamNavigationPrevContainer", m_teamNavigationContainer.transform);
		Utils.BindTransform(ref m_teamNavigationNextContainer, "TeamNavigationNextContainer", m_teamNavigationContainer.transform);
		
		// Profile element
		m_profileElement = CreatureProfileElement.Create(m_frameContainer.transform, m_panel.depth + 8);
		m_profileElement.transform.localPosition = PROFILE_ELEMENT_POSITION;
	}
		
	/// <summary>
	/// Called every frame.
	/// </summary>
	public void Update() 
	{
		// Don't execute if not initialized
		if(!m_initialized) return;

		// Back button on Android
		if(Input.GetKeyDown(KeyCode.Escape) && IsInputEnabled() && TutorialManager.Instance.IsButtonAllowed("TopBarBackButton")) {
			// The back key only works while idle, so entry and exit animations cannot be
			// interrupted.
			if(m_state == State.IDLE) {
				m_menuManager.Back();
				return;
			}
		}

		// Counter always growing
		m_timer += Time.unscaledDeltaTime;

		// Do different stuff depending on current state
		switch(m_state)
		{
			case State.PLATFORM_RISING:
			{
				// The platform rise and the title fade-in share this 0.5 second window. The
				// platform tween is started in SetState with the same duration.
				m_titleLabel.alpha = Easing.Apply(0f, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_QUADRATIC);

				// Once the animation ends, move to next stage
				if(m_timer >= STATE_DURATION[(int)m_state]) 
				{
					SetState(State.FRAME_ENTERING);
				}
			}
			break;

			case State.FRAME_ENTERING:
			{
				m_frameContainer.transform.localPosition = Easing.Apply(FRAME_START_POSITION, FRAME_END_POSITION,
					m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);

				m_teamNavigationPrevContainer.localPosition = Easing.Apply(TEAM_NAVIGATION_PREV_START_POSITION, TEAM_NAVIGATION_PREV_END_POSITION,
					m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);

				m_teamNavigationNextContainer.localPosition = Easing.Apply(TEAM_NAVIGATION_NEXT_START_POSITION, TEAM_NAVIGATION_NEXT_END_POSITION,
					m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);

				// Once the animation ends, move to next stage
				if(m_timer >= STATE_DURATION[(int)m_state]) 
				{
					SetState(State.IDLE);
				}                
			}
			break;

			case State.IDLE:
			{
				// Nothing to do!
			}
			break;

			case State.FRAME_EXITING:
			{
				m_frameContainer.transform.localPosition = Easing.Apply(FRAME_END_POSITION, FRAME_START_POSITION,
					m_timer, STATE_DURATION[(int)m_state], EasingType.IN_CUBIC);

				m_teamNavigationPrevContainer.localPosition = Easing.Apply(TEAM_NAVIGATION_PREV_END_POSITION, TEAM_NAVIGATION_PREV_START_POSITION,
					m_timer, STATE_DURATION[(int)m_state], EasingType.IN_CUBIC);

				m_teamNavigationNextContainer.localPosition = Easing.Apply(TEAM_NAVIGATION_NEXT_END_POSITION, TEAM_NAVIGATION_NEXT_START_POSITION,
					m_timer, STATE_DURATION[(int)m_state], EasingType.IN_CUBIC);

				// Once the animation ends, move to next stage
				if(m_timer >= STATE_DURATION[(int)m_state])
				{
					SetState(State.TITLE_FADING);
				}
			}
			break;

			case State.TITLE_FADING:
			{
				m_titleLabel.alpha = Easing.Apply(1f, 0f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_QUADRATIC);

				// Once the animation ends, move to next stage
				if(m_timer >= STATE_DURATION[(int)m_state])
				{
					SetState(State.DONE);
				}
			}
			break;

			case State.DONE:
			{
			}
			break;
		}
	}

	/// <summary>
	/// Current pet ID getter
	/// </summary>
	public string petID
	{
		get
		{
			// When no pet is loaded this returns an empty string rather than null.
			return m_petProperties != null ? m_petProperties.id : string.Empty;
		}
	}

	/// <summary>
	/// Called right after the menu becomes the active one.
	/// </summary>
	/// <param name="_params">Optional array of params that the scene wants to send to the new screen.</param>
	protected override void OnShow(string[] _params) 
	{
		// Ask the top bar for what we want
		TopBar.Instance.Show(TopBar.Mode.BACK);
		TopBar.Instance.allowInput = false;
		SingleCreatureRoom.Instance.Show();

		// Apply pet ID from params
		if(_params != null && _params.Length > 0 && !string.IsNullOrEmpty(_params[0])) {
			// If the parameter is not an integer, the exception is swallowed and m_slot keeps the
			// slot from the previous visit.
			try {
				// Parse param and look for the pet in the roster
				int petSlotID = int.Parse(_params[0], CultureInfo.InvariantCulture);
				m_slot = Profile.Instance.roster.GetSlot(petSlotID);
			} catch {
			}
		}

		// Initialize stuff with current pet contents
		m_petProperties = PetManager.Instance.GetProperties(m_slot.petID);

		// Refresh UI
		Refresh();

		// Trigger opening animation
		SetState(State.PLATFORM_RISING);
		// Cleared here because an earlier exit may have left an upgrade or evolve target set.
		m_nextScreen = "";

		AnalyticsManager.Instance.Report("pet-profile-screen-shown", "petID", m_slot.petID);
	}
	
	/// <summary>
	/// Called right after the menu has been hidden.
	/// </summary>
	protected override void OnHide() 
	{
	}
	
	//------------------------------------------------------------------//
	// MISC METHODS														//
	//------------------------------------------------------------------//
	/// <summary>
	/// A button with a name has been clicked
	/// </summary>
	/// <param name="_name">The name of the button clicked.</param>
	protected override void OnButtonClicked(string _name) 
	{
		// The tutorial filter is checked first, so blocked buttons do nothing even while the
		// screen is idle.
		if(!TutorialManager.Instance.IsButtonAllowed(_name)) return;
		if(m_state != State.IDLE) return;

		// Depending on the name
		switch(_name)
		{
			case "SellButton": 
			{
				// Selling is refused when 4 or fewer slots are populated, so the roster never
				// drops below 4 pets through this button.
				if(Profile.Instance.roster.GetTotalPopulatedSlots() <= 4) {
					PopupManager.Instance.Show("CantSellPopup", OnCantSellPopupClosed);
				} else {
					PopupManager.Instance.Show("SellSinglePetConfirmationPopup", OnSellSinglePetConfirmationPopupClosed, m_slot.id.ToString());
				}
			}
			break;

			case "UpgradeButton": 
			{
				// Start transition 
				m_nextScreen = "UpgradeScreen";
				SetState(State.FRAME_EXITING);
			}
			break;

			case "EvolveButton":
			{
				m_nextScreen = "EvolutionScreen";
				SetState(State.FRAME_EXITING);
			}
			break;

			case "PetAnimationButton":
			{
				if(SingleCreatureRoom.Instance.platform.petAnimation.ready) {
					SingleCreatureRoom.Instance.platform.petAnimation.Play("victory", false);
					Fabric.EventManager.Instance.PostEvent(m_petProperties.resources.wakeUpSoundEffect, Fabric.EventAction.PlaySound, gameObject);
				}
			}
			break;

			case "PrevTeammateButton":
			{
				// Save current index within the team
				int currentIndex = Profile.Instance.teams.GetIndexInTeam(m_slot.id);

				// Get previous slot (and wrap around 0)
				int newIndex = (currentIndex - 1 + 4) % 4;
				int newSlotID = Profile.Instance.teams.GetSlotID(newIndex);
				m_slot = Profile.Instance.roster.GetSlot(newSlotID);

				// Refresh UI
				m_petProperties = PetManager.Instance.GetProperties(m_slot.petID);
				// Passing false keeps the profile element's existing targets while moving between
				// teammates.
				Refresh(false);

				// Play victory animation
				SingleCreatureRoom.Instance.platform.petAnimation.Play("victory", false);
			}
			break;

			case "NextTeammateButton":
			{
				// Save current index within the team
				int currentIndex = Profile.Instance.teams.GetIndexInTeam(m_slot.id);

				// Get next slot (and wrap around the last one)
				int newIndex = (currentIndex + 1) % 4;
				int newSlotID = Profile.Instance.teams.GetSlotID(newIndex);
				m_slot = Profile.Instance.roster.GetSlot(newSlotID);

				// Refresh UI
				m_petProperties = PetManager.Instance.GetProperties(m_slot.petID);
				Refresh(false);

				// Play victory animation
				SingleCreatureRoom.Instance.platform.petAnimation.Play("victory", false);
			}
			break;
		}
	}

	//------------------------------------------------------------------//
	// CALLBACKS														//
	//------------------------------------------------------------------//
	/// <summary>
	/// Refresh menu visuals.
	/// </summary>
	/// <param name="reset">Should targets be reset?</param>
	private void Refresh(bool reset = true)
	{
		// Check whether the pet belongs to the active team
		bool isActive = true;

		// Update creature platform
		SingleCreatureRoom.Instance.platform.petAnimation.Show(m_petProperties, 4, 2f, m_slot.IsIntroBonusActive());

		// Update profile
		m_profileElement.Show(m_slot.id, reset);

		// Update title
		m_titleLabel.text = StringManager.Instance.GetString(m_petProperties.resources.name);

		// Update sell button
		m_sellButton.gameObject.SetActive(!Profile.Instance.teams.IsInTeam(m_slot.id) && ProgressGateManager.Instance.IsOpen("sell-pets"));

		// Update indicators
		m_equippedIndicator.gameObject.SetActive(Profile.Instance.teams.IsInTeam(m_slot.id) == isActive);

		// Upgrade button is disabled at max level
		m_upgradeButton.isEnabled = (m_slot.level < m_petProperties.levels.Length - 1);

		// Evolve button is disabled if it evolves to nothing
		m_evolveButton.gameObject.SetActive(ProgressGateManager.Instance.IsOpen("evolve-pets"));
		// The button can be visible yet disabled when the pet has no evolution target.
		m_evolveButton.isEnabled = m_petProperties.evolution != null && !string.IsNullOrEmpty(m_petProperties.evolution.evolvesTo);

		// Show evolution indicator if evolve button is enabled and upgrade button is not enabled
		m_evolveButtonIndicator.SetActive(m_evolveButton.isEnabled && !m_upgradeButton.isEnabled);


		////////// TEAM NAVIGATION /////////////////
		// Show team navigation buttons if creature belongs to the current team and current team is valid and not empty
		m_teamNavigationContainer.SetActive(
			Profile.Instance.teams.IsInCurrentTeam(m_slot.id) &&
			Profile.Instance.teams.IsTeamValid(Profile.Instance.teams.currentTeamIndex) &&
			!Profile.Instance.teams.IsTeamEmpty(Profile.Instance.teams.currentTeamIndex)
		);
		////////////////////////////////////////////
	}

	/// <summary>
	/// The "can't sell" popup has been closed.
	/// </summary>
	/// <param name="canceled">Was the popup cancelled?</param>
	/// <param name="param">The param with which the popup was opened.</param>
	void OnCantSellPopupClosed(bool canceled, string[] param) 
	{
	}

	/// <summary>
	/// The sell pet confirmation popup has been closed.
	/// </summary>
	/// <param name="canceled">Was the popup cancelled?</param>
	/// <param name="param">The param with which the popup was opened.</param>
	void OnSellSinglePetConfirmationPopupClosed(bool canceled, string[] param) 
	{
		// If the popup has been confirmed, sell the pet
		if(!canceled) 
		{
			AnalyticsManager.Instance.Report("gold-added", new Dictionary<string, string>
			{
				{ "amount", m_slot.GetSellValue().ToString() },
				{ "sourceButton", UIButton.current.name },
				{ "sourceEvent", "roster-pet-sold" },
				{ "sourceType", string.Empty },
				{ "sourceName", string.Empty }
			});
			AnalyticsManager.Instance.Report("pet-sold", new Dictionary<string, string>
			{
				{ "petID", m_petProperties.id },
				{ "petLevel", m_slot.level.ToString() },
				{ "goldValue", m_slot.GetSellValue().ToString() },
				{ "screenID", MenuManager.Instance.currentScreenName },
			});

			// Remove from roster
			Profile.Instance.player.gold += m_slot.GetSellValue();
			// Gold is added before the slot is removed, while m_slot still holds the sell value.
			// Saving afterwards stores both changes together.
			Profile.Instance.roster.Remove(m_slot.id);
			Profile.Instance.Save();

			// Go back
			m_slot = null;
			m_petProperties = null;
			m_menuManager.Back();
		}
	}

	/// <summary>
	/// Native back button intercepted.
	/// </summary>
	/// <returns>Whether the event has been handled or not.</returns>
	public override bool OnBackNavigation() 
	{
		// If we're in the last transition, ignore
		if(m_state == State.DONE) return true;	// Already done

		// Only allowed if currently idle
		if(m_state == State.IDLE) {
			SetState(State.FRAME_EXITING);
		}

		// False is returned even after starting the exit animation, so the caller's default back
		// handling also runs.
		return false;
	}

	//------------------------------------------------------------------//
	// INTERNAL METHODS													//
	//------------------------------------------------------------------//	
	/// <summary>
	/// Set the menu's internal state.
	/// </summary>
	/// <param name="state">New state to be set.</param>
	private void SetState(State state)
	{
		// Store new state and reset timer
		m_state = state;
		m_timer = 0f;	

		// Do different stuff depending on the state
		switch(m_state)
		{
			case State.PLATFORM_RISING: 
			{
				// Show containers
				m_frameContainer.SetActive(true);

				// Reset transform
				m_frameContainer.transform.localPosition = FRAME_START_POSITION;
				m_teamNavigationPrevContainer.localPosition = TEAM_NAVIGATION_PREV_START_POSITION;
				m_teamNavigationNextContainer.localPosition = TEAM_NAVIGATION_NEXT_START_POSITION;

				// Title alpha
				m_titleLabel.alpha = 0f;

				// Platform animation
				SingleCreatureRoom.Instance.platform.Animate(PLATFORM_HEIGHT_END, STATE_DURATION[(int)m_state]);
			}
			break;

			case State.FRAME_ENTERING: 
			{
				// Title alpha
				m_titleLabel.alpha = 1f;

				// Play SFX
				Fabric.EventManager.Instance.PostEvent("Sound/Menus/WindowAppear", Fabric.EventAction.PlaySound);
			}
			break;

			case State.IDLE: 
			{
				// Enable input
				TopBar.Instance.allowInput = true;

				// Show container
				m_frameContainer.SetActive(true);

				// Reset transform
				m_frameContainer.transform.localPosition = FRAME_END_POSITION;
				m_teamNavigationPrevContainer.localPosition = TEAM_NAVIGATION_PREV_END_POSITION;
				m_teamNavigationNextContainer.localPosition = TEAM_NAVIGATION_NEXT_END_POSITION;

				// Title alpha
				m_titleLabel.alpha = 1f;

				// Notify
				EventManager.RaiseOnMenuScreenTransitionEnded(this);
			}
			break;

			case State.FRAME_EXITING: 
			{
				// Disable input
				TopBar.Instance.allowInput = false;

				// Play SFX
				Fabric.EventManager.Instance.PostEvent("Sound/Menus/WindowDisappear", Fabric.EventAction.PlaySound);

				// Notify
				EventManager.RaiseOnMenuScreenTransitionStarted(this);
			}
			break;

			case State.TITLE_FADING: 
			{
				// If we're not going to another screen, start platform animation
				if(string.IsNullOrEmpty(m_nextScreen)) 
				{
					SingleCreatureRoom.Instance.platform.Animate(PLATFORM_HEIGHT_START, STATE_DURATION[(int)m_state]);
				}
			}
			break;

			case State.DONE: 
			{
				// If there is no new screen to load, go back
				if(string.IsNullOrEmpty(m_nextScreen)) 
				{
					m_menuManager.Back();
				} 
				else 
				{
					// Load screen that has been set at the beginning of the sequence
					m_menuManager.SetScreen(m_nextScreen, m_slot.id.ToString());
				}
			}
			break;
		}
	}
}

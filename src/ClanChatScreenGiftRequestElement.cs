using System;
using UnityEngine;

/// <summary>
/// Gift request entry, driven by a per-frame state machine. It shows a countdown and a contribute
/// button for other players' requests, animates the progress bar when contributions arrive, and
/// shrinks closed once the request is no longer pending.
/// </summary>
public class ClanChatScreenGiftRequestElement : ClanChatScreenElement {
	/// <summary>
	/// Generic states for the chat widget.
	/// </summary>
	private enum State {
		/// <summary>
		/// Order must stay in step with STATE_DURATION, which is indexed by (int)State.
		/// </summary>
		IDLE,
		CONTRIBUTING,
		ANIMATING_PROGRESS,
		ANIMATING_CLOSING,
		DONE
	};

	/// <summary>
	/// Different modes of display.
	/// </summary>
	private enum Mode {
		SELF,	// My own request
		OTHER	// Other's request
	};

	/// <summary>
	/// In seconds. The timestamp and countdown labels are rebuilt at most this often, not every
	/// frame.
	/// </summary>
	private const float TIMESTAMP_REFRESH_INTERVAL = 1f;
	private const string PREFAB_PATH = "Prefabs/UI/Clans/Chat/ClanChatScreenGiftRequestElement";
	/// <summary>
	/// The Y scale is near zero rather than exactly zero, so the closed element keeps a
	/// non-degenerate scale.
	/// </summary>
	private static readonly Vector3 CLOSED_SCALE = new Vector3(1f, 0.0001f, 1f);

	// Durations of each state, in seconds
	private static readonly float[] STATE_DURATION = new float[] {
		0f,		// IDLE
		0f,		// CONTRIBUTING
		0.5f,	// ANIMATING_PROGRESS
		0.25f,	// ANIMATING_CLOSING
		0f		// DONE
	};

	// General logic
	private State m_state = State.IDLE;
	/// <summary>
	/// Seconds spent in the current state, using unscaled time so the animations still run while
	/// the game is paused. SetState resets it to zero.
	/// </summary>
	private float m_timer = 0f;
	private Mode m_mode = Mode.SELF;

	// Underlying object
	private ClanChatGiftRequestMessage m_message = null;

	// UI elements
	private UILabel m_timestampLabel = null;
	private UILabel m_playerNameLabel = null;
	private UILabel m_titleLabel = null;
	private UILabel m_timerLabel = null;
	private GameObject m_gachaTokenContainer = null;
	private GameObject m_evoMaterialsContainer = null;
	private UILabel m_evoMaterialsCount = null;
	private UISprite m_evoMaterialsIcon = null;
	private GameObject m_contributionCounterContainer = null;
	private UILabel m_contributionCounterLabel = null;
	private UILabel m_progressLabel = null;
	private UISprite m_progressFill = null;
	private UIButton m_contributeButton = null;
	private GameObject m_contributeSpinner = null;

	// Animation controls
	private int m_displayedProgress = 0;
	private float m_progressAnimationStart = 0f;
	private float m_progressAnimationEnd = 0f;
	private DateTime m_lastTimestampRefresh;

	// Callbacks for other components
	private ClickCallback m_clickCallback = null;
	private RefreshLayoutCallback m_refreshLayoutCallback = null;

	//------------------------------------------------------------------//
	// GENERIC METHODS													//
	//------------------------------------------------------------------//
	/// <summary>
	/// Create and initialize a new element as a child of the given transform.
	/// </summary>
	/// <param name="parent">The transform to be used as parent.</param>
	public static ClanChatScreenGiftRequestElement Create(Transform parent, ClickCallback clickCallback, RefreshLayoutCallback refreshLayoutCallback) {
		// Instantiate the element prefab and get its component
		GameObject clone = Instantiate<GameObject>(Utils.GetResource(PREFAB_PATH, true) as GameObject);

		// Set it as a child of the given parent
		clone.transform.parent = parent;

		// Cancel local scale
		clone.transform.localPosition = Vector3.zero;	// Position should always be zero, if not something is wrong
		clone.transform.localScale = Vector3.one;

		// Add script component to the instance
		ClanChatScreenGiftRequestElement element = clone.AddComponent<ClanChatScreenGiftRequestElement>();
		element.Init(clickCallback, refreshLayoutCallback);
		return element;
	}
	
	/// <summary>
	/// Show the element.
	/// </summary>
	/// <param name="message">Message to be displayed on this element. Must match the type of the element.</param>
	public override void Show(ClanChatMessage message) {
		// Store message
		m_message = message as ClanChatGiftRequestMessage;

		// Make sure everything is correct
		if(m_message == null || m_message.request == null || m_message.request.status != ClanGiftRequest.Status.OPEN || m_message.request.endDate < OnlineTimeManager.Instance.GetTime()) {
            // An invalid, finished or already expired request never becomes visible. DONE disables
            // the object and asks the owner to re-lay out.
            SetState(State.DONE);
            return;
		}

		// Determine mode
		if(GameSparksManager.instance == null || GameSparksManager.instance.gsid == m_message.request.playerID) {
			m_mode = Mode.SELF;
		} else {
			m_mode = Mode.OTHER;
		}

		// Reset animation referencial
		m_displayedProgress = m_message.request.progress;

		// Display and refresh the element!
		SetState(State.IDLE);	// State IDLE includes a refresh
		// SetState(IDLE) refreshes before activation, so the element never shows stale data for a
		// frame.
		gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Hide the element.
	/// </summary>
	public override void Hide() {
		// Clear reference to the message
		m_message = null;

		// Just disable the game object
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Refresh the element.
	/// </summary>
	public override void Refresh() {
		// Do nothing if no message to show
		if(m_message == null || m_message.request == null) return;

		// Update all UI elements
		RefreshHeader();
		// The gift type is read without a null check, so requestedGift must be set whenever
		// request is.
		RefreshTimestamp();
		RefreshContributionCounter();
		RefreshProgress();
		RefreshButton();

		// Content-type dependent
		if(m_message.request.requestedGift.type == ClanGift.Type.GACHA_TOKEN) {
			m_evoMaterialsContainer.SetActive(false);
			m_gachaTokenContainer.SetActive(true);
			RefreshGachaTokens();
		} else {
			m_evoMaterialsContainer.SetActive(true);
			m_gachaTokenContainer.SetActive(false);
			RefreshEvoMaterials();
		}
	}

	/// <summary>
	/// The underlaying message has been changed. Refresh UI as needed.
	/// </summary>
	/// <param name="message">Updated underlying message.</param>
	public override void OnMessageUpdated(ClanChatMessage message) {
		// Store new message
		m_message = message as ClanChatGiftRequestMessage;

		// Check if there is a change in progress
		// Never animate when not visible
		if(gameObject.activeSelf && m_message != null && m_message.request != null && m_message.request.progress != m_displayedProgress) {
			// Animating from the displayed fill to the new progress only makes sense while
			// visible. A hidden element jumps straight to the new value through IDLE's refresh.
			SetState(State.ANIMATING_PROGRESS);
		} else {
			// No change in progress, just refresh UI
			SetState(State.IDLE);
		}
	}

	/// <summary>
	/// Get the underlaying message object.
	/// </summary>
	public override ClanChatMessage message {
		get { return m_message; }
	}

	/// <summary>
	/// Main update method, called once per frame.
	/// </summary>
	private void Update() {
		// Keep track of time
		m_timer += Time.unscaledDeltaTime;

		// Refresh timestamp
		if((DateTime.Now - m_lastTimestampRefresh).TotalSeconds >= TIMESTAMP_REFRESH_INTERVAL) {
			// Also rewrites m_lastTimestampRefresh, which restarts the interval.
			RefreshTimestamp();		// Every second
		}

		// Let's do different things based on current state
		switch(m_state) {

			case State.IDLE:
			{
				// When in IDLE state, check if expired
				if(m_message.request.endDate < OnlineTimeManager.Instance.GetTime()) {
					m_message.request.status = ClanGiftRequest.Status.EXPIRED;
					SetState(State.ANIMATING_CLOSING);
				} else if(m_message.request.status != ClanGiftRequest.Status.OPEN) {
					// Request is not pending anymore, trigger closing animation
					SetState(State.ANIMATING_CLOSING);
				}
			} break;

			// The spinner stays up until the gift manager no longer reports this request as in
			// progress. Going back to IDLE then refreshes the button and the counter.
			case State.CONTRIBUTING: {
				// When in CONTRIBUTING state, check if we've been contributing for too long
				if(!ClanGiftManager.Instance.IsContributionInProgress(m_message.request)) {
					// Request timed out
					SetState(State.IDLE);
				}
			} break;

			case State.ANIMATING_PROGRESS: {
				// Just lerp the progress bar fill
				m_progressFill.fillAmount = Easing.Apply(
					m_progressAnimationStart,
					m_progressAnimationEnd,
					m_timer,
					STATE_DURATION[(int)m_state],
					EasingType.OUT_CUBIC,
					1f);

				// If animation is completed, go to next state
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					// If the update that started this animation also completed the request, the
					// bar finishes filling first and the entry closes afterwards.
					if(m_message.request.status == ClanGiftRequest.Status.OPEN) {
						SetState(State.IDLE);
					} else {
						// Refresh also rewrites the fill from the clamped progress, so the bar
						// settles on its exact final value.
						Refresh();	// Refresh to ensure all up-to-date
						SetState(State.ANIMATING_CLOSING);
					}
				}
			} break;

			// Collapses vertically from full size, which lets the layout shrink the row smoothly
			// before DONE.
			case State.ANIMATING_CLOSING: {
				// Apply new value!
				transform.localScale = Easing.Apply(
					Vector3.one,
					CLOSED_SCALE,
					m_timer,
					STATE_DURATION[(int)m_state],
					EasingType.OUT_CUBIC,
					1f);

				// If animation is completed, go to next state
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.DONE);
				}
			} break;

			case State.DONE: {
				// Do nothing, everything is done. Element can be removed/pooled.
			} break;
		}
	}

	//------------------------------------------------------------------//
	// OTHER METHODS													//
	//------------------------------------------------------------------//
	/// <summary>
	/// Setup component.
	/// </summary>
	private void Init(ClickCallback _clickCallback, RefreshLayoutCallback _refreshLayoutCallback) {
		// Store callbacks
		m_clickCallback = _clickCallback;
		m_refreshLayoutCallback = _refreshLayoutCallback;

		// Cache UI components
		Utils.BindComponent<UILabel>(ref m_timestampLabel, "TimestampLabel", transform);
		Utils.BindComponent<UILabel>(ref m_playerNameLabel, "PlayerNameLabel", transform);
		Utils.BindComponent<UILabel>(ref m_titleLabel, "TitleLabel", transform);
		Utils.BindComponent<UILabel>(ref m_timerLabel, "TimerLabel", transform);

		Utils.BindGameObject(ref m_gachaTokenContainer, "GachaTokenContainer", transform);
		Utils.BindGameObject(ref m_evoMaterialsContainer, "EvoMaterialsContainer", transform);
		Utils.BindComponent<UILabel>(ref m_evoMaterialsCount, "EvoMaterialsCount", transform);
		Utils.BindComponent<UISprite>(ref m_evoMaterialsIcon, "EvoMaterialsIcon", transform);
		Utils.BindGameObject(ref m_contributionCounterContainer, "ContributionCounterContainer", transform);
		Utils.BindComponent<UILabel>(ref m_contributionCounterLabel, "ContributionCounterLabel", transform);

		Utils.BindComponent<UILabel>(ref m_progressLabel, "ProgressLabel", transform);
		Utils.BindComponent<UISprite>(ref m_progressFill, "ProgressFill", transform);

		// These bindings look children up by name, so renaming objects in the prefab breaks this
		// element.
		Utils.BindComponent<UIButton>(ref m_contributeButton, "ContributeButton", transform);
		Utils.BindGameObject(ref m_contributeSpinner, "ContributeSpinner", transform);

		// Attach contribute button callback
		m_contributeButton.onClick.Add(new EventDelegate(OnContributeClicked));

		// Attach all buttons clicks to background event
		// Requires default style buttons to have 'send' and 'argument' set correctly
		UIButton[] buttons = GetComponentsInChildren<UIButton>(true);
		// Every other button, including the prefab background, reports a click on the request's
		// owner. The contribute button is skipped so it does not fire both actions.
		foreach(UIButton button in buttons) {
			if(button != m_contributeButton) {
				button.onClick.Add(new EventDelegate(OnBackgroundClicked));
			}
		}
	}

	/// <summary>
	/// The background has been click.
	/// </summary>
	private void OnBackgroundClicked() {
		if(m_clickCallback != null) {
			// Reports the requesting player's ID, or string.Empty when there is no request.
			m_clickCallback(this, m_message == null || m_message.request == null ? string.Empty : m_message.request.playerID);
		}
	}

	/// <summary>
	/// Callback for the contribute button.
	/// </summary>
	private void OnContributeClicked() {
		SetState(State.CONTRIBUTING);
	}

	/// <summary>
	/// The header section has changed, refresh it.
	/// </summary>
	private void RefreshHeader() {
		// Refresh player name
		m_playerNameLabel.text = m_mode == Mode.SELF ? StringManager.Instance.GetString("CLAN_CHAT_TEXT_MESSAGE_YOU") : m_message.request.playerDisplayName;

		// Tite based on content of the request
		if(m_message.request.requestedGift.type == ClanGift.Type.GACHA_TOKEN) {
			m_titleLabel.text = StringManager.Instance.GetString("CLAN_CHAT_GIFT_REQUEST_MESSAGE_TITLE_GACHA_TOKEN");
		} else {
			m_titleLabel.text = StringManager.Instance.GetString("CLAN_CHAT_GIFT_REQUEST_MESSAGE_TITLE_EVOLUTION_MATERIALS");
		}
	}

	/// <summary>
	/// The timestamp has changed, refresh it.
	/// </summary>
	private void RefreshTimestamp() {
		// Timestamp
		m_lastTimestampRefresh = DateTime.Now;
		m_timestampLabel.text = GetTimestampString(m_message.timestamp);

		// Timer
		TimeSpan remainingTime = m_message.request.endDate - OnlineTimeManager.Instance.GetTime();
		// The countdown is clamped at zero so it never shows a negative time.
		if(remainingTime <= TimeSpan.Zero) {
			m_timerLabel.text = "00:00:00";
		} else {
			// Only the hours component is shown, so a request with more than 24 hours left wraps.
			// Example: 25h 3m left shows as 01:03:00.
			m_timerLabel.text = string.Format("{0:00}:{1:00}:{2:00}",
			                                  remainingTime.Hours,
			                                  remainingTime.Minutes,
			                                  remainingTime.Seconds);
		}
	}

	/// <summary>
	/// Refresh the evolution materials section.
	/// </summary>
	private void RefreshEvoMaterials() {
		// Amount owned
		string evoMaterialsSKU = m_message.request.requestedGift.param;
		// This shows the local player's own stock of the requested material, formatted with
		// thousands separators.
		m_evoMaterialsCount.text = string.Format("{0:n0}", Profile.Instance.inventory.GetAmount(evoMaterialsSKU));

		// Use material icon value
		if(EvolutionMaterialManager.Instance.GetProperties(evoMaterialsSKU) != null) {
			m_evoMaterialsIcon.spriteName = EvolutionMaterialManager.Instance.GetProperties(evoMaterialsSKU).menuImage;
		}
	}

	/// <summary>
	/// Refresh the gacha tokens section.
	/// </summary>
	private void RefreshGachaTokens() {
		// Not supported yet
	}

	/// <summary>
	/// Refresh the contribution counter
	/// </summary>
	private void RefreshContributionCounter() {
		// Get from profile
		ProfileClanGifting.RequestEntry entry = Profile.Instance.clanGifting.GetContribution(m_message.request.id);

		// Only show the counter if at least one contribution
		if(entry == null || entry.contributionCount <= 0) {
			m_contributionCounterContainer.SetActive(false);
		} else {
			// Counts this player's contributions to this request, as stored in the profile.
			m_contributionCounterLabel.text = string.Format(StringManager.Instance.GetString("CLAN_CHAT_GIFT_REQUEST_MESSAGE_CONTRIBUTION_COUNTER_FORMAT"), entry.contributionCount);
			m_contributionCounterContainer.SetActive(true);
		}
	}

	/// <summary>
	/// Refresh the progress bar.
	/// </summary>
	private void RefreshProgress() {
		// Make sure it makes sense
		int cap = m_message.request.requestedGift.amount;
		int progress = m_message.request.progress;
		// A zero or negative amount would divide by zero in the fill below.
		cap = Mathf.Max(1, cap);	// At least one
		// Example: with cap 10, a progress of 13 is shown as 11/10 with fill 1.1, and a progress
		// of -2 is shown as 0/10.
		progress = Mathf.Clamp(progress, 0, cap + 1);	// Never show more than 1 over the limit

		// Refresh label and fill amount
		m_progressLabel.text = string.Format("{0}/{1}", progress, cap);
		// Written immediately, with no animation. ANIMATING_PROGRESS starts from this value the
		// next time progress changes.
		m_progressFill.fillAmount = (float)progress / cap;

		// Store displayed progress for animation
		m_displayedProgress = m_message.request.progress;
	}

	/// <summary>
	/// Refresh the contribute button.
	/// </summary>
	private void RefreshButton() {
		// Hide if it's my message or a not-pending one
		if(m_mode == Mode.SELF || m_message.request.status != ClanGiftRequest.Status.OPEN) {
			m_contributeButton.gameObject.SetActive(false);
		}

		// Otherwise, show it and enable/disable based on whether it can be contributed to or not
		else {
			m_contributeButton.gameObject.SetActive(true);
			// The button is shown but disabled when the gift manager refuses a contribution, for
			// example when the player cannot afford it.
			m_contributeButton.isEnabled = ClanGiftManager.Instance.CanContribute(m_message.request);
		}
	}

	/// <summary>
	/// Try to change the state of the state machine.
	/// </summary>
	/// <param name="_state">Requested state.</param>
	private void SetState(State _state) {
		// Depending on the target state, some external actions must be performed
		m_state = _state;
		// Every transition restarts the timer, including a transition to the same state.
		m_timer = 0f;
		switch(m_state) {
			case State.IDLE: {
				// Clears any spinner left over from CONTRIBUTING.
				m_contributeSpinner.SetActive(false);	// Just in case
				Refresh();	// Always refresh UI when going to IDLE, just in case something has changed while in a different state
			} break;

			case State.CONTRIBUTING: {
				m_contributeSpinner.SetActive(true);
				// Hiding the button before calling Contribute prevents a second tap from sending a
				// duplicate contribution.
				m_contributeButton.gameObject.SetActive(false);
				ClanGiftManager.Instance.Contribute(m_message.request);
			} break;

			case State.ANIMATING_PROGRESS: {
				m_progressAnimationStart = m_progressFill.fillAmount;
				// Unlike RefreshProgress, this is not clamped and does not guard against an amount
				// of zero. The target fill is the raw ratio.
				m_progressAnimationEnd = (float)m_message.request.progress / (float)(m_message.request.requestedGift.amount);
			} break;

			case State.ANIMATING_CLOSING: {
			} break;

			case State.DONE: {
				// Disable element
				gameObject.SetActive(false);

				// Refresh layout
				if(m_refreshLayoutCallback != null) {
					// Lets the list close the gap left by this entry.
					m_refreshLayoutCallback(this);
				}
			} break;
		}		
	}
}

using UnityEngine;

/// <summary>
/// Clan Search Popup class.
/// </summary>
public class ClanSearchPopup : PopupBase
{

	// State.
	private enum State
	{
		INITIAL,
		WAITING_FOR_INPUT,
		RETRIEVING,
		IDLE,
		NO_MATCHES,
		ERROR,
	} // End of State.

	// Constants.
	private const int MAX_ELEMENTS = 32;
	private const float ELEMENTS_Y0 = 0;
	private const float ELEMENTS_DY = -191;
	
	// Private attributes.
	private State			m_state;
	private float			m_timer;
	private UIInput			m_searchInput;
	private Transform		m_elementContainer;
	private UIScrollView		m_scroll;
	private ClanSearchElement[]	m_elements;
	private GameObject		m_noMatchesContainer;
	private string			m_searchString			= null;
	private string			m_currentPlayerClanID	= null;




	/// <summary>
	/// Function called when the popup is initialized for the first time.
	/// </summary>
	protected override void OnInit()
	{
		// Find ui components.
		Utils.BindComponent<UIInput>(ref m_searchInput, "SearchInput", transform);
		Utils.BindGameObject(ref m_noMatchesContainer, "NoMatchesContainer", transform);
		Utils.BindTransform(ref m_elementContainer, "ElementContainer", transform);
		Utils.BindComponent<UIScrollView>(ref m_scroll, "ScrollPanel", transform);

		// Add delegates.
		m_searchInput.onSubmit.Add(new EventDelegate(OnSearchSubmitted));
		// Characters outside letters, digits, space, '-', '#' and '@' are replaced by char 0,
		// which NGUI drops from the input.
		m_searchInput.onValidate = OnSearchInputValidate;

		// Setup ui components.
		m_searchInput.defaultText = StringManager.Instance.GetString("POPUP_CLAN_SEARCH_DEFAULT_INPUT_TEXT");

		// Create element slots.
		m_elements = new ClanSearchElement[MAX_ELEMENTS];
		for(int i = 0; i < m_elements.Length; i++)
		{
			m_elements[i] = ClanSearchElement.Create(m_elementContainer);
			// Rows are stacked 191 units apart downward: slot 0 at y 0, slot 1 at -191, slot 2 at
			// -382.
			m_elements[i].transform.localPosition = new Vector3(ELEMENTS_Y0, ELEMENTS_Y0 + i * ELEMENTS_DY, 0.0f);
		} // End of for().
	} // End of OnInit().


	/// <summary>
	/// Called every time the popup is opened.
	/// </summary>
	/// <param name="param">Some data to be passed to the popup.</param>
	protected override void OnShow(string[] param)
	{
		// Only a show carrying "reset" clears the popup, so returning from a clan profile keeps
		// the earlier results.
		if(CheckParam(param, "reset"))
		{
			// An empty or missing player clan id means the player has no clan, so profiles opened
			// from here allow the join button.
			m_currentPlayerClanID = string.Empty;
			if(param.Length > 1)
			{
				m_currentPlayerClanID = param[1];
			} // End of if().

			// Log analytics
			AnalyticsManager.Instance.Report("clan-search-popup-shown", null);

			SetState(State.INITIAL);
		} // End of if().
	} // End of OnShow().


	/// <summary>
	/// Called when the popup's parent GameObject is inactivated.
	/// </summary>
	protected override void OnHide()
	{
	} // End of OnHide().


	/// <summary>
	/// Update this instance.
	/// </summary>
	protected override void OnUpdate()
	{
		m_timer += Time.unscaledDeltaTime;
		switch(m_state)
		{
			// INITIAL lasts one frame before moving on, so the input is selected only after the
			// reset has been applied.
			case State.INITIAL:
			{
				SetState(State.WAITING_FOR_INPUT);
			} break;

			case State.RETRIEVING: break;

			case State.WAITING_FOR_INPUT:
			case State.IDLE:
			case State.NO_MATCHES:
			{
				if(Input.GetKeyDown(KeyCode.Escape))
				{
					// Trigger callback.
					if(m_callback != null)
					{
						m_callback(true, null);
					} // End of if().

					m_popupManager.Back();
					EventManager.RaiseOnPopupButtonPressed(this, "CloseButton");	// [DEPRECATED ON 2.1]  Back shortcut now sends it, too.
				} // End of if().
			} break;

			case State.ERROR:
			{
				if(m_timer >= 3.0f)
				{
					MenuErrorOverlay.Instance.Hide();

					// Trigger callback.
					if(m_callback != null)
					{
						m_callback(true, null);
					} // End of if().

					m_popupManager.Back();
				} // End of if().
			} break;
		} // End of switch().
	} // End of OnUpdate().


	/// <summary>
	/// Called every time one of this popup's buttons is pressed.
	/// </summary>
	/// <param name="name">The name of this button's GameObject.</param>
	protected override void OnButtonClicked(string name)
	{
		// Check for procesing state.
		if(m_state == State.RETRIEVING || m_state == State.ERROR)
		{
			return;
		} // End of if().

		switch(name)
		{
			case "CloseButton":
			{
				// Trigger callback.
				if(m_callback != null)
				{
					m_callback(true, null);
				} // End of if().
				m_popupManager.Back();
			} break;

			case "SearchButton":
			{
				// The same as if Enter was pressed.
				OnSearchSubmitted();
			} break;
		} // End of switch().
	} // End of OnButtonClicked().


	/// <summary>
	/// Raises the search submitted event.
	/// </summary>
	private void OnSearchSubmitted()
	{
		// Is input valid?
		if(string.IsNullOrEmpty(m_searchInput.value))
		{
			return;
		} // End of if().

		// Query.
		m_searchString = m_searchInput.value;
		SetState(State.RETRIEVING);
	} // End of OnSearchSubmitted().


	/// <summary>
	/// Raises the search results returned event.
	/// </summary>
	/// <param name='success'>If set to <c>true</c> success.</param>
	/// <param name='results'>Results.</param>
	private void OnSearchResultsReturned(bool success, ClanProperties[] results)
	{
		if(!success)
		{
			SetState(State.ERROR);
		} // End of if().
		else
		{
			// Results beyond MAX_ELEMENTS are not shown, and null entries leave their slot hidden.
			if(results == null || results.Length <= 0)
			{
				SetState(State.NO_MATCHES);
			} // End of if().
			else
			{
				m_scroll.ResetPosition();
				for(int i = 0; i < m_elements.Length; i++)
				{
					if(results != null && results.Length > i && results[i] != null)
					{
						m_elements[i].Show(results[i], OnClanElementClicked);
					} // End of if().
					else
					{
						m_elements[i].Hide();
					} // End of else.
				} // End of for().
				m_scroll.ResetPosition();

				SetState(State.IDLE);
			} // End of else.
		} // End of else.
	} // End of OnSearchResultsReturned().


	/// <summary>
	/// Raises the clan element clicked event.
	/// </summary>
	/// <param name='gameSparksID'>Game sparks I.</param>
	private void OnClanElementClicked(string gameSparksID)
	{
		// Show Clan Details Popup.
		PopupManager.Instance.Show("ClanProfilePopup", null, new string[] { gameSparksID, (string.IsNullOrEmpty(m_currentPlayerClanID) ? "true" : "false") });
	} // End of OnClanElementClicked().


	/// <summary>
	/// Raises the search input validate event.
	/// </summary>
	/// <returns>The search input validate.</returns>
	/// <param name="text">Text.</param>
	/// <param name="charIndex">Char index.</param>
	/// <param name="ch">Ch.</param>
	private char OnSearchInputValidate(string text, int charIndex, char ch)
	{
		if(ch >= 'A' && ch <= 'Z')
		{
			return ch;
		}
		else if(ch >= 'a' && ch <= 'z')
		{
			return ch;
		}
		else if(ch >= '0' && ch <= '9')
		{
			return ch;
		}
		else if(ch == ' ' || ch == '-' || ch == '#' || ch == '@')
		{
			return ch;
		}
		else
		{
			return (char)0;
		}
	} // End of OnSearchInputValidate().


	/// <summary>
	/// Sets the state of this popup.
	/// </summary>
	/// <param name='state'>State.</param>
	private void SetState(State state)
	{
		m_state = state;
		m_timer = 0.0f;

		switch(m_state)
		{
			case State.INITIAL:
			{
				m_searchString = string.Empty;
				m_scroll.ResetPosition();
				m_noMatchesContainer.SetActive(false);
				m_elementContainer.gameObject.SetActive(false);
				MenuConnectingOverlay.Instance.Hide();
				MenuErrorOverlay.Instance.Hide();
			} break;

			case State.WAITING_FOR_INPUT:
			{
				m_searchInput.isSelected = true;
			} break;

			case State.RETRIEVING:
			{
				m_noMatchesContainer.SetActive(false);
				m_elementContainer.gameObject.SetActive(false);
				MenuConnectingOverlay.Instance.Show();
				MenuErrorOverlay.Instance.Hide();
				if(GameSparksClanManager.Instance != null)
				{
					GameSparksClanManager.Instance.Search(OnSearchResultsReturned, m_searchString);
				} // End of if().
				else
				{
					SetState(State.ERROR);
				} // End of else.
			} break;

			case State.IDLE:
			{
				m_noMatchesContainer.SetActive(false);
				m_elementContainer.gameObject.SetActive(true);
				MenuConnectingOverlay.Instance.Hide();
				MenuErrorOverlay.Instance.Hide();
			} break;

			case State.NO_MATCHES:
			{
				m_noMatchesContainer.SetActive(true);
				m_elementContainer.gameObject.SetActive(false);
				MenuConnectingOverlay.Instance.Hide();
				MenuErrorOverlay.Instance.Hide();
			} break;

			case State.ERROR:
			{
				m_noMatchesContainer.SetActive(false);
				m_elementContainer.gameObject.SetActive(false);
				MenuConnectingOverlay.Instance.Hide();
				MenuErrorOverlay.Instance.Show();
			} break;
		} // End of switch().
	} // End of SetState().
} // End of ClanSearchPopup().

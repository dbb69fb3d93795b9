/*
 * Shows the solo raid leaderboard of the player's friends, using a fixed pool of 100 rows created
 * once in Init. Show moves the tab to RETRIEVING, where SetState shows the connecting overlay,
 * hides the list and queries the raid manager. OnLeaderboardRetrieved fills the rows and moves to
 * IDLE, or to ERROR when no leaderboard arrives. The player's own entry is drawn in the
 * SELF_FRIENDS mode without a click handler, while other entries open the player profile popup.
 * Update calls the error handler once the ERROR state has lasted three seconds.
 */
using UnityEngine;

public class LeaderboardsFriendsTab : LeaderboardsTabBase
{
    //---------------------------------(    )---------------------------------//
    // CONSTANTS
    //---------------------------------(    )---------------------------------//
    private const int MAX_ELEMENTS = 100;
    /// <summary>
    /// Local y of row 0; row i sits at -268 + i * -178, so row 3 is at -802.
    /// </summary>
    private const float ELEMENTS_Y0 = -268.0f;
    private const float ELEMENTS_DY = -178.0f;

    //---------------------------------(    )---------------------------------//
    // ENUMS
    //---------------------------------(    )---------------------------------//
    private enum State
    {
        /// <summary>
        /// Inactive; busy is true here, as in every state except IDLE.
        /// </summary>
        HIDDEN,
        /// <summary>
        /// Waiting for the friends leaderboard callback.
        /// </summary>
        RETRIEVING,
        IDLE,
        /// <summary>
        /// Error overlay up; the handler fires after three seconds.
        /// </summary>
        ERROR
    }


    //---------------------------------(    )---------------------------------//
    // MEMBERS
    //---------------------------------(    )---------------------------------//
    // Other
    private State m_state;
    /// <summary>
    /// Seconds in the current state, reset by SetState and advanced with unscaled time.
    /// </summary>
    private float m_timer;    

    // Content
    private UIScrollView m_scrollPanel;
    private Transform m_table;
    /// <summary>
    /// Pool of MAX_ELEMENTS rows reused for every retrieval.
    /// </summary>
    private LeaderboardsPopupPlayerElement[] m_elements;

    /// <summary>
    /// Invoked with this tab when ERROR has lasted three seconds; a null handler is skipped.
    /// </summary>
    private LeaderboardsTabBase.ErrorHandler m_errorHandler;

    //---------------------------------(    )---------------------------------//
    // INIT
    //---------------------------------(    )---------------------------------//
    public override void Init(LeaderboardsTabBase.ErrorHandler errorHandler)
    {
        // Find controls
        Utils.BindComponent(ref m_scrollPanel, "ScrollPanel", transform);
        // Found beneath the scroll panel, which has to be bound on the line above.
        Utils.BindTransform(ref m_table, "Table", m_scrollPanel.transform);

        // Create elements
        m_elements = new LeaderboardsPopupPlayerElement[MAX_ELEMENTS];
        for (int i = 0; i < m_elements.Length; i++)
        {
            // Rows are parented to the table and stay alive for the life of the tab.
            m_elements[i] = LeaderboardsPopupPlayerElement.Create(m_table);
            m_elements[i].transform.localPosition = new Vector3(0.0f, ELEMENTS_Y0 + ((float)i) * ELEMENTS_DY, 0.0f);
        }

        // Stored after the rows are built; it is only read in the ERROR case of Update.
        m_errorHandler = errorHandler;
    }        

    //---------------------------------(    )---------------------------------//
    // Shows this screen.
    // param - any string that needs to be passed into the menu (can be null)
    //---------------------------------(    )---------------------------------//
    public override void Show(string param = null)
    {
        // Show loader            
        SetState(State.RETRIEVING);

        // Analytics
        AnalyticsManager.Instance.Report("leaderboards-popup-friends-tab-shown");        
    }

    //---------------------------------(    )---------------------------------//
    // Hides this screen.
    //---------------------------------(    )---------------------------------//
    public override void Hide()
    {        
        // Routes through SetState so the timer resets and the object is deactivated.
        SetState(State.HIDDEN);
    }        

    //---------------------------------(    )---------------------------------//
    // Cleanup.
    //---------------------------------(    )---------------------------------//        
    public override void Cleanup()
    {
        // Reset scroll positions
        m_scrollPanel.ResetPosition();
    }
    
    //---------------------------------(    )---------------------------------//
    private void Update()
    {        
        // Update timer
        m_timer += Time.unscaledDeltaTime;

        // Depending on our internal state
        switch(m_state)
        {

            //---------------------------------(    )---------------------------------//
            // RETRIEVING DATA
            //---------------------------------(    )---------------------------------//                
            case State.RETRIEVING:
            {

            }
            // Nothing to do per frame while waiting; the callback drives the next state.
            break;

            //---------------------------------(    )---------------------------------//
            // IDLE
            //---------------------------------(    )---------------------------------//   
            case State.IDLE:
            {

            }
            break;            

            //---------------------------------(    )---------------------------------//
            // ERROR
            //---------------------------------(    )---------------------------------//
            case State.ERROR:
            {                
                // We throw the error callback when showing the error message
                if(m_timer >= 3.0f && m_errorHandler != null)
                { 
                    // Called on each frame after three seconds while the state remains ERROR.
                    m_errorHandler(this);
                }                
            }
            break;
        }
    }        

    //---------------------------------(    )---------------------------------//
    // Some tab wants to send a click event.
    // name - The name of the button
    //---------------------------------(    )---------------------------------//
    public override void OnButtonPressed(string name)
    {
    }                

    //---------------------------------(    )---------------------------------//
    // GETTERS/SETTERS
    //---------------------------------(    )---------------------------------//
    public override bool busy { get { return (m_state != State.IDLE); }}

    //---------------------------------(    )---------------------------------//
    private void OnLeaderboardRetrieved(bool success, SoloRaidLeaderboard leaderboard)
    {
        // Check error state
        if (leaderboard == null)
        {
            // Only a null leaderboard leads to ERROR; the success flag plays no part in this
            // choice.
            SetState(State.ERROR);
            return;
        }

        // Populate elements (first fill the self data, then the rest)
        if (leaderboard.entries == null || leaderboard.entries.Count <= 0)
        {
            // With no entries the list still shows one row, the player's own data, in the first
            // slot, and the other 99 rows are hidden.
            m_elements[0].Show(leaderboard.self, LeaderboardsPopupPlayerElement.DisplayMode.SELF_FRIENDS);
            for (int i = 1; i < m_elements.Length; i++)
            {
                m_elements[i].Hide();
            }            
        }
        else
        {
            // With entries, row i shows entry i; with 12 entries rows 0 to 11 show and rows 12 to
            // 99 hide. Entries past 100 are not shown.
            for (int i = 0; i < m_elements.Length; i++)
            {
                if (i < leaderboard.entries.Count)
                {
                    // The player's own entry is matched by gsid and drawn as SELF_FRIENDS with no
                    // click callback passed.
                    if (leaderboard.entries[i].gsid == leaderboard.self.gsid)
                    {
                        m_elements[i].Show(leaderboard.entries[i], LeaderboardsPopupPlayerElement.DisplayMode.SELF_FRIENDS);
                    }
                    else
                    {
                        // Other friends get the OTHER mode and the handler that opens their
                        // profile.
                        m_elements[i].Show(leaderboard.entries[i], LeaderboardsPopupPlayerElement.DisplayMode.OTHER, OnPlayerElementClicked);
                    }
                }
                else
                {
                    m_elements[i].Hide();
                }
            }
        }
        // Rewinds the list before it becomes visible in IDLE.
        m_scrollPanel.ResetPosition();
        SetState(State.IDLE);
    }

    //---------------------------------(    )---------------------------------//
    // Callback triggered once we click on one of the elements.
    //---------------------------------(    )---------------------------------//
    private void OnPlayerElementClicked(string gameSparksID)
    {
        // Opens the player profile popup with the clicked id as its parameter.
        PopupManager.Instance.Show("PlayerProfilePopup", gameSparksID);
    }

    //---------------------------------(    )---------------------------------//
    private void SetState(State state)
    {
        // Store internal state        
        m_state = state;
        // Restarts the three-second error countdown on every change.
        m_timer = 0.0f;

        // Update controls based on new state
        switch(m_state)
        {
            case State.HIDDEN:
            {
                // Deactivating the object also stops Unity from calling Update.
                gameObject.SetActive(false);
            }
            break;

            case State.RETRIEVING:
            {
                // Show connecting overlay
                MenuConnectingOverlay.Instance.Show();
                // With no raid manager, the callback below runs at once and switches to ERROR
                // inside this call; the object is still activated afterwards, so the error state
                // is what remains.
                MenuErrorOverlay.Instance.Hide();

                // Hide content
                m_scrollPanel.gameObject.SetActive(false);

                // Request the necessary data from server
                if (GameSparksRaidManager.Instance != null) GameSparksRaidManager.Instance.QuerySocialSoloRaidLeaderboard(OnLeaderboardRetrieved);
                else OnLeaderboardRetrieved(false, null);
                                
                // Show canvas
                gameObject.SetActive(true);                
            }
            break;

            case State.IDLE:
            {                
                // Hide overlays
                MenuConnectingOverlay.Instance.Hide();
                // Both overlays are cleared before the list is shown.
                MenuErrorOverlay.Instance.Hide();

                // Show content
                m_scrollPanel.gameObject.SetActive(true);
            }
            break;

            case State.ERROR:
            {
                // Show error
                MenuConnectingOverlay.Instance.Hide();
                // Localized caption and body, the same keys the other leaderboard tabs use.
                MenuErrorOverlay.Instance.Show(StringManager.Instance.GetString("POPUP_LEADERBOARDS_ERROR_CAPTION"), StringManager.Instance.GetString("POPUP_LEADERBOARDS_ERROR_TEXT"));

                // Slider pipes away (well, it's already done in the Hide() function but anyway)
                m_scrollPanel.gameObject.SetActive(false);                
            }
            break;
        }
    }        
}

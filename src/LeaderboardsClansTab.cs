/*
 * Shows the clan leaderboard for the current solo raid cycle, using a fixed pool of rows created
 * once in Init. Show moves the tab to RETRIEVING, which raises the connecting overlay, hides the
 * list and asks the clan leaderboard manager for data. OnLeaderboardRetrieved then fills the rows
 * and moves to IDLE, or moves to ERROR. SetState is where overlays, list visibility and the tab's
 * active flag change, and it restarts m_timer on every change. Update uses that timer to call the
 * error handler once the error overlay has been up for three seconds.
 */
using UnityEngine;

public class LeaderboardsClansTab : LeaderboardsTabBase
{
    //---------------------------------(    )---------------------------------//
    // CONSTANTS
    //---------------------------------(    )---------------------------------//
    private const int MAX_ELEMENTS = 100;
    /// <summary>
    /// Local y of the first row; each following row sits ELEMENTS_DY lower, so row 2 is at -268 + 2
    /// * -178 = -624.
    /// </summary>
    private const float ELEMENTS_Y0 = -268.0f;
    private const float ELEMENTS_DY = -178.0f;

    //---------------------------------(    )---------------------------------//
    // ENUMS
    //---------------------------------(    )---------------------------------//
    private enum State
    {
        /// <summary>
        /// Tab is inactive; busy still reports true here, since only IDLE counts as free.
        /// </summary>
        HIDDEN,
        /// <summary>
        /// Waiting for the clan leaderboard callback; button presses are ignored.
        /// </summary>
        RETRIEVING,
        IDLE,
        /// <summary>
        /// Error overlay shown; after three seconds Update calls the error handler.
        /// </summary>
        ERROR
    }

    //---------------------------------(    )---------------------------------//
    // MEMBERS
    //---------------------------------(    )---------------------------------//
    // Other
    private State m_state;
    /// <summary>
    /// Seconds since the last SetState, measured in unscaled time so a zero time scale does not
    /// stop it.
    /// </summary>
    private float m_timer;
    /// <summary>
    /// Called with this tab once the error state has lasted three seconds; may be null.
    /// </summary>
    private LeaderboardsTabBase.ErrorHandler m_errorHandler;

    // Content
    private UIScrollView m_scrollPanel;
    private Transform m_table;
    /// <summary>
    /// Fixed pool of MAX_ELEMENTS rows, reused on each retrieval and hidden when unused.
    /// </summary>
    private LeaderboardsPopupClanElement[] m_elements;

    //---------------------------------(    )---------------------------------//
    // INIT
    //---------------------------------(    )---------------------------------//
    public override void Init(LeaderboardsTabBase.ErrorHandler errorHandler)
    {
        // Store initialization parameters
        m_errorHandler = errorHandler;

        // Find controls
        Utils.BindComponent(ref m_scrollPanel, "ScrollPanel", transform);
        // The table is looked up under the scroll panel, so the panel must be bound on the line
        // above.
        Utils.BindTransform(ref m_table, "Table", m_scrollPanel.transform);

        // Create elements
        m_elements = new LeaderboardsPopupClanElement[MAX_ELEMENTS];
        for(int i=0; i<m_elements.Length; i++)
        {
            // Rows are parented to the table and are never destroyed; refreshes only show or hide
            // them.
            m_elements[i] = LeaderboardsPopupClanElement.Create(m_table.transform);
            // Stacks rows downward from ELEMENTS_Y0: row 0 at -268, row 1 at -446.
            m_elements[i].transform.localPosition = new Vector3(0.0f, ELEMENTS_Y0 + ((float)i) * ELEMENTS_DY, 0.0f);
        }
        // Rewinds the scroll view once all rows are placed.
        m_scrollPanel.ResetPosition();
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
        AnalyticsManager.Instance.Report("leaderboards-popup-clans-tab-shown");
    }

    //---------------------------------(    )---------------------------------//
    // Hides this screen.
    //---------------------------------(    )---------------------------------//
    public override void Hide()
    {                
        // Goes through SetState so the timer resets and the object is deactivated.
        SetState(State.HIDDEN);
    }        

    //---------------------------------(    )---------------------------------//
    // Cleanup.
    //---------------------------------(    )---------------------------------//        
    public override void Cleanup()
    {
        // Reset scroll positions
        if(m_elements != null)
        {
            // Hides every pooled row so stale entries are not visible when the tab is next shown.
            for(int i=0; i<m_elements.Length; i++)
            {
                m_elements[i].Hide();
            }
        }
        // Runs outside the null check, so Init must have bound the scroll panel before Cleanup is
        // called.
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
            // No per-frame work while retrieving; progress arrives only through
            // OnLeaderboardRetrieved.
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
                    // Runs on each frame after the three seconds for as long as the state remains
                    // ERROR.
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
        // Ingore if not idle
        if(m_state != State.IDLE) return;

    }                

    //---------------------------------(    )---------------------------------//
    // GETTERS/SETTERS
    //---------------------------------(    )---------------------------------//
    public override bool busy { get { return (m_state != State.IDLE); }}

    //---------------------------------(    )---------------------------------//
    // Callback triggered once Clan Leaderboard is retrieved.
    //---------------------------------(    )---------------------------------//
    private void OnLeaderboardRetrieved(bool success, ClanLeaderboard leaderboard)
    {
        // Check error state
        if (!success || leaderboard == null)
        {
            // A failed request and a null result are handled alike: the error overlay is shown and
            // no rows change.
            SetState(State.ERROR);
            return;
        }

        // Populate elements
        for(int i=0; i<m_elements.Length; i++)
        {
            // Rows beyond the entries, or whose score is zero or less, are hidden; with 3 entries
            // scoring 50, 20 and 0, rows 0 and 1 show and rows 2 to 99 hide. Entries past 100 are
            // not shown.
            if (i < leaderboard.entries.Length && leaderboard.entries[i].score > 0)
            {
                // Clan rows use the OTHER mode and pass the handler that opens the clan profile.
                m_elements[i].Show(leaderboard.entries[i], LeaderboardsPopupClanElement.DisplayMode.OTHER, OnClanElementClicked);
            }
            else
            {
                m_elements[i].Hide();
            }
        }
        // Rewinds the list before it becomes visible in IDLE.
        m_scrollPanel.ResetPosition();
        SetState(State.IDLE);
    }

    //---------------------------------(    )---------------------------------//
    // Callback triggered once we click on one of the elements.
    //---------------------------------(    )---------------------------------//
    private void OnClanElementClicked(string gameSparksID)
    {
        // Opens the clan profile popup with the clicked id and a second parameter fixed to the
        // string false.
        PopupManager.Instance.Show("ClanProfilePopup", null, new string[] { gameSparksID, "false" });
    }
     
    //---------------------------------(    )---------------------------------//
    private void SetState(State state)
    {
        // Store internal state        
        m_state = state;
        // Every state change restarts the error countdown used by Update.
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
                // Clears any error overlay left from an earlier attempt before retrying.
                MenuErrorOverlay.Instance.Hide();

                // Hide content
                m_scrollPanel.gameObject.SetActive(false);

                // Request the necessary data from server
                if(GameSparksClanLeaderboardManager.Instance != null)
                {
                    // Parse current cycle in a number
                    int cycleNum = 0;
                    // A cycle id that is not a number leaves cycleNum at 0, which is then sent as
                    // the cycle.
                    int.TryParse(LevelManager.Instance.soloRaids.cycleID, out cycleNum);

                    // The result arrives through OnLeaderboardRetrieved, which moves the tab on to
                    // IDLE or ERROR.
                    GameSparksClanLeaderboardManager.Instance.GetClanLeaderboard(OnLeaderboardRetrieved, cycleNum);
                }
                     
                // Show canvas
                gameObject.SetActive(true);                
            }
            break;

            case State.IDLE:
            {                
                // Hide overlays
                MenuConnectingOverlay.Instance.Hide();
                MenuErrorOverlay.Instance.Hide();

                // Show content
                m_scrollPanel.gameObject.SetActive(true);
                // The scroll position is rewound again as the content becomes visible.
                m_scrollPanel.ResetPosition();
            }
            break;

            case State.ERROR:
            {
                // Show error
                MenuConnectingOverlay.Instance.Hide();
                // Caption and body text come from localized strings.
                MenuErrorOverlay.Instance.Show(StringManager.Instance.GetString("POPUP_LEADERBOARDS_ERROR_CAPTION"), StringManager.Instance.GetString("POPUP_LEADERBOARDS_ERROR_TEXT"));

                // Slider pipes away (well, it's already done in the Hide() function but anyway)
                m_scrollPanel.gameObject.SetActive(false);                
            }
            break;
        }
    }    
}

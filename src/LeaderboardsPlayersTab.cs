/*
 * Shows the solo raid player leaderboard in three modes: the global ranking, the local ranking and
 * the previous cycle's results. SetMode lays out buttons, captions, the self container and row
 * positions for a mode, and SetState(RETRIEVING) then queries the raid manager for the matching
 * leaderboard. OnLeaderboardRetrieved records how the player's position changed between fetches,
 * fills the self row and up to 100 pooled rows, and moves to IDLE, or to ERROR on failure. While
 * IDLE, Update keeps the countdown to the cycle's end date current; in ERROR it calls the error
 * handler once three seconds have passed.
 */
using UnityEngine;

public class LeaderboardsPlayersTab : LeaderboardsTabBase
{
    //---------------------------------(    )---------------------------------//
    // CONSTANTS
    //---------------------------------(    )---------------------------------//
    private const int MAX_ELEMENTS = 100;
    /// <summary>
    /// Local y of the self container in the GLOBAL and PREVIOUS layouts.
    /// </summary>
    private const float GLOBAL_SELF_CONTAINER_Y = -285.0f;
    /// <summary>
    /// Self container y in LOCAL, where the banner is hidden.
    /// </summary>
    private const float LOCAL_SELF_CONTAINER_Y = -55.0f;
    /// <summary>
    /// Not read by SetMode, which positions the self container with the GLOBAL value in PREVIOUS
    /// mode.
    /// </summary>
    private const float PREVIOUS_SELF_CONTAINER_Y = -285.0f;
    /// <summary>
    /// Row 0 y in GLOBAL; row i is at -688 + i * -178, so row 1 is at -866.
    /// </summary>
    private const float GLOBAL_ELEMENTS_Y0 = -688.0f;
    /// <summary>
    /// Row 0 y in LOCAL; row 2 is at -334 + 2 * -178 = -690.
    /// </summary>
    private const float LOCAL_ELEMENTS_Y0 = -334.0f;
    /// <summary>
    /// Row 0 y in PREVIOUS, where the self container is hidden.
    /// </summary>
    private const float PREVIOUS_ELEMENTS_Y0 = -305.0f;
    /// <summary>
    /// Vertical step between rows, shared by all modes.
    /// </summary>
    private const float ELEMENTS_DY = -178.0f;    

    //---------------------------------(    )---------------------------------//
    // ENUMS
    //---------------------------------(    )---------------------------------//
    private enum State
    {
        HIDDEN,
        /// <summary>
        /// Waiting for the query chosen by m_mode.
        /// </summary>
        RETRIEVING,
        IDLE,
        ERROR
    }

    /// <summary>
    /// Chooses which leaderboard is queried and how the tab is laid out; it survives Hide and is
    /// reset to GLOBAL only by Init and Cleanup.
    /// </summary>
    private enum Mode
    {
        GLOBAL,
        LOCAL,
        /// <summary>
        /// Results of the previous cycle: no timer, no self row and no position tracking.
        /// </summary>
        PREVIOUS
    }

    //---------------------------------(    )---------------------------------//
    // MEMBERS
    //---------------------------------(    )---------------------------------//
    // Other
    private State m_state;
    /// <summary>
    /// Seconds since the last SetState, advanced with unscaled time.
    /// </summary>
    private float m_timer;
    /// <summary>
    /// Read by SetState to pick the query, so it must be set before entering RETRIEVING.
    /// </summary>
    private Mode m_mode;
    /// <summary>
    /// Invoked with this tab after three seconds in ERROR; skipped when null.
    /// </summary>
    private LeaderboardsTabBase.ErrorHandler m_errorHandler;

    // Content
    private UIButton m_globalButton;
    private UIButton m_localButton;
    /// <summary>
    /// Visible only in PREVIOUS mode, where it leads back to GLOBAL.
    /// </summary>
    private UIButton m_previousBackButton;
    /// <summary>
    /// Opens the rewards preview popup; hidden in PREVIOUS mode.
    /// </summary>
    private UIButton m_rewardsPreviewButton;

    /// <summary>
    /// Holds the countdown; RefreshTimerLabel does nothing while this container is inactive.
    /// </summary>
    private GameObject m_timerContainer;
    private UILabel m_timerLabel;

    /// <summary>
    /// Shown when the raid cycle is in INTERMISSION, outside PREVIOUS mode.
    /// </summary>
    private GameObject m_raidOverCaptionContainer;
    /// <summary>
    /// Shown only in PREVIOUS mode.
    /// </summary>
    private GameObject m_previousCaptionContainer;

    private UIScrollView m_scrollPanel;
    private Transform m_table;

    /// <summary>
    /// Shown in GLOBAL and PREVIOUS, hidden in LOCAL.
    /// </summary>
    private GameObject m_bannerContainer;

    /// <summary>
    /// Holds the player's own row; SetMode places it per mode and hides it in PREVIOUS.
    /// </summary>
    private GameObject m_selfContainer;
    private Transform m_selfElementLocator;
    /// <summary>
    /// The player's own row, created under the locator and filled from leaderboard.self.
    /// </summary>
    private LeaderboardsPopupPlayerElement m_selfElement;

    /// <summary>
    /// Shown only in GLOBAL mode.
    /// </summary>
    private GameObject m_previousFrameContainer;
    
    /// <summary>
    /// Pool of MAX_ELEMENTS rows under the table, repositioned by SetMode for each mode.
    /// </summary>
    private LeaderboardsPopupPlayerElement[] m_elements;

    /// <summary>
    /// Player's position from the last GLOBAL fetch, or -1 before any; used to derive
    /// positionDelta.
    /// </summary>
    private int m_lastSelfGlobalPosition;
    /// <summary>
    /// Player's position from the last LOCAL fetch, or -1 before any, tracked apart from the global
    /// one.
    /// </summary>
    private int m_lastSelfLocalPosition;

    //---------------------------------(    )---------------------------------//
    // INIT
    //---------------------------------(    )---------------------------------//
    public override void Init(LeaderboardsTabBase.ErrorHandler errorHandler)
    {                        
        // Store initialization parameters
        m_errorHandler = errorHandler;

        // Find controls        
        Utils.BindComponent(ref m_globalButton, "GlobalButton", transform);
        Utils.BindComponent(ref m_localButton, "LocalButton", transform);
        Utils.BindComponent(ref m_previousBackButton, "PreviousBackButton", transform);
        Utils.BindComponent(ref m_rewardsPreviewButton, "RewardsPreviewButton", transform);

        Utils.BindGameObject(ref m_timerContainer, "TimerContainer", transform);
        // The timer label is looked up inside the timer container, so the container must be bound
        // first.
        Utils.BindComponent(ref m_timerLabel, "TimerLabel", m_timerContainer.transform);

        Utils.BindGameObject(ref m_raidOverCaptionContainer, "RaidOverCaptionContainer", transform);
        Utils.BindGameObject(ref m_previousCaptionContainer, "PreviousCaptionContainer", transform);

        Utils.BindComponent(ref m_scrollPanel, "ScrollPanel", transform);
        // The table lies under the scroll panel; the banner, self and frame containers are then
        // found under the table.
        Utils.BindTransform(ref m_table, "Table", m_scrollPanel.transform);

        Utils.BindGameObject(ref m_bannerContainer, "BannerContainer", m_table.transform);
        
        Utils.BindGameObject(ref m_selfContainer, "SelfContainer", m_table.transform);
        Utils.BindTransform(ref m_selfElementLocator, "SelfElementLocator", m_selfContainer.transform);

        Utils.BindGameObject(ref m_previousFrameContainer, "PreviousFrameContainer", m_table.transform);
        // The self row is created once, under its locator, apart from the pooled rows.
        m_selfElement = LeaderboardsPopupPlayerElement.Create(m_selfElementLocator);

        // Create elements
        m_elements = new LeaderboardsPopupPlayerElement[MAX_ELEMENTS];
        for(int i=0; i<m_elements.Length; i++)
        {
            // Rows are not positioned here; SetMode places them for the current mode.
            m_elements[i] = LeaderboardsPopupPlayerElement.Create(m_table.transform);            
        }

        // -1 marks that no position has been seen yet, so the first fetch sets no delta.
        m_lastSelfGlobalPosition = -1;
        m_lastSelfLocalPosition = -1;

        // The tab opens in GLOBAL mode the first time.
        m_mode = Mode.GLOBAL;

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
        // Lays out the controls for the stored mode; the query already used that mode because
        // SetState reads m_mode. The timer refresh inside RETRIEVING therefore saw the previous
        // layout's timer container, and Update refreshes it once IDLE.
        SetMode(m_mode);

        // Analytics
        AnalyticsManager.Instance.Report("leaderboards-popup-players-tab-shown");
    }

    //---------------------------------(    )---------------------------------//
    // Hides this screen.
    //---------------------------------(    )---------------------------------//
    public override void Hide()
    {                
        // Goes through SetState so the timer resets and the object deactivates; m_mode is kept for
        // the next Show.
        SetState(State.HIDDEN);
    }        

    //---------------------------------(    )---------------------------------//
    // Cleanup.
    //---------------------------------(    )---------------------------------//        
    public override void Cleanup()
    {
        // Reset scroll positions
        if (m_selfElement != null)
        {
            // The self row is hidden so no stale data shows on the next Show.
            m_selfElement.Hide();
        }
        if(m_elements != null)
        {
            for(int i=0; i<m_elements.Length; i++)
            {
                m_elements[i].Hide();
            }
        }
        // The next Show starts in GLOBAL mode again; the stored last positions are kept.
        m_mode = Mode.GLOBAL;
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
            break;

            //---------------------------------(    )---------------------------------//
            // IDLE
            //---------------------------------(    )---------------------------------//   
            case State.IDLE:
            {
                // The countdown updates each frame, but only while IDLE.
                RefreshTimerLabel();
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
                    // Called on each frame after three seconds while the state stays ERROR.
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

        // Depending on button name
        switch(name)
        {
            //---------------------------------(    )---------------------------------//
            // GLOBAL BUTTON
            //---------------------------------(    )---------------------------------//
            case "GlobalButton":
            {                
                // SetMode comes first because the query made in SetState(RETRIEVING) is chosen by
                // m_mode.
                SetMode(Mode.GLOBAL);
                SetState(State.RETRIEVING);                
            }
            break;

            //---------------------------------(    )---------------------------------//
            // LOCAL BUTTON
            //---------------------------------(    )---------------------------------//
            case "LocalButton":
            {
                // Same order as GLOBAL: set the mode first, then run the query for it.
                SetMode(Mode.LOCAL);
                SetState(State.RETRIEVING);                
            }
            break;

            //---------------------------------(    )---------------------------------//
            // VIEW PREVIOUS BUTTON
            //---------------------------------(    )---------------------------------//
            case "ViewPreviousButton":
            {
                // Switches to last cycle's leaderboard and fetches it.
                SetMode(Mode.PREVIOUS);
                SetState(State.RETRIEVING);                
            }
            break;

            //---------------------------------(    )---------------------------------//
            // PREVIOUS BACK BUTTON
            //---------------------------------(    )---------------------------------//
            case "PreviousBackButton":
            {
                // Leaves PREVIOUS for the global ranking and fetches it again.
                SetMode(Mode.GLOBAL);
                SetState(State.RETRIEVING);                
            }
            break;

            //---------------------------------(    )---------------------------------//
            // REWARDS PREVIEW BUTTON
            //---------------------------------(    )---------------------------------//
            case "RewardsPreviewButton":
            {
                // Opens the popup without changing state or mode.
                PopupManager.Instance.Show("SoloRaidsRewardsPreviewPopup");                
            }
            break;
        }
    }                

    //---------------------------------(    )---------------------------------//
    // GETTERS/SETTERS
    //---------------------------------(    )---------------------------------//
    public override bool busy { get { return (m_state != State.IDLE); }}

    //---------------------------------(    )---------------------------------//
    private void RefreshTimerLabel()
    {
        // Skipped if the label is missing, strings are not loaded yet, or the mode or cycle state
        // has hidden the timer container.
        if(m_timerLabel == null || !StringManager.Instance.initialized || !m_timerContainer.activeSelf)
            return;

        // Timer is based on cycle end date
        var timeCounter = LevelManager.Instance.soloRaids.endDate - OnlineTimeManager.Instance.GetTime();

        // A cycle already past its end shows the minutes format with zeros.
        if(timeCounter.TotalSeconds <= 0) {
            m_timerLabel.text = string.Format(StringManager.Instance.GetString("SOLO_RAIDS_TIME_REMAINING_MINUTES"), 0, 0);
        } else if(timeCounter.TotalDays >= 1) {
            // One day or more shows days and hours; 1 day 5 hours 20 minutes gives 1 and 5.
            m_timerLabel.text = string.Format(StringManager.Instance.GetString("SOLO_RAIDS_TIME_REMAINING_DAYS"), timeCounter.Days, timeCounter.Hours);
        } else if(timeCounter.TotalHours >= 1) {
            // Under a day but at least an hour shows whole hours only; 2 h 30 min gives 2.
            m_timerLabel.text = string.Format(StringManager.Instance.GetString("SOLO_RAIDS_TIME_REMAINING_HOURS"), timeCounter.Hours);
        } else {
            // Under an hour shows minutes and seconds; 45 min 10 s gives 45 and 10.
            m_timerLabel.text = string.Format(StringManager.Instance.GetString("SOLO_RAIDS_TIME_REMAINING_MINUTES"), timeCounter.Minutes, timeCounter.Seconds);
        }
    }

    //---------------------------------(    )---------------------------------//
    private void OnLeaderboardRetrieved(bool success, SoloRaidLeaderboard leaderboard)
    {
        // Check error state
        if(leaderboard == null || !success)
        {
            // Failure or a null leaderboard shows the error overlay and leaves the rows and stored
            // positions unchanged.
            SetState(State.ERROR);
            return;
        }

        // Update delta position
        switch(m_mode)
        {
            case Mode.GLOBAL:
            {
                // Only a positive position is tracked; 0 or less leaves the delta and stored
                // position untouched.
                if (leaderboard.self != null && leaderboard.self.position > 0)
                {
                    if(m_lastSelfGlobalPosition > 0)
                    {
                        // A positive delta means the player moved up: going from 10 to 7 gives 10
                        // - 7 = 3.
                        leaderboard.self.positionDelta = m_lastSelfGlobalPosition - leaderboard.self.position;
                    }
                    // Stored even on the first fetch, so the next GLOBAL fetch can compute a
                    // delta.
                    m_lastSelfGlobalPosition = leaderboard.self.position;
                }
            }
            break;

            case Mode.LOCAL:
            {
                if (leaderboard.self != null && leaderboard.self.position > 0)
                {
                    if (m_lastSelfLocalPosition > 0)
                    {
                        // Same calculation against the last LOCAL position.
                        leaderboard.self.positionDelta = m_lastSelfLocalPosition - leaderboard.self.position;
                    }
                    m_lastSelfLocalPosition = leaderboard.self.position;
                }
            }
            break;
        }

        // Populate elements
        m_selfElement.Show(leaderboard.self, LeaderboardsPopupPlayerElement.DisplayMode.SELF_PLAYER);
        // The self row above is filled in every mode, though its container is hidden in PREVIOUS.
        for(int i=0; i<m_elements.Length; i++)
        {            
            // Row i shows entry i only when its score is above 0; with entries scoring 900, 300
            // and 0, rows 0 and 1 show and rows 2 to 99 hide. Entries past 100 are not shown.
            if(i<leaderboard.entries.Count && leaderboard.entries[i].score > 0)
            {                
                m_elements[i].Show(leaderboard.entries[i], LeaderboardsPopupPlayerElement.DisplayMode.OTHER, OnPlayerElementClicked);
            }
            else
            {
                m_elements[i].Hide();
            }
        }
        // Rewinds the list before it becomes visible.
        m_scrollPanel.ResetPosition();
        SetState(State.IDLE);
    }

    //---------------------------------(    )---------------------------------//
    // Callback triggered once we click on one of the elements.
    //---------------------------------(    )---------------------------------//
    private void OnPlayerElementClicked(string gameSparksID)
    {
        // Opens the player profile popup with the clicked id.
        PopupManager.Instance.Show("PlayerProfilePopup", gameSparksID);
    }    

    //---------------------------------(    )---------------------------------//
    private void SetMode(Mode mode)
    {
        // Store internal state        
        m_mode = mode;
        
        // Update controls based on new state
        switch(m_mode)
        {
            // The global button is disabled as the active mode and the local one is enabled for
            // switching. The timer shows only during CYCLE and the raid over caption only during
            // INTERMISSION.
            case Mode.GLOBAL:
            {
                m_previousBackButton.gameObject.SetActive(false);
                m_rewardsPreviewButton.gameObject.SetActive(true);

                m_globalButton.gameObject.SetActive(true); 
                m_globalButton.isEnabled = false;
                m_localButton.gameObject.SetActive(true); // Always!
                m_localButton.isEnabled = true;

                m_previousCaptionContainer.SetActive(false);
                m_timerContainer.SetActive(LevelManager.Instance.soloRaids.cycleState == SoloRaidState.State.CYCLE);

                m_raidOverCaptionContainer.SetActive(LevelManager.Instance.soloRaids.cycleState == SoloRaidState.State.INTERMISSION);

                m_bannerContainer.SetActive(true);

                m_selfContainer.SetActive(true);
                m_previousFrameContainer.SetActive(true);

                // The self container sits below the banner, and the rows start at -688 beneath it.
                m_selfContainer.transform.localPosition = new Vector3(0.0f, GLOBAL_SELF_CONTAINER_Y, 0.0f); 
                for (int i = 0; i < m_elements.Length; i++)
                {
                    m_elements[i].transform.localPosition = new Vector3(0.0f, GLOBAL_ELEMENTS_Y0 + ((float)i) * ELEMENTS_DY, 0.0f);
                }
            }
            break;

            // The rewards preview button is not set here, so it keeps the visibility left by the
            // mode shown before.
            case Mode.LOCAL:
            {
                m_previousBackButton.gameObject.SetActive(false);
                
                m_globalButton.gameObject.SetActive(true); 
                m_globalButton.isEnabled = true;
                m_localButton.gameObject.SetActive(true); // Always!
                m_localButton.isEnabled = false;
                
                m_previousCaptionContainer.SetActive(false);
                m_timerContainer.SetActive(LevelManager.Instance.soloRaids.cycleState == SoloRaidState.State.CYCLE);                
                m_raidOverCaptionContainer.SetActive(LevelManager.Instance.soloRaids.cycleState == SoloRaidState.State.INTERMISSION);

                // No banner in LOCAL, so the self container and the rows move up to -55 and -334.
                m_bannerContainer.SetActive(false);

                m_selfContainer.SetActive(true);
                m_previousFrameContainer.SetActive(false);

                m_selfContainer.transform.localPosition = new Vector3(0.0f, LOCAL_SELF_CONTAINER_Y, 0.0f);
                for (int i = 0; i < m_elements.Length; i++)
                {
                    m_elements[i].transform.localPosition = new Vector3(0.0f, LOCAL_ELEMENTS_Y0 + ((float)i) * ELEMENTS_DY, 0.0f);
                }
            }
            break;

            // Hides the mode buttons, the timer and the self row, and shows the previous caption
            // and the back button.
            case Mode.PREVIOUS:
            {
                m_previousBackButton.gameObject.SetActive(true);
                m_rewardsPreviewButton.gameObject.SetActive(false);
                
                m_globalButton.gameObject.SetActive(false);                 
                m_localButton.gameObject.SetActive(false); 
                
                m_previousCaptionContainer.SetActive(true);
                m_timerContainer.SetActive(false);
                m_raidOverCaptionContainer.SetActive(false);

                m_bannerContainer.SetActive(true);
                
                m_selfContainer.SetActive(false);
                m_previousFrameContainer.SetActive(false);

                // The self container is positioned with the GLOBAL value even though it is hidden
                // in this mode.
                m_selfContainer.transform.localPosition = new Vector3(0.0f, GLOBAL_SELF_CONTAINER_Y, 0.0f);
                for (int i = 0; i < m_elements.Length; i++)
                {
                    // Rows start at -305, so row 1 is at -483.
                    m_elements[i].transform.localPosition = new Vector3(0.0f, PREVIOUS_ELEMENTS_Y0 + ((float)i) * ELEMENTS_DY, 0.0f);
                }
            }
            break;
        }
    }

    //---------------------------------(    )---------------------------------//
    private void SetState(State state)
    {
        // Store internal state        
        m_state = state;
        // Every change restarts the three-second error countdown.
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
                // Clears any error overlay left from an earlier attempt.
                MenuErrorOverlay.Instance.Hide();

                // Hide content
                m_scrollPanel.gameObject.SetActive(false);

                // Request the necessary data from server
                if(GameSparksRaidManager.Instance != null)
                {
                    // The query is chosen by the mode that SetMode already stored.
                    switch(m_mode)
                    {
                        case Mode.GLOBAL: GameSparksRaidManager.Instance.QueryGlobalSoloRaidLeaderboard(OnLeaderboardRetrieved); break;
                        case Mode.LOCAL: GameSparksRaidManager.Instance.QueryLocalSoloRaidLeaderboard(OnLeaderboardRetrieved); break;
                        case Mode.PREVIOUS: GameSparksRaidManager.Instance.QueryPreviousSoloRaidLeaderboard(OnLeaderboardRetrieved); break;
                    }                                        
                }
                else
                {
                    // Without a raid manager the callback runs at once and sets ERROR within this
                    // call; the lines below still run, so the object is activated with the error
                    // showing.
                    OnLeaderboardRetrieved(false, null);
                }                      
                // Updates the countdown now; it is skipped if the timer container is inactive at
                // this moment.
                RefreshTimerLabel();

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
                // The list is rewound again as it becomes visible.
                m_scrollPanel.ResetPosition();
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

/*
 * Lists the gacha machines as a paged, centered scroll grid, plays an entry and exit animation,
 * and hands off to the gacha screen after charging for the chosen activation. OnInit binds child
 * widgets by name and builds one element per machine. OnShow refreshes the elements, works out
 * which page to highlight and restarts the state machine. Update eases the title, frame and
 * right-side buttons through each timed state, and SetState applies each state's entry effects.
 * When the state reaches DONE, it opens m_nextScreen, or goes back if that is empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class GachaSelectionScreen : MenuScreen
{	
	/// <summary>
	/// The order must match STATE_DURATION, which is indexed by casting the state to int.
	/// </summary>
	private enum State : int
	{
		TITLE_FADING_IN,
		FRAME_ENTERING,
		IDLE,
		FRAME_EXITING,
		TITLE_FADING_OUT,
		
		DONE,
	};
	
	/// <summary>
	/// The frame slides up from 1658 units below its resting position.
	/// </summary>
	private static readonly Vector3 FRAME_START_POSITION = new Vector3( 0f, -1658f, 0f );
	private static readonly Vector3 FRAME_END_POSITION = new Vector3( 0f, 0f, 0f );
	
	/// <summary>
	/// The right-side buttons slide horizontally from x 150 to x -75.
	/// </summary>
	private static readonly Vector3 RIGHT_SIDE_BUTTONS_ANIMATION_START_POS = new Vector3( 150f, 777f, 0f );
	private static readonly Vector3 RIGHT_SIDE_BUTTONS_ANIMATION_END_POS = new Vector3( -75f, 777f, 0f );
	
	/// <summary>
	/// Seconds per state. IDLE and DONE hold 0 because Update never checks the timer in those
	/// states. Entry takes 0.5 + 0.25 = 0.75s and exit 0.15 + 0.15 = 0.3s.
	/// </summary>
	private static readonly float[] STATE_DURATION = new float[]
	{
		0.5f, 
		0.25f,
		0, 
		0.15f,
		0.15f, 
		0,
	};
	
	/// <summary>
	/// Update's DONE case does nothing, so the screen stays inert until OnShow calls
	/// SetState(TITLE_FADING_IN).
	/// </summary>
	private State m_state = State.DONE;
	
	/// <summary>
	/// Unscaled seconds since the last SetState, which resets it to 0.
	/// </summary>
	private float m_timer = 0;
	
	private UILabel m_titleLabel = null;
	private UILabel m_gachaTokensCounterLabel = null;
	
	private Transform m_rightSideButtonsAnimationContainer = null;
	private Transform m_animationContainer = null;
	
	private UIScrollView m_scrollView = null;
	private UIPanel m_scrollPanel = null;
	
	private UIGrid m_machinesGrid = null;
	private UICenterOnChild m_centerOnChild = null;
	
	/// <summary>
	/// Built in GachaManager.machines order, so a list index doubles as the page index.
	/// </summary>
	private List<GachaSelectionScreenElement> m_elements = null;
	
	private UILabel m_navigationIndexLabel = null;
	
	/// <summary>
	/// An empty value makes DONE call Back. An activation sets it to "GachaScreen".
	/// </summary>
	private string m_nextScreen = null;
	private string m_nextScreenParam = null;
	
	/// <summary>
	/// Kept so OnNoCreditsPopupClosed can charge the same amount after the popup closes.
	/// </summary>
	private int m_selectedActivationCost = 0;
	
	private int m_currentElementIndex = 0;
	
	private UIButton m_nextPageButton = null;
	private UIButton m_prevPageButton = null;
	
	private GameObject m_nextPageHighlight = null;
	private GameObject m_prevPageHighlight = null;
	/// <summary>
	/// Page whose machine qualifies for the free-activation hint; -1 means none.
	/// </summary>
	private int m_highlightPageIndex = -1;

	protected override void OnInit()
	{		
		Utils.BindComponent( ref m_titleLabel, "Title", transform );
		Utils.BindTransform( ref m_animationContainer, "AnimationContainer", transform );
		
		// The same child object carries both the panel and the scroll view.
		Utils.BindComponent( ref m_scrollPanel, "MachinesPanel", transform );
		Utils.BindComponent( ref m_scrollView, "MachinesPanel", transform );
		Utils.BindComponent( ref m_machinesGrid, "MachinesGrid", transform );
		Utils.BindComponent( ref m_navigationIndexLabel, "NavigationIndexLabel", transform );
		
		Utils.BindComponent( ref m_nextPageButton, "NextButton", transform );
		Utils.BindComponent( ref m_prevPageButton, "PrevButton", transform );
		
		Utils.BindGameObject( ref m_nextPageHighlight, "NextHighlight", transform );
		Utils.BindGameObject( ref m_prevPageHighlight, "PrevHighlight", transform );
		
		Utils.BindTransform( ref m_rightSideButtonsAnimationContainer, "RightSideButtonsAnimationContainer", transform );
		// Looked up under the right-side container, so that container must be bound first.
		Utils.BindComponent( ref m_gachaTokensCounterLabel, "GachaTokensCounterLabel", m_rightSideButtonsAnimationContainer.transform );
		
		m_centerOnChild = m_machinesGrid.GetComponent<UICenterOnChild>();
		
		m_currentElementIndex = 0;
		
		m_elements = new List<GachaSelectionScreenElement>();
		
		foreach (GachaMachineProperties props in GachaManager.Instance.machines)
		{
			GachaSelectionScreenElement element = GachaSelectionScreenElement.Create( m_machinesGrid.transform, props.id, OnMachineClickedCallback );
			m_elements.Add( element );
		}
		
		// The grid lays itself out later. SetPage(0) then centers on the first element and sets
		// the arrow buttons.
		m_machinesGrid.repositionNow = true;
		
		SetPage( 0 );
	}
	
	public void OnEnable()
	{
	}
	
	public void OnDisable()
	{
	}
		
	public void Update()
	{
		// Skipped until OnInit has run.
		if ( ! m_initialized )
		{
			return;
		}
		
		// Escape acts like the top bar back button. It is ignored while the tutorial blocks that
		// button or while an animation plays.
		if ( Input.GetKeyDown( KeyCode.Escape ) && IsInputEnabled() && TutorialManager.Instance.IsButtonAllowed( "TopBarBackButton" ) && m_state == State.IDLE )
		{
			m_menuManager.Back();
			return;
		}
		
		// Unscaled time keeps the animation running even when the time scale is zero.
		m_timer += Time.unscaledDeltaTime;
		
		switch ( m_state )
		{
			case State.TITLE_FADING_IN:
			{
				// Eases alpha from 0 to 1 over 0.5s. SetState then forces it to exactly 1, so any
				// overshoot does not matter.
				m_titleLabel.alpha = Easing.Apply( 0f, 1f, m_timer, STATE_DURATION[ (int)m_state ], EasingType.IN_QUADRATIC );
					
				if ( m_timer >= STATE_DURATION[ (int)m_state ] )
				{
					SetState( State.FRAME_ENTERING );
				}
				break;
			}
			
			case State.FRAME_ENTERING:
			{
				m_animationContainer.localPosition = Easing.Apply( FRAME_START_POSITION, FRAME_END_POSITION, m_timer, STATE_DURATION[ (int)m_state ], EasingType.OUT_CUBIC );
				m_rightSideButtonsAnimationContainer.localPosition = Easing.Apply( RIGHT_SIDE_BUTTONS_ANIMATION_START_POS, RIGHT_SIDE_BUTTONS_ANIMATION_END_POS, m_timer, STATE_DURATION[ (int)m_state ], EasingType.OUT_CUBIC );
					
				if ( m_timer >= STATE_DURATION[ (int)m_state ] )
				{
					SetState( State.IDLE );
				}
				break;
			}
			
			case State.IDLE:
			{
				break;
			}
			
			case State.FRAME_EXITING:
			{
				m_animationContainer.localPosition = Easing.Apply( FRAME_END_POSITION, FRAME_START_POSITION, m_timer, STATE_DURATION[ (int)m_state ], EasingType.IN_CUBIC );
				m_rightSideButtonsAnimationContainer.localPosition = Easing.Apply( RIGHT_SIDE_BUTTONS_ANIMATION_END_POS, RIGHT_SIDE_BUTTONS_ANIMATION_START_POS, m_timer, STATE_DURATION[ (int)m_state ], EasingType.OUT_CUBIC );
					
				if ( m_timer >= STATE_DURATION[ (int)m_state ] )
				{
					SetState( State.TITLE_FADING_OUT );
				}
				break;
			}
			
			case State.TITLE_FADING_OUT:
			{
				m_titleLabel.alpha = Easing.Apply( 1f, 0f, m_timer, STATE_DURATION[ (int)m_state ], EasingType.OUT_QUADRATIC );
				
				if ( m_timer >= STATE_DURATION[ (int)m_state ] )
				{
					SetState( State.DONE );
				}
				break;
			}
			
			case State.DONE:
			{
				break;
			}
		}
	}
	
	protected override void OnShow( string[] param )
	{
		// Cleared on every show, so unless a machine is activated, finishing the exit animation
		// goes back.
		m_nextScreen = string.Empty;
		m_nextScreenParam = string.Empty;
		
		TopBar.Instance.Show( TopBar.Mode.BACK );
		TopBar.Instance.allowInput = false;
		
		RegionMap.Instance.Hide();
		
		MissionCompleteNotification.Instance.allow = true;
		
		m_highlightPageIndex = -1;

		// Each element is checked, and the last match wins, so with several qualifying machines
		// the highest index is highlighted. A machine qualifies if it has a positive free
		// interval. The silver machine also qualifies when the player has tokens, the interval has
		// elapsed since its last free use, and the progress gate is open.
		for ( int i = 0; i < m_elements.Count; ++i )
		{
			m_elements[ i ].Refresh();

			GachaMachineProperties gachaMachineProp = GachaManager.Instance.GetMachineProperties( m_elements[ i ].gachaMachineID );
			if ( (   (gachaMachineProp != null) 
			      && (gachaMachineProp.freeActivationInterval > System.TimeSpan.Zero) )
			    || (   (m_elements[ i ].gachaMachineID == "gacha-machine-silver")
			        && (Profile.Instance.player.gachaTokens > 0)
			        && (OnlineTimeManager.Instance.GetTime() - Profile.Instance.gacha.GetLastFreeActivation( gachaMachineProp.id ) >= gachaMachineProp.freeActivationInterval)
			        && (ProgressGateManager.Instance != null)
			        && ProgressGateManager.Instance.IsOpen( "gacha-free-notification" ) ) )
			{
				m_highlightPageIndex = i;
			}
		}

		m_machinesGrid.Reposition();
		
		// A case-insensitive "reset" parameter returns to page 1 and snaps the scroll panel's x
		// and clip offset to zero. Otherwise the current page is kept and only the arrows are
		// refreshed for the new highlight index.
		if ( param != null && param.Length > 0 && ! string.IsNullOrEmpty( param[ 0 ] ) && param[ 0 ].ToLower() == "reset" )
		{
			SetPage( 0 );
			m_scrollPanel.transform.localPosition = new Vector3( 0f, m_scrollPanel.transform.localPosition.y, 0f );
			m_scrollPanel.clipOffset = Vector2.zero;
		}
		else
		{
			UpdateNavigationHighlights();
		}
		
		RefreshGachaTokensCounter();
		
		// SetState first puts the title, frame and buttons at their start values.
		SetState( State.TITLE_FADING_IN );
		
		AnalyticsManager.Instance.Report( "gacha-selection-screen-shown", "gachaMachineCount", GachaManager.Instance.machines.Count.ToString(), false );
	}
	
	protected override void OnHide()
	{
	}

	protected override void OnButtonClicked( string name )
	{
		// Page buttons are ignored while any animation plays.
		if ( m_state != State.IDLE )
		{
			return;
		}
		
		switch ( name )
		{
			case "NextButton":
				Fabric.EventManager.Instance.PostEvent( "Sound/Menus/Swipe" );
				// SetPage clamps the index, and the button itself is disabled on the last page.
				SetPage( m_currentElementIndex + 1 );
				break;
			case "PrevButton":
				Fabric.EventManager.Instance.PostEvent( "Sound/Menus/Swipe" );
				SetPage( m_currentElementIndex - 1 );
				break;
		}
	}
	
	private void OnMachineClickedCallback( GachaSelectionScreenElement element, bool multiple, int cost )
	{
		// The tutorial can block individual machines by their id.
		if ( m_state != State.IDLE || ! TutorialManager.Instance.IsButtonAllowed( element.gachaMachineID ) )
		{
			return;
		}
		
		// The current machine and mode are written to GachaManager before the affordability
		// checks, so they stay set even when a popup is shown.
		GachaManager.Instance.currentMachine = GachaManager.Instance.GetMachineProperties( element.gachaMachineID );
		GachaManager.Instance.currentMode = multiple ? GachaManager.Mode.MULTI : GachaManager.Mode.SINGLE;
		
		m_selectedActivationCost = cost;
		
		AnalyticsManager.Instance.Report( "gacha-screen-activate-button-pressed", null, false );
		
		// For example, a cost of 100 credits with 60 on hand shows the popup and reports
		// missingCredits "40".
		if ( element.costType == GachaMachineProperties.CostType.CREDITS && Profile.Instance.player.credits < m_selectedActivationCost )
		{
			PopupManager.Instance.Show( "NoCreditsPopup", OnNoCreditsPopupClosed, false );
			AnalyticsManager.Instance.Report( "insufficient-credits-popup-shown", 
			                           new Dictionary<string, string>
			                           {
			                               { "source", "GachaSelectionScreen" }, 
			                               { "missingCredits", (m_selectedActivationCost - Profile.Instance.player.credits).ToString() },
			                           }, false );
		}
		else if ( element.costType == GachaMachineProperties.CostType.GACHA_TOKENS && Profile.Instance.player.gachaTokens < m_selectedActivationCost )
		{
			// No callback is given, so a token shortage ends the click here.
			PopupManager.Instance.Show( "NoTokensPopup", null, (string[])null, false );
		}
		else
		{			
			MissionCompleteNotification.Instance.allow = false;
			
			if ( element.costType == GachaMachineProperties.CostType.CREDITS )
			{
				Profile.Instance.player.credits -= m_selectedActivationCost;
			}
			else if ( element.costType == GachaMachineProperties.CostType.GACHA_TOKENS )
			{
				Profile.Instance.player.gachaTokens -= m_selectedActivationCost;
			}
			
			// A cost of 0 counts as the free activation. It sends "timer" and records the
			// machine's last free-activation time. Any other cost sends "purchase", and only
			// credit spending is reported.
			m_nextScreenParam = ( cost == 0 ) ? "timer" : "purchase";
						
			if ( cost == 0 )
			{
				Profile.Instance.gacha.SetLastFreeActivation( element.gachaMachineID );
			}
			else if ( element.costType == GachaMachineProperties.CostType.CREDITS )
			{
				AnalyticsManager.Instance.Report( "credits-spent", 
				                                  new Dictionary<string, string>
				                                  {
				                                      { "amount", m_selectedActivationCost.ToString() }, 
				                                      { "sourceScreen", gameObject.name }, 
				                                      { "sourceButton", "ActivateButton" },
				                                  }, false );
			}
			
			RefreshGachaTokensCounter();

			// The screen changes once the exit animation reaches DONE, not immediately.
			m_nextScreen = "GachaScreen";
			SetState( State.FRAME_EXITING );
		}
	}
	
	/// <summary>
	/// Runs when the no-credits popup closes. If it was not canceled and the balance now covers the
	/// stored cost, the player is charged and the screen exits to GachaScreen as a purchase.
	/// Neither the state nor the tutorial is checked again here.
	/// </summary>
	private void OnNoCreditsPopupClosed( bool canceled, string[] param )
	{
		if ( ! canceled && Profile.Instance.player.credits >= m_selectedActivationCost )
		{
			Profile.Instance.player.credits -= m_selectedActivationCost;
			
			m_nextScreen = "GachaScreen";
			m_nextScreenParam = "purchase";
			
			SetState( State.FRAME_EXITING );
		}
	}
	
	private void SetPage( int index )
	{
		m_currentElementIndex = Mathf.Clamp( index, 0, m_elements.Count );
		// The page label is one-based: index 2 shows page 3.
		m_navigationIndexLabel.text = string.Format( StringManager.Instance.GetString( "GACHA_SELECTION_PAGE_NAVIGATION" ), m_currentElementIndex + 1 );
		// Next is enabled while a later element exists. For example, with 4 elements it is enabled
		// on indices 0 to 2.
		m_nextPageButton.isEnabled = m_currentElementIndex < m_elements.Count - 1;
		m_prevPageButton.isEnabled = m_currentElementIndex > 0;
		// Scrolls the grid so the chosen element's transform sits in the center.
		m_centerOnChild.CenterOn( m_elements[ m_currentElementIndex ].transform );
		
		UpdateNavigationHighlights();
	}
	
	private void UpdateNavigationHighlights()
	{
		// The arrow highlights point toward the highlighted page. With the highlight on 2, page 0
		// lights "next", page 3 lights "prev", and page 2 lights neither.
		if ( m_highlightPageIndex < 0 )
		{
			m_nextPageHighlight.SetActive( false );
			m_prevPageHighlight.SetActive( false );
		}
		else if ( m_currentElementIndex > m_highlightPageIndex )
		{
			m_nextPageHighlight.SetActive( false );
			m_prevPageHighlight.SetActive( true );
		}
		else if ( m_currentElementIndex < m_highlightPageIndex )
		{
			m_nextPageHighlight.SetActive( true );
			m_prevPageHighlight.SetActive( false );
		}
		else
		{
			m_nextPageHighlight.SetActive( false );
			m_prevPageHighlight.SetActive( false );
		}
	}
	
	/// <summary>
	/// Returns true only once DONE is reached. In IDLE it starts the exit animation and refuses for
	/// now, and during other animations it simply refuses. With an empty m_nextScreen, reaching
	/// DONE calls Back itself.
	/// </summary>
	public override bool OnBackNavigation()
	{
		if ( m_state == State.DONE )
		{
			return true;
		}
		
		if ( m_state == State.IDLE )
		{
			SetState( State.FRAME_EXITING );
		}
		
		return false;
	}
	
	private void RefreshGachaTokensCounter()
	{
		// The label is optional, so the null check avoids a missing counter.
		if ( m_gachaTokensCounterLabel != null )
		{
			m_gachaTokensCounterLabel.text = Utils.CurrencyString( Profile.Instance.player.gachaTokens );
		}
	}

	private void SetState( State state )
	{
		m_state = state;
		// Resetting the timer on every state change starts each phase's easing from zero.
		m_timer = 0;
		
		switch ( m_state )
		{
			case State.TITLE_FADING_IN:
			{
				m_animationContainer.localPosition = FRAME_START_POSITION;
				m_titleLabel.alpha = 0f;
				m_rightSideButtonsAnimationContainer.localPosition = RIGHT_SIDE_BUTTONS_ANIMATION_START_POS;
				break;
			}
			
			case State.FRAME_ENTERING:
			{
				m_titleLabel.alpha = 1f;
				// The grid layout is redone as the frame starts moving, and again in IDLE.
				m_machinesGrid.Reposition();

				Fabric.EventManager.Instance.PostEvent( "Sound/Menus/WindowAppear" );
				
				m_rightSideButtonsAnimationContainer.localPosition = RIGHT_SIDE_BUTTONS_ANIMATION_START_POS;
				break;
			}
			
			case State.IDLE:
			{
				// Top bar input is enabled only after the entry animation finishes, and is
				// disabled again when the exit begins.
				TopBar.Instance.allowInput = true;
				
				m_animationContainer.localPosition = FRAME_END_POSITION;
				m_titleLabel.alpha = 1f;
				m_machinesGrid.Reposition();
				m_rightSideButtonsAnimationContainer.localPosition = RIGHT_SIDE_BUTTONS_ANIMATION_END_POS;
				
				// Pairs with RaiseOnMenuScreenTransitionStarted, raised on entering FRAME_EXITING.
				EventManager.RaiseOnMenuScreenTransitionEnded( this );
				break;
			}
			
			case State.FRAME_EXITING:
			{
				TopBar.Instance.allowInput = false;
				
				Fabric.EventManager.Instance.PostEvent( "Sound/Menus/WindowDisappear" );
				
				EventManager.RaiseOnMenuScreenTransitionStarted( this );
				break;
			}
			
			case State.TITLE_FADING_OUT:
			{
				break;
			}
			
			case State.DONE:
			{
				// Parks the buttons off-screen so the next show starts from a consistent position.
				m_rightSideButtonsAnimationContainer.localPosition = RIGHT_SIDE_BUTTONS_ANIMATION_START_POS;
				
				// An empty target goes back. Otherwise the screen switches to the target, passing
				// "timer" or "purchase" as its parameter.
				if ( string.IsNullOrEmpty( m_nextScreen ) )
				{
					m_menuManager.Back();
				}
				else
				{
					m_menuManager.SetScreen( m_nextScreen, m_nextScreenParam, false );
				}
				break;
			}
		}
	}
}

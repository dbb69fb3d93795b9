/*
 * Drives a screen where the player selects other roster pets to be consumed as fuel for one pet,
 * raising its XP, level and critical hit chance, then animates the result. OnShow loads the target
 * slot and its PetProperties, and Refresh rebuilds the roster pages and, through Calculate,
 * derives the final level, XP, critical chance and gold cost from the selected portraits. Update
 * runs a timed state machine: each State has a duration in STATE_DURATION, SetState resets m_timer
 * and does one-off setup, and Update eases widgets and moves on once m_timer passes that duration.
 * Confirming in IDLE passes through popup checks into REMOVING_SELECTED, where ApplyUpgrade writes
 * the upgrade to the profile. The XP bar, critical-chance and level-up animations then play from
 * the pre-upgrade values that Calculate left in the fields.
 */
using System.Globalization;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The upgrade screen serves as entry-point to the pet-upgrade process.
/// </summary>
public class UpgradeScreen : MenuScreen {
	//------------------------------------------------------------------//
	// CONSTANTS														//
	//------------------------------------------------------------------//
	public const float PLATFORM_HEIGHT = 1f;

	// Colors from the colors file don't seem to work on radial gradients :( 
	// As this color is reused a few times, let's just store it as a 
	// constant to make our lives easier.
	private static readonly Color32 STATS_LEVEL_LABEL_NORMAL_COLOR = new Color32(255, 255, 255, 255);
	/// <summary>
	/// Color for the level number when the current selection will level the pet up.
	/// LEVEL_UP_UPDATING_LEVEL_STATS eases it back to STATS_LEVEL_LABEL_NORMAL_COLOR so the
	/// highlight fades out before the frame leaves.
	/// </summary>
	private static readonly Color32 STATS_LEVEL_LABEL_HIGHLIGHT_COLOR = new Color32(254, 209, 0, 255);
	/// <summary>
	/// Color markup pattern for the level label: {0} and {2} take hex colors from Utils.ColorToHex,
	/// {1} the localized caption, {3} the one-based level, and each "[-]" closes the color opened
	/// before it. Only indices 0 to 4 are used, so the level count passed as a sixth argument in
	/// RefreshStats is not part of the text; m_statsLevelLabelTotal shows that count instead. For
	/// example, final level index 2 shows as 3.
	/// </summary>
	private const string STATS_LEVEL_LABEL_FORMAT_CURRENT = "[{0}]{1}[-] [{2}]{3}[-][{4}]/";

	/// <summary>
	/// Local positions of the stats frame. START keeps it off-screen below the view and END is its
	/// resting place. FRAME_ENTERING and LEVEL_UP_FRAME_ENTERING ease from START to END, and
	/// LEVEL_UP_FRAME_EXITING and FRAME_EXITING ease back from END to START.
	/// </summary>
	private static readonly Vector3 FRAME_START_POSITION = new Vector3(0f, -1682f, 0f);
	private static readonly Vector3 FRAME_END_POSITION = new Vector3(0f, -262f, 0f);

	/// <summary>
	/// Seconds spent in each state, indexed by (int)State, so the entries must stay in the enum's
	/// exact order with exactly one per value. Inserting a state without adding an entry at the
	/// same position shifts every later timing. A 0 entry makes a timed state advance on the next
	/// frame. IDLE and REMOVING_SELECTED never read their entry, because they leave on user input
	/// or on the roster animation finishing.
	/// </summary>
	private static readonly float[] STATE_DURATION = {
		0.5f,           // PLATFORM_RISING
		0.25f,          // FRAME_ENTERING
		0f,             // IDLE

		0f,             // REMOVING_SELECTED

		0.5f,           // FILLING_XP_BAR

		0.10f,          // CRITICAL_ANIMATION_PRE_DELAY

		0.25f,          // CRITICAL_ANIMATION_GLOW_APPEARING
        0.10f,          // CRITICAL_ANIMATION_GLOW_APPEARING_DELAY

		0.25f,          // CRITICAL_ANIMATION_VALUE_APPEARING
		0.50f,          // CRITICAL_ANIMATION_VALUE_APPEARING_DELAY

		0.5f,           // CRITICAL_ANIMATION_DISAPPEARING
        0f,             // CRITICAL_ANIMATION_DISAPPEARING_DELAY


        0.25f,          // LEVEL_UP_UPDATING_LEVEL_STATS

		0.25f,          // LEVEL_UP_FRAME_EXITING

		0.5f,           // LEVEL_UP_PET_ANIMATION
		1.25f,          // LEVEL_UP_PET_ANIMATION_DELAY

		0.25f,          // LEVEL_UP_RESULT_TITLE
		0.5f,           // LEVEL_UP_RESULT_TITLE_DELAY

		0.25f,          // LEVEL_UP_RESULT_LEVEL_CAPTION
		0.25f,          // LEVEL_UP_RESULT_LEVEL_CAPTION_DELAY

		0.25f,          // LEVEL_UP_RESULT_STAT_HEALTH
		0.25f,          // LEVEL_UP_RESULT_STAT_HEALTH_DELAY

		0.25f,          // LEVEL_UP_RESULT_STAT_DAMAGE
		0.25f,          // LEVEL_UP_RESULT_STAT_DAMAGE_DELAY

		0.25f,          // LEVEL_UP_RESULT_STAT_SPEED
		0.25f,          // LEVEL_UP_RESULT_STAT_SPEED_DELAY

		0.25f,          // LEVEL_UP_RESULT_STAT_CRITICAL
		2f,             // LEVEL_UP_RESULT_STAT_CRITICAL_DELAY

		0.5f,           // LEVEL_UP_RESULT_FADING_OUT
        0.5f,           // LEVEL_UP_FRAME_ENTERING

		0.15f,          // FRAME_EXITING
		0.15f,          // TITLE_FADING

		0.25f,          // LEVEL_MAX_EXITING

		0f              // DONE
	};

	/// <summary>
	/// Fabric audio event ids. The pet animation sound starts with LEVEL_UP_PET_ANIMATION, and the
	/// plus sound plays each time a result row (level caption, health, damage, speed, critical)
	/// appears.
	/// </summary>
	private const string PET_ANIMATION_SOUND_EVENT_ID = "Sound/Menus/Evolve";
	/// <summary>
	/// Played on entering FILLING_XP_BAR. It is stopped both when the bar finishes and on every
	/// entry into IDLE, so it cannot keep playing when IDLE is reached by another path.
	/// </summary>
	private const string XP_FILL_SOUND_EVENT_ID = "Sound/Menus/EvolveBar";
	private const string STAT_APPEAR_SOUND_EVENT_ID = "Sound/Menus/EvolvePlus";

	/// <summary>
	/// Length in seconds of one IDLE cross-fade cycle between a stat's current value and its
	/// "+delta" label.
	/// </summary>
	private const float DELTA_FADE_CYCLE_DURATION = 4f;

	/// <summary>
	/// The room is dimmed from MAX to MIN while the frame leaves for the level-up result, and
	/// brought back to MAX when the frame returns or the max-level exit runs. Entering IDLE also
	/// forces MAX.
	/// </summary>
	private const float ROOM_BRIGHTNESS_MAX = 1f;
	private const float ROOM_BRIGHTNESS_MIN = 0.5f;

	//------------------------------------------------------------------//
	// MEMBERS															//
	//------------------------------------------------------------------//
	private State m_state = State.PLATFORM_RISING;
	/// <summary>
	/// Seconds spent in the current state, accumulated from unscaled delta time so it keeps running
	/// when time scale is changed. It is reset to 0 by SetState and by each roster portrait click.
	/// </summary>
	private float m_timer = 0;

	/// <summary>
	/// Slot being upgraded. OnShow sets it and OnHide sets it back to null. ApplyUpgrade returns
	/// without doing anything while it is null.
	/// </summary>
	private ProfileRoster.Slot m_slot;
	private PetProperties m_petProperties;
	private PetIntroTimer m_introTimer;

	private int m_selectedXP;									// Amount of XP coming from selected pets
	private int m_selectedCount;								// Amount of pets selected
	private float m_selectedCriticalHitChance;					// Amount of critical hit chance from the selected related pets
	private int m_selectedRelatives;							// Amount of selected pets related to the upgraded pet
	private Pet.Rarity m_maxSelectedRarity;						// Rarity of the rarest selected pet
	private int m_totalCost;                                    // Final price for the upgrade

	private int m_currentLevel;									// Pet's current level
	private int m_currentXP;									// Pet's current XP
	private int m_finalLevel;                                   // Pet's final level after upgrade
	private int m_finalXP;                                      // Pet's final XP after upgrade

	private float m_initialCriticalHitChance;                   // Pet's critical hit change before the upgrade (in the range 0..1)
	private float m_finalCriticalHitChance;                     // Pet's critical hit change after the upgrade

	//widget lookups
	private UILabel m_titleLabel;
	private GameObject m_frameContainer;
	private GameObject m_rosterContainer;
	private UIGrid m_rosterGrid;
	/// <summary>
	/// Created in OnInit and extended by RefreshRoster; pages are only ever added, never removed.
	/// Pages whose GameObject is inactive are skipped by Calculate, ApplyUpgrade and the sort
	/// handler, so hidden pages contribute no selected pets.
	/// </summary>
	private List<UpgradeScreenRosterPage> m_rosterPages = null;
	private RosterPageIndicator m_rosterPageIndicator;
	private UICenterOnChild m_rosterCenterOnChild;
	private GameObject m_statsContainer;
	private UISprite m_statsXPBarFillFinal;						// Sprite for the final XP value after the upgrade
	private UISprite m_statsXPBarFillCurrent;					// Sprite for the current XP value during the update process
	private UILabel m_statsLevelLabelCurrent;					// Current pet level
	private UILabel m_statsLevelLabelTotal;						// Number of levels for this pet
	private UISprite m_statsLevelUpIcon;						// Icon indicating the pet is going to level up with the upgrade
	private UILabel m_statsXPLabel;
	private UILabel m_hpValueCurrentLabel;
	private UILabel m_hpValueDeltaLabel;
	private UISprite m_hpIntroFrame;
	private UISprite m_hpIntroIcon;
	private UILabel m_damageValueCurrentLabel;
	private UILabel m_damageValueDeltaLabel;
	private UISprite m_damageIntroFrame;
	private UISprite m_damageIntroIcon;
	private UILabel m_speedValueCurrentLabel;
	private UILabel m_speedValueDeltaLabel;
	private UILabel m_criticalValueCurrentLabel;
	private UILabel m_criticalValueDeltaLabel;
	private GameObject m_criticalValueMaxContainer;			
	private UILabel m_criticalValueMaxValueLabel;
	private GameObject m_criticalAnimationContainer;			
	private UISprite m_criticalAnimationGlow;			
	private UILabel m_ctricialAnimationLabel;			
	private UIButton m_upgradeButton;
	private UILabel m_upgradePriceLabel;
    private GameObject m_upgradePriceContainer;
    private GameObject m_upgradeFreeContainer;
	private GameObject m_resultContainer;
	private UIPanel m_resultPanel;
	private GameObject m_resultLevelUpContainer;
	private UITweener[] m_resultLevelUpTweeners;

	private GameObject m_resultLevelCaptionContainer;
	private UITweener[] m_resultLevelCaptionTweeners;

	private GameObject m_resultHealthContainer;
	private UITweener[] m_resultHealthTweeners;
    private GameObject m_resultDamageContainer;
	private UITweener[] m_resultDamageTweeners;
    private GameObject m_resultSpeedContainer;
	private UITweener[] m_resultSpeedTweeners;
    private GameObject m_resultCriticalContainer;
	private UITweener[] m_resultCriticalTweeners;

	private UILabel[] m_resultLevelUpLabels;
	private UILabel m_resultLevelCaptionLabel;
	private UILabel m_resultHPValueNewLabel;
	private UILabel m_resultHPValueDeltaLabel;
	private UILabel m_resultDamageValueNewLabel;
	private UILabel m_resultDamageValueDeltaLabel;
	private UILabel m_resultSpeedValueNewLabel;
	private UILabel m_resultSpeedValueDeltaLabel;
	private UILabel m_resultCriticalValueNewLabel;
	private UILabel m_resultCriticalValueDeltaLabel;
	private UILabel m_emptyCaption;

	//------------------------------------------------------------------//
	// GENERIC METHODS													//
	//------------------------------------------------------------------//

	/// <summary>
	/// Called when screen is instantiated
	/// </summary>
	protected override void OnInit() {
		// UI Widgets
		Utils.BindComponent<UILabel>(ref m_titleLabel, "Title", transform);
		// FrameContainer holds the stats panel that the enter and exit states slide between
		// FRAME_START_POSITION and FRAME_END_POSITION.
		Utils.BindGameObject(ref m_frameContainer, "FrameContainer", transform);
		Utils.BindComponent<UILabel>(ref m_emptyCaption, "EmptyCaption", transform);
		Utils.BindComponent<PetIntroTimer>(ref m_introTimer, "IntroTimerContainer", transform);
		Utils.BindGameObject(ref m_statsContainer, "StatsContainer", transform);
		// These children are looked up under m_statsContainer, so the stats container has to be
		// bound first. The intro bonus frames and icons below are searched from the screen root
		// instead.
		Utils.BindComponent<UISprite>(ref m_statsXPBarFillFinal, "StatsXPBarFillFinal", m_statsContainer.transform);
		Utils.BindComponent<UISprite>(ref m_statsXPBarFillCurrent, "StatsXPBarFillCurrent", m_statsContainer.transform);
		Utils.BindComponent<UILabel>(ref m_statsLevelLabelCurrent, "StatsLevelLabelCurrent", m_statsContainer.transform);
		Utils.BindComponent<UILabel>(ref m_statsLevelLabelTotal, "StatsLevelLabelTotal", m_statsContainer.transform);
        Utils.BindComponent<UISprite>(ref m_statsLevelUpIcon, "StatsLevelUpIcon", m_statsContainer.transform);
		Utils.BindComponent<UILabel>(ref m_statsXPLabel, "StatsXPLabel", m_statsContainer.transform);
        Utils.BindComponent<UILabel>(ref m_hpValueCurrentLabel, "HPValueCurrent", m_statsContainer.transform);
		Utils.BindComponent<UILabel>(ref m_hpValueDeltaLabel, "HPValueDelta", m_statsContainer.transform);
        Utils.BindComponent<UISprite>(ref m_hpIntroFrame, "HPIntroFrame", transform);
			Utils.BindComponent<UISprite>(ref m_hpIntroIcon, "HPIntroIcon", transform);
		Utils.BindComponent<UILabel>(ref m_damageValueCurrentLabel, "DamageValueCurrent", m_statsContainer.transform);
		Utils.BindComponent<UILabel>(ref m_damageValueDeltaLabel, "DamageValueDelta", m_statsContainer.transform);
            Utils.BindComponent<UISprite>(ref m_damageIntroFrame, "DamageIntroFrame", transform);
			Utils.BindComponent<UISprite>(ref m_damageIntroIcon, "DamageIntroIcon", transform);
		Utils.BindComponent<UILabel>(ref m_speedValueCurrentLabel, "SpeedValueCurrent", m_statsContainer.transform);
		Utils.BindComponent<UILabel>(ref m_speedValueDeltaLabel, "SpeedValueDelta", m_statsContainer.transform);
		Utils.BindComponent<UILabel>(ref m_criticalValueCurrentLabel, "CriticalValueCurrent", m_statsContainer.transform);
		Utils.BindComponent<UILabel>(ref m_criticalValueDeltaLabel, "CriticalValueDelta", m_statsContainer.transform);
		Utils.BindGameObject(ref m_criticalValueMaxContainer, "CriticalValueMaxContainer", m_statsContainer.transform);
		// The max-value label is searched inside CriticalValueMaxContainer, which must already be
		// bound, in the same way as the critical animation parts below it.
		Utils.BindComponent<UILabel>(ref m_criticalValueMaxValueLabel, "CriticalValueMaxValue", m_criticalValueMaxContainer.transform);
		Utils.BindGameObject(ref m_criticalAnimationContainer, "CriticalAnimationContainer", transform);
		Utils.BindComponent<UISprite>(ref m_criticalAnimationGlow, "CriticalAnimationGlow", m_criticalAnimationContainer.transform);
		Utils.BindComponent<UILabel>(ref m_ctricialAnimationLabel, "CriticalAnimationLabel", m_criticalAnimationContainer.transform);
		Utils.BindComponent<UIButton>(ref m_upgradeButton, "UpgradeButton", transform);
        // The price label and the paid and free containers live under the upgrade button.
        // RefreshStats shows exactly one of the two containers, based on the "paid-upgrades" gate.
        Utils.BindComponent<UILabel>(ref m_upgradePriceLabel, "PriceLabel", m_upgradeButton.transform);
        Utils.BindGameObject(ref m_upgradePriceContainer, "PriceContainer", m_upgradeButton.transform);
        Utils.BindGameObject(ref m_upgradeFreeContainer, "FreeContainer", m_upgradeButton.transform);
		Utils.BindGameObject(ref m_rosterContainer, "RosterContainer", transform);
        
        Utils.BindComponent<UIGrid>(ref m_rosterGrid, "RosterPageGrid", transform);
		// UICenterOnChild on the grid tells which page is centered. REMOVING_SELECTED animates
		// that page, and the page indicator centers on a page when clicked.
		m_rosterCenterOnChild = m_rosterGrid.GetComponent<UICenterOnChild>();
		
		// Initial page count comes from roster slots minus team count; RefreshRoster later
		// recomputes it and adds pages if more are needed. Every page shares
		// OnRosterElementClicked as its portrait click callback.
		int rosterPages = UpgradeScreenRosterPage.RequiredPages(Profile.Instance.roster.slots.Count - Profile.Instance.teams.Count);
		m_rosterPages = new List<UpgradeScreenRosterPage>(rosterPages); 
		for(int p = 0; p < rosterPages; ++p) {
			m_rosterPages.Add(UpgradeScreenRosterPage.Create(p, new MenuRosterPetPortrait.ClickCallback(OnRosterElementClicked), m_rosterGrid.transform));	
		}
				
		m_rosterPageIndicator = GetComponentInChildren<RosterPageIndicator>();
		// The indicator is given the same centering component, so swiping the grid and clicking
		// the indicator stay in sync, with OnRosterPageIndicatorClicked handling clicks.
		m_rosterPageIndicator.Init(m_rosterCenterOnChild, new RosterPageIndicator.ClickCallback(OnRosterPageIndicatorClicked));
		Utils.BindGameObject(ref m_resultContainer, "ResultContainer", transform);
		// The same ResultContainer object provides both the GameObject toggled on and off and the
		// UIPanel whose alpha LEVEL_UP_RESULT_FADING_OUT fades.
		Utils.BindComponent<UIPanel>(ref m_resultPanel, "ResultContainer", transform);
		Utils.BindGameObject(ref m_resultLevelUpContainer, "ResultLevelUpContainer", m_resultContainer.transform);
		// Passing true includes inactive children, so tweeners and labels are gathered even while
		// the result containers are hidden. LEVEL_UP_UPDATING_LEVEL_STATS relies on this when it
		// resets them.
		m_resultLevelUpTweeners = m_resultLevelUpContainer.GetComponentsInChildren<UITweener>(true);
        m_resultLevelUpLabels = m_resultLevelUpContainer.GetComponentsInChildren<UILabel>(true);

		Utils.BindGameObject(ref m_resultLevelCaptionContainer, "ResultLevelCaptionContainer", m_resultContainer.transform);
        m_resultLevelCaptionTweeners = m_resultLevelCaptionContainer.GetComponentsInChildren<UITweener>(true);

		Utils.BindGameObject(ref m_resultHealthContainer, "ResultHealthContainer", m_resultContainer.transform);
		m_resultHealthTweeners = m_resultHealthContainer.GetComponentsInChildren<UITweener>(true);
		Utils.BindGameObject(ref m_resultDamageContainer, "ResultDamageContainer", m_resultContainer.transform);
		m_resultDamageTweeners = m_resultDamageContainer.GetComponentsInChildren<UITweener>(true);
		Utils.BindGameObject(ref m_resultSpeedContainer, "ResultSpeedContainer", m_resultContainer.transform);
		m_resultSpeedTweeners = m_resultSpeedContainer.GetComponentsInChildren<UITweener>(true);
		Utils.BindGameObject(ref m_resultCriticalContainer, "ResultCriticalContainer", m_resultContainer.transform);
		m_resultCriticalTweeners = m_resultCriticalContainer.GetComponentsInChildren<UITweener>(true);

		// Each result label is searched inside its own row container. Those containers are
		// switched on one at a time during the level-up result states.
		Utils.BindComponent<UILabel>(ref m_resultLevelCaptionLabel, "ResultLevelCaptionLabel", m_resultLevelCaptionContainer.transform);
		Utils.BindComponent<UILabel>(ref m_resultHPValueNewLabel, "ResultHPValueNew", m_resultHealthContainer.transform);
		Utils.BindComponent<UILabel>(ref m_resultHPValueDeltaLabel, "ResultHPValueDelta", m_resultHealthContainer.transform);
		Utils.BindComponent<UILabel>(ref m_resultDamageValueNewLabel, "ResultDamageValueNew", m_resultDamageContainer.transform);
		Utils.BindComponent<UILabel>(ref m_resultDamageValueDeltaLabel, "ResultDamageValueDelta", m_resultDamageContainer.transform);
		Utils.BindComponent<UILabel>(ref m_resultSpeedValueNewLabel, "ResultSpeedValueNew", m_resultSpeedContainer.transform);
		Utils.BindComponent<UILabel>(ref m_resultSpeedValueDeltaLabel, "ResultSpeedValueDelta", m_resultSpeedContainer.transform);
		Utils.BindComponent<UILabel>(ref m_resultCriticalValueNewLabel, "ResultCriticalValueNew", m_resultCriticalContainer.transform);
		Utils.BindComponent<UILabel>(ref m_resultCriticalValueDeltaLabel, "ResultCriticalValueDelta", m_resultCriticalContainer.transform);
	}

	/// <summary>
	/// Periodic update.
	/// </summary>
	public void Update() {
		// Nothing runs until the base screen marks it initialized. Escape goes back only in IDLE,
		// and only if input is enabled and the tutorial allows the top bar back button; in any
		// other state the key is ignored and the running animation continues.
		if(!m_initialized) {
			return;
		}

        if (Input.GetKeyDown(KeyCode.Escape) && IsInputEnabled() && TutorialManager.Instance.IsButtonAllowed("TopBarBackButton")) {
			if( m_state == State.IDLE ) {
				m_menuManager.Back();
				return;
			}
		}

		m_timer += Time.unscaledDeltaTime;		

		// One case per State; each case eases its widgets from m_timer and calls SetState once the
		// duration is reached. States with no case here just wait for outside events.
		switch(m_state) {
			//------------------------------------------------------------------//
			case State.PLATFORM_RISING:
			//------------------------------------------------------------------//
				m_titleLabel.alpha = Easing.Apply(0, 1, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_QUADRATIC, 1f);
                SingleCreatureRoom.Instance.spotlight = Easing.Apply(0, 1, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_QUADRATIC, 1f);
				// The time past the duration on the crossing frame is dropped, because SetState
				// sets m_timer back to 0. Each state therefore lasts at least its table value, and
				// a whole sequence can run slightly longer than the sum of its entries.
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.FRAME_ENTERING);
				}
				break;

			//------------------------------------------------------------------//
			case State.FRAME_ENTERING:
			//------------------------------------------------------------------//
				m_frameContainer.transform.localPosition = Easing.Apply(FRAME_START_POSITION, FRAME_END_POSITION, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC, 1f);
				if(m_timer >= STATE_DURATION[(int)m_state]) {
                    SetState(State.IDLE);
				}
				break;

			//------------------------------------------------------------------//
			case State.IDLE:
			//------------------------------------------------------------------//
				if(m_currentLevel != m_finalLevel) {
					// Only when the selection changes the level, each stat's delta label pulses on
					// a 4-second loop offset by one second. The current-value label takes the
					// complementary alpha, so the two cross-fade: a delta alpha of 0.3 gives the
					// current value 0.7.
					m_hpValueDeltaLabel.alpha = Pulse.Apply(0f, 1f, m_timer + 1f, DELTA_FADE_CYCLE_DURATION, PulseType.SINE_CLIPPED, PulseMode.LOOP, 0.5f);
					m_hpValueCurrentLabel.alpha = 1f - m_hpValueDeltaLabel.alpha;
					m_damageValueDeltaLabel.alpha = Pulse.Apply(0f, 1f, m_timer + 1f, DELTA_FADE_CYCLE_DURATION, PulseType.SINE_CLIPPED, PulseMode.LOOP, 0.5f);
					m_damageValueCurrentLabel.alpha = 1f - m_damageValueDeltaLabel.alpha;
					m_speedValueDeltaLabel.alpha = Pulse.Apply(0f, 1f, m_timer + 1f, DELTA_FADE_CYCLE_DURATION, PulseType.SINE_CLIPPED, PulseMode.LOOP, 0.5f);
					m_speedValueCurrentLabel.alpha = 1f - m_speedValueDeltaLabel.alpha;
				}

				// The critical pair pulses on its own test, so a selection that raises critical
				// chance without a level up still shows the "+%" delta.
				if (!Mathf.Approximately(m_slot.criticalHitChance, m_finalCriticalHitChance)) {
					m_criticalValueDeltaLabel.alpha = Pulse.Apply(0f, 1f, m_timer + 1f, DELTA_FADE_CYCLE_DURATION, PulseType.SINE_CLIPPED, PulseMode.LOOP, 0.5f);
					m_criticalValueCurrentLabel.alpha = 1f - m_criticalValueDeltaLabel.alpha;
                }
				break;

			//------------------------------------------------------------------//
			case State.REMOVING_SELECTED:
			//------------------------------------------------------------------//
				bool noMoreMovement = false;
                // The flag ends up true while any page still reports animating. The state moves to
                // the XP bar only on a frame where no page does.
                for (int p = 0; p < m_rosterPages.Count; ++p)
                {
                    noMoreMovement |= m_rosterPages[p].animating;
                }
                if (!noMoreMovement) SetState(State.FILLING_XP_BAR);
                break;

            //------------------------------------------------------------------//
            case State.FILLING_XP_BAR:
			//------------------------------------------------------------------//
				float fill = m_currentLevel == m_finalLevel ? Mathf.Clamp01((float)m_currentXP / (float)m_petProperties.levels[m_currentLevel].xp) : 0f;
				float end = m_statsXPBarFillFinal.fillAmount;
				m_statsXPBarFillCurrent.fillAmount = Easing.Apply(fill, end, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_OUT_QUADRATIC, 1f);
				m_statsXPBarFillCurrent.gameObject.SetActive(true);
				if(m_timer >= STATE_DURATION[(int)m_state]) {			
					Fabric.EventManager.Instance.PostEvent(XP_FILL_SOUND_EVENT_ID, Fabric.EventAction.StopSound, gameObject);
					// No level change: go to the critical-chance animation if the chance rose,
					// otherwise call Refresh, whose Calculate now reads the upgraded slot so
					// current and final match, and return to IDLE. A level change always goes
					// through the level-up sequence.
					if(m_currentLevel == m_finalLevel) {
						if (m_finalCriticalHitChance > m_initialCriticalHitChance) {
							SetState(State.CRITICAL_ANIMATION_PRE_DELAY);
						}
						else {
							Refresh();
							SetState(State.IDLE);
						}
					} else {
						SetState(State.LEVEL_UP_UPDATING_LEVEL_STATS);
					}
				}
                break;

            //------------------------------------------------------------------//
            case State.CRITICAL_ANIMATION_PRE_DELAY:
			//------------------------------------------------------------------//
				if (m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.CRITICAL_ANIMATION_GLOW_APPEARING);
				}
				break;

			//------------------------------------------------------------------//
			case State.CRITICAL_ANIMATION_GLOW_APPEARING:
			//------------------------------------------------------------------//
				m_criticalAnimationGlow.alpha = Easing.Apply(0, 1, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_CUBIC, 1f);
				if (m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.CRITICAL_ANIMATION_GLOW_APPEARING_DELAY);
				}
				break;

			//------------------------------------------------------------------//
			case State.CRITICAL_ANIMATION_GLOW_APPEARING_DELAY:
			//------------------------------------------------------------------//
				if (m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.CRITICAL_ANIMATION_VALUE_APPEARING);
				}
				break;

			//------------------------------------------------------------------//
			case State.CRITICAL_ANIMATION_VALUE_APPEARING:
			//------------------------------------------------------------------//
				m_ctricialAnimationLabel.alpha = Easing.Apply(0, 1, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_CUBIC, 1f);
				if (m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.CRITICAL_ANIMATION_VALUE_APPEARING_DELAY);
				}
				break;

			//------------------------------------------------------------------//
			case State.CRITICAL_ANIMATION_VALUE_APPEARING_DELAY:
			//------------------------------------------------------------------//
				if (m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.CRITICAL_ANIMATION_DISAPPEARING);
				}
				break;

			//------------------------------------------------------------------//
			case State.CRITICAL_ANIMATION_DISAPPEARING:
			//------------------------------------------------------------------//
				m_criticalAnimationGlow.alpha = Easing.Apply(1, 0, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_CUBIC, 1f);
				m_ctricialAnimationLabel.alpha = Easing.Apply(1, 0, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_CUBIC, 1f);
				if (m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.CRITICAL_ANIMATION_DISAPPEARING_DELAY);
				}
				break;

			//------------------------------------------------------------------//
			case State.CRITICAL_ANIMATION_DISAPPEARING_DELAY:
			//------------------------------------------------------------------//
				if (m_timer >= STATE_DURATION[(int)m_state]) {
					Refresh();
					SetState(State.IDLE);
				}
				break;

			//------------------------------------------------------------------//
            case State.LEVEL_UP_UPDATING_LEVEL_STATS:
			//------------------------------------------------------------------//
				// level up icon
				m_statsLevelUpIcon.alpha = Easing.Apply(1, 0, m_timer, STATE_DURATION[(int)m_state], EasingType.LINEAR, 1f);
    
                // current level label
                Color32 highlight = (Color32)Easing.Apply(STATS_LEVEL_LABEL_HIGHLIGHT_COLOR, STATS_LEVEL_LABEL_NORMAL_COLOR, m_timer, STATE_DURATION[(int)m_state], EasingType.LINEAR, 1f);
				// The level number's color eases from highlight to normal over 0.25 s while the
				// caption stays normal-colored. The level is shown one-based from m_finalLevel, so
				// index 4 reads 5.
				m_statsLevelLabelCurrent.text = string.Format(STATS_LEVEL_LABEL_FORMAT_CURRENT, Utils.ColorToHex(STATS_LEVEL_LABEL_NORMAL_COLOR), StringManager.Instance.GetString("UPGRADE_LEVEL_CAPTION"), Utils.ColorToHex(highlight), m_finalLevel + 1, Utils.ColorToHex(STATS_LEVEL_LABEL_NORMAL_COLOR));
				m_statsLevelLabelTotal.text = m_petProperties.levels.Length.ToString();

				// proceed if not at the end
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.LEVEL_UP_FRAME_EXITING);
				}
                break;

			//------------------------------------------------------------------//
			case State.LEVEL_UP_FRAME_EXITING:
			//------------------------------------------------------------------//
				m_frameContainer.transform.localPosition = Easing.Apply(FRAME_END_POSITION, FRAME_START_POSITION, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_CUBIC, 1f);
				m_titleLabel.alpha = Easing.Apply(1, 0, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_CUBIC, 1f);
                SingleCreatureRoom.Instance.spotlight = Easing.Apply(1, 0, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_CUBIC, 1f);
				SingleCreatureRoom.Instance.brightness = Easing.Apply(ROOM_BRIGHTNESS_MAX, ROOM_BRIGHTNESS_MIN, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_QUADRATIC, 1f);
				TopBar.Instance.height = Easing.Apply(0f, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_CUBIC, 1f);
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.LEVEL_UP_PET_ANIMATION);
				}
				break;

			//------------------------------------------------------------------//
			case State.LEVEL_UP_PET_ANIMATION:
			//------------------------------------------------------------------//
				// we reserve this state for scripted pet animations although for the time being we're just waiting and switching to a different state.
				if(m_timer >= STATE_DURATION[(int)m_state]) {
				    SetState(State.LEVEL_UP_PET_ANIMATION_DELAY);
				}
				break;

			//------------------------------------------------------------------//
			case State.LEVEL_UP_PET_ANIMATION_DELAY:
			//------------------------------------------------------------------//
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.LEVEL_UP_RESULT_TITLE);
				}
				break;

			//------------------------------------------------------------------//
			case State.LEVEL_UP_RESULT_TITLE:
			//------------------------------------------------------------------//
                if (m_timer >= STATE_DURATION[(int)m_state])
                {
					SetState (State.LEVEL_UP_RESULT_TITLE_DELAY);
                }
                break;

			//------------------------------------------------------------------//
            case State.LEVEL_UP_RESULT_TITLE_DELAY:
			//------------------------------------------------------------------//
                if (m_timer >= STATE_DURATION[(int)m_state])
                {
					SetState (State.LEVEL_UP_RESULT_LEVEL_CAPTION);
                }
                break;

            //------------------------------------------------------------------//
            case State.LEVEL_UP_RESULT_LEVEL_CAPTION:
			//------------------------------------------------------------------//
                if( m_timer >= STATE_DURATION[(int)m_state] ) {
					SetState (State.LEVEL_UP_RESULT_LEVEL_CAPTION_DELAY);
				}
                break;

			//------------------------------------------------------------------//
			case State.LEVEL_UP_RESULT_LEVEL_CAPTION_DELAY:
			//------------------------------------------------------------------//
                if( m_timer >= STATE_DURATION[(int)m_state] ) {
					SetState (State.LEVEL_UP_RESULT_STAT_HEALTH);
                }
                break;
            
            //------------------------------------------------------------------//
            case State.LEVEL_UP_RESULT_STAT_HEALTH:
			//------------------------------------------------------------------//
                if( m_timer >= STATE_DURATION[(int)m_state] ) {
					SetState (State.LEVEL_UP_RESULT_STAT_HEALTH_DELAY);
                }
                break;

			//------------------------------------------------------------------//
			case State.LEVEL_UP_RESULT_STAT_HEALTH_DELAY:
			//------------------------------------------------------------------//
                if( m_timer >= STATE_DURATION[(int)m_state] ) {
					SetState (State.LEVEL_UP_RESULT_STAT_DAMAGE);
                }
                break;

            //------------------------------------------------------------------//
            case State.LEVEL_UP_RESULT_STAT_DAMAGE:
			//------------------------------------------------------------------//
                if( m_timer >= STATE_DURATION[(int)m_state] ) {
					SetState (State.LEVEL_UP_RESULT_STAT_DAMAGE_DELAY);
                }
                break;

			//------------------------------------------------------------------//
			case State.LEVEL_UP_RESULT_STAT_DAMAGE_DELAY:
			//------------------------------------------------------------------//
                if( m_timer >= STATE_DURATION[(int)m_state] ) {
                    SetState (State.LEVEL_UP_RESULT_STAT_SPEED);
                    }
                break;

            //------------------------------------------------------------------//
            case State.LEVEL_UP_RESULT_STAT_SPEED:
			//------------------------------------------------------------------//
                if( m_timer >= STATE_DURATION[(int)m_state] ) {
					// The critical result row is shown only when the chance rose. Otherwise the
					// flow jumps straight to the 2-second critical delay, skipping SPEED_DELAY and
					// CRITICAL. From the start of LEVEL_UP_UPDATING_LEVEL_STATS to back in IDLE,
					// the table gives 8.25 s with the row and 7.75 s without it.
					if (m_finalCriticalHitChance > m_initialCriticalHitChance) {
						SetState(State.LEVEL_UP_RESULT_STAT_SPEED_DELAY);
					}
					else {
						SetState(State.LEVEL_UP_RESULT_STAT_CRITICAL_DELAY);
					}
                }
                break;

			//------------------------------------------------------------------//
			case State.LEVEL_UP_RESULT_STAT_SPEED_DELAY:
			//------------------------------------------------------------------//
				if (m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.LEVEL_UP_RESULT_STAT_CRITICAL);
				}
				break;

			//------------------------------------------------------------------//
			case State.LEVEL_UP_RESULT_STAT_CRITICAL:
			//------------------------------------------------------------------//
				if (m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.LEVEL_UP_RESULT_STAT_CRITICAL_DELAY);
				}
				break;

			//------------------------------------------------------------------//
			case State.LEVEL_UP_RESULT_STAT_CRITICAL_DELAY:
			//------------------------------------------------------------------//
                if( m_timer >= STATE_DURATION[(int)m_state] ) {
                    SetState (State.LEVEL_UP_RESULT_FADING_OUT);
                }
                break;

			//------------------------------------------------------------------//
			case State.LEVEL_UP_RESULT_FADING_OUT:
			//------------------------------------------------------------------//
                m_resultPanel.alpha = Easing.Apply(1, 0, m_timer, STATE_DURATION[(int)m_state], EasingType.LINEAR, 1f);
				if(m_timer >= STATE_DURATION[(int)m_state]) {
                    // After the results fade, a pet at max level continues into LEVEL_MAX_EXITING,
                    // which ends in DONE and leaves the screen; otherwise the frame slides back in.
                    if (m_finalLevel >= m_petProperties.levels.Length - 1) {
                        SetState(State.LEVEL_MAX_EXITING);
                    } else {
                        SetState(State.LEVEL_UP_FRAME_ENTERING);
                    }
                }
                break;

			//------------------------------------------------------------------//
			case State.LEVEL_UP_FRAME_ENTERING:
			//------------------------------------------------------------------//
                m_frameContainer.transform.localPosition = Easing.Apply(FRAME_START_POSITION, FRAME_END_POSITION, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC, 1f);
                m_titleLabel.alpha = Easing.Apply(0f, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_QUADRATIC, 1f);
                SingleCreatureRoom.Instance.spotlight = Easing.Apply(0f, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_QUADRATIC, 1f);
                SingleCreatureRoom.Instance.brightness = Easing.Apply(ROOM_BRIGHTNESS_MIN, ROOM_BRIGHTNESS_MAX, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_QUADRATIC, 1f);
				TopBar.Instance.height = Easing.Apply(1f, 0f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC, 1f);
               	if (m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.IDLE);
				}
				break;

			//------------------------------------------------------------------//
			case State.FRAME_EXITING:
			//------------------------------------------------------------------//
				m_frameContainer.transform.localPosition = Easing.Apply(FRAME_END_POSITION, FRAME_START_POSITION, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_CUBIC, 1f);
				if(m_timer >= STATE_DURATION[(int)m_state]) {
                    SetState(State.TITLE_FADING);
				}
				break;

			//------------------------------------------------------------------//
			case State.TITLE_FADING:
			//------------------------------------------------------------------//
				m_titleLabel.alpha = Easing.Apply(1, 0, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_QUADRATIC, 1f);
                SingleCreatureRoom.Instance.spotlight = Easing.Apply(1, 0, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_QUADRATIC, 1f);
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.DONE);
				}
				break;

			//------------------------------------------------------------------//
			case State.LEVEL_MAX_EXITING:
			//------------------------------------------------------------------//
                SingleCreatureRoom.Instance.brightness = Easing.Apply(ROOM_BRIGHTNESS_MIN, ROOM_BRIGHTNESS_MAX, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_QUADRATIC, 1f);
                // The max-level exit keeps the frame off-screen and only restores room brightness
                // and the top bar before DONE leaves the screen.
                TopBar.Instance.height = Easing.Apply(1f, 0f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC, 1f);
               	if (m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.DONE);
				}
                break;
 
            default:
   				break;
		}
	}

	//------------------------------------------------------------------//
	// PROPERTIES														//
	//------------------------------------------------------------------//
	public string petID {
		// Empty string until OnShow has loaded properties for a slot.
		get { return m_petProperties != null ? m_petProperties.id : string.Empty; }
	}

	public int totalCost {
		get { return m_totalCost; }
	}

	//------------------------------------------------------------------//
	// PUBLIC METHODS													//
	//------------------------------------------------------------------//

	/// <summary>
	/// Called after the screen has been displayed.
	/// </summary>
	/// <param name="_params">Input parameters.</param>
	protected override void OnShow(string[] _params) {
		// Make sure that the top bar is always visible
        TopBar.Instance.Show(TopBar.Mode.BACK);
		// Top bar input stays off through the opening animation and is switched on again when IDLE
		// is entered.
		TopBar.Instance.allowInput = false;

		// See what creature we're upgrading
		try {
			// The first parameter is the slot id, parsed with the invariant culture so digit
			// parsing does not depend on the device locale. Refresh runs only if parsing and both
			// lookups succeed.
			int slotID = int.Parse(_params[0], CultureInfo.InvariantCulture);
			m_slot = Profile.Instance.roster.GetSlot(slotID);
			m_petProperties = PetManager.Instance.GetProperties(m_slot.petID);
			Refresh();
		} catch {
			// Nothing!
		}

		AnalyticsManager.Instance.Report("upgrade-screen-shown", "petID", m_slot.petID);

		// setting first state
		SetState(State.PLATFORM_RISING);
    }

	/// <summary>
	/// Called right after the screen has been hidden.
	/// </summary>
	protected override void OnHide() {
		// clear the roster
		for (int p = 0; p < m_rosterPages.Count; ++p)
		{
			// Each page is cleared and the slot reference is dropped, so the next OnShow has to be
			// given a slot id again.
			UpgradeScreenRosterPage page = m_rosterPages[p];
			page.Clear();
		}

		m_slot = null;
	}

	//------------------------------------------------------------------//
	// EVENT CALLBACKS													//
	//------------------------------------------------------------------//

	/// <summary>
	/// This event is tiggered whenever the user clicks on one of the buttons in the scene.
	/// </summary>
	/// <param name="name">The name of the button being clicked.</param>
	protected override void OnButtonClicked(string name)
	{
		// Buttons work only in IDLE, which keeps a second upgrade from starting while the previous
		// one is still animating, and only when the tutorial allows the named button.
		if (m_state != State.IDLE || !TutorialManager.Instance.IsButtonAllowed(name)) 
		{
			return;
		}

		switch (name) 
		{
			case "UpgradeButton":
				// Checks run in order: roster size, rare-pet warning, then gold. With 6 populated
				// slots and 3 selected, 6 - 3 = 3 is below 4, so the blocking popup is shown and
				// nothing is consumed.
				if ((Profile.Instance.roster.GetTotalPopulatedSlots() - m_selectedCount) < 4) 
				{
					PopupManager.Instance.Show("CantUpgradePopup", OnCantUpgradePopupClosed);
				} 
				else if ((int)m_maxSelectedRarity >= (int)Pet.Rarity.RARE && ProgressGateManager.Instance.IsOpen("rarity-warning-popup"))
				{
					// Shown when the rarest selected pet is RARE or above and the warning gate is
					// open. Its close handler repeats the gold check, so confirming can still end
					// in the no-gold popup.
					PopupManager.Instance.Show("RarePetSelectedWarningPopup", OnRarePetSelectedWarningPopupClosed, StringManager.Instance.GetString("POPUP_RARE_PET_SELECTED_WARNING_UPGRADE_TEXT"));
				}
				else if (Profile.Instance.player.gold < m_totalCost) 
				{
					AnalyticsManager.Instance.Report("upgrade-failed-insufficient-gold", new Dictionary<string, string> 
					{
						{"petID", m_slot.petID },
						{"goldCost", m_totalCost.ToString() }
					});
					// The popup receives the shortfall as text: a cost of 240 with 100 gold passes
					// "140".
					PopupManager.Instance.Show("NoGoldPopup", OnNoGoldPopupClosed, (m_totalCost - Profile.Instance.player.gold).ToString());
				} 
				else 
				{
					SetState(State.REMOVING_SELECTED);
				}
				break;

			case "SortButton":
				PopupManager.Instance.Show("SortRosterPopup", OnSortRosterPopupClosed);
				break;

			default:
				break;
		}
	}

	/// <summary>
    /// Refreshes widgets with current values.
    /// </summary>
    private void Refresh() {
        // refresh the roster
        RefreshRoster();

		// pet animation (if any)
		RefreshPetAnimation();
                
		// refresh the stats
		RefreshStats();
	}

	/// <summary>
	/// Refreshes roster's state and widgets.
	/// </summary>
	private void RefreshRoster() {
		// first the correct number of pages (normal case)
        int numPages = UpgradeScreenRosterPage.RequiredPages(Profile.Instance.roster.slots.Count - Profile.Instance.teams.Count - (Profile.Instance.teams.IsInTeam(m_slot.id) ? 0 : 1));

        // The page count excludes team members and, when the upgraded pet is not in a team, that
        // pet itself. Missing pages are appended with the next index.
        while (m_rosterPages.Count < numPages)
        {
			m_rosterPages.Add(UpgradeScreenRosterPage.Create(m_rosterPages.Count, new MenuRosterPetPortrait.ClickCallback(OnRosterElementClicked), m_rosterGrid.transform));	
        }

        int shownPages = 0;
        for (int p = 0; p < m_rosterPages.Count; ++p)
        {
            // Each page is refreshed against the upgraded slot's id and decides for itself whether
            // it stays active. Only active pages are counted for the indicator.
            m_rosterPages[p].Refresh(m_slot.id);
            shownPages += m_rosterPages[p].gameObject.activeSelf ? 1 : 0;
        }
        m_rosterGrid.repositionNow = true;
        m_rosterPageIndicator.pageCount = shownPages;
		// The empty caption appears when no page is active, meaning there is nothing to select.
		m_emptyCaption.gameObject.SetActive(shownPages <= 0);
	}

	/// <summary>
	/// Refreshes pet animation's state and widgets.
	/// </summary>
	private void RefreshPetAnimation() {
		// Nothing to do!
	}

	/// <summary>
	/// Refreshes upgrade stats' state and widgets.
	/// </summary>
	private void RefreshStats() {
		// Calculate some properties
		Calculate();

		// While the intro bonus is active, hit points and damage shown here are scaled by their
		// config factors; otherwise both factors are 1. Speed and critical chance are never
		// scaled.
		float hitPointsFactor = m_slot.IsIntroBonusActive() ? Config.Instance.GetValue<float>("PetIntroBonusHitPointsFactor", 0f) : 1f;
		float damageFactor = m_slot.IsIntroBonusActive() ? Config.Instance.GetValue<float>("PetIntroBonusDamageFactor", 0f) : 1f;

        // Bar
        m_statsXPBarFillFinal.fillAmount = Mathf.Clamp01((float)m_finalXP / (float)m_petProperties.levels[m_finalLevel].xp);
        // Final fill is final XP over the final level's XP need, and current fill is current XP
        // over the current level's need. Both are clamped to 0..1.
        m_statsXPBarFillCurrent.fillAmount = Mathf.Clamp01((float)m_currentXP / (float)m_petProperties.levels[m_currentLevel].xp);

		// With no level change the current-fill sprite stays visible under the final fill. On a
		// level up it is hidden and the level-up icon is shown at full alpha instead.
		if (m_currentLevel == m_finalLevel) {
			// No level up scenario
			m_statsLevelUpIcon.gameObject.SetActive(false);

			m_statsXPBarFillCurrent.gameObject.SetActive(true);

	        // Level label
	        m_statsLevelLabelCurrent.text = string.Format(STATS_LEVEL_LABEL_FORMAT_CURRENT, Utils.ColorToHex(STATS_LEVEL_LABEL_NORMAL_COLOR), StringManager.Instance.GetString("UPGRADE_LEVEL_CAPTION"), Utils.ColorToHex(STATS_LEVEL_LABEL_NORMAL_COLOR), m_finalLevel + 1, Utils.ColorToHex(STATS_LEVEL_LABEL_NORMAL_COLOR), m_petProperties.levels.Length);

			m_statsLevelLabelTotal.text = m_petProperties.levels.Length.ToString();
		} else {
			// Level-up scenario
			m_statsLevelUpIcon.alpha = 1;
			m_statsLevelUpIcon.gameObject.SetActive(true);
			m_statsXPBarFillCurrent.gameObject.SetActive(false);

			// Level label
            m_statsLevelLabelCurrent.text = string.Format(STATS_LEVEL_LABEL_FORMAT_CURRENT, Utils.ColorToHex(STATS_LEVEL_LABEL_NORMAL_COLOR), StringManager.Instance.GetString("UPGRADE_LEVEL_CAPTION"), Utils.ColorToHex(STATS_LEVEL_LABEL_HIGHLIGHT_COLOR), m_finalLevel + 1, Utils.ColorToHex(STATS_LEVEL_LABEL_NORMAL_COLOR), m_petProperties.levels.Length);
			m_statsLevelLabelTotal.text = m_petProperties.levels.Length.ToString();

			// Result labels
			m_resultLevelCaptionLabel.text = string.Format("{0} {1}/{2}", StringManager.Instance.GetString("UPGRADE_LEVEL_CAPTION"), m_finalLevel + 1, m_petProperties.levels.Length);
            // The result labels are filled only on a level up, since only the level-up sequence
            // shows them. Deltas are final-level minus current-level stats, scaled by the same
            // intro factors.
            m_resultHPValueNewLabel.text = string.Format("{0:n0}", m_petProperties.levels[m_finalLevel].hitPoints * hitPointsFactor);
			m_resultHPValueDeltaLabel.text = string.Format("+{0:n0}", (m_petProperties.levels[m_finalLevel].hitPoints - m_petProperties.levels[m_currentLevel].hitPoints) * hitPointsFactor);
			m_resultDamageValueNewLabel.text = string.Format("{0:n0}", m_petProperties.levels[m_finalLevel].damage * damageFactor);
			m_resultDamageValueDeltaLabel.text = string.Format("+{0:n0}", (m_petProperties.levels[m_finalLevel].damage - m_petProperties.levels[m_currentLevel].damage) * damageFactor);
			m_resultSpeedValueNewLabel.text = string.Format("{0:n0}", m_petProperties.levels[m_finalLevel].speed);
			m_resultSpeedValueDeltaLabel.text = string.Format("+{0:n0}", m_petProperties.levels[m_finalLevel].speed - m_petProperties.levels[m_currentLevel].speed);
			// "0.#%" multiplies by 100 and keeps at most one decimal: 0.125 gives "12.5%" and 0.1
			// gives "10%".
			m_resultCriticalValueNewLabel.text = string.Format("{0:0.#%}", m_finalCriticalHitChance);
			m_resultCriticalValueDeltaLabel.text = string.Format("+{0:0.#%}", m_finalCriticalHitChance - m_slot.criticalHitChance);
		}

		// XP label
		if (m_finalLevel < m_petProperties.levels.Length - 1) {
			// "n0" adds group separators and no decimals, following the current culture. A pet
			// below its last level shows final XP over that level's need.
			m_statsXPLabel.text = string.Format("{0:n0}/{1:n0}", m_finalXP, m_petProperties.levels[m_finalLevel].xp);
			m_statsXPLabel.gameObject.SetActive(true);
		} else {
			m_statsXPLabel.gameObject.SetActive(false);
			// At the last level the XP text is hidden and the final bar forced full, because
			// Calculate stops adding XP once the last level index is reached.
			m_statsXPBarFillFinal.fillAmount = 1f;
        }

		// The idle stat rows show current-level values, with the "+delta" labels holding final
		// minus current that the IDLE pulse cross-fades with them.
		m_hpValueCurrentLabel.text = string.Format("{0:n0}", m_petProperties.levels[m_currentLevel].hitPoints * hitPointsFactor);
		m_hpValueDeltaLabel.text = string.Format("+{0:n0}", (m_petProperties.levels[m_finalLevel].hitPoints - m_petProperties.levels[m_currentLevel].hitPoints) * hitPointsFactor);
		m_damageValueCurrentLabel.text = string.Format("{0:n0}", m_petProperties.levels[m_currentLevel].damage * damageFactor);
		m_damageValueDeltaLabel.text = string.Format("+{0:n0}", (m_petProperties.levels[m_finalLevel].damage - m_petProperties.levels[m_currentLevel].damage) * damageFactor);
		m_speedValueCurrentLabel.text = string.Format("{0:n0}", m_petProperties.levels[m_currentLevel].speed);
		m_speedValueDeltaLabel.text = string.Format("+{0:n0}", m_petProperties.levels[m_finalLevel].speed - m_petProperties.levels[m_currentLevel].speed);
		
		m_criticalValueCurrentLabel.text = string.Format("{0:0.#%}", m_slot.criticalHitChance);
		m_criticalValueDeltaLabel.text = string.Format("+{0:0.#%}", m_finalCriticalHitChance - m_slot.criticalHitChance);

		// When the slot's critical chance already meets the pet's maximum, the max container
		// replaces the current-value label.
		m_criticalValueMaxValueLabel.text = string.Format("({0:0.#%})", m_petProperties.maxCriticalHitChance);
		if (m_slot.criticalHitChance >= m_petProperties.maxCriticalHitChance)
        {
            m_criticalValueMaxContainer.SetActive(true);
            m_criticalValueCurrentLabel.gameObject.SetActive(false);
        }
        else
        {
            m_criticalValueMaxContainer.SetActive(false);
            m_criticalValueCurrentLabel.gameObject.SetActive(true);
        }

		// Make sure the label is visible and pulsing
		m_hpValueCurrentLabel.alpha = 1f;
		// Alphas start with each current value fully visible and each delta hidden, so the IDLE
		// pulse always starts from the same look.
		m_hpValueDeltaLabel.alpha = 0f;
		m_damageValueCurrentLabel.alpha = 1f;
		m_damageValueDeltaLabel.alpha = 0f;
		m_speedValueCurrentLabel.alpha = 1f;
		m_speedValueDeltaLabel.alpha = 0f;
		m_criticalValueCurrentLabel.alpha = 1f;
		m_criticalValueDeltaLabel.alpha = 0f;

		// Enable button only if there are pets selected - otherwise everything would be disabled
		m_upgradeButton.isEnabled = m_selectedXP > 0;
        // The price and free containers are exclusive; Calculate also sets the cost to 0 when the
        // "paid-upgrades" gate is closed.
        m_upgradePriceLabel.text = string.Format("{0:n0}", m_totalCost);
        m_upgradePriceContainer.SetActive(ProgressGateManager.Instance.IsOpen("paid-upgrades"));
        m_upgradeFreeContainer.SetActive(!ProgressGateManager.Instance.IsOpen("paid-upgrades"));

		// Intro bonus
		if (m_slot.IsIntroBonusActive()) {
			// The intro timer counts down to the slot's bonus expiration, and the HP and damage
			// intro frames mark the stats scaled by the bonus factors.
			m_introTimer.expirationDate = m_slot.introBonusExpiration;
			m_introTimer.gameObject.SetActive(true);

			m_hpIntroFrame.gameObject.SetActive(true);
			m_hpIntroIcon.gameObject.SetActive(true);
			m_damageIntroFrame.gameObject.SetActive(true);
			m_damageIntroIcon.gameObject.SetActive(true);
		} else {
			m_introTimer.gameObject.SetActive(false);

			m_hpIntroFrame.gameObject.SetActive(false);
			m_hpIntroIcon.gameObject.SetActive(false);
			m_damageIntroFrame.gameObject.SetActive(false);
			m_damageIntroIcon.gameObject.SetActive(false);
		}

		// The critical animation container always starts hidden after a refresh.
		// CRITICAL_ANIMATION_GLOW_APPEARING_DELAY turns it back on right after calling
		// RefreshStats for this reason.
		m_criticalAnimationContainer.SetActive(false);
	}

	/// <summary>
	/// On roster page clicked.
	/// </summary>
	/// <param name="pageIndex">Page index.</param>
	private void OnRosterPageIndicatorClicked(int pageIndex) {
		// The indicator's page index is used directly as an index into m_rosterPages.
		m_rosterCenterOnChild.CenterOn(m_rosterPages[pageIndex].transform);
	}

	/// <summary>
	/// On roster element clicked.
	/// </summary>
	/// <param name="portrait">Portrait.</param>
	private void OnRosterElementClicked(MenuRosterPetPortrait portrait) {
		// Toggling a portrait restarts m_timer, so the IDLE pulse begins again at a known phase,
		// then recalculates and redraws the stats for the new selection.
		if (portrait != null) {
			Fabric.EventManager.Instance.PostEvent("Sound/Menus/ItemSelect", Fabric.EventAction.PlaySound, gameObject);

			portrait.selected = !portrait.selected;
			m_timer = 0;
			RefreshStats();
		}
	}

	/// <summary>
	/// Calculates the different properties and values involved in the upgrade process, given a set of pets that should
	/// be used to upgrade the current one.
	/// </summary>
	private void Calculate() {
		// Reset auxiliary variables
		m_selectedXP = 0;
		// Sums XP, relative pets and critical bonus over the selected portraits on active pages,
		// then walks the level table to find final level, XP and cost. Each call first resets
		// every accumulator and seeds current and final values from the slot, so repeated calls
		// never add up. After ApplyUpgrade the slot already holds the upgraded values, which is
		// why Refresh then shows no further change.
		m_selectedCount = 0;
		m_selectedCriticalHitChance = 0f;
		m_selectedRelatives = 0;
		m_maxSelectedRarity = Pet.Rarity.COMMON;
		m_totalCost = 0;

		// Reset upgraded pet properties
		m_currentLevel = m_slot.level;
		m_currentXP = m_slot.xp;
		m_finalLevel = m_currentLevel;
		m_finalXP = m_currentXP;
		m_initialCriticalHitChance = m_slot.criticalHitChance;
		m_finalCriticalHitChance = m_slot.criticalHitChance;

        // Iterate selected slots and update the value and count
        for (int i = 0; i < m_rosterPages.Count; ++i)
		{
            UpgradeScreenRosterPage page = m_rosterPages[i];
            // Portraits on inactive pages are ignored even if still flagged as selected.
            if (!page.gameObject.activeSelf)
            {
                continue;
            }

			for(int j = 0; j < page.elements.Length; j++) {
				if(page.elements[j].selected) {
					ProfileRoster.Slot slot = Profile.Instance.roster.GetSlot(page.elements[j].slotID);
					if(slot != null) {
						PetProperties properties = PetManager.Instance.GetProperties(slot.petID);
						if(properties != null) {
							// consider XP bonus if coming from same elemental type
							int xp = slot.GetUpgradeFuelXPValue();
							// Fuel of the same elemental type as the upgraded pet has its XP
							// multiplied by the configured factor and rounded to an integer.
							if(properties.elementalType == m_petProperties.elementalType) {
								xp = Mathf.RoundToInt(xp * Config.Instance.GetValue<float>("UpgradeSameElementXPBonusFactor", 0f));
							}

                            // Only pets that PetManager reports as related add critical chance;
                            // unrelated pets still give XP.
                            if (PetManager.Instance.ArePetsRelated(m_petProperties.id, properties.id))
                            {
                                m_selectedRelatives++;

                                // Calculate additional critical hit chance provided by the pet
                                float criticalHit = slot.criticalHitChance;
                                // A fuel pet rarer than the target keeps its full critical chance.
                                // Otherwise the rarity gap picks a multiplier from the config
                                // list: a target of rarity 2 fed a rarity-0 pet uses entry 2. A
                                // gap past the end of the list gives 0.
                                if ((int)properties.rarity <= (int)m_petProperties.rarity)
                                {
                                    int critHitIdx = Mathf.Abs((int)m_petProperties.rarity - (int)properties.rarity);
                                    if (critHitIdx < Config.Instance.GetList<float>("CriticalHitUpgradeRarityDeltaFactor").Count)
                                    {
                                        criticalHit *= Config.Instance.GetList<float>("CriticalHitUpgradeRarityDeltaFactor")[critHitIdx];
                                    }
                                    else
                                    {
                                        criticalHit = 0f;
                                    }
                                }
                                // Each related pet adds at least CriticalHitChanceMinIncrement,
                                // even when its computed share is 0. The sum is capped to the
                                // pet's maximum only later, when the final chance is set.
                                m_selectedCriticalHitChance += Mathf.Max(criticalHit, Config.Instance.GetValue<float>("CriticalHitChanceMinIncrement", 0f));
                            }

							m_selectedXP += xp;
							m_selectedCount += 1;

							// Rarity is compared as its integer value, so the highest enum value
							// among the selection is kept for the rare-pet warning.
							if ((int)properties.rarity > (int)m_maxSelectedRarity)
							{
								m_maxSelectedRarity = properties.rarity;
							}
						}
					}
				}
			}
		}

		// If selection is different from 0, recalculate the upgraded pet values with the new XP
		if(m_selectedXP > 0) {
			// XP is spent level by level. Each chunk costs its share of that level's upgradeCost
			// in proportion to the XP it fills, and the loop stops at the last level index,
			// leaving any extra XP unused.
			float cost = 0f;
			m_finalXP = m_currentXP;
			int xp = m_selectedXP;
			// Example: level 0 at 50 XP with 120 fuel, level 0 needing 100 at cost 200, level 1
			// needing 300 at cost 600. The first pass fills 50, adds 100 gold and moves to level 1
			// with 70 XP left. The second pass adds 70/300 × 600 = 140. The result is level 1, 70
			// XP, 240 gold.
			while(xp > 0 && m_finalLevel < m_petProperties.levels.Length - 1) {
				if(m_finalXP + xp < m_petProperties.levels[m_finalLevel].xp) {
					cost += (float)xp / (float)m_petProperties.levels[m_finalLevel].xp * m_petProperties.levels[m_finalLevel].upgradeCost;
					m_finalXP += xp;
					xp = 0;
				} else {
					// Reaching or passing the level's need exactly levels up with final XP 0 and
					// carries the remainder. Fuel equal to the missing XP therefore ends one level
					// higher with an empty bar.
					int delta = m_petProperties.levels[m_finalLevel].xp - m_finalXP;
					xp -= delta;
					m_finalXP = 0;
					cost += (float)delta / (float)m_petProperties.levels[m_finalLevel].xp * m_petProperties.levels[m_finalLevel].upgradeCost;
					m_finalLevel += 1;
				}
			}

            // Calculate final critical hit chance %
			m_finalCriticalHitChance = Mathf.Min(m_petProperties.maxCriticalHitChance, (m_slot.criticalHitChance + m_selectedCriticalHitChance));

			// Calculate price
			m_totalCost = Mathf.Max(1, Mathf.RoundToInt(cost));
            // A selection with XP costs at least 1 gold after rounding, unless the paid-upgrades
            // gate is closed, which makes it free.
            if (!ProgressGateManager.Instance.IsOpen("paid-upgrades"))
            {
                m_totalCost = 0;
            }
		}
	}

	/// <summary>
	/// Commits the upgrade using the values from the most recent Calculate. It removes every
	/// selected slot on active pages, writes the final XP, level and capped critical chance to the
	/// target slot, subtracts gold, saves the profile and reports analytics. It must run before
	/// anything recalculates, because Calculate would then read the changed roster and slot.
	/// </summary>
	private void ApplyUpgrade() {
		if (m_slot == null) {
			return;
		}

		// Delete slots that have been used for this upgrade
		StringBuilder sb = new StringBuilder();
	    for (int i = 0; i < m_rosterPages.Count; ++i)
	    {
	        UpgradeScreenRosterPage page = m_rosterPages[i];
            if (!page.gameObject.activeSelf)
            {
                continue;
            }

	        for (int j = 0; j < page.elements.Length; j++)
	        {
	            // Each consumed pet is reported with its fuel XP and appended to the used-pets
	            // list, which keeps a trailing comma, for example "a,b,".
	            if (!page.elements[j].selected) continue;
	            ProfileRoster.Slot slot = Profile.Instance.roster.GetSlot(page.elements[j].slotID);
	            if (slot != null)
	            {
	                AnalyticsManager.Instance.Report("pet-used-for-upgrade", new Dictionary<string, string>
	                {
	                    {"petID",  slot.petID},
	                    {"xpValue", slot.GetUpgradeFuelXPValue().ToString() }
	                });
	                sb.AppendFormat("{0},", slot.petID);
	                // Slots are removed by id straight from the profile roster while its portraits
	                // stay on the page; the page's own animation then plays during
	                // REMOVING_SELECTED.
	                Profile.Instance.roster.Remove(page.elements[j].slotID);
	            }
	        }
	    }
		
		// Upgrade selected pet
		m_slot.xp = m_finalXP;
		m_slot.level = m_finalLevel;
        // Uses the same capped sum as the final critical chance in Calculate, so the saved value
        // matches what was shown.
        m_slot.criticalHitChance = Mathf.Min(m_petProperties.maxCriticalHitChance, (m_slot.criticalHitChance + m_selectedCriticalHitChance));
        // The level-increase event is raised only when at least one level was gained.
        if (m_finalLevel > m_currentLevel) {
			EventManager.RaiseOnPetLevelIncreased(m_slot.petID);
		}
        
		// Update currency
		Profile.Instance.player.gold -= m_totalCost;

		// Save
		Profile.Instance.Save();

		// Track event
		AnalyticsManager.Instance.Report("gold-spent", new Dictionary<string, string>
		{
			{"amount", m_totalCost.ToString()},
			{"sourceScreen", gameObject.name},
			{"sourceButton", "UpgradeButton"}
		});

		// Track event
		AnalyticsManager.Instance.Report("upgrade-successful", new Dictionary<string, string>
		{
			{"petID", m_slot.petID },
			{"goldCost", m_totalCost.ToString() },
			{"xpAmount", m_selectedXP.ToString() },
			{"oldLevel", m_currentLevel.ToString() },
			{"newLevel", m_finalLevel.ToString() },
			{"usedPets", sb.ToString() },
            {"addedCriticalChanceValue", (m_selectedCriticalHitChance * 100).ToString() },
			{"addedCriticalChancePetCount", m_selectedRelatives.ToString() }
		});
	}

	/// <summary>
	/// On cant upgrade popup closed
	/// </summary>
	/// <param name="canceled"></param>
	/// <param name="param"></param>
	private void OnCantUpgradePopupClosed(bool canceled, string[] param) 
	{
		// nothing
	}

	/// <summary>
	/// On no gold popup closed.
	/// </summary>
	/// <param name="canceled"></param>
	/// <param name="param"></param>
	private void OnNoGoldPopupClosed(bool canceled, string[] param) 
	{
		// Gold is checked again on close, so the upgrade starts only if the popup was not canceled
		// and the player now has enough.
		if (!canceled && Profile.Instance.player.gold >= m_totalCost) 
		{
			SetState(State.REMOVING_SELECTED);
		}
	}

	/// <summary>
	/// On rare pet selected warning popup closed.
	/// </summary>
	/// <param name="canceled"></param>
	/// <param name="param"></param>
	private void OnRarePetSelectedWarningPopupClosed(bool canceled, string[] param)
	{
		// After confirming the rare-pet warning, the gold check skipped earlier is done here,
		// falling back to the same no-gold popup and report as the button.
		if (!canceled) 
		{
			if (Profile.Instance.player.gold >= m_totalCost) 
			{
				SetState(State.REMOVING_SELECTED);
			}
			else 
			{
				AnalyticsManager.Instance.Report("upgrade-failed-insufficient-gold", new Dictionary<string, string> 
				{
					{"petID", m_slot.petID },
					{"goldCost", m_totalCost.ToString() }
				});
				PopupManager.Instance.Show("NoGoldPopup", OnNoGoldPopupClosed, (m_totalCost - Profile.Instance.player.gold).ToString());
			}
		}
	}
	
	/// <summary>
	/// On sort roster popup closed.
	/// </summary>
	/// <param name="canceled"></param>
	/// <param name="param"></param>
	private void OnSortRosterPopupClosed(bool canceled, string[] param) 
	{
		// Sorting can put different slots under the same portraits, so the selection is remembered
		// by slot id before the roster refresh and applied again afterwards. Any portrait whose
		// slot id was not selected comes out unselected.
		if (!canceled)
        {
			// Remember portraits that were selected and unselect them
			HashSet<int> selectedPortraitsSlotIds = new HashSet<int>();
            for (int i = 0; i < m_rosterPages.Count; ++i)
            {
                UpgradeScreenRosterPage page = m_rosterPages[i];
                if (!page.gameObject.activeSelf)
                {
                    continue;
                }

                for (int j = 0; j < page.elements.Length; j++)
                {
                    if (page.elements[j].selected)
                    {
						selectedPortraitsSlotIds.Add(page.elements[j].slotID);
                    }
                }
            }

			// Reposition icons based on the new criteria
			RefreshRoster();

			// Re-select unselected portraits
			for (int i = 0; i < m_rosterPages.Count; ++i)
			{
				UpgradeScreenRosterPage page = m_rosterPages[i];
				if (!page.gameObject.activeSelf)
				{
					continue;
				}

				for (int j = 0; j < page.elements.Length; j++)
				{
					page.elements[j].selected = selectedPortraitsSlotIds.Contains(page.elements[j].slotID);
				}
			}
        }
    }

	/// <summary>
	/// Returns true only in DONE, which SetState(DONE) sets right before calling
	/// m_menuManager.Back(). From IDLE it starts the exit animation and refuses for now; in every
	/// other state back navigation is refused and the state is left alone.
	/// </summary>
	public override bool OnBackNavigation() 
	{
		if (m_state == State.DONE) 
		{
            return true;
        }

		if( m_state == State.IDLE ) 
		{
            SetState(State.FRAME_EXITING);
		}

		return false;
	}

    //------------------------------------------------------------------//
    // INTERNAL LOGIC													//
    //------------------------------------------------------------------//

	/// <summary>
	/// Sets the state.
	/// </summary>
	/// <param name="state">State.</param>
	private void SetState(State state) {
		// Change state
		m_state = state;
		// Every transition restarts the state clock before the entry setup runs. Entry code that
		// calls SetState again, as DONE does indirectly through Back, therefore sees a fresh
		// timer.
		m_timer = 0f;
		
		switch(m_state) {
			//------------------------------------------------------------------//
			case State.PLATFORM_RISING:
			//------------------------------------------------------------------//
                m_frameContainer.SetActive(true);
                // Opening setup: the result view is hidden, the frame is parked at its off-screen
                // start, the title and spotlight are zeroed and the platform rises over this
                // state's duration.
                m_resultContainer.SetActive(false);
                m_frameContainer.transform.localPosition = FRAME_START_POSITION;
				m_titleLabel.alpha = 0f;
                SingleCreatureRoom.Instance.spotlight = 0f;
                SingleCreatureRoom.Instance.brightness = ROOM_BRIGHTNESS_MAX;
				SingleCreatureRoom.Instance.platform.Animate(PLATFORM_HEIGHT, STATE_DURATION[(int)m_state]);
				break;

			//------------------------------------------------------------------//
			case State.FRAME_ENTERING:
			//------------------------------------------------------------------//
				m_titleLabel.alpha = 1f;
                SingleCreatureRoom.Instance.spotlight = 1f;
				// Title and spotlight are forced to full here so the frame slide starts from a
				// finished rise, even if the last frame of the easing stopped short of 1.
				Fabric.EventManager.Instance.PostEvent("Sound/Menus/WindowAppear", Fabric.EventAction.PlaySound);
				break;

			//------------------------------------------------------------------//
			case State.IDLE:
			//------------------------------------------------------------------//
				TopBar.Instance.allowInput = true;
                // IDLE re-creates the resting layout whichever state it came from: frame visible
                // at its end position, results hidden, full brightness, title and spotlight on,
                // and the XP fill sound stopped.
                m_frameContainer.SetActive(true);
                m_resultContainer.SetActive(false);
                SingleCreatureRoom.Instance.brightness = ROOM_BRIGHTNESS_MAX;
                m_frameContainer.transform.localPosition = FRAME_END_POSITION;
                Fabric.EventManager.Instance.PostEvent(XP_FILL_SOUND_EVENT_ID, Fabric.EventAction.StopSound, gameObject);

                m_titleLabel.alpha = 1f;
                SingleCreatureRoom.Instance.spotlight = 1f;
                // Reports the end of the screen transition on every IDLE entry, including returns
                // after an upgrade.
                EventManager.RaiseOnMenuScreenTransitionEnded(this);
				break;

			//------------------------------------------------------------------//
			case State.REMOVING_SELECTED:
			//------------------------------------------------------------------//
				TopBar.Instance.allowInput = false;
				// The upgrade is committed before any animation. The centered page then animates,
				// and Update waits for every page to stop before filling the XP bar.
				ApplyUpgrade();
				m_rosterCenterOnChild.centeredObject.GetComponent<UpgradeScreenRosterPage>().Animate();
				break;

			//------------------------------------------------------------------//
			case State.FILLING_XP_BAR:
			//------------------------------------------------------------------//
				Fabric.EventManager.Instance.PostEvent(XP_FILL_SOUND_EVENT_ID, Fabric.EventAction.PlaySound, gameObject);
                break;

            //------------------------------------------------------------------//
            case State.CRITICAL_ANIMATION_PRE_DELAY:
			//------------------------------------------------------------------//
				break;

			//------------------------------------------------------------------//
			case State.CRITICAL_ANIMATION_GLOW_APPEARING:
			//------------------------------------------------------------------//
				m_criticalAnimationGlow.alpha = 0;
				m_ctricialAnimationLabel.alpha = 0;
				// The label shows the gain in critical chance, for example final 0.15 and initial
				// 0.10 gives "+5%".
				m_ctricialAnimationLabel.text = string.Format("+{0:0.#%}", (m_finalCriticalHitChance - m_initialCriticalHitChance));
				m_criticalAnimationContainer.SetActive(true);
				break;

			//------------------------------------------------------------------//
            case State.CRITICAL_ANIMATION_GLOW_APPEARING_DELAY:
			//------------------------------------------------------------------//
				RefreshStats();
				// RefreshStats, now reading the upgraded slot, hides the critical animation
				// container as its last step, so it is shown again to finish the value animation.
				m_criticalAnimationContainer.SetActive(true);
                break;

			//------------------------------------------------------------------//
			case State.CRITICAL_ANIMATION_VALUE_APPEARING:
			//------------------------------------------------------------------//
				break;

			//------------------------------------------------------------------//
            case State.CRITICAL_ANIMATION_VALUE_APPEARING_DELAY:
			//------------------------------------------------------------------//
				break;

			//------------------------------------------------------------------//
			case State.CRITICAL_ANIMATION_DISAPPEARING:
			//------------------------------------------------------------------//
				break;

			//------------------------------------------------------------------//
			case State.CRITICAL_ANIMATION_DISAPPEARING_DELAY:
			//------------------------------------------------------------------//
				m_criticalAnimationContainer.SetActive(false);
				// Hidden once the glow and value have faded; the 0 s delay then calls Refresh and
				// returns to IDLE.
				break;

			//------------------------------------------------------------------//
			case State.LEVEL_UP_UPDATING_LEVEL_STATS:
			//------------------------------------------------------------------//
				// resetting widgets and tweeners
				foreach (UITweener tweener in m_resultLevelUpTweeners) {
					tweener.ResetToBeginning();
				}

				m_resultLevelCaptionContainer.SetActive(false);
				foreach (UITweener tweener in m_resultLevelCaptionTweeners) {
					tweener.ResetToBeginning();
				}
				
				m_resultHealthContainer.SetActive(false);
				foreach (UITweener tweener in m_resultHealthTweeners) {
					tweener.ResetToBeginning();
				}
				
				m_resultDamageContainer.SetActive(false);
				foreach (UITweener tweener in m_resultDamageTweeners) {
					tweener.ResetToBeginning();
				}
				
				m_resultSpeedContainer.SetActive(false);
				foreach (UITweener tweener in m_resultSpeedTweeners) {
					tweener.ResetToBeginning();
				}

				m_resultCriticalContainer.SetActive(false);
				foreach (UITweener tweener in m_resultCriticalTweeners) {
					tweener.ResetToBeginning();
				}
                break;

			//------------------------------------------------------------------//
			case State.LEVEL_UP_FRAME_EXITING:
			//------------------------------------------------------------------//
				break;

			//------------------------------------------------------------------//
			case State.LEVEL_UP_PET_ANIMATION:
			//------------------------------------------------------------------//
			m_titleLabel.alpha = 0f;
			// The title and spotlight are cut to 0 as the pet animation starts, then the upgrade
			// effect plays on the pet and the "stretch" animation begins.
			SingleCreatureRoom.Instance.spotlight = 0f;
			OSFManager.Instance.Play("osf-pet-upgraded", SingleCreatureRoom.Instance.platform.petAnimation.transform, Vector3.zero);
			SingleCreatureRoom.Instance.platform.petAnimation.Play("stretch", true);
			Fabric.EventManager.Instance.PostEvent(PET_ANIMATION_SOUND_EVENT_ID, Fabric.EventAction.PlaySound, gameObject);
			break;

			//------------------------------------------------------------------//
			case State.LEVEL_UP_PET_ANIMATION_DELAY:
			//------------------------------------------------------------------//
			SingleCreatureRoom.Instance.platform.petAnimation.Play("wake_up", false);
			// The "wake_up" animation plays during the 1.25 s wait before the result title.
			break;

			//------------------------------------------------------------------//
            case State.LEVEL_UP_RESULT_TITLE:
			//------------------------------------------------------------------//
				m_resultPanel.alpha = 1f;
                // The panel alpha is reset to 1 because LEVEL_UP_RESULT_FADING_OUT leaves it at 0
                // after each sequence.
                m_resultContainer.gameObject.SetActive(true);

                // set message based on level being max
                string levelUpTitleText = StringManager.Instance.GetString(m_finalLevel >= m_petProperties.levels.Length - 1 ? "UPGRADE_LEVEL_MAX_TITLE" : "UPGRADE_LEVEL_UP_TITLE");
				// Every label under the level-up container gets the same text, chosen together
				// with the voice line from whether the final level is the last index.
				foreach(UILabel label in m_resultLevelUpLabels) {
                    label.text = levelUpTitleText;
                }
                
				Fabric.EventManager.Instance.PostEvent(m_finalLevel >= m_petProperties.levels.Length - 1 ? "Sound/VO/MaxLevel" : "Sound/VO/LevelUp", Fabric.EventAction.PlaySound, gameObject);
				foreach(UITweener tweener in m_resultLevelUpTweeners) {
					tweener.PlayForward();
				}
                break;

			//------------------------------------------------------------------//
			case State.LEVEL_UP_RESULT_TITLE_DELAY:
			//------------------------------------------------------------------//
                break;

            //------------------------------------------------------------------//
			case State.LEVEL_UP_RESULT_LEVEL_CAPTION:
			//------------------------------------------------------------------//
                Fabric.EventManager.Instance.PostEvent(STAT_APPEAR_SOUND_EVENT_ID, Fabric.EventAction.PlaySound, gameObject);

				// From here each row repeats the same pattern: plus sound, activate its container,
				// then play its tweeners forward. Rows appear in order caption, health, damage,
				// speed and critical.
				m_resultLevelCaptionContainer.SetActive(true);
				foreach(UITweener tweener in m_resultLevelCaptionTweeners) {
					tweener.PlayForward();
				}
                break;

			//------------------------------------------------------------------//
			case State.LEVEL_UP_RESULT_LEVEL_CAPTION_DELAY:
			//------------------------------------------------------------------//
                break;

            //------------------------------------------------------------------//
			case State.LEVEL_UP_RESULT_STAT_HEALTH:
			//------------------------------------------------------------------//
                Fabric.EventManager.Instance.PostEvent(STAT_APPEAR_SOUND_EVENT_ID, Fabric.EventAction.PlaySound, gameObject);

				m_resultHealthContainer.SetActive(true);
				// The row's delta label starts transparent, so only its tweeners, if any drive it,
				// bring it in.
				m_resultHPValueDeltaLabel.alpha = 0f;
				foreach(UITweener tweener in m_resultHealthTweeners) {
					tweener.PlayForward();
				}
                break;

			//------------------------------------------------------------------//
			case State.LEVEL_UP_RESULT_STAT_HEALTH_DELAY:
			//------------------------------------------------------------------//
                break;

			//------------------------------------------------------------------//
			case State.LEVEL_UP_RESULT_STAT_DAMAGE:
			//------------------------------------------------------------------//
                Fabric.EventManager.Instance.PostEvent(STAT_APPEAR_SOUND_EVENT_ID, Fabric.EventAction.PlaySound, gameObject);

				m_resultDamageContainer.SetActive(true);
				m_resultDamageValueDeltaLabel.alpha = 0f;
				foreach(UITweener tweener in m_resultDamageTweeners) {
					tweener.PlayForward();
				}
                break;

			//------------------------------------------------------------------//
			case State.LEVEL_UP_RESULT_STAT_DAMAGE_DELAY:
			//------------------------------------------------------------------//
                break;

            //------------------------------------------------------------------//
			case State.LEVEL_UP_RESULT_STAT_SPEED:
			//------------------------------------------------------------------//
                Fabric.EventManager.Instance.PostEvent(STAT_APPEAR_SOUND_EVENT_ID, Fabric.EventAction.PlaySound, gameObject);

                m_resultSpeedContainer.SetActive(true);
				m_resultSpeedValueDeltaLabel.alpha = 0f;
				foreach(UITweener tweener in m_resultSpeedTweeners) {
					tweener.PlayForward();
				}
                break;

			//------------------------------------------------------------------//
			case State.LEVEL_UP_RESULT_STAT_SPEED_DELAY:
			//------------------------------------------------------------------//
				break;

			//------------------------------------------------------------------//
			case State.LEVEL_UP_RESULT_STAT_CRITICAL:
			//------------------------------------------------------------------//
				Fabric.EventManager.Instance.PostEvent(STAT_APPEAR_SOUND_EVENT_ID, Fabric.EventAction.PlaySound, gameObject);
                
                // Reached only when the critical chance rose, because LEVEL_UP_RESULT_STAT_SPEED
                // skips this state otherwise.
                m_resultCriticalContainer.SetActive(true);
				m_resultCriticalValueDeltaLabel.alpha = 0f;
				foreach(UITweener tweener in m_resultCriticalTweeners) {
					tweener.PlayForward();
				}
                break;

			//------------------------------------------------------------------//
			case State.LEVEL_UP_RESULT_STAT_CRITICAL_DELAY:
			//------------------------------------------------------------------//
				break;

            //------------------------------------------------------------------//
			case State.LEVEL_UP_FRAME_ENTERING:
			//------------------------------------------------------------------//
                m_resultPanel.alpha = 0f;
                // Refresh runs at the start of the slide back in, so the frame arrives showing the
                // upgraded pet with nothing selected that still exists.
                Refresh();
				break;

			//------------------------------------------------------------------//
			case State.FRAME_EXITING:
			//------------------------------------------------------------------//
				TopBar.Instance.allowInput = false;
				Fabric.EventManager.Instance.PostEvent("Sound/Menus/WindowDisappear", Fabric.EventAction.PlaySound);
				// Input is locked and the transition-start event raised before the frame leaves;
				// FRAME_EXITING is entered only from IDLE through OnBackNavigation.
				EventManager.RaiseOnMenuScreenTransitionStarted(this);
				break;

			//------------------------------------------------------------------//
			case State.TITLE_FADING:
			//------------------------------------------------------------------//
				break;

			//------------------------------------------------------------------//
			case State.DONE:
			//------------------------------------------------------------------//
				m_menuManager.Back();
				// Navigates back with m_state already DONE, which is the only state where
				// OnBackNavigation returns true.
				break;
		}
	}

	//------------------------------------------------------------------//
	// STATES															//
	//------------------------------------------------------------------//
	private enum State {
		/// <summary>
		/// Order must match STATE_DURATION because Update and SetState index it by (int)state.
		/// Normal flow is PLATFORM_RISING, FRAME_ENTERING, IDLE. An upgrade runs REMOVING_SELECTED,
		/// FILLING_XP_BAR, then either the critical states or the level-up states, and ends in
		/// IDLE. Leaving runs FRAME_EXITING, TITLE_FADING, DONE, or LEVEL_MAX_EXITING then DONE
		/// after reaching the last level.
		/// </summary>
		PLATFORM_RISING,
		FRAME_ENTERING,
		IDLE,
		REMOVING_SELECTED,
		FILLING_XP_BAR,
		CRITICAL_ANIMATION_PRE_DELAY,
		CRITICAL_ANIMATION_GLOW_APPEARING,
		CRITICAL_ANIMATION_GLOW_APPEARING_DELAY,
		CRITICAL_ANIMATION_VALUE_APPEARING,
		CRITICAL_ANIMATION_VALUE_APPEARING_DELAY,
		CRITICAL_ANIMATION_DISAPPEARING,
		CRITICAL_ANIMATION_DISAPPEARING_DELAY,
		LEVEL_UP_UPDATING_LEVEL_STATS,
		LEVEL_UP_FRAME_EXITING,
		LEVEL_UP_PET_ANIMATION,
		LEVEL_UP_PET_ANIMATION_DELAY,
		LEVEL_UP_RESULT_TITLE,
		LEVEL_UP_RESULT_TITLE_DELAY,
		LEVEL_UP_RESULT_LEVEL_CAPTION,
		LEVEL_UP_RESULT_LEVEL_CAPTION_DELAY,
		LEVEL_UP_RESULT_STAT_HEALTH,
		LEVEL_UP_RESULT_STAT_HEALTH_DELAY,
		LEVEL_UP_RESULT_STAT_DAMAGE,
		LEVEL_UP_RESULT_STAT_DAMAGE_DELAY,
		LEVEL_UP_RESULT_STAT_SPEED,
		LEVEL_UP_RESULT_STAT_SPEED_DELAY,
		LEVEL_UP_RESULT_STAT_CRITICAL,
		LEVEL_UP_RESULT_STAT_CRITICAL_DELAY,
		LEVEL_UP_RESULT_FADING_OUT,
		LEVEL_UP_FRAME_ENTERING,
		FRAME_EXITING,
		TITLE_FADING,
		LEVEL_MAX_EXITING,
		DONE
	}
}

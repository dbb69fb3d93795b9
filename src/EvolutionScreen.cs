/*
 * Shows one pet's whole evolution chain with its level, required materials and gold price, and
 * plays the evolve sequence when the player can afford it. OnShow turns the slot id into m_slot
 * and m_petProperties, and Refresh derives the cost, the material and level flags and the diagrams
 * from them. A timed state machine then runs the visuals: SetState resets m_timer and does the
 * one-time entry work, and Update eases values each frame over STATE_DURATION before moving to the
 * next state. Input only acts in IDLE. The evolve button checks level, then materials, then gold,
 * and ApplyEvolution changes the profile before the EVOLVE_ states play. Every path ends in DONE,
 * which navigates back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Fabric;
using UnityEngine;

/// <summary>
/// Menu screen whose visible behaviour is driven entirely by m_state; the room, top bar and
/// platform it animates are shared singletons, so each exit path restores their values.
/// </summary>
public class EvolutionScreen : MenuScreen {
	// Exposed setup values
	public const int MAX_REQUIRED_MATERIALS = 3;

	// Internal logic
	private enum State {
		/// <summary>
		/// Zero-length entry state that Update leaves on its first frame; OnShow bypasses it by
		/// going straight to PLATFORM_RISING.
		/// </summary>
		INITIAL,
		PLATFORM_RISING,
		FRAME_ENTERING,
		IDLE,

		/// <summary>
		/// The EVOLVE_ states run strictly in declared order, each one handing over to the next in
		/// Update, starting only after ApplyEvolution has succeeded.
		/// </summary>
		EVOLVE_FRAME_EXITING,
		EVOLVE_PLATFORM_LOWERING,
		EVOLVE_PANNING_UP,
		EVOLVE_PET_ANIMATION_DELAY,
		EVOLVE_PET_ANIMATION_BEFORE,
		EVOLVE_PET_ANIMATION_BEFORE_SILHOUETTE,
		EVOLVE_PET_ANIMATION_AFTER_SILHOUETTE,
		EVOLVE_PET_ANIMATION_AFTER,
		EVOLVE_PANNING_DOWN,
		EVOLVE_PLATFORM_RISING,
		EVOLVE_DELAY,
		EVOLVE_EXITING,

		/// <summary>
		/// Exit path taken through back navigation from IDLE when no evolution is played.
		/// </summary>
		FRAME_EXITING,
		TITLE_FADING,

		/// <summary>
		/// APP_RATING has no timed work and waits for the popup callback; DONE is terminal and
		/// triggers the navigation back.
		/// </summary>
		APP_RATING,
		DONE
	}

	/// <summary>
	/// Passed to diagrams for the chain's stages up to and including the current pet, because the
	/// colour is chosen before indexOwned is set for that stage.
	/// </summary>
	private static readonly Color32 DIAGRAM_COLOR_PREVIOUS = new Color32(0, 0, 0, 0);
	private static readonly Color32 DIAGRAM_COLOR_NEXT = new Color32(20, 50, 80, 255);
	/// <summary>
	/// Wrapped around the current level number as colour markup in the level label whenever the pet
	/// is below its last level.
	/// </summary>
	private static readonly Color32 INSUFFICIENT_LEVEL_COLOR = new Color32(191, 36, 41, 255);
	/// <summary>
	/// The frame slides from FRAME_START_POSITION to FRAME_END_POSITION while entering and back
	/// again while exiting.
	/// </summary>
	private static readonly Vector3 FRAME_START_POSITION = new Vector3(0f, -1620f, 0f);
	private static readonly Vector3 FRAME_END_POSITION = new Vector3(0f, -254f, 0f);

	private const float PETS_PER_PAGE = 2f;
	/// <summary>
	/// Vertical centre and height of the box collider that RefreshDiagrams resizes to span the
	/// diagram row.
	/// </summary>
	private const float DIAGRAM_COLLIDER_TOP = -165f;
	private const float DIAGRAM_COLLIDER_HEIGHT = 736f;

	private const string PREFAB_PATH = "Prefabs/UI/General/EvolutionDiagram";
	private const int INITIAL_DIAGRAMS_COUNT = 4; // Instantiate diagrams up to this amount on init
	/// <summary>
	/// Room brightness is 1 at entry and exit, 0.5 while idle, and 0.15 while the pet transforms.
	/// </summary>
	private const float ROOM_BRIGHTNESS_INITIAL = 1f;
	private const float ROOM_BRIGHTNESS_IDLE = 0.5f;
	private const float ROOM_BRIGHTNESS_ANIMATION = 0.15f;
	/// <summary>
	/// Platform heights passed to platform.Animate: 1 when the screen opens, 0 during the evolve
	/// animation, 0.5 after it.
	/// </summary>
	private const float PLATFORM_HEIGHT_IDLE = 1f;
	private const float PLATFORM_HEIGHT_ANIMATION = 0f;
	public const float PLATFORM_HEIGHT_DONE = 0.5f;
	/// <summary>
	/// Panning target of the room while the camera is raised for the transformation.
	/// </summary>
	private const float PANNING_HEIGHT = 0.5f;

	/// <summary>
	/// Indexed by (int)m_state, so it needs exactly one entry per State in declaration order (20 of
	/// each). A zero entry makes Update advance on the very next frame. The twelve EVOLVE_ entries
	/// add up to about 8.675 s of evolve sequence, e.g. 0.35 + 0.35 + 0.75 + 0.125 + 1 + 1 + 0.75 +
	/// 2.75 + 0.75 + 0.35 + 0.25 + 0.25.
	/// </summary>
	private static readonly float[] STATE_DURATION = new float[] {
		0f,		// INITIAL
		
		0.5f,	// PLATFORM_RISING
		0.25f, 	// FRAME_ENTERING
		0f,		// IDLE
		
		0.35f, 	// EVOLVE_FRAME_EXITING 
		0.35f,	// EVOLVE_PLATFORM_LOWERING
		0.75f,	// EVOLVE_PANNING_UP
		0.125f,	// EVOLVE_PET_ANIMATION_DELAY
		1f,		// EVOLVE_PET_ANIMATION_BEFORE
		1f,		// EVOLVE_PET_ANIMATION_BEFORE_SILHOUETTE
		0.75f, 	// EVOLVE_PET_ANIMATION_AFTER_SILHOUETTE
		2.75f,	// EVOLVE_PET_ANIMATION_AFTER
		0.75f,	// EVOLVE_PANNING_DOWN
		0.35f,	// EVOLVE_PLATFORM_RISING
		0.25f,	// EVOLVE_DELAY
		0.25f,	// EVOLVE_EXITING

		0.15f,	// FRAME_EXITING
		0.15f,	// TITLE_FADING

		0f,		// APP_RATING
		0f		// DONE
	};

	/// <summary>
	/// Length of the MenuFader fade started when the evolved pet is swapped in.
	/// </summary>
	private const float SCREEN_FLASH_DURATION = 0.5f;

	/// <summary>
	/// SetState sets both; m_timer counts unscaled seconds since the current state was entered.
	/// </summary>
	private State m_state;
	private float m_timer;
	/// <summary>
	/// Both are set in OnShow. After ApplyEvolution the slot points at the evolved pet while
	/// m_petProperties still describes the old one, which the evolution analytics and event rely
	/// on.
	/// </summary>
	private ProfileRoster.Slot m_slot;
	private PetProperties m_petProperties;

	/// <summary>
	/// Computed by Refresh and RefreshRequiredMaterials; the evolve button and ApplyEvolution both
	/// read them.
	/// </summary>
	private bool m_hasRequiredMaterials;
	private bool m_reachedRequiredLevel;
	private int m_totalCost;

	// UI Elements
	private GameObject m_frameContainer;

	/// <summary>
	/// Active only while the slot's intro bonus runs, counting down to its expiration.
	/// </summary>
	private PetIntroTimer m_introTimer;

	private UIScrollView m_diagramsScrollView;
	private UIGrid m_diagramContainerGrid;
	/// <summary>
	/// Pool of diagram instances that RefreshDiagrams grows on demand and ClearDiagrams hides; it
	/// never shrinks.
	/// </summary>
	private List<EvolutionScreenDiagram> m_diagrams;

	private UILabel m_titleLabel;
	private UILabel m_levelLabel;
	private UISprite m_maxLevelIcon;
	private UISprite m_maxLevelReachedCheckMark;

	private UIGrid m_requiredMaterialsGrid;
	/// <summary>
	/// Fixed set of MAX_REQUIRED_MATERIALS elements. ApplyEvolution reads the active ones to know
	/// which materials to deduct.
	/// </summary>
	private EvolutionScreenRequiredMaterial[] m_requiredMaterialElements;

	private UIButton m_evolveButton;
	private UILabel m_evolvePriceLabel;
	private GameObject m_evolvePriceContainer;
	private GameObject m_evolveFreeContainer;

	/// <summary>
	/// Reset in OnShow and set by ApplyEvolution; TITLE_FADING reads it to pick the spotlight's
	/// starting value.
	/// </summary>
	private bool m_petEvolved;

	/// <summary>
	/// Binds child UI by name and pre-builds the pooled elements: three material slots and
	/// INITIAL_DIAGRAMS_COUNT diagrams.
	/// </summary>
	protected override void OnInit() {
		Utils.BindComponent(ref m_diagramsScrollView, "DiagramScrollView", transform);
		Utils.BindComponent(ref m_diagramContainerGrid, "DiagramContainerGrid", transform);

		Utils.BindComponent(ref m_levelLabel, "CurrentLevelLabel", transform);
		Utils.BindComponent(ref m_maxLevelIcon, "MaxLevelIcon", transform);
		Utils.BindComponent(ref m_maxLevelReachedCheckMark, "MaxLevelCheckIcon", transform);
		Utils.BindComponent(ref m_titleLabel, "Title", transform);
		Utils.BindGameObject(ref m_frameContainer, "FrameContainer", transform);

		Utils.BindComponent(ref m_requiredMaterialsGrid, "RequiredMaterialsGrid", transform);
		Utils.BindComponent(ref m_evolveButton, "EvolveButton", transform);
		// The price and free containers are looked up under the evolve button, so the button must
		// be bound first.
		Utils.BindComponent(ref m_evolvePriceLabel, "PriceLabel", m_evolveButton.transform);
		Utils.BindGameObject(ref m_evolvePriceContainer, "PriceContainer", m_evolveButton.transform);
		Utils.BindGameObject(ref m_evolveFreeContainer, "FreeContainer", m_evolveButton.transform);

		Utils.BindComponent(ref m_introTimer, "IntroTimerContainer", transform);

		// Required materials
		m_requiredMaterialElements = new EvolutionScreenRequiredMaterial[MAX_REQUIRED_MATERIALS];
		for(int i = 0; i < MAX_REQUIRED_MATERIALS; ++i) {
			m_requiredMaterialElements[i] = EvolutionScreenRequiredMaterial.Create(m_requiredMaterialsGrid.transform);
		}
		// Asks the UIGrid to lay out the newly created children on its next update.
		m_requiredMaterialsGrid.repositionNow = true;

		// Instantiate diagrams
		m_diagrams = new List<EvolutionScreenDiagram>();
		for(int i = 0; i < INITIAL_DIAGRAMS_COUNT; ++i) {
            // Assigning transform.parent keeps the world scale in Unity, so localScale is reset to
            // one to fit the grid.
            GameObject diagram = GameObject.Instantiate(Utils.GetResource(PREFAB_PATH) as GameObject) as GameObject;
			diagram.transform.parent = m_diagramContainerGrid.transform;
			diagram.transform.localScale = Vector3.one;
			EvolutionScreenDiagram diagramScript = diagram.GetComponent<EvolutionScreenDiagram>();
			m_diagrams.Add(diagramScript);
		}
	}

	/// <summary>
	/// Runs only after init. It uses Time.unscaledDeltaTime, so the sequence keeps playing even if
	/// Time.timeScale is zero. Each case eases its values against STATE_DURATION and calls SetState
	/// once the timer passes that duration.
	/// </summary>
	public void Update() {
		if(!m_initialized) {
			return;
		}

		// Super back button
		if(Input.GetKeyDown(KeyCode.Escape)
		&& IsInputEnabled() && TutorialManager.Instance.IsButtonAllowed("TopBarBackButton")) {
			// Escape only navigates back in IDLE; presses during any transition are ignored.
			if(m_state == State.IDLE) {
				m_menuManager.Back();
				return;
			}
		}

		// Increment step timer
		m_timer += Time.unscaledDeltaTime;

		// Do different things depending on the current state
		switch(m_state) {
			case State.INITIAL: {
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.PLATFORM_RISING);
				}
			} break;

			case State.PLATFORM_RISING: {
				// Over 0.5 s the title fades in, the room dims from 1 to 0.5 and the spotlight
				// comes up from 0 to 1.
				m_titleLabel.alpha = Easing.Apply(0f, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_QUADRATIC, 1f);
				SingleCreatureRoom.Instance.brightness = Easing.Apply(ROOM_BRIGHTNESS_INITIAL, ROOM_BRIGHTNESS_IDLE, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_QUADRATIC, 1f);
				SingleCreatureRoom.Instance.spotlight = Easing.Apply(0f, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_QUADRATIC, 1f);

				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.FRAME_ENTERING);
				}
			} break;

			case State.FRAME_ENTERING: {
				// Slides the frame up from y = -1620 to y = -254 over 0.25 s with a cubic
				// ease-out.
				m_frameContainer.transform.localPosition = Easing.Apply(FRAME_START_POSITION, FRAME_END_POSITION, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC, 1f);

				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.IDLE);
				}
			} break;

			// First evolve state, entered right after ApplyEvolution. The frame slides down, the
			// title fades out and the top bar height eases from 0 to 1.
			case State.EVOLVE_FRAME_EXITING: {
				m_frameContainer.transform.localPosition = Easing.Apply(FRAME_END_POSITION, FRAME_START_POSITION, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_CUBIC, 1f);
				m_titleLabel.alpha = Easing.Apply(1f, 0f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_QUADRATIC, 1f);

				TopBar.Instance.height = Easing.Apply(0f, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_CUBIC, 1f);

				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.EVOLVE_PLATFORM_LOWERING);
				}
			} break;

			case State.EVOLVE_PLATFORM_LOWERING: {
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					// The flash sound is posted as lowering ends, so that it starts together with
					// the pan up.
					Fabric.EventManager.Instance.PostEvent("Sound/Menus/EvolveWithFlash", EventAction.PlaySound);
					SetState(State.EVOLVE_PANNING_UP);
				}
			} break;

			case State.EVOLVE_PANNING_UP: {
				// Over 0.75 s the camera pans up to 0.5, the room dims to 0.15 and the spotlight
				// fades out.
				SingleCreatureRoom.Instance.panning = Easing.Apply(0f, PANNING_HEIGHT, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_OUT_QUADRATIC, 1f);
				SingleCreatureRoom.Instance.brightness = Easing.Apply(ROOM_BRIGHTNESS_IDLE, ROOM_BRIGHTNESS_ANIMATION, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_QUADRATIC, 1f);
				SingleCreatureRoom.Instance.spotlight = Easing.Apply(1f, 0f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_QUADRATIC, 1f);

				if(m_timer >= STATE_DURATION[(int)m_state]) {
					// Snap to the exact targets so the following states start from known values
					// whatever the last eased frame produced.
					SingleCreatureRoom.Instance.panning = PANNING_HEIGHT;
					SingleCreatureRoom.Instance.brightness = ROOM_BRIGHTNESS_ANIMATION;
					SingleCreatureRoom.Instance.spotlight = 0f;
					SetState(State.EVOLVE_PET_ANIMATION_DELAY);
				}
			} break;

			case State.EVOLVE_PET_ANIMATION_DELAY: {
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.EVOLVE_PET_ANIMATION_BEFORE);
				}
			} break;

			case State.EVOLVE_PET_ANIMATION_BEFORE: {
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.EVOLVE_PET_ANIMATION_BEFORE_SILHOUETTE);
				}
			} break;

			case State.EVOLVE_PET_ANIMATION_BEFORE_SILHOUETTE: {
				// Fades the white silhouette tint in over 1 s so the old pet turns white before
				// the swap.
				SingleCreatureRoom.Instance.platform.petAnimation.color = new Color(1f, 1f, 1f, Easing.Apply(0f, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_QUADRATIC, 1f));

				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.EVOLVE_PET_ANIMATION_AFTER_SILHOUETTE);
				}
			} break;

			case State.EVOLVE_PET_ANIMATION_AFTER_SILHOUETTE: {
				// By now SetState has replaced the pet with its evolved form, and the white tint
				// fades back out over 0.75 s.
				SingleCreatureRoom.Instance.platform.petAnimation.color = new Color(1f, 1f, 1f, Easing.Apply(1f, 0f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_QUADRATIC, 1f));

				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.EVOLVE_PET_ANIMATION_AFTER);
				}
			} break;

			case State.EVOLVE_PET_ANIMATION_AFTER: {
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.EVOLVE_PANNING_DOWN);
				}
			} break;

			case State.EVOLVE_PANNING_DOWN: {
				// Pans back to 0 and brightens the room back to the idle 0.5.
				SingleCreatureRoom.Instance.panning = Easing.Apply(PANNING_HEIGHT, 0f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_OUT_QUADRATIC, 1f);
				SingleCreatureRoom.Instance.brightness = Easing.Apply(ROOM_BRIGHTNESS_ANIMATION, ROOM_BRIGHTNESS_IDLE, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_QUADRATIC, 1f);

				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.EVOLVE_PLATFORM_RISING);
				}
			} break;

			case State.EVOLVE_PLATFORM_RISING: {
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.EVOLVE_DELAY);
				}
			} break;

			case State.EVOLVE_DELAY: {
				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.EVOLVE_EXITING);
				}
			} break;

			case State.EVOLVE_EXITING: {
				// The top bar returns to height 0 while the room goes back to full brightness.
				TopBar.Instance.height = Easing.Apply(1f, 0f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC, 1f);
				SingleCreatureRoom.Instance.brightness = Easing.Apply(ROOM_BRIGHTNESS_IDLE, ROOM_BRIGHTNESS_INITIAL, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_QUADRATIC, 1f);

				if(m_timer >= STATE_DURATION[(int)m_state]) {
					// When the rating popup is shown, the machine waits in APP_RATING until
					// OnAppRatingPopupClosed sets DONE.
					if(AppRatingManager.Instance.shouldShowPopup) {
						PopupManager.Instance.Show("AppRatingPopup", OnAppRatingPopupClosed);
						SetState(State.APP_RATING);
					} else {
						SetState(State.DONE);
					}
				}
			} break;

			// Back-navigation exit: the frame slides out over 0.15 s before the title fades.
			case State.FRAME_EXITING: {
				m_frameContainer.transform.localPosition = Easing.Apply(FRAME_END_POSITION, FRAME_START_POSITION, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_CUBIC, 1f);

				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.TITLE_FADING);
				}
			} break;

			case State.TITLE_FADING: {
				SingleCreatureRoom.Instance.brightness = Easing.Apply(ROOM_BRIGHTNESS_IDLE, ROOM_BRIGHTNESS_INITIAL, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_QUADRATIC, 1f);
				// After an evolution the spotlight has already been faded to 0 by the pan up, so
				// it is eased from 0 instead of the idle 1.
				SingleCreatureRoom.Instance.spotlight = Easing.Apply(m_petEvolved ? 0f : 1f, 0f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_QUADRATIC, 1f);
				m_titleLabel.alpha = Easing.Apply(1f, 0f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_QUADRATIC, 1f);

				if(m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.DONE);
				}
			} break;

			case State.APP_RATING: {

			} break;

			case State.IDLE:
			case State.DONE:
				break;
		}
	}

	/// <summary>
	/// param[0] is the roster slot id. A missing or unparsable value is swallowed, leaving m_slot
	/// and m_petProperties as they were. Top bar input stays off until IDLE enables it.
	/// </summary>
	protected override void OnShow(string[] param) {
		// Init screen
		TopBar.Instance.Show(TopBar.Mode.BACK);
		TopBar.Instance.allowInput = false;
		m_petEvolved = false;

		// Get the pet we're showing the information for
		if(param != null && param.Length > 0 && !string.IsNullOrEmpty(param[0])) {
			try {
				// Parsed with the invariant culture so the id's format does not depend on device
				// locale.
				int slotID = int.Parse(param[0], CultureInfo.InvariantCulture);
				m_slot = Profile.Instance.roster.GetSlot(slotID);
				m_petProperties = PetManager.Instance.GetProperties(m_slot.petID);
			} catch { }
		}

		// Refresh data
		Refresh();

		// Start animation
		SetState(State.PLATFORM_RISING);

		AnalyticsManager.Instance.Report("evolution-screen-shown", "petID", m_slot.petID, false);
	}

	/// <summary>
	/// Hides the pooled diagrams, then asks Unity to unload unreferenced assets and runs a garbage
	/// collection.
	/// </summary>
	protected override void OnHide() {
		ClearDiagrams();
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}

	/// <summary>
	/// Ignores clicks outside IDLE. For the evolve button the checks run in a fixed order (level,
	/// materials, gold). The first one that fails shows its popup and reports the reason; only when
	/// all pass does the evolution happen.
	/// </summary>
	protected override void OnButtonClicked(string name) {
		if(m_state != State.IDLE || !TutorialManager.Instance.IsButtonAllowed(name)) return;

		switch(name) {
			case "EvolveButton": {
				AnalyticsManager.Instance.Report("evolution-screen-evolve-button-pressed", "goldCost", m_totalCost.ToString(), false);
				if(!m_reachedRequiredLevel) {
					// The slot id is handed to the popup; OnNotMaxLevelPopupClosed uses m_slot to
					// open the upgrade screen.
					PopupManager.Instance.Show("NotMaxLevelPopup", OnNotMaxLevelPopupClosed, m_slot.id.ToString());
					AnalyticsManager.Instance.Report("evolution-failed", new Dictionary<string, string>() {
						{ "reason", "not-max-level" },
						{ "petID", m_petProperties.id },
						{ "petCurrentLevel", (m_slot.level + 1).ToString() },
						{ "petMaxLevel", m_petProperties.levels.Length.ToString() }
					});
				} else if(!m_hasRequiredMaterials) {
					
					// Builds "id:amount," lists over every required material, e.g. needing 3 of a
					// material while holding 1 adds "id:3," to required and "id:2," to missing.
					StringBuilder requiredMaterialsString = new StringBuilder();
					StringBuilder missingMaterialsString = new StringBuilder();
					if(m_petProperties.evolution != null && m_petProperties.evolution.requiredMaterials.Count > 0) {
						foreach(KeyValuePair<string, int> kvp in m_petProperties.evolution.requiredMaterials) {
							requiredMaterialsString.AppendFormat("{0}:{1},", kvp.Key, kvp.Value);
							if(Profile.Instance.inventory.GetAmount(kvp.Key) < kvp.Value) {
								missingMaterialsString.AppendFormat("{0}:{1},", kvp.Key, kvp.Value - Profile.Instance.inventory.GetAmount(kvp.Key));
							}
						}
					}

					AnalyticsManager.Instance.Report("evolution-failed", new Dictionary<string, string>() {
						{ "reason", "missing-evo-materials" },
						{ "petID", m_petProperties.id },
						{ "requiredMaterials", requiredMaterialsString.ToString() },
						{ "missingMaterials", missingMaterialsString.ToString() }
					});
					PopupManager.Instance.Show("MissingEvoMaterialsPopup", OnMissingEvoMaterialsPopupClosed, m_slot.id.ToString());
				} else if(Profile.Instance.player.gold < m_totalCost) {
					// The popup receives the shortfall, e.g. cost 500 with 320 gold passes "180".
					PopupManager.Instance.Show("NoGoldPopup", OnNoGoldPopupClosed, (m_totalCost - Profile.Instance.player.gold).ToString());
					AnalyticsManager.Instance.Report("evolution-failed", new Dictionary<string, string>() {
						{ "reason", "insufficient-gold" },
						{ "petID", m_petProperties.id },
						{ "goldCost", m_totalCost.ToString() },
						{ "missingGold", (m_totalCost - Profile.Instance.player.gold).ToString() }
					});
				} else {
					// The profile is changed first, then the animation plays; SetState swaps the
					// pet model using the already updated slot.
					ApplyEvolution();
					SetState(State.EVOLVE_FRAME_EXITING);
				}
			} break;
		}
	}

	/// <summary>
	/// Cost is the evolution's goldCost, forced to 0 while the "paid-evolve" gate is closed and 0
	/// when there is no evolution data. It is computed before RefreshRequiredMaterials, which shows
	/// it on the button.
	/// </summary>
	private void Refresh() {
		// Total cost
		m_totalCost = 0;
		if(m_petProperties != null && m_petProperties.evolution != null) {
			m_totalCost = m_petProperties.evolution.goldCost;
			if(!ProgressGateManager.Instance.IsOpen("paid-evolve"))
				m_totalCost = 0;
		}

		// Enable or disable intro timer
		if(m_slot.IsIntroBonusActive()) {
			// The timer counts down to the slot's intro bonus expiration.
			m_introTimer.expirationDate = m_slot.introBonusExpiration;
			m_introTimer.gameObject.SetActive(true);
		} else {
			m_introTimer.gameObject.SetActive(false);
		}

		// Sets m_hasRequiredMaterials and m_reachedRequiredLevel, which the evolve button checks.
		RefreshRequiredMaterials();
		RefreshDiagrams();
		RefreshPetAnimation();
	}

	/// <summary>
	/// Walks the evolvesTo links backwards to the first stage of the chain, then forwards to fill
	/// one diagram per stage. For A→B→C viewed from B, the backward walk finds A after one pass.
	/// Forward, A shows its last level, B shows the slot's level and xp and sets indexOwned = 1,
	/// and C shows level 0. Finally the row is scrolled so that stage indexOwned is centred.
	/// </summary>
	private void RefreshDiagrams() {
		//Clear up
		ClearDiagrams();

		//Look for the first pet of the evolution chain.
		string petId = m_petProperties.id;
		bool candidateFound;
		// Caps the backward search at 20 passes over all pet ids.
		int tries = 0;
		do {
			candidateFound = false;
			tries++;
			for(int i = 0; i < PetManager.Instance.ids.Length; i++) {
				PetProperties petProps = PetManager.Instance.GetProperties(PetManager.Instance.ids[i]);
				// If several pets evolve into the same id, the first one in PetManager.ids order
				// is taken.
				if(petProps != null && petProps.evolution != null && petProps.evolution.evolvesTo == petId) {
					candidateFound = true;
					petId = petProps.id;
					break;
				}
			}
		} while(candidateFound && tries < 20);
		//now the petId variable should contains the first pet of the chain.

		//Populate the diagrams for the whole chain
		int indexOwned = -1;
		string currentStageId = petId;
		int stageIndex = 0;
		while(!string.IsNullOrEmpty(currentStageId)) {
			EvolutionScreenDiagram diagramScript = null;
			GameObject diagram;
			// The pool grows when the chain is longer than the diagrams instantiated so far; new
			// instances are parented to the grid further down.
			if(stageIndex >= m_diagrams.Count) {    // Aren't there enough?
                diagram = GameObject.Instantiate(Utils.GetResource(PREFAB_PATH) as GameObject) as GameObject;
                diagramScript = diagram.GetComponent<EvolutionScreenDiagram>();
				m_diagrams.Add(diagramScript);
			} else {
				diagram = m_diagrams[stageIndex].gameObject;
				diagramScript = m_diagrams[stageIndex];
			}

			//Setup the diagram
            Color32 color = (indexOwned == -1) ? DIAGRAM_COLOR_PREVIOUS : DIAGRAM_COLOR_NEXT;
            // Color and isOwned are decided before indexOwned is updated for this stage, so both
            // change only for stages after the current pet.
            bool isOwned = (indexOwned != -1);

			// Stages shown before the current pet use their last level index and that level's xp.
			int slotLevel = (indexOwned == -1) ? (PetManager.Instance.GetProperties(currentStageId).levels.Length - 1) : 0;
			int slotXp = (indexOwned == -1) ? PetManager.Instance.GetProperties(currentStageId).levels[slotLevel].xp : 0;

			//Here we store the place of the chain where we are at in the moment
			if(currentStageId == m_petProperties.id) {
				// The current pet's own stage shows the slot's real level and xp.
				slotLevel = m_slot.level;
				slotXp = m_slot.xp;
				indexOwned = stageIndex;
			}


			// Each stage is shown with the skill that the slot's leader skill id maps to for that
			// stage's properties.
			LeaderSkillProperties leaderSkill = LeaderSkillManager.Instance.GetProperties(PetManager.Instance.GetProperties(currentStageId), m_slot.leaderSkillID);
			diagramScript.Show(currentStageId, color, slotLevel, slotXp, m_slot.criticalHitChance, leaderSkill, isOwned, m_slot.IsIntroBonusActive());
			//Next stage in chain
			if(PetManager.Instance.GetProperties(currentStageId).evolution != null && !string.IsNullOrEmpty(PetManager.Instance.GetProperties(currentStageId).evolution.evolvesTo)) {
				currentStageId = PetManager.Instance.GetProperties(currentStageId).evolution.evolvesTo;
			} else {
				currentStageId = string.Empty;
			}

			diagram.transform.parent = m_diagramContainerGrid.transform;
			diagram.transform.localScale = Vector3.one;
			// Stage i is placed at i * cellWidth along the row.
			diagram.transform.localPosition = new Vector3(stageIndex * m_diagramContainerGrid.cellWidth, 0, 0);

			stageIndex++;
		}

		// Move collider
		BoxCollider collider = m_diagramContainerGrid.GetComponent<BoxCollider>();
		if(collider != null) {
			// Sized from the whole pool, hidden diagrams included. For example, 4 diagrams with a
			// cellWidth of 300 give a centre x of 300 and a width of 1200.
			collider.center = new Vector3(m_diagramContainerGrid.cellWidth / 2 * (m_diagrams.Count - 2), DIAGRAM_COLLIDER_TOP, 0);
			collider.size = new Vector3(m_diagrams.Count * m_diagramContainerGrid.cellWidth, DIAGRAM_COLLIDER_HEIGHT, 0);
		}

		// Ensure current pet is in the middle
		m_diagramContainerGrid.repositionNow = true;
		m_diagramsScrollView.ResetPosition();

		// Ensure clipping area is in the middle as well!
		m_diagramsScrollView.panel.clipOffset = new Vector3(m_diagramContainerGrid.cellWidth * indexOwned, 0, 0);
		m_diagramsScrollView.transform.localPosition = new Vector3(-m_diagramContainerGrid.cellWidth * indexOwned, m_diagramsScrollView.transform.localPosition.y, 0); // Hack to fix first pan
	}

	private void RefreshPetAnimation() {
	}

	/// <summary>
	/// Hides all material slots, then shows at most MAX_REQUIRED_MATERIALS entries in dictionary
	/// order. m_hasRequiredMaterials is true when every shown entry is covered by the inventory,
	/// and also when there are no required materials at all.
	/// </summary>
	private void RefreshRequiredMaterials() {
		// Clear visibility state
		for(int i = 0; i < m_requiredMaterialElements.Length; ++i) {
			m_requiredMaterialElements[i].Hide();
		}

		// Visualize list
		bool hasMaterials = true;
		if(m_petProperties.evolution != null && m_petProperties.evolution.requiredMaterials.Count > 0) {
			int i = 0;
			foreach(KeyValuePair<string, int> kvp in m_petProperties.evolution.requiredMaterials) {
				if(i < MAX_REQUIRED_MATERIALS) {
					m_requiredMaterialElements[i++].Show(kvp.Key, kvp.Value);
					if(Profile.Instance.inventory.GetAmount(kvp.Key) < kvp.Value) {
						hasMaterials = false;
					}
				}
			}
		}
		m_requiredMaterialsGrid.repositionNow = true;
		m_hasRequiredMaterials = hasMaterials;

		// Required level
		m_reachedRequiredLevel = (m_slot.level >= m_petProperties.levels.Length - 1);

		// Max level
		bool isMaxLevel = m_slot.level == m_petProperties.levels.Length - 1;
		string levelString;
		if(isMaxLevel) {
			// With 10 levels, level index 9 reads "10/10" and index 4 reads "5/10" with the 5
			// coloured red through NGUI colour markup.
			levelString = string.Format("{0}/{1}", m_slot.level + 1, m_petProperties.levels.Length);
		} else {
			levelString = string.Format("[{0}]{1}[-]/{2}", Utils.ColorToHex(INSUFFICIENT_LEVEL_COLOR), m_slot.level + 1, m_petProperties.levels.Length);
		}
		m_levelLabel.text = string.Format(StringManager.Instance.GetString("GENERAL_PET_LEVEL_FORAMT"), levelString);
		m_maxLevelReachedCheckMark.gameObject.SetActive(isMaxLevel);

		// Evolve price
		m_evolvePriceLabel.text = string.Format("{0:n0}", m_totalCost);
		// Shows the price or the free label depending on the same gate that zeroes the cost in
		// Refresh.
		m_evolvePriceContainer.SetActive(ProgressGateManager.Instance.IsOpen("paid-evolve"));
		m_evolveFreeContainer.SetActive(!ProgressGateManager.Instance.IsOpen("paid-evolve"));
	}

	/// <summary>
	/// Only hides the pooled diagrams, keeping them for reuse; a null list is tolerated.
	/// </summary>
	private void ClearDiagrams() {
		if(m_diagrams != null) {
			for(int i = 0; i < m_diagrams.Count; i++) {
				m_diagrams[i].Hide();
			}
		}
	}

	/// <summary>
	/// Re-checks materials and level. Gold is checked by its callers, the button handler and
	/// OnNoGoldPopupClosed.
	/// </summary>
	private void ApplyEvolution() {
		// Check conditions
		if(!m_hasRequiredMaterials || !m_reachedRequiredLevel) return;

		// Apply changes
		m_petEvolved = true;

		// The slot becomes the evolved pet at level 0 with no xp, keeping the higher of its
		// current critical hit chance and the new pet's base chance.
		m_slot.petID = m_petProperties.evolution.evolvesTo;
		m_slot.level = 0;
		m_slot.xp = 0;
		m_slot.criticalHitChance = Mathf.Max(m_slot.criticalHitChance, PetManager.Instance.GetProperties(m_petProperties.evolution.evolvesTo).baseCriticalHitChance);
		Profile.Instance.roster.history.Add(m_slot.petID); // Pet history, add new pet

		// Remove required materials
		StringBuilder requiredMaterialsUsedString = new StringBuilder();
		// Deducts exactly the id and amount held by each active material element, as set up by
		// RefreshRequiredMaterials.
		for(int i = 0; i < m_requiredMaterialElements.Length; ++i) {
			if(m_requiredMaterialElements[i].gameObject.activeSelf) {
				requiredMaterialsUsedString.AppendFormat("{0}:{1},", m_requiredMaterialElements[i].id, m_requiredMaterialElements[i].amount);
				Profile.Instance.inventory.SetAmount(m_requiredMaterialElements[i].id, Profile.Instance.inventory.GetAmount(m_requiredMaterialElements[i].id) - m_requiredMaterialElements[i].amount);
			}
		}

		// Take the gold!
		Profile.Instance.player.gold -= m_totalCost;

		// Save!
		Profile.Instance.Save();

		// Report analytics
		AnalyticsManager.Instance.Report("gold-spent", new Dictionary<string, string>() {
			{ "amount", m_totalCost.ToString() },
			{ "sourceScreen", gameObject.name },
			{ "sourceButton", "EvolveButton" }
		});

		AnalyticsManager.Instance.Report("evolution-successful", new Dictionary<string, string>() {
			{ "petID", m_slot.petID },
			{ "goldCost", m_totalCost.ToString() },
			{ "oldRarity", ((int)(m_petProperties.rarity) + 1).ToString() },	// Add 1 because it's zero-based
			{ "newRarity", ((int)(m_petProperties.rarity) + 2).ToString() },	// Add 2 because it's zero-based and one rarity above the old pet
			{ "usedEvoMaterials", requiredMaterialsUsedString.ToString() }
		});
		// Passes the old pet id from m_petProperties and the new one from the updated slot.
		EventManager.RaiseOnPetEvolved(m_petProperties.id, m_slot.petID);
	}

	/// <summary>
	/// Evolves only when the popup was not cancelled and the gold now covers the cost, e.g. after a
	/// purchase.
	/// </summary>
	private void OnNoGoldPopupClosed(bool _canceled, string[] _param) {
		// Did we just purchased some gold?
		if(!_canceled && Profile.Instance.player.gold >= m_totalCost) {
			ApplyEvolution();
			SetState(State.EVOLVE_FRAME_EXITING);
		}
	}

	/// <summary>
	/// Sends the player to the upgrade screen for the same slot so the pet can reach its last
	/// level.
	/// </summary>
	private void OnNotMaxLevelPopupClosed(bool _canceled, string[] _param) {
		if(!_canceled) {
			// Go to upgrade screen, to ensure the pet is upgraded to max
			MenuManager.Instance.SetScreen("UpgradeScreen", m_slot.id.ToString());
		}
	}

	private void OnMissingEvoMaterialsPopupClosed(bool _canceled, string[] _param) {

	}

	/// <summary>
	/// In IDLE this starts the exit animation and refuses the navigation. It returns true only once
	/// the machine is in DONE.
	/// </summary>
	public override bool OnBackNavigation() {
		if(m_state == State.IDLE) {
			// Only back to pet manager once the animation has finished!
			SetState(State.FRAME_EXITING);
		}

		return m_state == State.DONE;
	}


	/// <summary>
	/// Ends the APP_RATING wait, whether the popup was cancelled or not.
	/// </summary>
	private void OnAppRatingPopupClosed(bool _canceled, string[] _param) {
		SetState(State.DONE);
	}

	/// <summary>
	/// Resets the timer and does each state's one-time entry work; all per-frame easing lives in
	/// Update.
	/// </summary>
	private void SetState(State state) {
		// Set state!
		m_state = state;
		m_timer = 0f;

		// Do different things depending on the current state
		switch(state) {
			case State.INITIAL: {

			} break;

			case State.PLATFORM_RISING: {
				// Resets the frame and title so the entrance always starts from the same place.
				m_frameContainer.transform.localPosition = FRAME_START_POSITION;
				m_titleLabel.alpha = 0f;
				SingleCreatureRoom.Instance.brightness = ROOM_BRIGHTNESS_INITIAL;
				// The platform rise is given the state's own duration so it finishes together with
				// PLATFORM_RISING.
				SingleCreatureRoom.Instance.platform.Animate(PLATFORM_HEIGHT_IDLE, STATE_DURATION[(int)m_state]);
			} break;

			case State.FRAME_ENTERING: {
				m_titleLabel.alpha = 1f;
				Fabric.EventManager.Instance.PostEvent("Sound/Menus/WindowAppear", EventAction.PlaySound);
			} break;

			// Enables input, switches the diagrams to silhouettes, reloads the pet animation and
			// snaps the room, frame and title to their idle values, then signals that the screen
			// transition has finished.
			case State.IDLE: {
				// Enable interactions and show required materials
				TopBar.Instance.allowInput = true;

				for(int i = 0; i < m_diagrams.Count; i++) {
					m_diagrams[i].ShowSilhouette();
				}
				SingleCreatureRoom.Instance.platform.petAnimation.Reload();

				// Ensure correct values
				SingleCreatureRoom.Instance.brightness = ROOM_BRIGHTNESS_IDLE;
				SingleCreatureRoom.Instance.spotlight = 1f;
				m_frameContainer.transform.localPosition = FRAME_END_POSITION;
				m_titleLabel.alpha = 1f;
				m_evolveButton.gameObject.SetActive(true);

				EventManager.RaiseOnMenuScreenTransitionEnded(this);
			} break;

			case State.EVOLVE_FRAME_EXITING: {
				TopBar.Instance.allowInput = false;
			} break;

			case State.EVOLVE_PLATFORM_LOWERING: {
				SingleCreatureRoom.Instance.platform.Animate(PLATFORM_HEIGHT_ANIMATION, STATE_DURATION[(int)m_state]);
			} break;

			case State.EVOLVE_PANNING_UP: {

			} break;

			// Starts the pet's looping stretch animation and the evolution effect as the
			// transformation begins.
			case State.EVOLVE_PET_ANIMATION_BEFORE: {
				SingleCreatureRoom.Instance.platform.petAnimation.Play("stretch", true);
				OSFManager.Instance.Play("osf-pet-evolved", transform);
			} break;

			case State.EVOLVE_PET_ANIMATION_BEFORE_SILHOUETTE: {

			} break;

			// At the peak of the silhouette, the screen flashes and the pet is rebuilt from
			// m_slot.petID, which ApplyEvolution has already set to the evolved pet.
			case State.EVOLVE_PET_ANIMATION_AFTER_SILHOUETTE: {
				// Screen flash?
				Fabric.EventManager.Instance.PostEvent("Sound/Menus/ScreenFlash", EventAction.PlaySound, gameObject);
				MenuFader.Instance.FadeIn(SCREEN_FLASH_DURATION);

				// Re-create!
				SingleCreatureRoom.Instance.platform.petAnimation.Show(PetManager.Instance.GetProperties(m_slot.petID), 1, 2f, m_slot.IsIntroBonusActive(), true);
				SingleCreatureRoom.Instance.platform.petAnimation.color = Color.white;
				SingleCreatureRoom.Instance.platform.petAnimation.Play("wake_up");
			} break;

			case State.EVOLVE_PET_ANIMATION_AFTER: {

			} break;

			case State.EVOLVE_PANNING_DOWN: {

			} break;

			case State.EVOLVE_PLATFORM_RISING: {
				SingleCreatureRoom.Instance.platform.Animate(PLATFORM_HEIGHT_DONE, STATE_DURATION[(int)m_state]);
			} break;

			case State.EVOLVE_DELAY: {

			} break;

			// Locks input and signals the start of the transition before the frame leaves.
			case State.FRAME_EXITING: {
				TopBar.Instance.allowInput = false;
				Fabric.EventManager.Instance.PostEvent("Sound/Menus/WindowDisappear", EventAction.PlaySound);
				EventManager.RaiseOnMenuScreenTransitionStarted(this);
			} break;

			case State.TITLE_FADING: {

			} break;

			case State.APP_RATING: {

			} break;

			// Restores full room brightness with no spotlight before navigating back.
			case State.DONE: {
				SingleCreatureRoom.Instance.brightness = ROOM_BRIGHTNESS_INITIAL;
				SingleCreatureRoom.Instance.spotlight = 0f;
				m_menuManager.Back();
			} break;
		}
	}
}

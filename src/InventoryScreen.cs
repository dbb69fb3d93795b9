using UnityEngine;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Lists the materials from the four grid containers, shows details for the highlighted one and
/// crafts it. Input is accepted only in IDLE.
/// </summary>
public class InventoryScreen : MenuScreen {
	enum State {
		TITLE_APPEARING = 0,
		ELEMENTS_ENTERING,
		IDLE,
		CRAFTING_ANIMATION,
		CRAFTING_ANIMATION_DELAY,
		TITLE_DISAPPEARING,
		ELEMENTS_EXITING,
		DONE
	}

	/// <summary>
	/// Elements start 1640 units below their resting position and slide up to zero.
	/// </summary>
	static readonly Vector3 BOTTOM_ELEMENTS_ANIMATION_START_POS = new Vector3(0.0f, -1640.0f, 0.0f);
	static readonly Vector3 BOTTOM_ELEMENTS_ANIMATION_END_POS = new Vector3(0.0f, 0.0f, 0.0f);

	static readonly string DEFAULT_MATERIAL_ID = "crystal-medium";
	
	/// <summary>
	/// Indexed by (int)State, so entries must follow the enum order. A zero marks a state left by
	/// an event, not by a timer.
	/// </summary>
	static readonly float[] STATE_DURATION = 
						 {0.15f,  // TitleAppearing
						  0.25f,  // ElementsEntering
						  0.0f, // Idle
						  0.0f, // CraftingAnimation
						  0.45f, // CraftingAnimationDelay
						  0.15f, // TitleDisappearing
						  0.25f, // ElementsExiting
						  0.0f};  // Done

	/// <summary>
	/// Every child of these containers becomes one element. The child's name is used as its item
	/// ID.
	/// </summary>
	static readonly string[] CONTAINER_NAMES = {"ContainerCrystalGrid",
												  "ContainerLargeGrid",
											   	  "ContainerMediumGrid",
												  "ContainerSmallGrid"};




	State m_state;
	float m_timer;

	List<InventoryScreenElement> m_elements;
	Dictionary<string, InventoryScreenElement> m_elementsByID;
	EvolutionMaterialProperties m_highlightedMaterial;
	
	UISprite m_detailsIcon;
	UILabel m_detailsTitle;
	UILabel m_detailsDescription;

	UILabel m_titleLabel;
	GameObject m_craftButton;
	Transform m_bottomElementsAnimationContainer;


	protected override void OnInit() {
		m_elements = new List<InventoryScreenElement>();
		m_elementsByID = new Dictionary<string, InventoryScreenElement>();

		// Create elements
		for (int i = 0; i < CONTAINER_NAMES.Length; i++) {
			Transform parentElement = Utils.FindTransform(transform, CONTAINER_NAMES[i]);
			List<Transform> childrenElements = new List<Transform>(parentElement.childCount);

			// Get all child elements
			foreach(Transform t  in parentElement) {
				childrenElements.Add(t);
			}

			// Create an InventoryScreenElement instance for each
			foreach(Transform t  in childrenElements) {
				InventoryScreenElement element = InventoryScreenElement.Create(t, t.name, new InventoryScreenElement.ClickCallback(OnElementClicked));
				// Dictionary.Add throws on a repeated ID, so each item ID must appear only once
				// across all four containers.
				m_elements.Add(element);

				// By ID
				m_elementsByID.Add(element.itemID, element);
			}
		}

		// Elements in details area
		Utils.BindComponent<UISprite>(ref m_detailsIcon, "DetailsIcon", transform);
		Utils.BindComponent<UILabel>(ref m_detailsTitle, "DetailsTitle", transform);
		Utils.BindComponent<UILabel>(ref m_detailsDescription, "DetailsDescription", transform);

		// Title label
		Utils.BindComponent<UILabel>(ref m_titleLabel, "Title", transform);

		// Animation container references
		Utils.BindTransform(ref m_bottomElementsAnimationContainer, "BottomElementsAnimationContainer", transform);

		// Craft button
		Utils.BindGameObject(ref m_craftButton, "CraftButton", transform);

		// Default hightlight
		SetHightlight(DEFAULT_MATERIAL_ID);
	}

	/// <summary>
	/// Uses unscaled time, so the transitions still run while Time.timeScale is zero.
	/// </summary>
	public void Update() {
		if (!m_initialized) return;

		// Allow back button on desktop using escape key
		if (Input.GetKeyDown(KeyCode.Escape) && (m_state ==  State.IDLE) && IsInputEnabled() && TutorialManager.Instance.IsButtonAllowed("TopBarBackButton")) {
			// Escape follows the same rules as the top bar back button: idle, input enabled and
			// allowed by the tutorial.
			OnBackNavigation();
			return;
		}

		// Update timer
		m_timer += Time.unscaledDeltaTime;

		// Do different things depending on current state
		switch(m_state) {
			case State.TITLE_APPEARING: {

				m_titleLabel.alpha = Easing.Apply(0f, 1f, m_timer, STATE_DURATION[(int)m_state], EasingType.IN_QUADRATIC);
		
				// Go to next state after the delay
				if (m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.ELEMENTS_ENTERING);
				}
			} break;

			case State.ELEMENTS_ENTERING: {
				// Bottom elements sliding
				m_bottomElementsAnimationContainer.localPosition = Easing.Apply(BOTTOM_ELEMENTS_ANIMATION_START_POS, BOTTOM_ELEMENTS_ANIMATION_END_POS, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);               

				// Go to next state after the done
				if (m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.IDLE);
				}
			} break;

			case State.IDLE: {
				// Wait for player interaction
			} break;

			// Waits on the highlighted element, so the highlighted ID must be one of the element
			// IDs.
			case State.CRAFTING_ANIMATION: {
				// Go to next state after the animation is done
				if (!m_elementsByID[m_highlightedMaterial.id].animating) {
					SetState(State.CRAFTING_ANIMATION_DELAY);
				}
			} break;

			// Holds input off for 0.45s after the animation before returning to IDLE.
			case State.CRAFTING_ANIMATION_DELAY: {
				// Go to next state after the delay
				if (m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.IDLE);
				}
			} break;

			case State.TITLE_DISAPPEARING: {
				// Title sliding out
				m_titleLabel.alpha = Easing.Apply(1f, 0f, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_QUADRATIC);

		
				// Go to next state after the delay
				if (m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.ELEMENTS_EXITING);
				}
			} break;

			case State.ELEMENTS_EXITING: {
				// Bottom elements sliding
				m_bottomElementsAnimationContainer.localPosition = Easing.Apply(BOTTOM_ELEMENTS_ANIMATION_END_POS, BOTTOM_ELEMENTS_ANIMATION_START_POS, m_timer, STATE_DURATION[(int)m_state], EasingType.OUT_CUBIC);

				// Go to next state after the delay
				if (m_timer >= STATE_DURATION[(int)m_state]) {
					SetState(State.DONE);
				}
			} break;

			case State.DONE: {
			} break;
		}
	}

	protected override void OnShow(string[] param) {
		// Show top bar in back mode - disable input until first state changes this to true
		TopBar.Instance.Show(TopBar.Mode.BACK);
		// Top bar input stays off until the IDLE state turns it back on.
		TopBar.Instance.allowInput = false;
		
		// Make sure the region map is hidden
		RegionMap.Instance.Hide();
		
		// Amounts may have changed while the screen was hidden.
		foreach(InventoryScreenElement element in m_elements) {
			element.Refresh();
		}

		//analytics
		AnalyticsManager.Instance.Report("inventory-screen-shown");
		
		SetState(State.TITLE_APPEARING);
	}
	
	protected override void OnHide() {
		// nothing to do
	}
	
	/// <summary>
	/// Buttons count only in IDLE with input enabled and the tutorial allowing this button name.
	/// </summary>
	protected override void OnButtonClicked(string name) {
		// Ignore if not idle
		if (m_state != State.IDLE || !IsInputEnabled() || !TutorialManager.Instance.IsButtonAllowed(name)) return;

		// Handle new button click
		switch(name) {
			// Crafting happens only if the popup closes without being canceled.
			case "CraftButton": {
				// Do it! ^-^
				PopupManager.Instance.Show("CraftingPopup", OnCraftingPopupClosed, m_highlightedMaterial.id);
			} break;
		}
	}

	private void OnElementClicked(InventoryScreenElement element) {
		if (m_state == State.IDLE && TutorialManager.Instance.IsButtonAllowed(element.itemID) && IsInputEnabled()) {
			SetHightlight(element.itemID);
			EventManager.RaiseOnMenuButtonPressed(this, element.itemID);
		}
	}

	/// <summary>
	/// Highlights only the element with a matching ID, so an unknown ID leaves none highlighted. A
	/// null material hides the details, and the craft button needs a material that has a crafting
	/// recipe.
	/// </summary>
	private void SetHightlight(string id) {
		// Highlight button with this ID, undo highlight to others
		foreach(InventoryScreenElement element in m_elements) {
			element.highlight = (element.itemID == id);
		}

		// Get material properties
		m_highlightedMaterial = EvolutionMaterialManager.Instance.GetProperties(id);
		if (m_highlightedMaterial != null) {
			// Set icon
			m_detailsIcon.spriteName = m_highlightedMaterial.menuImage;
			
			// Set title
			m_detailsTitle.text = StringManager.Instance.GetString(m_highlightedMaterial.name);
			
			// Set description
			m_detailsDescription.text = StringManager.Instance.GetString(m_highlightedMaterial.description);

			m_detailsIcon.gameObject.SetActive(true);
			m_detailsTitle.gameObject.SetActive(true);
			m_detailsDescription.gameObject.SetActive(true);
		} else {
			m_detailsIcon.gameObject.SetActive(false);
			m_detailsTitle.gameObject.SetActive(false);
			m_detailsDescription.gameObject.SetActive(false);
		}
		// Enable/disable craft button
		m_craftButton.SetActive(m_highlightedMaterial != null && m_highlightedMaterial.crafting != null);
	}
	
	/// <summary>
	/// Returns true only once the exit has finished. From IDLE it starts the exit sequence; other
	/// states ignore the request.
	/// </summary>
	public override bool OnBackNavigation() {
		// Ignore if already done
		if (m_state == State.DONE) return true;
		
		// Do different things depending on current state
		if (m_state == State.IDLE) {
			SetState(State.TITLE_DISAPPEARING);
		}
		return false;
	}

	//------------------------------------------------------------------------//
	// INTERNAL																  //
	//------------------------------------------------------------------------//
	
	private void OnCraftingPopupClosed(bool canceled, string[] param) {
		// A canceled popup leaves the screen in IDLE.
		if (!canceled) {
			// Spend gold and start crafting sequence
			ApplyCrafting();
			SetState(State.CRAFTING_ANIMATION);
		}
	}

	/// <summary>
	/// Does nothing without a recipe or with too little gold. Inventory and gold change before the
	/// crafted event and the save, so the saved profile holds every change.
	/// </summary>
	private void ApplyCrafting() {
		if (m_highlightedMaterial == null || m_highlightedMaterial.crafting == null) return;
		// Gold equal to the cost is enough.
		if (Profile.Instance.player.gold < m_highlightedMaterial.crafting.goldCost) return;

		// Save evolution materials ids - used for analytics
		StringBuilder usedEvolutionMaterials = new StringBuilder();
		
		// Remove evo materials from inventory
		foreach(KeyValuePair<string, int> pair in m_highlightedMaterial.crafting.requiredMaterials) {
			// Builds "id:amount," per ingredient, for example two of x and one of y give
			// "x:2,y:1," with a trailing comma.
			usedEvolutionMaterials.AppendFormat("{0}:{1},", pair.Key, pair.Value);
			Profile.Instance.inventory.SetAmount(pair.Key, Profile.Instance.inventory.GetAmount(pair.Key) - pair.Value);
		}

		// Add new crafted material to the inventory
		Profile.Instance.inventory.SetAmount(m_highlightedMaterial.id, Profile.Instance.inventory.GetAmount(m_highlightedMaterial.id) + 1);

		// Spend gold for crafting
		Profile.Instance.player.gold -= m_highlightedMaterial.crafting.goldCost;
		
		// Notify gameplay
		EventManager.RaiseOnEvolutionMaterialCrafted(m_highlightedMaterial.id);
		
		// Persist progression changes
		Profile.Instance.Save();

		//analytics
		AnalyticsManager.Instance.Report("gold-spent", new Dictionary<string, string>() {
											  {"amount", m_highlightedMaterial.crafting.goldCost.ToString()},
											  {"sourceScreen", gameObject.name},
											  {"sourceButton", "CraftButton"}});


		//analytics
		AnalyticsManager.Instance.Report("crafting-successful", new Dictionary<string, string>() {
									  	 {"materialID", m_highlightedMaterial.id},
									  	 {"goldCost", m_highlightedMaterial.crafting.goldCost.ToString()},
									  	 {"usedEvoMaterials", usedEvolutionMaterials.ToString()}});
	}

	/// <summary>
	/// Resetting the timer makes each duration count from state entry. Each case sets the starting
	/// pose so the easing begins from known values.
	/// </summary>
	private void SetState(State state) {
		// Change to new state
		m_state = state;
		m_timer = 0.0f;
		
		// Do different things depending on current state
		switch(m_state) {
			case State.TITLE_APPEARING: {
				// Title sliding out
				m_titleLabel.alpha = 0f;
				
				// Bottom elements sliding
				m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_START_POS;               
			} break;
			
			case State.ELEMENTS_ENTERING: {
				// Title sliding out
				m_titleLabel.alpha = 1f;									

				// Bottom elements sliding
				m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_START_POS;
								
				// Sound FX
				Fabric.EventManager.Instance.PostEvent("Sound/Menus/WindowAppear");
			} break;
			
			// The only state that turns top bar input back on and reports the transition as ended.
			case State.IDLE: {
				// Enable top bar input
				TopBar.Instance.allowInput = true;
				
				// Title sliding out
				m_titleLabel.alpha = 1f;
				
				// Bottom elements sliding
				m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_END_POS; 

				EventManager.RaiseOnMenuScreenTransitionEnded(this);
			} break;

			// Update stays here until the element reports its animation finished.
			case State.CRAFTING_ANIMATION: {
				// Disable top bar input
				TopBar.Instance.allowInput = false;
				
				// Notify start transition animation
				EventManager.RaiseOnMenuScreenTransitionStarted(this);

				// Start crafting animation on the highlighted element
				m_elementsByID[m_highlightedMaterial.id].Animate();
			} break;
			
			// Crafting changed the amounts, so every element is refreshed, not just the crafted
			// one.
			case State.CRAFTING_ANIMATION_DELAY: {
				// Some new element may become available now, refresh elements!
				foreach(InventoryScreenElement element in m_elements) {
					element.Refresh();
				}
			} break;

			case State.TITLE_DISAPPEARING: {
				// Disable top bar input					  
				TopBar.Instance.allowInput = false;

				// Sound FX
				Fabric.EventManager.Instance.PostEvent("Sound/Menus/WindowDisappear");
				
				// Notify start transition animation
				EventManager.RaiseOnMenuScreenTransitionStarted(this);
			} break;
			
			case State.ELEMENTS_EXITING: {
				// Title sliding out
				m_titleLabel.alpha = 0f;
			} break;
			
			// The exit finishes by returning to the previous menu stack state.
			case State.DONE: {
				// Hide title
				m_titleLabel.alpha = 0f;
				
				// Hide bottom elements
				m_bottomElementsAnimationContainer.localPosition = BOTTOM_ELEMENTS_ANIMATION_START_POS;
								
				// Go back to last menu stack state
				MenuManager.Instance.Back();
			} break;
		}
	}
}

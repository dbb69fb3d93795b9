using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lists the evolution materials for the roster slot whose index is passed as the first param.
/// </summary>
public class MissingEvoMaterialsPopup : PopupBase {
	private ProfileRoster.Slot m_slot;
	private PetProperties m_petProperties;
	
	// Materials
	private UIGrid m_requiredMaterialsGrid;
	private EvolutionScreenRequiredMaterial[] m_requiredMaterialElements;
	
	protected override void OnInit() {
		Utils.BindComponent<UIGrid>(ref m_requiredMaterialsGrid, "RequiredMaterialsGrid", this.transform);
		
		// Materials
		m_requiredMaterialElements = new EvolutionScreenRequiredMaterial[3];
		for(int i = 0; i < 3; i++) {
			m_requiredMaterialElements[i] = EvolutionScreenRequiredMaterial.Create(m_requiredMaterialsGrid.transform);
		}
	}
	
	protected override void OnShow(string[] param) {
		// Get refs to needed data
		if(param != null && param.Length > 0 && !string.IsNullOrEmpty(param[0])) {
			// Invariant culture so the index parses the same on every device locale; bad text
			// throws.
			int slotIdx = int.Parse(param[0], System.Globalization.CultureInfo.InvariantCulture);
			
			 m_slot = Profile.Instance.roster.GetSlot(slotIdx);
			m_petProperties = PetManager.Instance.GetProperties(m_slot.petID);
			
			// Refresh required materials
			RefreshRequiredMaterials();
		}
	}
	
	protected override void OnHide() {
	}
	
	protected override void OnUpdate() {
		if(Input.GetKeyDown(KeyCode.Escape)) {
			// Callback manager and get back
			if(m_callback != null) m_callback(true, null);
			m_popupManager.Back();
			EventManager.RaiseOnPopupButtonPressed(this, "CloseButton");
		}
	}
	
	protected override void OnButtonClicked(string name) {
		switch(name) {
			case "CloseButton":
			case "ConfirmButton": {
				// Callback manager and get back
				if(m_callback != null) m_callback(true, null);
				m_popupManager.Back();
			} break;
		}
	}
	
	/// <summary>
	/// Refresh list of materials required for pet evolution.
	/// </summary>
	private void RefreshRequiredMaterials() {
		// Hide all evo requirement rows
		for(int i = 0; i < m_requiredMaterialElements.Length; i++) {
			m_requiredMaterialElements[i].Hide();
		}
		
		// We assume there is at least one required evo material, because otherwise we won't 
		// be starting the evolution at all.
		if(m_petProperties.evolution != null && m_petProperties.evolution.requiredMaterials.Count > 0) {
			int i = 0;
			foreach(KeyValuePair<string, int> entry in m_petProperties.evolution.requiredMaterials) {
				m_requiredMaterialElements[i++].Show(entry.Key, entry.Value);
			}
		}
		// Grid reposition is requested so hidden rows leave no gaps.
		m_requiredMaterialsGrid.repositionNow = true;
	}
}

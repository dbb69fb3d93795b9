using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Crafting material during popup.
/// </summary>
public class CraftingPopup : PopupBase
{

	// Private attributes.
	private EvolutionMaterialProperties m_evoMaterialProperties = null;

	// UI Elements.
	private UILabel				m_captionLabel;
	private UISprite			m_evoMaterialIcon;
	private UIGrid				m_requiredMaterialsGrid;
	private EvolutionScreenRequiredMaterial[]	m_requiredMaterialElements;
	private UIButton			m_craftButton;
	private UILabel				m_craftPriceLabel;


	/// <summary>
	/// Called once while initialization state.
	/// </summary>
	protected override void OnInit()
	{
		// Find ui components.
		Utils.BindComponent<UILabel>(ref m_captionLabel, "CaptionLabel", transform);
		Utils.BindComponent<UISprite>(ref m_evoMaterialIcon, "EvoMaterialIcon", transform);
		Utils.BindComponent<UIGrid>(ref m_requiredMaterialsGrid, "RequiredMaterialsGrid", transform);
		Utils.BindComponent<UIButton>(ref m_craftButton, "CraftButton", transform);
		Utils.BindComponent<UILabel>(ref m_craftPriceLabel, "PriceLabel", m_craftButton.transform);

		// Create required material elements
		m_requiredMaterialElements = new EvolutionScreenRequiredMaterial[3];
		for(int i = 0; i < 3; i++)
		{
			m_requiredMaterialElements[i] = EvolutionScreenRequiredMaterial.Create(m_requiredMaterialsGrid.transform);
		} // End of for().
	} // End of OnInit().


	/// <summary>
	/// Populates this popup with a set of data.
	/// </summary>
	/// <param name="param">Some information to help set up this popup.</param>
	protected override void OnShow(string[] param)
	{
		if(param != null && param.Length > 0 && !string.IsNullOrEmpty(param[0]))
		{
			// Find properties.
			m_evoMaterialProperties = EvolutionMaterialManager.Instance.GetProperties(param[0]);
			
			// Populate.
			m_evoMaterialIcon.spriteName = m_evoMaterialProperties.menuImage;
			m_captionLabel.text = string.Format(StringManager.Instance.GetString("POPUP_CRAFTING_CAPTION"), StringManager.Instance.GetString(m_evoMaterialProperties.name));
			m_craftPriceLabel.text = string.Format("{0:n0}", m_evoMaterialProperties.crafting.goldCost);
			m_craftButton.isEnabled = CanCraft();
			RefreshRequiredMaterials();
		} // End of if().
	} // End of OnShow().


	/// <summary>
	/// Function called when the popup's parent game object is inactivated.
	/// </summary>
	protected override void OnHide()
	{
	} // End of OnHide().


	/// <summary>
	/// Update this instance.
	/// </summary>
	protected override void OnUpdate()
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
	} // End of OnUpdate().


	/// <summary>
	/// Raises the button clicked event.
	/// </summary>
	/// <param name="name">The name of the button pressed.</param>
	protected override void OnButtonClicked(string name)
	{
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

			case "CraftButton":
			{
				// Check for gold.
				if(Profile.Instance.player.gold < m_evoMaterialProperties.crafting.goldCost)
				{
					PopupManager.Instance.Show("NoGoldPopup", OnNoGoldPopupClosed, (m_evoMaterialProperties.crafting.goldCost - Profile.Instance.player.gold).ToString());
					AnalyticsManager.Instance.Report("crafting-failed", new Dictionary<string, string>
					{
						{ "reason", "insufficient-gold" },
						{ "materialID", m_evoMaterialProperties.id	},
						{ "goldCost", m_evoMaterialProperties.crafting.goldCost.ToString() },
						{ "missingGold",(m_evoMaterialProperties.crafting.goldCost - Profile.Instance.player.gold).ToString() }
					});
				} // End of if().
				else
				{
					// Trigger callback.
					if(m_callback != null)
					{
						// false means not cancelled: the caller performs the craft once the popup
						// goes back.
						m_callback(false, null);
					} // End of if().

					m_popupManager.Back();
				} // End of if().
			} break;
		} // End of switch().
	} // End of OnButtonClicked().


	/// <summary>
	/// Refreshs the required materials.
	/// </summary>
	private void RefreshRequiredMaterials()
	{
		// Hide and populate.
		for(int i = 0; i < m_requiredMaterialElements.Length; i++)
		{
			m_requiredMaterialElements[i].Hide();
		} // End of for().
		// Required materials fill at most three slots; a recipe with more would index past the
		// array.
		if(m_evoMaterialProperties.crafting != null && m_evoMaterialProperties.crafting.requiredMaterials.Count > 0)
		{
			int i = 0;
			foreach(KeyValuePair<string , int> mat in m_evoMaterialProperties.crafting.requiredMaterials)
			{
				m_requiredMaterialElements[i++].Show(mat.Key, mat.Value);
			} // End of foreach().
		} // End of if().
		m_requiredMaterialsGrid.repositionNow = true;
	} // End of RefreshRequiredMaterials().


	/// <summary>
	/// Check whether or not the player has the necessary materials.
	/// </summary>
	/// <returns><c>true</c> if this instance can craft; otherwise, <c>false</c>.</returns>
	private bool CanCraft()
	{
		// Check materials.
		if(m_evoMaterialProperties.crafting != null && m_evoMaterialProperties.crafting.requiredMaterials.Count > 0)
		{
			// Iterate materials.
			foreach(KeyValuePair<string , int> mat in m_evoMaterialProperties.crafting.requiredMaterials)
			{
				// Check against player inventory.
				if(Profile.Instance.inventory.GetAmount(mat.Key) < mat.Value)
				{
					return false;
				} // End of if().
			} // End of foreach().

			// All checked.
			return true;
		} // End of if().

		// No materials required.
		return true;
	} // End if CanCraft().


	/// <summary>
	/// Raises the no gold popup closed event.
	/// </summary>
	/// <param name='canceled'>If set to <c>true</c> canceled.</param>
	/// <param name='param'>Parameter.</param>
	private void OnNoGoldPopupClosed(bool canceled, string[] param)
	{
		// Trigger callback.
		if(m_callback != null)
		{
			// If the player has enough gold, proceed, otherwise cancel.
			if(!canceled && Profile.Instance.player.gold >= m_evoMaterialProperties.crafting.goldCost)
			{
				m_callback(false, null);
			} // End of if().
			else
			{
				m_callback(true, null);
			} // End of else.
		} // End of if().
		m_popupManager.Back();
	} // End of OnNoGoldPopupClosed().

} // End of class.

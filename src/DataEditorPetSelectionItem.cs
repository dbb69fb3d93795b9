/*
 * One row of a pet list in the data editor. Awake finds each widget inside the child named for its
 * field. SetData fills those widgets from a PetProperties, listing enum names and all pet ids in
 * the popup lists, and names the row's buttons after the pet id.
 */
using System;
using UnityEngine;

public class DataEditorPetSelectionItem : MonoBehaviour
{
	public string m_origId;

	public UIInput m_idInput;

	public UIPopupList m_elementList;

	public UIPopupList m_rarityList;

	public UIPopupList m_rarityCapList;

	public UIInput m_dragInput;

	public UIInput m_manaInput;

	public UIInput m_specialAttackMinInput;

	public UIInput m_specialAttackMaxInput;

	public UIInput m_evolutionCostInput;

	public UIPopupList m_evolvesToList;

	public UIButton m_requiredPetsButton;

	public UIButton m_levelsButton;

	public UIButton m_moreButton;

	/// <summary>
	/// Each field takes the first matching component under its named child. Awake must run before
	/// SetData, which uses every widget except the mana and special-attack inputs.
	/// </summary>
	public void Awake()
	{
		m_idInput = Utils.FindGameObject(base.transform, "Id").GetComponentInChildren<UIInput>();
		m_elementList = Utils.FindGameObject(base.transform, "Element").GetComponentInChildren<UIPopupList>();
		m_rarityList = Utils.FindGameObject(base.transform, "Rarity").GetComponentInChildren<UIPopupList>();
		m_rarityCapList = Utils.FindGameObject(base.transform, "RarityCap").GetComponentInChildren<UIPopupList>();
		m_dragInput = Utils.FindGameObject(base.transform, "Drag").GetComponentInChildren<UIInput>();
		m_manaInput = Utils.FindGameObject(base.transform, "Mana").GetComponentInChildren<UIInput>();
		m_specialAttackMinInput = Utils.FindGameObject(base.transform, "SpecialAttackMin").GetComponentInChildren<UIInput>();
		m_specialAttackMaxInput = Utils.FindGameObject(base.transform, "SpecialAttackMax").GetComponentInChildren<UIInput>();
		m_evolutionCostInput = Utils.FindGameObject(base.transform, "EvolutionCost").GetComponentInChildren<UIInput>();
		m_evolvesToList = Utils.FindGameObject(base.transform, "EvolvesTo").GetComponentInChildren<UIPopupList>();
		m_requiredPetsButton = Utils.FindGameObject(base.transform, "RequiredPets").GetComponentInChildren<UIButton>();
		m_levelsButton = Utils.FindGameObject(base.transform, "Levels").GetComponentInChildren<UIButton>();
		m_moreButton = Utils.FindGameObject(base.transform, "More").GetComponentInChildren<UIButton>();
	}

	public void SetData(PetProperties properties)
	{
		m_idInput.value = properties.id;
		// Keeps the id as loaded, separate from m_idInput, whose text the user can change.
		m_origId = properties.id;
		// Each enum popup lists every name and selects the pet's current value, the same way the
		// edit screen's general area does.
		m_elementList.Clear();
		for (int i = 0; i < Enum.GetValues(typeof(Character.ElementalType)).Length; i++)
		{
			string text = Enum.GetNames(typeof(Character.ElementalType))[i];
			m_elementList.AddItem(text);
			if (text == properties.elementalType.ToString())
			{
				m_elementList.value = text;
			}
		}
		m_rarityList.Clear();
		for (int j = 0; j < Enum.GetValues(typeof(Pet.Rarity)).Length; j++)
		{
			string rarityName = Enum.GetNames(typeof(Pet.Rarity))[j];
			m_rarityList.AddItem(rarityName);
			if (rarityName == properties.rarity.ToString())
			{
				m_rarityList.value = rarityName;
			}
		}
		m_rarityCapList.Clear();
		for (int k = 0; k < Enum.GetValues(typeof(Pet.Rarity)).Length; k++)
		{
			string rarityCapName = Enum.GetNames(typeof(Pet.Rarity))[k];
			m_rarityCapList.AddItem(rarityCapName);
			if (rarityCapName == properties.rarityCap.ToString())
			{
				m_rarityCapList.value = rarityCapName;
			}
		}
		m_dragInput.value = properties.drag.ToString();
		m_evolvesToList.Clear();
		// Every known pet id is offered as an evolution target. The current target is selected
		// only when the pet has an evolution.
		string[] ids = PetManager.Instance.ids;
		foreach (string petId in ids)
		{
			m_evolvesToList.AddItem(petId);
			if (properties.evolution != null && petId == properties.evolution.evolvesTo)
			{
				m_evolvesToList.value = petId;
			}
		}
		// Without an evolution the cost shows 0, and the evolves-to list is not given a value by
		// this pet.
		if (properties.evolution != null)
		{
			m_evolutionCostInput.value = properties.evolution.goldCost.ToString();
		}
		else
		{
			m_evolutionCostInput.value = "0";
		}
		// Button names embed the pet id after an underscore, such as ButtonLevels_ followed by the
		// id. A click handler that receives only the name can then tell which row was pressed.
		m_requiredPetsButton.name = $"ButtonRequiredPets_{properties.id}";
		m_levelsButton.name = $"ButtonLevels_{properties.id}";
		m_moreButton.name = $"ButtonMore_{properties.id}";
	}
}

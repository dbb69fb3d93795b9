/*
 * Fills three popup slots with a player's best pets by critical chance, by damage and by health.
 * Init binds each slot's name label, portrait container and value label, and creates a portrait
 * that does not respond to clicks. Show sorts the profile's pet list in place and then runs the
 * three scans in turn. Each scan skips pets that have no properties or are placeholders, and the
 * slot shows the winner's name, portrait and value.
 */
using UnityEngine;
using PlayerProfile = PublicProfile;

public class PlayerProfilePopupPets : MonoBehaviour
{
	private UILabel						m_criticalNameLabel;
	private Transform					m_criticalPortraitContainer;
	private MenuGenericPetPortrait		m_criticalPortrait;
	private UILabel						m_criticalValueLabel;
	
	private UILabel						m_damageNameLabel;
	private Transform					m_damagePortraitContainer;
	private MenuGenericPetPortrait		m_damagePortrait;
	private UILabel						m_damageValueLabel;
	
	private UILabel						m_healthNameLabel;
	private Transform					m_healthPortraitContainer;
	private MenuGenericPetPortrait		m_healthPortrait;
	private UILabel						m_healthValueLabel;
	
	public void Init()
	{
		Utils.BindComponent(ref m_criticalNameLabel, "CriticalNameLabel", transform);
		Utils.BindTransform(ref m_criticalPortraitContainer, "CriticalPortraitContainer", transform);
		Utils.BindComponent(ref m_criticalValueLabel, "CriticalValueLabel", transform);
		
		m_criticalPortrait = MenuGenericPetPortrait.Create(m_criticalPortraitContainer, MenuGenericPetPortrait.DisplayOptions.DEFAULT);
		m_criticalPortrait.clickCallback = null;
		
		Utils.BindComponent(ref m_damageNameLabel, "DamageNameLabel", transform);
		Utils.BindTransform(ref m_damagePortraitContainer, "DamagePortraitContainer", transform);
		Utils.BindComponent(ref m_damageValueLabel, "DamageValueLabel", transform);
		
		m_damagePortrait = MenuGenericPetPortrait.Create(m_damagePortraitContainer, MenuGenericPetPortrait.DisplayOptions.DEFAULT);
		m_damagePortrait.clickCallback = null;
		
		Utils.BindComponent(ref m_healthNameLabel, "HealthNameLabel", transform);
		Utils.BindTransform(ref m_healthPortraitContainer, "HealthPortraitContainer", transform);
		Utils.BindComponent(ref m_healthValueLabel, "HealthValueLabel", transform);
		
		m_healthPortrait = MenuGenericPetPortrait.Create(m_healthPortraitContainer, MenuGenericPetPortrait.DisplayOptions.DEFAULT);
		m_healthPortrait.clickCallback = null;
	}
	
	public void Show(bool isSelf, PlayerProfile profile)
	{
		if (profile == null || profile.pets == null || profile.pets.Count <= 0)
		{
			Debug.LogWarningFormat("No 'pets' entry found for player profile");
			
			gameObject.SetActive(false);
			return;
		}
		
		// The sort changes the profile's own list, ordering it by id, level, critical chance and
		// then intro bonus; because the scans replace on ties, a tie goes to the pet that comes
		// later in this order.
		profile.pets.Sort(ComparePublicProfilePets);
		
		RefreshBestCritical(profile);
		RefreshBestDamage(profile);
		RefreshBestHealth(profile);
		
		gameObject.SetActive(true);
	}
	
	public void Hide()
	{
		m_criticalPortrait.Hide();
		m_damagePortrait.Hide();
		m_healthPortrait.Hide();
		
		gameObject.SetActive(false);
	}
	
	private void RefreshBestCritical(PlayerProfile profile)
	{
		// Starting from pets[0] means that if every pet is skipped, the slot shows the first
		// sorted pet with that pet's values.
		PlayerProfile.Pet	pet = profile.pets[0];
		bool				found = false;
		
		foreach (PlayerProfile.Pet item in profile.pets)
		{
			PetProperties	petProperties = PetManager.Instance.GetProperties(item.id);
			
			if (petProperties == null || petProperties.placeholder)
			{
				continue;
			}
			
			// The first valid pet is always taken, whatever its chance; after that, an equal or
			// higher chance replaces it.
			if (!found || item.criticalHitChance >= pet.criticalHitChance)
			{
				pet = item;
				found = true;
			}
		}
		
		PetProperties	properties = PetManager.Instance.GetProperties(pet.id);
		
		m_criticalNameLabel.text = properties != null ? StringManager.Instance.GetString(properties.resources.name) : string.Empty;
		m_criticalPortrait.Show(pet.id, pet.level, pet.introBonus);
		// A chance of 0.125 shows as "12.5%"; the format keeps at most one decimal place.
		m_criticalValueLabel.text = string.Format("{0:0.#}%", pet.criticalHitChance * 100.0f);
	}
	
	private void RefreshBestDamage(PlayerProfile profile)
	{
		PlayerProfile.Pet	pet = profile.pets[0];
		// Because damage starts at 0, the first valid pet with zero or more damage replaces the
		// pets[0] fallback; if all pets are skipped, the label shows 0.
		float				damage = 0.0f;
		
		foreach (PlayerProfile.Pet item in profile.pets)
		{
			PetProperties	petProperties = PetManager.Instance.GetProperties(item.id);
			
			if (petProperties == null || petProperties.placeholder)
			{
				continue;
			}
			
			// The pet's level indexes the levels table, so a level outside the table throws; with
			// the intro bonus, base damage 200 and a factor of 1.5 give 300.
			float	petDamage = petProperties.levels[item.level].damage * (item.introBonus ? Config.Instance.GetValue<float>("PetIntroBonusDamageFactor") : 1.0f);
			
			if (petDamage >= damage)
			{
				pet = item;
				
				damage = petDamage;
			}
		}
		
		PetProperties	properties = PetManager.Instance.GetProperties(pet.id);
		
		m_damageNameLabel.text = properties != null ? StringManager.Instance.GetString(properties.resources.name) : string.Empty;
		m_damagePortrait.Show(pet.id, pet.level, pet.introBonus);
		// The damage is rounded to a whole number for display, so 123.6 shows as 124.
		m_damageValueLabel.text = string.Format("{0}", Mathf.RoundToInt(damage));
	}
	
	private void RefreshBestHealth(PlayerProfile profile)
	{
		PlayerProfile.Pet	pet = profile.pets[0];
		float				health = 0.0f;
		
		foreach (PlayerProfile.Pet item in profile.pets)
		{
			PetProperties	petProperties = PetManager.Instance.GetProperties(item.id);
			
			if (petProperties == null || petProperties.placeholder)
			{
				continue;
			}
			
			// Hit points are computed the same way as damage, using the hit-points factor from the
			// config instead.
			float	petHealth = petProperties.levels[item.level].hitPoints * (item.introBonus ? Config.Instance.GetValue<float>("PetIntroBonusHitPointsFactor") : 1.0f);
			
			if (petHealth >= health)
			{
				pet = item;
				
				health = petHealth;
			}
		}
		
		PetProperties	properties = PetManager.Instance.GetProperties(pet.id);
		
		m_healthNameLabel.text = properties != null ? StringManager.Instance.GetString(properties.resources.name) : string.Empty;
		m_healthPortrait.Show(pet.id, pet.level, pet.introBonus);
		m_healthValueLabel.text = string.Format("{0}", Mathf.RoundToInt(health));
	}
	
	/// <summary>
	/// Orders pets by id, then level, then critical chance, then intro bonus, with false before
	/// true.
	/// </summary>
	private int ComparePublicProfilePets(PlayerProfile.Pet a, PlayerProfile.Pet b)
	{
		if (a.id != b.id)
		{
			return a.id.CompareTo(b.id);
		}
		if (a.level != b.level)
		{
			return a.level.CompareTo(b.level);
		}
		if (a.criticalHitChance != b.criticalHitChance)
		{
			return a.criticalHitChance.CompareTo(b.criticalHitChance);
		}
		
		return a.introBonus.CompareTo(b.introBonus);
	}
}

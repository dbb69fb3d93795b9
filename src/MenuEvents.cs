/*
 * Builds and fills two reward widgets from prefabs: MenuEventReward for event rewards and
 * MenuMissionReward for mission rewards. Each one is made through its static Create. Create
 * instantiates the prefab under a parent, adds the component and binds its child widgets by name,
 * so Show should only be called on an instance made this way. Show looks up a reward by ID in
 * RewardsManager, picks one kind of reward to display, sets an icon sprite and an optional counter
 * label, and then activates the object; Hide deactivates it. MenuEventReward can also show one
 * entry of an explicit display list, or a pet through a lazily created MenuPetReward.
 */
using UnityEngine;
using System;
using System.IO;

/// <summary>
/// Shows one reward in one of three layouts: a specific pet, a random pet capsule, or an icon with
/// a counter. Each display path sets all three containers, so after any Show that doesn't hide,
/// exactly one of them is active.
/// </summary>
[SelectionBase]
public class MenuEventReward : MonoBehaviour
{
	const string GOLD_ICON_NAME = "UI_Reward_Gold_Icon";
	const string CREDITS_ICON_NAME = "UI_Reward_Credits_Icon";
	const string STAMINA_ICON_NAME = "UI_Reward_Stamina_Icon";
	const string XP_ICON_NAME = "UI_Reward_XP_Icon";
	const string PREFAB_PATH = "Prefabs/UI/General/MenuEventReward";

	GameObject m_petRewardContainer;
	GameObject m_nonPetRewardContainer;
	GameObject m_randomPetRewardContainer;
	/// <summary>
	/// Created the first time a pet reward is shown and reused by later calls, so repeated Show
	/// calls on one widget don't stack pet objects.
	/// </summary>
	MenuPetReward m_petReward;
	UISprite m_currencyIcon;
	UISprite m_evoMaterialIcon;
	UISprite m_counterBackground;
	UILabel m_counterLabel;
	UITexture m_capsuleStandard;
	UITexture m_capsulePremium;

	public static MenuEventReward Create(Transform parent)
	{
		// The component is added here, and Init runs right after it so the fields are bound before
		// any Show can use them.
		var itemObject = UnityEngine.Object.Instantiate(Utils.GetResource(PREFAB_PATH, true) as GameObject) as GameObject;
		itemObject.transform.parent = parent;
		// Local position and scale are reset after reparenting, so the widget sits at the parent's
		// origin at unit scale.
		itemObject.transform.localPosition = Vector3.zero;
		itemObject.transform.localScale = Vector3.one;

		var reward = itemObject.AddComponent<MenuEventReward>();
		reward.Init();

		return reward;
	}

	public void Show(string rewardID, int index = 0, float goldMultiplier = 1f)
	{
		RewardProperties props = RewardsManager.Instance.GetProperties(rewardID);
		// A display list that exists but is too short for index hides the widget; for example, two
		// entries with index 2 hides it. When there is no display list, index is not checked here.
		if (props == null || (props.display != null && index >= props.display.Count))
		{
			Hide();
			return;
		}

		// Without a display list, the reward's own fields decide what is shown.
		if (props.display == null)
		{
			ShowImplicit(props, index, goldMultiplier);
		}
		else
		{
			ShowExplicit(props, index, goldMultiplier);
		}

		// The object is activated only after its content has been set.
		gameObject.SetActive(true);
	}

	public void Show(RewardDisplayProperties display)
	{
		// A zero or negative count hides the widget for every display type, pets included.
		if (display == null || display.count <= 0)
		{
			Hide();
			return;
		}

		ShowExplicit(display);
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	void Init()
	{
		Utils.BindGameObject(ref m_petRewardContainer, "PetRewardContainer", transform);
		Utils.BindGameObject(ref m_nonPetRewardContainer, "NonPetRewardContainer", transform);
		Utils.BindGameObject(ref m_randomPetRewardContainer, "RandomPetRewardContainer", transform);
		Utils.BindComponent<UISprite>(ref m_currencyIcon, "CurrencyIcon", transform);
		Utils.BindComponent<UISprite>(ref m_evoMaterialIcon, "EvoMaterialIcon", transform);
		Utils.BindComponent<UISprite>(ref m_counterBackground, "CounterBackground", transform);
		Utils.BindComponent<UILabel>(ref m_counterLabel, "CounterLabel", transform);
		// The capsule textures are looked up under the random-pet container, so that container
		// must already be bound by the lines above.
		Utils.BindComponent<UITexture>(ref m_capsuleStandard, "CapsuleStandard", m_randomPetRewardContainer.transform);
		Utils.BindComponent<UITexture>(ref m_capsulePremium, "CapsulePremium", m_randomPetRewardContainer.transform);
	}

	void ShowExplicit(RewardProperties props, int index, float goldMultiplier = 1f)
	{
		ShowExplicit(props.display[index], goldMultiplier);
	}

	/// <summary>
	/// Branches on display.type. Non-pet types set an icon and a counter. The gold count is scaled
	/// and rounded: 150 with multiplier 1.5 gives 225, and 101 with 0.5 gives 50.5, which
	/// Mathf.RoundToInt rounds to the even value 50.
	/// </summary>
	void ShowExplicit(RewardDisplayProperties display, float goldMultiplier = 1f)
	{
		if(display.type == RewardDisplayProperties.Type.SPECIFIC_PET)
		{
			m_petRewardContainer.SetActive(true);
			m_nonPetRewardContainer.SetActive(false);
			m_randomPetRewardContainer.SetActive(false);
			// Pet
			if (m_petReward == null)
			{
				// The pet widget is parented under the pet container, so it is hidden whenever
				// that container is switched off.
				m_petReward = MenuPetReward.Create(m_petRewardContainer.transform);
			}
			m_petReward.Show(display.id);
		}
		else if(display.type == RewardDisplayProperties.Type.RANDOM_PET_STANDARD || display.type == RewardDisplayProperties.Type.RANDOM_PET_PREMIUM) {
			m_petRewardContainer.SetActive(false);
			m_nonPetRewardContainer.SetActive(false);
			m_randomPetRewardContainer.SetActive(true);
			// Exactly one of the two capsule textures is visible, chosen by the type.
			m_capsuleStandard.gameObject.SetActive(display.type == RewardDisplayProperties.Type.RANDOM_PET_STANDARD);
			m_capsulePremium.gameObject.SetActive(display.type == RewardDisplayProperties.Type.RANDOM_PET_PREMIUM);
		}
		else
		{
			int counterValue = 0;
			m_petRewardContainer.SetActive(false);
			m_nonPetRewardContainer.SetActive(true);
			m_randomPetRewardContainer.SetActive(false);

			if(display.type == RewardDisplayProperties.Type.EVOLUTION_MATERIAL)
			{
				// Evolution Material
				var evoMatProp = EvolutionMaterialManager.Instance.GetProperties(display.id);
				// If no evolution material matches the id, the counter stays 0 and is hidden. The
				// two icons then keep the active state from the previous Show.
				if(evoMatProp != null)
				{
					m_evoMaterialIcon.gameObject.SetActive(true);
					m_currencyIcon.gameObject.SetActive(false);
					m_evoMaterialIcon.spriteName = evoMatProp.menuImage;
					counterValue = display.count;
				}
			}
			else if(display.type == RewardDisplayProperties.Type.CREDITS)
			{
				// Credits
				counterValue = display.count;
				m_evoMaterialIcon.gameObject.SetActive(false);
				m_currencyIcon.gameObject.SetActive(true);
				m_currencyIcon.spriteName = CREDITS_ICON_NAME;
			}
			else if(display.type == RewardDisplayProperties.Type.STAMINA)
			{
				// Stamina
				counterValue = display.count;
				m_evoMaterialIcon.gameObject.SetActive(false);
				m_currencyIcon.gameObject.SetActive(true);
				m_currencyIcon.spriteName = STAMINA_ICON_NAME;
			}
			else if(display.type == RewardDisplayProperties.Type.GOLD)
			{
				// Gold
				counterValue = Mathf.RoundToInt(display.count * goldMultiplier);
				m_evoMaterialIcon.gameObject.SetActive(false);
				m_currencyIcon.gameObject.SetActive(true);
				m_currencyIcon.spriteName = GOLD_ICON_NAME;
			}
			else if(display.type == RewardDisplayProperties.Type.XP)
			{
				// XP
				counterValue = display.count;
				m_evoMaterialIcon.gameObject.SetActive(false);
				m_currencyIcon.gameObject.SetActive(true);
				m_currencyIcon.spriteName = XP_ICON_NAME;
			}
			else
			{
				// this should never happen -- just a fallback
				m_evoMaterialIcon.gameObject.SetActive(false);
				m_currencyIcon.gameObject.SetActive(false);
			}

			// Counter
			if (counterValue > 0)
			{
				// The counter appears only for a positive value. The fallback branch and an
				// unknown evolution material leave it at 0, so only the icon area shows.
				m_counterLabel.text = Utils.CurrencyString(counterValue);
				m_counterBackground.gameObject.SetActive(true);
				m_counterLabel.gameObject.SetActive(true);
			}
			else
			{
				m_counterBackground.gameObject.SetActive(false);
				m_counterLabel.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Picks the first match in this order: pet, evolution material, credits, stamina, gold. Only
	/// the first entry of the pets and evolutionMaterials lists is checked, and a list only counts
	/// when its minimum is above zero. This path has no XP case.
	/// </summary>
	void ShowImplicit(RewardProperties props, int index, float goldMultiplier = 1f)
	{
		// Pet
		if (props.pets != null && props.pets.Count > 0 && props.minPets > 0 && !string.IsNullOrEmpty(props.pets[0].petId))
		{
			m_petRewardContainer.SetActive(true);
			m_nonPetRewardContainer.SetActive(false);
			m_randomPetRewardContainer.SetActive(false);

			if (m_petReward == null)
			{
				m_petReward = MenuPetReward.Create(m_petRewardContainer.transform);
			}
			m_petReward.Show(props.pets[0].petId);
		}
		else
		{
			int counterValue = 0;
			m_petRewardContainer.SetActive(false);
			m_nonPetRewardContainer.SetActive(true);
			m_randomPetRewardContainer.SetActive(false);

			// Evolution Material
			if (props.evolutionMaterials != null && props.evolutionMaterials.Count > 0 && props.minEvolutionMaterials > 0 && !string.IsNullOrEmpty(props.evolutionMaterials[0].evolutionMaterialId))
			{
				var evoMatProp = EvolutionMaterialManager.Instance.GetProperties(props.evolutionMaterials[0].evolutionMaterialId);
				if(evoMatProp != null)
				{
					m_evoMaterialIcon.gameObject.SetActive(true);
					m_currencyIcon.gameObject.SetActive(false);
					m_evoMaterialIcon.spriteName = evoMatProp.menuImage;
					// The counter shows the maximum material count, whereas MenuMissionReward
					// shows the minimum.
					counterValue = props.maxEvolutionMaterials;
				}
			}
			// Credits
			else if (props.credits > 0)
			{
				counterValue = props.credits;
				m_evoMaterialIcon.gameObject.SetActive(false);
				m_currencyIcon.gameObject.SetActive(true);
				m_currencyIcon.spriteName = CREDITS_ICON_NAME;
			}
			// Stamina
			else if (props.staminaPoints > 0)
			{
				counterValue = props.staminaPoints;
				m_evoMaterialIcon.gameObject.SetActive(false);
				m_currencyIcon.gameObject.SetActive(true);
				m_currencyIcon.spriteName = STAMINA_ICON_NAME;
			}
			// Gold
			else if (props.gold > 0)
			{
				// Gold is scaled and rounded the same way as on the explicit path.
				counterValue = Mathf.RoundToInt(props.gold * goldMultiplier);
				m_evoMaterialIcon.gameObject.SetActive(false);
				m_currencyIcon.gameObject.SetActive(true);
				m_currencyIcon.spriteName = GOLD_ICON_NAME;
			}
			else
			{
				// this should never happen -- just a fallback
				m_evoMaterialIcon.gameObject.SetActive(false);
				m_currencyIcon.gameObject.SetActive(false);
			}

			// Counter
			if (counterValue > 0)
			{
				m_counterLabel.text = Utils.CurrencyString(counterValue);
				m_counterBackground.gameObject.SetActive(true);
				m_counterLabel.gameObject.SetActive(true);
			}
			else
			{
				m_counterBackground.gameObject.SetActive(false);
				m_counterLabel.gameObject.SetActive(false);
			}
		}
	}
}

/// <summary>
/// Mission reward widget with a single icon-and-counter layout. It has no pet containers and no
/// gold multiplier, and otherwise chooses the reward kind in the same order as the event widget's
/// implicit path, without pets.
/// </summary>
[SelectionBase]
public class MenuMissionReward : MonoBehaviour
{
	const string GOLD_ICON_NAME = "UI_Reward_Gold_Icon";
	const string CREDITS_ICON_NAME = "UI_Reward_Credits_Icon";
	const string STAMINA_ICON_NAME = "UI_Reward_Stamina_Icon";
	const string PREFAB_PATH = "Prefabs/UI/General/MenuMissionReward";

	UISprite m_currencyIcon;
	UISprite m_evoMaterialIcon;
	UISprite m_counterBackground;
	UILabel m_counterLabel;

	public static MenuMissionReward Create(Transform parent)
	{
		var itemObject = UnityEngine.Object.Instantiate(Utils.GetResource(PREFAB_PATH, true) as GameObject) as GameObject;
		itemObject.transform.parent = parent;
		itemObject.transform.localPosition = Vector3.zero;
		itemObject.transform.localScale = Vector3.one;

		var reward = itemObject.AddComponent<MenuMissionReward>();
		reward.Init();

		return reward;
	}

	public void Show(string rewardID)
	{
		// A missing reward hides the widget before any icon is touched.
		RewardProperties props = RewardsManager.Instance.GetProperties(rewardID);
		if (props == null)
		{
			Hide();
			return;
		}

		int counterValue = 0;

		// Evolution Material
		if (props.evolutionMaterials != null && props.evolutionMaterials.Count > 0 && props.minEvolutionMaterials > 0 && !string.IsNullOrEmpty(props.evolutionMaterials[0].evolutionMaterialId))
		{
			var evoMatProp = EvolutionMaterialManager.Instance.GetProperties(props.evolutionMaterials[0].evolutionMaterialId);
			if(evoMatProp != null)
			{
				m_evoMaterialIcon.gameObject.SetActive(true);
				m_currencyIcon.gameObject.SetActive(false);
				m_evoMaterialIcon.spriteName = evoMatProp.menuImage;
				// Uses minEvolutionMaterials, unlike the event widget, which uses the maximum.
				counterValue = props.minEvolutionMaterials;
			}
		}
		// Credits
		else if (props.credits > 0)
		{
			counterValue = props.credits;
			m_evoMaterialIcon.gameObject.SetActive(false);
			m_currencyIcon.gameObject.SetActive(true);
			m_currencyIcon.spriteName = CREDITS_ICON_NAME;
		}
		// Stamina
		else if (props.staminaPoints > 0)
		{
			counterValue = props.staminaPoints;
			m_evoMaterialIcon.gameObject.SetActive(false);
			m_currencyIcon.gameObject.SetActive(true);
			m_currencyIcon.spriteName = STAMINA_ICON_NAME;
		}
		// Gold
		else if (props.gold > 0)
		{
			counterValue = props.gold;
			m_evoMaterialIcon.gameObject.SetActive(false);
			m_currencyIcon.gameObject.SetActive(true);
			m_currencyIcon.spriteName = GOLD_ICON_NAME;
		}
		else
		{
			// this should never happen -- just a fallback
			m_evoMaterialIcon.gameObject.SetActive(false);
			m_currencyIcon.gameObject.SetActive(false);
		}

		// Counter
		if (counterValue > 1)
		{
			// The threshold here is 1, not 0, so a reward of exactly one unit shows only its icon:
			// 1 credit hides the counter, while 2 credits show it.
			m_counterLabel.text = Utils.CurrencyString(counterValue);
			m_counterBackground.gameObject.SetActive(true);
			m_counterLabel.gameObject.SetActive(true);
		}
		else
		{
			m_counterBackground.gameObject.SetActive(false);
			m_counterLabel.gameObject.SetActive(false);
		}

		// Show
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	void Init()
	{
		// Binds each field by child name under this transform. Create calls this before returning,
		// so Show can rely on these fields.
		Utils.BindComponent<UISprite>(ref m_currencyIcon, "CurrencyIcon", transform);
		Utils.BindComponent<UISprite>(ref m_evoMaterialIcon, "EvoMaterialIcon", transform);
		Utils.BindComponent<UISprite>(ref m_counterBackground, "CounterBackground", transform);
		Utils.BindComponent<UILabel>(ref m_counterLabel, "CounterLabel", transform);
	}
}

/*
 * Builds a pet-reward panel from a prefab under a given parent and binds its portrait, stats
 * background, elemental icon and seven star sprites. It then fills these from the properties
 * looked up for a pet ID. Create must be used, since it runs Init, which Show relies on.
 */
using UnityEngine;
using System;

[SelectionBase]
public class MenuPetReward : MonoBehaviour
{

	private const string PREFAB_PATH = "Prefabs/UI/General/MenuPetReward";

	private string m_petID;

	private PetProperties m_petProperties;

	private UITexture m_portrait;

	private UISprite m_statsBackground;

	private UISprite[] m_rarityStars;

	private UISprite m_elementalIcon;
	


	public static MenuPetReward Create(Transform parent)
	{
		GameObject gameObject = (GameObject)GameObject.Instantiate(Utils.GetResource(MenuPetReward.PREFAB_PATH, true) as GameObject);
		// Local position and scale are reset after parenting so the panel sits at the parent's
		// origin at unit scale.
		gameObject.transform.parent = parent;
		gameObject.transform.localPosition = Vector3.zero;
		gameObject.transform.localScale = Vector3.one;

		MenuPetReward result = gameObject.AddComponent<MenuPetReward>();
		result.Init();
		return result;
	}

	public void Show(string petID)
	{
		m_petID = petID;

		PetProperties properties = PetManager.Instance.GetProperties(m_petID);
		// An unknown ID hides the panel rather than leaving old data visible.
		if (properties == null)
		{
			gameObject.SetActive(false);
			return;
		}

		gameObject.SetActive(true);

		m_portrait.mainTexture = Utils.GetTexture(properties.resources.portrait) as Texture2D;
		m_statsBackground.color = MenuDefinitions.ELEMENTAL_COLORS[properties.elementalType];
		m_elementalIcon.spriteName = MenuDefinitions.ELEMENTAL_SPRITES_SMALL[properties.elementalType];

		for (int i = 0; i < m_rarityStars.Length; i++)
		{
			// Stars up to and including the rarity index are lit, so rarity 2 lights stars 0, 1
			// and 2.
			m_rarityStars[i].spriteName = (i <= (int)properties.rarity) ? "UI_Rarity_Big_On" : "UI_Rarity_Big_Off";
			// Stars past the rarity cap are hidden entirely.
			m_rarityStars[i].gameObject.SetActive(i <= (int)properties.rarityCap);
		}		
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}


	
	private void Init()
	{
		Utils.BindComponent(ref m_portrait, "Portrait", transform);
		Utils.BindComponent(ref m_statsBackground, "StatsBackground", transform);
		Utils.BindComponent(ref m_elementalIcon, "ElementalIcon", transform);

		// Exactly seven stars, bound by the names RarityStar0 through RarityStar6.
		m_rarityStars = new UISprite[7];
		for (int i = 0; i < m_rarityStars.Length; i++)
		{
			Utils.BindComponent(ref m_rarityStars[i], String.Format("RarityStar{0}", i), transform);
		}
	}
}

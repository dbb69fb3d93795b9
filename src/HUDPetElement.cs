/*
 * Builds the HUD widgets for one pet slot: a portrait, a mana counter and a damage counter, each
 * created as a child from a resource prefab and initialized. Activate and Deactivate forward to
 * all three, and the slot's size is the portrait's size.
 */
using UnityEngine;

public class HUDPetElement : MonoBehaviour
{
	private HUDPetPortrait m_portrait;
	private HUDPetManaCounter m_manaCounter;
	private HUDPetDamageCounter m_damageCounter;

	//-------------------------------------------------------------------------

	public void Init(int index)
	{
		GameObject prefab;
		
		// Portrait
		prefab = NGUITools.AddChild ( gameObject, Utils.GetResource ( "Prefabs/UI/HUD/HUDPetPortrait" ) as GameObject );
		m_portrait = prefab.GetComponent<HUDPetPortrait>();
		m_portrait.Init();
		// Zero-padded names, so index 3 gives HUDPetPortrait03.
		prefab.name = string.Format ( "HUDPetPortrait{0:00}", index );
		
		// Mana Counter
		prefab = NGUITools.AddChild ( gameObject, Utils.GetResource ( "Prefabs/UI/HUD/HUDPetManaCounter" ) as GameObject );
		m_manaCounter = prefab.GetComponent<HUDPetManaCounter>();
		m_manaCounter.Init();
		prefab.name = string.Format ( "HUDPetManaCounter{0:00}", index );

		// The mana counter follows the portrait's locator, so the portrait must be created first.
		m_manaCounter.locator = m_portrait.manaCounterLocator;

		// Damage Counter
		prefab = NGUITools.AddChild ( gameObject, Utils.GetResource ( HUDPetDamageCounter.PREFAB_PATH ) as GameObject );
		m_damageCounter = prefab.GetComponent<HUDPetDamageCounter>();
		m_damageCounter.Init();
		prefab.name = string.Format ( "HUDPetDamageCounter{0:00}", index );
	}

	public void Activate(Pet pet)
	{
		// A null pet leaves all three widgets unchanged.
		if ( pet != null )
		{
			m_portrait.Activate ( pet );
			m_manaCounter.Activate ( pet );
			m_damageCounter.Activate ( pet );
		}
	}
	
	public void Deactivate()
	{
		m_portrait.Deactivate();
		m_manaCounter.Deactivate();
		m_damageCounter.Deactivate();
	}
	
	public float width
	{
		get{return m_portrait.width;}
	}
	
	public float height
	{
		get{return m_portrait.height;}
	}
}

/*
 * Keeps the player's collection of owned pets as a list of slots. Each slot carries a stable
 * numeric id, the pet definition id, xp, level, leader skill, critical hit chance and an optional
 * intro bonus expiry. Load rebuilds the list, an id-keyed dictionary and the set of ever-owned pet
 * ids from GameSparks data, and sets the next id one past the largest loaded id; Save writes them
 * back in the same shape. Add and Remove keep the list and dictionary in step, while Swap and Sort
 * only reorder the list, so list position is display order and the id is identity. Sort stores its
 * method and order in fields the comparison callback reads.
 */
using GameSparks.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

//----------------------------------------------------------------------------------------------------
//----------------------------------------------------------------------------------------------------
//----------------------------------------------------------------------------------------------------
public class ProfileRoster : ProfileEntryBase
{
	//----------------------------------------------------------------------------------------------------
	//----------------------------------------------------------------------------------------------------
	//----------------------------------------------------------------------------------------------------
	public const int EMPTY_SLOT = -1;

	//----------------------------------------------------------------------------------------------------
	//----------------------------------------------------------------------------------------------------
	//----------------------------------------------------------------------------------------------------
	public class Slot
	{
		/// <summary>
		/// Used as the dictionary key and as the key under "pets" when saved; EMPTY_SLOT (-1) means
		/// the slot has no id.
		/// </summary>
		public int id;
		public string petID;
		public int xp;
		public int level;
		public string leaderSkillID;
		public float criticalHitChance;
		/// <summary>
		/// default(DateTime) means no intro bonus; IsIntroBonusActive and Save both treat it that
		/// way.
		/// </summary>
		public DateTime introBonusExpiration;

		//----------------------------------------------------------------------------------------------------
		public Slot(int _id=EMPTY_SLOT, string _petID=null, int _xp=0, int _level=0, string _leaderSkillID=null, float _criticalHitChance=0f, DateTime _introBonusExpiration=default(DateTime))
		{
			// With every argument left at its default this builds an empty slot: id EMPTY_SLOT, no
			// pet, zero progress and no intro bonus.
			id = _id;
			petID = _petID;
			xp = _xp;
			level = _level;
			leaderSkillID = _leaderSkillID;
			criticalHitChance = _criticalHitChance;
			introBonusExpiration = _introBonusExpiration;
		}

		//----------------------------------------------------------------------------------------------------
		public Slot(ProfileRoster.Slot other)
		{
			// Copies every field; sharing the two string references is harmless because strings
			// are immutable.
			id = other.id;
			petID = other.petID;
			xp = other.xp;
			level = other.level;
			leaderSkillID = other.leaderSkillID;
			criticalHitChance = other.criticalHitChance;
			introBonusExpiration = other.introBonusExpiration;
		}

		//----------------------------------------------------------------------------------------------------
		public float GetCriticalHitChanceProgress()
		{
			// Maps the slot's chance onto the pet's base..max range, giving 0 at base and 1 at
			// max. Example: base 0.05, max 0.25, chance 0.15 gives (0.15 - 0.05) / (0.25 - 0.05) =
			// 0.5. A missing pet id or a chance of 0 or less gives 0 without a properties lookup.
			if (String.IsNullOrEmpty(petID) || criticalHitChance <= 0f) return 0f;

			PetProperties properties = PetManager.Instance.GetProperties(petID);
			// A max not above base would make the divisor zero or negative, so such pets, and
			// unknown pets, report no progress.
			if (properties == null || properties.maxCriticalHitChance <= properties.baseCriticalHitChance) return 0f;

			// Clamp01 keeps a chance that lies outside the base..max range within 0..1.
			return Mathf.Clamp01((criticalHitChance - properties.baseCriticalHitChance) / (properties.maxCriticalHitChance - properties.baseCriticalHitChance));
		}

		//----------------------------------------------------------------------------------------------------
		public int GetSellValue()
		{
			PetProperties properties = PetManager.Instance.GetProperties(petID);
			if (properties == null) return 0;

			// Scales the level's sell value by up to (1 + modifier) according to critical
			// progress. Example: sell value 100, progress 0.5, modifier 0.4 gives 100 * 1.2 = 120.
			// level is used directly as an index into levels, so it must lie within that array.
			return Mathf.RoundToInt(properties.levels[level].sellValue * (1f + GetCriticalHitChanceProgress() * Config.Instance.GetValue<float>("CriticalHitPetPriceModifier")));
		}

		//----------------------------------------------------------------------------------------------------
		public int GetUpgradeFuelXPValue()
		{
			PetProperties properties = PetManager.Instance.GetProperties(petID);
			if (properties == null) return 0;

			// Same scaling as GetSellValue but with the upgrade fuel modifier; e.g. fuel value 50,
			// progress 1, modifier 1 gives 100.
			return Mathf.RoundToInt(properties.levels[level].upgradeFuelXPValue * (1f + GetCriticalHitChanceProgress() * Config.Instance.GetValue<float>("CriticalHitPetUpgradeFuelValueModifier")));
		}

		//----------------------------------------------------------------------------------------------------
		public bool IsIntroBonusActive()
		{
			// An unset expiry means no bonus; otherwise the bonus holds up to and including the
			// expiry instant, compared against the time from OnlineTimeManager.
			return (introBonusExpiration != default(DateTime)) && (OnlineTimeManager.Instance.GetTime() <= introBonusExpiration);
		}
	}

	//----------------------------------------------------------------------------------------------------
	//----------------------------------------------------------------------------------------------------
	//----------------------------------------------------------------------------------------------------
	public enum SortingMethod
	{
		/// <summary>
		/// Keys that SortSlots switches on; ParseSortingMethod maps text names onto them.
		/// </summary>
		SLOT_ID,
		PET_ID,
		ELEMENTAL,
		LEVEL,
		TIER,
		POTENTIAL,
		UPGRADE_XP_WORTH,
		DAMAGE,
		HIT_POINTS,
		PRICE,
		CRITICAL_CHANCE
	};

	/// <summary>
	/// DESCENDING is applied by swapping the two slots being compared, not by negating results.
	/// </summary>
	public enum SortingOrder
	{
		ASCENDING,
		DESCENDING
	};

	//----------------------------------------------------------------------------------------------------
	//----------------------------------------------------------------------------------------------------
	//----------------------------------------------------------------------------------------------------
	private List<ProfileRoster.Slot> m_slots;
	/// <summary>
	/// Holds the same Slot objects as m_slots, keyed by id, for direct lookup; Add and Remove
	/// update both containers together.
	/// </summary>
	private Dictionary<int, ProfileRoster.Slot> m_slotsByID;
	/// <summary>
	/// Pet ids ever added; Remove does not drop entries, so this records past ownership.
	/// </summary>
	private HashSet<string> m_history;
	/// <summary>
	/// Id given to the next Add; after Load it is one more than the largest loaded id, so new ids
	/// don't collide with loaded ones.
	/// </summary>
	private int m_nextSlotID;
	/// <summary>
	/// Last method and order passed to Sort; SortSlots reads them as its only inputs besides the
	/// two slots.
	/// </summary>
	private SortingMethod m_sortingMethod;
	private SortingOrder m_sortingOrder;

	//----------------------------------------------------------------------------------------------------
	public ProfileRoster()
	{
		m_key = "roster";
	}

	//----------------------------------------------------------------------------------------------------
	public override void Reset()
	{
		// Empties the roster for a fresh profile; the capacity of 256 only avoids regrowing the
		// list.
		m_slots = new List<ProfileRoster.Slot>(256);
		m_slotsByID = new Dictionary<int, ProfileRoster.Slot>();
		m_history = new HashSet<string>();
		m_nextSlotID = 0;
	}

	//----------------------------------------------------------------------------------------------------
	public override void Load(GSData data, int version)
	{
		// Starts from empty containers so loading replaces, rather than merges with, the current
		// roster.
		m_slots = new List<ProfileRoster.Slot>(256);
		m_slotsByID = new Dictionary<int, ProfileRoster.Slot>();
		m_history = new HashSet<string>();
		m_nextSlotID = 0;

		// Each key under "pets" is a slot id in text form and its value holds that slot's fields.
		GSData pets = data.GetGSData("pets");
		foreach(var pair in pets.BaseData)
		{
			GSData petData = pets.GetGSData(pair.Key);
			// A null result is stored as default(DateTime), meaning no intro bonus.
			DateTime? expiration = GameSparksTimeFix.GetDateUTC(petData, "introBonusExpiration");
			ProfileRoster.Slot slot = new ProfileRoster.Slot
							(
								-1,
								null,
								0,
								0,
								null,
								0f,
								default(DateTime)
							)
							{
								// A non-numeric key makes int.Parse throw; xp, level and
								// criticalHitChance are nullable reads, and .Value throws if one
								// is null.
								id = int.Parse(pair.Key, CultureInfo.InvariantCulture),
								petID = petData.GetString("petID"),
								xp = petData.GetInt("xp").Value,
								level = petData.GetInt("level").Value,
								leaderSkillID = petData.GetString("leaderSkillID"),
								criticalHitChance = petData.GetFloat("criticalHitChance").Value,
								introBonusExpiration = expiration.HasValue ? expiration.Value : default(DateTime)
							};

			m_slots.Add(slot);
			// Dictionary.Add throws if an id appears twice.
			m_slotsByID.Add(slot.id, slot);
			m_nextSlotID = Mathf.Max(m_nextSlotID, slot.id);
		}

		// One past the largest id, e.g. ids 0, 3 and 7 give 8; with no pets the counter stays 0
		// and becomes 1.
		m_nextSlotID ++;

		// Rebuilding history through the set drops repeated names.
		List<string> history = data.GetStringList("history");
		foreach(string element in history) m_history.Add(element);
	}

	//----------------------------------------------------------------------------------------------------
	public override GSData Save()
	{
		// Writes the layout Load reads: a "pets" object keyed by slot id, then the "history" list.
		GSRequestData data = new GSRequestData();

		GSRequestData pets = new GSRequestData();
		foreach(ProfileRoster.Slot s in m_slots)
		{
			GSRequestData slot = new GSRequestData();
			slot.AddString("petID", s.petID);
			slot.AddNumber("xp", s.xp);
			slot.AddNumber("level", s.level);
			slot.AddString("leaderSkillID", s.leaderSkillID);
			slot.AddNumber("criticalHitChance", s.criticalHitChance);

			// Only a set expiry is written, so an unset one loads back as null and then
			// default(DateTime).
			if (s.introBonusExpiration != default(DateTime))
			{
				GameSparksTimeFix.AddDateUTC(slot, "introBonusExpiration", s.introBonusExpiration);
			}

			// Only the id is written, not the list position, so order after Load follows the order
			// in which the stored keys are enumerated.
			pets.Add(s.id.ToString(), slot);
		}
		data.AddObject("pets", pets);

		// The set is copied into a list because AddStringList takes a list.
		List<string> history = new List<string>();
		foreach(string element in m_history) history.Add(element);
		data.AddStringList("history", history);

		return data;
	}

	//----------------------------------------------------------------------------------------------------
	public int Add(string petID, string leaderSkillID, int initialLevel = 0, float criticalHitChance = 0f, DateTime introBonusExpiration = default(DateTime))
	{
		// Returns the new slot's id, or EMPTY_SLOT without changing anything when petID is null or
		// empty. New slots start with zero xp and are appended at the end, whatever the current
		// sort.
		if (!String.IsNullOrEmpty(petID))
		{
			// Post-increment: with m_nextSlotID at 8 the slot gets 8 and the next Add gets 9.
			ProfileRoster.Slot slot = new ProfileRoster.Slot(m_nextSlotID ++, petID, 0, initialLevel, leaderSkillID, criticalHitChance, introBonusExpiration);
			m_slots.Add(slot);
			m_slotsByID.Add(slot.id, slot);

			// Recorded in history so WasPetOwned stays true after the pet is removed.
			m_history.Add(petID);

			return slot.id;
		}
		else
		{
			return EMPTY_SLOT;
		}
	}

	//----------------------------------------------------------------------------------------------------
	public void Remove(int slotID)
	{
		// Negative and unknown ids are ignored. The slot object is fetched from the dictionary
		// first so List.Remove drops that same instance.
		if (slotID < 0 || !m_slotsByID.ContainsKey(slotID)) return;

		// remove it from both containers
		m_slots.Remove(m_slotsByID[slotID]);
		m_slotsByID.Remove(slotID);
	}

	//----------------------------------------------------------------------------------------------------
	public List<ProfileRoster.Slot> slots
	{
		get
		{
			// Returns the live list, not a copy; adding or removing through it leaves m_slotsByID
			// and m_history unchanged.
			return m_slots;
		}
	}

	//----------------------------------------------------------------------------------------------------
	public int GetTotalPopulatedSlots()
	{
		// Counts the slots whose id is not EMPTY_SLOT.
		int count = 0;
		for(int i=0; i<m_slots.Count; i++)
		{
			count += (m_slots[i].id == EMPTY_SLOT) ? 0 : 1;
		}
		return count;
	}

	//----------------------------------------------------------------------------------------------------
	// Get the slot operating a specific pet.
	public ProfileRoster.Slot GetSlot(int id)
	{
		// Looks up by slot id, not list position; a negative or unknown id gives null.
		if (id < 0 || !m_slotsByID.ContainsKey(id)) return null;
		return m_slotsByID[id];
	}

	//----------------------------------------------------------------------------------------------------
	public void Swap(int slotID1, int slotID2)
	{
		// Make sure indices are valid
		if (!m_slotsByID.ContainsKey(slotID1) || !m_slotsByID.ContainsKey(slotID2) || (slotID1 == slotID2)) return;

		// Find the internal index of those ids in the m_slots list.
		int index1 = -1;
		int index2 = -1;
		// One pass over the list; both ids passed the dictionary check, so each is expected to be
		// found.
		for(int i=0; i<m_slots.Count; i++)
		{
			if (m_slots[i].id == slotID1) index1 = i;
			if (m_slots[i].id == slotID2) index2 = i;
		}

		// Swap actual data. DO NOT CHANGE THE IDS!
		ProfileRoster.Slot temp = m_slots[index1];
		// Only list positions change; the dictionary maps ids to the same objects, so lookups by
		// id are unaffected.
		m_slots[index1] = m_slots[index2];
		m_slots[index2] = temp;
	}

	//----------------------------------------------------------------------------------------------------
	// Get the slot containing the specified petID. If there's multiple instances of the same petID,
	// the 'index' parameter allows to indicate which one to retrieve. By default the first one will be returned.
	public ProfileRoster.Slot GetSlotForPetID(string petID, int index = 0)
	{
		// index counts matches in list order, so the result depends on the current sort: with
		// matches at list positions 2 and 5, index 1 returns the one at 5. Fewer than index + 1
		// matches gives null, and a negative index acts like 0.
		if (String.IsNullOrEmpty(petID)) return null;

		foreach(var slot in m_slots)
		{
			if (slot != null && slot.petID == petID)
			{
				if (index <= 0) return slot;
				else index--;
			}
		}
		return null;
	}

	//----------------------------------------------------------------------------------------------------
	public void Sort(SortingMethod method, SortingOrder order)
	{
		// The comparison reads these fields, so they are stored before List.Sort runs. List.Sort
		// is not stable; the final slot id comparison in each method gives equal keys a fixed
		// order.
		m_sortingMethod = method;
		m_sortingOrder = order;
		m_slots.Sort(SortSlots);
	}

	//----------------------------------------------------------------------------------------------------
	public bool WasPetOwned(string id)
	{
		// True only for a non-empty id found in the history set; the null check covers a set
		// replaced with null through the property.
		return !String.IsNullOrEmpty(id) && (m_history != null) && m_history.Contains(id);
	}

	//----------------------------------------------------------------------------------------------------
	public HashSet<string> history
	{
		get
		{
			return m_history;
		}
		set
		{
			// Replaces the set that Add, WasPetOwned and Save all use.
			m_history=value;
		}
	}

	//----------------------------------------------------------------------------------------------------
	public SortingMethod sortingMethod
	{
		get
		{
			// Reflects the last Sort call; before any Sort the field holds the enum's first value,
			// SLOT_ID.
			return m_sortingMethod;
		}
	}

	//----------------------------------------------------------------------------------------------------
	public SortingOrder sortingOrder
	{
		get
		{
			// Reflects the last Sort call; before any Sort it is ASCENDING.
			return m_sortingOrder;
		}
	}

	//----------------------------------------------------------------------------------------------------
	private int SortSlots(ProfileRoster.Slot slotA, ProfileRoster.Slot slotB)
	{
	    // Comparison callback for List.Sort, where a negative result puts slotA first. A null slot
	    // compares as equal to anything.
	    if (slotA == null || slotB == null) return 0;

		// Reverse the elements to change order
		ProfileRoster.Slot slot1 = null;
		ProfileRoster.Slot slot2 = null;
		if (m_sortingOrder == SortingOrder.ASCENDING)
		{
			// Swapping arguments flips every result, tie-breaks included, so descending order is a
			// full mirror of ascending.
			slot1 = slotA;
			slot2 = slotB;
		}
		else
		{
			slot1 = slotB;
			slot2 = slotA;
		}

		// Properties are looked up for the possibly swapped pair, so propertiesA belongs to slot1
		// and propertiesB to slot2.
		PetProperties propertiesA = PetManager.Instance.GetProperties(slot1.petID);
	    PetProperties propertiesB = PetManager.Instance.GetProperties(slot2.petID);
	    // A pet with no properties compares as equal to anything.
	    if (propertiesA == null || propertiesB == null) return 0;

		// Each case compares keys in priority order and moves to the next key only on a tie; the
		// unique slot id ends every chain.
		switch (m_sortingMethod)
		{
			///----------------------------------------------------------------------------------------------------
	    	/// SLOT ID
	    	///----------------------------------------------------------------------------------------------------
		    case SortingMethod.SLOT_ID:
		    // Values with no case of their own share the SLOT_ID branch.
		    default:
	    	{
	    		return slot1.id.CompareTo(slot2.id);
		    }

			///----------------------------------------------------------------------------------------------------
	    	/// PET ID
	    	///----------------------------------------------------------------------------------------------------
		    case SortingMethod.PET_ID:
	    	{
	    		if(slot1.petID != slot2.petID)
	    		{
	    			// "Native" comparison method for sorting strings is always Ascending
		    		return slot1.petID.CompareTo(slot2.petID);
	    		}
	    		else
	    		{
	    			return slot1.id.CompareTo(slot2.id);
	    		}
	    	}


			///----------------------------------------------------------------------------------------------------
	    	/// ELEMENTAL
	    	///----------------------------------------------------------------------------------------------------
		    case SortingMethod.ELEMENTAL:
	    	{
	    		// Only the element comparison is negated; rarity and the later keys still follow
	    		// the chosen order.
	    		if (propertiesA.elementalType != propertiesB.elementalType)
	    		{
	    			// There is the convention that the rarer a pet or an element is the higher it's order. Uppon sorting an highest value will
	    			// match 0 index so we need to start the index from the highest value, for that reason our sorting order function is inversed.
	    			return -propertiesA.elementalType.CompareTo(propertiesB.elementalType);
	    		}
	    		else if (propertiesA.rarity != propertiesB.rarity)
	    		{
	    			// Example in ASCENDING: element values 1 and 2 put the 2 first, then within
	    			// one element rarity 0 comes before rarity 1.
	    			return propertiesA.rarity.CompareTo(propertiesB.rarity);
	    		}
	    		else if (slot1.level != slot2.level)
	    		{
		    		return slot1.level.CompareTo(slot2.level);
	    		}
	    		else if (slot1.xp != slot2.xp)
	    		{
		    		return slot1.xp.CompareTo(slot2.xp);
	    		}
	    		else if (slot1.petID != slot2.petID)
	    		{
	    			// "Native" comparison method for sorting strings is always Ascending
		    		return slot1.petID.CompareTo(slot2.petID);
	    		}
	    		else
	    		{
		    		return slot1.id.CompareTo(slot2.id);
	    		}
	    	}

			///----------------------------------------------------------------------------------------------------
	    	/// LEVEL
	    	///----------------------------------------------------------------------------------------------------
		    case SortingMethod.LEVEL:
	    	{
	    		// Level, then xp, so within one level the pet with more xp comes later in
	    		// ascending order.
	    		if (slot1.level != slot2.level)
	    		{
		    		return slot1.level.CompareTo(slot2.level);
	    		}
	    		else if (slot1.xp != slot2.xp)
	    		{
		    		return slot1.xp.CompareTo(slot2.xp);
	    		}
	    		else
	    		{
		    		return slot1.id.CompareTo(slot2.id);
	    		}
	    	}

			///----------------------------------------------------------------------------------------------------
	    	/// TIER
	    	///----------------------------------------------------------------------------------------------------
		    case SortingMethod.TIER:
	    	{
	    		// Rarity leads, then progress, then element, compared here without the negation
	    		// used by ELEMENTAL.
	    		if (propertiesA.rarity != propertiesB.rarity)
	    		{
	    			return propertiesA.rarity.CompareTo(propertiesB.rarity);
	    		}
	    		else if (slot1.level != slot2.level)
	    		{
		    		return slot1.level.CompareTo(slot2.level);
	    		}
	    		else if (slot1.xp != slot2.xp)
	    		{
		    		return slot1.xp.CompareTo(slot2.xp);
	    		}
	    		else if (propertiesA.elementalType != propertiesB.elementalType)
	    		{
		    		return propertiesA.elementalType.CompareTo(propertiesB.elementalType);
	    		}
	    		else if (slot1.petID != slot2.petID)
	    		{
	    			// "Native" comparison method for sorting strings is always Ascending
		    		return slot1.petID.CompareTo(slot2.petID);
	    		}
	    		else
	    		{
		    		return slot1.id.CompareTo(slot2.id);
	    		}
	    	}

			///----------------------------------------------------------------------------------------------------
	    	/// POTENTIAL
	    	///----------------------------------------------------------------------------------------------------
	    	case SortingMethod.POTENTIAL:
	    	{
	    		// rarityCap leads, followed by the same chain as TIER.
	    		if (propertiesA.rarityCap != propertiesB.rarityCap)
	    		{
	    			return propertiesA.rarityCap.CompareTo(propertiesB.rarityCap);
	    		}
	    		else if (propertiesA.rarity != propertiesB.rarity)
	    		{
	    			return propertiesA.rarity.CompareTo(propertiesB.rarity);
	    		}
	    		else if (slot1.level != slot2.level)
	    		{
		    		return slot1.level.CompareTo(slot2.level);
	    		}
	    		else if (slot1.xp != slot2.xp)
	    		{
		    		return slot1.xp.CompareTo(slot2.xp);
	    		}
	    		else if (propertiesA.elementalType != propertiesB.elementalType)
	    		{
		    		return propertiesA.elementalType.CompareTo(propertiesB.elementalType);
	    		}
	    		else if (slot1.petID != slot2.petID)
	    		{
	    			// "Native" comparison method for sorting strings is always Ascending
		    		return slot1.petID.CompareTo(slot2.petID);
	    		}
	    		else
	    		{
		    		return slot1.id.CompareTo(slot2.id);
	    		}
	    	}

			///----------------------------------------------------------------------------------------------------
	    	/// UPGRADE XP WORTH
	    	///----------------------------------------------------------------------------------------------------
	    	case SortingMethod.UPGRADE_XP_WORTH:
	    	{
	    		// Category is compared before fuel value, so pets group by category first.
	    		// GetUpgradeFuelXPValue is recomputed on each call, up to four times per
	    		// comparison.
	    		if (propertiesA.category != propertiesB.category) return propertiesA.category.CompareTo(propertiesB.category);
	    		else if (slot1.GetUpgradeFuelXPValue() != slot2.GetUpgradeFuelXPValue()) return slot1.GetUpgradeFuelXPValue().CompareTo(slot2.GetUpgradeFuelXPValue());
	    		else if (propertiesA.rarity != propertiesB.rarity) return propertiesA.rarity.CompareTo(propertiesB.rarity);
	    		else if (slot1.level != slot2.level) return slot1.level.CompareTo(slot2.level);
	    		else if (slot1.xp != slot2.xp) return slot1.xp.CompareTo(slot2.xp);
	    		else if (propertiesA.elementalType != propertiesB.elementalType) return propertiesA.elementalType.CompareTo(propertiesB.elementalType);
	    		else if (slot1.petID != slot2.petID) return slot1.petID.CompareTo(slot2.petID);
	    		else return slot1.id.CompareTo(slot2.id);
	    	}

			///----------------------------------------------------------------------------------------------------
	    	/// DAMAGE
	    	///----------------------------------------------------------------------------------------------------
	    	case SortingMethod.DAMAGE:
	    	{
				// While a slot's intro bonus is active its value is multiplied by the config value
				// PetIntroBonusHitPointsFactor; e.g. damage 40 with a factor of 1.5 compares as
				// 60.
				float valueA = propertiesA.levels[slot1.level].damage * (slot1.IsIntroBonusActive() ? Config.Instance.GetValue<float>("PetIntroBonusHitPointsFactor") : 1f);
				float valueB = propertiesB.levels[slot2.level].damage * (slot2.IsIntroBonusActive() ? Config.Instance.GetValue<float>("PetIntroBonusHitPointsFactor") : 1f);
	    		if (valueA != valueB)
	    		{
	    			return valueA.CompareTo(valueB);
	    		}
	    		else if (slot1.petID != slot2.petID)
	    		{
	    			// "Native" comparison method for sorting strings is always Ascending
		    		return slot1.petID.CompareTo(slot2.petID);
	    		}
	    		else
	    		{
		    		return slot1.id.CompareTo(slot2.id);
	    		}
	    	}

			///----------------------------------------------------------------------------------------------------
	    	/// HIT POINTS
	    	///----------------------------------------------------------------------------------------------------
	    	case SortingMethod.HIT_POINTS:
	    	{
				// Same scaling as the DAMAGE case, applied to the level's hit points, then pet id,
				// then slot id.
				float valueA = propertiesA.levels[slot1.level].hitPoints * (slot1.IsIntroBonusActive() ? Config.Instance.GetValue<float>("PetIntroBonusHitPointsFactor") : 1f);
				float valueB = propertiesB.levels[slot2.level].hitPoints * (slot2.IsIntroBonusActive() ? Config.Instance.GetValue<float>("PetIntroBonusHitPointsFactor") : 1f);
	    		if (valueA != valueB)
	    		{
	    			return valueA.CompareTo(valueB);
	    		}
	    		else if (slot1.petID != slot2.petID)
	    		{
	    			// "Native" comparison method for sorting strings is always Ascending
		    		return slot1.petID.CompareTo(slot2.petID);
	    		}
	    		else
	    		{
		    		return slot1.id.CompareTo(slot2.id);
	    		}
	    	}

			///----------------------------------------------------------------------------------------------------
	    	/// PRICE
	    	///----------------------------------------------------------------------------------------------------
	    	case SortingMethod.PRICE:
	    	{
	    		// Sell value includes the critical chance bonus, so two pets of the same kind and
	    		// level can compare differently.
	    		if (slot1.GetSellValue() != slot2.GetSellValue())
	    		{
		    		return slot1.GetSellValue().CompareTo(slot2.GetSellValue());
	    		}
	    		else
	    		{
		    		return slot1.id.CompareTo(slot2.id);
	    		}
	    	}

			///----------------------------------------------------------------------------------------------------
	    	/// CRITICAL CHANCE
	    	///----------------------------------------------------------------------------------------------------
	    	case SortingMethod.CRITICAL_CHANCE:
	    	{
	    		// Compares the raw chance, not progress within the pet's base..max range.
	    		if (slot1.criticalHitChance != slot2.criticalHitChance)
	    		{
		    		return slot1.criticalHitChance.CompareTo(slot2.criticalHitChance);
	    		}
	    		else
	    		{
		    		return slot1.id.CompareTo(slot2.id);
	    		}
	    	}
	    }
	}

	//----------------------------------------------------------------------------------------------------
	public static SortingMethod ParseSortingMethod(string s)
	{
		// Null or empty text gives SLOT_ID, as does any name that matches no case.
		if (String.IsNullOrEmpty(s))
		{
			return ProfileRoster.SortingMethod.SLOT_ID;
		}

		// Input goes through Utils.NormalizedString before matching; the cases are lower-case
		// words without separators, and critical chance is matched by "critical" alone.
		switch(Utils.NormalizedString(s))
		{
			///----------------------------------------------------------------------------------------------------
	    	/// SLOT ID
	    	///----------------------------------------------------------------------------------------------------
			case "slotid":
			{
				return ProfileRoster.SortingMethod.SLOT_ID;
			}

			///----------------------------------------------------------------------------------------------------
	    	/// PET ID
	    	///----------------------------------------------------------------------------------------------------
			case "petid":
			{
				return ProfileRoster.SortingMethod.PET_ID;
			}

			///----------------------------------------------------------------------------------------------------
	    	/// ELEMENTAL
	    	///----------------------------------------------------------------------------------------------------
			case "elemental":
			{
				return ProfileRoster.SortingMethod.ELEMENTAL;
			}

			///----------------------------------------------------------------------------------------------------
	    	/// LEVEL
	    	///----------------------------------------------------------------------------------------------------
			case "level":
			{
				return ProfileRoster.SortingMethod.LEVEL;
			}

			///----------------------------------------------------------------------------------------------------
	    	/// TIER
	    	///----------------------------------------------------------------------------------------------------
			case "tier":
			{
				return ProfileRoster.SortingMethod.TIER;
			}

			///----------------------------------------------------------------------------------------------------
	    	/// POTENTIAL
	    	///----------------------------------------------------------------------------------------------------
			case "potential":
			{
				return ProfileRoster.SortingMethod.POTENTIAL;
			}

			///----------------------------------------------------------------------------------------------------
	    	/// UPGRADE XP WORTH
	    	///----------------------------------------------------------------------------------------------------
	    	case "upgradexpworth":
	    	{
				return ProfileRoster.SortingMethod.UPGRADE_XP_WORTH;
			}

			///----------------------------------------------------------------------------------------------------
	    	/// DAMAGE
	    	///----------------------------------------------------------------------------------------------------
			case "damage":
			{
				return ProfileRoster.SortingMethod.DAMAGE;
			}

			///----------------------------------------------------------------------------------------------------
	    	/// HIT POINTS
	    	///----------------------------------------------------------------------------------------------------
			case "hitpoints":
			{
				return ProfileRoster.SortingMethod.HIT_POINTS;
			}

			///----------------------------------------------------------------------------------------------------
	    	/// PRICE
	    	///----------------------------------------------------------------------------------------------------
			case "price":
			{
				return ProfileRoster.SortingMethod.PRICE;
			}

			///----------------------------------------------------------------------------------------------------
	    	/// CRITICAL CHANCE
	    	///----------------------------------------------------------------------------------------------------
			case "critical":
			{
				return ProfileRoster.SortingMethod.CRITICAL_CHANCE;
			}

			///----------------------------------------------------------------------------------------------------

			// Default is SLOT_ID sorting
			default:
			{
				return ProfileRoster.SortingMethod.SLOT_ID;
			}
		}
	}
}

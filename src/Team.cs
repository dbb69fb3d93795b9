/*
 * Keeps a four-member team as roster slot IDs, with -1 marking an empty position, and offers
 * lookup, swap, count and validity checks over them. GetTotalHitPoints and GetPowerRating look up
 * each filled slot in the profile roster and its pet properties. They apply leader skill modifiers
 * taken from the pet in slot 0 and config intro-bonus factors, and return 0 until the pet manager
 * exists and is initialized.
 */
using UnityEngine;

public class Team
{
	/// <summary>
	/// Length is fixed at four by the constructor; every loop and check relies on -1 meaning empty.
	/// </summary>
	private int[] m_slots = null;

	public Team()
	{
		m_slots = new int[4];
		// Fills all four positions with -1, so a new team starts empty.
		Reset();
	}

	public void Reset()
	{
		for (int i = 0; i < m_slots.Length; ++i)
		{
			m_slots[i] = -1;
		}
	}

	public int GetSlotID(int index)
	{
		if (m_slots != null && index >= 0 && index < m_slots.Length)
		{
			return m_slots[index];
		}
		// An out-of-range index gives -1, the same value as an empty position.
		return -1;
	}

	public void SetSlotID(int index, int slotID)
	{
		if (m_slots != null && index >= 0 && index < m_slots.Length)
		{
			m_slots[index] = slotID;
		}
	}

	public bool Contains(int slotID)
	{
		// -1 is rejected first because it marks empty positions and would otherwise match any gap.
		if (slotID == -1)
		{
			return false;
		}
		for (int i = 0; i < m_slots.Length; ++i)
		{
			if (m_slots[i] == slotID)
			{
				return true;
			}
		}
		return false;
	}

	public int GetIndex(int slotID)
	{
		if (slotID == -1)
		{
			return -1;
		}
		for (int i = 0; i < m_slots.Length; ++i)
		{
			if (m_slots[i] == slotID)
			{
				return i;
			}
		}
		return -1;
	}

	public void Swap(int index1, int index2)
	{
		// Out-of-range or equal indices leave the team unchanged.
		if (index1 >= 0 && index1 < m_slots.Length && index2 >= 0 && index2 < m_slots.Length && index1 != index2)
		{
			int tmp = m_slots[index1];
			m_slots[index1] = m_slots[index2];
			m_slots[index2] = tmp;
		}
	}

	public float GetTotalHitPoints()
	{
		if (PetManager.Instance == null || !PetManager.Instance.initialized)
		{
			return 0f;
		}
		// The leader skill comes from the pet in position 0 and modifies every member, including
		// itself.
		LeaderSkillProperties leaderSkillProperties = LeaderSkillManager.Instance.GetProperties(Profile.Instance.roster.GetSlot(m_slots[0]));

		float hitPoints = 0f;
		for (int i = 0; i < 4; ++i)
		{
			if (m_slots[i] != -1)
			{
				ProfileRoster.Slot s = Profile.Instance.roster.GetSlot(m_slots[i]);
				if (s != null)
				{
					PetProperties petProperties = PetManager.Instance.GetProperties(s.petID);
					if (petProperties != null)
					{
						// Each member adds its level's hit points times the leader modifier times
						// the intro factor, which is 1 when the bonus is inactive.
						hitPoints += petProperties.levels[s.level].hitPoints * LeaderSkillManager.Instance.GetHitPointsModifier(leaderSkillProperties, petProperties) * (s.IsIntroBonusActive() ? Config.Instance.GetValue<float>("PetIntroBonusHitPointsFactor") : 1f);
					}
				}
			}
		}
		return hitPoints;
	}

	public float GetPowerRating()
	{
		if (PetManager.Instance == null || !PetManager.Instance.initialized)
		{
			return 0f;
		}
		int count = 0;
		float hitPoints = 0f;
		float dps = 0f;
		LeaderSkillProperties leaderSkillProperties = LeaderSkillManager.Instance.GetProperties(Profile.Instance.roster.GetSlot(m_slots[0]));
		for (int i = 0; i < 4; ++i)
		{
			if (m_slots[i] != -1)
			{
				ProfileRoster.Slot s = Profile.Instance.roster.GetSlot(m_slots[i]);
				if (s != null)
				{
					PetProperties petProperties = PetManager.Instance.GetProperties(s.petID);
					if (petProperties != null)
					{
						++count;
						hitPoints += petProperties.levels[s.level].hitPoints * LeaderSkillManager.Instance.GetHitPointsModifier(leaderSkillProperties, petProperties) * (s.IsIntroBonusActive() ? Config.Instance.GetValue<float>("PetIntroBonusHitPointsFactor") : 1f);
						float a = petProperties.levels[s.level].damage * LeaderSkillManager.Instance.GetAttackModifier(leaderSkillProperties, petProperties) * (s.IsIntroBonusActive() ? Config.Instance.GetValue<float>("PetIntroBonusDamageFactor") : 1f);
						// Expected damage weights crits by chance: a=10, chance 0.2, multiplier 2
						// gives 8 + 4 = 12.
						dps += (a * (1f - s.criticalHitChance) + a * Config.Instance.GetValue<float>("CriticalHitDamageMultiplier") * s.criticalHitChance);
					}
				}
			}
		}
		// Average hit points are weighted against damage: dps 12 and 400 hit points over 4 pets
		// give (18 + 100) / 10 = 11.8.
		return ((count > 0) ? (dps * 1.5f + hitPoints / (float)count) / 10f : 0f);
	}

	public bool IsValid()
	{
		int count = 0;
		for (int i = 0; i < m_slots.Length; ++i)
		{
			count += (m_slots[i] == -1) ? 0 : 1;
		}
		// A team is valid only when empty or full; one to three members is invalid.
		return (count == 0 || count == m_slots.Length);
	}

	public bool IsEmpty()
	{
		for (int i = 0; i < m_slots.Length; ++i)
		{
			if (m_slots[i] != -1)
			{
				return false;
			}
		}
		return true;
	}

	public int Count
	{
		get
		{
			int count = 0;
			for (int i = 0; i < m_slots.Length; ++i)
			{
				if (m_slots[i] != -1)
				{
					++count;
				}
			}
			return count;
		}
	}

	public int this[int index]
	{
		get
		{
			// Follows the same bounds rules as GetSlotID and SetSlotID.
			return (m_slots != null && index >= 0 && index < m_slots.Length) ? m_slots[index] : -1;
		}
		set
		{
			if (m_slots != null && index >= 0 && index < m_slots.Length)
			{
				m_slots[index] = value;
			}
		}
	}
}

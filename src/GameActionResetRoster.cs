/*
 * Clears the roster and teams but keeps the current leader. The pet in team slot 0 is re-added
 * with its leader skill and PetManager's base critical-hit chance, and the new slot is written
 * back into the teams. Execute always returns true.
 */
using UnityEngine;
using System.Xml;

public class GameActionResetRoster : GameActionBase
{
    public GameActionResetRoster(XmlNode xml) : base(xml) {}

    public override bool Execute()
    {
        // The copy is made before both resets, so the leader's pet and skill IDs are still
        // available when re-adding.
        ProfileRoster.Slot leaderSlot = new ProfileRoster.Slot(Profile.Instance.roster.GetSlot(Profile.Instance.teams.GetSlotID(0)));

        Profile.Instance.roster.Reset();
        Profile.Instance.teams.Reset();

        int pet = Profile.Instance.roster.Add(
            leaderSlot.petID,
            leaderSlot.leaderSkillID,
            0,
            PetManager.Instance.GetProperties(leaderSlot.petID).baseCriticalHitChance);
            
        Profile.Instance.teams.SetSlotID(0, 0, pet);

        return true;
    }
}

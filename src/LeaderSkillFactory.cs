using UnityEngine;
using System.Xml;

//--------------------------------------

/// <summary>
/// A LeaderSkill factory.
/// </summary>
public class LeaderSkillFactory : MonoBehaviour
{
    //-----------------------------------
    // Public methods

    /// <summary>
    /// Gets the properties.
    /// </summary>
    /// <returns>The properties.</returns>
    /// <param name="node">Node.</param>
    public static LeaderSkillProperties GetProperties( XmlNode node )
    {
        // Get the type and create the required class
        switch( LeaderSkill.ParseType( XMLHelper.GetAttributeString( node, "type", string.Empty ) ) )
        {
            //----------------------------
            // Pet only: Standard Attack and hit point boosts
            case LeaderSkill.Type.ATTACK_BOOST:                 return new AttackBoostLeaderSkillProperties( node );
            // Each XML type string maps to its own properties class. A new type needs a case here
            // and in GetLeaderSkill, or it silently yields null.
            case LeaderSkill.Type.HIT_POINTS_BOOST:             return new HitPointsBoostLeaderSkillProperties( node );
            case LeaderSkill.Type.ATTACK_AND_HIT_POINTS_BOOST:  return new AttackAndHitPointsBoostLeaderSkillProperties( node );

            //----------------------------
            // Pet only: healing
            case LeaderSkill.Type.HEAL:                         return new HealLeaderSkillProperties( node );

            //----------------------------
            // Pet only: add damage resist
            case LeaderSkill.Type.DAMAGE_REDUCTION:             return new DamageReductionLeaderSkillProperties( node );

            //----------------------------
            // Pet only: add extra mana
            case LeaderSkill.Type.MANA_BOOST:                   return new ManaBoostLeaderSkillProperties( node );

            //----------------------------
            // Pet only: Boss attack boosts
            case LeaderSkill.Type.BOSS_ATTACK_BOOST:            return new BossAttackBoostLeaderSkillProperties( node );

            //----------------------------
            // Pet only: Boss damage reduction
            case LeaderSkill.Type.BOSS_DAMAGE_REDUCTION:        return new BossDamageReductionLeaderSkillProperties( node );

            //----------------------------
            // Pet only: Gold gain
            case LeaderSkill.Type.GOLD_BOOST:                   return new GoldBoostLeaderSkillProperties( node );
        }

        // An unknown or missing type gives null, and LeaderSkillGroupProperties skips those nodes.
        return null;
    }

    /// <summary>
    /// Gets the leader skill.
    /// </summary>
    /// <returns>The leader skill.</returns>
    /// <param name="props">Properties.</param>
    public static LeaderSkill GetLeaderSkill( LeaderSkillProperties props, Pet pet, Pet leader )
    {
        if( props == null )
        {
            return null;
        }

        // The cast below relies on props.type matching its class. Each properties Load sets m_type
        // after base.Load for this reason; a mismatch would throw InvalidCastException.
        switch( props.type )
        {
            //----------------------------
            // Pet only: Standard Attack and hit point boosts
            case LeaderSkill.Type.ATTACK_BOOST:                 return new AttackBoostLeaderSkill( (AttackBoostLeaderSkillProperties)props, pet, leader );
            case LeaderSkill.Type.HIT_POINTS_BOOST:             return new HitPointsBoostLeaderSkill( (HitPointsBoostLeaderSkillProperties)props, pet, leader );
            case LeaderSkill.Type.ATTACK_AND_HIT_POINTS_BOOST:  return new AttackAndHitPointsBoostLeaderSkill( (AttackAndHitPointsBoostLeaderSkillProperties)props, pet, leader );

            //----------------------------
            // Pet only: healing
            case LeaderSkill.Type.HEAL:                         return new HealLeaderSkill( (HealLeaderSkillProperties)props, pet, leader );

            //----------------------------
            // Pet only: add damage resist
            case LeaderSkill.Type.DAMAGE_REDUCTION:             return new DamageReductionLeaderSkill( (DamageReductionLeaderSkillProperties)props, pet, leader );

            //----------------------------
            // Pet only: add extra mana
            case LeaderSkill.Type.MANA_BOOST:                   return new ManaBoostLeaderSkill( (ManaBoostLeaderSkillProperties)props, pet, leader );

            //----------------------------
            // Pet only: Boss attack boosts
            case LeaderSkill.Type.BOSS_ATTACK_BOOST:            return new BossAttackBoostLeaderSkill( (BossAttackBoostLeaderSkillProperties)props, pet, leader );
                
            //----------------------------
            // Pet only: Boss damage reduction
            case LeaderSkill.Type.BOSS_DAMAGE_REDUCTION:        return new BossDamageReductionLeaderSkill( (BossDamageReductionLeaderSkillProperties)props, pet, leader );

            //----------------------------
            // Pet only: Gold gain
            case LeaderSkill.Type.GOLD_BOOST:                   return new GoldBoostLeaderSkill( (GoldBoostLeaderSkillProperties)props, pet, leader );
        }

        // A NONE type, or a type with no case here, yields no skill.
        return null;
    }
}

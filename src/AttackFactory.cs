using System.Xml;
using UnityEngine;

/// <summary>
/// Builds attack properties from an attack node by its "type" attribute, and the attack that plays
/// them. Only area of effect, dash and health drain have attack classes; other types load as plain
/// AttackProperties and get no attack.
/// </summary>
public class AttackFactory
{
	public static AttackProperties GetProperties(XmlNode node)
	{
		switch(Attack.ParseType(XMLHelper.GetAttributeString(node, "type", string.Empty)))
		{
			case Attack.Type.AREA_OF_EFFECT:
				return new AreaOfEffectAttackProperties(node);

			case Attack.Type.DASH:
				return new DashAttackProperties(node);

			case Attack.Type.HEALTH_DRAIN:
				return new HealthDrainAttackProperties(node);
		}

		return new AttackProperties(node);
	}

	/// <summary>
	/// Each call makes a new attack; the caller still has to Init it with its attacker.
	/// </summary>
	public static Attack GetAttack(AttackProperties props)
	{
		if(props == null)
		{
			return null;
		}

		switch(props.type)
		{
			case Attack.Type.AREA_OF_EFFECT:
				return new AreaOfEffectAttack((AreaOfEffectAttackProperties)props);

			case Attack.Type.DASH:
				return new DashAttack((DashAttackProperties)props);

			case Attack.Type.HEALTH_DRAIN:
				return new HealthDrainAttack((HealthDrainAttackProperties)props);
		}

		Debug.LogError(string.Format("AttackFactory: no attack of type {0} ({1})", props.type, props.id));
		return null;
	}
}

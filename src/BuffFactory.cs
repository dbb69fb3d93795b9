/*
 * Builds buffs in two steps: GetProperties parses an XML node into the properties subclass picked
 * by its type attribute, then GetBuff wraps those properties in the matching Buff subclass. Since
 * both steps key on the same parsed type, the casts in GetBuff match the objects that
 * GetProperties creates.
 */
using System.Xml;
using UnityEngine;

public class BuffFactory
{
	public static BuffProperties GetProperties(XmlNode node) {
		// ParseType maps a missing or unknown type to HEALTH, so such nodes yield
		// HealthBuffProperties.
		switch(Buff.ParseType(XMLHelper.GetAttributeString(node, "type", string.Empty))) {
			case Buff.Type.AIMING_ASSIST:
				return new AimingAssistBuffProperties(node);

			case Buff.Type.DAMAGE:
				return new DamageBuffProperties(node);

			case Buff.Type.GOLD:
				return new GoldBuffProperties(node);

			case Buff.Type.HEALTH:
				return new HealthBuffProperties(node);

			case Buff.Type.MANA:
				return new ManaBuffProperties(node);

			case Buff.Type.SPEED:
				return new SpeedBuffProperties(node);
		}

		return null;
	}

	/// <summary>
	/// Each cast assumes props was made for its type, as GetProperties does; any other subclass
	/// whose type disagrees would throw InvalidCastException. Null props give null.
	/// </summary>
	public static Buff GetBuff(BuffProperties props) {
		if(props == null) {
			return null;
		}

		switch(props.type) {
			case Buff.Type.AIMING_ASSIST:
				return new AimingAssistBuff((AimingAssistBuffProperties)props);

			case Buff.Type.DAMAGE:
				return new DamageBuff((DamageBuffProperties)props);

			case Buff.Type.GOLD:
				return new GoldBuff((GoldBuffProperties)props);

			case Buff.Type.HEALTH:
				return new HealthBuff((HealthBuffProperties)props);

			case Buff.Type.MANA:
				return new ManaBuff((ManaBuffProperties)props);

			case Buff.Type.SPEED:
				return new SpeedBuff((SpeedBuffProperties)props);
		}

		return null;
	}
}

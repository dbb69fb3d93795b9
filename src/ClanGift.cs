/*
 * Holds one clan gift (kind, parameter, amount) that can be read from XML or GameSparks data,
 * copied, and written back under the same keys the GSData constructor reads.
 */
using System;
using System.Xml;

using GameSparks.Core;

public class ClanGift
{
	public enum Type
	{
    	EVOLUTION_MATERIAL = 0,
        GACHA_TOKEN = 1
	}

	public Type type { get; set; }
	public string param { get; set; }
	public int amount { get; set; }
    
    public ClanGift(XmlNode xml)
    {
        type = ParseType(XMLHelper.GetAttributeString(xml, "type", string.Empty));
		param = XMLHelper.GetAttributeString(xml, "param", string.Empty);
        amount = XMLHelper.GetAttributeInt(xml, "amount", 1);
    }
    
	public ClanGift(GSData data) {
        // A missing type reads as 0, EVOLUTION_MATERIAL, unlike the XML path.
        type = (Type)(data.GetInt("type") ?? 0);
		param = data.GetString("param");
		amount = data.GetInt("amount") ?? 1;
    }

    public ClanGift(ClanGift other) {
        // With a null source the fields keep their defaults: type 0, null param, amount 0.
        if (other != null)
        {
            type = other.type;
            param = other.param;
            amount = other.amount;
        }
    }

	public GSRequestData ToGSData()
	{
		GSRequestData data = new GSRequestData();

		data.AddNumber("type", (int)type);
        data.AddString("param", param);
        data.AddNumber("amount", amount);

        return data;
	}

	public static Type ParseType(string s)
	{
		if (string.IsNullOrEmpty(s))
		{
			return Type.GACHA_TOKEN;
		}

		// Only the three listed spellings give EVOLUTION_MATERIAL; any other non-empty value gives
		// GACHA_TOKEN.
		switch (Utils.NormalizedString(s))
		{
		case "evo":
		case "evolutionmaterial":
		case "evomaterial":
			return Type.EVOLUTION_MATERIAL;

		default:
			return Type.GACHA_TOKEN;
		}
	}
}

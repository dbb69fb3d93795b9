/*
 * Defines the elemental and size categories of evolution materials and turns attribute text into
 * them. Both parsers normalize the text before matching it against lowercase names. They fall back
 * to WATER or SMALL for null, empty or unrecognized input, so neither ever returns NONE.
 */
using UnityEngine;

public class EvolutionMaterial
{
    public enum ElementalType
    {
        WATER,
        FIRE,
        NATURE,
        LIGHT,
        DARK,
        CRYSTAL,
        NONE
    }
    
    public enum Size
    {
        SMALL,
        MEDIUM,
        LARGE,
        NONE
    }
    
    /// <summary>
    /// Input that normalizes to none of the labels, such as "ice", yields WATER, the same as an
    /// empty attribute.
    /// </summary>
    public static ElementalType ParseElementalType(string s)
    {
        if(string.IsNullOrEmpty(s))
            return ElementalType.WATER;
        
        switch(Utils.NormalizedString(s))
        {
            case "water":
                return ElementalType.WATER;
            case "fire":
                return ElementalType.FIRE;
            case "nature":
                return ElementalType.NATURE;
            case "light":
                return ElementalType.LIGHT;
            case "dark":
                return ElementalType.DARK;
            case "crystal":
                return ElementalType.CRYSTAL;
        }
        
        return ElementalType.WATER;
    }
    
    /// <summary>
    /// Accepts one-letter and full-word aliases, plus "med" for MEDIUM. Anything else, for example
    /// "xl", returns SMALL.
    /// </summary>
    public static Size ParseSize(string s)
    {
        if(string.IsNullOrEmpty(s))
            return Size.SMALL;
        
        switch(Utils.NormalizedString(s))
        {
            case "s":
            case "small":
                return Size.SMALL;
            case "m":
            case "medium":
            case "med":
                return Size.MEDIUM;
            case "l":
            case "large":
                return Size.LARGE;
        }
        
        return Size.SMALL;
    }
}

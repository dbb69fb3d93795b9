/*
 * Static lookup tables that turn a pet's elemental type or category into sprite names or a tint
 * colour, shared by the menu pet widgets. MenuPetElement and MenuPetPortrait index these
 * dictionaries directly, so a type with no entry throws KeyNotFoundException instead of falling
 * back to a default.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds data for Menu Pets (Equipped Roster in Main Menu)
/// </summary>
public class MenuPetDefinitions
{
    /// <summary>
    /// Sizes the star arrays that both widgets build in Init, so each prefab needs star children
    /// numbered 0 to 6.
    /// </summary>
    public const int MAX_RARITY_STARS = 7;
    public const string RARITY_STAR_ON_SPRITE = "UI_Rarity_Big_On";
    public const string RARITY_STAR_OFF_SPRITE = "UI_Rarity_Big_Off";

    public static readonly Dictionary<Character.ElementalType, string> ELEMENTAL_SPRITES_LARGE = new Dictionary<Character.ElementalType, string>
    {
        { Character.ElementalType.WATER, "UI_Elemental_Big_Water" },
        { Character.ElementalType.FIRE, "UI_Elemental_Big_Fire" },
        { Character.ElementalType.NATURE, "UI_Elemental_Big_Nature" },
        { Character.ElementalType.LIGHT, "UI_Elemental_Big_Light" },
        { Character.ElementalType.DARK, "UI_Elemental_Big_Dark" }
    };

    public static readonly Dictionary<Character.ElementalType, string> ELEMENTAL_SPRITES_SMALL = new Dictionary<Character.ElementalType, string>
    {
        { Character.ElementalType.WATER, "UI_Elemental_Portrait_Water" },
        { Character.ElementalType.FIRE, "UI_Elemental_Portrait_Fire" },
        { Character.ElementalType.NATURE, "UI_Elemental_Portrait_Nature" },
        { Character.ElementalType.LIGHT, "UI_Elemental_Portrait_Light" },
        { Character.ElementalType.DARK, "UI_Elemental_Portrait_Dark" }
    };

    /// <summary>
    /// MenuPetPortrait.Refresh uses these as the colour of the stats background behind a portrait.
    /// </summary>
    public static readonly Dictionary<Character.ElementalType, Color32> ELEMENTAL_COLORS = new Dictionary<Character.ElementalType, Color32>
    {
        { Character.ElementalType.WATER, new Color32(57, 123, 255, 255) },
        { Character.ElementalType.FIRE, new Color32(243, 21, 0, 255) },
        { Character.ElementalType.NATURE, new Color32(55, 190, 7, 255) },
        { Character.ElementalType.LIGHT, new Color32(255, 201, 44, 255) },
        { Character.ElementalType.DARK, new Color32(179, 96, 243, 255) }
    };

    /// <summary>
    /// DEFAULT maps to an empty name on purpose, because MenuPetPortrait.Refresh treats an empty
    /// name as "hide the category icon" and shows the icon only for categories with a real sprite.
    /// </summary>
    public static readonly Dictionary<Pet.Category, string> PET_CATEGORY_ICONS = new Dictionary<Pet.Category, string>
    {
        { Pet.Category.DEFAULT, string.Empty },
        { Pet.Category.XP, "UI_Exp_Icon" }
    };
}

/*
 * Holds shared menu constants: a default portrait path, rarity star sprites and count, enabled and
 * disabled tints, sprite names and colors keyed by elemental type, pet category icon names, and
 * menu sound event ids. The elemental maps are read with the indexer, so a type with no entry in
 * the map used throws KeyNotFoundException. MenuEnemyPortrait pairs ELEMENTAL_COLORS with
 * ELEMENTAL_COLORS_DISABLED, and the two element tints, to switch between its active and inactive
 * look.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuDefinitions {
	public const string DEFUALT_PLAYER_PORTRAIT = "UI/Portraits/Pet_Portrait_Default";
	/// <summary>
	/// Sets the length of MenuEnemyPortrait's star array, which binds children RarityStar0 through
	/// RarityStar6 by index.
	/// </summary>
	public const int MAX_RARITY_STARS = 7;
	public const string RARITY_STAR_ON_SPRITE = "UI_Rarity_Big_On";
	public const string RARITY_STAR_OFF_SPRITE = "UI_Rarity_Big_Off";

	public static readonly Color32 ELEMENT_ENABLED_COLOR = new Color32(255, 255, 255, 255);
	public static readonly Color32 ELEMENT_DISABLED_COLOR = new Color32(128, 128, 128, 255);	// 50%

	
	public static readonly Dictionary<Character.ElementalType, string> ELEMENTAL_SPRITES_LARGE = new Dictionary<Character.ElementalType, string> {
		{ Character.ElementalType.WATER, "UI_Elemental_Big_Water"},
		{ Character.ElementalType.FIRE, "UI_Elemental_Big_Fire"},
		{ Character.ElementalType.NATURE, "UI_Elemental_Big_Nature"},
		{ Character.ElementalType.LIGHT, "UI_Elemental_Big_Light"},
		{ Character.ElementalType.DARK, "UI_Elemental_Big_Dark"},
	};

	/// <summary>
	/// MenuEnemyPortrait reads this small set for its elemental icon sprite.
	/// </summary>
	public static readonly Dictionary<Character.ElementalType, string> ELEMENTAL_SPRITES_SMALL = new Dictionary<Character.ElementalType, string> {
		{ Character.ElementalType.WATER, "UI_Elemental_Portrait_Water"},
		{ Character.ElementalType.FIRE, "UI_Elemental_Portrait_Fire"},
		{ Character.ElementalType.NATURE, "UI_Elemental_Portrait_Nature"},
		{ Character.ElementalType.LIGHT, "UI_Elemental_Portrait_Light"},
		{ Character.ElementalType.DARK, "UI_Elemental_Portrait_Dark"},
	};

	/// <summary>
	/// Full colors that MenuEnemyPortrait gives the stats background when its active setter is set
	/// to true.
	/// </summary>
	public static readonly Dictionary<Character.ElementalType, Color32> ELEMENTAL_COLORS = new Dictionary<Character.ElementalType, Color32> {
		{ Character.ElementalType.WATER, new Color32(57, 123, 255, 255)},
		{ Character.ElementalType.FIRE, new Color32(243, 21, 0, 255)},
		{ Character.ElementalType.NATURE, new Color32(55, 190, 7, 255)},
		{ Character.ElementalType.LIGHT, new Color32(255, 201, 44, 255)},
		{ Character.ElementalType.DARK, new Color32(179, 96, 243, 255)},
	};

	
	/// <summary>
	/// Each channel is about half of the matching ELEMENTAL_COLORS entry, with alpha kept at 255;
	/// for example, water goes from 57,123,255 to 29,62,128.
	/// </summary>
	public static readonly Dictionary<Character.ElementalType, Color32> ELEMENTAL_COLORS_DISABLED = new Dictionary<Character.ElementalType, Color32> {
		{ Character.ElementalType.WATER, new Color32(29, 62, 128, 255)},
		{ Character.ElementalType.FIRE, new Color32(122, 10, 0, 255)},
		{ Character.ElementalType.NATURE, new Color32(28, 95, 4, 255)},
		{ Character.ElementalType.LIGHT, new Color32(128, 100, 22, 255)},
		{ Character.ElementalType.DARK, new Color32(90, 48, 122, 255)},
	};

	public static readonly Dictionary<Pet.Category, string> PET_CATEGORY_ICONS = new Dictionary<Pet.Category, string> {
		{ Pet.Category.DEFAULT, string.Empty},
		{ Pet.Category.XP, "UI_Exp_Icon"},
	};

	public const string SCREEN_ENTERING_SOUND_EVENT_ID = "Sound/Menus/WindowAppear";
	public const string SCREEN_EXITING_SOUND_EVENT_ID = "Sound/Menus/WindowDisappear";
	public const string SCREEN_FLASH_SOUND_EVENT_ID = "Sound/Menus/ScreenFlash";
}

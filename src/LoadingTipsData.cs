/*
 * Holds a fixed, in-code table of gameplay hint strings keyed by a language name, with "English"
 * as the only key present. The table is built once, when the class is first used, and it is
 * reached only through the static field. Choosing, formatting and showing a tip are left to
 * whatever code reads the table.
 */
using System.Collections.Generic;

/// <summary>
/// The class only holds the static table. Instances carry no state of their own, so creating one
/// gives nothing that LoadingTipsData.TIPS does not already expose.
/// </summary>
public class LoadingTipsData {
    /// <summary>
    /// Maps a language name to that language's tips. readonly stops the field from being pointed at
    /// another dictionary, but the entries and the arrays can still be written, so any code that
    /// assigns into them changes the tips for every later reader. The dictionary uses the default
    /// case-sensitive string comparer, so "english" does not find the entry. Indexing with an
    /// absent key such as TIPS["French"] throws KeyNotFoundException, while TryGetValue returns
    /// false. Every tip begins with "Tip: ". Longer tips carry embedded \n breaks that split them
    /// over two or three lines, and short ones, such as the gems tip, stay on one line.
    /// </summary>
    public static readonly Dictionary<string, string[]> TIPS = new Dictionary<string, string[]>() {
        { "English", new string[]{
            "Tip: Hit enemies multiple times in one turn for\nmaximum damage!",
            "Tip: Remember your elements. Some have a damage\nor resistance bonus over each other!",
            "Tip: Events are a great place to gain resources!",
            "Tip: Pay attention to what enemies you might\nencounter in battle, choose your team wisely!",
            "Tip: You can have up to 6 active teams at once,\nchoose the best one before each fight!",
            "Tip: Pass through other Pets to gain extra mana\nand speed!",
            "Tip: Upgrading Pets make them strong, evolving\nmakes them even stronger!",
            "Tip: If stuck in battle, try a different\napproach!",
            "Tip: Complete missions to gain gems!",
            "Tip: Use Summon to earn rare Pets!",
            "Tip: Pay attention to enemy behavior, learn\ntheir patterns!",
            "Tip: Fighting Fire enemies? Use Water Pets!",
            "Tip: Fighting Nature enemies? Use Fire Pets!",
            "Tip: Fighting Water enemies? Use Nature Pets!",
            "Tip: Fighting Dark enemies? Use Light Pets!",
            "Tip: Fighting Light enemies? Use Dark Pets!",
            "Tip: Light and Dark elementals have damage\nbonuses over each other!",
            "Tip: Pay attention to enemy attack counters.\nThey indicate when the enemy will attack!",
            "Tip: Signalling enemies will attack on their\nnext turn, act accordingly!",
            "Tip: Beams do low damage, but cause devastating\ndamage if multiple Pets are in range!",
            "Tip: Hit And Run enemies can attack at any\nrange, deal with them as soon as possible!",
            "Tip: Bounce off walls to hit lone enemies\nmultiple times!",
            "Tip: Enemies with long attack counter might be\ncharging something big, deal with them before\nit's too late!",
            "Tip: Your Pets share HP, upgrade each to add\nmore to the HP pool!",
            "Tip: Your power rating indicates how strong your\nteam is, get it as high as possible!",
            "Tip: Pets slowly gain mana every turn,\ncollecting mana pickups and passing through\nother Pets gains mana much faster!",
            "Tip: Rank up to increase your stamina, roster\nsize, and revives!",
            "Tip: You can always revisit previous battles to\ngain extra XP, Pets, and Gold!",
            "Tip: Pets with 3 stars or more might have Leader\nSkills, visit their profile to learn more!",
            "Tip: Use the Normal Summon to gain Pets up to 3\nstars!",
            "Tip: Use the Epic Summon to gain Pets up to 5\nstars!",
            "Tip: Enemies will become tougher as you\nprogress, remember to upgrade and evolve your\nPets!",
            "Tip: You can push other Pets away from enemy\nrange using your currently selected Pet!",
            "Tip: There are many types of Projectile attacks:\nnormal, piercing, homing, and more!",
            "Tip: Use Area Of Effect attacks to deal with\nclustered groups of enemies!",
            "Tip: Use Projectile attacks to deal with spread\nout enemies!",
            "Tip: Use Piercing attacks to pass through a\nnumber of enemies at once!",
            "Tip: Use Beam attacks to damage rows and lines\nof enemies!",
            "Tip: Always try to experiment with different\nkinds of Pets and combinations!",
            "Tip: Play harder events to get the best rewards!",
            "Tip: Be patient with small weak Pets, they might\nevolve into something great!",
            "Tip: Collect daily bonuses to get better and\nbetter rewards!",
            "Tip: Evolving Pets requires special evolution\nparticles, these can be mostly found in events!",
            "Tip: When your Pet reaches maximum level, it\nmight be able to evolve!",
            "Tip: Need a specific evolution particle? Find an\nevent that rewards it!",
            "Tip: The number of stars Pets have indicates the\nnumber of evolutions they have!",
            "Tip: Different Pets have different stats, some\ndeal more damage, have more health, or move\nfaster!",
            "Tip: Some leader Pets have special bonuses\nagainst bosses!",
            "Tip: You can assign your Pets in different\norders, sometimes the first strike matters the\nmost!",
            "Tip: Don't be afraid to try new Pets, you might\nlike them more than you think!",
            "Tip: Collect pickups. They can change the tide\nof the battle!",
            "Tip: No room for new Pets in your inventory?\nRank up to increase it's size!",
            "Tip: Pixies are a great source for XP when\nupgrading!",
            "Tip: Use Pets of the same element for a bigger\nXP boost when upgrading!",
            "Tip: Use Pets of the same type to increase\ncritical chance when upgrading!",
            "Tip: When aiming you can pull a Pet from\nanywhere on the screen, it's best to place your\nfinger at the screen center.",
            "Tip: Use the Dash attack to launch your Pets at\nsuper speed and cause extra damage!",
            "Tip: Use the Health Drain attack to steal health\npoints from any enemy your Pet hits!",
            "Tip: You can craft medium and large crystals in\nthe inventory screen!",
            "Tip: You can craft medium and large evolution\nparticles in the inventory screen!",
            "Tip: In Raids the key is to plan ahead, save\nyour best pets for the best cases!",
            "Tip: In Raids each pet can only be used once per\nday, make them count!",
            "Tip: In Raids always make sure you have enough\npets to finish the tier, sometime it's quantity\nover quality!",
            "Tip: In Raids the top 100 players with the best\nscore will get awesome rewards! The top 3 will\nget something even better!",
            "Tip: A Raid is over after 6 days, this is when\neveryone gets rewards!",
            "Tip: You can view global, local, and friend's\nRaid score in the Leaderboard!",
            "Tip: Tap a player name in the Leaderboard to\ntake a look at his Profile!",
            "Tip: You can change your name and picture in\nyour Profile page, this is how others will see\nyou!",
        }},
    };
}

using System;
using GameSparks.Core;
using Xunit;

/// <summary>
/// The evolution job: a pet at its max level, with the materials and gold its evolution takes,
/// becomes its evolved form from its profile, through typed commands on a profile past the first
/// battle.
/// </summary>
[Collection("Engine")]
public class EvolutionTests
{
	[Fact]
	public void MaxLevelPetWithItsMaterialsEvolvesAndIsItsNewFormAfterARestart()
	{
		GameSession game = new GameSession();
		// A profile four days old: the rating is due where the code asks for it.
		game.SavePlayedProfile(profile => {
			profile.meta.Load(new GSRequestData().AddDateUTC("created", DateTime.UtcNow.AddDays(-4)), Profile.FORMAT_VERSION);
			profile.player.gold = 500;
			profile.teams.SetSlotID(0, profile.roster.Add("water-bubblefin-1", "leader-attack-boost", 4, 0.12f));
			profile.inventory.SetAmount("crystal-medium", 1);
		});
		string first = game.Run("wait 10; tap PlayButton; wait 4; tap TeamElement0; wait 4; tap EvolveButton; wait 4; show; " +
			"tap EvolveButton; wait 12; show; tap AppRatingPopup/CloseButton; wait 2; show");
		// Bubblefin at level 5 of 5, one medium crystal of one, 300 gold.
		Assert.Contains("label: Lv. 5/5\nlabel: 1/1\nbutton: EvolveButton\nlabel: 300\n", first);
		Assert.Contains("evolution-successful petID=water-bubblefin-2 goldCost=300 oldRarity=1 newRarity=2 usedEvoMaterials=crystal-medium:1,", first);
		// The rating prompt follows the evolution sequence; closed, the profile shows the new form.
		Assert.Contains("screen: EvolutionScreen\npopup: AppRatingPopup\n", first);
		Assert.Contains("screen: CreatureProfileScreen\nlabel: Tidefin\n", first);
		Assert.Equal("", game.errors);

		// Its new form is kept: level 1 of Tidefin, with the critical hit chance it had (above
		// Tidefin's 8%), and the gold and crystal spent.
		string second = game.Run("wait 10; tap PlayButton; wait 4; tap TeamElement0; wait 4; show");
		Assert.Contains("screen: CreatureProfileScreen\nlabel: Tidefin\n", second);
		Assert.Contains("label: Level 1\n", second);
		Assert.Contains("label: 12%\n", second);
		Assert.Contains("label: 200\nbutton: AddGoldButton\n", second);
		Assert.Equal("", game.errors);
	}

	[Fact]
	public void EvolvingWantsTheMaxLevelThenTheMaterialsThenTheGold()
	{
		GameSession game = new GameSession();
		game.SavePlayedProfile(profile => {
			profile.player.gold = 100;
			profile.teams.SetSlotID(0, profile.roster.Add("fire-drillbot-1", "leader-attack-boost", 4));
			profile.teams.SetSlotID(1, profile.roster.Add("water-bubblefin-1", "leader-attack-boost", 4));
			profile.teams.SetSlotID(2, profile.roster.Add("water-bubblefin-1", "leader-attack-boost", 0));
			// A full team: its profiles lead to the next teammate.
			profile.teams.SetSlotID(3, profile.roster.Add("nature-sproutling-1", "leader-attack-boost", 0));
			profile.inventory.SetAmount("fire-small", 2);
		});
		string shown = game.Run("wait 10; tap PlayButton; wait 4; tap TeamElement0; wait 4; tap EvolveButton; wait 4; " +
			"tap EvolveButton; wait 2; show; tap CloseButton; wait 1; tap TopBarBackButton; wait 3; tap NextTeammateButton; wait 3; " +
			"tap EvolveButton; wait 4; tap EvolveButton; wait 2; show; tap ConfirmButton; wait 1; tap TopBarBackButton; wait 3; tap NextTeammateButton; wait 3; " +
			"tap EvolveButton; wait 4; tap EvolveButton; wait 2; show");
		string[] shows = shown.Split("screen: EvolutionScreen\n");
		// Drillbot at its max level with its two small embers, short of 400 of its 500 gold.
		Assert.Contains("evolution-failed reason=insufficient-gold petID=fire-drillbot-1 goldCost=500 missingGold=400", shown);
		Assert.Contains("popup: NoGoldPopup\n", shows[1]);
		Assert.Contains("label: 400?\n", shows[1]);
		// Bubblefin at its max level without its medium crystal.
		Assert.Contains("evolution-failed reason=missing-evo-materials petID=water-bubblefin-1 requiredMaterials=crystal-medium:1, missingMaterials=crystal-medium:1,", shown);
		Assert.Contains("popup: MissingEvoMaterialsPopup\n", shows[2]);
		// Bubblefin at level 1 lacks the crystal too, but its level is told first.
		Assert.Contains("evolution-failed reason=not-max-level petID=water-bubblefin-1 petCurrentLevel=1 petMaxLevel=5", shown);
		Assert.Contains("popup: NotMaxLevelPopup\n", shows[3]);
		Assert.DoesNotContain("evolution-successful", shown);
		Assert.DoesNotContain("gold-spent", shown);
		Assert.Equal("", game.errors);
	}
}

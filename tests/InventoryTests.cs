using Xunit;

/// <summary>
/// The inventory job: evolution materials won in the campaign, counted in the inventory screen and
/// crafted into the next tier with gold, through typed commands.
/// </summary>
[Collection("Engine")]
public class InventoryTests
{
	[Fact]
	public void MaterialsWonInTheCampaignAreCraftedAndKeptAfterARestart()
	{
		GameSession game = new GameSession();
		string first = game.Run(CampaignTests.FIRST_LEVEL_TO_VICTORY + "; tap InventoryButton; wait 3; show; " +
			"tap fire-medium; tap CraftButton; wait 2; show; tap CloseButton; wait 1; " +
			"tap crystal-medium; tap CraftButton; wait 2; tap CraftingPopup/CraftButton; wait 3; show");
		// Level 1-1's first reward: a small ember and two small crystals, and 600 gold in all.
		Assert.Contains("button: crystal-small\nlabel: 2\nbutton: crystal-medium\nlabel: 0\n", first);
		// Three small embers make an ember: with one, the popup's craft button stays disabled.
		Assert.Contains("popup: CraftingPopup", first);
		Assert.Contains("label: Craft Ember?\nlabel: 1/3\nlabel: 100\nbutton: CloseButton\n", first);
		// Two small crystals and 200 gold make a medium crystal.
		Assert.Contains("crafting-successful materialID=crystal-medium goldCost=200 usedEvoMaterials=crystal-small:2,", first);
		Assert.Equal("", game.errors);

		string second = game.Run("wait 10; tap PlayButton; wait 4; tap InventoryButton; wait 3; show");
		Assert.Contains("button: crystal-small\nlabel: 0\nbutton: crystal-medium\nlabel: 1\n", second);
		Assert.Contains("button: fire-small\nlabel: 1\n", second);
		Assert.Contains("label: 400\n", second);
		Assert.Equal("", game.errors);
	}

	[Fact]
	public void CraftingShortOfGoldOffersTheMissingGoldForCreditsAndThenCrafts()
	{
		GameSession game = new GameSession();
		game.SavePlayedProfile(profile => {
			profile.player.gold = 50;
			profile.inventory.SetAmount("crystal-small", 2);
		});
		string shown = game.Run("wait 10; tap PlayButton; wait 4; tap InventoryButton; wait 3; " +
			"tap CraftButton; wait 2; tap CraftingPopup/CraftButton; wait 2; show; tap NoGoldPopup/CloseButton; wait 2; show; " +
			"tap CraftButton; wait 2; tap CraftingPopup/CraftButton; wait 2; tap BuyButton; wait 3; show");
		string[] shows = shown.Split("screen: InventoryScreen\n");
		// 150 gold is missing, at 100 gold a credit: 2 credits.
		Assert.Contains("popup: NoGoldPopup\n", shows[1]);
		Assert.Contains("label: 150?\n", shows[1]);
		// Closed: nothing is spent and the inventory screen takes input again.
		Assert.DoesNotContain("popup:", shows[2]);
		Assert.Contains("button: crystal-small\nlabel: 2\n", shows[2]);
		// Bought: the credits pay the missing gold and the craft goes on.
		Assert.Contains("credits-spent amount=2 sourceScreen=NoGoldPopup", shown);
		Assert.Contains("button: crystal-small\nlabel: 0\nbutton: crystal-medium\nlabel: 1\n", shows[3]);
		Assert.Contains("button: AddGoldButton\nlabel: 18\n", shows[3]);
		Assert.Equal("", game.errors);
	}

}

using System.Collections.Generic;
using System.Xml;
using Xunit;

/// <summary>
/// The inventory job: evolution materials won in the campaign, counted in the inventory screen and
/// crafted into the next tier with gold, through typed commands.
/// </summary>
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
		SaveProfile(game.dataDir, 50, new Dictionary<string, int> { { "crystal-small", 2 } });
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

	/// <summary>
	/// A profile past the first battle (its tutorial done, every progress gate open), with this gold
	/// and these materials, saved by the game's own Profile in the session's data folder.
	/// </summary>
	internal static void SaveProfile(string _dir, int _gold, Dictionary<string, int> _items)
	{
		GameSession.InProfile(_dir, profile => {
			profile.tutorials.SetStatus("first-battle", ProfileTutorials.Status.COMPLETE);
			XmlDocument gates = Utils.GetXMLDocument("XML/ProgressGates.xml");
			foreach(XmlNode gate in gates.SelectNodes("ProgressGates/ProgressGate")) profile.progressGates.SetOpen(gate.Attributes["id"].Value, true);
			profile.campaign.SetLevelStatus("region-1", "level-1-1", ProfileCampaign.Status.COMPLETED);
			profile.player.gold = _gold;
			foreach(KeyValuePair<string, int> item in _items) profile.inventory.SetAmount(item.Key, item.Value);
			profile.Save();
		});
	}
}

using System.Text.RegularExpressions;
using Xunit;

public class StoreTests
{
	/// <summary>
	/// On the online test start (the store's credits products come from the Hatch store): level 1-2's stamina spent
	/// twice down to too little, refilled with credits in NoStaminaPopup; gold bought with credits in the store; a
	/// credits product's purchase answered unpaid, which gives nothing.
	/// </summary>
	[Fact]
	public void StaminaIsSpentAndRefilledGoldIsBoughtAndACreditsPurchaseIsRefused()
	{
		GameSession game = new GameSession { program = "OnlineStart.dll" };
		string startAndLeave = "tap level-1-2/UnlockedButton; wait 4; tap FightButton; wait 8; " +
			"tap PauseButton; wait 1; tap QuitButton; wait 1; tap ConfirmButton; wait 6; ";
		string shown = game.Run(CampaignTests.FIRST_LEVEL_TO_VICTORY + "; " + startAndLeave + startAndLeave +
			"tap level-1-2/UnlockedButton; wait 4; tap FightButton; wait 2; show; tap BuyButton; wait 8; " +
			"tap PauseButton; wait 1; tap QuitButton; wait 1; tap ConfirmButton; wait 6; " +
			"tap AddGoldButton; wait 2; tap item-gold-small/BuyButton; wait 2; tap CreditsTabButton; wait 1; " +
			"tap credits_100/BuyButton; wait 3; show");
		// 10 stamina, 4 a start: 2 left, and the refill to the cap costs 10 of the 20 credits.
		Assert.Contains("popup: NoStaminaPopup", shown);
		Assert.Contains("button: BuyButton\nlabel: Refill stamina\nlabel: 10\n", shown);
		Assert.Contains("label: 2/10\n", shown);
		Assert.Contains("credits-spent amount=10 sourceScreen=NoStaminaPopup", shown);
		Assert.Equal(3, Regex.Matches(shown, "stamina-spent amount=4 sourceScreen=PreBattleScreen").Count);
		Assert.Contains("gold-added amount=500 sourceButton=BuyButton sourceEvent=store sourceType= sourceName=item-gold-small", shown);
		Assert.Contains("appstore-transaction-failed message=ErrorOperationCanceled", shown);
		Assert.DoesNotContain("credits-added", shown);
		// The store's credits tab, and the top bar: 600 + 500 gold, 20 - 10 - 5 credits, 10 - 4 stamina.
		string last = shown.Substring(shown.LastIndexOf("screen:"));
		Assert.Contains("popup: StorePopup", last);
		Assert.Contains("label: 100 Credits\nbutton: BuyButton", last);
		Assert.Contains("label: 1,100\nbutton: AddGoldButton\nlabel: 5\nbutton: AddCreditsButton\nlabel: 6/10\n", last);
		Assert.Equal("", game.errors);
	}

	/// <summary>Offline the store has no credits tab: the top bar's credits button opens it on the gold tab.</summary>
	[Fact]
	public void OfflineCreditsButtonOpensTheStoreOnItsGoldTab()
	{
		GameSession game = new GameSession();
		game.SavePlayedProfile(profile => { });
		string shown = game.Run("wait 8; tap PlayButton; wait 4; tap AddCreditsButton; wait 2; show");
		Assert.Contains("popup: StorePopup", shown);
		Assert.Contains("label: 500 gold\nlabel: Pile of gold\nbutton: BuyButton", shown);
		Assert.Equal("", game.errors);
	}
}

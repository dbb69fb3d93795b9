using Xunit;

public class TargetedOfferTests
{
	/// <summary>
	/// On the online test start (the offer's product is the Hatch store's): after the first level the offer opens by
	/// itself on the base screen, its purchase is answered unpaid and gives nothing, it closes to its button with the
	/// timer; a restart keeps it seen (the button, no popup).
	/// </summary>
	[Fact]
	public void OfferOpensAfterTheFirstLevelIsRefusedUnpaidAndStaysSeen()
	{
		GameSession game = new GameSession { program = "OnlineStart.dll" };
		string shown = game.Run(CampaignTests.FIRST_LEVEL_TO_VICTORY + "; tap TopBarBackButton; wait 4; show; " +
			"tap BuyButton; wait 3; tap CloseButton; wait 2; show");
		Assert.Contains("targeted-offer-popup-shown offerID=offer-starter productID=offer_starter", shown);
		Assert.Contains("popup: TargetedOfferPopup", shown);
		Assert.Contains("label: Starter offer\nlabel: 300 credits for a new trainer\nlabel: 2d 23h", shown);
		Assert.Contains("button: BuyButton\nlabel: $1.99\nbutton: CloseButton", shown);
		Assert.Contains("appstore-transaction-failed message=ErrorOperationCanceled", shown);
		Assert.DoesNotContain("credits-added", shown);
		string closed = shown.Substring(shown.LastIndexOf("screen:"));
		Assert.StartsWith("screen: BaseScreen\nbutton:", closed);
		Assert.Contains("button: TargetedOfferButtonContainer\nlabel: 2d 23h", closed);
		Assert.Contains("label: 600\nbutton: AddGoldButton\nlabel: 20\nbutton: AddCreditsButton", closed);
		Assert.Equal("", game.errors);

		shown = game.Run("wait 10; tap PlayButton; wait 5; show");
		Assert.Contains("button: TargetedOfferButtonContainer\nlabel: 2d 23h", shown);
		Assert.DoesNotContain("popup: TargetedOfferPopup", shown);
		Assert.Equal("", game.errors);
	}
}

using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

/// <summary>
/// A new player's first session on the online test start (tests/OnlineStart), shared by the online jobs' tests:
/// the first level won, the profile saved through GameSparks.
/// </summary>
public sealed class OnlinePlayer
{
	public readonly GameSession game = new GameSession { program = "OnlineStart.dll" };
	public readonly string firstSession;

	public OnlinePlayer()
	{
		firstSession = game.Run("wait 9; show; tap PlayButton; wait 6; drag 360 600 360 200; wait 10; drag 360 600 360 200; wait 20; show");
	}

	/// <summary>
	/// A later session of this player in a copy of its data folder (device, server world), where the server's copy of its
	/// profile has been given this rank and gold, as a player who has played a while has.
	/// </summary>
	public GameSession Later(int _rank, int _gold)
	{
		GameSession later = new GameSession { program = "OnlineStart.dll" };
		foreach(string file in Directory.GetFiles(game.dataDir)) File.Copy(file, Path.Combine(later.dataDir, Path.GetFileName(file)));
		string userId = JsonNode.Parse(File.ReadAllText(Path.Combine(later.dataDir, "gamesparks_device.json")))["userId"].GetValue<string>();
		string worldFile = Path.Combine(later.dataDir, "server_world.json");
		JsonNode world = JsonNode.Parse(File.ReadAllText(worldFile));
		JsonNode player = world["players"][userId]["profile"]["player"];
		player["rank"] = _rank;
		player["gold"] = _gold;
		File.WriteAllText(worldFile, world.ToJsonString());
		return later;
	}
}

public class OnlineTests : IClassFixture<OnlinePlayer>
{
	private readonly OnlinePlayer m_player;

	public OnlineTests(OnlinePlayer _player)
	{
		m_player = _player;
	}

	/// <summary>
	/// The online test start passes the online start's checks to the splash screen, signed in to GameSparks; the
	/// profile saved through GameSparks after the first level is read by the next run, which reaches the base screen.
	/// </summary>
	[Fact]
	public void OnlineTestStartKeepsTheProfileThroughGameSparks()
	{
		string shown = m_player.firstSession;
		Assert.Contains("screen: SplashScreen\nbutton: PlayButton\nbutton: FacebookConnectButton", shown);
		Assert.Contains("screen: VictoryScreen", shown);
		Assert.True(File.Exists(Path.Combine(m_player.game.dataDir, "gamesparks_device.json")));
		Assert.Equal("", m_player.game.errors);

		GameSession game = m_player.Later(1, 600);
		shown = game.Run("wait 9; tap PlayButton; wait 4; show");
		Assert.Contains("screen: BaseScreen", shown);
		Assert.Contains("label: 600\nbutton: AddGoldButton", shown);
		Assert.Equal("", game.errors);
	}

	/// <summary>The game's own online start, with this machine's device values, stops at the network check.</summary>
	[Fact]
	public void OnlineStartStopsWithoutNetwork()
	{
		GameSession game = new GameSession();
		string shown = game.Run("wait 8; show", "online");
		Assert.Contains("label: CONNECTION ERROR", shown);
		Assert.Contains("label: ERROR 010000", shown);
	}

	/// <summary>
	/// Clans: the world's clan found by search and joined, then left; a clan created for its gold (a bad name refused
	/// once), edited, and found by search.
	/// </summary>
	[Fact]
	public void ClanFoundJoinedLeftCreatedAndEdited()
	{
		GameSession game = m_player.Later(4, 2000);
		string shown = game.Run("wait 9; tap PlayButton; wait 4; tap ClanButton; wait 4; show; tap SearchButton; wait 1; type ember; wait 2; " +
			"tap ClanSearchPopup/ScrollPanel/ElementContainer/ClanSearchElement(Clone)/Button; wait 2; tap JoinButton; wait 4; show; " +
			"tap ClanInfoButton; wait 2; tap LeaveButton; wait 1; tap ConfirmButton; wait 4; show; " +
			"tap CreateButton; wait 1; tap EditNameButton; wait 0.2; type Stupid Clan; wait 0.2; show; tap EditNameButton; wait 0.2; type Star Pals; wait 0.2; " +
			"tap BrowseIconsButton; wait 1; tap 000/Grid/IconElement01/Button; wait 1; tap CreateButton; wait 4; " +
			"tap ClanInfoButton; wait 2; tap EditButton; wait 2; tap EditDescriptionButton; wait 0.2; type We fight; wait 0.2; tap ApplyButton; wait 3; show; " +
			"tap CloseButton; wait 1; tap SearchButton; wait 1; type star; wait 2; show");
		string[] shows = shown.Split("screen: ");
		Assert.Contains("ClanLandingScreen\nbutton: Button\nlabel: Ember Guard\nlabel: 1/50", shows[1]);
		Assert.Contains("ClanChatScreen\nlabel: Ember Guard\nlabel: 2/50 members", shows[2]);
		Assert.Contains("ClanLandingScreen\nbutton: Button\nlabel: Ember Guard\nlabel: 1/50", shows[3]);
		Assert.Contains("popup: ClanEditPopup", shows[4]);
		Assert.Contains("label: Create a clan\nlabel: Clan name\nbutton: EditNameButton", shows[4]);
		Assert.Contains("popup: ClanProfilePopup\nlabel: Star Pals\nlabel: 1/50 members", shows[5]);
		Assert.Contains("label: We fight\nlabel: Anywhere", shows[5]);
		Assert.Contains("label: Admin\nlabel: 5\nbutton: EditButton\nbutton: LeaveButton", shows[5]);
		Assert.Contains("label: 1,000\n", shows[5]);
		Assert.Contains("popup: ClanSearchPopup", shows[6]);
		Assert.Contains("label: star\nbutton: SearchButton\nbutton: Button\nlabel: Star Pals\nlabel: 1/50", shows[6]);
		Assert.Equal("", game.errors);
	}

	/// <summary>
	/// Clan chat and gifts: the other member's message and gift request listed, a message sent and shown; a gift
	/// requested, answered by the other member and claimed; the other member's request answered for its gold.
	/// </summary>
	[Fact]
	public void ClanChatMessageAndGiftsRequestedClaimedAndSent()
	{
		GameSession game = m_player.Later(4, 2000);
		string shown = game.Run("wait 9; tap PlayButton; wait 4; tap ClanButton; wait 4; tap ClanSearchElement(Clone)/Button; wait 2; tap JoinButton; wait 4; " +
			"tap SendMessageButton; wait 0.5; type Hello team; wait 2; show; " +
			"tap RequestGiftButton; wait 1; tap ClanGiftRequestSelectionElement(Clone)/Button; wait 0.5; tap RequestButton; wait 3; show; " +
			"tap ClaimButton; wait 3; tap ContributeButton; wait 3; show");
		string[] shows = shown.Split("screen: ");
		Assert.Contains("ClanChatScreen\nlabel: Ember Guard\nlabel: 2/50 members\nlabel: Mira\nlabel: now\nlabel: Welcome to Ember Guard!\n" +
			"label: Guest", shows[1]);
		Assert.Contains(" joined the clan\nlabel: Mira\n", shows[1]);
		Assert.Contains("label: Requests a gacha token\n", shows[1]);
		Assert.Contains("label: You\nlabel: now\nlabel: Hello team\n", shows[1]);
		Assert.Contains("popup: ClanGiftReceivedPopup", shows[2]);
		Assert.Contains("label: Mira: 1\nbutton: ClaimButton", shows[2]);
		Assert.DoesNotContain("Requests a gacha token", shows[3]);
		Assert.DoesNotContain("RequestGiftButton", shows[3]);
		Assert.Contains("label: 2,050\nbutton: AddGoldButton", shows[3]);
		Assert.Equal("", game.errors);
	}

	/// <summary>
	/// Leaderboards, inbox and profiles: the players' board with the other players' raid scores, another player's
	/// public profile from it, the clans' board; the inbox's system message from the Hatch
	/// files and its counter, its news tab the ads' news feed; the player's own profile, whose portrait changed is kept by the server.
	/// </summary>
	[Fact]
	public void LeaderboardsInboxAndProfiles()
	{
		GameSession game = m_player.Later(1, 600);
		string shown = game.Run("wait 9; tap PlayButton; wait 4; show; tap LeaderboardsButton; wait 2; show; " +
			"tap PlayersTab/ScrollPanel/Table/LeaderboardsPopupPlayerElement(Clone)/Button; wait 3; show; tap CloseButton; wait 1; " +
			"tap TabNavClansButton; wait 2; show; tap CloseButton; wait 1; tap InboxButton; wait 2; show; tap TabNavNewsButton; wait 1; show; tap CloseButton; wait 1; " +
			"tap TopBarPlayerProfile; wait 3; show; tap EditPortraitButton; wait 1; tap 000/Grid/PortraitElement02; wait 1; tap CloseButton; wait 2");
		string[] shows = shown.Split("screen: ");
		Assert.Contains("button: InboxButton\nlabel: 1\n", shows[1]);
		Assert.Contains("button: Button\nlabel: 1.\nlabel: 7\nlabel: Mira\nlabel: Tier 2\nlabel: 2,400\nbutton: Button\nlabel: 2.\nlabel: 4\nlabel: Tobin", shows[2]);
		Assert.Contains("popup: PlayerProfilePopup", shows[3]);
		Assert.Contains("label: Tobin\nlabel: ID WORLD-PL\nlabel: 4\n", shows[3]);
		Assert.Contains("button: Button\nlabel: 1.\nlabel: Ember Guard\nlabel: 1,200", shows[4]);
		Assert.Contains("popup: InboxPopup", shows[5]);
		Assert.Contains("label: Welcome, tamer!\nlabel: Raids open every week. Good luck!", shows[5]);
		Assert.Contains("NewsFeed.xp: Raid season 2 opens on Monday", shows[6]);
		Assert.Contains("popup: PlayerProfilePopup", shows[7]);
		Assert.Contains("button: EditPortraitButton\nlabel: Guest", shows[7]);
		Assert.Equal("", game.errors);

		string userId = JsonNode.Parse(File.ReadAllText(Path.Combine(game.dataDir, "gamesparks_device.json")))["userId"].GetValue<string>();
		JsonNode world = JsonNode.Parse(File.ReadAllText(Path.Combine(game.dataDir, "server_world.json")));
		Assert.Equal("water-bubblefin-1", world["players"][userId]["profile"]["player"]["portrait"].GetValue<string>());
	}

	/// <summary>
	/// Facebook connected from the splash screen (the profile's overwrite confirmed); the next start is still connected: the friends' board lists the friend,
	/// a stamina gift is sent to the friend (the server keeps it), the friend's gacha token is claimed, the invite sent,
	/// and the settings disconnect.
	/// </summary>
	[Fact]
	public void FacebookConnectedGiftsSentAndClaimedThenDisconnected()
	{
		GameSession game = m_player.Later(1, 600);
		Assert.Contains("screen: BaseScreen", game.Run("wait 9; tap FacebookConnectButton; wait 1; tap ConnectButton; wait 1; tap ConfirmButton; wait 2; show"));

		string shown = game.Run("wait 9; show; tap PlayButton; wait 4; tap LeaderboardsButton; wait 2; tap TabNavFriendsButton; wait 2; show; " +
			"tap CloseButton; wait 1; tap InboxButton; wait 2; tap TabNavGiftsButton; wait 2; tap SendGiftTabButton; wait 2; tap Mira/Toggle; " +
			"tap SendToAllButton; wait 1; tap GiftTypeStamina; tap ChooseButton; wait 2; tap ReceiveGiftTabButton; wait 2; show; tap AcceptAllButton; " +
			"wait 2; show; tap InviteButton; wait 1; tap CloseButton; wait 1; tap TopBarSettingsButton; wait 1; tap FacebookDisconnectButton; " +
			"wait 1; tap ConfirmButton; wait 4; show");
		string[] shows = shown.Split("screen: ");
		Assert.Contains("SplashScreen\nbutton: PlayButton\nlabel", shows[1]);
		Assert.Contains("label: 1.\nlabel: 7\nlabel: Mira\nlabel: Tier 2\nlabel: 2,400\n", shows[2]);
		Assert.Contains("button: GachaButton\nlabel: 1\n", shows[3]);
		Assert.Contains("label: Mira\nlabel: Sent you 1 gacha token\nbutton: SendButton", shows[3]);
		Assert.Contains("button: GachaButton\nlabel: 2\n", shows[4]);
		Assert.DoesNotContain("label: Mira", shows[4]);
		Assert.Contains("Facebook: app request \"Play with me\" sent to 1 friend(s)", shown);
		Assert.Contains("popup: FacebookDisconnectRestartPopup", shows[5]);
		Assert.Equal("", game.errors);

		JsonNode gift = JsonNode.Parse(File.ReadAllText(Path.Combine(game.dataDir, "server_world.json")))["facebookGifts"].AsObject()
			.Select(g => g.Value).Single(g => g["target"]["id"].GetValue<string>() == "100000000000001");
		Assert.Equal(0, gift["type"].GetValue<int>());
	}
}

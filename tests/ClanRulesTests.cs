using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// In-process tests of the clan rules the client holds: the name and text checks, and who may answer a gift request
/// with what.
/// </summary>
[Collection("Engine")]
public class ClanRulesTests
{
	private static void InManagers(Action _body)
	{
		string dir = Directory.CreateTempSubdirectory("game-test-").FullName;
		try {
			GameSession.InProfile(dir, profile => {
				GameObject managers = new GameObject("Managers");
				managers.AddComponent<BadWordsManager>().Init();
				managers.AddComponent<ClanGiftManager>().Init();
				_body();
			});
		} finally {
			Directory.Delete(dir, true);
		}
	}

	[Fact]
	public void ClanNamesAndTextsAreCheckedForBadWords()
	{
		InManagers(() => {
			// Names are refused with the word hidden by spaces or case; texts get it masked.
			Assert.True(BadWordsManager.Instance.ContainsBadWords("Stu pid Clan", true));
			Assert.False(BadWordsManager.Instance.ContainsBadWords("Star Pals", true));
			Assert.DoesNotContain("idiot", BadWordsManager.Instance.GetSanitized("no idiot here"));
		});
	}

	[Fact]
	public void GiftRequestsAreAnsweredWithinTheirRules()
	{
		InManagers(() => {
			ClanGiftRequestProperties evo = ClanGiftManager.Instance.GetGiftRequestProperties("evo-fire-s");
			Assert.Equal(0, evo.requiredRank);
			Assert.Equal(3, evo.requestedGift.amount);

			ClanGiftRequest request = new ClanGiftRequest { id = "r1", requestedGift = evo.requestedGift, contribution = evo.contribution,
				maxContributionCount = evo.maxContributionCount, status = ClanGiftRequest.Status.OPEN };
			// A material gift needs the contribution's amount in the inventory.
			Assert.False(ClanGiftManager.Instance.CanContribute(request));
			Profile.Instance.inventory.Add("evo-fire-s", 1);
			Assert.True(ClanGiftManager.Instance.CanContribute(request));
			// Each player answers a request up to its maximum count.
			Profile.Instance.clanGifting.SetContribution("r1", DateTime.UtcNow.AddHours(1), evo.maxContributionCount);
			Assert.False(ClanGiftManager.Instance.CanContribute(request));
			// Only open requests can be answered.
			request.id = "r2";
			Assert.True(ClanGiftManager.Instance.CanContribute(request));
			request.status = ClanGiftRequest.Status.FULFILLED;
			Assert.False(ClanGiftManager.Instance.CanContribute(request));
		});
	}
}

/*
 * Inbox tab whose only content is the news feed from HatchAdsManager: the feed is opened after the
 * tab activates and closed before it deactivates. The tab is never busy and has no buttons or
 * refresh.
 */
using HatchWrapper;

public class InboxNewsTab : InboxTabBase
{
	public override bool busy
	{
		get { return false; }
	}

	public override void Hide()
	{
		HatchAdsManager.Instance.HideNewsFeed();

		gameObject.SetActive(false);
	}

	public override void Init() { }

	public override void OnButtonPressed(string name) { }

	public override void Refresh() { }

	public override void Show(string param = null)
	{
		gameObject.SetActive(true);

		HatchAdsManager.Instance.ShowNewsFeed();
	}
}

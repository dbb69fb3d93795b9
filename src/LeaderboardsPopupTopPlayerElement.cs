/*
 * Shows a highlighted row for a top-ranked solo raid player together with that player's rewards.
 * Create instantiates the prefab, binds the named widgets, builds a fixed set of reward slots in a
 * grid and hides the row. Show fills place, portrait, rank and name from the entry, fills each
 * reward slot from the matching list item or hides the slot, then asks the grid to re-layout.
 * Clicking passes the player's gsid to the callback.
 */
using UnityEngine;
using System.Collections.Generic;

[SelectionBase]

public class LeaderboardsPopupTopPlayerElement : MonoBehaviour
{
	public delegate void ClickCallback(string gameSparksID);

	/// <summary>
	/// Scale applied to each reward slot when it is created.
	/// </summary>
	private const float REWARD_ELEMENT_SCALE = 1.1f;

	/// <summary>
	/// Fixed slot count, so rewards past the third are never shown.
	/// </summary>
	private const int MAX_REWARDS = 3;
	private const string PREFAB_PATH = "Prefabs/UI/Leaderboards/LeaderboardsPopupTopPlayerElement";

	private static readonly string[] PLACE_ICON_NAMES =
	{
		"UI_Leaderboards_Place_01",
		"UI_Leaderboards_Place_02",
		"UI_Leaderboards_Place_03"
	};

	private ClickCallback m_clickCallback;
	private string m_gameSparksID;

	private UIButton m_button;
	private UISprite m_placeIcon;
	private UILabel m_placeLabel;
	private UITexture m_portrait;
	private UILabel m_rankLabel;
	private UILabel m_nameLabel;
	private UIGrid m_rewardsGrid;
	private MenuEventReward[] m_rewards;

	public static LeaderboardsPopupTopPlayerElement Create(Transform parent)
	{
		GameObject go = GameObject.Instantiate(Utils.GetResource(PREFAB_PATH, true) as GameObject);
		go.transform.parent = parent;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;

		LeaderboardsPopupTopPlayerElement popup = go.AddComponent<LeaderboardsPopupTopPlayerElement>();
		popup.Init();
		return popup;
	}

	public void Show(SoloRaidLeaderboard.Entry entry, List<GameSparks.Reward> rewards, ClickCallback clickCallback)
	{
		m_clickCallback = clickCallback;

		if (entry == null)
		{
			Hide();
			return;
		}

		m_gameSparksID = entry.gsid;

		if (entry.position <= PLACE_ICON_NAMES.Length && entry.position > 0)
		{
			m_placeIcon.spriteName = PLACE_ICON_NAMES[entry.position - 1];
			m_placeIcon.gameObject.SetActive(true);
		}
		else
		{
			m_placeIcon.gameObject.SetActive(false);
		}

		if(entry.position > 0)
		{
			m_placeLabel.text = string.Format("{0}.", entry.position);
		}
		else
		{
			m_placeLabel.text = "-";			
		}

		// Falls back to the default portrait when the pet has no properties or an empty portrait
		// path.
		PetProperties portraitProperties = PetManager.Instance.GetProperties(entry.portrait);
		if (portraitProperties != null && !string.IsNullOrEmpty(portraitProperties.resources.portrait))
		{
			m_portrait.mainTexture = Utils.GetResource(portraitProperties.resources.portrait) as Texture2D;
		}
		else
		{
			// Use default pet icon if we don't have the pet yet!
			m_portrait.mainTexture = Utils.GetResource("UI/Portraits/Pet_Portrait_Default") as Texture2D;
		}

		// Rank is stored zero-based and shown plus one.
		m_rankLabel.text = string.Format("{0}", entry.rank + 1);
		m_nameLabel.text = entry.displayName;

		m_button.isEnabled = m_clickCallback != null;

		// Slot i shows rewards[i]. A null list, a short list or a null item hides that slot, so
		// two rewards leave the third slot hidden.
		for (int i = 0; i < m_rewards.Length; i++)
		{
			if (rewards == null || rewards.Count <= i || rewards[i] == null)
			{
				m_rewards[i].Hide();
			}
			else
			{
				m_rewards[i].Show(new RewardDisplayProperties(rewards[i]));
			}
		}

		// Shown and hidden slots change the layout, so the grid must reposition after every fill.
		m_rewardsGrid.repositionNow = true;

		gameObject.SetActive(true);	
	}

	public void Hide()
	{
		m_gameSparksID = string.Empty;

		m_portrait.mainTexture = null;
		gameObject.SetActive(false);
	}

	private void Init()
	{
		Utils.BindComponent<UISprite>(ref m_placeIcon, "PlaceIcon", transform);
		Utils.BindComponent<UILabel>(ref m_placeLabel, "PlaceLabel", transform);
		Utils.BindComponent<UITexture>(ref m_portrait, "Portrait", transform);
		Utils.BindComponent<UILabel>(ref m_rankLabel, "RankLabel", transform);
		Utils.BindComponent<UILabel>(ref m_nameLabel, "NameLabel", transform);
		Utils.BindComponent<UIButton>(ref m_button, "Button", transform);
		Utils.BindComponent<UIGrid>(ref m_rewardsGrid, "RewardsContainer", transform);

		// The slots are created once here and reused by every Show call.
		m_rewards = new MenuEventReward[MAX_REWARDS];
		for (int i = 0; i < m_rewards.Length; i++)
		{
			m_rewards[i] = MenuEventReward.Create(m_rewardsGrid.transform);
			m_rewards[i].transform.localScale = Vector3.one * REWARD_ELEMENT_SCALE;
		}
		m_rewardsGrid.repositionNow = true;

		m_button.onClick.Add(new EventDelegate(OnButtonClicked));

		m_portrait.mainTexture = null;
		gameObject.SetActive(false);
	}

	private void OnButtonClicked()
	{
		if(m_clickCallback != null)
		{
			m_clickCallback(m_gameSparksID);
		}
	}
}

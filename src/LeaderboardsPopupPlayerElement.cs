/*
 * Shows one player row of a solo raid leaderboard. Create instantiates the prefab under a parent,
 * binds its named widgets and leaves the row hidden. Show fills it from a
 * SoloRaidLeaderboard.Entry with place, movement since the last ranking, pet portrait, rank, tier
 * and score, or hides it when the entry is null. Clicking the row passes the player's gsid to the
 * optional callback, and the button is disabled without one.
 */
using UnityEngine;

[SelectionBase]

public class LeaderboardsPopupPlayerElement : MonoBehaviour
{
	public delegate void ClickCallback(string gameSparksID);

	public enum DisplayMode
	{
		OTHER = 0,
		SELF_PLAYER = 1,
		SELF_FRIENDS = 2
	}

	private const string PREFAB_PATH = "Prefabs/UI/Leaderboards/LeaderboardsPopupPlayerElement";

	/// <summary>
	/// Indexed by (int)DisplayMode. OTHER and SELF_PLAYER share a sprite, and SELF_FRIENDS uses the
	/// green variant. Both SELF modes also turn on the frame.
	/// </summary>
	private static readonly string[] BACKGROUND_SPRITE_NAMES =
	{
		"UI_Events_Level_Button",
		"UI_Events_Level_Button",		
		"UI_Events_Level_Button_Green"
	};

	private static readonly string[] PLACE_ICON_NAMES =
	{
		"UI_Leaderboards_Place_01",
		"UI_Leaderboards_Place_02",
		"UI_Leaderboards_Place_03"
	};

	private ClickCallback m_clickCallback;
	private string m_gameSparksID;

	private UIButton m_button;
	private UISprite m_background;
	private UISprite m_placeIcon;
	private UILabel m_placeLabel;
	private UISprite m_deltaArrowUp;
	private UILabel m_deltaPositiveLabel;
	private UISprite m_deltaArrowDown;
	private UILabel m_deltaNegativeLabel;
	private UISprite m_deltaEqual;
	private UITexture m_portrait;
	private UILabel m_rankLabel;
	private UILabel m_nameLabel;
	private UILabel m_tierLabel;
	private UILabel m_scoreLabel;
	private UISprite m_frame;

	public static LeaderboardsPopupPlayerElement Create(Transform parent)
	{
		GameObject go = GameObject.Instantiate(Utils.GetResource(PREFAB_PATH, true) as GameObject);
		go.transform.parent = parent;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;

		LeaderboardsPopupPlayerElement popup = go.AddComponent<LeaderboardsPopupPlayerElement>();
		popup.Init();
		return popup;
	}

	/// <summary>
	/// The callback defaults to null, which leaves the row shown but not clickable.
	/// </summary>
	public void Show(SoloRaidLeaderboard.Entry entry, DisplayMode mode, ClickCallback clickCallback = null)
	{
		m_clickCallback = clickCallback;

		if (entry == null)
		{
			Hide();
			return;
		}

		m_gameSparksID = entry.gsid;

		m_background.spriteName = BACKGROUND_SPRITE_NAMES[(int)mode];
		m_frame.gameObject.SetActive(mode != DisplayMode.OTHER);

		// Example: position 3 uses PLACE_ICON_NAMES[2], while positions of 0 or less show no icon
		// and "-" as the label.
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

		// Exactly one delta group is visible. A positive delta shows the up arrow with the number,
		// a negative delta shows the down arrow with its signed value (-3 shows "-3"), and zero
		// shows only the equal sign.
		if (entry.positionDelta > 0)
		{
			m_deltaArrowUp.gameObject.SetActive(true);
			m_deltaPositiveLabel.gameObject.SetActive(true);
			m_deltaPositiveLabel.text = string.Format("{0}", entry.positionDelta);
			m_deltaArrowDown.gameObject.SetActive(false);
			m_deltaNegativeLabel.gameObject.SetActive(false);
			m_deltaEqual.gameObject.SetActive(false);			
		}
		else if (entry.positionDelta < 0)
		{
			m_deltaArrowUp.gameObject.SetActive(false);
			m_deltaPositiveLabel.gameObject.SetActive(false);
			m_deltaArrowDown.gameObject.SetActive(true);
			m_deltaNegativeLabel.gameObject.SetActive(true);
			m_deltaNegativeLabel.text = string.Format("{0}", entry.positionDelta);
			m_deltaEqual.gameObject.SetActive(false);
		}
		else
		{
			m_deltaArrowUp.gameObject.SetActive(false);
			m_deltaPositiveLabel.gameObject.SetActive(false);		
			m_deltaArrowDown.gameObject.SetActive(false);
			m_deltaNegativeLabel.gameObject.SetActive(false);
			m_deltaEqual.gameObject.SetActive(true);
		}

		// The portrait comes from the pet properties keyed by entry.portrait. The default portrait
		// is used when no properties are found or their portrait path is empty.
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

		// Rank and tier are shown one higher than stored, so rank 0 shows "1" and tier 2 shows the
		// localized tier word followed by 3.
		m_rankLabel.text = string.Format("{0}", entry.rank + 1);
		m_nameLabel.text = entry.displayName;
		m_tierLabel.text = string.Format("{0} {1}", StringManager.Instance.GetString("POPUP_LEADERBOARDS_ENTRY_TIER"), entry.tier + 1);			
		// The n0 format adds group separators with no decimals.
		m_scoreLabel.text = string.Format("{0:n0}", entry.score);

		m_button.isEnabled = m_clickCallback != null;

		gameObject.SetActive(true);	
	}

	/// <summary>
	/// Dropping the portrait texture keeps a hidden, reused row from holding the previous player's
	/// image.
	/// </summary>
	public void Hide()
	{
		m_gameSparksID = string.Empty;

		m_portrait.mainTexture = null;
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Binds widgets by child name, hooks the button and hides the row. Create calls it before
	/// returning, so Show and Hide can rely on the bound fields.
	/// </summary>
	private void Init()
	{
		Utils.BindComponent<UIButton>(ref m_button, "Button", transform);
		Utils.BindComponent<UISprite>(ref m_background, "Background", transform);
		Utils.BindComponent<UISprite>(ref m_placeIcon, "PlaceIcon", transform);
		Utils.BindComponent<UILabel>(ref m_placeLabel, "PlaceLabel", transform);
		Utils.BindComponent<UISprite>(ref m_deltaArrowUp, "DeltaArrowUp", transform);
		Utils.BindComponent<UILabel>(ref m_deltaPositiveLabel, "DeltaPositiveLabel", transform);
		Utils.BindComponent<UISprite>(ref m_deltaArrowDown, "DeltaArrowDown", transform);
		Utils.BindComponent<UILabel>(ref m_deltaNegativeLabel, "DeltaNegativeLabel", transform);
		Utils.BindComponent<UISprite>(ref m_deltaEqual, "DeltaEqual", transform);
		Utils.BindComponent<UITexture>(ref m_portrait, "Portrait", transform);
		Utils.BindComponent<UILabel>(ref m_rankLabel, "RankLabel", transform);
		Utils.BindComponent<UILabel>(ref m_nameLabel, "NameLabel", transform);
		Utils.BindComponent<UILabel>(ref m_tierLabel, "TierLabel", transform);
		Utils.BindComponent<UILabel>(ref m_scoreLabel, "ScoreLabel", transform);
		Utils.BindComponent<UISprite>(ref m_frame, "Frame", transform);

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

/*
 * Shows one row of a clan leaderboard. Create instantiates the row prefab under a parent, adds
 * this component and binds the named child widgets, leaving the row hidden. Show then fills the
 * widgets from a ClanLeaderboardEntry, or hides the row when the entry is null. Clicking the row
 * passes the stored team id to the callback given to Show, and the button is disabled when that
 * callback is null.
 */
using UnityEngine;

[SelectionBase]

public class LeaderboardsPopupClanElement : MonoBehaviour
{
	public delegate void ClickCallback(string gameSparksID);

	public enum DisplayMode
	{
		OTHER = 0,
		SELF = 1
	}

	private const string PREFAB_PATH = "Prefabs/UI/Leaderboards/LeaderboardsPopupClanElement";

	/// <summary>
	/// Indexed by (int)DisplayMode, so it needs one entry per mode. Both entries hold the same
	/// sprite name, so a SELF row differs from an OTHER row only by the frame that Show turns on.
	/// </summary>
	private static readonly string[] BACKGROUND_SPRITE_NAMES =
	{
		"UI_Events_Level_Button",
		"UI_Events_Level_Button"		
	};

	/// <summary>
	/// Indexed by position - 1, so only positions 1 to 3 get a place icon.
	/// </summary>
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
	private UITexture m_icon;
	private UILabel m_nameLabel;
	private UILabel m_scoreLabel;
	private UISprite m_frame;

	public static LeaderboardsPopupClanElement Create(Transform parent)
	{
		// Local position and scale are reset after parenting because setting transform.parent
		// keeps the world transform.
		GameObject go = GameObject.Instantiate(Utils.GetResource(PREFAB_PATH, true) as GameObject);
		go.transform.parent = parent;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;

		LeaderboardsPopupClanElement popup = go.AddComponent<LeaderboardsPopupClanElement>();
		popup.Init();
		return popup;
	}

	public void Show(ClanLeaderboardEntry entry, DisplayMode mode, ClickCallback clickCallback)
	{
		// The callback is stored before the null check, so a row hidden by a null entry still
		// holds the latest callback.
		m_clickCallback = clickCallback;

		if (entry == null)
		{
			Hide();
			return;
		}

		m_gameSparksID = entry.teamId;

		m_background.spriteName = BACKGROUND_SPRITE_NAMES[(int)mode];
		m_frame.gameObject.SetActive(mode != DisplayMode.OTHER);

		// Example: position 2 shows PLACE_ICON_NAMES[1], while position 0 or 4 hides the icon. A
		// position of 0 or less also shows "-" in place of a number.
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

		// No way to get this currently - always hide it out of precaution..
		m_deltaArrowUp.gameObject.SetActive(false);
		m_deltaPositiveLabel.gameObject.SetActive(false);
		m_deltaArrowDown.gameObject.SetActive(false);
		m_deltaNegativeLabel.gameObject.SetActive(false);
		m_deltaEqual.gameObject.SetActive(true);

		// The clan portrait id is turned into a resource path by ClanIcons, and the loaded texture
		// is cast to Texture2D.
		m_icon.mainTexture = Utils.GetResource(ClanIcons.GetPath(entry.portrait)) as Texture2D;

		m_nameLabel.text = entry.name;
		// The n0 format adds group separators and drops decimals, so 1234567 shows as 1,234,567
		// under an English culture.
		m_scoreLabel.text = string.Format("{0:n0}", entry.score);

		m_button.isEnabled = m_clickCallback != null;

		gameObject.SetActive(true);	
	}

	/// <summary>
	/// Clears the id and texture so a hidden row that is reused holds nothing from the previous
	/// entry.
	/// </summary>
	public void Hide()
	{
		m_gameSparksID = string.Empty;
		m_icon.mainTexture = null;

		gameObject.SetActive(false);
	}

	/// <summary>
	/// Finds each widget by child name under this transform. It must run before Show or Hide, which
	/// Create guarantees, and it leaves the row hidden.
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
		Utils.BindComponent<UITexture>(ref m_icon, "Icon", transform);
		Utils.BindComponent<UILabel>(ref m_nameLabel, "NameLabel", transform);
		Utils.BindComponent<UILabel>(ref m_scoreLabel, "ScoreLabel", transform);
		Utils.BindComponent<UISprite>(ref m_frame, "Frame", transform);

		m_button.onClick.Add(new EventDelegate(OnButtonClicked));

		m_icon.mainTexture = null;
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

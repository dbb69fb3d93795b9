/*
 * Shows one clan member row with position, pet portrait, name, role and rank, and reports clicks
 * with the member's id. Create instantiates the prefab and Init binds the widgets, clears the
 * portrait and hides the row. Show fills the row from a ClanMember or hides it when the member is
 * null, and enables the button only when a click callback is given.
 */
using UnityEngine;

[SelectionBase]
public class ClanProfileMemberElement : MonoBehaviour
{
	public delegate void ClickCallback(string gameSparksID);

	/// <summary>
	/// Indexed by the member role's integer value, so value 0 selects the leader string and value 2
	/// the no-role string.
	/// </summary>
	private static readonly string[] ROLE_STRING_IDS = new string[3] { "CLAN_MEMBER_ROLE_LEADER", "CLAN_MEMBER_ROLE_ADMIN", "CLAN_MEMBER_ROLE_NONE" };

	private const string PREFAB_PATH = "Prefabs/UI/Clans/ClanProfileMemberElement";

	private ClickCallback m_clickCallback;

	private string m_gameSparksID;

	private UIButton m_button;

	private UILabel m_indexLabel;

	private UITexture m_portrait;

	private UILabel m_nameLabel;

	private UILabel m_roleLabel;

	private UILabel m_rankValueLabel;

	public static ClanProfileMemberElement Create(Transform parent)
	{
		GameObject gameObject = Object.Instantiate(Utils.GetResource(PREFAB_PATH) as GameObject) as GameObject;
		gameObject.transform.parent = parent;
		gameObject.transform.localPosition = Vector3.zero;
		gameObject.transform.localScale = Vector3.one;
		ClanProfileMemberElement clanProfileMemberElement = gameObject.AddComponent<ClanProfileMemberElement>();
		clanProfileMemberElement.Init();
		return clanProfileMemberElement;
	}

	public void Show(ClanMember member, int index, ClickCallback clickCallback)
	{
		// The callback is stored before the null check, so a hidden row still keeps the latest
		// callback.
		m_clickCallback = clickCallback;
		if (member == null)
		{
			Hide();
			return;
		}
		m_gameSparksID = member.gsid;
		// The zero-based index is shown from one, so index 0 is displayed as "1.".
		m_indexLabel.text = string.Format("{0}.", index + 1);
		PetProperties properties = PetManager.Instance.GetProperties(member.portrait);
		// A pet without properties or without a portrait path falls back to the default pet
		// portrait.
		if (properties != null && !string.IsNullOrEmpty(properties.resources.portrait))
		{
			m_portrait.mainTexture = Utils.GetResource(properties.resources.portrait) as Texture2D;
		}
		else
		{
			m_portrait.mainTexture = Utils.GetResource("UI/Portraits/Pet_Portrait_Default") as Texture2D;
		}
		m_nameLabel.text = member.displayName;
		m_roleLabel.text = StringManager.Instance.GetString(ROLE_STRING_IDS[(int)member.role]);
		// Rank is displayed plus one, so a rank of 0 shows as "1".
		m_rankValueLabel.text = string.Format("{0}", member.rank + 1);
		m_button.isEnabled = m_clickCallback != null;
		base.gameObject.SetActive(true);
	}

	public void Hide()
	{
		m_gameSparksID = string.Empty;
		// Clearing the texture lets a hidden row drop its reference to the portrait.
		m_portrait.mainTexture = null;
		base.gameObject.SetActive(false);
	}

	private void Init()
	{
		Utils.BindComponent(ref m_button, "Button", base.transform);
		Utils.BindComponent(ref m_indexLabel, "IndexLabel", base.transform);
		Utils.BindComponent(ref m_portrait, "Portrait", base.transform);
		Utils.BindComponent(ref m_nameLabel, "NameLabel", base.transform);
		Utils.BindComponent(ref m_roleLabel, "RoleLabel", base.transform);
		Utils.BindComponent(ref m_rankValueLabel, "RankValueLabel", base.transform);
		m_button.onClick.Add(new EventDelegate(OnButtonClicked));
		m_portrait.mainTexture = null;
		base.gameObject.SetActive(false);
	}

	private void OnButtonClicked()
	{
		if (m_clickCallback != null)
		{
			// Sends the stored id, which Hide resets to an empty string.
			m_clickCallback(m_gameSparksID);
		}
	}
}

/*
 * Shows the clan icon, name, ID and role of a player profile in a popup section. Init binds the
 * four child widgets by name and has to run before Show. Show hides the section when there is no
 * profile or the profile has no clan UUID.
 */
using UnityEngine;
using PlayerProfile = PublicProfile;

public class PlayerProfilePopupClan : MonoBehaviour
{
	private static readonly string[] ROLE_STRING_IDS = new string[] { "CLAN_MEMBER_ROLE_LEADER", "CLAN_MEMBER_ROLE_ADMIN", "CLAN_MEMBER_ROLE_NONE"};
	
	
	private PlayerProfile	m_profile;
	
	private UITexture		m_clanIcon;
	private UILabel			m_clanNameLabel;
	private UILabel			m_clanIDLabel;
	private UILabel			m_clanRoleLabel;
	
	public void Init()
	{
		Utils.BindComponent(ref m_clanIcon, "ClanIcon", transform);
		
		Utils.BindComponent(ref m_clanNameLabel, "ClanNameLabel", transform);
		
		Utils.BindComponent(ref m_clanIDLabel, "ClanIDLabel", transform);
		
		Utils.BindComponent(ref m_clanRoleLabel, "ClanRoleLabel", transform);
	}
	
	public void Show(bool isSelf, PlayerProfile profile)
	{
		m_profile = profile;
		
		if (profile == null || string.IsNullOrEmpty(profile.clanUUID))
		{
			Hide();
			
			return;
		}
		
		m_clanIcon.mainTexture = Utils.GetResource(ClanIcons.GetPath(profile.clanIcon)) as Texture2D;
		m_clanNameLabel.text = profile.clanDisplayName;
		m_clanIDLabel.text = profile.clanUUID;
		// clanRole is used as an index: 0 gives leader, 1 admin and 2 none, and any other value
		// throws.
		m_clanRoleLabel.text = StringManager.Instance.GetString(ROLE_STRING_IDS[(int)profile.clanRole]);
		
		gameObject.SetActive(true);
	}
	
	public void Hide()
	{
		m_profile = null;
		
		gameObject.SetActive(false);
	}
}

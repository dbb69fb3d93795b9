/// <summary>
/// Names shared by the clan classes.
/// </summary>
public class Clan
{
	/// <summary>
	/// Who may join; sent to and read from the server as an int. The order matches the
	/// CLAN_MODE_* string ids of the clan popups.
	/// </summary>
	public enum Mode
	{
		OPEN,
		CLOSED,
		INVITE_ONLY
	}
}

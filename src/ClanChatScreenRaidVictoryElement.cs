/*
 * Builds a chat row for raid-victory messages from a prefab and toggles its visibility by message
 * type. Create instantiates the prefab under the given parent, adds the component and calls Init.
 * Show accepts only a ClanChatRaidVictoryMessage and deactivates the row for anything else.
 */
using UnityEngine;

public class ClanChatScreenRaidVictoryElement : ClanChatScreenElement
{
	private const string PREFAB_PATH = "Prefabs/UI/Clans/Chat/ClanChatScreenRaidVictoryElement";

	private ClanChatRaidVictoryMessage m_message;

	public static ClanChatScreenRaidVictoryElement Create(Transform parent)
	{
		GameObject gameObject = Object.Instantiate(Utils.GetResource(PREFAB_PATH) as GameObject) as GameObject;
		gameObject.transform.parent = parent;
		gameObject.transform.localPosition = Vector3.zero;
		gameObject.transform.localScale = Vector3.one;
		ClanChatScreenRaidVictoryElement clanChatScreenRaidVictoryElement = gameObject.AddComponent<ClanChatScreenRaidVictoryElement>();
		clanChatScreenRaidVictoryElement.Init();
		return clanChatScreenRaidVictoryElement;
	}

	public override void Show(ClanChatMessage message)
	{
		// The "as" cast yields null for any other message type, and also for a null message, so
		// both cases end in the hidden branch.
		m_message = message as ClanChatRaidVictoryMessage;
		if (m_message == null)
		{
			base.gameObject.SetActive(false);
			return;
		}
		Refresh();
		base.gameObject.SetActive(true);
	}

	public override void Hide()
	{
		// Clearing the message makes the message property return null while the row is hidden.
		m_message = null;
		base.gameObject.SetActive(false);
	}

	public override void Refresh()
	{
	}

	public override void OnMessageUpdated(ClanChatMessage message)
	{
	}

	public override ClanChatMessage message
	{
		get
		{
			return m_message;
		}
	}

	private void Init()
	{
	}
}

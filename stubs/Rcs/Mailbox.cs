// Stand-in for the Hatch SDK (Rcs): the mailbox of player-to-player messages. The server can't be reached, so it never syncs.
using System;
using System.Collections.Generic;

namespace Rcs
{
	public class Message
	{
		private string m_id;
		private string m_senderId;
		private string m_content;

		internal Message(string id, string senderId, string content)
		{
			m_id = id;
			m_senderId = senderId;
			m_content = content;
		}

		public string GetId() { return m_id; }
		public string GetSenderId() { return m_senderId; }
		public string GetContent() { return m_content; }
	}

	public class Mailbox
	{
		public enum StateType { StateSynchronized, StateSynchronizationFailed }
		public enum ErrorCode { ErrorNetworkFailure }

		private IdentitySessionBase m_identity;
		private Action<StateType> m_stateChanged;

		public Mailbox(IdentitySessionBase identity)
		{
			m_identity = identity;
		}

		public void SetStateChangedCallback(Action<StateType> callback)
		{
			m_stateChanged = callback;
		}

		public void Sync()
		{
			Application.Post(() =>
			{
				if (m_stateChanged != null)
				{
					m_stateChanged(StateType.StateSynchronizationFailed);
				}
			});
		}

		/// <summary>The messages of the last sync; none, as no sync ever succeeds.</summary>
		public List<Message> GetMessages()
		{
			return new List<Message>();
		}

		public void Send(string recipientId, string content, Action onSuccess, Action<ErrorCode> onError)
		{
			Application.Post(() => onError(ErrorCode.ErrorNetworkFailure));
		}

		public void Erase(string messageId, Action onSuccess, Action<ErrorCode> onError)
		{
			Application.Post(() => onError(ErrorCode.ErrorNetworkFailure));
		}
	}
}

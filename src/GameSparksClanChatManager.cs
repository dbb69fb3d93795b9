/*
 * Keeps one team chat session on the GameSparks backend and delivers its messages, in order, to
 * two callbacks the caller supplies. EnterChat subscribes to live team-chat and script-message
 * events, then asks the backend for the stored history; live text messages that arrive before that
 * reply are buffered. When the reply lands, history and extended messages are merged by timestamp
 * and replayed, the buffered live messages follow, and after that new events are forwarded
 * directly. An id-to-name map and a gift-request map last for the session and are cleared on exit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;

using UnityEngine;

public class GameSparksClanChatManager
{
	private const string DISPLAY_NAME_PLACEHOLDER = "Guest";

	public delegate void ClanChatCallback( ClanChatMessage message );
	/// <summary>
	/// Both callbacks are cleared by ExitChat and checked for null before each call, so any message
	/// processed while no listener is set is dropped.
	/// </summary>
	private ClanChatCallback m_newMessageCallback = null;
	private ClanChatCallback m_messageUpdatedCallback = null;

	private enum State
	{
		Disconnected = 0,
		Connecting,
		Connected
	}

	private State m_state;

	/// <summary>
	/// Maps sender id to display name. The first name recorded for an id is kept, and ids with no
	/// entry resolve to "Guest".
	/// </summary>
	private Dictionary<string, string> m_guidNameMap;
	/// <summary>
	/// History and extended messages are pushed while the history reply is parsed and popped during
	/// replay, so they come out in reverse push order.
	/// </summary>
	private Stack<ClanChatMessage> m_historyQueue;
	/// <summary>
	/// Live text messages received while still Connecting, kept in arrival order.
	/// </summary>
	private Queue<ClanChatMessage> m_messageQueue;

	private Stack<ClanChatMessage> m_extendedMessageQueue;

	private string m_teamId;

	/// <summary>
	/// Gift-request messages keyed by their request id, so a later message for the same request
	/// updates the stored one instead of adding a new entry.
	/// </summary>
	private Dictionary<string, ClanChatGiftRequestMessage> m_giftMessages;

	public GameSparksClanChatManager()
	{
		m_guidNameMap = new Dictionary<string,string>();
		m_historyQueue = new Stack<ClanChatMessage>();
		m_messageQueue = new Queue<ClanChatMessage>();
		m_extendedMessageQueue = new Stack<ClanChatMessage>();

		m_giftMessages = new Dictionary<string, ClanChatGiftRequestMessage>();

		SetState( State.Disconnected );
	}

	/// <summary>
	/// The reply arrives in OnEnterChat. Until then the state is Connecting and live text messages
	/// are queued rather than delivered.
	/// </summary>
	public void EnterChat( ClanChatCallback newMessageCallback, ClanChatCallback messageUpdatedCallback, string teamId )
	{
		m_teamId = teamId;

		m_newMessageCallback = newMessageCallback;
		m_messageUpdatedCallback = messageUpdatedCallback;

		SetState( State.Connecting );

		ListTeamChatRequest request = new ListTeamChatRequest();
		request.SetTeamId( teamId );
		request.Send( OnEnterChat );
	}

	public void ExitChat()
	{
		m_newMessageCallback = null;
		m_messageUpdatedCallback = null;

		SetState( State.Disconnected );
	}

	public void SendChatMessage( ClanChatMessage message )
	{
		// Sends are dropped until the history reply has switched the state to Connected. Only TEXT
		// messages are sent; other types are ignored without any error.
		if( m_state != State.Connected ) return;

		if( message.type == ClanChatMessage.Type.TEXT )
		{
			ClanChatTextMessage realMessage = message as ClanChatTextMessage;
			
			SendTeamChatMessageRequest request = new SendTeamChatMessageRequest();
			request.SetTeamId( m_teamId );
			request.SetMessage( realMessage.text );
			// No response handler is attached, so the caller is not told when a send fails.
			request.Send( null );
		}
	}

	/// <summary>
	/// Builds the game-side text message. The name comes from the participant map, the id from
	/// ChatMessageId or else the raw "id" field, and the time from the "when" epoch value or else
	/// the local clock.
	/// </summary>
	private ClanChatTextMessage GSToGameMesage( TeamChatMessage message )
	{
		string senderDisplayName = GetChatParticipant( message.FromId );
		string id = message.ChatMessageId;
		long? timestamp = message.BaseData.GetLong( "when" );

		// Messages rebuilt from history data may have no ChatMessageId, so the raw "id" field is
		// tried instead.
		if( string.IsNullOrEmpty( id ) )
		{
			id = message.BaseData.GetString( "id" );
		}

		ClanChatTextMessage ret = new ClanChatTextMessage{ id = id, senderDisplayName = senderDisplayName, senderID = message.FromId, text = message.Message, timestamp = timestamp.HasValue ? Utils.GetDateTimeFromEpochTime( timestamp.Value ) : DateTime.Now };
		return ret;
	}

	private string GetChatParticipant( string id )
	{
		if( m_guidNameMap != null && m_guidNameMap.ContainsKey( id ) )
		{
			return m_guidNameMap[ id ];
		}
		else
		{
			return DISPLAY_NAME_PLACEHOLDER;
		}
	}

	private void RecordChatParticipant( string id, string displayName )
	{
		if( !m_guidNameMap.ContainsKey( id ) )
			m_guidNameMap.Add( id, displayName );
	}

	/// <summary>
	/// Replays buffered messages through OnChatMessageProcessed: first a merge of the two stacks,
	/// then the live queue.
	/// </summary>
	private void PlayBuffers()
	{		
		// check both main and extended queues
		while( m_historyQueue.Count > 0 || m_extendedMessageQueue.Count > 0 )
		{
			// check extension queue first
			if( m_historyQueue.Count <= 0 )
			{
				OnChatMessageProcessed( m_extendedMessageQueue.Pop() );
			}
			else if( m_extendedMessageQueue.Count <= 0 )
			{
				OnChatMessageProcessed( m_historyQueue.Pop() );
			}
			else
			{
				// check which one should be proccessed first
				ClanChatMessage extMsg = m_extendedMessageQueue.Peek();
				ClanChatMessage hstMsg = m_historyQueue.Peek();
				
				// is extended message older than standard history message?
				if( extMsg.timestamp < hstMsg.timestamp )
				{
					OnChatMessageProcessed( m_extendedMessageQueue.Pop() );
				}
				else
				{
					OnChatMessageProcessed( m_historyQueue.Pop() );
				}
			}

		}

		// current messages
		while( m_messageQueue.Count > 0 )
		{
			OnChatMessageProcessed( m_messageQueue.Dequeue() );
		}
	}

	private void SetState( State state )
	{
		m_state = state;
		switch( m_state )
		{
		case State.Disconnected:
			{
				// Removing a handler that is not attached does nothing for C# events, so this also
				// works when called from the constructor.
				GameSparks.Api.Messages.TeamChatMessage.Listener -= OnChat;
				GameSparks.Api.Messages.ScriptMessage.Listener -= OnScriptMessage;

				m_guidNameMap.Clear();
				m_historyQueue.Clear();
				m_messageQueue.Clear();
				m_extendedMessageQueue.Clear();

				m_giftMessages.Clear();
			}
			break;

		case State.Connecting:
			{
				GameSparks.Api.Messages.TeamChatMessage.Listener += OnChat;
				GameSparks.Api.Messages.ScriptMessage.Listener += OnScriptMessage;
			}
			break;

		case State.Connected:
			{
				// The replay runs synchronously, so buffered messages reach the callbacks before
				// the next live event is handled.
				PlayBuffers();
			}
			break;
		}
	}

	private void OnChatMessageProcessed( ClanChatMessage message )
	{
		if( message is ClanChatGiftRequestMessage )
		{
			// check history
			ClanChatGiftRequestMessage giftMessage = message as ClanChatGiftRequestMessage;

			if( m_giftMessages.ContainsKey( giftMessage.request.id ) )
			{
				// OnlyUpdateMessage
				ClanChatGiftRequestMessage oldMessage = m_giftMessages[ giftMessage.request.id ];
				// Only the request payload is copied onto the stored message, and that stored
				// instance goes to the update callback, so callers holding it see the change.
				oldMessage.request = giftMessage.request;

				if( m_messageUpdatedCallback != null )
					m_messageUpdatedCallback( oldMessage );
			}
			else
			{
				m_giftMessages.Add( giftMessage.request.id, giftMessage );

				if( m_newMessageCallback != null )
					m_newMessageCallback( message );
			}
		}
		else
		{
			if( m_newMessageCallback != null )
				m_newMessageCallback( message );
		}
	}

	private void OnChat( TeamChatMessage message )
	{
		// Outside Connected the message is buffered as it came in, which in practice means
		// Connecting because Disconnected removes this listener. The error check and the name
		// recording apply only to live delivery.
		if( m_state == State.Connected )
		{
			if( !message.HasErrors )
			{
				if( message.ScriptData != null )
				{
					string name = message.ScriptData.GetString( "name" );

					if( !string.IsNullOrEmpty( name ) )
					{
						RecordChatParticipant( message.FromId, name );
					}
				}

				OnChatMessageProcessed( GSToGameMesage( message ) );
			}
		}
		else
		{
			m_messageQueue.Enqueue( GSToGameMesage( message ) );
		}		
	}

	private void OnScriptMessage( ScriptMessage message )
	{
		// Script messages are not buffered, so any that arrive before Connected are dropped. Only
		// those tagged "msgTypeClanChatEx" that GameSparksExtendedMessages can convert are
		// delivered.
		if( m_state == State.Connected && !message.HasErrors && message.Data != null )
		{
			string exType = message.Data.GetString( "extype" );
			if( !string.IsNullOrEmpty( exType ) && exType == "msgTypeClanChatEx" )
			{
				ClanChatMessage teamMessage = GameSparksExtendedMessages.GetExtendedClanChatMessage( message.Data );
				if( teamMessage != null )
				{
					OnChatMessageProcessed( teamMessage );
				}
			}
		}
	}

	private void OnEnterChat( ListTeamChatResponse resp )
	{
		if( !resp.HasErrors )
		{
			// process dictionary
			if( resp.ScriptData != null )
			{
				GSData usernamesData = resp.ScriptData.GetGSData( "names" );
				if( usernamesData != null )
				{
					// Names are recorded before history messages are converted, so history senders
					// resolve to real names instead of "Guest".
					foreach( KeyValuePair<string, object> kvp in usernamesData.BaseData )
					{
						RecordChatParticipant( kvp.Key, kvp.Value.ToString() );
					}
				}
			}

			// messages
			List<GSData> datas = resp.BaseData.GetGSDataList( "messages" );
			if( datas != null )
			{
				foreach( GSData data in datas )
				{
					TeamChatMessage message = new TeamChatMessage( data );
					m_historyQueue.Push(GSToGameMesage( message ) );
				}
			}

			if( resp.ScriptData != null )
			{
				List< GSData > extMsgDatas = resp.ScriptData.GetGSDataList( "extMessages" );
				
				if( extMsgDatas != null )
				{
					for( int i = 0; i < extMsgDatas.Count; ++i )
					{
						// Entries the converter returns null for are skipped.
						ClanChatMessage teamMessage = GameSparksExtendedMessages.GetExtendedClanChatMessage( extMsgDatas[ i ] );
						if( teamMessage != null )
						{
							m_extendedMessageQueue.Push( teamMessage );
						}
					}
				}
			}
		}

		// This runs even when the reply has errors, so buffered live messages still replay, with
		// an empty history.
		SetState( State.Connected );
	}
}

/*
 * Builds the chat element that matches a message type by delegating to that element class's own
 * Create, which instantiates its prefab under the given parent. Each element receives only the
 * callbacks its Create accepts.
 */
using System;
using UnityEngine;

public class ClanChatScreenElementFactory {

	public static ClanChatScreenElement Create(ClanChatMessage.Type type, Transform parent, ClanChatScreenElement.ClickCallback clickCallack = null, ClanChatScreenElement.RefreshLayoutCallback refreshLayoutCallback = null) {
		// Create an element of the type indicated by the message
		switch(type) {
			case ClanChatMessage.Type.TEXT: 					return ClanChatScreenTextElement.Create(parent, clickCallack);
			case ClanChatMessage.Type.PLAYER_JOINED: 			return ClanChatScreenPlayerJoinedElement.Create(parent, clickCallack);
			case ClanChatMessage.Type.PLAYER_LEFT: 				return ClanChatScreenPlayerLeftElement.Create(parent, clickCallack);
			case ClanChatMessage.Type.NEW_WEEK_STARTED: 		return ClanChatScreenNewWeekStartedElement.Create(parent);
			case ClanChatMessage.Type.JOIN_REQUEST: 			return ClanChatScreenJoinRequestElement.Create(parent);
			// Only the gift request element gets the layout callback, which it invokes after its
			// closing animation hides it.
			case ClanChatMessage.Type.GIFT_REQUEST:				return ClanChatScreenGiftRequestElement.Create(parent, clickCallack, refreshLayoutCallback);
            case ClanChatMessage.Type.RAID_VICTORY:             return ClanChatScreenRaidVictoryElement.Create(parent);
		}
		// Any type without a case here yields null, so callers must check before calling Show.
		return null;
	}
}

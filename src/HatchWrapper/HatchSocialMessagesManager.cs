/*
 * Keeps a local copy of the player's mailbox and turns each raw text message into typed gift data.
 * A caller starts a sync with UpdateMessages. The mailbox reports back through OnStateChanged,
 * which moves the state to READY (parse, then notify) or ERROR (notify failure). The parsed
 * messages live in one dictionary keyed by MessageType, and the gift getters, removal and
 * giftsAmount all read it. Sending a stamina gift only works while the state is READY, and both
 * callbacks are one-shot: each is invoked once and then cleared.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;
using Rcs;
using System.Globalization;

namespace HatchWrapper
{
    /// <summary>
    /// Hatch Social Messages
    /// </summary>
    public class HatchSocialMessagesManager : MonoBehaviour
    {
        // Singleton Instance
        private static HatchSocialMessagesManager m_instance = null;
        public static HatchSocialMessagesManager Instance
        {
            get
            {
                return m_instance;
            }
        }

        // Constants
        public const int STAMINA_GIFT_AMOUNT = 1;

        public delegate void UpdatedMessagesEventHandler(bool result);
        public delegate void MessageSentEventHandler(bool result);

        /// <summary>
        /// Each event holds at most one handler at a time, because UpdateMessages and
        /// SendStaminaGift assign rather than add. It is set to null right after it fires.
        /// </summary>
        public static event UpdatedMessagesEventHandler OnUpdatedMessages;
        public static event MessageSentEventHandler OnMessageSent;

        public enum MessageType: int
        {
            GIFT
        }
        public enum GiftType: int
        {
            NONE        = 0,
            STAMINA     = 1
        }
        /// <summary>
        /// Maps the text before the first underscore of a message body to its MessageType. A body
        /// whose prefix is missing from this map makes the dictionary lookup in RefreshMessages
        /// throw, and that message is skipped.
        /// </summary>
        private static readonly Dictionary<string, MessageType> MESSAGE_TYPE_PREFIXES = new Dictionary<string, MessageType>()
        {
            { "gift", MessageType.GIFT },
        };


        // States
        enum State { INITIAL, GETTING_MESSAGES, READY, ERROR }
        /// <summary>
        /// Starts at INITIAL, the enum's zero value, because Awake never sets it.
        /// </summary>
        private State m_state;

        /// <summary>
        /// Stays null until the first UpdateMessages call, so every getter checks for null before
        /// reading it.
        /// </summary>
        private Dictionary<MessageType, List<MessageData>> m_messages;

        // Communication
        private Rcs.Mailbox m_serviceMailbox;

        /// <summary>
        /// Only the first instance becomes the singleton. Any later instance is kept but is not
        /// reachable through Instance.
        /// </summary>
        public void Awake() 
        {
            if (m_instance == null) 
            {
                m_instance = this;
            }
            else
            {
            }
        }

        public void Update()
        {
            switch (m_state)
            {
                case State.INITIAL:
                    break;
                case State.GETTING_MESSAGES:
                    break;
                case State.READY:
                    break;
                case State.ERROR:
                    break;
            }
        }

        /// <summary>
        /// Assigns the state first and then runs that state's entry action. Callbacks triggered
        /// here therefore already see the new state, for example isReady is true inside the READY
        /// callback.
        /// </summary>
        private void SetState(State state)
        {
            m_state = state;
            switch (m_state)
            {
                case State.INITIAL:
                    break;
                case State.GETTING_MESSAGES:
                    // Clears the cache before syncing, so while a sync is running GetGifts returns
                    // null and giftsAmount returns 0.
                    m_messages = new Dictionary<MessageType, List<MessageData>>();
                    // The mailbox is created and hooked to OnStateChanged only once. Later syncs
                    // reuse it, so the callback is never registered twice.
                    if (m_serviceMailbox == null)
                    {
                        m_serviceMailbox = new Rcs.Mailbox(HatchManager.Identity);
                        m_serviceMailbox.SetStateChangedCallback(OnStateChanged);
                    }
                    m_serviceMailbox.Sync();
                    break;
                case State.READY:

                    // Parses before notifying, so the callback can read gifts right away.
                    RefreshMessages();
                    if (OnUpdatedMessages != null)
                    {            
                        OnUpdatedMessages(true);
                        OnUpdatedMessages = null;
                    }
                    break;
                case State.ERROR:
                    if (OnUpdatedMessages != null)
                    {            
                        OnUpdatedMessages(false);
                        OnUpdatedMessages = null;
                    }
                    break;
            }
        }
        
        /// <summary>
        /// Splits each body on '_' into a type prefix and a comma-separated list of key:value
        /// pairs. For example, "gift_type:stamina,amount:1" gives the prefix "gift" and the pairs
        /// type=stamina and amount=1, which produce a StaminaGiftMessageData with amount 1. Any
        /// exception is swallowed and only that message is dropped: an unknown prefix, a missing
        /// part, a pair without a colon, a repeated key, or an unparsable type or amount.
        /// </summary>
        private void RefreshMessages()
        {
            List<Rcs.Message> messages = m_serviceMailbox.GetMessages();

            foreach(Rcs.Message m in messages)
            {
                try
                {
                    string content = m.GetContent();
                    string messageId = m.GetId();
                    string messageSenderId = m.GetSenderId();

                    string[] splittedMessage = content.Split('_');

                    if (splittedMessage.Length > 0)
                    {
                        MessageType type = MESSAGE_TYPE_PREFIXES[splittedMessage[0]];
                        string friendlyDescription = splittedMessage[1];

                        if (!m_messages.ContainsKey(type))
                        {
                            m_messages.Add(type, new List<MessageData>());
                        }

                        string[] parts = friendlyDescription.Split(',');

                        Dictionary<string, string> dic = new Dictionary<string, string>();
                        foreach(string p in parts)
                        {
                            // A repeated key makes Dictionary.Add throw, which discards the whole
                            // message.
                            dic.Add(p.Split(':')[0], p.Split(':')[1]);
                        }

                        MessageData messageData = null;

                        switch (type)
                        {
                            case MessageType.GIFT:

                                // Matches the name case-insensitively, so "stamina" maps to
                                // STAMINA. A gift of type NONE leaves messageData null, so it is
                                // not stored.
                                GiftType giftType = (GiftType)System.Enum.Parse(typeof(GiftType), dic["type"], ignoreCase: true);
                                if (giftType == GiftType.STAMINA)
                                {
                                    int amount = Int32.Parse(dic["amount"], CultureInfo.InvariantCulture);

                                    messageData = new StaminaGiftMessageData(messageId, messageSenderId, friendlyDescription,
                                                                        giftType, amount);
                                }
                                break;
                        }

                        if (messageData != null)
                        {
                            m_messages[type].Add(messageData);
                        }
                    }
                }
                catch (Exception){
                }
            }
        }

        private void OnStateChanged (Rcs.Mailbox.StateType state)
        {
            if (state == Rcs.Mailbox.StateType.StateSynchronized)
            {
                SetState(State.READY);
            }
            else if (state == Rcs.Mailbox.StateType.StateSynchronizationFailed)
            {
                SetState(State.ERROR);
            }
        }

        private void OnMessageSentSuccess()
        {
            if (OnMessageSent != null)
            {            
                OnMessageSent(true);
                OnMessageSent = null;
            }
        }
        private void OnMessageSentError(Rcs.Mailbox.ErrorCode error)
        {
            if (OnMessageSent != null)
            {            
                OnMessageSent(false);
                OnMessageSent = null;
            }
        }

        /// <summary>
        /// Replaces any pending callback, then starts a fresh sync. The result arrives later,
        /// through the mailbox state change.
        /// </summary>
        public void UpdateMessages(UpdatedMessagesEventHandler OnUpdatedMessagesCallback)
        {
            OnUpdatedMessages = OnUpdatedMessagesCallback;
            SetState(State.GETTING_MESSAGES);
        }

        public Dictionary<MessageType, List<MessageData>> GetMessages()
        {
            return m_messages;
        }

        /// <summary>
        /// Returns null when no sync has run or no gift was parsed, not an empty array. Each entry
        /// is cast to GiftMessageData.
        /// </summary>
        public GiftMessageData[] GetGifts()
        {
            if (m_messages != null && m_messages.ContainsKey(MessageType.GIFT))
            {
                GiftMessageData[] gifts = new GiftMessageData[m_messages[MessageType.GIFT].Count];
                for (int i = 0; i < m_messages[MessageType.GIFT].Count; i++)
                {
                    gifts[i] = (GiftMessageData)m_messages[MessageType.GIFT][i];
                }
                return gifts;
            }
            return null;
        }

        /// <summary>
        /// Matches on sender, not message id, and returns only the first gift from that friend.
        /// </summary>
        public GiftMessageData GetGift(string friendID)
        {
            if (m_messages != null && m_messages.ContainsKey(MessageType.GIFT))
            {
                for (int i=0; i< m_messages[MessageType.GIFT].Count; i++)
                {
                    if (m_messages[MessageType.GIFT][i].senderId == friendID)
                    {
                        return (GiftMessageData)m_messages[MessageType.GIFT][i];
                    }
                }
            }
            return null;
        }

        public int giftsAmount
        {
            get
            {
                if (m_messages != null && m_messages.ContainsKey(MessageType.GIFT))
                {
                    return m_messages[MessageType.GIFT].Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Converts each gift with Convert.ChangeType. An empty list comes back when GetGifts
        /// returns null.
        /// </summary>
        public List<T> GetGiftsForType<T>()
        {
            GiftMessageData[] gifts = GetGifts();
            List<T> result = new List<T>();
            if (gifts != null)
            {
                foreach(GiftMessageData d in gifts)
                {
                    result.Add((T)Convert.ChangeType(d, typeof(T)));
                }
            }
            return result;
        }

        public void RemoveGift (string id)
        {
            string[] ids = { id };
            RemoveGifts(ids);
        }

        /// <summary>
        /// Matches ids against messageId. The entry is removed from the local list and an erase is
        /// requested from the server in the same step, so the local cache changes before the server
        /// replies.
        /// </summary>
        public void RemoveGifts(string[] ids)
        {
            if (ids != null)
            {
                if (m_messages != null && m_messages.ContainsKey(MessageType.GIFT))
                {
                    for (int i = 0; i < ids.Length; i++)
                    {
                        // remove local cached data
                        for (int j = 0; j < m_messages[MessageType.GIFT].Count; j++)
                        {
                            if (m_messages[MessageType.GIFT][j].messageId == ids[i])
                            {                            
                                m_messages[MessageType.GIFT].RemoveAt(j);
                                // remove gift on server
                                m_serviceMailbox.Erase(ids[i], OnEraseSuccess, OnEraseFail);
                            }
                        }
                    }
                }
            }
        }

        private void OnEraseSuccess()
        {
        }

        private void OnEraseFail(Rcs.Mailbox.ErrorCode error)
        {
        }

        /// <summary>
        /// Does nothing while not READY. In that case the callback is neither stored nor invoked.
        /// </summary>
        public void SendStaminaGift(string friendId, MessageSentEventHandler OnMessageSentCallback, int amount = STAMINA_GIFT_AMOUNT)
        {
            if (isReady)
            {
                OnMessageSent = OnMessageSentCallback;
                // Produces the body format that RefreshMessages parses. For example, amount 3
                // gives "gift_type:stamina,amount:3".
                string content = string.Format("gift_type:stamina,amount:{0}", amount);
                m_serviceMailbox.Send(friendId, content, OnMessageSentSuccess, OnMessageSentError);
            }
        }

        public bool isReady { get{ return m_state == State.READY; } }
    }
}

/*
 * Defines message payloads. MessageData carries a message id, sender id and raw data string;
 * GiftMessageData adds a gift type; StaminaGiftMessageData adds an amount and sets every field in
 * its own constructor, since it relies on the parameterless base constructors.
 */
using UnityEngine;
using Rcs;
using GameSparks.Core;

namespace HatchWrapper
{
    public class MessageData
    {
        public string messageId;
        public string senderId;
        public string data;


        public MessageData() { }
        public MessageData(string messageId, string senderId, string data)
        {
            this.messageId = messageId;
            this.senderId = senderId;
            this.data = data;
        }
    }

    /// <summary>
    /// Abstract, so only subclasses such as StaminaGiftMessageData can be created.
    /// </summary>
    public abstract class GiftMessageData : MessageData
    {
        public HatchSocialMessagesManager.GiftType giftType;

        public GiftMessageData() { }
    }

    public class StaminaGiftMessageData : GiftMessageData
    {
        public int amount;

        public StaminaGiftMessageData(string messageId, string senderId, string data, HatchSocialMessagesManager.GiftType giftType, int amount)
        {
            this.messageId = messageId;
            this.senderId = senderId;
            this.data = data;
            this.giftType = giftType;
            this.amount = amount;
        }
    }
}

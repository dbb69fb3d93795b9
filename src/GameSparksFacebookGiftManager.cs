/*
 * Handles gift exchange with a GameSparks backend. Each public request method stores its caller's
 * callback in a field and packs gift data into a LogEventRequest with a fixed event key. It then
 * hands the request to GameSparksRequestManager.instance along with a matching private response
 * handler. Each handler turns the response's ScriptData into FacebookGift arrays and clears its
 * stored callback before invoking it, so a callback runs once per response. Pushed gift
 * notifications arrive separately through ScriptMessage.Listener, which is hooked only while the
 * component is enabled, and go to a persistent handler set with SetReceivedHandler.
 */
using System.Collections.Generic;
using UnityEngine;
using GameSparks;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Api.Messages;

public class GameSparksFacebookGiftManager : MonoBehaviour
{
    /// <summary>
    /// The handlers below never pass null arrays to these callbacks; on error or missing data the
    /// arrays are empty.
    /// </summary>
    public delegate void	SendCallback(bool success, FacebookGift[] gifts);
    public delegate void	ReceivedCallback(bool success, FacebookGift[] gifts);
    public delegate void	SetClaimedCallback(bool success, FacebookGift[] gifts);
    public delegate void	SetClaimedAndSendCallback(bool success, FacebookGift[] claimed, FacebookGift[] sent);

    static GameSparksFacebookGiftManager m_instance = null;
    public static GameSparksFacebookGiftManager Instance
    {
        get { return m_instance; }
    }

    /// <summary>
    /// Unity hook.
    /// </summary>
    public void	Awake()
    {
        // Only the first manager to wake becomes Instance, and later copies do not replace it;
        // Instance stays null until some manager's Awake has run.
        if (m_instance == null)
        { 
            m_instance = this; 
        }
    }

    /// <summary>
    /// Unity hook.
    /// </summary>
    void	OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable means a disabled manager gets no pushed
        // messages, and re-enabling does not register the handler twice.
        ScriptMessage.Listener += OnScriptMessage;
    }
    
    /// <summary>
    /// Unity hook.
    /// </summary>
    void	OnDisable()
    {
        ScriptMessage.Listener -= OnScriptMessage;
    }

    public	void	SetReceivedHandler(ReceivedCallback callback)
    {
        // Unlike the per-request callbacks, this one is not cleared after use. It stays set for
        // every later notification until it is replaced, and passing null stops delivery.
        m_receivedNotificationCallback = callback;
    }

    const	string	MSG_TYPE_FACEBOOK_GIFT_RECEIVED_EXT = "msgTypeFacebookGiftReceivedEx";


    /// <summary>
    /// Each field holds the callback for one outstanding request of its kind. Calling the same
    /// method again before the response arrives overwrites it, and the first response to return
    /// goes to whichever callback is stored then.
    /// </summary>
    SendCallback                    m_sendCallback = null;
    ReceivedCallback                m_receivedCallback = null;
    SetClaimedCallback              m_setClaimedCallback = null;
    ReceivedCallback                m_receivedNotificationCallback = null;
    SetClaimedAndSendCallback       m_setClaimedAndSendCallback = null;

    public void Send(SendCallback callback, FacebookGift[] gifts)
    {
        m_sendCallback = callback;

      	// Each gift is serialized with ToGSData and the list is sent as the gifts attribute; gifts
      	// must not be null, because reading its Length would throw.
      	List<GSData>	sending = new List<GSData>();
				for (int i = 0; i < gifts.Length; ++i)
				{
	        sending.Add(gifts[i].ToGSData());
				}

	  	  LogEventRequest	evt = new LogEventRequest();
				evt.SetEventKey("FacebookGift_Send");
		  	evt.SetEventAttribute("gifts", sending);
		    GameSparksRequestManager.instance.SendRequest (evt, OnSend);
	}

    public void GetRecieved(ReceivedCallback callback)
    {
        m_receivedCallback = callback;

	  	  LogEventRequest	evt = new LogEventRequest();
				evt.SetEventKey("FacebookGift_GetReceived");
		    GameSparksRequestManager.instance.SendRequest (evt, OnGetReceived);
    }

    public void SetClaimed(SetClaimedCallback callback, string[] giftIds)
    {
       m_setClaimedCallback = callback;

        // The ids are copied into a List so they go out as a list attribute; giftIds must be
        // non-null, because the List constructor rejects null.
        List<string>  gifts = new List<string>(giftIds);

	  	  LogEventRequest	evt = new LogEventRequest();
				evt.SetEventKey("FacebookGift_SetClaimed");
		  	evt.SetEventAttribute("gifts", gifts);
		    GameSparksRequestManager.instance.SendRequest (evt, OnSetClaimed);
 
    }

    public void SetClaimedAndSend(SetClaimedAndSendCallback callback, string[] giftIdsToClaim, FacebookGift[] giftsToSend)
    {
        m_setClaimedAndSendCallback = callback;

        List<string>  toClaim = new List<string>(giftIdsToClaim);
      	List<GSData>	toSend = new List<GSData>();
				for (int i = 0; i < giftsToSend.Length; ++i)
				{
	        toSend.Add(giftsToSend[i].ToGSData());
				}


	  	  LogEventRequest	evt = new LogEventRequest();
				evt.SetEventKey("FacebookGift_SetClaimedAndSend");
                // Claims and sends travel in one event as separate claim and send attributes, and
                // the response reports them separately as claimed and sent.
                evt.SetEventAttribute("claim", toClaim);
                evt.SetEventAttribute("send", toSend);
        
		    GameSparksRequestManager.instance.SendRequest (evt, OnSetClaimedAndSend);
    }

    void OnScriptMessage(ScriptMessage message)
    {
        // With no handler registered, notifications are dropped here rather than queued.
        if (m_receivedNotificationCallback == null)
        {
            return;
        }

        if (!message.HasErrors && message.Data != null)
        {
            string messageType = message.Data.GetString("extype");
            if (!string.IsNullOrEmpty(messageType) && messageType == MSG_TYPE_FACEBOOK_GIFT_RECEIVED_EXT)
            {
                GSData giftData = message.Data.GetGSData("gift");
                if (giftData != null)
                {
                    // Each notification carries one gift, delivered as a one-element array with
                    // success true.
                    FacebookGift gift = new FacebookGift(giftData);

                    m_receivedNotificationCallback(true, new FacebookGift[] { gift });
                }
            }
        }
    }

    void	OnSend(GameSparksError error, LogEventResponse resp)
	  {
        // success depends only on the error flag. A successful response with no ScriptData or no
        // sent list still reports true with an empty array.
        bool success = !error.isError;

        List<FacebookGift> sent = new List<FacebookGift>();
        if (success && resp.ScriptData != null)
        {
            List<GSData> giftsData = resp.ScriptData.GetGSDataList("sent");
            if (giftsData != null)
            {
                for (int i = 0; i < giftsData.Count; ++i)
                {
                    FacebookGift gift = new FacebookGift(giftsData[i]);

                    sent.Add(gift);
                }
            }
        }

        if (m_sendCallback != null)
        {
            // The callback is copied and the field cleared before the call. A callback that starts
            // a new Send can then register its own callback without it being wiped afterwards.
            SendCallback cb = m_sendCallback;
            m_sendCallback = null;

            cb(success, sent.ToArray());
        }
    }
		
    void	OnGetReceived(GameSparksError error, LogEventResponse resp)
	  {
        bool success = !error.isError;
        List<FacebookGift> receivedGifts = new List<FacebookGift>();
        if (success && resp.ScriptData != null)
        {
            List<GSData> receivedData = resp.ScriptData.GetGSDataList("received");
            if (receivedData != null)
            {
                for (int i = 0; i < receivedData.Count; ++i)
                {
                    // Null entries in the received list are skipped, so the result can be shorter
                    // than the list; three entries with one null yield two gifts.
                    if (receivedData[i] != null)
                    {
                        FacebookGift gift = new FacebookGift(receivedData[i]);

                        receivedGifts.Add(gift);
                    }
                }
            }
        }

        if (m_receivedCallback != null)
        {
            ReceivedCallback cb = m_receivedCallback;
            m_receivedCallback = null;

            cb(success, receivedGifts.ToArray());
        }
    }

    void	OnSetClaimed(GameSparksError error, LogEventResponse resp)
    {
        bool success = !error.isError;

        List<FacebookGift> modified = new List<FacebookGift>();

        if (success && resp.ScriptData != null)
        {
            // The server's modified list, not the ids that were sent, decides which gifts are
            // returned.
            List<GSData> modifiedGiftsData = resp.ScriptData.GetGSDataList("modified");
            if (modifiedGiftsData != null)
            {
                for (int i = 0; i < modifiedGiftsData.Count; ++i)
                {
                    FacebookGift gift = new FacebookGift(modifiedGiftsData[i]);

                    modified.Add(gift);
                }
            }
        }

        if (m_setClaimedCallback != null)
        {
            SetClaimedCallback cb = m_setClaimedCallback;
            m_setClaimedCallback = null;

            cb(success, modified.ToArray());
        }
    }

    void	OnSetClaimedAndSend(GameSparksError error, LogEventResponse resp)
    {
        bool success = !error.isError;
        List<FacebookGift> claimed = new List<FacebookGift>();
        List<FacebookGift> sent = new List<FacebookGift>();
        if (success && resp.ScriptData != null)
        {
            List<GSData> claimedData = resp.ScriptData.GetGSDataList("claimed");
            List<GSData> sentData = resp.ScriptData.GetGSDataList("sent");
            if (claimedData != null)
            {
                for (int i = 0; i < claimedData.Count; ++i)
                {
                    FacebookGift gift = new FacebookGift(claimedData[i]);

                    claimed.Add(gift);
                }
            }
            if (sentData != null)
            {
                for (int i = 0; i < sentData.Count; ++i)
                {
                    FacebookGift gift = new FacebookGift(sentData[i]);

                    sent.Add(gift);
                }
            }
        }

        if (m_setClaimedAndSendCallback != null)
        {
            SetClaimedAndSendCallback cb = m_setClaimedAndSendCallback;
            m_setClaimedAndSendCallback = null;

            // The two lists are parsed independently, so one can be empty while the other is
            // filled.
            cb(success, claimed.ToArray(), sent.ToArray());
        }
    }
}

/*
 * Loads all targeted offers and keeps them sorted by state: pending and tracking offers in lists,
 * at most one available offer, and expired offers in a list. Init reads an index XML whose child
 * nodes name offer files, builds each offer, restores its progress from the profile and files it
 * by state; INITIAL offers then start listening and move to the tracking list. Update ticks
 * tracking offers, promotes an offer that became available while pausing the rest, and expires the
 * available offer after its seen period. Events from the offers keep the lists in sync, and
 * profile hooks save progress or rebuild everything.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Collections.Generic;

public class TargetedOffersManager : ManagerBase
{
    private const string PATH = "XML/TargetedOffers/TargetedOffers.xml";

    private List<TargetedOffer> m_pendingTargetedOffers;
    private List<TargetedOffer> m_trackingTargetedOffers;
    private List<TargetedOffer> m_expiredTargetedOffers;
    private TargetedOffer m_availableTargetedOffer;
    /// <summary>
    /// IDs of every offer read from the files; HasID checks against this set.
    /// </summary>
    private HashSet<string> m_targetedOffersIDs;
    private bool m_allFilesLoaded;

    private static TargetedOffersManager m_instance = null;
    public static TargetedOffersManager Instance { get { return m_instance; } }

    // -----------------------------------------------
    // MonoBehaviour methods
    // -----------------------------------------------
    public void Awake()
    {
        if (m_instance == null)
        {
            m_instance = this;
        }
    }

    /// <summary>
    /// Reads Profile.Instance, so the profile must exist before this component is enabled.
    /// </summary>
    private void OnEnable()
    {
        EventManager.OnProfileLoaded += OnProfileLoaded;
        Profile.Instance.OnBeforeSaveProfile += OnProfileSaving;

        EventManager.OnTargetedOfferBecameAvailable += OnTargetedOfferBecameAvailable;
        EventManager.OnTargetedOfferStartedTracking += OnTargetedOfferStartedTracking;
        EventManager.OnTargetedOfferExpired += OnTargetedOfferExpired;
    }

    private void OnDisable()
    {
        EventManager.OnProfileLoaded -= OnProfileLoaded;
        Profile.Instance.OnBeforeSaveProfile -= OnProfileSaving;

        EventManager.OnTargetedOfferBecameAvailable -= OnTargetedOfferBecameAvailable;
        EventManager.OnTargetedOfferStartedTracking -= OnTargetedOfferStartedTracking;
        EventManager.OnTargetedOfferExpired -= OnTargetedOfferExpired;
    }

    public override void Init()
    {
        XmlDocument xmlDoc;
        try
        {
            xmlDoc = Utils.GetXMLDocument(PATH);
        }
        catch (Exception e)
        {
            // On failure Init returns before m_initialized is set, so Update and OnProfileLoaded
            // treat the manager as not initialized.
            Debug.LogWarningFormat("Failed to load missions definitions from '{0}' ({1})", PATH, e.Message);
            return;
        }

        m_pendingTargetedOffers = new List<TargetedOffer>();
        m_trackingTargetedOffers = new List<TargetedOffer>();
        m_expiredTargetedOffers = new List<TargetedOffer>();
        m_targetedOffersIDs = new HashSet<string>();
        m_allFilesLoaded = true;

        XmlNode root = xmlDoc.SelectSingleNode("TargetedOffers");
        // Each child node of the root supplies the path of one offer file.
        foreach (XmlNode node in root.ChildNodes)
        {
            string path = XMLHelper.GetAttributeString(node, "path", string.Empty);

            XmlDocument offersXMLDoc;
            try
            {
                offersXMLDoc = Utils.GetXMLDocument(path);
            }
            catch (Exception e)
            {
                // A failing file is logged and skipped; loading continues with the next file.
                Debug.LogWarningFormat("Failed to load targeted offers from '{0}' ({1})", path, e.Message);
                m_allFilesLoaded = false;
                continue;
            }

            XmlNodeList offerNodes = offersXMLDoc.SelectNodes("TargetedOffers/TargetedOffer");
            foreach(XmlNode offerNode in offerNodes)
            {
                // The constructor has already restored the saved state; LoadProgress applies the
                // saved entry again and calls SetState only when the state differs.
                TargetedOffer targetedOffer = new TargetedOffer(offerNode);
                targetedOffer.LoadProgress();
                m_targetedOffersIDs.Add(targetedOffer.id);

                // INITIAL offers go to the pending list, while PENDING and TRACKING offers both go
                // to the tracking list that Update ticks.
                switch(targetedOffer.state)
                {
                    case TargetedOffer.State.INITIAL:
                        {
                            if(!m_pendingTargetedOffers.Contains(targetedOffer))
                            {
                                m_pendingTargetedOffers.Add(targetedOffer);
                            }
                            break;
                        }

                    case TargetedOffer.State.PENDING:
                    case TargetedOffer.State.TRACKING:
                        {
                            if(!m_trackingTargetedOffers.Contains(targetedOffer))
                            {
                                m_trackingTargetedOffers.Add(targetedOffer);
                            }
                            break;
                        }

                    case TargetedOffer.State.AVAILABLE:
                    case TargetedOffer.State.SEEN:
                        {
                            // only one offer can be available at any time
                            m_availableTargetedOffer = targetedOffer;
                            // When several offers are AVAILABLE or SEEN, the last one read
                            // replaces the others here.
                            break;
                        }

                    case TargetedOffer.State.EXPIRED:
                        {
                            if(!m_expiredTargetedOffers.Contains(targetedOffer))
                            {
                                m_expiredTargetedOffers.Add(targetedOffer);
                            }
                            break;
                        }
                }
            }
        }

        // The increment and decrement cancel out, so i stays 0 and each pass takes the head of the
        // pending list until the list is empty. Each offer goes from INITIAL to PENDING and joins
        // the tracking list.
        for(int i = 0; i < m_pendingTargetedOffers.Count; ++i, --i)
        {
            m_pendingTargetedOffers[i].StartListening();
            m_trackingTargetedOffers.Add(m_pendingTargetedOffers[i]);
            m_pendingTargetedOffers.RemoveAt(i);
        }

        // An available or seen offer blocks the others: their condition groups are switched off so
        // none of them progresses.
        if (m_availableTargetedOffer != null)
        {
            foreach(TargetedOffer offer in m_pendingTargetedOffers)
            {
                offer.PauseOffer();
            }

            foreach(TargetedOffer offer in m_trackingTargetedOffers)
            {
                offer.PauseOffer();
            }
        }

        m_initialized = true;
    }

    public bool HasID(string id)
    {
        if(string.IsNullOrEmpty(id))
        {
            return false;
        }

        // Before initialization, or when a file failed to load, every non-empty id is reported as known.
        if(!(m_initialized) ||  m_targetedOffersIDs == null || !m_allFilesLoaded)
            return true;

        return m_targetedOffersIDs.Contains(id);
    }

    public List<TargetedOffer> trackingTargetedOffers
    {
        get { return m_trackingTargetedOffers; }
    }

    public TargetedOffer availableTargetedOffer
    {
        get
        {
            // The offer is exposed only when its product ID maps to a CREDITS store item;
            // otherwise callers get null.
            if (m_availableTargetedOffer != null && !string.IsNullOrEmpty(m_availableTargetedOffer.productId) && StoreManager.Instance.GetItem(StoreItem.Type.CREDITS, m_availableTargetedOffer.productId) != null)
                return m_availableTargetedOffer;

            return null;
        }
    }

    public List<TargetedOffer> expiredTargetedOffers
    {
        get { return m_expiredTargetedOffers; }
    }

    private void Update()
    {
        if (!m_initialized)
            return;

        if(m_trackingTargetedOffers != null)
        {
            for(int i = 0; i < m_trackingTargetedOffers.Count; i++)
            {
                if(m_trackingTargetedOffers[i].state == TargetedOffer.State.PENDING || m_trackingTargetedOffers[i].state == TargetedOffer.State.TRACKING)
                {
                    m_trackingTargetedOffers[i].Update(Time.unscaledDeltaTime);
                }
                else if (m_trackingTargetedOffers[i].state == TargetedOffer.State.AVAILABLE)
                {
                    // The offer that reached AVAILABLE becomes the available one and leaves the
                    // list, and i is decremented so the next offer, now shifted into slot i, is
                    // not skipped. Example: removing index 2 of 5 makes the old index 3 the new
                    // index 2.
                    m_availableTargetedOffer = m_trackingTargetedOffers[i];
                    m_trackingTargetedOffers[i].SaveProgress();
                    m_trackingTargetedOffers.RemoveAt(i);
                    --i;

                    foreach(TargetedOffer offer in m_pendingTargetedOffers)
                    {
                        offer.PauseOffer();
                    }

                    foreach(TargetedOffer offer in m_trackingTargetedOffers)
                    {
                        offer.PauseOffer();
                    }

                    UpdateProfile();
                }
            }
        }

        // A SEEN offer expires once the online time passes its end date; MinValue means no end
        // date yet, and nothing expires while the online clock is not ready.
        if(m_availableTargetedOffer != null && m_availableTargetedOffer.state == TargetedOffer.State.SEEN && m_availableTargetedOffer.endDate != DateTime.MinValue && OnlineTimeManager.Instance.ready && m_availableTargetedOffer.endDate < OnlineTimeManager.Instance.GetTime())
        {
            m_availableTargetedOffer.Expire();
        }
    }

    /// <summary>
    /// Writes the progress of every tracking and expired offer to the profile.
    /// </summary>
    public void UpdateProfile()
    {

        if (m_trackingTargetedOffers != null)
        {
            for (int i = 0; i < m_trackingTargetedOffers.Count; i++)
            {
                m_trackingTargetedOffers[i].SaveProgress();
            }
        }

        if (m_expiredTargetedOffers != null)
        {
            for (int i = 0; i < m_expiredTargetedOffers.Count; i++)
            {
                m_expiredTargetedOffers[i].SaveProgress();
            }
        }
    }

    private void OnProfileSaving()
    {
        // Update runs first, so transitions due this frame are applied before progress is written.
        Update();
        UpdateProfile();
    }

    private void OnProfileLoaded()
    {
        // Ignored before the first successful Init; after that, Init reloads every offer against
        // the newly loaded profile.
        if (!m_initialized)
            return;
        Init();
    }

    /// <summary>
    /// Keeps an offer that starts tracking out of the pending list and in the tracking list exactly
    /// once.
    /// </summary>
    private void OnTargetedOfferStartedTracking(TargetedOffer offer)
    {
        if(m_pendingTargetedOffers.Contains(offer))
        {
            m_pendingTargetedOffers.Remove(offer);
        }

        if(!m_trackingTargetedOffers.Contains(offer))
        {
            m_trackingTargetedOffers.Add(offer);
        }
    }

    private void OnTargetedOfferBecameAvailable(TargetedOffer offer)
    {
        if (m_trackingTargetedOffers.Contains(offer))
        {
            m_trackingTargetedOffers.Remove(offer);
        }

        // Removing the offer from the tracking list means the Update loop no longer ticks it.
        m_availableTargetedOffer = offer;
    }

    private void OnTargetedOfferExpired(TargetedOffer offer)
    {
        // Clears the available offer, so callers and the button see none until another offer
        // becomes available.
        m_availableTargetedOffer = null;
        m_expiredTargetedOffers.Add(offer);
    }
}

using HatchWrapper;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Store manager.
/// </summary>
public class StoreManager : ManagerBase
{
    #region Nested Definitions

    /// <summary>
    /// State enum.
    /// </summary>
    private enum State
    {
        /// <summary>
        /// Init and Refresh enter GETTING_ITEMS, which loads at once. Loading ends in READY when
        /// store items are present, in READY_OFFLINE when none came back, or in ERROR when the XML
        /// could not be read. A purchase passes through PURCHASING and/or SAVING_PROFILE, then
        /// returns.
        /// </summary>
        INITIAL = 0,
        GETTING_ITEMS = 1,
        READY = 2,
        PURCHASING = 3,
        SAVING_PROFILE = 4,
        ERROR = 5,
        READY_OFFLINE = 6
    }

    /// <summary>
    /// Callback when store has been refreshed.
    /// </summary>
    public delegate void StoreRefreshedCallback(Dictionary<StoreItem.Type, Dictionary<string, StoreItem>> items, bool hasOnlineItems);

    /// <summary>
    /// Callback when items have been purchased.
    /// </summary>
    public delegate void ItemsPurchasedCallback(List<StoreItem> items, PurchaseResult result);
    
    /// <summary>
    /// Possible results of requesting a purchase.
    /// </summary>
    public enum PurchaseResult
    {
        SUCCESS = 0,
        ERROR_CONNECTION = 1,
        ERROR_INSUFFICIENT_FUNDS = 2,
        ERROR_NOT_FOUND = 3,
        ERROR_GENERAL = 4,
        ERROR_CANCELED = 5,
        /// <summary>
        /// CanPurchase returns this when every check passes. The final result arrives later through
        /// the purchase callback.
        /// </summary>
        PENDING = 6
    };
    
    #endregion

    #region Constant Definitions

    private const string DEFAULT_PATH = "XML/Store.xml";
    private const string SIMULATOR_FILE_PATH = "XML/StoreSimulator.json";

    #endregion

    #region Member Variables

    private State m_state = State.INITIAL;
    private Dictionary<StoreItem.Type, Dictionary<string, StoreItem>> m_items;

    private List<StoreItem> m_itemsPurchashed = null;
    /// <summary>
    /// After the save, the store goes back to this state, so an offline store stays READY_OFFLINE
    /// instead of becoming READY.
    /// </summary>
    private State m_stateBeforePurchase = State.INITIAL;
    private StoreRefreshedCallback m_storeRefreshedCallback = null;
    private ItemsPurchasedCallback m_itemsPurchasedCallback = null;

    #endregion
    
    #region Singleton Implementation
    
    private static StoreManager m_instance = null;
    public static StoreManager Instance
    {
        get { return m_instance; }
    }
    
    private void Awake()
    {
        // The first instance wins. Any later ones stay alive but are never returned by Instance.
        if (m_instance == null)
        {
            m_instance = this;
        }
        else
        {
            Debug.LogWarning("Multiple instances of StoreManager found");
        }
    }

    #endregion
    
    #region Manager Methods

    public override void Init()
    {
        EventManager.OnProfileSaved += OnProfileSaved;

        // SetState runs Load synchronously, so the catalogue is already loading before
        // m_initialized is set.
        SetState(State.GETTING_ITEMS);

        m_initialized = true;
    }

    /// <summary>
    /// Gets all the items given the type.
    /// </summary>
    /// <returns>The items.</returns>
    /// <param name="type">Type.</param>
    public Dictionary<string, StoreItem> GetItems(StoreItem.Type type)
    {
        if(m_state == State.READY)
        {
            return m_items[type];
        }
        // If state is ready offline, only the local items are available.
        else if (m_state == State.READY_OFFLINE && type != StoreItem.Type.CREDITS)
        {
            return m_items[type];
        }

        Debug.LogWarningFormat ("No store items found for type '{0}'", type);

        return null;
    }
    
    /// <summary>
    /// Gets a store item given the item id.
    /// </summary>
    /// <returns>The item.</returns>
    /// <param name="type">Type.</param>
    /// <param name="id">Identifier.</param>
    public StoreItem GetItem(StoreItem.Type type, string id)
    {
        if(string.IsNullOrEmpty(id))
        {
            return null;
        }
        
        // Lookups stay valid while a purchase is in flight, so the items being bought can still be
        // found.
        if(m_state == State.READY || m_state == State.PURCHASING || m_state == State.SAVING_PROFILE)
        {
            if(m_items[type].ContainsKey(id))
            {
                return m_items[type][id];
            }
        }
        // If state is ready offline, only the local items are available.
        else if (m_state == State.READY_OFFLINE && type != StoreItem.Type.CREDITS)
        {
            if(m_items[type].ContainsKey(id))
            {
                return m_items[type][id];
            }
        }
            
        return null;
    }

    /// <summary>
    /// Determines whether an item is puchasable.
    /// </summary>
    /// <returns><c>true</c> if this instance can purchase the specified item; otherwise, <c>false</c>.</returns>
    public bool CanPurchase(StoreItem item, out PurchaseResult result)
    {
        // The item only has to match an entry by type and id, so a different instance with the
        // same id passes.
        if (item == null || string.IsNullOrEmpty(item.id) || !m_items[item.type].ContainsKey(item.id))
        {
            result = PurchaseResult.ERROR_NOT_FOUND;
            return false;
        }

        // Hatch Item.
        if (item.type == StoreItem.Type.CREDITS)
        {
            // Store items need the online catalogue. Any other state, including an unfinished
            // purchase, reports a connection error.
            if (m_state != State.READY || HatchStoreManager.Instance == null)
            {
                result = PurchaseResult.ERROR_CONNECTION;
                return false;
            }
        }
        // Local Item.
        else
        {
            if (m_state != State.READY && m_state != State.READY_OFFLINE)
            {
                result = PurchaseResult.ERROR_GENERAL;
                return false;
            }
            
            // Equal amounts pass: 50 credits can buy an item priced 50, leaving 0.
            if (Profile.Instance.player.credits < item.priceValue)
            {
                result = PurchaseResult.ERROR_INSUFFICIENT_FUNDS;
                return false;
            }
        }

        // PENDING can only be reported if we passed all checks.
        result = PurchaseResult.PENDING;
        return true;
    }
    
    /// <summary>
    /// Purchases the specified item.
    /// </summary>
    /// <param name="item">Item.</param>
    public void Purchase(StoreItem item, ItemsPurchasedCallback itemsPurchasedCallback)
    {
        m_itemsPurchasedCallback = itemsPurchasedCallback;
		
        PurchaseResult result;
        if (!CanPurchase(item, out result))
        {
            // The stored callback is cleared before it is invoked, so a callback that starts a new
            // purchase keeps its own callback.
            if (m_itemsPurchasedCallback != null)
            {
                ItemsPurchasedCallback callback = m_itemsPurchasedCallback;
                m_itemsPurchasedCallback = null;
                callback(null, result);
            }
            
            return;
        }

        if (item.type == StoreItem.Type.CREDITS)
        {
            ProcessOnlinePurchase(item);
        }
        else
        {
            ProcessLocalPurchase(item);
        }
    }
    
    /// <summary>
    /// Refresh the store items.
    /// </summary>
    public void Refresh(StoreRefreshedCallback storeRefreshedCallback)
    {
        m_storeRefreshedCallback = storeRefreshedCallback;
        SetState(State.GETTING_ITEMS);
    }

    /// <summary>
    /// Gets whether the store is ready for transactions.
    /// </summary>
    /// <value><c>true</c> if ready, <c>false</c> otherwise.</value>
    public bool ready
    {
        get { return (m_state == State.READY); }
    }

    private void Update()
    {
        switch(m_state)
        {
            case State.INITIAL:
                break;
            case State.GETTING_ITEMS:
                break;
            case State.READY:
                break;
            case State.PURCHASING:
                break;
            case State.SAVING_PROFILE:
                break;
            case State.ERROR:
                break;
            case State.READY_OFFLINE:
                break;
        }
    }
    #endregion
    
    #region Helper Methods
    
    private void ProcessLocalPurchase(StoreItem item)
    {
        switch (item.type)
        {
            // Handle the purchase.
            case StoreItem.Type.GOLD:
                // For example, 120 credits, price 50 and amount 10 leave 70 credits and add 10
                // gold.
                Profile.Instance.player.credits -= item.priceValue;
                Profile.Instance.player.gold += item.amount;

        //Give out additional rewards if they have them assigned
                if (item.rewards != null && RewardsManager.Instance != null)
                {
                    RewardsManager.Instance.Consume(item.rewards, null);
                }
                break;
            
            case StoreItem.Type.STAMINA:
                if(item.action == StoreItem.Action.REFILL_STAMINA)
                {
                    // At or above the cap nothing is charged or changed, but the item is still
                    // reported as purchased after the save.
                    if(Profile.Instance.stamina.currentStamina < Profile.Instance.player.staminaCap) // Only purchasable if stamina is less than max.
                    {
                        Profile.Instance.player.credits -= item.priceValue;
                        // The full price is charged however much stamina was missing. For example,
                        // 3 of 10 becomes 10.
                        Profile.Instance.stamina.currentStamina = Profile.Instance.player.staminaCap;
                    }
                }
                else
                {
                    Profile.Instance.player.credits -= item.priceValue;
                    // Let's not cap it, for cases where the player might go over the cap.
                    Profile.Instance.stamina.currentStamina += item.amount;
                }

        //Give out additional rewards if they have them assigned
                if (item.rewards != null && RewardsManager.Instance != null)
                {
                    RewardsManager.Instance.Consume(item.rewards, null);
                }
                break;
        }
        
        m_itemsPurchashed = new List<StoreItem>();
        m_itemsPurchashed.Add(item);
        
        // The state is recorded before it is replaced, and entering SAVING_PROFILE starts the save
        // right away.
        m_stateBeforePurchase = m_state;
        SetState(State.SAVING_PROFILE);
    }
    
    private void ProcessOnlinePurchase(StoreItem item)
    {
	    // CanPurchase already required this instance, so the guard only matters for direct calls.
	    if (HatchStoreManager.Instance != null)
	    {
	        HatchStoreManager.Instance.Purchase(item.id, OnItemsPurchasedFromHatch, OnItemsPurchaseErrorFromHatch);  
          
	        // We're leveraging previous code. We should add support to multiple items purchased at the same time.
	        m_itemsPurchashed = new List<StoreItem>();
	        m_itemsPurchashed.Add(item);
	        m_stateBeforePurchase = m_state;
	        SetState(State.PURCHASING);
	    }
    }
    
    private void Load(string path = DEFAULT_PATH)
    {
        XmlDocument doc;
        try
        {
            doc = Utils.GetXMLDocument(path);
        }
        catch(System.Exception)
        {
            SetState(State.ERROR);
            return;
        }
        
        // Each load rebuilds the catalogue. Only GOLD and STAMINA exist at this point, so a
        // CREDITS item in the XML, or an id repeated within one type, throws.
        m_items = new Dictionary<StoreItem.Type, Dictionary<string, StoreItem>>();
        m_items.Add(StoreItem.Type.GOLD, new Dictionary<string, StoreItem>());
        m_items.Add(StoreItem.Type.STAMINA, new Dictionary<string, StoreItem>());

        XmlNodeList nodes = doc.SelectNodes("Store/Item");
        foreach(XmlNode node in nodes)
        {
            StoreItem item = new StoreItem(node);
            m_items[item.type].Add(item.id, item);
        }

        // This runs after the local items so that the CREDITS entry goes into the freshly built
        // dictionary.
        GetInAppPurchaseItems();
    }
    /// <summary>
    /// Get the the in app purchase values from Hatch.
    /// </summary>
    /// <param name="preferCached">Whether cached items are used when available</param>
    private void GetInAppPurchaseItems(bool preferCached = true)
    {
        // New code using HSM. This code provides support for both normalized currency parameters,
        // such as minimumCurrencyCode and minimumFractionDigits, as well as offline availability
        // of In-App items.
        if (HatchStoreManager.Instance != null)
        {
            Dictionary<string, StoreItem> cachedItems = HatchStoreManager.Instance.GetCachedItems();

            // Cached items skip the network. They are the only route to READY that does not go
            // through OnGotItems.
            if (cachedItems != null && preferCached) 
            {
                // Let's store these items in the store for consistency.
                m_items[StoreItem.Type.CREDITS] = cachedItems;
                SetState(State.READY);
            }
            else
            {
                HatchStoreManager.Instance.Refresh(OnGotItems);
            }
        }
        else
        {
            // No Hatch store (the offline start): only the local items.
            SetState(State.READY_OFFLINE);
        }
    }

    private void OnGotItems(Dictionary<string, StoreItem> items, string message)
    {
        if (items == null)
        {
            // Local items loaded by Load stay usable. Only CREDITS is missing.
            SetState(State.READY_OFFLINE);
            return;
        }

        // We can assume type Credits for products from Hatch.
        m_items.Add(StoreItem.Type.CREDITS, items);

        // For now, we set the state to Ready upon succesfully receiving items from Hatch. This can change down the road.
        SetState(State.READY);
    }

    /// <summary>
    /// Callback for items purchases from Hatch
    /// </summary>
    /// <param name="items">List of StoreItems purchased</param>
    private void OnItemsPurchasedFromHatch(List<StoreItem> items)
    {
        // Item rewards.
        foreach (StoreItem item in items)
        {
            AnalyticsManager.Instance.Report("appstore-transaction-completed", "itemID", item.id);
            //Give rewards!
            switch (item.type)
            {
                case StoreItem.Type.CREDITS:
                    Profile.Instance.player.credits += item.amount;

                    // Give out additional rewards
                    if (item.rewards != null && RewardsManager.Instance != null)
                    {
                        RewardsManager.Instance.Consume(item.rewards, null);
                    }

                    break;
            }
        }
           

        // Mark the player as a paying user.
        Profile.Instance.meta.isPayingUser = true;
        Profile.Instance.meta.lastPurchaseSessionNumber = Profile.Instance.meta.sessions;

        foreach (StoreItem item in items)
        {
            // Only the offer currently on show is expired, and only when its product id matches a
            // bought item.
            if (item != null && item.category == StoreItem.Category.TARGETED_OFFER && TargetedOffersManager.Instance.availableTargetedOffer != null && item.id == TargetedOffersManager.Instance.availableTargetedOffer.productId)
            {
                TargetedOffersManager.Instance.availableTargetedOffer.Expire();
            }
        }
        
        SetState(State.SAVING_PROFILE);
    }
    /// <summary>
    /// Callback for purchase failures coming from HatchStoreManager
    /// </summary>
    /// <param name="canceled">Returns true if the user checks out of the In-App modal</param>
    /// <param name="message">Returns a message from the backend when the purchase fails</param>
    private void OnItemsPurchaseErrorFromHatch(bool canceled, string message)
    {
        AnalyticsManager.Instance.Report("appstore-transaction-failed", "message", message);

        if (m_itemsPurchasedCallback != null)
        {
            ItemsPurchasedCallback callback = m_itemsPurchasedCallback;
            m_itemsPurchasedCallback = null;
            m_itemsPurchashed = null;
            callback(null, canceled == true ? PurchaseResult.ERROR_CANCELED : PurchaseResult.ERROR_CONNECTION);
        }

        // Store purchases start only from READY, so READY is also the state to return to here.
        SetState(State.READY);
    }


    private void OnProfileSaved()
    {
        // Profile saves made elsewhere are ignored, because only a save that follows a purchase
        // completes it.
        if(m_state == State.SAVING_PROFILE)
        {
            if(m_itemsPurchasedCallback != null)
            {
                ItemsPurchasedCallback callback = m_itemsPurchasedCallback;
                // The list is copied and the fields are cleared before the callback, so the
                // callback can start another purchase without its state being wiped.
                List<StoreItem> finalItemslist = new List<StoreItem>(m_itemsPurchashed);
                m_itemsPurchasedCallback = null;
                m_itemsPurchashed = null;
            
                callback(finalItemslist, StoreManager.PurchaseResult.SUCCESS);
            }
            
            m_itemsPurchashed = null;
            SetState(m_stateBeforePurchase);
        }
    }
    
    private void SetState(State state)
    {
        // The state is set before its action runs. If that action calls SetState again, as Load
        // does, the later state is the one that stays.
        m_state = state;
        
        switch(m_state)
        {
            case State.INITIAL:
                break;
            case State.GETTING_ITEMS:
                Load(DEFAULT_PATH);
                break;
            case State.READY:
                break;
            case State.PURCHASING:
                break;
            case State.SAVING_PROFILE:
                Profile.Instance.Save();
                break;
            case State.ERROR:
                break;
            case State.READY_OFFLINE:
                break;
        }
    }
    
    #endregion    
}

/*
 * Loads the payment catalog into StoreItems and runs purchases through the payment service. Init
 * creates the service object. Refresh then moves to DOWNLOADING, which starts initialization, and
 * the result comes back through OnPaymentInitializedSuccess or OnPaymentInitializedError. A
 * purchase goes from the service to OnPurchaseSuccess, then a wallet fetch, then
 * ConsumeWalletItems, which consumes vouchers and reports the matching cached items. Each caller
 * callback is one-shot: it is copied to a local, the field is cleared, and then it is invoked.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;
using Rcs;


namespace HatchWrapper
{
    /// <summary>
    /// Hatch Store
    /// </summary>
    public class HatchStoreManager : MonoBehaviour 
    {
        public enum State { INITIAL, DOWNLOADING, READY, ERROR }
        public delegate void GotItemsCallback(Dictionary<string, StoreItem> items, string message);
        public delegate void ItemsPurchasedCallback(List<StoreItem> items);
        public delegate void ItemsPurchaseErrorCallback(bool canceled, string message);

        private State m_state;
        private float m_timer;
        private Dictionary<string, StoreItem> m_items;
        private DateTime m_stateStartTimestamp;

        private Rcs.Payment m_servicePayment;

        /// <summary>
        /// Each of these three holds the callback for the request in progress. A new request
        /// overwrites it.
        /// </summary>
        private GotItemsCallback m_gotItemsCallback;
        private ItemsPurchasedCallback m_itemsPurchasedCallback;
        private ItemsPurchaseErrorCallback m_itemsPurchaseErrorCallback;

        private static HatchStoreManager m_instance = null;
        public static HatchStoreManager Instance 
        {
            get 
            { 
                return m_instance;
            }
        }

        /// <summary>
        /// Sets INITIAL even on a duplicate instance. Only the first instance becomes the
        /// singleton.
        /// </summary>
        public void Awake() 
        {
            if (m_instance == null)
            {
                m_instance = this;
            }
            else
            {
                Debug.LogWarning("Multiple instances of HatchStoreManager found");
            }

            SetState(State.INITIAL);
        }

        /// <summary>
        /// Must run before Refresh or Purchase, since both use the payment object created here.
        /// Without it, entering DOWNLOADING starts no initialization.
        /// </summary>
        public void Init()
        {
            m_servicePayment = new Rcs.Payment(HatchManager.Identity, Rcs.Payment.CatalogBackend.FlightdeckcatalogBackend);
        }

        public void Update()
        {
            m_timer += Time.unscaledDeltaTime;

            switch (m_state)
            {
                case State.INITIAL:
                    break;
                case State.DOWNLOADING:
                    break;
                case State.READY:
                    break;
                case State.ERROR:
                    break;
            }
        }

        public Dictionary<string, StoreItem> GetCachedItems()
        {
            return m_items;
        }

        /// <summary>
        /// While a download is running, a new non-null callback replaces the old one and no second
        /// initialization starts. Only the latest caller hears the result.
        /// </summary>
        public void Refresh(GotItemsCallback gotItemsCallback)
        {
            if (m_state != State.DOWNLOADING)
            {
                m_gotItemsCallback = gotItemsCallback;
                SetState(State.DOWNLOADING);
            }
            else if (gotItemsCallback != null)
            {
                m_gotItemsCallback = gotItemsCallback;
            }
        }

        /// <summary>
        /// Looks up the product by id in the service catalog. An unknown id fails at once with
        /// canceled=false and "Product not found".
        /// </summary>
        public void Purchase(string id, ItemsPurchasedCallback itemsPurchasedCallback, ItemsPurchaseErrorCallback itemsPurchaseErrorCallback)
        {
            m_itemsPurchasedCallback    = itemsPurchasedCallback;
            m_itemsPurchaseErrorCallback= itemsPurchaseErrorCallback;


		    Rcs.Payment.Product product = null;
		    foreach (Rcs.Payment.Product p in m_servicePayment.GetCatalog()) 
            {
			    if (p.GetId() == id) 
                {
				    product = p;
				    break;
			    }
		    }

		    if (product != null) 
		    {
			    m_servicePayment.PurchaseProduct(product, OnPurchaseSuccess, OnPurchaseError, OnPurchaseProgress);
		    }
            else
            {
                if (m_itemsPurchaseErrorCallback != null)
			    {
				    // The field is cleared before the call, so a callback that starts another
				    // purchase can store its own handler without it being wiped.
				    ItemsPurchaseErrorCallback callback = m_itemsPurchaseErrorCallback;
				    m_itemsPurchaseErrorCallback = null;
				    callback.Invoke(false, "Product not found");
			    }
            }
        }

        /// <summary>
        /// Consumes every voucher in the wallet, not just the one just bought. Only vouchers that
        /// were consumed without error and whose product id exists in the cached catalog are
        /// reported. The list can therefore be empty if Refresh never filled m_items.
        /// </summary>
        private void ConsumeWalletItems()
        {
		    List<Rcs.Payment.Voucher> vouchers = m_servicePayment.GetVouchers();
		    List<StoreItem> purchasedItems = new List<StoreItem>();
		    foreach (Rcs.Payment.Voucher v in vouchers) 
            {
                Rcs.Payment.ErrorCode error = m_servicePayment.ConsumeVoucher(v);
			    if (error == Rcs.Payment.ErrorCode.NoError)
			    {
				    // A voucher for a product missing from the cache is still consumed but not
				    // reported.
				    if (m_items != null && m_items.ContainsKey(v.GetProductId()))
				    {
					    purchasedItems.Add(m_items[v.GetProductId()]);
				    }
			    }
		    }

            if (m_itemsPurchasedCallback != null)
            {
                ItemsPurchasedCallback callback = m_itemsPurchasedCallback;
                m_itemsPurchasedCallback = null;
                callback.Invoke(purchasedItems);
            }
        }

        /// <summary>
        /// Rebuilds the cache from scratch on every successful initialization.
        /// </summary>
        private void OnPaymentInitializedSuccess(string message)
        {
            List<Rcs.Payment.Product> products = m_servicePayment.GetCatalog();
            
            m_items = new Dictionary<string, StoreItem>();

            try
            {
                foreach (Rcs.Payment.Product product in products)
                {
                    StoreItem item = new StoreItem(product);
                    // A duplicate product id makes Add throw. The same happens if a StoreItem
                    // cannot be built from a product. Either way the state moves to ERROR and the
                    // caller gets null with the exception message.
                    m_items.Add(product.GetId(), item);
                }
            }
            catch (Exception e)
            {
                SetState(State.ERROR);
                NotifyGotItems(null, e.Message);
                return;
            }

		    // The state is set before notifying, so the callback sees READY.
		    if (m_state != State.READY) 
            {
			    SetState(State.READY);
		    }
            NotifyGotItems(m_items, message);
        }

        private void OnPaymentInitializeProgress(Rcs.Payment.Info info)
        {
        }

        private void OnPaymentInitializedError(Rcs.Payment.ErrorCode status, string error)
        {
            SetState(State.ERROR);
            NotifyGotItems(null, error);
        }

        private void NotifyGotItems(Dictionary<string, StoreItem> items, string message)
        {
            if (m_gotItemsCallback != null)
            {
                GotItemsCallback callback = m_gotItemsCallback;
                m_gotItemsCallback = null;
                callback.Invoke(items, message);
            }
        }

        /// <summary>
        /// A successful purchase does not deliver items directly. The items come from the wallet
        /// fetch that follows.
        /// </summary>
        private void OnPurchaseSuccess(Rcs.Payment.Info info)
        {
            m_servicePayment.FetchWallet(OnFetchWalletSuccess);
        }

        /// <summary>
        /// Reports canceled=true only for ErrorOperationCanceled. The message is the error code's
        /// name.
        /// </summary>
        private void OnPurchaseError(Rcs.Payment.ErrorCode error, Rcs.Payment.Info info)
        {	
            if (m_itemsPurchaseErrorCallback != null)
		    {
			    ItemsPurchaseErrorCallback callback = m_itemsPurchaseErrorCallback;
			    m_itemsPurchaseErrorCallback = null;
			    callback.Invoke(error == Rcs.Payment.ErrorCode.ErrorOperationCanceled, error.ToString());
		    }
        }

        private void OnPurchaseProgress(Rcs.Payment.Info info)
        {
        }

        private void OnFetchWalletSuccess(string status)
        {
     	    ConsumeWalletItems ();
        }

        private void OnFetchWalletError(Rcs.Payment.ErrorCode status, string error)
        {
		    if (m_itemsPurchaseErrorCallback != null)
		    {
			    ItemsPurchaseErrorCallback callback = m_itemsPurchaseErrorCallback;
			    m_itemsPurchaseErrorCallback = null;
			    callback.Invoke(status == Rcs.Payment.ErrorCode.ErrorOperationCanceled, error);
		    }
        }

        /// <summary>
        /// Resets the timer and timestamp on every transition. Only DOWNLOADING has an entry
        /// action.
        /// </summary>
        private void SetState(State state) 
        {
            m_stateStartTimestamp = DateTime.Now;
            m_state = state;
            m_timer = 0.0f;

            switch (m_state)
            {
                case State.INITIAL:
                    break;
                case State.DOWNLOADING:
                    if (m_servicePayment != null)
                    {
                        m_servicePayment.Initialize(OnPaymentInitializedSuccess, OnPaymentInitializedError, OnPaymentInitializeProgress);
                    }
                    break;
                case State.READY:
                    break;
                case State.ERROR:
                    break;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;


namespace HatchWrapper
{
    /**
     * \class HatchAdsManager.
     * \brief Specialized manager that handles ads. This class uses Fabric's custom RCS module and service.
     */
    public class HatchAdsManager : ManagerBase
    {
        /// <summary>
        /// Set by the first Awake only. Stays null until some instance has woken, so callers of
        /// Instance must check for null.
        /// </summary>
        private static HatchAdsManager m_instance = null;

        public const string PATH = "XML/Ads.xml"; /*!< Path to the XML ads file. */
        private Rcs.Ads m_serviceAds; /*!< RCS object :: Ads service. */
        private Dictionary<AdType, AdProperties> m_adsProperties;
        private Dictionary<string, AdEntity> m_availableAds = new Dictionary<string, AdEntity>();
        /// <summary>
        /// Remembered at Show time and read back when the reward callback arrives. Only one
        /// rewarded ad can be tracked at a time, so a second Show before the first reward
        /// overwrites it.
        /// </summary>
        private AdType m_lastShowVideoAdType;

        public delegate void AdClosedEventHandler();

        public delegate void AdRewardGivenEventHandler(RewardType rewardType, int rewardAmount);
        
        public delegate void AdStatusChangedEventHandler();

        /// <summary>
        /// These events are assigned, not added to, in ShowAd and cleared after firing once. They
        /// act as single-shot callbacks for the current ad, not as multicast subscriptions.
        /// </summary>
        public static event AdClosedEventHandler OnAdClosed;            /*!< Event issued after a rewarded ad has closed. */
        public static event AdRewardGivenEventHandler OnAdRewardGiven;  /*!< Event issued after the user has watched a video and the reward should be given. */
        public static event AdStatusChangedEventHandler OnAdsStatusChanged;

        /*! \enum AdType
         * \brief Type of ad to be presented to the player. */
        public enum AdType
        {
            MAIN_MENU_POPUP,            //!< Pre-Load and Display deferred ad to change the star prediction in the Main Menu. 
            PAUSE_MENU_PROMO,           //!< Ad that is displayed on the pause menu (3 times per day) 
            VIDEO_REWARD_PRE_BATTLE,    //!< Pre-Load and Display deferred ad to trigger pre-battle reward. 
            VIDEO_REWARD_GACHA,         //!< Pre-Load and Display deferred ad to add some gacha keys. 
            VIDEO_REWARD_DOUBLE_REWARDS,//!< Pre-Load and Display deferred ad to double the battle rewards. 
            VIDEO_REWARD_EXTRA_STAMINA, //!< Pre-Load and Display deferred ad to give the player stamina. 
            INTERSTITIAL,
            BANNER,
        };

        public enum RewardType
        {
            NONE,
            BATTLE_BONUS,
            GOLD,
            CREDITS,
            DOUBLE_REWARDS,
            STAMINA
    }

        private class AdProperties
        {
            private bool m_enabled;
            private string m_placement;
            private int m_width;
            private int m_height;
            private int m_rewardAmount;
            private RewardType m_rewardType;

            /// <summary>
            /// A missing width or height stays at -1. Init then registers the placement without a
            /// rectangle. The reward type defaults to NONE when absent. An unknown name makes
            /// Enum.Parse throw, and the case of the name does not matter.
            /// </summary>
            public AdProperties(XmlNode xml, string placement)
            {
                m_placement = placement;
                m_enabled = XMLHelper.GetAttributeBool(xml, "enabled", false);
                m_width = XMLHelper.GetAttributeInt(xml, "width", -1);
                m_height = XMLHelper.GetAttributeInt(xml, "height", -1);
                m_rewardAmount = XMLHelper.GetAttributeInt(xml, "rewardAmount", 0);
                m_rewardType = (RewardType)Enum.Parse(typeof(RewardType), XMLHelper.GetAttributeString(xml, "rewardType", "none"), true);
            }
            public bool enabled { get { return m_enabled; } }
            public string placement { get { return m_placement; } }
            public int width { get { return m_width; } }
            public int height { get { return m_height; } }
            public int rewardAmount { get { return m_rewardAmount; } }
            public RewardType rewardType { get { return m_rewardType; } }
        }

        private class AdEntity
        {
            public string m_placement;
            public Rcs.Ads.State m_state;

            public AdEntity(string placement, Rcs.Ads.State state)
            {
                m_placement = placement;
                m_state = state;
            }
        }

        /*! \brief Singleton. */
        public static HatchAdsManager Instance
        {
            get
            {
                return m_instance;
            }
        }

        /*! \brief Check for multiple instances. If none exists the current instance will be used. */
        public void Awake()
        {
            if (m_instance == null)
            {
                m_instance = this;
            }
            else
            {
                Debug.LogWarning("Multiple instances of HatchAdsManager found");
            }
        }

        /*! \brief Inits the ads manager. Reads the ads definitions from an XML file. After that it associates the placements list with their unique ids and prepares the slots for BANNER and INTERSTITIAL ads. Even if the ads are disabled we are still preparing so that they can be enabled by the server in the future. */
        public override void Init()
        {
            XmlDocument xmlAds;
            try
            {
                xmlAds = Utils.GetXMLDocument(PATH);
            }
            catch (Exception ex)
            {
                Debug.LogWarning(string.Format("HatchAdsManager :: Failed to load ads definitions XML file from '{0}' ({1})", PATH, ex.Message));
                return;
            }

            m_adsProperties = new Dictionary<AdType, AdProperties>();

            XmlNodeList nodeAds = xmlAds.SelectNodes("Ads/Ad");
            foreach (XmlNode ad in nodeAds)
            {
                // An unknown or missing type attribute makes Enum.Parse throw. That aborts Init
                // before m_initialized is set.
                AdType type = (AdType)Enum.Parse(typeof(AdType), XMLHelper.GetAttributeString(ad, "type", string.Empty), true);
                string placement = XMLHelper.GetAttributeString(ad, "placement", string.Empty);
                AdProperties adProp = new AdProperties(ad, placement);

                // When two Ad nodes share a type, the first one wins and later ones are silently
                // ignored.
                if (!m_adsProperties.ContainsKey(type))
                {
                    m_adsProperties.Add(type, adProp);
                }
            }

            // Without HatchManager the service is never created. Every public ad call then returns
            // false or does nothing, but the manager still reports initialized.
            if (HatchManager.Instance != null)
            {
                m_serviceAds = new Rcs.Ads(HatchManager.Identity);
                m_serviceAds.StartSession();
                m_serviceAds.SetStateChangedHandler(OnAdStateChanged);
                m_serviceAds.SetRewardResultHandler(OnAdReward);
                // "RewardVideo" is always registered, whether or not any XML entry names it.
                m_serviceAds.AddPlacement("RewardVideo");

                foreach (KeyValuePair<AdType, AdProperties> pair in m_adsProperties)
                {
                    // Disabled entries keep their properties but get no placement. With no
                    // placement the service never reports state for them, so they never appear in
                    // m_availableAds and cannot be shown.
                    if(pair.Value.enabled)
                    {
                        if(pair.Value.height != -1 && pair.Value.width != -1)
                        {
                            m_serviceAds.AddPlacement(pair.Value.placement, 0, 0, pair.Value.width, pair.Value.height);
                        } else
                        {
                            m_serviceAds.AddPlacement(pair.Value.placement);
                        }
                    }
                }

                // Set the news feed placement
                Rect news = GetCytavikNewsPlacementParameters();
                m_serviceAds.AddPlacementNormalized("NewsFeed.xp", news.x, news.y, news.width, news.height);
            }

            // Also reached when the service was not created. If the XML load fails, the early
            // return leaves the manager uninitialized.
            m_initialized = true;
        }

        /*! \brief Callback implementation for UnityEngine's OnDestroy(). Removes the service's handlers. */
        public void OnDestroy()
        {
            if (m_serviceAds != null)
            {
                m_serviceAds.SetStateChangedHandler(null);
                m_serviceAds.SetSizeChangedHandler(null);
                m_serviceAds.SetActionInvokedHandler(null);
            }
        }

        #region Fabirc Ads SDK Callbacks
        /*! \brief Callback for the OnAdStateChanged event from the Fabric's ads service. Updates the local ad placement object. */
        private void OnAdStateChanged(string placement, Rcs.Ads.State state)
        {
            // The first state report for a placement only records it. Closed is acted on only for
            // placements already seen, so the close callback cannot fire on the very first report.
            if(m_availableAds.ContainsKey(placement))
            {
                m_availableAds[placement].m_state = state;
                if (m_availableAds[placement].m_state == Rcs.Ads.State.Closed && OnAdClosed != null)
                {
                    OnAdClosed.Invoke();
                    // Cleared after one call so a later close of another ad does not re-run this
                    // caller's callback.
                    OnAdClosed = null;
                }
            } else
            {
                AdEntity ad = new AdEntity(placement, state);
                m_availableAds[placement] = ad;
            }

            // notify all interested listeners
            if(OnAdsStatusChanged != null)
            {
                OnAdsStatusChanged.Invoke();
            }
        }

        /*! \brief Callback for the OnAdReward event from the Fabric's ads service. */
        private void OnAdReward(string placement, Rcs.Ads.RewardResult result, string voucherId)
        {
            if (result == Rcs.Ads.RewardResult.RewardConfirmed && OnAdRewardGiven != null)
            {
                // The reward comes from the last type passed to ShowAd, not from the placement
                // argument. It throws if m_lastShowVideoAdType is not a key in m_adsProperties.
                OnAdRewardGiven.Invoke(m_adsProperties[m_lastShowVideoAdType].rewardType, m_adsProperties[m_lastShowVideoAdType].rewardAmount);
                OnAdRewardGiven = null;
            }
        }

        /// <summary>
        /// Returns the configured placement only once the service has reported some state for it.
        /// Otherwise it returns null, which callers treat as unavailable.
        /// </summary>
        private string GetAdEntityPlacement(AdType type)
        {
            if (!m_adsProperties.ContainsKey(type) || m_adsProperties[type] == null) return null;

            foreach (KeyValuePair<string, AdEntity> pair in m_availableAds)
            {
                if (pair.Value.m_placement == m_adsProperties[type].placement)
                {
                    return pair.Value.m_placement;
                }
            }
            return null;
        }

        private bool GetAdType(string placement, out AdType type)
        {
            foreach (KeyValuePair<AdType, AdProperties> pair in m_adsProperties)
            {
                if(pair.Value.placement == placement)
                {
                    type = pair.Key;
                    return true;
                }
            }
            // BANNER here is only a placeholder for the out parameter. The return value says
            // whether a match was found.
            type = AdType.BANNER;
            return false;
        }
        #endregion

        #region Generic Ad popups

        /*! \brief Displays an ad of the specified type (if available and 'enabled' is set to true).
         * 
         */
        public bool ShowAd(AdType type, AdClosedEventHandler OnAdClosedCallback, AdRewardGivenEventHandler OnAdRewardGivenCallback)
        {
            // Callbacks are replaced even when the show fails below. A failed call therefore drops
            // any callbacks still pending from an earlier ad.
            OnAdRewardGiven = OnAdRewardGivenCallback;
            OnAdClosed = OnAdClosedCallback;
            if (m_adsProperties != null && m_adsProperties.ContainsKey(type) && m_adsProperties[type] != null && m_serviceAds != null)
            {
                string placement = GetAdEntityPlacement(type);

                // Any reported state except Failed is allowed to attempt Show, including Closed.
                // The service's own return value decides the result.
                if (!string.IsNullOrEmpty(placement) && m_availableAds[placement].m_state != Rcs.Ads.State.Failed)
                {
                    m_lastShowVideoAdType = type;
                    return m_serviceAds.Show(placement);
                }
            }
            return false;
        }

        /*! \brief Used to play-safe close existing video ads (again, if available and 'enabled' is set to true).
         */
        public void HideAd(AdType type)
        {
            if (m_adsProperties != null && m_adsProperties.ContainsKey(type) && m_adsProperties[type] != null && m_serviceAds != null)
            {
                string placement = GetAdEntityPlacement(type);

                if (!string.IsNullOrEmpty(placement) && m_availableAds[placement].m_state == Rcs.Ads.State.Shown)
                {
                    m_serviceAds.Hide(placement);
                }
            }
        }

        /*! \brief Used to check if the ad is loaded and ready to be displayed. */
        public bool IsAdAvailable(AdType type)
        {
            if (m_adsProperties != null && m_adsProperties.ContainsKey(type) && m_adsProperties[type] != null && m_serviceAds != null)
            {
                string placement = GetAdEntityPlacement(type);

                if (!string.IsNullOrEmpty(placement) && m_availableAds[placement].m_state == Rcs.Ads.State.Ready)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
        #region News Feed
        /*! \brief Show news feed if not already visible. */
        public void ShowNewsFeed()
        {
            if (m_serviceAds != null)
            {
                // make visible if not visible
                m_serviceAds.Show("NewsFeed.xp");
            }
        }

        /*! \brief Close the news feed if visible. */
        public void HideNewsFeed()
        {
            if (m_serviceAds != null)
            {
                m_serviceAds.Hide("NewsFeed.xp");
            }
        }

        /*! \brief Normalized news feed placement, chosen by the screen aspect ratio. */
        private Rect GetCytavikNewsPlacementParameters()
        {
            float newAspectRatio = (float)Mathf.Min(Screen.width, Screen.height) / (float)Mathf.Max(Screen.width, Screen.height);
            // Screens within about 0.01 of 4:3, such as 1536x2048 giving 0.75, get a narrower
            // centered box. All other shapes use a wider one. Both rectangles are fractions of the
            // screen.
            if (Mathf.Abs(newAspectRatio - 0.75f) < 0.01f)
            {
                return new Rect(0.1718f, 0.286f, 0.653f, 0.65f);
            }
            return new Rect(0.0625f, 0.286f, 0.872f, 0.65f);
        }
        #endregion
    }
}

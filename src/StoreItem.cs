using GameSparks.Core;
using static Rcs.Payment;
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// A store item.
/// </summary>
public class StoreItem
{
    /// <summary>
    /// Store item types.
    /// </summary>
    public enum Type
    {
        CREDITS = 0,
        GOLD = 1,
        STAMINA = 2,
    
        NUM
    }
    
    /// <summary>
    /// Store item categories.
    /// </summary>
    public enum Category
    {
        DEFAULT = 0,
        SPECIAL = 1,        // All items that don't fall under any other categories.
        TARGETED_OFFER = 2,
        
        NUM
    }
    
    /// <summary>
    /// Store item actions.
    /// </summary>
    public enum Action
    {
        DEFAULT = 0,        // Just grant the item specified by the type and amount variables.
        REFILL_STAMINA = 1, // Refill stamina to current cap. Costs currency specified in price.
    }

    // Language constants.
    private const string DEFAULT_LANGUAGE = "en_US";

    // Item info cached locally.
    private string m_id;
    private Type m_type;
    private Category m_category;
    private bool m_active = false;
    private Dictionary<string, string> m_title;
    private Dictionary<string, string> m_description;
    private Action m_action = StoreItem.Action.DEFAULT;
    
    // Item info that can be supplied by the server.
    private int m_amount;
    private string m_priceString;
    private int m_priceValue;

    // Icon info.
    private string m_iconPath;
    private string m_iconPathLarge;
    private string m_iconPathSmall;
    private Texture2D m_iconTexture = null;
    
    // Highlight.
    private StoreItemHighlight m_highlight = null;
    
    // Rewards.
    private GeneratedReward m_rewards = null;

    /// <summary>
    /// Initializes a new instance of the <see cref="StoreItem"/> class.
    /// </summary>
    /// <param name="product">Product.</param>
    public StoreItem(Product product)
    {
	    // Store products take their id and display price from the platform product, while
	    // everything else comes from the client data parsed below.
	    m_id = product.GetId();
	    m_priceString = product.GetPrice();
	    	
	    Dictionary<string, string> dictionary = product.GetClientData();
        // The client data string is parsed into GSData so that store products and server items are
        // filled in by the same method.
        GSRequestData requestData = new GSRequestData(product.GetClientDataString());
	    
	    CompleteStoreItemFromData(requestData);
    }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="StoreItem"/> class.
    /// </summary>
    /// <param name="data">Data.</param>
    public StoreItem(GSData data)
    {
        CompleteStoreItemFromData(data);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="StoreItem"/> class.
    /// </summary>
    /// <param name="node">Node.</param>
    public StoreItem(XmlNode node)
    {
        m_id = XMLHelper.GetAttributeString(node, "id", string.Empty);
        m_active = XMLHelper.GetAttributeBool(node, "active", true);
        // The default is an empty string and no enum name is empty, so a missing "type" or
        // "category" attribute makes Enum.Parse throw. Case is ignored.
        m_type = (Type)System.Enum.Parse(typeof(Type), XMLHelper.GetAttributeString(node, "type", string.Empty), true);
        m_category = (Category)System.Enum.Parse(typeof(Category), XMLHelper.GetAttributeString(node, "category", string.Empty), true);
        // A missing attribute becomes "default", and ToUpper maps it to DEFAULT. Because of the
        // upper-casing, this parse does not need the ignoreCase flag.
        m_action = (Action)System.Enum.Parse(typeof(Action), XMLHelper.GetAttributeString(node, "action", "default").ToUpperInvariant());
        m_amount = XMLHelper.GetAttributeInt(node, "amount", 0);
        m_priceValue = XMLHelper.GetAttributeInt(node, "priceValue", 0);
        // For local items the display price is just the number, so priceValue 50 gives "50".
        m_priceString = m_priceValue.ToString();
        m_iconPath = XMLHelper.GetAttributeString(node, "icon", string.Empty);
        m_iconPathLarge = XMLHelper.GetAttributeString(node, "iconLarge", string.Empty);
        m_iconPathSmall = XMLHelper.GetAttributeString(node, "iconSmall", string.Empty);
        
        m_title = new Dictionary<string, string>();
        m_description = new Dictionary<string, string>();
        
        // The attribute holds a string key that is resolved here. The text is stored only under
        // the language that is current at load time, so a later language change falls back to
        // en_US only if en_US was current when the item loaded. Otherwise the title is empty.
        m_title.Add(StringManager.Instance.currentLanguageID, StringManager.Instance.GetString(XMLHelper.GetAttributeString(node, "title", string.Empty)));
        m_description.Add(StringManager.Instance.currentLanguageID, StringManager.Instance.GetString(XMLHelper.GetAttributeString(node, "description", string.Empty)));

        XmlNode highlightNode = node.SelectSingleNode("Highlight");
        if(highlightNode != null)
        {
            m_highlight = new StoreItemHighlight(highlightNode);
        }

        // Only XML items get a texture at construction. Items built from server data keep a null
        // icon until the setter is used.
        m_iconTexture = Utils.GetResource(m_iconPath, true) as Texture2D;
    }

    /// <summary>
    /// Gets the id.
    /// </summary>
    /// <value>The identifier.</value>
    public string id
    {
        get { return m_id; }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is active.
    /// </summary>
    /// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
    public bool isActive
    {
        get { return m_active; }
    }

    /// <summary>
    /// Gets the title in the specified language.
    /// </summary>
    /// <returns>The title.</returns>
    /// <param name="languageId">Language identifier.</param>
    public string GetTitle(string languageId)
    {
        if(m_title.ContainsKey(languageId))
        {
            return m_title[languageId];
        }
        else if(m_title.ContainsKey(DEFAULT_LANGUAGE))
        {
            return m_title[DEFAULT_LANGUAGE];
        }
        
        return string.Empty;
    }

    /// <summary>
    /// Gets the description in the specified language.
    /// </summary>
    /// <returns>The description.</returns>
    /// <param name="languageId">Language identifier.</param>
    public string GetDescription(string languageId)
    {
        if(m_description.ContainsKey(languageId))
        {
            return m_description[languageId];
        }
        else if(m_description.ContainsKey(DEFAULT_LANGUAGE))
        {
            return m_description[DEFAULT_LANGUAGE];
        }
        
        return string.Empty;
    }

    /// <summary>
    /// Gets the type of the store item.
    /// </summary>
    /// <value>The type.</value>
    public Type type
    {
        get { return m_type; }
    }

    /// <summary>
    /// Gets the category of the store item.
    /// </summary>
    /// <value>The category.</value>
    public Category category
    {
        get { return m_category; }
    }

    /// <summary>
    /// Gets the action.
    /// </summary>
    /// <value>The action.</value>
    public Action action
    {
        get { return m_action; }
    }
    
    /// <summary>
    /// Gets the title for the current language.
    /// </summary>
    /// <value>The title.</value>
    public string title
    {
        get { return GetTitle(StringManager.Instance.currentLanguageID); }
    }
    
    /// <summary>
    /// Gets the description for the current language.
    /// </summary>
    /// <value>The description.</value>
    public string description
    {
        get { return GetDescription(StringManager.Instance.currentLanguageID); }
    }

    /// <summary>
    /// Gets the amount.
    /// </summary>
    /// <value>The amount.</value>
    public int amount
    {
        get { return m_amount; }
    }
    
    /// <summary>
    /// Gets the price.
    /// </summary>
    /// <value>The price.</value>
    public string priceString
    {
        get { return m_priceString; }
    }

    /// <summary>
    /// Gets the price value.
    /// </summary>
    /// <value>The price value.</value>
    public int priceValue
    {
        get { return m_priceValue; }
    }

    /// <summary>
    /// Gets the path of the icon sprite.
    /// </summary>
    /// <value>The path.</value>
    public string iconPath
    {
        get { return m_iconPath; }
    }
    
    /// <summary>
    /// Gets the path of the large icon sprite.
    /// </summary>
    /// <value>The path.</value>
    public string iconPathLarge
    {
        get { return m_iconPathLarge; }
    }
    
    /// <summary>
    /// Gets the path of the small icon sprite.
    /// </summary>
    /// <value>The path.</value>
    public string iconPathSmall
    {
        get { return m_iconPathSmall; }
    }
    
    /// <summary>
    /// Gets or sets the icon texture.
    /// </summary>
    /// <value>The texture.</value>
    public Texture2D icon
    {
        get { return m_iconTexture; }
        set { m_iconTexture = value; }
    }
    
    /// <summary>
    /// Gets the highlight.
    /// </summary>
    /// <value>The highlight.</value>
    public StoreItemHighlight highlight
    {
        get { return m_highlight; }
    }
    
    /// <summary>
    /// Gets the rewards.
    /// </summary>
    /// <value>The rewards.</value>
    public GeneratedReward rewards
    {
        get { return m_rewards; }
    }
    
    #region Helper Methods

    /// <summary>
    /// Completes the store item from data.
    /// </summary>
    /// <param name="data">Data.</param>
    private void CompleteStoreItemFromData(GSData data)
    {
        // A present but empty or unparsable value turns the item off. If the key is absent, the
        // field keeps its default of false, so server items without "active" are inactive.
        if (data.ContainsKey("active"))
        {
            string dataString = data.GetString("active");
            if (string.IsNullOrEmpty(dataString) || !bool.TryParse(dataString, out m_active))
            {
                m_active = false;
            }
        }

        if (data.ContainsKey("type"))
        {
            string value = GetStringFromGsData(data, "type");
            if (!string.IsNullOrEmpty(value))
            {
                // The value is upper-cased because ignoreCase is not passed. An unknown name
                // throws. A missing or empty value falls back to CREDITS.
                m_type = (Type)System.Enum.Parse(typeof(Type), value.ToUpperInvariant());
            }
            else
            {
                m_type = Type.CREDITS;
            }
        }
        else
        {
            m_type = Type.CREDITS;
        }

        if (data.ContainsKey("category"))
        {
            string value = GetStringFromGsData(data, "category");
            if (!string.IsNullOrEmpty(value))
            {
                m_category = (Category)System.Enum.Parse(typeof(Category), value.ToUpperInvariant());
            }
            else
            {
                m_category = Category.DEFAULT;
            }
        }
        else
        {
            m_category = Category.DEFAULT;
        }

        // If an icon key is absent, its path stays null rather than empty.
        if (data.ContainsKey("icon"))
        {
            m_iconPath = GetStringFromGsData(data, "icon");
        }

        if (data.ContainsKey("iconLarge"))
        {
            m_iconPathLarge = GetStringFromGsData(data, "iconLarge");
        }

        if (data.ContainsKey("iconSmall"))
        {
            m_iconPathSmall = GetStringFromGsData(data, "iconSmall");
        }

        if (data.ContainsKey("action"))
        {
            string value = GetStringFromGsData(data, "action");
            if (!string.IsNullOrEmpty(value))
            {
                m_action = (Action)System.Enum.Parse(typeof(Action), value.ToUpperInvariant(), true);
            }
            else
            {
                m_action = Action.DEFAULT;
            }
        }
        else
        {
            m_action = Action.DEFAULT;
        }

        if (data.ContainsKey("amount"))
        {
            string dataString = data.GetString("amount");
            // An unparsable amount becomes 0, and an absent key also leaves it at 0.
            if (string.IsNullOrEmpty(dataString) || !int.TryParse(dataString, out m_amount))
            {
                m_amount = 0;
            }
        }
            
        // Both dictionaries always exist after this, so the title and description lookups never
        // touch a null map.
        m_title = new Dictionary<string, string>();
        m_description = new Dictionary<string, string>();

        if (data.ContainsKey("localize"))
        {
            GSData localizeData = data.GetGSData("localize");
            if (localizeData != null)
            {
                foreach (KeyValuePair<string, object> entry in localizeData.BaseData)
                {
                    string title = string.Empty;
                    string description = string.Empty;
                    // A language entry that is not an object still adds its key, with an empty
                    // title and description. For that language, GetTitle then returns the empty
                    // string instead of falling back to en_US.
                    GSData entryData = localizeData.GetGSData(entry.Key);
                    if (entryData != null)
                    {

                        if (entryData.ContainsKey("title"))
                        {
                            title = GetStringFromGsData(entryData, "title");
                        }

                        if (entryData.ContainsKey("description"))
                        {
                            description = GetStringFromGsData(entryData, "description");
                        }

                    }
                    m_title.Add(entry.Key, title);
                    m_description.Add(entry.Key, description);
                }
            }
        }
        if (data.ContainsKey("highlight") && data.GetGSData("highlight") != null)
        {    
            m_highlight = new StoreItemHighlight(data.GetGSData("highlight"));
        }

        if (data.ContainsKey("rewards"))
        {
            m_rewards = new GeneratedReward(data.GetGSDataList("rewards"));
        }
    }
    /// <summary>
    /// Gets a string from a GSData obj. Must ensures that the value is not null.
    /// </summary>
    /// <returns>The data string.</returns>
    /// <param name="data">Data.</param>
    /// <param name="key">Key.</param>
    private string GetStringFromGsData(GSData data, string key)
    {
        // GSData.GetString gives null for a missing key. Callers get an empty string instead, so
        // they can test with IsNullOrEmpty.
        string result = data.GetString(key);
        result = result == null ? string.Empty : result;

        return result;
    }

    #endregion
}

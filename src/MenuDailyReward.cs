/*
 * Builds a reusable menu widget that shows one reward, either as a gacha machine icon or as a
 * single material or currency icon with an optional amount counter. Create instantiates the prefab
 * under a parent, attaches this component and binds the named child objects in Init, which every
 * display path relies on. Show looks up a reward by ID and either renders one entry of its
 * explicit display list or, when there is no list, works out what to show from the reward's own
 * fields. Each path turns on exactly one of the gacha and non-gacha containers before the widget
 * itself is activated, and Hide only deactivates it.
 */
using UnityEngine;

/// <summary>
/// Menu widget presenting a daily reward: a gacha machine, an evolution material or a currency amount.
/// </summary>
[SelectionBase]
public class MenuDailyReward : MonoBehaviour {
    //=========================================================================
    // PRIVATE
    // static
    private const string GOLD_ICON_NAME = "UI_Store_Icon_Gold";
    private const string CREDITS_ICON_NAME = "UI_Store_Icon_Credits";
    private const string STAMINA_ICON_NAME = "UI_Store_Icon_Stamina";
    /// <summary>
    /// Offsets and scales applied right after MakePixelPerfect sizes the currency sprite: the
    /// credits icon sits 18 units higher at full scale, while gold and stamina stay at the origin
    /// at 0.8 scale.
    /// </summary>
    private static readonly Vector3 GOLD_ICON_POSITION = new Vector3(0, 0, 0);
    private static readonly Vector3 CREDITS_ICON_POSITION = new Vector3(0, 18, 0);
    private static readonly Vector3 STAMINA_ICON_POSITION = new Vector3(0, 0, 0);
    private static readonly Vector3 GOLD_ICON_SCALE = new Vector3(0.8f, 0.8f, 0.8f);
    private static readonly Vector3 CREDITS_ICON_SCALE = new Vector3(1, 1, 1);
    private static readonly Vector3 STAMINA_ICON_SCALE = new Vector3(0.8f, 0.8f, 0.8f);
    /// <summary>
    /// Glow tints for the gacha icon, a pale blue-white for standard machines and orange for
    /// premium ones.
    /// </summary>
    private static readonly Color32 GACHA_GLOW_COLOR_STANDARD = new Color32(213, 255, 255, 255);
    private static readonly Color32 GACHA_GLOW_COLOR_PREMIUM = new Color32(255, 167, 6, 255);

    /// <summary>
    /// Resource path that Create loads through Utils.GetResource before instantiating.
    /// </summary>
    private const string PREFAB_PATH = "Prefabs/UI/General/MenuDailyReward";

    // members
    private GameObject m_gachaRewardContainer;
    private GameObject m_nonGachaRewardContainer;
    private UITexture m_gachaIconStandard;
    private UITexture m_gachaIconPremium;
    private UITexture m_gachaGlow;
    private UISprite m_currencyIcon;
    private UISprite m_evoMaterialIcon;
    private UISprite m_counterBackground;
    private UILabel m_counterLabel;

    //=========================================================================
    // PUBLIC
    // static
    public static MenuDailyReward Create(Transform parent) {
        GameObject go = Object.Instantiate(Utils.GetResource(PREFAB_PATH, true) as GameObject) as GameObject;
        // Assigning the parent keeps the world transform, so position and scale are reset to put
        // the widget at the parent's origin at unit scale.
        go.transform.parent = parent;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        // The component is added at runtime rather than taken from the prefab, so Init must bind
        // the children here before the widget is returned.
        MenuDailyReward widget = go.AddComponent<MenuDailyReward>();
        widget.Init();
        return widget;
    }

    // methods
    public void Show(string rewardID, int index = 0) {
        RewardProperties props = RewardsManager.Instance.GetProperties(rewardID);

        // An unknown reward, or an index at or past the end of the display list, hides the widget;
        // with two display entries, index 2 hides it and index 1 shows the second one.
        if (props == null || (props.display != null && index >= props.display.Count)) {
            Hide();
            return;
        }

        // A missing display list means the widget infers what to show from the reward's gacha,
        // material and currency fields.
        if (props.display == null) {
            ShowImplicit(props, index);
        } else {
            ShowExplicit(props, index);
        }

        // Activation comes last, so the widget becomes visible only after its icons and counter
        // are set.
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Without a RewardProperties there is no machine to look up, so a GACHA display given here
    /// always gets the standard icon and glow.
    /// </summary>
    public void Show(RewardDisplayProperties displayProps) {
        ShowExplicit(displayProps);
        gameObject.SetActive(true);
    }

    public void Hide() {
        gameObject.SetActive(false);
    }

    //=========================================================================
    // PRIVATE
    // methods
    private void Init() {
        Utils.BindGameObject(ref m_gachaRewardContainer, "GachaRewardContainer", transform);
        Utils.BindGameObject(ref m_nonGachaRewardContainer, "NonGachaRewardContainer", transform);
        Utils.BindComponent(ref m_gachaIconStandard, "GachaIconStandard", transform);
        Utils.BindComponent(ref m_gachaIconPremium, "GachaIconPremium", transform);
        Utils.BindComponent(ref m_gachaGlow, "GachaGlow", transform);
        Utils.BindComponent(ref m_currencyIcon, "CurrencyIcon", transform);
        Utils.BindComponent(ref m_evoMaterialIcon, "EvoMaterialIcon", transform);
        Utils.BindComponent(ref m_counterBackground, "CounterBackground", transform);
        Utils.BindComponent(ref m_counterLabel, "CounterLabel", transform);
    }

    /// <summary>
    /// Passes the reward along with its indexed entry so the gacha branch can read props.gacha.
    /// </summary>
    private void ShowExplicit(RewardProperties props, int index) {
        ShowExplicit(props.display[index], props);
    }

    /// <summary>
    /// Chooses icons from display.type alone; the counter is only updated in the non-gacha branch.
    /// </summary>
    private void ShowExplicit(RewardDisplayProperties display, RewardProperties props = null) {
        if (display.type == RewardDisplayProperties.Type.GACHA) {
            m_gachaRewardContainer.SetActive(true);
            m_nonGachaRewardContainer.SetActive(false);

            // Use premium icon (if needed)
            GachaMachineProperties machine = (props != null) ? GachaManager.Instance.GetMachineProperties(props.gacha) : null;
            // Premium visuals need a machine that was found and is flagged premium; a failed
            // lookup or a null props falls back to the standard icon.
            if (machine != null && machine.premium) {
                m_gachaIconStandard.gameObject.SetActive(false);
                m_gachaIconPremium.gameObject.SetActive(true);
                m_gachaGlow.color = GACHA_GLOW_COLOR_PREMIUM;
            } else {
                m_gachaIconStandard.gameObject.SetActive(true);
                m_gachaIconPremium.gameObject.SetActive(false);
                m_gachaGlow.color = GACHA_GLOW_COLOR_STANDARD;
            }
        } else {
            // Stays 0 unless a branch assigns it, which keeps the counter hidden.
            int amount = 0;
            m_gachaRewardContainer.SetActive(false);
            m_nonGachaRewardContainer.SetActive(true);

            if (display.type == RewardDisplayProperties.Type.EVOLUTION_MATERIAL) {
                // Discard currency, just show the material icon
                EvolutionMaterialProperties evoMaterial = EvolutionMaterialManager.Instance.GetProperties(display.id);
                // If the material lookup returns null, amount stays 0 and the counter is hidden.
                if (evoMaterial != null) {
                    m_evoMaterialIcon.gameObject.SetActive(true);
                    m_currencyIcon.gameObject.SetActive(false);
                    m_evoMaterialIcon.spriteName = evoMaterial.menuImage;
                    amount = display.count;
                }
            } else if (display.type == RewardDisplayProperties.Type.CREDITS) {
                amount = display.count;

                // Show the currency icon
                m_evoMaterialIcon.gameObject.SetActive(false);
                m_currencyIcon.gameObject.SetActive(true);
                m_currencyIcon.spriteName = CREDITS_ICON_NAME;
                // The sprite is sized before the fixed position and scale are applied, so those
                // constants set the final size.
                m_currencyIcon.MakePixelPerfect();
                m_currencyIcon.transform.localPosition = CREDITS_ICON_POSITION;
                m_currencyIcon.transform.localScale = CREDITS_ICON_SCALE;
            } else if (display.type == RewardDisplayProperties.Type.STAMINA) {
                amount = display.count;

                // Show the currency icon
                m_evoMaterialIcon.gameObject.SetActive(false);
                m_currencyIcon.gameObject.SetActive(true);
                m_currencyIcon.spriteName = STAMINA_ICON_NAME;
                m_currencyIcon.MakePixelPerfect();
                m_currencyIcon.transform.localPosition = STAMINA_ICON_POSITION;
                m_currencyIcon.transform.localScale = STAMINA_ICON_SCALE;
            } else if (display.type == RewardDisplayProperties.Type.GOLD) {
                amount = display.count;

                // Show the currency icon                
                m_evoMaterialIcon.gameObject.SetActive(false);
                m_currencyIcon.gameObject.SetActive(true);
                m_currencyIcon.spriteName = GOLD_ICON_NAME;
                m_currencyIcon.MakePixelPerfect();
                m_currencyIcon.transform.localPosition = GOLD_ICON_POSITION;
                m_currencyIcon.transform.localScale = GOLD_ICON_SCALE;
            } else {
                // Shouldn't be here, but will happen if a new RewardDisplayProperties.Type is added
                m_evoMaterialIcon.gameObject.SetActive(false);
                m_currencyIcon.gameObject.SetActive(false);
            }

            // Show the amount indicator if applicable
            if (amount > 0) {
                // Only a positive amount shows the counter; a count of 0 hides both the background
                // and the label.
                m_counterLabel.text = Utils.CurrencyString(amount);
                m_counterBackground.gameObject.SetActive(true);
                m_counterLabel.gameObject.SetActive(true);
            } else {
                m_counterBackground.gameObject.SetActive(false);
                m_counterLabel.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Checks the reward's fields in a fixed priority order: gacha, then evolution materials, then
    /// credits, stamina and gold, and the first match wins. For example, a reward with credits 100
    /// and gold 500 shows only the credits icon and a counter for 100.
    /// </summary>
    private void ShowImplicit(RewardProperties props, int index) {
        // Any non-empty gacha ID selects the gacha container, even when the reward also carries
        // currency or materials.
        if (!string.IsNullOrEmpty(props.gacha)) {
            m_gachaRewardContainer.SetActive(true);
            m_nonGachaRewardContainer.SetActive(false);

            // Use premium icon (if needed)
            GachaMachineProperties machine = GachaManager.Instance.GetMachineProperties(props.gacha);
            if (machine != null && machine.premium) {
                m_gachaIconStandard.gameObject.SetActive(false);
                m_gachaIconPremium.gameObject.SetActive(true);
                m_gachaGlow.color = GACHA_GLOW_COLOR_PREMIUM;
            } else {
                m_gachaIconStandard.gameObject.SetActive(true);
                m_gachaIconPremium.gameObject.SetActive(false);
                m_gachaGlow.color = GACHA_GLOW_COLOR_STANDARD;
            }
        } else {
            int amount = 0;
            m_gachaRewardContainer.SetActive(false);
            m_nonGachaRewardContainer.SetActive(true);

            // Needs a non-empty material list, a positive minimum and an ID on the first entry;
            // only that first material's icon is shown.
            if (props.evolutionMaterials != null && props.evolutionMaterials.Count > 0 && props.minEvolutionMaterials > 0 &&
                !string.IsNullOrEmpty(props.evolutionMaterials[0].evolutionMaterialId)) {
                // Discard currency, just show the material icon
                EvolutionMaterialProperties evoMaterial = EvolutionMaterialManager.Instance.GetProperties(props.evolutionMaterials[0].evolutionMaterialId);
                if (evoMaterial != null) {
                    m_evoMaterialIcon.gameObject.SetActive(true);
                    m_currencyIcon.gameObject.SetActive(false);
                    m_evoMaterialIcon.spriteName = evoMaterial.menuImage;
                    // The counter shows the maximum material count, so a reward with min 1 and max
                    // 3 displays 3.
                    amount = props.maxEvolutionMaterials;
                }
            } else if (props.credits > 0) {
                // Credits are checked before stamina and gold, so a reward with both credits and
                // stamina shows only credits.
                amount = props.credits;

                // Show the currency icon
                m_evoMaterialIcon.gameObject.SetActive(false);
                m_currencyIcon.gameObject.SetActive(true);
                m_currencyIcon.spriteName = CREDITS_ICON_NAME;
                m_currencyIcon.MakePixelPerfect();
                m_currencyIcon.transform.localPosition = CREDITS_ICON_POSITION;
                m_currencyIcon.transform.localScale = CREDITS_ICON_SCALE;
            } else if (props.staminaPoints > 0) {
                amount = props.staminaPoints;

                // Show the currency icon
                m_evoMaterialIcon.gameObject.SetActive(false);
                m_currencyIcon.gameObject.SetActive(true);
                m_currencyIcon.spriteName = STAMINA_ICON_NAME;
                m_currencyIcon.MakePixelPerfect();
                m_currencyIcon.transform.localPosition = STAMINA_ICON_POSITION;
                m_currencyIcon.transform.localScale = STAMINA_ICON_SCALE;
            } else if (props.gold > 0) {
                amount = props.gold;

                // Show the currency icon
                m_evoMaterialIcon.gameObject.SetActive(false);
                m_currencyIcon.gameObject.SetActive(true);
                m_currencyIcon.spriteName = GOLD_ICON_NAME;
                m_currencyIcon.MakePixelPerfect();
                m_currencyIcon.transform.localPosition = GOLD_ICON_POSITION;
                m_currencyIcon.transform.localScale = GOLD_ICON_SCALE;
            } else {
                // Nothing to show
                m_evoMaterialIcon.gameObject.SetActive(false);
                m_currencyIcon.gameObject.SetActive(false);
            }

            // Show the amount indicator if applicable
            if (amount > 0) {
                // As in ShowExplicit, the counter appears only when a positive amount was picked
                // above.
                m_counterLabel.text = Utils.CurrencyString(amount);
                m_counterBackground.gameObject.SetActive(true);
                m_counterLabel.gameObject.SetActive(true);
            } else {
                m_counterBackground.gameObject.SetActive(false);
                m_counterLabel.gameObject.SetActive(false);
            }
        }
    }
}

/*
 * Builds one entry of a lineup display for a Lineup.Character by binding named children of its own
 * transform and filling them: ID and side labels, rarity stars, an elemental attack icon, an
 * animated model instantiated from resources, a hidden portrait and a hidden pivot marker. Init
 * must run before any property or OnClick, since they all use the fields Init binds. Afterwards
 * showPortrait swaps between model and portrait, showName switches the label text, showOverlay
 * tints the model through SetColor, and OnClick starts a process on the character's resource file
 * when a modifier key is held.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GAF.Core;
using GAF.Objects;

public class LineupCharacterElement : MonoBehaviour
{
    public const string PREFAB_PATH = "Lineup/LineupCharacterElement";

    /// <summary>
    /// Set by Init and read back through the character property, showName and OnClick.
    /// </summary>
    private Lineup.Character m_character;

    private GameObject m_visual;

    /// <summary>
    /// Found among the instantiated model's children; stays null if the model load throws before it
    /// is assigned.
    /// </summary>
    private GAFBakedMovieClip m_movieClip;
    /// <summary>
    /// SetColor tints only when both this and m_movieClip are non-null.
    /// </summary>
    private GAFBakedObjectsManager m_gafBakedObjectsManager;

    private UITexture m_portrait;

    private UILabel m_idLabel;
    private UILabel m_sideLabel;

    private UISprite m_attackIconBackground;
    private UISprite m_attackIcon;

    private GameObject m_pivotIndicator;

    private UISprite[] m_rarityStars;

    /// <summary>
    /// Shared by the model and the pivot indicator, so the indicator sits at the model's local
    /// origin.
    /// </summary>
    private static readonly Vector3 MODEL_OFFSET = new Vector3(0f, -25f, 0f);

    /// <summary>
    /// Background sprite per element; an element missing from these five keys makes the lookup in
    /// Init throw KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<Character.ElementalType, string> ELEMENTAL_BACKGROUND_SPRITES = new Dictionary<Character.ElementalType, string>() {
        {Character.ElementalType.WATER, "HUD_Pet_Mana_Full_Water"},
        {Character.ElementalType.FIRE, "HUD_Pet_Mana_Full_Fire"},
        {Character.ElementalType.NATURE, "HUD_Pet_Mana_Full_Nature"},
        {Character.ElementalType.LIGHT, "HUD_Pet_Mana_Full_Light"},
        {Character.ElementalType.DARK, "HUD_Pet_Mana_Full_Dark"}
    };

    /// <summary>
    /// Element, then attack type, gives the icon sprite; HIT_AND_RUN has no entry in any element,
    /// which is why enemy code remaps it.
    /// </summary>
    private static readonly Dictionary<Character.ElementalType, Dictionary<Attack.Type, string>> ELEMENTAL_ATTACK_ICONS = new Dictionary<Character.ElementalType, Dictionary<Attack.Type, string>>(){
        {
            Character.ElementalType.WATER,
            new Dictionary<Attack.Type, string>{
                {Attack.Type.AREA_OF_EFFECT, "HUD_Pet_Mana_Attack_AOE_Water"},
                {Attack.Type.BEAM, "HUD_Pet_Mana_Attack_Beam_Water"},
                {Attack.Type.PIERCE, "HUD_Pet_Mana_Attack_Pierce_Water"},
                {Attack.Type.PROJECTILE, "HUD_Pet_Mana_Attack_Projectile_Water"},
                {Attack.Type.DASH, "HUD_Pet_Mana_Attack_Dash_Water"},
                {Attack.Type.HEALTH_DRAIN, "HUD_Pet_Mana_Attack_Health_Drain_Water"},
            }
        },
        {
            Character.ElementalType.FIRE,
            new Dictionary<Attack.Type, string>{
                {Attack.Type.AREA_OF_EFFECT, "HUD_Pet_Mana_Attack_AOE_Fire"},
                {Attack.Type.BEAM, "HUD_Pet_Mana_Attack_Beam_Fire"},
                {Attack.Type.PIERCE, "HUD_Pet_Mana_Attack_Pierce_Fire"},
                {Attack.Type.PROJECTILE, "HUD_Pet_Mana_Attack_Projectile_Fire"},
                {Attack.Type.DASH, "HUD_Pet_Mana_Attack_Dash_Fire"},
                {Attack.Type.HEALTH_DRAIN, "HUD_Pet_Mana_Attack_Health_Drain_Fire"},
            }
        },
        {
            Character.ElementalType.NATURE,
            new Dictionary<Attack.Type, string>{
                {Attack.Type.AREA_OF_EFFECT, "HUD_Pet_Mana_Attack_AOE_Nature"},
                {Attack.Type.BEAM, "HUD_Pet_Mana_Attack_Beam_Nature"},
                {Attack.Type.PIERCE, "HUD_Pet_Mana_Attack_Pierce_Nature"},
                {Attack.Type.PROJECTILE, "HUD_Pet_Mana_Attack_Projectile_Nature"},
                {Attack.Type.DASH, "HUD_Pet_Mana_Attack_Dash_Nature"},
                {Attack.Type.HEALTH_DRAIN, "HUD_Pet_Mana_Attack_Health_Drain_Nature"},
            }
        },
        {
            Character.ElementalType.LIGHT,
            new Dictionary<Attack.Type, string>{
                {Attack.Type.AREA_OF_EFFECT, "HUD_Pet_Mana_Attack_AOE_Light"},
                {Attack.Type.BEAM, "HUD_Pet_Mana_Attack_Beam_Light"},
                {Attack.Type.PIERCE, "HUD_Pet_Mana_Attack_Pierce_Light"},
                {Attack.Type.PROJECTILE, "HUD_Pet_Mana_Attack_Projectile_Light"},
                {Attack.Type.DASH, "HUD_Pet_Mana_Attack_Dash_Light"},
                {Attack.Type.HEALTH_DRAIN, "HUD_Pet_Mana_Attack_Health_Drain_Light"},
            }
        },
        {
            Character.ElementalType.DARK,
            new Dictionary<Attack.Type, string>{
                {Attack.Type.AREA_OF_EFFECT, "HUD_Pet_Mana_Attack_AOE_Dark"},
                {Attack.Type.BEAM, "HUD_Pet_Mana_Attack_Beam_Dark"},
                {Attack.Type.PIERCE, "HUD_Pet_Mana_Attack_Pierce_Dark"},
                {Attack.Type.PROJECTILE, "HUD_Pet_Mana_Attack_Projectile_Dark"},
                {Attack.Type.DASH, "HUD_Pet_Mana_Attack_Dash_Dark"},
                {Attack.Type.HEALTH_DRAIN, "HUD_Pet_Mana_Attack_Health_Drain_Dark"},
            }
        }
    };

    public void Awake()
    {
    }

    public void Init(Lineup.Character character)
    {
        m_character = character;
		// Names the GameObject after the character id so entries can be told apart in the
		// hierarchy.
		name = character.id;

        // IDs
        Utils.BindComponent<UILabel>(ref m_idLabel, "ID", transform);
        // Boss ids ending in "-p1" lose those three characters, so "golem-p1" is labelled "golem";
        // showName's false branch repeats this rule.
        if(character.isBoss && character.id.EndsWith("-p1")) {
            m_idLabel.text = character.id.Substring(0, character.id.Length - 3);
        }
        else {
            m_idLabel.text = character.id;
        }

        // Sides
        Utils.BindComponent<UILabel>(ref m_sideLabel, "Side", transform);
        // Boss is tested first, so a boss that is also a pet still reads "boss"; anything neither
        // boss nor pet falls to "enemy" whatever its isEnemy flag.
        if(character.isBoss)
            m_sideLabel.text = "boss";
        else if(character.isPet && character.isEnemy)
            m_sideLabel.text = "pet, enemy";
        else if(character.isPet)
            m_sideLabel.text = "pet";
        else
            m_sideLabel.text = "enemy";

        // Rarity stars
        m_rarityStars = new UISprite[7]; // Max number of stars
        // Binds the children RarityStar0 through RarityStar6.
        for ( int i = 0; i < m_rarityStars.Length; ++i ) {
            Utils.BindComponent<UISprite>( ref m_rarityStars[i], string.Format( "RarityStar{0}", i ), transform );
        }
        for ( int i = 0; i < m_rarityStars.Length; ++i ) {
            // Only show ourselves and lower
            if (character.isPet) {
                // Stars are compared with the rarity enums as ints: with rarity 2 and rarityCap 4,
                // stars 0 to 2 are on, 3 and 4 are shown off, and 5 and 6 are hidden.
                m_rarityStars[i].spriteName = i <= (int)character.rarity ? "UI_Rarity_Big_On" : "UI_Rarity_Big_Off";
                m_rarityStars[i].gameObject.SetActive( i <= (int)character.rarityCap);
            } else {
                m_rarityStars[i].gameObject.SetActive(false);
            }
        }
        // Hidden stars would leave gaps, so the grid holding star 0 is told to lay out its
        // children again.
        m_rarityStars[0].GetComponentInParent<UIGrid>().repositionNow = true;

        // Icons
        Utils.BindComponent<UISprite>(ref m_attackIconBackground, "AttackIconBackground", transform);
        // Set for every character; the background is hidden later only in the branch for
        // characters that are neither pet nor enemy.
        m_attackIconBackground.spriteName = ELEMENTAL_BACKGROUND_SPRITES[character.elementalType];

        Utils.BindComponent<UISprite>(ref m_attackIcon, "AttackIcon", transform);
        if (character.isPet) {
            PetProperties properties = PetManager.Instance.GetProperties(character.id);
            // A non-empty hudImage on the special attack takes precedence over the element and
            // type table.
            if ( String.IsNullOrEmpty(properties.specialAttack.hudImage) ) {
                m_attackIcon.spriteName = ELEMENTAL_ATTACK_ICONS[character.elementalType][properties.specialAttack.type];
            }
            else {
                m_attackIcon.spriteName = properties.specialAttack.hudImage;
            }
            m_attackIcon.MakePixelPerfect();
        }
        else if(character.isEnemy) {
            EnemyProperties properties = EnemyManager.Instance.GetProperties(character.id);
            Attack.Type primaryAttackType = properties.primaryAttack.type;
            // HIT_AND_RUN has no icon in the table, so it is shown with the pierce icon instead of
            // throwing.
            if (primaryAttackType == Attack.Type.HIT_AND_RUN)
                primaryAttackType = Attack.Type.PIERCE;
            m_attackIcon.spriteName = ELEMENTAL_ATTACK_ICONS[character.elementalType][primaryAttackType];
            m_attackIcon.MakePixelPerfect();
        }
        else {
            // Characters that are neither pet nor enemy show no attack icon at all.
            m_attackIconBackground.gameObject.SetActive(false);
            m_attackIcon.gameObject.SetActive(false);
        }

        // Model
        try
        {
            // Any failure from here to the movie clip setup is logged and Init carries on, so
            // m_visual may exist while m_movieClip or the objects manager remains null.
            m_visual = Instantiate(Utils.GetResource(character.model, true) as GameObject) as GameObject;
            m_visual.transform.parent = transform;
            m_visual.transform.localScale = Vector3.one;
            m_visual.transform.localPosition = MODEL_OFFSET;
            Utils.SetLayer(m_visual.transform, "NGUI");

            if(character.isBoss) {
                EnemyProperties properties = EnemyManager.Instance.GetProperties(character.id);
                // Replaces the unit scale set above with the boss's configured scale.
                m_visual.transform.localScale = Vector3.one * properties.resources.scale;
            }

            m_movieClip = m_visual.GetComponentInChildren<GAFBakedMovieClip>();
            m_movieClip.settings.spriteLayerName = "Default";
            m_movieClip.settings.pixelsPerUnit = 2f;
            // Offsets the layer value by lineup index so each entry gets its own value.
            m_movieClip.settings.spriteLayerValue = character.index + 10;
            m_movieClip.settings.cacheStates = false;
            m_movieClip.setSequence("idle", true);
            // The settings changed above take effect only after this reload.
            m_movieClip.reload();
            m_gafBakedObjectsManager = m_movieClip.GetComponent<GAFBakedObjectsManager>();
        }
        catch (Exception ex)
        {
            Debug.LogError(string.Format("Failed to load '{0}' ({1})", character.id, ex.ToString()));
        }

        // Portrait
        Utils.BindComponent<UITexture>(ref m_portrait, "Portrait", transform);
        // Cleared first so that a null texture reliably means no portrait; showPortrait depends on
        // that.
        m_portrait.mainTexture = null;

        if (character.isPet) {
            PetProperties properties = PetManager.Instance.GetProperties(character.id);
            m_portrait.mainTexture = Utils.GetResource(properties.resources.portrait, true) as Texture2D;
        }
        else {
            // Only this branch checks properties for null; with none found the portrait stays
            // null.
            EnemyProperties properties = EnemyManager.Instance.GetProperties(character.id);
            if(properties != null && !string.IsNullOrEmpty(properties.resources.portrait)) {
                m_portrait.mainTexture = Utils.GetResource(properties.resources.portrait, true) as Texture2D;
            }
            else if(properties != null && !string.IsNullOrEmpty(properties.petID)) {
                // Fall back to pet portrait if required
                PetProperties petProperties = PetManager.Instance.GetProperties(properties.petID);
                // Only the pet-portrait fallback is guarded, so a missing pet entry or resource
                // logs a warning and leaves the portrait null.
                try
                {
                    m_portrait.mainTexture = Utils.GetResource(petProperties.resources.portrait, true) as Texture2D;
                }
                catch (System.Exception)
                {
                    Debug.LogWarningFormat("Failed to load portrait for enemy '{0}'", properties.petID);
                }
            }
        }

        m_portrait.transform.localScale = Vector3.one * 0.375f;
        // The portrait stays hidden until showPortrait is set.
        m_portrait.gameObject.SetActive(false);

        // Pivot Indicator
        Utils.BindGameObject(ref m_pivotIndicator, "PivotIndicator", transform);
        m_pivotIndicator.transform.localPosition = MODEL_OFFSET;
        // Hidden until showPivot is set.
        m_pivotIndicator.gameObject.SetActive(false);
    }

    public void OnEnable()
    {
    }

    public void OnDisable()
    {

    }

    public void Update()
    {
    }

    public bool showPivot
    {
        // Reads the indicator's own active flag, not whether it is visible in the hierarchy.
        get { return m_pivotIndicator.activeSelf; }
        set { m_pivotIndicator.SetActive(value); }
    }

    public bool showPortrait
    {
        get { return m_portrait.gameObject.activeSelf; }
        set
        {
            // With no portrait texture the setter does nothing, so the model is never hidden
            // without a portrait to replace it.
            if (m_portrait.mainTexture != null)
            {
                // m_visual is null when instantiation failed; the portrait is still toggled in
                // that case.
                if (m_visual != null)
                    m_visual.SetActive(!value);
                m_portrait.gameObject.SetActive(value);
            }
        }
    }

    public bool showName
    {
        set {
            if (value) {
                // True shows the display name; false restores exactly the id text Init wrote.
                m_idLabel.text = character.displayName;
            }
            else {
                if(character.isBoss && character.id.EndsWith("-p1")) {
                    m_idLabel.text = character.id.Substring(0, character.id.Length - 3);
                }
                else {
                    m_idLabel.text = character.id;
                }
            }
        }
    }

    public bool showOverlay
    {
        set
        {
            if (value)
            {
                // Red multiplier with a transparent offset on an individual material; false
                // restores white and a zero offset on the shared material.
                SetColor(new Color(1,0,0,1), new Color(1,0,0,0), true);
            }
            else
            {
                SetColor(new Color(1,1,1,1), new Color(0,0,0,0), false);
            }
        }
    }

    public Lineup.Character character {
        get { return m_character; }
    }

    public void OnClick()
    {
        // Ctrl acts only on pets and Shift only on enemies; with both held, a character flagged as
        // both gets both files opened.
        if(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            if(m_character.isPet)
            {
                // The pet's filePath is resolved under the project's Resources folder.
                string fileLocation = string.Format( "{0}/Resources/{1}", Application.dataPath, PetManager.Instance.GetProperties(m_character.id).filePath );
                // Forward slashes become backslashes, the separator of Windows paths.
                fileLocation = fileLocation.Replace("/", "\\");
                System.Diagnostics.Process.Start( fileLocation );
            }
        }

        if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            if(m_character.isEnemy)
            {
                string fileLocation = string.Format( "{0}/Resources/{1}", Application.dataPath, EnemyManager.Instance.GetProperties(m_character.id).path );
                fileLocation = fileLocation.Replace("/", "\\");
                System.Diagnostics.Process.Start( fileLocation );
            }
        }
    }

    public void SetColor(Color color, Color offset, bool individualMaterial)
    {
        // Does nothing when the model failed to load, since the clip and its objects manager are
        // then missing.
        if(m_gafBakedObjectsManager != null && m_movieClip != null) {
            m_movieClip.settings.hasIndividualMaterial = individualMaterial;
            m_movieClip.settings.animationColorMultiplier = color;
            m_movieClip.settings.animationColorOffset = offset;
            // Reloads so the new colour settings are applied to the clip.
            m_movieClip.reload();
        }
    }
}

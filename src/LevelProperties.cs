using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

/// <summary>
/// Data container
/// </summary>
[Serializable]
public class LevelProperties : ICloneable {
    /* PUBLIC METHODS */
    //------------------------------------------------------------------//
    // GENERIC METHODS													//
    //------------------------------------------------------------------//
    /// <summary>
    /// Initializes a new instance of the <see cref="LevelProperties"/> class.
    /// </summary>
    public LevelProperties() {

    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LevelProperties"/> class.
    /// </summary>
    /// <param name="path">Path.</param>
    public LevelProperties(string path) {
        // If loading fails, the instance keeps its default values.
        LoadXML(path);
    }

    /// <summary>
    /// Loads the XML.
    /// </summary>
    /// <param name="path">Path.</param>
    public void LoadXML(string path) {
        m_path = path;

        // load the XML file
        XmlDocument xmlRoot;
        // On a read failure, only the path is set and m_waves stays null, so totalWaves reports 0.
        try {
            xmlRoot = Utils.GetXMLDocument(m_path);
        } catch (System.Exception e) {
            Debug.LogWarning(string.Format("Failed to load level definitions from '{0}' ({1})", m_path, e.Message));
            return;
        }

        // load level properties
        XmlNode xmlLevel = xmlRoot.SelectSingleNode("Level");

        // Missing attributes fall back to these defaults: staminaCost 1, both modifiers 1.0, and
        // ratings 0.
        m_id = XMLHelper.GetAttributeString(xmlLevel, "id", string.Empty);
        m_displayName = XMLHelper.GetAttributeString(xmlLevel, "displayName", string.Empty);
        m_freeRevive = XMLHelper.GetAttributeBool(xmlLevel, "freeRevive", false);
        m_staminaCost = XMLHelper.GetAttributeInt(xmlLevel, "staminaCost", 1);
        m_arena = XMLHelper.GetAttributeString(xmlLevel, "arena", string.Empty);
        m_enemyDamageModifier = XMLHelper.GetAttributeFloat(xmlLevel, "enemyDamageModifier", 1.0f);
        m_enemyHitPointsModifier = XMLHelper.GetAttributeFloat(xmlLevel, "enemyHitPointsModifier", 1.0f);
        m_powerRatingThreshold = XMLHelper.GetAttributeFloat(xmlLevel, "powerRatingThreshold", 0.0f);
        m_requiredPowerRating = XMLHelper.GetAttributeFloat(xmlLevel, "requiredPowerRating", 0.0f);
        m_recommendedPowerRating = XMLHelper.GetAttributeFloat(xmlLevel, "recommendedPowerRating", 0.0f);
        m_reward = XMLHelper.GetAttributeString(xmlLevel, "reward", string.Empty);
        m_firstTimeReward = XMLHelper.GetAttributeString(xmlLevel, "firstTimeReward", string.Empty);
        m_difficulty = Level.ParseDifficulty(XMLHelper.GetAttributeString(xmlLevel, "difficulty", string.Empty));
        m_randomMode = Level.ParseRandomMode(XMLHelper.GetAttributeString(xmlLevel, "randomMode", string.Empty));
        m_randomWaves = XMLHelper.GetAttributeInt(xmlLevel, "randomWaves", 0);
        // Loaded levels are never marked as debug.
        m_debug = false;

        // load wave properties
        List<WaveProperties> waves = new List<WaveProperties>();
        int index = 0;
        foreach (XmlNode xmlWave in xmlLevel.SelectNodes("Wave")) {
            WaveProperties waveProperties = new WaveProperties(xmlWave);            
            // originalIndex records the file order so that ResetWaveOrder can undo a shuffle.
            waveProperties.originalIndex = index++;
            waves.Add(waveProperties);

            // The level is a boss level if any wave is a boss wave; the flag is only ever ORed in,
            // never cleared here.
            m_boss |= waveProperties.boss;
        }
        m_waves = waves.ToArray();

        // randomWaves is capped at the wave count, so 8 with 5 waves becomes 5; a value of 0 or
        // below means all waves are used.
        m_randomWaves = Mathf.Min(m_randomWaves, m_waves.Length);
    }

    /// <summary>
    /// Saves to XML.
    /// </summary>
    /// <param name="path">Path.</param>
    public void SaveXML(string path) {
        // Waves are written in their current order, which may be shuffled. The index, the debug
        // flag and the path are not written.
        XmlWriter writer = XmlWriter.Create(path);
        writer.WriteStartDocument();
        writer.WriteWhitespace("\n");
        writer.WriteStartElement("Level");
        writer.WriteAttributeString("id", m_id);
        writer.WriteAttributeString("displayName", m_displayName);
        writer.WriteAttributeString("freeRevive", m_freeRevive ? "true" : "false");
        writer.WriteAttributeString("staminaCost", m_staminaCost.ToString());
        writer.WriteAttributeString("arena", m_arena);
        writer.WriteAttributeString("enemyDamageModifier", string.Format(CultureInfo.InvariantCulture, "{0:0.000}", m_enemyDamageModifier));
        writer.WriteAttributeString("enemyHitPointsModifier", string.Format(CultureInfo.InvariantCulture, "{0:0.000}", m_enemyHitPointsModifier));
        writer.WriteAttributeString("powerRatingThreshold", string.Format(CultureInfo.InvariantCulture, "{0:0.0}", m_powerRatingThreshold));
        writer.WriteAttributeString("requiredPowerRating", string.Format(CultureInfo.InvariantCulture, "{0:0.0}", m_requiredPowerRating));
        writer.WriteAttributeString("recommendedPowerRating", string.Format(CultureInfo.InvariantCulture, "{0:0.0}", m_recommendedPowerRating));
        writer.WriteAttributeString("reward", m_reward);
        writer.WriteAttributeString("firstTimeReward", m_firstTimeReward);
        writer.WriteAttributeString("difficulty", m_difficulty.ToString().ToLower());
        writer.WriteAttributeString("randomMode", m_randomMode.ToString().ToLower());
        writer.WriteAttributeString("randomWaves", m_randomWaves.ToString());

        int index = 0;
        foreach (WaveProperties wave in m_waves) {
            writer.WriteWhitespace("\n\n\t");
            // Wave comments are numbered from 1 in the order written.
            writer.WriteComment(string.Format("Wave #{0}", ++index));
            wave.ToXML(writer);
        }
        writer.WriteWhitespace("\n\n");
        writer.WriteEndElement();
        writer.WriteEndDocument();
        writer.Close();
    }

    /* PUBLIC GETTERS */
    //------------------------------------------------------------------//
    // GETTERS															//
    //------------------------------------------------------------------//
    /// <summary>
    /// Gets or sets the path where the file was loaded from.
    /// </summary>
    /// <value>The path.</value>
    public string path {
        get { return m_path; }
        set { m_path = value; }
    }

    /// <summary>
    /// Gets or sets the identifier.
    /// </summary>
    /// <value>The identifier.</value>
    public string id {
        get { return m_id; }
        set { m_id = value; }
    }

    /// <summary>
    /// Gets or sets the display name.
    /// </summary>
    /// <value>The display name.</value>
    public string displayName {
        get { return m_displayName; }
        set { m_displayName = value; }
    }

    /// <summary>
    /// Gets or sets the free revive.
    /// </summary>
    /// <value><c>true</c> if this instance allow free revive; otherwise, <c>false</c>.</value>
    public bool freeRevive {
        get { return m_freeRevive; }
        set { m_freeRevive = value; }
    }

    /// <summary>
    /// Gets or sets the cost of stamina.
    /// </summary>
    /// <value>The cost in stamina.</value>
    public int staminaCost {
        get { return m_staminaCost; }
        set { m_staminaCost = value; }
    }

    /// <summary>
    /// Gets or sets the arena.
    /// </summary>
    /// <value>The arena.</value>
    public string arena {
        get { return m_arena; }
        set { m_arena = value; }
    }

    /// <summary>
    /// Gets or sets the waves.
    /// </summary>
    /// <value>The waves.</value>
    public WaveProperties[] waves {
        get { return m_waves; }
        set { m_waves = value; }
    }

    /// <summary>
    /// Gets or sets the enemy damage modifier.
    /// </summary>
    /// <value>The enemy enemy damage modifier.</value>
    public float enemyDamageModifier {
        get { return m_enemyDamageModifier; }
        set { m_enemyDamageModifier = value; }
    }

    /// <summary>
    /// Gets or sets the enemy hit points modifier.
    /// </summary>
    /// <value>The enemy hit points modifier.</value>
    public float enemyHitPointsModifier {
        get { return m_enemyHitPointsModifier; }
        set { m_enemyHitPointsModifier = value; }
    }

    /// <summary>
    /// Gets or sets the power rating threshold.
    /// </summary>
    /// <value>The power rating threshold.</value>
    public float powerRatingThreshold {
        get { return m_powerRatingThreshold; }
        set { m_powerRatingThreshold = value; }
    }

    /// <summary>
    /// Gets or sets the required power rating.
    /// </summary>
    /// <value>The required power rating.</value>
    public float requiredPowerRating {
        get { return m_requiredPowerRating; }
        set { m_requiredPowerRating = value; }
    }

    /// <summary>
    /// Gets or sets the recommended power rating.
    /// </summary>
    /// <value>The recommended power rating.</value>
    public float recommendedPowerRating {
        get { return m_recommendedPowerRating; }
        set { m_recommendedPowerRating = value; }
    }

    /// <summary>
    /// Gets or sets the reward.
    /// </summary>
    /// <value>The reward ID.</value>
    public string reward {
        get { return m_reward; }
        set { m_reward = value; }
    }

    /// <summary>
    /// Gets or sets the first time reward.
    /// </summary>
    /// <value>The first time reward ID.</value>
    public string firstTimeReward {
        get { return m_firstTimeReward; }
        set { m_firstTimeReward = value; }
    }

    /// <summary>
    /// Gets or sets the level difficulty.
    /// </summary>
    /// <value>The difficulty.</value>
    public Level.Difficulty difficulty {
        get { return m_difficulty; }
        set { m_difficulty = value; }
    }

    /// <summary>
    /// Gets or sets the random mode.
    /// </summary>
    /// <value>The random mode type</value>
    public Level.RandomMode randomMode {
        get { return m_randomMode; }
        set { m_randomMode = value; }
    }

    /// <summary>
    /// Gets or sets the random amount of waves.
    /// </summary>
    /// <value>The random waves.</value>
    public int randomWaves {
        get { return m_randomWaves; }
        set { m_randomWaves = value; }
    }

    /// <summary>
    /// Gets or sets the boss level flag
    /// </summary>
    /// <value>Whether it's a boss level or not</value>
    public bool boss {
        get { return m_boss; }
        set { m_boss = value; }
    }

    /// <summary>
    /// Gets or sets the level index.
    /// </summary>
    /// <value>The level index.</value>
    public int index {
        get { return m_index; }
        set { m_index = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="LevelProperties"/> is debug.
    /// </summary>
    /// <value><c>true</c> if debug; otherwise, <c>false</c>.</value>
    public bool debug {
        get { return m_debug; }
        set { m_debug = value; }
    }

    /// <summary>
    /// Gets the total waves.
    /// </summary>
    /// <value>The total waves.</value>
    public int totalWaves {
        get {
			if (m_waves == null) {
				return 0;
			}

			// This follows the same rule as the wave count in GetEnemyElementals: a value of 0 or
			// below means every wave.
			return (m_randomWaves <= 0) ? m_waves.Length : m_randomWaves; 
		}
    }

    /// <summary>
    /// Returns a new instance of myself, with the same values.
    /// </summary>
    /// <returns>A new instance.</returns>
    public object Clone() {
        // The clone leaves index and debug at their defaults. This needs m_waves to be set, and it
        // deep-copies every wave.
        LevelProperties clone = new LevelProperties();
        WaveProperties[] waves = new WaveProperties[m_waves.Length];
        for (int i = 0; i < m_waves.Length; i++) {
            waves[i] = m_waves[i].Clone() as WaveProperties;
        }
        clone.waves = waves;
        clone.path = m_path;
        clone.id = m_id;
        clone.displayName = m_displayName;
        clone.arena = m_arena;
        clone.freeRevive = m_freeRevive;
        clone.staminaCost = m_staminaCost;
        clone.enemyDamageModifier = m_enemyDamageModifier;
        clone.enemyHitPointsModifier = m_enemyHitPointsModifier;
        clone.powerRatingThreshold = m_powerRatingThreshold;
        clone.requiredPowerRating = m_requiredPowerRating;
        clone.recommendedPowerRating = m_recommendedPowerRating;
        clone.reward = m_reward;
        clone.firstTimeReward = m_firstTimeReward;
        clone.difficulty = m_difficulty;
        clone.randomMode = m_randomMode;
        clone.randomWaves = m_randomWaves;
        clone.boss = m_boss;

        return clone;
    }

    /// <summary>
    /// Retrieves the list of enemy elementals in this area.
    /// </summary>
    /// <returns></returns>
    public List<Character.ElementalType> GetEnemyElementals(float threshold = 0.2f, int randomSeed = 0) {
        List<Character.ElementalType> retVal = new List<Character.ElementalType>();

		int waveCount = (m_randomWaves <= 0) ? m_waves.Length : m_randomWaves;

		// This reorders the waves of this instance, not a copy, so callers see the new order
		// afterwards.
		ShuffleWaves(randomSeed);

        // One counter per elemental type, so every elementalType value must be below 5.
        int[] quantity = new int[5];
        for (int e = 0; e < quantity.Length; e++) {
            quantity[e] = 0;
        }

        int totalEnemies = 0;
        for (int w = 0; w < Mathf.Min(m_waves.Length, waveCount); w++) {
            for (int e = 0; e < m_waves[w].enemies.Count; e++) {
                EnemyProperties properties = EnemyManager.Instance.GetProperties(m_waves[w].enemies[e].id);
                quantity[(int)properties.elementalType]++;
                totalEnemies++;
            }
        }

        for (int e = 0; e < quantity.Length; e++) {
            // The threshold is rounded; with 10 enemies and 0.2 an element needs 2 of them. The
            // quantity > 0 check stops unused types passing when the rounded value is 0.
            if (quantity[e] > 0 && quantity[e] >= Mathf.RoundToInt(totalEnemies * threshold)) {
                retVal.Add((Character.ElementalType)e);
            }
        }

        return retVal;
    }

	/// <summary>
	/// Resets the wave order.
	/// </summary>
	public void ResetWaveOrder() {
		// This restores the file order using the index recorded at load time.
		Array.Sort(m_waves, delegate(WaveProperties a, WaveProperties b) {
			return a.originalIndex.CompareTo(b.originalIndex);
		});
	}

    public void ShuffleWaves(int randomSeed) {
        switch (m_randomMode) {
            // no random wawes
            case Level.RandomMode.NONE: {
                } break;

            // always shuffle, even it repeats itself
            case Level.RandomMode.ALWAYS: {
                    // This uses the current global random state and ignores the seed, so the order
                    // differs on every call; nothing is shuffled while randomWaves is 0.
                    if (m_randomWaves > 0) {
                        Utils.ShuffleArray(ref m_waves);
                    }
                }
                break;

            // only random once, then keep original sequence
            case Level.RandomMode.ONCE: {
                    // shuffle waves
                    if (m_randomWaves > 0) {
                        // Resetting first makes the result depend only on the seed, not on earlier
                        // shuffles.
                        ResetWaveOrder();

						// The global seed is saved and restored so that other users of
						// UnityEngine.Random keep their own sequence.
						int savedSeed = UnityEngine.Random.seed;
						UnityEngine.Random.seed = randomSeed;

                        Utils.ShuffleArray(ref m_waves);

						UnityEngine.Random.seed = savedSeed;
                    }
                } break;
        }
    }

    /* PRIVATE MEMBERS */    
    //------------------------------------------------------------------//
    // MEMBERS															//
    //------------------------------------------------------------------//

    // attributes
    [SerializeField] private string m_path;     // the XML file we load the properties from
    [SerializeField] private string m_id;
    [SerializeField] private string m_arena;
    [SerializeField] private bool m_freeRevive;
    [SerializeField] private int m_staminaCost;
    [SerializeField] private float m_enemyDamageModifier;
    [SerializeField] private float m_enemyHitPointsModifier;
    [SerializeField] private float m_powerRatingThreshold;
    [SerializeField] private float m_requiredPowerRating;
    [SerializeField] private float m_recommendedPowerRating;
    [SerializeField] private string m_reward;
    [SerializeField] private string m_firstTimeReward;
    [SerializeField] private string m_displayName;
    [SerializeField] private Level.Difficulty m_difficulty;
    [SerializeField] private Level.RandomMode m_randomMode;
    [SerializeField] private int m_randomWaves;
    [SerializeField] private bool m_boss;
    [SerializeField] private bool m_debug;      // if this is meant for debug purposes
    [SerializeField] private int m_index;
    [SerializeField] private WaveProperties[] m_waves;
}

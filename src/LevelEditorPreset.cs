/*
 * Keeps enemy and pet wave properties together under a text id and a creation time. A preset is
 * built either from editor entities, taking clones of their wave properties, or from a Preset XML
 * node; ToXML writes that same node shape with pets before enemies.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Collections.Generic;

/* A named, time-stamped preset of enemies and pets, for copying between waves. */
public class LevelEditorPreset
{
    private string m_id;                                    /* A text representation of the preset. */
    private DateTime m_timestamp;                           /* When was the preset created? */
    private List<WaveEnemyProperties> m_enemies;            /* A list of enemies in the preset. */
    private List<WavePetProperties> m_pets;                 /* A list of pets in the preset. */

    /* Populate a preset from an XML data. */
    public LevelEditorPreset(XmlNode xml)
    {
        FromXML(xml);
    }

    /* Populate a preset from the level editor state. */
    public LevelEditorPreset(List<LevelEditorEntity> entities)
    {
        m_timestamp = DateTime.Now;
        m_pets = new List<WavePetProperties>();
        m_enemies = new List<WaveEnemyProperties>();

        /* Find all enemies. */
        foreach (LevelEditorEntity entity in entities)
        {
            if (entity.type == LevelEditorEntity.Type.ENEMY)
            {
                // Entities are sorted by their type tag and cast to the matching class; entities
                // of any other type are ignored.
                m_enemies.Add(((LevelEditorEnemy)entity).waveProperties.Clone() as WaveEnemyProperties);
            }
            else if (entity.type == LevelEditorEntity.Type.PET_LOCATOR)
            {
                m_pets.Add(((LevelEditorPetLocator)entity).waveProperties.Clone() as WavePetProperties);
            }
        }

        /* Generate a unique id. */
        Dictionary<string, int> enemyCount = new Dictionary<string, int>();
        // Counts each enemy id. For example, ids A, B, A give A → 2 and B → 1.
        foreach (WaveEnemyProperties props in m_enemies)
        {
            if (!enemyCount.ContainsKey(props.id))
            {
                enemyCount.Add(props.id, 1);
            }
            else
            {
                enemyCount[props.id]++;
            }
        }

        /* Sort by count first. */
        List<KeyValuePair<string, int>> entries = new List<KeyValuePair<string, int>>(enemyCount);
        entries.Sort(delegate(KeyValuePair<string, int> lhs, KeyValuePair<string, int> rhs)
        {
            // Ascending by count, so rarer enemies come first: B x 1 comes before A x 2. The order
            // of ids with equal counts is not fixed.
            return lhs.Value.CompareTo(rhs.Value);
        });

        /* Unravel list. */
        List<string> idParts = new List<string>();
        foreach (KeyValuePair<string, int> entry in entries)
        {
            idParts.Add(string.Format("{0} x {1}", entry.Key, entry.Value));
        }
        if (m_pets.Count > 0)
        {
            // For example, with 3 pets the parts become "B x 1", "A x 2", "pet locators x 3".
            idParts.Add(string.Format("pet locators x {0}", m_pets.Count));
        }

        // Joined with a bare comma, giving "B x 1,A x 2,pet locators x 3". With no entities the id
        // is an empty string.
        m_id = string.Join(",", idParts.ToArray());
    }

    /* Loads from XML. */
    public void FromXML(XmlNode xml)
    {
        m_id = XMLHelper.GetAttributeString(xml, "id", string.Empty);
        // DateTime.Parse throws if the attribute is missing or not in a date format the current
        // culture can read, so loading depends on ToXML's culture-formatted timestamp.
        m_timestamp = DateTime.Parse(XMLHelper.GetAttributeString(xml, "timestamp", string.Empty));

        m_pets = new List<WavePetProperties>();
        // Only direct Pet and Enemy children are read, each through its own XML constructor, and
        // the lists are rebuilt from scratch.
        foreach (XmlNode node in xml.SelectNodes("Pet"))
        {
            m_pets.Add(new WavePetProperties(node));
        }

        m_enemies = new List<WaveEnemyProperties>();
        foreach (XmlNode node in xml.SelectNodes("Enemy"))
        {
            m_enemies.Add(new WaveEnemyProperties(node));
        }
    }

    /* Saves to XML. */
    public void ToXML(XmlWriter writer)
    {
        writer.WriteWhitespace("\n\t");
        writer.WriteStartElement("Preset");
        writer.WriteAttributeString("id", m_id);
        writer.WriteAttributeString("timestamp", m_timestamp.ToString());

        /* Print the pets. */
        for (int i = 0; i < m_pets.Count; i++)
        {
            // Null pet entries are skipped rather than written.
            if (m_pets[i] != null)
            {
                m_pets[i].ToXML(writer);
            }
        }

        /* Print the enemies. */
        foreach (WaveEnemyProperties enemy in m_enemies)
        {
            enemy.ToXML(writer);
        }

        writer.WriteWhitespace("\n\t");
        // Closes the Preset element opened above, after the pet and enemy children.
        writer.WriteEndElement();
    }

    /* Getters and setters. */
    public string id
    {
        get
        {
            return m_id;
        }

        set
        {
            // Setting id, enemies or pets does not rebuild the generated id; the values are stored
            // as given.
            m_id = value;
        }
    }

    public DateTime timestamp
    {
        get
        {
            return m_timestamp;
        }

        set
        {
            m_timestamp = value;
        }
    }

    public List<WaveEnemyProperties> enemies
    {
        get
        {
            // The stored list is returned directly, so callers change the preset's own list.
            return m_enemies;
        }

        set
        {
            m_enemies = value;
        }
    }

    public List<WavePetProperties> pets
    {
        get
        {
            return m_pets;
        }

        set
        {
            m_pets = value;
        }
    }
}

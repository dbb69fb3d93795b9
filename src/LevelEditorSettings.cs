using UnityEngine;
using System;
using System.Xml;
using System.Collections.Generic;

/* A data class for a persistent level editor storage. */
public class LevelEditorSettings
{
    private const string FILENAME = "LevelEditor.xml";

    private List<LevelEditorPreset> m_presets;

    public LevelEditorSettings()
    {
        // Constructing the settings reads the file straight away, or creates it if it does not
        // exist.
        Load();
    }

    public void Reset()
    {
        m_presets = new List<LevelEditorPreset>();
    }

    public void Load()
    {
        /* Open XML. */
        string path = string.Format("{0}/{1}", Application.persistentDataPath, FILENAME);
        XmlDocument xml;
        try
        {
            xml = XMLHelper.Load(path);
        }
        catch (Exception e)
        {
            // On any load failure the presets start empty; an empty file is written only when none
            // exists yet.
            Debug.LogWarning(string.Format("Failed to load level definitions from '{0}' ({1})", path, e.Message));
            Reset();
            if (!System.IO.File.Exists(path))
                Save();
            return;
        }

        /* Walk nodes. */
        XmlNode root = xml.SelectSingleNode("Settings");

        m_presets = new List<LevelEditorPreset>();
        // Throws if the file has no Settings root, because root would be null.
        foreach (XmlNode node in root.SelectNodes("Presets/Preset"))
        {
            m_presets.Add(new LevelEditorPreset(node));
        }
    }

    public void Save()
    {
        /* Get path. */
        string path = string.Format("{0}/{1}", Application.persistentDataPath, FILENAME);

        /* Open the XML writer. */
        XmlWriter writer = XmlWriter.Create(path);
        writer.WriteStartDocument();
        writer.WriteWhitespace("\n");
        writer.WriteStartElement("Settings");

        /* Presets. */
        writer.WriteWhitespace("\n\n\t");
        writer.WriteStartElement("Presets");
        foreach (LevelEditorPreset preset in m_presets)
        {
            writer.WriteWhitespace("\n\n\t\t");
            preset.ToXML(writer);
        }
        writer.WriteWhitespace("\n\n\t");
        writer.WriteEndElement();

        /* Close. */
        writer.WriteWhitespace("\n\n");
        writer.WriteEndElement();
        writer.WriteEndDocument();
        writer.Close();
    }

    /* Getters and setters. */
    public List<LevelEditorPreset> presets
    {
        get
        {
            return m_presets;
        }
        set
        {
            m_presets = value;
        }
    }
}

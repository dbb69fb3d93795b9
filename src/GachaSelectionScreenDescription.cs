using System;

using UnityEngine;

/// <summary>
/// Lays out up to two description lines of text, star icons and exp icons, built from bracketed
/// tokens.
/// </summary>
public class GachaSelectionScreenDescription : MonoBehaviour 
{
	//------------------------------------------------------------------//
	// CONSTANTS														//
	//------------------------------------------------------------------//
	private const int MAX_ELEMENTS_PER_LINE = 10;
	private const int MAX_LINES = 2;
	private const string STAR_ICON_NAME = "UI_Rarity_Big_On";
	private const string EXP_ICON_NAME = "UI_Exp_Icon";
	private const float STAR_ICON_SCALE = 1f;
	private const float EXP_ICON_SCALE = 0.7f;

	/// <summary>
	/// Indexed by line count minus one: one line sits at y 0, two lines start at 77 and step by
	/// -75, so the second sits at 2.
	/// </summary>
	private static readonly float[] LINE_Y0 = new float[] { 0f, 77f };
	private const float LINE_DY = -75f;

	//------------------------------------------------------------------//
	// MEMBERS															//
	//------------------------------------------------------------------//
	private Line[] m_lines;

	//------------------------------------------------------------------//
	// CLASSES															//
	//------------------------------------------------------------------//
	private class Element
	{
		public GameObject	container;
		public UILabel		label;
		public UISprite		icon;
	}

	private class Line
	{
		public GameObject	container;
		public UITable		table;
		public Element[]	elements;
	}

	//------------------------------------------------------------------//
	// METHODS															//
	//------------------------------------------------------------------//
	public void Init()
	{
		// Create a Line for each pre-cooked text line
		m_lines = new Line[MAX_LINES];
		// Expects children "DescriptionLine0".."DescriptionLine1", each with a UITable and cells
		// "Cell00".."Cell09" holding "Label" and "Icon".
		for(int i = 0; i < m_lines.Length; i++)
		{
			// Create the line holder
			m_lines[i] = new Line();
			Utils.BindGameObject(ref m_lines[i].container, "DescriptionLine" + i, transform);
			m_lines[i].table = m_lines[i].container.GetComponent<UITable>();

			// Create all the elements per line
			m_lines[i].elements = new Element[MAX_ELEMENTS_PER_LINE];
			for(int j = 0; j < m_lines[i].elements.Length; j++)
			{
				// Create the holder
				m_lines[i].elements[j] = new Element();
				Utils.BindGameObject(ref m_lines[i].elements[j].container, "Cell" + j.ToString("00"), m_lines[i].container.transform);
				Utils.BindComponent(ref m_lines[i].elements[j].label, "Label", m_lines[i].elements[j].container.transform);
				Utils.BindComponent(ref m_lines[i].elements[j].icon, "Icon", m_lines[i].elements[j].container.transform);
			}
		}

		// Make sure all lines are hidden for a clean start
		for(int i = 0; i < m_lines.Length; i++)
		{
			m_lines[i].container.SetActive(false);
		}
	}

	/// <summary>
	/// Lines beyond the second are dropped; with a single line, the second container is hidden.
	/// </summary>
	public void Refresh(string description)
	{
		// Separate description lines and initialize all lines
		string[] lines = description.Split('\n');
		for(int i = 0; i < m_lines.Length; i++)
		{
			// If not empty and for < # lines, do for it
			if(i < lines.Length && !string.IsNullOrEmpty(lines[i]))
			{
				// Do for this line
				FormatLine(m_lines[i], lines[i]);

				// Reposition the line container
				m_lines[i].container.transform.localPosition = new Vector3(0f, LINE_Y0[Mathf.Clamp(lines.Length - 1, 0, 1)] + i * LINE_DY, 0f);
			}
			else
			{
				// Hide this line
				m_lines[i].container.SetActive(false);
			}
		}
	}

	private void FormatLine(Line line, string text)
	{
		// Show line
		line.container.SetActive(true);

		// Separate fields
		string[] fields = text.Split(new char[]{'[', ']'}, StringSplitOptions.RemoveEmptyEntries);
		for(int i = 0; i < line.elements.Length; i++)
		{
			// Do we even have a field for this element?
			if(i >= fields.Length || string.IsNullOrEmpty(fields[i]))
			{
				// No, hide this element
				line.elements[i].container.SetActive(false);
			}
			else
			{
				// Is the text a star?
				if(fields[i] == "*" || fields[i] == "STAR")
				{
					line.elements[i].container.SetActive(true);
					line.elements[i].label.gameObject.SetActive(false);
					line.elements[i].icon.spriteName = STAR_ICON_NAME;
					line.elements[i].icon.MakePixelPerfect();
					line.elements[i].icon.transform.localScale = Vector3.one * STAR_ICON_SCALE;
					line.elements[i].icon.gameObject.SetActive(true);
				}
				// Is it exp?
				else if(fields[i] == "EXP")
				{
					line.elements[i].container.SetActive(true);
					line.elements[i].label.gameObject.SetActive(false);
					line.elements[i].icon.spriteName = EXP_ICON_NAME;
					line.elements[i].icon.MakePixelPerfect();
					line.elements[i].icon.transform.localScale = Vector3.one * EXP_ICON_SCALE;
					line.elements[i].icon.gameObject.SetActive(true);
				}
				// It's text, show field
				else
				{
					line.elements[i].container.SetActive(true);
					line.elements[i].label.gameObject.SetActive(true);
					line.elements[i].label.text = fields[i];
					line.elements[i].icon.gameObject.SetActive(false);
				}
			}
		}

		// Refresh layout
		line.table.repositionNow = true;
	}
}

// Stand-in for NGUI: UILabel, a widget showing a text (with NGUI's [RRGGBB]..[-] colour codes). Nothing is drawn.
using UnityEngine;

public class UILabel : UIWidget
{
	[SerializeField] protected string m_text = "";
	[SerializeField] protected Color m_effectColor = Color.black;
	[SerializeField] protected FontStyle m_fontStyle = FontStyle.Normal;

	public string text
	{
		get { return m_text; }
		set { m_text = value ?? ""; }
	}

	public Color effectColor
	{
		get { return m_effectColor; }
		set { m_effectColor = value; }
	}

	public FontStyle fontStyle
	{
		get { return m_fontStyle; }
		set { m_fontStyle = value; }
	}
}

/*
 * On Start, rewrites the label text so each { opens an NGUI color tag in m_highlightColor and each
 * } closes it with [-].
 */
using UnityEngine;

[RequireComponent (typeof(UILabel))]
public class MenuTextHighlight : MonoBehaviour
{
    public Color m_highlightColor = Color.yellow;

	// Use this for initialization
	public void Start ()
    {
        UILabel label = GetComponent<UILabel>();
        if (label && label.text != string.Empty)
        {
            string text = label.text;
            text = text.Replace("{", "[" + NGUIText.EncodeColor(m_highlightColor) + "]");
            text = text.Replace("}", "[-]");

            label.text = text;
        }
	}
}

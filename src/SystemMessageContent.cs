/*
 * Parses one language variant of an in-game message from an XML node: its language ID, title,
 * body, optional image and optional button. All parsing happens in the constructor, and the fields
 * are read-only afterwards. The body is then cleaned so that XML indentation disappears, while
 * escaped tab and newline sequences and asterisk bullets become displayable text.
 */
using UnityEngine;
using System.Xml;

//----------------------------------------------------------------------------//
// Members																	  //
//----------------------------------------------------------------------------//
/// <summary>
/// Represents an in-game message.
/// </summary>
public class SystemMessageContent {
    //------------------------------------------------------------------------//
    // PROPERTIES															  //
    //------------------------------------------------------------------------//
    string m_languageID;
    string m_title;
    string m_body;
    string m_imagePath;
    Vector2 m_imageSize;
    string m_buttonText;
    string m_buttonURL;

    //------------------------------------------------------------------------//
    // GETTERS AND SETTERS													  //
    //------------------------------------------------------------------------//
    public string languageID { get { return m_languageID; } }
    public string title { get { return m_title; } }
    public string body { get { return m_body; } }
    public string imagePath { get { return m_imagePath; } }
    public Vector2 imageSize { get { return m_imageSize; } }
    public string buttonText { get { return m_buttonText; } }
    public string buttonURL { get { return m_buttonURL; } }

    //------------------------------------------------------------------------//
    // METHODS																  //
    //------------------------------------------------------------------------//
    /// <summary>
    /// Constructor from a given XML node.
    /// </summary>
    /// <param name="xml">XMLDocument to be parsed.</param>
    public SystemMessageContent(XmlNode xml) {
        // Parse data from XML node
        m_languageID = XMLHelper.GetAttributeString(xml, "id", string.Empty);
        m_title = XMLHelper.GetChildString(xml, "Title", string.Empty);
        m_body = XMLHelper.GetChildString(xml, "Body", string.Empty);

        XmlNode imageNode = xml.SelectSingleNode("Image");
        // Without an Image child, the path stays null and the size stays Vector2.zero. With one, a
        // missing width or height defaults to 690 by 380.
        if (imageNode != null) {
            m_imagePath = XMLHelper.GetAttributeString(imageNode, "path", string.Empty);
            int width = XMLHelper.GetAttributeInt(imageNode, "width", 690);
            int height = XMLHelper.GetAttributeInt(imageNode, "height", 380);
            m_imageSize = new Vector2(width, height);
        }

        XmlNode buttonNode = xml.SelectSingleNode("Button");
        // Without a Button child, both button strings stay null rather than empty.
        if (buttonNode != null) {
            m_buttonText = XMLHelper.GetAttributeString(buttonNode, "text", string.Empty);
            m_buttonURL = XMLHelper.GetAttributeString(buttonNode, "url", string.Empty);
        }

        // Post-process data
        // Body
        m_body = m_body.Replace("\t", string.Empty).Replace("\n", string.Empty);
        m_body = m_body.Replace("\\t", "\t").Replace("\\n", "\n");   // XML tags replaced by single characters
        m_body = m_body.Replace("*", "•");
        // Cuts trailing newlines, such as one produced by a final escaped backslash-n.
        m_body = m_body.TrimEnd('\n');
    }
}

using System;
using System.Collections.Generic;
using System.Xml;

public sealed class BadWordsManager : ManagerBase {
    // CONSTANTS -------------------------------------------------------------------------------------------------
    private const string PATH = "XML/Strings/BadWords.xml";
    
    // VARIABLES -------------------------------------------------------------------------------------------------
    private HashSet<string> m_badWords;
    
    // SINGLETON PATTERN -----------------------------------------------------------------------------------------
    private static BadWordsManager m_instance = null;    
    public static BadWordsManager Instance {
        get { return m_instance; }
    }

    public void Awake() {
        m_instance = this;
    }
    
    // PUBLIC METHODS --------------------------------------------------------------------------------------------
    public override void Init() {
        // Created first so queries work, returning false, even when the file fails to load.
        m_badWords = new HashSet<string>();
        
        XmlDocument doc;
        try {
            doc = Utils.GetXMLDocument(PATH);
        } catch(Exception) {
            return;
        }

        foreach(XmlNode node in doc.SelectNodes("BadWords/BadWord")) {
            // Stored lowercase so matching in ContainsBadWords is case-insensitive against
            // lowercased input.
            m_badWords.Add(XMLHelper.GetAttributeString(node, "text", string.Empty).ToLower());
        }

        m_initialized = true;
    }

    public bool ContainsBadWords(string s, bool removeWhiteSpaces = true) {
        // Remove whitespaces so users cannot evade our filter by adding white spaces
        // Ex: m o r o n will be converted to moron
        // This is best to do only when we are doing validation, as we cannot apply the results of this conversion
        // to the output, as the user may have not desired this modification.  
        if(removeWhiteSpaces) {
            s = Utils.NormalizedString(s);    
        } else {
            s = s.ToLower();
        }
        
        // Substring match, so words embedded inside longer words also count.
        foreach(string word in m_badWords) {
            if(s.Contains(word)) {
                return true;
            }
        }
        
        return false;
    }

    public string GetSanitized(string s) {
        foreach(string word in m_badWords) {
            int index = 0;
            while(index >= 0) {
                // Searching again from the same index is fine because the replacement symbols
                // never match a word.
                index = s.IndexOf(word, index, StringComparison.InvariantCultureIgnoreCase);
                if(index >= 0) {
                    // The masked text keeps its original length, one symbol per letter.
                    s = s.Remove(index, Math.Min(word.Length, s.Length - index)).Insert(index, GetSymbols(word.Length));    
                }
            }
        }
        
        return s;
    }

    public static string GetSymbols(int length) {
        if(length <= 0) {
            return string.Empty;
        }
        
        char[] chars = new char[length];
        string symbols = "%&$#?@!";
        for(int i = 0; i < length; i++) {
            // Range with int bounds excludes the maximum, so every index is valid.
            chars[i] = symbols[UnityEngine.Random.Range(0, symbols.Length)];
        }
        
        return new string(chars);
    }
}

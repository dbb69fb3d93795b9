using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;

/// <summary>
/// Editor helper that writes field declarations and bind calls for NGUI widgets under a root to a
/// text file.
/// </summary>
public class BindingHelper {
    private class Entry {
        public string typeName;
        public string objectName;

        public Entry( string _typeName, string _objName ) {
            typeName = _typeName;
            objectName = _objName;
        }
    }

    public static void Generate( Transform root ) {
        // This method takes a transform (your root probably),
        // goes through the hierarchy and searches for bindable components,
        // creating a list of code that can be pasted in C# code to automatically
        // bind all components.

        // Halt immediately if root is null
        if( root == null ) {
            return;
        }

        // It will go through the whole hierarchy using a Stack,
        // fetching objects level by level.
        Stack<Transform> stack = new Stack<Transform>();
        stack.Push( root );

        // For safety, check the stack, if it's somehow a null
        // or different than 1, it is totally wrong, so halt
        if( stack == null || stack.Count != 1 ) {
            return;
        }

        // Now search the hierarchy for interesting objects
        List<Entry> list = new List<Entry>();
        while( stack.Count > 0 ) {
            Transform trans = stack.Pop();
            // Depth-first traversal; children are pushed in order, so they are popped in reverse.
            bool pushChildren = true;   // This variable will determine if we should continue going deeper

            // Get references to different components
            if( trans.GetComponent<UILabel>() != null && trans.GetComponent<MenuLocalization>() == null ) {
                list.Add( new Entry( "UILabel", trans.name ) );
            } else if( trans.GetComponent<UISprite>() != null ) {
                list.Add( new Entry( "UISprite", trans.name ) );
            } else if( trans.GetComponent<UITexture>() != null && !trans.name.ToLower().Contains("background") ) {
                list.Add( new Entry( "UITexture", trans.name ) );
            } else if( trans.GetComponent<UIGrid>() != null ) {
                list.Add( new Entry( "UIGrid", trans.name ) );
                pushChildren = false;   // Do not go inside UIGrids
            } else if( trans.GetComponent<UITable>() != null ) {
                list.Add( new Entry( "UITable", trans.name ) );
                pushChildren = false;   // Do not go inside UITables
            } else if( trans.GetComponent<UIButton>() != null ) {
                list.Add( new Entry( "UIButton", trans.name ) );
            } else if( trans.name.ToLower().Contains("container") ) {
                list.Add( new Entry( "GameObject", trans.name ) );
            }

            // Keep searching inside current object
            if( pushChildren ) {
                foreach( Transform child in trans ) {
                    stack.Push( child );
                }
            }
        }

        // Create file where all the pieces of code will be placed
        string projDir = Application.dataPath.Substring( 0, Application.dataPath.LastIndexOf( "/" ) );
        string path = string.Format( "{0}/Bindings.txt", projDir );
        TextWriter writer = File.CreateText( path );

        // Header
        writer.WriteLine( string.Format( "// Auto-generated bindings for '{0}'\n\n", root.name ) );

        // Lines to paste in the C# script in the class declaration
        writer.WriteLine( "// In deceleration:" );
        foreach( Entry entry in list ) {
            // Field name is m_ plus the object name with its first letter lowercased, e.g.
            // "PlayButton" gives m_playButton; an empty name would throw.
            writer.WriteLine( string.Format( "private {0} m_{1}{2};", entry.typeName, entry.objectName[ 0 ].ToString().ToLower(), entry.objectName.Substring( 1 ) ) );
        }

        // Lines to paste in the C# script in the Awake() method
        writer.WriteLine( "\n\n\n// In Init():" );
        foreach( Entry entry in list ) {
            if( entry.typeName == "GameObject" ) {
                writer.WriteLine( string.Format( "Utils.BindGameObject( ref m_{0}{1}, \"{2}\", transform );", entry.objectName[ 0 ].ToString().ToLower(), entry.objectName.Substring( 1 ), entry.objectName ) );
            } else {
                writer.WriteLine( string.Format( "Utils.BindComponent( ref m_{0}{1}, \"{2}\", transform );", entry.objectName[ 0 ].ToString().ToLower(), entry.objectName.Substring( 1 ), entry.objectName ) );
            }
        }

        // Close and open
        writer.Close();
        // Opens the file with the system's default handler for .txt.
        Process.Start( path );
    }
}

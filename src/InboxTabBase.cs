/*
 * Declares the abstract base for inbox menu tabs, which requires each tab to report through busy
 * whether it is occupied.
 */
using UnityEngine;

public abstract class InboxTabBase : MenuTab 
{
    //---------------------------------(    )---------------------------------//
    // PUBLIC
    //---------------------------------(    )---------------------------------//
    //---------------------------------(    )---------------------------------//
    public abstract bool busy { get; }

	
} 

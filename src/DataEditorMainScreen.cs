/*
 * Main menu screen of the data editor. Its lifecycle hooks are empty, so only the button handler
 * acts, routing clicks by button name.
 */
using UnityEngine;
using System.Collections.Generic;

public class DataEditorMainScreen : MenuScreen 
{
	public override void Awake()
	{
		base.Awake();
	}
	
	protected override void OnInit()
	{
	}
	
	protected override void OnShow(string[] param)
	{
	}
	
	protected override void OnHide()
	{
	}

	public void Update()
	{
	}
	
	protected override void OnButtonClicked(string name)
	{
		// Button names not listed here match no case and do nothing.
		switch(name)
		{
		case "ButtonBack" : 
		{
			Application.Quit();
		}
		break;
			
		case "ButtonPets" : 
		{
			m_menuManager.SetScreen("DataEditorPetsScreen", false);
		}
		break;
		}
	}
}

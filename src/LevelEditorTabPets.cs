/*
 * Tab with one button that calls PushUndo and then AddPetLocator; Init adds SubmitOnDeselect to
 * each UIInput below it.
 */
using UnityEngine;

public class LevelEditorTabPets : MenuTab
{
	public override void Init()
	{
		// Passing true also covers inputs on currently inactive children.
		foreach (UIInput input in GetComponentsInChildren<UIInput>(true))
		{
			input.gameObject.AddComponent <SubmitOnDeselect>();
		}
	}

	public override void Show(string param = null)
	{
		gameObject.SetActive(true);
	}
	
	public override void Hide()
	{
		gameObject.SetActive(false);
	}

	public override void Refresh()
	{
	}

	#region Events
	public override void OnButtonPressed(string name)
	{
		switch (name)
		{
			case "AddPetLocatorButton":
				// Called before AddPetLocator, so it runs while the level still lacks the new
				// locator.
				LevelEditor.Instance.PushUndo();

				LevelEditor.Instance.AddPetLocator(null, Vector3.zero, true, false, true, true);

				break;
		}
	}
	#endregion Events
}

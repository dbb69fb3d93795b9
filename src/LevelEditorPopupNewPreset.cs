/*
 * Lets the user type a name for a new preset and hands it back through the stored callback. Show
 * fills the input, each edit to the input re-checks whether the save button is enabled, and a
 * button press reports either a cancel or the typed name before hiding the popup.
 */
using UnityEngine;

/// <summary>
/// A level editor popup for creating a new preset.
/// </summary>
public class LevelEditorPopupNewPreset : LevelEditorPopupBase
{
	// Constants ---------------------------------------------
	private const string EMPTY_NAME = "<NEW PRESET>";

	// References --------------------------------------------
	private UIInput m_presetNameInput = null;
	private UIButton m_saveButton     = null;

	// Standard Functions -------------------------------------
	public override void Init()
	{
		Utils.BindComponent<UIInput>(ref m_presetNameInput, "PresetNameInput", transform);
		Utils.BindComponent<UIButton>(ref m_saveButton, "SaveButton", transform);

		// Set up input callbacks.
		m_presetNameInput.onChange.Add(new EventDelegate(OnPresetNameInputChanged));
	}

	public override void Show(ClosedCallback callback, string param = null)
	{
		// A null or empty param leaves the placeholder in the input, and the change handler treats
		// the placeholder as no name at all.
		m_presetNameInput.value = (string.IsNullOrEmpty(param))? EMPTY_NAME : param;
		m_callback = callback;
		RegisterButtons();
		gameObject.SetActive(true);
	}

	public override void Hide()
	{
		gameObject.SetActive(false);
	}

	protected override void OnButtonPressed(string name)
	{
		// Without a callback there is nobody to report to, so any press just closes the popup.
		if(m_callback == null)
		{
			Hide();
			return;
		}

		switch(name)
		{
			// Close
			case "CloseButton":
			case "CancelButton":
				m_callback(true, null);
				Hide();
				break;

			// Save new preset.
			case "SaveButton":
				// False means the popup wasn't cancelled, and the array's single element is the
				// typed preset name.
				m_callback(false, new string[] { m_presetNameInput.value });
				Hide();
				break;
		}
	}

	// Helper Functions -----------------------------------------
	private void OnPresetNameInputChanged()
	{
		// Saving stays disabled while the name is empty or still equals the placeholder.
		if(string.IsNullOrEmpty(m_presetNameInput.value) || m_presetNameInput.value == EMPTY_NAME)
		{
			m_saveButton.enabled = false;
		}
		else
		{
			m_saveButton.enabled = true;
		}
	}
}

/*
 * Describes the editor's current validation error and asks whether to remove it. Show puts the
 * error count in the title, then builds the description from the error returned by GetError, its
 * type and its wave. Close and cancel report a cancel through the callback. Any other button
 * reports false, which stands for removal, and both paths hide the popup.
 */
using UnityEngine;

/// <summary>
/// A level editor popup for notifying about a validation error.
/// </summary>
public class LevelEditorPopupValidationError : LevelEditorPopupBase
{
	// Constants ---------------------------------------------
	private const string FORMAT = "Validation error in [b]wave {0}[/b]:\n{1}\n\n" + "Would you like to remove it?";

	// References --------------------------------------------
	private UILabel m_title 		= null;
	private UILabel m_description 	= null;

	// Standard Functions -------------------------------------
	public override void Init()
	{
		Utils.BindComponent<UILabel>(ref m_title, "TitleLabel", transform);
		Utils.BindComponent<UILabel>(ref m_description, "DescriptionLabel", transform);
	}

	public override void Show(ClosedCallback callback, string param = null)
	{
		m_title.text = string.Format("ERRORS ({0})", LevelEditor.Instance.errors.Count);

		LevelEditorError error 	= LevelEditor.Instance.GetError();
		string message 			= string.Empty;
		// An error type not handled here leaves the message empty, so the description shows just
		// the wave and the question.
		switch(error.type)
		{
			case LevelEditorError.Type.ENTITY_OVERLAP:
				// Any entity type other than ENEMY is labelled "Pet Locator".
				message = string.Format("{0} [b]{1}[/b] overlaps another entity.",
					(error.entityType == LevelEditorEntity.Type.ENEMY)? "Enemy" : "Pet Locator",
					error.entityID);
				break;

			case LevelEditorError.Type.ENTITY_OUT_OF_BOUNDS:
				message = string.Format("{0} [b]{1}[/b] is outside the arena's bounds.",
					(error.entityType == LevelEditorEntity.Type.ENEMY)? "Enemy" : "Pet Locator",
					error.entityID);
				break;

			case LevelEditorError.Type.EMPTY_WAVE:
				message = "Wave is empty.";
				break;
		}
		// The wave index is zero-based and is shown one-based, so index 2 reads "wave 3".
		m_description.text = string.Format(FORMAT, error.waveIndex + 1, message);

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

				// Remove.
			default:
				m_callback(false, null);
				Hide();
				break;
		}
	}
}

/*
 * Shared base for level-editor popups: subclasses supply Init, Show, Hide and OnButtonPressed, and
 * RegisterButtons sends clicks from every child UIButton, inactive ones included, to
 * OnButtonPressed by the clicked button's name.
 */
using UnityEngine;

public abstract class LevelEditorPopupBase : MonoBehaviour
{
	public delegate void ClosedCallback(bool canceled, params string[] param);

	protected ClosedCallback m_callback;

	protected EventDelegate m_eventDelegate;

	public abstract void Init();

	public abstract void Show(ClosedCallback callback, string param = null);

	public abstract void Hide();

	protected abstract void OnButtonPressed(string name);

	protected void RegisterButtons()
	{
		// The null check makes later calls do nothing, so the wiring happens once.
		if (m_eventDelegate == null)
		{
			m_eventDelegate = new EventDelegate(OnClick);

			UIButton[] buttons = GetComponentsInChildren<UIButton>(true);
			foreach (UIButton button in buttons)
			{
				button.onClick.Clear();
				button.onClick.Add(m_eventDelegate);
			}
		}
	}

	protected void OnClick()
	{
		OnButtonPressed(UIButton.current.name);
	}
}

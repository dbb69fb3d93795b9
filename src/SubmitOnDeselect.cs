/*
 * Submits the required UIInput's current text whenever this object loses selection, looking the
 * input up lazily.
 */
using UnityEngine;

[RequireComponent(typeof(UIInput))]
public class SubmitOnDeselect : MonoBehaviour {
	private UIInput m_input;

	protected virtual void OnSelect(bool isSelected) {
		if(m_input == null) {
			m_input = GetComponent<UIInput>();
		}

		if(!isSelected && m_input != null){
			m_input.Submit();
		}
	}

}

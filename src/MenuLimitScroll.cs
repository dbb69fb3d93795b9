/*
 * Keeps a scroll view's vertical clip offset within optional top and bottom bounds. Each
 * LateUpdate looks up the components on first use, then, for each enabled bound that is crossed,
 * stops the scroll momentum and pins both the clip offset and the panel's local position at that
 * bound.
 */
using UnityEngine;

/// <summary>
/// Script to limit the scroll of a scroll view.
/// Add to an element with a scroll view component.
/// </summary>
[RequireComponent (typeof(UIPanel), typeof(UIScrollView))]
public class MenuLimitScroll : MonoBehaviour
{
	//------------------------------------------------------------------------//
	// DATA																	  //
	//------------------------------------------------------------------------//
	public bool m_limitTop = false;
	public float m_topY = 0.0f;

	public bool m_limitBottom = false;
	public float m_bottomY = 0.0f;

	UIScrollView m_scrollView;
	UIPanel m_panel;

	//------------------------------------------------------------------------//
	// METHODS																  //
	//------------------------------------------------------------------------//
	public void LateUpdate()
	{
		if(m_scrollView == null)
			m_scrollView = GetComponent< UIScrollView >();

		if(m_panel == null)
			m_panel = GetComponent< UIPanel >();


		if(m_limitTop)
		{// Scrolling up
			if(m_panel.clipOffset.y > m_topY)
			{
				m_scrollView.currentMomentum = Vector3.zero;

				// The x offset is reset to 0, so only vertical scrolling is supported.
				m_panel.clipOffset = new Vector2(0, Mathf.Min(m_panel.clipOffset.y, m_topY));
				// The panel moves opposite to its clip offset. Example: m_topY 0 and an offset of
				// 25 end with offset 0 and position 0.
				m_panel.transform.localPosition = new Vector3(0f, -Mathf.Min(m_panel.clipOffset.y, m_topY), 0f);
			}
		}


		if(m_limitBottom) 
		{// Scrolling down
			if(m_panel.clipOffset.y < m_bottomY)
			{
				m_scrollView.currentMomentum = Vector3.zero;

				m_panel.clipOffset = new Vector2(0, Mathf.Max(m_panel.clipOffset.y, m_bottomY));
				// Mirrors the top case: an offset below m_bottomY is raised to it and the position
				// is set to its negative.
				m_panel.transform.localPosition = new Vector3(0f, -Mathf.Max(m_panel.clipOffset.y, m_bottomY), 0f);
			}
		}
	}
}

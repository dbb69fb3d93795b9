/*
 * Places two NGUI widgets side by side on one row with a gap between them, aligning the pair as a
 * group to a chosen pivot at local x 0. Start hooks Align to both widgets' onChange events, unless
 * m_refreshOnUpdate is set, in which case Update realigns every frame. AlignWidgetsHorizontal
 * moves both pivots to the left column of the pivot's row, adds up the scaled widths, and shifts
 * the starting x according to the pivot's column.
 */
using UnityEngine;

public class MenuAlignWidgets : MonoBehaviour
{
	public UIWidget.Pivot m_pivot = UIWidget.Pivot.Center;
	public float m_spacing = 10f;
	public UIWidget m_left;
	public UIWidget m_right;
	public bool m_refreshOnUpdate = false;

	/// <summary>
	/// onChange hooks are skipped when m_refreshOnUpdate is set, since Update already realigns each
	/// frame.
	/// </summary>
	void Start()
	{
		// Add events
		if(m_left != null && !m_refreshOnUpdate)
			m_left.onChange += Align;

		if(m_right != null && !m_refreshOnUpdate)
			m_right.onChange += Align;

		Align();
	}

    public void Update()
    {
        if( m_refreshOnUpdate )
            Align();
	}

	[ContextMenu("Execute")]
	void Align()
	{
		AlignWidgetsHorizontal(m_left, m_right, 0f, m_pivot, m_spacing);
	}

	[ContextMenu("Swap Left and Right")]
	void Swap()
	{
		// Swapping the references reverses the order of the two widgets on the row, and the pair
		// is realigned straight away.
		UIWidget temp = m_right;
		m_right = m_left;
		m_left = temp;

		AlignWidgetsHorizontal(m_left, m_right, 0f, m_pivot, m_spacing);
	}

	//----------------------------------------------------------------
	// SCRIPT UTILS                                                   
	//----------------------------------------------------------------
	static void AlignWidgetsHorizontal(UIWidget left, UIWidget right, float x = 0f, UIWidget.Pivot pivot = UIWidget.Pivot.Center, float spacing = 10f)
	{
		// work only if both are valid and disinct
		if(left == null || right == null || left == right)
			return;

		// get both widgets' actual size (taking scale into account)
		float leftWidth = left.width * left.transform.localScale.x;
		float rightWidth = right.width * right.transform.localScale.x;

		// force both pivots to be left aligned
		switch(pivot)
		{
			// upper row anchors
		case UIWidget.Pivot.TopLeft:
		case UIWidget.Pivot.Top:
		case UIWidget.Pivot.TopRight:
			// Left-column pivots make localPosition.x the widget's left edge, so each position is
			// the previous x plus the widths and spacing.
			left.pivot = UIWidget.Pivot.TopLeft;
			right.pivot = UIWidget.Pivot.TopLeft;
			break;

			// center row anchors
		case UIWidget.Pivot.Left:
		case UIWidget.Pivot.Center:
		case UIWidget.Pivot.Right:
			left.pivot = UIWidget.Pivot.Left;
			right.pivot = UIWidget.Pivot.Left;
			break;

			// bottom row anchors
		case UIWidget.Pivot.BottomLeft:
		case UIWidget.Pivot.Bottom:
		case UIWidget.Pivot.BottomRight:
			left.pivot = UIWidget.Pivot.BottomLeft;
			right.pivot = UIWidget.Pivot.BottomLeft;
			break;
		}

		// compute full size
		float fullSize = leftWidth + spacing + rightWidth;

		// compute base x
		float baseX = x;
		switch(pivot)
		{
			// left row anchors
		case UIWidget.Pivot.TopLeft:
		case UIWidget.Pivot.Left:
		case UIWidget.Pivot.BottomLeft:
			baseX = x;
			break;

			// center row anchors
		default:
			// Top, Center and Bottom land here. Example: widths 100 and 30 with spacing 10 give
			// fullSize 140 and baseX -70, so left sits at -70 and right at 40, ending at 70.
			baseX = x - fullSize/2f;
			break;

			// right row anchors
		case UIWidget.Pivot.TopRight:
		case UIWidget.Pivot.Right:
		case UIWidget.Pivot.BottomRight:
			baseX = x - fullSize;
			break;
		}

		// Apply result
		left.transform.localPosition = new Vector3(Mathf.RoundToInt(baseX), left.transform.localPosition.y, left.transform.localPosition.z);
		// Positions are rounded to whole units; only x changes, y and z are kept.
		right.transform.localPosition = new Vector3(Mathf.RoundToInt(baseX + leftWidth + spacing), right.transform.localPosition.y, right.transform.localPosition.z);
	}
}

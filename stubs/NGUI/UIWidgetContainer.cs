// Stand-in for NGUI: UIWidgetContainer, the base of buttons, toggles, grids, tables and popup lists.
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour
{
}

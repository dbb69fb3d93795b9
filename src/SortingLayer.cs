/*
 * Copies the configured sorting layer name and order onto this object's renderer on Start or from
 * the context menu.
 */
using UnityEngine;

[RequireComponent (typeof(Renderer))]
public class SortingLayer : MonoBehaviour {
	public string m_sortingLayerName;
	public int m_sortingLayerOrder;
	[ContextMenu("Apply")]
	public void Start () {
		Renderer renderer = GetComponent<Renderer> ();
		if (renderer != null) {
			renderer.sortingLayerName = m_sortingLayerName;
			renderer.sortingOrder = m_sortingLayerOrder;
		}
	}
}

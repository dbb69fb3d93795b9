/*
 * Holds a per-component tint, defaulting to half-transparent green.
 */
using UnityEngine;

public class ColliderHighlight : MonoBehaviour
{
	public Color color = (Color)new Color32(0, 255, 0, 128);
}

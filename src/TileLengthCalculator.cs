/*
 * Empty component marked to run in edit mode, so it adds no behaviour.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TileLengthCalculator : MonoBehaviour {
}

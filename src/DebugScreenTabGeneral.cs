/*
 * Declares a component with no members, so it contributes no behaviour.
 */
using UnityEngine;

[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Using as component.")]
public class DebugScreenTabGeneral : MonoBehaviour {
}

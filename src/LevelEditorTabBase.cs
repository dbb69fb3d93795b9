/*
 * Abstract base for level editor tabs: setup, show with optional parameter, hide, refresh, button
 * handling.
 */
using UnityEngine;

public abstract class LevelEditorTabBase : MonoBehaviour
{
    public abstract void Init();
    public abstract void Show(string param = null);
    public abstract void Hide();
    public abstract void Refresh();
    public abstract void OnButtonPressed(string name);
}

/*
 * Holds a wave index together with a LevelProperties reference, stored exactly as given.
 */
using UnityEngine;

public class LevelEditorUndoState
{
    public int waveIndex;
    public LevelProperties levelProperties;

    public LevelEditorUndoState(int _waveIndex, LevelProperties _levelProperties)
    {
        waveIndex = _waveIndex;
        levelProperties = _levelProperties;
    }
}

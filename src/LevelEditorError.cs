/*
 * Records one validation problem. Wave-level errors such as EMPTY_WAVE can leave the entity fields
 * at their defaults: ENEMY, index -1 and a null id.
 */
using UnityEngine;

public class LevelEditorError
{
    public enum Type
    {
        ENTITY_OUT_OF_BOUNDS,
        ENTITY_OVERLAP,
        EMPTY_WAVE
    }

    public Type type;
    public int waveIndex;
    public LevelEditorEntity.Type entityType;
    public int entityIndex;
    public string entityID;

    public LevelEditorError(Type _type, int _waveIndex, LevelEditorEntity.Type _entityType = LevelEditorEntity.Type.ENEMY, int _entityIndex = -1, string _entityID = null)
    {
        type = _type;
        waveIndex = _waveIndex;
        entityType = _entityType;
        entityIndex = _entityIndex;
        entityID = _entityID;
    }
}

/// <summary>
/// A tab inside a menu (the inbox popup's tabs, the level editor's tabs): the contract of
/// LevelEditorTabBase, under the name its users know it by.
/// </summary>
public abstract class MenuTab : LevelEditorTabBase
{
}

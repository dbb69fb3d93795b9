/*
 * Runs the game in its level-editor mode against a temporary copy of the Assets folder, driven by
 * a scripted series of taps. It then checks the screen lines the session printed and the level XML
 * files the editor wrote into that copy.
 */
using System.IO;
using Xunit;

public class LevelEditorTests
{
	[Fact]
	public void EnemyAddedInTheEditorIsSavedInTheLevelFileAndInANewLevelNamedByTyping()
	{
		// The editor writes the level under the Assets folder: here a copy of it.
		string assets = Path.Combine(Directory.CreateTempSubdirectory("game-test-").FullName, "Assets");
		// Each file keeps its path relative to the Assets folder. The directory is created first
		// because File.Copy does not create missing folders.
		foreach(string file in Directory.GetFiles(UnityEngine.Application.dataPath, "*", SearchOption.AllDirectories)) {
			string copy = Path.Combine(assets, Path.GetRelativePath(UnityEngine.Application.dataPath, file));
			Directory.CreateDirectory(Path.GetDirectoryName(copy));
			File.Copy(file, copy);
		}
		GameSession game = new GameSession { assetsDir = assets };
		// Run turns each "; " into a new command line. The script edits level-1-1 and saves it,
		// then creates level-1-9 by typing its name and gives it the same enemy.
		string shown = game.Run("wait 10; tap LoadLevelButton; wait 1; tap LoadButton; wait 1; tap TabsNavBarButtonEnemies; wait 1; " +
			"tap AddEnemyButton; wait 1; tap imp-fire; wait 1; show; tap SaveLevelButton; wait 1; " +
			"tap NewLevelButton; wait 1; tap LevelNameInput; type level-1-9; tap CreateButton; wait 1; " +
			"tap AddEnemyButton; wait 1; tap imp-fire; wait 1; show; tap SaveLevelButton; wait 1", "level-editor");
		Assert.Contains("screen: LevelEditorScreen", shown);
		Assert.Contains("label: Campaign :: region-1 :: level-1-1 :: wave 1/1*", shown);
		Assert.Contains("<Enemy id=\"imp-fire\"", File.ReadAllText(Path.Combine(assets, "Resources/XML/Levels/Campaign/region-1/level-1-1.xml")));
		// The new level's file is named by the editor's own rule: the level's folder, the region's file.
		Assert.Contains("label: Campaign :: region-1 :: level-1-9 :: wave 1/1*", shown);
		Assert.Contains("<Enemy id=\"imp-fire\"", File.ReadAllText(Path.Combine(assets, "Resources/XML/Levels/Campaign/Level-1-9/Region-1.xml")));
		// An empty stderr means the session logged no errors across both saves.
		Assert.Equal("", game.errors);
	}
}

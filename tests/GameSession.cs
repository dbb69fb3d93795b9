using System;
using System.Diagnostics;
using System.IO;

/// <summary>
/// Runs the game as its user does: the start, driven by typed commands on standard input, in a
/// data folder of its own (GAME_DATA_DIR), so the profile it saves is read by the next session.
/// </summary>
public sealed class GameSession
{
	public readonly string dataDir = Directory.CreateTempSubdirectory("game-test-").FullName;
	/// <summary>The Assets folder the game reads and writes (GAME_ASSETS_DIR), when not the checkout's.</summary>
	public string assetsDir;

	public string output { get; private set; }
	public string errors { get; private set; }

	public string Run(string _commands, params string[] _args)
	{
		string game = Path.Combine(AppContext.BaseDirectory, "Game.dll");
		ProcessStartInfo info = new ProcessStartInfo("dotnet") {
			RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
		};
		info.ArgumentList.Add(game);
		foreach(string arg in _args) info.ArgumentList.Add(arg);
		info.Environment["GAME_DATA_DIR"] = dataDir;
		if(assetsDir != null) info.Environment["GAME_ASSETS_DIR"] = assetsDir;
		using(Process process = Process.Start(info)) {
			var stderr = process.StandardError.ReadToEndAsync();
			process.StandardInput.Write(_commands.Replace("; ", "\n") + "\nquit\n");
			process.StandardInput.Close();
			output = process.StandardOutput.ReadToEnd();
			if(!process.WaitForExit(300000)) process.Kill(true);
			errors = stderr.Result;
		}
		return output;
	}
}

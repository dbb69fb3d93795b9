using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using UnityEngine;

/// <summary>
/// Runs the game as its user does: the start, driven by typed commands on standard input, in a
/// data folder of its own (GAME_DATA_DIR), so the profile it saves is read by the next session.
/// </summary>
public sealed class GameSession
{
	public readonly string dataDir = Directory.CreateTempSubdirectory("game-test-").FullName;
	/// <summary>The Assets folder the game reads and writes (GAME_ASSETS_DIR), when not the checkout's.</summary>
	public string assetsDir;
	// The program run: the game's own start, or "OnlineStart.dll", the online test start.
	public string program = "Game.dll";

	public string output { get; private set; }
	public string errors { get; private set; }

	public string Run(string _commands, params string[] _args)
	{
		string game = Path.Combine(AppContext.BaseDirectory, program);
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

	/// <summary>
	/// Runs _body in this process on the game's Profile, initialized with the config loaded, in the
	/// data folder _dir (a session's GAME_DATA_DIR): a profile saved there is the one a session reads.
	/// </summary>
	public static void InProfile(string _dir, Action<Profile> _body)
	{
		string oldDir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", _dir);
		EngineHost.Reset();
		GameObject game = new GameObject("Game");
		try {
			game.AddComponent<Config>().Load();
			Profile.Instance.Init();
			_body(Profile.Instance);
		} finally {
			UnityEngine.Object.DestroyImmediate(game);
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", oldDir);
			EngineHost.Reset();
		}
	}

	/// <summary>
	/// Saves in this session's data folder a profile past the first battle (its tutorial done, every
	/// progress gate open, level 1-1 won), as _change leaves it.
	/// </summary>
	public void SavePlayedProfile(Action<Profile> _change)
	{
		InProfile(dataDir, profile => {
			profile.tutorials.SetStatus("first-battle", ProfileTutorials.Status.COMPLETE);
			XmlDocument gates = Utils.GetXMLDocument("XML/ProgressGates.xml");
			foreach(XmlNode gate in gates.SelectNodes("ProgressGates/ProgressGate")) profile.progressGates.SetOpen(gate.Attributes["id"].Value, true);
			profile.campaign.SetLevelStatus("region-1", "level-1-1", ProfileCampaign.Status.COMPLETED);
			_change(profile);
			profile.Save();
		});
	}
}
